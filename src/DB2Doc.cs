/*
 * Builds an XML description of a DB2 database by reading the SYSCAT catalog views and appending
 * elements under a single database root element. GetXml drives one run: it opens a connection
 * through GetConnection, which tries the IBM .NET provider, then OLE DB, then ODBC, and calls the
 * Fetch methods in a fixed order chosen by the detail flags. Later fetches look up elements that
 * earlier ones created, so tables come before columns, constraints and indexes, procedures come
 * before parameters, and FetchProperties sets the server major version that FetchDependencies
 * reads. DDL text comes from running db2look.exe and is matched back onto existing elements by
 * name, while the static GetAllObjects lists object names across several connection strings.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Data;
using System.Reflection;
using System.Xml.Schema;

using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
    /// <summary>
    /// Relies on members inherited from DocBase such as detail, timeout, currentQuery, OnProgress,
    /// LogException and AddDependency. Each query method stores its SQL in currentQuery before
    /// executing it, so the wrapper in GetXml can report which statement was running when something
    /// failed.
    /// </summary>
    class DB2Doc : DocBase
    {
        /// <summary>
        /// Lists every table-like object, routine and trigger as two columns, the trimmed
        /// schema.name and a type code. Table codes are translated the same way FetchTables does (T
        /// to U, A to SN, S to MQT, others unchanged), routines become P or FN, and triggers are
        /// always TR. System schemas are excluded in all three branches regardless of any option,
        /// and only routines whose ORIGIN is Q, U or E are listed.
        /// </summary>
        private const string allObjectsQuery = @"
select 
    RTRIM(LTRIM(TABSCHEMA))||'.'||RTRIM(LTRIM(TABNAME)) 
    ,case TYPE 
        when 'T' then 'U'
        when 'A' then 'SN'
        when 'S' then 'MQT'
        else TYPE end   
from SYSCAT.TABLES 
where 1=1
and TABSCHEMA not in ('SQLJ','NULLID','SYSCAT','SYSFUN','SYSIBM','SYSSTAT','SYSPROC','SYSIBMADM','SYSTOOLS')
union all
select 
    RTRIM(LTRIM(ROUTINESCHEMA))||'.'||RTRIM(LTRIM(ROUTINENAME)) 
    ,case ROUTINETYPE
        when 'P' then 'P'
        when 'F' then 'FN' end
from SYSCAT.ROUTINES 
where 1=1
and ORIGIN in ('Q','U','E') 
and ROUTINETYPE in ('F','P')
and ROUTINESCHEMA not in ('SQLJ','NULLID','SYSCAT','SYSFUN','SYSIBM','SYSSTAT','SYSPROC','SYSIBMADM','SYSTOOLS')
union all
select 
    RTRIM(LTRIM(TRIGSCHEMA))||'.'||RTRIM(LTRIM(TRIGNAME)) 
    ,'TR' 
from SYSCAT.TRIGGERS where 1=1
and TRIGSCHEMA not in ('SQLJ','NULLID','SYSCAT','SYSFUN','SYSIBM','SYSSTAT','SYSPROC','SYSIBMADM','SYSTOOLS')
";
        private const string twoPartName = "{0}.{1}";
        /// <summary>
        /// Appended straight onto a query, so it starts with " and " and needs a WHERE clause
        /// already present; that is why the base queries end in "where 1=1". The placeholder takes
        /// the schema column, which may carry a table alias such as t.TABSCHEMA or
        /// DEPENDENCIES.BSCHEMA.
        /// </summary>
        private const string systemSchemaClause = " and {0} not in ('SQLJ','NULLID','SYSCAT','SYSFUN','SYSIBM','SYSSTAT','SYSPROC','SYSIBMADM','SYSTOOLS') ";
        /// <summary>
        /// One equality term inside the OR group built by AddSpecificSchemaClause; {0} is the
        /// column and {1} the schema value, which the caller has already escaped by doubling single
        /// quotes.
        /// </summary>
        private const string specificSchemaClause = " {0} = '{1}' ";
        /// <summary>
        /// Unions the five dependency catalogs into common columns DEP, BSCHEMA, DEPSCHEMA,
        /// DEPTYPE, BASE and BASETYPE, then wraps them in the derived table DEPENDENCIES so
        /// FetchDependencies can append schema filters after the trailing WHERE 1=1. Trigger rows
        /// get DEPTYPE 'B', which GetTypeFromDb2Type turns into TR; index and package rows carry
        /// the literal INDEX or PACKAGE, which pass through unchanged. {0} is the column used to
        /// join ROUTINEDEP to ROUTINES and must be filled before the query runs.
        /// </summary>
        private const string dependencyQuery = @"
SELECT * FROM (
SELECT 
	RTRIM(LTRIM(TABSCHEMA))||'.'||RTRIM(LTRIM(TABNAME)) as DEP, BSCHEMA, TABSCHEMA as DEPSCHEMA
	,DTYPE as DEPTYPE 
	,RTRIM(LTRIM(BSCHEMA))||'.'||RTRIM(LTRIM(BNAME)) as BASE
	,BTYPE as BASETYPE   
from SYSCAT.TABDEP
UNION
select 
	RTRIM(LTRIM(TRIGSCHEMA))||'.'||RTRIM(LTRIM(TRIGNAME)) as DEP, BSCHEMA, TRIGSCHEMA as DEPSCHEMA
	,'B' as DEPTYPE
	,RTRIM(LTRIM(BSCHEMA))||'.'||RTRIM(LTRIM(BNAME)) as BASE
	,BTYPE as BASETYPE 
from SYSCAT.TRIGDEP
union 
select 
	RTRIM(LTRIM(d.ROUTINESCHEMA))||'.'||RTRIM(LTRIM(d.ROUTINENAME)) as DEP, d.BSCHEMA, d.ROUTINESCHEMA as DEPSCHEMA
	,r.ROUTINETYPE as DEPTYPE
	,RTRIM(LTRIM(d.BSCHEMA))||'.'||RTRIM(LTRIM(d.BNAME)) as BASE
	,d.BTYPE as BASETYPE                                                                                                                 
from SYSCAT.ROUTINEDEP d
join SYSCAT.ROUTINES r on r.{0}=d.{0} and r.ROUTINESCHEMA=d.ROUTINESCHEMA
union 
select 
	RTRIM(LTRIM(INDSCHEMA))||'.'||RTRIM(LTRIM(INDNAME)) as DEP, BSCHEMA, INDSCHEMA as DEPSCHEMA
	,'INDEX' as DEPTYPE
	,RTRIM(LTRIM(BSCHEMA))||'.'||RTRIM(LTRIM(BNAME)) as BASE
	,BTYPE as BASETYPE                                                                                                                  
from SYSCAT.INDEXDEP
union 
select 
	RTRIM(LTRIM(PKGSCHEMA))||'.'||RTRIM(LTRIM(PKGNAME)) as DEP, BSCHEMA, PKGSCHEMA as DEPSCHEMA
	,'PACKAGE' as DEPTYPE
	,RTRIM(LTRIM(BSCHEMA))||'.'||RTRIM(LTRIM(BNAME)) as BASE
	,BTYPE as BASETYPE                                                                                                          
from SYSCAT.PACKAGEDEP ) AS DEPENDENCIES
WHERE 1=1 
";

        /// <summary>
        /// Filled by GetConnection only when all three providers fail: {0} is the cleaned
        /// connection string and {1} to {3} are the messages from the IBM provider, OLE DB and ODBC
        /// attempts, in that order.
        /// </summary>
        private const string cannotConnectError =
@"
Failed to connect to DB2 using either IBM.Data.DB2, OLEDB, or ODBC using connection string:

{0}

IBM.Data.DB2 .NET Provider error was:

{1}

OLEDB error was:

{2}

ODBC error was:

{3}";

        /// <summary>
        /// Credentials passed to db2look.exe on its -i and -w switches in FetchCode; the catalog
        /// queries use the connection string instead.
        /// </summary>
        string db2lookUserName;
        string db2lookPassword;
        /// <summary>
        /// Major server version parsed in FetchProperties, or 0 when parsing fails;
        /// FetchDependencies reads it, so FetchProperties must run first.
        /// </summary>
        int serverVersion;
        /// <summary>
        /// Schema names that restrict every catalog query when hasSchema is true; each entry
        /// becomes one OR term.
        /// </summary>
        List<string> schemas;
        /// <summary>
        /// When true the fetches filter to the listed schemas; when false most of them exclude
        /// system schemas only if omitSystemObjects is set.
        /// </summary>
        bool hasSchema = false;

        /// <summary>
        /// Stores the DB2-specific settings after the base constructor has taken the shared ones.
        /// The permission flag handed to the base is derived from detail rather than passed
        /// separately.
        /// </summary>
        public DB2Doc(string connectionString, List<string> schemas, int timeout, int sampleRowsTable, int sampleRowsView, int sampleCellSize, bool omitSystemObjects, string db2lookUserName, string db2lookPassword, bool parseXmlComments, int whatsNewHours, DocumentDetail detail, string sampleSortOrder, XmlDocument configXML)
            : base(connectionString, timeout, sampleRowsTable, sampleRowsView, sampleCellSize, parseXmlComments, omitSystemObjects, Util.GetDetail(detail, DocumentDetail.Permission), whatsNewHours, detail, sampleSortOrder, configXML)
        {
            this.db2lookPassword = db2lookPassword;
            this.db2lookUserName = db2lookUserName;
            this.parseXmlComments = parseXmlComments;
            this.schemas = schemas;
            this.platform = Platform.DB2;
            // Only the first entry is tested, so a list such as ["", "HR"] counts as no schema
            // filter at all, while ["HR"] turns filtering on.
            hasSchema = schemas != null && schemas.Count > 0 && !String.IsNullOrEmpty(schemas[0]);
            // Overwrites whatever sort order the base constructor stored from sampleSortOrder, so
            // sample rows for DB2 are always fetched unsorted.
            this.sampleSortOrder = "none";
        }
        /// <summary>
        /// Entry point for one run. Any failure from the fetch sequence is rewrapped with the text
        /// of currentQuery, which is the last statement assigned before the error, and the original
        /// exception kept as the inner exception.
        /// </summary>
        public override XmlDocument GetXml()
        {
            try
            {
                return GetXmlImpl();
            }catch(Exception exc){
                throw new ApplicationException("Error occured for DB2, last query:\r\n\r\n"+currentQuery, exc);
            }
        }
        /// <summary>
        /// Runs the fetches in dependency order over one open connection and returns the finished
        /// document. Each step is gated by its detail flag, and several steps find their parent
        /// elements through XPath on what earlier steps appended, so reordering calls can silently
        /// drop children.
        /// </summary>
        private XmlDocument GetXmlImpl()
        {
            XmlDocument xml = new XmlDocument();

            // All fetches append under this root, and their XPath lookups start at /database.
            xml.LoadXml("<database/>");

            // The single connection is shared by every fetch and disposed when the block ends,
            // including after an exception.
            using (IDbConnection connection = GetConnection(connectionString, true))
            {
                OnProgress(new ProgressEventArgs("Fetching database properties",10));
                // Runs unconditionally and first because it sets serverVersion and the root
                // attributes that later steps and readers expect.
                FetchProperties(connection, xml);
                
                // Tables and views share one fetch. Columns, constraints, indexes and triggers
                // attach to table elements found here, so with both flags off those later steps
                // find no parent table and drop their rows.
                if (Util.GetDetail(detail, DocumentDetail.Table) || Util.GetDetail(detail, DocumentDetail.View))
                {
                    OnProgress(new ProgressEventArgs("Fetching tables",10));
                    FetchTables(connection, xml);
                    
                    OnProgress(new ProgressEventArgs("Fetching columns",10));
                    FetchColumns(connection, xml);
                }

                if (Util.GetDetail(detail, DocumentDetail.Constraint))
                {
                    OnProgress(new ProgressEventArgs("Fetching constraints",10));
                    // Check constraints joined to their column usage, so a check touching several
                    // columns yields one constraint element per column. Filtered on c.TABSCHEMA
                    // and tagged with xtype C.
                    FetchConstraints(connection, xml, @"select c.*, cc.COLNAME, cc.USAGE from SYSCAT.CHECKS c join SYSCAT.COLCHECKS cc on c.CONSTNAME=cc.CONSTNAME and c.TABNAME=cc.TABNAME and c.TABSCHEMA=cc.TABSCHEMA where 1=1","c.TABSCHEMA","C");
                }

                if (Util.GetDetail(detail, DocumentDetail.ForeignKey))
                {
                    OnProgress(new ProgressEventArgs("Fetching foreign keys",10));
                    // Foreign keys tagged FK, which makes FetchConstraints add refTable, refColumn
                    // and colName from the REFERENCES columns.
                    FetchConstraints(connection, xml, @"select * from SYSCAT.REFERENCES c where 1=1", "c.TABSCHEMA", "FK");
                }

                if (Util.GetDetail(detail, DocumentDetail.Constraint))
                {
                    // Remaining table constraints except types K and F, passed a null xtype so no
                    // xtype attribute is written for them.
                    FetchConstraints(connection, xml, "select * from SYSCAT.TABCONST c where TYPE not in ('K','F')", "c.TABSCHEMA", null);
                }

                if (Util.GetDetail(detail, DocumentDetail.Index))
                {
                    OnProgress(new ProgressEventArgs("Fetching indexes",10));
                    // Must come before FetchDependencies, which reads the index elements this
                    // creates, and before FetchCode, which matches index DDL onto them.
                    FetchIndexes(connection, xml);
                }

                if (Util.GetDetail(detail, DocumentDetail.UserDefinedType))
                {
                    OnProgress(new ProgressEventArgs("Fetching types",10));
                    FetchTypes(connection, xml);
                }

                if (Util.GetDetail(detail, DocumentDetail.Procedure))
                {
                    OnProgress(new ProgressEventArgs("Fetching procedures",10));
                    // Parameters attach to procedure elements by their specificname attribute, so
                    // FetchProcedures has to run first.
                    FetchProcedures(connection, xml);
                    
                    OnProgress(new ProgressEventArgs("Fetching parameters",10));
                    FetchParameters(connection, xml);
                }

                if (Util.GetDetail(detail, DocumentDetail.Trigger))
                {
                    OnProgress(new ProgressEventArgs("Fetching triggers",10));
                    
                    FetchTriggers(connection, xml);
                }

                if (Util.GetDetail(detail, DocumentDetail.Sequence))
                {
                    OnProgress(new ProgressEventArgs("Fetching sequences",10));

                    FetchSequences(connection, xml);
                }

                if (Util.GetDetail(detail, DocumentDetail.Package))
                {
                    OnProgress(new ProgressEventArgs("Fetching packages",10));

                    FetchPackages(connection, xml);
                }

                // DDL is needed either to show it or to parse XML comments out of it. It runs
                // after every element-creating fetch because it only attaches code to elements
                // that already exist.
                if (parseXmlComments || Util.GetDetail(detail, DocumentDetail.DDL))
                {
                    OnProgress(new ProgressEventArgs("Fetching DDL", 10));

                    FetchCode(connection, xml);
                }

                if(sampleRowsTable > 0){

                    OnProgress(new ProgressEventArgs("Fetching sample rows",10));
                    using (IDbCommand dbCommand = connection.CreateCommand())
                    {
                        dbCommand.CommandTimeout = timeout;
                        // The template's two placeholders are filled by the inherited
                        // FetchSampleRows; FETCH FIRST n ROW ONLY is DB2's row-limiting syntax.
                        FetchSampleRows(dbCommand, xml, "SELECT * FROM {1} FETCH FIRST {0} ROW ONLY");
                    }
                }

                if (parseXmlComments)
                {
                    //and then the xml comments
	                OnProgress(new ProgressEventArgs("Parsing xml comments",10));
                    // Runs after FetchCode so the code elements it parses are already in place.
                    DatabaseSpecGenerator.DoParseXmlComments(xml);
                }

                if (whatsNewHours > 0)
                {
                    // Reads create_time and alter_time attributes copied from the catalog rows, so
                    // it must run after the fetches that wrote them.
                    FetchWhatsNew(xml);
                }

                if (Util.GetDetail(detail, DocumentDetail.Dependency))
                {
                    OnProgress(new ProgressEventArgs("Fetching dependencies",10));
                    // Also adds table-to-index links from the XML, which is why this comes after
                    // FetchIndexes.
                    FetchDependencies(connection, xml);

                    if(Util.GetDetail(detail, DocumentDetail.ParseDdlForDependency))
                    {
                        OnProgress(new ProgressEventArgs("Parsing DDL for dependencies",12));
                        // Adds dependencies found by pattern matching over the DDL text attached
                        // by FetchCode, on top of the catalog ones.
                        Util.FetchDependenciesUsingRegularExpressions(xml, null, Platform.DB2);
                    }
                }
            }

            return xml;
        }

        /// <summary>
        /// Appends a recentChange element for each top-level object created or altered within the
        /// last whatsNewHours hours. Only direct children of the root are checked, so indexes and
        /// triggers nested under a table element are not considered.
        /// </summary>
        private void FetchWhatsNew(XmlDocument xml)
        {
            DateTime now = DateTime.Now;
            // Keeps only elements that have an xtype, a name and at least one timestamp, so
            // objects without catalog dates are skipped.
            XmlNodeList nodes = xml.SelectNodes("/database/*[@xtype and @name and (@create_time or @alter_time)]");
            for (int i = 0; i < nodes.Count; i++)
            {
                XmlElement node = (XmlElement)nodes[i];
                string xtype = node.GetAttribute("xtype");
                string name = node.GetAttribute("name");
                // A missing timestamp becomes DateTime.MinValue, whose age in hours is enormous
                // and therefore always counts as old. The attribute text is parsed with the
                // current culture.
                DateTime createDate = string.IsNullOrEmpty(node.GetAttribute("create_time")) ? DateTime.MinValue : Convert.ToDateTime(node.GetAttribute("create_time"));
                DateTime modifyDate = string.IsNullOrEmpty(node.GetAttribute("alter_time")) ? DateTime.MinValue : Convert.ToDateTime(node.GetAttribute("alter_time"));

                // An object is skipped only when both dates are old. Example with whatsNewHours
                // 24: created 30 hours ago and altered 5 hours ago fails the second test, so the
                // element is kept with both created and modified attributes.
                if (((now - createDate).TotalHours >= whatsNewHours)
                    && ((now - modifyDate).TotalHours >= whatsNewHours))
                {
                    continue;
                }

                XmlElement changeElement = xml.CreateElement("recentChange");
                changeElement.SetAttribute("xtype", xtype);
                changeElement.SetAttribute("name", name);
                if (createDate > DateTime.MinValue)
                {
                    changeElement.SetAttribute("created", createDate.ToString());
                }
                if (modifyDate > DateTime.MinValue)
                {
                    changeElement.SetAttribute("modified", modifyDate.ToString());
                }
                changeElement.SetAttribute("isnew", true.ToString());
                xml.DocumentElement.AppendChild(changeElement);
            }
        }

        /// <summary>
        /// Quotes a value for the Windows command-line convention that the db2look.exe call wraps
        /// in double quotes. Backslashes are counted and only doubled where they precede a quote or
        /// the closing quote. Null or empty input yields an empty string, which the caller still
        /// surrounds with quotes.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return String.Empty;
            }

            StringBuilder builder = new StringBuilder();
            int backslashes = 0;
            // Example: a\"b has one pending backslash when the quote arrives, so 1*2+1 = 3
            // backslashes are written before it, giving a\\\"b; the plain b then flushes zero
            // pending backslashes.
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (ch == '"')
                {
                    // Doubling escapes the real backslashes and the extra one escapes the quote
                    // itself.
                    builder.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    // Backslashes not followed by a quote are literal and are written back
                    // unchanged.
                    builder.Append('\\', backslashes);
                }
                backslashes = 0;
                builder.Append(ch);
            }
            // Trailing backslashes are doubled because the caller adds a closing quote right after
            // the value. Example: C:\dir\ becomes C:\dir\\ so the quote still closes the argument.
            builder.Append('\\', backslashes * 2);
            return builder.ToString();
        }

        /// <summary>
        /// Runs db2look.exe against the connected database, cuts its output into CREATE statements
        /// by object kind, and appends each statement as a code element to the matching sequence,
        /// type, synonym, index, table, view, trigger, procedure or function element. Objects are
        /// matched by name only, so the first statement mentioning the name wins and schema is not
        /// compared.
        /// </summary>
        private void FetchCode(IDbConnection connection, XmlDocument xml)
        {
            string program = Util.GetFullPath("db2look.exe");
            // When the tool cannot be located, the method returns without adding code and without
            // reporting anything.
            if (program == null)
            {
                return;
            }

            string text = null;
            using (Process process = new Process())
            {
                process.StartInfo.FileName = program;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                // -e asks for DDL extraction, -d names the database from the open connection, and
                // -i and -w carry the stored credentials, each escaped for quoting.
                process.StartInfo.Arguments = string.Format("-e -d \"{0}\" -i \"{1}\" -w \"{2}\"", EscapeArgument(connection.Database), EscapeArgument(db2lookUserName), EscapeArgument(db2lookPassword));

                process.Start();
                // Standard output is read to the end before WaitForExit so the child is not left
                // blocked on a full output pipe while this process waits for it.
                text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                // A non-zero exit is reported through OnProgress with the error stream text and
                // the method returns, so no code elements are added in that case.
                if (process.ExitCode != 0)
                {
                    string error = process.StandardError.ReadToEnd();
                    OnProgress(String.Format("db2look.exe failed, error follows:\r\n\r\n{0}",error));
                    return;
                }
            }

            // Empty output means nothing to match, and the parsing below would find no statements
            // anyway.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // One bucket per object kind; each holds the raw statement text in output order and is
            // searched linearly in the matching phase below.
            List<string> indexDdls = new List<string>();
            List<string> synonymDdls = new List<string>();
            List<string> tableDdls = new List<string>();
            List<string> viewDdls = new List<string>();
            List<string> sequenceDdls = new List<string>();
            List<string> typeDdls = new List<string>();
            List<string> distinctTypeDdls = new List<string>();
            List<string> procedureDdls = new List<string>();
            List<string> functionDdls = new List<string>();
            List<string> triggerDdls = new List<string>();

            int indx = 0;
            int cur = 0;

            #region grab ddl statements from db2look.exe output
            // Each scan starts searching at the end of the previous statement, so the loop moves
            // forward and stops when no further keyword or terminator is found. A statement
            // without its terminator is dropped.
            while (true)
            {
                cur = text.IndexOf("CREATE ALIAS", indx);
                if (cur < 0)
                {
                    break;
                }
                // Statements of this kind end at the first semicolon, which is included in the
                // slice through the +1.
                indx = text.IndexOf(";", cur);
                if (indx < 0)
                {
                    break;
                }
                synonymDdls.Add(text.Substring(cur, indx - cur + 1));
            }

            indx = 0;
            while (true)
            {
                // Scanned separately from CREATE TYPE; the plain "CREATE TYPE" search does not
                // match these because DISTINCT sits between the two words.
                cur = text.IndexOf("CREATE DISTINCT TYPE", indx);
                if (cur < 0)
                {
                    break;
                }
                indx = text.IndexOf(";", cur);
                if (indx < 0)
                {
                    break;
                }
                distinctTypeDdls.Add(text.Substring(cur, indx - cur + 1));
            }

            indx = 0;
            while (true)
            {
                // Structured type statements, also cut at the first semicolon after the keyword.
                cur = text.IndexOf("CREATE TYPE", indx);
                if (cur < 0)
                {
                    break;
                }
                indx = text.IndexOf(";", cur);
                if (indx < 0)
                {
                    break;
                }
                typeDdls.Add(text.Substring(cur, indx - cur + 1));
            }

            indx = 0;
            while (true)
            {
                cur = text.IndexOf("CREATE SEQUENCE", indx);
                if (cur < 0)
                {
                    break;
                }
                indx = text.IndexOf(";", cur);
                if (indx < 0)
                {
                    break;
                }
                sequenceDdls.Add(text.Substring(cur, indx - cur + 1));
            }

            indx = 0;
            while (true)
            {
                cur = text.IndexOf("CREATE INDEX", indx);
                if (cur < 0)
                {
                    break;
                }
                indx = text.IndexOf(";", cur);
                if (indx < 0)
                {
                    break;
                }
                indexDdls.Add(text.Substring(cur, indx - cur + 1));
            }

            indx = 0;
            while (true)
            {
                cur = text.IndexOf("CREATE VIEW", indx);
                if (cur < 0)
                {
                    break;
                }
                indx = text.IndexOf(";", cur);
                if (indx < 0)
                {
                    break;
                }
                viewDdls.Add(text.Substring(cur, indx - cur + 1));
            }

            indx = 0;
            while (true)
            {
                // Table statements are cut at the next line that starts with a run of dashes, a
                // CRLF followed by dashes, instead of at a semicolon, so anything db2look prints
                // for the table before that line stays with it. The dash line itself is not
                // included.
                cur = text.IndexOf("CREATE TABLE", indx);
                if (cur < 0)
                {
                    break;
                }
                indx = text.IndexOf("\r\n-------", cur);
                if (indx < 0)
                {
                    break;
                }
                tableDdls.Add(text.Substring(cur, indx - cur));
            }

            indx = 0;
            while (true)
            {
                // Function bodies contain semicolons, so they are also cut at the next dash line
                // rather than at the first semicolon.
                cur = text.IndexOf("CREATE FUNCTION", indx);
                if (cur < 0)
                {
                    break;
                }
                indx = text.IndexOf("\r\n-------", cur);
                if (indx < 0)
                {
                    break;
                }
                functionDdls.Add(text.Substring(cur, indx - cur));
            }

            indx = 0;
            while (true)
            {
                // Procedure bodies are cut at the next dash line for the same reason as functions.
                cur = text.IndexOf("CREATE PROCEDURE", indx);
                if (cur < 0)
                {
                    break;
                }
                indx = text.IndexOf("\r\n-------", cur);
                if (indx < 0)
                {
                    break;
                }
                procedureDdls.Add(text.Substring(cur, indx - cur));
            }

            indx = 0;
            while (true)
            {
                // Triggers end at the next SET CURRENT SCHEMA statement, or failing that at a
                // blank gap of three CRLFs; if neither follows, the scan stops and that trigger is
                // lost.
                cur = text.IndexOf("CREATE TRIGGER", indx);
                if (cur < 0)
                {
                    break;
                }
                indx = text.IndexOf("SET CURRENT SCHEMA", cur);
                if (indx < 0)
                {
                    indx = text.IndexOf("\r\n\r\n\r\n", cur);
                    if (indx < 0)
                    {
                        break;
                    }
                }
                triggerDdls.Add(text.Substring(cur, indx - cur));
            }
            #endregion
            XmlNodeList nodes;
            XmlElement node;
            #region sequences
            // Sequence names are lowercased and wrapped in double quotes, then compared against
            // the lowercased start of each statement.
            nodes = xml.SelectNodes("/database/sequence");
            for (int i = 0; i < nodes.Count; i++)
            {
                string name = nodes[i].Attributes["seqname"].Value.ToLower();
                name = "\"" + name + "\"";
                foreach (string ddl in sequenceDdls)
                {
                    // Only the first 30 characters plus the name length are compared, so a name
                    // appearing deeper in another statement does not match. Example: ORDER_SEQ
                    // becomes "order_seq" in quotes, 11 characters, so the first 41 characters are
                    // checked.
                    string prefix = ddl.Substring(0, 30 + name.Length).ToLower();
                    if (prefix.Contains(name))
                    {
                        node = xml.CreateElement("code");
                        node.InnerText = Util.ReplaceInvalidChars(ddl);
                        nodes[i].AppendChild(node);
                        break;
                    }
                }
            }
            #endregion
            #region user defined types
            nodes = xml.SelectNodes("/database/userDefinedType");
            for (int i = 0; i < nodes.Count; i++)
            {
                bool found = false;
                // Structured types are tried first with the same quoted-name prefix test as
                // sequences.
                string name = nodes[i].Attributes["typename"].Value.ToLower();
                name = "\"" + name + "\"";
                foreach (string ddl in typeDdls)
                {
                    string prefix = ddl.Substring(0, 30 + name.Length).ToLower();
                    if (prefix.Contains(name))
                    {
                        node = xml.CreateElement("code");
                        node.InnerText = Util.ReplaceInvalidChars(ddl);
                        nodes[i].AppendChild(node);
                        break;
                    }
                }
                if (!found)
                {
                    // Distinct types get a longer window, 50 characters plus the name length,
                    // because the keyword CREATE DISTINCT TYPE is longer. A match here appends its
                    // own code element.
                    foreach (string ddl in distinctTypeDdls)
                    {
                        string prefix = ddl.Substring(0, 50 + name.Length).ToLower();
                        if (prefix.Contains(name))
                        {
                            node = xml.CreateElement("code");
                            node.InnerText = Util.ReplaceInvalidChars(ddl);
                            nodes[i].AppendChild(node);
                            break;
                        }
                    }
                }   
            }
            #endregion
            #region synonyms
            // Synonyms are the table elements created with type A in FetchTables, matched by their
            // quoted tabname against the CREATE ALIAS statements.
            nodes = xml.SelectNodes("/database/synonym");
            for (int i = 0; i < nodes.Count; i++)
            {
                string name = nodes[i].Attributes["tabname"].Value.ToLower();
                name = "\"" + name + "\"";
                foreach (string ddl in synonymDdls)
                {
                    string prefix = ddl.Substring(0, 30 + name.Length).ToLower();
                    if (prefix.Contains(name))
                    {
                        node = xml.CreateElement("code");
                        node.InnerText = Util.ReplaceInvalidChars(ddl);
                        nodes[i].AppendChild(node);
                        break;
                    }
                }
            }
            #endregion
            #region indexes
            // Each index is matched with its parent table's tabname as well, and both quoted names
            // may appear anywhere in the statement, since the ON clause naming the table comes
            // after the index name.
            nodes = xml.SelectNodes("/database/table/index");
            for (int i = 0; i < nodes.Count; i++)
            {
                string name = nodes[i].Attributes["indname"].Value.ToLower();
                string tabname = nodes[i].SelectSingleNode("../@tabname").Value.ToLower();
                name = "\"" + name + "\"";
                tabname = "\"" + tabname + "\"";
                foreach (string ddl in indexDdls)
                {
                    string ddlLower = ddl.ToLower();
                    if (ddlLower.Contains(name) && ddlLower.Contains(tabname))
                    {
                        node = xml.CreateElement("code");
                        node.InnerText = Util.ReplaceInvalidChars(ddl);
                        nodes[i].AppendChild(node);
                        break;
                    }
                }
            }
            #endregion
            #region tables
            // Only plain tables and materialized query tables get CREATE TABLE text; views are
            // handled separately below.
            nodes = xml.SelectNodes("/database/table[@xtype='U' or @xtype='MQT']");
            for (int i = 0; i < nodes.Count; i++)
            {
                string name = nodes[i].Attributes["tabname"].Value.ToLower();
                name = "\"" + name + "\"";
                foreach (string ddl in tableDdls)
                {
                    string prefix = ddl.Substring(0, 30 + name.Length).ToLower();
                    if (prefix.Contains(name))
                    {
                        node = xml.CreateElement("code");
                        node.InnerText = Util.ReplaceInvalidChars(ddl);
                        nodes[i].AppendChild(node);
                        break;
                    }
                }
            }
            #endregion
            #region views
            // Views are matched against CREATE VIEW statements on the unquoted lowercased name
            // within the same 30-plus-length prefix.
            nodes = xml.SelectNodes("/database/table[@xtype='V']");
            for (int i = 0; i < nodes.Count; i++)
            {
                string name = nodes[i].Attributes["tabname"].Value.ToLower();
                // Concatenating empty strings leaves the name unchanged, so views, unlike tables,
                // are compared without surrounding quotes.
                name = "" + name + "";
                foreach (string ddl in viewDdls)
                {
                    string prefix = ddl.Substring(0, 30 + name.Length).ToLower();
                    if (prefix.Contains(name))
                    {
                        node = xml.CreateElement("code");
                        node.InnerText = Util.ReplaceInvalidChars(ddl);
                        nodes[i].AppendChild(node);
                        break;
                    }
                }
            }
            #endregion
            #region triggers
            // The descendant search finds triggers both under their table and at the root,
            // matching the two places FetchTriggers can put them. Names are compared unquoted.
            nodes = xml.SelectNodes("//trigger");
            for (int i = 0; i < nodes.Count; i++)
            {
                string name = nodes[i].Attributes["trigname"].Value.ToLower();
                foreach (string ddl in triggerDdls)
                {
                    string prefix = ddl.Substring(0, 30 + name.Length).ToLower();
                    if (prefix.Contains(name))
                    {
                        node = xml.CreateElement("code");
                        node.InnerText = Util.ReplaceInvalidChars(ddl);
                        nodes[i].AppendChild(node);
                        break;
                    }
                }
            }
            #endregion
            #region procedures
            // Procedures are the procedure elements with xtype P, matched on the unquoted
            // lowercased routine name.
            nodes = xml.SelectNodes("/database/procedure[@xtype='P']");
            for (int i = 0; i < nodes.Count; i++)
            {
                string name = nodes[i].Attributes["routinename"].Value.ToLower();
                foreach (string ddl in procedureDdls)
                {
                    string prefix = ddl.Substring(0, 30 + name.Length).ToLower();
                    if (prefix.Contains(name))
                    {
                        node = xml.CreateElement("code");
                        node.InnerText = Util.ReplaceInvalidChars(ddl);
                        nodes[i].AppendChild(node);
                        break;
                    }
                }
            }
            #endregion
            #region functions
            // Functions share the procedure element name and are told apart by xtype FN; METHOD
            // routines get no code here.
            nodes = xml.SelectNodes("/database/procedure[@xtype='FN']");
            for (int i = 0; i < nodes.Count; i++)
            {
                string name = nodes[i].Attributes["routinename"].Value.ToLower();
                foreach (string ddl in functionDdls)
                {
                    string prefix = ddl.Substring(0, 30 + name.Length).ToLower();
                    if (prefix.Contains(name))
                    {
                        node = xml.CreateElement("code");
                        node.InnerText = Util.ReplaceInvalidChars(ddl);
                        nodes[i].AppendChild(node);
                        break;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Appends an OR group over all configured schemas for one column. Example: schemas HR and
        /// O'NEIL on TABSCHEMA give and ( TABSCHEMA = 'HR'  or  TABSCHEMA = 'O''NEIL' ). Callers
        /// invoke it only when hasSchema is true, so schemas is non-null with at least one entry.
        /// </summary>
        private void AddSpecificSchemaClause(ref string query, string columnName)
        {
            query += " and (";
            for (int i = 0; i < schemas.Count; i++)
            {
                if (i > 0)
                {
                    query += " or ";
                }
                // Single quotes are doubled to keep the value inside the SQL string literal; a
                // null entry formats as an empty string, giving column = ''.
                string schema = schemas[i] == null ? schemas[i] : schemas[i].Replace("'", "''");
                query += String.Format(specificSchemaClause, columnName, schema);
            }
            query += ")";
        }
        /// <summary>
        /// Appends one package element per SYSCAT.PACKAGES row, with every catalog column copied as
        /// a lowercased attribute.
        /// </summary>
        private void FetchPackages(IDbConnection connection, XmlDocument xml)
        {
            string query = "select * from SYSCAT.PACKAGES where 1=1";
            if (hasSchema)
            {
                AddSpecificSchemaClause(ref query, "PKGSCHEMA");
            }
            else
            {
                // Unlike the other fetches, system schemas are excluded here whenever no schema
                // list is given, regardless of omitSystemObjects.
                query += String.Format(systemSchemaClause, "PKGSCHEMA");
            }

            using (IDbCommand dbCommand = connection.CreateCommand())
            {
                dbCommand.CommandText = currentQuery = query;
                dbCommand.CommandTimeout = timeout;

                using (IDataReader dataReader = dbCommand.ExecuteReader())
                {
                    int fieldCount = dataReader.FieldCount;
                    int schemaOrdinal = dataReader.GetOrdinal("PKGSCHEMA");
                    int nameOrdinal = dataReader.GetOrdinal("PKGNAME");

                    while (dataReader.Read())
                    {
                        XmlElement element = xml.CreateElement("package");
                        element.SetAttribute("xtype", "PACKAGE");
                        // The name is composed from the trimmed schema and package name so it has
                        // the same shape as all other element names.
                        element.SetAttribute("name", String.Format(twoPartName, dataReader.GetString(schemaOrdinal).Trim(), dataReader.GetString(nameOrdinal).Trim()));

                        // Copies every column of the row by its lowercased name, which is how
                        // attributes such as create_time reach FetchWhatsNew.
                        for (int i = 0; i < fieldCount; i++)
                        {
                            string name = dataReader.GetName(i);
                            Util.GetCell(element, name.ToLower(), dataReader, name);
                        }

                        xml.DocumentElement.AppendChild(element);
                    }
                }
            }
        }

        /// <summary>
        /// Records catalog dependencies through AddDependency, then adds a table-to-index
        /// dependency for each index element already in the XML. Type codes from the catalog pass
        /// through GetTypeFromDb2Type first so both ends use the document's xtype vocabulary.
        /// </summary>
        private void FetchDependencies(IDbConnection connection, XmlDocument xml)
        {
            // Fills the routine join column: SPECIFICNAME when serverVersion is above 8, otherwise
            // ROUTINENAME. Example: version text 09.07 gives 9 and SPECIFICNAME; a failed parse
            // leaves 0 and ROUTINENAME.
            string query = String.Format(dependencyQuery,serverVersion > 8 ? "SPECIFICNAME" : "ROUTINENAME");
            // With a schema list both the base object and the dependent object must lie in listed
            // schemas, because two separate AND groups are appended.
            if (hasSchema)
            {
                AddSpecificSchemaClause(ref query, "DEPENDENCIES.BSCHEMA");
                AddSpecificSchemaClause(ref query, "DEPENDENCIES.DEPSCHEMA");
            }
            else if (omitSystemObjects)
            {
                query += String.Format(systemSchemaClause, "DEPENDENCIES.BSCHEMA");
                query += String.Format(systemSchemaClause, "DEPENDENCIES.DEPSCHEMA");
            }

            using (IDbCommand dbCommand = connection.CreateCommand())
            {
                dbCommand.CommandText = currentQuery = query;
                dbCommand.CommandTimeout = timeout;
                using (IDataReader dataReader = dbCommand.ExecuteReader())
                {
                    int baseTypeOrdinal = dataReader.GetOrdinal("BASETYPE");
                    int baseOrdinal = dataReader.GetOrdinal("BASE");
                    int depOrdinal = dataReader.GetOrdinal("DEP");
                    int depTypeOrdinal = dataReader.GetOrdinal("DEPTYPE");

                    while (dataReader.Read())
                    {
                        // Arguments are base name, base type, dependent name and dependent type,
                        // in that order.
                        AddDependency(xml, dataReader.GetString(baseOrdinal), GetTypeFromDb2Type(dataReader.GetString(baseTypeOrdinal)), dataReader.GetString(depOrdinal), GetTypeFromDb2Type(dataReader.GetString(depTypeOrdinal)));
                    }
                }
            }

            // Index dependencies are taken from the XML rather than from INDEXDEP alone, so only
            // indexes that FetchIndexes attached to a fetched table are added here.
            XmlNodeList iList = xml.SelectNodes("/database/table/index");
            for (int i = 0; i < iList.Count; i++)
            {
                AddDependency(xml, iList[i].SelectSingleNode("../@name").Value, iList[i].SelectSingleNode("../@xtype").Value, iList[i].Attributes["name"].Value, "INDEX");
            }
        }

        /// <summary>
        /// Appends one trigger element per SYSCAT.TRIGGERS row, nested under its table element when
        /// that table was fetched and directly under the root otherwise.
        /// </summary>
        private void FetchTriggers(IDbConnection connection, XmlDocument xml)
        {
            string query = "select * from SYSCAT.TRIGGERS where 1=1";
            if (hasSchema)
            {
                AddSpecificSchemaClause(ref query, "TRIGSCHEMA");
            }
            else if (omitSystemObjects)
            {
                query += String.Format(systemSchemaClause, "TRIGSCHEMA");
            }

            using (IDbCommand dbCommand = connection.CreateCommand())
            {
                dbCommand.CommandText = currentQuery = query;
                dbCommand.CommandTimeout = timeout;
                using (IDataReader dataReader = dbCommand.ExecuteReader())
                {
                    int fieldCount = dataReader.FieldCount;
                    int nameIndex = dataReader.GetOrdinal("TRIGNAME");
                    int schemaIndex = dataReader.GetOrdinal("TRIGSCHEMA");
                    int tableSchemaIndex = dataReader.GetOrdinal("TABSCHEMA");
                    int tableNameIndex = dataReader.GetOrdinal("TABNAME");

                    while (dataReader.Read())
                    {
                        string name = dataReader.GetString(nameIndex).Trim();
                        string schema = dataReader.GetString(schemaIndex).Trim();
                        string tableSchema = dataReader.GetString(tableSchemaIndex).Trim();
                        string tableName = dataReader.GetString(tableNameIndex).Trim();

                        tableName = String.Format(twoPartName, tableSchema, tableName);
                        // The table is located by its two-part name; FixStringForXpathAttribute
                        // turns the value into an XPath literal so quotes in names do not break
                        // the expression.
                        XmlElement tableElement = xml.SelectSingleNode(String.Format("/database/table[@name={0}]", Util.FixStringForXpathAttribute(tableName))) as XmlElement;

                        XmlElement triggerElement = xml.CreateElement("trigger");
                        triggerElement.SetAttribute("name", String.Format(twoPartName, schema, name));

                        for (int i = 0; i < fieldCount; i++)
                        {
                            string columnName = dataReader.GetName(i);
                            Util.GetCell(triggerElement, columnName.ToLower(), dataReader, columnName);
                        }

                        // A trigger on a table outside the fetched set, or fetched with table
                        // detail off, still appears at the root instead of being dropped.
                        if (tableElement != null)
                        {
                            tableElement.AppendChild(triggerElement);
                        }
                        else
                        {
                            xml.DocumentElement.AppendChild(triggerElement);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends one sequence element per SYSCAT.SEQUENCES row with xtype SEQUENCE; FetchCode
        /// later matches DDL on its seqname attribute.
        /// </summary>
        private void FetchSequences(IDbConnection connection, XmlDocument xml)
        {
            string query = "select * from SYSCAT.SEQUENCES where 1=1";
            if (hasSchema)
            {
                AddSpecificSchemaClause(ref query, "SEQSCHEMA");
            }
            else if (omitSystemObjects)
            {
                query += String.Format(systemSchemaClause, "SEQSCHEMA");
            }

            using (IDbCommand dbCommand = connection.CreateCommand())
            {
                dbCommand.CommandText = currentQuery = query;
                dbCommand.CommandTimeout = timeout;
                using (IDataReader dataReader = dbCommand.ExecuteReader())
                {
                    int fieldCount = dataReader.FieldCount;
                    int nameIndex = dataReader.GetOrdinal("SEQNAME");
                    int schemaIndex = dataReader.GetOrdinal("SEQSCHEMA");
                    while (dataReader.Read())
                    {
                        XmlElement element = xml.CreateElement("sequence");
                        element.SetAttribute("xtype", "SEQUENCE");

                        string name = dataReader.GetString(nameIndex).Trim();
                        string schema = dataReader.GetString(schemaIndex).Trim();
                        element.SetAttribute("name", String.Format(twoPartName, schema, name));

                        for (int i = 0; i < fieldCount; i++)
                        {
                            string columnName = dataReader.GetName(i);
                            Util.GetCell(element, columnName.ToLower(), dataReader, columnName);
                        }

                        xml.DocumentElement.AppendChild(element);
                    }
                }
            }
        }

        /// <summary>
        /// Attaches one param element per SYSCAT.ROUTINEPARMS row to the procedure element whose
        /// specificname attribute equals the row's SPECIFICNAME. Rows with no such element, for
        /// example when the routine's origin was filtered out in FetchProcedures, are dropped.
        /// </summary>
        private void FetchParameters(IDbConnection connection, XmlDocument xml)
        {
            string query = "select * from SYSCAT.ROUTINEPARMS where 1=1";
            if (hasSchema)
            {
                AddSpecificSchemaClause(ref query, "ROUTINESCHEMA");
            }
            else if (omitSystemObjects)
            {
                query += String.Format(systemSchemaClause, "ROUTINESCHEMA");
            }

            using (IDbCommand dbCommand = connection.CreateCommand())
            {
                dbCommand.CommandText = currentQuery = query;
                dbCommand.CommandTimeout = timeout;
                using (IDataReader dataReader = dbCommand.ExecuteReader())
                {
                    int fieldCount = dataReader.FieldCount;
                    int specificNameIndex = dataReader.GetOrdinal("SPECIFICNAME");

                    while (dataReader.Read())
                    {
                        string name = dataReader.GetString(specificNameIndex).Trim();
                        // Matching by specific name rather than routine name keeps parameters of
                        // overloaded routines, which share a name, on the right element.
                        XmlElement parentElement = xml.SelectSingleNode(string.Format("/database/procedure[@specificname={0}]",Util.FixStringForXpathAttribute(name))) as XmlElement;

                        if(parentElement != null)
                        {
                            XmlElement element = xml.CreateElement("param");
                            for (int i = 0; i < fieldCount; i++)
                            {
                                string columnName = dataReader.GetName(i);
                                Util.GetCell(element, columnName.ToLower(), dataReader, columnName);
                            }
                            parentElement.AppendChild(element);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends one procedure element per user routine. Only origins Q, U and E are read,
        /// matching allObjectsQuery.
        /// </summary>
        private void FetchProcedures(IDbConnection connection, XmlDocument xml)
        {
            string query = "select * from SYSCAT.ROUTINES where ORIGIN in ('Q','U','E')";
            if (hasSchema)
            {
                AddSpecificSchemaClause(ref query, "ROUTINESCHEMA");
            }
            else if (omitSystemObjects)
            {
                query += String.Format(systemSchemaClause, "ROUTINESCHEMA");
            }

            using (IDbCommand dbCommand = connection.CreateCommand())
            {
                dbCommand.CommandText = currentQuery = query;
                dbCommand.CommandTimeout = timeout;
                using (IDataReader dataReader = dbCommand.ExecuteReader())
                {
                    int fieldCount = dataReader.FieldCount;
                    int nameIndex = dataReader.GetOrdinal("ROUTINENAME");
                    int schemaIndex = dataReader.GetOrdinal("ROUTINESCHEMA");
                    int typeIndex = dataReader.GetOrdinal("ROUTINETYPE");

                    while (dataReader.Read())
                    {
                        XmlElement element = xml.CreateElement("procedure");

                        string name = dataReader.GetString(nameIndex).Trim();
                        string schema = dataReader.GetString(schemaIndex).Trim();
                        string type = dataReader.GetString(typeIndex).Trim();

                        element.SetAttribute("name", String.Format(twoPartName, schema, name));
                        // ROUTINETYPE P stays P, F becomes FN, and any other type, such as a
                        // method, becomes METHOD.
                        element.SetAttribute("xtype", type == "P" ? "P" : type == "F" ? "FN" : "METHOD");

                        for (int i = 0; i < fieldCount; i++)
                        {
                            string columnName = dataReader.GetName(i);
                            Util.GetCell(element, columnName.ToLower(), dataReader, columnName);
                        }

                        xml.DocumentElement.AppendChild(element);
                    }
                }
            }
        }

        /// <summary>
        /// Appends one userDefinedType element per SYSCAT.DATATYPES row, then a second query
        /// attaches SYSCAT.ATTRIBUTES rows to those elements as attribute children. Both queries
        /// use the same schema filter so the two sets line up.
        /// </summary>
        private void FetchTypes(IDbConnection connection, XmlDocument xml)
        {
            string query = "select * from SYSCAT.DATATYPES where 1=1";
            if (hasSchema)
            {
                AddSpecificSchemaClause(ref query, "TYPESCHEMA");
            }
            else if (omitSystemObjects)
            {
                query += String.Format(systemSchemaClause, "TYPESCHEMA");
            }

            using (IDbCommand dbCommand = connection.CreateCommand())
            {
                dbCommand.CommandText = currentQuery = query;
                dbCommand.CommandTimeout = timeout;
                using (IDataReader dataReader = dbCommand.ExecuteReader())
                {
                    int fieldCount = dataReader.FieldCount;
                    int typeNameIndex = dataReader.GetOrdinal("TYPENAME");
                    int typeSchemaIndex = dataReader.GetOrdinal("TYPESCHEMA");

                    while (dataReader.Read())
                    {
                        string typename = dataReader.GetString(typeNameIndex).Trim();
                        string typeschema = dataReader.GetString(typeSchemaIndex).Trim();

                        XmlElement element = xml.CreateElement("userDefinedType");
                        element.SetAttribute("xtype", "UDT");
                        element.SetAttribute("name", String.Format(twoPartName, typeschema, typename));

                        for (int i = 0; i < fieldCount; i++)
                        {
                            string name = dataReader.GetName(i);
                            Util.GetCell(element, name.ToLower(), dataReader, name);
                        }

                        xml.DocumentElement.AppendChild(element);
                    }
                }

                // Reuses the command from the first query, so its timeout still applies.
                query = "select * from SYSCAT.ATTRIBUTES where 1=1";

                if (hasSchema)
                {
                    AddSpecificSchemaClause(ref query, "TYPESCHEMA");
                }
                else if (omitSystemObjects)
                {
                    query += String.Format(systemSchemaClause, "TYPESCHEMA");
                }

                // The first reader has already been disposed by its using block, so the command
                // can execute again.
                dbCommand.CommandText = currentQuery = query;
                using (IDataReader dataReader = dbCommand.ExecuteReader())
                {
                    int fieldCount = dataReader.FieldCount;
                    int typeNameIndex = dataReader.GetOrdinal("TYPENAME");
                    int typeSchemaIndex = dataReader.GetOrdinal("TYPESCHEMA");

                    while (dataReader.Read())
                    {
                        string typename = dataReader.GetString(typeNameIndex).Trim();
                        string typeschema = dataReader.GetString(typeSchemaIndex).Trim();

                        // The parent is found by both typename and typeschema, so types sharing a
                        // name across schemas receive only their own attributes.
                        XmlNode parent = xml.SelectSingleNode(string.Format("/database/userDefinedType[@typename={0} and @typeschema={1}]",Util.FixStringForXpathAttribute(typename),Util.FixStringForXpathAttribute(typeschema)));
                        XmlElement parentElement = parent as XmlElement;

                        if (parentElement != null)
                        {
                            XmlElement element = xml.CreateElement("attribute");
                            for (int i = 0; i < fieldCount; i++)
                            {
                                string name = dataReader.GetName(i);
                                Util.GetCell(element, name.ToLower(), dataReader, name);
                            }

                            parentElement.AppendChild(element);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attaches index elements to their table elements, then fills each index with its columns
        /// from SYSCAT.INDEXCOLUSE, and finally computes index sizes in KB per index and per table
        /// from nleaf and the table's page size.
        /// </summary>
        private void FetchIndexes(IDbConnection connection, XmlDocument xml)
        {
            string query = "select * from SYSCAT.INDEXES where 1=1";
            if (hasSchema)
            {
                AddSpecificSchemaClause(ref query, "TABSCHEMA");
            }
            else if (omitSystemObjects)
            {
                query += String.Format(systemSchemaClause, "TABSCHEMA");
            }

            using (IDbCommand dbCommand = connection.CreateCommand())
            {
                dbCommand.CommandText = currentQuery = query;
                dbCommand.CommandTimeout = timeout;
                using (IDataReader dataReader = dbCommand.ExecuteReader())
                {
                    int fieldCount = dataReader.FieldCount;
                    int tableNameIndex = dataReader.GetOrdinal("TABNAME");
                    int tableSchemaIndex = dataReader.GetOrdinal("TABSCHEMA");
                    int indexNameIndex = dataReader.GetOrdinal("INDNAME");
                    int indexSchemaIndex = dataReader.GetOrdinal("INDSCHEMA");
                    int indexTypeIndex = dataReader.GetOrdinal("INDEXTYPE");

                    while (dataReader.Read())
                    {
                        // Rows without a table name or schema are skipped because no table element
                        // could be found for them.
                        if (!dataReader.IsDBNull(tableNameIndex) && !dataReader.IsDBNull(tableSchemaIndex))
                        {
                            string tableName = dataReader.GetString(tableNameIndex).Trim();
                            string tableSchema = dataReader.GetString(tableSchemaIndex).Trim();
                            tableName = String.Format(twoPartName, tableSchema, tableName);

                            XmlNode parent = xml.SelectSingleNode(string.Format("/database/table[@name={0}]",Util.FixStringForXpathAttribute(tableName)));
                            XmlElement parentElement = parent as XmlElement;
                            if (parentElement != null)
                            {
                                XmlElement element = xml.CreateElement("index");
                                element.SetAttribute("xtype", "INDEX");
                                element.SetAttribute("name", String.Format(twoPartName, dataReader.GetString(indexSchemaIndex).Trim(), dataReader.GetString(indexNameIndex).Trim()));

                                for (int i = 0; i < fieldCount; i++)
                                {
                                    string columnName = dataReader.GetName(i);
                                    Util.GetCell(element, columnName.ToLower(), dataReader, columnName);
                                }

                                // The catalog code is translated into readable text and overwrites
                                // the raw indextype attribute copied by the column loop above;
                                // unlisted codes become unknown.
                                switch (dataReader.GetString(indexTypeIndex).Trim())
                                {
                                    case "CLUS": element.SetAttribute("indextype", "clustering index"); break;
                                    case "REG": element.SetAttribute("indextype", "regular index"); break;
                                    case "DIM": element.SetAttribute("indextype", "dimension block index"); break;
                                    case "BLOK": element.SetAttribute("indextype", "block index"); break;
                                    default: element.SetAttribute("indextype", "unknown"); break;
                                }

                                parentElement.AppendChild(element);
                            }
                        }
                    }
                }

                // Index columns are filtered on the index schema, which can differ from the table
                // schema used for the index query itself.
                query = "select * from SYSCAT.INDEXCOLUSE where 1=1";
                if (hasSchema)
                {
                    AddSpecificSchemaClause(ref query, "INDSCHEMA");
                }
                else if (omitSystemObjects)
                {
                    query += String.Format(systemSchemaClause, "INDSCHEMA");
                }

                dbCommand.CommandText = currentQuery = query;
                using (IDataReader dataReader = dbCommand.ExecuteReader())
                {
                    int fieldCount = dataReader.FieldCount;
                    int indexSchemaIndex = dataReader.GetOrdinal("INDSCHEMA");
                    int indexNameIndex = dataReader.GetOrdinal("INDNAME");

                    while (dataReader.Read())
                    {
                        string indexName = dataReader.GetString(indexNameIndex).Trim();
                        string indexSchema = dataReader.GetString(indexSchemaIndex).Trim();
                        string name = dataReader.GetString(indexNameIndex).Trim();

                        // Looks the index up by indschema and indname across all tables, the
                        // attributes copied from SYSCAT.INDEXES, so an index whose table was not
                        // fetched gets no columns.
                        XmlNode parent = xml.SelectSingleNode(string.Format("/database/table/index[@indschema={0} and @indname={1}]", Util.FixStringForXpathAttribute(indexSchema), Util.FixStringForXpathAttribute(indexName)));
                        XmlElement parentElement = parent as XmlElement;
                        if (parentElement != null)
                        {
                            XmlElement element = xml.CreateElement("column");
                            Util.GetCell(element, "name", dataReader, "COLNAME");
                            Util.GetCell(element, "position", dataReader, "COLSEQ");
                            Util.GetCell(element, "order", dataReader, "COLORDER");
                            parentElement.AppendChild(element);
                        }
                    }
                }
            }

            int dataSizeKB = 0;

            //Sum up indexsizeKB for each table
            XmlNodeList tbList = xml.SelectNodes("/database/table[@xtype='U']");
            foreach (XmlElement tbEl in tbList)
            {
                dataSizeKB = 0;

                // The pagesize attribute comes from the tablespace join in FetchTables and is in
                // bytes, so it is divided by 1024; without it 8 KB is assumed. Example: 4096 gives
                // 4.
                int pageSize = string.IsNullOrEmpty(tbEl.GetAttribute("pagesize")) ? 8 : Convert.ToInt32(tbEl.GetAttribute("pagesize")) / 1024;

                XmlNodeList indxList = tbEl.SelectNodes("index");
                foreach (XmlElement indxEl in indxList)
                {
                    // Example: page size 4 and nleaf 250 give 1000 KB. Results of zero or below,
                    // such as a negative nleaf, are not written to the index and do not add to the
                    // table total.
                    int result = pageSize * Convert.ToInt32(indxEl.GetAttribute("nleaf"));
                    if (result > 0)
                    {
                        indxEl.SetAttribute("indexsizeKB", result.ToString());
                        dataSizeKB += result;
                    }
                }
                tbEl.SetAttribute("indexsizeKB", dataSizeKB.ToString());
            }
        }

        /// <summary>
        /// Shared by the check, foreign key and general constraint fetches: the caller supplies the
        /// base query, the schema column to filter on and the xtype to write. Each row becomes a
        /// constraint element under its table, and rows whose table element is missing are dropped.
        /// </summary>
        private void FetchConstraints(IDbConnection connection, XmlDocument xml, string query, string tabschema, string xtype)
        {
            if (hasSchema)
            {
                AddSpecificSchemaClause(ref query, tabschema);
            }
            else if (omitSystemObjects)
            {
                query += String.Format(systemSchemaClause, tabschema);
            }

            using (IDbCommand dbCommand = connection.CreateCommand())
            {
                dbCommand.CommandText = currentQuery = query;
                dbCommand.CommandTimeout = timeout;

                using (IDataReader dataReader = dbCommand.ExecuteReader())
                {
                    int fieldCount = dataReader.FieldCount;
                    int tableNameIndex = dataReader.GetOrdinal("TABNAME");
                    int tableSchemaIndex = dataReader.GetOrdinal("TABSCHEMA");

                    while (dataReader.Read())
                    {
                        string tableName = dataReader.GetString(tableNameIndex).Trim();
                        string tableSchema = dataReader.GetString(tableSchemaIndex).Trim();
                        tableName = String.Format(twoPartName, tableSchema, tableName);

                        XmlNode tableNode = xml.SelectSingleNode(string.Format("/database/table[@name={0}]",Util.FixStringForXpathAttribute(tableName)));
                        XmlElement tableElement = tableNode as XmlElement;

                        // Constraints are only recorded for tables present in the document, so
                        // FetchTables must have run.
                        if (tableElement != null)
                        {
                            XmlElement newElement = xml.CreateElement("constraint");
                            if (!String.IsNullOrEmpty(xtype))
                            {
                                newElement.SetAttribute("xtype", xtype);
                            }

                            // Foreign key rows carry the referenced table and the PK_COLNAMES and
                            // FK_COLNAMES column lists, which are copied into the attributes the
                            // document uses for FK links.
                            if (xtype == "FK")
                            {
                                int refTableNameIndex = dataReader.GetOrdinal("REFTABNAME");
                                int refTableSchemaIndex = dataReader.GetOrdinal("REFTABSCHEMA");

                                newElement.SetAttribute("isForeignKey", "1");
                                newElement.SetAttribute("refTable", String.Format(twoPartName, dataReader.GetString(refTableSchemaIndex).Trim(), dataReader.GetString(refTableNameIndex)).Trim());
                                newElement.SetAttribute("refColumn", dataReader.GetString(dataReader.GetOrdinal("PK_COLNAMES")).Trim());
                                newElement.SetAttribute("colName", dataReader.GetString(dataReader.GetOrdinal("FK_COLNAMES")).Trim());
                            }

                            // name is set from CONSTNAME before the generic copy so every
                            // constraint has a name attribute in the same form as columns.
                            Util.GetCell(newElement, "name", dataReader, "CONSTNAME");
                            for (int i = 0; i < fieldCount; i++)
                            {
                                string columnName = dataReader.GetName(i);
                                Util.GetCell(newElement, columnName.ToLower(), dataReader, columnName);
                            }
                            tableElement.AppendChild(newElement);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends one column element per SYSCAT.COLUMNS row under its table element; rows for
        /// tables not in the document are dropped.
        /// </summary>
        private void FetchColumns(IDbConnection connection, XmlDocument xml)
        {
            string query = "select * from SYSCAT.COLUMNS where 1=1";
            if (hasSchema)
            {
                AddSpecificSchemaClause(ref query, "TABSCHEMA");
            }
            else if (omitSystemObjects)
            {
                query += String.Format(systemSchemaClause, "TABSCHEMA");
            }

            using (IDbCommand dbCommand = connection.CreateCommand())
            {
                dbCommand.CommandText = currentQuery = query;
                dbCommand.CommandTimeout = timeout;
                using (IDataReader dataReader = dbCommand.ExecuteReader())
                {
                    int fieldCount = dataReader.FieldCount;
                    int tableNameIndex = dataReader.GetOrdinal("TABNAME");
                    int tableSchemaIndex = dataReader.GetOrdinal("TABSCHEMA");

                    while (dataReader.Read())
                    {
                        string tableName = dataReader.GetString(tableNameIndex).Trim();
                        string tableSchema = dataReader.GetString(tableSchemaIndex).Trim();
                        tableName = String.Format(twoPartName, tableSchema, tableName);

                        XmlNode tableNode = xml.SelectSingleNode(string.Format("/database/table[@name={0}]",Util.FixStringForXpathAttribute(tableName)));
                        XmlElement tableElement = tableNode as XmlElement;

                        if (tableElement != null)
                        {
                            XmlElement element = xml.CreateElement("column");
                            // Gives the column a name attribute from COLNAME in addition to the
                            // lowercased colname attribute the loop writes.
                            Util.GetCell(element, "name", dataReader, "COLNAME");
                            for (int i = 0; i < fieldCount; i++)
                            {
                                string columnName = dataReader.GetName(i);
                                Util.GetCell(element, columnName.ToLower(), dataReader, columnName);
                            }
                            tableElement.AppendChild(element);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends one element per SYSCAT.TABLES row, joined to SYSCAT.TABLESPACES for the page
        /// size, then runs a second query that sets datasizeKB on each table element it finds. The
        /// left join keeps tables whose tablespace row is missing.
        /// </summary>
        private void FetchTables(IDbConnection connection, XmlDocument xml)
        {
            string query = "select t.*, ts.PAGESIZE \r\n                             from SYSCAT.TABLES t \r\n                             left outer join SYSCAT.TABLESPACES ts on ts.TBSPACE=t.TBSPACE where 1=1 ";

            if (hasSchema)
            {
                AddSpecificSchemaClause(ref query, "t.TABSCHEMA");
            }
            else if (omitSystemObjects)
            {
                query += String.Format(systemSchemaClause, "t.TABSCHEMA");
            }

            using (IDbCommand dbCommand = connection.CreateCommand())
            {
                dbCommand.CommandText = currentQuery = query;
                dbCommand.CommandTimeout = timeout;

                using (IDataReader dataReader = dbCommand.ExecuteReader())
                {
                    int schemaIndex = dataReader.GetOrdinal("TABSCHEMA");
                    int nameIndex = dataReader.GetOrdinal("TABNAME");
                    int typeIndex = dataReader.GetOrdinal("TYPE");
                    int rowCountIndex = dataReader.GetOrdinal("CARD");
                    int statusIndex = dataReader.GetOrdinal("STATUS");
                    int fieldCount = dataReader.FieldCount;

                    while (dataReader.Read())
                    {
                        string type = dataReader.GetString(typeIndex).Trim();

                        // Aliases become synonym elements and everything else a table element,
                        // which is why FetchCode and others find synonyms under /database/synonym.
                        XmlElement element = xml.CreateElement(type == "A" ? "synonym" : "table");
                        element.SetAttribute("name", String.Format(twoPartName, dataReader.GetString(schemaIndex).Trim(), dataReader.GetString(nameIndex).Trim()));
                        if (type == "T")
                        {
                            element.SetAttribute("xtype", "U");
                        }
                        else if (type == "A")
                        {
                            element.SetAttribute("xtype", "SN");
                        }
                        else if (type == "S")
                        {
                            element.SetAttribute("xtype", "MQT");
                        }
                        else
                        {
                            element.SetAttribute("xtype", type);
                        }

                        // CARD is also exposed as rowcount so readers need not know the DB2 column
                        // name.
                        Util.GetCell(element, "rowcount", dataReader, "CARD");

                        for (int i = 0; i < fieldCount; i++)
                        {
                            string name = dataReader.GetName(i);
                            Util.GetCell(element, name.ToLower(), dataReader, name);
                        }
                        
                        // Status is compared untrimmed against single letters; unmatched values
                        // become unknown. The readable text replaces the raw status attribute
                        // copied above.
                        string status = dataReader.GetString(statusIndex);
                        switch(status)
                        {
                            case "N": element.SetAttribute("status", "normal"); break;
                            case "C": element.SetAttribute("status", "check pending"); break;
                            case "X": element.SetAttribute("status", "inoperative"); break;
                            default: element.SetAttribute("status", "unknown"); break;
                        }

                        xml.DocumentElement.AppendChild(element);
                    }
                }

                //Sum up datasizeKB for each table
                dbCommand.CommandText = currentQuery = "select RTRIM(LTRIM(a.TABSCHEMA))||'.'||RTRIM(LTRIM(a.TABNAME)) as NAME, a.CARD * (sum(b.AVGCOLLEN)+10) / 1028.0 as TABLESIZEKB\r\n                        from SYSCAT.TABLES a \r\n                        join SYSCAT.COLUMNS b on a.TABNAME=b.TABNAME and a.TABSCHEMA=b.TABSCHEMA \r\n                        group by a.TABSCHEMA,a.TABNAME, a.CARD";
                // The size query covers every table with no schema filter, but only tables already
                // in the document are updated. Example: CARD 1000 and summed AVGCOLLEN 50 give
                // 1000 * 60 / 1028.0, about 58.37, stored as 58.
                using (IDataReader r = dbCommand.ExecuteReader())
                {
                    int nameOrdinal = r.GetOrdinal("NAME");
                    int sizeOrdinal = r.GetOrdinal("TABLESIZEKB");
                    while (r.Read())
                    {
                        string tableName = r.GetString(nameOrdinal);
                        XmlElement tableElement = xml.SelectSingleNode(string.Format("/database/table[@name={0}]", Util.FixStringForXpathAttribute(tableName))) as XmlElement;
                        if (tableElement != null)
                        {
                            double dataSizeKB = Convert.ToDouble(r.GetValue(sizeOrdinal));
                            // Values greater than -1 are rounded half away from zero; anything at
                            // or below -1 is written as no statistics.
                            tableElement.SetAttribute("datasizeKB", dataSizeKB > -1 ? Math.Round(dataSizeKB, MidpointRounding.AwayFromZero).ToString() : "no statistics");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes version, name, currentTime and server on the root, parses the major version into
        /// the serverVersion field, and, when server properties are requested, appends server
        /// options, system, instance, product and configuration details.
        /// </summary>
        private void FetchProperties(IDbConnection connection, XmlDocument xml)
        {
            string serverVersion = Util.GetProperty("ServerVersion", connection).ToString().Trim();
            string server = Util.GetProperty("DataSource", connection).ToString().Trim();

            xml.DocumentElement.SetAttribute("version", serverVersion);
            xml.DocumentElement.SetAttribute("name", Util.GetProperty("Database", connection).ToString().Trim());
            xml.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());

            using (IDbCommand dbCommand = connection.CreateCommand())
            {
                dbCommand.CommandText = "SELECT HOST_NAME FROM TABLE(SYSPROC.ENV_GET_SYS_INFO()) AS bleh";
                
                // The host name replaces the provider's data source when the function is
                // available; if this query throws, the current server name from sysdummy1 is used
                // instead, and an error there propagates.
                try
                {
                    using (IDataReader rdr = dbCommand.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            server = rdr.GetString(0);
                        }
                    }
                }
                catch
                {
                    dbCommand.CommandText = "select current server from sysibm.sysdummy1";
                    using (IDataReader rdr = dbCommand.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            server = rdr.GetString(0);
                        }
                    }
                }
            }
            xml.DocumentElement.SetAttribute("server", server);

            try
            {
                // Keeps the text before the first dot. Example: 09.07.0000 gives 09, converted to
                // 9. Text without a dot makes Substring throw, which is logged and leaves the
                // version at 0.
                serverVersion = serverVersion.Substring(0, serverVersion.IndexOf('.'));
                this.serverVersion = Convert.ToInt32(serverVersion);
            }
            catch (Exception exc)
            {
                LogException("Failed to fetch server version.", exc);
                this.serverVersion = 0;
            }


            // Each section below has its own try and catch, so a missing function or permission
            // only drops that section and logs the exception.
            if (Util.GetDetail(detail,DocumentDetail.ServerProperty))
            {
                using (IDbCommand dbCommand = connection.CreateCommand())
                {

                    #region server options and config
                    try
                    {
                        dbCommand.CommandText = currentQuery = "select * from SYSCAT.SERVEROPTIONS where 1=1";
                        // The timeout set here stays on the shared command for the later sections.
                        dbCommand.CommandTimeout = timeout;
                        using (IDataReader dataReader = dbCommand.ExecuteReader())
                        {
                            int fieldCount = dataReader.FieldCount;
                            while (dataReader.Read())
                            {
                                XmlElement element = xml.CreateElement("serverOption");
                                for (int i = 0; i < fieldCount; i++)
                                {
                                    string columnName = dataReader.GetName(i);
                                    Util.GetCell(element, columnName.ToLower(), dataReader, columnName);
                                }

                                xml.DocumentElement.AppendChild(element);
                            }
                        }
                    }catch(Exception exc){
                        LogException(exc);
                    }
                    #endregion

                    #region system info
                    try
                    {
                        dbCommand.CommandText = currentQuery = @"
                            SELECT OS_NAME,OS_VERSION,OS_RELEASE,HOST_NAME,TOTAL_CPUS,CONFIGURED_CPUS,
                            TOTAL_MEMORY FROM TABLE(SYSPROC.ENV_GET_SYS_INFO()) AS bleh";
                        using (IDataReader dataReader = dbCommand.ExecuteReader())
                        {
                            int fieldCount = dataReader.FieldCount;
                            while (dataReader.Read())
                            {
                                XmlElement element = xml.CreateElement("systemInfo");
                                for (int i = 0; i < fieldCount; i++)
                                {
                                    string columnName = dataReader.GetName(i);
                                    Util.GetCell(element, columnName.ToLower(), dataReader, columnName);
                                }
                                xml.DocumentElement.AppendChild(element);
                            }
                        }
                    }
                    catch(Exception exc){
                        LogException(exc);
                    }
                    #endregion

                    #region instance info
                    try
                    {
                        dbCommand.CommandText = currentQuery = "SELECT * FROM TABLE(SYSPROC.ENV_GET_INST_INFO()) as bleh";
                        using (IDataReader dataReader = dbCommand.ExecuteReader())
                        {
                            int fieldCount = dataReader.FieldCount;
                            while (dataReader.Read())
                            {
                                XmlElement element = xml.CreateElement("instanceInfo");
                                for (int i = 0; i < fieldCount; i++)
                                {
                                    string columnName = dataReader.GetName(i);
                                    Util.GetCell(element, columnName.ToLower(), dataReader, columnName);
                                }
                                xml.DocumentElement.AppendChild(element);
                            }
                        }
                    }catch(Exception exc){
                        LogException(exc);
                    }
                    #endregion

                    #region product info
                    try
                    {
                        dbCommand.CommandText = currentQuery = "SELECT * FROM TABLE(SYSPROC.ENV_GET_PROD_INFO()) as bleh";
                        using (IDataReader dataReader = dbCommand.ExecuteReader())
                        {
                            int fieldCount = dataReader.FieldCount;
                            while (dataReader.Read())
                            {
                                XmlElement element = xml.CreateElement("productInfo");
                                for (int i = 0; i < fieldCount; i++)
                                {
                                    string columnName = dataReader.GetName(i);
                                    Util.GetCell(element, columnName.ToLower(), dataReader, columnName);
                                }
                                xml.DocumentElement.AppendChild(element);
                            }
                        }
                    }
                    catch(Exception exc){
                        LogException(exc);
                    }
                    #endregion

                    #region config param info
                    try
                    {
                        // The first row read is treated as the on-disk values and every later row
                        // as the in-memory values; the first column is skipped in both.
                        dbCommand.CommandText = currentQuery = "SELECT * FROM TABLE(SYSFUN.GET_DBM_CONFIG()) AS asdf order by 1 asc";
                        using (IDataReader dataReader = dbCommand.ExecuteReader())
                        {
                            Dictionary<string, string> itemsOnDisk = new Dictionary<string, string>();
                            Dictionary<string, string> itemsInMemory = new Dictionary<string, string>();
                            int fieldCount = dataReader.FieldCount;
                            bool isOnDisk = true;
                            while (dataReader.Read())
                            {
                                // Starts at 1 to leave out the first column.
                                for (int i = 1; i < fieldCount; i++)
                                {
                                    string columnName = dataReader.GetName(i);
                                    string columnValue = dataReader.GetValue(i).ToString();
                                    if (isOnDisk)
                                    {
                                        itemsOnDisk.Add(columnName, columnValue);
                                    }
                                    else
                                    {
                                        itemsInMemory.Add(columnName, columnValue);
                                    }
                                }
                                // After the first row every remaining row is stored as in-memory
                                // values.
                                isOnDisk = false;
                            }
                            // Config elements are emitted only when a second row existed; each
                            // carries runValue and, when the same column was in the first row,
                            // diskValue.
                            if (itemsInMemory.Count > 0)
                            {
                                foreach (string column in itemsInMemory.Keys)
                                {
                                    XmlElement element = xml.CreateElement("configParam");
                                    element.SetAttribute("name", column);
                                    element.SetAttribute("runValue", itemsInMemory[column]);
                                    if (itemsOnDisk.ContainsKey(column))
                                    {
                                        element.SetAttribute("diskValue", itemsOnDisk[column]);
                                    }
                                    xml.DocumentElement.AppendChild(element);
                                }
                            }
                        }
                    }catch(Exception exc){
                        LogException(exc);
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Maps DB2 catalog type codes to the xtype values the document uses, for example T and U
        /// to U, V and W to V, S to MQT and B to TR. Codes not listed, including INDEX and PACKAGE
        /// from the dependency query, are returned unchanged.
        /// </summary>
        private static string GetTypeFromDb2Type(string db2type)
        {
            switch (db2type)
            {
                case "T": 
                    return "U";
                case "U": 
                    return "U"; 
                case "V": 
                    return "V"; 
                case "W": 
                    return "V"; 
                case "I": 
                    return "INDEX"; 
                case "B": 
                    return "TR"; 
                case "F": 
                    return "FN"; 
                case "K": 
                    return "PACKAGE"; 
                case "N": 
                    return "NICKNAME"; 
                case "D": 
                    return "SERVER_DEFINITION"; 
                case "M": 
                    return "FUNCTION_MAPPING"; 
                case "A": 
                    return "SN"; 
                case "P": 
                    return "P"; 
                case "R": 
                    return "UDT"; 
                case "S": 
                    return "MQT"; 
                case "": 
                    return ""; 
                default: 
                    return db2type;
            }
        }

        /// <summary>
        /// Uses a pipe as the connection string separator and passes an empty schema string.
        /// </summary>
        internal static List<DatabaseObject> GetAllObjects(string connectionStrings)
        {
            return GetAllObjects(connectionStrings, String.Empty, '|');
        }
        /// <summary>
        /// Runs allObjectsQuery against each connection string in turn and collects one
        /// DatabaseObject per row into a single list. An empty or null input returns an empty list,
        /// and a failed connection throws from GetConnection.
        /// </summary>
        internal static List<DatabaseObject> GetAllObjects(string connectionStrings, string delimitedSchemas, char delimiter)
        {
            List<DatabaseObject> objects = new List<DatabaseObject>();

            if (!String.IsNullOrEmpty(connectionStrings))
            {
                // Example: "cs1|cs2" with delimiter '|' connects twice and concatenates both
                // result sets.
                string[] parts = connectionStrings.Split(delimiter);
                foreach (string connectionString in parts)
                {
                    using (IDbConnection connection = GetConnection(connectionString, true))
                    {
                        using (IDbCommand cmd = connection.CreateCommand())
                        {
                            String server = String.Empty;
                            String database = connection.Database;
                            // Same server lookup as FetchProperties: host name first, current
                            // server from sysdummy1 if that query throws.
                            try
                            {
                                cmd.CommandText = "SELECT HOST_NAME FROM TABLE(SYSPROC.ENV_GET_SYS_INFO()) AS bleh";
                                using (IDataReader rdr = cmd.ExecuteReader())
                                {
                                    if (rdr.Read())
                                    {
                                        server = rdr.GetString(0);
                                    }
                                }
                            }
                            catch
                            {
                                cmd.CommandText = "select current server from sysibm.sysdummy1";
                                using (IDataReader rdr = cmd.ExecuteReader())
                                {
                                    if (rdr.Read())
                                    {
                                        server = rdr.GetString(0);
                                    }
                                }
                            }

                            cmd.CommandText = allObjectsQuery;
                            using (IDataReader rdr = cmd.ExecuteReader())
                            {
                                while (rdr.Read())
                                {
                                    // Column 1 is the type code and column 0 the two-part name,
                                    // passed in that order along with the server and database name
                                    // from this connection.
                                    objects.Add(new DatabaseObject(Platform.DB2, server, database, rdr.GetString(1), rdr.GetString(0)));
                                }
                            }
                        }
                    }
                }
            }

            return objects;
        }

        /// <summary>
        /// Returns a connection for the string, opened when open is true, trying the IBM provider
        /// first, then OLE DB, then ODBC. The first provider that constructs and opens without an
        /// exception wins.
        /// </summary>
        static internal IDbConnection GetConnection(string connstr, bool open)
        {
            try
            {
                // The provider assembly is loaded from the directory of the running assembly and
                // the connection created by reflection, so there is no compile-time reference to
                // it.
                Assembly assembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "IBM.Data.DB2.dll"));

                IDbConnection dbconn = assembly.CreateInstance("IBM.Data.DB2.DB2Connection", false, BindingFlags.CreateInstance, null, new object[] { connstr }, null, null) as IDbConnection;

                if (open)
                {
                    dbconn.Open();
                }

                return dbconn;
            }
            catch(Exception exc)
            {
                // Any exception from the IBM provider, including a missing assembly, falls through
                // to OLE DB with the same connection string.
                try
                {
                    IDbConnection dbconn = new System.Data.OleDb.OleDbConnection(connstr);
                    if (open)
                    {
                        dbconn.Open();
                    }
                    return dbconn;
                }
                catch (Exception exc2)
                {
                    try
                    {
                        IDbConnection dbconn = new System.Data.Odbc.OdbcConnection(connstr);
                        if (open)
                        {
                            dbconn.Open();
                        }
                        return dbconn;
                    }
                    catch (Exception exc3)
                    {
                        // All three error messages are reported together, with the connection
                        // string passed through CleanConnectionString first.
                        string message = String.Format(cannotConnectError, Util.CleanConnectionString(connstr), exc.Message, exc2.Message, exc3.Message);
                        throw new ApplicationException(message);
                    }
                }
            }
        }
    }

}
