/*
 * Builds an XML description of one Oracle schema from the ALL_* data dictionary views over an OLE
 * DB or ODBC connection, and separately lists schema objects across one or more connections
 * through GetAllObjects. GetXml opens one connection and calls FetchProperties first, which fixes
 * the server version, server name and schema. It then runs each Fetch method that the detail flags
 * allow, most of them inside their own try/catch, so a failing step is logged and the rest still
 * run. All steps share one XmlDocument. The early steps append table, view, procedure, package,
 * type and sequence elements under the database root, named OWNER.NAME. Later steps find those
 * elements by XPath to attach columns, constraints, indexes, parameters, DDL and dependencies, so
 * the call order matters. Schema and object names are passed through Literal before string.Format
 * puts them into the query text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Text;
using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
    /// <summary>
    /// Oracle implementation of DocBase. Fields such as schema, connectionString, detail, timeout
    /// and currentQuery, and the exclusion and progress helpers, are inherited. This class fills
    /// ServerName, DatabaseName and schema while FetchProperties runs.
    /// </summary>
    class OracleDoc : DocBase
    {
        /// <summary>
        /// The OWNER.NAME format; for example, HR and EMP give HR.EMP. Nearly every element name
        /// attribute and nearly every XPath lookup in this class is built with it, so the code that
        /// creates elements and the code that looks them up must agree on this form.
        /// </summary>
        const string twoPartName = "{0}.{1}";
        const string threePartName = "{0}.{1}.{2}";

        /// <summary>
        /// user receives the session's current schema and hostName receives HOST_NAME from
        /// v$instance; both are set in FetchProperties.
        /// </summary>
        string user, hostName;

        /// <summary>
        /// Holds -1 until FetchProperties runs. After that it holds the detected major version, or
        /// 9 when the version can't be read. GetXml fetches materialized views only when this value
        /// is above 9.
        /// </summary>
        int serverVersion = -1;

        /// <summary>
        /// Forwards every setting to DocBase, inserting a fixed false between omitSystemObjects and
        /// whatsNewHours, so the base receives the arguments in a different order from this
        /// constructor's own list.
        /// </summary>
        public OracleDoc(string connectionString, int timeout, int sampleRowsTable, int sampleRowsView,
            int maxCharsForSampleRowCell, bool parseXmlComments, int whatsNewHours, bool omitSystemObjects, DocumentDetail detail,
            string sampleSortOrder, XmlDocument configXML)
            : base(connectionString, timeout, sampleRowsTable, sampleRowsView,
            maxCharsForSampleRowCell, parseXmlComments, omitSystemObjects, false, whatsNewHours, detail,
            sampleSortOrder, configXML)
        {
            // platform is later passed to Util.ShouldFetchDDL in GetXml to decide whether DDL is
            // fetched.
            platform = Platform.Oracle;
        }

        /// <summary>
        /// Lists the name and an xtype code for each object owned by {0}, mapping Oracle types to
        /// the short codes used elsewhere (TABLE to U, FUNCTION to FN, and so on) and keeping
        /// PACKAGE under its own name. Materialized views appear in all_objects as well, so the
        /// anti-join on ALL_MVIEWS removes them from the first select and the last union adds each
        /// one back once as MATERIALIZED_VIEW. Synonyms are matched on table_owner, so they are the
        /// synonyms that point into the schema. "order by 2,1" sorts by xtype, then by name.
        /// </summary>
        const string allObjectsQuery = @"
SELECT 
     ao.object_name AS name
    ,CASE ao.object_type 
        WHEN 'TABLE' THEN 'U'
        WHEN 'VIEW' THEN 'V'
        WHEN 'FUNCTION' THEN 'FN'
        WHEN 'PROCEDURE' THEN 'P'
        WHEN 'TYPE' THEN 'UDT'
        WHEN 'TRIGGER' THEN 'TR'
        ELSE object_type 
     END AS xtype
from all_objects ao
left join  ALL_MVIEWS am on ao.OBJECT_NAME=am.MVIEW_NAME and ao.OWNER=am.OWNER
WHERE ao.owner='{0}'
and am.MVIEW_NAME is null 
and ao.object_type IN ('TABLE','VIEW','FUNCTION','PROCEDURE','TYPE','PACKAGE','TRIGGER')

union all select synonym_name,'SN' from all_synonyms where table_owner='{0}'
union all select sequence_name,'SEQUENCE' from all_sequences where sequence_owner='{0}'
union all select mview_name, 'MATERIALIZED_VIEW' from ALL_MVIEWS where owner='{0}'

order by 2,1";

        /// <summary>
        /// Lists each subprogram of the packages owned by {0} as xtype P, with the package name in
        /// the third column. GetAllObjects joins the package and subprogram names as
        /// PACKAGE.SUBPROGRAM, the same form FetchProcedures gives package members.
        /// </summary>
        const string allPackagesQuery = @"
select ap.PROCEDURE_NAME as name,'P' as xtype, ao.OBJECT_NAME as PACKAGE_NAME
from all_procedures ap 
join all_objects ao on ao.OWNER=ap.OWNER and ao.OBJECT_NAME=ap.OBJECT_NAME
where 1=1
and ao.object_type='PACKAGE'
and ap.owner='{0}'
order by 2,1,3
";

        /// <summary>
        /// Returns one row per standalone procedure or function owned by {0}, and also one row per
        /// package subprogram when {1} is PACKAGE. NAME is OWNER.NAME for standalone code but
        /// PACKAGE.SUBPROGRAM for package members. For example, function GET_RATE owned by HR gives
        /// HR.GET_RATE, and HIRE inside package EMP_PKG gives EMP_PKG.HIRE. SHORTNAME is null on
        /// the row that describes a package as a whole, which FetchProcedures then skips.
        /// PACKAGE_NAME carries OWNER.PACKAGE for members and is null otherwise.
        /// </summary>
        const string procQuery = @"
select 
    case 
        when ao.OBJECT_TYPE='PACKAGE' then ao.OBJECT_NAME||'.'||ap.PROCEDURE_NAME
        else ap.OWNER||'.'||coalesce(ap.PROCEDURE_NAME,ap.OBJECT_NAME) 
    end as NAME
    ,case 
        when ao.OBJECT_TYPE='PACKAGE' then ap.PROCEDURE_NAME
        else coalesce(ap.PROCEDURE_NAME,ap.OBJECT_NAME) 
    end as SHORTNAME
    ,ap.*
    ,ao.OBJECT_TYPE
    ,ao.CREATED
    ,ao.LAST_DDL_TIME
    ,ao.TIMESTAMP
    ,ao.STATUS
    ,ao.TEMPORARY
    ,ao.GENERATED
    ,ao.SECONDARY
    ,case when ao.OBJECT_TYPE='PACKAGE' then ap.OWNER||'.'||ao.OBJECT_NAME else NULL end as PACKAGE_NAME
from all_procedures ap 
join ALL_OBJECTS ao on ao.OWNER=ap.OWNER and ao.OBJECT_NAME=ap.OBJECT_NAME
where 1=1
and ao.OBJECT_TYPE in ('PROCEDURE','FUNCTION','{1}')
and ap.owner='{0}'
order by case 
            when ao.OBJECT_TYPE='PACKAGE' then ao.OBJECT_NAME||'.'||ap.PROCEDURE_NAME
            else ap.OWNER||'.'||coalesce(ap.PROCEDURE_NAME,ap.OBJECT_NAME) 
        end
";

        /// <summary>
        /// Returns every ALL_MVIEWS column for owner {0}, plus the comment from ALL_MVIEW_COMMENTS.
        /// The left join keeps materialized views that have no comment row.
        /// </summary>
        const string materializedViewQuery = @"
select am.*, amc.COMMENTS  
from ALL_MVIEWS am
left join ALL_MVIEW_COMMENTS amc on am.OWNER=amc.OWNER and am.MVIEW_NAME=amc.MVIEW_NAME
where am.OWNER='{0}'";

        /// <summary>
        /// Finds the NAME values, built exactly as in procQuery, that occur more than once for the
        /// same object type in {0}. FetchProcedures uses the result to give those duplicates
        /// distinct names. Unlike procQuery, this query always includes PACKAGE, so names that have
        /// no element in the document simply match nothing.
        /// </summary>
        const string overloadedProcsQuery = @"
select 
    case 
        when ao.OBJECT_TYPE='PACKAGE' then ao.OBJECT_NAME||'.'||ap.PROCEDURE_NAME
        else ap.OWNER||'.'||coalesce(ap.PROCEDURE_NAME,ap.OBJECT_NAME) 
    end as NAME
    ,ao.OBJECT_TYPE
from all_procedures ap 
join ALL_OBJECTS ao on ao.OWNER=ap.OWNER and ao.OBJECT_NAME=ap.OBJECT_NAME and ao.OBJECT_TYPE in ('PACKAGE', 'PROCEDURE','FUNCTION')
where ap.owner='{0}'
group by 
	case 
	  when ao.OBJECT_TYPE='PACKAGE' then ao.OBJECT_NAME||'.'||ap.PROCEDURE_NAME
	  else ap.OWNER||'.'||coalesce(ap.PROCEDURE_NAME,ap.OBJECT_NAME) 
	end 
	,ao.OBJECT_TYPE
having count(*) > 1";

        /// <summary>
        /// Returns the columns of one table, view or materialized view {0}.{1}, with their
        /// comments. The left join keeps columns that have no comment.
        /// </summary>
        const string columnsQuery = @"
select o.*, c.comments 
from all_tab_cols o
left join all_col_comments c
on o.owner=c.owner and o.TABLE_NAME=c.TABLE_NAME and o.COLUMN_NAME=c.COLUMN_NAME
where o.owner='{0}' and o.TABLE_NAME='{1}'
";

        /// <summary>
        /// Starts from all_objects, so a table is listed even when all_tables has no row for it. In
        /// that case the all_tables columns, such as NUM_ROWS, come back null, and FetchTables then
        /// records a row count of 0.
        /// </summary>
        const string tablesQuery = @"
select distinct 
ao.OWNER, ao.OBJECT_NAME as TABLE_NAME, ao.CREATED, ao.LAST_DDL_TIME, 
ao.STATUS, ao.TEMPORARY, ao.GENERATED, ao.SECONDARY, at.*, atc.comments 
from all_objects ao 
left join all_tables at on ao.OBJECT_NAME=at.TABLE_NAME and ao.OWNER=at.OWNER
left join all_tab_comments atc on at.owner=atc.owner and at.table_name=atc.table_name
left join  ALL_MVIEWS am on ao.OBJECT_NAME=am.MVIEW_NAME and ao.OWNER=am.OWNER
where ao.object_type='TABLE' and ao.owner='{0}'
and am.MVIEW_NAME is null --don't fetch mviews here as they appear in all_objects as object_type=TABLE.  stupid oracle!
order by ao.OWNER, ao.OBJECT_NAME
";

        /// <summary>
        /// Returns the views of {0} with their comments. The left join yields a null TABLE_TYPE for
        /// a view that has no all_tab_comments row, and the null test keeps such views.
        /// </summary>
        const string viewsQuery = @"
select at.*, atc.comments from 
all_views at 
left join all_tab_comments atc
on at.owner=atc.owner and at.view_name=atc.table_name 
where at.owner='{0}' and (atc.TABLE_TYPE='VIEW' or atc.TABLE_TYPE is null)
order by at.owner, at.view_name
";
        /// <summary>
        /// Returns the DDL of one ordinary table {0}.{1} from dbms_metadata.get_ddl;
        /// index-organized and nested tables produce no row. Like every DDL query here, it returns
        /// the columns OWNER, PARENT, TYPE, a null CHILD and DDL, the shape that AddDdlToXml reads.
        /// </summary>
        const string ddlTables = @"
select OWNER, TABLE_NAME as PARENT, 'TABLE' as TYPE, NULL as CHILD, 
dbms_metadata.get_ddl('TABLE',table_name, owner) as DDL 
from all_tables where owner='{0}' and TABLE_NAME='{1}' and IOT_TYPE is null and NESTED='NO'";

        /// <summary>
        /// Returns the DDL of any object, given owner {0}, name {1} and all_objects type {2}. TYPE
        /// comes back as the all_objects type, which is the value AddDdlToXml switches on.
        /// </summary>
        const string ddlGeneric = @"
select OWNER, OBJECT_NAME as PARENT, OBJECT_TYPE as TYPE, NULL as CHILD, 
dbms_metadata.get_ddl('{2}','{1}','{0}') as DDL 
from all_objects where owner='{0}' and OBJECT_NAME='{1}' and object_type='{2}'";

        /// <summary>
        /// Reads from all_types rather than all_objects and reports TYPE as the literal TYPE, which
        /// matches the userDefinedType case in AddDdlToXml.
        /// </summary>
        const string ddlTypes = @"
select OWNER, TYPE_NAME as PARENT, 'TYPE' as TYPE, NULL as CHILD, 
dbms_metadata.get_ddl('TYPE','{1}','{0}') as DDL 
from all_types where owner='{0}' and type_name='{1}'";

        /// <summary>
        /// get_ddl takes MATERIALIZED_VIEW with an underscore, while the filter on all_objects uses
        /// MATERIALIZED VIEW with a space. TYPE therefore arrives in the spaced form, which is the
        /// one AddDdlToXml matches.
        /// </summary>
        const string ddlMaterializedViews = @"
select OWNER, OBJECT_NAME as PARENT, OBJECT_TYPE as TYPE, NULL as CHILD, 
dbms_metadata.get_ddl('MATERIALIZED_VIEW','{1}','{0}') as DDL 
from all_objects where owner='{0}' and object_type='MATERIALIZED VIEW' and object_name='{1}'";


        /// <summary>
        /// Same as ddlTables, but casts the get_ddl result from its CLOB type to varchar2(4000).
        /// FetchCode uses this variant, and the three below it, when the connection string names
        /// the MSDAORA provider.
        /// </summary>
        const string ddlTablesMSDAORA = @"
select OWNER, TABLE_NAME as PARENT, 'TABLE' as TYPE, NULL as CHILD, 
cast(dbms_metadata.get_ddl('TABLE',table_name, owner) as varchar2(4000)) as DDL 
from all_tables where owner='{0}' and TABLE_NAME='{1}' and IOT_TYPE is null and NESTED='NO'";

        const string ddlGenericMSDAORA = @"
select OWNER, OBJECT_NAME as PARENT, OBJECT_TYPE as TYPE, NULL as CHILD, 
cast(dbms_metadata.get_ddl('{2}','{1}','{0}') as varchar2(4000)) as DDL 
from all_objects where owner='{0}' and OBJECT_NAME='{1}' and object_type='{2}'";

        const string ddlTypesMSDAORA = @"
select OWNER, TYPE_NAME as PARENT, 'TYPE' as TYPE, NULL as CHILD, 
cast(dbms_metadata.get_ddl('TYPE','{1}','{0}') as varchar2(4000)) as DDL 
from all_types where owner='{0}' and type_name='{1}'";

        const string ddlMaterializedViewsMSDAORA = @"
select OWNER, OBJECT_NAME as PARENT, OBJECT_TYPE as TYPE, NULL as CHILD, 
cast(dbms_metadata.get_ddl('MATERIALIZED_VIEW','{1}','{0}') as varchar2(4000)) as DDL 
from all_objects where owner='{0}' and object_type='MATERIALIZED VIEW' and object_name='{1}'";

        /// <summary>
        /// A banner stored in place of source text. FetchPackages uses it when the first source
        /// line of a unit contains "wrapped", and AddDdlToXml uses it when the DDL holds a fixed
        /// repeated pattern. AppendPackageSource sets encrypted to true only when the text equals
        /// this banner exactly.
        /// </summary>
        const string wrappedSource = "******************************\r\n*** source code is wrapped ***\r\n******************************";

        /// <summary>
        /// Returns the synonyms owned by {0}, joined to the all_objects row of each synonym's
        /// target so the target's object type is available. Because the join is an inner join, a
        /// synonym whose target has no visible all_objects row is not returned.
        /// </summary>
        const string synonymsQuery = @"
SELECT DISTINCT s.*, ao.object_type
FROM all_synonyms s 
join all_objects ao ON s.table_owner=ao.owner 
AND s.table_name=ao.object_name
AND s.OWNER='{0}'";

        /// <summary>
        /// Lists every object of the listed types in owner {1}, with isnew set to True when the
        /// object was created or last changed less than {0} hours ago. sysdate minus a date gives
        /// days, so multiplying by 24 gives hours. With {0}=48, an object changed 1.5 days ago
        /// gives 36 and is True; one created and changed 3 days ago gives 72 and is False. Body
        /// types fold into their parent's code: TYPE BODY becomes UDT and PACKAGE BODY becomes
        /// PACKAGE.
        /// </summary>
        const string whatsNew = @"
select 
	   owner||'.'||object_name as name
	   ,case 
	   		 when object_type='TABLE' then 'U'
			 when object_type='TYPE' then 'UDT'
			 when object_type='TYPE BODY' then 'UDT'
			 when object_type='VIEW' then 'V'
			 when object_type='TRIGGER' then 'TR'
			 when object_type='PROCEDURE' then 'P'
			 when object_type='FUNCTION' then 'FN'
			 when object_type='SEQUENCE' then 'SEQUENCE'
			 when object_type='PACKAGE' then 'PACKAGE'
			 when object_type='PACKAGE BODY' then 'PACKAGE'
			 when object_type='SYNONYM' then 'SN'
			 when object_type='MATERIALIZED VIEW' then 'MATERIALIZED_VIEW' 
			 else 'UNKNOWN' 
		end as xtype
	   ,created as created
	   ,last_ddl_time as modified
	   ,case when (sysdate - created) * 24 < {0} then 'True'
             when (sysdate - last_ddl_time) * 24 < {0} then 'True'
             else 'False' 
		end as isnew
from all_objects 
where object_type in ('TYPE','TYPE BODY','TABLE','VIEW','TRIGGER','PROCEDURE','FUNCTION','SEQUENCE','PACKAGE','PACKAGE BODY','SYNONYM','MATERIALIZED VIEW') 
and owner='{1}'
order by object_type, owner||'.'||object_name
";
        const string policyFunctionDependencyQuery = @"
SELECT 
	ap.OBJECT_OWNER			
	,ap.OBJECT_NAME
	,ao.OBJECT_TYPE
	,ap.PF_OWNER AS FUNCTION_OWNER
	,ap.FUNCTION 
FROM all_policies ap
join all_objects ao ON ap.OBJECT_OWNER=ao.OWNER AND ap.OBJECT_NAME=ao.OBJECT_NAME
where ao.OBJECT_TYPE!='TABLE PARTITION'
";

        /// <summary>
        /// Returns -1 until GetXml has run FetchProperties.
        /// </summary>
        public int MajorVersion { get { return serverVersion; } }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL string literal; for
        /// example, O'BRIEN becomes O''BRIEN. Null stays null, and string.Format writes null as an
        /// empty string.
        /// </summary>
        static string Literal(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Matches on name prefix and suffix only, never on owner. BIN$X1 and MLOG$_EMP match, and
        /// MDRT_A1$ matches, but MDRT_A1 does not because it lacks the trailing $. Callers consult
        /// this only when omitSystemObjects is set.
        /// </summary>
        bool IsSystemObject(string name)
        {
            if ((name.StartsWith("MDRT_") && name.EndsWith("$"))
                || (name.StartsWith("MDNT_") && name.EndsWith("$"))
                || name.StartsWith("BIN$")
                || name.StartsWith("MLOG$_")
                || name.StartsWith("RUPD$_"))
                return true;
            return false;
        }

        /// <summary>
        /// Opens a connection for this instance's connectionString through the static OLE DB and
        /// ODBC fallback below.
        /// </summary>
        IDbConnection GetOpenConnection()
        {
            return GetOpenConnection(connectionString);
        }

        /// <summary>
        /// Tries an OLE DB connection first. If creating or opening it throws for any reason, it
        /// tries an ODBC connection with the same string. The caller owns the returned open
        /// connection and must dispose of it. When both attempts fail, a single
        /// ApplicationException carries both error messages and the connection string after
        /// Util.CleanConnectionString, so the caller can see why each provider failed.
        /// </summary>
        public static IDbConnection GetOpenConnection(string connstr)
        {
            try
            {
                IDbConnection conn = new System.Data.OleDb.OleDbConnection(connstr);
                conn.Open();
                return conn;
            }
            catch (Exception oleDbException)
            {
                try
                {
                    IDbConnection conn = new System.Data.Odbc.OdbcConnection(connstr);
                    conn.Open();
                    return conn;
                }
                catch (Exception odbcException)
                {
                    string msg = string.Format(@"
Failed to connect to Oracle using either OLEDB or ODBC using connection string:

{0}

OLEDB error was:

{1}

ODBC error was:

{2}", Util.CleanConnectionString(connstr), oleDbException.Message, odbcException.Message);

                    throw new ApplicationException(msg);
                }
            }
        }

        /// <summary>
        /// Runs the fetch steps in dependency order over one open connection, and the using block
        /// disposes of that connection on every exit path. Each wrapped step logs its exception and
        /// carries on. A failed step therefore leaves its part of the document missing, and later
        /// steps that look up its elements find nothing to attach to.
        /// </summary>
        public override XmlDocument GetXml()
        {
            XmlDocument doc = new XmlDocument();
            // Every Fetch method appends to this root element, and FetchProperties adds the
            // server, version, host and name attributes to it.
            doc.LoadXml("<database/>");

            using (IDbConnection connection = GetOpenConnection())
            {

                // Must run first, because it sets serverVersion, ServerName, schema and
                // DatabaseName, which the queries and exclusion checks below depend on. If it
                // throws part-way, the later steps run with whatever values it had already set.
                OnProgress("Fetching server properties");
                try { FetchProperties(connection, doc); }
                catch (Exception e) { this.LogException(e); }

                // Views use the same table element as tables, and FetchTables loads both kinds, so
                // either flag triggers the fetch.
                if (Util.GetDetail(detail, DocumentDetail.Table) || Util.GetDetail(detail, DocumentDetail.View))
                {
                    OnProgress("Fetching tables for {0}", schema);
                    try { FetchTables(connection, doc); }
                    catch (Exception e) { LogException(e); }
                }

                // Fetches materialized views only when the major version is above 9, such as 10 or
                // 11. They are never fetched for version 9, including the 9 assumed when the
                // version can't be read.
                if ((serverVersion > 9) && Util.GetDetail(detail, DocumentDetail.MaterializedView))
                {
                    OnProgress("Fetching materialized views for {0}", schema);
                    try { FetchMaterialzedViews(connection, doc); }
                    catch (Exception e) { LogException(e); }
                }

                // Fetches columns for every table element already in the document, so this step
                // must follow FetchTables and FetchMaterialzedViews. It runs if any of the three
                // kinds was requested.
                if (Util.GetDetail(detail, DocumentDetail.Table)
                    || Util.GetDetail(detail, DocumentDetail.View)
                    || ((serverVersion > 9) && Util.GetDetail(detail, DocumentDetail.MaterializedView)))
                {
                    OnProgress("Fetching columns for {0}", schema);
                    try { FetchColumns(connection, doc); }
                    catch (Exception e) { LogException(e); }
                }

                // Foreign keys are built from the constraint elements, so both flags share one
                // fetch. The constraints attach to the table elements created by FetchTables.
                if (Util.GetDetail(detail, DocumentDetail.Constraint) || Util.GetDetail(detail, DocumentDetail.ForeignKey))
                {
                    OnProgress("Fetching constraints for {0}", schema);
                    try { FetchConstraints(connection, doc); }
                    catch (Exception e) { LogException(e); }
                }

                if (Util.GetDetail(detail, DocumentDetail.Index))
                {
                    OnProgress("Fetching indexes for {0}", schema);
                    try { FetchIndexes(connection, doc); }
                    catch (Exception e) { LogException(e); }
                }

                if (Util.GetDetail(detail, DocumentDetail.UserDefinedType))
                {
                    OnProgress("Fetching types for {0}", schema);
                    try { FetchTypes(connection, doc); }
                    catch (Exception e) { LogException(e); }
                }

                // Parameters attach to procedure elements by their final names, including the ;n
                // overload suffix that FetchProcedures adds at its end, so FetchParameters must
                // run after FetchProcedures.
                if (Util.GetDetail(detail, DocumentDetail.Procedure) || Util.GetDetail(detail, DocumentDetail.Function))
                {
                    OnProgress("Fetching procedures for {0}", schema);
                    try { FetchProcedures(connection, doc); }
                    catch (Exception e) { LogException(e); }

                    OnProgress("Fetching parameters for {0}", schema);
                    try { FetchParameters(connection, doc); }
                    catch (Exception e) { LogException(e); }
                }

                if (Util.GetDetail(detail, DocumentDetail.Synonym))
                {
                    OnProgress("Fetching synonyms for {0}", schema);
                    try { FetchSynonyms(connection, doc); }
                    catch (Exception e) { LogException(e); }
                }

                // Triggers on tables or views attach to those elements, so this step comes after
                // FetchTables.
                if (Util.GetDetail(detail, DocumentDetail.Trigger))
                {
                    OnProgress("Fetching triggers for {0}", schema);
                    try { FetchTriggers(connection, doc); }
                    catch (Exception e) { LogException(e); }
                }

                if (Util.GetDetail(detail, DocumentDetail.Sequence))
                {
                    OnProgress("Fetching sequences for {0}", schema);
                    try { FetchSequences(connection, doc); }
                    catch (Exception e) { LogException(e); }
                }

                // Packages are fetched after procedures. FetchProcedures checks package exclusion
                // through Util.IsObjectExcluded rather than through package elements, so this
                // order doesn't affect it.
                if (Util.GetDetail(detail, DocumentDetail.Package))
                {
                    OnProgress("Fetching packages for {0}", schema);
                    try { FetchPackages(connection, doc); }
                    catch (Exception e) { LogException(e); }
                }

                // Policies look up procedure and table elements to record dependencies, so this
                // step comes after both.
                if (Util.GetDetail(detail, DocumentDetail.Policy))
                {
                    OnProgress("Fetching policies for {0}", schema);
                    try { FetchPolicies(connection, doc); }
                    catch (Exception e) { LogException(e); }
                }

                // DDL is fetched either when the detail level asks for it or when XML comments are
                // to be parsed. The parse step below runs after the fetch. FetchCode walks the
                // elements added above, so it runs after all the object fetches.
                if (parseXmlComments || Util.ShouldFetchDDL(detail, platform))
                {
                    OnProgress(new ProgressEventArgs("Fetching DDL", 65));
                    try { FetchCode(connection, doc); }
                    catch (Exception e) { LogException(e); }
                }

                if (parseXmlComments)
                {
                    OnProgress(new ProgressEventArgs("Parsing xml comments", 67));
                    DatabaseSpecGenerator.DoParseXmlComments(doc);
                }

                // The query template caps the rows per table with Oracle's rownum, and the command
                // comes from this same connection.
                if (sampleRowsTable > 0)
                {
                    OnProgress(new ProgressEventArgs("Fetching sample rows", 70));
                    try { FetchSampleRows(connection.CreateCommand(), doc, "select * from {1} where rownum <= {0}"); }
                    catch (Exception e) { LogException(e); }
                }

                // Runs only for a positive window. whatsNewHours is the hour threshold in the
                // whatsNew query.
                if (whatsNewHours > 0)
                {
                    try { FetchWhatsNew(connection, doc); }
                    catch (Exception e) { LogException(e); }
                }

                if (Util.GetDetail(detail, DocumentDetail.Permission))
                {
                    OnProgress("Fetching permissions");
                    try { FetchPermissions(connection, doc); }
                    catch (Exception e) { LogException(e); }
                }

                // Dependencies run late because FetchDependencies also adds index-to-table and
                // package-to-member links from the index, procedure and package elements created
                // above.
                if (Util.GetDetail(detail, DocumentDetail.Dependency))
                {
                    OnProgress(new ProgressEventArgs("Fetching dependencies", 75));
                    try { FetchDependencies(connection, doc); }
                    catch (Exception e) { LogException(e); }

                    // The regular-expression pass is nested under the Dependency flag, so setting
                    // ParseDdlForDependency on its own does nothing.
                    if (Util.GetDetail(detail, DocumentDetail.ParseDdlForDependency))
                    {
                        OnProgress(new ProgressEventArgs("Parsing DDL for dependencies", 75));
                        try { Util.FetchDependenciesUsingRegularExpressions(doc, null, Platform.Oracle); }
                        catch (Exception e) { LogException(e); }
                    }
                }
            }

            return doc;
        }

        /// <summary>
        /// Adds one policy element per row policy on objects owned by the schema, copying every
        /// column. It then records the policy as dependent on its policy function and on the
        /// protected object, when elements for those exist in the document.
        /// </summary>
        void FetchPolicies(IDbConnection connection, XmlDocument xml)
        {
            currentQuery = string.Format(@"select * from all_policies where OBJECT_OWNER='{0}' order by POLICY_NAME asc", Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int nameIndex = reader.GetOrdinal("POLICY_NAME");
                    int tableIndex = reader.GetOrdinal("OBJECT_NAME");
                    int ownerIndex = reader.GetOrdinal("OBJECT_OWNER");
                    int functionIndex = reader.GetOrdinal("FUNCTION");
                    int pkgOwnerIndex = reader.GetOrdinal("PF_OWNER");
                    int pkgIndex = reader.GetOrdinal("PACKAGE");
                    int fieldCount = reader.FieldCount;

                    while (reader.Read())
                    {
                        // The element is named by POLICY_NAME alone, without an owner, and the
                        // same bare name is used as the dependent object in both dependency
                        // records.
                        string name = reader.GetString(nameIndex);
                        XmlElement xmlPolicy = xml.CreateElement("policy");
                        xmlPolicy.SetAttribute("xtype", "POLICY");
                        xmlPolicy.SetAttribute("name", name);

                        for (int i = 0; i < fieldCount; i++)
                        {
                            string fieldName = reader.GetName(i);
                            Util.GetCell(xmlPolicy, fieldName.ToLower(), reader, fieldName);
                        }
                        xml.DocumentElement.AppendChild(xmlPolicy);

                        string pkgUsed = reader.IsDBNull(pkgIndex) ? null : reader.GetString(pkgIndex);

                        // Names the function PACKAGE.FUNCTION when the policy uses a package, and
                        // PF_OWNER.FUNCTION otherwise, matching how procQuery names package
                        // members and standalone code. For example, PF_OWNER HR, PACKAGE SEC_PKG
                        // and FUNCTION CHECK_ACCESS give SEC_PKG.CHECK_ACCESS; with no package,
                        // they give HR.CHECK_ACCESS.
                        string functionName = string.Format(twoPartName,
                            string.IsNullOrEmpty(pkgUsed) ? reader.GetString(pkgOwnerIndex) : pkgUsed,
                            reader.GetString(functionIndex));

                        string fullTableName = string.Format(twoPartName,
                            reader.GetString(ownerIndex),
                            reader.GetString(tableIndex));

                        // Records a dependency only when the function already has an element, so
                        // excluded or unfetched functions are skipped. The dependency's xtype is
                        // read from the element that was found.
                        XmlElement xmlProc = xml.SelectSingleNode("/database/procedure[@name=" + Util.FixStringForXpathAttribute(functionName) + "]") as XmlElement;
                        if (xmlProc != null)
                            AddDependency(xml, functionName, xmlProc.GetAttribute("xtype"), name, "POLICY");

                        // Any root element with this name qualifies, so the protected object can
                        // be a table, a view or another element type.
                        xmlProc = xml.SelectSingleNode("/database/*[@name=" + Util.FixStringForXpathAttribute(fullTableName) + "]") as XmlElement;
                        if (xmlProc != null)
                            AddDependency(xml, fullTableName, xmlProc.GetAttribute("xtype"), name, "POLICY");
                    }
                }
            }
        }

        /// <summary>
        /// Appends a recentChange element for every row of whatsNew, recent or not, and the copied
        /// isnew value tells the two apart. Each column is stored under its lowercased name.
        /// </summary>
        void FetchWhatsNew(IDbConnection connection, XmlDocument xml)
        {
            currentQuery = string.Format(whatsNew, whatsNewHours, Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    while (reader.Read())
                    {
                        XmlElement xmlWhat = xml.CreateElement("recentChange");

                        for (int i = 0; i < fieldCount; i++)
                        {
                            string field = reader.GetName(i);
                            Util.GetCell(xmlWhat, field.ToLower(), reader, field);
                        }

                        xml.DocumentElement.AppendChild(xmlWhat);
                    }
                }
            }
        }

        /// <summary>
        /// Builds materialized views in three passes. The first adds a table element per view,
        /// named OWNER.MVIEW with xtype MATERIALIZED_VIEW. The second runs one column query per
        /// view element. The third adds child elements from six ALL_MVIEW_* views. The second and
        /// third passes find the views through the document, so excluded views get no columns or
        /// children.
        /// </summary>
        void FetchMaterialzedViews(IDbConnection connection, XmlDocument xml)
        {
            currentQuery = string.Format(materializedViewQuery, Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int ownerIndex = reader.GetOrdinal("OWNER");
                    int nameIndex = reader.GetOrdinal("MVIEW_NAME");

                    while (reader.Read())
                    {
                        string name = string.Format(twoPartName, reader.GetString(ownerIndex), reader.GetString(nameIndex));

                        if (!IsObjectExcluded(name, "MATERIALIZED_VIEW", DatabaseName, ServerName))
                        {
                            // Uses the table element so that lookups by @name on tables also reach
                            // materialized views, while the xtype keeps them apart from U and V
                            // elements.
                            XmlElement xmlView = xml.CreateElement("table");
                            xmlView.SetAttribute("xtype", "MATERIALIZED_VIEW");
                            xmlView.SetAttribute("name", name);

                            for (int i = 0; i < fieldCount; i++)
                            {
                                string field = reader.GetName(i);
                                Util.GetCell(xmlView, field.ToLower(), reader, field);
                            }

                            xml.DocumentElement.AppendChild(xmlView);
                        }
                    }
                }
            }

            // Selects every materialized view element now in the document. Each element's owner
            // and mview_name attributes, copied from the ALL_MVIEWS columns above, drive one
            // columnsQuery.
            XmlNodeList nodes = xml.SelectNodes("/database/table[@xtype='MATERIALIZED_VIEW']");
            for (int i = 0; i < nodes.Count; i++)
            {
                XmlElement node = nodes[i] as XmlElement;

                if (node != null)
                {
                    string owner = node.GetAttribute("owner");
                    string mview_name = node.GetAttribute("mview_name");

                    // The owner comes from the element rather than from the schema field.
                    currentQuery = string.Format(columnsQuery, Literal(owner), Literal(mview_name));
                    using (IDbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = currentQuery; command.CommandTimeout = timeout;
                        using (IDataReader reader = command.ExecuteReader())
                        {
                            int fieldCount = reader.FieldCount;
                            while (reader.Read())
                            {
                                XmlElement xmlCol = xml.CreateElement("column");
                                // The name attribute is filled from COLUMN_NAME before the loop
                                // copies every column, including column_name itself.
                                Util.GetCell(xmlCol, "name", reader, "COLUMN_NAME");
                                for (int j = 0; j < fieldCount; j++)
                                {
                                    string field = reader.GetName(j);
                                    Util.GetCell(xmlCol, field.ToLower(), reader, field);
                                }
                                node.AppendChild(xmlCol);
                            }
                        }
                    }
                }
            }

            // Each call reads one dictionary view for the whole schema and places its rows under
            // the matching view. ALL_MVIEW_REFRESH_TIMES identifies the view by NAME rather than
            // MVIEW_NAME, so that call passes a different column.
            AddChildrenToMaterializedView("select * from ALL_MVIEW_AGGREGATES where OWNER='{0}'", "aggregate", "MVIEW_NAME", connection, xml);
            AddChildrenToMaterializedView("select * from ALL_MVIEW_ANALYSIS where OWNER='{0}'", "analysis", "MVIEW_NAME", connection, xml);
            AddChildrenToMaterializedView("select * from ALL_MVIEW_DETAIL_RELATIONS where OWNER='{0}'", "relation", "MVIEW_NAME", connection, xml);
            AddChildrenToMaterializedView("select * from ALL_MVIEW_JOINS where OWNER='{0}'", "join", "MVIEW_NAME", connection, xml);
            AddChildrenToMaterializedView("select * from ALL_MVIEW_KEYS where OWNER='{0}'", "key", "MVIEW_NAME", connection, xml);
            AddChildrenToMaterializedView("select * from ALL_MVIEW_REFRESH_TIMES where OWNER='{0}'", "refresh", "NAME", connection, xml);
        }

        /// <summary>
        /// Runs queryFormat with the schema in {0}. For each row it builds OWNER.VIEW from the
        /// OWNER column and mviewColumn, then appends a childNodeName element holding every column
        /// to the materialized view element of that name. Rows whose view has no element are
        /// dropped. Both OWNER and mviewColumn must exist in the result, or GetOrdinal throws
        /// before any row is read.
        /// </summary>
        void AddChildrenToMaterializedView(string queryFormat, string childNodeName, string mviewColumn, IDbConnection connection, XmlDocument xml)
        {
            string query = string.Format(queryFormat, Literal(schema));

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery = query; command.CommandTimeout = timeout;

                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int ownerIndex = reader.GetOrdinal("OWNER");
                    int viewIndex = reader.GetOrdinal(mviewColumn);
                    string xpathTemplate = "/database/table[@xtype='MATERIALIZED_VIEW' and @name={0}]";

                    while (reader.Read())
                    {
                        string name = string.Format(twoPartName, reader.GetString(ownerIndex), reader.GetString(viewIndex));
                        XmlNode viewNode = xml.SelectSingleNode(string.Format(xpathTemplate, Util.FixStringForXpathAttribute(name)));

                        if (viewNode != null)
                        {
                            XmlElement xmlview = xml.CreateElement(childNodeName);
                            for (int i = 0; i < fieldCount; i++)
                            {
                                string field = reader.GetName(i);
                                Util.GetCell(xmlview, field.ToLower(), reader, field);
                            }

                            viewNode.AppendChild(xmlview);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one package element per package owned by the schema. It then rebuilds each package
        /// spec and body from the ALL_SOURCE lines and attaches them as spec and body children.
        /// Packages with system names and excluded packages get no element, and because
        /// AppendPackageSource needs that element, their source is dropped too.
        /// </summary>
        void FetchPackages(IDbConnection connection, XmlDocument xml)
        {
            currentQuery = string.Format(@"select * from ALL_OBJECTS where OBJECT_TYPE='PACKAGE' and OWNER='{0}'", Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int ownerIndex = reader.GetOrdinal("OWNER");
                    int nameIndex = reader.GetOrdinal("OBJECT_NAME");

                    while (reader.Read())
                    {
                        string name = reader.GetString(nameIndex);
                        if (omitSystemObjects && IsSystemObject(name))
                            continue;

                        // Exclusion is checked against the qualified OWNER.PACKAGE name, the same
                        // name the element receives.
                        string fullName = string.Format(twoPartName, reader.GetString(ownerIndex), name);

                        if (!Util.IsObjectExcluded(fullName, "PACKAGE", DatabaseName, ServerName, Platform.Oracle, configXML))
                        {
                            XmlElement xmlPkg = xml.CreateElement("package");
                            xmlPkg.SetAttribute("xtype", "PACKAGE");
                            xmlPkg.SetAttribute("name", fullName);

                            for (int i = 0; i < fieldCount; i++)
                            {
                                string field = reader.GetName(i);
                                Util.GetCell(xmlPkg, field.ToLower(), reader, field);
                            }

                            xml.DocumentElement.AppendChild(xmlPkg);
                        }
                    }
                }
            }

            // State for grouping source lines: prevName and prevType identify the unit being
            // collected in sb, while packageName and type describe the current row.
            string prevName = null;
            string packageName = null;
            string prevType = null;
            string type = null;
            StringBuilder sb = new StringBuilder();

            //fetch packages

            currentQuery = string.Format(@"select * from ALL_SOURCE where TYPE in ('PACKAGE','PACKAGE BODY') and OWNER='{0}'
                                        order by TYPE, NAME, LINE asc", Literal(schema));
            // Ordering by TYPE, then NAME, then LINE keeps each unit's lines together and in
            // order, which the change detection below relies on. All specs come first, then all
            // bodies.
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int ownerIndex = reader.GetOrdinal("OWNER");
                    int nameIndex = reader.GetOrdinal("NAME");
                    int typeIndex = reader.GetOrdinal("TYPE");
                    int lineIndex = reader.GetOrdinal("TEXT");
                    bool encrypted = false;

                    while (reader.Read())
                    {
                        packageName = reader.GetString(nameIndex);
                        type = reader.GetString(typeIndex);

                        if (packageName != prevName || type != prevType)
                        {
                            // sb is empty before the first unit, so no flush happens on the first
                            // row.
                            if (sb.Length > 0)
                                AppendPackageSource(prevName, schema, prevType == "PACKAGE" ? "spec" : "body", sb.ToString(), xml);

                            // Only the first line of each unit is checked. If it contains
                            // "wrapped" in any case, the whole unit becomes the banner, and the
                            // else branch below skips the unit's remaining lines.
                            string val = reader.GetString(lineIndex);
                            encrypted = val.ToLower().Contains("wrapped");
                            sb = new StringBuilder(encrypted ? wrappedSource : val);

                            prevName = packageName;
                            prevType = type;
                        }
                        else if (!encrypted)
                        {
                            // Lines are appended without adding any separator between them.
                            sb.Append(reader.GetString(lineIndex));
                        }
                    }

                    // Flushes the last unit. After the loop, packageName and type still hold the
                    // last row's values, which belong to that unit. With no rows, sb stays empty
                    // and nothing is added.
                    if (sb.Length > 0)
                        AppendPackageSource(packageName, schema, type == "PACKAGE" ? "spec" : "body", sb.ToString(), xml);
                }
            }
        }

        /// <summary>
        /// Attaches source as a sourceName child (spec or body) of the package element OWNER.NAME,
        /// and does nothing when that element doesn't exist. Both callers pass the session schema
        /// as owner, so only packages under the schema this document describes are found.
        /// </summary>
        void AppendPackageSource(string name, string owner, string sourceName, string source, XmlDocument xml)
        {
            string fullName = string.Format(twoPartName, owner, name);
            XmlNode pkgNode = xml.SelectSingleNode("/database/package[@name=" + Util.FixStringForXpathAttribute(fullName) + "]");
            if (pkgNode != null)
            {
                XmlElement xmlBody = xml.CreateElement(sourceName);
                xmlBody.SetAttribute("encrypted", source == wrappedSource ? "true" : "false");
                // ReplaceInvalidChars runs after the encrypted check, so the banner comparison
                // sees the unmodified text.
                xmlBody.InnerText = Util.ReplaceInvalidChars(source);
                pkgNode.AppendChild(xmlBody);
            }
        }

        /// <summary>
        /// For each kind of element already in the document, runs one dbms_metadata.get_ddl query
        /// per object and lets AddDdlToXml attach the result as a code child. Tables, views,
        /// functions, procedures and triggers are checked against the exclusion rules again;
        /// indexes, sequences, types, synonyms and materialized views are taken as found. Each
        /// query passes the session schema as owner, together with the object's own dictionary name
        /// attribute, such as table_name, view_name or object_name, rather than the OWNER.NAME
        /// name.
        /// </summary>
        void FetchCode(IDbConnection connection, XmlDocument xml)
        {
            XmlNodeList nodes = null;
            // A connection string containing "msdaora" in any case switches every query to the
            // varchar2 cast variants.
            bool useDdlMsdaOra = connectionString.ToLower().IndexOf("msdaora") > -1;

            // Skips tables whose nested attribute is YES. That attribute comes from the all_tables
            // columns copied in FetchTables, and tables without it are kept.
            foreach (XmlElement node in xml.SelectNodes("/database/table[@xtype='U' and (@nested!='YES' or not(@nested))]"))
            {
                string fullName = node.GetAttribute("name");
                if (IsObjectExcluded(fullName, "U", DatabaseName, ServerName))
                    continue;

                currentQuery = string.Format(useDdlMsdaOra ? ddlTablesMSDAORA : ddlTables, Literal(schema), Literal(node.GetAttribute("table_name")));
                using (IDbCommand command = connection.CreateCommand())
                {
                    // TryAddDdlToXml logs errors per object, so one failing get_ddl call doesn't
                    // stop the remaining objects.
                    command.CommandText = currentQuery; TryAddDdlToXml(command, xml);
                }
            }

            foreach (XmlElement node in xml.SelectNodes("/database/table[@xtype='V']"))
            {
                string fullName = node.GetAttribute("name");
                if (IsObjectExcluded(fullName, "V", DatabaseName, ServerName))
                    continue;

                currentQuery = string.Format(useDdlMsdaOra ? ddlGenericMSDAORA : ddlGeneric, Literal(schema), Literal(node.GetAttribute("view_name")), "VIEW");
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = currentQuery; TryAddDdlToXml(command, xml);
                }
            }

            // Only FUNCTION rows receive xtype FN. Package members all carry P, so they reach the
            // procedure loop below instead.
            foreach (XmlElement node in xml.SelectNodes("/database/procedure[@xtype='FN']"))
            {
                string fullName = node.GetAttribute("name");
                if (IsObjectExcluded(fullName, "FN", DatabaseName, ServerName))
                    continue;

                currentQuery = string.Format(useDdlMsdaOra ? ddlGenericMSDAORA : ddlGeneric, Literal(schema), Literal(node.GetAttribute("object_name")), "FUNCTION");
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = currentQuery; TryAddDdlToXml(command, xml);
                }
            }

            foreach (XmlElement node in xml.SelectNodes("/database/procedure[@xtype='P']"))
            {
                string fullName = node.GetAttribute("name");
                if (IsObjectExcluded(fullName, "P", DatabaseName, ServerName))
                    continue;

                currentQuery = string.Format(useDdlMsdaOra ? ddlGenericMSDAORA : ddlGeneric, Literal(schema), Literal(node.GetAttribute("object_name")), "PROCEDURE");
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = currentQuery; TryAddDdlToXml(command, xml);
                }
            }

            // //trigger finds triggers both under their table or view element and at the root.
            foreach (XmlElement node in xml.SelectNodes("//trigger"))
            {
                string fullName = node.GetAttribute("name");
                if (IsObjectExcluded(fullName, "TR", DatabaseName, ServerName))
                    continue;

                currentQuery = string.Format(useDdlMsdaOra ? ddlGenericMSDAORA : ddlGeneric, Literal(schema), Literal(node.GetAttribute("trigger_name")), "TRIGGER");
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = currentQuery; TryAddDdlToXml(command, xml);
                }
            }

            // The selected nodes are index_name attributes, so Value holds the bare index name.
            nodes = xml.SelectNodes("/database/table/index/@index_name");
            for (int i = 0; i < nodes.Count; i++)
            {
                currentQuery = string.Format(useDdlMsdaOra ? ddlGenericMSDAORA : ddlGeneric, Literal(schema), Literal(nodes[i].Value), "INDEX");
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = currentQuery; TryAddDdlToXml(command, xml);
                }
            }

            nodes = xml.SelectNodes("/database/sequence/@sequence_name");
            for (int i = 0; i < nodes.Count; i++)
            {
                currentQuery = string.Format(useDdlMsdaOra ? ddlGenericMSDAORA : ddlGeneric, Literal(schema), Literal(nodes[i].Value), "SEQUENCE");
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = currentQuery; TryAddDdlToXml(command, xml);
                }
            }

            nodes = xml.SelectNodes("/database/userDefinedType/@type_name");
            for (int i = 0; i < nodes.Count; i++)
            {
                currentQuery = string.Format(useDdlMsdaOra ? ddlTypesMSDAORA : ddlTypes, Literal(schema), Literal(nodes[i].Value));
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = currentQuery; TryAddDdlToXml(command, xml);
                }
            }

            nodes = xml.SelectNodes("/database/synonym/@synonym_name");
            for (int i = 0; i < nodes.Count; i++)
            {
                currentQuery = string.Format(useDdlMsdaOra ? ddlGenericMSDAORA : ddlGeneric, Literal(schema), Literal(nodes[i].Value), "SYNONYM");
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = currentQuery; TryAddDdlToXml(command, xml);
                }
            }

            nodes = xml.SelectNodes("/database/table[@xtype='MATERIALIZED_VIEW']/@mview_name");
            for (int i = 0; i < nodes.Count; i++)
            {
                currentQuery = string.Format(useDdlMsdaOra ? ddlMaterializedViewsMSDAORA : ddlMaterializedViews, Literal(schema), Literal(nodes[i].Value));
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = currentQuery; TryAddDdlToXml(command, xml);
                }
            }
        }

        /// <summary>
        /// Wraps AddDdlToXml so a failing query is logged and FetchCode moves on to the next
        /// object.
        /// </summary>
        void TryAddDdlToXml(IDbCommand command, XmlDocument xml)
        {
            try { AddDdlToXml(command, xml); }
            catch (Exception e) { LogException(e); }
        }

        /// <summary>
        /// Reads rows shaped OWNER, PARENT, TYPE, CHILD, DDL, finds the element named OWNER.PARENT
        /// for the row's TYPE, and appends the DDL as a code child. A row is ignored when any field
        /// other than CHILD is null, when CHILD is not null, when TYPE has no case below, or when
        /// no matching element exists.
        /// </summary>
        void AddDdlToXml(IDbCommand command, XmlDocument xml)
        {
            using (IDataReader reader = command.ExecuteReader())
            {
                int ddlIndex = reader.GetOrdinal("DDL");
                int nameIndex = reader.GetOrdinal("PARENT");
                int typeIndex = reader.GetOrdinal("TYPE");
                int childIndex = reader.GetOrdinal("CHILD");
                int ownerIndex = reader.GetOrdinal("OWNER");

                while (reader.Read())
                {
                    XmlElement xmlNode = null;
                    string name = null;

                    // Every DDL query in this class selects NULL as CHILD, so for them the CHILD
                    // test passes and only the other four columns decide.
                    if (!reader.IsDBNull(ddlIndex) && !reader.IsDBNull(typeIndex) && !reader.IsDBNull(nameIndex) && reader.IsDBNull(childIndex) && !reader.IsDBNull(ownerIndex))
                    {
                        string type = reader.GetString(typeIndex);
                        string objectName = reader.GetString(nameIndex);
                        string owner = reader.GetString(ownerIndex);
                        name = string.Format(twoPartName, owner, objectName);
                        string xname = Util.FixStringForXpathAttribute(name);

                        switch (type)
                        {
                            // MATERIALIZED VIEW with a space is the all_objects spelling that the
                            // materialized view DDL queries return.
                            case "MATERIALIZED VIEW":
                                xmlNode = xml.SelectSingleNode("/database/table[@xtype='MATERIALIZED_VIEW' and @name=" + xname + "]") as XmlElement;
                                break;
                            case "TABLE":
                                xmlNode = xml.SelectSingleNode("/database/table[@xtype='U' and @name=" + xname + "]") as XmlElement;
                                break;
                            case "VIEW":
                                xmlNode = xml.SelectSingleNode("/database/table[@xtype='V' and @name=" + xname + "]") as XmlElement;
                                break;
                            // Indexes are searched under any table element, and triggers anywhere
                            // in the document, because both sit below other elements.
                            case "INDEX":
                                xmlNode = xml.SelectSingleNode("/database/table/index[@name=" + xname + "]") as XmlElement;
                                break;
                            case "TRIGGER":
                                xmlNode = xml.SelectSingleNode("//trigger[@name=" + xname + "]") as XmlElement;
                                break;
                            case "SYNONYM":
                                xmlNode = xml.SelectSingleNode(@"/database/synonym[@name=" + xname + "]") as XmlElement;
                                break;
                            case "PROCEDURE":
                            case "FUNCTION":
                                xmlNode = xml.SelectSingleNode(@"/database/procedure[@name=" + xname + "]") as XmlElement;
                                break;
                            case "TYPE":
                                xmlNode = xml.SelectSingleNode(@"/database/userDefinedType[@name=" + xname + "]") as XmlElement;
                                break;
                            case "SEQUENCE":
                                xmlNode = xml.SelectSingleNode(@"/database/sequence[@name=" + xname + "]") as XmlElement;
                                break;
                        }
                    }

                    if (xmlNode != null)
                    {
                        XmlElement xmlDDL = xml.CreateElement("code");

                        // Invalid XML characters are replaced before the pattern test, so the test
                        // sees the cleaned text.
                        string ddl = Util.ReplaceInvalidChars(reader.GetString(ddlIndex));

                        // DDL containing this repeated nine-line pattern is stored as the
                        // wrappedSource banner instead.
                        if (ddl.Contains("abcd\nabcd\nabcd\nabcd\nabcd\nabcd\nabcd\nabcd\nabcd"))
                            ddl = wrappedSource;

                        xmlDDL.InnerText = ddl;

                        xmlNode.AppendChild(xmlDDL);

                        OnProgress("Adding DDL for {0}", name);
                    }
                }
            }
        }

        /// <summary>
        /// Adds object grants as permission elements at the root, and column grants as
        /// columnPrivilege children of their table elements. Both are limited to objects in the
        /// schema.
        /// </summary>
        void FetchPermissions(IDbConnection connection, XmlDocument xml)
        {
            // FULLNAME is PROCNAME_OBJECT.GRANTED_NAME, built as ap.object_name followed by the
            // granted name, when all_procedures has a row whose PROCEDURE_NAME equals the granted
            // name; otherwise it is TABLE_SCHEMA.TABLE_NAME. For example, a grant on table EMP in
            // schema HR gives HR.EMP.
            currentQuery = string.Format(@"
            select atp.*
            ,case 
                when ap.object_name is not null then ap.object_name||'.'||atp.table_name 
                else atp.table_schema||'.'||atp.table_name end as FULLNAME
            from all_tab_privs atp 
            left join all_procedures ap on ap.PROCEDURE_NAME=atp.table_name and ap.owner=atp.table_schema
            where atp.table_schema='{0}'
", Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int tableIndex = reader.GetOrdinal("TABLE_NAME");
                    int schemaIndex = reader.GetOrdinal("TABLE_SCHEMA");

                    while (reader.Read())
                    {
                        XmlElement xmlPerm = xml.CreateElement("permission");
                        // Copies only these six columns, each under the attribute name given here.
                        Util.GetCell(xmlPerm, "object", reader, "FULLNAME");
                        Util.GetCell(xmlPerm, "grantor", reader, "GRANTOR");
                        Util.GetCell(xmlPerm, "grantee", reader, "GRANTEE");
                        Util.GetCell(xmlPerm, "privilege", reader, "PRIVILEGE");
                        Util.GetCell(xmlPerm, "isGrantable", reader, "GRANTABLE");
                        Util.GetCell(xmlPerm, "hierarchy", reader, "HIERARCHY");
                        xml.DocumentElement.AppendChild(xmlPerm);
                    }
                }
            }

            //column permissions
            currentQuery = string.Format(@"select * from all_col_privs where table_schema='{0}'", Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int tableIndex = reader.GetOrdinal("TABLE_NAME");
                    int schemaIndex = reader.GetOrdinal("TABLE_SCHEMA");

                    while (reader.Read())
                    {
                        string fullName = string.Format(twoPartName, reader.GetString(schemaIndex), reader.GetString(tableIndex));
                        // Column grants attach only to a table element, which also covers views
                        // and materialized views because all three use table. Grants on anything
                        // else are dropped.
                        XmlNode tableNode = xml.SelectSingleNode("/database/table[@name=" + Util.FixStringForXpathAttribute(fullName) + "]");
                        if (tableNode != null)
                        {
                            XmlElement xmlPerm = xml.CreateElement("columnPrivilege");
                            xmlPerm.SetAttribute("object", fullName);
                            Util.GetCell(xmlPerm, "grantor", reader, "GRANTOR");
                            Util.GetCell(xmlPerm, "grantee", reader, "GRANTEE");
                            Util.GetCell(xmlPerm, "columnName", reader, "COLUMN_NAME");
                            Util.GetCell(xmlPerm, "privilege", reader, "PRIVILEGE");
                            Util.GetCell(xmlPerm, "isGrantable", reader, "GRANTABLE");
                            tableNode.AppendChild(xmlPerm);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects dependencies in three passes: dictionary dependencies between objects of the
        /// schema, index-on-table links from the document, and package-to-member links for package
        /// subprograms. One running count covers all three passes and reports progress every 100
        /// additions; for example, the 100th, 200th and 300th additions each send a message.
        /// </summary>
        void FetchDependencies(IDbConnection connection, XmlDocument xml)
        {
            int cnt = 0;
            // Both sides must belong to the schema, so references to other owners' objects are not
            // recorded here. NON-EXISTENT rows are excluded on both sides.
            currentQuery = string.Format(@"
select * 
from all_dependencies a 
where owner='{0}' 
and REFERENCED_OWNER='{0}'
and TYPE!='NON-EXISTENT' 
and REFERENCED_TYPE!='NON-EXISTENT'", Literal(schema));

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int refTypeIndex = reader.GetOrdinal("REFERENCED_TYPE");
                    int thisTypeIndex = reader.GetOrdinal("TYPE");
                    int refOwnerIndex = reader.GetOrdinal("REFERENCED_OWNER");
                    int refNameIndex = reader.GetOrdinal("REFERENCED_NAME");
                    int thisOwnerIndex = reader.GetOrdinal("OWNER");
                    int thisNameIndex = reader.GetOrdinal("NAME");

                    while (reader.Read())
                    {
                        // Passes the referenced object first and the dependent object second, each
                        // as OWNER.NAME with a code from GetXtypeFromType. For example, view HR.V1
                        // that reads table HR.EMP gives HR.EMP with U, then HR.V1 with V.
                        Util.AddDependency(xml, Platform.Oracle, ServerName, reader.GetString(refOwnerIndex), string.Format(twoPartName, reader.GetString(refOwnerIndex), reader.GetString(refNameIndex)), GetXtypeFromType(reader.GetString(refTypeIndex)),
                            Platform.Oracle, ServerName, reader.GetString(thisOwnerIndex), string.Format(twoPartName, reader.GetString(thisOwnerIndex), reader.GetString(thisNameIndex)), GetXtypeFromType(reader.GetString(thisTypeIndex)));
                        cnt++;
                        if (cnt % 100 == 0)
                            OnProgress("Added {0} dependencies", cnt);
                    }
                }
            }

            // Records each index as dependent on its parent table element, reading the parent's
            // name and xtype from the parent's attributes.
            XmlNodeList nodes = xml.SelectNodes("/database/table/index");
            for (int i = 0; i < nodes.Count; i++)
            {
                AddDependency(xml, nodes[i].SelectSingleNode("../@name").Value, nodes[i].SelectSingleNode("../@xtype").Value, nodes[i].Attributes["name"].Value, "INDEX");
                cnt++;
                if (cnt % 100 == 0)
                    OnProgress("Added {0} dependencies", cnt);
            }

            //also for overloaded package procs, dependencies are created for the package and instead
            //of the overloaded proc.  We want dependencies to be saved against individual procs and not 
            //the package
            nodes = xml.SelectNodes("/database/procedure[@object_name]");
            // Considers only procedure elements that have an object_name attribute. The
            // OWNER.OBJECT_NAME lookup finds a package element for package members; for standalone
            // code, object_name is the code's own name and no package element is found. The XPath
            // test skips a link that a dependency element with these attributes already records.
            for (int i = 0; i < nodes.Count; i++)
            {
                string name = nodes[i].Attributes["name"].Value;
                string xtype = nodes[i].Attributes["xtype"].Value;
                string packageType = "PACKAGE";

                string owner = nodes[i].Attributes["owner"].Value;
                string objectName = nodes[i].Attributes["object_name"].Value;
                string pkgName = string.Format("{0}.{1}", owner, objectName);
                XmlNode package = xml.SelectSingleNode("/database/package[@name=" + Util.FixStringForXpathAttribute(pkgName) + "]");
                if (package != null)
                {
                    if (null == xml.SelectSingleNode("/database/dependency[@xtype="
                        + Util.FixStringForXpathAttribute(packageType) + " and @objName="
                        + Util.FixStringForXpathAttribute(pkgName) + " and @dependentObjectName="
                        + Util.FixStringForXpathAttribute(name) + " and @dependentObjectType="
                        + Util.FixStringForXpathAttribute(xtype) + "]"))
                    {
                        AddDependency(xml, pkgName, packageType, name, xtype);
                        cnt++;
                        if (cnt % 100 == 0)
                            OnProgress("Added {0} dependencies", cnt);
                    }
                }
            }
        }

        /// <summary>
        /// Maps an Oracle object type to the code used in element xtype attributes. Body types fold
        /// into their parent's code, and both Java kinds become JAVA_CLASS. Any other type keeps
        /// its name with spaces turned into underscores; for example, INDEX PARTITION becomes
        /// INDEX_PARTITION.
        /// </summary>
        internal static string GetXtypeFromType(string type)
        {
            switch (type)
            {
                case "TYPE":
                    return "UDT";
                case "TYPE BODY":
                    return "UDT";
                case "VIEW":
                    return "V";
                case "TABLE":
                    return "U";
                case "TRIGGER":
                    return "TR";
                case "PROCEDURE":
                    return "P";
                case "FUNCTION":
                    return "FN";
                case "SEQUENCE":
                    return "SEQUENCE";
                case "SYNONYM":
                    return "SN";
                case "PACKAGE":
                    return "PACKAGE";
                case "PACKAGE BODY":
                    return "PACKAGE";
                case "JAVA SOURCE":
                    return "JAVA_CLASS";
                case "JAVA CLASS":
                    return "JAVA_CLASS";
                case "MATERIALIZED VIEW":
                    return "MATERIALIZED_VIEW";
                default:
                    return type.Replace(" ", "_");
            }
        }

        /// <summary>
        /// Adds triggers, then the columns named in their definitions. A trigger on a table or view
        /// that has an element in the document becomes that element's child. Other triggers,
        /// including those on other base object types or on tables with no element, go under the
        /// root.
        /// </summary>
        void FetchTriggers(IDbConnection connection, XmlDocument xml)
        {
            currentQuery = string.Format(@"select * from all_triggers where owner='{0}' order by TRIGGER_NAME", Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int nameIndex = reader.GetOrdinal("TRIGGER_NAME");
                    int ownerIndex = reader.GetOrdinal("OWNER");
                    int typeIndex = reader.GetOrdinal("BASE_OBJECT_TYPE");
                    int tableIndex = reader.GetOrdinal("TABLE_NAME");

                    while (reader.Read())
                    {
                        string name = reader.GetString(nameIndex);
                        if (omitSystemObjects && IsSystemObject(name))
                            continue;

                        string owner = reader.GetString(ownerIndex);
                        string type = reader.GetString(typeIndex);
                        XmlElement xmlTable = null;
                        // The xtype test picks the right element when a table and a view share a
                        // name. For example, HR.EMP with BASE_OBJECT_TYPE VIEW matches only the V
                        // element.
                        if (type == "TABLE" || type == "VIEW")
                        {
                            string tableName = reader.GetString(tableIndex);
                            string otype = type == "TABLE" ? "U" : "V";
                            xmlTable = xml.SelectSingleNode("/database/table[@name=" + Util.FixStringForXpathAttribute(string.Format(twoPartName, owner, tableName)) + " and @xtype='" + otype + "']") as XmlElement;
                        }

                        string fullName = string.Format(twoPartName, owner, name);
                        // Exclusion is checked after the table lookup but before anything is
                        // added, so an excluded trigger produces no element.
                        if (IsObjectExcluded(fullName, "TR", DatabaseName, ServerName))
                            continue;

                        XmlElement xmlTrigger = xml.CreateElement("trigger");
                        xmlTrigger.SetAttribute("name", fullName);
                        for (int i = 0; i < fieldCount; i++)
                        {
                            string field = reader.GetName(i);
                            Util.GetCell(xmlTrigger, field.ToLower(), reader, field);
                        }

                        if (xmlTable != null)
                            xmlTable.AppendChild(xmlTrigger);
                        else
                            xml.DocumentElement.AppendChild(xmlTrigger);
                    }
                }
            }

            // Trigger columns are looked up only below table elements, so triggers placed at the
            // root get no column children.
            currentQuery = string.Format(@"select * from all_trigger_cols where trigger_owner='{0}'", Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int triggerIndex = reader.GetOrdinal("TRIGGER_NAME");
                    int ownerIndex = reader.GetOrdinal("TRIGGER_OWNER");
                    int tableIndex = reader.GetOrdinal("TABLE_NAME");

                    while (reader.Read())
                    {
                        string tableName = reader.GetString(tableIndex);
                        string owner = reader.GetString(ownerIndex);
                        string name = reader.GetString(triggerIndex);

                        // The table is qualified with the trigger owner, so the lookup takes the
                        // form TRIGGER_OWNER.TABLE/TRIGGER_OWNER.TRIGGER.
                        XmlElement xmlTrigger = xml.SelectSingleNode("/database/table[@name=" + Util.FixStringForXpathAttribute(string.Format(twoPartName, owner, tableName)) + "]/trigger[@name=" + Util.FixStringForXpathAttribute(string.Format(twoPartName, owner, name)) + "]") as XmlElement;
                        if (xmlTrigger != null)
                        {
                            XmlElement xmlCol = xml.CreateElement("column");
                            Util.GetCell(xmlCol, "name", reader, "COLUMN_NAME");
                            for (int i = 0; i < fieldCount; i++)
                            {
                                string field = reader.GetName(i);
                                Util.GetCell(xmlCol, field.ToLower(), reader, field);
                            }
                            xmlTrigger.AppendChild(xmlCol);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a sequence element per sequence owned by the schema, named OWNER.SEQUENCE with
        /// every column copied. Sequences with system names and excluded sequences are skipped.
        /// </summary>
        void FetchSequences(IDbConnection connection, XmlDocument xml)
        {
            string commandString = string.Format(@"select * from all_sequences a where sequence_owner='{0}' order by SEQUENCE_OWNER, SEQUENCE_NAME", Literal(schema));

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery = commandString; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int nameIndex = reader.GetOrdinal("SEQUENCE_NAME");
                    int idxIndex = reader.GetOrdinal("SEQUENCE_OWNER");

                    while (reader.Read())
                    {
                        XmlElement xmlSequence = xml.CreateElement("sequence");
                        xmlSequence.SetAttribute("xtype", "SEQUENCE");
                        string name = reader.GetString(nameIndex);
                        if (omitSystemObjects && IsSystemObject(name))
                            continue;

                        string owner = reader.GetString(idxIndex);

                        if (!IsObjectExcluded(string.Format(twoPartName, owner, name), "SEQUENCE", DatabaseName, ServerName))
                        {
                            xmlSequence.SetAttribute("name", string.Format(twoPartName, owner, name));
                            for (int i = 0; i < fieldCount; i++)
                            {
                                string field = reader.GetName(i);
                                Util.GetCell(xmlSequence, field.ToLower(), reader, field);
                            }

                            xml.DocumentElement.AppendChild(xmlSequence);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a synonym element per synonym owned by the schema, with basetype set from its
        /// target's object type. It also records the synonym as dependent on its target, named
        /// TABLE_OWNER.TABLE_NAME; this code doesn't first check whether the target has an element
        /// in the document.
        /// </summary>
        void FetchSynonyms(IDbConnection connection, XmlDocument xml)
        {
            currentQuery = string.Format(synonymsQuery, Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int synIndex = reader.GetOrdinal("SYNONYM_NAME");
                    int ownerIndex = reader.GetOrdinal("OWNER");
                    int typeIndex = reader.GetOrdinal("OBJECT_TYPE");
                    int refOwner = reader.GetOrdinal("TABLE_OWNER");
                    int refName = reader.GetOrdinal("TABLE_NAME");

                    while (reader.Read())
                    {
                        string name = reader.GetString(synIndex);
                        if (omitSystemObjects && IsSystemObject(name))
                            continue;

                        string owner = reader.GetString(ownerIndex);

                        if (!IsObjectExcluded(string.Format(twoPartName, owner, name), "SN", DatabaseName, ServerName))
                        {
                            XmlElement xmlSyn = xml.CreateElement("synonym");
                            xmlSyn.SetAttribute("name", string.Format(twoPartName, owner, name));
                            xmlSyn.SetAttribute("xtype", "SN");
                            // GetXtypeFromType turns the target's type into a code. For example, a
                            // synonym for a PACKAGE gets basetype PACKAGE, and one for a TABLE
                            // gets U.
                            xmlSyn.SetAttribute("basetype", GetXtypeFromType(reader.GetString(typeIndex)));

                            for (int i = 0; i < fieldCount; i++)
                            {
                                string field = reader.GetName(i);
                                Util.GetCell(xmlSyn, field.ToLower(), reader, field);
                            }

                            xml.DocumentElement.AppendChild(xmlSyn);

                            Util.AddDependency(xml, Platform.Oracle, ServerName, reader.GetString(refOwner), string.Format(twoPartName, reader.GetString(refOwner), reader.GetString(refName)), GetXtypeFromType(reader.GetString(typeIndex)),
                                Platform.Oracle, ServerName, owner, string.Format(twoPartName, owner, name), "SN");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads every argument row for the schema and appends it as a param child of the procedure
        /// element it belongs to, found by the same naming rules FetchProcedures uses. Arguments of
        /// code that has no element in the document are dropped. A progress message is sent
        /// whenever the object name changes between consecutive matched rows, in the order the
        /// query returns them.
        /// </summary>
        void FetchParameters(IDbConnection connection, XmlDocument xml)
        {
            string commandString = string.Format(@"select ao.object_type, aa.* from all_arguments aa
                                           join all_objects ao 
                                           on ao.object_id=aa.object_id and ao.owner=aa.owner
                                           where aa.owner='{0}'", Literal(schema));

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery = commandString; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int objectNameIndex = reader.GetOrdinal("OBJECT_NAME");
                    int ownerIndex = reader.GetOrdinal("OWNER");
                    int pkgNameIndex = reader.GetOrdinal("PACKAGE_NAME");
                    int typeIndex = reader.GetOrdinal("OBJECT_TYPE");
                    int overloadIndex = reader.GetOrdinal("OVERLOAD");
                    string prevName = null;

                    while (reader.Read())
                    {
                        string objectName = reader.GetString(objectNameIndex);
                        string owner = reader.GetString(ownerIndex);
                        string objectType = reader.GetString(typeIndex);
                        // OVERLOAD is null for subprograms that aren't overloaded. When present,
                        // it is appended after a semicolon, matching the ;n names set at the end
                        // of FetchProcedures.
                        string overload = reader.IsDBNull(overloadIndex) ? null : reader.GetString(overloadIndex);
                        XmlElement xmlProc = null;

                        // Arguments of type methods are matched on the bare object name together
                        // with an object_name attribute equal to the row's PACKAGE_NAME.
                        if (objectType == "TYPE")
                        {
                            string typeName = reader.GetString(objectNameIndex);
                            string typepkgName = reader.GetString(pkgNameIndex);
                            xmlProc = xml.SelectSingleNode("/database/procedure[@name=" + Util.FixStringForXpathAttribute(typeName)
                                + " and @object_name=" + Util.FixStringForXpathAttribute(typepkgName) + "]") as XmlElement;
                        }
                        else if (objectType == "PACKAGE")
                        {
                            // Package members are looked up as PACKAGE.SUBPROGRAM. For example,
                            // PACKAGE_NAME EMP_PKG, OBJECT_NAME HIRE and OVERLOAD 2 give
                            // EMP_PKG.HIRE;2.
                            string pkgName = string.Format(twoPartName, reader.GetString(pkgNameIndex), reader.GetString(objectNameIndex));
                            if (!string.IsNullOrEmpty(overload))
                                pkgName += ";" + overload; //overload is part of the procedure name
                            xmlProc = xml.SelectSingleNode("/database/procedure[@name=" + Util.FixStringForXpathAttribute(pkgName) + "]") as XmlElement;
                        }
                        else if ((objectType == "FUNCTION") || ((objectType == "PROCEDURE")))
                        {
                            // Standalone code is looked up as OWNER.NAME, for example HR.GET_RATE,
                            // with the overload suffix when there is one.
                            string funcName = string.Format(twoPartName, owner, reader.GetString(objectNameIndex));
                            if (!string.IsNullOrEmpty(overload))
                                funcName += ";" + overload; //overload is part of the procedure name
                            xmlProc = xml.SelectSingleNode("/database/procedure[@name=" + Util.FixStringForXpathAttribute(funcName) + "]") as XmlElement;
                        }

                        if (xmlProc != null)
                        {
                            XmlElement xmlParam = xml.CreateElement("param");
                            for (int i = 0; i < fieldCount; i++)
                            {
                                string field = reader.GetName(i);
                                Util.GetCell(xmlParam, field.ToLower(), reader, field);
                            }
                            xmlProc.AppendChild(xmlParam);
                            if (prevName != objectName)
                                OnProgress("adding params for {0}.{1}", owner, objectName);
                            prevName = objectName;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds a procedure element for each procQuery row that passes the detail flags, the
        /// system-name check and the exclusion rules. It then renames overloaded procedures so that
        /// each one has a unique name.
        /// </summary>
        void FetchProcedures(IDbConnection connection, XmlDocument xml)
        {
            // With the Package flag off, IMPOSSIBLE_TYPE takes the place of PACKAGE in the IN
            // list, so package rows don't match and only standalone procedures and functions are
            // returned.
            currentQuery = string.Format(procQuery, Literal(schema), Util.GetDetail(detail, DocumentDetail.Package) ? "PACKAGE" : "IMPOSSIBLE_TYPE");
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int nameIndex = reader.GetOrdinal("NAME");
                    int shortNameIndex = reader.GetOrdinal("SHORTNAME");
                    int objIndex = reader.GetOrdinal("OBJECT_TYPE");
                    int pkgNameIndex = reader.GetOrdinal("PACKAGE_NAME");

                    while (reader.Read())
                    {
                        //get out some procedures in oracle (like oracle_odciindexstart) have a blank name
                        //they are definitley not valid procedures and should be skipped.
                        if (reader.IsDBNull(shortNameIndex) || string.IsNullOrEmpty(reader.GetString(shortNameIndex).Trim()))
                            continue;

                        string objType = reader.GetString(objIndex);

                        // Procedures and functions are filtered here rather than in SQL, so one
                        // query serves both flags. Package members pass both tests because their
                        // OBJECT_TYPE is PACKAGE.
                        if (!Util.GetDetail(detail, DocumentDetail.Procedure) && (objType == "PROCEDURE"))
                            continue;

                        if (!Util.GetDetail(detail, DocumentDetail.Function) && (objType == "FUNCTION"))
                            continue;

                        string name = reader.GetString(nameIndex);

                        if (omitSystemObjects && IsSystemObject(name))
                            continue;

                        // Package members are skipped when their package, named OWNER.PACKAGE in
                        // PACKAGE_NAME, is excluded.
                        if (objType == "PACKAGE")
                        {
                            string pkg = reader.GetString(pkgNameIndex);
                            if (Util.IsObjectExcluded(pkg, "PACKAGE", DatabaseName, ServerName, Platform.Oracle, configXML))
                                continue;
                        }

                        // Package members become P, whether they are procedures or functions.
                        string xtype = objType == "PROCEDURE" ? "P" : objType == "FUNCTION" ? "FN" : "P";
                        if (IsObjectExcluded(name, xtype, DatabaseName, ServerName))
                            continue;

                        XmlElement xmlProc = xml.CreateElement("procedure");
                        xmlProc.SetAttribute("name", name);
                        xmlProc.SetAttribute("xtype", xtype);

                        for (int i = 0; i < fieldCount; i++)
                        {
                            string field = reader.GetName(i);
                            Util.GetCell(xmlProc, field.ToLower(), reader, field);
                        }
                        xml.DocumentElement.AppendChild(xmlProc);
                    }
                }
            }

            // Runs after every procedure element exists, so each overload group is renumbered as a
            // whole. A group is matched on the unsuffixed name and on the object_type attribute
            // copied by the first query.
            currentQuery = string.Format(overloadedProcsQuery, Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;

                using (IDataReader reader = command.ExecuteReader())
                {
                    int nameIndex = reader.GetOrdinal("NAME");
                    int typeIndex = reader.GetOrdinal("OBJECT_TYPE");

                    while (reader.Read())
                    {
                        string name = reader.GetString(nameIndex);
                        string type = reader.GetString(typeIndex);
                        XmlNodeList nodes = xml.SelectNodes("/database/procedure[@name=" + Util.FixStringForXpathAttribute(name) + " and @object_type=" + Util.FixStringForXpathAttribute(type) + "]");
                        // Overloads take the OVERLOAD value from all_procedures, falling back to
                        // 1..n in document order, and ";n" is appended to the name.
                        // FetchParameters looks procedures up by "name;OVERLOAD", so this
                        // numbering has to line up with the OVERLOAD value in all_arguments.
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            string ovl = ((XmlElement)nodes[i]).GetAttribute("overload");
                            if (string.IsNullOrEmpty(ovl))
                                ovl = (i + 1).ToString();
                            ((XmlElement)nodes[i]).SetAttribute("overload", ovl);
                            ((XmlElement)nodes[i]).SetAttribute("name", string.Format("{0};{1}", name, ovl));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds userDefinedType elements for the schema's types, then attribute and method children
        /// from ALL_TYPE_ATTRS and ALL_TYPE_METHODS. The children are matched on the type_name and
        /// owner attributes copied from all_types, with owner compared to the schema.
        /// </summary>
        void FetchTypes(IDbConnection connection, XmlDocument xml)
        {
            currentQuery = string.Format(@"select * from all_types where owner='{0}' order by OWNER, TYPE_NAME", Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int nameIndex = reader.GetOrdinal("TYPE_NAME");
                    int idxIndex = reader.GetOrdinal("OWNER");

                    while (reader.Read())
                    {
                        string name = reader.GetString(nameIndex);
                        if (omitSystemObjects && IsSystemObject(name))
                            continue;

                        string owner = reader.GetString(idxIndex);
                        XmlElement xmlUdt = xml.CreateElement("userDefinedType");
                        xmlUdt.SetAttribute("xtype", "UDT");
                        xmlUdt.SetAttribute("name", string.Format(twoPartName, owner, name));
                        for (int i = 0; i < fieldCount; i++)
                        {
                            string field = reader.GetName(i);
                            Util.GetCell(xmlUdt, field.ToLower(), reader, field);
                        }

                        xml.DocumentElement.AppendChild(xmlUdt);
                    }
                }
            }

            currentQuery = string.Format(@"select * from ALL_TYPE_ATTRS where owner='{0}'", Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;

                    while (reader.Read())
                    {
                        string typeName = reader.GetString(reader.GetOrdinal("TYPE_NAME"));
                        // Rows whose type has no element, such as a type skipped for its system
                        // name, are ignored.
                        XmlNode node = xml.SelectSingleNode("/database/userDefinedType[@type_name=" + Util.FixStringForXpathAttribute(typeName) + " and @owner=" + Util.FixStringForXpathAttribute(schema) + "]");
                        XmlElement xmlType = node as XmlElement;
                        if (xmlType != null)
                        {
                            XmlElement xmlAttr = xml.CreateElement("attribute");
                            for (int i = 0; i < fieldCount; i++)
                            {
                                string field = reader.GetName(i);
                                Util.GetCell(xmlAttr, field.ToLower(), reader, field);
                            }
                            xmlType.AppendChild(xmlAttr);
                        }
                    }
                }
            }

            currentQuery = string.Format(@"select * from ALL_TYPE_METHODS where owner='{0}'", Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())

                {
                    int fieldCount = reader.FieldCount;

                    while (reader.Read())
                    {
                        string typeName = reader.GetString(reader.GetOrdinal("TYPE_NAME"));
                        XmlNode node = xml.SelectSingleNode("/database/userDefinedType[@type_name=" + Util.FixStringForXpathAttribute(typeName) + " and @owner=" + Util.FixStringForXpathAttribute(schema) + "]");
                        XmlElement xmlType = node as XmlElement;
                        if (xmlType != null)
                        {
                            XmlElement xmlMethod = xml.CreateElement("method");
                            // The method's name attribute comes from METHOD_NAME, set before all
                            // the columns are copied.
                            Util.GetCell(xmlMethod, "name", reader, "METHOD_NAME");
                            for (int i = 0; i < fieldCount; i++)
                            {
                                string field = reader.GetName(i);
                                Util.GetCell(xmlMethod, field.ToLower(), reader, field);
                            }
                            xmlType.AppendChild(xmlMethod);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds index elements under their table elements, then index columns and partitions under
        /// those indexes, and finally sums an index size per user table. An index on a table with
        /// no element is dropped, and its columns and partitions are dropped with it.
        /// </summary>
        void FetchIndexes(IDbConnection connection, XmlDocument xml)
        {
            //indexes
            currentQuery = string.Format(@"select * from all_indexes where owner='{0}' and table_type='TABLE' order by OWNER, INDEX_NAME", Literal(schema));
            // table_type='TABLE' leaves out indexes whose base object is not a table.
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int tableIndex = reader.GetOrdinal("TABLE_NAME");
                    int ownerIndex = reader.GetOrdinal("OWNER");
                    int levelsIndex = reader.GetOrdinal("BLEVEL");
                    int nameIndex = reader.GetOrdinal("INDEX_NAME");
                    int leavesIndex = reader.GetOrdinal("LEAF_BLOCKS");

                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(tableIndex) && !reader.IsDBNull(ownerIndex))
                        {
                            string table = reader.GetString(tableIndex);
                            string owner = reader.GetString(ownerIndex);
                            int size = -1;
                            // size stays -1, and no indexsizeKB attribute is written, when either
                            // statistic is null. Otherwise size is LEAF_BLOCKS times 8192, divided
                            // by 1024 times BLEVEL, with a BLEVEL of 0 treated as 1. For example,
                            // 100 leaf blocks with BLEVEL 2 give 819200 / 2048 = 400, and 30 leaf
                            // blocks with BLEVEL 0 give 240. Integer division drops any fraction.
                            if (!reader.IsDBNull(leavesIndex) && !reader.IsDBNull(levelsIndex))
                            {
                                int leaves = Convert.ToInt32(reader.GetValue(leavesIndex));
                                int levels = Convert.ToInt32(reader.GetValue(levelsIndex));
                                size = (leaves * 8192) / (1024 * (levels > 0 ? levels : 1));
                            }

                            table = string.Format(twoPartName, owner, table);

                            // The lookup is on name alone, so it matches any table element with
                            // that name.
                            XmlNode node = xml.SelectSingleNode("/database/table[@name=" + Util.FixStringForXpathAttribute(table) + "]");

                            XmlElement xmlTable = node as XmlElement;
                            if (xmlTable != null)
                            {
                                XmlElement xmlIndex = xml.CreateElement("index");
                                xmlIndex.SetAttribute("xtype", "INDEX");
                                // The index name is owner-qualified ("OWNER.INDEX"), the form
                                // used by partition and DDL lookups.
                                xmlIndex.SetAttribute("name", string.Format(twoPartName, owner, reader.GetString(nameIndex)));

                                if (size > -1)
                                    xmlIndex.SetAttribute("indexsizeKB", size.ToString());

                                for (int i = 0; i < fieldCount; i++)
                                {
                                    string field = reader.GetName(i);
                                    Util.GetCell(xmlIndex, field.ToLower(), reader, field);
                                }

                                xmlTable.AppendChild(xmlIndex);
                            }
                        }
                    }
                }
            }

            //index columns
            currentQuery = string.Format(@"select * from all_ind_columns where index_owner='{0}'", Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int tableIndex = reader.GetOrdinal("TABLE_NAME");
                    int ownerIndex = reader.GetOrdinal("INDEX_OWNER");
                    int nameIndex = reader.GetOrdinal("INDEX_NAME");

                    while (reader.Read())
                    {
                        string table = reader.GetString(tableIndex);
                        string owner = reader.GetString(ownerIndex);
                        table = string.Format(twoPartName, owner, table);

                        // Index columns are matched on the index_name attribute copied from
                        // all_indexes, scoped to the table element.
                        XmlNode node = xml.SelectSingleNode("/database/table[@name=" + Util.FixStringForXpathAttribute(table) + "]/index[@index_name=" + Util.FixStringForXpathAttribute(reader.GetString(nameIndex)) + "]");

                        XmlElement xmlIndex = node as XmlElement;
                        if (xmlIndex != null)
                        {
                            XmlElement xmlCol = xml.CreateElement("column");
                            Util.GetCell(xmlCol, "name", reader, "COLUMN_NAME");
                            // Copies only five columns here, under the names name, position,
                            // length, char_length and descending.
                            Util.GetCell(xmlCol, "position", reader, "COLUMN_POSITION");
                            Util.GetCell(xmlCol, "length", reader, "COLUMN_LENGTH");
                            Util.GetCell(xmlCol, "char_length", reader, "CHAR_LENGTH");
                            Util.GetCell(xmlCol, "descending", reader, "DESCEND");
                            xmlIndex.AppendChild(xmlCol);
                        }
                    }
                }
            }

            //index partitions
            currentQuery = string.Format(@"select * from ALL_IND_PARTITIONS where INDEX_OWNER='{0}'", Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int nfields = reader.FieldCount;
                    int nameIndex = reader.GetOrdinal("INDEX_NAME");
                    int ownerIndex = reader.GetOrdinal("INDEX_OWNER");
                    int pnameIndex = reader.GetOrdinal("PARTITION_NAME");

                    while (reader.Read())
                    {
                        // Partitions look indexes up as "OWNER.INDEX", the name set in
                        // FetchIndexes.
                        string index = string.Format(twoPartName, reader.GetString(ownerIndex), reader.GetString(nameIndex));

                        XmlNode node = xml.SelectSingleNode("/database/table/index[@name=" + Util.FixStringForXpathAttribute(index) + "]");
                        if (node != null)
                        {
                            XmlElement xmlIndexPart = xml.CreateElement("indexPartition");
                            xmlIndexPart.SetAttribute("xtype", "INDEX_PARTITION");

                            for (int i = 0; i < nfields; i++)
                            {
                                string name = reader.GetName(i);
                                Util.GetCell(xmlIndexPart, name.ToLower(), reader, name);
                            }

                            node.AppendChild(xmlIndexPart);
                        }
                    }
                }
            }

            // Gives each user table an indexsizeKB equal to the sum of its indexes' sizes; indexes
            // without the attribute add nothing. For example, indexes of 400 and 240 KB give 640,
            // and a table with no sized indexes gets 0. Views and materialized views are not
            // summed.
            long totalSize = 0;
            XmlNodeList nodes = xml.SelectNodes("/database/table[@xtype='U']");
            for (int i = 0; i < nodes.Count; i++)
            {
                totalSize = 0;
                XmlNodeList idxs = nodes[i].SelectNodes("index/@indexsizeKB");
                if (idxs != null)
                {
                    for (int j = 0; j < idxs.Count; j++)
                    {
                        totalSize += Convert.ToInt32(idxs[j].Value);
                    }
                    (nodes[i] as XmlElement).SetAttribute("indexsizeKB", totalSize.ToString());
                }
            }
        }

        /// <summary>
        /// Attaches constraint elements and their columns to table elements. It then completes each
        /// foreign key (constraint_type R) with refColumn children and with refTable, refColumn and
        /// colName attributes taken from the referenced constraint. prevTable only limits progress
        /// messages to one per change of table.
        /// </summary>
        void FetchConstraints(IDbConnection connection, XmlDocument xml)
        {
            string prevTable = null;

            //constraints
            string commandString = string.Format(@"select * from all_constraints where owner='{0}'", Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery = commandString; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int tableIndex = reader.GetOrdinal("TABLE_NAME");
                    int ownerIndex = reader.GetOrdinal("OWNER");

                    while (reader.Read())
                    {
                        string table = reader.GetString(tableIndex);
                        string owner = reader.GetString(ownerIndex);
                        table = string.Format(twoPartName, owner, table);

                        // Constraints of tables that have no element, including excluded tables,
                        // are dropped.
                        XmlNode node = xml.SelectSingleNode("/database/table[@name=" + Util.FixStringForXpathAttribute(table) + "]");
                        XmlElement xmlTable = node as XmlElement;
                        if (xmlTable != null)
                        {
                            XmlElement xmlCons = xml.CreateElement("constraint");
                            // The name attribute set here is what the column pass below matches
                            // on.
                            Util.GetCell(xmlCons, "name", reader, "CONSTRAINT_NAME");

                            for (int i = 0; i < fieldCount; i++)
                            {
                                string field = reader.GetName(i);
                                Util.GetCell(xmlCons, field.ToLower(), reader, field);
                            }

                            xmlTable.AppendChild(xmlCons);

                            if (prevTable != table)
                                OnProgress("Adding constraints for {0}", table);
                            prevTable = table;
                        }
                    }
                }
            }


            //columns
            commandString = string.Format(@"select * from all_cons_columns where owner='{0}'", Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery = commandString; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int tableIndex = reader.GetOrdinal("TABLE_NAME");
                    int ownerIndex = reader.GetOrdinal("OWNER");

                    while (reader.Read())
                    {
                        string table = reader.GetString(tableIndex);
                        string owner = reader.GetString(ownerIndex);
                        table = string.Format(twoPartName, owner, table);
                        string constraint = reader.GetString(reader.GetOrdinal("CONSTRAINT_NAME"));
                        // Columns are matched on table and constraint name, so a constraint that
                        // was dropped above also loses its columns.
                        XmlNode node = xml.SelectSingleNode("/database/table[@name=" + Util.FixStringForXpathAttribute(table) + "]/constraint[@name=" + Util.FixStringForXpathAttribute(constraint) + "]");
                        XmlElement xmlCons = node as XmlElement;
                        if (xmlCons != null)
                        {
                            XmlElement xmlCol = xml.CreateElement("column");
                            Util.GetCell(xmlCol, "name", reader, "COLUMN_NAME");
                            Util.GetCell(xmlCol, "position", reader, "POSITION");
                            xmlCons.AppendChild(xmlCol);

                            if (prevTable != table)
                                OnProgress("Adding column constraints for {0}", table);
                            prevTable = table;
                        }
                    }
                }
            }

            //foreign keys
            XmlNodeList fkConsNodes = xml.SelectNodes("/database/table[@xtype='U']/constraint[@constraint_type='R']");
            // Processes only foreign keys on user tables. The referenced constraint is first
            // looked for among the primary keys already in the document, by r_owner and
            // r_constraint_name. When none is found, for example because the referenced constraint
            // is a unique constraint or belongs to another owner, its columns are read from
            // all_cons_columns instead.
            for (int i = 0; i < fkConsNodes.Count; i++)
            {
                XmlElement fkConsNode = (XmlElement)fkConsNodes[i];

                string fkOwner = fkConsNode.GetAttribute("r_owner");

                string referencedConstraintName = fkConsNode.GetAttribute("r_constraint_name");//get the referenced constraint's corresponding primary key
                XmlNodeList referencedPkNodes = xml.SelectNodes(string.Format("/database/table[@xtype='U']/constraint[@constraint_type='P' and @owner={0} and @name={1}]/column", Util.FixStringForXpathAttribute(fkOwner), Util.FixStringForXpathAttribute(referencedConstraintName)));

                if (referencedPkNodes.Count > 0) //we fetched all constraints
                {
                    // refTable, refColumn and colName are rewritten for each referenced column, so
                    // for a multi-column key they end up holding the last column. For example, a
                    // foreign key on (A, B) that references a key on (X, Y) at positions 1 and 2
                    // gets refColumn children X and Y, and ends with refColumn Y and colName B,
                    // the foreign key column at position 2.
                    for (int j = 0; j < referencedPkNodes.Count; j++)
                    {
                        XmlElement refpkCol = xml.CreateElement("refColumn");
                        //name is the name of the table that the referenced pk/constraint is also on, in a foreign key, this is the name of the "foreign" table. (i.e. the primary key table name in another table's definition)
                        //the referenced column of a foreign key is always the pk in another table
                        string name = referencedPkNodes[j].SelectSingleNode("../../@name").Value;
                        string colName = referencedPkNodes[j].Attributes["name"].Value;
                        string pos = referencedPkNodes[j].Attributes["position"].Value;
                        refpkCol.SetAttribute("name", colName);
                        refpkCol.SetAttribute("position", pos);
                        refpkCol.SetAttribute("owner", fkOwner);
                        refpkCol.SetAttribute("table", name);

                        fkConsNode.SetAttribute("isForeignKey", "1");

                        fkConsNode.SetAttribute("refTable", name);
                        fkConsNode.SetAttribute("refColumn", colName);
                        // colName pairs the referenced column with the foreign key's own column at
                        // the same position.
                        fkConsNode.SetAttribute("colName", fkConsNodes[i].SelectSingleNode("column[@position='" + pos + "']").Attributes["name"].Value);

                        fkConsNode.AppendChild(refpkCol);


                        if (prevTable != name)
                            OnProgress("Adding fk constraints for {0}", name);
                        prevTable = name;
                    }
                }
                else
                {
                    // Reads the referenced constraint's columns directly from the dictionary, by
                    // r_owner and constraint name. The table name is then qualified with that same
                    // owner.
                    string commandStr = string.Format(@"select TABLE_NAME, COLUMN_NAME, POSITION from all_cons_columns where 
                                                        owner='{0}' and constraint_name='{1}'", Literal(fkOwner), Literal(referencedConstraintName));

                    using (IDbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = currentQuery = commandStr; command.CommandTimeout = timeout;
                        using (IDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                XmlElement refpkCol = xml.CreateElement("refColumn");
                                string tableName = string.Format(twoPartName, fkOwner, reader.GetString(0));
                                string colName = reader.GetString(1);
                                string pos = reader.GetValue(2).ToString();
                                refpkCol.SetAttribute("name", colName);
                                refpkCol.SetAttribute("position", pos);
                                refpkCol.SetAttribute("owner", fkOwner);
                                refpkCol.SetAttribute("table", tableName);

                                fkConsNode.SetAttribute("isForeignKey", "1");
                                fkConsNode.SetAttribute("refTable", tableName);
                                fkConsNode.SetAttribute("refColumn", colName);
                                fkConsNode.SetAttribute("colName", fkConsNodes[i].SelectSingleNode("column[@position='" + pos + "']").Attributes["name"].Value);

                                fkConsNode.AppendChild(refpkCol);


                                if (prevTable != tableName)
                                    OnProgress("Adding fk constraints for {0}", tableName);
                                prevTable = tableName;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs columnsQuery once per table element in the document, taking the owner from the
        /// owner attribute and the name from table_name or, for views, view_name, and appends each
        /// row as a column child. Each table has its own try/catch, so a failing query is logged
        /// and the remaining tables continue.
        /// </summary>
        void FetchColumns(IDbConnection connection, XmlDocument xml)
        {
            //important to use all_tab_cols, since all_columns excludes virtual columns

            XmlNodeList tables = xml.SelectNodes("/database/table");
            for (int i = 0; i < tables.Count; i++)
            {
                XmlElement node = tables[i] as XmlElement;

                if (node != null)
                {
                    string owner = node.GetAttribute("owner");
                    string table = node.GetAttribute("table_name");
                    // View elements carry view_name, copied from all_views, instead of table_name.
                    if (string.IsNullOrEmpty(table))
                        table = node.GetAttribute("view_name");

                    string query = string.Format(columnsQuery, Literal(owner), Literal(table));
                    OnProgress("fetching columns for {0}.{1}", owner, table);

                    try
                    {
                        using (IDbCommand command = connection.CreateCommand())
                        {
                            command.CommandText = currentQuery = query; command.CommandTimeout = timeout;
                            using (IDataReader reader = command.ExecuteReader())
                            {
                                int fieldCount = reader.FieldCount;
                                while (reader.Read())
                                {
                                    XmlElement xmlCol = xml.CreateElement("column");
                                    Util.GetCell(xmlCol, "name", reader, "COLUMN_NAME");
                                    for (int j = 0; j < fieldCount; j++)
                                    {
                                        string field = reader.GetName(j);
                                        Util.GetCell(xmlCol, field.ToLower(), reader, field);
                                    }
                                    node.AppendChild(xmlCol);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Adds table elements with xtype U for the schema's tables and V for its views, both named
        /// OWNER.NAME, then adds tablePartition children under the matching elements.
        /// </summary>
        void FetchTables(IDbConnection connection, XmlDocument xml)
        {
            //tables
            currentQuery = string.Format(tablesQuery, Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int tableIndex = reader.GetOrdinal("TABLE_NAME");
                    int idxIndex = reader.GetOrdinal("OWNER");
                    int rowcntIndex = reader.GetOrdinal("NUM_ROWS");
                    int rowsizeIndex = reader.GetOrdinal("AVG_ROW_LEN");

                    while (reader.Read())
                    {
                        XmlElement xmlTable = xml.CreateElement("table");
                        string name = reader.GetString(tableIndex);
                        string owner = reader.GetString(idxIndex);
                        if (omitSystemObjects && IsSystemObject(name))
                            continue;

                        string fullTableName = string.Format(twoPartName, owner, name);

                        if (IsObjectExcluded(fullTableName, "U", DatabaseName, ServerName))
                            continue;
                        xmlTable.SetAttribute("name", fullTableName);
                        xmlTable.SetAttribute("xtype", "U");

                        // rowcount is filled from NUM_ROWS, then set to 0 when that statistic is
                        // null.
                        Util.GetCell(xmlTable, "rowcount", reader, "NUM_ROWS");
                        if (!reader.IsDBNull(rowcntIndex))
                        {
                            // datasizeKB is NUM_ROWS times AVG_ROW_LEN, divided by 1024, using
                            // 64-bit integer arithmetic. For example, 10000 rows of 120 bytes give
                            // 1200000 / 1024 = 1171.
                            long count = Convert.ToInt64(reader.GetValue(rowcntIndex));
                            int rowsize = Convert.ToInt32(reader.GetValue(rowsizeIndex));
                            xmlTable.SetAttribute("datasizeKB", Convert.ToString(count * rowsize / 1024));
                        }
                        else
                        {
                            xmlTable.SetAttribute("rowcount", "0");
                        }

                        // Every column is copied as well. The owner and table_name attributes
                        // written here are the ones FetchColumns and FetchCode read back later.
                        for (int i = 0; i < fieldCount; i++)
                        {
                            string field = reader.GetName(i);
                            Util.GetCell(xmlTable, field.ToLower(), reader, field);
                        }

                        xml.DocumentElement.AppendChild(xmlTable);
                    }
                }
            }

            //views
            currentQuery = string.Format(viewsQuery, Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int viewIndex = reader.GetOrdinal("VIEW_NAME");
                    int idxIndex = reader.GetOrdinal("OWNER");

                    while (reader.Read())
                    {
                        XmlElement xmlTable = xml.CreateElement("table");
                        string name = reader.GetString(viewIndex);
                        string owner = reader.GetString(idxIndex);
                        string fullTableName = string.Format(twoPartName, owner, name);

                        // Views are checked against the exclusion rules but not against
                        // IsSystemObject, unlike tables.
                        if (IsObjectExcluded(fullTableName, "V", DatabaseName, ServerName))
                            continue;

                        xmlTable.SetAttribute("name", fullTableName);
                        xmlTable.SetAttribute("xtype", "V");

                        for (int i = 0; i < fieldCount; i++)
                        {
                            string field = reader.GetName(i);
                            Util.GetCell(xmlTable, field.ToLower(), reader, field);
                        }

                        xml.DocumentElement.AppendChild(xmlTable);
                    }
                }
            }

            //table partitions
            currentQuery = string.Format(@"select * from ALL_TAB_PARTITIONS where TABLE_OWNER='{0}'", Literal(schema));
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int nfields = reader.FieldCount;
                    int tableIndex = reader.GetOrdinal("TABLE_NAME");
                    int idxIndex = reader.GetOrdinal("TABLE_OWNER");
                    int nameIndex = reader.GetOrdinal("PARTITION_NAME");

                    while (reader.Read())
                    {
                        string fullTableName = string.Format(twoPartName, reader.GetString(idxIndex), reader.GetString(tableIndex));
                        // Partitions attach to any table element with the owner-qualified name.
                        XmlNode node = xml.SelectSingleNode("/database/table[@name=" + Util.FixStringForXpathAttribute(fullTableName) + "]");
                        if (node != null)
                        {
                            XmlElement xmlTablePart = xml.CreateElement("tablePartition");
                            xmlTablePart.SetAttribute("table", fullTableName);
                            xmlTablePart.SetAttribute("xtype", "TABLE_PARTITION");

                            for (int i = 0; i < nfields; i++)
                            {
                                string field = reader.GetName(i);
                                Util.GetCell(xmlTablePart, field.ToLower(), reader, field);
                            }

                            node.AppendChild(xmlTablePart);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the server identity and version from the connection, then instance, database and
        /// parameter information, and resolves the schema this document describes. It sets
        /// ServerName, DatabaseName, schema, user, hostName and serverVersion, which the other
        /// Fetch methods rely on.
        /// </summary>
        void FetchProperties(IDbConnection connection, XmlDocument xml)
        {
            // The server name and version are read only from these two connection types. For any
            // other type, the version stays empty and the fallback below applies.
            System.Data.OleDb.OleDbConnection oconn = connection as System.Data.OleDb.OleDbConnection;
            System.Data.Odbc.OdbcConnection dconn = connection as System.Data.Odbc.OdbcConnection;

            string version = string.Empty;

            if (oconn != null)
            {
                version = oconn.ServerVersion.Trim();
                xml.DocumentElement.SetAttribute("server", oconn.DataSource.Trim());
                ServerName = oconn.DataSource;
            }
            else if (dconn != null)
            {
                version = dconn.ServerVersion.Trim();
                xml.DocumentElement.SetAttribute("server", dconn.DataSource.Trim());
                ServerName = dconn.DataSource;
            }

            xml.DocumentElement.SetAttribute("version", version);
            xml.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());

            // Takes the major version from a release name or from the text before the first dot.
            // For example, "11.2.0.4.0" matches no release name and gives 11, and a string
            // containing "10g" gives 10. "8.1.7" gives 8 and throws; GetXml logs that exception
            // and carries on with the remaining steps.
            int index = version.IndexOf('.');
            if (index > 0)
            {
                //watch out for oracle9i that don't report version 9.x.x
                if (version.Contains("9i"))
                    serverVersion = 9;
                else if (version.Contains("10g"))
                    serverVersion = 10;
                else if (version.Contains("11g"))
                    serverVersion = 11;
                else
                {
                    var major = version.Substring(0, index);
                    serverVersion = Convert.ToInt32(major);
                    if ((serverVersion > 0) && (serverVersion < 9))
                        throw new NotSupportedException("Only Oracle 9i and above are supported.");
                }
            }

            // Covers a version with no dot, a dot at position 0, or a leading 0. The run then
            // continues as version 9, which also keeps materialized views out.
            if (serverVersion <= 0)
            {
                OnProgress(new ProgressEventArgs("Could not deterimine Oracle server version.  Continuing, assuming 9i (the lowest version supported by SqlSpec).", 1));
                serverVersion = 9;
            }

            // Errors from v$instance are swallowed, and ServerName then keeps the DataSource
            // value. When the query succeeds, the uppercased instance name replaces it and the
            // host is recorded.
            currentQuery = "select INSTANCE_NAME, HOST_NAME from v$instance";

            using (IDbCommand command = connection.CreateCommand())
            {
                try
                {
                    command.CommandText = currentQuery; command.CommandTimeout = timeout;
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ServerName = reader.GetString(0).ToUpper().Trim();
                            hostName = reader.GetString(1).ToUpper().Trim();
                            xml.DocumentElement.SetAttribute("server", ServerName);
                            xml.DocumentElement.SetAttribute("host", hostName);
                        }
                    }
                }
                catch { }
            }

            // Runs without a local handler. An exception here ends FetchProperties at this point,
            // so the schema lookup below is skipped.
            currentQuery = "select property_name, property_value, description from database_properties";

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {

                    while (reader.Read())
                    {
                        XmlElement xmlProp = xml.CreateElement("property");
                        Util.GetCell(xmlProp, "name", reader, "property_name");
                        Util.GetCell(xmlProp, "value", reader, "property_value");
                        Util.GetCell(xmlProp, "comment", reader, "description");
                        xml.DocumentElement.AppendChild(xmlProp);
                    }
                }
            }

            // The session's current schema becomes the default when no schema was configured. The
            // resolved schema is also used as DatabaseName and as the root's name attribute.
            currentQuery = "select SYS_CONTEXT('USERENV','CURRENT_SCHEMA') from dual";

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery; command.CommandTimeout = timeout;
                using (IDataReader reader = command.ExecuteReader())
                {

                    while (reader.Read())
                    {
                        user = reader.GetString(0);
                    }
                }

                if (string.IsNullOrEmpty(schema))
                    schema = user;

                DatabaseName = schema;

                xml.DocumentElement.SetAttribute("name", schema);
            }

            // If SYS.V_$PARAMETER can't be read, the error is ignored and no serverProperty
            // elements are added.
            currentQuery = "SELECT * FROM SYS.V_$PARAMETER";
            using (IDbCommand command = connection.CreateCommand())
            {
                try
                {
                    command.CommandText = currentQuery; command.CommandTimeout = timeout;

                    using (IDataReader reader = command.ExecuteReader())
                    {
                        int nfields = reader.FieldCount;
                        while (reader.Read())
                        {
                            XmlElement xmlprop = xml.CreateElement("serverProperty");
                            for (int i = 0; i < nfields; i++)
                            {
                                string name = reader.GetName(i);
                                Util.GetCell(xmlprop, name.ToLower(), reader, name);
                            }
                            xml.DocumentElement.AppendChild(xmlprop);
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Uses a pipe as the separator and no schema list, so each connection uses its session's
        /// current schema.
        /// </summary>
        internal static List<DatabaseObject> GetAllObjects(string connectionStrings)
        {
            return GetAllObjects(connectionStrings, string.Empty, '|');
        }

        /// <summary>
        /// Builds a flat list of objects for one or more connections. connectionStrings and
        /// delimitedSchemas are split on delimiter and paired by position; for example,
        /// "connA|connB" with "HR|" uses HR for connA and connB's current schema, because the
        /// second schema entry is empty. Each connection is opened and disposed in turn, and a
        /// failure to connect propagates out and ends the whole call.
        /// </summary>
        internal static List<DatabaseObject> GetAllObjects(string connectionStrings, string delimitedSchemas, char delimiter)
        {
            List<DatabaseObject> names = new List<DatabaseObject>();

            // A null or empty connection string list returns an empty list without opening
            // anything.
            if (string.IsNullOrEmpty(connectionStrings))
                return names;

            string[] schemas = delimitedSchemas.Split(delimiter);
            string[] connStrings = connectionStrings.Split(delimiter);

            for (int i = 0; i < connStrings.Length; i++)
            {
                using (IDbConnection connection = OracleDoc.GetOpenConnection(connStrings[i]))
                {
                    using (IDbCommand command = connection.CreateCommand())
                    {
                        System.Data.Odbc.OdbcConnection dconn = command.Connection as System.Data.Odbc.OdbcConnection;
                        System.Data.OleDb.OleDbConnection oconn = command.Connection as System.Data.OleDb.OleDbConnection;
                        // The server name starts as the data source and is replaced by the
                        // uppercased v$instance instance name when that query succeeds, as in
                        // FetchProperties.
                        string svrName = oconn != null ? oconn.DataSource.Trim() : dconn != null ? dconn.DataSource.Trim() : "UNKNOWN";

                        try
                        {
                            command.CommandText = "select INSTANCE_NAME, HOST_NAME from v$instance";
                            using (IDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    svrName = reader.GetString(0).ToUpper().Trim();
                                }
                            }
                        }
                        catch { }

                        // schemas may be shorter than connStrings; a missing or empty entry falls
                        // back to the session's current schema.
                        string currentSchema = null;

                        //oracle owner is a combination of datbase+schema
                        if ((schemas.Length > i && !string.IsNullOrEmpty(schemas[i])))
                        {
                            currentSchema = schemas[i];
                        }
                        else
                        {
                            command.CommandText = "select SYS_CONTEXT('USERENV','CURRENT_SCHEMA') from dual";
                            using (IDataReader reader = command.ExecuteReader())
                            {
                                if (reader.Read())
                                    currentSchema = reader.GetString(0);
                            }
                        }

                        // Each object becomes a DatabaseObject with the xtype code from
                        // allObjectsQuery and the name SCHEMA.OBJECT.
                        command.CommandText = string.Format(OracleDoc.allObjectsQuery, Literal(currentSchema));
                        using (IDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                names.Add(new DatabaseObject(Platform.Oracle, svrName, currentSchema, reader.GetValue(1).ToString(), string.Format(twoPartName, currentSchema, reader.GetValue(0))));
                            }
                        }

                        // Package subprograms are added as P, named PACKAGE.SUBPROGRAM without the
                        // owner, matching the names FetchProcedures gives package members.
                        command.CommandText = string.Format(OracleDoc.allPackagesQuery, Literal(currentSchema));
                        using (IDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                names.Add(new DatabaseObject(Platform.Oracle, svrName, currentSchema, reader.GetValue(1).ToString(), string.Format(twoPartName, reader.GetValue(2), reader.GetValue(0))));
                            }
                        }
                    }
                }
            }
            return names;
        }
    }
}
