/*
 * Builds an XML document describing one Sybase ASE database. It runs catalog queries and system
 * procedures over one open connection and turns each result row into elements and attributes.
 * GetXml drives the run. Server properties come first and set the server name, database name and
 * version. Objects are then added under /database, and most later steps find their parent elements
 * by id or name attributes in that tree, so the call order matters. Sections are chosen by detail
 * flags, and a failure in one is logged without stopping the rest.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Text;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Diagnostics;

namespace Syrenor.SqlSpec
{
    /// <summary>
    /// Builds the xml description of a Sybase ASE database.
    /// </summary>
    internal class SybaseDoc : DocBase
    {
        #region Queries

        /// <summary>
        /// Returns one row per object of the listed types: server name, database name, raw type
        /// code and owner.name. GetAllObjects reads the four columns by position, so their order
        /// must stay as it is.
        /// </summary>
        private const string allObjectsQuery = @"
select @@servername, db_name(), so.type, su.name+'.'+so.name
from sysobjects so
join sysusers su on su.uid=so.uid
where so.type in ('U','F','P','R','V','XP')";

        /// <summary>
        /// Lists user-defined types with their base type name by joining systypes to itself on the
        /// shared type code, and drops rows whose base type name is in the excluded list.
        /// FetchTypes copies every column as an attribute, so each alias becomes an attribute name.
        /// </summary>
        private const string typesQuery = @"

select 
    s.name as name,
    st.name as baseType,
    s.length as length,
    s.allownulls as allowNull,
    s.prec as ""precision"",
    s.scale as scale,
    object_name(s.tdefault) as defaultName,
    object_name(s.domain) as ruleName,
    s.ident as isIdentity
from systypes s
join systypes st on s.type = st.type
where st.usertype < 100 and s.usertype > 100
and st.name not in ('timestamp', 'sysname', 'longsysname', 'nchar', 'nvarchar')
";

        /// <summary>
        /// Each flag masks one bit of sysindexes.status and becomes 0 or 1 under its alias. The
        /// join to syscolumns yields one row per column of the indexed object, and distinct folds
        /// those back to one row per index. FetchIndexes copies every column after name to the
        /// matched element, so any column added after name becomes an attribute too.
        /// </summary>
        private const string indexDetailsQuery = @"
select distinct
    su.name+'.'+object_name(si.id) as tablename
    ,si.name  as name
    ,case when (si.status &     1 > 0) or (si.status & 0x4 > 0) then 1 else 0 end as abortOnDupe 
    ,case when  si.status &     2 > 0 then 1 else 0 end as isUnique     
    ,case when  si.status &    16 > 0 then 1 else 0 end as isClustered
    ,case when  si.status &    64 > 0 then 1 else 0 end as allowDupes
    ,case when  si.status &   128 > 0 then 1 else 0 end as sortedObject 
    ,case when  si.status &   512 > 0 then 1 else 0 end as sortedDataOption
    ,case when  si.status &  2048 > 0 then 1 else 0 end as isPrimaryKey 
    ,case when  si.status & 32768 > 0 then 1 else 0 end as isSuspect
    ,si.maxlen as maxrowsize
    ,si.minlen as minrowsize
from sysindexes si
join sysobjects so on si.id=so.id
join sysusers su on su.uid=so.uid
join syscolumns sc on si.id = sc.id
where 1=1 and si.id > 100 --and si.name != so.name
order by si.id, si.indid";

        /// <summary>
        /// {0} is the extra object type filled in by FetchColumns. The order by so.id keeps the
        /// columns of one object together, so FetchColumns looks up the parent element only when
        /// the id changes. FetchColumns also reads id by position 1, so it must stay the second
        /// column.
        /// </summary>
        private const string columnsQuery = @"
select 
    sc.name as name
    ,so.id as id
    ,sc.colid as ordinal
    ,case when sc.status & 8 > 0 then 'yes' else 'no' end as allowNull
    ,case when sc.status & 16 > 0 then 'yes' else 'no' end as moreThanOneCheck
    ,case when sc.status & 128 > 0 then 'yes' else 'no' end as isIdentity
    ,sc.length
    ,sc.cdefault
    ,sc.domain
    ,st.name as type
    ,sc.prec as ""precision""
    ,sc.scale
    ,sc.xstatus as offrow
    ,case when sc.name in ('ntext','nchar','nvarchar') then sc.length * 2 else sc.length end as bytes
from syscolumns sc
join sysobjects so on so.id=sc.id
join systypes st on st.usertype=sc.usertype
where so.type in ('U','V','{0}')
order by so.id, sc.colid
";

        /// <summary>
        /// Returns each constraint with its owner-qualified name, owning table and text from
        /// syscomments, filtered on the low four bits of the constraint object's sysstat. A
        /// constraint whose text spans several syscomments rows appears once per row.
        /// </summary>
        private const string checkQuery = @"
SELECT	
    su1.name + '.' + so1.name as checkName
    ,su2.name + '.' + so2.name as tableName
	,m.text as code
FROM 
    sysconstraints c
    join sysobjects so1 on c.constrid = so1.id
    join sysobjects so2 on c.tableid=so2.id
    join syscomments m on so1.id = m.id
    join sysusers su1 on su1.uid = so1.uid
    join sysusers su2 on su2.uid = so2.uid
WHERE 
    (so1.sysstat & 15 = 7)";

        /// <summary>
        /// Returns one row per column bound to a default object, with the default's text from
        /// syscomments. FetchDefaults takes the value from the text after the first newline
        /// followed by as. Rows are not ordered, so FetchDefaults may look up the same table more
        /// than once.
        /// </summary>
        private const string defaultQuery = @"
select	
    su1.name + '.' + so1.name as name
    ,su2.name + '.' + so2.name as tableName
    ,c.name as colName
    ,c.colid as ordinal
    ,so1.id as id
    ,m.text as code
FROM 
    syscolumns c
    join sysobjects so1 on c.cdefault = so1.id
    join sysobjects so2 on c.id=so2.id
    join syscomments m on so1.id = m.id
    join sysusers su1 on su1.uid = so1.uid
    join sysusers su2 on su2.uid = so2.uid";

        /// <summary>
        /// Spreads the key column pairs of each reference into col1..col16 and refcol1..refcol16,
        /// turning an unused slot's 0 into NULL so FetchForeignKeys can stop at the first NULL
        /// pair. Example: a two-column key fills col1, col2, refcol1 and refcol2, and leaves col3
        /// onward NULL.
        /// </summary>
        private const string foreignkeyQuery = @"
select 
    so1.name 
    ,su2.name+'.'+so2.name as tablename
    ,su3.name+'.'+so3.name as refTable
    ,case fokey1 when 0 then null else fokey1 end as col1
    ,case fokey2 when 0 then null else fokey2 end as col2
    ,case fokey3 when 0 then null else fokey3 end as col3
    ,case fokey4 when 0 then null else fokey4 end as col4
    ,case fokey5 when 0 then null else fokey5 end as col5
    ,case fokey6 when 0 then null else fokey6 end as col6
    ,case fokey7 when 0 then null else fokey7 end as col7
    ,case fokey8 when 0 then null else fokey8 end as col8
    ,case fokey9 when 0 then null else fokey9 end as col9    
    ,case fokey10 when 0 then null else fokey10 end as col10
    ,case fokey11 when 0 then null else fokey11 end as col11
    ,case fokey12 when 0 then null else fokey12 end as col12
    ,case fokey13 when 0 then null else fokey13 end as col13
    ,case fokey14 when 0 then null else fokey14 end as col14
    ,case fokey15 when 0 then null else fokey15 end as col15
    ,case fokey16 when 0 then null else fokey16 end as col16
    ,case refkey1 when 0 then null else refkey1 end as refcol1
    ,case refkey2 when 0 then null else refkey2 end as refcol2
    ,case refkey3 when 0 then null else refkey3 end as refcol3
    ,case refkey4 when 0 then null else refkey4 end as refcol4
    ,case refkey5 when 0 then null else refkey5 end as refcol5
    ,case refkey6 when 0 then null else refkey6 end as refcol6
    ,case refkey7 when 0 then null else refkey7 end as refcol7
    ,case refkey8 when 0 then null else refkey8 end as refcol8
    ,case refkey9 when 0 then null else refkey9 end as refcol9    
    ,case refkey10 when 0 then null else refkey10 end as refcol10
    ,case refkey11 when 0 then null else refkey11 end as refcol11
    ,case refkey12 when 0 then null else refkey12 end as refcol12
    ,case refkey13 when 0 then null else refkey13 end as refcol13
    ,case refkey14 when 0 then null else refkey14 end as refcol14
    ,case refkey15 when 0 then null else refkey15 end as refcol15
    ,case refkey16 when 0 then null else refkey16 end as refcol16
    ,sr.keycnt as keycount
from sysreferences sr
join sysobjects so1 on sr.constrid=so1.id
join sysobjects so2 on sr.tableid=so2.id
join sysobjects so3 on sr.reftabid=so3.id
join sysusers su2 on su2.uid=so2.uid
join sysusers su3 on su3.uid=so3.uid
";

        /// <summary>
        /// Ordering by id and then colid makes all text chunks of one object arrive together and in
        /// sequence. FetchCode needs this to join them into one string per object.
        /// </summary>
        private const string codeQuery = @"
select 
    sc.id as id
    ,convert(nvarchar(4000),sc.text) as code
from syscomments sc 
order by sc.id, sc.colid";

        /// <summary>
        /// {0} is the number of hours and {1} the convert style for the creation date. isNew is 1
        /// when the object was created fewer than {0} hours ago. Example: with 24 and an object
        /// created 5 hours ago, the hour difference is 5, so isNew is 1. Rows sort by type and then
        /// by name.
        /// </summary>
        private const string whatsNewQuery = @"
select  
	su.name + '.' + so.name as name
	,so.type as xtype
	,convert(nvarchar(50), so.crdate, {1}) as created
	,convert(bit, case when datediff(hour, so.crdate, getdate()) < {0} then 1 else 0 end) as isNew
from sysobjects so
join sysusers su on su.uid=so.uid
where so.type not in ('RI','S')
order by 2, 1";

        /// <summary>
        /// {0} is the convert style, {1} the extra object type and {2} SQL that fills #t with
        /// owner, name and xtype rows of excluded objects. The left join plus x1.name is null keeps
        /// only objects with no match in #t. The final drop removes #t, so the next statement on
        /// this connection that builds it starts afresh.
        /// </summary>
        private const string objectsQuery = @"
if object_id('#t') is null
begin 
{2}
end

select 
     su.name+'.'+so.name as name
    ,so.name as shortname
    ,su.name as ""schema""
    ,so.id as id
    ,so.type as xtype 
    ,convert(nvarchar(50), so.crdate, {0}) as created
    ,so.deltrig
    ,so.instrig
    ,so.updtrig
    ,so.seltrig
from sysobjects so
join sysusers su on su.uid=so.uid
left join #t x1 on x1.owner=su.name and x1.name=so.name and x1.xtype=so.type
where 1=1
and so.type in ('U','F','P','R','V','XP','{1}') 
and x1.name is null
order by so.type, su.name+'.'+so.name

drop table #t";

        /// <summary>
        /// {0} is the same excluded-objects SQL as in objectsQuery. A dependency row is kept only
        /// when neither side matches a row in #t and neither side is a system table. objName is the
        /// object depended on, and dependentObjectName is the one that uses it.
        /// </summary>
        private const string dependencyQuery = @"
if object_id('#t') is null
begin 
{0}
end

select 
     su2.name+'.'+so2.name as objName
    ,so2.type as xtype
    ,su1.name+'.'+so1.name as dependentObjectName
    ,so1.type as dependentObjectType
    ,sd.selall as usedInSelectStar
    ,sd.resultobj
    ,sd.readobj
from sysdepends sd
join sysobjects so1 on sd.id=so1.id
join sysusers su1 on so1.uid=su1.uid
join sysobjects so2 on sd.depid=so2.id
join sysusers su2 on so2.uid=su2.uid 
left join #t x1 on x1.owner=su1.name and x1.name=so1.name and x1.xtype=so1.type
left join #t x2 on x2.owner=su2.name and x2.name=so2.name and x2.xtype=so2.type
where 1=1 
and so1.type != 'S' 
and so2.type != 'S'
and x1.name is null
and x2.name is null

drop table #t";

        /// <summary>
        /// A trigger is tied to a table through that table's deltrig, updtrig or instrig column.
        /// Each of the three self joins tests one of them, and coalesce picks the first table found
        /// as parentid. When no table matches, parentid is NULL.
        /// </summary>
        private const string triggerQuery = @"
select 
     su.name+'.'+so1.name as name
    ,so1.type as xtype
    ,convert(nvarchar(50), so1.crdate, {0}) as created
    ,so1.id as id
    ,case when so2.deltrig is not null then 1 else 0 end as isDelete 
    ,case when so3.updtrig is not null then 1 else 0 end as isUpdate 
    ,case when so4.instrig is not null then 1 else 0 end as isInsert 
    ,coalesce(so2.id, so3.id, so4.id) as parentid
from sysobjects so1
join sysusers su on su.uid=so1.uid
left join sysobjects so2 on so2.deltrig=so1.id
left join sysobjects so3 on so3.updtrig=so1.id
left join sysobjects so4 on so4.instrig=so1.id
where so1.type='TR'
";

        /// <summary>
        /// Row counts and page counts come from built-in functions per table id. Pages times 2
        /// gives kilobytes on the basis of 2 KB pages, so 50 pages report 100 KB. {0} is the extra
        /// object type. This query is used when version is 15 or above.
        /// </summary>
        private const string objectSizes15 = @"
select 
    so.id as id
    ,row_count(db_id(), so.id) as ""rowcount""
    ,data_pages(db_id(), so.id) * 2 as datasizeKB
    ,sum(data_pages(db_id(), so.id, so.indid)) * 2 as indexsizeKB
from sysindexes so 
where id in (select id from sysobjects where type in ('U','{0}'))
group by id
";

        /// <summary>
        /// Sums the pages of each index row with indid above 0, grouped by index name and table,
        /// and multiplies by 2 for kilobytes. FetchIndexes matches the rows to index elements by
        /// parentid and name.
        /// </summary>
        private const string indexSizes15 = @"
select  
    si.id as parentid
    ,si.name as name
    ,sum(data_pages(db_id(), si.id, si.indid)) * 2 as spaceUsedKb
from sysindexes si
where si.indid > 0
group by si.name,si.id
";
        /// <summary>
        /// Gives the same columns as objectSizes15, from page counts reached through the doampg and
        /// ioampg entries and summed over all sysindexes rows of a table. It is chosen when version
        /// is below 15, which includes a version that was never read and stays 0.
        /// </summary>
        private const string objectSizesBefore15 = @"

select 
    id as id
    ,convert(int,sum(rowcnt(doampg))) as ""rowcount""
    ,sum(data_pgs(id,doampg))*2 as datasizeKB
    ,sum(data_pgs(id,ioampg))*2 as indexsizeKB
from sysindexes
where id in (select id from sysobjects where type in ('U','{0}'))
group by id
";

        /// <summary>
        /// Counterpart of indexSizes15 for versions below 15; it sums the pages reached through
        /// each index row's ioampg.
        /// </summary>
        private const string indexSizesBefore15 = @"
select  
    si.id as parentid
    ,si.name as name
    ,sum(data_pgs(si.id,si.ioampg)) * 2 as spaceUsedKb
from sysindexes si
where si.indid > 0
group by si.name,si.id
";
        #endregion

        /// <summary>
        /// Format for owner-qualified names such as dbo.t1. Name attributes and procedure lookups
        /// use this owner.name form.
        /// </summary>
        private const string twoPartName = "{0}.{1}";

        protected string outputDirectory = null;
        /// <summary>
        /// Server version as a number, set in FetchProperties. It stays 0 if neither version query
        /// succeeds, which makes FetchObjects and FetchIndexes take the before-15 size queries.
        /// </summary>
        protected double version = 0;
        /// <summary>
        /// Path of ddlgen.bat, which FetchCode uses to script user tables. FetchCode replaces it
        /// with a searched path when it is empty or names no existing file. The user, password and
        /// server fields below are passed to ddlgen as arguments.
        /// </summary>
        protected string ddlgenPath;
        protected string ddlgenUser;
        protected string ddlgenPass;
        protected string ddlgenServer;

        /// <summary>
        /// Returns dbo joined by a dot to the base's extended property table name; for a name X the
        /// result is dbo.X.
        /// </summary>
        public override string GetExtendedPropertyTableName()
        {
            return string.Format(twoPartName, "dbo", ExtendedPropertyTableBased.ExtendePropertyTableName);
        }

        /// <summary>
        /// Style argument given to convert() when creation dates are turned into text in the
        /// objects, triggers and what's-new queries. The constructor overwrites this default with
        /// its argument.
        /// </summary>
        protected int datetimeFormat = 100;

        /// <summary>
        /// All subclass constructors should call this
        /// </summary>
        public SybaseDoc(string connectionString, int timeout, int sampleRowsTable, int sampleRowsView, int maxCharsForSampleRowCell, bool omitSystemObjects, bool showPermissions, bool parseXmlComments, string outputDirectory, int whatsNewHours, int datetimeFormat, string ddlgenPath, string ddlgenUser, string ddlgenPass, string ddlgenServer, Syrenor.Visible.DocumentDetail detail, string sampleSortOrder, XmlDocument configXML)
            : base(connectionString, timeout, sampleRowsTable, sampleRowsView, maxCharsForSampleRowCell, parseXmlComments, omitSystemObjects, showPermissions, whatsNewHours, detail, sampleSortOrder, configXML)
        {
            // The sampleSortOrder argument goes to the base constructor, but the field is then set
            // to none below, so the passed value does not stay in effect. The platform set here is
            // passed to the dependency and DDL helpers.
            this.outputDirectory = outputDirectory;
            this.datetimeFormat = datetimeFormat;
            this.ddlgenPath = ddlgenPath;
            this.ddlgenServer = ddlgenServer;
            this.ddlgenUser = ddlgenUser;
            this.ddlgenPass = ddlgenPass;
            this.sampleSortOrder = "none";
            this.platform = Syrenor.Visible.Platform.Sybase;
        }

        /// <summary>
        /// Runs every section on one connection and one command object, and each Fetch method
        /// replaces its CommandText. Properties set ServerName, DatabaseName and version. Objects
        /// create the elements that later id and name lookups use. Columns come before defaults and
        /// foreign keys, which find columns by ordinal. Code comes before xml comment parsing and
        /// DDL dependency parsing. Types, triggers and indexes come before dependencies, which read
        /// those elements.
        /// </summary>
        public override XmlDocument GetXml()
        {
            // Root element that every section appends to or searches below /database.
            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<database/>");
            using (IDbConnection conn = GetOpenConnection(this.connectionString))
            {
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    //yield database props //sp_helpdb
                    this.OnProgress(new ProgressEventArgs("Fetching server properties", 1));
                    // If this step fails, ServerName, DatabaseName and version keep whatever
                    // values they already hold, and later sections still run with them.
                    try
                    {
                        FetchProperties(cmd, xml);
                    }
                    catch (Exception ex)
                    {
                        LogException(ex);
                    }

                    //yield userobjects
                    this.OnProgress(new ProgressEventArgs("Fetching objects", 5));
                    try
                    {
                        // Creates the table, procedure and rule elements with their id attributes.
                        // If this step fails, later lookups match nothing and add little to the
                        // document.
                        FetchObjects(cmd, xml);
                    }
                    catch (Exception ex)
                    {
                        LogException(ex);
                    }

                    // yield table structure if specified
                    if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Table) || Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.View))
                    {
                        OnProgress(new ProgressEventArgs("Fetching columns", 15));
                        try
                        {
                            FetchColumns(cmd, xml);
                        }
                        catch (Exception ex)
                        {
                            LogException(ex);
                        }
                    }

                    //yield parameter info if specified //sp_sproc_cols 
                    if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Procedure) || Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Function))
                    {
                        OnProgress(new ProgressEventArgs("Fetching parameters", 20));
                        try
                        {
                            FetchParameters(cmd, xml);
                        }
                        catch (Exception ex)
                        {
                            LogException(ex);
                        }
                    }

                    //yield foreignkey info if specified
                    if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.ForeignKey))
                    {
                        OnProgress(new ProgressEventArgs("Fetching foreign keys", 20));
                        try
                        {
                            FetchForeignKeys(cmd, xml);
                        }
                        catch (Exception ex)
                        {
                            LogException(ex);
                        }
                    }

                    //yield check constraints if specified
                    if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Constraint))
                    {
                        OnProgress(new ProgressEventArgs("Fetching check constraints", 20));
                        try
                        {
                            FetchCheckConstraints(cmd, xml);
                        }
                        catch (Exception ex)
                        {
                            LogException(ex);
                        }
                    }

                    
                    //yield default info if specified
                    if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Default))
                    {
                        OnProgress(new ProgressEventArgs("Fetching defaults", 20));
                        try
                        {
                            FetchDefaults(cmd, xml);
                        }
                        catch (Exception ex)
                        {
                            LogException(ex);
                        }
                    }

                    //yield trigger info if specified
                    if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Trigger))
                    {
                        OnProgress(new ProgressEventArgs("Fetching triggers", 50));
                        try
                        {
                            FetchTriggers(cmd, xml);
                        }
                        catch (Exception ex)
                        {
                            LogException(ex);
                        }
                    }

                    //yield sp_helpjava
                    if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Package))
                    {
                        OnProgress(new ProgressEventArgs("Fetching packages", 60));
                        try
                        {
                            FetchPackages(cmd, xml);
                        }
                        catch (Exception ex)
                        {
                            LogException(ex);
                        }
                    }

                    // Code is fetched also when only xml comment parsing is wanted, because the
                    // parser reads the code elements this step creates.
                    if (parseXmlComments || Util.ShouldFetchDDL(detail, platform))
                    {
                        OnProgress(new ProgressEventArgs("Fetching DDL", 65));
                        try
                        {
                            FetchCode(cmd, xml);
                        }
                        catch (Exception ex)
                        {
                            LogException(ex);
                        }
                    }
                    
                    //yield indexes if specified
                    if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Index))
                    {
                        OnProgress(new ProgressEventArgs("Fetching indexes", 25));
                        try
                        {
                            FetchIndexes(cmd, xml);
                        }
                        catch (Exception ex)
                        {
                            LogException(ex);
                        }
                    }

                    //yield types if specified
                    if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.UserDefinedType))
                    {
                        OnProgress(new ProgressEventArgs("Fetching types", 30));
                        try
                        {
                            FetchTypes(cmd, xml);
                        }
                        catch (Exception ex)
                        {
                            LogException(ex);
                        }
                    }

                    // parse xml comments if specified
                    if (this.parseXmlComments)
                    {
                        this.OnProgress(new ProgressEventArgs("Parsing xml comments", 67));
                        // This step has no try/catch of its own, so an exception here leaves
                        // GetXml instead of being logged.
                        Syrenor.SqlSpec.DatabaseSpecGenerator.DoParseXmlComments(xml);
                    }

                    //yield rows
                    if (sampleRowsTable > 0)
                    {
                        // This runs only when a table sample size is set. Views are sampled with
                        // the same count because FetchSampleRows walks every table element.
                        OnProgress(new ProgressEventArgs("Fetching sample rows", 70));
                        try
                        {
                            FetchSampleRows(cmd, xml);
                        }
                        catch (Exception ex)
                        {
                            LogException(ex);
                        }
                    }

                    // This step runs without a progress message, and only when a positive hour
                    // window is configured.
                    if (this.whatsNewHours > 0)
                    {
                        try
                        {
                            FetchWhatsNew(cmd, xml);
                        }
                        catch (Exception ex)
                        {
                            LogException(ex);
                        }
                    }

                    //yield dependencies if specified
                    if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Dependency))
                    {
                        OnProgress(new ProgressEventArgs("Fetching dependencies", 75));
                        try
                        {
                            FetchDependencies(cmd, xml);
                        }
                        catch (Exception ex)
                        {
                            LogException(ex);
                        }

                        // Text-based dependency parsing is reachable only when the Dependency
                        // detail is on as well. It runs after FetchCode, so the code elements
                        // already exist.
                        if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.ParseDdlForDependency))
                        {
                            // Maps each object type to the XPath of its code elements. FN matches
                            // the xtype that GetXtypeFromType gives to F objects.
                            Dictionary<string, string> DdlXPath = new Dictionary<string, string>();
                            DdlXPath.Add("V", "/database/table[@xtype='V']/code");
                            DdlXPath.Add("P", "/database/procedure[@xtype='P']/code");
                            DdlXPath.Add("FN", "/database/procedure[@xtype='FN']/code");
                            OnProgress(new ProgressEventArgs("Parsing DDL for dependencies", 75));
                            Syrenor.SqlSpec.Util.FetchDependenciesUsingRegularExpressions(xml, DdlXPath, this.platform);
                        }
                    }

                    OnProgress(new ProgressEventArgs("Fetching comments", 80));
                    try
                    {
                        // Extended properties are fetched regardless of the detail flags.
                        FetchExtendedProperties(cmd, xml);
                    }
                    catch (Exception ex)
                    {
                        LogException(ex);
                    }
                }
            }
            return xml;
        }

        /// <summary>
        /// Adds a trigger element under the table whose id equals the trigger's parentid, copying
        /// every query column as an attribute. That includes the isDelete, isUpdate and isInsert
        /// flags and the trigger's own id, which FetchCode later uses to attach its text. Excluded
        /// triggers, and triggers whose table has no element, are skipped.
        /// </summary>
        void FetchTriggers(IDbCommand c, XmlDocument xml)
        {
            // The datetime style fills the single placeholder of triggerQuery.
            c.CommandText = currentQuery = string.Format(triggerQuery, this.datetimeFormat);
            using (IDataReader r = c.ExecuteReader())
            {
                int parentidord = r.GetOrdinal("parentid");
                int nameord = r.GetOrdinal("name");
                int xtypeord = r.GetOrdinal("xtype");
                int fc = r.FieldCount;
                string name, xtype;
                while (r.Read())
                {
                    name = r.GetString(nameord);
                    xtype = r.GetString(xtypeord);
                    if (IsObjectExcluded(name, xtype, this.DatabaseName, this.ServerName))
                        continue;
                    // parentid can be NULL when no table points at the trigger; such a trigger
                    // is skipped.
                    if (r.IsDBNull(parentidord))
                        continue;
                    // Looks up the table by numeric id against the id attributes written by
                    // FetchObjects.
                    XmlNode table = xml.SelectSingleNode(string.Format("/database/table[@id={0}]", r.GetInt32(parentidord)));
                    if (table != null)
                    {
                        XmlElement trigger = xml.CreateElement("trigger");
                        for (int i = 0; i < fc; i++)
                        {
                            string columnName = r.GetName(i);
                            Util.GetCell(trigger, columnName, r, columnName);
                        }
                        table.AppendChild(trigger);
                    }
                }
            }
        }

        /// <summary>
        /// Adds dependencies from three sources: sysdepends rows, user-defined types used as column
        /// types, and each trigger or index under its table. The second and third sources read
        /// elements made by FetchTypes, FetchColumns, FetchTriggers and FetchIndexes, so GetXml
        /// calls this after them. Each AddDependency call passes the parent first and the dependent
        /// object second.
        /// </summary>
        void FetchDependencies(IDbCommand c, XmlDocument xml)
        {
            c.CommandText = currentQuery = string.Format(dependencyQuery, GetExcludedObjectsInTempTable());
            using (IDataReader r = c.ExecuteReader())
            {
                while (r.Read())
                {
                    string parentName = r.GetString(r.GetOrdinal("objName"));
                    string parentType = r.GetString(r.GetOrdinal("xtype"));
                    string childName = r.GetString(r.GetOrdinal("dependentObjectName"));
                    string childType = r.GetString(r.GetOrdinal("dependentObjectType"));
                    // Both sides are also passed through IsObjectExcluded with the database and
                    // server names, and a row is dropped if either side is excluded.
                    if (IsObjectExcluded(parentName, parentType, this.DatabaseName, this.ServerName) || IsObjectExcluded(childName, childType, this.DatabaseName, this.ServerName))
                        continue;
                    Util.AddDependency(xml, platform, this.ServerName, this.DatabaseName, parentName, parentType, platform, this.ServerName, this.DatabaseName, childName, childType);
                }
            }

            // table/view -> udt
            XmlNodeList udtNames = xml.SelectNodes("/database/userDefinedType/@name");
            for (int i = 0; i < udtNames.Count; i++)
            {
                // Finds tables and views with a column whose type attribute equals the type name.
                // The name goes into the XPath without surrounding quotes, so
                // FixStringForXpathAttribute has to produce the XPath literal.
                XmlNodeList tableThatUseUdt = xml.SelectNodes(string.Format("/database/table[column[@type={0}]]", Util.FixStringForXpathAttribute(udtNames[i].Value)));
                for (int j = 0; j < tableThatUseUdt.Count; j++)
                {
                    Util.AddDependency(xml, platform, this.ServerName, this.DatabaseName, udtNames[i].Value, "UDT", platform, this.ServerName, this.DatabaseName, ((XmlElement)tableThatUseUdt[j]).GetAttribute("name"), ((XmlElement)tableThatUseUdt[j]).GetAttribute("xtype"));
                }
            }

            // The same variable is reused for trigger and index elements. Each one gives a
            // dependency from its parent table, using that element's name and xtype, to itself,
            // using the name and xtype set by the trigger and index steps.
            udtNames = xml.SelectNodes("/database/table/trigger | /database/table/index");
            for (int i = 0; i < udtNames.Count; i++)
                Util.AddDependency(xml, platform, this.ServerName, this.DatabaseName, ((XmlElement)udtNames[i].ParentNode).GetAttribute("name"), ((XmlElement)udtNames[i].ParentNode).GetAttribute("xtype"), platform, this.ServerName, this.DatabaseName, ((XmlElement)udtNames[i]).GetAttribute("name"), ((XmlElement)udtNames[i]).GetAttribute("xtype"));
        }

        /// <summary>
        /// Appends one recentChange element per object to the root, with every column name
        /// lowercased: isNew becomes the attribute isnew, and xtype stays xtype. The exclusion list
        /// is not consulted here.
        /// </summary>
        void FetchWhatsNew(IDbCommand c, XmlDocument xml)
        {
            c.CommandText = currentQuery = string.Format(whatsNewQuery, whatsNewHours, this.datetimeFormat);
            using (IDataReader r = c.ExecuteReader())
            {
                int fc = r.FieldCount;
                while (r.Read())
                {
                    XmlElement recentChange = xml.CreateElement("recentChange");
                    for (int i = 0; i < fc; i++)
                    {
                        string columnName = r.GetName(i);
                        Util.GetCell(recentChange, columnName.ToLower(), r, columnName);
                    }
                    xml.DocumentElement.AppendChild(recentChange);
                }
            }
        }

        /// <summary>
        /// Runs select top N * against each table element's owner.name, which covers views too
        /// because both are table elements. Each row becomes a row element of col elements that
        /// hold only a value attribute. A failing table is reported through OnProgress and the loop
        /// moves on, so one unreadable table does not stop the others.
        /// </summary>
        void FetchSampleRows(IDbCommand c, XmlDocument xml)
        {
            string tableName = string.Empty;
            XmlNodeList tables = xml.SelectNodes("/database/table");
            for (int i = 0; i < tables.Count; i++)
            {
                tableName = tables[i].Attributes["name"].Value;
                try
                {
                    // Only sampleRowsTable sets the row count here, for views as well as tables.
                    c.CommandText = currentQuery = string.Format("select top {0} * from {1}", sampleRowsTable, tableName);
                    using (IDataReader r = c.ExecuteReader())
                    {
                        XmlElement rows = xml.CreateElement("rows");
                        while (r.Read())
                        {
                            XmlElement row = xml.CreateElement("row");
                            for (int j = r.FieldCount, k = 0; k < j; k++)
                            {
                                XmlElement cell = xml.CreateElement("col");
                                string value = null;
                                try
                                {
                                    // A NULL cell becomes the text NULL, and a cell that cannot be
                                    // read or converted gets the exception message instead. Either
                                    // way the row keeps one col per result column.
                                    value = (r.IsDBNull(k)) ? "NULL" : r.GetValue(k).ToString();
                                }
                                catch (Exception ex)
                                {
                                    value = ex.Message;
                                }
                                // Long values are cut to maxCharsForSampleRowCell characters plus
                                // an ellipsis. Example: a limit of 10 turns a 25-character value
                                // into its first 10 characters followed by three dots. A limit of
                                // 0 leaves only the dots for any non-empty value.
                                if (value.Length > maxCharsForSampleRowCell)
                                    value = value.Substring(0, maxCharsForSampleRowCell) + "...";
                                cell.SetAttribute("value", Util.ReplaceInvalidChars(value));
                                row.AppendChild(cell);
                            }
                            rows.AppendChild(row);
                        }
                        tables[i].AppendChild(rows);
                    }
                }
                catch (Exception ex)
                {
                    OnProgress(new ProgressEventArgs(string.Format("Unable to fetch sample rows for {0}, Error: {1}", tableName, ex.Message), 10));
                }
            }
        }

        /// <summary>
        /// Joins the syscomments chunks of each object into one string and adds it as a code
        /// element to the first element anywhere in the tree whose id attribute matches. Then, when
        /// ddlgen.bat can be found, it scripts each user table with it and adds that output as
        /// another code element.
        /// </summary>
        void FetchCode(IDbCommand c, XmlDocument xml)
        {
            c.CommandText = currentQuery = codeQuery;
            using (IDataReader r = c.ExecuteReader())
            {
                // xe is the element for the id being collected, curid is that id and code holds
                // the text gathered so far. They are flushed when the id changes and once more
                // after the loop.
                XmlNode xe = null;
                int codeOrd = r.GetOrdinal("code");
                int idOrd = r.GetOrdinal("id");
                StringBuilder code = new StringBuilder();
                int id = 0, curid = 0;
                while (r.Read())
                {
                    id = r.GetInt32(idOrd);
                    // A new id means the previous object's text is complete. With codeQuery
                    // ordered by id, this happens when the first chunk of the next object arrives.
                    if (id != curid)
                    {
                        if (xe != null)
                        {
                            // Text is attached only when the element has no code child yet, so an
                            // element that already holds code keeps it.
                            if (xe.SelectSingleNode("code") == null)
                            {
                                XmlElement codenode = xml.CreateElement("code");
                                codenode.InnerText = Util.ReplaceInvalidChars(code.ToString());
                                xe.AppendChild(codenode);
                            }
                        }
                        else
                        {   //unexpected
                        }
                        code.Remove(0, code.Length);
                        // An id with no element in the document leaves xe null, so its text is
                        // gathered and then dropped at the next id change. The id is quoted, so it
                        // is compared with the attribute value as a string.
                        xe = xml.SelectSingleNode(string.Format("//*[@id='{0}']", id));
                    }
                    if (!r.IsDBNull(codeOrd))
                        code.Append(r.GetString(codeOrd));
                    curid = id;
                }
                // The last object's text is attached here without the check for an existing code
                // child.
                if (xe != null)
                {   // handle last entry
                    XmlElement codenode = xml.CreateElement("code");
                    codenode.InnerText = Util.ReplaceInvalidChars(code.ToString());
                    xe.AppendChild(codenode);
                }
            }

            // When no usable path is configured, GetFullPath is asked for ddlgen.bat. A null
            // result keeps the old value, and the File.Exists test below then skips scripting.
            if (String.IsNullOrEmpty(this.ddlgenPath) || !File.Exists(this.ddlgenPath))
            {//not provided - search path
                string p = Util.GetFullPath("ddlgen.bat");
                if (p != null)
                    this.ddlgenPath = p;
            }

            if (File.Exists(this.ddlgenPath))
            {
                // Only elements with xtype U are scripted, which includes system tables because
                // FetchObjects maps S to U.
                XmlNodeList tables = xml.SelectNodes("/database/table[@xtype='U']");
                for (int i = 0; i < tables.Count; i++)
                {
                    string tableName = tables[i].Attributes["name"].Value;
                    using (Process p = new Process())
                    {
                        p.StartInfo.FileName = this.ddlgenPath;
                        p.StartInfo.UseShellExecute = false;
                        p.StartInfo.RedirectStandardOutput = true;
                        p.StartInfo.RedirectStandardError = true;
                        // Each value is wrapped in quotes so embedded spaces survive. -TU and -F%
                        // are passed unchanged, and -N names the table in owner.name form.
                        p.StartInfo.Arguments = string.Format(@" ""-U{0}"" ""-P{1}"" ""-D{2}"" ""-S{3}"" -TU -F% ""-N{4}""", ddlgenUser, ddlgenPass, this.DatabaseName, this.ddlgenServer, tableName);
                        StringBuilder errBuf = new StringBuilder();
                        // Standard error is read on another thread through this handler while
                        // standard output is read to the end on this thread. Reading both pipes
                        // this way keeps the child from blocking on a full error pipe. The lock
                        // guards the shared builder between the two threads.
                        p.ErrorDataReceived += delegate(object s, DataReceivedEventArgs ea) { if (ea.Data != null) lock (errBuf) { errBuf.AppendLine(ea.Data); } };
                        p.Start();
                        p.BeginErrorReadLine();
                        string output = p.StandardOutput.ReadToEnd();
                        // WaitForExit after ReadToEnd lets the process finish so ExitCode can be
                        // read.
                        p.WaitForExit();
                        if (p.ExitCode != 0)
                        {
                            // Standard error is collected as it arrives while the process runs.
                            string err;
                            lock (errBuf) { err = errBuf.ToString(); }
                            OnProgress(string.Format("ddlgen.bat failed scripting table {0}, error follows:\r\n\r\n{1}", tableName, err));
                            // On a non-zero exit code the error text is reported, but any standard
                            // output that was produced is still stored as the table's code.
                            if (String.IsNullOrEmpty(output))
                                continue;
                        }
                        XmlElement code = xml.CreateElement("code");
                        code.InnerText = Util.ReplaceInvalidChars(output);
                        tables[i].AppendChild(code);
                    }
                }
            }
        }

        /// <summary>
        /// Stores each row of sp_helpjava as a java element under the root. Column names are
        /// lowercased and spaces become underscores, so a column named A B becomes the attribute
        /// a_b.
        /// </summary>
        void FetchPackages(IDbCommand c, XmlDocument xml)
        {
            c.CommandText = currentQuery = "exec sp_helpjava";
            using (IDataReader r = c.ExecuteReader())
            {
                int fc = r.FieldCount;
                while (r.Read())
                {
                    XmlElement package = xml.CreateElement("java");
                    for (int i = 0; i < fc; i++)
                    {
                        string columnName = r.GetName(i);
                        Util.GetCell(package, columnName.ToLower().Replace(" ", "_"), r, columnName);
                    }
                    xml.DocumentElement.AppendChild(package);
                }
            }
        }

        /// <summary>
        /// Adds one userDefinedType element per type row, with xtype UDT. FetchDependencies later
        /// reads their name attributes to link each type to the tables that use it.
        /// </summary>
        void FetchTypes(IDbCommand c, XmlDocument xml)
        {
            c.CommandText = currentQuery = typesQuery;
            using (IDataReader r = c.ExecuteReader())
            {
                int fc = r.FieldCount;
                while (r.Read())
                {
                    XmlElement type = xml.CreateElement("userDefinedType");
                    type.SetAttribute("xtype", "UDT");
                    for (int i = 0; i < fc; i++)
                    {
                        string columnName = r.GetName(i);
                        Util.GetCell(type, columnName, r, columnName);
                    }
                    xml.DocumentElement.AppendChild(type);
                }
            }
        }

        /// <summary>
        /// Works in three passes over user tables. sp_helpindex creates the index elements, and the
        /// size query adds spaceUsedKb to them. indexDetailsQuery then adds status flags and row
        /// sizes and turns primary key and unique indexes into constraint elements. The passes must
        /// stay in this order because the later two only find elements the first one made.
        /// </summary>
        void FetchIndexes(IDbCommand c, XmlDocument xml)
        {
            XmlNodeList tables = xml.SelectNodes("/database/table[@xtype='U']");
            for (int i = 0; i < tables.Count; i++)
            {
                string tableName = tables[i].Attributes["name"].Value;
                if (String.IsNullOrEmpty(tableName))
                    continue;
                // Single quotes in owner.name are doubled so the name stays one string literal;
                // for example a'b becomes a''b.
                c.CommandText = currentQuery = string.Format("exec sp_helpindex '{0}'", tableName.Replace("'", "''"));
                using (IDataReader r = c.ExecuteReader())
                {
                    int fc = r.FieldCount;
                    while (r.Read())
                    {
                        XmlElement index = xml.CreateElement("index");
                        // The first result column is used as the index name, which the later
                        // passes match on.
                        index.SetAttribute("name", Util.ReplaceInvalidChars(r.GetString(0)));
                        index.SetAttribute("xtype", "INDEX");
                        for (int j = 0; j < fc; j++)
                        {
                            string columnName = r.GetName(j);
                            Util.GetCell(index, columnName, r, columnName);
                        }
                        tables[i].AppendChild(index);
                    }
                }
            }

            // Picks the size query by version; a version of 0 runs the before-15 query.
            c.CommandText = currentQuery = version < 15 ? indexSizesBefore15 : indexSizes15;
            using (IDataReader r = c.ExecuteReader())
            {
                int parentidOrd = r.GetOrdinal("parentid");
                int nameOrd = r.GetOrdinal("name");
                while (r.Read())
                {
                    int parentid = r.GetInt32(parentidOrd);
                    string indexName = r.GetString(nameOrd);
                    // Only index elements created by the first pass are updated; rows for other
                    // tables, or for views, are ignored.
                    XmlElement index = xml.SelectSingleNode(string.Format("/database/table[@id={0}]/index[@name={1}]", parentid, Util.FixStringForXpathAttribute(indexName))) as XmlElement;
                    if (index != null)
                    {
                        Util.GetCell(index, "spaceUsedKb", r, "spaceUsedKb");
                    }
                }
            }

            c.CommandText = currentQuery = indexDetailsQuery;
            using (IDataReader r = c.ExecuteReader())
            {
                int fc = r.FieldCount;
                int tableNameOrd = r.GetOrdinal("tablename");
                int indexNameOrd = r.GetOrdinal("name");
                int pkOrd = r.GetOrdinal("isPrimaryKey");
                int uniqOrd = r.GetOrdinal("isUnique");

                while (r.Read())
                {
                    // check for table first
                    bool isIndeed = false;
                    // Looks for the index element with this table name and index name. Both values
                    // pass through FixStringForXpathAttribute because they go into the XPath
                    // without quotes.
                    XmlElement table = xml.SelectSingleNode(string.Format("/database/table[@name={0}]/index[@name={1}]", Util.FixStringForXpathAttribute(r.GetString(tableNameOrd)), Util.FixStringForXpathAttribute(r.GetString(indexNameOrd)))) as XmlElement;
                    // When no index element matches, the row is matched against the table element
                    // itself if the index row's name equals the table's short name. The flags and
                    // row sizes then land on that table or view element.
                    if (table == null)
                    {
                        // check for view next
                        table = xml.SelectSingleNode(string.Format("/database/table[@name={0} and @shortname={1}]", Util.FixStringForXpathAttribute(r.GetString(tableNameOrd)), Util.FixStringForXpathAttribute(r.GetString(indexNameOrd)))) as XmlElement;
                    }
                    else
                    {
                        isIndeed = true;
                    }
                    if (table != null) // it's null if excluded system obj
                    {
                        // Copies every column after name, abortOnDupe through minrowsize, so the
                        // column order of indexDetailsQuery decides what is copied.
                        for (int i = indexNameOrd + 1; i < fc; i++)
                        {
                            string columnName = r.GetName(i);
                            Util.GetCell(table, columnName, r, columnName);
                        }
                    }
                    int pk = r.GetInt32(pkOrd);
                    int uniq = r.GetInt32(uniqOrd);
                    // Constraints are made only for rows matched to an index element, because only
                    // then does table point at an index whose index_keys attribute came from
                    // sp_helpindex.
                    if (isIndeed)
                    {
                        if (pk == 1 || uniq == 1)
                        {
                            // One constraint is added per key column, under the table that holds
                            // the index. Example: index_keys of a, b on a primary key gives two
                            // constraint elements with colName a and b, each with isPrimaryKey 1.
                            string[] cols = table.GetAttribute("index_keys").Split(',');
                            foreach (string col in cols)
                            {
                                XmlElement c1 = xml.CreateElement("constraint");
                                Util.GetCell(c1, "name", r, "name");
                                c1.SetAttribute("isPrimaryKey", pk.ToString());
                                c1.SetAttribute("isUnique", uniq.ToString());
                                c1.SetAttribute("colName", Util.ReplaceInvalidChars(col.Trim()));
                                table.ParentNode.AppendChild(c1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds every default as a default element under the root, with its code. When its table
        /// has an element, it also records a default-to-table dependency and writes the default's
        /// value and name onto the matching column. The column lookup by ordinal needs FetchColumns
        /// to have run first.
        /// </summary>
        void FetchDefaults(IDbCommand c, XmlDocument xml)
        {
            c.CommandText = currentQuery = defaultQuery;
            using (IDataReader r = c.ExecuteReader())
            {
                int fc = r.FieldCount;

                int colNameOrd = r.GetOrdinal("tableName");
                int colNumOrd = r.GetOrdinal("ordinal");
                int codeOrd = r.GetOrdinal("code");
                string tableName = null;
                XmlNode tableNode = null;
                while (r.Read())
                {
                    string _tableName = r.GetString(colNameOrd);
                    // The table element is looked up again only when the table name differs from
                    // the previous row's.
                    if (_tableName != tableName)
                    {
                        // The name is placed inside single quotes in the XPath.
                        tableNode = xml.SelectSingleNode(string.Format("/database/table[@name='{0}']", _tableName));
                        tableName = _tableName;
                    }

                    XmlElement def = xml.CreateElement("default");
                    def.SetAttribute("xtype", "D");
                    Util.GetCell(def, "name", r, "name");
                    Util.GetCell(def, "colName", r, "colName");
                    Util.GetCell(def, "ordinal", r, "ordinal");
                    Util.GetCell(def, "tableName", r, "tableName");
                    Util.GetCell(def, "id", r, "id");
                    XmlElement code = xml.CreateElement("code");
                    code.InnerText = Util.ReplaceInvalidChars(r.GetString(codeOrd));
                    def.AppendChild(code);
                    xml.DocumentElement.AppendChild(def);
                    if (tableNode != null)
                    {
                        Util.AddDependency(xml, platform, this.ServerName, this.DatabaseName, r.GetString(r.GetOrdinal("name")), "D", platform, this.ServerName, this.DatabaseName, Util.ReplaceInvalidChars(_tableName), "U");

                        int colNumVal = Convert.ToInt32(r.GetValue(colNumOrd));
                        XmlElement col = tableNode.SelectSingleNode(string.Format("column[@ordinal={0}]", colNumVal)) as XmlElement;
                        if (col != null)
                        {
                            string codeVal = r.GetString(codeOrd);
                            // The value is everything after the first newline followed by as.
                            // Example: the text create default d1, then a newline, then as 0,
                            // yields 0. Without that sequence the whole text is stored.
                            int i = codeVal.IndexOf("\nas ");
                            if (i > -1)
                                col.SetAttribute("defaultValue", Util.ReplaceInvalidChars(codeVal.Substring(i + ("\nas ").Length)));
                            else
                                col.SetAttribute("defaultValue", Util.ReplaceInvalidChars(codeVal));
                            // defaultName comes from the name column, the owner-qualified name of
                            // the default.
                            Util.GetCell(col, "defaultName", r, "name");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a constraint element with hasCheck 1 and the check's text under its table. It also
        /// records a dependency from the check, typed R, to that table. Rows for tables with no
        /// element are skipped entirely, including the dependency.
        /// </summary>
        void FetchCheckConstraints(IDbCommand c, XmlDocument xml)
        {
            c.CommandText = currentQuery = checkQuery;
            using (IDataReader r = c.ExecuteReader())
            {
                int tableNameOrd = r.GetOrdinal("tableName");
                int codeOrd = r.GetOrdinal("code");
                int checkNameOrd = r.GetOrdinal("checkName");

                string table = null;
                XmlNode tableNode = null;
                while (r.Read())
                {
                    string _table = r.GetString(tableNameOrd);
                    if (_table != table)
                    {
                        tableNode = xml.SelectSingleNode(string.Format("/database/table[@name='{0}']", _table));
                        table = _table;
                    }
                    if (tableNode != null)
                    {
                        XmlElement constraint = xml.CreateElement("constraint");
                        constraint.SetAttribute("hasCheck", "1");
                        Util.GetCell(constraint, "name", r, "checkName");
                        constraint.SetAttribute("tableName", Util.ReplaceInvalidChars(_table));
                        XmlElement code = xml.CreateElement("code");
                        code.InnerText = Util.ReplaceInvalidChars(r.GetString(codeOrd));
                        constraint.AppendChild(code);
                        tableNode.AppendChild(constraint);
                        Util.AddDependency(xml, platform, this.ServerName, this.DatabaseName, r.GetString(checkNameOrd), "R", platform, this.ServerName, this.DatabaseName, _table, "U");
                    }
                }
            }
        }

        /// <summary>
        /// For each reference row with a table element, adds one constraint element per used key
        /// column pair. Each element carries all query columns plus isForeignKey 1. When both
        /// columns resolve by ordinal, it also gets refColumn and colName, which depend on
        /// FetchColumns having run.
        /// </summary>
        void FetchForeignKeys(IDbCommand c, XmlDocument xml)
        {
            c.CommandText = currentQuery = foreignkeyQuery;
            using (IDataReader r = c.ExecuteReader())
            {
                int fc = r.FieldCount;
                int tablenameOrd = r.GetOrdinal("tablename");
                int refTableOrd = r.GetOrdinal("refTable");
                string table = null;
                XmlNode tableNode = null;
                while (r.Read())
                {
                    string name = r.GetString(tablenameOrd);
                    string refname = r.GetString(refTableOrd);
                    if (name != table)
                    {
                        tableNode = xml.SelectSingleNode(string.Format("/database/table[@name='{0}']", name));
                        table = name;
                    }
                    if (tableNode != null)
                    {
                        // Walks the sixteen slots and stops at the first pair with a NULL on
                        // either side; for example, a two-column key gives two constraint
                        // elements.
                        for (int i = 1; i <= 16; i++)
                        {
                            string colName = "col" + i.ToString();
                            string refColName = "refcol" + i.ToString();
                            if (r.IsDBNull(r.GetOrdinal(colName)) || r.IsDBNull(r.GetOrdinal(refColName)))
                                break;
                            XmlElement constraint = xml.CreateElement("constraint");
                            constraint.SetAttribute("isForeignKey", "1");
                            for (int j = 0; j < fc; j++)
                            {
                                string columnName = r.GetName(j);
                                Util.GetCell(constraint, columnName, r, columnName);
                            }
                            tableNode.AppendChild(constraint);
                            int col = Convert.ToInt32(r.GetValue(r.GetOrdinal(colName)));
                            int refCol = Convert.ToInt32(r.GetValue(r.GetOrdinal(refColName)));

                            // The referenced column name is looked up among user tables only, by
                            // the referenced table's name and the column's ordinal. The local
                            // column name is then looked up by ordinal under the current table
                            // element.
                            XmlNode refColName2 = xml.SelectSingleNode(string.Format("/database/table[@xtype='U' and @name={0}]/column[@ordinal={1}]/@name", Util.FixStringForXpathAttribute(refname), refCol));
                            if (refColName2 != null)
                            {
                                XmlNode colName2 = tableNode.SelectSingleNode(string.Format("column[@ordinal={0}]/@name", col));
                                if (colName2 != null)
                                {
                                    constraint.SetAttribute("refColumn", refColName2.Value);
                                    constraint.SetAttribute("colName", colName2.Value);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads sp_sproc_columns for all procedures and adds a param element under the procedure's
        /// element for every row except the RETURN_VALUE one. The mode column is renamed to inOut,
        /// and isResult is set to NO.
        /// </summary>
        void FetchParameters(IDbCommand c, XmlDocument xml)
        {
            c.CommandText = currentQuery = "exec sp_sproc_columns";
            using (IDataReader r = c.ExecuteReader())
            {
                string owner = null, sprocname = null;
                XmlNode sprocnode = null;
                int fc = r.FieldCount;
                int ownerOrd = r.GetOrdinal("procedure_owner");
                int nameOrd = r.GetOrdinal("procedure_name");
                int columName = r.GetOrdinal("column_name");
                while (r.Read())
                {
                    string _owner = r.GetString(ownerOrd);
                    string _sprocname = r.GetString(nameOrd);
                    // Anything from the first semicolon on is cut off and the owner is prefixed,
                    // so owner dbo and name p1;1 give dbo.p1. That matches the name attribute
                    // written by FetchObjects.
                    int i = _sprocname.IndexOf(";");
                    if (i > -1)
                        _sprocname = _sprocname.Substring(0, i);
                    _sprocname = string.Format(twoPartName, _owner, _sprocname);
                    if (_sprocname != sprocname)
                    {
                        // The procedure element is looked up only when the qualified name differs
                        // from the previous row's; rows for procedures without an element are
                        // skipped.
                        sprocnode = xml.SelectSingleNode(string.Format("/database/procedure[@name='{0}']", _sprocname));
                        sprocname = _sprocname;
                    }
                    if (sprocnode != null)
                    {
                        string name = r.GetString(columName);
                        if (name != "RETURN_VALUE")
                        {
                            XmlElement param = xml.CreateElement("param");
                            param.SetAttribute("name", Util.ReplaceInvalidChars(name));
                            param.SetAttribute("isResult", "NO");
                            for (int j = 0; j < fc; j++)
                            {
                                string columnName = r.GetName(j);
                                if (columnName == "mode")
                                    Util.GetCell(param, "inOut", r, columnName);
                                else
                                    Util.GetCell(param, columnName, r, columnName);
                            }
                            sprocnode.AppendChild(param);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a column element under each table or view element for every syscolumns row, copying
        /// all query columns. That includes ordinal, which FetchDefaults and FetchForeignKeys later
        /// match on.
        /// </summary>
        void FetchColumns(IDbCommand c, XmlDocument xml)
        {
            // With omitSystemObjects set, the extra type is ZZZZ, which matches none of the type
            // codes here, so only tables and views are read. Otherwise S adds the columns of
            // system tables.
            c.CommandText = currentQuery = string.Format(columnsQuery, this.omitSystemObjects ? "ZZZZ" : "S");
            int tableId = 0;
            XmlNode tableNode = null;
            // Only this step sets the configured timeout on the shared command, and the setting
            // stays in force for every step after it.
            c.CommandTimeout = this.timeout;
            using (IDataReader r = c.ExecuteReader())
            {
                int fc = r.FieldCount;
                while (r.Read())
                {
                    // Position 1 is the id column of columnsQuery.
                    int parentId = r.GetInt32(1);
                    if (parentId != tableId)
                    {
                        tableNode = xml.SelectSingleNode(string.Format("/database/table[@id='{0}']", parentId));
                        tableId = parentId;
                    }
                    if (tableNode != null)
                    {
                        XmlElement column = xml.CreateElement("column");
                        for (int i = 0; i < fc; i++)
                        {
                            string columnName = r.GetName(i);
                            Util.GetCell(column, columnName, r, columnName);
                        }
                        tableNode.AppendChild(column);
                    }
                }
            }
        }

        /// <summary>
        /// Creates one element per object under the root, named by its type: table, procedure, rule
        /// or unknown. Every query column becomes an attribute, and xtype is replaced by the mapped
        /// code. A second query then adds rowcount, datasizeKB and indexsizeKB to the table
        /// elements by id.
        /// </summary>
        void FetchObjects(IDbCommand c, XmlDocument xml)
        {
            // Fills the three placeholders of objectsQuery: the datetime style, the extra object
            // type (ZZZZ or S) and the excluded-objects SQL for #t.
            c.CommandText = this.currentQuery = string.Format(objectsQuery, this.datetimeFormat, this.omitSystemObjects ? "ZZZZ" : "S", GetExcludedObjectsInTempTable());
            using (IDataReader r = c.ExecuteReader())
            {
                int fc = r.FieldCount;
                int xtypeOrd = r.GetOrdinal("xtype");
                int nameOrd = r.GetOrdinal("name");

                while (r.Read())
                {
                    // Trimmed so that fixed-width type codes, such as U followed by a space, match
                    // the switch cases in the mapping methods.
                    string name = r.GetString(nameOrd).Trim();
                    string xtype = r.GetString(xtypeOrd).Trim();
                    if (IsObjectExcluded(name, xtype, this.DatabaseName, this.ServerName))
                        continue;
                    string elemName = GetElementNameFromType(xtype);
                    XmlElement e = xml.CreateElement(elemName);
                    for (int i = 0; i < fc; i++)
                    {
                        string columnName = r.GetName(i);
                        Util.GetCell(e, columnName, r, columnName);
                    }
                    // Written after the copy loop, so the mapped value replaces any raw xtype
                    // copied from the query; for example, S becomes U and F becomes FN.
                    e.SetAttribute("xtype", GetXtypeFromType(xtype));
                    xml.DocumentElement.AppendChild(e);
                }
            }

            // sizes
            c.CommandText = currentQuery = string.Format(version >= 15 ? objectSizes15 : objectSizesBefore15, this.omitSystemObjects ? "ZZZZ" : "S");
            using (IDataReader r = c.ExecuteReader())
            {
                int idOrd = r.GetOrdinal("id");
                while (r.Read())
                {
                    int tableId = r.GetInt32(idOrd);
                    // Sizes land only on table elements whose id matches; rows for ids without an
                    // element are skipped.
                    XmlElement table = xml.SelectSingleNode(string.Format("/database/table[@id={0}]", tableId)) as XmlElement;
                    if (table != null)
                    {
                        Util.GetCell(table, "rowcount", r, "rowcount");
                        Util.GetCell(table, "datasizeKB", r, "datasizeKB");
                        Util.GetCell(table, "indexsizeKB", r, "indexsizeKB");
                    }
                }
            }
        }

        /// <summary>
        /// Sets the server, version, name and currentTime attributes on the root, and stores
        /// ServerName, DatabaseName and version for the later steps. It then adds serverProperty
        /// rows from sp_helpconfig and serverInfo rows from sp_server_info, and writes the
        /// sp_helpdb columns as root attributes.
        /// </summary>
        void FetchProperties(IDbCommand c, XmlDocument xml)
        {
            // currentTime uses the local clock and the culture format of the machine running this
            // code.
            xml.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());
            c.CommandText = currentQuery = "select @@servername, @@version, db_name()";
            using (IDataReader r = c.ExecuteReader())
            {
                if (r.Read())
                {
                    // A NULL server name becomes unknown.
                    ServerName = r.IsDBNull(0) ? "unknown" : Util.ReplaceInvalidChars(r.GetString(0));
                    xml.DocumentElement.SetAttribute("server", ServerName);
                    DatabaseName = r.GetString(2);
                    string vers = r.GetString(1);
                    try
                    {
                        // The version number is taken as the second slash-separated part of
                        // @@version. If there is no such part, or it does not parse, version keeps
                        // its previous value.
                        string[] vers2 = vers.Split('/');
                        if (vers2.Length > 1)
                            this.version = Convert.ToDouble(vers2[1]);
                    }
                    catch { }
                    xml.DocumentElement.SetAttribute("version", Util.ReplaceInvalidChars(vers));
                }
                else
                {
                    // With no row returned, the database name falls back to the connection's
                    // Database property.
                    DatabaseName = c.Connection.Database;
                }
            }
            xml.DocumentElement.SetAttribute("name", Util.ReplaceInvalidChars(DatabaseName));

            try
            {
                // When available, @@version_as_integer divided by 1000 replaces the parsed value,
                // so 15000 gives 15.0. If the query fails, the value parsed from @@version stays.
                c.CommandText = currentQuery = "select @@version_as_integer";
                using (IDataReader r = c.ExecuteReader())
                {
                    if (r.Read())
                    {
                        int a = r.GetInt32(0);
                        this.version = a / 1000.0;
                    }
                }
            }
            catch {  }

            c.CommandText = currentQuery = "exec sp_helpconfig '%'";
            using (IDataReader r = c.ExecuteReader())
            {
                int fc = r.FieldCount;
                while (r.Read())
                {
                    XmlElement elem = xml.CreateElement("serverProperty");
                    for (int i = 0; i < fc; i++)
                    {
                        string columnName = r.GetName(i);
                        // Spaces are removed from column names to form attribute names, so a
                        // column named A B becomes AB.
                        Util.GetCell(elem, columnName.Replace(" ", ""), r, columnName);
                    }
                    xml.DocumentElement.AppendChild(elem);
                }
            }

            c.CommandText = currentQuery = "exec sp_server_info";
            using (IDataReader r = c.ExecuteReader())
            {
                int fc = r.FieldCount;
                while (r.Read())
                {
                    XmlElement elem = xml.CreateElement("serverInfo");
                    for (int i = 0; i < fc; i++)
                    {
                        string columnName = r.GetName(i);
                        Util.GetCell(elem, columnName.Replace(" ", ""), r, columnName);
                    }
                    xml.DocumentElement.AppendChild(elem);
                }
            }

            // Quotes in the database name are doubled to keep it one literal, and a null name
            // gives empty quotes.
            c.CommandText = currentQuery = string.Format("exec sp_helpdb '{0}'", DatabaseName == null ? null : DatabaseName.Replace("'", "''"));
            using (IDataReader r = c.ExecuteReader())
            {
                int fc = r.FieldCount;
                while (r.Read())
                {
                    for (int i = 0; i < fc; i++)
                    {
                        string columnName = r.GetName(i);
                        // Each column of each row is written as an attribute of the root element
                        // itself, not of a child.
                        Util.GetCell(xml.DocumentElement, columnName, r, columnName);
                    }
                }
            }
        }

        /// <summary>
        /// Maps trimmed type codes to element names. S, U and V become table, so system tables and
        /// views are handled like tables by the later steps. P, F and XP become procedure; D, R and
        /// TR get their own names; any other code gives unknown.
        /// </summary>
        string GetElementNameFromType(string type)
        {
            switch (type)
            {
                case "S":
                case "U":
                case "V":
                    return "table";
                case "P":
                case "F":
                case "XP":
                    return "procedure";
                case "D":
                    return "default";
                case "R":
                    return "rule";
                case "TR":
                    return "trigger";
                default:
                    return "unknown";
            }
        }

        /// <summary>
        /// Maps type codes to the xtype values stored in the document. D, R, TR, U, V and P stay as
        /// they are, S becomes U, F becomes FN and XP becomes X, and an unlisted code gives
        /// unknown. Because system tables get U, XPath filters on xtype U include them.
        /// </summary>
        static string GetXtypeFromType(string type)
        {
            switch (type)
            {
                case "D":
                case "R":
                case "TR":
                case "U":
                case "V":
                case "P":
                    return type;
                case "S":
                    return "U";
                case "F":
                    return "FN";
                case "XP":
                    return "X";
                default:
                    return "unknown";
            }
        }

        /// <summary>
        /// Loads Sybase.Data.AseClient.dll from the directory of the executing assembly and creates
        /// an AseConnection with the connection string through reflection, without opening it. A
        /// load failure throws, and if the type is not found the result is null.
        /// </summary>
        internal static IDbConnection GetAseConnection(string connstr)
        {
            Assembly a = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Sybase.Data.AseClient.dll"));
            return a.CreateInstance("Sybase.Data.AseClient.AseConnection", false, BindingFlags.CreateInstance, null, new object[] { connstr }, null, null) as IDbConnection;
        }

        internal static bool IsAseClientInstalled()
        {
            try
            {
                // The connection is only constructed, never opened. The result therefore reflects
                // whether the client assembly loads and the constructor runs, not whether any
                // server is reachable.
                IDbConnection c = GetAseConnection("Data Source=MYSERVER;Port=5000;Database=MYDATABASE;Uid=user;Pwd=pass");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Splits connectionStrings on delim, opens each one in turn with GetOpenConnection and
        /// collects a DatabaseObject for each row of allObjectsQuery. A null or empty string gives
        /// an empty list. An exception from opening any connection leaves this method, and the
        /// objects gathered so far are discarded.
        /// </summary>
        internal static List<DatabaseObject> GetAllObjects(string connectionStrings, char delim)
        {
            List<DatabaseObject> list = new List<DatabaseObject>();
            if (!string.IsNullOrEmpty(connectionStrings))
            {
                foreach (string connstr in connectionStrings.Split(delim))
                {
                    using (IDbConnection conn = GetOpenConnection(connstr))
                    {
                        using (IDbCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = allObjectsQuery;
                            using (IDataReader r = cmd.ExecuteReader())
                            {
                                while (r.Read())
                                {
                                    // The raw type is trimmed before mapping, so padded codes map
                                    // the same way as in FetchObjects.
                                    list.Add(new DatabaseObject(Visible.Platform.Sybase, r.GetString(0), r.GetString(1), GetXtypeFromType(r.GetString(2).Trim()), r.GetString(3)));
                                }
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Tries three clients in turn with the same connection string: AseClient loaded by
        /// reflection, then OLE DB, then ODBC, and returns the first that opens. Only when all
        /// three fail does it throw, with every error message and the connection string passed
        /// through Util.CleanConnectionString.
        /// </summary>
        public static IDbConnection GetOpenConnection(string connstr)
        {
            try
            {
                Assembly dll = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Sybase.Data.AseClient.dll"));
                IDbConnection conn = dll.CreateInstance("Sybase.Data.AseClient.AseConnection", false, BindingFlags.CreateInstance, null, new object[] { connstr }, null, null) as IDbConnection;
                // If the type is not found, conn is null and this call throws
                // NullReferenceException, which is caught like any other failure and leads to the
                // OLE DB attempt.
                conn.Open();
                return conn;
            }
            catch (Exception ex1)
            {
                try
                {
                    OleDbConnection conn = new OleDbConnection(connstr);
                    conn.Open();
                    return conn;
                }
                catch (Exception ex2)
                {
                    try
                    {
                        OdbcConnection conn = new OdbcConnection(connstr);
                        conn.Open();
                        return conn;
                    }
                    catch (Exception ex3)
                    {
                        string msg = string.Format(@"
Failed to connect to Sybase ASE using either AseClient, OLEDB, or ODBC using connection string:

{0}

AseClient error was:

{1}

OLEDB error was:

{2}

ODBC error was:

{3}",
                        Util.CleanConnectionString(connstr), ex1.Message, ex2.Message, ex3.Message);
                        throw new ApplicationException(msg);
                    }
                }
            }
        }
    }
}
