/*
 * Builds an XmlDocument rooted at a database element that describes one SQL Server database, by
 * running catalog queries over a single connection and a single command whose parameters stay the
 * same for every query. GetXml runs the steps in a fixed order: database properties first, because
 * they set ServerName, DatabaseName and majorVersion; server-level data once per server; then the
 * objects whose id or name attributes later steps use to find where columns, parameters,
 * constraints, indexes, triggers, permissions and code belong. SMO scripts, sample rows,
 * dependencies and extended properties are merged in last. Each step goes through Step, so a
 * failing query is logged and the rest still run. GetAllObjects is separate: it lists the objects
 * of several connections for the exclusion list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
    /// <summary>
    /// Builds the xml description of a SQL Server database (2005 or later) from its catalog
    /// views. Objects are named [schema].[object]; DDL comes through SMO (SmoScripter) and
    /// machine data through WMI (WmiDoc).
    /// </summary>
    internal class SqlServerDoc : DocBase
    {
        #region Queries

        private const string propertiesQuery = @"
select
     coalesce(@@servername, convert(sysname, serverproperty('ServerName'))) as server
    ,db_name() as name
    ,convert(nvarchar(128), serverproperty('ProductVersion')) as productVersion
    ,convert(nvarchar(128), serverproperty('MachineName')) as machineName
    ,@@version as version";

        /// <summary>
        /// Every column is copied onto the root element.
        /// </summary>
        private const string databasePropertiesQuery = @"
select
     suser_sname(d.owner_sid) as owner
    ,convert(nvarchar(50), d.create_date, @dateFormat) as created
    ,d.compatibility_level as compatibilityLevel
    ,d.collation_name as collation
    ,d.user_access_desc as userAccess
    ,d.state_desc as status
    ,d.recovery_model_desc as recovery
    ,d.page_verify_option_desc as pageVerify
    ,d.is_read_only as isReadOnly
    ,d.is_auto_close_on as autoClose
    ,d.is_auto_shrink_on as autoShrink
    ,d.is_auto_create_stats_on as autoCreateStatistics
    ,d.is_auto_update_stats_on as autoUpdateStatistics
    ,d.is_ansi_null_default_on as ansiNullDefault
    ,d.is_ansi_nulls_on as ansiNulls
    ,d.is_ansi_padding_on as ansiPadding
    ,d.is_ansi_warnings_on as ansiWarnings
    ,d.is_arithabort_on as arithmeticAbort
    ,d.is_concat_null_yields_null_on as nullConcat
    ,d.is_numeric_roundabort_on as numericRoundAbort
    ,d.is_quoted_identifier_on as quotedIdentifiers
    ,d.is_recursive_triggers_on as recursiveTriggers
    ,d.is_cursor_close_on_commit_on as closeCursorsOnCommit
    ,d.is_local_cursor_default as localCursorsDefault
    ,d.is_fulltext_enabled as fullText
    ,d.is_in_standby as inStandby
    ,d.is_published as published
    ,d.is_subscribed as subscribed
    ,d.is_sync_with_backup as syncWithBackup
from sys.databases d
where d.database_id = db_id()";

        /// <summary>
        /// Sizes are stored in 8 KB pages, hence the multiplication, done in bigint so that it
        /// cannot overflow int. A max_size of -1 is passed through unchanged. Growth is reported
        /// either as a percentage or converted from pages: growth 10 with is_percent_growth = 1
        /// gives '10%'; growth 128 otherwise gives '1024 KB'.
        /// </summary>
        private const string filesQuery = @"
select
     f.name
    ,f.physical_name as fileName
    ,f.type_desc as type
    ,ds.name as fileGroup
    ,convert(bigint, f.size) * 8 as sizeKB
    ,case f.max_size when -1 then -1 else convert(bigint, f.max_size) * 8 end as maxSizeKB
    ,case when f.is_percent_growth = 1 then convert(varchar(20), f.growth) + '%'
          else convert(varchar(20), convert(bigint, f.growth) * 8) + ' KB' end as growth
from sys.database_files f
left join sys.data_spaces ds on ds.data_space_id = f.data_space_id
order by f.file_id";

        /// <summary>
        /// {0} is the batch that fills #t with the excluded objects. Defaults of type D are the
        /// stand-alone ones (create default); default constraints have a parent.
        /// </summary>
        private const string objectsQuery = @"
if object_id('tempdb..#t') is not null drop table #t
{0}
select
     '[' + s.name + '].[' + o.name + ']' as name
    ,o.name as shortname
    ,s.name as [schema]
    ,o.object_id as id
    ,rtrim(o.type) as xtype
    ,convert(nvarchar(50), o.create_date, @dateFormat) as created
    ,convert(nvarchar(50), o.modify_date, @dateFormat) as modified
    ,sn.base_object_name as baseObject
    ,(select type_name(p.user_type_id) from sys.all_parameters p where p.object_id = o.object_id and p.parameter_id = 0) as returnType
from sys.all_objects o
join sys.schemas s on s.schema_id = o.schema_id
left join sys.synonyms sn on sn.object_id = o.object_id
left join #t x on x.owner collate database_default = s.name and x.name collate database_default = o.name and x.xtype collate database_default = rtrim(o.type)
where (o.type in ('U','V','P','X','PC','FN','IF','TF','FS','FT','AF','R','SN') or (o.type = 'D' and o.parent_object_id = 0))
and (@omitSystem = 0 or o.is_ms_shipped = 0)
and x.name is null
order by o.type, s.name, o.name

drop table #t";

        /// <summary>
        /// Rows are counted once per partition (in-row allocation unit); pages are 8 KB.
        /// </summary>
        private const string sizesQuery = @"
select
     p.object_id as id
    ,sum(case when p.index_id < 2 and a.type = 1 then p.rows else 0 end) as [rowcount]
    ,sum(case when p.index_id < 2 then a.used_pages else 0 end) * 8 as datasizeKB
    ,sum(case when p.index_id > 1 then a.used_pages else 0 end) * 8 as indexsizeKB
from sys.partitions p
join sys.allocation_units a on a.container_id = case a.type when 2 then p.partition_id else p.hobt_id end
group by p.object_id";

        /// <summary>
        /// parentId is the object_id, which FetchRows matches against the id attribute of elements
        /// under objectsXPath. For nchar and nvarchar, length halves max_length because those types
        /// store 2 bytes per character, while bytes keeps the raw value: nvarchar(50) gives length
        /// 50 and bytes 100. A max_length of -1 is not halved, so nvarchar(max) keeps -1.
        /// </summary>
        private const string columnsQuery = @"
select
     c.object_id as parentId
    ,c.name
    ,c.column_id as ordinal
    ,t.name as type
    ,type_name(c.system_type_id) as baseType
    ,case when type_name(c.system_type_id) in ('nchar', 'nvarchar') and c.max_length > 0 then c.max_length / 2 else c.max_length end as length
    ,c.max_length as bytes
    ,c.precision as [precision]
    ,c.scale
    ,c.is_nullable as allowNull
    ,c.is_identity as isIdentity
    ,convert(nvarchar(50), ic.seed_value) as seed
    ,convert(nvarchar(50), ic.increment_value) as increment
    ,c.is_computed as isComputed
    ,cc.definition as formula
    ,c.is_rowguidcol as isRowGuid
    ,c.collation_name as collation
    ,object_name(c.default_object_id) as defaultName
    ,object_definition(c.default_object_id) as defaultValue
    ,object_name(c.rule_object_id) as ruleName
from sys.all_columns c
join sys.all_objects o on o.object_id = c.object_id
join sys.types t on t.user_type_id = c.user_type_id
left join sys.computed_columns cc on cc.object_id = c.object_id and cc.column_id = c.column_id
left join sys.identity_columns ic on ic.object_id = c.object_id and ic.column_id = c.column_id
where o.type in ('U','V','IF','TF','FT')
and (@omitSystem = 0 or o.is_ms_shipped = 0)
order by c.object_id, c.column_id";

        /// <summary>
        /// Parameter 0 is a function's return value; the objects query reads it as returnType.
        /// </summary>
        private const string parametersQuery = @"
select
     p.object_id as parentId
    ,p.name
    ,p.parameter_id as ordinal
    ,t.name as type
    ,case when type_name(p.system_type_id) in ('nchar', 'nvarchar') and p.max_length > 0 then p.max_length / 2 else p.max_length end as length
    ,p.precision as [precision]
    ,p.scale
    ,case when p.is_output = 1 then 'INOUT' else 'IN' end as inOut
    ,p.has_default_value as hasDefault
    ,'NO' as isResult
from sys.all_parameters p
join sys.all_objects o on o.object_id = p.object_id
join sys.types t on t.user_type_id = p.user_type_id
where p.parameter_id > 0
and (@omitSystem = 0 or o.is_ms_shipped = 0)
order by p.object_id, p.parameter_id";

        /// <summary>
        /// One constraint element per key column, as DocBase.GetOrderByClause and
        /// ConnectedGraphViz read them.
        /// </summary>
        private const string keysQuery = @"
select
     kc.parent_object_id as parentId
    ,kc.name
    ,case when kc.type = 'PK' then 1 else 0 end as isPrimaryKey
    ,case when kc.type = 'UQ' then 1 else 0 end as isUnique
    ,c.name as colName
    ,ic.key_ordinal as ordinal
from sys.key_constraints kc
join sys.index_columns ic on ic.object_id = kc.parent_object_id and ic.index_id = kc.unique_index_id
join sys.columns c on c.object_id = ic.object_id and c.column_id = ic.column_id
order by kc.parent_object_id, kc.name, ic.key_ordinal";

        /// <summary>
        /// Check constraints produce the same constraint element as keys and foreign keys, so the
        /// constant hasCheck column is what marks these rows. A table-level check has
        /// parent_column_id 0 and therefore gets no colName.
        /// </summary>
        private const string checksQuery = @"
select
     cc.parent_object_id as parentId
    ,cc.name
    ,1 as hasCheck
    ,col_name(cc.parent_object_id, cc.parent_column_id) as colName
    ,cc.is_disabled as isDisabled
    ,cc.definition as code
from sys.check_constraints cc
order by cc.parent_object_id, cc.name";

        /// <summary>
        /// One row per column pair, so a foreign key over two columns becomes two constraint
        /// elements with the same name, with ordinal 1 and 2. refTable uses the [schema].[table]
        /// form, so it matches the name attribute of the table elements.
        /// </summary>
        private const string foreignKeysQuery = @"
select
     fk.parent_object_id as parentId
    ,fk.name
    ,1 as isForeignKey
    ,pc.name as colName
    ,'[' + rs.name + '].[' + ro.name + ']' as refTable
    ,rc.name as refColumn
    ,fkc.constraint_column_id as ordinal
    ,fk.delete_referential_action_desc as onDelete
    ,fk.update_referential_action_desc as onUpdate
    ,fk.is_disabled as isDisabled
    ,fk.is_not_trusted as isNotTrusted
from sys.foreign_keys fk
join sys.foreign_key_columns fkc on fkc.constraint_object_id = fk.object_id
join sys.columns pc on pc.object_id = fkc.parent_object_id and pc.column_id = fkc.parent_column_id
join sys.columns rc on rc.object_id = fkc.referenced_object_id and rc.column_id = fkc.referenced_column_id
join sys.objects ro on ro.object_id = fk.referenced_object_id
join sys.schemas rs on rs.schema_id = ro.schema_id
order by fk.parent_object_id, fk.name, fkc.constraint_column_id";

        /// <summary>
        /// Index names take the form SmoScripter gives them, [schema].[table].[index].
        /// </summary>
        private const string indexesQuery = @"
select
     i.object_id as parentId
    ,'[' + s.name + '].[' + o.name + '].[' + i.name + ']' as name
    ,i.name as shortname
    ,'[' + s.name + '].[' + o.name + ']' as [table]
    ,'INDEX' as xtype
    ,i.type_desc as type
    ,i.is_unique as isUnique
    ,i.is_primary_key as isPrimaryKey
    ,i.is_unique_constraint as isUniqueConstraint
    ,i.fill_factor as [fillFactor]
    ,i.is_padded as padIndex
    ,i.ignore_dup_key as ignoreDuplicateKeys
    ,i.allow_row_locks as allowRowLocks
    ,i.allow_page_locks as allowPageLocks
    ,i.is_disabled as disabled
    ,ds.name as fileGroup
    ,sz.kb as spaceUsedKb
from sys.indexes i
join sys.objects o on o.object_id = i.object_id
join sys.schemas s on s.schema_id = o.schema_id
left join sys.data_spaces ds on ds.data_space_id = i.data_space_id
left join (
    select p.object_id, p.index_id, sum(a.used_pages) * 8 as kb
    from sys.partitions p
    join sys.allocation_units a on a.container_id = case a.type when 2 then p.partition_id else p.hobt_id end
    group by p.object_id, p.index_id) sz on sz.object_id = i.object_id and sz.index_id = i.index_id
where i.index_id > 0 and i.is_hypothetical = 0 and o.type in ('U','V')
order by i.object_id, i.index_id";

        /// <summary>
        /// parentId is the bracketed index name, not an id, because GetXml builds this parent map
        /// from the name attribute of /database/table/index elements. The ordering lists key
        /// columns before included ones (is_included_column 0 first), then by key_ordinal. Included
        /// columns have key_ordinal 0, so index_column_id is what orders them.
        /// </summary>
        private const string indexColumnsQuery = @"
select
     '[' + s.name + '].[' + o.name + '].[' + i.name + ']' as parentId
    ,c.name
    ,ic.key_ordinal as ordinal
    ,ic.is_descending_key as descending
    ,ic.is_included_column as included
from sys.index_columns ic
join sys.indexes i on i.object_id = ic.object_id and i.index_id = ic.index_id
join sys.columns c on c.object_id = ic.object_id and c.column_id = ic.column_id
join sys.objects o on o.object_id = ic.object_id
join sys.schemas s on s.schema_id = o.schema_id
order by ic.object_id, ic.index_id, ic.is_included_column, ic.key_ordinal, ic.index_column_id";

        /// <summary>
        /// DML triggers go under their table or view; database DDL triggers (parent 0) under the
        /// root, by their plain name.
        /// </summary>
        private const string triggersQuery = @"
select
     t.parent_id as parentId
    ,case when t.parent_class = 0 then t.name else '[' + s.name + '].[' + t.name + ']' end as name
    ,t.name as shortname
    ,t.object_id as id
    ,rtrim(t.type) as xtype
    ,convert(nvarchar(50), t.create_date, @dateFormat) as created
    ,convert(nvarchar(50), t.modify_date, @dateFormat) as modified
    ,t.is_disabled as isDisabled
    ,t.is_instead_of_trigger as isInsteadOf
    ,objectproperty(t.object_id, 'ExecIsInsertTrigger') as isInsert
    ,objectproperty(t.object_id, 'ExecIsUpdateTrigger') as isUpdate
    ,objectproperty(t.object_id, 'ExecIsDeleteTrigger') as isDelete
from sys.triggers t
left join sys.objects o on o.object_id = t.parent_id
left join sys.schemas s on s.schema_id = o.schema_id
where (@omitSystem = 0 or t.is_ms_shipped = 0)
order by t.parent_id, t.name";

        /// <summary>
        /// Database permissions (class 0, major_id 0) go under the root, object permissions under
        /// their object.
        /// </summary>
        private const string permissionsQuery = @"
select
     p.major_id as parentId
    ,p.permission_name as [permission]
    ,p.state_desc as [state]
    ,user_name(p.grantee_principal_id) as grantee
    ,user_name(p.grantor_principal_id) as grantor
    ,col_name(p.major_id, p.minor_id) as colName
from sys.database_permissions p
where p.class in (0, 1)
order by p.major_id, p.permission_name";

        /// <summary>
        /// A null definition means the module is encrypted.
        /// </summary>
        private const string codeQuery = @"
select m.object_id as parentId, m.definition as code from sys.sql_modules m
union all
select m.object_id, m.definition from sys.system_sql_modules m where @omitSystem = 0";

        /// <summary>
        /// {0} is the dependency catalog to read, chosen by version: sys.sql_expression_dependencies
        /// from 2008, sys.sql_dependencies before.
        /// </summary>
        private const string dependencyQuery = @"
select distinct
     '[' + rs.name + '].[' + ro.name + ']' as objName
    ,rtrim(ro.type) as xtype
    ,'[' + s.name + '].[' + o.name + ']' as dependentObjectName
    ,rtrim(o.type) as dependentObjectType
from ({0}) d
join sys.objects o on o.object_id = d.id
join sys.schemas s on s.schema_id = o.schema_id
join sys.objects ro on ro.object_id = d.refId
join sys.schemas rs on rs.schema_id = ro.schema_id
where d.id <> d.refId";

        /// <summary>
        /// Used when majorVersion is above 9. It keeps only object-to-object references whose
        /// referenced_id was resolved, so references that name no existing object are not listed
        /// here.
        /// </summary>
        private const string dependencySource2008 = "select referencing_id as id, referenced_id as refId from sys.sql_expression_dependencies where referencing_class = 1 and referenced_class = 1 and referenced_id is not null";

        /// <summary>
        /// Used on version 9. sys.sql_dependencies has one row per referenced column, so the same
        /// object pair can appear many times; the select distinct in dependencyQuery reduces them
        /// to one.
        /// </summary>
        private const string dependencySource2005 = "select object_id as id, referenced_major_id as refId from sys.sql_dependencies where class in (0, 1)";

        /// <summary>
        /// The columns each view, procedure, function or trigger uses, from sys.sql_dependencies,
        /// which records them for references that are not schema-bound as well.
        /// </summary>
        private const string columnDependencyQuery = @"
select distinct
     d.object_id as parentId
    ,'[' + s.name + '].[' + o.name + ']' as refTable
    ,c.name as refColumn
    ,d.is_selected as isSelected
    ,d.is_updated as isUpdated
from sys.sql_dependencies d
join sys.objects o on o.object_id = d.referenced_major_id
join sys.schemas s on s.schema_id = o.schema_id
join sys.columns c on c.object_id = d.referenced_major_id and c.column_id = d.referenced_minor_id
where d.class in (0, 1) and d.referenced_minor_id > 0
order by 1, 2, 3";

        /// <summary>
        /// References to objects of other databases and of linked servers (2008 or later). Their
        /// ids are not resolved; the xtype of an object of another database on this server is
        /// looked up by name. A name without schema is taken to be in dbo.
        /// </summary>
        private const string crossDependencyQuery = @"
select distinct
     d.referenced_server_name as refServer
    ,d.referenced_database_name as refDatabase
    ,'[' + coalesce(d.referenced_schema_name, 'dbo') + '].[' + d.referenced_entity_name + ']' as objName
    ,(select top 1 t.xtype from (values ('U'), ('V'), ('P'), ('FN'), ('IF'), ('TF'), ('SN')) t(xtype)
      where d.referenced_server_name is null
      and object_id(quotename(d.referenced_database_name) + '.' + quotename(coalesce(d.referenced_schema_name, 'dbo')) + '.' + quotename(d.referenced_entity_name), t.xtype) is not null) as xtype
    ,'[' + s.name + '].[' + o.name + ']' as dependentObjectName
    ,rtrim(o.type) as dependentObjectType
from sys.sql_expression_dependencies d
join sys.objects o on o.object_id = d.referencing_id
join sys.schemas s on s.schema_id = o.schema_id
where d.referencing_class = 1 and d.referenced_class = 1
and ((d.referenced_server_name is null and d.referenced_database_name <> db_name() and @crossDatabase = 1)
  or (d.referenced_server_name is not null and @crossServer = 1))";

        /// <summary>
        /// objName, objType and parentObj follow what SqlServerExtendedPropertyProvider looks up:
        /// no objType for the database, parentObj for columns, parameters, indexes and the
        /// triggers and constraints of a table.
        /// </summary>
        private const string extendedPropertiesQuery = @"
select
     ep.name as propName
    ,convert(nvarchar(4000), ep.value) as value
    ,case
        when ep.class = 0 then db_name()
        when ep.class = 3 then sc.name
        when ep.class = 2 then p.name
        when ep.class = 7 then '[' + s.name + '].[' + o.name + '].[' + i.name + ']'
        when ep.minor_id > 0 then c.name
        when o.object_id is null then dt.name
        else '[' + s.name + '].[' + o.name + ']'
     end as objName
    ,case
        when ep.class = 0 then null
        when ep.class = 3 then 'SCHEMA'
        when ep.class = 2 then 'PARAMETER'
        when ep.class = 7 then 'INDEX'
        when ep.minor_id > 0 then 'COLUMN'
        when o.type = 'U' then 'TABLE'
        when o.type = 'V' then 'VIEW'
        when o.type in ('P','X','PC') then 'PROCEDURE'
        when o.type in ('FN','IF','TF','FS','FT','AF') then 'FUNCTION'
        when o.type in ('TR','TA') or dt.object_id is not null then 'TRIGGER'
        when o.type = 'SN' then 'SYNONYM'
        when o.type = 'R' then 'RULE'
        when o.type = 'D' and o.parent_object_id = 0 then 'DEFAULT'
        else 'CONSTRAINT'
     end as objType
    ,case
        when ep.class in (2, 7) or ep.minor_id > 0 then '[' + s.name + '].[' + o.name + ']'
        when o.parent_object_id <> 0 then '[' + s.name + '].[' + po.name + ']'
     end as parentObj
from sys.extended_properties ep
left join sys.objects o on o.object_id = ep.major_id and ep.class in (1, 2, 7)
left join sys.objects po on po.object_id = o.parent_object_id
left join sys.schemas s on s.schema_id = o.schema_id
left join sys.triggers dt on dt.object_id = ep.major_id and ep.class = 1 and dt.parent_class = 0
left join sys.columns c on c.object_id = ep.major_id and c.column_id = ep.minor_id and ep.class = 1
left join sys.parameters p on p.object_id = ep.major_id and p.parameter_id = ep.minor_id and ep.class = 2
left join sys.indexes i on i.object_id = ep.major_id and i.index_id = ep.minor_id and ep.class = 7
left join sys.schemas sc on sc.schema_id = ep.major_id and ep.class = 3
where ep.class in (0, 1, 2, 3, 7)";

        private const string whatsNewQuery = @"
select
     '[' + s.name + '].[' + o.name + ']' as name
    ,rtrim(o.type) as xtype
    ,convert(nvarchar(50), o.create_date, @dateFormat) as created
    ,convert(nvarchar(50), o.modify_date, @dateFormat) as modified
    ,case when o.create_date > dateadd(hour, -@hours, getdate()) then 1 else 0 end as isnew
from sys.objects o
join sys.schemas s on s.schema_id = o.schema_id
where o.is_ms_shipped = 0
and o.modify_date > dateadd(hour, -@hours, getdate())
and o.type in ('U','V','P','X','PC','FN','IF','TF','FS','FT','AF','R','SN','TR','TA')
order by 2, 1";

        private const string schemasQuery = @"
select s.name, 'SCHEMA' as xtype, user_name(s.principal_id) as owner
from sys.schemas s
where @omitSystem = 0 or (s.schema_id < 16384 and s.name not in ('sys', 'INFORMATION_SCHEMA', 'guest'))
order by s.name";

        /// <summary>
        /// Named without schema, as SmoScripter names their scripts.
        /// </summary>
        private const string typesQuery = @"
select
     t.name
    ,'UDT' as xtype
    ,schema_name(t.schema_id) as [schema]
    ,type_name(t.system_type_id) as baseType
    ,case when type_name(t.system_type_id) in ('nchar', 'nvarchar') and t.max_length > 0 then t.max_length / 2 else t.max_length end as length
    ,t.precision as [precision]
    ,t.scale
    ,t.is_nullable as allowNull
    ,t.is_assembly_type as isClrType
    ,object_name(t.default_object_id) as defaultName
    ,object_name(t.rule_object_id) as ruleName
from sys.types t
where t.is_user_defined = 1
order by t.name";

        /// <summary>
        /// Like the other root-level queries, it returns a name and a constant xtype so that
        /// FetchRows can drop excluded rows; only collections with an id above 1 are listed.
        /// </summary>
        private const string xmlSchemaCollectionsQuery = @"
select x.name, 'XML_SCHEMA_COLLECTION' as xtype, schema_name(x.schema_id) as [schema], convert(nvarchar(50), x.create_date, @dateFormat) as created
from sys.xml_schema_collections x
where x.xml_collection_id > 1
order by x.name";

        private const string assembliesQuery = @"
select a.name, 'ASSEMBLY' as xtype, a.clr_name as clrName, a.permission_set_desc as permissionSet, a.is_visible as isVisible, convert(nvarchar(50), a.create_date, @dateFormat) as created
from sys.assemblies a
where a.is_user_defined = 1
order by a.name";

        /// <summary>
        /// No creation date is selected here, unlike the symmetric key query.
        /// </summary>
        private const string asymmetricKeysQuery = @"
select k.name, 'ASYMMETRIC_KEY' as xtype, k.algorithm_desc as algorithm, k.key_length as keyLength, k.pvt_key_encryption_type_desc as encryption
from sys.asymmetric_keys k
order by k.name";

        /// <summary>
        /// The key length and algorithm come straight from the catalog, with no conversion.
        /// </summary>
        private const string symmetricKeysQuery = @"
select k.name, 'SYMMETRIC_KEY' as xtype, k.algorithm_desc as algorithm, k.key_length as keyLength, convert(nvarchar(50), k.create_date, @dateFormat) as created
from sys.symmetric_keys k
order by k.name";

        private const string certificatesQuery = @"
select c.name, 'CERTIFICATE' as xtype, c.subject, c.issuer_name as issuer, convert(nvarchar(50), c.start_date, @dateFormat) as startDate, convert(nvarchar(50), c.expiry_date, @dateFormat) as expiryDate
from sys.certificates c
order by c.name";

        /// <summary>
        /// {0} is the list of principal types: users or roles.
        /// </summary>
        private const string principalsQuery = @"
select
     p.name
    ,case when p.type in ('R', 'A') then 'ROLE' else 'USER' end as xtype
    ,p.type_desc as type
    ,p.default_schema_name as defaultSchema
    ,suser_sname(p.sid) as [login]
    ,convert(nvarchar(50), p.create_date, @dateFormat) as created
    ,convert(nvarchar(50), p.modify_date, @dateFormat) as modified
from sys.database_principals p
where p.type in ({0})
order by p.name";

        /// <summary>
        /// parentId is the role name because GetXml keys the parent map for this query on the name
        /// attribute of /database/role. Members of a role that has no role element, for example one
        /// that was excluded, are dropped by FetchRows.
        /// </summary>
        private const string roleMembersQuery = @"
select r.name as parentId, m.name, m.type_desc as type
from sys.database_role_members rm
join sys.database_principals r on r.principal_id = rm.role_principal_id
join sys.database_principals m on m.principal_id = rm.member_principal_id
order by r.name, m.name";

        /// <summary>
        /// Statistics are named as indexes are, [schema].[table].[statistic].
        /// </summary>
        private const string statisticsQuery = @"
select
     st.object_id as parentId
    ,'[' + s.name + '].[' + o.name + '].[' + st.name + ']' as name
    ,st.name as shortname
    ,st.auto_created as autoCreated
    ,st.user_created as userCreated
    ,st.no_recompute as noRecompute
    ,convert(nvarchar(50), stats_date(st.object_id, st.stats_id), @dateFormat) as lastUpdated
from sys.stats st
join sys.objects o on o.object_id = st.object_id
join sys.schemas s on s.schema_id = o.schema_id
where o.type in ('U', 'V')
order by st.object_id, st.name";

        /// <summary>
        /// parentId is the bracketed statistic name, which matches the name attribute that
        /// statisticsQuery gives to each statistic element under its table.
        /// </summary>
        private const string statisticsColumnsQuery = @"
select
     '[' + s.name + '].[' + o.name + '].[' + st.name + ']' as parentId
    ,c.name
    ,sc.stats_column_id as ordinal
from sys.stats_columns sc
join sys.stats st on st.object_id = sc.object_id and st.stats_id = sc.stats_id
join sys.columns c on c.object_id = sc.object_id and c.column_id = sc.column_id
join sys.objects o on o.object_id = sc.object_id
join sys.schemas s on s.schema_id = o.schema_id
order by sc.object_id, sc.stats_id, sc.stats_column_id";

        /// <summary>
        /// One row; each column becomes a serverProperty element.
        /// </summary>
        private const string serverPropertiesQuery = @"
select
     serverproperty('MachineName') as MachineName
    ,serverproperty('ServerName') as ServerName
    ,serverproperty('InstanceName') as InstanceName
    ,serverproperty('ComputerNamePhysicalNetBIOS') as ComputerNamePhysicalNetBIOS
    ,serverproperty('Edition') as Edition
    ,serverproperty('EngineEdition') as EngineEdition
    ,serverproperty('ProductVersion') as ProductVersion
    ,serverproperty('ProductLevel') as ProductLevel
    ,serverproperty('Collation') as Collation
    ,serverproperty('IsClustered') as IsClustered
    ,serverproperty('IsFullTextInstalled') as IsFullTextInstalled
    ,serverproperty('IsIntegratedSecurityOnly') as IsIntegratedSecurityOnly
    ,serverproperty('IsSingleUser') as IsSingleUser
    ,serverproperty('LicenseType') as LicenseType
    ,serverproperty('BuildClrVersion') as BuildClrVersion
    ,@@version as Version";

        /// <summary>
        /// The value columns are sql_variant in the catalog; converting them to nvarchar gives the
        /// reader plain strings to copy as attributes.
        /// </summary>
        private const string configurationQuery = @"
select
     c.name
    ,convert(nvarchar(50), c.value) as value
    ,convert(nvarchar(50), c.value_in_use) as runValue
    ,convert(nvarchar(50), c.minimum) as minimum
    ,convert(nvarchar(50), c.maximum) as maximum
    ,c.is_dynamic as isDynamic
    ,c.is_advanced as isAdvanced
    ,c.description
from sys.configurations c
order by c.name";

        /// <summary>
        /// sizeKB adds up the pages of all of a database's files in sys.master_files and multiplies
        /// by 8; the sum is done in bigint.
        /// </summary>
        private const string databasesQuery = @"
select
     d.name
    ,d.database_id as databaseId
    ,suser_sname(d.owner_sid) as owner
    ,convert(nvarchar(50), d.create_date, @dateFormat) as created
    ,d.compatibility_level as compatibilityLevel
    ,d.collation_name as collation
    ,d.recovery_model_desc as recovery
    ,d.state_desc as status
    ,(select sum(convert(bigint, mf.size)) * 8 from sys.master_files mf where mf.database_id = d.database_id) as sizeKB
from sys.databases d
order by d.name";

        /// <summary>
        /// The type list is the same one used for database users in principalsQuery; each row gets
        /// the constant xtype LOGIN so that it can be excluded.
        /// </summary>
        private const string loginsQuery = @"
select
     sp.name
    ,'LOGIN' as xtype
    ,sp.type_desc as type
    ,sp.is_disabled as isDisabled
    ,sp.default_database_name as defaultDatabase
    ,sp.default_language_name as defaultLanguage
    ,convert(nvarchar(50), sp.create_date, @dateFormat) as created
    ,convert(nvarchar(50), sp.modify_date, @dateFormat) as modified
from sys.server_principals sp
where sp.type in ('S', 'U', 'G', 'C', 'K')
order by sp.name";

        /// <summary>
        /// Only messages with an id above 50000 are listed, with one row per language version of
        /// each message.
        /// </summary>
        private const string messagesQuery = @"
select m.message_id as messageId, m.language_id as language, m.severity, m.is_event_logged as isEventLogged, m.text
from sys.messages m
where m.message_id > 50000
order by m.message_id, m.language_id";

        /// <summary>
        /// The tree links each job by its id.
        /// </summary>
        private const string jobsQuery = @"
select
     convert(nvarchar(36), j.job_id) as id
    ,j.name
    ,'JOB' as xtype
    ,j.enabled
    ,j.description
    ,suser_sname(j.owner_sid) as owner
    ,c.name as category
    ,convert(nvarchar(50), j.date_created, @dateFormat) as created
    ,convert(nvarchar(50), j.date_modified, @dateFormat) as modified
    ,j.start_step_id as startStep
    ,j.notify_level_email as emailNotifyLevel
    ,j.notify_level_eventlog as eventLogNotifyLevel
    ,j.notify_level_netsend as netsendNotifyLevel
    ,j.notify_level_page as pagerNotifyLevel
    ,js.last_run_outcome as lastRunOutcome
    ,js.last_outcome_message as lastOutcomeMessage
    ,js.last_run_date as lastRunDate
    ,js.last_run_time as lastRunTime
from msdb.dbo.sysjobs j
left join msdb.dbo.syscategories c on c.category_id = j.category_id
left join msdb.dbo.sysjobservers js on js.job_id = j.job_id and js.server_id = 0
order by j.name";

        /// <summary>
        /// parentId converts job_id the same way jobsQuery converts id, so the 36-character text
        /// matches the job elements' id attribute. The command is named code so that AddRow writes
        /// it as a code child rather than as an attribute.
        /// </summary>
        private const string jobStepsQuery = @"
select
     convert(nvarchar(36), s.job_id) as parentId
    ,s.step_id as stepId
    ,s.step_name as name
    ,s.subsystem
    ,s.database_name as [database]
    ,s.on_success_action as onSuccess
    ,s.on_fail_action as onFailure
    ,s.retry_attempts as retryAttempts
    ,s.last_run_outcome as lastRunOutcome
    ,s.command as code
from msdb.dbo.sysjobsteps s
order by s.job_id, s.step_id";

        /// <summary>
        /// One row per job and schedule pair; the frequency, date and time columns keep msdb's
        /// integer encoding unchanged.
        /// </summary>
        private const string jobSchedulesQuery = @"
select
     convert(nvarchar(36), js.job_id) as parentId
    ,s.name
    ,s.enabled
    ,s.freq_type as frequencyType
    ,s.freq_interval as frequencyInterval
    ,s.freq_subday_type as subdayType
    ,s.freq_subday_interval as subdayInterval
    ,s.freq_relative_interval as relativeInterval
    ,s.freq_recurrence_factor as recurrenceFactor
    ,s.active_start_date as startDate
    ,s.active_end_date as endDate
    ,s.active_start_time as startTime
    ,s.active_end_time as endTime
    ,js.next_run_date as nextRunDate
    ,js.next_run_time as nextRunTime
from msdb.dbo.sysjobschedules js
join msdb.dbo.sysschedules s on s.schedule_id = js.schedule_id
order by js.job_id, s.name";

        /// <summary>
        /// The owner is resolved with suser_name, because endpoints belong to server principals
        /// rather than database principals.
        /// </summary>
        private const string endpointsQuery = @"
select
     e.name
    ,'ENDPOINT' as xtype
    ,suser_name(e.principal_id) as owner
    ,e.protocol_desc as protocol
    ,e.type_desc as type
    ,e.state_desc as [state]
    ,e.is_admin_endpoint as isAdminEndpoint
from sys.endpoints e
order by e.name";

        /// <summary>
        /// Policy-Based Management (msdb, 2008 or later).
        /// </summary>
        private const string policiesQuery = @"
select
     p.name
    ,'POLICY' as xtype
    ,p.description
    ,p.is_enabled as isEnabled
    ,case p.execution_mode when 0 then 'On demand' when 1 then 'On change: prevent' when 2 then 'On change: log only' when 4 then 'On schedule' end as executionMode
    ,c.name as condition
    ,c.facet
    ,p.created_by as owner
    ,convert(nvarchar(50), p.date_created, @dateFormat) as created
    ,convert(nvarchar(50), p.date_modified, @dateFormat) as modified
from msdb.dbo.syspolicy_policies p
join msdb.dbo.syspolicy_conditions c on c.condition_id = p.condition_id
order by p.name";

        /// <summary>
        /// The objects the wizard offers for exclusion, named as GetXml names them.
        /// </summary>
        private const string allObjectsQuery = @"
select coalesce(@@servername, convert(sysname, serverproperty('ServerName'))), db_name(), rtrim(o.type), '[' + s.name + '].[' + o.name + ']'
from sys.objects o
join sys.schemas s on s.schema_id = o.schema_id
where o.is_ms_shipped = 0
and (o.type in ('U','V','P','X','PC','FN','IF','TF','FS','FT','AF','R','SN') or (o.type = 'D' and o.parent_object_id = 0))
order by 3, 4";

        /// <summary>
        /// The elements that carry an object_id as id, for attaching children and code.
        /// </summary>
        private const string objectsXPath = "/database/table | /database/procedure | /database/rule | /database/default | /database/synonym | /database/trigger | /database/table/trigger";

        #endregion

        #region Fields
        private int datetimeFormat = 100;
        /// <summary>
        /// When set, GetXml skips the server-level data and the SMO script step.
        /// </summary>
        private bool forExtendedProperties;
        /// <summary>
        /// The first part of ProductVersion, set by FetchProperties. It stays 0 if that step fails,
        /// and then every check for majorVersion &gt; 9 (policies, cross-database dependencies, the
        /// 2008 dependency source) is false.
        /// </summary>
        private int majorVersion;
        /// <summary>
        /// Passed to WmiDoc; FetchProperties falls back to ServerName when MachineName is null.
        /// </summary>
        private string machineName;
        #endregion

        /// <summary>
        /// With forExtendedProperties set (the extended-property editor), no server-level data
        /// and no SMO scripts are fetched. Nothing is written to outputDirectory.
        /// </summary>
        public SqlServerDoc(
            string connectionString,
            int timeout,
            int sampleRowsTable,
            int sampleRowsView,
            int maxCharsForSampleRowCell,
            bool omitSystemObjects,
            int datetimeFormat,
            string outputDirectory,
            int whatsNewHours,
            bool parseXmlComments,
            bool forExtendedProperties,
            DocumentDetail detail,
            string sampleSortOrder,
            XmlDocument configXML)
            : base(connectionString, timeout, sampleRowsTable, sampleRowsView, maxCharsForSampleRowCell, parseXmlComments,
                    omitSystemObjects, false, whatsNewHours, detail, sampleSortOrder, configXML)
        {
            // The base constructor does not receive this value, so it is kept here to be sent as
            // @dateFormat.
            this.datetimeFormat = datetimeFormat;
            this.forExtendedProperties = forExtendedProperties;
            // platform is what Util.ShouldFetchDDL, dependency parsing and the cross-dependency
            // rows receive.
            platform = Platform.SqlServer;
        }

        /// <summary>
        /// The server's major version (9 = 2005, 10 = 2008, ...); set by GetXml.
        /// </summary>
        public int MajorVersion { get { return majorVersion; } }

        /// <summary>
        /// Passes a new, empty list, so unless forExtendedProperties is set, the server-level data
        /// is always fetched.
        /// </summary>
        public override XmlDocument GetXml()
        {
            // A caller that documents several databases calls the overload that takes a shared
            // list instead.
            return GetXml(new List<string>());
        }

        /// <summary>
        /// Server-level data (properties, configuration, databases, logins, messages, jobs,
        /// endpoints, WMI) is fetched only for a server not yet in sqlServerNames, which is then
        /// added, so a run over several databases of one server gets it once. Each step is
        /// logged and skipped on failure; the order matters, since children, code and scripts
        /// attach to the objects fetched before them.
        /// </summary>
        public override XmlDocument GetXml(List<string> sqlServerNames)
        {
            // Every XPath below starts at /database, so the root element's name must stay
            // database.
            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<database/>");
            // A single connection for the whole run: the #t temp table that objectsQuery creates
            // exists only in this session, and all queries share it.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // The single command is reused by every step and only its CommandText changes, so
                // each query receives the same five parameters whether or not it uses them.
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandTimeout = timeout;
                    // Every query that formats a date reads this parameter, so changing the style
                    // changes every created, modified and last-run date.
                    cmd.Parameters.AddWithValue("@dateFormat", datetimeFormat);
                    cmd.Parameters.AddWithValue("@omitSystem", omitSystemObjects);
                    cmd.Parameters.AddWithValue("@hours", whatsNewHours);
                    // Both flags are sent as bools, which the cross-dependency query compares with
                    // 1.
                    cmd.Parameters.AddWithValue("@crossDatabase", GetDetail(DocumentDetail.CrossDatabaseDependency));
                    cmd.Parameters.AddWithValue("@crossServer", GetDetail(DocumentDetail.CrossServerDependency));

                    // Must come first and is always wanted: it sets ServerName, DatabaseName and
                    // majorVersion, which the server check and the version checks below depend on.
                    Step("Fetching database properties", 1, true, () => FetchProperties(cmd, xml));

                    // For example, with the list holding SRV1, a second database on SRV1 gets no
                    // server-level data, while a database on SRV2 is added to the list and gets
                    // it.
                    bool serverLevel = !forExtendedProperties && !sqlServerNames.Contains(ServerName);
                    if (serverLevel)
                    {
                        // The name is added before the fetch, so a server whose server-level steps
                        // fail still counts as done for later databases.
                        sqlServerNames.Add(ServerName);
                        FetchServerLevelObjects(cmd, xml);
                    }

                    // Every step below that attaches children by object id depends on the elements
                    // this step creates.
                    Step("Fetching objects", 10, true, () => FetchObjects(cmd, xml));
                    // Only runs with ObjectSize detail, and matches size rows to the table
                    // elements by id.
                    Step("Fetching object sizes", 12, GetDetail(DocumentDetail.ObjectSize), () => FetchSizes(cmd, xml));
                    // These root-level lists pass a null parent map, so every row goes under the
                    // root, apart from excluded rows.
                    Step("Fetching schemas", 14, GetDetail(DocumentDetail.Schema), () => FetchRows(cmd, xml, null, schemasQuery, "schema"));
                    Step("Fetching types", 15, GetDetail(DocumentDetail.UserDefinedType), () => FetchRows(cmd, xml, null, typesQuery, "userDefinedType"));
                    Step("Fetching xml schema collections", 16, GetDetail(DocumentDetail.XmlSchemaCollection), () => FetchRows(cmd, xml, null, xmlSchemaCollectionsQuery, "xml_schema_collection"));
                    Step("Fetching assemblies", 17, GetDetail(DocumentDetail.Assembly), () => FetchRows(cmd, xml, null, assembliesQuery, "assembly"));
                    Step("Fetching asymmetric keys", 18, GetDetail(DocumentDetail.AsymmetricKey), () => FetchRows(cmd, xml, null, asymmetricKeysQuery, "asymmetric_key"));
                    Step("Fetching symmetric keys", 18, GetDetail(DocumentDetail.SymmetricKey), () => FetchRows(cmd, xml, null, symmetricKeysQuery, "symmetric_key"));
                    Step("Fetching certificates", 19, GetDetail(DocumentDetail.Certificate), () => FetchRows(cmd, xml, null, certificatesQuery, "certificate"));
                    // The same query serves users and roles; only the principal-type list in {0}
                    // differs.
                    Step("Fetching users", 19, GetDetail(DocumentDetail.User), () => FetchRows(cmd, xml, null, string.Format(principalsQuery, "'S', 'U', 'G', 'C', 'K'"), "user"));
                    Step("Fetching roles", 20, GetDetail(DocumentDetail.Role), () =>
                    {
                        FetchRows(cmd, xml, null, string.Format(principalsQuery, "'R', 'A'"), "role");
                        // The role map is built only after the roles have been written, so members
                        // attach to the role elements just created.
                        FetchRows(cmd, xml, ElementsByAttribute(xml, "/database/role", "name"), roleMembersQuery, "member");
                    });

                    // The map also contains procedure elements, because functions are written as
                    // procedure elements and their result columns attach there.
                    Step("Fetching columns", 25, GetDetail(DocumentDetail.Table) || GetDetail(DocumentDetail.View) || GetDetail(DocumentDetail.Function), () => FetchRows(cmd, xml, ElementsByAttribute(xml, objectsXPath, "id"), columnsQuery, "column"));
                    // Parameter rows with parameter_id 0 are excluded by the query, since
                    // objectsQuery already reads them as returnType.
                    Step("Fetching parameters", 30, GetDetail(DocumentDetail.Procedure) || GetDetail(DocumentDetail.Function), () => FetchRows(cmd, xml, ElementsByAttribute(xml, objectsXPath, "id"), parametersQuery, "param"));
                    // Runs after the parameters step because it reads the param children; without
                    // them the usage calls have no arguments.
                    Step("Writing usage samples", 31, GetDetail(DocumentDetail.Usage), () => AddUsage(xml));
                    Step("Fetching keys and check constraints", 35, GetDetail(DocumentDetail.Constraint), () =>
                    {
                        // Keys and checks both attach as constraint elements under the element
                        // with the matching id.
                        FetchRows(cmd, xml, ElementsByAttribute(xml, objectsXPath, "id"), keysQuery, "constraint");
                        FetchRows(cmd, xml, ElementsByAttribute(xml, objectsXPath, "id"), checksQuery, "constraint");
                    });
                    Step("Fetching foreign keys", 38, GetDetail(DocumentDetail.ForeignKey), () => FetchRows(cmd, xml, ElementsByAttribute(xml, objectsXPath, "id"), foreignKeysQuery, "constraint"));
                    Step("Fetching indexes", 40, GetDetail(DocumentDetail.Index), () =>
                    {
                        FetchRows(cmd, xml, ElementsByAttribute(xml, objectsXPath, "id"), indexesQuery, "index");
                        // Only indexes placed under a table element are in this map, so columns of
                        // any other index are dropped.
                        FetchRows(cmd, xml, ElementsByAttribute(xml, "/database/table/index", "name"), indexColumnsQuery, "column");
                    });
                    Step("Fetching statistics", 42, GetDetail(DocumentDetail.Statistic), () =>
                    {
                        FetchRows(cmd, xml, ElementsByAttribute(xml, objectsXPath, "id"), statisticsQuery, "statistic");
                        FetchRows(cmd, xml, ElementsByAttribute(xml, "/database/table/statistic", "name"), statisticsColumnsQuery, "column");
                    });
                    // Database DDL triggers have parent_id 0, and FetchRows maps the key "0" to
                    // the root.
                    Step("Fetching triggers", 45, GetDetail(DocumentDetail.Trigger), () => FetchRows(cmd, xml, ElementsByAttribute(xml, objectsXPath, "id"), triggersQuery, "trigger"));
                    // Database-level permissions have major_id 0, so they go under the root in the
                    // same way.
                    Step("Fetching permissions", 48, GetDetail(DocumentDetail.Permission), () => FetchRows(cmd, xml, ElementsByAttribute(xml, objectsXPath, "id"), permissionsQuery, "permission"));
                    // Also runs when parseXmlComments is set, because the comment parser needs the
                    // module code.
                    Step("Fetching code", 50, parseXmlComments || Util.ShouldFetchDDL(detail, platform), () => FetchCode(cmd, xml));

                    // SMO scripts the objects found so far, and alone knows full-text and
                    // partition objects.
                    Step("Fetching scripts via SMO", 55,
                        !forExtendedProperties && (Util.ShouldFetchDDL(detail, platform) || GetDetail(DocumentDetail.Fulltext) || GetDetail(DocumentDetail.Partition)),
                        () => MergeScripts(xml, serverLevel));

                    if (parseXmlComments)
                    {
                        // The parse comes after the catalog code and the SMO scripts, so that
                        // every code element it reads is already present.
                        OnProgress(new ProgressEventArgs("Parsing xml comments", 67));
                        DatabaseSpecGenerator.DoParseXmlComments(xml);
                    }

                    // {0} receives the row count and {1} the object name, so the pattern produces
                    // a query such as select top 10 * from [dbo].[t].
                    Step("Fetching sample rows", 70, sampleRowsTable > 0 || sampleRowsView > 0, () => FetchSampleRows(cmd, xml, "select top {0} * from {1}"));
                    // Runs only when whatsNewHours is above zero, because zero hours would match
                    // no modification window.
                    Step("Fetching recent changes", 72, whatsNewHours > 0, () => FetchRows(cmd, xml, null, whatsNewQuery, "recentChange"));
                    // Runs after the code and scripts steps, because ParseDdlForDependency parses
                    // the code elements.
                    Step("Fetching dependencies", 75, GetDetail(DocumentDetail.Dependency), () => FetchDependencies(cmd, xml));
                    Step("Fetching column dependencies", 76, GetDetail(DocumentDetail.ColumnDependency), () => FetchRows(cmd, xml, ElementsByAttribute(xml, objectsXPath, "id"), columnDependencyQuery, "columnDependency"));
                    // Requires a version above 9, because sys.sql_expression_dependencies, which
                    // crossDependencyQuery reads, is not present on version 9.
                    Step("Fetching cross-database dependencies", 77, majorVersion > 9 && (GetDetail(DocumentDetail.CrossDatabaseDependency) || GetDetail(DocumentDetail.CrossServerDependency)), () => FetchCrossDependencies(cmd, xml));
                    // Comes last, so the objects, columns, indexes and triggers the properties
                    // attach to already exist.
                    Step("Fetching extended properties", 80, GetDetail(DocumentDetail.ExtendedProperty), () => FetchExtendedProperties(cmd, xml));
                }
            }
            return xml;
        }

        /// <summary>
        /// Runs one step when wanted: reports it, and logs a failure instead of throwing.
        /// </summary>
        private void Step(string message, int percent, bool wanted, Action action)
        {
            // An unwanted step is not reported to progress at all.
            if (!wanted)
                return;
            OnProgress(new ProgressEventArgs(message, percent));
            try
            {
                // A failing action can leave behind what it wrote before the failure; elements
                // already added to the xml are not removed.
                action();
            }
            catch (Exception ex)
            {
                // The exception is only logged, so GetXml moves on to the next step.
                LogException(ex);
            }
        }

        private bool GetDetail(DocumentDetail flag)
        {
            // The flags come from the detail value given to the base constructor.
            return Util.GetDetail(detail, flag);
        }

        void FetchProperties(SqlCommand c, XmlDocument xml)
        {
            XmlElement root = xml.DocumentElement;
            // DateTime.Now.ToString uses the local clock and the current culture's format, not
            // @dateFormat.
            root.SetAttribute("currentTime", DateTime.Now.ToString());
            c.CommandText = currentQuery = propertiesQuery;
            using (IDataReader r = c.ExecuteReader())
            {
                // The properties query returns one row; the reads below assume that row exists.
                r.Read();
                ServerName = Util.ReplaceInvalidChars(r.GetString(0));
                DatabaseName = r.GetString(1);
                string productVersion = r.GetString(2);
                machineName = r.IsDBNull(3) ? ServerName : r.GetString(3);
                // For example, a ProductVersion of 10.50.1600.1 gives 10.
                majorVersion = Convert.ToInt32(productVersion.Split('.')[0]);
                root.SetAttribute("server", ServerName);
                root.SetAttribute("name", Util.ReplaceInvalidChars(DatabaseName));
                root.SetAttribute("version", Util.ReplaceInvalidChars(r.GetString(4)));
                root.SetAttribute("productVersion", productVersion);
                root.SetAttribute("majorVersion", majorVersion.ToString());
            }

            if (GetDetail(DocumentDetail.DatabaseProperty))
            {
                c.CommandText = currentQuery = databasePropertiesQuery;
                using (IDataReader r = c.ExecuteReader())
                {
                    if (r.Read())
                    {
                        // Every column of the one row becomes an attribute of the root, named as
                        // its column alias.
                        Util.AddAttributes(r, root, r.FieldCount);
                    }
                }
                // The file list is fetched only together with the database properties.
                FetchRows(c, xml, null, filesQuery, "file");
            }
        }

        /// <summary>
        /// Writes what the server pages show: server properties and configuration, the list of
        /// databases, logins, messages, jobs with their steps and schedules, endpoints and WMI.
        /// </summary>
        void FetchServerLevelObjects(SqlCommand c, XmlDocument xml)
        {
            // Each of these nested steps logs its own failure, so a missing right on msdb, for
            // example, does not stop the logins or endpoints.
            Step("Fetching server properties", 2, GetDetail(DocumentDetail.ServerProperty), () =>
            {
                c.CommandText = currentQuery = serverPropertiesQuery;
                using (IDataReader r = c.ExecuteReader())
                {
                    // The query returns exactly one row, with one column per property.
                    r.Read();
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        XmlElement property = xml.CreateElement("serverProperty");
                        property.SetAttribute("name", r.GetName(i));
                        // Null properties become empty values; InstanceName, for example, is null
                        // on a default instance.
                        property.SetAttribute("value", r.IsDBNull(i) ? string.Empty : Util.ReplaceInvalidChars(r.GetValue(i).ToString()));
                        xml.DocumentElement.AppendChild(property);
                    }
                }
                FetchRows(c, xml, null, configurationQuery, "serverConfiguration");
                FetchRows(c, xml, null, databasesQuery, "serverDatabase");
            });
            Step("Fetching logins", 3, GetDetail(DocumentDetail.Login), () => FetchRows(c, xml, null, loginsQuery, "login"));
            Step("Fetching messages", 4, GetDetail(DocumentDetail.Message), () => FetchRows(c, xml, null, messagesQuery, "message"));
            Step("Fetching jobs", 5, GetDetail(DocumentDetail.Job), () =>
            {
                FetchRows(c, xml, null, jobsQuery, "job");
                // The job map is keyed on the text id that jobsQuery produces, so steps and
                // schedules find their job element.
                FetchRows(c, xml, ElementsByAttribute(xml, "/database/job", "id"), jobStepsQuery, "step");
                FetchRows(c, xml, ElementsByAttribute(xml, "/database/job", "id"), jobSchedulesQuery, "schedule");
            });
            Step("Fetching endpoints", 6, GetDetail(DocumentDetail.Endpoint), () => FetchRows(c, xml, null, endpointsQuery, "endpoint"));
            // Policy tables are only queried on versions above 9.
            Step("Fetching policies", 6, majorVersion > 9 && GetDetail(DocumentDetail.Policy), () => FetchRows(c, xml, null, policiesQuery, "policy"));
            // WMI data is read from machineName rather than from the instance name.
            Step("Fetching WMI properties", 7, GetDetail(DocumentDetail.Wmi), () => new WmiDoc(machineName, detail).GetProperties(xml));
        }

        /// <summary>
        /// Tables and views become table elements, procedures and functions procedure
        /// elements, as far as the detail flags ask for them.
        /// </summary>
        void FetchObjects(SqlCommand c, XmlDocument xml)
        {
            // The exclusion batch fills #t, and the query then drops every object that has a
            // matching row in it.
            c.CommandText = currentQuery = string.Format(objectsQuery, GetExcludedObjectsInTempTable());
            using (IDataReader r = c.ExecuteReader())
            {
                // The ordinals are looked up once, outside the read loop.
                int nameOrd = r.GetOrdinal("name");
                int xtypeOrd = r.GetOrdinal("xtype");
                while (r.Read())
                {
                    string xtype = r.GetString(xtypeOrd);
                    string elementName;
                    DocumentDetail flag;
                    switch (xtype)
                    {
                        case "U": elementName = "table"; flag = DocumentDetail.Table; break;
                        case "V": elementName = "table"; flag = DocumentDetail.View; break;
                        case "P":
                        case "X":
                        case "PC": elementName = "procedure"; flag = DocumentDetail.Procedure; break;
                        case "R": elementName = "rule"; flag = DocumentDetail.Rule; break;
                        case "D": elementName = "default"; flag = DocumentDetail.Default; break;
                        case "SN": elementName = "synonym"; flag = DocumentDetail.Synonym; break;
                        // The default case covers the remaining types in the query's list: FN, IF,
                        // TF, FS, FT and AF all become procedure elements under the Function flag.
                        default: elementName = "procedure"; flag = DocumentDetail.Function; break;
                    }
                    // An object must pass both its detail flag and IsObjectExcluded, on top of the
                    // exclusion already applied through #t.
                    if (GetDetail(flag) && !IsObjectExcluded(r.GetString(nameOrd), xtype, DatabaseName, ServerName))
                    {
                        // AddRow copies every column, including id, which later steps use to find
                        // this element.
                        AddRow(xml.DocumentElement, elementName, r);
                    }
                }
            }
        }

        void FetchSizes(SqlCommand c, XmlDocument xml)
        {
            // The map covers both tables and views, since both are written as table elements.
            Dictionary<string, XmlElement> tables = ElementsByAttribute(xml, "/database/table", "id");
            c.CommandText = currentQuery = sizesQuery;
            using (IDataReader r = c.ExecuteReader())
            {
                while (r.Read())
                {
                    XmlElement table;
                    // object_id is converted to text to match the id attribute; rows for objects
                    // that are not in the document are skipped.
                    if (tables.TryGetValue(r.GetValue(0).ToString(), out table))
                    {
                        // Only the three size columns are copied; the id column is not.
                        Util.GetCell(table, "rowcount", r, "rowcount");
                        Util.GetCell(table, "datasizeKB", r, "datasizeKB");
                        Util.GetCell(table, "indexsizeKB", r, "indexsizeKB");
                    }
                }
            }
        }

        /// <summary>
        /// One element per row. A row with a parentId column goes under the element of that key
        /// (key "0" is the root) and is dropped when there is none, e.g. for an excluded
        /// object; other rows go under the root. Rows with name and xtype are checked against
        /// the exclusions.
        /// </summary>
        void FetchRows(SqlCommand c, XmlDocument xml, Dictionary<string, XmlElement> parents, string query, string elementName)
        {
            // Adding key "0" sends rows whose parentId is 0 to the root. The caller's dictionary
            // is changed by this.
            if (parents != null)
                parents["0"] = xml.DocumentElement;
            c.CommandText = currentQuery = query;
            using (IDataReader r = c.ExecuteReader())
            {
                // GetOrdinal throws when a query with a parent map has no parentId column, and
                // Step then logs the failure.
                int parentOrd = parents == null ? -1 : r.GetOrdinal("parentId");
                int nameOrd = -1, xtypeOrd = -1;
                // A loop is used instead of GetOrdinal here because these two columns are optional
                // and GetOrdinal would throw when they are missing.
                for (int i = 0; i < r.FieldCount; i++)
                {
                    if (r.GetName(i) == "name") nameOrd = i;
                    if (r.GetName(i) == "xtype") xtypeOrd = i;
                }
                while (r.Read())
                {
                    XmlElement parent = xml.DocumentElement;
                    // For example, parentId 1234 becomes the text 1234 and is looked up among the
                    // id attributes. If there is no match, the row is skipped.
                    if (parentOrd >= 0 && !parents.TryGetValue(r.GetValue(parentOrd).ToString(), out parent))
                        continue;
                    // Only queries that return both name and xtype are checked against the
                    // exclusions.
                    if (nameOrd >= 0 && xtypeOrd >= 0 && IsObjectExcluded(r.GetString(nameOrd), r.GetString(xtypeOrd), DatabaseName, ServerName))
                        continue;
                    AddRow(parent, elementName, r);
                }
            }
        }

        /// <summary>
        /// Copies every column of the row as an attribute, but parentId, and a code column as a
        /// code child.
        /// </summary>
        XmlElement AddRow(XmlElement parent, string elementName, IDataReader r)
        {
            XmlElement e = parent.OwnerDocument.CreateElement(elementName);
            for (int i = 0; i < r.FieldCount; i++)
            {
                string column = r.GetName(i);
                // A code column becomes a child element. A null code adds nothing.
                if (column == "code")
                {
                    if (!r.IsDBNull(i))
                        AddCode(e, r.GetString(i));
                }
                else if (column != "parentId")
                {
                    // parentId is left out because it only decides where the row goes.
                    Util.GetCell(e, column, r, column);
                }
            }
            parent.AppendChild(e);
            return e;
        }

        static void AddCode(XmlElement e, string text)
        {
            XmlElement code = e.OwnerDocument.CreateElement("code");
            // Invalid characters are replaced before the text is stored, so the document can still
            // be written as XML.
            code.InnerText = Util.ReplaceInvalidChars(text);
            e.AppendChild(code);
        }

        static Dictionary<string, XmlElement> ElementsByAttribute(XmlDocument xml, string xpath, string attribute)
        {
            Dictionary<string, XmlElement> elements = new Dictionary<string, XmlElement>();
            // Later elements overwrite earlier ones that have the same attribute value, and
            // elements without the attribute end up under the key "".
            foreach (XmlElement e in xml.SelectNodes(xpath))
            {
                elements[e.GetAttribute(attribute)] = e;
            }
            return elements;
        }

        void FetchCode(SqlCommand c, XmlDocument xml)
        {
            // Only root-level objects and triggers under tables are in this map, so code for any
            // other module is skipped.
            Dictionary<string, XmlElement> objects = ElementsByAttribute(xml, objectsXPath, "id");
            c.CommandText = currentQuery = codeQuery;
            using (IDataReader r = c.ExecuteReader())
            {
                while (r.Read())
                {
                    XmlElement e;
                    // A null definition is written as the encrypted-code message instead of being
                    // skipped.
                    if (objects.TryGetValue(r.GetValue(0).ToString(), out e))
                        AddCode(e, r.IsDBNull(1) ? strings.msg_CodeIsEncrypted : r.GetString(1));
                }
            }
        }

        /// <summary>
        /// Runs SmoScripter over the objects fetched so far and merges its output: each script
        /// becomes the code of the element of the same name and xtype (DATABASE: the root), each
        /// index joins or adds to the index of its table, dependencies are added, and the other
        /// elements (full-text, partitions, server) are added to the root unless the root already
        /// has one of that name.
        /// </summary>
        void MergeScripts(XmlDocument xml, bool fetchServerLevelObjects)
        {
            // The scripter receives the document, so it can work from the objects fetched so far.
            SmoScripter smo = new SmoScripter(connectionString, omitSystemObjects, detail, forExtendedProperties, configXML, xml);
            // SMO progress is passed on unchanged to this object's listeners.
            smo.Progress += delegate(object sender, ProgressEventArgs e) { OnProgress(e); };
            XmlDocument scripts = smo.GetScripts(fetchServerLevelObjects, Util.ShouldFetchDDL(detail, platform));
            XmlElement root = xml.DocumentElement;
            // Only direct children of the scripts root are merged; nested elements travel inside
            // them.
            foreach (XmlElement e in scripts.DocumentElement.SelectNodes("*"))
            {
                // The name is escaped so that quotes in it cannot break the XPath literal.
                string name = Util.FixStringForXpathAttribute(e.GetAttribute("name"));
                XmlElement parent = root, target;
                switch (e.Name)
                {
                    case "code":
                        target = e.GetAttribute("xtype") == "DATABASE" ? root : xml.SelectSingleNode(string.Format(
                            "/database/*[@name={0} and @xtype={1}] | /database/table/*[@name={0} and @xtype={1}]",
                            name, Util.FixStringForXpathAttribute(e.GetAttribute("xtype")))) as XmlElement;
                        // Code that is already present from the catalog is kept, and empty scripts
                        // are ignored.
                        if (target != null && target.SelectSingleNode("code") == null && e.InnerText.Length > 0)
                            AddCode(target, e.InnerText);
                        continue;
                    case "dependency":
                        AddDependency(xml, e.GetAttribute("objName"), e.GetAttribute("xtype"), e.GetAttribute("dependentObjectName"), e.GetAttribute("dependentObjectType"));
                        continue;
                    case "index":
                        // Indexes are found through their table's name attribute; the index is
                        // dropped when that table is not in the document.
                        parent = xml.SelectSingleNode(string.Format("/database/table[@name={0}]", Util.FixStringForXpathAttribute(e.GetAttribute("table")))) as XmlElement;
                        if (parent == null)
                            continue;
                        target = parent.SelectSingleNode(string.Format("index[@name={0}]", name)) as XmlElement;
                        break;
                    default:
                        // Any other element matches a root child with the same element name and
                        // the same name attribute.
                        target = root.SelectSingleNode(string.Format("{0}[@name={1}]", e.Name, name)) as XmlElement;
                        break;
                }

                if (target == null)
                {
                    // With no match, the script element is imported whole under its parent.
                    parent.AppendChild(xml.ImportNode(e, true));
                }
                else
                {
                    foreach (XmlAttribute a in e.Attributes)
                    {
                        // Attributes are only added, never replaced, so values from the catalog
                        // take precedence over SMO's.
                        if (!target.HasAttribute(a.Name))
                            target.SetAttribute(a.Name, a.Value);
                    }
                    XmlNode code = e.SelectSingleNode("code");
                    if (code != null && target.SelectSingleNode("code") == null)
                        AddCode(target, code.InnerText);
                }
            }
        }

        /// <summary>
        /// Besides the catalog's dependencies, each table or view depends on the types of its
        /// columns, and each trigger and index on its table.
        /// </summary>
        void FetchDependencies(SqlCommand c, XmlDocument xml)
        {
            // The version picks the inner source; both sources return id and refId for the outer
            // query.
            c.CommandText = currentQuery = string.Format(dependencyQuery, majorVersion > 9 ? dependencySource2008 : dependencySource2005);
            using (IDataReader r = c.ExecuteReader())
            {
                while (r.Read())
                {
                    // The columns are passed in order: the referenced object's name and xtype,
                    // then the dependent object's name and type.
                    AddDependency(xml, r.GetString(0), r.GetString(1), r.GetString(2), r.GetString(3));
                }
            }

            foreach (XmlElement udt in xml.SelectNodes("/database/userDefinedType"))
            {
                // Column type attributes hold the user type name from sys.types, so a UDT named
                // Phone matches each table that has a column of type Phone, and that table is
                // recorded as depending on Phone.
                foreach (XmlElement table in xml.SelectNodes(string.Format("/database/table[column[@type={0}]]", Util.FixStringForXpathAttribute(udt.GetAttribute("name")))))
                    AddDependency(xml, udt.GetAttribute("name"), "UDT", table.GetAttribute("name"), table.GetAttribute("xtype"));
            }

            foreach (XmlElement e in xml.SelectNodes("/database/table/trigger | /database/table/index"))
            {
                XmlElement table = (XmlElement)e.ParentNode;
                // The table is on the referenced side and the trigger or index on the dependent
                // side.
                AddDependency(xml, table.GetAttribute("name"), table.GetAttribute("xtype"), e.GetAttribute("name"), e.GetAttribute("xtype"));
            }

            if (GetDetail(DocumentDetail.ParseDdlForDependency))
            {
                OnProgress(new ProgressEventArgs("Parsing DDL for dependencies", 75));
                // No XPaths: the code of views, procedures, functions and triggers is parsed.
                Util.FetchDependenciesUsingRegularExpressions(xml, null, platform);
            }
        }

        /// <summary>
        /// References to other databases and servers, each side with its server and database.
        /// </summary>
        void FetchCrossDependencies(SqlCommand c, XmlDocument xml)
        {
            c.CommandText = currentQuery = crossDependencyQuery;
            using (IDataReader r = c.ExecuteReader())
            {
                while (r.Read())
                {
                    // A null server means another database on this server, so ServerName is used.
                    // A null database or xtype becomes an empty string. The referenced object's
                    // server, database, name and xtype come first, followed by this database's
                    // side with the dependent object's name and type.
                    Util.AddDependency(xml, platform, r.IsDBNull(0) ? ServerName : r.GetString(0), r.IsDBNull(1) ? string.Empty : r.GetString(1), r.GetString(2), r.IsDBNull(3) ? string.Empty : r.GetString(3),
                        platform, ServerName, DatabaseName, r.GetString(4), r.GetString(5));
                }
            }
        }

        /// <summary>
        /// A call of each procedure and function with its parameters, as its usage attribute.
        /// </summary>
        static void AddUsage(XmlDocument xml)
        {
            foreach (XmlElement p in xml.SelectNodes("/database/procedure"))
            {
                string xtype = p.GetAttribute("xtype");
                // Any other xtype is handled as a function.
                bool procedure = xtype == "P" || xtype == "X" || xtype == "PC";
                List<string> args = new List<string>();
                foreach (XmlElement a in p.SelectNodes("param"))
                {
                    string n = a.GetAttribute("name");
                    // For procedures, each parameter becomes a named argument, with output added
                    // for INOUT parameters; for functions, only the name is used.
                    args.Add(procedure ? n + " = " + n + (a.GetAttribute("inOut") == "INOUT" ? " output" : string.Empty) : n);
                }
                // For example, procedure [dbo].[p] with @id and an INOUT @total gives exec
                // [dbo].[p] @id = @id, @total = @total output. A table-valued function uses select
                // * from, and a scalar function gives select [dbo].[f](@x).
                string format = procedure ? "exec {0} {1}" : xtype == "IF" || xtype == "TF" || xtype == "FT" ? "select * from {0}({1})" : "select {0}({1})";
                // Trim removes the trailing space that an exec with no arguments would leave.
                p.SetAttribute("usage", string.Format(format, p.GetAttribute("name"), string.Join(", ", args)).Trim());
            }
        }

        /// <summary>
        /// The objects of every connection string in the list, split on delim; a connection that
        /// fails throws.
        /// </summary>
        internal static List<DatabaseObject> GetAllObjects(string connectionStrings, char delim)
        {
            // A null or empty list of connection strings gives an empty result without connecting.
            List<DatabaseObject> list = new List<DatabaseObject>();
            if (!string.IsNullOrEmpty(connectionStrings))
            {
                foreach (string connstr in connectionStrings.Split(delim))
                {
                    using (SqlConnection conn = new SqlConnection(connstr))
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        conn.Open();
                        // The query takes no parameters, so this command needs none of those
                        // GetXml adds.
                        cmd.CommandText = allObjectsQuery;
                        using (IDataReader r = cmd.ExecuteReader())
                        {
                            // The columns are read in the query's order: server, database, type
                            // and bracketed name.
                            while (r.Read())
                                list.Add(new DatabaseObject(Platform.SqlServer, Util.ReplaceInvalidChars(r.GetString(0)), r.GetString(1), r.GetString(2), r.GetString(3)));
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// SQL Server keeps extended properties in its catalog, not in a side table.
        /// </summary>
        public override void FetchExtendedProperties(IDbCommand c, XmlDocument xml)
        {
            c.CommandText = currentQuery = extendedPropertiesQuery;
            using (IDataReader r = c.ExecuteReader())
            {
                while (r.Read())
                {
                    // Rows with no resolved object name are skipped.
                    if (r.IsDBNull(2))
                        continue;
                    // A null value becomes an empty string. objType is null for the database
                    // itself, and parentObj is null except for members of a table or other object;
                    // propName is passed last.
                    Util.AddExtendedProperty(xml, r.IsDBNull(1) ? string.Empty : r.GetString(1), r.GetString(2),
                        r.IsDBNull(3) ? null : r.GetString(3), r.IsDBNull(4) ? null : r.GetString(4), r.GetString(0));
                }
            }
        }
    }
}
