/*
 * Builds an XML description of a Polyhedra database schema over an OLE DB connection for the
 * documentation base class. GetXml runs a fixed sequence of fetches. Each fetch reads one catalog
 * table and attaches table, column, index, constraint, procedure or view elements under a single
 * database root. Later passes work only on that document: they copy inherited columns and keys
 * down class hierarchies, split multi-column keys into one constraint per column, and infer
 * dependencies by matching names. The shared currentQuery field holds the last SQL text so a
 * failure can be reported with it, and GetAllObjects separately lists objects across several
 * connection strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Text.RegularExpressions;

namespace Syrenor.SqlSpec
{
    class PolyhedraDoc : DocBase
    {
        /// <summary>
        /// Path of the executable that FetchCode runs; when it is null or empty the DDL step is
        /// skipped.
        /// </summary>
        private string clcPath;

        /// <summary>
        /// Names of built-in tables that FetchTables drops by exact, case-sensitive match. The list
        /// stays empty unless system objects are omitted, so otherwise nothing is filtered by name.
        /// </summary>
        List<string> systemTables = new List<string>();

        const string twoPartName = "{0}.{1}";

        /// <summary>
        /// Returns every object with a type code as its second column: type 0 becomes U, type 2
        /// DOMAIN, type 3 V, and stored procedures P. GetAllObjects reads the name from column 0
        /// and the code from column 1. This query applies no system-object filter.
        /// </summary>
        const string allObjectsQuery = @"
select name, 'U' from tables where type=0
union all
select name, 'DOMAIN' from tables where type=2
union all
select name, 'V' from tables where type=3
union all
select name, 'P' from sqlprocedure
";

        /// <summary>
        /// The base call receives the same options plus fixed values; the permission detail level
        /// is derived from detail by Util.GetDetail.
        /// </summary>
        public PolyhedraDoc(string connectionString, bool omitSystemObjects, string clcPath, int sampleRowsTable, int sampleRowsView, int sampleCellSize, bool parseXmlComments, Syrenor.Visible.DocumentDetail detail, string sampleSortOrder, XmlDocument configXML)
            : base(connectionString, 300, sampleRowsTable, sampleRowsView, sampleCellSize, parseXmlComments, omitSystemObjects, Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Permission), 0, detail, sampleSortOrder, configXML)
        {

            this.omitSystemObjects = omitSystemObjects;
            this.clcPath = clcPath;
            this.platform = Syrenor.Visible.Platform.Polyhedra;

            if (omitSystemObjects)
            {
                systemTables.AddRange(new string[] { "journalcontrol", "dbcontrol", "sqlprocedure", "logcontrol", "logcolumn", "logdata", "logextract", "logarchive", "loghistory", "logaccess", "clcontrol", "exception", "runtimeexception", "udpmsg", "udpport", "tcpserver", "tcpconnection", "exceptionhandler", "timer", "dataservice" });
            }
        }

        #region GetXml

        /// <summary>
        /// Any failure in the fetch sequence is rewrapped with the text in currentQuery. Each fetch
        /// sets that field just before executing, so the message shows the running query, or the
        /// last one run if a non-SQL step failed.
        /// </summary>
        public override XmlDocument GetXml()
        {
            try
            {
                return GetXmlImpl();
            }
            catch (Exception e)
            {
                throw new ApplicationException(string.Format("Error occured for Polyhedra, last query:\r\n\r\n{0}", currentQuery), e);
            }
        }

        /// <summary>
        /// The order of steps matters. Tables must exist before columns and indexes, which are
        /// attached by looking up table elements by name, and indexes must exist before their
        /// columns. Inheritance copies parent keys while they are still single elements, and
        /// FixUpConstraints then splits source and copies alike. Views and procedures must come
        /// before FetchDependencies, which scans their code text.
        /// </summary>
        public XmlDocument GetXmlImpl()
        {
            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                connection.Open();

                XmlDocument xml = new XmlDocument();
                xml.LoadXml("<database/>");

                // Name fallback: the connection's Database, else the file name of DataSource
                // without extension (for example "plant.dat" gives "plant"), else the literal
                // UNKNOWN. GetAllObjects uses the same rule.
                string dbName = connection.Database;
                if (string.IsNullOrEmpty(dbName)) dbName = System.IO.Path.GetFileNameWithoutExtension(connection.DataSource);
                if (string.IsNullOrEmpty(dbName)) dbName = "UNKNOWN";
                xml.DocumentElement.SetAttribute("name", dbName);
                xml.DocumentElement.SetAttribute("server", connection.DataSource);
                xml.DocumentElement.SetAttribute("serverVersion", connection.ServerVersion);
                xml.DocumentElement.SetAttribute("provider", connection.Provider);
                // Local time, formatted with the current culture's default format.
                xml.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());

                // The second argument is the progress value passed to listeners; several steps
                // report the same value.
                OnProgress(new ProgressEventArgs("Fetching tables", 15));
                FetchTables(xml, connection);

                OnProgress(new ProgressEventArgs("Fetching table columns", 15));
                FetchColumns(xml, connection);

                OnProgress(new ProgressEventArgs("Fetching indexes", 15));
                FetchIndexes(xml, connection);

                OnProgress(new ProgressEventArgs("Fetching index columns", 15));
                FetchIndexColumns(xml, connection);

                OnProgress(new ProgressEventArgs("Fetching procs", 15));
                FetchProcs(xml, connection);

                OnProgress(new ProgressEventArgs("Fetching views", 15));
                FetchViews(xml, connection);

                // Without a compiler path no DDL is collected, and tables get no code element.
                if (!string.IsNullOrEmpty(clcPath))
                {
                    OnProgress(new ProgressEventArgs("Fetching DDL", 45));
                    FetchCode(xml, connection);
                }

                OnProgress(new ProgressEventArgs("Walking inheritance trees", 45));
                WalkInheritance(xml);

                // Runs after WalkInheritance, so the inherited constraint copies are split in the
                // same pass as their sources.
                FixUpConstraints(xml, connection);

                OnProgress(new ProgressEventArgs("Fetching dependencies", 50));
                FetchDependencies(xml);

                // Comments are read only when the document already holds ivclass and ivattribute
                // data tables with every column the two comment queries use.
                if (ShouldFetchCustomMetadata(xml))
                {
                    OnProgress(new ProgressEventArgs("Fetching table and column comments", 55));
                    FetchCustomMetadata(xml, connection);
                }

                // Sample rows are fetched last, and only when a positive table row limit was set.
                if (sampleRowsTable > 0)
                {
                    OnProgress(new ProgressEventArgs("Fetching sample rows", 60));
                    FetchSampleRows(xml, connection);
                }

                return xml;
            }
        }

        /// <summary>
        /// For each data table and view, runs select * and stores up to sampleRowsTable rows as
        /// row/col elements with a value attribute; the same limit applies to views. Domains are
        /// skipped.
        /// </summary>
        private void FetchSampleRows(XmlDocument xml, IDbConnection connection)
        {
            // tables and views
            XmlNodeList nodes = xml.SelectNodes("/database/table[@xtype='U' or @xtype='V']");

            using (IDbCommand command = connection.CreateCommand())
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    XmlElement element = (XmlElement)nodes[i];
                    XmlElement rows = xml.CreateElement("rows");

                    string nameAttr = element.GetAttribute("name");
                    // The name goes into the SQL unquoted, exactly as stored in the document.
                    command.CommandText = currentQuery = string.Format("select * from {0}", nameAttr);

                    // Any failure for one object, such as a failed query or a value that cannot be
                    // read, is ignored. That object keeps no rows and the loop moves to the next
                    // one.
                    try
                    {
                        // The rows element is attached only when at least one row was read, so
                        // empty tables get no rows element.
                        bool anyRows = false;
                        using (IDataReader reader = command.ExecuteReader())
                        {
                            int rowCounter = 0;
                            while (reader.Read())
                            {
                                anyRows = true;

                                XmlElement row = xml.CreateElement("row");
                                for (int j = 0; j < reader.FieldCount; j++)
                                {
                                    XmlElement cell = xml.CreateElement("col");
                                    String val = string.Empty;
                                    Object drtValue = reader.GetValue(j);
                                    // For byte arrays the value is "0x" plus two hex digits per
                                    // byte. With a cell size of 100, at most 50 bytes are taken,
                                    // giving 102 characters that the check below cuts to 100.
                                    if (drtValue is byte[])
                                    {
                                        Byte[] data = drtValue as byte[];
                                        val = "0x";
                                        // Binary values are limited to half the cell size in
                                        // bytes, two hex digits a byte.
                                        int maxChar = data.Length > maxCharsForSampleRowCell / 2 ? maxCharsForSampleRowCell / 2 : data.Length;
                                        for (int k = 0; k < maxChar; k++)
                                        {
                                            val += data[k].ToString("X2");
                                        }
                                    }
                                    else
                                        val = drtValue.ToString();

                                    // Every value, text or hex, is cut to maxCharsForSampleRowCell
                                    // characters before invalid XML characters are replaced. A
                                    // database null comes back as DBNull, whose text is empty, so
                                    // null cells get an empty value.
                                    if (val.Length > maxCharsForSampleRowCell)
                                        val = val.Substring(0, maxCharsForSampleRowCell);
                                    cell.SetAttribute("value", Util.ReplaceInvalidChars(val));
                                    row.AppendChild(cell);
                                }
                                rows.AppendChild(row);

                                // The counter is checked after the row is added, so exactly
                                // sampleRowsTable rows are kept when more exist; a limit of 1
                                // stops after the first row.
                                if (++rowCounter >= sampleRowsTable)
                                    break;
                            }
                        }

                        if (anyRows)
                            element.AppendChild(rows);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Checks the document, not the database, so it depends on FetchTables and FetchColumns
        /// having run. Only tables with xtype U count.
        /// </summary>
        private bool ShouldFetchCustomMetadata(XmlDocument xml)
        {
            return (xml.SelectSingleNode("/database/table[@xtype='U' and @name='ivclass']/column[@name='name']") != null
                && xml.SelectSingleNode("/database/table[@xtype='U' and @name='ivclass']/column[@name='description']") != null
                && xml.SelectSingleNode("/database/table[@xtype='U' and @name='ivattribute']/column[@name='name']") != null
                && xml.SelectSingleNode("/database/table[@xtype='U' and @name='ivattribute']/column[@name='ivclassref']") != null
                && xml.SelectSingleNode("/database/table[@xtype='U' and @name='ivattribute']/column[@name='description']") != null);
        }

        /// <summary>
        /// Makes two passes: object descriptions from ivclass, then column descriptions from
        /// ivattribute joined to ivclass by name. Rows with a null or empty name or description are
        /// skipped.
        /// </summary>
        private void FetchCustomMetadata(XmlDocument xml, IDbConnection connection)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                // update comments on tables
                command.CommandText = currentQuery = @"select name, description from ivclass";
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string tableName = reader.IsDBNull(0) ? null : reader.GetString(0);
                        string miscellaneous = reader.IsDBNull(1) ? null : reader.GetString(1);

                        if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(miscellaneous)) continue;

                        // The lookup lowercases the name, so a comment attaches only when the
                        // table element's name is already lower case. The same lowercased name is
                        // passed to AddExtendedProperty.
                        XmlNode typeAttr = xml.SelectSingleNode(string.Format("/database/table[@name={0}]/@xtype", Util.FixStringForXpathAttribute(tableName.ToLower())));
                        if (typeAttr != null && (typeAttr.Value == "U" || typeAttr.Value == "V" || typeAttr.Value == "DOMAIN"))
                        {
                            string objType = typeAttr.Value;
                            // xtype U maps to the TABLE object type, V to VIEW, and DOMAIN stays
                            // DOMAIN; the text is stored under the MS_Description property name.
                            Util.AddExtendedProperty(xml, miscellaneous, tableName.ToLower(), objType == "U" ? "TABLE" : objType == "V" ? "VIEW" : "DOMAIN" , null, "MS_Description");
                        }

                    }
                }

                // update comments on columns
                command.CommandText = currentQuery = @"select c.name tableName, a.name columnName, a.description from ivclass c, ivattribute a where a.ivclassref=c.name";
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string tableName = reader.IsDBNull(0) ? null : reader.GetString(0);
                        string columnName = reader.IsDBNull(1) ? null : reader.GetString(1);
                        string miscellaneous = reader.IsDBNull(2) ? null : reader.GetString(2);

                        if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(columnName) || string.IsNullOrEmpty(miscellaneous)) continue;

                        // Passes the lowercased column name with COLUMN as the type and the
                        // lowercased table name as the parent; this loop does not check that the
                        // table is in the document.
                        Util.AddExtendedProperty(xml, miscellaneous, columnName.ToLower(), "COLUMN", tableName.ToLower(), "MS_Description");
                    }
                }
            }
        }

        #endregion

        #region Tables

        /// <summary>
        /// Reads tables of types 0, 2 and 3 ordered by name and appends one table element per row,
        /// renaming the catalog's columns to the attribute names used elsewhere.
        /// </summary>
        private void FetchTables(XmlDocument xml, IDbConnection connection)
        {
            // With system objects omitted the filter becomes "system=false and type in (0,2,3)";
            // otherwise the inserted text is empty and only the type filter applies.
            string query = string.Format(@"select * from tables where {0} type in (0,2,3) order by name;",
                omitSystemObjects ? "system=false and" : "");

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery = query;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int nameOrd = reader.GetOrdinal("name");
                    int typeOrd = reader.GetOrdinal("type");

                    while (reader.Read())
                    {
                        // This name check applies on top of the system=false filter, so listed
                        // tables are dropped even when the catalog does not mark them as system.
                        if (systemTables.Contains(reader.GetString(nameOrd))) continue;

                        int type = reader.GetInt32(typeOrd);
                        XmlElement table = xml.CreateElement("table");
                        // A type equal to TableType.V becomes V, TableType.Data becomes U, and
                        // every other type the query returns becomes DOMAIN.
                        table.SetAttribute("xtype", type == (int)TableType.V ? "V" :
                            type == (int)TableType.Data ? "U" : "DOMAIN");

                        Util.GetCell(table, "name", reader, "name");
                        // The depth and derived_from values drive WalkInheritance and
                        // FetchDependencies later.
                        Util.GetCell(table, "inheritance_hierarchy_depth", reader, "depth");
                        Util.GetCell(table, "derived_from", reader, "derived_from");
                        Util.GetCell(table, "is_local_data_by_default", reader, "islocal");
                        Util.GetCell(table, "primary_key_index", reader, "pk_index");
                        Util.GetCell(table, "persistence", reader, "persistence");
                        Util.GetCell(table, "is_system_table", reader, "system");
                        Util.GetCell(table, "owner", reader, "owner");

                        xml.DocumentElement.AppendChild(table);
                    }
                }
            }
        }

        #endregion

        #region Columns

        /// <summary>
        /// Reads every attribute row and attaches a column element to the table element named in
        /// table_name. Rows whose table is not in the document, such as filtered system tables, are
        /// dropped.
        /// </summary>
        private void FetchColumns(XmlDocument xml, IDbConnection connection)
        {
            string query = @"select * from attributes;";

                using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery = query;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int tableNameOrd = reader.GetOrdinal("table_name");
                    int notNullOrdinal = reader.GetOrdinal("not_null");
                    int lengthOrdinal = reader.GetOrdinal("length");

                    while (reader.Read())
                    {
                        XmlNode table = xml.SelectSingleNode(string.Format("/database/table[@name={0}]", Util.FixStringForXpathAttribute(reader.GetString(tableNameOrd))));

                        if (table != null)
                        {
                            XmlElement column = xml.CreateElement("column");
                            int maxLength = reader.GetInt32(lengthOrdinal);
                            Util.GetCell(column, "name", reader, "name");
                            Util.GetCell(column, "type", reader, "type");
                            // Length appears only when positive; zero or negative lengths become
                            // an empty attribute.
                            column.SetAttribute("length", maxLength > 0 ? maxLength.ToString() : string.Empty);
                            // allowNull is the negation of not_null, written as True or False.
                            column.SetAttribute("allowNull", (!reader.GetBoolean(notNullOrdinal)).ToString());
                            Util.GetCell(column, "persistence", reader, "persistence");
                            Util.GetCell(column, "is_array", reader, "isarray");
                            Util.GetCell(column, "is_hidden", reader, "ishidden");
                            Util.GetCell(column, "is_local", reader, "islocal");
                            Util.GetCell(column, "is_hidden", reader, "ishidden");
                            Util.GetCell(column, "is_part_of_primary_key", reader, "isprimary");
                            Util.GetCell(column, "defaultValue", reader, "default_value");
                            Util.GetCell(column, "is_external", reader, "isexternal");
                            // Own columns are marked inherited False; AddInheritedColumns writes
                            // True on the copies it makes from parents.
                            column.SetAttribute("inherited", "False");
                            table.AppendChild(column);
                        }
                    }
                }
            }
        }

        #endregion

        #region Index

        /// <summary>
        /// Every index row becomes an index element on its table, and rows whose constraint_type is
        /// not 3 also produce a constraint element. Type 1 is labeled primary key, 0 unique, 2
        /// foreign key, and 3 a plain non-unique index.
        /// </summary>
        private void FetchIndexes(XmlDocument xml, IDbConnection connection)
        {

                string query = @"select * from indexes;";

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery = query;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int ownerOrd = reader.GetOrdinal("table_name");
                    int typeOrd = reader.GetOrdinal("constraint_type");
                    int refTableOrd = reader.GetOrdinal("foreign_table");
                    int nameOrd = reader.GetOrdinal("name");

                    while (reader.Read())
                    {
                        String parentTable = reader.GetString(ownerOrd);
                        XmlNode table = xml.SelectSingleNode(string.Format("/database/table[@name={0}]", Util.FixStringForXpathAttribute(parentTable)));

                        if (table != null)
                        {
                            int constraintType = reader.GetInt32(typeOrd);
                            if (constraintType != 3)
                            {
                                //is a key type constraint
                                XmlElement constraint = xml.CreateElement("constraint");
                                constraint.SetAttribute("parent", parentTable);
                                // The constraint and its index get the same trimmed name, which
                                // FixUpConstraints uses to find the index columns for each
                                // constraint.
                                constraint.SetAttribute("name", this.GetTwoPartName(reader, ownerOrd, nameOrd));
                                Util.GetCell(constraint, "shortname", reader, "name");
                                // Any type other than 1 or 0 that reaches here is labeled FOREIGN
                                // KEY and gets isForeignKey; only type 2 also records the
                                // referenced table.
                                constraint.SetAttribute("type", constraintType == 1 ? "PRIMARY KEY" : constraintType == 0 ? "UNIQUE KEY" : "FOREIGN KEY");
                                constraint.SetAttribute(constraintType == 1 ? "isPrimaryKey" : constraintType == 0 ? "isUnique" : "isForeignKey", "1");
                                if (constraintType == 2)
                                {
                                    constraint.SetAttribute("refTable", reader.GetString(refTableOrd));
                                }
                                table.AppendChild(constraint);
                            }

                            XmlElement index = xml.CreateElement("index");
                            index.SetAttribute("xtype", "INDEX");
                            index.SetAttribute("name", this.GetTwoPartName(reader, ownerOrd, nameOrd));
                            index.SetAttribute("table", parentTable);
                            if (constraintType == 1)
                            {
                                index.SetAttribute("isPrimaryKey", "1");
                            }
                            // Only unique and primary key indexes count as unique.
                            index.SetAttribute("isUnique", constraintType == 0 || constraintType == 1 ? "True" : "False");
                            Util.GetCell(index, "shortname", reader, "name");

                            // Example: type 2 on table order referencing customer gives "foreign
                            // key index on order to customer".
                            String description = "";
                            if (constraintType == 0) description += "unique index on ";
                            if (constraintType == 1) description += "primary key index on ";
                            if (constraintType == 2) description += "foreign key index on ";
                            if (constraintType == 3) description += "non-unique index on ";
                            description += parentTable;
                            if (constraintType == 2) description += " to " + reader.GetString(refTableOrd);
                            index.SetAttribute("description", description);

                            table.AppendChild(index);
                        }
                    }
                }
            }
        }

        #endregion

        #region Index column

        /// <summary>
        /// Attaches each indexattrs row as a column element under the index found by table name and
        /// shortname; rows with no such index are skipped.
        /// </summary>
        private void FetchIndexColumns(XmlDocument xml, IDbConnection connection)
        {

            string query = "select * from indexattrs;";

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery = query;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int tableOrdinal = reader.GetOrdinal("attr_table");
                    int indOrdinal = reader.GetOrdinal("index_name");

                    while (reader.Read())
                    {
                        String indexName = reader.GetString(indOrdinal);
                        XmlNode index = xml.SelectSingleNode(string.Format("/database/table[@name={0}]/index[@shortname={1}]",
                            Util.FixStringForXpathAttribute(reader.GetString(tableOrdinal)),
                            Util.FixStringForXpathAttribute(indexName)));

                        if (index != null)
                        {
                            XmlElement column = xml.CreateElement("column");
                            Util.GetCell(column, "name", reader, "attr_name");
                            Util.GetCell(column, "ordinal", reader, "index_order");
                            column.SetAttribute("descending", "False");

                            index.AppendChild(column);
                        }
                    }
                }
            }
        }
        #endregion

        #region Fixup Constraints

        // insert an element for each column
        private void FixUpConstraints(XmlDocument xml, IDbConnection connection)
        {
            // First pass: each index gets a keys attribute listing its column names in document
            // order, joined by ", ". Columns a and b give "a, b"; an index with no columns gets an
            // empty string.
            foreach (XmlNode ixEl in xml.SelectNodes("/database/table/index"))
            {
                string cols = "";
                foreach (XmlNode col in ixEl.SelectNodes("column/@name"))
                {
                    cols += (string.IsNullOrEmpty(cols) ? col.Value : ", " + col.Value);
                }
                ((XmlElement)ixEl).SetAttribute("keys", cols);
            }

            // Second pass: each primary or foreign key constraint is spread to one element per key
            // column. The original element takes the first column, so its index must have at least
            // one column. Unique constraints are not selected and get no colName.
            foreach (XmlNode ixEl in xml.SelectNodes("/database/table/constraint[@isPrimaryKey='1' or @isForeignKey='1']"))
            {
                bool isFK = ixEl.Attributes["isForeignKey"] != null && ixEl.Attributes["isForeignKey"].Value == "1";
                string indexName = ixEl.Attributes["name"].Value;
                XmlNodeList idxNodes = ixEl.SelectNodes(string.Format("../index[@name={0}]/column", Util.FixStringForXpathAttribute(indexName)));
                XmlElement ixElInner = (XmlElement)ixEl;
                ixElInner.SetAttribute("colName", idxNodes[0].Attributes["name"].Value);
                XmlNodeList refNodes = null;
                if (isFK)
                {
                    string refTable = ixElInner.GetAttribute("refTable");
                    // Referenced columns come from the referenced table's primary key index and
                    // are paired by position with the foreign key's columns. When that table has
                    // no such index, refColumn is not set.
                    refNodes = xml.SelectNodes(string.Format("/database/table[@name={0}]/index[@isPrimaryKey=1]/column", Util.FixStringForXpathAttribute(refTable)));
                    if (refNodes.Count > 0)
                    {
                        ixElInner.SetAttribute("refColumn", refNodes[0].Attributes["name"].Value);
                    }
                }
                // For each column after the first, all attributes of the constraint are copied,
                // then the copy gets that column and, when one exists at the same position, the
                // matching referenced column.
                for (int i = 1; i < idxNodes.Count; i++)
                {
                    XmlElement ix = xml.CreateElement("constraint");
                    foreach (XmlAttribute a in ixEl.Attributes)
                    {
                        ix.SetAttribute(a.Name, a.Value);
                    }
                    ix.SetAttribute("colName", idxNodes[i].Attributes["name"].Value);
                    if (isFK && refNodes.Count > i)
                    {
                        ix.SetAttribute("refColumn", refNodes[i].Attributes["name"].Value);
                    }
                    // Each copy goes directly after the original, so for columns a, b, c the
                    // element order becomes a, c, b.
                    ixEl.ParentNode.InsertAfter(ix, ixEl);
                }
            }
        }

        #endregion

        #region Procedures

        /// <summary>
        /// Each sqlprocedure row becomes a top-level procedure element with xtype P, with its text
        /// in a code child after invalid XML characters are replaced.
        /// </summary>
        private void FetchProcs(XmlDocument xml, IDbConnection connection)
        {
            string query = @"select name,text from sqlprocedure order by name;";

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery = query;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;

                    while (reader.Read())
                    {
                        XmlElement element = xml.CreateElement("procedure");
                        element.SetAttribute("xtype", "P");
                        element.SetAttribute("name", reader.GetString(0));
                        XmlElement code = xml.CreateElement("code");
                        code.InnerText = Util.ReplaceInvalidChars(reader.GetString(1));
                        element.AppendChild(code);
                        xml.DocumentElement.AppendChild(element);
                    }
                }
            }
        }
        #endregion

        #region Views

        /// <summary>
        /// Gives each view already in the document a code child holding a create view statement.
        /// View rows with no matching table element of xtype V are ignored.
        /// </summary>
        private void FetchViews(XmlDocument xml, IDbConnection connection)
        {
            string query = @"select name, value from views;";

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery = query;
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        String viewName = reader.GetString(0);
                        String viewText = reader.GetString(1);
                        XmlNode viewXml = xml.SelectSingleNode(string.Format("/database/table[@xtype='V' and @name={0}]", Util.FixStringForXpathAttribute(viewName)));
                        if (viewXml != null)
                        {
                            // emit a view definition, including the name
                            XmlElement code = xml.CreateElement("code");
                            // Example: view v with text "select * from t" gives "create view v
                            // as", a line break, then the text.
                            code.InnerText = Util.ReplaceInvalidChars(string.Format("create view {0} as\r\n{1}", viewName, viewText));
                            viewXml.AppendChild(code);
                        }
                    }
                }
            }
        }
        #endregion

        #region Code

        // calls Polyhedra's "schemadump" function.
        private void FetchCode(XmlDocument xml, OleDbConnection connection)
        {
            // Both resource files are written to the temp directory, which is also the process's
            // working directory, so the executable finds them and writes out.sql there.
            string tempPath = Path.GetTempPath();

            Util.ExtractFileResourceToFileSystem("Syrenor.SqlSpec.misc.schema.cl", "schema.cl", tempPath);
            Util.ExtractFileResourceToFileSystem("Syrenor.SqlSpec.misc.poly.cfg", "poly.cfg", tempPath);

            using (Process proc = new Process())
            {
                proc.StartInfo.FileName = clcPath;
                proc.StartInfo.WorkingDirectory = tempPath;
                proc.StartInfo.UseShellExecute = true;
                // The data service is the connection's DataSource. "-r skip_tables=N" is added
                // only when system objects are kept.
                proc.StartInfo.Arguments = string.Format("-r output=out.sql -r data_service={0} {1} schemadump",
                    connection.DataSource, omitSystemObjects ? "" : "-r skip_tables=N");

                // The call blocks until the process exits, and its exit code is not read. If
                // out.sql is then missing, opening it throws and GetXml wraps the error.
                proc.Start();
                proc.WaitForExit();
            }

            string allText = null;

            // read everything from out.sql
            using (FileStream fs = new FileStream(Path.Combine(tempPath, "out.sql"), FileMode.Open, FileAccess.Read))
            {
                // Reads the whole file into one buffer and decodes it as ASCII.
                byte[] data = new byte[fs.Length];
                fs.Read(data, 0, data.Length);
                allText = Encoding.ASCII.GetString(data);
            }

            // Scans for each "create table" and takes the text up to the next line break followed
            // by ")", including those three characters, as that table's code. The loop stops when
            // either marker is missing.
            int i = 0;
            while (true)
            {
                i = allText.IndexOf("create table", i);
                if (i < 0) break;
                int j = allText.IndexOf("\r\n)", i);
                if (j < 0) break;
                string code = allText.Substring(i, j - i + 3);
                // The name starts 13 characters in, after "create table ", ends one character
                // before the line break, and is then trimmed. For "create table foo (" followed by
                // a line break, the break is at 18, the length 18-0-14=4 gives "foo ", and
                // trimming gives "foo".
                string name = allText.Substring(i + 13, allText.IndexOf("\r\n", i + 13) - i - 14).Trim();

                // Only tables already in the document receive code, matched by exact name.
                XmlNode table = xml.SelectSingleNode(string.Format("/database/table[@name={0}]", Util.FixStringForXpathAttribute(name)));
                if (table != null)
                {
                    XmlElement codeEl = xml.CreateElement("code");
                    codeEl.InnerText = Util.ReplaceInvalidChars(code);
                    table.AppendChild(codeEl);
                }

                // Stepping one past the match start lets the next search find the following
                // statement.
                ++i;
            }

            // Temp files are deleted best-effort, and a failed delete is ignored.
            try
            {
                File.Delete(Path.Combine(tempPath, "schema.cl"));
                File.Delete(Path.Combine(tempPath, "poly.cfg"));
                File.Delete(Path.Combine(tempPath, "out.sql"));
            }
            catch { }
        }

        #endregion

        #region GetTwoPartName

        // no owner concept in Polyhedra
        private string GetTwoPartName(IDataReader reader, int ownerOrd, int nameOrd)
        {
            // Only the trimmed name is returned; the owner ordinal is not read.
            return reader.GetString(nameOrd).Trim();
        }

        #endregion

        #region Dependencies

        /// <summary>
        /// Adds dependencies in four groups: parent class to derived table, table to each of its
        /// indexes, domain to each table using it as a column type, and tables and views to the
        /// views and procedures whose code mentions them by name.
        /// </summary>
        private void FetchDependencies(XmlDocument xml)
        {
            // derived tables
            XmlNodeList derivedFrom = xml.SelectNodes("/database/table[@derived_from]");
            for (int i = 0; i < derivedFrom.Count; i++)
            {
                // Both ends are passed as U whatever their actual xtype.
                string parentName = derivedFrom[i].Attributes["derived_from"].Value;
                string childName = derivedFrom[i].Attributes["name"].Value;
                AddDependency(xml, parentName, "U", childName, "U");
            }

            // indexes
            XmlNodeList indexParents = xml.SelectNodes("/database/table/index");
            for (int i = 0; i < indexParents.Count; i++)
            {
                // Index elements copied from a parent by WalkInheritance are children of the
                // derived table too, so they are linked to it as well.
                string parentName = indexParents[i].ParentNode.Attributes["name"].Value;
                string parentType = indexParents[i].ParentNode.Attributes["xtype"].Value;
                string childName = indexParents[i].Attributes["name"].Value;
                AddDependency(xml, parentName, parentType, childName, "INDEX");
            }

            // types
            foreach (XmlElement udt in xml.SelectNodes("/database/table[@xtype='DOMAIN']"))
            {
                // The XPath steps from matching columns up to their table with "..". The loop
                // variable therefore holds a table element, and each table using the domain is
                // linked once, under the table's own name and xtype.
                foreach (XmlElement col in xml.SelectNodes(string.Format("/database/table/column[@type={0}]/..", Util.FixStringForXpathAttribute(udt.GetAttribute("name")))))
                {
                    AddDependency(xml, udt.GetAttribute("name"), "DOMAIN", col.GetAttribute("name"), col.GetAttribute("xtype"));
                }
            }

            // procedures|views referencing table names
            List<string> tableNames = new List<string>();
            Dictionary<string, string> viewTexts = new Dictionary<string, string>();
            Dictionary<string, string> procTexts = new Dictionary<string, string>();

            // we don't have internal dependencies, so get all nodes
            XmlNodeList nodes = xml.SelectNodes("/database/table[@xtype='U']/@name");
            foreach (XmlNode tableName in nodes)
                tableNames.Add(tableName.Value);

            // views
            nodes = xml.SelectNodes("/database/table[@xtype='V']/code");
            foreach (XmlElement view in nodes)
                viewTexts.Add(view.ParentNode.Attributes["name"].Value, view.InnerText);

            // procedures
            nodes = xml.SelectNodes("/database/procedure/code");
            foreach (XmlElement proc in nodes)
                procTexts.Add(proc.ParentNode.Attributes["name"].Value, proc.InnerText);

            // use a regex of "space[name]space" (case insensitive) to almost guarentee a reference?
            foreach (string viewName in viewTexts.Keys)
                foreach (string tableName in tableNames)
                {
                    // The pattern needs whitespace right before the name and a word boundary after
                    // it, ignoring case. "from Orders where" matches table orders, but "x.orders"
                    // or "(orders" does not. A new Regex is built for every pair, so the cost
                    // grows with tables times views.
                    Regex r = new Regex(string.Format(@"\s+\b{0}\b", tableName), RegexOptions.IgnoreCase);
                    if (r.IsMatch(viewTexts[viewName]))
                        AddDependency(xml, tableName, "U", viewName, "V");
                }

            foreach (string procName in procTexts.Keys)
            {
                foreach (string tableName in tableNames)
                {
                    Regex r = new Regex(string.Format(@"\s+\b{0}\b", tableName), RegexOptions.IgnoreCase);
                    if (r.IsMatch(procTexts[procName]))
                        AddDependency(xml, tableName, "U", procName, "P");
                }

                // Procedures are also matched against view names, linking each view to the
                // procedures that mention it.
                foreach (string viewName in viewTexts.Keys)
                {
                    Regex r = new Regex(string.Format(@"\s+\b{0}\b", viewName), RegexOptions.IgnoreCase);
                    if (r.IsMatch(procTexts[procName]))
                        AddDependency(xml, viewName, "V", procName, "P");
                }
            }
        }

        #endregion

        #region Inheritance

        /// <summary>
        /// Tables are processed from the deepest level upward. When a table copies from its parent,
        /// the parent then still holds only its own elements; working shallow-first would make
        /// deeper tables copy the parent's inherited items a second time. Tables at depth 0 get
        /// nothing.
        /// </summary>
        private void WalkInheritance(XmlDocument xml)
        {
            // for each depth level
            int maxDepth = 0;
            XmlNodeList nodes = xml.SelectNodes("/database/table/@inheritance_hierarchy_depth");
            for (int i = 0; i < nodes.Count; i++)
            {
                // Finds the largest depth; depths 0, 1 and 2 give 2, so level 2 and then level 1
                // are processed.
                int tmp = Convert.ToInt32(nodes[i].Value);
                if (tmp > maxDepth) maxDepth = tmp;
            }

            for (int depth = maxDepth; depth > 0; --depth)
            {
                foreach (XmlElement table in xml.SelectNodes(string.Format("/database/table[@inheritance_hierarchy_depth={0}]", depth)))
                {
                    string parentName = table.GetAttribute("derived_from");
                    // Inherited columns go before the table's first own column, or at the end when
                    // it has none, since InsertBefore with a null reference appends.
                    XmlElement insertBeforeEl = table.SelectSingleNode("column") as XmlElement;
                    AddInheritedColumns(xml, table, parentName, insertBeforeEl, depth);
                }
            }
        }

        /// <summary>
        /// Copies the named parent's columns into the target before the given element, marked
        /// inherited True, then appends copies of the parent's constraints and indexes with their
        /// child elements. Above depth 1 it recurses to the parent's own parent and inserts those
        /// columns before the first column just added. Columns thus run from the root class down to
        /// the table's own.
        /// </summary>
        private void AddInheritedColumns(XmlDocument xml, XmlElement addColumnsToMe, string parentName, XmlElement addColumnsBeforeMe, int depth)
        {
            XmlElement firstNewEl = null;
            string newParentName = null;

            XmlNodeList parentColumns = xml.SelectNodes(string.Format("/database/table[@name={0}]/column", Util.FixStringForXpathAttribute(parentName)));
            foreach (XmlElement parentColumn in parentColumns)
            {
                XmlElement newColumn = xml.CreateElement("column");
                foreach (XmlAttribute attr in parentColumn.Attributes)
                    newColumn.SetAttribute(attr.Name, attr.Value);
                newColumn.SetAttribute("inherited", "True");

                // Example: child C of B of root A gets B's columns before its own, then A's
                // columns before B's, giving A, B, C order.
                addColumnsToMe.InsertBefore(newColumn, addColumnsBeforeMe);

                if (firstNewEl == null)
                {
                    firstNewEl = newColumn;
                    if (depth > 1)
                    {
                        // The grandparent name is read from the parent table through the copied
                        // column's parent node, so it is found only when the parent has at least
                        // one column.
                        newParentName = parentColumn.ParentNode.Attributes["derived_from"].Value;
                    }
                }
            }

            // indexes etc.
            XmlNodeList parentConIxs = xml.SelectNodes(string.Format("/database/table[@name={0}]/constraint | /database/table[@name={0}]/index", Util.FixStringForXpathAttribute(parentName)));
            foreach (XmlElement parentConIx in parentConIxs)
            {
                XmlElement newConIx = xml.CreateElement(parentConIx.Name);
                foreach (XmlAttribute attr in parentConIx.Attributes)
                    newConIx.SetAttribute(attr.Name, attr.Value);

                // child nodes
                XmlNodeList children = parentConIx.SelectNodes("*");
                foreach (XmlElement child in children)
                {
                    XmlElement newChild = xml.CreateElement(child.Name);
                    foreach (XmlAttribute attr in child.Attributes)
                        newChild.SetAttribute(attr.Name, attr.Value);
                    newConIx.AppendChild(newChild);
                }

                // The copy keeps the parent's name attribute; only inherited is changed, and the
                // copied child column elements are left as they were.
                newConIx.SetAttribute("inherited", "True");
                addColumnsToMe.AppendChild(newConIx);
            }

            // Depth drops by one per level, and at 1 no further parent is looked up.
            if (depth > 1)
                AddInheritedColumns(xml, addColumnsToMe, newParentName, firstNewEl, depth - 1);
        }
        #endregion

        /// <summary>
        /// Splits the delimited connection strings, opens each one, and returns every row of
        /// allObjectsQuery tagged with the platform, server, database name, type code and name.
        /// Null or empty input returns an empty list, while a failing connection or query throws
        /// out of the loop.
        /// </summary>
        internal static List<DatabaseObject> GetAllObjects(string connectionStrings, char delimiter)
        {
            List<DatabaseObject> list = new List<DatabaseObject>();

            if (!string.IsNullOrEmpty(connectionStrings))
            {
                foreach (string connectionString in connectionStrings.Split(delimiter))
                {
                    using (OleDbConnection connection = new OleDbConnection(connectionString))
                    using (IDbCommand command = connection.CreateCommand())
                    {
                        connection.Open();

                        // Same name fallback as GetXmlImpl, so both report matching database
                        // names.
                        string dbName = connection.Database;
                        if (string.IsNullOrEmpty(dbName)) dbName = System.IO.Path.GetFileNameWithoutExtension(connection.DataSource);
                        if (string.IsNullOrEmpty(dbName)) dbName = "UNKNOWN";
                        string serverName = connection.DataSource;

                        command.CommandText = PolyhedraDoc.allObjectsQuery;
                        using (IDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                list.Add(new DatabaseObject(Syrenor.Visible.Platform.Polyhedra, 
                                    serverName, dbName, reader.GetString(1), reader.GetString(0)));
                            }
                        }
                    }
                }
            }
            return list;
        }
    }
}
