/*
 * Builds an XML description of a PostgreSQL database over ODBC. GetXml opens one connection, reads
 * server settings and the version first, then runs a catalog query for each requested object kind
 * and appends the rows as elements under a database root. Later steps find their parent elements
 * by the schema-qualified name attribute that earlier steps wrote, so tables come before columns,
 * indexes, constraints and triggers, and procedures come before parameters. DDL text comes from
 * running pg_dump and slicing its output at CREATE statements. The version flags, database name
 * and user name set while reading properties steer later queries, and currentQuery holds the SQL
 * most recently assigned, for error reports.
 */
namespace Syrenor.SqlSpec
{
    #region Using Directives
    
    using System;
    using System.Text;
    using System.Data;
    using System.Data.Odbc;
    using System.Xml;
    using System.Diagnostics;
    using System.IO;
    using Syrenor.Visible;
    using System.Collections.Generic;
    #endregion

    /// <summary>
    /// PostgreSQL implementation over DocBase. GetXml is the instance entry point, and
    /// GetAllObjects is a static helper that lists objects across several connection strings
    /// without building any XML.
    /// </summary>
    internal class PostgreDoc : DocBase
    {
        /// <summary>
        /// Parsed from the server_version setting in FetchProperties, e.g. "9.6.2" gives 9 and 6.
        /// Both stay 0 if that setting is not found, which leaves both flags below false and skips
        /// the majorVersion rewrites for 11 and 12.
        /// </summary>
        private int majorVersion;
        private int minorVersion;
        /// <summary>
        /// True from 8.2 on. It selects the newer dependency query, enables FetchSequences and
        /// turns on the composite-type attribute query in FetchTypes.
        /// </summary>
        private bool is82orHigher;
        /// <summary>
        /// True from 9.1 on. It selects triggersQuery91, which reads action_timing instead of
        /// condition_timing.
        /// </summary>
        private bool is91orHigher;

        /// <summary>
        /// Stores the pg_dump path and fixes the platform. The base call receives the Permission
        /// flag derived from detail alongside the other shared settings.
        /// </summary>
        public PostgreDoc(string connectionString, int timeout, int sampleRowsTable, int sampleRowsView,
            int sampleCellSize, int whatsNewHours, bool omitSystemObjects, bool parseXmlComments, string pgdumpPath, DocumentDetail detail, string sampleSortOrder, XmlDocument configXML)
            : base(connectionString, timeout, sampleRowsTable, sampleRowsView, sampleCellSize, parseXmlComments, omitSystemObjects, Util.GetDetail(detail, DocumentDetail.Permission), whatsNewHours, detail, sampleSortOrder, configXML)
        {
            this.pgdumpPath = pgdumpPath;
            this.sampleSortOrder = "none"; // not supported
            platform = Platform.PostgreSQL;
        }

        /// <summary>
        /// Filled from current_user in FetchProperties and passed to pg_dump as -U. It stays empty
        /// if that query returns no row.
        /// </summary>
        private string userName = string.Empty;
        /// <summary>
        /// Default executable name. FetchCode searches through Util.GetFullPath when this does not
        /// name an existing file.
        /// </summary>
        private string pgdumpPath = "pg_dump.exe";

        /// <summary>
        /// {0} receives either an extra and-clause that filters the system schemas or nothing. The
        /// event column masks tgtype with 28, which keeps only the bits 4, 8 and 16 that the CASE
        /// maps to INSERT, DELETE and UPDATE, so 20 (16 plus 4) reads 'INSERT, UPDATE'. pg_trigger
        /// is joined by trigger name, and pg_description by the trigger oid, for the comment.
        /// </summary>
        private const string triggersQueryPre91 = @"
select distinct	
	 t.trigger_schema||'.'||t.trigger_name as name
	,t.event_object_schema||'.'||t.event_object_table as parent
	,t.action_statement
	,t.action_orientation
	,t.condition_timing
	,CASE c.tgtype & cast(28 as int2) WHEN 16 THEN 'UPDATE' WHEN 8 THEN 'DELETE' WHEN 4 THEN 'INSERT' WHEN 20 THEN 'INSERT, UPDATE' WHEN 28 THEN 'INSERT, UPDATE, DELETE' WHEN 24 THEN 'UPDATE, DELETE' WHEN 12 THEN 'INSERT, DELETE' END AS event
	,d.description as comment 
from information_schema.triggers t
join pg_trigger c on c.tgname = t.trigger_name
left join pg_description d on d.objoid = c.oid
where 1=1 {0}";

        /// <summary>
        /// Same as the pre-9.1 form, except that it reads action_timing and renames it
        /// condition_timing, so the attribute written to the XML keeps one name on every server
        /// version.
        /// </summary>
        private const string triggersQuery91 = @"
select distinct	
	 t.trigger_schema||'.'||t.trigger_name as name
	,t.event_object_schema||'.'||t.event_object_table as parent
	,t.action_statement
	,t.action_orientation
	,t.action_timing as condition_timing
	,CASE c.tgtype & cast(28 as int2) WHEN 16 THEN 'UPDATE' WHEN 8 THEN 'DELETE' WHEN 4 THEN 'INSERT' WHEN 20 THEN 'INSERT, UPDATE' WHEN 28 THEN 'INSERT, UPDATE, DELETE' WHEN 24 THEN 'UPDATE, DELETE' WHEN 12 THEN 'INSERT, DELETE' END AS event
	,d.description as comment 
from information_schema.triggers t
join pg_trigger c on c.tgname = t.trigger_name
left join pg_description d on d.objoid = c.oid
where 1=1 {0}";

        /// <summary>
        /// Lists tables and views as V or U, routines as FN and triggers as TR, each outside the
        /// built-in schemas and tagged with current_database(). GetAllObjects reads these columns
        /// by position, so the order database, name, xtype must not change.
        /// </summary>
        private const string allObjectsQuery = @"
select 	
    current_database() as database
    ,t.table_schema||'.'||t.table_name as name
	,case when t.table_type='VIEW' then 'V' else 'U' end as xtype
from information_schema.tables t
where t.table_schema not in ('information_schema', 'pg_catalog', 'pg_toast')
union all 
select distinct
	current_database() as database
    ,t.routine_schema||'.'||t.routine_name as name
	,'FN' as xtype
from information_schema.routines t
where t.routine_schema not in ('information_schema', 'pg_catalog', 'pg_toast')
union all 
select distinct	
	current_database() as database
    ,t.trigger_schema||'.'||t.trigger_name as name
	,'TR' as xtype
from information_schema.triggers t
where t.trigger_schema not in ('information_schema', 'pg_catalog', 'pg_toast')
";
        /// <summary>
        /// Format for schema-qualified names, e.g. public and orders give public.orders.
        /// </summary>
        private const string twoPartName = "{0}.{1}";

        /// <summary>
        /// Dependency query for servers before 8.2. Every branch yields dependentObjectName,
        /// dependentObjectType, objName and xtype, which FetchDependencies reads by name, and {0}
        /// is filled with the quoted list of schemas to exclude. The branches cover views using
        /// tables, domains over types, columns using domains or types, pg_depend links between
        /// relations (relkind r and t map to U, i to INDEX, S to SEQUENCE, v to V, c to UDT) and
        /// pg_depend links between functions.
        /// </summary>
        private const string dependencyQuery80 = @"
select distinct
	 t.view_schema||'.'||t.view_name as dependentObjectName
	,'V' as dependentObjectType
	,t.table_schema||'.'||t.table_name as objName
	,case when tt.table_type='VIEW' then 'V' else 'U' end as xtype
from information_schema.view_table_usage t 
join information_schema.tables tt on tt.table_schema=t.table_schema and tt.table_name=t.table_name
where 1=1 
and t.view_schema not in ({0})
and t.table_schema not in ({0})
union
select distinct
	 t.domain_schema||'.'||t.domain_name as dependentObjectName
    ,'DOMAIN' as dependentObjectType
	,t.udt_schema||'.'||t.udt_name as objName,'UDT' as xtype
from information_schema.domain_udt_usage t where 1=1 
and t.domain_schema not in ({0})
and t.udt_schema not in ({0})
union
select distinct
	 t.table_schema||'.'||t.table_name as dependentObjectName
    ,case when tt.table_type='VIEW' then 'V' else 'U' end as dependentObjectType
	,t.domain_schema||'.'||t.domain_name as objName
    ,'DOMAIN' as xtype
from information_schema.column_domain_usage t 
join information_schema.tables tt on tt.table_schema=t.table_schema and tt.table_name=t.table_name
where 1=1 
and t.domain_schema not in ({0})
and t.table_schema not in ({0})
union
select distinct
	 t.table_schema||'.'||t.table_name as dependentObjectName
	,case when tt.table_type='VIEW' then 'V' else 'U' end as dependentObjectType
	,t.udt_schema||'.'||t.udt_name as objName
	,'UDT' as xtype
from information_schema.column_udt_usage t 
join information_schema.tables tt on tt.table_schema=t.table_schema and tt.table_name=t.table_name
and t.udt_schema not in ({0})
and t.table_schema not in ({0})
union
select distinct
	n2.nspname||'.'||c2.relname as dependentObjectName
	,case c2.relkind when 'r' then 'U' when 'i' then 'INDEX' when 'S' then 'SEQUENCE' when 'v' then 'V' when 'c' then 'UDT' when 't' then 'U' end as dependentObjectType
	,n1.nspname||'.'||c1.relname as objName
	,case c1.relkind when 'r' then 'U' when 'i' then 'INDEX' when 'S' then 'SEQUENCE' when 'v' then 'V' when 'c' then 'UDT' when 't' then 'U' end as xtype
from pg_depend p
join pg_class c1 on c1.oid=p.refobjid
join pg_namespace n1 on n1.oid = c1.relnamespace
join pg_class c2 on c2.oid=p.objid
join pg_namespace n2 on n2.oid = c2.relnamespace
where 1=1
and n1.nspname not in ({0})
and n2.nspname not in ({0})
union 
select distinct
	n2.nspname||'.'||c2.proname as dependentObjectName
	,'FN' as dependentObjectType
	,n1.nspname||'.'||c1.proname as objName
	,'FN' as xtype
from pg_depend p
join pg_proc c2 on c2.oid=p.objid
join pg_namespace n2 on n2.oid = c2.pronamespace
join pg_proc c1 on c1.oid=p.refobjid
join pg_namespace n1 on n1.oid = c1.pronamespace
where 1=1
and n2.nspname not in ({0})
and n1.nspname not in ({0})
";

