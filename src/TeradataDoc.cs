/*
 * Builds an XML description of one Teradata database by querying the DBC dictionary views through
 * a provider assembly that is loaded at run time by reflection. GetXml runs GetXmlImpl, which
 * opens one connection and reuses one command for every query. It first records the server
 * properties and the database name, then creates one element per object from dbc.tables, then
 * attaches columns, parameters, foreign keys, indexes, DDL and sample rows to those elements by
 * finding them with XPath. The constructor's detail flags and options decide which of these steps
 * run. Each query is stored in currentQuery just before it runs, so a failure can be reported
 * together with the statement that caused it.
 */
using System;
using System.Data;
using System.Xml;
using System.IO;
using System.Reflection;
using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
    /// <summary>
    /// Teradata implementation of DocBase. Callers construct it with the documentation options and
    /// call GetXml. IsTeradataClientInstalled lets them check first that the provider file can be
    /// loaded.
    /// </summary>
    class TeradataDoc : DocBase
    {
        /// <summary>
        /// Format for two-part names built in this class. For example, table Orders and index
        /// Orders_2 give "Orders.Orders_2". Foreign keys without an index name use it as
        /// child.parent instead.
        /// </summary>
        const string twoPartName = "{0}.{1}";

        // change to DBC.TableText if you need to retrieve RequestText
        // which is the DDL of views, procedures, and other objects
        const string colQuery= @"
SELECT
    dbase.DatabaseName
    ,tvm.TVMName AS ObjectName
    ,tvm.TableKind
    ,tvfields.FieldName AS ColumnName
    ,tvfields.FieldID
    ,tvfields.FieldType AS ColumnType
    ,tvfields.MaxLength
    ,tvfields.DefaultValue
    ,tvfields.ColumnCheck
    ,tvfields.UDTName
    ,tvfields.SPParameterType
    ,tvfields.CharType
    ,tvfields.Nullable
    ,tvfields.CommentString
    ,tvfields.TotalDigits(FORMAT 'Z9') AS DecimalTotalDigits
    ,tvfields.ImpliedPoint(FORMAT 'Z9') AS DecimalFractionalDigits
    ,idcol.AvailValue
    ,idcol.StartValue
    ,idcol.MinValue
    ,idcol.MaxValue
    ,idcol.Increment
    ,idcol.Cyc
FROM DBC.TVM
JOIN DBC.tvfields ON tvm.tvmid = tvfields.tableid
JOIN DBC.Dbase ON tvm.DatabaseId = dbase.DatabaseId
LEFT JOIN DBC.idcol ON idcol.TableId = tvm.tvmid
where dbase.DatabaseName='{0}'
order by tvm.TVMName,tvfields.FieldID;
";

        // since dll isn't distributed and we can't ref it, use reflection
        private const string assemblyMissing = @"It appears SqlSpec could not load Teradata.Client.Provider.dll.  
This dll is used by SqlSpec to connect to your Teradata server.  
You can download it here: http://www.teradata.com/downloadcenter
It's part of the Teradata .NET Data Provider component.

After installing Teradata .NET Data Provider, you must copy 
Teradata.Client.Provider.dll to the directory where SqlSpec.exe 
is installed.";

        /// <summary>
        /// Integer corresponding to the first part of a version number,
        /// e.g. 12 if it is 12.00.00.05
        /// </summary>
        int majorVersion;

        /// <summary>
        /// Returns one row per indexed column, ordered so that all rows of one index are contiguous
        /// and its columns come in position order. FetchIndexes relies on this order to build each
        /// index's keys list. An unnamed index gets a name from its table and index number: table
        /// Orders, index number 2 becomes "Orders_2". {0} is filled with the escaped database name.
        /// </summary>
        static string indexQuery = @"
select 
    TableName
    ,IndexType
    ,UniqueFlag
    ,coalesce(IndexName, TRIM(TableName) || '_' || TRIM(IndexNumber)) as IndexName
    ,ColumnName
    ,ColumnPosition
    ,CreateTimeStamp
    ,LastAlterTimeStamp
from dbc.indices where DatabaseName='{0}'
order by TableName, IndexNumber, ColumnPosition;
";

        /// <summary>
        /// Forwards every option to the base class. The body then forces sampleSortOrder to "none"
        /// whatever the caller passed. It also sets platform, which the DDL and dependency steps in
        /// GetXmlImpl receive.
        /// </summary>
        public TeradataDoc(string connectionString, int timeout, int sampleRowsTable, int sampleRowsView, int maxCharsForSampleRowCell, bool parseXmlComments, bool omitSystemObjects, bool showPermissions, int whatsNewHours, DocumentDetail detail, string sampleSortOrder, System.Xml.XmlDocument configXML) :
            base(connectionString, timeout, sampleRowsTable, sampleRowsView, maxCharsForSampleRowCell, parseXmlComments, omitSystemObjects, showPermissions, whatsNewHours, detail, sampleSortOrder, configXML)
        {
            this.sampleSortOrder = "none";
            platform = Platform.Teradata;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal; for example,
        /// O'Brien becomes O''Brien. Null stays null, and String.Format renders a null argument as
        /// an empty string, so the where clause then compares with ''.
        /// </summary>
        static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Runs the fetch steps in a fixed order on one open connection. Every step after
        /// FetchTables looks up elements that earlier steps created, so reordering them would leave
        /// columns, keys and code with no parent to attach to.
        /// </summary>
        XmlDocument GetXmlImpl()
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<database/>");

            using (IDbConnection conn = GetConnection(base.connectionString))
            {
                // One command object serves every step, and each step overwrites CommandText.
                // Every reader is disposed by its own using block before the next ExecuteReader is
                // issued on the same connection.
                using( IDbCommand c = conn.CreateCommand() )
                {
                    // Any exception from setting the timeout is ignored, which leaves the
                    // command's default timeout in effect.
                    try
                    {
                        c.CommandTimeout = base.timeout;
                    }
                    catch { }

                    conn.Open();

                    OnProgress(new ProgressEventArgs("Fetching server properties"));
                    // This step must come first. It sets DatabaseName, which every later query and
                    // SHOW statement formats into its SQL, and it fills the root element's
                    // attributes.
                    FetchProperties(conn, c, xml);

                    // Tables and views share one pair of queries, so either flag fetches both.
                    // FetchColumns must follow FetchTables because it attaches rows to the
                    // elements FetchTables created.
                    if (Util.GetDetail(detail, DocumentDetail.Table) || Util.GetDetail(detail, DocumentDetail.View))
                    {
                        OnProgress(new ProgressEventArgs("Fetching tables"));
                        FetchTables(c, xml);

                        OnProgress(new ProgressEventArgs("Fetching columns"));
                        FetchColumns(c, xml);
                    }

                    // Foreign keys, and indexes below, attach only to table elements with xtype
                    // 'U'. Without the Table or View detail those elements don't exist, so these
                    // steps add nothing.
                    if (Util.GetDetail(detail, DocumentDetail.ForeignKey))
                    {
                        OnProgress(new ProgressEventArgs("Fetching foreign keys"));
                        FetchForeignKeys(c, xml);
                    }

                    if (Util.GetDetail(detail, DocumentDetail.Index))
                    {
                        OnProgress(new ProgressEventArgs("Fetching indexes", 35));
                        FetchIndexes(c, xml);
                    }

                    // DDL is fetched whenever XML comments will be parsed, even if no DDL detail
                    // was requested. The parse step that follows works on the document built so
                    // far.
                    if (parseXmlComments || Util.ShouldFetchDDL(detail, platform))
                    {
                        OnProgress(new ProgressEventArgs("Fetching DDL", 50));
                        FetchCode(c, xml);
                    }

                    if (parseXmlComments)
                    {
                        OnProgress(new ProgressEventArgs("Parsing xml comments", 50));
                        // Runs after FetchCode, so the code elements it may read are already
                        // attached.
                        DatabaseSpecGenerator.DoParseXmlComments(xml);
                    }

                    if (Util.GetDetail(detail, DocumentDetail.Dependency))
                    {
                        OnProgress(new ProgressEventArgs("Fetching dependencies", 55));
                        // Dependencies are found with regular expressions over the document built
                        // so far. This step comes after the DDL step, so any code elements fetched
                        // there are already in place.
                        Util.FetchDependenciesUsingRegularExpressions(xml, null, Platform.Teradata);
                    }

                    // Only sampleRowsTable is tested here. A failure in this step is logged and
                    // the document is still returned, whereas exceptions from the earlier steps
                    // propagate to GetXml.
                    if (sampleRowsTable > 0 )
                    {
                        OnProgress(new ProgressEventArgs("Fetching sample rows", 70));
                        try
                        {
                            // can't seem to get percentages working
                            FetchSampleRows(c, xml, "select * from {1} sample {0}");
                        }
                        catch (Exception e)
                        {
                            this.LogException(e);
                        }
                    }
                }
            }

            return xml;
        }

        /// <summary>
        /// Attaches DDL to each kind of object by issuing one SHOW statement per matching element.
        /// A kind with no matching elements sends no queries.
        /// </summary>
        void FetchCode(IDbCommand c, XmlDocument xml)
        {
            // need to show sql for tables, views, triggers, procedures 
            FetchCode(c, xml, @"SHOW TABLE {0}.{1}", @"/database/table[@xtype='U']", "name", true);
            FetchCode(c, xml, @"SHOW VIEW {0}.{1}", @"/database/table[@xtype='V']", "name", true);
            FetchCode(c, xml, @"SHOW TRIGGER {0}.{1}", @"/database/table/trigger", "name", true);
            FetchCode(c, xml, @"SHOW PROCEDURE {0}.{1}", @"/database/procedure[@xtype='P']", "name", true);
            // Functions are matched by xtype FN, TF or AF, which GetXtypeFromKind produces for
            // kinds F, S, R, A and B.
            FetchCode(c, xml, @"SHOW SPECIFIC FUNCTION {0}.{1}", @"/database/procedure[@xtype='FN' or @xtype='TF' or @xtype='AF']", "name", true);
            FetchCode(c, xml, @"SHOW MACRO {0}.{1}", @"/database/macro", "name", true);
        }
        /// <summary>
        /// For each node the xpath selects, the method formats the query with the database name and
        /// the node's attribute, or with the attribute alone when prefixWithDbName is false. For
        /// example, database Sales and view v_orders give "SHOW VIEW Sales.v_orders".
        /// </summary>
        void FetchCode(IDbCommand c, XmlDocument xml, string query, string xpath, string attribute, bool prefixWithDbName)
        {
            XmlNodeList nl = xml.SelectNodes(xpath);
            foreach (XmlElement x in nl)
            {
                c.CommandText = currentQuery = prefixWithDbName ? String.Format(query, DatabaseName, x.GetAttribute(attribute)) : String.Format(query, x.GetAttribute(attribute));
                try
                {
                    using (IDataReader r = c.ExecuteReader())
                    {
                        string sql = String.Empty;
                        // The rows are joined with no separator added, so the text comes back
                        // exactly as the server split it.
                        while (r.Read()) // multiline result
                        {
                            sql += r.GetString(0);
                        }
                        // An empty result adds no code element, so the node keeps no code child.
                        if (!String.IsNullOrEmpty(sql))
                        {
                            XmlElement e = xml.CreateElement("code");
                            e.InnerText = sql;
                            x.AppendChild(e);
                        }
                    }
                }
                catch (Exception e)
                {
                    // The error is logged per object and the loop goes on, so one failing SHOW
                    // does not stop the statements for the remaining objects.
                    LogException(e);
                }
            }
        }

        /// <summary>
        /// Turns the rows of indexQuery into index elements, each with a keys list and column
        /// children. Primary and unique types also get one constraint element per column. Rows are
        /// grouped under their table element.
        /// </summary>
        void FetchIndexes(IDbCommand c, XmlDocument xml)
        {
            c.CommandText = currentQuery = String.Format(indexQuery, EscapeLiteral(this.DatabaseName));
            using (IDataReader r = c.ExecuteReader())
            {
                int tableNameOrd = r.GetOrdinal("TableName");
                int indexOrd = r.GetOrdinal("IndexName");
                int indexTypeOrd = r.GetOrdinal("IndexType");
                int uniqueOrd = r.GetOrdinal("UniqueFlag");
                int columnOrd = r.GetOrdinal("ColumnName");
                int colPosOrd = r.GetOrdinal("ColumnPosition");
                int createdOrd = r.GetOrdinal("CreateTimeStamp");
                int modifiedOrd = r.GetOrdinal("LastAlterTimeStamp");

                while (r.Read())
                {
                    string tableName = r.GetString(tableNameOrd).Trim();

                    // A row is dropped when its TableName matches no table element with xtype 'U'.
                    // Indexes on views, or on objects missing from the document, therefore never
                    // appear.
                    XmlElement p = xml.SelectSingleNode(String.Format("/database/table[@xtype='U' and @name={0}]", Util.FixStringForXpathAttribute(tableName))) as XmlElement;
                    if (p != null) // skipped if it doesn't have its own row
                    {
                        string indexType = r.GetString(indexTypeOrd).Trim();
                        r.GetString(uniqueOrd).Trim();
                        string indexName_short = r.GetString(indexOrd).Trim();
                        string columnName = r.GetString(columnOrd).Trim();
                        int columnPosition = r.GetInt32(colPosOrd);
                        DateTime created = r.GetDateTime(createdOrd);
                        DateTime modified = r.GetDateTime(modifiedOrd);

                        // Looks for the element an earlier row already created for this index
                        // within the same table. Because of the query's order, the first column of
                        // each index creates it and later columns reuse it.
                        XmlElement indexEle = p.SelectSingleNode(String.Format("index[@shortname={0}]", Util.FixStringForXpathAttribute(indexName_short))) as XmlElement;
                        if (indexEle == null)
                        {
                            indexEle = xml.CreateElement("index");
                            indexEle.SetAttribute("indexType", indexType);
                            indexEle.SetAttribute("xtype", "INDEX");

                            indexEle.SetAttribute("name", String.Format(twoPartName, tableName, indexName_short));
                            indexEle.SetAttribute("shortname", indexName_short);
                            indexEle.SetAttribute("table", tableName);
                            // Only types U and K set these flags on the index element. Primary
                            // index types P and Q do not, although they do get a primary key
                            // constraint below.
                            if (indexType == "U")
                                indexEle.SetAttribute("isUnique", "1");
                            if (indexType == "K")
                                indexEle.SetAttribute("isPrimaryKey", "1");
                            // The description comes from GetIndexDescription and is empty for
                            // codes that method does not list.
                            indexEle.SetAttribute("description", GetIndexDescription(indexType, tableName));

                            // DateTime.ToString uses the current culture, so the format of these
                            // values depends on the machine running the export.
                            indexEle.SetAttribute("created", created.ToString());
                            indexEle.SetAttribute("modified", modified.ToString());

                            p.AppendChild(indexEle);
                        }

                        // Builds a comma-separated key list in column position order. For example,
                        // columns CustId then OrderDate give "CustId, OrderDate".
                        string keys = indexEle.GetAttribute("keys");
                        indexEle.SetAttribute("keys", String.IsNullOrEmpty(keys) ? columnName : keys + ", " + columnName);

                        // add column attribute also
                        XmlElement columnEle = xml.CreateElement("column");
                        columnEle.SetAttribute("name", columnName);
                        // Every index column is recorded as ascending, because this code has no
                        // source for sort direction.
                        columnEle.SetAttribute("descending", "False"); // default every name to ascending
                        indexEle.AppendChild(columnEle);

                        // add constraint if type is primary key or unique
                        if (indexType == "K" || indexType == "P" || indexType == "Q" || indexType == "U")
                        {
                            XmlElement keyConstraintEle = xml.CreateElement("constraint");
                            keyConstraintEle.SetAttribute("parent", tableName); // for finding the table it belongs to
                            keyConstraintEle.SetAttribute("name", String.Format(twoPartName, tableName, indexName_short));
                            keyConstraintEle.SetAttribute("shortname", indexName_short);
                            keyConstraintEle.SetAttribute("colName", columnName);
                            keyConstraintEle.SetAttribute("ordinal", columnPosition.ToString());
                            if (indexType == "K" || indexType == "P" || indexType == "Q")
                            {
                                keyConstraintEle.SetAttribute("type", "PRIMARY KEY");
                                keyConstraintEle.SetAttribute("isPrimaryKey", "1");
                                keyConstraintEle.SetAttribute("description", "primary key");
                            }
                            if (indexType == "U")
                            {
                                keyConstraintEle.SetAttribute("type", "UNIQUE KEY");
                                keyConstraintEle.SetAttribute("isUnique", "1");
                            }
                            p.AppendChild(keyConstraintEle);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Builds the text stored in an index's description attribute: a phrase for the IndexType
        /// code followed by the table name. For example, "S" on Orders gives "Secondary on Orders".
        /// Codes not listed return an empty string.
        /// </summary>
        string GetIndexDescription(string indexType, string tableName)
        {
            switch (indexType)
            {
                case "P":
                    return "Nonpartitioned Primary on " + tableName;
                case "Q":
                    return "Partitioned Primary on " + tableName;
                case "S":
                    return "Secondary on " + tableName;
                case "J":
                    return "join index on " + tableName;
                case "N":
                    return "hash index on " + tableName;

                //The rows for a primary key index (type K or U) and a foreign key index (type R) describe:

                //    The user-assigned index name, including PK_, UK_, and FK_
                //    The column orderings
                //    The columns in the key or index.

                case "K":
                    return "primary key on " + tableName;
                case "U":
                    return "unique constraint on " + tableName;
                case "V":
                    return "value ordered secondary on " + tableName;
                case "H":
                    return "hash ordered ALL covering secondary on " + tableName;
                case "O":
                    return "valued ordered ALL covering secondary on " + tableName;
                case "I":
                    return "ordering column of a composite secondary index on " + tableName;
                case "M":
                    return "Multi-column statistics on " + tableName;
                case "D":
                    return "Derived column partition statistics on " + tableName;
                case "1":
                    return "field1 column of a join or hash index on " + tableName;
                case "2":
                    return "field2 column of a join or hash index on " + tableName;
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Runs colQuery, which joins DBC.TVM, tvfields and Dbase and left-joins idcol, for the
        /// escaped database name. Rows come ordered by object name and FieldID, so each parent
        /// receives its columns or parameters in field order.
        /// </summary>
        void FetchColumns(IDbCommand c, XmlDocument xml)
        {
            c.CommandText = currentQuery = String.Format(colQuery, EscapeLiteral(this.DatabaseName));
            using (IDataReader r = c.ExecuteReader())
            {
                int col = r.FieldCount;

                int kindOrd = r.GetOrdinal("TableKind");
                int dbOrd = r.GetOrdinal("DatabaseName");
                int tableOrd = r.GetOrdinal("ObjectName");
                int typeOrd = r.GetOrdinal("ColumnType");
                int commentOrd = r.GetOrdinal("CommentString");
                int columnOrd = r.GetOrdinal("ColumnName");
                int inoutOrd = r.GetOrdinal("SPParameterType");

                while (r.Read())
                {
                    // The kind decides the element name. For example, kind T maps to xtype U and
                    // produces a column, while kind P maps to P and produces a param.
                    string xtype = GetXtypeFromKind(r.GetString(kindOrd).Trim());
                    string nodeName = xtype == "U" || xtype == "V" || xtype == "INDEX" ? "column" : "param";

                    XmlElement colEle = xml.CreateElement(nodeName);

                    colEle.SetAttribute("name", r.GetString(columnOrd));

                    if (!r.IsDBNull(typeOrd))
                    {
                        // The same translated text is written to both datatype and type. The code
                        // is trimmed first, so a padded code such as "I " still matches "I".
                        colEle.SetAttribute("datatype", DataTypeFromAbbreviation(r.GetString(typeOrd).Trim()));
                        colEle.SetAttribute("type", DataTypeFromAbbreviation(r.GetString(typeOrd).Trim()));
                    }
                    Util.GetCell(colEle, "ordinal", r, "FieldID");
                    Util.GetCell(colEle, "defaultValue", r, "DefaultValue");
                    Util.GetCell(colEle, "length", r, "MaxLength");
                    Util.GetCell(colEle, "allowNull", r, "Nullable");

                    // Direction codes in either case map to in, out or in/out. An empty code or
                    // any other value leaves inOut unset.
                    if (!r.IsDBNull(inoutOrd))
                    {
                        string direction = r.GetString(inoutOrd);
                        switch (direction)
                        {
                            case "":
                                break;
                            case "I":
                            case "i":
                                colEle.SetAttribute("inOut", "in");
                                break;
                            case "O":
                            case "o":
                                colEle.SetAttribute("inOut", "out");
                                break;
                            case "IO":
                            case "io":
                                colEle.SetAttribute("inOut", "in/out");
                                break;
                        }
                    }
                    string db = r.GetString(dbOrd);
                    string table = r.GetString(tableOrd);
                    string comment = r.IsDBNull(commentOrd) ? null : r.GetString(commentOrd);
                    // Columns of tables and views are attached by shortname and xtype. Every other
                    // xtype, including INDEX and unknown kinds, is looked up among procedure
                    // elements instead.
                    if (xtype == "U" || xtype == "V")
                    {
                        // A non-empty column comment is stored as an extended property keyed by
                        // column name and table.
                        if (!String.IsNullOrEmpty(comment))
                            Util.AddExtendedProperty(xml, comment, r.GetString(columnOrd), "COLUMN", table);

                        // The shortname is escaped for the xpath, like the name lookups elsewhere
                        // in this file. A row with no matching element is dropped.
                        XmlNode n = xml.SelectSingleNode(String.Format("/database/table[@shortname={0} and @xtype='{1}']", Util.FixStringForXpathAttribute(table), xtype));
                        if (n != null)
                            n.AppendChild(colEle);
                    }
                    else
                    {
                        // Parameter comments are stored the same way, but under the PARAMETER
                        // object type.
                        if (!String.IsNullOrEmpty(comment))
                            // no column in table to save
                            Util.AddExtendedProperty(xml, comment, r.GetString(columnOrd), "PARAMETER", table);

                        XmlNode n = xml.SelectSingleNode(String.Format("/database/procedure[@shortname={0} and @xtype='{1}']", Util.FixStringForXpathAttribute(table), xtype));
                        if (n != null)
                            n.AppendChild(colEle);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one foreign key constraint per row of DBC.All_RI_Children for this database. A row
        /// is attached only when its child table exists as an element with xtype 'U'.
        /// </summary>
        void FetchForeignKeys(IDbCommand c, XmlDocument xml)
        {
            c.CommandText = currentQuery = string.Format("select * from DBC.All_RI_Children where ChildDB='{0}'", EscapeLiteral(DatabaseName));
            using (IDataReader r = c.ExecuteReader())
            {
                int parentColumn = r.GetOrdinal("ParentTable");
                int childColumn = r.GetOrdinal("ChildTable");
                int indexNameOrdinal = r.GetOrdinal("IndexName"); // sometimes an account doesn't have rights to see the IndexName

                while (r.Read())
                {
                    string child = r.GetString(childColumn).Trim();
                    XmlNode n = xml.SelectSingleNode(String.Format("/database/table[@xtype='U' and @name={0}]", Util.FixStringForXpathAttribute(child)));
                    if (n != null)
                    {
                        XmlElement cEle = xml.CreateElement("constraint");
                        string name = r.IsDBNull(indexNameOrdinal) ? null : r.GetString(indexNameOrdinal);
                        // When IndexName is null or empty, the name falls back to child.parent.
                        // For example, child Orders and parent Customers give "Orders.Customers".
                        if (String.IsNullOrEmpty(name))
                            name = String.Format(twoPartName, r.GetString(childColumn).Trim(), r.GetString(parentColumn).Trim());

                        cEle.SetAttribute("name", name);
                        Util.GetCell(cEle, "shortname", r, "IndexName");
                        Util.GetCell(cEle, "parent", r, "ChildTable");
                        Util.GetCell(cEle, "colName", r, "ChildKeyColumn");
                        Util.GetCell(cEle, "refTable", r, "ParentTable");
                        Util.GetCell(cEle, "refColumn", r, "ParentKeyColumn");
                        cEle.SetAttribute("type", "FOREIGN KEY");
                        cEle.SetAttribute("isForeignKey", "1");
                        // The description uses the trimmed table names, for example "foreign key
                        // from Orders to Customers".
                        cEle.SetAttribute("description", String.Format("foreign key from {0} to {1}", r.GetString(childColumn).Trim(), r.GetString(parentColumn).Trim()));
                        n.AppendChild(cEle);
                    }
                }
            }
        }

        /// <summary>
        /// Creates one element per dbc.tables row of this database, skipping the names ALL and
        /// Next, and appends it to the root in name order. A second query then sums CurrentPerm per
        /// table to record a size.
        /// </summary>
        void FetchTables(IDbCommand c, XmlDocument xml)
        {
            // TableName,     DataBaseName, TableKind=K, RequestText,     CommentString
            // table_schema  TABLE_CATALOG  U           VIEW_DEFINITION   COMMENTS
            // table_name    TABLE_SCHEMA   F,E,V,T,M,N  CHECK_OPTION      FUNCTION_CREATE_STMT
            // column_name   CHECK_OPTION   CTV I        IS_UPDATABLE      VIEW_CREATE_STMT
            // type_name     IS_UPDATABLE   G            IS_UPDATEABLE     GLOP_CREATE_STMT
            // is_nullable                  O,M          RECORD_FORMAT     MULTISET_CREATE_STMT
            // data_type                    P,G          LANGUAGE          PROCEDURE_CREATE_STMT
            // char_octet_length            R            PARAMETER LIST    TRIGGER_CREATE_STMT
            //                              V            WITH CHECK OPTION VIEW_CREATE_STMT
            c.CommandText = currentQuery = String.Format("select * from dbc.tables where databasename='{0}' and TableName not in ('ALL','Next') order by TableName", EscapeLiteral(DatabaseName));
            using (IDataReader r = c.ExecuteReader())
            {
                int col = r.FieldCount;

                int kindOrd = r.GetOrdinal("TableKind");
                int defOrd = r.GetOrdinal("RequestText");
                int commentOrd = r.GetOrdinal("CommentString");
                int nameOrd = r.GetOrdinal("TableName");

                while (r.Read())
                {
                    string kind = r.GetString(kindOrd).Trim();
                    string xtype = GetXtypeFromKind(kind);
                    string tableName = r.GetString(nameOrd).Trim();

                    // The xtype attribute set here is what every later XPath lookup filters on.
                    XmlElement tableNode = xml.CreateElement(Util.NodeNameFromType(xtype));
                    tableNode.SetAttribute("xtype", xtype);
                    // name and shortname both come from TableName, so lookups by either attribute
                    // compare against the same value.
                    Util.GetCell(tableNode, "name", r, "TableName");
                    Util.GetCell(tableNode, "shortname", r, "TableName");
                    Util.GetCell(tableNode, "owner", r, "CreatorName");
                    Util.GetCell(tableNode, "version", r, "Version");
                    Util.GetCell(tableNode, "created", r, "CreateTimeStamp");
                    Util.GetCell(tableNode, "modified", r, "LastAlterTimeStamp");

                    string comment = r.IsDBNull(commentOrd) ? null : r.GetString(commentOrd);

                    // A non-empty object comment becomes an extended property whose object type is
                    // derived from the xtype.
                    if (!String.IsNullOrEmpty(comment))
                        Util.AddExtendedProperty(xml, comment, tableName, Util.GetObjectTypeFromXtype(xtype), null);

                    xml.DocumentElement.AppendChild(tableNode);
                }
            }

            // yikes, this dog-slow on CurrentPerm, but there's no other way to get size
            c.CommandText  = currentQuery= String.Format(@"select tablename,sum(currentperm) from dbc.tablesize where databasename='{0}' group by databasename,tablename", EscapeLiteral(DatabaseName));
            // Sums the perm space of all rows for each table name. Results go only to table
            // elements with xtype 'U'.
            using (IDataReader r = c.ExecuteReader())
            {
                while (r.Read())
                {
                    string tableName = r.GetString(0).Trim();
                    // This is an unboxing cast, so it works only if the provider returns the sum
                    // boxed as a double. Any other type throws InvalidCastException.
                    double size = (double)r.GetValue(1);
                    XmlElement n = (xml.SelectSingleNode(String.Format("/database/table[@xtype='U' and @name={0}]", Util.FixStringForXpathAttribute(tableName))) as XmlElement);
                    // Converts to kilobytes and truncates toward zero. For example, 1,572,863 /
                    // 1024 = 1535.99, which is stored as 1535.
                    if (n != null)
                        n.SetAttribute("datasizeKB", ((int)(size / 1024)).ToString());
                }
            }
        }

        /// <summary>
        /// Maps an IndexType code to a short description without a table name. Codes not listed
        /// give "unknown".
        /// </summary>
        string GetIndexDescFromType(string abbr)
        {
            switch (abbr)
            {
                case "P": return "nonpartitioned primary";
                case "Q": return "partitioned primary";
                case "S": return "secondary";
                case "J": return "join index";
                case "N": return "hash index";
                case "K": return "primary key";
                case "U": return "unique constraint";
                case "V": return "value ordered secondary";
                case "H": return "hash ordered ALL covering secondary";
                case "O": return "valued ordered ALL covering secondary";
                case "I": return "ordering column of a composite secondary index";
                case "M": return "multi-column statistics";
                case "D": return "derived column partition statistics";
                default: return "unknown";
            }
        }

        /// <summary>
        /// Translates a TableKind code into the xtype that elements are tagged with and that later
        /// steps match on. The input must already be trimmed, since padded codes would fall through
        /// to the default.
        /// </summary>
        string GetXtypeFromKind(string kind)
        {
            switch (kind)
            {
                // Id  Kind                                         
                // A   Authorization user for external routines       0100
                // B   Authorization user for external procedures    0200
                // D   Database                                       DBC
                // E   External stored procedure                     X      
                // F   Function                                       FN
                // G   Trigger                                        TR
                // R   Table function                                 TF
                // S   Method that is not an instance method of a type FN
                // U   User-defined data type                         UDT
                // V   View                                           V
                // M   Macro                                          MACRO
                // P   Stored procedure                               P
                // N   ?                                              INDEX, NUSI index
                // I   Valid index                                    INDEX
                // O   NoPI table, Unknown                            U, USER TABLE
                // Q   Queue Table                                    U, queue tables stored in DBC.TABLES are represented with TableKind = ‘Q’.
                // T   Table                                          U
                // H   Instance or constructor method                 INSTANCE_CONSTRUCTOR_METHOD
                // J   Journal                                        JOURNAL
                // X   Authorization                                  AUTH
                // Y   GLOP (Gsets?)                                  GLOP
                case "A": case "B": return "AF";
                // The database kind D is mapped to PACKAGE.
                case "D": return "PACKAGE";
                case "E": return "X";
                case "F": return "FN";
                case "G": return "TR";
                case "R": return "TF";
                case "S": return "FN";
                case "U": return "UDT";
                case "V": return "V";
                case "M": return "MACRO";
                case "P": return "P";
                case "N": case "I": return "INDEX";
                // Kinds O, Q and T are all treated as user tables, so they receive columns,
                // indexes, keys and a size.
                case "O": case "Q": case "T": return "U";
                case "H": return "INSTANCE_CONSTRUCTOR_METHOD";
                case "J": return "JOURNAL";
                case "X": return "AUTH";
                case "Y": return "GLOP";
                default:
                    // An unknown kind is reported as progress and returned unchanged. For example,
                    // kind "Z" becomes xtype "Z", and its column rows are then looked up among
                    // procedure elements.
                    OnProgress(String.Format("unknown TableKind {0}", kind));
                    return kind;
            }
        }

        /// <summary>
        /// Turns a trimmed FieldType code into display text. Codes not listed return "unknown".
        /// </summary>
        string DataTypeFromAbbreviation(string abbreviation)
        {
            switch (abbreviation)
            {
                // An empty code maps to a fixed CHAR(2) description rather than to "unknown".
                case "": return "CHAR(2) LATIN UPPERCASE NOT CASESPECIFIC";
                case "AT": return "ANSI Time";
                case "BF": return "byte";
                case "BO": return "blob";
                case "BS": return "Binary String (family type)";
                case "BV": return "varbyte";
                case "CF": return "char";
                case "CO": return "clob";
                case "CS": return "Character String (family type)";
                case "CV": return "varchar";
                case "D": return "decimal";
                case "DA": return "date";
                case "DH": return "Day-Hour";
                case "DI": return "day";
                case "DM": return "Day-Minute";
                case "DS": return "Day-Second";
                case "DT": return "Date Tag (family tag)";
                case "DY": return "day";
                case "F": return "float";
                case "HM": return "Hour-Minute";
                case "HR": return "Hour";
                case "HS": return "Hour-Second";
                case "I": return "int";
                case "I1": return "byteint";
                case "I2": return "smallint";
                case "I8": return "bigint";
                case "LF": return "Pre-TD12.0 Character Fixed Locale (Kanji1 or Latin)";
                case "LV": return "Pre-TD12.0 Character Varying Locale (Kanji1 or Latin)";
                case "MI": return "Minute";
                case "MO": return "Month";
                case "MS": return "Minute to Second";
                case "NM": return "Number Tag (family code)";
                case "PD": return "PERIOD(DATE)";
                case "PM": return "PERIOD(TIMESTAMP(n) WITH TIME ZONE)";
                case "PS": return "PERIOD(TIMESTAMP(n))";
                case "PT": return "PERIOD(TIME(n))";
                case "PZ": return "PERIOD(TIME(n) WITH TIME ZONE)";
                case "SC": return "Second";
                case "SZ": return "Timestamp with Time Zone";
                case "TM": return "Time Tag (family code)";
                case "TS": return "Timestamp without Time Zone";
                case "TZ": return "ANSI Time with Time Zone";
                case "UF": return "Character Fixed Unicode";
                case "UT": return "User Defined Type";
                case "UV": return "Character Varying Unicode";
                case "YI": return "Year Interval (family code)";
                case "YM": return "Year-Month";
                case "YR": return "Year";
                default: return "unknown";
            }

        }

        /// <summary>
        /// Reads the server version and data source from connection properties, sets majorVersion
        /// and DatabaseName, and writes the root attributes. This must run before any query that
        /// uses DatabaseName.
        /// </summary>
        private void FetchProperties(IDbConnection connection, IDbCommand c, XmlDocument xml)
        {
            string serverVersion = Util.GetProperty("ServerVersion", connection).ToString().Trim();

            OnProgress(new ProgressEventArgs("Teradata server version: " + serverVersion, 1));

            string ss = serverVersion.Substring(0, serverVersion.IndexOf('.'));
            majorVersion = Convert.ToInt32(ss);

            // Datasource is IP:port
            string dataSource = Util.GetProperty("DataSource", connection).ToString().Trim();

            // Every later query and SHOW statement is scoped to this database.
            DatabaseName = connection.Database; // from connectionString "Database"

            xml.DocumentElement.SetAttribute("name", connection.Database);
            xml.DocumentElement.SetAttribute("version", serverVersion);
            xml.DocumentElement.SetAttribute("server", dataSource);
            // Uses local time formatted with the current culture.
            xml.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());
        }

        /// <summary>
        /// Creates the provider's connection type by reflection, passing the connection string to
        /// its constructor. The as cast yields null if the created object is not an IDbConnection.
        /// </summary>
        static IDbConnection GetConnection(string connstr)
        {
            Assembly asm = GetTeradataClientAssembly();
            return asm.CreateInstance("Teradata.Client.Provider.TdConnection", false, BindingFlags.CreateInstance, null, new object[] { connstr }, null, null) as IDbConnection;
        }

        private static Assembly GetTeradataClientAssembly()
        {
            // Loads the file only from the directory of the executing assembly. When the file is
            // absent, Assembly.LoadFrom throws FileNotFoundException, which GetXml turns into the
            // install message.
            return Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Teradata.Client.Provider.dll"));
        }

        /// <summary>
        /// Reports whether the provider file loads. Any exception from loading counts as not
        /// installed.
        /// </summary>
        public static bool IsTeradataClientInstalled()
        {
            try
            {
                GetTeradataClientAssembly();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Every failure is rethrown wrapped in an ApplicationException. A missing provider file
        /// gets the install instructions, and all other errors get the last query that was sent.
        /// </summary>
        public override XmlDocument GetXml()
        {
            try
            {
                return GetXmlImpl();
            }
            catch (Exception e)
            {
                // Both the exception type and a message containing the provider name must match.
                // Any other missing file falls through to the last-query message.
                if (e is FileNotFoundException && e.Message.Contains("Teradata.Client.Provider"))
                {
                    throw new ApplicationException(assemblyMissing, e);
                }
                else
                    throw new ApplicationException(String.Format("Error occured for Teradata, last query:\r\n\r\n{0}", this.currentQuery), e);
            }
        }
    }
}
