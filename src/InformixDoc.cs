/*
 * Builds an XML description of an Informix database by running catalog queries through one reused
 * command and attaching elements under a database root element. GetXmlImpl drives the steps in a
 * fixed order, because later steps look up elements that earlier ones made. FetchServerProperties
 * fills DatabaseName and ServerName first. Tables must exist before columns, indexes, constraints
 * and defaults can attach to them, and indexes need their column children before constraints can
 * read them. Every query is stored in currentQuery before it runs, so GetXml can report the last
 * statement when an error escapes. GetAllObjects is a separate static path that lists tables and
 * routines across one or more connection strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Xml;
using System.Diagnostics;
using System.IO;
using System.ComponentModel.Design;
using System.Data.OleDb;
using System.Data.Odbc;

namespace Syrenor.SqlSpec
{
    // source: http://publib.boulder.ibm.com/infocenter/idshelp/v10/topic/com.ibm.tr01.tr01002a.doc/dbinfo22.12.html#dbinfo22.12.168
    
    class InformixDoc : DocBase
    {
        /// <summary>
        /// FetchServerProperties rejects any server whose major version is below this value, so it
        /// acts as the lowest accepted major version.
        /// </summary>
        const int maxSupportedVersion = 7;
        /// <summary>
        /// Format for the owner-qualified names built in GetAllObjects: owner "informix" and table
        /// "customer" give "informix.customer".
        /// </summary>
        const string twoPartName = "{0}.{1}";
        /// <summary>
        /// Lists objects with tabid above 99 from systables, together with every routine in
        /// sysprocedures. A routine whose isproc is 't' or 'T' is reported as P and any other as
        /// FN, so all rows share the shape (type, owner, name).
        /// </summary>
        const string allObjectsQuery = @"
SELECT distinct tabtype,owner,tabname FROM systables WHERE tabid > 99
union all 
SELECT distinct case when isproc in ('t','T') then 'P' else 'FN' end, owner, procname FROM sysprocedures
";

        int majorVersion; // used to determine which version of the query to run
        int minorVersion;
        string envVarSetup; // used during table scripting to create and setup informix environment variables
        string dbschemaPath; // location of the native informix program for scripting tables

        /// <summary>
        /// Passes most settings to DocBase unchanged. The base call also receives whether the
        /// Permission detail flag is set. The two scripting paths are kept here for FetchTableDdl.
        /// </summary>
        public InformixDoc(string connectionString, List<string> schemas,
            int timeout, int sampleRowsTable, int sampleRowsView, int sampleCellSize,
            bool omitSystemObjects, bool parseXmlComments, int whatsNewHours, string envVarSetup, string dbschemaPath,
            Syrenor.Visible.DocumentDetail detail, string sampleSortOrder, XmlDocument configXML)
            : base(connectionString, timeout,
            sampleRowsTable, sampleRowsView, sampleCellSize,
            parseXmlComments, omitSystemObjects, Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Permission), whatsNewHours, detail, sampleSortOrder, configXML)
        {
            this.envVarSetup = envVarSetup;
            this.dbschemaPath = dbschemaPath;
            // Marks the document as Informix for the base class and for the output.
            platform = Syrenor.Visible.Platform.Informix;
        }

        /// <summary>
        /// Public entry point that wraps GetXmlImpl. Most fetch steps catch and log their own
        /// errors, so an exception arrives here only from a step that has no catch of its own.
        /// </summary>
        public override XmlDocument GetXml()
        {
            try
            {
                return GetXmlImpl();
            }
            catch (Exception e)
            {
                // currentQuery holds whatever statement was assigned last, so the message names
                // the query that was running, or had just run, when the failure happened.
                throw new ApplicationException("Error occured for Informix, last query:\r\n\r\n" + currentQuery, e);
            }
        }

        /// <summary>
        /// Opens a connection with the same connection string, trying OLE DB first and then ODBC.
        /// The caller owns the returned open connection and must dispose it.
        /// </summary>
        private static IDbConnection GetInformixConnection(string connstr)
        {
            IDbConnection conn = null;

            try
            {
                conn = new OleDbConnection(connstr);
                conn.Open();
                return conn;
            }
            catch
            {
                // The OLE DB error is swallowed and only written to the console, so a bad
                // connection string shows up as the ODBC exception that follows.
                Console.WriteLine("Failed to open connection using OLEDB.  will try with ODBC...");
            }

            // No catch here, so an ODBC failure propagates to the caller. For GetXmlImpl that
            // means through GetXml.
            conn = new OdbcConnection(connstr);
            conn.Open();

            return conn;
        }

        /// <summary>
        /// Doubles each single quote so that a value can sit inside a quoted SQL literal, for
        /// example O'Neil becomes O''Neil. A null value stays null, and string.Format then inserts
        /// nothing for it.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private static string QuoteBatchArgument(string value)
        {
            // Prepares a value for a quoted argument in the batch file. Double quotes are removed
            // so that the value cannot end the surrounding quotes, and each percent sign is
            // doubled so that cmd does not treat it as a variable reference. For example, a"b%c
            // becomes ab%%c.
            return value == null ? null : value.Replace("\"", string.Empty).Replace("%", "%%");
        }

        /// <summary>
        /// Runs each enabled step against one connection and one command. Most steps have their own
        /// try/catch, so a failing step is logged and the document still gets whatever the other
        /// steps produce. FetchWhatsNew, DoParseXmlComments and the regular-expression dependency
        /// pass have no catch, so their exceptions end the run and pass through GetXml.
        /// </summary>
        public XmlDocument GetXmlImpl()
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<database/>");

            // Both the connection and the shared command are disposed when the run ends. Every
            // Fetch method reassigns CommandText on this same command.
            using (IDbConnection connection = GetInformixConnection(connectionString))
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    OnProgress(new ProgressEventArgs("Fetching server properties", 10));
                    // This step must come first, because FetchSizes, FetchTableDdl and the
                    // sysdatabases lookup depend on the DatabaseName it sets. An unsupported
                    // version throws here, but the throw is only logged and the remaining steps
                    // still run.
                    try { FetchServerProperties(connection, command, xml); }
                    catch (Exception ex) { LogException(ex); }

                    // Tables and views both come from systables, so either flag loads the whole
                    // table list, and the indexes, constraints and defaults below attach to those
                    // table elements.
                    if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Table) || Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.View))
                    {
                        OnProgress(new ProgressEventArgs("Fetching tables", 20));
                        try { FetchTables(command, xml); }
                        catch (Exception ex) { LogException(ex); }
                    }

                    // AddIndex looks up the parent table by its tabname attribute, so this step
                    // adds nothing useful unless the tables were fetched.
                    if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Index))
                    {
                        OnProgress(new ProgressEventArgs("Fetching indexes", 20));
                        try { FetchIndexes(command, xml); }
                        catch (Exception ex) { LogException(ex); }
                    }

                    // Constraints need their table elements. FetchTheRest later joins them to the
                    // index elements fetched just before.
                    if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Constraint))
                    {
                        OnProgress(new ProgressEventArgs("Fetching constraints", 20));
                        try { FetchConstraints(command, xml); }
                        catch (Exception ex) { LogException(ex); }
                    }

                    // A failure here is logged, and the remaining steps still run.
                    try { FetchTheRest(command, xml); }
                    catch (Exception ex) { LogException(ex); }

                    // Procedures and triggers are always fetched together, whichever of the two
                    // flags is set.
                    if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Procedure)|| Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Function))
                    {
                        OnProgress(new ProgressEventArgs("Fetching procedures", 30));
                        try { FetchProcedures(command, xml); }
                        catch (Exception ex) { LogException(ex); }
                    }

                    if (sampleRowsTable > 0)
                    {
                        OnProgress(new ProgressEventArgs("Fetching sample rows", 70));
                        try
                        {
                            // The pattern has two placeholders, the row count and the object name,
                            // and FetchSampleRows fills them in.
                            FetchSampleRows(command, xml, "select first {0} * from {1}");
                        }
                        catch (Exception ex) { LogException(ex); }
                    }

                    // FetchWhatsNew does nothing for Informix, so this call adds nothing to the
                    // document.
                    if (whatsNewHours > 0)
                        FetchWhatsNew(xml);

                    if (parseXmlComments)
                    {
                        OnProgress(new ProgressEventArgs("Parsing xml comments", 50));
                        // Runs before the DDL step, so the parsing only sees procedure, trigger
                        // and view code, not table scripts.
                        DatabaseSpecGenerator.DoParseXmlComments(xml);
                    }

                    // Table DDL is fetched when XML comments are parsed as well as when the DDL
                    // detail is requested.
                    if (parseXmlComments || Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.DDL))
                    {
                        // Scripting needs both the environment script and the dbschema program. If
                        // either setting is empty, tables get no code element and nothing is
                        // logged.
                        if (!string.IsNullOrEmpty(dbschemaPath) && !string.IsNullOrEmpty(envVarSetup))
                        {
                            try
                            {
                                FetchTableDdl(xml);
                            }
                            catch (Exception ex) { LogException(ex); }
                        }
                    }

                    // FetchSizes matches extents by table or index name, so it only finds elements
                    // that earlier steps created.
                    if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.ObjectSize))
                    {
                        try { FetchSizes(command, xml); }
                        catch (Exception ex) { LogException(ex); }
                    }

                    if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Dependency))
                    {
                        OnProgress(new ProgressEventArgs("Fetching dependencies", 40));
                        // Dependencies are keyed by table name and an xtype that has been
                        // converted with GetXtypeFromInformixType.
                        try { FetchDependencies(command, xml); }
                        catch (Exception ex) { LogException(ex); }

                        if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.ParseDdlForDependency))
                        {
                            OnProgress(new ProgressEventArgs("Parsing DDL for dependencies", 40));
                            // Scans the code already gathered in the document, so it only finds
                            // references in objects whose code was loaded by earlier steps.
                            Util.FetchDependenciesUsingRegularExpressions(xml, null, Syrenor.Visible.Platform.Informix);
                        }
                    }

                    OnProgress(new ProgressEventArgs("Fetching comments", 50));
                    // Runs last, so that the comments can attach to every element built above.
                    try { FetchExtendedProperties(command, xml); }
                    catch (Exception ex) { LogException(ex); }
                }
            }

            return xml;
        }

        /// <summary>
        /// Scripts each user table by running the external dbschema program through a temporary
        /// batch file, then stores the text from "create table" onward as a code child of the
        /// table. Tables are scripted one at a time, and each table starts a new process.
        /// </summary>
        private void FetchTableDdl(XmlDocument xml)
        {
            // Only elements whose xtype is U are scripted. GetType produced that value from
            // tabtype T, so views and synonyms are skipped.
            XmlNodeList tables = xml.SelectNodes("/database/table[@xtype='U']");
            string output = null;

            using (Process cmdLine = new Process())
            {
                // One fixed file name in the temp folder is overwritten for every table. Two runs
                // at once would share that file.
                string batFile = Path.Combine(Path.GetTempPath(), "informix_tables.cmd");
                cmdLine.StartInfo.UseShellExecute = false;
                cmdLine.StartInfo.RedirectStandardOutput = true; // capture output instead of displaying it.
                // stderr is captured so that a failed run can be reported through OnProgress
                // instead of appearing on a console.
                cmdLine.StartInfo.RedirectStandardError = true;
                cmdLine.StartInfo.FileName = batFile;

                // The same Process object is started once per table after its batch file has been
                // rewritten.
                for (int p = 0; p < tables.Count; p++)
                {
                    // Passing false overwrites the file. The writer is disposed before Start, so
                    // cmd reads a complete, flushed file.
                    using (StreamWriter sw = new StreamWriter(batFile, false))
                    {   // set up eviroment
                        sw.WriteLine("@echo off"); // turn off screen echo
                        // call runs the environment script inside the same cmd session, so the
                        // variables it sets are still in effect for the dbschema line that
                        // follows.
                        sw.WriteLine("call \"{0}\"", envVarSetup); // setup eviroment
                        // The -d and -t arguments take the database name and the table's shortname
                        // attribute, both passed through QuoteBatchArgument and then wrapped in
                        // quotes.
                        sw.WriteLine(string.Format("\"{0}\" -q -d \"{1}\" -t \"{2}\"", dbschemaPath, QuoteBatchArgument(DatabaseName), QuoteBatchArgument(tables[p].Attributes["shortname"].Value)));
                    }

                    cmdLine.Start();
                    // stdout is read to the end before WaitForExit. Otherwise a large script could
                    // fill the pipe and leave the child process waiting forever.
                    output = cmdLine.StandardOutput.ReadToEnd();
                    cmdLine.WaitForExit();

                    // A nonzero exit code only produces a progress message, and the loop goes on
                    // to the next table.
                    if (cmdLine.ExitCode != 0)
                    {
                        string errors = cmdLine.StandardError.ReadToEnd();
                        OnProgress(string.Format("scripting table {0} failed, error follows:\r\n\r\n{1}", tables[p].Attributes["shortname"].Value, errors));
                    }
                    else
                    {
                        XmlElement code = xml.CreateElement("code");
                        // IndexOf returns -1 when the output has no "create table", and
                        // Substring(-1) then throws. That ends the loop, and the caller only logs
                        // it.
                        code.InnerText = Util.ReplaceInvalidChars(output.Substring(output.IndexOf("create table")));
                        tables[p].AppendChild(code);
                    }
                }
            }
        }

        void FetchWhatsNew(XmlDocument xml)
        {
            // for informix, there are no standard mechanism on modify and create dates, these get populated by tools like dbForge using triggers on the tables
        }

        /// <summary>
        /// Reads every base-to-dependent pair from sysdepend, resolving both tabids to names
        /// through systables, and passes each pair to AddDependency with its btype and dtype
        /// converted.
        /// </summary>
        void FetchDependencies(IDbCommand c, XmlDocument xml)
        {
            string query = @"SELECT st1.tabname, d.btype, st2.tabname as dependent, d.dtype 
                             from sysdepend d 
                             join systables st1 on st1.tabid=d.btabid 
                             join systables st2 on st2.tabid=d.dtabid ";

            // The assignment to currentQuery comes before execution, so GetXml can report this
            // statement if the reader fails.
            c.CommandText = currentQuery = query;
            using (IDataReader reader = c.ExecuteReader())
                while (reader.Read())
                    AddDependency(xml, reader.GetString(0), GetXtypeFromInformixType(reader.GetString(1)), reader.GetString(2), GetXtypeFromInformixType(reader.GetString(3)));
        }

        /// <summary>
        /// Converts an Informix object type code to the xtype used elsewhere in the document. Only
        /// T changes, to U, and every other code passes through as it is.
        /// </summary>
        private string GetXtypeFromInformixType(string type)
        {
            switch (type)
            {
                case "T":
                    return "U";
            }

            return type;
        }

        /// <summary>
        /// Reads version information, resolves the database and server names, and copies server and
        /// database properties onto the root element. The order of the steps matters: the
        /// DBSERVERNAME override at the end can only find serverProperty elements that the
        /// sysconfig step created.
        /// </summary>
        void FetchServerProperties(IDbConnection connection, IDbCommand c, XmlDocument xml)
        {
            // DBINFO returns the same values whichever row it is evaluated on, so filtering
            // systables to tabid 1 gives exactly one row.
            string query = @"SELECT 
                                DBINFO('version', 'server-type') as serverType, 
                                DBINFO('version', 'major') as majorVersion,  
                                DBINFO('version', 'minor') as minorVersion,  
                                DBINFO('version', 'os') as osVersion,  
                                DBINFO('version', 'level') as level,  
                                DBINFO('version', 'full') as full
                                FROM systables WHERE tabid = 1";

            c.CommandText = currentQuery = query;
            using (IDataReader reader = c.ExecuteReader())
            {
                int fields = reader.FieldCount;
                // If no row comes back, the version check is skipped and majorVersion and
                // minorVersion keep their earlier values, which start at zero.
                if (reader.Read())
                {
                    majorVersion = Convert.ToInt32(reader.GetValue(1));

                    // Here the check compares majorVersion with maxSupportedVersion: a major
                    // version of 6 throws, while 7 or higher carries on.
                    if (majorVersion < maxSupportedVersion)
                        throw new NotSupportedException("Only Informix 7.0 and above are supported.");

                    minorVersion = Convert.ToInt32(reader.GetValue(2));
                    xml.DocumentElement.SetAttribute("serverType", reader.GetValue(0).ToString());
                    xml.DocumentElement.SetAttribute("majorVersion", reader.GetValue(1).ToString());
                    xml.DocumentElement.SetAttribute("minorVersion", reader.GetValue(2).ToString());
                    xml.DocumentElement.SetAttribute("osType", reader.GetValue(3).ToString());
                    xml.DocumentElement.SetAttribute("releaseLevel", reader.GetValue(4).ToString());
                    xml.DocumentElement.SetAttribute("version", reader.GetValue(5).ToString());
                }
            }

            // DataSource may take the form database@server. In that case it supplies both names,
            // and the connection's Database property is not used.
            string dataSource = Util.GetProperty("DataSource", connection).ToString().Trim();
            if (dataSource.Contains("@"))
            {
                // For example, "stores@ol_main" gives DatabaseName "stores" and ServerName
                // "ol_main". Only the first two parts are read.
                string[] info = dataSource.Split(new char[] { '@' });
                ServerName = info[1];
                DatabaseName = info[0];
            }
            else
            {
                // Without an @, DataSource is taken as the server name.
                DatabaseName = connection.Database;
                ServerName = dataSource;
            }

            xml.DocumentElement.SetAttribute("name", DatabaseName);
            xml.DocumentElement.SetAttribute("server", ServerName); // can be overridden by specific server name in sys.servers later
            // Uses the local clock of the machine running this code, formatted with the current
            // culture, not the server's time.
            xml.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());

            // server properties
            if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.ServerProperty))
            {
                // Each sysconfig row becomes a serverProperty element, with its name taken from
                // cf_name and its runValue from cf_effective.
                query = @"SELECT * FROM sysmaster:sysconfig";

                c.CommandText = currentQuery = query;
                using (IDataReader reader = c.ExecuteReader())
                {
                    int fields = reader.FieldCount;
                    while (reader.Read())
                    {
                        XmlElement serverProperty = xml.CreateElement("serverProperty");
                        Util.GetCell(serverProperty, "name", reader, "cf_name");
                        Util.GetCell(serverProperty, "runValue", reader, "cf_effective");
                        Util.AddAttributes(reader, serverProperty, fields);
                        xml.DocumentElement.AppendChild(serverProperty);
                    }
                }
            }

            // DatabaseName goes through QuoteLiteral because it is placed inside a quoted SQL
            // literal. If several rows match, the last row's values are the ones that end up on
            // the root element.
            c.CommandText = currentQuery = string.Format("SELECT * FROM sysmaster:sysdatabases where name='{0}'", QuoteLiteral(DatabaseName));
            using (IDataReader reader = c.ExecuteReader())
            {
                int fields = reader.FieldCount;
                while (reader.Read())
                {
                    Util.GetCell(xml.DocumentElement, "created", reader, "created");
                    Util.GetCell(xml.DocumentElement, "owner", reader, "owner");
                    Util.GetCell(xml.DocumentElement, "partnum", reader, "partnum");
                    Util.GetCell(xml.DocumentElement, "is_logging", reader, "is_logging");
                    Util.GetCell(xml.DocumentElement, "is_buff_log", reader, "is_buff_log");
                    Util.GetCell(xml.DocumentElement, "is_ansi", reader, "is_ansi");
                    Util.GetCell(xml.DocumentElement, "is_nls", reader, "is_nls");
                    Util.GetCell(xml.DocumentElement, "flags", reader, "flags");
                }
            }

            // This only matches when the ServerProperty detail is on, because otherwise no
            // serverProperty elements exist. The running server name then replaces the name taken
            // from DataSource.
            XmlNode serverName = xml.SelectSingleNode("/database/serverProperty[@name='DBSERVERNAME']/@runValue");
            if (serverName != null)
            {
                xml.DocumentElement.SetAttribute("server", serverName.Value);
                ServerName = serverName.Value;
            }
        }

        /// <summary>
        /// Adds procedure elements from sysprocedures and trigger elements from systriggers, then
        /// attaches their bodies with AddCode and renames duplicate procedure names. AddCode finds
        /// procedures by procid and triggers by trigid, so the elements must exist before their
        /// code is added.
        /// </summary>
        void FetchProcedures(IDbCommand c, XmlDocument xml)
        {
            string query = @"
SELECT 
    procname,owner,procid,mode,retsize,symsize,datasize,codesize,numargs,isproc,specificname,externalname,paramstyle,langid,variant,
    handlesnulls,percallcost,commutator,negator,selfunc,internal,class,stack,parallelizable,costfunc,selconst 
FROM sysprocedures order by procname";

            c.CommandText = currentQuery = query;
            using (IDataReader reader = c.ExecuteReader())
            {
                int fields = reader.FieldCount;
                // The ordinal is looked up once for the whole result set instead of once per row.
                int isProcOrd = reader.GetOrdinal("isproc");

                while (reader.Read())
                {
                    XmlElement procedure = xml.CreateElement("procedure");
                    Util.GetCell(procedure, "name", reader, "procname");

                    // If isproc is null or cannot be read as a string, the default "t" makes the
                    // routine a P.
                    string type = "t";
                    try
                    {
                        type = reader.GetString(isProcOrd).ToLower();
                    }
                    catch { }

                    // Lowercasing first means that both 't' and 'T' map to P, as in
                    // allObjectsQuery. Every other isproc value, including f, p and U, becomes FN.
                    procedure.SetAttribute("xtype", type == "t" ? "P" : "FN");
                    Util.AddAttributes(reader, procedure, fields);
                    xml.DocumentElement.AppendChild(procedure);
                }
            }

            // Every trigger gets xtype TR and takes its name from trigname. Triggers are top-level
            // elements, not children of their tables.
            query = "SELECT * FROM systriggers";

            c.CommandText = currentQuery = query;
            using (IDataReader reader = c.ExecuteReader())
            {
                int fields = reader.FieldCount;
                while (reader.Read())
                {
                    XmlElement procedure = xml.CreateElement("trigger");
                    procedure.SetAttribute("xtype", "TR");
                    Util.GetCell(procedure, "name", reader, "trigname");
                    Util.AddAttributes(reader, procedure, fields);
                    xml.DocumentElement.AppendChild(procedure);
                }
            }

            // Only body rows with datakey T are read. The ordering by procid and then seqno is
            // what AddCode needs to join the chunks in the right sequence.
            query = "SELECT procid, data, datakey, seqno FROM sysprocbody where datakey='T' order by procid, datakey, seqno";
            AddCode(query, "/database/procedure[@procid={0}]", c, xml);
            // For triggers, only the body rows whose datakey is A are read, ordered the same way
            // so that each trigger's chunks arrive together and in sequence.
            query = "SELECT trigid, data, datakey, seqno FROM systrigbody where datakey='A' order by trigid, datakey, seqno";
            AddCode(query, "/database/trigger[@trigid={0}]", c, xml);
            // Procedures and functions are deduplicated separately, so a P and an FN with the same
            // name keep their names.
            UniquifyProcs(xml, "P");
            UniquifyProcs(xml, "FN");

        }

        /// <summary>
        /// Within one xtype, gives every member of a set of same-named routines a numbered suffix.
        /// For example, two P elements named calc become calc;1 and calc;2, in document order.
        /// </summary>
        void UniquifyProcs(XmlDocument xml, string xtype)
        {
            // if a function and a procedure have the same name, uniquify it by adding ordinal
            XmlNodeList names = xml.SelectNodes("/database/procedure[@xtype='" + xtype + "']/@name");
            for (int i = 0; i < names.Count; i ++)
            {
                string currentName = names[i].Value;
                // The attribute nodes in names are changed in place. When the loop reaches the
                // second calc, it reads calc;2, finds only one match, and leaves it alone.
                XmlNodeList dups = xml.SelectNodes(string.Format("/database/procedure[@xtype='" + xtype + "' and @name={0}]", Util.FixStringForXpathAttribute(currentName)));
                if (dups.Count > 1)
                    // we need to uniquify
                    for (int j = 0; j < dups.Count; j++)
                        ((XmlElement)dups[j]).SetAttribute("name", string.Format("{0};{1}", currentName, j + 1));
            }
        }

        /// <summary>
        /// Joins text stored in chunks across several rows into one code element per owning object.
        /// The query must return the object id in column 0 and text in column 1, ordered by id and
        /// then sequence. The xpath must have a {0} placeholder for the id. For example, rows
        /// (5,"a"), (5,"b") and (7,"c") give object 5 the code "ab" and object 7 the code "c".
        /// </summary>
        void AddCode(string query, string xpath, IDbCommand c, XmlDocument xml)
        {
            c.CommandText = currentQuery = query;
            using (IDataReader reader = c.ExecuteReader())
            {
                int fields = reader.FieldCount;

                // -1 marks that no row has been read yet, so the first row never triggers a flush.
                int currentProcId = -1;
                int previousProcId = -1;
                string code = string.Empty;
                XmlElement codeNode = null;

                while (reader.Read())
                {
                    currentProcId = Convert.ToInt32(reader.GetValue(0));
                    // A change of id means the previous object's chunks are complete. If no
                    // element matches that id, AppendChild is called on null and throws.
                    if (currentProcId != previousProcId && previousProcId > -1)
                    {
                        codeNode = xml.CreateElement("code");
                        codeNode.InnerText = Util.ReplaceInvalidChars(code.Trim());
                        xml.SelectSingleNode(string.Format(xpath, Util.FixStringForXpathAttribute(previousProcId.ToString()))).AppendChild(codeNode);
                        code = string.Empty;
                    }

                    // Chunks are joined exactly as stored, with nothing inserted between them.
                    code += reader.GetString(1);

                    previousProcId = currentProcId;
                }

                // Flushes the last object, which no later id change would otherwise write out. An
                // empty result writes nothing.
                if (previousProcId > -1)
                {
                    codeNode = xml.CreateElement("code");
                    codeNode.InnerText = Util.ReplaceInvalidChars(code);
                    xml.SelectSingleNode(string.Format(xpath, Util.FixStringForXpathAttribute(previousProcId.ToString()))).AppendChild(codeNode);
                }
            }
        }

        /// <summary>
        /// Returns only the trimmed name column, so names are not qualified by owner in the
        /// document.
        /// </summary>
        string GetTwoPartName(IDataReader reader, int ownerOrd, int nameOrd)
        {
            return reader.GetString(nameOrd).Trim();
        }

        /// <summary>
        /// The static counterpart of GetXtypeFromInformixType, used in FetchTables and
        /// GetAllObjects: tabtype T becomes U, and anything else, such as V, is returned unchanged.
        /// </summary>
        static string GetType(string type)
        {
            switch (type)
            {
                case "T":
                    return "U";
            }

            return type;
        }

        /// <summary>
        /// Splits a syscolumns coltype into flag attributes and a base type name. Each flag bit is
        /// tested and then subtracted, and the switch sees only the remaining base code. For
        /// example, 258 sets allowNull to no and leaves 2, which is integer. 13 sets allowNull to
        /// yes and names the type varchar.
        /// </summary>
        void PopulateColumnType(XmlElement elem, int type)
        {
            // allowNull is always written, either yes or no. The other flags are only written when
            // their bit is set.
            if ((type & 256) > 0)
            {
                type -= 256;
                elem.SetAttribute("allowNull", "no");
            }
            else
                elem.SetAttribute("allowNull", "yes");

            if ((type & 512) > 0)
            {
                type -= 512;
                elem.SetAttribute("fromHostVariable", "yes");
            }

            if ((type & 1024) > 0)
            {
                type -= 1024;
                elem.SetAttribute("floatToDecimalForNetworkedServer", "yes");
            }

            if ((type & 2048) > 0)
            {
                type -= 2048;
                elem.SetAttribute("distinctDataType", "yes");
            }

            if ((type & 4096) > 0)
            {
                type -= 4096;
                elem.SetAttribute("namedRowType", "yes");
            }

            if ((type & 8192) > 0)
            {
                type -= 8192;
                elem.SetAttribute("distinctTypeFromLvarchar", "yes");
            }

            if ((type & 16384) > 0)
            {
                type -= 16384;
                elem.SetAttribute("distinctTypeFromBoolean", "yes");
            }

            if ((type & 32768) > 0)
            {
                type -= 32768;
                elem.SetAttribute("collectionProcessedOnClient", "yes");
            }

            // All flags have been subtracted by now, so the value here is the base type code.
            switch (type)
            {
                case 0    :
                    elem.SetAttribute("type","char");
                    break;
                case 1    :
                    elem.SetAttribute("type","smallint");
                    break;
                case 2    :
                    elem.SetAttribute("type","integer");
                    break;
                case 3    :
                    elem.SetAttribute("type","float");
                    break;
                case 4    :
                    elem.SetAttribute("type","smallfloat");
                    break;
                case 5    :
                    elem.SetAttribute("type","decimal");
                    break;
                case 6    :
                    elem.SetAttribute("type","serial");
                    break;
                case 7    :
                    elem.SetAttribute("type","date");
                    break;
                case 8    :
                    elem.SetAttribute("type","money");
                    break;
                case 9    :
                    elem.SetAttribute("type","NULL");
                    break;
                case 10   :
                    elem.SetAttribute("type","datetime");
                    break;
                case 11   :
                    elem.SetAttribute("type","byte");
                    break;
                case 12   :
                    elem.SetAttribute("type","text");
                    break;
                case 13   :
                    elem.SetAttribute("type","varchar");
                    break;
                case 14   :
                    elem.SetAttribute("type","interval");
                    break;
                case 15   :
                    elem.SetAttribute("type","nchar");
                    break;
                case 16   :
                    elem.SetAttribute("type","nvarchar");
                    break;
                case 17   :
                    elem.SetAttribute("type","int8");
                    break;
                case 18   :
                    elem.SetAttribute("type","serial8");
                    break;
                case 19   :
                    elem.SetAttribute("type","set");
                    break;
                case 20   :
                    elem.SetAttribute("type","multiset");
                    break;
                case 21   :
                    elem.SetAttribute("type","list");
                    break;
                case 22   :
                    elem.SetAttribute("type","row");
                    break;
                case 23   :
                    elem.SetAttribute("type","collection");
                    break;
                case 40    :
                    elem.SetAttribute("type","variable-length opaque type");
                    break;
                case 41    :
                    elem.SetAttribute("type","fixed-length opaque type");
                    break;
                case 43   :
                    elem.SetAttribute("type","lvarchar");
                    break;
                case 45   :
                    elem.SetAttribute("type","boolean");
                    break;
                case 52   :
                    elem.SetAttribute("type","bigint");
                    break;
                case 53   :
                    elem.SetAttribute("type","bigserial");
                    break;
                // An unknown code is written as its number, so the type attribute is never left
                // unset.
                default   :
                    elem.SetAttribute("type", type.ToString());
                    break;
            }
        }

        /// <summary>
        /// Adds up extent sizes for the current database and records each total as a table's
        /// datasizeKB or as an index's spaceUsedKb. Index totals are also added into the parent
        /// table's indexsizeKB. Tables and indexes must already be in the document, because
        /// matching is done by name.
        /// </summary>
        void FetchSizes(IDbCommand c, XmlDocument xml)
        {
            // Extents of objects whose names match sys* are left out, and DatabaseName is quoted
            // for the literal.
            string query = string.Format(
                              @"SELECT tabname, sum(size) total_size 
                                            FROM sysmaster:sysextents  
                                            where dbsname='{0}' and tabname not matches 'sys*'
                                            group by tabname", QuoteLiteral(DatabaseName));

            c.CommandText = currentQuery = query;
            using (IDataReader reader = c.ExecuteReader())
            {
                while (reader.Read())
                {
                    string name = reader.GetString(0);
                    decimal size = reader.GetDecimal(1);

                    // Table names are tried first, but only against user tables (xtype U), using
                    // the trimmed name from GetTwoPartName.
                    XmlElement e = xml.SelectSingleNode(
                                string.Format("/database/table[@xtype='U' and @name={0}]", Util.FixStringForXpathAttribute(name))) as XmlElement;
                    if (e != null)
                        e.SetAttribute("datasizeKB", size.ToString()); // assuming page is 2kb
                    else
                    {
                        // A name that is not a user table is looked up as an index under any
                        // top-level element. A name that matches neither is ignored.
                        e = xml.SelectSingleNode(string.Format("/database/*/index[@name={0}]", Util.FixStringForXpathAttribute(name))) as XmlElement;
                        if (e != null)
                        {
                            e.SetAttribute("spaceUsedKb", size.ToString()); // assuming page is 2kb
                            double currentSize = 0;
                            // indexsizeKB keeps a running sum. For example, two indexes of 40 and
                            // 24 on one table leave indexsizeKB at 64, whatever order their rows
                            // arrive in.
                            if (!string.IsNullOrEmpty(((XmlElement)e.ParentNode).GetAttribute("indexsizeKB")))
                                currentSize = Convert.ToDouble(((XmlElement)e.ParentNode).GetAttribute("indexsizeKB"));

                            ((XmlElement)e.ParentNode).SetAttribute("indexsizeKB", (currentSize + (double)size).ToString()); // assuming page is 2kb
                        }
                    }
                }
            }

            // an addtional check based on extents per table

            query = @"
            select  dbsname, tabname, count(*) num_of_extents, sum( pe_size ) total_size
            from sysmaster:systabnames, sysmaster:sysptnext
            where partnum = pe_partnum
            and tabname not matches 'sys*'
            group by 1, 2
            order by 3 desc, 4 desc;";

            c.CommandText = currentQuery = query;
            using (IDataReader reader = c.ExecuteReader())
            {
                while (reader.Read())
                {
                    string dbName = reader.GetString(0);
                    string tableName = reader.GetString(1);
                    decimal numOfExtents = reader.GetDecimal(2);
                    decimal totalSize = reader.GetDecimal(3);
                }
            }
        }

        /// <summary>
        /// Creates a table element for each systables row and then a column element for each
        /// syscolumns row, attaching each column to its table. Every later step that attaches to
        /// tables depends on this one running first.
        /// </summary>
        void FetchTables(IDbCommand c, XmlDocument xml)
        {
            // Views, synonyms and tables all come from systables, so this one query also produces
            // the view elements that AddCode later fills with viewtext.
            string query = @"SELECT * FROM systables ";
            // Catalog tables have tabid 99 or lower, so this filter keeps only user objects.
            if (omitSystemObjects)
                query += " WHERE tabid > 99";
            query += " order by tabname";

            c.CommandText = currentQuery = query;
            using (IDataReader reader = c.ExecuteReader())
            {
                int fields = reader.FieldCount;
                int ownerOrd = reader.GetOrdinal("owner");
                int tableOrd = reader.GetOrdinal("tabname");
                int typeOrd = reader.GetOrdinal("tabtype"); // tabType || tabClass
                while (reader.Read())
                {
                    XmlElement elem = xml.CreateElement("table");
                    elem.SetAttribute("xtype", GetType(reader.GetString(typeOrd)));
                    // name and shortname both hold the trimmed tabname here, and each is read by
                    // different lookups later on.
                    elem.SetAttribute("name", GetTwoPartName(reader, ownerOrd, tableOrd));
                    Util.GetCell(elem, "shortname", reader, "tabname");
                    Util.GetCell(elem, "rowcount", reader, "nrows");

                    Util.AddAttributes(reader, elem, fields);
                    xml.DocumentElement.AppendChild(elem);
                }
            }

            // The join puts tabname in column 0, which is what the attach step below relies on.
            query = @"select st.tabname, sc.* from syscolumns sc join systables st on st.tabid=sc.tabid";
            if (omitSystemObjects)
                query += " where st.tabid > 99";

            c.CommandText = currentQuery = query;
            using (IDataReader reader = c.ExecuteReader())
            {
                int fields = reader.FieldCount;
                int typeOrd = reader.GetOrdinal("coltype");
                while (reader.Read())
                {
                    XmlElement elem = xml.CreateElement("column");
                    Util.GetCell(elem, "name", reader, "colname");
                    Util.GetCell(elem, "ordinal", reader, "colno");
                    Util.GetCell(elem, "bytes", reader, "collength");
                    // coltype can be read as a 16-bit value, so Convert.ToInt32 is used instead of
                    // a typed getter.
                    PopulateColumnType(elem, Convert.ToInt32(reader.GetValue(typeOrd)));

                    Util.AddAttributes(reader, elem, fields);
                    string tabName = reader.GetString(0);
                    // Finds the parent through the tabname attribute. A column whose table is not
                    // in the document makes AppendChild run on null and throw, which ends the
                    // whole step.
                    xml.SelectSingleNode(string.Format("/database/table[@tabname={0}]", Util.FixStringForXpathAttribute(tabName))).AppendChild(elem);
                }
            }
        }

        /// <summary>
        /// Tries the richer index query that joins sysindices, and if that query fails, logs the
        /// error and runs a sysindexes-only query instead. Both queries put tabname in column 0, so
        /// AddIndex handles either one.
        /// </summary>
        void FetchIndexes(IDbCommand c, XmlDocument xml)
        {
            // Only becomes true once the richer query has been read to the end.
            bool sucess = false;
            try
            {
                // this is for the fully featured informix
                string query = @"select st.tabname, si.idxname,si.owner,si.tabid,si.idxtype,si.clustered,si.levels,si.leaves
                                     ,si.nunique,si.clust,si.nrows,si.amid,si.amparam,si.collation, sc.* 
                              from sysindexes sc 
                              join systables st on st.tabid=sc.tabid
                              join sysindices si on si.tabid=sc.tabid and si.idxname=sc.idxname";
                if (omitSystemObjects)
                    query += " WHERE st.tabid > 99";

                c.CommandText = currentQuery = query;
                using (IDataReader reader = c.ExecuteReader())
                {
                    int fields = reader.FieldCount;
                    while (reader.Read())
                    {
                        AddIndex(xml, reader, fields);
                    }
                }
                sucess = true;
            }
            catch (Exception ex) { LogException(ex); }

            // The fallback has no catch of its own, so if it fails the caller logs that error too.
            if (!sucess)
            {
                string query = @"select st.tabname, sc.* from sysindexes sc join systables st on st.tabid=sc.tabid";
                if (omitSystemObjects)
                    query += " WHERE st.tabid > 99";
                c.CommandText = currentQuery = query;
                using (IDataReader reader = c.ExecuteReader())
                {
                    int fields = reader.FieldCount;
                    while (reader.Read())
                    {
                        AddIndex(xml, reader, fields);
                    }
                }
            }
        }

        /// <summary>
        /// Copies every field of the row onto a new index element and attaches it to its table.
        /// AddIndexDetails later reads the copied idxname, clustered and partN attributes.
        /// </summary>
        void AddIndex(XmlDocument xml, IDataReader r, int fields)
        {
            XmlElement elem = xml.CreateElement("index");
            elem.SetAttribute("xtype", "INDEX");
            Util.AddAttributes(r, elem, fields);

            // Column 0 is tabname in both index queries.
            string tableName = r.GetString(0);
            XmlElement table = xml.SelectSingleNode(
                string.Format("/database/table[@tabname={0}]", Util.FixStringForXpathAttribute(tableName))) as XmlElement;
            // If no table has that tabname, table is null and this line throws, which stops the
            // rest of the reader loop.
            table.AppendChild(elem);
        }

        /// <summary>
        /// Adds a constraint element to each table for every constraint of types C, P, R, T and U,
        /// then adds sysreferences rows as reference elements. AddConstraintDetails later links
        /// these to indexes and to referenced tables.
        /// </summary>
        void FetchConstraints(IDbCommand c, XmlDocument xml)
        {
            // The left join only brings in check text for check constraints, so other constraint
            // types have one row each with null check columns.
            string query = @"select st.tabname, sc.*, c.* from sysconstraints sc 
                              join systables st on st.tabid=sc.tabid 
                              left join syschecks c on c.constrid=sc.constrid and sc.constrtype='C' and c.type='T'
                              where sc.constrtype in ('C','P','R','T','U') ";

            if (omitSystemObjects)
                query += " and st.tabid > 99";
            // Ordering by constrid and then seqno keeps the rows of one check together and in
            // sequence.
            query += " order by sc.constrid, c.seqno";

            c.CommandText = currentQuery = query;
            using (IDataReader reader = c.ExecuteReader())
            {
                int fields = reader.FieldCount;
                int nameOrd = reader.GetOrdinal("constrname");
                int ownerOrd = reader.GetOrdinal("owner");
                int tableOrd = reader.GetOrdinal("idxname");
                int typeOrd = reader.GetOrdinal("constrtype");
                int constrIdOrd = reader.GetOrdinal("constrid");
                int checkTextOrd = reader.GetOrdinal("checktext");
                // Rows come ordered by constrid, so the further text rows of a check follow the
                // row that made its element.
                XmlElement previous = null;
                object previousId = null;
                while (reader.Read())
                {
                    object constrId = reader.GetValue(constrIdOrd);
                    // A repeated constrid only appends its text to the element made for the first
                    // row. For example, "x > 0 and " followed by "x < 10" gives one checktext
                    // holding both parts.
                    if (previous != null && constrId.Equals(previousId))
                    {
                        if (!reader.IsDBNull(checkTextOrd))
                            previous.SetAttribute("checktext", previous.GetAttribute("checktext") + reader.GetString(checkTextOrd));
                        continue;
                    }

                    XmlElement elem = xml.CreateElement("constraint");
                    elem.SetAttribute("name", GetTwoPartName(reader, ownerOrd, nameOrd));

                    Util.AddAttributes(reader, elem, fields);
                    string tableName = reader.GetString(0);
                    xml.SelectSingleNode(
                        string.Format("/database/table[@tabname={0}]", Util.FixStringForXpathAttribute(tableName))).AppendChild(elem);
                    previous = elem;
                    previousId = constrId;
                }
            }

            // Foreign key rows give the referenced constraint id (primary) and the referenced
            // table's tabid (ptabid).
            query = @"select constrid,primary,ptabid,delrule from sysreferences";
            c.CommandText = currentQuery = query;
            using (IDataReader reader = c.ExecuteReader())
            {
                int fields = reader.FieldCount;
                while (reader.Read())
                {
                    XmlElement elem = xml.CreateElement("reference");
                    Util.AddAttributes(reader, elem, fields);

                    int constrid = Convert.ToInt32(reader.GetValue(0));
                    // The ".." step selects the table that owns the constraint with this constrid,
                    // so each reference sits next to its foreign key constraint. An unknown
                    // constrid makes this throw.
                    xml.SelectSingleNode(
                        string.Format("/database/table/constraint[@constrid={0}]/..", constrid)).AppendChild(elem);

                }
            }
        }

        /// <summary>
        /// Adds defaults and view code, then expands indexes and constraints. The order matters:
        /// AddConstraintDetails reads the column children that AddIndexDetails creates, so indexes
        /// are processed first.
        /// </summary>
        void FetchTheRest(IDbCommand c, XmlDocument xml)
        {
            // Each default row becomes an element with xtype D under its table, found by tabname
            // just as columns are.
            string query = @"select st.tabname, sc.* from sysdefaults sc join systables st on st.tabid=sc.tabid";
            if (omitSystemObjects)
                query += " WHERE st.tabid > 99";

            c.CommandText = currentQuery = query;
            using (IDataReader reader = c.ExecuteReader())
            {
                int fields = reader.FieldCount;
                while (reader.Read())
                {
                    XmlElement elem = xml.CreateElement("default");
                    elem.SetAttribute("xtype", "D");
                    Util.AddAttributes(reader, elem, fields);

                    string tableName = reader.GetString(0);
                    xml.SelectSingleNode(
                        string.Format("/database/table[@tabname={0}]", Util.FixStringForXpathAttribute(tableName))).AppendChild(elem);
                }
            }

            // View text is stored in seqno-ordered chunks, and AddCode joins them per tabid.
            query = @"SELECT tabid, viewtext, seqno FROM sysviews";
            if (omitSystemObjects)
                query += " WHERE tabid > 99";
            query += " order by tabid, seqno";
            // The xpath needs both tabtype V and the tabid attribute, so the code only lands on
            // view elements.
            AddCode(query, "/database/table[@tabtype='V' and @tabid={0}]", c, xml);

            // iterate through all the indexes and get column information for each
            XmlNodeList indexes = xml.SelectNodes("/database/table/index");
            // Every index element under a table gets its column children and its display
            // attributes.
            for (int i = 0; i < indexes.Count; i++)
            {
                XmlElement index = (XmlElement)indexes[i];
                // Any failure here is dropped without logging, and that index keeps its raw
                // attributes.
                try { AddIndexDetails(index, xml); }
                catch { }
            }

            // Runs after all indexes have their column children, because primary and foreign keys
            // read those columns.
            indexes = xml.SelectNodes("/database/table/constraint");
            for (int i = 0; i < indexes.Count; i++)
            {
                try { AddConstraintDetails((XmlElement)indexes[i], xml); }
                catch (Exception ex) { LogException(ex); }
            }
        }

        /// <summary>
        /// Adds readable attributes to one constraint, depending on its constrtype. For primary and
        /// foreign keys that span several columns, it inserts one copy of the constraint per extra
        /// column right after the original, numbered by ordinal. Any other type is left unchanged.
        /// </summary>
        void AddConstraintDetails(XmlElement elem, XmlDocument xml)
        {
            switch (elem.GetAttribute("constrtype"))
            {
                // Primary key: its columns come from the index named in the constraint's idxname.
                case "P":
                    {
                        // primary key
                        string idx = elem.GetAttribute("idxname");
                        elem.SetAttribute("isPrimaryKey", "1");
                        // Searches only among index siblings under the same table.
                        XmlElement index = (XmlElement)elem.SelectSingleNode(string.Format("../index[@idxname={0}]", Util.FixStringForXpathAttribute(idx)));
                        elem.SetAttribute("colName", index.SelectSingleNode("column/@name").Value);
                        elem.SetAttribute("parent", elem.ParentNode.Attributes["name"].Value);
                        elem.SetAttribute("ordinal", "1");
                        // For example, a key over three columns keeps ordinal 1 on the original
                        // element and gets two copies with ordinals 2 and 3.
                        int count = index.SelectNodes("column/@name").Count;
                        if (count > 1)
                        {
                            // add additional columns 
                            XmlElement previousElement = elem;
                            // Each copy takes the original's attributes, but not its children, and
                            // replaces colName and ordinal.
                            for (int i = 2; i < count + 1; i++)
                            {
                                XmlElement copy = xml.CreateElement("constraint");
                                foreach (XmlAttribute attrib in elem.Attributes)
                                    copy.SetAttribute(attrib.Name, attrib.Value);
                                copy.SetAttribute("colName", index.SelectSingleNode("column[position()=" + i.ToString() + "]/@name").Value);
                                copy.SetAttribute("ordinal", i.ToString());
                                // Inserting after the previous copy keeps the elements in column
                                // order.
                                elem.ParentNode.InsertAfter(copy, previousElement);
                                previousElement = copy;
                            }
                        }
                    }
                    break;
                // Foreign key: the local columns come from its own index. The referenced columns
                // are found through the reference row, then the referenced table (by tabid), that
                // table's constraint matching the primary id, and finally that constraint's index.
                case "R":
                    {
                        // foreign key
                        string idx = elem.GetAttribute("idxname");
                        string constrId = elem.GetAttribute("constrid");
                        XmlElement index = (XmlElement)elem.SelectSingleNode(string.Format("../index[@idxname={0}]", Util.FixStringForXpathAttribute(idx)));
                        // The reference element was attached to this same table in
                        // FetchConstraints, so it is looked up as a sibling.
                        XmlElement reference = (XmlElement)elem.SelectSingleNode("../reference[@constrid=" + constrId + "]");
                        // Relies on table elements carrying tabid and references carrying ptabid,
                        // both copied from the catalog rows.
                        XmlElement refTable = (XmlElement)xml.SelectSingleNode("/database/table[@tabid=" + reference.GetAttribute("ptabid") + "]");
                        // The primary value is the constrid of the referenced key, and its idxname
                        // leads to the referenced index.
                        string refIdx = refTable.SelectSingleNode("constraint[@constrid=" + reference.GetAttribute("primary") + "]/@idxname").Value;
                        XmlElement refIndex = (XmlElement)refTable.SelectSingleNode(string.Format("index[@idxname={0}]", Util.FixStringForXpathAttribute(refIdx)));

                        elem.SetAttribute("isForeignKey", "1");
                        elem.SetAttribute("type", "FOREIGN KEY");
                        elem.SetAttribute("parent", elem.ParentNode.Attributes["name"].Value);
                        elem.SetAttribute("colName", index.SelectSingleNode("column/@name").Value);
                        elem.SetAttribute("refTable", refTable.GetAttribute("name"));
                        elem.SetAttribute("refColumn", refIndex.SelectSingleNode("column/@name").Value);
                        // The number of extra elements comes from the referenced index, and
                        // colName is read from the local index at the same position.
                        int count = refIndex.SelectNodes("column/@name").Count;
                        if (count > 1)
                        {
                            // add additional columns 
                            XmlElement previousElement = elem;
                            for (int i = 2; i < count + 1; i++)
                            {
                                XmlElement copy = xml.CreateElement("constraint");
                                foreach (XmlAttribute attrib in elem.Attributes)
                                    copy.SetAttribute(attrib.Name, attrib.Value);
                                copy.SetAttribute("colName", index.SelectSingleNode("column[position()=" + i.ToString() + "]/@name").Value);
                                copy.SetAttribute("refColumn", refIndex.SelectSingleNode("column[position()=" + i.ToString() + "]/@name").Value);
                                copy.SetAttribute("ordinal", i.ToString());
                                elem.ParentNode.InsertAfter(copy, previousElement);
                                previousElement = copy;
                            }
                        }
                    }

                    break;
                // A unique constraint is only flagged. No columns are resolved for it.
                case "U":
                    // unique constraint
                    elem.SetAttribute("isUnique", "1");
                    break;
                // The check text gathered from several rows is copied into a code child, so checks
                // read like other objects that have code.
                case "C":
                    // check constraint
                    elem.SetAttribute("hasCheck", "1");
                    XmlElement code = xml.CreateElement("code");
                    code.InnerText = Util.ReplaceInvalidChars(elem.GetAttribute("checktext"));
                    elem.AppendChild(code);

                    break;
            }
        }

        /// <summary>
        /// Applies Log10 repeatedly, once per step from i down to 2. For example, AddLeaves(1000,
        /// 2) gives Log10(1000) = 3, and any i below 2 returns the value unchanged.
        /// </summary>
        double AddLeaves(double leaves, int i)
        {
            if (i >= 2)
                return AddLeaves(Math.Log10(leaves), i - 1);
            else
                return leaves;
        }

        /// <summary>
        /// Builds ordered column children for an index from its part1 to part16 attributes and sets
        /// name, keys, description, clustered and table. A part holds a column number in the table,
        /// and a negative number means a descending column.
        /// </summary>
        void AddIndexDetails(XmlElement elem, XmlDocument xml)
        {
            bool isClustered = elem.GetAttribute("clustered") == "C";

            string columns = string.Empty;

            // there will be at least one part
            for (int i = 1; i < 17; i ++)
            {
                // A missing partN attribute is an empty string, which Convert.ToInt32 cannot
                // parse. It throws, and the caller's empty catch leaves the index without details.
                int part = Convert.ToInt32(elem.GetAttribute("part" + i.ToString()));
                if (part == 0)  // (can't have a zero column index)
                    break;

                // For example, part1 = 3 and part2 = -1 give ordinal 3 ascending and then ordinal
                // 1 descending. A 0 in part3 ends the list.
                bool ascending = part > 0;
                XmlElement columnElem = xml.CreateElement("column");
                // Matches against the colno value stored as the ordinal attribute on the table's
                // column elements. A part with no matching column makes this throw.
                string colName = elem.SelectSingleNode("../column[@ordinal=" + Math.Abs(part) + "]/@name").Value;
                columnElem.SetAttribute("name", colName);
                columnElem.SetAttribute("descending", ascending ? "False" : "True");
                elem.AppendChild(columnElem);


                // keys joins the names with comma and space, for example "code, id".
                columns += string.IsNullOrEmpty(columns) ? colName : ", " + colName;
            }

            // add the custom attributes
            string tableName = elem.SelectSingleNode("../@name").Value;
            // Copies idxname into name, so FetchSizes and other lookups by name find the index.
            elem.SetAttribute("name", elem.GetAttribute("idxname").ToString());
            elem.SetAttribute("keys", columns);
            elem.SetAttribute("description", isClustered ? "clustered index" : "non-clustered index");
            elem.SetAttribute("clustered", isClustered ? "True" : "False");
            elem.SetAttribute("table", tableName);
        }

        //<!-- tabtype  Table type. Values are C =  Cluster, P = Table, R = Remote, S = Synonym, SV = Synonym override, V = View. -->
        //<!-- procid   Unique identifier for each procedure. Indexed. -->
        //<!-- isproc   Row type. Values are f = function, F = external function, p = procedure, P = external procedure, R = routine, T= trigger, U = inline function. -->

        internal static List<DatabaseObject> GetAllObjects(string connectionStrings, char delimiter)
        {
            // Lists tables and routines from every connection string in a delimited list, each on
            // its own connection. A null or empty string returns an empty list without connecting.
            List<DatabaseObject> results = new List<DatabaseObject>();

            if (!string.IsNullOrEmpty(connectionStrings))
            {
                // Each part opens its own connection and is disposed before the next part is
                // handled. A failure to connect throws and ends the whole listing.
                foreach (string connectionString in connectionStrings.Split(delimiter))
                {
                    using (IDbConnection conn = GetInformixConnection(connectionString))
                    {
                        using (IDbCommand cmd = conn.CreateCommand())
                        {
                            string name, server;
                            // Uses the same database@server split as FetchServerProperties,
                            // without the DBSERVERNAME override.
                            string dataSource = Util.GetProperty("DataSource", conn).ToString().Trim();
                            if (dataSource.Contains("@"))
                            {
                                string[] info = dataSource.Split(new char[] { '@' });
                                server = info[1];
                                name = info[0];
                            }
                            else
                            {
                                name = conn.Database;
                                server = dataSource;
                            }

                            cmd.CommandText = allObjectsQuery;
                            using (IDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // The type code is trimmed and then converted by GetType, so T
                                    // becomes U. A null owner gives the bare name, while an owner
                                    // informix with name orders gives informix.orders.
                                    results.Add(new DatabaseObject(Syrenor.Visible.Platform.Informix, server, name, GetType(reader.GetString(0).Trim()), reader.IsDBNull(1) ? reader.GetString(2).Trim() : string.Format(twoPartName, reader.GetString(1).Trim(), reader.GetString(2).Trim())));
                                }
                            }
                        }
                    }
                }
            }
            // Objects from every connection string are combined into one list, in the order the
            // strings were given.
            return results;
        }
    }
}
