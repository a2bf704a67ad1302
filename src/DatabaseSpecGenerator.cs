using System;
using System.Collections.Generic;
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
        public event ProgressEventHandler Progress;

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
        private string chmFilePath = string.Empty;
        private string htmlFilePath = string.Empty;

        public string ChmFilePath { get { return chmFilePath; } }
        public string HtmlFilePath { get { return htmlFilePath; } }
        public List<DatabaseObject> Excluded { get { return excluded; } }
        public List<string> PropertyFilter { get { return propertyFilter; } }
        private List<DatabaseObject> excluded = new List<DatabaseObject>();
        private List<string> propertyFilter = new List<string>();

        public DocumentDetail DocumentDetail { get; set; }
        public string Charset { get; set; }
        public string ChmLanguage { get; set; }
        public string ChmName { get; set; }
        public string ConfigPath { get; set; }
        public string DB2LookPassword { get; set; }
        public string DB2LookUserName { get; set; }
        public string DBUnloadPath { get; set; }
        public string DdlGenPassword { get; set; }
        public string DdlGenPath { get; set; }
        public string DdlGenServer { get; set; }
        public string DdlGenUser { get; set; }
        public string DefaultTopic { get; set; }
        public string DescriptionPropertyName { get; set; }
        public string DetailsHandler { get; set; }
        public string DetailsTarget { get; set; }
        public string EditExtendedPropertiesPage { get; set; }
        public string GraphVizBinPath { get; set; }
        public string HtmlHelpCompilerPath { get; set; }
        public string InformixDbSchemaPath { get; set; }
        public string InformixEnvVarCmd { get; set; }
        public string LogDirectory { get; set; }
        public string OutputDirectory { get; set; }
        public string PgDumpPath { get; set; }
        public string PolyhedraClcPath { get; set; }
        public string RdmDdlGenPassword { get; set; }
        public string RdmDdlGenPath { get; set; }
        public string RdmDdlGenUser { get; set; }
        public string RootName { get; set; }
        public string SampleSortOrder { get; set; }
        public string SelectedNodeColor { get; set; }
        public string SsisPackagePassword { get; set; }
        public string SsrsDomain { get; set; }
        public string SsrsPassword { get; set; }
        public string SsrsUser { get; set; }
        public string Stylesheet { get; set; }
        public int DatetimeFormat { get; set; }
        public int IconFontSize { get; set; }
        public int ItemsPerRow { get; set; }
        public int MaxCharsForSampleRowCell { get; set; }
        public int MaxLabelLength { get; set; }
        public int MaxThreads { get; set; }
        public int SampleRowsTable { get; set; }
        public int SampleRowsView { get; set; }
        public int SpacesPerTab { get; set; }
        public int Timeout { get; set; }
        public int WhatsNewHours { get; set; }
        public bool Colorize { get; set; }
        public bool CommentsFirst { get; set; }
        public bool DeleteAuxiliaryFiles { get; set; }
        public bool DiagramsOnly { get; set; }
        public bool DrawPieCharts { get; set; }
        public bool DrawSvg { get; set; }
        public bool DrawTabular { get; set; }
        public bool DrawVml { get; set; }
        public bool EditExtendedProperties { get; set; }
        public bool GenerateXmlOnly { get; set; }
        public bool GraphAllObjects { get; set; }
        public bool HideServerNames { get; set; }
        public bool ParseXmlComments { get; set; }
        public bool PreserveFormattingOnExtendedProps { get; set; }
        public bool PreserveTags { get; set; }
        public bool Quiet { get; set; }
        public bool ShortNames { get; set; }
        public bool UseGraphViz { get; set; }
        public bool UseMegabyteAsSizeUnit { get; set; }

        public void AddAccessConnectionString(string value)
        {
            throw new NotImplementedException();
        }

        public void AddAccessDatabaseSchemaPath(string value)
        {
            throw new NotImplementedException();
        }

        public void AddAnalysisServicesConnectionString(string value)
        {
            throw new NotImplementedException();
        }

        public void AddAnalysisServicesDatabaseSchemaPath(string value)
        {
            throw new NotImplementedException();
        }

        public void AddConnectionString(string value)
        {
            throw new NotImplementedException();
        }

        public void AddDB2DatabaseSchemaPath(string value)
        {
            throw new NotImplementedException();
        }

        public void AddDB2OledbConnectionString(string value)
        {
            throw new NotImplementedException();
        }

        public void AddDB2Schema(string value)
        {
            throw new NotImplementedException();
        }

        public void AddDatabaseSchemaPath(string value)
        {
            throw new NotImplementedException();
        }

        public void AddExternalObjectPath(string value)
        {
            throw new NotImplementedException();
        }

        public void AddInformixConnectionString(string value)
        {
            throw new NotImplementedException();
        }

        public void AddInformixDatabaseSchemaPath(string value)
        {
            throw new NotImplementedException();
        }

        public void AddMySqlConnectionString(string value)
        {
            throw new NotImplementedException();
        }

        public void AddMySqlDatabaseSchemaPath(string value)
        {
            throw new NotImplementedException();
        }

        public void AddOledbConnectionString(string value)
        {
            throw new NotImplementedException();
        }

        public void AddOracleConnectionString(string value)
        {
            throw new NotImplementedException();
        }

        public void AddOracleDatabaseSchemaPath(string value)
        {
            throw new NotImplementedException();
        }

        public void AddOracleSchema(string value)
        {
            throw new NotImplementedException();
        }

        public void AddPolyhedraConnectionString(string value)
        {
            throw new NotImplementedException();
        }

        public void AddPostgreConnectionString(string value)
        {
            throw new NotImplementedException();
        }

        public void AddRaimaDatabaseSchemaPath(string value)
        {
            throw new NotImplementedException();
        }

        public void AddRaimaOdbcConnectionString(string value)
        {
            throw new NotImplementedException();
        }

        public void AddSqlAnywhereConnectionString(string value)
        {
            throw new NotImplementedException();
        }

        public void AddSqliteConnectionString(string value)
        {
            throw new NotImplementedException();
        }

        public void AddSqliteDatabaseSchemaPath(string value)
        {
            throw new NotImplementedException();
        }

        public void AddSsisConnectionString(string value)
        {
            throw new NotImplementedException();
        }

        public void AddSsisFile(string value)
        {
            throw new NotImplementedException();
        }

        public void AddSsisSqlConnectionString(string value)
        {
            throw new NotImplementedException();
        }

        public void AddSsisXmlPath(string value)
        {
            throw new NotImplementedException();
        }

        public void AddSsrsConnectionString(string value)
        {
            throw new NotImplementedException();
        }

        public void AddSsrsXmlPath(string value)
        {
            throw new NotImplementedException();
        }

        public void AddSybaseConnectionString(string value)
        {
            throw new NotImplementedException();
        }

        public void AddSybaseDatabaseSchemaPath(string value)
        {
            throw new NotImplementedException();
        }

        public void AddTeradataConnectionString(string value)
        {
            throw new NotImplementedException();
        }

        public void AddTeradataDatabaseSchemaPath(string value)
        {
            throw new NotImplementedException();
        }

        public void AddVistaDbConnectionString(string value)
        {
            throw new NotImplementedException();
        }

        public void GenerateSpec()
        {
            throw new NotImplementedException();
        }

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

        private void OnProgress(ProgressEventArgs e)
        {
            if (Progress != null)
            {
                Progress(this, e);
            }
        }

        public static void DoParseXmlComments(XmlDocument xml)
        {
            throw new NotImplementedException();
        }
    }
}
