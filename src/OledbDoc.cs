/*
 * Turns the schema of an OLE DB data source into an XmlDocument rooted at a database element.
 * GetXml opens a connection and stamps name, server, version and provider on the root.
 * FetchEverything then reads the provider's schema rowsets for types, tables, columns, indexes,
 * views, procedures, check and foreign-key constraints, guarding each step so a failure is logged
 * and the rest continue. Later passes work on the built document: FixDdl copies code attributes
 * into elements, FetchWhatsNew lists recent objects, and FixColumnTypes swaps numeric type ids for
 * names from the type elements fetched first. Derived classes call FetchEverything and
 * FetchSampleRows on their own connection.
 */
using System;
using System.Web ;
using System.Collections.Generic;
using Syrenor.Visible;
using System.Data;
using System.Xml;
using System.IO;
using System.Security.Principal  ;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Data.OleDb;

namespace Syrenor.SqlSpec
{
    /// <summary>
    /// Document doctor to create xml file to a generic OLEDB based database
    /// Access (ACE/JET engine) or Sql Server
    /// </summary>
    class OledbDoc : DocBase
    {
        /// <summary>
        /// Passes the permission flag of detail to the base class as its includePermission
        /// argument. It also stores the platform, which controls how procedures are emitted and
        /// whether dependency scanning runs.
        /// </summary>
        public OledbDoc(string connectionString, int whatsNewHours, Syrenor.Visible.DocumentDetail detail, Syrenor.Visible.Platform platform, int sampleRowsTable, int sampleRowsView, int maxCharsForSampleRowCell, int timeout, bool parseXmlComments, bool omitSystemObjects, string sampleSortOrder, XmlDocument configXML)
            : base(
            connectionString,
            timeout,
            sampleRowsTable,
            sampleRowsView,
            maxCharsForSampleRowCell,
            parseXmlComments,
            omitSystemObjects,
            Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Permission),   // includePermission
            whatsNewHours,
            detail,
            sampleSortOrder,
            configXML)
        {
            this.platform = platform;
            this.sampleSortOrder = "none"; // not supported by Jet engine, it fails when parsing query to sort subselect; avoid another problem entirely by not supporting it
        }

        /// <summary>
        /// Wraps the whole build so any failure that escapes the guarded fetch steps, such as a
        /// failed Open, is rethrown with the text held in currentQuery; the original exception is
        /// kept as the inner exception.
        /// </summary>
        public override XmlDocument GetXml()
        {
            try
            {
                return GetXmlImpl();
            }
            catch (Exception e)
            {
                throw new ApplicationException(string.Format("Error occured, last query:\r\n\r\n{0}", currentQuery), e);
            }
        }

