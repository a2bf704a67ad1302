/*
 * Builds an XML description of one MySQL database. It loads the MySQL client assembly at run time
 * and queries the server only through the IDbConnection, IDbCommand and IDataReader interfaces.
 * GetXml wraps GetXmlImpl, which opens one connection and one command and fills a database root
 * element in stages: server properties, tables and views with their details, routines,
 * dependencies, recent changes and XML comment parsing. FetchProperties must run first because it
 * sets majorVersion and DatabaseName, and every later stage uses those to choose between
 * INFORMATION_SCHEMA queries and older SHOW statements. Each statement is stored in currentQuery
 * before it runs, so a failure can report the statement that was executing. GetAllObjects
 * separately lists the tables and views reachable through several connection strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Data;
using System.IO;
using System.Reflection;

namespace Syrenor.SqlSpec
{
    /// <summary>
    /// Documents one MySQL database and reuses a single command object for every query. The
    /// majorVersion field and the inherited DatabaseName are filled by FetchProperties, and the
    /// other fetch methods rely on them.
    /// </summary>
    class MySqlDoc : DocBase
    {
        /// <summary>
        /// Returns a one-letter type code (V for a view, U for any base table) and the name for
        /// each table or view in schema {0}. GetAllObjects reads these two columns by position 0
        /// and 1, so their order matters. The schema name must pass through QuoteLiteral because it
        /// sits inside single quotes.
        /// </summary>
        const string allObjectsQuery =
            @"
select
    case TABLE_TYPE when 'VIEW' then 'V' else 'U' end
    ,TABLE_NAME
from INFORMATION_SCHEMA.TABLES 
where TABLE_SCHEMA='{0}' 
and TABLE_TYPE in ('VIEW','BASE TABLE')";

        /// <summary>
        /// Reads routine rows from mysql.proc because this table holds param_list. FetchProcedures
        /// reads the name by position 0 and reads type and param_list by column name, so name must
        /// stay the first column.
        /// </summary>
        private const string procParams =
@"
select
    name
    ,type
    ,specific_name
    ,language
    ,sql_data_access
    ,is_deterministic
    ,security_type
    ,param_list
    ,returns
    ,body
    ,definer
    ,created
    ,modified
    ,sql_mode
    ,comment
from mysql.proc where db='{0}'";

        /// <summary>
        /// At most one row is expected, for the current schema. FetchProperties copies each
        /// non-null column of it into an attribute on the root element.
        /// </summary>
        private const string databaseQuery =
@"
select 
    DEFAULT_CHARACTER_SET_NAME
    ,DEFAULT_COLLATION_NAME
    ,SQL_PATH 
from INFORMATION_SCHEMA.SCHEMATA where SCHEMA_NAME='{0}'";

        /// <summary>
        /// {0} is the schema and {1} is the table. Both sit inside single quotes, so callers escape
        /// both with QuoteLiteral.
        /// </summary>
        private const string triggersQuery =
@"
select * from INFORMATION_SCHEMA.TRIGGERS where TRIGGER_SCHEMA='{0}' and EVENT_OBJECT_TABLE='{1}'
";

        /// <summary>
        /// Yields one row per column per key, with the same {0} schema and {1} table placeholders
        /// that are escaped as literals.
        /// </summary>
        private const string constraintsQuery =
@"
select * from INFORMATION_SCHEMA.KEY_COLUMN_USAGE where TABLE_SCHEMA='{0}' and TABLE_NAME='{1}'
";

        /// <summary>
        /// Uses the same placeholders. FetchColumns maps the returned columns to attributes by
        /// their names, which is why every column is selected.
        /// </summary>
        private const string columnsQuery =
@"
select * from INFORMATION_SCHEMA.COLUMNS where TABLE_SCHEMA='{0}' and TABLE_NAME='{1}'
";
        /// <summary>
        /// Used when the server major version is 4 or lower, where INFORMATION_SCHEMA does not
        /// exist. It lists the tables of the connection's current database, and only its first
        /// column, the table name, is read.
        /// </summary>
        private const string tablesQuery40 = @"SHOW TABLES";
        /// <summary>
        /// Every column is selected because FetchTables copies about eighteen of them, by name,
        /// onto each table element.
        /// </summary>
        private const string tablesQuery50 =
@"
select * from INFORMATION_SCHEMA.TABLES where TABLE_SCHEMA='{0}' and TABLE_TYPE in ('VIEW','BASE TABLE')
";
        /// <summary>
        /// Runs only when the major version is above 4 and procedure detail is requested. Functions
        /// and procedures come back together and are told apart by ROUTINE_TYPE.
        /// </summary>
        private const string procsQuery =
@"
select * from INFORMATION_SCHEMA.ROUTINES where ROUTINE_SCHEMA='{0}' and ROUTINE_TYPE in ('PROCEDURE','FUNCTION')
";

        /// <summary>
        /// Message used when MySql.Data.dll cannot be found. GetXml wraps it, with the original
        /// exception, in an ApplicationException.
        /// </summary>
        private const string mysqlDataMissingMsg = @"It appears SqlSpec could not load MySql.Data.dll.  
This dll is used by SqlSpec to connect to your MySQL server.  
You can download it here: http://dev.mysql.com/downloads/connector/net
It's part of the MySQL Connector/NET component.

After installing Connector/NET, you must copy MySql.Data.dll 
to the directory where SqlSpec.exe is installed.";

        /// <summary>
        /// Integer before the first dot of the server version, so "8.0.36" gives 8. It stays 0
        /// until FetchProperties runs, and any fetch made before then would take the version-4
        /// paths.
        /// </summary>
        int majorVersion;

        /// <summary>
        /// Reports whether the client assembly can be loaded and a connection object created. Any
        /// exception from that attempt yields false instead of propagating.
        /// </summary>
        public static bool IsMySqlClientInstalled()
        {
            try
            {
                // The connection object is created but never opened, so no server is contacted.
                // Only assembly loading, type lookup and construction are exercised.
                MySqlDoc.GetMySqlConnection("server=a;database=b;uid=c;pwd=d;");
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// FetchSampleRows cuts each sample value to this many characters, so a 250-character value
        /// keeps its first 100.
        /// </summary>
        int sampleCellSize = 100;

        /// <summary>
        /// Passes the settings through to DocBase. The two body lines then override the sort order
        /// and set the platform, and they run after the base constructor has stored its values.
        /// </summary>
        public MySqlDoc(string connectionString, int timeout, int sampleRowsTable, 
            int sampleRowsView, int sampleCellSize, bool parseXmlComments, int whatsNewHours,Visible.DocumentDetail detail, 
            string sampleSortOrder, XmlDocument configXML)
            : base(connectionString, timeout, sampleRowsTable, sampleRowsView, 
            sampleCellSize, parseXmlComments, true,false, whatsNewHours, detail,sampleSortOrder,configXML)
        {
            // Sampling here issues a plain LIMIT query without ORDER BY, and the sort order is
            // fixed to "none" whatever the caller passed.
            this.sampleSortOrder = "none";
            this.platform = Visible.Platform.MySQL;
        }

        /// <summary>
        /// Escapes a value for a single-quoted MySQL literal by doubling each backslash and then
        /// each quote, so O'Brien\x becomes O''Brien\\x. A null value is returned as null.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Doubles each backtick so that a name can sit inside backticks, so a`b becomes a``b. A
        /// null value is returned as null.
        /// </summary>
        private static string QuoteIdentifier(string value)
        {
            return value == null ? value : value.Replace("`", "``");
        }

        /// <summary>
        /// Loads MySql.Data.dll from the directory of the executing assembly rather than by
        /// assembly name. A missing file surfaces as the FileNotFoundException that GetXml
        /// recognizes.
        /// </summary>
        private static Assembly GetMySqlDataAssembly()
        {
            return Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),"MySql.Data.dll"));
        }

        /// <summary>
        /// Turns every exception from the build into an ApplicationException. A missing client
        /// assembly gets the install message, and any other error reports the last statement that
        /// was set.
        /// </summary>
        public override XmlDocument GetXml()
        {
            try
            {
                return GetXmlImpl();
            }
            catch (Exception ex)
            {
                // The check matches on both the exception type and the assembly name in the
                // message, so other missing files fall through to the generic branch with
                // currentQuery.
                if (ex is FileNotFoundException && ex.Message.Contains("MySql.Data"))
                    throw new ApplicationException(mysqlDataMissingMsg, ex);

                throw new ApplicationException(string.Format("Error occured for MySQL, last query:\r\n\r\n{0}", this.currentQuery), ex);
            }
        }

        /// <summary>
        /// The order of stages matters. Properties set majorVersion and DatabaseName, and tables
        /// and procedures add the code elements that the dependency and XML comment stages then
        /// read.
        /// </summary>
        private XmlDocument GetXmlImpl()
        {
            XmlDocument xml = new XmlDocument();
            // Every fetch method appends under this root, either directly or under one of its
            // table and procedure children.
            xml.LoadXml("<database/>");

            // One connection and one command serve every query. Each reader is disposed by its
            // using block before the next CommandText runs, because a connection allows only one
            // open reader at a time.
            using (IDbConnection connection = MySqlDoc.GetMySqlConnection(this.connectionString))
            using (IDbCommand c = connection.CreateCommand())
            {
                // Some providers can reject a timeout value. Such a failure is ignored, and the
                // provider default timeout stays in effect.
                try
                {
                    c.CommandTimeout = this.timeout;
                }
                catch { }

                connection.Open();

                this.OnProgress(new ProgressEventArgs("Fetching server properties", 10));
                // Must precede all other stages, because it sets majorVersion and DatabaseName.
                this.FetchProperties(connection, c, xml);

                this.OnProgress(new ProgressEventArgs("Fetching tables", 20));
                this.FetchTables(c, xml);

                // Routines are read from INFORMATION_SCHEMA.ROUTINES and mysql.proc, so this stage
                // is skipped on version 4 servers and when procedure detail is off.
                if (this.majorVersion > 4 && Util.GetDetail(detail, Visible.DocumentDetail.Procedure))
                {
                    this.OnProgress(new ProgressEventArgs("Fetching procedures", 30));
                    this.FetchProcedures(c, xml);
                }

                // The keys are the xtype codes and the values select the code elements whose text
                // is scanned. View and trigger code exist only if FetchTables added it: view DDL
                // needs the DDL detail or XML comment parsing, and trigger code needs the trigger
                // detail.
                if (Util.GetDetail(detail, Visible.DocumentDetail.Dependency))
                {
                    this.OnProgress(new ProgressEventArgs("Fetching dependencies", 40));
                    Dictionary<string, string> xpaths = new Dictionary<string, string>();
                    xpaths.Add("V", "/database/table[@xtype='V']/code");
                    xpaths.Add("P", "/database/procedure[@xtype='P']/code");
                    xpaths.Add("FN", "/database/procedure[@xtype='FN']/code");
                    xpaths.Add("TR", "/database/table/trigger/code");
                    Util.FetchDependenciesUsingRegularExpressions(xml, xpaths, Visible.Platform.MySQL);
                }

                // A window of 0 or less turns the recent-change scan off entirely.
                if (whatsNewHours > 0)
                    FetchWhatsNew(xml);

                // Runs last, so that every code element added by the earlier stages is present
                // when comments are parsed.
                if (parseXmlComments)
                {
                    this.OnProgress(new ProgressEventArgs("Parsing xml comments", 50));
                    DatabaseSpecGenerator.DoParseXmlComments(xml);
                }
            }
           
            return xml;
        }

        /// <summary>
        /// Creates MySql.Data.MySqlClient.MySqlConnection by reflection through its constructor
        /// that takes the connection string. Assembly.CreateInstance returns null for an unknown
        /// type name, and the as cast gives null for any object that is not an IDbConnection.
        /// </summary>
        internal static IDbConnection GetMySqlConnection(string connstr)
        {
            Assembly mysqlDataAssembly = MySqlDoc.GetMySqlDataAssembly();
            return mysqlDataAssembly.CreateInstance(
                "MySql.Data.MySqlClient.MySqlConnection",
                false,
                BindingFlags.CreateInstance,
                null,
                new object[] { connstr },
                null,
                null
                ) as IDbConnection;
        }

        /// <summary>
        /// Adds a recentChange element for each top-level element created or updated within the
        /// last whatsNewHours hours. With a window of 24, a table created 30 hours ago and updated
        /// 2 hours ago qualifies and keeps both times.
        /// </summary>
        private void FetchWhatsNew(XmlDocument xml)
        {
            DateTime now = DateTime.Now;

            // Tables from the version-5 path carry created and update_time. Procedures carry
            // created but store their change time as last_altered, so only their creation time
            // counts here.
            XmlNodeList nl = xml.SelectNodes("/database/*[@xtype and @name and (@created or @update_time)]");
            for (int i = 0; i < nl.Count; i++)
            {
                XmlElement elem = (XmlElement)nl[i];
                string xtype = elem.GetAttribute("xtype");
                string name = elem.GetAttribute("name");


                // A missing or empty timestamp becomes DateTime.MinValue. That value is always far
                // older than any window, so only the other timestamp can make the element qualify.
                DateTime created = string.IsNullOrEmpty(elem.GetAttribute("created")) ?
                    DateTime.MinValue : Convert.ToDateTime(elem.GetAttribute("created"));

                // The attribute text is parsed with Convert.ToDateTime and the current culture,
                // which is the same text FetchTables stored from UPDATE_TIME.
                DateTime modified = string.IsNullOrEmpty(elem.GetAttribute("update_time")) ?
                    DateTime.MinValue : Convert.ToDateTime(elem.GetAttribute("update_time"));


                // The element is skipped only when both timestamps are at least whatsNewHours old.
                // With a window of 48, ages of 100 and 50 hours are skipped, while ages of 100 and
                // 47 hours are kept.
                if (((now - created).TotalHours >= this.whatsNewHours) && ((now - modified).TotalHours >= this.whatsNewHours))
                    continue;

                XmlElement wn = xml.CreateElement("recentChange");
                wn.SetAttribute("xtype", xtype);
                wn.SetAttribute("name", name);
                // Timestamps that fell back to MinValue are left off, so an element missing
                // update_time gets only a created attribute.
                if (created > DateTime.MinValue)
                    wn.SetAttribute("created", created.ToString());
                if (modified > DateTime.MinValue)
                    wn.SetAttribute("modified", modified.ToString());
                // bool.ToString yields "True", so every recentChange element carries isnew="True".
                wn.SetAttribute("isnew", true.ToString());

                xml.DocumentElement.AppendChild(wn);
            }

        }

        /// <summary>
        /// Fills the root element with server, version and schema attributes, then appends
        /// property, engine and code children. It sets majorVersion and DatabaseName, which every
        /// later stage depends on.
        /// </summary>
        private void FetchProperties(IDbConnection connection, IDbCommand c, XmlDocument xml)
        {
            string version = Util.GetProperty("ServerVersion", connection).ToString().Trim();
            
            this.OnProgress(new ProgressEventArgs("MySQL server version: " + version, 1));

            // Takes the text before the first dot, so "5.7.44-log" gives "5" and then 5. A version
            // string with no dot makes Substring throw, and GetXml wraps that error with the
            // current query.
            string majorPart = version.Substring(0, version.IndexOf('.'));
            this.majorVersion = Convert.ToInt32(majorPart);

            string serverName = Util.GetProperty("DataSource", connection).ToString().Trim();

            // Later queries filter by this name, and SHOW statements that take no schema use the
            // connection's current database, which is the same one.
            this.DatabaseName = connection.Database;

            xml.DocumentElement.SetAttribute("name", connection.Database);
            xml.DocumentElement.SetAttribute("version", version);
            xml.DocumentElement.SetAttribute("server", serverName);
            // Local time formatted with the current culture, recorded at the moment of extraction.
            xml.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());

            // INFORMATION_SCHEMA.SCHEMATA does not exist before version 5, so charset, collation
            // and path attributes are absent on older servers.
            if (this.majorVersion > 4)
            {
                c.CommandText = this.currentQuery = 
                    this.currentQuery = string.Format(MySqlDoc.databaseQuery, QuoteLiteral(connection.Database));

                using (IDataReader reader = c.ExecuteReader())
                    while (reader.Read())
                    {
                        // A null column leaves its attribute absent rather than empty.
                        if (!reader.IsDBNull(reader.GetOrdinal("DEFAULT_CHARACTER_SET_NAME")))
                            xml.DocumentElement.SetAttribute("default_char_set", 
                                reader.GetString(reader.GetOrdinal("DEFAULT_CHARACTER_SET_NAME")));

                        if (!reader.IsDBNull(reader.GetOrdinal("DEFAULT_COLLATION_NAME")))
                            xml.DocumentElement.SetAttribute("default_collation", 
                                reader.GetString(reader.GetOrdinal("DEFAULT_COLLATION_NAME")));

                        if (!reader.IsDBNull(reader.GetOrdinal("SQL_PATH")))
                            xml.DocumentElement.SetAttribute("sql_path", 
                                reader.GetString(reader.GetOrdinal("SQL_PATH")));

                    }
            }
            
            // Each server variable becomes a property element holding its name and value. The
            // statement runs on every version because SHOW VARIABLES needs no INFORMATION_SCHEMA.
            c.CommandText = this.currentQuery = "SHOW VARIABLES;";

            using (IDataReader reader = c.ExecuteReader())
                while (reader.Read())
                {
                    XmlElement prop = xml.CreateElement("property");

                    Util.GetCell(prop, "name", reader, "Variable_name");
                    Util.GetCell(prop, "value", reader, "Value");

                    xml.DocumentElement.AppendChild(prop);
                }

            //With MySQL it is still useful to hard code fetching specific database properties.

            c.CommandText = this.currentQuery = "SHOW ENGINES;";

            // Appends one engine element per storage engine, holding its name, support level and
            // comment.
            using (IDataReader reader = c.ExecuteReader())
                while (reader.Read())
                {
                    XmlElement engine = xml.CreateElement("engine");

                    Util.GetCell(engine, "name", reader, "Engine");
                    Util.GetCell(engine, "support", reader, "Support");
                    Util.GetCell(engine, "comment", reader, "Comment");

                    xml.DocumentElement.AppendChild(engine);
                }

            // SHOW CREATE DATABASE
            c.CommandText = this.currentQuery = string.Format("SHOW CREATE DATABASE `{0}`;", QuoteIdentifier(connection.Database));
            // SHOW CREATE DATABASE returns the database name in column 0 and the CREATE DATABASE
            // statement in column 1, which is the only column kept.
            using (IDataReader reader = c.ExecuteReader())
                while (reader.Read())
                {
                    XmlElement elem = xml.CreateElement("code");
                    // The statement text is passed through Util.ReplaceInvalidChars before it
                    // becomes element text.
                    elem.InnerText = Util.ReplaceInvalidChars(reader.GetString(1));
                    xml.DocumentElement.AppendChild(elem);
                }
        }

        /// <summary>
        /// Runs three passes over the routines: list them with their metadata, attach parameters
        /// parsed from mysql.proc.param_list, then attach the CREATE statement of each. The later
        /// passes locate elements by routine name through XPath, so the first pass must complete
        /// first.
        /// </summary>
        private void FetchProcedures(IDbCommand c, XmlDocument xml)
        {
            Dictionary<string, string> procNames = new Dictionary<string, string>();

            string cmd = string.Format(MySqlDoc.procsQuery, QuoteLiteral(this.DatabaseName));
            c.CommandText = this.currentQuery = cmd;

            using (IDataReader reader = c.ExecuteReader())
                while (reader.Read())
                {
                    XmlElement elem = xml.CreateElement("procedure");

                    string xtype = reader.GetString(reader.GetOrdinal("ROUTINE_TYPE"));
                    string name = reader.GetString(reader.GetOrdinal("ROUTINE_NAME"));

                    // P and FN are the codes used by the dependency XPaths in GetXmlImpl and by
                    // the SHOW CREATE pass below.
                    elem.SetAttribute("xtype", xtype == "PROCEDURE" ? "P" : "FN");
                    elem.SetAttribute("name", name);

                    // A procedure and a function in the same schema may share a name, so the
                    // indexer is used and the later entry replaces the earlier one.
                    procNames[name] = xtype;

                    Util.GetCell(elem, "dtd_identifier", reader, "DTD_IDENTIFIER");
                    Util.GetCell(elem, "external_name", reader, "EXTERNAL_NAME");
                    Util.GetCell(elem, "external_language", reader, "EXTERNAL_LANGUAGE");
                    Util.GetCell(elem, "parameter_style", reader, "PARAMETER_STYLE");
                    Util.GetCell(elem, "deterministic", reader, "IS_DETERMINISTIC");
                    Util.GetCell(elem, "sql_data_access", reader, "SQL_DATA_ACCESS");
                    Util.GetCell(elem, "sql_path", reader, "SQL_PATH");
                    Util.GetCell(elem, "security_type", reader, "SECURITY_TYPE");
                    // FetchWhatsNew reads this created attribute. The last_altered attribute is
                    // not examined there.
                    Util.GetCell(elem, "created", reader, "CREATED");
                    Util.GetCell(elem, "last_altered", reader, "LAST_ALTERED");
                    Util.GetCell(elem, "sql_mode", reader, "SQL_MODE");
                    Util.GetCell(elem, "comment", reader, "ROUTINE_COMMENT");
                    Util.GetCell(elem, "definer", reader, "DEFINER");
                    
                    xml.DocumentElement.AppendChild(elem);
                }

            // Procedure parameters

            cmd = string.Format(MySqlDoc.procParams, QuoteLiteral(this.DatabaseName));
            // Reads every routine row in the schema, which includes rows whose routine type has no
            // branch in the loop below.
            c.CommandText = this.currentQuery = cmd;

            using (IDataReader reader = c.ExecuteReader())
            {
                // mysql.proc returns param_list as bytes. ASCII decoding turns each byte above 127
                // into '?', so non-ASCII names or types are altered.
                ASCIIEncoding encoding = new ASCIIEncoding();

                while (reader.Read())
                {
                    int paramList = reader.GetOrdinal("param_list");
                    string xtype = reader.GetString(reader.GetOrdinal("type"));

                    if (!reader.IsDBNull(paramList))
                    {
                        // The value is cast straight to byte[], so a provider that returns a
                        // string for this column would throw here.
                        string param = encoding.GetString((byte[])reader.GetValue(paramList));

                        // When the list is wrapped in a parameters element, each "--" is removed
                        // and the XML is loaded, and the element's inner text replaces the raw
                        // string.
                        if (param.Contains("<parameters>"))
                        {
                            try
                            {
                                XmlDocument paramDoc = new XmlDocument();
                                string xml2 = param.Replace("--", "");
                                paramDoc.LoadXml(xml2);
                                param = paramDoc.InnerText;
                            }
                            catch (Exception ex)
                            {
                                // If loading fails, the error is logged and param keeps the raw
                                // decoded text, which is then split as usual.
                                LogException("Parsing param_list XML failed", ex);
                            }
                        }

                        // Splits on a comma followed by a space, so "IN a INT, OUT b VARCHAR(10)"
                        // gives two entries. The index i in that array, starting at 0, becomes the
                        // parameter's ordinal.
                        string[] parameters = param.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);

                        for (int i = 0; i < parameters.Length; i++)
                        {
                            try
                            {
                                //remove "param (direction) [data]" (so direction is optional)
                                string[] splits = parameters[i].Trim().Split(' ');
                                // Procedure entries read "[DIRECTION] name type...". When the
                                // first word is IN, OUT or INOUT it is the direction; otherwise
                                // the entry starts at the name and the direction is IN. An entry
                                // with too few words throws. That exception is caught below and
                                // the parameter is skipped.
                                if (xtype == "PROCEDURE")
                                {
                                    string dir = splits[0].Trim().ToUpperInvariant();
                                    // For "OUT b VARCHAR(10)", dir is OUT and first is 1, giving
                                    // name b, type VARCHAR(10) and direction OUT. For "x INT",
                                    // first is 0, giving name x, type INT and direction IN.
                                    int first = (dir == "IN" || dir == "OUT" || dir == "INOUT") ? 1 : 0;
                                    string data = "";
                                    // Every word after the name is joined with single spaces into
                                    // the type text, and the trailing space is trimmed when the
                                    // value is passed on.
                                    for (int s = first + 1; s < splits.Length; s++)
                                    {
                                        data += splits[s] + " ";
                                    }
                                    //parm name, data, direction
                                    AddParam(xml, i, reader.GetString(0), splits[first].Trim(), data.Trim(), first == 1 ? splits[0].Trim() : "IN");
                                }
                                else if (xtype == "FUNCTION")
                                {
                                    // Function entries have no direction word. The first word is
                                    // the name, the rest is the type, and null tells AddParam to
                                    // omit inOut.
                                    string data = "";
                                    for (int s = 1; s < splits.Length; s++)
                                    {
                                        data += splits[s] + " ";
                                    }
                                    //parm name, data
                                    AddParam(xml, i, reader.GetString(0), splits[0].Trim(), data.Trim(), null);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Logs both the whole list and the failing entry, then goes on
                                // with the next entry, so a single bad parameter does not stop the
                                // rest.
                                LogException(string.Format("Parsing param_list failed. param_list:\r\n{0}\r\n\r\nparam:\r\n{1}", param, parameters[i]), ex);
                            }
                        }
                    }
                }
                
            }

            // Procedure code
            XmlNodeList nl = xml.SelectNodes("/database/procedure");

            // Issues one SHOW CREATE statement per routine element, so the number of round trips
            // grows with the number of routines.
            for (int i = 0; i < nl.Count; i++)
            {
                XmlElement xe = (XmlElement)nl[i];
                string xtype = xe.GetAttribute("xtype");
                string xtypelong = xtype == "P" ? "PROCEDURE" : "FUNCTION";
                // The name is not schema-qualified and resolves in the connection's current
                // database. Backtick quoting keeps names with spaces or backticks intact.
                cmd = string.Format("SHOW CREATE {0} `{1}`", xtypelong, QuoteIdentifier(xe.GetAttribute("name")));
                c.CommandText = this.currentQuery = cmd;

                using (IDataReader reader = c.ExecuteReader())
                    while (reader.Read())
                    {
                        XmlElement el = xml.CreateElement("code");
                        // Column 2 of SHOW CREATE PROCEDURE or FUNCTION holds the CREATE
                        // statement, after the name and sql_mode columns.
                        el.InnerText = Util.ReplaceInvalidChars(reader.GetString(2));
                        xe.AppendChild(el);
                    }
            }
        }

        /// <summary>
        /// Appends one param element to the first procedure element, in document order, whose name
        /// matches procName. When a procedure and a function share a name, all parameters go to
        /// whichever appears first.
        /// </summary>
        private void AddParam(XmlDocument xml, int ordinal, string procName, string paramName, string datatype, string inout)
        {
            XmlElement procedureElem = ( xml.SelectSingleNode(string.Format("/database/procedure[@name='{0}']", procName) ) as XmlElement);
            
            // If no routine element matches, the parameter is silently dropped.
            if (procedureElem != null)
            {
                XmlElement elem = xml.CreateElement("param");
                elem.SetAttribute("name", paramName);
                elem.SetAttribute("datatype", datatype);
                // The ordinal is the zero-based position of the entry in the split list, not a
                // value read from the server.
                elem.SetAttribute("ordinal", ordinal.ToString());
                if (inout != null) elem.SetAttribute("inOut", inout);
                
                procedureElem.AppendChild( elem );
            }
        }

        /// <summary>
        /// Adds the table and view elements first, then walks them to attach columns, constraints,
        /// triggers, indexes, sample rows and DDL. The detail queries reuse the same command, so
        /// they run one after another.
        /// </summary>
        private void FetchTables(IDbCommand c, XmlDocument xml)
        {
            // Database tables
            if (majorVersion > 4)
            {
                string cmd = string.Format(MySqlDoc.tablesQuery50, QuoteLiteral(this.DatabaseName));
                c.CommandText = this.currentQuery = cmd;

                using (IDataReader reader = c.ExecuteReader())
                    while (reader.Read())
                    {
                        // TABLE_TYPE is either VIEW or BASE TABLE because of the filter in
                        // tablesQuery50.
                        string type = reader.GetString(reader.GetOrdinal("TABLE_TYPE"));

                        XmlElement elem = xml.CreateElement("table");

                        // VIEW maps to V and every other type maps to U. The detail loop and the
                        // dependency XPaths key on these two codes.
                        elem.SetAttribute("xtype", type == "VIEW" ? "V" : "U");

                        Util.GetCell(elem, "name", reader, "TABLE_NAME");
                        Util.GetCell(elem, "engine", reader, "ENGINE");
                        Util.GetCell(elem, "version", reader, "VERSION");
                        Util.GetCell(elem, "row_format", reader, "ROW_FORMAT");
                        Util.GetCell(elem, "rowcount", reader, "TABLE_ROWS");
                        Util.GetCell(elem, "avg_row_length", reader, "AVG_ROW_LENGTH");
                        Util.GetCell(elem, "datasizeKB", reader, "DATA_LENGTH");
                        Util.GetCell(elem, "max_data_length", reader, "MAX_DATA_LENGTH");
                        Util.GetCell(elem, "indexsizeKB", reader, "INDEX_LENGTH");
                        Util.GetCell(elem, "data_free", reader, "DATA_FREE");
                        Util.GetCell(elem, "auto_increment", reader, "AUTO_INCREMENT");
                        // FetchWhatsNew reads created and update_time, so only tables read through
                        // this branch can appear as recent changes.
                        Util.GetCell(elem, "created", reader, "CREATE_TIME");
                        Util.GetCell(elem, "update_time", reader, "UPDATE_TIME");
                        Util.GetCell(elem, "check_time", reader, "CHECK_TIME");
                        Util.GetCell(elem, "table_collation", reader, "TABLE_COLLATION");
                        Util.GetCell(elem, "checksum", reader, "CHECKSUM");
                        Util.GetCell(elem, "create_options", reader, "CREATE_OPTIONS");
                        Util.GetCell(elem, "comment", reader, "TABLE_COMMENT");

                        xml.DocumentElement.AppendChild(elem);
                    }
            }
            else
            {
                // SHOW TABLES returns only names, so every object becomes type U and carries no
                // timestamps, sizes or engine.
                string cmd = string.Format(MySqlDoc.tablesQuery40, this.DatabaseName);
                c.CommandText = this.currentQuery = cmd;
                
                using (IDataReader reader = c.ExecuteReader())
                    while (reader.Read())
                    {
                        XmlElement elem = xml.CreateElement("table");

                        elem.SetAttribute("xtype", "U");
                        elem.SetAttribute("name", reader.GetString(0));

                        xml.DocumentElement.AppendChild(elem);
                    }
            }

            // Table details

            XmlNodeList nl = xml.SelectNodes("/database/table");

            // Progress messages fire only on the first table, announcing each kind of detail once.
            // All of them report 20 percent.
            for (int i = 0; i < nl.Count; i++)
            {
                XmlElement xe = (XmlElement)nl[i];
                string xtype = xe.GetAttribute("xtype");
                string xtypelong = xtype == "U" ? "TABLE" : "VIEW";
                string name = xe.GetAttribute("name");

                // The first-iteration check keeps the message from repeating for every table.
                if (i == 0)
                    this.OnProgress(new ProgressEventArgs("Fetching columns", 20));

                FetchColumns(c, xml, xe, name);

                // Constraints, triggers and indexes are fetched for base tables only. Views get
                // columns, sample rows and DDL.
                if (xtype == "U")
                {
                    if (Util.GetDetail(this.detail, Visible.DocumentDetail.Constraint))
                    {
                        if (i == 0)
                            this.OnProgress(new ProgressEventArgs("Fetching constraints", 20));

                        FetchConstraints(c, xml, xe, name);
                    }
                    if (Util.GetDetail(this.detail, Visible.DocumentDetail.Trigger))
                    {
                        if (i == 0)
                            this.OnProgress(new ProgressEventArgs("Fetching triggers", 20));

                        FetchTriggers(c, xml, xe, name);
                    }
                    if (Util.GetDetail(this.detail, Visible.DocumentDetail.Index))
                    {
                        if (i == 0)
                            this.OnProgress(new ProgressEventArgs("Fetching indexes", 20));

                        FetchIndexes(c, xml, xe, name);
                    }
                }

                // Any failure in sampling is swallowed. The element then has no rows child, and
                // the loop continues with the same command.
                if (this.sampleRowsTable > 0)
                    try
                    {
                        FetchSampleRows(c, xml, xe, name);
                    }
                    catch { } // don't care if it fails

                //Get DDL
                if (this.parseXmlComments || Util.GetDetail(this.detail, Visible.DocumentDetail.DDL))
                {
                    // DDL is also fetched when XML comments are parsed, because the parser reads
                    // these code elements. Column 1 of SHOW CREATE TABLE or VIEW holds the
                    // statement.
                    string cmd = string.Format("SHOW CREATE {0} `{1}`", xtypelong, QuoteIdentifier(name));
                    c.CommandText = this.currentQuery = cmd;

                    using (IDataReader reader = c.ExecuteReader())
                        while (reader.Read())
                        {
                            XmlElement el = xml.CreateElement("code");
                            // The first column is the object name and is not used here.
                            string ddl = reader.GetString(1);
                            el.InnerText = Util.ReplaceInvalidChars(ddl);
                            xe.AppendChild(el);
                        }
                }
            }
        }

        /// <summary>
        /// Appends one rows element holding up to sampleRowsTable row elements for the table or
        /// view. Each row has one col child per result column, in result order.
        /// </summary>
        void FetchSampleRows(IDbCommand c, XmlDocument xml, XmlElement elem, string tableName)
        {
            // The limit goes into {0} and the quoted name into {1}, so a table called orders with
            // a limit of 5 gives select * from `orders` limit 5;
            string cmd = string.Format("select * from `{1}` limit {0};", this.sampleRowsTable, QuoteIdentifier(tableName));
            c.CommandText = this.currentQuery = cmd;
            XmlElement rows = xml.CreateElement("rows");
            using (IDataReader reader = c.ExecuteReader())
                while (reader.Read())
                {
                    XmlElement row = xml.CreateElement("row");
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        XmlElement c2 = xml.CreateElement("col");
                        // DBNull.ToString returns an empty string, so a NULL cell gets an empty
                        // value attribute.
                        string value = reader.GetValue(i).ToString();
                        // Values longer than sampleCellSize are cut to that many characters before
                        // invalid characters are replaced.
                        if (value.Length > this.sampleCellSize)
                            value = value.Substring(0, sampleCellSize);

                        c2.SetAttribute("value", Util.ReplaceInvalidChars(value));
                        row.AppendChild(c2);
                    }
                    rows.AppendChild(row);
                }

            // The rows element is appended even when the query returns nothing, so an empty table
            // gets an empty rows child.
            elem.AppendChild(rows);
        }

        /// <summary>
        /// SHOW INDEX returns one row per column of each index. A two-column index therefore yields
        /// two index elements that share a name and differ in seq_in_index.
        /// </summary>
        private void FetchIndexes(IDbCommand c, XmlDocument xml, XmlElement elem, string name)
        {
            // Names both the table and the database explicitly, each escaped as a backtick
            // identifier.
            string cmd = string.Format("SHOW INDEX FROM `{0}` FROM `{1}`", QuoteIdentifier(name), QuoteIdentifier(this.DatabaseName));
            c.CommandText = this.currentQuery = cmd;

            using (IDataReader reader = c.ExecuteReader())
                while (reader.Read())
                {
                    // The xtype is fixed to INDEX, and uniqueness is recorded only through the
                    // non_unique attribute.
                    XmlElement index = xml.CreateElement("index");

                    index.SetAttribute("xtype", "INDEX");

                    Util.GetCell(index, "non_unique", reader, "Non_unique");
                    Util.GetCell(index, "name", reader, "Key_name");
                    Util.GetCell(index, "seq_in_index", reader, "Seq_in_index");
                    Util.GetCell(index, "column_name", reader, "Column_name");
                    Util.GetCell(index, "collation", reader, "Collation");
                    Util.GetCell(index, "cardinality", reader, "Cardinality");
                    Util.GetCell(index, "sub_part", reader, "Sub_part");
                    Util.GetCell(index, "packed", reader, "Packed");
                    Util.GetCell(index, "null", reader, "Null");
                    Util.GetCell(index, "index_type", reader, "Index_type");
                    Util.GetCell(index, "comment", reader, "Comment");

                    elem.AppendChild(index);
                }
        }

        /// <summary>
        /// Appends column elements to the table element. Version 5 and later reads
        /// INFORMATION_SCHEMA.COLUMNS, and older servers use SHOW COLUMNS, which gives fewer
        /// attributes.
        /// </summary>
        private void FetchColumns(IDbCommand c, XmlDocument xml, XmlElement elem, string name)
        {
            // Both the schema and the table name are placed inside single quotes, so both are
            // escaped as literals.
            if (this.majorVersion > 4)
            {
                string cmd = string.Format(MySqlDoc.columnsQuery, QuoteLiteral(this.DatabaseName), QuoteLiteral(name));
                c.CommandText = this.currentQuery = cmd;

                using (IDataReader reader = c.ExecuteReader())
                    while (reader.Read())
                    {
                        XmlElement col = xml.CreateElement("column");

                        Util.GetCell(col, "name", reader, "COLUMN_NAME");
                        Util.GetCell(col, "ordinal", reader, "ORDINAL_POSITION");
                        Util.GetCell(col, "defaultValue", reader, "COLUMN_DEFAULT");
                        Util.GetCell(col, "nullable", reader, "IS_NULLABLE");
                        Util.GetCell(col, "type", reader, "DATA_TYPE");
                        Util.GetCell(col, "length", reader, "CHARACTER_MAXIMUM_LENGTH");
                        Util.GetCell(col, "bytes", reader, "CHARACTER_OCTET_LENGTH");
                        Util.GetCell(col, "precision", reader, "NUMERIC_PRECISION");
                        Util.GetCell(col, "scale", reader, "NUMERIC_SCALE");
                        Util.GetCell(col, "character_set", reader, "CHARACTER_SET_NAME");
                        Util.GetCell(col, "collation", reader, "COLLATION_NAME");
                        Util.GetCell(col, "column_type", reader, "COLUMN_TYPE");
                        Util.GetCell(col, "column_key", reader, "COLUMN_KEY");
                        Util.GetCell(col, "extra", reader, "EXTRA");
                        Util.GetCell(col, "privileges", reader, "PRIVILEGES");
                        Util.GetCell(col, "comment", reader, "COLUMN_COMMENT");

                        // Adds a space after each comma in the type text, so enum('a','b') becomes
                        // enum('a', 'b') and decimal(10,2) becomes decimal(10, 2).
                        col.SetAttribute("column_type", col.GetAttribute("column_type").Replace(",", ", "));
                        elem.AppendChild(col);
                    }
            }
            else
            {
                // SHOW COLUMNS without a FROM database clause reads the connection's current
                // database.
                string cmd = string.Format("SHOW COLUMNS FROM `{0}`", QuoteIdentifier(name));
                c.CommandText = this.currentQuery = cmd;
                int i = 0;

                using (IDataReader reader = c.ExecuteReader())
                    while (reader.Read())
                    {
                        XmlElement col = xml.CreateElement("column");

                        Util.GetCell(col, "name", reader, "Field");
                        Util.GetCell(col, "ordinal", reader, (++i).ToString());
                        Util.GetCell(col, "defaultValue", reader, "Default");
                        Util.GetCell(col, "nullable", reader, "Null");
                        Util.GetCell(col, "type", reader, "Type");
                        // This result has a single Type column, so it feeds both the type and
                        // column_type attributes.
                        Util.GetCell(col, "column_type", reader, "Type");

                        col.SetAttribute("column_type", col.GetAttribute("column_type").Replace(",", ", "));
                        elem.AppendChild(col);
                    }
            }
        }

        /// <summary>
        /// Appends one constraint element per key column. On version 4 servers nothing is added,
        /// because KEY_COLUMN_USAGE is not available.
        /// </summary>
        void FetchConstraints(IDbCommand c, XmlDocument xml, XmlElement elem, string name)
        {
            if (majorVersion > 4)
            {
                string cmd = string.Format(MySqlDoc.constraintsQuery, QuoteLiteral(this.DatabaseName), QuoteLiteral(name));

                c.CommandText = this.currentQuery = cmd;

                using (IDataReader reader = c.ExecuteReader())
                    while (reader.Read())
                    {
                        XmlElement constraint = xml.CreateElement("constraint");

                        Util.GetCell(constraint, "name", reader, "CONSTRAINT_NAME");
                        Util.GetCell(constraint, "colName", reader, "COLUMN_NAME");
                        Util.GetCell(constraint, "ordinal", reader, "ORDINAL_POSITION");
                        Util.GetCell(constraint, "position_in_unique_constraint", reader, "POSITION_IN_UNIQUE_CONSTRAINT");
                        Util.GetCell(constraint, "refSchema", reader, "REFERENCED_TABLE_SCHEMA");
                        Util.GetCell(constraint, "refTable", reader, "REFERENCED_TABLE_NAME");
                        Util.GetCell(constraint, "refColumn", reader, "REFERENCED_COLUMN_NAME");

                        // Primary and unique keys have a null referenced column, so only foreign
                        // key columns receive isForeignKey="1".
                        if (!reader.IsDBNull(reader.GetOrdinal("REFERENCED_COLUMN_NAME")))
                            constraint.SetAttribute("isForeignKey", "1");

                        elem.AppendChild(constraint);
                    }
            }
        }

        /// <summary>
        /// Appends trigger elements for the table and records a dependency for each. On version 4
        /// servers nothing is added.
        /// </summary>
        void FetchTriggers(IDbCommand c, XmlDocument xml, XmlElement elem, string name)
        {
            if (majorVersion > 4)
            {
                string cmd = string.Format(MySqlDoc.triggersQuery, QuoteLiteral(this.DatabaseName), QuoteLiteral(name));

                c.CommandText = this.currentQuery = cmd;

                using (IDataReader reader = c.ExecuteReader())
                    while (reader.Read())
                    {
                        XmlElement trigger = xml.CreateElement("trigger");

                        Util.GetCell(trigger, "name", reader, "TRIGGER_NAME");
                        Util.GetCell(trigger, "event_manipulation", reader, "EVENT_MANIPULATION");
                        Util.GetCell(trigger, "action_order", reader, "ACTION_ORDER");
                        Util.GetCell(trigger, "action_condition", reader, "ACTION_CONDITION");
                        Util.GetCell(trigger, "action_orientation", reader, "ACTION_ORIENTATION");
                        Util.GetCell(trigger, "action_timing", reader, "ACTION_TIMING");
                        Util.GetCell(trigger, "action_reference_old_table", reader, "ACTION_REFERENCE_OLD_TABLE");
                        Util.GetCell(trigger, "action_reference_new_table", reader, "ACTION_REFERENCE_NEW_TABLE");
                        Util.GetCell(trigger, "action_reference_old_row", reader, "ACTION_REFERENCE_OLD_ROW");
                        Util.GetCell(trigger, "action_reference_new_row", reader, "ACTION_REFERENCE_NEW_ROW");
                        Util.GetCell(trigger, "created", reader, "CREATED");
                        Util.GetCell(trigger, "sql_mode", reader, "SQL_MODE");
                        Util.GetCell(trigger, "definer", reader, "DEFINER");

                        // A code child is added only when the trigger body is non-null. The TR
                        // dependency XPath in GetXmlImpl scans these code elements.
                        if (!reader.IsDBNull(reader.GetOrdinal("ACTION_STATEMENT")))
                        {
                            XmlElement el = xml.CreateElement("code");
                            el.InnerText = Util.ReplaceInvalidChars(reader.GetString(reader.GetOrdinal("ACTION_STATEMENT")));
                            trigger.AppendChild(el);
                        }

                        elem.AppendChild(trigger);
                        // Passes the table name with type U and the trigger name with type TR, so
                        // each trigger is linked to the table it fires on.
                        this.AddDependency(xml, name, "U", reader.GetString(reader.GetOrdinal("TRIGGER_NAME")), "TR");
                    }
            }
        }

        /// <summary>
        /// Splits the argument on '|' and opens each connection in turn, collecting every table and
        /// view of each connection's database. A null or empty argument returns an empty list, and
        /// an exception from any connection propagates out of the method.
        /// </summary>
        internal static List<DatabaseObject> GetAllObjects(string connectionStrings)
        {
            List<DatabaseObject> objects = new List<DatabaseObject>();

            // "a|b" gives two connections, opened and disposed one at a time.
            if (!string.IsNullOrEmpty(connectionStrings))
                foreach (string connStr in connectionStrings.Split('|'))
                    using (IDbConnection connection = MySqlDoc.GetMySqlConnection(connStr))
                    {
                        using (IDbCommand c = connection.CreateCommand())
                        {
                            connection.Open();
                            string serverName = Util.GetProperty("DataSource", connection).ToString().Trim();
                            string databaseName = connection.Database;
                            c.CommandText = string.Format(MySqlDoc.allObjectsQuery, QuoteLiteral(databaseName));

                            using (IDataReader reader = c.ExecuteReader())
                                while (reader.Read())
                                    objects.Add(new DatabaseObject(Visible.Platform.MySQL, serverName, databaseName, reader.GetString(0), reader.GetString(1)));
                        }
                    }
            // Objects keep the order of the connection strings, and within each connection the
            // order in which the server returned the rows.
            return objects;
        }
    }
}
