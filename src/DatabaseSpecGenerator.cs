/*
 * Collects documentation sources and settings, turns each source into one saved database XML file,
 * then hands those files to the page-writing stage. Callers queue sources with the Add methods,
 * which tag each one with a kind and a platform and keep them in the order added. GenerateSpec
 * first builds configInfo from the project file, the exclusions, the property filter and the
 * external objects. It then runs each source through Document, whose Save step removes excluded
 * objects, writes the file and records its path in databaseXmlPaths. A failing source is reported
 * and skipped, and unless GenerateXmlOnly is set, GenerateDocumentation works from the recorded
 * paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
    /// <summary>
    /// The engine: collects the sources, runs a documenter for each into one XML file per
    /// database (this file), then writes the documentation from those files
    /// (DatabaseSpecGenerator.Html.cs).
    /// </summary>
    internal partial class DatabaseSpecGenerator
    {
        /// <summary>
        /// Raised by OnProgress, both for the generator's own messages and for documenter messages
        /// that OnDocumenterProgress lets through.
        /// </summary>
        public event ProgressEventHandler Progress;

        /// <summary>
        /// Nothing is set up here, so every Add call and property setting has to happen before
        /// GenerateSpec reads them.
        /// </summary>
        public DatabaseSpecGenerator()
        {
        }

        /// <summary>
        /// The project file's SqlSpec element, the external objects and the exclusions, under
        /// the root configInfo; handed to every documenter and to the page writer.
        /// </summary>
        private XmlDocument configInfo;
        /// <summary>
        /// The full path of each database XML file saved by the first stage, in the order the
        /// sources were added.
        /// </summary>
        private List<string> databaseXmlPaths = new List<string>();
        /// <summary>
        /// The SQL Server servers whose server-level data a saved database XML already holds.
        /// </summary>
        private List<string> sqlServerNames = new List<string>();
        private string chmFilePath = string.Empty;
        private string htmlFilePath = string.Empty;

        /// <summary>
        /// Stays empty unless the second stage sets the field; it is read-only to callers.
        /// </summary>
        public string ChmFilePath { get { return chmFilePath; } }
        public string HtmlFilePath { get { return htmlFilePath; } }
        /// <summary>
        /// Returns the live list, so callers fill it in place. BuildConfigInfo reads it once when
        /// GenerateSpec starts, so items added later have no effect on that run.
        /// </summary>
        public List<DatabaseObject> Excluded { get { return excluded; } }
        /// <summary>
        /// Also a live list read once by BuildConfigInfo; when it is non-empty it replaces the
        /// project file's filter rather than adding to it.
        /// </summary>
        public List<string> PropertyFilter { get { return propertyFilter; } }
        private List<DatabaseObject> excluded = new List<DatabaseObject>();
        private List<string> propertyFilter = new List<string>();

        #region Settings
        // The defaults are those of the command line, because the wizard leaves some unset.
        public DocumentDetail DocumentDetail { get; set; } = DocumentDetail.Table | DocumentDetail.View | DocumentDetail.Index | DocumentDetail.Constraint | DocumentDetail.Procedure | DocumentDetail.Function | DocumentDetail.MaterializedView | DocumentDetail.Synonym | DocumentDetail.UserDefinedType | DocumentDetail.Trigger | DocumentDetail.Default | DocumentDetail.Rule | DocumentDetail.Schema | DocumentDetail.Assembly | DocumentDetail.Package | DocumentDetail.Sequence | DocumentDetail.Domain | DocumentDetail.DataSource | DocumentDetail.DataSourceView | DocumentDetail.Cube | DocumentDetail.Dimension | DocumentDetail.MiningStructure | DocumentDetail.Role | DocumentDetail.ColumnDetails | DocumentDetail.User | DocumentDetail.Login | DocumentDetail.ServerProperty | DocumentDetail.DatabaseProperty | DocumentDetail.TableUsage | DocumentDetail.Dependency | DocumentDetail.ForeignKey | DocumentDetail.Fulltext | DocumentDetail.Partition | DocumentDetail.Policy | DocumentDetail.ExtendedProperty | DocumentDetail.DDL | DocumentDetail.ObjectSize | DocumentDetail.CreatedModified | DocumentDetail.ColumnOverview | DocumentDetail.ParameterOverview | DocumentDetail.ObjectProperties | DocumentDetail.HiddenObject | DocumentDetail.Report | DocumentDetail.Usage;
        public string Charset { get; set; } = "utf-8";
        public string ChmLanguage { get; set; } = "0x409 English (United States)";
        public string ChmName { get; set; } = string.Empty;
        public string ConfigPath { get; set; } = string.Empty;
        public string DB2LookPassword { get; set; }
        public string DB2LookUserName { get; set; }
        public string DBUnloadPath { get; set; } = "dbunload.exe";
        public string DdlGenPassword { get; set; } = string.Empty;
        public string DdlGenPath { get; set; } = string.Empty;
        public string DdlGenServer { get; set; } = string.Empty;
        public string DdlGenUser { get; set; } = string.Empty;
        public string DefaultTopic { get; set; } = string.Empty;
        public string DescriptionPropertyName { get; set; } = "MS_Description";
        public string DetailsHandler { get; set; } = string.Empty;
        public string DetailsTarget { get; set; } = string.Empty;
        public string EditExtendedPropertiesPage { get; set; } = string.Empty;
        public string GraphVizBinPath { get; set; } = string.Empty;
        public string HtmlHelpCompilerPath { get; set; } = string.Empty;
        public string InformixDbSchemaPath { get; set; }
        public string InformixEnvVarCmd { get; set; }
        public string LogDirectory { get; set; } = string.Empty;
        /// <summary>
        /// Worked out from the current directory when the generator is constructed, so changing the
        /// working directory afterwards does not move it.
        /// </summary>
        public string OutputDirectory { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "output");
        public string PgDumpPath { get; set; } = "pg_dump.exe";
        public string PolyhedraClcPath { get; set; }
        public string RdmDdlGenPassword { get; set; } = string.Empty;
        public string RdmDdlGenPath { get; set; } = string.Empty;
        public string RdmDdlGenUser { get; set; } = string.Empty;
        public string RootName { get; set; } = "Database Documentation";
        public string SampleSortOrder { get; set; } = "none";
        public string SelectedNodeColor { get; set; } = "gray";
        public string SsisPackagePassword { get; set; }
        public string SsrsDomain { get; set; } = string.Empty;
        public string SsrsPassword { get; set; } = string.Empty;
        public string SsrsUser { get; set; } = string.Empty;
        public string Stylesheet { get; set; } = string.Empty;
        /// <summary>
        /// Passed unchanged to the SQL Server, SQL Anywhere and Sybase documenters.
        /// </summary>
        public int DatetimeFormat { get; set; } = 100;
        public int IconFontSize { get; set; } = 10;
        public int ItemsPerRow { get; set; } = 4;
        public int MaxCharsForSampleRowCell { get; set; } = 100;
        public int MaxLabelLength { get; set; } = 50;
        /// <summary>
        /// On a machine with one processor this default comes out as 0.
        /// </summary>
        public int MaxThreads { get; set; } = Environment.ProcessorCount - 1;
        /// <summary>
        /// Both sample-row counts default to 0 and go to most of the database documenters.
        /// </summary>
        public int SampleRowsTable { get; set; }
        public int SampleRowsView { get; set; }
        public int SpacesPerTab { get; set; }
        /// <summary>
        /// Passed to most documenters, but not to the Analysis Services, Reporting Services, SSIS,
        /// Polyhedra, VistaDB or Raima ones.
        /// </summary>
        public int Timeout { get; set; } = 60;
        public int WhatsNewHours { get; set; }
        public bool Colorize { get; set; }
        public bool CommentsFirst { get; set; }
        public bool DeleteAuxiliaryFiles { get; set; }
        public bool DiagramsOnly { get; set; }
        public bool DrawPieCharts { get; set; } = true;
        public bool DrawSvg { get; set; } = true;
        public bool DrawTabular { get; set; }
        public bool DrawVml { get; set; } = true;
        public bool EditExtendedProperties { get; set; }
        /// <summary>
        /// When set, GenerateSpec stops after the XML files are saved and never calls
        /// GenerateDocumentation.
        /// </summary>
        public bool GenerateXmlOnly { get; set; }
        public bool GraphAllObjects { get; set; }
        public bool HideServerNames { get; set; }
        public bool ParseXmlComments { get; set; }
        public bool PreserveFormattingOnExtendedProps { get; set; }
        public bool PreserveTags { get; set; }
        /// <summary>
        /// Only filters messages that come from documenters. The generator's own calls to
        /// OnProgress, including per-source failures, always get through.
        /// </summary>
        public bool Quiet { get; set; }
        public bool ShortNames { get; set; } = true;
        public bool UseGraphViz { get; set; } = true;
        public bool UseMegabyteAsSizeUnit { get; set; }

        /// <summary>System objects are left out unless DocumentDetail.SystemObject is set.</summary>
        private bool OmitSystemObjects { get { return !Util.GetDetail(DocumentDetail, DocumentDetail.SystemObject); } }
        /// <summary>
        /// Only the Sybase and Teradata documenters receive this flag.
        /// </summary>
        private bool ShowPermissions { get { return Util.GetDetail(DocumentDetail, DocumentDetail.Permission); } }
        #endregion

        #region Sources
        /// <summary>
        /// What a source is: a saved database XML file, or a connection string, server, URL or
        /// package file for one documenter.
        /// </summary>
        private enum SourceKind
        {
            /// <summary>
            /// A file saved by an earlier run. It is loaded as it stands, with no documenter, and
            /// the Add method that queued it supplies the platform.
            /// </summary>
            DatabaseXml,
            SqlServer,
            AnalysisServer,
            Access,
            ReportServer,
            SsisPackageStore,
            SsisSqlServer,
            SsisFile,
            Oledb,
            DB2,
            Informix,
            PostgreSQL,
            Polyhedra,
            VistaDB,
            SqlAnywhere,
            Sybase,
            MySQL,
            Oracle,
            Raima,
            Teradata,
            SQLite
        }

        /// <summary>
        /// One source, in the order it was added; its platform names the output folder.
        /// </summary>
        private class Source
        {
            /// <summary>
            /// Picks the branch in Document that runs this source.
            /// </summary>
            public readonly SourceKind Kind;
            /// <summary>
            /// Save uses this to name the output folder and to match exclusions.
            /// </summary>
            public readonly Platform Platform;
            /// <summary>
            /// A connection string, server string or file path, depending on Kind.
            /// </summary>
            public readonly string Value;

            public Source(SourceKind kind, Platform platform, string value)
            {
                Kind = kind;
                Platform = platform;
                Value = value;
            }
        }

        /// <summary>
        /// Kept in insertion order. GenerateSpec processes sources in this order, and Oracle schema
        /// pairing counts positions within it.
        /// </summary>
        private List<Source> sources = new List<Source>();
        /// <summary>
        /// The same list instance goes to every DB2Doc, so all DB2 sources share every schema
        /// added.
        /// </summary>
        private List<string> db2Schemas = new List<string>();
        /// <summary>
        /// Paired by index with the Oracle-kind sources only; other kinds do not count toward the
        /// index.
        /// </summary>
        private List<string> oracleSchemas = new List<string>();
        /// <summary>
        /// Read only by BuildConfigInfo, which loads each file's object elements into configInfo.
        /// </summary>
        private List<string> externalObjectPaths = new List<string>();

        /// <summary>
        /// Does no checking. A value added twice is kept as two separate Source objects and
        /// documented twice.
        /// </summary>
        private void AddSource(SourceKind kind, Platform platform, string value)
        {
            sources.Add(new Source(kind, platform, value));
        }

        public void AddAccessConnectionString(string value)
        {
            AddSource(SourceKind.Access, Platform.Access, value);
        }

        public void AddAccessDatabaseSchemaPath(string value)
        {
            AddSource(SourceKind.DatabaseXml, Platform.Access, value);
        }

        public void AddAnalysisServicesConnectionString(string value)
        {
            AddSource(SourceKind.AnalysisServer, Platform.AnalysisServer, value);
        }

        public void AddAnalysisServicesDatabaseSchemaPath(string value)
        {
            AddSource(SourceKind.DatabaseXml, Platform.AnalysisServer, value);
        }

        public void AddConnectionString(string value)
        {
            AddSource(SourceKind.SqlServer, Platform.SqlServer, value);
        }

        public void AddDB2DatabaseSchemaPath(string value)
        {
            AddSource(SourceKind.DatabaseXml, Platform.DB2, value);
        }

        public void AddDB2OledbConnectionString(string value)
        {
            AddSource(SourceKind.DB2, Platform.DB2, value);
        }

        /// <summary>
        /// Every DB2 connection documents all the schemas given.
        /// </summary>
        public void AddDB2Schema(string value)
        {
            db2Schemas.Add(value);
        }

        public void AddDatabaseSchemaPath(string value)
        {
            AddSource(SourceKind.DatabaseXml, Platform.SqlServer, value);
        }

        public void AddExternalObjectPath(string value)
        {
            externalObjectPaths.Add(value);
        }

        public void AddInformixConnectionString(string value)
        {
            AddSource(SourceKind.Informix, Platform.Informix, value);
        }

        public void AddInformixDatabaseSchemaPath(string value)
        {
            AddSource(SourceKind.DatabaseXml, Platform.Informix, value);
        }

        public void AddMySqlConnectionString(string value)
        {
            AddSource(SourceKind.MySQL, Platform.MySQL, value);
        }

        public void AddMySqlDatabaseSchemaPath(string value)
        {
            AddSource(SourceKind.DatabaseXml, Platform.MySQL, value);
        }

        /// <summary>
        /// A generic OLE DB source is documented as Access, the platform OledbDoc's objects carry.
        /// </summary>
        public void AddOledbConnectionString(string value)
        {
            AddSource(SourceKind.Oledb, Platform.Access, value);
        }

        public void AddOracleConnectionString(string value)
        {
            AddSource(SourceKind.Oracle, Platform.Oracle, value);
        }

        public void AddOracleDatabaseSchemaPath(string value)
        {
            AddSource(SourceKind.DatabaseXml, Platform.Oracle, value);
        }

        /// <summary>
        /// The schema of the Oracle connection at the same position.
        /// </summary>
        public void AddOracleSchema(string value)
        {
            oracleSchemas.Add(value);
        }

        public void AddPolyhedraConnectionString(string value)
        {
            AddSource(SourceKind.Polyhedra, Platform.Polyhedra, value);
        }

        public void AddPostgreConnectionString(string value)
        {
            AddSource(SourceKind.PostgreSQL, Platform.PostgreSQL, value);
        }

        public void AddRaimaDatabaseSchemaPath(string value)
        {
            AddSource(SourceKind.DatabaseXml, Platform.RaimaRdmServer, value);
        }

        public void AddRaimaOdbcConnectionString(string value)
        {
            AddSource(SourceKind.Raima, Platform.RaimaRdmServer, value);
        }

        public void AddSqlAnywhereConnectionString(string value)
        {
            AddSource(SourceKind.SqlAnywhere, Platform.SqlAnywhere, value);
        }

        public void AddSqlAnywhereDatabaseSchemaPath(string value)
        {
            AddSource(SourceKind.DatabaseXml, Platform.SqlAnywhere, value);
        }

        public void AddSqliteConnectionString(string value)
        {
            AddSource(SourceKind.SQLite, Platform.SQLite, value);
        }

        public void AddSqliteDatabaseSchemaPath(string value)
        {
            AddSource(SourceKind.DatabaseXml, Platform.SQLite, value);
        }

        public void AddSsisConnectionString(string value)
        {
            AddSource(SourceKind.SsisPackageStore, Platform.IntegrationServer, value);
        }

        public void AddSsisFile(string value)
        {
            AddSource(SourceKind.SsisFile, Platform.IntegrationServer, value);
        }

        public void AddSsisSqlConnectionString(string value)
        {
            AddSource(SourceKind.SsisSqlServer, Platform.IntegrationServer, value);
        }

        public void AddSsisXmlPath(string value)
        {
            AddSource(SourceKind.DatabaseXml, Platform.IntegrationServer, value);
        }

        public void AddSsrsConnectionString(string value)
        {
            AddSource(SourceKind.ReportServer, Platform.ReportServer, value);
        }

        public void AddSsrsXmlPath(string value)
        {
            AddSource(SourceKind.DatabaseXml, Platform.ReportServer, value);
        }

        public void AddSybaseConnectionString(string value)
        {
            AddSource(SourceKind.Sybase, Platform.Sybase, value);
        }

        public void AddSybaseDatabaseSchemaPath(string value)
        {
            AddSource(SourceKind.DatabaseXml, Platform.Sybase, value);
        }

        public void AddTeradataConnectionString(string value)
        {
            AddSource(SourceKind.Teradata, Platform.Teradata, value);
        }

        public void AddTeradataDatabaseSchemaPath(string value)
        {
            AddSource(SourceKind.DatabaseXml, Platform.Teradata, value);
        }

        public void AddVistaDbConnectionString(string value)
        {
            AddSource(SourceKind.VistaDB, Platform.VistaDB, value);
        }
        #endregion

        #region GenerateSpec
        /// <summary>
        /// Documents every source into OutputDirectory/Platform.server.database/database.xml,
        /// then (unless GenerateXmlOnly is set) writes the documentation from those files. A
        /// source that fails is reported and the others go on.
        /// </summary>
        public void GenerateSpec()
        {
            // Checked before anything touches the disk, so an empty run creates no output folder.
            if (sources.Count == 0)
                throw new ApplicationException(strings.error_NoConnectionStrings);

            // Does nothing if the folder already exists.
            Directory.CreateDirectory(OutputDirectory);
            // Must run before the loop, because the documenters and Save's exclusion check all
            // read configInfo. An error here, such as an unreadable ConfigPath or external-object
            // file, is not caught, so no source is documented.
            BuildConfigInfo();

            foreach (Source source in sources)
            {
                // Save records a path only after the file is written, so a source that throws adds
                // nothing to databaseXmlPaths.
                try
                {
                    Document(source);
                }
                catch (Exception e)
                {
                    // Marked bold, and built from the friendly platform name plus the exception
                    // text.
                    OnProgress(new ProgressEventArgs(Util.GetExceptionMessage(Util.GetFriendlyNameForPlatform(source.Platform), e), true));
                }
            }

            if (GenerateXmlOnly)
            {
                OnProgress(new ProgressEventArgs(string.Format(strings.msg_FinishedYourOutputIsHere, OutputDirectory), true));
                // Returning here skips the second stage completely.
                return;
            }

            // Runs even when every source failed, leaving databaseXmlPaths empty.
            GenerateDocumentation();
        }

        /// <summary>
        /// Runs the documenter of one source and saves what it returns.
        /// </summary>
        private void Document(Source source)
        {
            string c = source.Value;
            switch (source.Kind)
            {
                case SourceKind.DatabaseXml:
                    XmlDocument xml = new XmlDocument();
                    // With no resolver, a DTD or external entity named in the saved file is not
                    // fetched.
                    xml.XmlResolver = null;
                    xml.Load(c);
                    // The file's own contents are saved again through Save, so current exclusions
                    // are applied and it is copied into the output folder layout.
                    Save(xml, source.Platform);
                    break;
                case SourceKind.SqlServer:
                    // Built here rather than through Document(DocBase, Platform) because its
                    // GetXml takes sqlServerNames. The same list instance is passed for every SQL
                    // Server source in the run.
                    SqlServerDoc sqlServerDoc = new SqlServerDoc(c, Timeout, SampleRowsTable, SampleRowsView, MaxCharsForSampleRowCell, OmitSystemObjects, DatetimeFormat, OutputDirectory, WhatsNewHours, ParseXmlComments, false, DocumentDetail, SampleSortOrder, configInfo);
                    sqlServerDoc.Progress += new ProgressEventHandler(OnDocumenterProgress);
                    Save(sqlServerDoc.GetXml(sqlServerNames), source.Platform);
                    break;
                case SourceKind.AnalysisServer:
                    AnalysisServerDoc asDoc = new AnalysisServerDoc(c, OutputDirectory, WhatsNewHours, ParseXmlComments, DocumentDetail);
                    asDoc.Progress += new ProgressEventHandler(OnDocumenterProgress);
                    XmlDocument asXml = asDoc.GetXml();
                    // An empty result becomes an exception, which GenerateSpec catches and
                    // reports, so Save is never reached with a null root.
                    if (asXml.DocumentElement == null)
                        throw new ArgumentException("No database on the server matches the catalog of the connection string.");
                    // The AS root names its server in Server and its database in Name.
                    asXml.DocumentElement.SetAttribute("server", asXml.DocumentElement.GetAttribute("Server"));
                    // Save reads only the lowercase server and name attributes; without these
                    // copies it would fall back to UNKNOWN for both.
                    asXml.DocumentElement.SetAttribute("name", asXml.DocumentElement.GetAttribute("Name"));
                    Save(asXml, source.Platform);
                    break;
                case SourceKind.Access:
                    Document(new AccessDoaDoc(c, WhatsNewHours, DocumentDetail, SampleRowsTable, SampleRowsView, MaxCharsForSampleRowCell, Timeout, ParseXmlComments, OmitSystemObjects, SampleSortOrder, configInfo), source.Platform);
                    break;
                case SourceKind.ReportServer:
                    Document(new SsrsDoc(c, OutputDirectory, SsrsUser, SsrsPassword, SsrsDomain, configInfo, DocumentDetail), source.Platform);
                    break;
                case SourceKind.SsisPackageStore:
                case SourceKind.SsisSqlServer:
                    // The fourth argument is true only for the package-store kind, so one class
                    // serves both SSIS server kinds.
                    SsisDoc ssisDoc = new SsisDoc(OutputDirectory, c, DocumentDetail, source.Kind == SourceKind.SsisPackageStore, SsisPackagePassword);
                    // The configuration is handed over through a property here, not through the
                    // constructor as with the other documenters.
                    ssisDoc.ConfigXml = configInfo;
                    Document(ssisDoc, source.Platform);
                    break;
                case SourceKind.SsisFile:
                    Document(new SsisFileDoc(OutputDirectory, c, DocumentDetail, SsisPackagePassword), source.Platform);
                    break;
                case SourceKind.Oledb:
                    // source.Platform is Access for this kind, because AddOledbConnectionString
                    // queues it that way.
                    Document(new OledbDoc(c, WhatsNewHours, DocumentDetail, source.Platform, SampleRowsTable, SampleRowsView, MaxCharsForSampleRowCell, Timeout, ParseXmlComments, OmitSystemObjects, SampleSortOrder, configInfo), source.Platform);
                    break;
                case SourceKind.DB2:
                    // Every DB2 source gets the full db2Schemas list, not a schema paired by
                    // position.
                    Document(new DB2Doc(c, db2Schemas, Timeout, SampleRowsTable, SampleRowsView, MaxCharsForSampleRowCell, OmitSystemObjects, DB2LookUserName, DB2LookPassword, ParseXmlComments, WhatsNewHours, DocumentDetail, SampleSortOrder, configInfo), source.Platform);
                    break;
                case SourceKind.Informix:
                    Document(new InformixDoc(c, null, Timeout, SampleRowsTable, SampleRowsView, MaxCharsForSampleRowCell, OmitSystemObjects, ParseXmlComments, WhatsNewHours, InformixEnvVarCmd, InformixDbSchemaPath, DocumentDetail, SampleSortOrder, configInfo), source.Platform);
                    break;
                case SourceKind.PostgreSQL:
                    Document(new PostgreDoc(c, Timeout, SampleRowsTable, SampleRowsView, MaxCharsForSampleRowCell, WhatsNewHours, OmitSystemObjects, ParseXmlComments, PgDumpPath, DocumentDetail, SampleSortOrder, configInfo), source.Platform);
                    break;
                case SourceKind.Polyhedra:
                    Document(new PolyhedraDoc(c, OmitSystemObjects, PolyhedraClcPath, SampleRowsTable, SampleRowsView, MaxCharsForSampleRowCell, ParseXmlComments, DocumentDetail, SampleSortOrder, configInfo), source.Platform);
                    break;
                case SourceKind.VistaDB:
                    Document(new VistaDbDoc(c, OmitSystemObjects, SampleRowsTable, SampleRowsView, MaxCharsForSampleRowCell, DocumentDetail, SampleSortOrder, configInfo), source.Platform);
                    break;
                case SourceKind.SqlAnywhere:
                    Document(new SqlAnywhereDoc(c, Timeout, SampleRowsTable, SampleRowsView, MaxCharsForSampleRowCell, OmitSystemObjects, DatetimeFormat, OutputDirectory, WhatsNewHours, ParseXmlComments, DBUnloadPath, DocumentDetail, SampleSortOrder, configInfo), source.Platform);
                    break;
                case SourceKind.Sybase:
                    Document(new SybaseDoc(c, Timeout, SampleRowsTable, SampleRowsView, MaxCharsForSampleRowCell, OmitSystemObjects, ShowPermissions, ParseXmlComments, OutputDirectory, WhatsNewHours, DatetimeFormat, DdlGenPath, DdlGenUser, DdlGenPassword, DdlGenServer, DocumentDetail, SampleSortOrder, configInfo), source.Platform);
                    break;
                case SourceKind.MySQL:
                    Document(new MySqlDoc2(c, Timeout, SampleRowsTable, SampleRowsView, MaxCharsForSampleRowCell, ParseXmlComments, WhatsNewHours, DocumentDetail, SampleSortOrder, configInfo), source.Platform);
                    break;
                case SourceKind.Oracle:
                    // Schemas pair with the Oracle connections by position, as OracleDoc.GetAllObjects
                    // pairs them; a missing or empty one means the login's own schema.
                    int oracleIndex = sources.FindAll(s => s.Kind == SourceKind.Oracle).IndexOf(source);
                    OracleDoc oracleDoc = new OracleDoc(c, Timeout, SampleRowsTable, SampleRowsView, MaxCharsForSampleRowCell, ParseXmlComments, WhatsNewHours, OmitSystemObjects, DocumentDetail, SampleSortOrder, configInfo);
                    // Example: sources SqlServer, Oracle A, Access, Oracle B with oracleSchemas
                    // ["HR", ""]. A is at index 0 and gets "HR"; B is at index 1, whose empty
                    // entry gives null; a third Oracle source would be at index 2, past the list,
                    // and also get null.
                    oracleDoc.Schema = oracleIndex < oracleSchemas.Count && !string.IsNullOrEmpty(oracleSchemas[oracleIndex]) ? oracleSchemas[oracleIndex] : null;
                    Document(oracleDoc, source.Platform);
                    break;
                case SourceKind.Raima:
                    Document(new RaimaRdmDoc(c, RdmDdlGenPath, RdmDdlGenUser, RdmDdlGenPassword, OmitSystemObjects, SampleRowsTable, SampleRowsView, MaxCharsForSampleRowCell, ParseXmlComments, DocumentDetail, SampleSortOrder, configInfo), source.Platform);
                    break;
                case SourceKind.Teradata:
                    Document(new TeradataDoc(c, Timeout, SampleRowsTable, SampleRowsView, MaxCharsForSampleRowCell, ParseXmlComments, OmitSystemObjects, ShowPermissions, WhatsNewHours, DocumentDetail, SampleSortOrder, configInfo), source.Platform);
                    break;
                case SourceKind.SQLite:
                    Document(new SqliteDoc(c, Timeout, SampleRowsTable, SampleRowsView, MaxCharsForSampleRowCell, OmitSystemObjects, ParseXmlComments, WhatsNewHours, DocumentDetail, SampleSortOrder, configInfo), source.Platform);
                    break;
            }
        }

        /// <summary>
        /// The shared path for documenters whose GetXml takes no arguments. The handler is attached
        /// before GetXml so messages raised while documenting are forwarded.
        /// </summary>
        private void Document(DocBase doc, Platform platform)
        {
            doc.Progress += new ProgressEventHandler(OnDocumenterProgress);
            Save(doc.GetXml(), platform);
        }

        /// <summary>
        /// Quiet keeps only the bold lines (errors and warnings) of the documenters.
        /// </summary>
        private void OnDocumenterProgress(object sender, ProgressEventArgs e)
        {
            // A message gets through when Quiet is off, or when it is marked Bold.
            if (!Quiet || e.Bold)
                OnProgress(e);
        }

        /// <summary>
        /// Leaves out the excluded objects and saves the database XML as
        /// OutputDirectory/Platform.server.database/database.xml, the path that ConnectedGraphViz
        /// and JavascriptTreeBuilder load.
        /// </summary>
        private void Save(XmlDocument xml, Platform platform)
        {
            XmlElement root = xml.DocumentElement;
            // A missing server or database name is reported once and then set to UNKNOWN, so the
            // folder and file names below always have values. Two such sources on the same
            // platform therefore resolve to the same path.
            if (root.GetAttribute("server").Length == 0 || root.GetAttribute("name").Length == 0)
            {
                OnProgress(new ProgressEventArgs(strings.error_FakeServerAndDatabaseNames, true));
                if (root.GetAttribute("server").Length == 0)
                    root.SetAttribute("server", "UNKNOWN");
                if (root.GetAttribute("name").Length == 0)
                    root.SetAttribute("name", "UNKNOWN");
            }
            string server = root.GetAttribute("server");
            string database = root.GetAttribute("name");

            // The candidates are copied into a list first so that removing children does not
            // disturb the XPath enumeration.
            List<XmlElement> objects = new List<XmlElement>();
            // Only direct children of the root that have a name attribute are checked; nested
            // elements are never removed here.
            foreach (XmlElement e in root.SelectNodes("*[@name]"))
                objects.Add(e);
            foreach (XmlElement e in objects)
            {
                // The object type is the xtype attribute when present, otherwise the element's own
                // name, such as table or view.
                if (Util.IsObjectExcluded(e.GetAttribute("name"), e.HasAttribute("xtype") ? e.GetAttribute("xtype") : e.Name, database, server, platform, configInfo))
                    root.RemoveChild(e);
            }

            // Example: platform SqlServer, server "dbhost" and database "Sales" give
            // OutputDirectory/SqlServer.<server part>.Sales/Sales.xml, where the server part is
            // the server name after FixLocalServerName and then ReplaceWacks.
            string directory = Path.Combine(OutputDirectory, string.Format("{0}.{1}.{2}", platform, Util.ReplaceWacks(Util.FixLocalServerName(server)), database));
            Directory.CreateDirectory(directory);
            string path = Path.Combine(directory, database + ".xml");
            // Overwrites any file already at that path, for example one left by an earlier run.
            xml.Save(path);
            // Paths follow source order, leaving out sources that failed.
            databaseXmlPaths.Add(path);
        }
        #endregion

        #region configInfo
        /// <summary>
        /// Builds configInfo: the project file's SqlSpec element (or an empty one) with the
        /// wizard's exclusions and property filter merged in, and the external objects.
        /// </summary>
        private void BuildConfigInfo()
        {
            XmlDocument project = new XmlDocument();
            project.XmlResolver = null;
            // Without a project file an empty SqlSpec element stands in, so the merging below
            // always has a target.
            if (string.IsNullOrEmpty(ConfigPath))
                project.LoadXml("<SqlSpec/>");
            else
                project.Load(ConfigPath);

            configInfo = new XmlDocument();
            configInfo.XmlResolver = null;
            configInfo.LoadXml("<configInfo/>");
            // An imported copy, so later changes affect only configInfo and not the loaded project
            // document. The project root is imported whatever its element name.
            XmlNode sqlSpec = configInfo.DocumentElement.AppendChild(configInfo.ImportNode(project.DocumentElement, true));

            if (excluded.Count > 0)
            {
                // The servers join those of the project file's exclude section.
                XmlNode exclude = Util.GetExclusionListAsXml(excluded).DocumentElement.FirstChild;
                XmlNode target = sqlSpec.SelectSingleNode(exclude.Name) ?? sqlSpec.AppendChild(configInfo.CreateElement(exclude.Name));
                foreach (XmlNode n in exclude.ChildNodes)
                    target.AppendChild(configInfo.ImportNode(n, true));
            }

            if (propertyFilter.Count > 0)
            {
                // The wizard's filter takes the place of the project file's.
                XmlNode filter = Util.GetPropertyFilterAsXml(propertyFilter).DocumentElement.FirstChild;
                // Only the first element with the filter's name is removed before the new one is
                // added.
                XmlNode old = sqlSpec.SelectSingleNode(filter.Name);
                if (old != null)
                    sqlSpec.RemoveChild(old);
                sqlSpec.AppendChild(configInfo.ImportNode(filter, true));
            }

            // Each file's object elements, found at any depth, are appended directly under
            // configInfo, as siblings of the SqlSpec copy. A file that fails to load throws out of
            // BuildConfigInfo.
            foreach (string path in externalObjectPaths)
            {
                XmlDocument external = new XmlDocument();
                external.XmlResolver = null;
                external.Load(path);
                foreach (XmlNode o in external.SelectNodes("//object"))
                    configInfo.DocumentElement.AppendChild(configInfo.ImportNode(o, true));
            }
        }
        #endregion

        /// <summary>
        /// The second stage: the pages, tree, diagrams and CHM made from databaseXmlPaths.
        /// </summary>
        partial void GenerateDocumentation();

        /// <summary>
        /// Writes every page of one database folder from its saved XML file
        /// (DatabaseSpecGenerator.Pages.cs).
        /// </summary>
        partial void WriteDatabasePages(string databaseXmlPath);

        /// <summary>
        /// Writes the pages of the external objects held in configInfo.
        /// </summary>
        partial void WriteExternalObjectPages();

        /// <summary>
        /// Reports progress, and appends it to SqlSpec.log in LogDirectory when one is given.
        /// </summary>
        private void OnProgress(ProgressEventArgs e)
        {
            // Every message reopens and appends to the log. CreateDirectory is repeated each time
            // but does nothing once the folder exists, and timestamps use local time.
            if (!string.IsNullOrEmpty(LogDirectory))
            {
                Directory.CreateDirectory(LogDirectory);
                File.AppendAllText(Path.Combine(LogDirectory, "SqlSpec.log"), string.Format("{0} - {1}{2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), e.ProgressText, Environment.NewLine));
            }
            // With no subscribers the message is still logged when LogDirectory is set.
            if (Progress != null)
            {
                Progress(this, e);
            }
        }

        /// <summary>
        /// Pulls the XML doc comments (lines that start with ---, as /// does in C#) out of each
        /// code element and attaches them, parsed, to the element that owns the code as an
        /// xmlComment element. A comment that is not well-formed XML is left out.
        /// </summary>
        public static void DoParseXmlComments(XmlDocument xml)
        {
            // The code elements are collected first because adding xmlComment elements changes the
            // document while it is being searched.
            List<XmlNode> codes = new List<XmlNode>();
            foreach (XmlNode code in xml.SelectNodes("//code"))
                codes.Add(code);

            foreach (XmlNode code in codes)
            {
                StringBuilder text = new StringBuilder();
                // Splitting on '\n' and then calling Trim also drops a trailing '\r'. Example: "
                // ---<summary>Adds</summary>\r" becomes "<summary>Adds</summary>"; a line starting
                // with only "--" is ignored.
                foreach (string line in code.InnerText.Split('\n'))
                {
                    string trimmed = line.Trim();
                    if (trimmed.StartsWith("---"))
                        text.AppendLine(trimmed.Substring(3));
                }
                // A code element with no such lines gets no xmlComment.
                if (text.Length == 0)
                    continue;

                XmlElement comment = xml.CreateElement("xmlComment");
                try
                {
                    // Setting InnerXml parses the collected text as a fragment, so several
                    // top-level elements or plain text are accepted.
                    comment.InnerXml = text.ToString();
                }
                catch (XmlException)
                {
                    // The unattached element is simply dropped, and nothing is reported.
                    continue;
                }
                // Appended as the last child of the code element's parent, so a parent with
                // several code elements gets one xmlComment for each that qualifies.
                code.ParentNode.AppendChild(comment);
            }
        }
    }
}