        private XmlDocument GetXmlImpl()
        {
            System.Data.OleDb.OleDbConnection conn = null;
            using (conn = new System.Data.OleDb.OleDbConnection(connectionString))
            {
                conn.Open();

                XmlDocument xml = new XmlDocument();
                xml.LoadXml("<database/>");
                // The name falls back in order: conn.Database, then the data source file name
                // without extension, then UNKNOWN. For example, a data source of C:\data\Sales.mdb
                // with an empty Database gives Sales.
                string dbName = conn.Database;
                if (string.IsNullOrEmpty(dbName))
                {
                    dbName = System.IO.Path.GetFileNameWithoutExtension(conn.DataSource);
                }
                if (string.IsNullOrEmpty(dbName))
                {
                    dbName = "UNKNOWN";
                }

                xml.DocumentElement.SetAttribute("name", dbName);
                // Here the server attribute is the raw data source string, not a host name taken
                // from a UNC path as in the Access variant.
                xml.DocumentElement.SetAttribute("server", conn.DataSource);
                xml.DocumentElement.SetAttribute("serverVersion", conn.ServerVersion);
                xml.DocumentElement.SetAttribute("provider", conn.Provider);
                xml.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());

                FetchEverything(xml, conn);
                      
                return xml;
            }
        }

        /// <summary>
        /// Order matters here. Provider_Types must come first because FixColumnTypes at the end
        /// maps column type ids through those type elements. Tables must exist before checks, whose
        /// elements are attached under table nodes found by XPath. Each optional step runs only
        /// when its detail flag is set, and a failure in it is logged while the remaining steps
        /// still run.
        /// </summary>
        protected void FetchEverything(XmlDocument xml, System.Data.OleDb.OleDbConnection c)
        {
            try
            {
                // Type elements are what FixColumnTypes uses; if this fails, column type
                // attributes keep their raw ids.
                FetchGeneral(OleDbSchemaGuid.Provider_Types, "type", xml, c);
            }
            catch (Exception e)
            {
                LogException("Failed to fetch types.", e);
            }

            if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Table))
            {
                OnProgress(new ProgressEventArgs("Fetching tables", 1));
                try
                {
                    FetchTables(xml, c);
                }
                catch (Exception e)
                {
                    LogException("Failed to fetch tables.", e);
                }
            }

            if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.View))
            {
                OnProgress(new ProgressEventArgs("Fetching views", 1));
                try
                {
                    FetchViews(xml, c);
                }
                catch (Exception e)
                {
                    LogException("Failed to fetch views.", e);
                }
            }

            if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Procedure))
            {
                OnProgress(new ProgressEventArgs("Fetching procedures", 1));
                try
                {
                    FetchProcedures(xml, c);
                }
                catch (Exception e)
                {
                    LogException("Failed to fetch procedures.", e);
                }
            }

            if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Constraint))
            {
                OnProgress(new ProgressEventArgs("Fetching constraints", 1));
                try
                {
                    FetchChecks(xml, c);
                }
                catch (Exception e)
                {
                    LogException("Failed to fetch constraints.", e);
                }
            }

            if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.ForeignKey))
            {
                OnProgress(new ProgressEventArgs("Fetching foreign keys", 1));
                try
                {
                    // Referential constraints become root-level referential_constraint elements,
                    // separate from the foreign-key constraint elements that FetchTables attaches
                    // under tables.
                    FetchGeneral(OleDbSchemaGuid.Referential_Constraints, "referential_constraint", xml, c);
                }
                catch (Exception e)
                {
                    LogException("Failed to fetch foreign keys.", e);
                }
            }

            // Runs after every fetch that can put a code attribute on an element, so each of those
            // elements gets its code child.
            FixDdl(xml);

            // Dependency scanning is skipped for Access; for other platforms it is handed to Util
            // with no connection.
            if (this.platform != Platform.Access && Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Dependency))
            {
                OnProgress(new ProgressEventArgs("Fetching dependencies", 1));
                try
                {
                    Util.FetchDependenciesUsingRegularExpressions(xml, null, this.platform);
                }
                catch (Exception e)
                {
                    LogException("Failed to fetch dependencies.", e);
                }
            }
            // Runs only when a positive number of hours is configured; zero or a negative value
            // turns the recent-change list off.
            if (whatsNewHours > 0)
            {
                try
                {
                    FetchWhatsNew(xml);
                }
                catch (Exception e)
                {
                    LogException("Failed to fetch recent changes.", e);
                }
            }

            // Last step, after all column elements exist; type names come from the type elements
            // fetched at the start.
            FixColumnTypes(xml);


        }

        /// <summary>
        /// Appends sample rows to every table in the document
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="sc"></param>
        protected void FetchSampleRows(XmlDocument xml, System.Data.OleDb.OleDbConnection sc)
        {
            // Opens the connection if it is not already open, so callers may pass a closed one.
            if (sc.State != System.Data.ConnectionState.Open)
            {
                sc.Open();
            }
    
            using (System.Data.OleDb.OleDbCommand selectCmd = sc.CreateCommand())
            {
                string tableName = string.Empty;
                // Every table element is sampled, including views and, under Access, procedures,
                // because FetchViews and FetchProcedures also emit table elements.
                XmlNodeList nl = xml.SelectNodes("/database/table");
                for (int i = 0; i < nl.Count; i++)
                {
                    // tableName is declared outside the try so the error message below can name
                    // the table that failed.
                    tableName = nl[i].Attributes["name"].Value;
              
                    try
                    {
                        // Bracket quoting with ] doubled keeps odd names valid, for example a]b
                        // becomes [a]]b]. The query text is also stored in currentQuery for error
                        // reporting.
                        selectCmd.CommandText = currentQuery = string.Format("select top {0} * from [{1}]", sampleRowsTable, tableName.Replace("]", "]]"));
                        using (IDataReader reader = selectCmd.ExecuteReader())
                        {
                            // The rows element is attached to the table only after the reader has
                            // been read to the end, so a table that fails midway gets no partial
                            // rows.
                            XmlElement rows = xml.CreateElement("rows");
                            while (reader.Read())
                            {
                                XmlElement row = xml.CreateElement("row");
                                int fieldCount = reader.FieldCount;
                                for (int n = 0; n < fieldCount; n++)
                                {
                                    XmlElement col = xml.CreateElement("col");
                                    string value = null;
                                    try
                                    {
                                        reader.GetDataTypeName(n);
                                        // Database nulls are shown as the text NULL; a value that
                                        // cannot be read is replaced by the exception message
                                        // instead of failing the row.
                                        value = reader.IsDBNull(n) ? "NULL" : reader.GetValue(n).ToString();
                                    }
                                    catch (Exception e)
                                    { 
                                        value = e.Message; 
                                    }
                                    // With maxCharsForSampleRowCell set to 5, abcdefgh becomes
                                    // abcde...; values at or under the limit are kept whole.
                                    if (value.Length > maxCharsForSampleRowCell)
                                    {
                                        value = value.Substring(0, maxCharsForSampleRowCell) + "...";
                                    }
                                    // The value goes through Util.ReplaceInvalidChars before it is
                                    // stored as an attribute.
                                    col.SetAttribute("value", Util.ReplaceInvalidChars(value));
                                    row.AppendChild(col);
                                }
                                rows.AppendChild(row);
                            }
                            nl[i].AppendChild(rows);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing table is reported as a progress message and the loop moves on
                        // to the next table.
                        OnProgress(new ProgressEventArgs(string.Format("Unable to fetch sample rows for {0}, Error: {1}", tableName, e.Message), 10));
                    }       
                }
            }
        }

        /// <summary>
        /// Takes the host part of a UNC path in upper case, for example \\fileserver\share\db.mdb
        /// gives FILESERVER. For local paths, or an empty host, it falls back to the local machine
        /// name.
        /// </summary>
        protected static string GetServerNameFromPathForAccess(string s)
        {
            string serverName = null;
            if (s.StartsWith(@"\\"))
            {
                int pos = s.IndexOf('\\', 2);
                serverName = s.Substring(2, pos - 2).ToUpper();
            }
            if (string.IsNullOrEmpty(serverName))
            {
                serverName = Environment.MachineName;
            }
            return serverName;
        }

        /// <summary>
        /// Adds a root-level recentChange element for each table or procedure whose created or
        /// modified time lies within whatsNewHours of now. A missing timestamp stays at
        /// DateTime.MinValue, and an object with neither timestamp is ignored.
        /// </summary>
        protected void FetchWhatsNew(XmlDocument xml)
        {
            DateTime currentTime = DateTime.Now;
            XmlNodeList nl = xml.SelectNodes("/database/table | /database/procedure");
            for (int i = 0; i < nl.Count; i++)
            {
                // Both xtype and name are read without a null check, so each selected element is
                // expected to carry them.
                string xtype = nl[i].Attributes["xtype"].Value;
                string name = nl[i].Attributes["name"].Value;
                DateTime minCreated = DateTime.MinValue;
                DateTime minModified = DateTime.MinValue;
                if (nl[i].Attributes["created"] != null)
                {
                    minCreated = Convert.ToDateTime(nl[i].Attributes["created"].Value);
                }
                if (nl[i].Attributes["modified"] != null)
                {
                    minModified = Convert.ToDateTime(nl[i].Attributes["modified"].Value);
                }
                if (minCreated > DateTime.MinValue || minModified > DateTime.MinValue)
                {
                    // An object is skipped only when both its creation and its modification are at
                    // least whatsNewHours old; a missing timestamp counts as very old. For
                    // example, with 24 hours, an object created 100 hours ago and modified 2 hours
                    // ago is kept.
                    TimeSpan ts = currentTime - minCreated;
                    if (ts.TotalHours >= whatsNewHours)
                    {
                        if ((currentTime - minModified).TotalHours >= whatsNewHours)
                        {
                            continue;
                        }
                    }

                    XmlElement recentChange = xml.CreateElement("recentChange");
                    recentChange.SetAttribute("xtype", xtype);
                    recentChange.SetAttribute("name", name);
                    if (minCreated > DateTime.MinValue)
                    {
                        recentChange.SetAttribute("created", minCreated.ToString());
                    }
                    if (minModified > DateTime.MinValue)
                    {
                        recentChange.SetAttribute("modified", minModified.ToString());
                    }
                    // isnew is set to True for every entry, whether the match came from created or
                    // modified.
                    recentChange.SetAttribute("isnew", true.ToString());
                    xml.DocumentElement.AppendChild(recentChange);
                }
            }
        }

        /// <summary>
        /// Finds dependencies of views and procedures on tables and views by name
        /// </summary>
        /// <param name="xml"></param>
        protected void FetchDependencies(XmlDocument xml)
        {
            // Collects table names and lowercased view and procedure definitions, then records a
            // dependency whenever a name appears as a substring of a definition. Tables are linked
            // to views, and tables and views to procedures. Matching is plain case-insensitive
            // containment, so a name found inside a longer identifier also counts.
            List<string> tableNames = new List<string>();
            Dictionary<string, string> viewDict = new Dictionary<string, string>();
            Dictionary<string, string> procedureDict = new Dictionary<string, string>();
            XmlNodeList nlTable = xml.SelectNodes("/database/table/@table_name");
            foreach (XmlNode xn in nlTable)
            {
                tableNames.Add(xn.Value);
            }
            nlTable = xml.SelectNodes("/database/view");
            foreach (XmlElement xel in nlTable)
            {
                if (xel.Attributes["view_definition"] != null)
                {
                    // Only elements with a definition are kept. Dictionary.Add throws when two
                    // views share a table_name, or two procedures share a procedure_name, which
                    // ends the whole scan.
                    viewDict.Add(xel.Attributes["table_name"].Value, xel.Attributes["view_definition"].Value.ToLower());
                }
            }
            nlTable = xml.SelectNodes("/database/procedure");
            foreach (XmlElement xel in nlTable)
            {
                if (xel.Attributes["procedure_definition"] != null)
                {
                    procedureDict.Add(xel.Attributes["procedure_name"].Value, xel.Attributes["procedure_definition"].Value.ToLower());
                }
            }
            // Find table <- view
            foreach (string vk in viewDict.Keys)
            {
                foreach (string s in tableNames)
                {
                    if (viewDict[vk].Contains(s.ToLower()))
                    {
                        // s -> vk
                        AddDependency(xml, s, "U", vk, "V");
                    }
                }
            }
            // Find procedure <- table and/or view
            foreach (string pk in procedureDict.Keys)
            {
                foreach (string t in tableNames)
                {
                    if (procedureDict[pk].Contains(t.ToLower()))
                    {
                        // t -> pk
                        AddDependency(xml, t, "U", pk, "P");
                    }
                }
                foreach (string v in viewDict.Keys)
                {
                    if (procedureDict[pk].Contains(v.ToLower()))
                    {
                        // v -> pk
                        AddDependency(xml, v, "V", pk, "P");
                    }
                }
             }
        }

        /// <summary>
        /// Copies every row of a schema rowset into a root-level element named elementName, with
        /// attributes set by Util.SetAttributes. Any exception is swallowed here, and the wrapper
        /// already logs schema failures and returns an empty table.
        /// </summary>
        protected void FetchGeneral(Guid guid, string elementName, XmlDocument xml, System.Data.OleDb.OleDbConnection connection)
        {
            try
            {
                DataTable dt = GetOleDbSchemaTableWrapper(connection, guid, new object[0]);
                foreach (DataRow dr in dt.Rows)
                {
                    XmlElement elem = xml.CreateElement(elementName);
                    Util.SetAttributes(dt, dr, elem);
                    xml.DocumentElement.AppendChild(elem);
                }
            }
            catch { }
        }

        /// <summary>
        /// Queries the Foreign_Keys rowset once per user table, with that table as the third
        /// restriction, which in OLE DB is the primary-key table name. Each row becomes a
        /// constraint element marked as a foreign key and is attached to the user table named in
        /// its parent attribute. Rows whose parent matches no user table are dropped.
        /// </summary>
        protected void FetchForeignKeys(XmlDocument xml, System.Data.OleDb.OleDbConnection sc)
        {
            XmlNodeList nl = xml.SelectNodes("/database/table[@xtype='U']");
            foreach (XmlElement table in nl)
            {
                string tablename = table.GetAttribute("name");
                DataTable dbSchemaTable = GetOleDbSchemaTableWrapper(sc, OleDbSchemaGuid.Foreign_Keys, new string[]{null,null, tablename});
                foreach (DataRow dr in dbSchemaTable.Rows)
                {
                    XmlElement elem = xml.CreateElement("constraint");
                    Util.SetAttributes(dbSchemaTable, dr, elem);
                    elem.SetAttribute("isForeignKey", "1");
                    elem.SetAttribute("type", "FOREIGN KEY");
                    XmlNode parent = xml.SelectSingleNode(string.Format("/database/table[@xtype='U' and @name={0}]", Util.FixStringForXpathAttribute(elem.GetAttribute("parent"))));
                    if (parent != null)
                    {
                        parent.AppendChild(elem);

                        string fkComment = elem.GetAttribute("comment");
                        if (!string.IsNullOrEmpty(fkComment))
                        {
                            Util.AddExtendedProperty(xml, fkComment, elem.GetAttribute("name"), "CONSTRAINT", tablename);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For Access, each procedure becomes a table element with xtype V and its comment is
        /// registered as a VIEW, so later table passes such as FixColumnTypes and sample rows
        /// handle it like a view. Other platforms get a procedure element with xtype P.
        /// </summary>
        protected void FetchProcedures(XmlDocument xml, System.Data.OleDb.OleDbConnection connection)
        {
            DataTable dbSchemaTable = GetOleDbSchemaTableWrapper(connection, OleDbSchemaGuid.Procedures, new object[0]);
            foreach (DataRow dr in dbSchemaTable.Rows)
            {
                XmlElement elem = xml.CreateElement(platform == Platform.Access ? "table" : "procedure");
                elem.SetAttribute("xtype", platform == Platform.Access ? "V" : "P");
                Util.SetAttributes(dbSchemaTable, dr, elem);

                string comment = elem.GetAttribute("comment");
                string name = elem.GetAttribute("name");
                if (!string.IsNullOrEmpty(comment))
                {
                    Util.AddExtendedProperty(xml, comment, name, platform == Platform.Access ? "VIEW" : "PROCEDURE", null);
                }

                xml.DocumentElement.AppendChild(elem);

                // The Columns rowset restrictions are catalog, schema, table and column; only the
                // table name is given, so all columns of the object come back.
                DataTable dbSchemaTable2 = GetOleDbSchemaTableWrapper(connection, OleDbSchemaGuid.Columns, new string[]{null,null,name,null});
                foreach (DataRow dr2 in dbSchemaTable2.Rows)
                {
                    XmlElement elem2 = xml.CreateElement("column");
                    Util.SetAttributes(dbSchemaTable2, dr2, elem2);
                    elem.AppendChild(elem2);

                    comment = elem2.GetAttribute("comment");
                    if (!string.IsNullOrEmpty(comment))
                    {
                        Util.AddExtendedProperty(xml, comment, elem2.GetAttribute("name"), "COLUMN", name);
                    }
                }
            }
        }

        /// <summary>
        /// Views become table elements with xtype V holding their columns as children; comments on
        /// the view and its columns are registered as extended properties.
        /// </summary>
        protected void FetchViews(XmlDocument xml, System.Data.OleDb.OleDbConnection connection)
        {
            DataTable dbSchemaTable = GetOleDbSchemaTableWrapper(connection, OleDbSchemaGuid.Views, new object[0]);
            foreach (DataRow dr in dbSchemaTable.Rows)
            {
                XmlElement elem = xml.CreateElement("table");
                elem.SetAttribute("xtype", "V");
                Util.SetAttributes(dbSchemaTable, dr, elem);

                string comment = elem.GetAttribute("comment");
                string name = elem.GetAttribute("name");
                if (!string.IsNullOrEmpty(comment))
                {
                    Util.AddExtendedProperty(xml, comment, name, "VIEW", null);
                }

                DataTable dbSchemaTable2 = GetOleDbSchemaTableWrapper(connection, OleDbSchemaGuid.Columns, new string[]{null,null,name,null});
                foreach (DataRow dr2 in dbSchemaTable2.Rows)
                {
                    XmlElement elem2 = xml.CreateElement("column");
                    Util.SetAttributes(dbSchemaTable2, dr2, elem2);
                    elem.AppendChild(elem2);

                    comment = elem2.GetAttribute("comment");
                    if (!string.IsNullOrEmpty(comment))
                    {
                        Util.AddExtendedProperty(xml, comment, elem2.GetAttribute("name"), "COLUMN", name);
                    }
                }
                xml.DocumentElement.AppendChild(elem);
            }
        }

        protected void FetchTables(XmlDocument xml, System.Data.OleDb.OleDbConnection connection)
        {
            // The TABLE restriction on the table type leaves out system tables and views. Each row
            // becomes a table element with xtype U holding its columns and, when index detail is
            // on, its indexes.
            DataTable dbSchemaTable = GetOleDbSchemaTableWrapper(connection, OleDbSchemaGuid.Tables, new object[]{null, null, null, "TABLE"});
            foreach (DataRow dr in dbSchemaTable.Rows)
            {
                XmlElement elem = xml.CreateElement("table");
                elem.SetAttribute("xtype", "U");
                Util.SetAttributes(dbSchemaTable, dr, elem);

                string comment = elem.GetAttribute("comment");
                string name = elem.GetAttribute("name");
                if (!string.IsNullOrEmpty(comment))
                {
                    Util.AddExtendedProperty(xml, comment, name, "TABLE", null);
                }

                // Columns are looked up by the raw TABLE_NAME value from the row, not by the name
                // attribute.
                DataTable dbSchemaTable2 = GetOleDbSchemaTableWrapper(connection, OleDbSchemaGuid.Columns, new object[]{null,null,dr["TABLE_NAME"],null});
                foreach (DataRow dr2 in dbSchemaTable2.Rows)
                {
                    XmlElement elem2 = xml.CreateElement("column");
                    Util.SetAttributes(dbSchemaTable2, dr2, elem2);
                    elem.AppendChild(elem2);
                    
                    comment = elem2.GetAttribute("comment");
                    if (!string.IsNullOrEmpty(comment))
                    {
                        Util.AddExtendedProperty(xml, comment, elem2.GetAttribute("name"), "COLUMN", name);
                    }
                }
 
                if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Index))
                {
                    string server = xml.DocumentElement.GetAttribute("server");
                    string dbName = xml.DocumentElement.GetAttribute("name");

                    // The Indexes rowset takes the table name as its fifth restriction and returns
                    // one row per index column, so a multi-column index appears several times.
                    DataTable dbSchemaTable3 = GetOleDbSchemaTableWrapper(connection, OleDbSchemaGuid.Indexes, new object[]{null, null, null, null, dr["TABLE_NAME"]});
                    foreach (DataRow dr3 in dbSchemaTable3.Rows)
                    {
                        XmlElement elem3 = xml.CreateElement("index");
                        elem3.SetAttribute("xtype", "INDEX");
                        Util.SetAttributes(dbSchemaTable3, dr3, elem3);

                        // Index names are qualified by their table, for example Orders.PrimaryKey,
                        // so equal index names on different tables stay distinct in the document.
                        string indexName = elem.GetAttribute("name") + "." + elem3.GetAttribute("name");
                        elem3.SetAttribute("name", indexName);
                        // Only the first row of each index is added; later rows for the same index
                        // are skipped here, and their columns are filled in by FetchIndexColumns.
                        if (elem.SelectSingleNode(string.Format("index[@name={0}]", Util.FixStringForXpathAttribute(indexName))) == null)
                        {
                            elem.AppendChild(elem3);

                            comment = elem3.GetAttribute("comment");
                            if (!string.IsNullOrEmpty(comment))
                            {
                                Util.AddExtendedProperty(xml, comment, elem3.GetAttribute("name"), "INDEX", name);
                            }

                            // Records that the index depends on its table, both on the same
                            // platform, server and database.
                            Util.AddDependency(xml, platform, server, dbName, name, "U", platform, server, dbName, indexName, "INDEX");
                        }
                    }
                }

                xml.DocumentElement.AppendChild(elem);
            }
            // These passes run after the loop because they find table elements by XPath, so every
            // table must already be appended to the root.
            if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.ForeignKey))
            {
                FetchForeignKeys(xml, connection);
            }
            if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Index))
            {
                FetchIndexColumns(xml, connection);
            }
        }

        /// <summary>
        /// For each user table, reads the Indexes rowset again and adds one column element per row
        /// under the matching index element from FetchTables, found by its table-qualified name.
        /// Rows of primary-key or unique indexes also add a constraint element to the table, one
        /// per index column, so a two-column primary key yields two constraint elements with the
        /// same name.
        /// </summary>
        protected void FetchIndexColumns(XmlDocument xml, System.Data.OleDb.OleDbConnection sc)
        {
            XmlNodeList nl = xml.SelectNodes("/database/table[@xtype='U']");
            for (int i = 0; i < nl.Count; i++)
            {
                DataTable dt = GetOleDbSchemaTableWrapper(sc, OleDbSchemaGuid.Indexes, new object[]{null,null,null,null,((XmlElement)nl[i]).GetAttribute("name")});
                foreach (DataRow dr in dt.Rows)
                {
                    string tableName = dr["TABLE_NAME"].ToString();
                    string indexName = dr["INDEX_NAME"].ToString();
                    string columnName = dr["COLUMN_NAME"].ToString();
                    string ordinalPos = dr["ORDINAL_POSITION"].ToString();
                    bool isPrimaryKey = Convert.ToBoolean(dr["PRIMARY_KEY"]);
                    bool isUnique = Convert.ToBoolean(dr["UNIQUE"]);
                    XmlNode parent = xml.SelectSingleNode(string.Format("/database/table[@xtype='U' and @name={0}]/index[@name={1}]", Util.FixStringForXpathAttribute(tableName), Util.FixStringForXpathAttribute(tableName + '.' + indexName)));
                    if (parent != null)
                    {
                        XmlElement elem = xml.CreateElement("column");
                        elem.SetAttribute("name", columnName);
                        elem.SetAttribute("ordinal", ordinalPos);
                        parent.AppendChild(elem);

                        if (isPrimaryKey || isUnique)
                        {
                            XmlElement elem2 = xml.CreateElement("constraint");
                            elem2.SetAttribute("parent", tableName);
                            elem2.SetAttribute("name", tableName + '.' + indexName);
                            elem2.SetAttribute("shortname", indexName);
                            elem2.SetAttribute("colName", columnName);
                            elem2.SetAttribute("ordinal", ordinalPos);
                            if (isPrimaryKey)
                            {
                                elem2.SetAttribute("type", "PRIMARY KEY");
                                elem2.SetAttribute("isPrimaryKey", "1");
                            }
                            else
                            {
                                elem2.SetAttribute("type", "UNIQUE KEY");
                                elem2.SetAttribute("isUnique", "1");
                            }
                            // The constraint goes on the table, which is the index element's
                            // parent, not on the index itself.
                            parent.ParentNode.AppendChild(elem2);
                        }

                        // handle index description
                        string clusteredAtt = elem.GetAttribute("isClustered");
                        bool clustered = !string.IsNullOrEmpty(clusteredAtt) && Convert.ToBoolean(clusteredAtt);
                        ((XmlElement)parent).SetAttribute("description", string.Format("{0}clustered, {1}unique {2} on {3}", clustered ? "" : "non-"
                            , isUnique ? "" : "non-", isPrimaryKey ? "primary key" : "index", tableName));
                    }
                }
            }
        }

        protected void FetchChecks(XmlDocument xml, System.Data.OleDb.OleDbConnection sc)
        {
            // In the Check_Constraints rowset the third, fourth and fifth columns are the
            // constraint name, check clause and description. The name, with brackets removed, is
            // split on dots into table and column, for example [Orders].[Qty] gives Orders and
            // Qty. Names without a dot, or whose table is not a user table in the document, are
            // skipped.
            DataTable dbSchemaTable = GetOleDbSchemaTableWrapper(sc, OleDbSchemaGuid.Check_Constraints, new object[0]);
            foreach (DataRow dr in dbSchemaTable.Rows)
            {
                // eg. startdate] > [CHECK_CK_publishers    <- included '[' inside name
                string name = dr[2].ToString();
                // eg. startdate] > [CHECK_CK_publishers -> startdate, CHECK_CK_publishers
                string[] sa = name.Replace("[", "").Replace("]", "").Split('.');
                if (sa.Length > 1)
                {
                    // table name
                    string s = sa[0];
                    XmlNode parent = xml.SelectSingleNode(string.Format("/database/table[@xtype='U' and @name={0}]", Util.FixStringForXpathAttribute(s)));
                    if (parent != null)
                    {
                        string constraintColName = sa[1];
                        XmlElement versionInfo2 = xml.CreateElement("constraint");
                        versionInfo2.SetAttribute("hasCheck", "1");
                        versionInfo2.SetAttribute("name", dr[2].ToString());
                        versionInfo2.SetAttribute("column", constraintColName);
                        XmlElement code = xml.CreateElement("code");
                        // The stored code is the column name followed directly by the check clause
                        // text, with no separator added.
                        code.InnerText = constraintColName + dr[3].ToString();
                        versionInfo2.AppendChild(code);

                        string checkComment = dr[4].ToString();
                        if (!string.IsNullOrEmpty(checkComment))
                        {
                            // The comment is registered under the raw constraint name, brackets
                            // included, with the table as parent.
                            Util.AddExtendedProperty(xml, checkComment, name, "CONSTRAINT", s);
                        }

                        parent.AppendChild(versionInfo2);
                    }
                }
            }
        }

        /// <summary>
        /// Copy the code attribute into a child element because otherwise if the ddl code has xsl code in it the xslt parser handles the angle brackets specially when they would look like html, so made an element
        /// </summary>
        /// <param name="xml"></param>
        protected void FixDdl(XmlDocument xml)
        {
            // Matches elements anywhere in the document; the code attribute itself is left in
            // place, so each such element carries the text twice.
            XmlNodeList nl = xml.SelectNodes("//*[@code]");
            foreach (XmlElement el in nl)
            {
                XmlElement code = xml.CreateElement("code");
                code.InnerText = el.GetAttribute("code");
                el.AppendChild(code);
            }
        }

        /// <summary>
        /// Expand, reformat view definition to avoid labels on the printout
        /// </summary>
        /// <param name="xml"></param>
        protected void FormatCodeForAccess(XmlDocument xml)
        {
            // Applies to every code element, including those made by FixDdl and FetchChecks. For
            // example, SELECT a, b FROM t INNER JOIN u ON t.x = u.x becomes SELECT, then an
            // indented a, then an indented , b FROM t, then INNER JOIN u, then an indented ON t.x
            // = u.x, each on its own line.
            XmlNodeList l = xml.SelectNodes("//code");
            for (int i = 0; i < l.Count; i++)
            {
                string s = l[i].InnerText;
                // Only one of the three select-list breaks applies; when DISTINCTROW or DISTINCT
                // is present, the break goes after that keyword instead of after SELECT.
                if (s.IndexOf(" DISTINCTROW ") > -1)
                {
                    s = s.Replace(" DISTINCTROW ", " DISTINCTROW\r\n    ");
                }
                else if (s.IndexOf(" DISTINCT ") > -1)
                {
                    s = s.Replace(" DISTINCT ", " DISTINCT\r\n    ");
                }
                else
                {
                    s = s.Replace("SELECT ", "SELECT\r\n    ");
                }
                s = s.Replace(" INNER ", "\r\nINNER ");
                // Every comma gets a line break, including commas inside function arguments or
                // string literals.
                s = s.Replace(",", "\r\n    ,");
                s = s.Replace(" ON ", "\r\n    ON ");
                l[i].InnerText = s;
            }
        }

        protected void FixColumnTypes(XmlDocument xml)
        {
            // Maps each column's type attribute to the name of the type element whose type
            // attribute has the same value; columns with no match keep their id. Views and, under
            // Access, procedures are included because they are table elements too.
            XmlNodeList nl = xml.SelectNodes("/database/table/column");
            foreach (XmlElement elem in nl)
            {
                string typeid = elem.GetAttribute("type");
                XmlNode elemType = xml.SelectSingleNode(string.Format("/database/type[@type='{0}']", typeid));
                if (elemType != null)
                {
                    elem.SetAttribute("type", ((XmlElement)elemType).GetAttribute("name"));

                    // make flags more friendly
                    string flags = elem.GetAttribute("flags");
                    // Read after the rename above, so the checks below compare against the
                    // provider's type name, not the id.
                    string elemTypeName = elem.GetAttribute("type");
                    string length = elem.GetAttribute("length");
                    // A Long column with flags value 90 is shown as AutoNumber; LongText and
                    // BigBinary with length 0 are shown as Memo and OLE Object with length max.
                    if (flags == "90" && elemTypeName == "Long")
                    {
                        elem.SetAttribute("type", "AutoNumber");
                    }
                    else if (elemTypeName == "LongText" && length == "0")
                    {
                        elem.SetAttribute("type", "Memo");
                        elem.SetAttribute("length", "max");
                    }
                    else if (elemTypeName == "BigBinary" && length == "0")
                    {
                        elem.SetAttribute("type", "OLE Object");
                        elem.SetAttribute("length", "max");
                    }
                }
            }
        }

        /// <summary>
        /// Any schema query failure is logged and turned into an empty DataTable, so callers that
        /// loop over its rows simply find none.
        /// </summary>
        protected DataTable GetOleDbSchemaTableWrapper(System.Data.OleDb.OleDbConnection conn, Guid schema, object[] restrictions)
        {
            try
            {
                return conn.GetOleDbSchemaTable(schema, restrictions);
            }
            catch (Exception e)
            {
                LogException("GetOleDbSchemaTable failed.", e);
            }
            return new DataTable();
        }

        /// <summary>
        /// Lists the user tables, views and procedures of several data sources, given as one string
        /// split on delimiter, as DatabaseObject entries tagged Access with xtypes U, V and P. A
        /// null or empty input gives an empty list. Schema calls here go straight to the
        /// connection, so a failing connection or query propagates to the caller.
        /// </summary>
        internal static List<DatabaseObject> GetAllObjects(string connectionStrings, char delimiter, bool useLocalMachineNameAsServerName)
        {
            List<DatabaseObject> objects = new List<DatabaseObject>();
            if (!string.IsNullOrEmpty(connectionStrings))
            {
                string[] connectionStringList = connectionStrings.Split(delimiter);
                foreach (string connectionString in connectionStringList)
                {
                    using (System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection(connectionString))
                    {
                        conn.Open();
                        string dbName = conn.Database;
                        if (string.IsNullOrEmpty(dbName))
                        {
                            dbName = System.IO.Path.GetFileNameWithoutExtension(conn.DataSource);
                        }
                        if (string.IsNullOrEmpty(dbName))
                        {
                            dbName = "UNKNOWN";
                        }
                        // With the flag set, the server comes from a UNC host or the machine name;
                        // otherwise it is the raw data source, with the machine name only as a
                        // fallback when that is empty.
                        string server = useLocalMachineNameAsServerName ? GetServerNameFromPathForAccess(conn.DataSource) : conn.DataSource;
                        if (string.IsNullOrEmpty(server))
                        {
                            server = Environment.MachineName;
                        }
                        
                        DataTable dbSchemaTable = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                        foreach (DataRow dr in dbSchemaTable.Rows)
                        {
                            objects.Add(new DatabaseObject(Platform.Access, server, dbName, "U", dr["table_name"].ToString()));
                        }
                        DataTable dbSchemaTable2 = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Views, new object[0]);
                        foreach (DataRow dr in dbSchemaTable2.Rows)
                        {
                            objects.Add(new DatabaseObject(Platform.Access, server, dbName, "V", dr["table_name"].ToString()));
                        }
                        DataTable dbSchemaTable3 = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Procedures, new object[0]);
                        foreach (DataRow dr in dbSchemaTable3.Rows)
                        {
                            objects.Add(new DatabaseObject(Platform.Access, server, dbName, "P", dr["procedure_name"].ToString()));
                        }
                    }
                }
            }
            return objects;
        }
    }
}