        /// <summary>
        /// Used from 8.2 on. Compared with dependencyQuery80 it adds view-to-routine and
        /// check-constraint-to-routine branches, and it maps any other relkind to UNKNOWN instead
        /// of leaving it null. The union removes rows that are repeated across branches.
        /// </summary>
        private const string dependencyQuery = @"

select distinct
	 t.view_schema||'.'||t.view_name as dependentObjectName
	,'V' as dependentObjectType
	,t.table_schema||'.'||t.table_name as objName
	,case when tt.table_type='VIEW' then 'V' else 'U' end as xtype
from information_schema.view_table_usage t 
join information_schema.tables tt on tt.table_schema=t.table_schema and tt.table_name=t.table_name
where 1=1 
and t.view_schema not in ({0})
and t.table_schema not in ({0})
union
select distinct 
	t.table_schema||'.'||t.table_name as dependentObjectName,'V' as dependentObjectType
	,r.routine_schema||'.'||r.routine_name as objName,'FN' as xtype
from information_schema.view_routine_usage t
join information_schema.routines r on r.specific_schema = t.specific_schema and r.specific_name = t.specific_name where 1=1 
and t.table_schema not in ({0})
and t.specific_schema not in ({0})
union
select distinct
	t.domain_schema||'.'||t.domain_name as dependentObjectName,'DOMAIN' as dependentObjectType
	,t.udt_schema||'.'||t.udt_name as objName,'UDT' as xtype
from information_schema.domain_udt_usage t where 1=1 
and t.domain_schema not in ({0})
and t.udt_schema not in ({0})
union

select distinct
	 t.table_schema||'.'||t.table_name as dependentObjectName
    ,case when tt.table_type='VIEW' then 'V' else 'U' end as dependentObjectType
	,t.domain_schema||'.'||t.domain_name as objName
    ,'DOMAIN' as xtype
from information_schema.column_domain_usage t 
join information_schema.tables tt on tt.table_schema=t.table_schema and tt.table_name=t.table_name
where 1=1 
and t.domain_schema not in ({0})
and t.table_schema not in ({0})
union
select distinct
	 t.table_schema||'.'||t.table_name as dependentObjectName
	,case when tt.table_type='VIEW' then 'V' else 'U' end as dependentObjectType
	,t.udt_schema||'.'||t.udt_name as objName
	,'UDT' as xtype
from information_schema.column_udt_usage t 
join information_schema.tables tt on tt.table_schema=t.table_schema and tt.table_name=t.table_name
where 1=1 
and t.udt_schema not in ({0})
and t.table_schema not in ({0})
union
select distinct 
	t.constraint_schema||'.'||t.constraint_name as dependentObjectName,'CONSTRAINT' as dependentObjectType
	,r.routine_schema||'.'||r.routine_name as objName,'FN' as xtype
from information_schema.check_constraint_routine_usage t
join information_schema.routines r on r.specific_schema = t.specific_schema and r.specific_name = t.specific_name where 1=1 
and t.constraint_schema not in ({0})
and t.specific_schema not in ({0})
union
select distinct
	n2.nspname||'.'||c2.relname as dependentObjectName
	,case c2.relkind when 'r' then 'U' when 'i' then 'INDEX' when 'S' then 'SEQUENCE' when 'v' then 'V' when 'c' then 'UDT' when 't' then 'U' else 'UNKNOWN' end as dependentObjectType
	,n1.nspname||'.'||c1.relname as objName
	,case c1.relkind when 'r' then 'U' when 'i' then 'INDEX' when 'S' then 'SEQUENCE' when 'v' then 'V' when 'c' then 'UDT' when 't' then 'U' else 'UNKNOWN' end as xtype
from pg_depend p
join pg_class c1 on c1.oid=p.refobjid
join pg_namespace n1 on n1.oid = c1.relnamespace
join pg_class c2 on c2.oid=p.objid
join pg_namespace n2 on n2.oid = c2.relnamespace
where 1=1
and n1.nspname not in ({0})
and n2.nspname not in ({0})
union 
select distinct
	n2.nspname||'.'||c2.proname as dependentObjectName
	,'FN' as dependentObjectType
	,n1.nspname||'.'||c1.proname as objName
	,'FN' as xtype
from pg_depend p
join pg_proc c2 on c2.oid=p.objid
join pg_namespace n2 on n2.oid = c2.pronamespace
join pg_proc c1 on c1.oid=p.refobjid
join pg_namespace n1 on n1.oid = c1.pronamespace
where 1=1
and n2.nspname not in ({0})
and n1.nspname not in ({0})
";

        /// <summary>
        /// Any exception that escapes GetXmlImpl is rewrapped with currentQuery in the message, so
        /// a failure in a step without a local catch, such as FetchProperties, names the last SQL
        /// assigned.
        /// </summary>
        public override XmlDocument GetXml()
        {
            try
            {
                return GetXmlImpl();
            }
            catch (Exception ex)
            {
                throw new ApplicationException(
                    string.Format("Error occured, last query:\r\n\r\n{0}", currentQuery), ex);
            }
        }

        /// <summary>
        /// Runs each requested step on one open connection and returns the filled document.
        /// FetchProperties sits outside any catch, so its failures end the run, including the
        /// NotSupportedException for servers before 8.0. Every later step logs its own exception
        /// and lets the run continue, which can leave part of the XML empty.
        /// </summary>
        private XmlDocument GetXmlImpl()
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(@"<database/>");

            using (OdbcConnection connection = new OdbcConnection(connectionString))
            {
                connection.Open();
                // add environment
                OnProgress(new ProgressEventArgs("Fetching database properties"));
                // Must come first: it sets majorVersion, is82orHigher, is91orHigher, ServerName,
                // DatabaseName and userName, which the steps below read.
                FetchProperties(connection, xml);
                
                // Tables and columns share one block because FetchTables itself drops views or
                // base tables whose detail flag is off, and columns then attach only to the tables
                // that were kept.
                if (Util.GetDetail(detail, DocumentDetail.Table) || Util.GetDetail(detail, DocumentDetail.View))
                {
                    // add tables and columns
                    OnProgress(new ProgressEventArgs("Fetching tables"));
                    try { FetchTables(connection, xml); }
                    catch (Exception ex) { LogException(ex); }
                
                    OnProgress(new ProgressEventArgs("Fetching columns"));
                    // Columns look up their parent by the name attribute that FetchTables wrote.
                    // If FetchTables threw, every column row is skipped without error.
                    try { FetchColumns(connection, xml); }
                    catch (Exception ex) { LogException(ex); }
                }
                if (Util.GetDetail(detail, DocumentDetail.Schema))
                {
                    OnProgress(new ProgressEventArgs("Fetching schemas"));
                    try { FetchSchemas(connection, xml); }
                    catch (Exception ex) { LogException(ex); }
                }
                if (Util.GetDetail(detail, DocumentDetail.UserDefinedType))
                {
                    OnProgress(new ProgressEventArgs("Fetching types"));
                    try { FetchTypes(connection, xml); }
                    catch (Exception ex) { LogException(ex); }
                }
                if (Util.GetDetail(detail, DocumentDetail.Domain))
                {
                    OnProgress(new ProgressEventArgs("Fetching domains"));
                    try { FetchDomains(connection, xml); }
                    catch (Exception ex) { LogException(ex); }
                }
                // Constraints attach to tables or domains and resolve column names through column
                // ordinals, so this step follows FetchTables, FetchColumns and FetchDomains.
                if (Util.GetDetail(detail, DocumentDetail.Constraint))
                {
                    // various constraints
                    OnProgress(new ProgressEventArgs("Fetching constraints", 40));
                    try { FetchConstraints(connection, xml); }
                    catch (Exception ex) { LogException(ex); }
                }
                if (Util.GetDetail(detail, DocumentDetail.Index))
                {
                    // indexes
                    OnProgress(new ProgressEventArgs("Fetching indexes", 45));
                    // Index elements are appended under table elements, so they depend on
                    // FetchTables having run. FetchDependencies later reads them as well.
                    try { FetchIndexes(connection, xml); }
                    catch (Exception ex) { LogException(ex); }
                }
                // Parameters attach to procedure elements by name, so procedures are fetched first
                // in the same block.
                if (Util.GetDetail(detail, DocumentDetail.Procedure) || Util.GetDetail(detail, DocumentDetail.Function))
                {
                    // stored procedures
                    OnProgress(new ProgressEventArgs("Fetching procedures", 50));
                    try { FetchProcedures(connection, xml); }
                    catch (Exception ex) { LogException(ex); }

                    OnProgress(new ProgressEventArgs("Fetching parameters", 55));
                    try { FetchParameters(connection, xml); }
                    catch (Exception ex) { LogException(ex); }
                }
                // triggers
                if (Util.GetDetail(detail, DocumentDetail.Trigger))
                {
                    OnProgress(new ProgressEventArgs("Fetching triggers", 60));
                    // Triggers are placed under their table when it is found and under the root
                    // otherwise, so the result depends on FetchTables having run.
                    try { FetchTriggers(connection, xml); }
                    catch (Exception ex) { LogException(ex); }
                }
                // Sequences are fetched only when the server reported 8.2 or later.
                if (Util.GetDetail(detail, DocumentDetail.Sequence) && is82orHigher)
                {
                    // sequences
                    OnProgress(new ProgressEventArgs("Fetching sequences", 65));
                    try { FetchSequences(connection, xml); }
                    catch (Exception ex) { LogException(ex); }
                }

                // DDL is fetched when either the DDL detail or XML comment parsing is requested.
                // It runs before DoParseXmlComments, and an empty pgdumpPath skips it entirely.
                if (parseXmlComments || Util.GetDetail(detail, DocumentDetail.DDL))
                {
                    if (!string.IsNullOrEmpty(pgdumpPath))
                    {
                        OnProgress(new ProgressEventArgs("Fetching DDL", 70));
                        try { FetchCode(connection, xml); }
                        catch (Exception ex) { LogException(ex); }
                    }
                }

                // Gated only on sampleRowsTable. FetchSampleRows walks every table element, so
                // views are sampled with the same row limit.
                if (sampleRowsTable > 0)
                {
                    OnProgress(new ProgressEventArgs("Fetching sample rows", 75));
                    try { FetchSampleRows(connection, xml); }
                    catch (Exception ex) { LogException(ex); }
                }

                if (parseXmlComments) 
                {
                    try { DatabaseSpecGenerator.DoParseXmlComments(xml); }
                    catch (Exception ex) { LogException(ex); }
                }
                // Runs last because FetchDependencies also links each index and trigger element to
                // its table, so those steps must already be done.
                if (Util.GetDetail(detail, DocumentDetail.Dependency))
                {
                    OnProgress(new ProgressEventArgs("Fetching dependencies", 85));
                    try { FetchDependencies(connection, xml); }
                    catch (Exception ex) { LogException(ex); }

                    if (Util.GetDetail(detail, DocumentDetail.ParseDdlForDependency))
                    {
                        OnProgress(new ProgressEventArgs("Parsing DDL for dependencies", 85));
                        // This call has no catch here, so an exception from it reaches GetXml and
                        // is rewrapped with the last query.
                        Util.FetchDependenciesUsingRegularExpressions(xml, null, Platform.PostgreSQL);
                    }
                }
            }

