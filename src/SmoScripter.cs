/*
 * Collects metadata and scripted DDL for a SQL Server database and its server through SMO and
 * returns it as an XmlDocument rooted at an smo element. GetScripts opens the connection, wraps it
 * in an SMO Server, and records the server name and version flags in fields that the fetch methods
 * read later; those methods therefore depend on GetScripts having set them first. It then runs a
 * series of fetch steps, each gated by the DocumentDetail flags, and each appends code, index,
 * partition, full text or server elements plus dependency records to the shared document. Every
 * step has its own try/catch and reports failures through the Progress event, so a failing step
 * leaves a partial document rather than aborting the rest. GetScript and GetScriptLines turn an
 * object's SMO script into text using one shared ScriptingOptions instance.
 */
namespace Syrenor.SqlSpec
{
	#region Using directives

    using System;
    using System.Text;
	using System.Windows.Forms;
    using System.Reflection;
    using System.Xml;
    using System.Xml.XPath;
    using System.Data.SqlClient;
	using Microsoft.SqlServer.Management.Common;
	using Microsoft.SqlServer.Management.Smo;
    using Syrenor.Visible;

	
	#endregion

    /// <summary>
    /// This class is responsible for generating SMO scripts.
    /// </summary>
    internal class SmoScripter
    {
        /// <summary>
        /// Determines if SMO is installed.
        /// </summary>
        /// <returns>True if SMO is installed, False otherwise</returns>
        public static bool IsSmoInstalled()
        {
            // Constructing a default Server is used as the probe: any exception thrown during
            // construction is caught and turned into false, and the instance itself is thrown
            // away.
            try
            {
                Microsoft.SqlServer.Management.Smo.Server s = new Microsoft.SqlServer.Management.Smo.Server();
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Raised by every OnProgress overload; failure messages arrive with the bold flag set to
        /// true, while normal progress text uses false.
        /// </summary>
        public event ProgressEventHandler Progress;

        private void OnProgress(ProgressEventArgs e)
        {
            // With no subscribers the message is dropped silently, so progress reporting never
            // fails a fetch.
            if (Progress != null) Progress(this, e);
        }

        private void OnProgress(string message)
        {
            // Plain messages go through the two-argument overload with bold false, so all
            // overloads end in a single ProgressEventArgs.
            OnProgress(message, false);
        }

        private void OnProgress(string message, bool bold)
        {
            OnProgress(new ProgressEventArgs(message, bold));
        }
        private void OnProgress(string format, params object[] args)
        {
            // Formats the message before raising it, for example "SMO: fetching properties for
            // {0}" with "[dbo].[T1]" gives "SMO: fetching properties for [dbo].[T1]". A call with
            // one string and one bool binds to the (string, bool) overload instead, because that
            // match is exact.
            OnProgress(string.Format(format, args));
        }

        /// <summary>
        /// Read only when GetScripts opens its connection.
        /// </summary>
        private string connectionString;
        /// <summary>
        /// Filled from server.Name in GetScripts and passed to every Util.IsObjectExcluded check,
        /// so exclusions can be defined per server.
        /// </summary>
        private string serverName;

        /// <summary>
        /// Set this to false to fetch DDL for system tables. Default is true.
        /// </summary>
        private bool omitSystemObjects = true;

        /// <summary>
        /// This is the set of scripting options used when scripting objects.
        /// </summary>
        private ScriptingOptions so;

        /// <summary>
        /// True when the server's major version is above 8; gates the properties, fetch steps and
        /// init fields that are read only on those servers.
        /// </summary>
        private bool yukonOrGreater;
        /// <summary>
        /// True when the major version is above 9; used to leave out the WebXPsEnabled
        /// configuration value.
        /// </summary>
        private bool katmaiOrGreater;
        /// <summary>
        /// Raw major version, compared against 9 to decide whether table types are fetched.
        /// </summary>
        private int majorVersion;
        /// <summary>
        /// Bit flags tested through Util.GetDetail and Util.ShouldFetchDDL to decide which steps
        /// run and whether DDL text is filled in.
        /// </summary>
        private DocumentDetail detail;
        /// <summary>
        /// When true, every step in GetScripts except the schema step is skipped.
        /// </summary>
        private bool forExtendedProperties;

        /// <summary>
        /// Exclusion settings handed to Util.IsObjectExcluded for tables, CLR triggers and
        /// functions.
        /// </summary>
        private XmlDocument configXML;
        /// <summary>
        /// Source of the table list: FetchTables reads /database/table elements with xtype U and
        /// their name, shortname and schema attributes instead of enumerating SMO's table
        /// collection.
        /// </summary>
        private XmlDocument databaseXML;
        
        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="connectionString">The connection string to the SQL server.</param>
        /// <param name="omitSystemObjects">True to omit fetching DDL for system objects.</param>
        /// <param name="configXML">Xml configuration settings used to exclude objects.</param>
        /// <param name="databaseXML">The database document listing the tables.</param>
        public SmoScripter(string connectionString, bool omitSystemObjects, DocumentDetail detail, bool forExtendedProperties, XmlDocument configXML, XmlDocument databaseXML)
        {
            // Stores the inputs only; no connection is opened until GetScripts runs.
            this.connectionString = connectionString;
            this.omitSystemObjects = omitSystemObjects;
            this.detail = detail;
            this.forExtendedProperties = forExtendedProperties;
            this.configXML = configXML;
            this.databaseXML = databaseXML;
            this.so = new ScriptingOptions();
            // The chained assignment sets all four options to true on the one ScriptingOptions
            // object that every GetScript call reuses, so scripts include all keys and DRI and use
            // schema-qualified names, foreign key references included.
            this.so.DriAllKeys = so.SchemaQualify = so.SchemaQualifyForeignKeysReferences = so.DriAll = true;
        }
        
        /// <summary>
        /// Uses SMO to get the scripts for all the objects in our XML document.
        /// </summary>
        /// <returns>An XML document representing the scripts.</returns>
        public XmlDocument GetScripts(bool fetchServerLevelObjects, bool fetchTableDDL)
        {
            // The using block disposes the connection after the document is built, so all SMO
            // objects have to be read inside it; none of the fetch methods opens a connection of
            // its own.
            using (Microsoft.Data.SqlClient.SqlConnection conn = new Microsoft.Data.SqlClient.SqlConnection(this.connectionString))
            {
                // Connect to the instance of SQL Server.
                ServerConnection serverConnection = new ServerConnection(conn);

                // Every later SMO access goes through this Server, which uses the connection
                // above.
                Microsoft.SqlServer.Management.Smo.Server server = new Microsoft.SqlServer.Management.Smo.Server(serverConnection);

                // These fields must be set before any fetch method runs, since those methods
                // branch on them; for example major 9 gives yukonOrGreater true and
                // katmaiOrGreater false, while major 10 sets both to true.
                this.serverName = server.Name;
                this.majorVersion = server.Information.Version.Major;
                this.yukonOrGreater = (server.Information.Version.Major > 8);
                this.katmaiOrGreater = (server.Information.Version.Major > 9);
                
                // SetDefaultInitFields names the properties SMO loads when it fills a collection,
                // so later reads of those properties avoid a separate query per object. The lists
                // for major versions above 8 add properties such as PartitionScheme, IsIncluded
                // and ImplementationType, which the code reads only under yukonOrGreater.
                if (this.yukonOrGreater)
                {
                    server.SetDefaultInitFields(typeof(Microsoft.SqlServer.Management.Smo.Table), new string[] { "IsSystemObject", "Schema", "Name", "PartitionScheme" });
                    server.SetDefaultInitFields(typeof(Microsoft.SqlServer.Management.Smo.IndexedColumn), new string[] { "Name", "Descending", "IsComputed", "IsIncluded" });
                    server.SetDefaultInitFields(typeof(Microsoft.SqlServer.Management.Smo.Trigger), new string[] { "Name", "ClassName", "AssemblyName", "ImplementationType" });
                    server.SetDefaultInitFields(typeof(Microsoft.SqlServer.Management.Smo.Index), new string[] { "Name", "IsSystemObject", "DisallowPageLocks", "FileGroup",
                        "FillFactor", "IgnoreDuplicateKeys", "IndexKeyType", "IsClustered", "IsFullTextKey", "IsSystemNamed", "IsUnique", "NoAutomaticRecomputation", "PadIndex",
                        "SpaceUsed", "IsDisabled", "IsPartitioned", "IsXmlIndex", "ParentXmlIndex", "SecondaryXmlIndexType", "PartitionScheme" });
                    server.SetDefaultInitFields(typeof(Microsoft.SqlServer.Management.Smo.FullTextCatalog), new string[] {"Name", "ErrorLogSize", "FileGroup", "HasFullTextIndexedTables",
                        "ID", "IsDefault", "ItemCount", "Owner", "PopulationCompletionAge", "PopulationCompletionDate", "FullTextIndexSize", "PopulationStatus", "RootPath", "UniqueKeyCount" });
                }
                else
                {
                    // Shorter lists for major version 8 and below, leaving out the properties that
                    // are read only on newer servers.
                    server.SetDefaultInitFields(typeof(Microsoft.SqlServer.Management.Smo.Table), new string[] { "IsSystemObject", "Schema", "Name" });
                    server.SetDefaultInitFields(typeof(Microsoft.SqlServer.Management.Smo.IndexedColumn), new string[] { "Name", "Descending", "IsComputed" });
                    server.SetDefaultInitFields(typeof(Microsoft.SqlServer.Management.Smo.Index), new string[] { "Name", "IsSystemObject", "DisallowPageLocks", "FileGroup",
                        "FillFactor", "IgnoreDuplicateKeys", "IndexKeyType", "IsClustered", "IsFullTextKey", "IsSystemNamed", "IsUnique", "NoAutomaticRecomputation", "PadIndex",
                        "SpaceUsed" });
                    server.SetDefaultInitFields(typeof(Microsoft.SqlServer.Management.Smo.FullTextCatalog), new string[] {"Name", "ErrorLogSize", "HasFullTextIndexedTables",
                        "ID", "ItemCount", "PopulationCompletionAge", "PopulationCompletionDate", "FullTextIndexSize", "PopulationStatus", "RootPath", "UniqueKeyCount" });
                }

                server.SetDefaultInitFields(typeof(Microsoft.SqlServer.Management.Smo.IndexedColumn), new string[] { "Name", "Descending", "IsComputed" });
                // These init field lists are set for every version, after the version-specific
                // branch.
                server.SetDefaultInitFields(typeof(Microsoft.SqlServer.Management.Smo.UserDefinedFunction), new string[] { "IsSystemObject", "IsEncrypted", "FunctionType", "AssemblyName" });
                server.SetDefaultInitFields(typeof(Microsoft.SqlServer.Management.Smo.FullTextIndex), new string[] { "Name", "CatalogName", "ChangeTracking",
                    "DocumentsProcessed", "IsEnabled", "ItemCount", "NumberOfFailures", "PendingChanges", "PopulationStatus", "UniqueIndexName" });
                server.SetDefaultInitFields(typeof(Microsoft.SqlServer.Management.Smo.FullTextIndexColumn), new string[] { "Name", "Language", "TypeColumnName" });

                // The database is picked by the connection's current database name, which is the
                // one the connection string selects.
                Database db = server.Databases[conn.Database];

                XmlDocument xml = new XmlDocument();
                // Every fetch step appends its elements under this root, so the result is a flat
                // list of code, index, partition, full text and server elements in the order the
                // steps run.
                xml.LoadXml("<smo/>");

                // Each step follows the same pattern: it runs only when its detail flag is set and
                // forExtendedProperties is false, announces itself, and turns any exception into a
                // bold progress message so the following steps still run.
                if (Util.GetDetail(detail, DocumentDetail.ServerProperty) && ! forExtendedProperties)
                {
                    OnProgress("Fetching server properties via SMO");
                    try
                    {
                        this.FetchServerProperties(xml, server, db);
                    }
                    catch (Exception ex)
                    {
                        OnProgress(Util.GetExceptionMessage("FetchServerProperties", ex), true);
                    }
                }

                if (Util.GetDetail(detail, DocumentDetail.Login) && ! forExtendedProperties)
                {
                    OnProgress("Fetching logins via SMO");
                    try
                    {
                        this.FetchLogins(xml, server, db);
                    }
                    catch (Exception ex)
                    {
                        OnProgress(Util.GetExceptionMessage("FetchLogins", ex), true);
                    }
                }

                if (Util.GetDetail(detail, DocumentDetail.User) && ! forExtendedProperties)
                {
                    OnProgress("Fetching users via SMO");
                    try
                    {
                        this.FetchUsers(xml, server, db);
                    }
                    catch (Exception ex)
                    {
                        OnProgress(Util.GetExceptionMessage("FetchUsers", ex), true);
                    }
                }

                if (Util.GetDetail(detail, DocumentDetail.Role) && ! forExtendedProperties)
                {
                    OnProgress("Fetching roles via SMO");
                    try
                    {
                        this.FetchRoles(xml, server, db);
                    }
                    catch (Exception ex)
                    {
                        OnProgress(Util.GetExceptionMessage("FetchRoles", ex), true);
                    }
                }

                if (Util.GetDetail(detail, DocumentDetail.Fulltext) && ! forExtendedProperties)
                {
                    OnProgress("Fetching full text catalog properties via SMO");
                    try
                    {
                        // Full text catalogs are fetched before tables, which later add
                        // dependencies of full text indexes on these catalogs.
                        this.FetchFullTextCatalogs(xml, db);
                    }
                    catch (Exception ex)
                    {
                        OnProgress(Util.GetExceptionMessage("FetchFullTextCatalogs", ex), true);
                    }
                }

                // Alias data types, plus table types on major versions above 9; this step runs for
                // every version, while CLR types below run only on newer servers and are also
                // tagged UDT.
                if (Util.GetDetail(detail, DocumentDetail.UserDefinedType) && ! forExtendedProperties)
                {
                    OnProgress("Fetching uddt properties via SMO");
                    try
                    {
                        this.FetchUserDefinedDataTypes(xml, db);
                    }
                    catch (Exception ex)
                    {
                        OnProgress(Util.GetExceptionMessage("FetchUserDefinedDataTypes", ex), true);
                    }
                }

                // Everything in this block needs a major version above 8.
                if (yukonOrGreater)
                {
                    // One Function flag controls both CLR functions and user-defined aggregates,
                    // each in its own try so one can fail without blocking the other.
                    if (Util.GetDetail(detail, DocumentDetail.Function) && ! forExtendedProperties)
                    {
                        OnProgress("Fetching udf properties via SMO");
                        try
                        {
                            this.FetchUserDefinedFunctions(xml, db);
                        }
                        catch (Exception ex)
                        {
                            OnProgress(Util.GetExceptionMessage("FetchUserDefinedFunctions", ex), true);
                        }

                        OnProgress("Fetching aggregate properties via SMO");
                        try
                        {
                            this.FetchUserDefinedAggregates(xml, db);
                        }
                        catch (Exception ex)
                        {
                            OnProgress(Util.GetExceptionMessage("FetchUserDefinedAggregates", ex), true);
                        }
                    }

                    if (Util.GetDetail(detail, DocumentDetail.UserDefinedType) && ! forExtendedProperties)
                    {
                        OnProgress("Fetching CLR type properties via SMO");
                        try
                        {
                            this.FetchUserDefinedTypes(xml, db);
                        }
                        catch (Exception ex)
                        {
                            OnProgress(Util.GetExceptionMessage("FetchUserDefinedTypes", ex), true);
                        }
                    }

                    if (Util.GetDetail(detail, DocumentDetail.Synonym) && ! forExtendedProperties)
                    {
                        OnProgress("Fetching synonym properties via SMO");
                        try
                        {
                            this.FetchSynonyms(xml, db);
                        }
                        catch (Exception ex)
                        {
                            OnProgress(Util.GetExceptionMessage("FetchSynonyms", ex), true);
                        }
                    }

                    // This is the only step that still runs when forExtendedProperties is true.
                    if (Util.GetDetail(detail, DocumentDetail.Schema))
                    {
                        OnProgress("Fetching schema properties via SMO");
                        try
                        {
                            this.FetchSchemas(xml, db);
                        }
                        catch (Exception ex)
                        {
                            OnProgress(Util.GetExceptionMessage("FetchSchemas", ex), true);
                        }
                    }

                    if (Util.GetDetail(detail, DocumentDetail.XmlSchemaCollection) && ! forExtendedProperties)
                    {
                        OnProgress("Fetching xml schema collection properties via SMO");
                        try
                        {
                            this.FetchXmlSchemaCollections(xml, db);
                        }
                        catch (Exception ex)
                        {
                            OnProgress(Util.GetExceptionMessage("FetchXmlSchemaCollections", ex), true);
                        }
                    }

                    // Partition functions are emitted before partition schemes; each scheme adds a
                    // dependency on its function, and tables and indexes add dependencies on
                    // schemes.
                    if (Util.GetDetail(detail, DocumentDetail.Partition) && ! forExtendedProperties)
                    {
                        // Partition functions and schemes
                        OnProgress("Fetching partition function properties via SMO");
                        try
                        {
                            this.FetchPartitionFunctions(xml, db);
                        }
                        catch (Exception ex)
                        {
                            OnProgress(Util.GetExceptionMessage("FetchPartitionFunctions", ex), true);
                        }

                        OnProgress("Fetching partition scheme properties via SMO");
                        try
                        {
                            this.FetchPartitionSchemes(xml, db);
                        }
                        catch (Exception ex)
                        {
                            OnProgress(Util.GetExceptionMessage("FetchPartitionSchemes", ex), true);
                        }
                    }

                    // Endpoints are server-level objects, read from the server rather than the
                    // database.
                    if (Util.GetDetail(detail, DocumentDetail.Endpoint) && ! forExtendedProperties)
                    {
                        OnProgress("Fetching endpoint DDL via SMO");
                        try
                        {
                            this.FetchEndpoints(xml, server);
                        }
                        catch (Exception ex)
                        {
                            OnProgress(Util.GetExceptionMessage("FetchEndpoints", ex), true);
                        }
                    }
                }

                // Tables run for every version and after the newer-server block, using
                // fetchTableDDL to decide whether each table's own CREATE script is added.
                if (Util.GetDetail(detail, DocumentDetail.Table) && ! forExtendedProperties)
                {
                    OnProgress("Fetching table properties via SMO");
                    try
                    {
                        this.FetchTables(xml, db, fetchTableDDL);
                    }
                    catch (Exception ex)
                    {
                        OnProgress(Util.GetExceptionMessage("FetchTables", ex), true);
                    }
                }

                if (Util.GetDetail(detail, DocumentDetail.View) && ! forExtendedProperties)
                {
                    OnProgress("Fetching view properties via SMO");
                    try
                    {
                        this.FetchViews(xml, db);
                    }
                    catch (Exception ex)
                    {
                        OnProgress(Util.GetExceptionMessage("FetchViews", ex), true);
                    }
                }

                // Agent jobs need the caller's fetchServerLevelObjects argument as well as the Job
                // flag.
                if (fetchServerLevelObjects && Util.GetDetail(detail, DocumentDetail.Job) && ! forExtendedProperties)
                {
                    OnProgress("Fetching agent job DDL via SMO");
                    try
                    {
                        this.FetchJobs(xml, server);
                    }
                    catch (Exception ex)
                    {
                        OnProgress(Util.GetExceptionMessage("FetchJobs", ex), true);
                    }
                }
                // Returned inside the using block; the connection is disposed as the method exits,
                // and the document keeps only strings.
                return xml;
            }
        }

        /// <summary>
        /// Adds one code element per server login, tagged LOGIN; its text is empty when GetScript
        /// declines to script or scripting fails.
        /// </summary>
        private void FetchLogins(XmlDocument xml, Microsoft.SqlServer.Management.Smo.Server server, Database db)
        {
            if (Util.GetDetail(detail, DocumentDetail.DDL))
            {
                foreach (Login login in server.Logins)
                {
                    XmlElement code = xml.CreateElement("code");
                    code.SetAttribute("name", login.Name);
                    code.SetAttribute("xtype", "LOGIN");
                    code.InnerText = GetScript(login);
                    xml.DocumentElement.AppendChild(code);
                }
            }
        }

        private void FetchRoles(XmlDocument xml, Microsoft.SqlServer.Management.Smo.Server server, Database db)
        {
            if (Util.GetDetail(detail, DocumentDetail.DDL))
            {
                // Database roles and application roles are both tagged ROLE, so the xtype
                // attribute does not tell them apart.
                foreach (DatabaseRole role in db.Roles)
                {
                    XmlElement code = xml.CreateElement("code");
                    code.SetAttribute("name", role.Name);
                    code.SetAttribute("xtype", "ROLE");
                    code.InnerText = GetScript(role);
                    xml.DocumentElement.AppendChild(code);
                }

                foreach (ApplicationRole role in db.ApplicationRoles)
                {
                    XmlElement code = xml.CreateElement("code");
                    code.SetAttribute("name", role.Name);
                    code.SetAttribute("xtype", "ROLE");
                    code.InnerText = GetScript(role);
                    xml.DocumentElement.AppendChild(code);
                }
            }
        }

        private void FetchUsers(XmlDocument xml, Microsoft.SqlServer.Management.Smo.Server server, Database db)
        {
            if (Util.GetDetail(detail, DocumentDetail.DDL))
            {
                // Adds one code element per database user, tagged USER, under the same DDL flag as
                // logins and roles.
                foreach (User user in db.Users)
                {
                    XmlElement code = xml.CreateElement("code");
                    code.SetAttribute("name", user.Name);
                    code.SetAttribute("xtype", "USER");
                    code.InnerText = GetScript(user);
                    xml.DocumentElement.AppendChild(code);
                }
            }
        }

        private void FetchEndpoints(XmlDocument xml, Microsoft.SqlServer.Management.Smo.Server server)
        {
            if (Util.GetDetail(detail, DocumentDetail.DDL))
            {
                // Adds one code element per server endpoint, tagged ENDPOINT; GetScripts calls
                // this only for major versions above 8.
                foreach (Endpoint e in server.Endpoints)
                {
                    XmlElement code = xml.CreateElement("code");
                    code.SetAttribute("name", e.Name);
                    code.SetAttribute("xtype", "ENDPOINT");
                    code.InnerText = GetScript(e);
                    xml.DocumentElement.AppendChild(code);
                }
            }

        }

        private void FetchJobs(XmlDocument xml, Microsoft.SqlServer.Management.Smo.Server server)
        {
            // Gated by Util.ShouldFetchDDL instead of the DDL detail flag that the neighbouring
            // fetch methods test.
            if (Util.ShouldFetchDDL(detail, Platform.SqlServer))
            {
                foreach (Microsoft.SqlServer.Management.Smo.Agent.Job j in server.JobServer.Jobs)
                {
                    // A progress message per job, since scripting each job can take noticeable
                    // time.
                    OnProgress("SMO: fetching properties for {0}", j.Name);
                    XmlElement code = xml.CreateElement("code");
                    code.SetAttribute("name", j.Name);
                    code.SetAttribute("xtype", "JOB");
                    code.InnerText = GetScript(j);
                    xml.DocumentElement.AppendChild(code);
                }
            }
        }

        private void FetchViews(XmlDocument xml, Database db)
        {
            // Views come straight from SMO's collection, not from databaseXML, and no exclusion
            // check is made; the only filter is the system-object rule.
            foreach (Microsoft.SqlServer.Management.Smo.View view in db.Views)
            {
                if (!omitSystemObjects || !view.IsSystemObject )
                {
                    // Build the object name manually.
                    string objectName = string.Format("[{0}].[{1}]", view.Schema, view.Name);
                    // The name built just above is also the table name inside every index name and
                    // dependency that AddIndexStuff writes for this view.
                    OnProgress("SMO: fetching properties for {0}", objectName);
                    // A view contributes only its indexes here, with parent type V; no code
                    // element for the view itself is added.
                    AddIndexStuff(xml, view, objectName, "V");
                }
            }
        }
                
        private void FetchTables(XmlDocument xml, Database db, bool fetchTableDDL)
        {
            string tableName;
            Table table;
            XmlElement code;

            // The table list comes from databaseXML, so only tables already present in that
            // document are looked up in SMO.
            foreach (XmlElement t in this.databaseXML.SelectNodes("/database/table[@xtype='U']"))
            {
                tableName = t.GetAttribute("name");
                // Excluded tables are skipped before the SMO lookup, so they cost no server round
                // trip and produce no progress message.
                if (Util.IsObjectExcluded(tableName, "U", db.Name, this.serverName, Platform.SqlServer, this.configXML))
                    continue;

                OnProgress("SMO: fetching properties for {0}", tableName);

                // The lookup takes the shortname and schema attributes; if no table matches, the
                // following property access throws, and GetScripts' handler ends the whole table
                // step there.
                table = db.Tables[t.GetAttribute("shortname"), t.GetAttribute("schema")];

                // System tables are skipped only while omitSystemObjects is true.
                if (omitSystemObjects && table.IsSystemObject)
                    continue;

                code = null;

                if (!Util.IsObjectExcluded(tableName, "U", db.Name, serverName, Platform.SqlServer, configXML))
                {
                    // Indexes are emitted for every included table, whatever fetchTableDDL is.
                    this.AddIndexStuff(xml, table, tableName, "U");

                    // The table's CREATE script is added as a top-level code element only when the
                    // caller asked for it and ShouldFetchDDL agrees; GetScript checks
                    // ShouldFetchDDL again internally.
                    if (fetchTableDDL && Util.ShouldFetchDDL(detail, Platform.SqlServer))
                    {
                        code = xml.CreateElement("code");
                        code.SetAttribute("name", tableName);
                        code.SetAttribute("xtype", "U");
                        code.InnerText = GetScript(table);
                        xml.DocumentElement.AppendChild(code);
                    }

                    if (yukonOrGreater)
                    {
                        if (Util.GetDetail(detail, DocumentDetail.DDL))
                        {
                            // Only CLR triggers are emitted here, tagged TA, with their assembly
                            // and class names; triggers with any other implementation type produce
                            // nothing in this loop.
                            foreach (Trigger trig in table.Triggers)
                            {
                                // The trigger name is qualified with the table's schema, for
                                // example schema dbo and trigger TR1 give "[dbo].[TR1]", and that
                                // exact string is the key the exclusion check uses.
                                string objectName = string.Format("[{0}].[{1}]", table.Schema, trig.Name);
                                if (trig.ImplementationType == ImplementationType.SqlClr &&
                                    !Util.IsObjectExcluded(objectName, "TA", db.Name, serverName, Platform.SqlServer, configXML))
                                {
                                    code = xml.CreateElement("code");
                                    code.SetAttribute("name", string.Format("[{0}].[{1}]", table.Schema, trig.Name));
                                    code.SetAttribute("xtype", "TA");
                                    code.SetAttribute("assembly", trig.AssemblyName);
                                    code.SetAttribute("class", trig.ClassName);
                                    code.InnerText = GetScript(trig);
                                    xml.DocumentElement.AppendChild(code);
                                }
                            }
                        }

                        // Records that the table depends on its partition scheme; an empty or null
                        // scheme name means the table is not partitioned and no dependency is
                        // added.
                        if (!string.IsNullOrEmpty(table.PartitionScheme))
                        {
                            // Table Partition Dependency
                            Util.AddDependency(xml, table.PartitionScheme, "PARTITION_SCHEME", tableName, "U", Platform.SqlServer);
                        }
                    }

                    // Tables without a full text index are skipped here; FullTextIndex is null for
                    // them.
                    if (table.FullTextIndex != null)
                    {
                        XmlElement fullTextIndexElement = xml.CreateElement("fullTextIndex");
                        // This generated name must equal the dependent name in the two
                        // AddDependency calls below, which repeat the same concatenation.
                        fullTextIndexElement.SetAttribute("name", "Full text index on " + tableName);
                        fullTextIndexElement.SetAttribute("xtype", "FULL_TEXT_INDEX");
                        fullTextIndexElement.SetAttribute("table", tableName);

                        // GetProp reads through reflection and reports a failed property without
                        // stopping, so one unreadable value leaves that attribute missing while
                        // the rest are still written.
                        GetProp(fullTextIndexElement, table.FullTextIndex, "catalogName", "CatalogName");
                        GetProp(fullTextIndexElement, table.FullTextIndex, "changeTracking", "ChangeTracking");
                        GetProp(fullTextIndexElement, table.FullTextIndex, "documentsProcessed", "DocumentsProcessed");
                        GetProp(fullTextIndexElement, table.FullTextIndex, "isEnabled", "IsEnabled");
                        GetProp(fullTextIndexElement, table.FullTextIndex, "itemCount", "ItemCount");
                        GetProp(fullTextIndexElement, table.FullTextIndex, "numberOfFailures", "NumberOfFailures");
                        GetProp(fullTextIndexElement, table.FullTextIndex, "pendingChanges", "PendingChanges");
                        GetProp(fullTextIndexElement, table.FullTextIndex, "populationStatus", "PopulationStatus");
                        GetProp(fullTextIndexElement, table.FullTextIndex, "uniqueIndexName", "UniqueIndexName");

                        // Adds one column child per full text indexed column, with its language
                        // and type column name as text.
                        foreach (FullTextIndexColumn ftic in table.FullTextIndex.IndexedColumns)
                        {
                            XmlElement ftiColumnElement = xml.CreateElement("column");
                            ftiColumnElement.SetAttribute("language", ftic.Language.ToString());
                            ftiColumnElement.SetAttribute("name", ftic.Name.ToString());
                            ftiColumnElement.SetAttribute("typeColumnName", ftic.TypeColumnName.ToString());

                            fullTextIndexElement.AppendChild(ftiColumnElement);
                        }

                        // The full text index DDL is nested inside its element, unlike a table's
                        // DDL, which is a separate top-level code element.
                        if (Util.GetDetail(detail, DocumentDetail.DDL))
                        {
                            XmlElement ftiCodeElement = xml.CreateElement("code");
                            ftiCodeElement.InnerText = GetScript(table.FullTextIndex);
                            fullTextIndexElement.AppendChild(ftiCodeElement);
                        }

                        // Dependency
                        Util.AddDependency(xml, table.FullTextIndex.CatalogName, "FULL_TEXT_CATALOG", "Full text index on " + tableName, "FULL_TEXT_INDEX", Platform.SqlServer);

                        // Dependency
                        Util.AddDependency(xml, tableName, "U", "Full text index on " + tableName, "FULL_TEXT_INDEX", Platform.SqlServer);

                        // The element is appended after its dependencies are recorded, so those
                        // dependency records come before it in the document.
                        xml.DocumentElement.AppendChild(fullTextIndexElement);
                    }
                }
            }
        }

        /// <summary>
        /// Takes TableViewBase so one routine serves both tables (parent type U) and indexed views
        /// (parent type V). System-named-by-engine indexes, that is those with IsSystemObject true,
        /// are skipped whatever omitSystemObjects says.
        /// </summary>
        private void AddIndexStuff(XmlDocument xml, TableViewBase smo, string tableName, string parentType)
        {
            foreach (Index i in smo.Indexes)
            {
                if (!i.IsSystemObject)
                {
                    // The index name is the parent name plus the bracketed index name, for example
                    // "[dbo].[Orders]" and IX_Date give "[dbo].[Orders].[IX_Date]"; the same
                    // string is the index's name attribute and the dependent name in its
                    // dependency records.
                    string indexName = tableName + ".[" + i.Name.ToString() + "]";
                    XmlElement indexElement = xml.CreateElement("index");
                    indexElement.SetAttribute("xtype", "INDEX");
                    indexElement.SetAttribute("name", indexName);
                    indexElement.SetAttribute("shortname", i.Name.ToString());
                    indexElement.SetAttribute("table", tableName);
                    indexElement.SetAttribute("disallowPageLocks", i.DisallowPageLocks.ToString());
                    indexElement.SetAttribute("disallowRowLocks", i.DisallowRowLocks.ToString());
                    indexElement.SetAttribute("fileGroup", i.FileGroup.ToString());
                    indexElement.SetAttribute("fillFactor", i.FillFactor.ToString());
                    indexElement.SetAttribute("ignoreDuplicateKeys", i.IgnoreDuplicateKeys.ToString());
                    indexElement.SetAttribute("indexKeyType", i.IndexKeyType.ToString());
                    indexElement.SetAttribute("clustered", i.IsClustered.ToString());
                    indexElement.SetAttribute("isFullTextKey", i.IsFullTextKey.ToString());
                    indexElement.SetAttribute("isIndexOnComputed", i.IsIndexOnComputed.ToString());
                    indexElement.SetAttribute("isIndexOnTable", i.IsIndexOnTable.ToString());
                    indexElement.SetAttribute("isSystemNamed", i.IsSystemNamed.ToString());
                    indexElement.SetAttribute("isUnique", i.IsUnique.ToString());
                    // If reading NoAutomaticRecomputation throws, the empty catch just leaves that
                    // attribute off and the index is still written.
                    try
                    {
                        indexElement.SetAttribute("noAutomaticRecomputation", i.NoAutomaticRecomputation.ToString());
                    }
                    catch
                    {
                    }
                    indexElement.SetAttribute("padIndex", i.PadIndex.ToString());
                    indexElement.SetAttribute("sortInTempdb", i.SortInTempdb.ToString());
                    indexElement.SetAttribute("spaceUsedKb", i.SpaceUsed.ToString());

                    // These properties are read only when the major version is above 8; most of
                    // them appear in that version's init field list.
                    if (yukonOrGreater)
                    {
                        indexElement.SetAttribute("compactLargeObjects", i.CompactLargeObjects.ToString());
                        indexElement.SetAttribute("disabled", i.IsDisabled.ToString());
                        indexElement.SetAttribute("isPartitioned", i.IsPartitioned.ToString());
                        indexElement.SetAttribute("isXmlIndex", i.IsXmlIndex.ToString());
                        indexElement.SetAttribute("maximumDegreeOfParallelism", i.MaximumDegreeOfParallelism.ToString());
                        indexElement.SetAttribute("onlineIndexOperation", i.OnlineIndexOperation.ToString());
                        indexElement.SetAttribute("parentXmlIndex", i.ParentXmlIndex.ToString());
                        indexElement.SetAttribute("secondaryXmlIndexType", i.SecondaryXmlIndexType.ToString());
                        indexElement.SetAttribute("partitionScheme", i.PartitionScheme.ToString());

                        // Links a partitioned index to its scheme; an empty or null name means the
                        // index is not partitioned.
                        if (!string.IsNullOrEmpty(i.PartitionScheme))
                        {
                            // Partition Dependency
                            Util.AddDependency(xml, i.PartitionScheme , "PARTITION_SCHEME", indexName, "INDEX", Platform.SqlServer);
                        }
                    }

                    // Adds one column child per indexed column, keeping their order.
                    foreach (IndexedColumn ic in i.IndexedColumns)
                    {
                        XmlElement indexColumnElement = xml.CreateElement("column");
                        indexColumnElement.SetAttribute("name", ic.Name.ToString());
                        indexColumnElement.SetAttribute("descending", ic.Descending.ToString());
                        indexColumnElement.SetAttribute("computed", ic.IsComputed.ToString());

                        // Included (non-key) columns are flagged only when the major version is
                        // above 8.
                        if (yukonOrGreater)
                        {
                            indexColumnElement.SetAttribute("included", ic.IsIncluded.ToString());
                        }

                        indexElement.AppendChild(indexColumnElement);
                    }
                    
                    // Dependency
                    Util.AddDependency(xml, tableName, parentType, indexName, "INDEX", Platform.SqlServer);

                    // Index DDL is nested inside the index element rather than added as a
                    // top-level code element.
                    if (Util.GetDetail(detail, DocumentDetail.DDL))
                    {
                        XmlElement indexCodeElement = xml.CreateElement("code");
                        indexCodeElement.InnerText = GetScript(i);
                        indexElement.AppendChild(indexCodeElement);
                    }

                    xml.DocumentElement.AppendChild(indexElement);
                }
            }
        }

        /// <summary>
        /// Called only for major versions above 8 with the Partition flag. CreateDate, ID and Name
        /// are read directly, so an exception there ends the whole step, while the GetProp values
        /// only produce a message when they fail.
        /// </summary>
        private void FetchPartitionFunctions(XmlDocument xml, Database db)
        {
            foreach (PartitionFunction pf in db.PartitionFunctions)
            {
                XmlElement pfElement = xml.CreateElement("partitionFunction");
                // DateTime.ToString uses the current culture, so the created text follows the
                // machine's date format.
                pfElement.SetAttribute("created", pf.CreateDate.ToString());
                pfElement.SetAttribute("id", pf.ID.ToString());
                pfElement.SetAttribute("name", pf.Name.ToString());
                GetProp(pfElement, pf, "numberOfPartitions", "NumberOfPartitions");
                GetProp(pfElement, pf, "rangeType", "RangeType");

                // Adds one parameter child per partitioning parameter, with type length,
                // precision, scale and collation as text.
                foreach (PartitionFunctionParameter pfp in pf.PartitionFunctionParameters)
                {
                    XmlElement pfpElement = xml.CreateElement("parameter");
                    pfpElement.SetAttribute("collation", pfp.Collation.ToString());
                    pfpElement.SetAttribute("length", pfp.Length.ToString());
                    pfpElement.SetAttribute("name", pfp.Name.ToString());
                    pfpElement.SetAttribute("precision", pfp.NumericPrecision.ToString());
                    pfpElement.SetAttribute("scale", pfp.NumericScale.ToString());
                    pfpElement.SetAttribute("id", pfp.ID.ToString());
                    pfElement.AppendChild(pfpElement);
                }

                if (Util.GetDetail(detail, DocumentDetail.DDL))
                {
                    XmlElement pfCodeElement = xml.CreateElement("code");
                    pfCodeElement.InnerText = GetScript(pf);
                    pfElement.AppendChild(pfCodeElement);
                }

                xml.DocumentElement.AppendChild(pfElement);
            }
        }

        private void FetchPartitionSchemes(XmlDocument xml, Database db)
        {
            // Adds one partitionScheme element per scheme, with a filegroup child for each entry
            // in FileGroups, in collection order.
            foreach (PartitionScheme ps in db.PartitionSchemes)
            {
                XmlElement psElement = xml.CreateElement("partitionScheme");
                psElement.SetAttribute("xtype", "PARTITION_SCHEME");
                psElement.SetAttribute("name", ps.Name.ToString());
                GetProp(psElement, ps, "nextUsedFileGroup", "NextUsedFileGroup");
                GetProp(psElement, ps, "partitionFunction", "PartitionFunction");

                foreach (string fg in ps.FileGroups)
                {
                    XmlElement psfgElement = xml.CreateElement("filegroup");
                    psfgElement.SetAttribute("name", fg);
                    psElement.AppendChild(psfgElement);
                }

                if (Util.GetDetail(detail, DocumentDetail.DDL))
                {
                    XmlElement psCodeElement = xml.CreateElement("code");
                    psCodeElement.InnerText = GetScript(ps);
                    psElement.AppendChild(psCodeElement);
                }

                xml.DocumentElement.AppendChild(psElement);

                // Partition Scheme Dependency
                Util.AddDependency(xml, ps.PartitionFunction , "PARTITION_FUNCTION", ps.Name, "PARTITION_SCHEME", Platform.SqlServer);
            }
        }

        /// <summary>
        /// All catalog properties go through GetProp, so a property that cannot be read on this
        /// server leaves only that attribute missing, with a bold message.
        /// </summary>
        private void FetchFullTextCatalogs(XmlDocument xml, Database db)
        {
            foreach (FullTextCatalog ftc in db.FullTextCatalogs)
            {
                XmlElement ftcElement = xml.CreateElement("fullTextCatalog");
                ftcElement.SetAttribute("name", ftc.Name.ToString());
                ftcElement.SetAttribute("xtype", "FULL_TEXT_CATALOG");

                GetProp(ftcElement, ftc, "errorLogSize", "ErrorLogSize");
                GetProp(ftcElement, ftc, "fileGroup", "FileGroup");
                GetProp(ftcElement, ftc, "fullTextIndexSize", "FullTextIndexSize");
                GetProp(ftcElement, ftc, "hasFullTextIndexedTables", "HasFullTextIndexedTables");
                GetProp(ftcElement, ftc, "id", "ID");
                GetProp(ftcElement, ftc, "isAccentSensitive", "IsAccentSensitive");
                GetProp(ftcElement, ftc, "isDefault", "IsDefault");
                GetProp(ftcElement, ftc, "itemCount", "ItemCount");
                GetProp(ftcElement, ftc, "owner", "Owner");
                GetProp(ftcElement, ftc, "populationCompletionAge", "PopulationCompletionAge");
                GetProp(ftcElement, ftc, "populationCompletionDate", "PopulationCompletionDate");
                GetProp(ftcElement, ftc, "populationStatus", "PopulationStatus");
                GetProp(ftcElement, ftc, "rootPath", "RootPath");
                GetProp(ftcElement, ftc, "uniqueKeyCount", "UniqueKeyCount");

                if (Util.GetDetail(detail, DocumentDetail.DDL))
                {
                    XmlElement ftcCodeElement = xml.CreateElement("code");
                    ftcCodeElement.InnerText = GetScript(ftc);
                    ftcElement.AppendChild(ftcCodeElement);
                }

                xml.DocumentElement.AppendChild(ftcElement);
            }
        }

        /// <summary>
        /// Calls the property getter by name through reflection: prop "ItemCount" invokes
        /// get_ItemCount and writes its ToString() to attribute attr. A missing public getter or a
        /// null value throws inside the try and becomes a bold progress message naming the property
        /// and object, and no attribute is set.
        /// </summary>
        private void GetProp(XmlElement e, object smo, string attr, string prop)
        {
            try
            {
                e.SetAttribute(attr, smo.GetType().GetMethod("get_" + prop).Invoke(smo, new object[0]).ToString());
            }
            catch (Exception ex)
            {
                OnProgress(new ProgressEventArgs(
                        Util.GetExceptionMessage(string.Format(
                            "Failed to fetch {0} property on {1}.", prop, smo.ToString()), ex), true));
            }
        }

        /// <summary>
        /// Adds one code element per assembly, tagged ASSEMBLY, with script text only when the DDL
        /// flag is set.
        /// </summary>
        private void FetchSqlAssemblys(XmlDocument xml, Database db)
        {
            foreach (SqlAssembly sqlAssembly in db.Assemblies)
            {
                XmlElement code = xml.CreateElement("code");
                code.SetAttribute("name", sqlAssembly.Name);
                code.SetAttribute("xtype", "ASSEMBLY");

                if (Util.GetDetail(detail, DocumentDetail.DDL))
                {
                    code.InnerText = GetScript(sqlAssembly);
                }
                xml.DocumentElement.AppendChild(code);
            }
        }

        /// <summary>
        /// Emits stored procedures tagged PC, qualified as "[schema].[name]".
        /// </summary>
        private void FetchStoredProcedures(XmlDocument xml, Database db)
        {
            foreach (StoredProcedure sp in db.StoredProcedures)
            {
                if (!omitSystemObjects || !sp.IsSystemObject)
                {
                    // A procedure is kept when the database compatibility level is 80 or lower, or
                    // when it has an assembly name; at level 90, for example, a procedure with an
                    // empty AssemblyName is skipped.
                    if (db.CompatibilityLevel <= CompatibilityLevel.Version80 || !string.IsNullOrEmpty(sp.AssemblyName))
                    {
                        XmlElement code = xml.CreateElement("code");
                        code.SetAttribute("name", string.Format("[{0}].[{1}]", sp.Schema, sp.Name));
                        code.SetAttribute("xtype", "PC");
                        if (Util.GetDetail(detail, DocumentDetail.DDL))
                        {
                            code.InnerText = GetScript(sp);
                        }
                        xml.DocumentElement.AppendChild(code);
                    }
                }
            }
        }

        private void FetchUserDefinedFunctions(XmlDocument xml, Database db)
        {
            foreach (UserDefinedFunction udf in db.UserDefinedFunctions)
            {
                if (!omitSystemObjects || !udf.IsSystemObject)
                {
                    // We only want to get CLR functions, so skip any others.
                    //
                    if (!udf.IsEncrypted && !string.IsNullOrEmpty(udf.AssemblyName))
                    {
                        XmlElement code = xml.CreateElement("code");
                        code.SetAttribute("name", string.Format("[{0}].[{1}]", udf.Schema, udf.Name));

                        // The function type picks the xtype: Scalar gives FS, Table gives FT,
                        // Inline gives IF, and anything else gives UNKNOWN, which is also the type
                        // passed to the exclusion check.
                        string xtype =
                            udf.FunctionType == UserDefinedFunctionType.Scalar ? "FS" :
                            udf.FunctionType == UserDefinedFunctionType.Table ? "FT" :
                            udf.FunctionType == UserDefinedFunctionType.Inline ? "IF" : "UNKNOWN";

                        // The element is already created, but it is appended only if this name and
                        // xtype are not excluded.
                        if (!Util.IsObjectExcluded(string.Format("[{0}].[{1}]", udf.Schema, udf.Name), xtype, db.Name, serverName, Platform.SqlServer, configXML))
                        {
                            code.SetAttribute("xtype", xtype);
                            if (Util.GetDetail(detail, DocumentDetail.DDL))
                            {
                                code.InnerText = GetScript(udf);
                            }
                            xml.DocumentElement.AppendChild(code);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Emits alias data types tagged UDT, then table types under the same tag.
        /// </summary>
        private void FetchUserDefinedDataTypes(XmlDocument xml, Database db)
        {
            foreach (UserDefinedDataType uddt in db.UserDefinedDataTypes)
            {
                XmlElement code = xml.CreateElement("code");
                code.SetAttribute("name", uddt.Name);
                code.SetAttribute("xtype", "UDT");
                if (Util.GetDetail(detail, DocumentDetail.DDL))
                {
                    code.InnerText = GetScript(uddt);
                }
                xml.DocumentElement.AppendChild(code);
            }
            
            // Table types are read only when the major version is above 9, for example 10.
            if (this.majorVersion > 9)
            {
                foreach (UserDefinedTableType udtt in db.UserDefinedTableTypes)
                {
                    XmlElement code = xml.CreateElement("code");
                    code.SetAttribute("name", udtt.Name);
                    code.SetAttribute("xtype", "UDT");
                    if (Util.GetDetail(detail, DocumentDetail.DDL))
                    {
                        code.InnerText = GetScript(udtt);
                    }
                    xml.DocumentElement.AppendChild(code);
                }
            }
        }

        private void FetchSchemas(XmlDocument xml, Database db)
        {
            // Adds one code element per schema, tagged SCHEMA; this runs even in
            // extended-properties mode.
            foreach (Schema schema in db.Schemas)
            {
                XmlElement code = xml.CreateElement("code");
                code.SetAttribute("name", schema.Name);
                code.SetAttribute("xtype", "SCHEMA");
                if (Util.GetDetail(detail, DocumentDetail.DDL))
                {
                    code.InnerText = GetScript(schema);
                }
                xml.DocumentElement.AppendChild(code);
            }
        }

        private void FetchSynonyms(XmlDocument xml, Database db)
        {
            foreach (Synonym synonym in db.Synonyms)
            {
                XmlElement code = xml.CreateElement("code");
                // Synonym names are schema-qualified, for example "[dbo].[S1]", with xtype SN.
                code.SetAttribute("name", string.Format("[{0}].[{1}]", synonym.Schema, synonym.Name));
                code.SetAttribute("xtype", "SN");
                if (Util.GetDetail(detail, DocumentDetail.DDL))
                {
                    code.InnerText = GetScript(synonym);
                }
                xml.DocumentElement.AppendChild(code);
            }
        }

        private void FetchUserDefinedAggregates(XmlDocument xml, Database db)
        {
            // Aggregates are schema-qualified and tagged AF, with script text only under the DDL
            // flag.
            foreach (UserDefinedAggregate uda in db.UserDefinedAggregates)
            {
                XmlElement code = xml.CreateElement("code");
                code.SetAttribute("name", string.Format("[{0}].[{1}]", uda.Schema, uda.Name));
                code.SetAttribute("xtype", "AF");
                if (Util.GetDetail(detail, DocumentDetail.DDL))
                {
                    code.InnerText = GetScript(uda);
                }
                xml.DocumentElement.AppendChild(code);
            }
        }

        private void FetchUserDefinedTypes(XmlDocument xml, Database db)
        {
            // CLR types use the bare type name and share the UDT tag with alias and table types.
            foreach (UserDefinedType udt in db.UserDefinedTypes)
            {
                XmlElement code = xml.CreateElement("code");
                code.SetAttribute("name", udt.Name);
                code.SetAttribute("xtype", "UDT");
                if (Util.GetDetail(detail, DocumentDetail.DDL))
                {
                    code.InnerText = GetScript(udt);
                }
                xml.DocumentElement.AppendChild(code);
            }
        }

        private void FetchXmlSchemaCollections(XmlDocument xml, Database db)
        {
            // Adds one code element per XML schema collection, under its bare name.
            foreach (XmlSchemaCollection xsc in db.XmlSchemaCollections)
            {
                XmlElement code = xml.CreateElement("code");
                code.SetAttribute("name", xsc.Name);
                code.SetAttribute("xtype", "XML_SCHEMA_COLLECTION");
                if (Util.GetDetail(detail, DocumentDetail.DDL))
                {
                    code.InnerText = GetScript(xsc);
                }
                xml.DocumentElement.AppendChild(code);
            }
        }

        /// <summary>
        /// Every value is read directly, so any exception ends this method at that point and
        /// GetScripts reports it; in that case neither the server element nor the database code
        /// element is added.
        /// </summary>
        private void FetchServerProperties(XmlDocument xml, Microsoft.SqlServer.Management.Smo.Server server, Database db)
        {
            XmlElement serverPropertiesElement = xml.CreateElement("server");
            serverPropertiesElement.SetAttribute("Name", server.Name);
            serverPropertiesElement.SetAttribute("TrueName", server.ConnectionContext.TrueName);
            serverPropertiesElement.SetAttribute("DefaultTextMode", server.DefaultTextMode.ToString());
            serverPropertiesElement.SetAttribute("Collation", server.Information.Collation.ToString());
            serverPropertiesElement.SetAttribute("Edition", server.Information.Edition.ToString());
            serverPropertiesElement.SetAttribute("ErrorLogPath", server.Information.ErrorLogPath.ToString());
            serverPropertiesElement.SetAttribute("IsCaseSensitive", server.Information.IsCaseSensitive.ToString());
            serverPropertiesElement.SetAttribute("IsClustered", server.Information.IsClustered.ToString());
            serverPropertiesElement.SetAttribute("IsFullTextInstalled", server.Information.IsFullTextInstalled.ToString());
            serverPropertiesElement.SetAttribute("IsSingleUser", server.Information.IsSingleUser.ToString());
            serverPropertiesElement.SetAttribute("Language", server.Information.Language.ToString());
            serverPropertiesElement.SetAttribute("MasterDBLogPath", server.Information.MasterDBLogPath.ToString());
            serverPropertiesElement.SetAttribute("MasterDBPath", server.Information.MasterDBPath.ToString());
            serverPropertiesElement.SetAttribute("MaxPrecision", server.Information.MaxPrecision.ToString());
            serverPropertiesElement.SetAttribute("NetName", server.Information.NetName.ToString());
            serverPropertiesElement.SetAttribute("OSVersion", server.Information.OSVersion.ToString());
            serverPropertiesElement.SetAttribute("PhysicalMemory", server.Information.PhysicalMemory.ToString());
            serverPropertiesElement.SetAttribute("Platform", server.Information.Platform.ToString());
            serverPropertiesElement.SetAttribute("Processors", server.Information.Processors.ToString());
            serverPropertiesElement.SetAttribute("Product", server.Information.Product.ToString());
            serverPropertiesElement.SetAttribute("ProductLevel", server.Information.ProductLevel.ToString());
            serverPropertiesElement.SetAttribute("RootDirectory", server.Information.RootDirectory.ToString());
            serverPropertiesElement.SetAttribute("Version", server.Information.Version.ToString());
            serverPropertiesElement.SetAttribute("VersionString", server.Information.VersionString.ToString());
            serverPropertiesElement.SetAttribute("AbortOnArithmeticErrors", server.UserOptions.AbortOnArithmeticErrors.ToString());
            serverPropertiesElement.SetAttribute("AbortTransactionOnError", server.UserOptions.AbortTransactionOnError.ToString());
            serverPropertiesElement.SetAttribute("AnsiNullDefaultOff", server.UserOptions.AnsiNullDefaultOff.ToString());
            serverPropertiesElement.SetAttribute("AnsiNullDefaultOn", server.UserOptions.AnsiNullDefaultOn.ToString());
            serverPropertiesElement.SetAttribute("AnsiNulls", server.UserOptions.AnsiNulls.ToString());
            serverPropertiesElement.SetAttribute("AnsiPadding", server.UserOptions.AnsiPadding.ToString());
            serverPropertiesElement.SetAttribute("AnsiWarnings", server.UserOptions.AnsiWarnings.ToString());
            serverPropertiesElement.SetAttribute("ConcatenateNullYieldsNull", server.UserOptions.ConcatenateNullYieldsNull.ToString());
            serverPropertiesElement.SetAttribute("CursorCloseOnCommit", server.UserOptions.CursorCloseOnCommit.ToString());
            serverPropertiesElement.SetAttribute("DisableDefaultConstraintCheck", server.UserOptions.DisableDefaultConstraintCheck.ToString());
            serverPropertiesElement.SetAttribute("IgnoreArithmeticErrors", server.UserOptions.IgnoreArithmeticErrors.ToString());
            serverPropertiesElement.SetAttribute("ImplicitTransactions", server.UserOptions.ImplicitTransactions.ToString());
            serverPropertiesElement.SetAttribute("NoCount", server.UserOptions.NoCount.ToString());
            serverPropertiesElement.SetAttribute("NumericRoundAbort", server.UserOptions.NumericRoundAbort.ToString());
            serverPropertiesElement.SetAttribute("QuotedIdentifier", server.UserOptions.QuotedIdentifier.ToString());
            serverPropertiesElement.SetAttribute("AuditLevel", server.Settings.AuditLevel.ToString());
            // BackupDirectory is read only when the major version is above 8.
            if (yukonOrGreater)
            {
                serverPropertiesElement.SetAttribute("BackupDirectory", server.Settings.BackupDirectory.ToString());
            }
            serverPropertiesElement.SetAttribute("DefaultFile", server.Settings.DefaultFile.ToString());
            serverPropertiesElement.SetAttribute("DefaultLog", server.Settings.DefaultLog.ToString());
            serverPropertiesElement.SetAttribute("LoginMode", server.Settings.LoginMode.ToString());
            serverPropertiesElement.SetAttribute("MailProfile", server.Settings.MailProfile.ToString());
            serverPropertiesElement.SetAttribute("NumberOfLogFiles", server.Settings.NumberOfLogFiles.ToString());
            serverPropertiesElement.SetAttribute("PerfMonMode", server.Settings.PerfMonMode.ToString());
            serverPropertiesElement.SetAttribute("TapeLoadWaitTime", server.Settings.TapeLoadWaitTime.ToString());
            // Each configuration option becomes a ConfigProperty child of the server element,
            // written by AddConfigParamToServerNode.
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.AdHocDistributedQueriesEnabled, "AdHocDistributedQueriesEnabled");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.Affinity64Mask, "Affinity64Mask");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.AffinityIOMask, "AffinityIOMask");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.AffinityMask, "AffinityMask");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.AgentXPsEnabled, "AgentXPsEnabled");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.AllowUpdates, "AllowUpdates");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.C2AuditMode, "C2AuditMode");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.CostThresholdForParallelism, "CostThresholdForParallelism");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.CrossDBOwnershipChaining, "CrossDBOwnershipChaining");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.CursorThreshold, "CursorThreshold");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.DatabaseMailEnabled, "DatabaseMailEnabled");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.DefaultFullTextLanguage, "DefaultFullTextLanguage");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.DefaultLanguage, "DefaultLanguage");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.FillFactor, "FillFactor");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.IndexCreateMemory, "IndexCreateMemory");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.IsSqlClrEnabled, "IsSqlClrEnabled");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.LightweightPooling, "LightweightPooling");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.Locks, "Locks");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.MaxDegreeOfParallelism, "MaxDegreeOfParallelism");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.MaxServerMemory, "MaxServerMemory");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.MaxWorkerThreads, "MaxWorkerThreads");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.MediaRetention, "MediaRetention");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.MinMemoryPerQuery, "MinMemoryPerQuery");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.MinServerMemory, "MinServerMemory");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.NestedTriggers, "NestedTriggers");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.NetworkPacketSize, "NetworkPacketSize");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.OleAutomationProceduresEnabled, "OleAutomationProceduresEnabled");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.OpenObjects, "OpenObjects");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.PrecomputeRank, "PrecomputeRank");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.PriorityBoost, "PriorityBoost");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.ProtocolHandlerTimeout, "ProtocolHandlerTimeout");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.QueryGovernorCostLimit, "QueryGovernorCostLimit");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.QueryWait, "QueryWait");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.RecoveryInterval, "RecoveryInterval");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.RemoteAccess, "RemoteAccess");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.RemoteDacConnectionsEnabled, "RemoteDacConnectionsEnabled");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.RemoteLoginTimeout, "RemoteLoginTimeout");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.RemoteProcTrans, "RemoteProcTrans");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.RemoteQueryTimeout, "RemoteQueryTimeout");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.ReplicationMaxTextSize, "ReplicationMaxTextSize");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.ReplicationXPsEnabled, "ReplicationXPsEnabled");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.ScanForStartupProcedures, "ScanForStartupProcedures");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.SetWorkingSetSize, "SetWorkingSetSize");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.ShowAdvancedOptions, "ShowAdvancedOptions");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.SmoAndDmoXPsEnabled, "SmoAndDmoXPsEnabled");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.SqlMailXPsEnabled, "SqlMailXPsEnabled");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.TransformNoiseWords, "TransformNoiseWords");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.TwoDigitYearCutoff, "TwoDigitYearCutoff");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.UserConnections, "UserConnections");
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.UserOptions, "UserOptions");
            // WebXPsEnabled is read only when the major version is 9 or lower.
            if (! katmaiOrGreater)
            {
                this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.WebXPsEnabled, "WebXPsEnabled");
            }
            this.AddConfigParamToServerNode(xml, serverPropertiesElement, server.Configuration.XPCmdShellEnabled, "XPCmdShellEnabled");

            // The server element is appended only after every attribute and configuration child
            // has been added.
            xml.DocumentElement.AppendChild(serverPropertiesElement);

            // The database itself becomes a code element tagged DATABASE, with its CREATE script
            // only under the DDL flag.
            XmlElement databaseCode = xml.CreateElement("code");
            databaseCode.SetAttribute("name", db.Name);
            databaseCode.SetAttribute("xtype", "DATABASE");
            if (Util.GetDetail(detail, DocumentDetail.DDL))
            {
                databaseCode.InnerText = GetScript(db);
            }

            xml.DocumentElement.AppendChild(databaseCode);
        }

        private void AddConfigParamToServerNode(XmlDocument xml, XmlElement element, ConfigProperty configProperty, string defaultName)
        {
            // An option whose DisplayName is null or empty is left out entirely, and its display
            // name, not defaultName, becomes the Name attribute.
            if (string.IsNullOrEmpty(configProperty.DisplayName))
            {
                return;
            }

            XmlElement configPropertyElement = xml.CreateElement("ConfigProperty");
            configPropertyElement.SetAttribute("Name", configProperty.DisplayName);
            configPropertyElement.SetAttribute("Description", configProperty.Description);
            // Values are written as text; ConfigValue is the configured value and RunValue the
            // value currently in effect, so the two can differ until a reconfigure or restart.
            configPropertyElement.SetAttribute("ConfigValue", configProperty.ConfigValue.ToString());
            configPropertyElement.SetAttribute("IsAdvanced", configProperty.IsAdvanced.ToString());
            configPropertyElement.SetAttribute("IsDynamic", configProperty.IsDynamic.ToString());
            configPropertyElement.SetAttribute("Maximum", configProperty.Maximum.ToString());
            configPropertyElement.SetAttribute("Minimum", configProperty.Minimum.ToString());
            configPropertyElement.SetAttribute("RunValue", configProperty.RunValue.ToString());
            configPropertyElement.SetAttribute("Number", configProperty.Number.ToString());

            element.AppendChild(configPropertyElement);
        }
        
        /// <summary>
        /// Joins SMO's script lines with line breaks, dropping the four SET ANSI_NULLS and SET
        /// QUOTED_IDENTIFIER statements that SMO adds around objects. The comparison is exact, so a
        /// variant in different case or with trailing spaces is kept, and the result is passed
        /// through Util.ReplaceInvalidChars.
        /// </summary>
        private string GetScriptLines(System.Collections.Specialized.StringCollection script)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string s in script)
            {
                if (s != "SET ANSI_NULLS ON" && s != "SET QUOTED_IDENTIFIER ON" &&
                    s != "SET ANSI_NULLS OFF" && s != "SET QUOTED_IDENTIFIER OFF")
                {
                    sb.AppendLine(s);
                }
            }
            
            return Util.ReplaceInvalidChars(sb.ToString());
        }

        private string GetScript(IScriptable smo)
        {
            // Every scripted element goes through this check, so with ShouldFetchDDL false each
            // code element stays empty even when the caller's own DDL flag test passed.
            if (!Util.ShouldFetchDDL(this.detail, Platform.SqlServer))
            {
                return string.Empty;
            }

            string script = string.Empty;
            try
            {
                // Scripts with the shared options set in the constructor; an exception here is
                // reported as a bold message and the method returns an empty string, so the caller
                // still appends its element.
                script = GetScriptLines(smo.Script(so));
            }
            catch (Exception ex)
            {
                OnProgress(Util.GetExceptionMessage("SMO failed to script object.", ex), true);
            }

            return script;
        }

        /// <summary>
        /// Concatenates the scripts of every extended property on the object, one line per script
        /// line; unlike GetScriptLines it drops no SET statements, and it has no try, so a
        /// scripting exception goes to the caller.
        /// </summary>
        private string GetExtendedProperties(IExtendedProperties props)
        {
            StringBuilder sb = new StringBuilder();
            foreach (ExtendedProperty p in props.ExtendedProperties)
            {
                System.Collections.Specialized.StringCollection lines = p.Script();
                foreach (string line in lines)
                {
                    sb.AppendLine(line);
                }
            }

            // Runs the same character replacement as GetScriptLines before returning the combined
            // text.
            return Util.ReplaceInvalidChars(sb.ToString());
        }
    }

}
