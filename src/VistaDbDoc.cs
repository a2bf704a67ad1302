/*
 * Builds an XML document that describes a VistaDB database: server properties, tables, views,
 * columns, indexes, keys, procedures, functions, sample rows, DDL and dependencies. The VistaDB
 * provider is loaded by reflection from a DLL beside the running assembly, so connections and
 * schema tables are reached only through IDbConnection and a reflected GetSchema(string). GetXml
 * calls GetXmlImpl, which opens one connection and runs the Fetch methods in a fixed order. Each
 * later step finds its parent elements by XPath among the nodes that earlier steps appended under
 * the <database> root. The isVista40 flag is set from the server version before FetchCode reads
 * it, and currentQuery holds the latest SQL text for error messages; GetAllObjects separately
 * lists tables and views across several connection strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.IO;
using System.Reflection;
using Syrenor.Visible;
using System.Xml;
namespace Syrenor.SqlSpec
{
	/// <summary>
	/// VistaDB implementation of DocBase; connectionString, detail, the sample limits,
	/// omitSystemObjects, parseXmlComments, currentQuery, OnProgress and AddDependency come from
	/// the base class rather than being declared here.
	/// </summary>
	internal class VistaDbDoc : DocBase
	{
        /// <summary>
        /// Message prefix reported through OnProgress when FetchCode throws; the exception text is
        /// appended, and document generation carries on without DDL.
        /// </summary>
        const string ddlFailed =  "DDL generation failed. If you want DDL, place a copy of DataBuilder.exe in the same directory as SqlSpec.exe.  Exception follows:";
        /// <summary>
        /// Pattern template for FetchDependencies, where {0} is an escaped object name. Word
        /// boundaries stop "Orders" matching inside "OrdersArchive", and the apostrophe lookarounds
        /// stop a match on the quoted literal 'Orders'; a bracketed [Orders] still matches because
        /// '[' and ']' are not word characters.
        /// </summary>
        const string dependencyRegex = @"(?<!')\b{0}\b(?!')";
        /// <summary>
        /// Builds "table.index" names, e.g. Orders and IX_Date give "Orders.IX_Date"; used for the
        /// index name attribute and as the dependent name passed to AddDependency.
        /// </summary>
        const string twoPartName = "{0}.{1}";

        /// <summary>
        /// Set in GetXmlImpl from the server version string and passed to VistaDbScripter.Script by
        /// FetchCode, so it only holds a real value after GetXmlImpl has read the version.
        /// </summary>
        bool isVista40;

        /// <summary>
        /// Passes fixed values to DocBase: a command timeout of 120 and timing statistics off,
        /// along with the caller's other arguments.
        /// </summary>
        public VistaDbDoc(string connectionString, bool omitSystemObjects, int sampleRowsTable, int sampleRowsView,
                          int maxCharsForSampleRowCell, DocumentDetail detail, string sampleSortOrder, XmlDocument configXML)
            : base(connectionString, 120 /* commandTimeout */, sampleRowsTable, sampleRowsView,
                   maxCharsForSampleRowCell, false /* showTimingStatistics */, omitSystemObjects, false, 0,  detail, sampleSortOrder, configXML)
        {
            // Replaces whatever sort order the base stored from the sampleSortOrder argument, so
            // the caller's value is discarded; FetchSampleRows builds its query without any ORDER
            // BY.
            this.sampleSortOrder = "none";
            // Tags the output of this class as the VistaDB platform for the base.
            platform = Platform.VistaDB;
		}

        /// <summary>
        /// Reports whether the provider DLL can be loaded and a connection object constructed; any
        /// exception from loading or construction yields false. The connection is only constructed,
        /// never opened.
        /// </summary>
        internal static bool IsVistaDbInstalled()
        {
            try
            {
                GetConnection("Data Source=C:\foo.vdb3; Open Mode=SharedReadOnly");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Picks the provider assembly from the connection string. A string containing ".vdb4" in
        /// any letter case (it is lowercased first) loads VistaDB.4.dll, and anything else loads
        /// VistaDB.NET20.dll. Both DLLs are looked up in the directory of the executing assembly.
        /// The connection class is instantiated by reflection with the connection string as its
        /// single constructor argument.
        /// </summary>
        static IDbConnection GetConnection(string connstr)
        {
            //try to find a VistaDB.?.dll

            if (connstr.ToLower().Contains(".vdb4"))
            {
                Assembly a = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "VistaDB.4.dll"));
                // The "as" cast returns null rather than throwing if the created object does not
                // implement IDbConnection.
                return a.CreateInstance("VistaDB.Provider.VistaDBConnection", false, BindingFlags.CreateInstance, null,
                    new object[] { connstr }, null, null) as IDbConnection;
            }
            else
            {
                Assembly a = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "VistaDB.NET20.dll"));
                return a.CreateInstance("VistaDB.Provider.VistaDBConnection", false, BindingFlags.CreateInstance, null,
                    new object[] { connstr }, null, null) as IDbConnection;
            }
        }

        /// <summary>
        /// Wraps any failure from the whole document build in an ApplicationException whose message
        /// includes currentQuery. That is the last SQL text this class assigned before running a
        /// command, in FetchProcedures or FetchSampleRows. Schema lookups do not update it, so the
        /// query shown can come from an earlier step than the one that failed.
        /// </summary>
        public override XmlDocument GetXml()
        {
            try
            {
                return GetXmlImpl();
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Error occured, last query:\r\n\r\n{0}", currentQuery), ex);
            }
        }


        /// <summary>
        /// Runs every enabled section against one open connection and returns the filled document.
        /// Order matters: tables and views must exist before FetchColumns attaches columns by name,
        /// and indexes must exist before their columns and before FixUpConstraints. FetchCode runs
        /// after tables and indexes so it can append code under them. Procedure, function and DDL
        /// failures are reported through OnProgress and skipped; any other exception escapes to
        /// GetXml.
        /// </summary>
        XmlDocument GetXmlImpl()
        {
            using (IDbConnection connection = GetConnection(connectionString))
            {
                connection.Open();
                XmlDocument xml = new XmlDocument();
                xml.LoadXml("<database/>");
                // DataSource and ServerVersion are read by name through Util.GetProperty because
                // the concrete connection type is only known at runtime.
                string vdbpath = Util.GetProperty("DataSource", connection).ToString();
                string version = Util.GetProperty("ServerVersion", connection).ToString();
                isVista40 = Convert.ToDouble(version.ToLower().Replace("vistadb", "").Trim()) >= 4.0;

                // The root attributes come from the database file itself: the name is the file
                // name without its extension, and created is the file's creation time as seen on
                // this machine.
                xml.DocumentElement.SetAttribute("name", Path.GetFileNameWithoutExtension(vdbpath));
                xml.DocumentElement.SetAttribute("path", vdbpath);
                xml.DocumentElement.SetAttribute("version", version);
                xml.DocumentElement.SetAttribute("server", Environment.MachineName);
                xml.DocumentElement.SetAttribute("created", File.GetCreationTime(vdbpath).ToString());
                // Integer division truncates, so a 5000-byte file shows as "4 kb" and any file
                // under 1024 bytes as "0 kb".
                xml.DocumentElement.SetAttribute("size", (new FileInfo(vdbpath).Length / 1024).ToString() + " kb");
                FetchDatasourceInfo(xml, connection);

                if (Util.GetDetail(detail, DocumentDetail.Table))
                {
                    OnProgress(new ProgressEventArgs("Fetching tables", 15));
                    FetchTables(xml, connection);
                }

                if (Util.GetDetail(detail, DocumentDetail.View))
                {
                    OnProgress(new ProgressEventArgs("Fetching views", 15));
                    FetchViews(xml, connection);
                }

                // Columns are fetched when either tables or views are documented. AddColumn drops
                // rows whose table or view element was not created, so with only views selected
                // the table column rows are skipped.
                if (Util.GetDetail(detail, DocumentDetail.Table) || Util.GetDetail(detail, DocumentDetail.View))
                {
                    OnProgress(new ProgressEventArgs("Fetching table columns", 15));
                    FetchColumns(xml, connection);
                }

                if (Util.GetDetail(detail, DocumentDetail.Index))
                {
                    OnProgress(new ProgressEventArgs("Fetching indexes", 15));
                    FetchIndexes(xml, connection);
                    OnProgress(new ProgressEventArgs("Fetching index columns", 15));
                    FetchIndexColumns(xml, connection);
                }

                if (Util.GetDetail(detail, DocumentDetail.ForeignKey))
                {
                    OnProgress(new ProgressEventArgs("Fetching foreign keys", 15));
                    FetchForeignKeys(xml, connection);
                }

                // Runs whatever the detail flags say; it only reads index columns already in the
                // document, so without the Index section it adds nothing.
                FixUpConstraints(xml, connection);

                if (Util.GetDetail(detail, DocumentDetail.Procedure))
                {
                    OnProgress(new ProgressEventArgs("Fetching procedures", 15));
                    try
                    {
                        // sp_stored_procedures and sp_udf are read as table-valued sources with
                        // the same columns. The last argument becomes the xtype attribute that
                        // separates procedures ("P") from functions ("FN").
                        FetchProcedures(xml, connection, "sp_stored_procedures", "P");
                    }
                    catch (Exception ex)
                    {
                        // The failure is reported with the flag set, and the function, sample, DDL
                        // and dependency sections still run.
                        OnProgress(new ProgressEventArgs(Util.GetExceptionMessage("Failed to document procedures, error follows:",ex),true));
                    }
                }

                if (Util.GetDetail(detail, DocumentDetail.Function))
                {
                    OnProgress(new ProgressEventArgs("Fetching functions", 15));
                    try
                    {
                        FetchProcedures(xml, connection, "sp_udf", "FN");
                    }
                    catch (Exception ex)
                    {
                        OnProgress(new ProgressEventArgs(Util.GetExceptionMessage("Failed to document functions, error follows:",ex),true));
                        
                    }
                }
                
                // Sample rows are fetched only when the table sample count is positive; inside
                // FetchSampleRows, views use that same count.
                if (sampleRowsTable > 0)
                {
                    OnProgress(new ProgressEventArgs("Fetching sample rows", 60));
                    FetchSampleRows(xml, connection);
                }

                // DDL is also generated when parseXmlComments is set, not only when the DDL
                // section is requested.
                if (parseXmlComments || Util.GetDetail(detail, DocumentDetail.DDL))
                {
                    try
                    {
                        OnProgress(new ProgressEventArgs("Fetching DDL", 65));
                        // The scripter reads the database file by its path rather than through the
                        // open connection.
                        FetchCode(xml,vdbpath);
                    }
                    catch (Exception ex)
                    {
                        OnProgress(new ProgressEventArgs(Util.GetExceptionMessage(ddlFailed, ex), true));
                    }
                }

                if (Util.GetDetail(detail, DocumentDetail.Dependency))
                {
                    OnProgress(new ProgressEventArgs("Fetching dependencies", 66));
                    // this is a hacky way to do it, but VistaDB doesn't have any functions to tell you the dependencies
                    Util.FetchDependenciesUsingRegularExpressions(xml, null, Platform.VistaDB);
                }

                return xml;
            }
        }


        /// <summary>
        /// Maps a numeric parameter type code from the procedure sources to a SQL type name. A code
        /// with no case, such as 7, comes back as its decimal text "7", so the datatype attribute
        /// is never empty.
        /// </summary>
        string GetDataTypeFromInt(int datatypeInt)
        {
            switch (datatypeInt)
            {
                case 11:
                    return "bigint";
                case 17:
                    return "bit";
                case 1:
                    return "char";
                case 19:
                    return "datetime";
                case 14:
                    return "decimal";
                case 13:
                    return "float";
                case 20:
                    return "image";
                case 10:
                    return "int";
                case 15:
                    return "money";
                case 2:
                    return "nchar";
                case 6:
                    return "ntext";
                case 4:
                    return "nvarchar";
                case 12:
                    return "real";
                case 23:
                    return "smalldatetime";
                case 9:
                    return "smallint";
                case 16:
                    return "smallmoney";
                case 5:
                    return "text";
                case 24:
                    return "timestamp";
                case 8:
                    return "tinyint";
                case 22:
                    return "uniqueidentifier";
                case 21:
                    return "varbinary";
                case 3:
                    return "varchar";
                default:
                    return datatypeInt.ToString();
            }
        }
        /// <summary>
        /// Fills procedure or function elements in two passes over the same source. The first pass,
        /// with DISTINCT over name, description and body, creates one &lt;procedure&gt; per routine
        /// with its rebuilt CREATE text. The second pass reads every row again and turns each row's
        /// PARAM_* columns into a &lt;param&gt; under the element found by xtype and name. Rows
        /// naming no created element are skipped. Both passes set currentQuery so that GetXml can
        /// report the failing SQL.
        /// </summary>
        void FetchProcedures(XmlDocument xml, IDbConnection connection,  string source,  string xtype)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                
                command.CommandText = currentQuery = "SELECT distinct PROC_NAME, PROC_DESCRIPTION, PROC_BODY " +
                                       "FROM " + source + "()";
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        XmlElement proc = xml.CreateElement("procedure");

                        proc.SetAttribute("xtype", xtype);
                        Util.GetCell(proc, "name", reader, "PROC_NAME");
                        Util.GetCell(proc, "comment", reader, "PROC_DESCRIPTION");

                        XmlElement body = xml.CreateElement("code");
                        // The stored body lacks the CREATE header, so the header is rebuilt. For
                        // example, procedure GetOrders with body "  AS SELECT 1" becomes "CREATE
                        // PROCEDURE [GetOrders]", then a newline, then "AS SELECT 1". A function
                        // gets no newline between its bracketed name and its trimmed body.
                        body.InnerText = 
                        Util.ReplaceInvalidChars(//procedures are saved without the create information
                        "CREATE " + (xtype == "P" ? "PROCEDURE" : "FUNCTION")+
                        " [" + reader.GetString(reader.GetOrdinal("PROC_NAME")) + "]" +
                        ((xtype == "P") ? Environment.NewLine : "")  +
                        reader.GetString(reader.GetOrdinal("PROC_BODY")).TrimStart() );
                        proc.AppendChild(body);

                        xml.DocumentElement.AppendChild(proc);
                    }
                }
                command.CommandText = currentQuery = "SELECT * " +
                                       "FROM " + source + "()";
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The format string puts no quotes around {1}, so
                        // Util.FixStringForXpathAttribute supplies the quoted literal for the name
                        // in the predicate.
                        XmlNode table = xml.SelectSingleNode(
                            string.Format("/database/procedure[@xtype='{0}' and @name={1}]",
                                          xtype,
                                          Util.FixStringForXpathAttribute(
                                                reader.GetString(reader.GetOrdinal("PROC_NAME")))));
                        if (table != null)
                        {
                            XmlElement param = xml.CreateElement("param");
                            Util.GetCell(param, "name", reader,"PARAM_NAME");
                            Util.GetCell(param, "ordinal", reader, "PARAM_ORDER");
                            param.SetAttribute("datatype", GetDataTypeFromInt(Convert.ToInt32(reader.GetValue(reader.GetOrdinal("PARAM_TYPE")))));
                            Util.GetCell(param, "defaultValue", reader,"DEFAULT_VALUE");
                            // IS_PARAM_OUT true gives "out" and false gives "in"; there is no
                            // separate in/out value.
                            param.SetAttribute("inOut", reader.GetBoolean(reader.GetOrdinal("IS_PARAM_OUT")) ? "out" : "in");
                            table.AppendChild(param);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Attaches generated DDL to the table, view and index elements. VistaDbScripter.Script
        /// produces a script for the whole file. The script is split by plain substring search into
        /// statement lists, and each documented table's name is matched against them. Views share
        /// the table list because FetchViews also writes them as &lt;table&gt; elements.
        /// </summary>
        void FetchCode(XmlDocument xml, string filePath)
        {

            string ddl = VistaDbScripter.Script(filePath,isVista40);

            List<string> indexesDdl = new List<string>();
            List<string> tablesDdl = new List<string>();
            List<string> constraintDdl = new List<string>();

            // i'm too lazy to parse this, I just tokenize the ddl text and grab anyhting that starts pertitnent
            // "create table", "alter table", "create index"

            int offset = 0;
            // Each loop collects statements that start with a keyword and run through the next ';'
            // inclusive. For "CREATE TABLE [a] (x int); CREATE TABLE [b] (y int);" the first pass
            // takes index 0 up to the first ';'. The search then restarts from that ';', and the
            // second pass takes the [b] statement. A keyword with no later ';' ends the loop.
            int idx;
            while (true)
            {
                idx = ddl.IndexOf("CREATE TABLE", offset);
                if (idx < 0) break; // eof;
                offset = ddl.IndexOf(";", idx);
                if (offset < 0) break;
                // The length (offset - idx) + 1 keeps the semicolon in the stored statement.
                tablesDdl.Add(ddl.Substring(idx, (offset - idx) + 1));
            }

            offset = 0;
            while (true)
            {
                idx = ddl.IndexOf("CREATE VIEW", offset);
                if (idx < 0) break; // eof;
                offset = ddl.IndexOf(";", idx);
                if (offset < 0) break;
                // CREATE VIEW statements go into tablesDdl, so the table matching loop below also
                // finds view code.
                tablesDdl.Add(ddl.Substring(idx, (offset - idx) + 1));
            }

            offset = 0;
            while (true)
            {
                idx = ddl.IndexOf("ALTER TABLE", offset);
                if (idx < 0) break; // eof;
                offset = ddl.IndexOf(";", idx);
                if (offset < 0) break;
                constraintDdl.Add(ddl.Substring(idx, (offset - idx) + 1));
            }

            offset = 0;
            while (true)
            {
                idx = ddl.IndexOf("CREATE INDEX", offset);
                if (idx < 0) break; // eof;
                offset = ddl.IndexOf(";", idx);
                if (offset < 0) break;
                indexesDdl.Add(ddl.Substring(idx, (offset - idx) + 1));
            }


            XmlNodeList writtenTables = xml.SelectNodes("/database/table");
            for (int r = 0; r < writtenTables.Count; r++)
            {
                // Names are lowercased and bracketed, e.g. Orders becomes "[orders]". The match
                // then ignores case, and "[order]" cannot match inside "[orders]".
                string currTableName = writtenTables[r].Attributes["name"].Value.ToLower();
                currTableName = string.Format("[{0}]", currTableName);

                // first start with the table create query
                foreach (string tableDdl in tablesDdl)
                {
                    // Only the head of each statement is compared: 15 characters plus the
                    // bracketed name, e.g. 23 for "[orders]". That covers "create table [orders]"
                    // (21 characters), so a name that only appears later in a statement body does
                    // not count. The first matching statement wins.
                    string firstLine = tableDdl.Substring(0, Math.Min(tableDdl.Length, 15 + currTableName.Length)).ToLower();
                    if (firstLine.Contains(currTableName))
                    {
                        XmlElement code = xml.CreateElement("code");
                        code.InnerText = Util.ReplaceInvalidChars(tableDdl);
                        writtenTables[r].AppendChild(code);
                        break;
                    }
                }

                // ALTER TABLE text is appended only when the table got its CREATE statement. Only
                // the first matching ALTER TABLE is added, after a blank line.
                if (writtenTables[r].SelectSingleNode("code") != null)
                {
                    foreach (string alterTable in constraintDdl)
                    {
                        string firstLine = alterTable.Substring(0, Math.Min(alterTable.Length, 15 + currTableName.Length)).ToLower();
                        if (firstLine.Contains(currTableName))
                        {
                            writtenTables[r].SelectSingleNode("code").InnerText += string.Format("\r\n\r\n{0}", alterTable);
                            break;
                        }
                    }
                }

                // now fetch the index code
                XmlNodeList indexes = writtenTables[r].SelectNodes("index");
                for (int ind = 0; ind < indexes.Count; ind++)
                {
                    // Index short names are bracketed and lowercased like table names. Unlike the
                    // table check, the whole index statement is searched for both the table name
                    // and the index name.
                    string indshortname = indexes[ind].Attributes["shortname"].Value.ToLower();
                    indshortname = string.Format("[{0}]", indshortname);

                    foreach (string index in indexesDdl)
                    {
                        string ddlIndex = index.ToLower();
                        if (ddlIndex.Contains(currTableName) && ddlIndex.Contains(indshortname))
                        {
                            XmlElement code = xml.CreateElement("code");
                            code.InnerText = Util.ReplaceInvalidChars(index);
                            indexes[ind].AppendChild(code);
                            // The index element always gets its code. The table's own code text is
                            // extended with the index statement only when the table has a code
                            // element.
                            if (writtenTables[r].SelectSingleNode("code") == null) break; //table doesn't have componenets
                            writtenTables[r].SelectSingleNode("code").InnerText += string.Format("\r\n\r\n{0}", index);
                            break;
                        }
                    }
                    
                }
            }




        }



        /// <summary>
        /// Writes one serverProperty per column of the first row of the DATASOURCEINFORMATION
        /// schema, with the column name and the value as text. An empty schema table adds nothing,
        /// and any further rows are ignored.
        /// </summary>
        void FetchDatasourceInfo(XmlDocument xml, IDbConnection connection)
        {
            using (DataTable dt = GetSchema("DATASOURCEINFORMATION", connection))
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataColumn c in dt.Columns)
                    {
                        XmlElement value = xml.CreateElement("serverProperty");
                        value.SetAttribute("name", c.ColumnName);
                        value.SetAttribute("runValue", dt.Rows[0][c].ToString());
                        xml.DocumentElement.AppendChild(value);
                    }
                }
            }
        }
        #region tables, columns etc
        /// <summary>
        /// Adds one &lt;table&gt; per TABLES schema row. TABLE_TYPE passes through GetType, so the
        /// listed table-type strings become "U" and anything else keeps its raw text, which lookups
        /// for xtype 'U' will not match. A non-empty TABLE_DESCRIPTION is recorded with
        /// Util.AddExtendedProperty as a TABLE property.
        /// </summary>
        void FetchTables(XmlDocument xml, IDbConnection connection)
        {
            using (DataTable dt = GetSchema("TABLES",connection))
            {
                foreach (DataRow row in dt.Rows)
                {
                    string tbl = row["TABLE_NAME"].ToString();
                    // With omitSystemObjects set, only an entry named exactly "Database Schema" is
                    // skipped; the comparison is case-sensitive.
                    if (omitSystemObjects && tbl == "Database Schema" )
                        continue;

                    XmlElement table = xml.CreateElement("table");
                    table.SetAttribute("xtype", GetType(row["TABLE_TYPE"].ToString()));
                    table.SetAttribute("name", tbl);
                    xml.DocumentElement.AppendChild(table);
                    if (!string.IsNullOrEmpty(row["TABLE_DESCRIPTION"].ToString()))
                    {
                        Util.AddExtendedProperty(xml, row["TABLE_DESCRIPTION"].ToString(), row["TABLE_NAME"].ToString(), "TABLE", null);
                    }                    
                }
            }
        }

        /// <summary>
        /// Views are written as &lt;table&gt; elements with xtype "V", so the column, sample-row
        /// and code lookups on /database/table reach them too. CHECK_OPTION and IS_UPDATABLE are
        /// copied as text.
        /// </summary>
        void FetchViews(XmlDocument xml, IDbConnection connection)
        {
            using (DataTable dt = GetSchema("VIEWS",connection))
            {
                foreach (DataRow row in dt.Rows)
                {
                    XmlElement view = xml.CreateElement("table");
                    view.SetAttribute("xtype", "V");
                    view.SetAttribute("name", row["TABLE_NAME"].ToString());
                    view.SetAttribute("checkOption", row["CHECK_OPTION"].ToString());
                    view.SetAttribute("updatable", row["IS_UPDATABLE"].ToString());
                    xml.DocumentElement.AppendChild(view);
                    if (!string.IsNullOrEmpty(row["TABLE_DESCRIPTION"].ToString()))
                    {
                        Util.AddExtendedProperty(xml, row["TABLE_DESCRIPTION"].ToString(), row["TABLE_NAME"].ToString(), "VIEW", null);
                    }
                }
            }
        }

        /// <summary>
        /// COLUMNS rows attach to tables (xtype "U") and VIEWCOLUMNS rows attach to views (xtype
        /// "V"); VIEWCOLUMNS names its owner in VIEW_NAME rather than TABLE_NAME.
        /// </summary>
        void FetchColumns(XmlDocument xml, IDbConnection connection)
        {
            using (DataTable dt = GetSchema("COLUMNS",connection))
            {
                foreach (DataRow row in dt.Rows)
                {
                    AddColumn(xml, row, row["TABLE_NAME"].ToString(), "U");
                }
            }
            using (DataTable dt = GetSchema("VIEWCOLUMNS",connection))
            {
                foreach (DataRow row in dt.Rows)
                {
                    AddColumn(xml, row, row["VIEW_NAME"].ToString(), "V");
                }
            }
        }

        /// <summary>
        /// Needs a parent with both the given name and xtype, so a table and a view with the same
        /// name keep separate columns, and rows for objects not in the document are silently
        /// dropped. Every schema field is copied as text, so a DBNull becomes an empty attribute. A
        /// non-empty DESCRIPTION is recorded as a COLUMN property with the owning table as parent.
        /// </summary>
        void AddColumn(XmlDocument xml, DataRow row, string tableName, string xtype)
        {
            XmlNode parent = xml.SelectSingleNode(string.Format("/database/table[@name={0} and @xtype='{1}']",
                                                                Util.FixStringForXpathAttribute(tableName),
                                                                xtype));
            if (parent != null)
            {
                XmlElement col = xml.CreateElement("column");
                col.SetAttribute("name", row["COLUMN_NAME"].ToString());
                col.SetAttribute("ordinal", row["ORDINAL_POSITION"].ToString());
                col.SetAttribute("type", row["DATA_TYPE"].ToString());
                col.SetAttribute("length", row["CHARACTER_MAXIMUM_LENGTH"].ToString());
                col.SetAttribute("defaultValue", row["COLUMN_DEFAULT"].ToString());
                col.SetAttribute("allowNull", row["IS_NULLABLE"].ToString());
                col.SetAttribute("precision", row["NUMERIC_PRECISION"].ToString());
                col.SetAttribute("scale", row["NUMERIC_SCALE"].ToString());
                col.SetAttribute("charset", row["CHARACTER_SET_NAME"].ToString());
                col.SetAttribute("collation", row["COLLATION_NAME"].ToString());
                col.SetAttribute("domain", row["DOMAIN_NAME"].ToString());
                col.SetAttribute("primaryKey", row["PRIMARY_KEY"].ToString());
                col.SetAttribute("caption", row["COLUMN_CAPTION"].ToString());
                col.SetAttribute("encrypted", row["COLUMN_ENCRYPTED"].ToString());
                col.SetAttribute("packed", row["COLUMN_PACKED"].ToString());
                parent.AppendChild(col);
                if (!string.IsNullOrEmpty(row["DESCRIPTION"].ToString()))
                {
                    Util.AddExtendedProperty(xml, row["DESCRIPTION"].ToString(), row["COLUMN_NAME"].ToString(), "COLUMN", tableName);
                }
            }
        }
        #endregion

        #region indexes
        /// <summary>
        /// The parent lookup uses the name only, so an index attaches to whichever table or view
        /// element has that name. Its flags are stored in their text form, which FixUpConstraints
        /// later compares with "True" and "False".
        /// </summary>
        void FetchIndexes(XmlDocument xml, IDbConnection connection)
        {
            using (DataTable dt = GetSchema("INDEXES",connection))
            {
                foreach (DataRow row in dt.Rows)
                {
                    string tblName = row["TABLE_NAME"].ToString();
                    XmlNode parent =
                        xml.SelectSingleNode(
                            string.Format("/database/table[@name={0}]", Util.FixStringForXpathAttribute(tblName)));
                    if (parent != null)
                    {
                        XmlElement index = xml.CreateElement("index");
                        index.SetAttribute("xtype", "INDEX");
                        index.SetAttribute("name", string.Format(twoPartName, tblName, row["INDEX_NAME"].ToString()));
                        index.SetAttribute("shortname", row["INDEX_NAME"].ToString());
                        index.SetAttribute("constraint", row["CONSTRAINT_NAME"].ToString());
                        index.SetAttribute("primaryKey", row["PRIMARY_KEY"].ToString());
                        index.SetAttribute("isUnique", row["UNIQUE"].ToString());
                        index.SetAttribute("foreignKey", row["FOREIGN_KEY_INDEX"].ToString());
                        index.SetAttribute("expression", row["EXPRESSION"].ToString());
                        string desc = string.Empty;
                        // The description names one kind, checked in the order primary key,
                        // foreign key, unique. For example, an index on Orders that is both
                        // primary key and unique reads "primary key index on Orders", and one with
                        // none of the flags reads "index on Orders".
                        if (Convert.ToBoolean(row["PRIMARY_KEY"]))
                            desc += "primary key ";
                        else
                            if (Convert.ToBoolean(row["FOREIGN_KEY_INDEX"]))
                                desc += "foreign key ";
                            else
                                if (Convert.ToBoolean(row["UNIQUE"]))
                                    desc += "unique ";
                        desc = desc + "index on " + tblName;
                        index.SetAttribute("description", desc);
                        parent.AppendChild(index);
                        // Records the index as depending on its table, using the two-part index
                        // name.
                        AddDependency(xml, tblName, "U", string.Format(twoPartName, tblName, row["INDEX_NAME"].ToString()), "INDEX");                        
                    }

                }
            }
        }

        /// <summary>
        /// Each INDEXCOLUMNS row adds a &lt;column&gt; under the index found by table name and
        /// short name. Rows whose index was not created, for example because its table was skipped,
        /// are dropped, so this must run after FetchIndexes.
        /// </summary>
        void FetchIndexColumns(XmlDocument xml, IDbConnection connection)
        {
            using (DataTable dt = GetSchema("INDEXCOLUMNS",connection))
            {
                foreach (DataRow row in dt.Rows)
                {
                    string tblName = row["TABLE_NAME"].ToString();
                    string indexName = row["INDEX_NAME"].ToString();
                    XmlNode parent = xml.SelectSingleNode(
                        string.Format("/database/table[@name={0}]/index[@shortname={1}]",
                                      Util.FixStringForXpathAttribute(tblName),
                                      Util.FixStringForXpathAttribute(indexName)
                            ));
                    if (parent != null)
                    {
                        XmlElement col = xml.CreateElement("column");
                        col.SetAttribute("name", row["COLUMN_NAME"].ToString());
                        col.SetAttribute("ordinal", row["ORDINAL_POSITION"].ToString());
                        parent.AppendChild(col);
                    }
                }
            }
        }
        #endregion

        #region constraints

        /// <summary>
        /// Adds one &lt;constraint&gt; per FOREIGNKEYCOLUMNS row under the referencing table. A key
        /// listed as two rows therefore gives two elements with the same constraint name, each
        /// holding one from/to column pair.
        /// </summary>
        void FetchForeignKeys(XmlDocument xml, IDbConnection connection)
        {
            using (DataTable dt = GetSchema("FOREIGNKEYCOLUMNS",connection))
            {
                foreach (DataRow row in dt.Rows)
                {
                    string tblName = row["TABLE_NAME"].ToString();
                    XmlNode parent = xml.SelectSingleNode(string.Format("/database/table[@name={0}]",Util.FixStringForXpathAttribute(tblName)));
                    if (parent != null)
                    {
                        XmlElement con = xml.CreateElement("constraint");
                        con.SetAttribute("name", row["CONSTRAINT_NAME"].ToString());
                        con.SetAttribute("type", row["CONSTRAINT_TYPE"].ToString());
                        con.SetAttribute("isForeignKey", "1");
                        con.SetAttribute("refTable", row["FKEY_TO_TABLE"].ToString());
                        con.SetAttribute("parent", tblName);
                        con.SetAttribute("colName", row["FKEY_FROM_COLUMN"].ToString());
                        con.SetAttribute("refColumn", row["FKEY_TO_COLUMN"].ToString());
                        con.SetAttribute("deferrable", row["IS_DEFERRABLE"].ToString());
                        con.SetAttribute("initiallyDeferred", row["INITIALLY_DEFERRED"].ToString());
                        parent.AppendChild(con);
                    }
                }
            }
        }

        /// <summary>
        /// Turns index columns into constraint elements under the owning table. This applies to
        /// every column of an index whose foreignKey text is "False". A primary-key index yields a
        /// PRIMARY KEY constraint, and a unique index that is not a primary key yields a UNIQUE
        /// constraint, one element per column with its ordinal. Other indexes produce nothing. The
        /// constraint name is the index's two-part name, e.g. "Orders.PK_Orders".
        /// </summary>
        void FixUpConstraints(XmlDocument xml, IDbConnection connection)
        {
            //vista has UNIQUE and PRIMARY KEYS as their own datasources, similar to tables
            XmlNodeList uniqueCols = xml.SelectNodes("/database/table/index[@foreignKey='False']/column");
            foreach (XmlElement col in uniqueCols)
            {
                string name = col.GetAttribute("name");
                if (col.ParentNode.Attributes["primaryKey"] != null && col.ParentNode.Attributes["primaryKey"].Value == "True")
                {
                    XmlElement con = xml.CreateElement("constraint");
                    con.SetAttribute("isPrimaryKey", "1");
                    con.SetAttribute("type", "PRIMARY KEY");
                    con.SetAttribute("ordinal", col.GetAttribute("ordinal"));
                    con.SetAttribute("colName", name);
                    con.SetAttribute("name", col.ParentNode.Attributes["name"].Value);
                    // ParentNode.ParentNode is the table element that holds the index.
                    col.ParentNode.ParentNode.AppendChild(con);
                }
                else if (col.ParentNode.Attributes["primaryKey"] != null && col.ParentNode.Attributes["primaryKey"].Value == "False" && col.ParentNode.Attributes["isUnique"] != null && col.ParentNode.Attributes["isUnique"].Value == "True")
                {
                    XmlElement con = xml.CreateElement("constraint");
                    con.SetAttribute("isUnique", "1");
                    con.SetAttribute("type", "UNIQUE");
                    con.SetAttribute("ordinal", col.GetAttribute("ordinal"));
                    con.SetAttribute("colName", name);
                    con.SetAttribute("name", col.ParentNode.Attributes["name"].Value);
                    col.ParentNode.ParentNode.AppendChild(con);
                }
            }
        }

        #endregion

        #region dependencies

        /// <summary>
        /// Builds dependency records by searching the code of each view, procedure and function for
        /// other object names with dependencyRegex. It first collects the table names (xtype 'U')
        /// and the code text of each view, procedure and function that already has a code element.
        /// Objects without code are not searched. Each match calls AddDependency with the
        /// referenced object first and the referencing object second.
        /// </summary>
        void FetchDependencies(XmlDocument xml)
        {
            List<string> tableNames = new List<string>();
            Dictionary<string, string> viewCode = new Dictionary<string, string>();
            Dictionary<string, string> procCode = new Dictionary<string, string>();
            Dictionary<string, string> fnCode = new Dictionary<string, string>();

            XmlNodeList writtenTables = xml.SelectNodes("/database/table[@xtype='U']/@name");
            foreach (XmlNode table in writtenTables)
            {
                tableNames.Add(table.Value);
            }

            XmlNodeList writtenViews = xml.SelectNodes("/database/table[@xtype='V']/code");
            foreach (XmlElement view in writtenViews)
            {
                viewCode.Add(view.ParentNode.Attributes["name"].Value, view.InnerText);
            }

            XmlNodeList writtenProc = xml.SelectNodes("/database/procedure[@xtype='P']/code");
            foreach (XmlElement proc in writtenProc)
            {
                procCode.Add(proc.ParentNode.Attributes["name"].Value, proc.InnerText);
            }

            XmlNodeList writtenFn = xml.SelectNodes("/database/procedure[@xtype='FN']/code");
            foreach (XmlElement fn in writtenFn)
            {
                fnCode.Add(fn.ParentNode.Attributes["name"].Value, fn.InnerText);
            }
            // now we have all tables and their code, just read each documented table, proc, fn
            // check for whether it was called for it
            foreach (string currViewName in viewCode.Keys)
            {
                // Views are checked against tables, functions and other views; procedure names are
                // not searched for in view code.
                foreach (string tableName in tableNames)
                {
                    // IgnoreCase lets "orders" in the code match table Orders. A new Regex is
                    // built for every pair, so the work grows with the number of views times the
                    // number of tables.
                    Regex usedTable = new Regex(string.Format(dependencyRegex, Util.EscapeStringForRegex(tableName)), RegexOptions.IgnoreCase);
                    if (usedTable.IsMatch(viewCode[currViewName]))
                    {
                        AddDependency(xml, tableName, "U", currViewName, "V");
                    }
                }

                foreach (string fnName in fnCode.Keys)
                {
                    Regex usedFn = new Regex(string.Format(dependencyRegex, Util.EscapeStringForRegex(fnName)), RegexOptions.IgnoreCase );
                    if (usedFn.IsMatch(viewCode[currViewName]))
                    {
                        AddDependency(xml, fnName, "FN", currViewName, "V");
                    }
                }

                //check for views that depend on other views
                foreach (string dependsOnView in viewCode.Keys)
                {
                    // Skipping the view's own name keeps a view from being recorded as depending
                    // on itself, since its CREATE text contains its own name.
                    if (currViewName == dependsOnView) continue;
                    Regex usedView = new Regex(string.Format(dependencyRegex, Util.EscapeStringForRegex(dependsOnView)), RegexOptions.IgnoreCase);
                    if (usedView.IsMatch(viewCode[currViewName]))
                    {
                        AddDependency(xml, dependsOnView, "V", currViewName, "V");
                    }
                }

            }

            // Procedures are checked against tables, views, functions and other procedures.
            foreach (string currProcName in procCode.Keys)
            {
                foreach (string tableName in tableNames)
                {
                    Regex usedTable = new Regex(string.Format(dependencyRegex, Util.EscapeStringForRegex(tableName)), RegexOptions.IgnoreCase);
                    if (usedTable.IsMatch(procCode[currProcName]))
                    {
                        AddDependency(xml, tableName, "U", currProcName, "P");
                    }
                }

                foreach (string viewName in viewCode.Keys)
                {
                    Regex usedView = new Regex(string.Format(dependencyRegex, Util.EscapeStringForRegex(viewName)), RegexOptions.IgnoreCase);
                    if (usedView.IsMatch(procCode[currProcName]))
                    {
                        AddDependency(xml, viewName, "V", currProcName, "P");
                    }
                }

                foreach (string fnName in fnCode.Keys)
                {
                    Regex usedFn = new Regex(string.Format(dependencyRegex, Util.EscapeStringForRegex(fnName)), RegexOptions.IgnoreCase);
                    if (usedFn.IsMatch(procCode[currProcName]))
                    {
                        AddDependency(xml, fnName, "FN", currProcName, "P");
                    }
                }

                //check for procs that call procs
                foreach (string dependsOnView in procCode.Keys)
                {
                    // The same self-skip applies here: a procedure's rebuilt code starts with
                    // "CREATE PROCEDURE [name]", which would otherwise match its own name.
                    if (currProcName == dependsOnView) continue;
                    Regex usedView = new Regex(string.Format(dependencyRegex, Util.EscapeStringForRegex(dependsOnView)), RegexOptions.IgnoreCase);
                    if (usedView.IsMatch(procCode[currProcName]))
                    {
                        AddDependency(xml, dependsOnView, "P", currProcName, "P");
                    }
                }

            }


             // Functions are checked against every other kind, procedures included.
             foreach (string currFnName in fnCode.Keys)
            {
                foreach (string tableName in tableNames)
                {
                    Regex usedTable = new Regex(string.Format(dependencyRegex, Util.EscapeStringForRegex(tableName)), RegexOptions.IgnoreCase);
                    if (usedTable.IsMatch(fnCode[currFnName]))
                    {
                        AddDependency(xml, tableName, "U", currFnName, "FN");
                    }
                }

                foreach (string viewName in viewCode.Keys)
                {
                    Regex usedView = new Regex(string.Format(dependencyRegex, Util.EscapeStringForRegex(viewName)), RegexOptions.IgnoreCase);
                    if (usedView.IsMatch(fnCode[currFnName]))
                    {
                        AddDependency(xml, viewName, "V", currFnName, "FN");
                    }
                }

                foreach (string procName in procCode.Keys)
                {
                    Regex usedProc = new Regex(string.Format(dependencyRegex, Util.EscapeStringForRegex(procName)), RegexOptions.IgnoreCase);
                    if (usedProc.IsMatch(fnCode[currFnName]))
                    {
                        AddDependency(xml, procName, "P", currFnName, "FN");
                    }
                }

                //check for functions that call functions
                foreach (string dependsOnFn in fnCode.Keys)
                {
                    // Self-skip as for procedures, since the rebuilt text begins "CREATE FUNCTION
                    // [name]".
                    if (currFnName == dependsOnFn) continue;
                    Regex usedView = new Regex(string.Format(dependencyRegex, Util.EscapeStringForRegex(dependsOnFn)), RegexOptions.IgnoreCase);
                    if (usedView.IsMatch(fnCode[currFnName]))
                    {
                        AddDependency(xml, dependsOnFn, "FN", currFnName, "FN");
                    }
                }

            }




        }

        #endregion
        /// <summary>
        /// Returns the trimmed value of the name column alone, e.g. "  Orders " gives "Orders".
        /// </summary>
        string GetTwoPartName(IDataReader reader, int ownerOrd, int nameOrd)
        {
            return reader.GetString(nameOrd).Trim();
        }

        /// <summary>
        /// Maps the listed table-type spellings to "U". Any other value, such as "VIEW", is
        /// returned unchanged and becomes the xtype as it stands.
        /// </summary>
        static string GetType(string vistaType)//docs indicate this should be different, never is
        {
            switch (vistaType)
            {
                case "TABLE":
                case "BASE TABLE":
                case "BASE_TABLE":
                case "SYSTEM TABLE":
                case "SYSTEM_TABLE":
                    return "U";
                default:
                    return vistaType;
            }
            
        }

        /// <summary>
        /// Calls GetSchema(string) on the runtime connection object by reflection, since
        /// IDbConnection declares no GetSchema. An exception from the provider arrives wrapped in a
        /// TargetInvocationException.
        /// </summary>
        static DataTable GetSchema(string schema, object o)
        {
            MethodInfo method = o.GetType().GetMethod("GetSchema", new Type[] { typeof(string) });
            return (DataTable)method.Invoke(o, new object[] { schema });
        }

        #region objmgr

        /// <summary>
        /// Lists every table and view across several databases. The input is split on delim, and
        /// each piece is opened as its own connection. Each object is keyed by machine name, the
        /// database file name without extension, an xtype of "U" or "V", and its name. A null or
        /// empty input returns an empty list. Unlike FetchTables, no system-object filtering is
        /// applied here.
        /// </summary>
        internal static List<DatabaseObject> GetAllObjects(string connectionStrings, char delim)
        {
            List<DatabaseObject> allObjects = new List<DatabaseObject>();
            if (!string.IsNullOrEmpty(connectionStrings))
            {
                //split on the delim and then write new ones
                foreach (string conn in connectionStrings.Split(new char[] { delim }))
                {
                    using (IDbConnection connection = GetConnection(conn))
                    {
                        connection.Open();
                        string platformKey = System.IO.Path.GetFileNameWithoutExtension(Util.GetProperty("DataSource", connection).ToString());
                        string machine = Environment.MachineName;

                        using (DataTable dt = GetSchema("TABLES",connection))
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                allObjects.Add(new DatabaseObject(Platform.VistaDB, machine, platformKey, "U", row["TABLE_NAME"].ToString()));
                            }
                        }
                        using (DataTable dt = GetSchema("VIEWS",connection))
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                allObjects.Add(new DatabaseObject(Platform.VistaDB, machine, platformKey, "V", row["TABLE_NAME"].ToString()));
                            }
                        }
                    }

                }
            }
            return allObjects;
        }

        #endregion

        #region sample rows

        /// <summary>
        /// Adds up to sampleRowsTable rows to each table and view element (xtype 'U' or 'V');
        /// elements with any other xtype from GetType are not sampled. One command object is
        /// reused, with its text replaced for each table.
        /// </summary>
        void FetchSampleRows(XmlDocument xml, IDbConnection connection)
        {
            XmlNodeList writtenTables = xml.SelectNodes("/database/table[@xtype='U' or @xtype='V']");
            using (IDbCommand command = connection.CreateCommand())
            {
                for (int t = 0; t < writtenTables.Count; ++t)
                {
                    XmlElement table = (XmlElement)writtenTables[t];
                    XmlElement rows = xml.CreateElement("rows");
                    string tableName = table.GetAttribute("name");
                    // Names are bracket-quoted with ']' doubled, e.g. a]b becomes [a]]b], so the
                    // name stays a single identifier. No ORDER BY is added, so which rows come
                    // back is up to the database.
                    command.CommandText = currentQuery = string.Format("select top {0} * from [{1}]", sampleRowsTable, tableName.Replace("]", "]]"));
                    // Any failure for one table, including in the query itself, is swallowed so
                    // the remaining tables are still sampled; that table simply gets no rows.
                    try
                    {
                        bool hasSampleRows = false;
                        using (IDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                hasSampleRows = true;
                                XmlElement row = xml.CreateElement("row");
                                for (int col = 0; col < reader.FieldCount; ++col)
                                {
                                    XmlElement cell = xml.CreateElement("col");
                                    // Null and DBNull cells are written as the text NULL.
                                    string cellValue = "NULL";  //default NULL

                                    object data = reader.GetValue(col);
                                    if (data != null && data != DBNull.Value)
                                    {

                                        if (data is byte[])
                                        {
                                            byte[] blob = data as byte[];
                                            cellValue = "0x";
                                            // Binary values are shown as hex of at most
                                            // maxCharsForSampleRowCell/2 bytes. With a limit of
                                            // 10, five bytes give "0x" plus 10 hex digits, 12
                                            // characters in all, which the length check below cuts
                                            // to 10, leaving "0x" and four bytes.
                                            int length = (blob.Length > maxCharsForSampleRowCell / 2) ? maxCharsForSampleRowCell / 2 : blob.Length;
                                            for (int i = 0; i < length; ++i)
                                            {
                                                cellValue += blob[i].ToString("X2");
                                            }
                                        }
                                        else
                                        {
                                            cellValue = data.ToString();
                                        }
                                    }
                                    // Every cell, whether text or hex, is cut to
                                    // maxCharsForSampleRowCell characters.
                                    if (cellValue.Length > maxCharsForSampleRowCell)
                                    {
                                        cellValue = cellValue.Substring(0, maxCharsForSampleRowCell);
                                    }
                                    cell.SetAttribute("value", Util.ReplaceInvalidChars(cellValue));
                                    row.AppendChild(cell);
                                }
                                rows.AppendChild(row);
                            }
                        }

                        // The <rows> element is attached only when the query returned at least one
                        // row, so an empty table gets no rows child.
                        if (hasSampleRows)
                        {
                            table.AppendChild(rows);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        #endregion

	}
}