            return xml;
        }

        /// <summary>
        /// Wraps a pg_dump command-line value in double quotes and escapes inner quotes with a
        /// backslash, e.g. ab"c becomes "ab\"c". A null value becomes a pair of empty quotes.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Makes a PostgreSQL quoted identifier by doubling inner double quotes, e.g. my"tab
        /// becomes "my""tab". This keeps mixed case and special characters in schema or table names
        /// intact in the sample-row SELECT.
        /// </summary>
        private static string QuoteIdentifier(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Runs pg_dump in schema-only mode for the current database and user. It cuts the text
        /// into CREATE statements by kind, then attaches the first statement that matches an
        /// object's name as a code child. Matching is by lower-cased substring, and each list keeps
        /// dump order. The break after a hit gives each XML node at most one code element.
        /// </summary>
        private void FetchCode(OdbcConnection connection, XmlDocument xml)
        {
            // When the configured path is empty or missing, the executable is searched for by
            // name, and the path found is used only if it exists.
            if (string.IsNullOrEmpty(pgdumpPath) || !File.Exists(pgdumpPath))
            {
                string s = Util.GetFullPath("pg_dump.exe");

                if (s != null && File.Exists(s))
                    pgdumpPath = s;

                // Also reached when the search returned null or a missing file, which leaves
                // pgdumpPath unchanged. The message reports that path and no DDL is added.
                if (!File.Exists(pgdumpPath))
                {
                    OnProgress(new ProgressEventArgs(
                        string.Format("Path specified for pg_dump.exe does not point to a file ({0}).  Unable to fetch DDL for PostgreSQL database.", pgdumpPath)));
                    return;
                }
            }

            // run pg_dump.exe to gather code
            string code = null;
            string args;

            using (Process process = new Process())
            {
                process.StartInfo.FileName = pgdumpPath;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                // -w stops pg_dump from prompting for a password and -s dumps definitions without
                // data. The user, host and database come from FetchProperties, which must have run
                // to fill userName, ServerName and DatabaseName.
                args = string.Format("-w -s -U {0} -h {1} {2}", QuoteArgument(userName), QuoteArgument(ServerName), QuoteArgument(DatabaseName));

                // Logged before launch so that a failed start can be traced to the exact
                // executable and arguments.
                OnProgress("Launching pg_dump.exe\r\n" + pgdumpPath + " " + args);

                process.StartInfo.Arguments = args;
                process.Start();
                // Standard output is read to the end before WaitForExit, because a child that
                // writes more than the pipe buffer would otherwise block while the parent waits.
                code = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                // On a non-zero exit, stderr is read and reported and the method returns before
                // any code element is added.
                if (process.ExitCode != 0)
                {
                    string error = process.StandardError.ReadToEnd();
                    OnProgress(string.Format("pg_dump.exe failed, error follows:\r\n\r\n{0}", error));
                    return;
                }
            }

            // One list per statement kind, each holding statements in the order pg_dump wrote
            // them.
            List<string> seqs = new List<string>();
            List<string> indexes = new List<string>();
            List<string> views = new List<string>();
            List<string> procedures = new List<string>();
            List<string> triggers = new List<string>();
            List<string> tables = new List<string>();
            List<string> types = new List<string>();

            int i = 0;

            // parse the result and find individual bits to put into the XML
            // types
            //                  CREATE TYPE 
            while (true)
            {
                // Each of these loops takes the text from a CREATE keyword through the next
                // semicolon, then resumes searching from that semicolon. A missing semicolon ends
                // the scan for that kind.
                i = code.IndexOf("CREATE TYPE", i);
                if (i < 0)
                    break;
                int j = code.IndexOf(";", i);
                if (j < 0)
                    break;
                string x = code.Substring(i, j - i + 1);

                // include only complex types, which include attributes
                if (x.Contains("("))
                {
                    types.Add(x);
                }

                // Resuming at j rather than i moves past the whole statement, so the same CREATE
                // TYPE is not found twice.
                i = j;
            }

            i = 0;

            // seqs
            //                  CREATE SEQUENCE 
            while (true)
            {
                i = code.IndexOf("CREATE SEQUENCE", i);
                if (i < 0)
                    break;
                int j = code.IndexOf(";", i);
                if (j < 0)
                    break;
                string x = code.Substring(i, j - i + 1);

                // Every CREATE SEQUENCE statement is kept, with its terminating semicolon.
                seqs.Add(x);
                i = j;
            }

            i = 0;

            int k = 0;
            int l = 0;
            int m = 0;

            // procedures
            //                      CREATE FUNCTION
            while (true)
            {
                // Function bodies contain semicolons, so a function ends instead at the nearest of
                // a blank line followed by $_$, a blank line followed by $$, or the next ALTER
                // FUNCTION.
                i = code.IndexOf("CREATE FUNCTION", i);
                if (i < 0)
                    break;

                k = code.IndexOf("\r\n\r\n$_$", i);
                l = code.IndexOf("\r\n\r\n$$", i);
                m = code.IndexOf("ALTER FUNCTION", i);

                // A marker that is not found becomes int.MaxValue so that Math.Min picks the
                // nearest marker that is present.
                if (k < 0)
                    k = int.MaxValue;
                if (l < 0)
                    l = int.MaxValue;
                if (m < 0)
                    m = int.MaxValue;

                k = Math.Min(k, Math.Min(l, m));

                // With no end marker at all the scan stops, so this function and any later ones
                // get no code.
                if (k == int.MaxValue || k < 0)
                    break;

                // The end marker itself is left out, e.g. a function starting at 100 with its $$
                // block at 450 is stored as 350 characters, and the next search starts at 450.
                procedures.Add(code.Substring(i, k - i));

                i = k;
            }

            i = 0;

            // indexes
            //                  CREATE INDEX
            while (true)
            {
                i = code.IndexOf("CREATE INDEX", i);
                if (i < 0)
                    break;
                int j = code.IndexOf(";", i);
                if (j < 0)
                    break;
                // Index statements keep their terminating semicolon, like types, sequences and
                // views.
                string x = code.Substring(i, j - i + 1);

                indexes.Add(x);
                i = j;
            }

            i = 0;

            // views
            //                  CREATE VIEW 
            while (true)
            {
                i = code.IndexOf("CREATE VIEW", i);
                if (i < 0)
                    break;
                int j = code.IndexOf(";", i);
                if (j < 0)
                    break;
                string x = code.Substring(i, j - i + 1);

                views.Add(x);
                i = j;
            }

            i = 0;

            // tables
            //                  CREATE TABLE 
            while (true)
            {
                i = code.IndexOf("CREATE TABLE", i);
                if (i < 0)
                    break;
                int j = code.IndexOf(";", i);
                if (j < 0)
                    break;
                // The table and trigger slices stop just before the semicolon, so their stored
                // text has no terminator.
                string x = code.Substring(i, j - i);

                tables.Add(x);
                i = j;
            }

            i = 0;

            // triggers
            //                  CREATE TRIGGER 
            while (true)
            {
                i = code.IndexOf("CREATE TRIGGER", i);
                if (i < 0)
                    break;
                int j = code.IndexOf(";", i);
                if (j < 0)
                    break;
                string x = code.Substring(i, j - i);

                triggers.Add(x);
                i = j;
            }

            // now assimilate code bits into the xml

            // types
            {
                // Each userDefinedType element is compared with the text before the first "(" of
                // each statement, so attribute types inside the body do not cause a hit. E.g.
                // shortname address matches "CREATE TYPE public.address AS ".
                XmlNodeList nodes = xml.SelectNodes("/database/userDefinedType");

                for (int p = 0; p < nodes.Count; p++)
                {
                    string val = nodes[p].Attributes["shortname"].Value.ToLower();

                    foreach (string seq in types)
                    {
                        // Every statement in types contains "(", because only those were added, so
                        // IndexOf here finds a position.
                        string type = seq.Substring(0, seq.IndexOf('(')).ToLower();

                        if (type.Contains(val))
                        {
                            // do not be concerned about ordinal positions, as types are created in order
                            XmlElement elem = xml.CreateElement("code");
                            elem.InnerText = Util.ReplaceInvalidChars(seq);
                            nodes[p].AppendChild(elem);
                            break;
                        }
                    }
                }
            }


            // seqs
            {
                XmlNodeList nodes = xml.SelectNodes("/database/sequence");

                for (int p = 0; p < nodes.Count; p++)
                {
                    // sequence_name is lower-cased before it is searched for anywhere in the
                    // statement text, including the options after the name.
                    string val = nodes[p].Attributes["sequence_name"].Value.ToLower();

                    foreach (string seq in seqs)
                    {
                        if (seq.Contains(val))
                        {
                            // do not be concerned about ordinal positions, as seq are created in order
                            XmlElement elem = xml.CreateElement("code");
                            elem.InnerText = Util.ReplaceInvalidChars(seq);
                            nodes[p].AppendChild(elem);
                            break;
                        }
                    }
                }
            }

            // indexes
            {
                // Indexes are read from under their tables, so only indexes that FetchIndexes
                // attached to a table element can receive DDL.
                XmlNodeList nodes = xml.SelectNodes("/database/table/index");

                for (int p = 0; p < nodes.Count; p++)
                {
                    string val = nodes[p].Attributes["name"].Value.ToLower();
                    // table_name is read from the parent table element through the ../@table_name
                    // XPath.
                    string tablenameval = nodes[p].SelectSingleNode("../@table_name").Value.ToLower();

                    // index names do not require full support i.e. schema[val]
                    // we also scope the indexes at the table level by passing table_name to the index xml element
                    val = val.Substring(val.IndexOf('.') + 1);

                    foreach (string index in indexes)
                    {
                        string idx = index.ToLower();

                        // Both the unqualified index name and the table name must appear in the
                        // statement, which narrows the match when several tables have indexes with
                        // similar names.
                        if (idx.Contains(val) && idx.Contains(tablenameval))
                        {
                            XmlElement elem = xml.CreateElement("code");
                            elem.InnerText = Util.ReplaceInvalidChars(index);
                            nodes[p].AppendChild(elem);
                            break;
                        }
                    }
                }
            }

            // tables
            {
                // only user tables can have ddl, not sys tables
                XmlNodeList nodes = xml.SelectNodes("/database/table[@xtype='U']");

                for (int p = 0; p < nodes.Count; p++)
                {
                    // The unqualified table_name is compared with the statement text before the
                    // first "(", so names in the column list do not count.
                    string val = nodes[p].Attributes["table_name"].Value.ToLower();

                    // should not be more than one instance for each table
                    foreach (string table in tables)
                    {
                        string tablename = table.Substring(0, table.IndexOf('(')).ToLower();

                        if (tablename.Contains(val))
                        {
                            // do not be concerned about ordinal positions, as tables are created in order
                            XmlElement elem = xml.CreateElement("code");
                            elem.InnerText = Util.ReplaceInvalidChars(table);
                            nodes[p].AppendChild(elem);
                            break;
                        }
                    }
                }
            }

            // views
            {
                // only user views can have ddl, not sys views
                XmlNodeList nodes = xml.SelectNodes("/database/table[@xtype='V']");

                for (int p = 0; p < nodes.Count; p++)
                {
                    // Views use the same table_name attribute as tables, selected here by xtype V.
                    string val = nodes[p].Attributes["table_name"].Value.ToLower();

                    // should not be more than one instance for each view
                    foreach (string view in views)
                    {
                        // Only the text up to the first carriage return, the CREATE VIEW header
                        // line, is compared with the view name.
                        string viewname = view.Substring(0, view.IndexOf('\r')).ToLower();

                        if (viewname.Contains(val))
                        {
                            // do not be concerned about ordinal positions, as views are created in order
                            XmlElement elem = xml.CreateElement("code");
                            elem.InnerText = Util.ReplaceInvalidChars(view);
                            nodes[p].AppendChild(elem);
                            break;
                        }
                    }
                }
            }

            // procedures
            {
                // Only procedure elements with xtype FN are considered, which is every element
                // that FetchProcedures creates.
                XmlNodeList nodes = xml.SelectNodes("/database/procedure[@xtype='FN']");

                for (int p = 0; p < nodes.Count; p++)
                {
                    string val = nodes[p].Attributes["name"].Value.ToLower();

                    // procedures do not require full support i.e. schema[val]
                    val = val.Substring(val.IndexOf('.') + 1);

                    foreach (string proc in procedures)
                    {
                        string procname = proc.Substring(0, proc.IndexOf('(')).ToLower();

                        if (procname.Contains(val))
                        {
                            // do not be concerned about ordinal positions, as procedures are created in order
                            XmlElement elem = xml.CreateElement("code");
                            elem.InnerText = Util.ReplaceInvalidChars(proc);
                            nodes[p].AppendChild(elem);
                            break;
                        }
                    }
                }
            }

            // triggers
            {
                // //trigger finds triggers under tables as well as those appended to the root when
                // no parent table matched.
                XmlNodeList nodes = xml.SelectNodes("//trigger");

                for (int p = 0; p < nodes.Count; p++)
                {
                    // Trigger names come from the name column that FetchTriggers copied, in
                    // schema.trigger form.
                    string val = nodes[p].Attributes["name"].Value.ToLower();

                    // triggers do not require full support i.e. schema[val]
                    val = val.Substring(val.IndexOf('.') + 1);

                    foreach (string trig in triggers)
                    {
                        // The whole trigger statement is searched, so the unqualified trigger name
                        // may be matched anywhere in its text.
                        if (trig.Contains(val))
                        {
                            // do not be concerned about ordinal positions, as triggers are created in order
                            XmlElement elem = xml.CreateElement("code");
                            elem.InnerText = Util.ReplaceInvalidChars(trig);
                            nodes[p].AppendChild(elem);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads dependency rows from the version-specific query, then adds table-to-child links
        /// for index and trigger elements that are not already recorded. AddDependency receives
        /// objName and xtype as the object depended on, and dependentObjectName and
        /// dependentObjectType as the one that depends on it.
        /// </summary>
        private void FetchDependencies(OdbcConnection connection, XmlDocument xml)
        {
            // With omitSystemObjects off, "''" still fills each not in ( ) list, because empty
            // parentheses would be an SQL syntax error. The query is stored in currentQuery for
            // error reports.
            string query = currentQuery = string.Format((is82orHigher ? dependencyQuery : dependencyQuery80), (omitSystemObjects ? "'information_schema', 'pg_catalog', 'pg_toast'" : "''"));
            using (OdbcCommand command = new OdbcCommand(query, connection))
            {
                command.CommandTimeout = timeout;
                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    int xtypeOrdinal = reader.GetOrdinal("xtype");
                    int objNameOrdinal = reader.GetOrdinal("objName");
                    int dependentObjNameOrdinal = reader.GetOrdinal("dependentObjectName");
                    int dependentObjTypeOrdinal = reader.GetOrdinal("dependentObjectType");

                    // Every column is read with GetString, so each of the four must be non-null in
                    // every row the query returns.
                    while (reader.Read())
                    {
                        AddDependency(xml, reader.GetString(objNameOrdinal), reader.GetString(xtypeOrdinal), reader.GetString(dependentObjNameOrdinal), reader.GetString(dependentObjTypeOrdinal));
                    }
                }
            }

            // add table-related items (constarints and triggers covered earlier)
            XmlNodeList indexNodes = xml.SelectNodes("/database/table/index | /database/table/trigger");

            // Each index or trigger element's name and xtype, together with its parent table's
            // name and xtype, form a candidate link. The XPath check skips it when the catalog
            // query already produced the same four values.
            for (int i = 0; i < indexNodes.Count; i++)
            {
                string dependentObjectName = indexNodes[i].Attributes["name"].Value;
                string dependentObjectType = indexNodes[i].Attributes["xtype"].Value;
                string objName = indexNodes[i].SelectSingleNode("../@name").Value;
                string xtype = indexNodes[i].SelectSingleNode("../@xtype").Value;

                // Util.FixStringForXpathAttribute is applied to each of the four values before
                // they go into the predicate.
                XmlNode dependency = xml.SelectSingleNode(string.Format(
                    "//dependency[@xtype={0} and @objName={1} and @dependentObjectType={2} and @dependentObjectName={3}]",
                    Util.FixStringForXpathAttribute(xtype), Util.FixStringForXpathAttribute(objName), Util.FixStringForXpathAttribute(dependentObjectType), Util.FixStringForXpathAttribute(dependentObjectName)));

                if (dependency == null)
                    AddDependency(xml, objName, xtype, dependentObjectName, dependentObjectType);
            }
        }

        /// <summary>
        /// Picks the trigger query by is91orHigher. If the first attempt throws, it logs that
        /// failure and runs triggersQuery91. An exception from the retry propagates to GetXmlImpl,
        /// which logs it.
        /// </summary>
        private void FetchTriggers(OdbcConnection connection, XmlDocument xml)
        {
            string query;

            try
            {
                query = currentQuery = (is91orHigher ? string.Format(triggersQuery91, omitSystemObjects ? "and t.trigger_schema not in ('information_schema', 'pg_catalog', 'pg_toast')" : "") : string.Format(triggersQueryPre91, omitSystemObjects ? "and t.trigger_schema not in ('information_schema', 'pg_catalog', 'pg_toast')" : ""));
                FetchTriggers(connection, xml, query);
            }
            catch (Exception ex)
            {
                LogException(string.Format("pre-9.1 trigger query failed (below), trying again with 9.1 compatible query\r\n\r\n{0}", currentQuery), ex);
                query = currentQuery = string.Format(triggersQuery91, omitSystemObjects ? "and t.trigger_schema not in ('information_schema', 'pg_catalog', 'pg_toast')" : "");
                FetchTriggers(connection, xml, query);
            }
        }

        /// <summary>
        /// Runs the given trigger query and turns each row into a trigger element with xtype TR,
        /// copying every column under its lower-cased name.
        /// </summary>
        private void FetchTriggers(OdbcConnection connection, XmlDocument xml, string query)
        {
            using (OdbcCommand command = new OdbcCommand(query, connection))
            {
                command.CommandTimeout = timeout;
                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int parentOrdinal = reader.GetOrdinal("parent");

                    while (reader.Read())
                    {
                        // parent is schema.table, the same form as the name attribute that
                        // FetchTables wrote, so the XPath lookup can find it.
                        string parent = reader.GetString(parentOrdinal).Trim();
                        // table is the parent of all triggers
                        XmlElement table = xml.SelectSingleNode(string.Format("/database/table[@name={0}]", Util.FixStringForXpathAttribute(parent))) as XmlElement;

                        XmlElement row = xml.CreateElement("trigger");
                        row.SetAttribute("xtype", "TR");

                        for (int i = 0; i < fieldCount; i++)
                        {
                            string name = reader.GetName(i);
                            Util.GetCell(row, name.ToLower(), reader, name);
                        }

                        // add to table if found, else to root
                        if (table != null)
                            table.AppendChild(row);
                        else
                            xml.DocumentElement.AppendChild(row);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other fetchers, it keeps only three columns, renamed to name, owner and
        /// database. With omitSystemObjects, the filter also drops pg_temp_1.
        /// </summary>
        private void FetchSchemas(OdbcConnection connection, XmlDocument xml)
        {
            string query = currentQuery = string.Format(@"select * from information_schema.schemata t where 1=1 {0} order by 1", 
                omitSystemObjects ? "and t.schema_name not in ('information_schema', 'pg_catalog', 'pg_toast', 'pg_temp_1')" : "");
            using (OdbcCommand command = new OdbcCommand(query, connection))
            {
                command.CommandTimeout = timeout;
                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;

                    while (reader.Read())
                    {
                        XmlElement row = xml.CreateElement("schema");
                        row.SetAttribute("xtype", "SCHEMA");

                        // add important values as named attributes
                        Util.GetCell(row, "name", reader, "SCHEMA_NAME");
                        Util.GetCell(row, "owner", reader, "SCHEMA_OWNER");
                        Util.GetCell(row, "database", reader, "CATALOG_NAME");

                        xml.DocumentElement.AppendChild(row);
                    }
                }
            }
        }

        /// <summary>
        /// Joins pg_class and pg_namespace by sequence name and schema so that the comment can be
        /// read from pg_description by oid. Every column is copied, including the schema.sequence
        /// name used as the name attribute.
        /// </summary>
        private void FetchSequences(OdbcConnection connection, XmlDocument xml)
        {
            string query = currentQuery = string.Format(@"
select 	
    t.sequence_schema||'.'||t.sequence_name as name
	,t.*
	,d.description as comment 
from information_schema.sequences t
join pg_class c on c.relname = t.sequence_name
join pg_namespace n on n.oid = c.relnamespace and n.nspname = t.sequence_schema
left join pg_description d on d.objoid = c.oid
where 1=1 {0}
order by 1", omitSystemObjects ? "and t.sequence_schema not in ('information_schema', 'pg_catalog', 'pg_toast')" : "");
            using (OdbcCommand command = new OdbcCommand(query, connection))
            {
                command.CommandTimeout = timeout;
                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;

                    while (reader.Read())
                    {
                        XmlElement row = xml.CreateElement("sequence");
                        row.SetAttribute("xtype", "SEQUENCE");

                        for (int i = 0; i < fieldCount; i++)
                        {
                            string name = reader.GetName(i);
                            Util.GetCell(row, name.ToLower(), reader, name);
                        }

                        xml.DocumentElement.AppendChild(row);
                    }
                }
            }
        }
    
        /// <summary>
        /// Each named parameter becomes a param element under its procedure. Unnamed parameters are
        /// excluded by the is not null clause, and with omitSystemObjects, routines in the INTERNAL
        /// or C languages and in system schemas are excluded too.
        /// </summary>
        private void FetchParameters(OdbcConnection connection, XmlDocument xml)
        {
            string query = currentQuery = string.Format(@"
select 
	r.routine_schema||'.'||r.routine_name as parent
	,t.ordinal_position
	,t.parameter_mode
	,t.is_result
	,t.as_locator
	,t.parameter_name
	,t.data_type
	,t.udt_schema||'.'||t.udt_name as udt
from information_schema.parameters t
join information_schema.routines r on r.specific_schema = t.specific_schema and r.specific_name = t.specific_name
where 1=1 {0}
and t.parameter_name is not null", omitSystemObjects ? @"and r.external_language not in ('INTERNAL', 'C') 
                                and r.routine_schema not in ('information_schema', 'pg_catalog', 'pg_toast')" : "");
            using (OdbcCommand command = new OdbcCommand(query, connection))
            {
                command.CommandTimeout = timeout;
                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int parentOrdinal = reader.GetOrdinal("parent");

                    while (reader.Read())
                    {
                        // parent is schema.routine, matching the name attribute that
                        // FetchProcedures wrote.
                        string parent = reader.GetString(parentOrdinal).Trim();
                        XmlElement procedure = xml.SelectSingleNode(string.Format("/database/procedure[@name={0}]",
                            Util.FixStringForXpathAttribute(parent))) as XmlElement;

                        // continue if parent not found, as we don't handle non-user procedures for this platform type
                        if (procedure == null)
                            continue;

                        XmlElement row = xml.CreateElement("param");

                        for (int i = 0; i < fieldCount; i++)
                        {
                            string name = reader.GetName(i);
                            Util.GetCell(row, name.ToLower(), reader, name);
                        }

                        procedure.AppendChild(row);
                        
                    }
                }
            }
        }

        /// <summary>
        /// Matches information_schema.routines to pg_proc by name and schema to add the aggregate,
        /// security-definer, strict, set-returning and volatility flags plus the comment. Each row
        /// becomes a procedure element with xtype FN under the root.
        /// </summary>
        private void FetchProcedures(OdbcConnection connection, XmlDocument xml)
        {
            string query = currentQuery = string.Format(@"
select distinct
	 t.routine_schema||'.'||t.routine_name as name
	,t.routine_type
	,t.type_udt_schema||'.'||t.type_udt_name as return_type
	,t.dtd_identifier	
	,t.routine_body	
	,t.routine_definition	
	,t.external_name	
	,t.external_language	
	,t.is_deterministic	
	,t.is_null_call	
	,t.security_type
    ,p.proisagg,p.prosecdef,p.proisstrict,p.proretset,p.provolatile
	,d.description as comment
from information_schema.routines t
join pg_proc p on p.proname = t.routine_name
join pg_namespace n on n.oid = p.pronamespace and n.nspname = t.routine_schema
left join pg_description d on d.objoid = p.oid
where 1=1 {0}
order by 1", omitSystemObjects ? @"and t.external_language not in ('INTERNAL', 'C') 
                                      and t.routine_schema not in ('information_schema', 'pg_catalog', 'pg_toast')" : "");
            // PostgreSQL 11 replaced pg_proc.proisagg with prokind.
            if (majorVersion >= 11) query = currentQuery = query.Replace("p.proisagg", "p.prokind = 'a' as proisagg");
            using (OdbcCommand command = new OdbcCommand(query, connection))
            {
                command.CommandTimeout = timeout;
                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;

                    while (reader.Read())
                    {
                        XmlElement row = xml.CreateElement("procedure");
                        row.SetAttribute("xtype", "FN");

                        for (int i = 0; i < fieldCount; i++)
                        {
                            string name = reader.GetName(i);
                            Util.GetCell(row, name.ToLower(), reader, name);
                        }

                        xml.DocumentElement.AppendChild(row);
                    }
                }
            }
        }

        /// <summary>
        /// The name attribute is schema.domain with both parts trimmed. FetchConstraints looks up
        /// /database/domain by that value.
        /// </summary>
        private void FetchDomains(OdbcConnection connection, XmlDocument xml)
        {
            string query = currentQuery = string.Format(@"
select 
	trim(t.domain_schema)||'.'||trim(t.domain_name) as name
	,t.* from information_schema.domains t
where 1=1 {0}
order by 1", omitSystemObjects ? "and t.domain_schema not in ('information_schema', 'pg_catalog', 'pg_toast', 'pg_temp_1')" : "");
            using (OdbcCommand command = new OdbcCommand(query, connection))
            {
                command.CommandTimeout = timeout;
                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;

                    while (reader.Read())
                    {
                        XmlElement row = xml.CreateElement("domain");
                        row.SetAttribute("xtype", "DOMAIN");

                        for (int i = 0; i < fieldCount; i++)
                        {
                            string name = reader.GetName(i);
                            Util.GetCell(row, name.ToLower(), reader, name);
                        }

                        xml.DocumentElement.AppendChild(row);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the defined types in pg_type whose linked relation is either absent or composite
        /// (relkind c), so table row types are left out. Each row becomes a userDefinedType whose
        /// shortname FetchCode later matches against CREATE TYPE text.
        /// </summary>
        private void FetchTypes(OdbcConnection connection, XmlDocument xml)
        {
            string query = currentQuery = string.Format(@"
select 
	trim(n.nspname)||'.'||trim(t.typname) as name
	, t.typname as shortname
	, t2.typname as basetype
	, n.nspname as schema
	, t.typlen as length
	, t.typnotnull
	, t.typdefault	
	, t3.typname as elementtype
	, c.relname as relationName
	, c.relkind 
from pg_type t
join pg_namespace n on n.oid = t.typnamespace
left join pg_type t2 on t2.oid=t.typbasetype
left join pg_type t3 on t3.oid=t.typelem
left join pg_class c on c.oid=t.typrelid
where t.typisdefined=true and (c.relkind is null or c.relkind='c') {0}
order by 1", omitSystemObjects ? "and n.nspname not in ('information_schema', 'pg_catalog', 'pg_toast', 'pg_temp_1')" : "");
            using (OdbcCommand command = new OdbcCommand(query, connection))
            {
                command.CommandTimeout = timeout;
                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;

                    while (reader.Read())
                    {
                        XmlElement row = xml.CreateElement("userDefinedType");
                        row.SetAttribute("xtype", "UDT");

                        for (int i = 0; i < fieldCount; i++)
                        {
                            string name = reader.GetName(i);
                            Util.GetCell(row, name.ToLower(), reader, name);
                        }

                        xml.DocumentElement.AppendChild(row);
                    }
                }

                // this platform does not really have attributesm, but composite type are roughly
                // equivalent to UDTs
                if (is82orHigher)
                {
                    // The same command is reused after its first reader closes. Each
                    // information_schema.attributes row is attached as an attribute element to the
                    // type whose schema.name equals parent.
                    command.CommandText = currentQuery = string.Format(@"
select 	
	trim(t.udt_schema)||'.'||trim(t.udt_name) as parent
	,t.attribute_name as name
	,t.* 
from information_schema.attributes t -- attributes of composite types
where 1=1 {0}", omitSystemObjects ? "and t.udt_schema not in ('information_schema', 'pg_catalog', 'pg_toast', 'pg_temp_1')" : "");
                    using (OdbcDataReader reader = command.ExecuteReader())
                    {
                        int fieldCount = reader.FieldCount;
                        int parentOrdinal = reader.GetOrdinal("parent");

                        while (reader.Read())
                        {
                            string parent = reader.GetString(parentOrdinal).Trim();
                            XmlNode type = xml.SelectSingleNode(string.Format("/database/userDefinedType[@name={0}]", Util.FixStringForXpathAttribute(parent)));
                            XmlElement typeElement = type as XmlElement;

                            // continue if parent not found, as this is most likely due to omitting system views
                            if (typeElement == null)
                                continue;
                            XmlElement row = xml.CreateElement("attribute");

                            for (int i = 0; i < fieldCount; i++)
                            {
                                string name = reader.GetName(i);
                                Util.GetCell(row, name.ToLower(), reader, name);
                            }

                            typeElement.AppendChild(row);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs SELECT * with LIMIT sampleRowsTable for every table element, views included, and
        /// stores each cell as a col element whose value attribute is capped at
        /// maxCharsForSampleRowCell characters.
        /// </summary>
        private void FetchSampleRows(OdbcConnection connection, XmlDocument xml)
        {
            string tableName = string.Empty;
            XmlNodeList tables = xml.SelectNodes("/database/table");

            using (OdbcCommand command = new OdbcCommand(null, connection))
            {
                for (int i = 0; i < tables.Count; i++)
                {
                    XmlElement table = (XmlElement)tables[i];

                    // add rows node for this table
                    XmlElement rowsElem = xml.CreateElement("rows");
                    tableName = table.GetAttribute("name");
                    // Schema and table are quoted with QuoteIdentifier, e.g. schema public, table
                    // Order Items and a limit of 5 give SELECT * FROM "public"."Order Items" LIMIT
                    // 5.
                    command.CommandText = currentQuery = string.Format("SELECT * FROM {0}.{1} LIMIT {2}",
                        QuoteIdentifier(table.GetAttribute("table_schema")), QuoteIdentifier(table.GetAttribute("table_name")), sampleRowsTable);

                    try
                    {
                        using (OdbcDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                XmlElement rowElem = xml.CreateElement("row");

                                for (int j = 0; j < reader.FieldCount; j++)
                                {
                                    XmlElement colElem = xml.CreateElement("col");
                                    string value = string.Empty;

                                    object o = reader.GetValue(j);

                                    if (o is byte[])
                                    {
                                        // is BLOB column (varbinary or binary)
                                        byte[] bytes = o as byte[];
                                        value = "0x";

                                        // Each byte becomes two hex digits, so at most half
                                        // the cell limit of bytes is shown, e.g. a limit of 100
                                        // shows 50 bytes.
                                        int len = bytes.Length > maxCharsForSampleRowCell / 2 ? maxCharsForSampleRowCell / 2 : bytes.Length;

                                        for (int k = 0; k < len; k++)
                                            value += bytes[k].ToString("X2");
                                    }
                                    else
                                    {
                                        // A DBNull cell turns into an empty string through
                                        // ToString.
                                        value = o.ToString();
                                    }

                                    // The cap also applies to hex text. With a limit of 100, a
                                    // 60-byte blob gives "0x" plus 100 hex digits, 102 characters
                                    // in all, which are cut back to 100.
                                    if (value.Length > maxCharsForSampleRowCell)
                                        value = value.Substring(0, maxCharsForSampleRowCell);

                                    colElem.SetAttribute("value", Util.ReplaceInvalidChars(value));
                                    rowElem.AppendChild(colElem);
                                }

                                rowsElem.AppendChild(rowElem);
                            }
                        }

                        // only add if query was successful
                        table.AppendChild(rowsElem);
                    }
                    catch (Exception ex)
                    {
                        // A failing table is only written to the console and gets no rows element,
                        // and the loop moves on to the next table.
                        Console.WriteLine("Failed to fetch sample rows for {0}. Error: {1}", tableName, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Works in three passes. Index rows from pg_index are attached to their table with a size
        /// in KB, the columns of each index relation are attached to the matching index, and the
        /// index sizes are summed per user table.
        /// </summary>
        private void FetchIndexes(OdbcConnection connection, XmlDocument xml)
        {
            string query = currentQuery = string.Format(@"
select 
    trim(n2.nspname)||'.'||trim(c2.relname) as name
    ,trim(n1.nspname)||'.'||trim(c1.relname) as parent
    ,c2.relpages as indexpages
    ,c2.reltuples as numrows
    ,i.* 
from pg_index i
join pg_class c1 on c1.oid = i.indrelid
join pg_namespace n1 on n1.oid = c1.relnamespace
join pg_class c2 on c2.oid = i.indexrelid
join pg_namespace n2 on n2.oid = c2.relnamespace
where 1=1 {0}
order by 1", omitSystemObjects ? "and n1.nspname not in ('information_schema', 'pg_catalog', 'pg_toast')" : "");
            using (OdbcCommand command = new OdbcCommand(query, connection))
            {
                command.CommandTimeout = timeout;
                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int parentOrdinal = reader.GetOrdinal("parent");
                    int indexPagesOrdinal = reader.GetOrdinal("indexpages");

                    while (reader.Read())
                    {
                        // Rows with a null parent are skipped. The table lookup uses the
                        // schema.table name that FetchTables wrote.
                        if (!reader.IsDBNull(parentOrdinal))
                        {
                            string parent = reader.GetString(parentOrdinal).Trim();
                            XmlNode table = xml.SelectSingleNode(string.Format("/database/table[@name={0}]", Util.FixStringForXpathAttribute(parent)));
                            XmlElement tableElement = table as XmlElement;

                            // continue if parent not found, as this is most likely due to omitting system tables and views
                            if (tableElement == null)
                                continue;

                            XmlElement indexElement = xml.CreateElement("index");

                            indexElement.SetAttribute("xtype", "INDEX");
                            // pages are 8kb each, so multiply by 8 to get the index size in KB
                            indexElement.SetAttribute("indexsizeKB", ((8192L * reader.GetInt32(indexPagesOrdinal)) / 1024).ToString());

                            for (int i = 0; i < fieldCount; i++)
                            {
                                string name = reader.GetName(i);
                                Util.GetCell(indexElement, name.ToLower(), reader, name);
                            }

                            tableElement.AppendChild(indexElement);
                        }
                    }
                }

                // Lists the attribute rows of each index relation (relkind i, with attnum above 0
                // to leave out system columns), ordered so that each index's columns are appended
                // in key order.
                command.CommandText = currentQuery = string.Format(@"
select 
     trim(n.nspname)||'.'||trim(c.relname) as index
    ,c.relkind
    ,n.nspname
    ,t.typname
    ,a.attname
    ,a.attnum 
from pg_class c
join pg_namespace n on n.oid = c.relnamespace
join pg_attribute a on a.attrelid = c.oid
join pg_type t on a.atttypid = t.oid
where relkind in ('i') and a.attnum > 0 {0}
order by c.relkind, c.relname, a.attnum;", omitSystemObjects ? "and n.nspname not in ('information_schema', 'pg_catalog', 'pg_toast')" : "");

                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int indexOrdinal = reader.GetOrdinal("index");

                    while (reader.Read())
                    {
                        string index = reader.GetString(indexOrdinal).Trim();
                        // The XPath reaches only indexes already attached to tables, so an index
                        // whose table was skipped gets no columns.
                        XmlNode col = xml.SelectSingleNode(string.Format("/database/table/index[@name={0}]", Util.FixStringForXpathAttribute(index)));
                        XmlElement column = col as XmlElement;

                        // continue if parent not found, as this is most likely due to omitting system views
                        if (column == null)
                            continue;

                        XmlElement row = xml.CreateElement("column");

                        for (int i = 0; i < fieldCount; i++)
                        {
                            string name = reader.GetName(i);
                            Util.GetCell(row, name.ToLower(), reader, name);
                        }

                        column.AppendChild(row);
                    }
                }
            }

            // add up index sizes at the table level (for totals)
            int size = 0;
            // e.g. indexes of 200 and 56 KB give the table an indexsizeKB of 256. A table with no
            // indexes gets an empty node list and so 0.
            XmlNodeList tables = xml.SelectNodes("/database/table[@xtype='U']");

            for (int i = 0; i < tables.Count; i++)
            {
                size = 0;

                XmlNodeList indexes = tables[i].SelectNodes("index/@indexsizeKB");

                // restrict to user tables, as index attribute does not exist for others
                if (indexes != null)
                {
                    for (int j = 0; j < indexes.Count; j++)
                        size += Convert.ToInt32(indexes[j].Value);

                    ((XmlElement)tables[i]).SetAttribute("indexsizeKB", size.ToString());
                }
            }
        }

        /// <summary>
        /// Reads every pg_constraint row with its table, referenced table and domain as
        /// schema-qualified names. It attaches each row to the owning table, or else to the domain,
        /// and expands conkey and confkey into column children.
        /// </summary>
        private void FetchConstraints(OdbcConnection connection, XmlDocument xml)
        {
            string query = currentQuery = string.Format(
                    @"
select 
	trim(n0.nspname)||'.'||trim(c.conname) as name
	,trim(n1.nspname)||'.'||trim(c1.relname) as parent
	,trim(n2.nspname)||'.'||trim(c2.relname) as refTable
	,trim(n3.nspname)||'.'||trim(c3.typname) as domain
	,c.contype 
	,c.condeferrable
	,c.condeferred
	,c.confupdtype
	,c.confdeltype
	,c.confmatchtype
	,c.consrc
	,array_to_string(c.conkey, ',')  as constrained_columns
	,array_to_string(c.confkey, ',') as referred_columns
from pg_constraint c
left join pg_namespace n0 on n0.oid = c.connamespace
left join pg_class c1 on c.conrelid = c1.oid
left join pg_namespace n1 on n1.oid = c1.relnamespace
left join pg_class c2 on c.confrelid = c2.oid
left join pg_namespace n2 on n2.oid = c2.relnamespace
left join pg_type c3 on c3.oid = c.contypid
left join pg_namespace n3 on n3.oid = c3.typnamespace
where 1=1 {0}",
                    omitSystemObjects ? "" : "");
            // PostgreSQL 12 dropped pg_constraint.consrc; pg_get_constraintdef gives its text.
            if (majorVersion >= 12) query = currentQuery = query.Replace("c.consrc", "pg_get_constraintdef(c.oid) as consrc");
            using (OdbcCommand command = new OdbcCommand(query, connection))
            {
                command.CommandTimeout = timeout;
                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int parentOrdinal = reader.GetOrdinal("parent");
                    int refTableOrdinal = reader.GetOrdinal("refTable");
                    int domainOrdinal = reader.GetOrdinal("domain");

                    int constrainedColOrd = reader.GetOrdinal("constrained_columns");
                    int referredColOrd = reader.GetOrdinal("referred_columns");

                    while (reader.Read())
                    {
                        XmlNode table = null;
                        string parent = null;

                        // table requires schema and name combined
                        if (!reader.IsDBNull(parentOrdinal))
                        {
                            parent = reader.GetString(parentOrdinal).Trim();
                            // A table-owned constraint is looked up by the schema.table name
                            // attribute. If the table element is not found, the domain is not
                            // tried.
                            table = xml.SelectSingleNode(string.Format("/database/table[@name={0}]", Util.FixStringForXpathAttribute(parent)));
                        }
                        // domain requires schema and name combined
                        else if (!reader.IsDBNull(domainOrdinal))
                        {
                            parent = reader.GetString(domainOrdinal).Trim();
                            table = xml.SelectSingleNode(string.Format("/database/domain[@name={0}]", Util.FixStringForXpathAttribute(parent)));
                        }

                        // A constraint with neither a table nor a domain, or whose owner is not in
                        // the XML, is skipped.
                        XmlElement tableElement = table as XmlElement;

                        // continue if parent not found, as this is most likely due to omitting system tables and views
                        if (tableElement == null)
                            continue;

                        XmlElement element = xml.CreateElement("constraint");

                        for (int i = 0; i < fieldCount; i++)
                        {
                            string name = reader.GetName(i);
                            Util.GetCell(element, name.ToLower(), reader, name);
                        }

                        // array_to_string joins the key arrays with commas, e.g. "1,3" and "2,4"
                        // give two column elements with ordinals 1 and 3 and refOrdinals 2 and 4.
                        if (!reader.IsDBNull(constrainedColOrd))
                        {
                            string[] cols = reader.GetString(constrainedColOrd).Split(',');
                            string[] refCols = null;

                            if (!reader.IsDBNull(referredColOrd))
                            {
                                refCols = reader.GetString(referredColOrd).Split(',');
                            }

                            string refTable = null;

                            if (!reader.IsDBNull(refTableOrdinal))
                            {
                                refTable = reader.GetString(refTableOrdinal);
                            }

                            for (int i = 0; i < cols.Length; i++)
                            {
                                XmlElement colElem = xml.CreateElement("column");
                                colElem.SetAttribute("ordinal", cols[i]);

                                // Foreign-key data is written only when there are at least as many
                                // referred ordinals as constrained ones. When confkey is null,
                                // only the ordinal is kept.
                                if (refCols != null && refCols.Length >= cols.Length)
                                {
                                    element.SetAttribute("isForeignKey", "1");
                                    colElem.SetAttribute("refOrdinal", refCols[i]);

                                    // we are assuming referenced tables are always user tables, no sys tables
                                    if (!string.IsNullOrEmpty(refTable))
                                    {
                                        element.SetAttribute("refTable", refTable);
                                        // Referenced column names come from the ordinal attribute
                                        // of the column elements, so they appear only if
                                        // FetchColumns loaded the referenced table. The
                                        // element-level refColumn and colName are set again for
                                        // each column, so they keep the last pair.
                                        XmlNode refCol = xml.SelectSingleNode(
                                            string.Format(
                                                "/database/table[@xtype='U' and @name={0}]/column[@ordinal={1}]/@name", 
                                                Util.FixStringForXpathAttribute(refTable), refCols[i]));
                                        if (refCol != null)
                                        {
                                            element.SetAttribute("refColumn", refCol.Value);
                                            colElem.SetAttribute("refColumn", refCol.Value);
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(parent))
                                    {
                                        // fetch column name from local ordinal
                                        XmlNode col = xml.SelectSingleNode(
                                            string.Format(
                                                "/database/table[@xtype='U' and @name={0}]/column[@ordinal={1}]/@name",
                                                Util.FixStringForXpathAttribute(parent), cols[i]));
                                        if (col != null)
                                        {
                                            element.SetAttribute("colName", col.Value);
                                            colElem.SetAttribute("colName", col.Value);
                                        }
                                    }
                                }

                                element.AppendChild(colElem);
                            }
                        }

                        tableElement.AppendChild(element);
                    }
                }
            }
        }

        /// <summary>
        /// Each column is given an ordinal from ordinal_position, which FetchConstraints uses to
        /// resolve names. Its comment comes from the pg_description row whose objsubid equals that
        /// position.
        /// </summary>
        private void FetchColumns(OdbcConnection connection, XmlDocument xml)
        {
            string query = currentQuery = string.Format(@"select 	
    t.column_name as name
	,t.table_schema||'.'||t.table_name as parent
    ,t.ordinal_position as ordinal
	,t.*
	,d.description as comment 
from information_schema.columns t
join pg_class c on c.relname = t.table_name
join pg_namespace n on n.oid = c.relnamespace and n.nspname = t.table_schema
left join pg_description d on d.objoid = c.oid and d.objsubid = t.ordinal_position
where 1=1 {0}", omitSystemObjects ? "and t.table_schema not in ('information_schema', 'pg_catalog', 'pg_toast')" : "");
            using (OdbcCommand command = new OdbcCommand(query, connection))
            {
                command.CommandTimeout = timeout;
                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int parentOrdinal = reader.GetOrdinal("parent");

                    while (reader.Read())
                    {
                        string parent = reader.GetString(parentOrdinal).Trim();
                        XmlNode table = xml.SelectSingleNode(string.Format("/database/table[@name={0}]", 
                            Util.FixStringForXpathAttribute(parent)));
                        XmlElement tableElement = table as XmlElement;

                        // continue if parent not found, as this is most likely due to omitting system views
                        if (tableElement == null)
                            continue;
                    
                        XmlElement row = xml.CreateElement("column");

                        for (int i = 0; i < fieldCount; i++)
                        {
                            string name = reader.GetName(i);
                            Util.GetCell(row, name.ToLower(), reader, name);
                        }

                        tableElement.AppendChild(row);
                    }
                }
            }
        }

        /// <summary>
        /// Joins pg_class for the row estimate and page count, adds the table comment (objsubid 0),
        /// and, through the left join, adds is_updatable and view_definition for views, which are
        /// null for base tables.
        /// </summary>
        private void FetchTables(OdbcConnection connection, XmlDocument xml)
        {
            string query = currentQuery = string.Format(@"select 	
    t.table_schema||'.'||t.table_name as name
	,t.*
    ,c.reltuples as rowcount
	,c.relpages as pages
	,d.description as comment
	,v.is_updatable
	,v.view_definition 
from information_schema.tables t
join pg_class c on c.relname = t.table_name
join pg_namespace n on n.oid = c.relnamespace and n.nspname = t.table_schema
left join pg_description d on d.objoid = c.oid and d.objsubid = 0
left join information_schema.views v on t.table_name = v.table_name and t.table_schema = v.table_schema
where 1=1 {0}
order by 1", omitSystemObjects ? "and t.table_schema not in ('information_schema', 'pg_catalog', 'pg_toast')" : "");
            using (OdbcCommand command = new OdbcCommand(query, connection))
            {
                command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int typeOrdinal = reader.GetOrdinal("table_type");
                    int pageOrdinal = reader.GetOrdinal("pages");

                    while (reader.Read())
                    {
                        XmlElement row = xml.CreateElement("table");
                        string type = reader.GetString(typeOrdinal);

                        // don't add anythiing if it's a view and not meant to be documented
                        if (type == "VIEW" && !Util.GetDetail(detail, DocumentDetail.View))
                            continue;

                        // only add tables if we should be documenting them
                        if (type == "BASE TABLE" && !Util.GetDetail(detail, DocumentDetail.Table))
                            continue;

                        // each table has a type, simplify these labels
                        row.SetAttribute("xtype", type == "BASE TABLE" ? "U" : type == "VIEW" ? "V" : "UNKNOWN");
                        // add key column as size attribute on the element (for Explorer)
                        // pages are 8kb each, so multiply by 8 to get the data size in KB
                        row.SetAttribute("datasizeKB", ((8192L * reader.GetInt32(pageOrdinal)) / 1024).ToString());

                        for (int i = 0; i < fieldCount; i++)
                        {
                            string name = reader.GetName(i);
                            Util.GetCell(row, name.ToLower(), reader, name);
                        }

                        xml.DocumentElement.AppendChild(row);
                    }
                }
            }
        }

        /// <summary>
        /// Reads settings from pg_settings, whose failures are ignored, and from SHOW ALL. It then
        /// parses the version, fetches the database name and user, and, when ServerProperty is
        /// requested, adds information_schema metadata.
        /// </summary>
        private void FetchProperties(OdbcConnection connection, XmlDocument xml)
        {
            ServerName = connection.DataSource;
            // ServerName comes from the ODBC DataSource and is later passed to pg_dump as the
            // host.
            xml.DocumentElement.SetAttribute("server", ServerName);
            xml.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());

            using (OdbcCommand command = new OdbcCommand("select * from pg_settings", connection))
            {
                command.CommandTimeout = timeout;

                // attempt to get summary server needs (ignore failures)
                try
                {
                    using (OdbcDataReader reader = command.ExecuteReader())
                    {
                        int fieldCount = reader.FieldCount;

                        while (reader.Read())
                        {
                            // first get the environment table
                            XmlElement environment = xml.CreateElement("serverOption");

                            for (int i = 0; i < fieldCount; i++)
                            {
                                string name = reader.GetName(i);
                                Util.GetCell(environment, name.ToLower(), reader, name);
                            }

                            environment.SetAttribute("source", "pg_settings");

                            xml.DocumentElement.AppendChild(environment);
                        }
                    }
                }
                catch { }

                // SHOW ALL is not guarded, so a failure here ends the whole run through GetXml.
                command.CommandText = currentQuery = @"SHOW ALL";

                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        XmlElement environment = xml.CreateElement("serverOption");

                        Util.GetCell(environment, "name", reader, "name");
                        Util.GetCell(environment, "setting", reader, "setting");
                        Util.GetCell(environment, "description", reader, "description");

                        environment.SetAttribute("source", "show all");

                        xml.DocumentElement.AppendChild(environment);
                    }
                }

                // The first server_version match is used, which is the pg_settings row when that
                // query worked, because those elements are appended first.
                XmlNode serverVersion = xml.SelectSingleNode("/database/serverOption[@name='server_version']/@setting");

                if (serverVersion != null)
                {
                    string ver = serverVersion.Value;

                    // e.g. "9.6.2" gives pos 1, and the loop stops at the second dot with end 3,
                    // so maj is "9" and min is "6". "10.4" gives 10 and 4.
                    int pos = ver.IndexOf('.');
                    int end = pos + 1;

                    while (end < ver.Length && char.IsDigit(ver[end]))
                        end++;

                    string maj = ver.Substring(0, pos);
                    string min = ver.Substring(pos + 1, end - pos - 1);
                    majorVersion = Convert.ToInt32(maj);
                    // No digits after the dot leave min empty, which is read as 0.
                    minorVersion = min.Length > 0 ? Convert.ToInt32(min) : 0;

                    if (majorVersion < 8)
                        throw new NotSupportedException("SqlSpec supports PostgreSQL 8.0 and above only.");

                    // e.g. 9.0 sets is82orHigher but not is91orHigher, and any 10.x sets both.
                    is91orHigher = majorVersion > 9 || ((majorVersion == 9) && (minorVersion >= 1));
                    is82orHigher = (majorVersion > 8) || ((majorVersion == 8) && (minorVersion >= 2));
                    xml.DocumentElement.SetAttribute("version", serverVersion.Value);
                    xml.DocumentElement.SetAttribute("short_version", serverVersion.Value);
                }

                command.CommandText = currentQuery = @"select version() as longversion, current_database() as databasename, current_user";

                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // These values feed the -U argument and the database argument of pg_dump
                        // in FetchCode.
                        DatabaseName = reader.GetString(reader.GetOrdinal("databasename"));
                        userName = reader.GetString(reader.GetOrdinal("current_user"));
                        xml.DocumentElement.SetAttribute("name", DatabaseName);
                        Util.GetCell(xml.DocumentElement, "version", reader, "longversion");
                    }
                }

                // The ServerProperty metadata runs on the same command. A failure here ends the
                // run, since FetchProperties has no catch in GetXmlImpl.
                if (Util.GetDetail(detail, DocumentDetail.ServerProperty))
                {
                    // get rest of environment
                    // PostgreSQL 11 dropped sql_packages and sql_languages.
                    if (majorVersion < 11) AddElementsToRoot(command, xml, "package", "select * from information_schema.sql_packages");
                    AddElementsToRoot(command, xml, "sizing", "select * from information_schema.sql_sizing");
                    AddElementsToRoot(command, xml, "implementation", "select * from information_schema.sql_implementation_info");
                    AddElementsToRoot(command, xml, "feature", "select * from information_schema.sql_features");
                    if (majorVersion < 11) AddElementsToRoot(command, xml, "language", "select * from information_schema.sql_languages");
                }
            }
        }

        /// <summary>
        /// Reuses the caller's command, so its timeout carries over. Each row becomes one element
        /// named by the argument, with every column copied under its lower-cased name.
        /// </summary>
        private void AddElementsToRoot(OdbcCommand command, XmlDocument xml, string element, string query)
        {
            command.CommandText = currentQuery = query;

            using (OdbcDataReader reader = command.ExecuteReader())
            {
                int fieldCount = reader.FieldCount;

                while (reader.Read())
                {
                    XmlElement elem = xml.CreateElement(element);

                    for (int i = 0; i < fieldCount; i++)
                    {
                        string name = reader.GetName(i);
                        Util.GetCell(elem, name.ToLower(), reader, name);
                    }

                    xml.DocumentElement.AppendChild(elem);
                }
            }
        }

        /// <summary>
        /// Splits connectionStrings by the delimiter and runs allObjectsQuery on each connection in
        /// turn, collecting the results into one list. A null or empty input returns an empty list,
        /// and a connection or query failure propagates after the command is disposed.
        /// </summary>
        internal static List<DatabaseObject> GetAllObjects(string connectionStrings, char delimiter)
        {
            List<DatabaseObject> dbObjs = new List<DatabaseObject>();
            
            if (!String.IsNullOrEmpty(connectionStrings))
            {
                foreach (string connectionString in connectionStrings.Split(delimiter))
                {
                    using (OdbcConnection connection = new OdbcConnection(connectionString))
                    {
                        OdbcCommand command = connection.CreateCommand();
                        try
                        {
                            connection.Open();

                            string serverName = connection.DataSource;
                            command.CommandText = allObjectsQuery;
                            using (IDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Columns are read by position: 0 is the database, 2 the xtype
                                    // and 1 the name. They are passed in that order, after the
                                    // platform and the connection's DataSource.
                                    dbObjs.Add(new DatabaseObject(Platform.PostgreSQL, serverName,
                                        reader.GetString(0), reader.GetString(2), reader.GetString(1)));
                                }
                            }
                        }
                        finally
                        {
                            if (command != null)
                                command.Dispose();
                        }
                    }
                }
            }
            return dbObjs;
        }
    }
}
