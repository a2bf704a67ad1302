/*
 * Runs the program's entry point. After the license and agreement checks, it either opens the
 * PanelWizard window or, in console mode, gathers options and runs a DatabaseSpecGenerator.
 * Console mode works in a fixed order. ParseCommandLine first fills the fields of one SqlSpecUI
 * instance from the switches. PopulateOptionsFromConfigFile then reads the optional file named by
 * /d, and its values overwrite those fields. Finally GenerateSpec copies every field and list onto
 * a new generator and starts it. Failures set the process exit code to 1, and anything that
 * escapes MainImpl ends in LastResort, which writes an error log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Resources;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Text;

using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Data.SqlTypes;

using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;

using System.Windows.Forms;
using System.Web.Services.Protocols;

using Microsoft.Win32;

using System.Drawing.Drawing2D;

using dao;

using Syrenor.Visible;

namespace Syrenor.SqlSpec {
    /// <summary>
    /// Holds every option for one console run as plain fields; the instance is built in MainImpl
    /// and used only on the console path.
    /// </summary>
    internal class SqlSpecUI {
        /// <summary>
        /// The default worker count is one fewer than the number of logical processors. The
        /// /threads switch and the Threads config element replace it, and /threads rejects values
        /// below 1.
        /// </summary>
        private int maxThreads = Environment.ProcessorCount - 1;
        /// <summary>
        /// Handed to the generator's Timeout property. The /t switch accepts only 1 or more, while
        /// the Timeout config element is converted without a range check.
        /// </summary>
        private int timeout = 60;
        /// <summary>
        /// Becomes the generator's ItemsPerRow. It is set by /k, which requires at least 1, or by
        /// the IconsPerRow config element.
        /// </summary>
        private int itemsPerRow = 4;
        private int iconFontSize = 10;
        /// <summary>
        /// Handed to MaxLabelLength; /j rejects values below 1 and the LabelLength element can also
        /// replace it.
        /// </summary>
        private int maxLabelLength = 50;
        /// <summary>
        /// A numeric style code handed to the generator as DatetimeFormat. The /D switch accepts
        /// zero or any positive value.
        /// </summary>
        private int datetimeFormat = 100;
        /// <summary>
        /// Handed to MaxCharsForSampleRowCell. The /S switch requires at least 1.
        /// </summary>
        private int maxCharsForSampleRowCell = 100;

        /// <summary>
        /// Starts true but is always recomputed in MainImpl from the license state before it is
        /// read. Any state other than Valid makes console runs print the evaluation banner.
        /// </summary>
        private bool isEval = true;

        /// <summary>
        /// A bit mask of the object kinds and report sections to document. The flags listed here
        /// start on and every other flag starts off. SetDetail turns single bits on or off, both
        /// from switches and from Document* config elements.
        /// </summary>
        private DocumentDetail detail = DocumentDetail.Table | DocumentDetail.View | DocumentDetail.Index | DocumentDetail.Constraint | DocumentDetail.Procedure | DocumentDetail.Function | DocumentDetail.MaterializedView | DocumentDetail.Synonym | DocumentDetail.UserDefinedType | DocumentDetail.Trigger | DocumentDetail.Default | DocumentDetail.Rule | DocumentDetail.Schema | DocumentDetail.Assembly | DocumentDetail.Package | DocumentDetail.Sequence | DocumentDetail.Domain | DocumentDetail.DataSource | DocumentDetail.DataSourceView | DocumentDetail.Cube | DocumentDetail.Dimension | DocumentDetail.MiningStructure | DocumentDetail.Role | DocumentDetail.ColumnDetails | DocumentDetail.User | DocumentDetail.Login | DocumentDetail.ServerProperty | DocumentDetail.DatabaseProperty | DocumentDetail.TableUsage | DocumentDetail.Dependency | DocumentDetail.ForeignKey | DocumentDetail.Fulltext | DocumentDetail.Partition | DocumentDetail.Policy | DocumentDetail.ExtendedProperty | DocumentDetail.DDL | DocumentDetail.ObjectSize | DocumentDetail.CreatedModified | DocumentDetail.ColumnOverview | DocumentDetail.ParameterOverview | DocumentDetail.ObjectProperties | DocumentDetail.HiddenObject | DocumentDetail.Report | DocumentDetail.Usage;
		private bool drawPieCharts = true;
		private bool shortNames = true;
		private bool drawVml = true;
		private bool drawSvg = true;
		private bool useGraphViz = true;
		
		private string graphVizBinPath = String.Empty;
		private string defaultTopic = String.Empty;
		
		private string dbunloadPath = "dbunload.exe";
		private string rootName = "Database Documentation";
		private string selectedNodeColor = "gray";
		private string editExtendedPropsPage = String.Empty;

		/// <summary>
		/// Evaluated when the instance is built, so it points at an "output" folder under the
		/// working directory at that moment. ParseCommandLine later resolves it to a full path.
		/// </summary>
		private string outputDirectory = Path.Combine(Directory.GetCurrentDirectory(), "output");
		private string configPath = String.Empty;
		private string chmName = String.Empty;
		private string stylesheet = String.Empty;
		private string charset = "utf-8";
		private string sampleSortOrder = "none";

		private string chmLanguage = "0x409 English (United States)";

		private string pgdumpPath = "pg_dump.exe";

		private string logDirectory = String.Empty;
		private string hhcPath = String.Empty;

		/// <summary>
		/// Static because LastResort is static. It must choose between console text and a message
		/// box even when the instance failed partway through.
		/// </summary>
		private static bool consoleMode;
		
		private string detailsHandler = String.Empty;
		private string detailsTarget = String.Empty;
		
		private string descriptionPropertyName = "MS_Description";

		private string ssrsUser = String.Empty;
		private string ssrsPass = String.Empty;
		private string ssrsDomain = String.Empty;
		
		private string rdmDdlgenPath = String.Empty;
		private string rdmDdlgenPass = String.Empty;
		private string rdmDdlgenUser = String.Empty;
		
		private string ddlgenPath = String.Empty;
		private string ddlgenPass = String.Empty;
		private string ddlgenUser = String.Empty;
		private string ddlgenServer = String.Empty;
		
		/// <summary>
		/// Each source kind keeps a list of connection strings, and most also keep a list of XML
		/// schema file paths. Switches append to these lists, a config file with matching elements
		/// replaces them, and GenerateSpec passes each entry to the generator's matching Add
		/// method.
		/// </summary>
		private List<String> accessConnectionStrings = new List<string>();
		private List<String> accessXmlFromSqlPaths = new List<string>();
		
		private List<String> ssrsConnectionStrings = new List<string>();
		private List<String> ssrsXmlPaths = new List<string>();
		
		private List<String> ssisConnectionStrings = new List<string>();
		private List<String> ssisSqlConnectionStrings = new List<string>();
		private List<String> ssisFiles = new List<string>();
		private List<String> ssisXmlPaths = new List<string>();
		
		private List<String> asConnectionStrings = new List<string>();
		private List<String> asXmlFromSqlPaths = new List<string>();
		
		private List<String> mysqlConnectionStrings = new List<string>();
		private List<String> mysqlXmlFromSqlPaths = new List<string>();
		
		private List<String> teradataConnectionStrings = new List<string>();
		private List<String> teradataXmlFromSqlPaths = new List<string>();
		
		private List<String> sqliteConnectionStrings = new List<string>();
		private List<String> sqliteXmlFromSqlPaths = new List<string>();
		
		private List<String> postgreConnectionStrings = new List<string>();
		private List<String> postgreXmlFromSqlPaths = new List<string>();
		
		private List<String> polyConnectionStrings = new List<string>();
		private List<String> polyXmlFromSqlPaths = new List<string>();
		
		private List<String> vistaConnectionStrings = new List<string>();
		private List<String> vistaXmlFromSqlPaths = new List<string>();
		
		private List<String> sybaseConnectionStrings = new List<string>();
		private List<String> sybaseXmlFromSqlPaths = new List<string>();
		
		private List<String> sqlAnywhereConnectionStrings = new List<string>();
		private List<String> sqlAnywhereXmlFromSqlPaths = new List<string>();
		
		private List<String> db2ConnectionStrings = new List<string>();
		private List<String> db2XmlFromSqlPaths = new List<string>();

		/// <summary>
		/// Holds schema names passed to AddDB2Schema. They come from /DB2S or from schema
		/// attributes in the config, and they are kept as a separate list, not matched to
		/// connection strings by position.
		/// </summary>
		private List<String> db2Schemas = new List<string>();
		private string db2lookUserName;
		private string db2lookPassword;

		private List<String> raimaOdbcConnectionStrings = new List<string>();
		private List<String> raimaXmlFromSqlPaths = new List<string>();
		
		private List<String> ifxConnectionStrings = new List<string>();
		private List<String> ifxXmlFromSqlPaths = new List<string>();
		/// <summary>
		/// Informix schemas are filled only from config schema attributes, since no switch writes
		/// to this list and GenerateSpec does not forward it.
		/// </summary>
		private List<String> ifxSchemas = new List<string>();
		
		private List<String> oracleConnectionStrings = new List<string>();
		private List<String> oracleXmlFromSqlPaths = new List<string>();
		/// <summary>
		/// Holds Oracle schema names from /OS or from schema attributes in the config, forwarded
		/// one by one through AddOracleSchema.
		/// </summary>
		private List<String> oracleSchemas = new List<string>();

		private List<String> oledbConnectionStrings = new List<string>();
		private List<String> oledbXmlFromSqlPaths = new List<string>();

		private List<String> sqlserverConnectionStrings = new List<string>();
		private List<String> sqlserverXmlFromSqlPaths = new List<string>();
		
		private List<String> externalObjectPaths = new List<string>();
		
		/// <summary>
		/// Used by Util.CleanConnectionString when config-file connection strings are read. It
		/// therefore takes effect only when given by /ek, because the config file is read after all
		/// switches are parsed.
		/// </summary>
		private string encryptionKey;
		
		private string ssisPackagePassword;
		
		private string clcPath;
		private string ifxEnvVarSetup;
		private string ifxDbSchemaPath;
		
		/// <summary>
		/// Created anew in each GenerateSpec call, and null before then.
		/// </summary>
		private DatabaseSpecGenerator sqlspec;
		/// <summary>
		/// Created lazily in ParseCommandLine and used only for its localized validation messages.
		/// </summary>
		private ResourceManager stringsResourceManager;
		private LicenseState licenseState;

		/// <summary>
		/// Both sample-row counts default to zero. The /R and /RV switches accept zero or more, and
		/// the config elements of the same names are converted without a range check.
		/// </summary>
		private int sampleRowsTable;
		private int sampleRowsView;
		private int spacesPerTab;
		private int whatsNewHours;
		
		private bool parseXmlComments;
		private bool quiet;
		private bool generateXmlOnly;
		private bool colorize;
		private bool commentsFirst;
		private bool diagramsOnly;
		private bool useMbAsSizeUnit;
		private bool preserveFormattingOnExtendedProps;
		private bool preserveTags;
		private bool hideServerNames;
		private bool drawTabular;
		private bool editExtendedProps;
		private bool deleteAuxFiles;
		private bool graphAllObjects;

		private string version;

		static SqlSpecUI() {
			Path.GetTempPath();
		}

		#region Main program execution path

		/// <summary>
		/// Windows Forms dialogs and the wizard need the main thread to run in a single-threaded
		/// apartment.
		/// </summary>
		[STAThread]
		private static void Main(string[] args) {
			// Any exception that MainImpl does not catch, whether from the wizard, the agreement
			// dialog or the license checks, is routed to LastResort.
			try {
				MainImpl(args);
			}
			catch (Exception x) {
				LastResort(x);
			}
		}

		private static void MainImpl(string[] args) {
			SqlSpecUI ui = new SqlSpecUI();
			// The exit code starts at 0. Only the failure paths below, the catch in GenerateSpec
			// or LastResort raise it to 1.
			Environment.ExitCode = 0;

			Version v = Assembly.GetExecutingAssembly().GetName().Version;

			ui.version = Util.GetVersion();
			// The license is read before anything else is shown. isEval is derived from it here,
			// so the field's initial value never decides the evaluation banner.
			ui.licenseState = License.ReadLicense();
			ui.isEval = ui.licenseState != LicenseState.Valid;

			// display the license first
			if (!License.SignedEula()) {
				// If the user declines the agreement, the run returns with exit code 0 and does
				// nothing else, in both modes.
				using (Eula eulaDialog = new Eula()) {
					if (eulaDialog.ShowDialog() != DialogResult.OK) // exit the application if the user doesn't agree to the eula
						return;
				}
			}

			// An expired beta stops both wizard and console runs with exit code 0 after offering
			// the download page. If the page fails to launch, the error is swallowed.
			if (ui.licenseState == LicenseState.BetaExpired) {

				string msg = "The beta period has expired for this version of SqlSpec.\r\n" +
					"Would you like to download a more recent build now?";

				if (DialogResult.Yes == MessageBox.Show(msg, "Beta Period Expired", MessageBoxButtons.YesNo, MessageBoxIcon.Question)) {
					try {
						Util.LaunchPage(PanelWizard.upgradeLink);
					}
					catch {
					}
				}

				return;
			}

			// start wizard if no command-line
			if (args.Length == 0 || (args.Length == 1 && Array.IndexOf(new string[] { "/help", "-help", "/?", "-?" }, args[0]) < 0)) {
				// Wizard mode is used when there are no arguments, or exactly one argument that is
				// not a help switch; that argument is handed to the wizard. A lone help switch
				// falls to the console branch, where ParseCommandLine prints help and returns
				// false, so the exit code becomes 1.
				consoleMode = false;

				bool parentIsExplorerOrVS = false;
				try {
					// if this is a UI app, e.g. if we are spawned from Explorer or VisualStudio, then the console window flashes. 
					// This allows us to hide it until we need it. If they want to see the output, use /c to open a console window with output only.
					// see http://stackoverflow.com/questions/3899223/find-out-parent-process-in-c-sharp

					Process parentProc = ParentProcessUtilities.GetParentProcess();
					// Compares the trimmed process name, which has no file extension, with
					// "explorer" and "devenv". A null parent counts as neither, so the console is
					// left untouched.
					parentIsExplorerOrVS = parentProc != null && (parentProc.ProcessName.Trim() == "explorer" || parentProc.ProcessName.Trim() == "devenv");

					if (parentIsExplorerOrVS) {
						// The title set here is the one passed to SetConsoleWindowVisibility both
						// times, so the later show call finds the same window.
						Console.Title = "SqlSpec - CLI";
						Util.SetConsoleWindowVisibility(false, Console.Title);
					}
				}
				catch {
				}

				Application.EnableVisualStyles();
				// Blocks until the wizard window closes. Only then is the hidden console shown
				// again.
				Application.Run(new PanelWizard(args));

				try {
					if (parentIsExplorerOrVS)
						Util.SetConsoleWindowVisibility(true, Console.Title);
				}
				catch {
				}
			}
			else {
				try {
					// Set before parsing so that LastResort, if reached, reports on the console
					// rather than in a message box.
					consoleMode = true;
					// ParseCommandLine returns false for a help switch, a switch with no value
					// after it, or a numeric value out of range. Each of these ends the run with
					// exit code 1 before the config file is read.
					if (!ui.ParseCommandLine(args)) {
						Environment.ExitCode = 1;
						return;
					}

					// Must come after parsing because configPath and encryptionKey come from
					// switches. For the same option, a value present in the file overrides the one
					// given on the command line.
					ui.PopulateOptionsFromConfigFile();

					// The evaluation banner brackets the run, printed both before and after
					// GenerateSpec, even when generation reports a failure.
					if (ui.isEval)
						ui.WriteEvalMessage();

					ui.GenerateSpec();

					if (ui.isEval)
						ui.WriteEvalMessage();
				} catch (Exception x) {
					// Exceptions from parsing, config loading or generator setup are printed as a
					// message instead of reaching LastResort, and the run ends with exit code 1.
					Console.WriteLine(Util.GetExceptionMessage(x));
					Environment.ExitCode = 1;
				}
			}
		}

		/// <summary>
		/// Overwrites any earlier sqlspec_error.log in the user's personal documents folder, then
		/// tells the user where it is, by console text or a message box depending on consoleMode.
		/// Every failure in here is swallowed, because nothing is left to report it to.
		/// </summary>
		private static void LastResort(Exception e) {
			try {
				Environment.ExitCode = 1;
				string msg = Util.GetExceptionMessage("A fatal error occured in SqlSpec.  Detailed information about the error follows:", e);
			
				string path = Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.Personal),
					"sqlspec_error.log");

				using (StreamWriter sr = new StreamWriter(path, false)) {
					sr.Write(msg);
				}

				string fatalMsg = String.Format("\r\nA fatal error occured in SqlSpec.  A log file with detailed information about the error has been written to:\r\n\r\n{0}\r\n\r\nPlease send the contents of this file to support@vendor.example to report this error.", path);
				if (consoleMode)
					Console.WriteLine(fatalMsg);
				else
					MessageBox.Show(fatalMsg, "SqlSpec Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

			} catch {}
		}

		#endregion

		/// <summary>
		/// Prints each progress message with a local 24-hour timestamp in year-month-day
		/// hour:minute:second order. GenerateSpec also calls it directly with a null sender to
		/// report its own messages.
		/// </summary>
		private void OnProgress(object sender, ProgressEventArgs e) {
			Console.WriteLine("{0} - {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), e.ProgressText);
		}

		/// <summary>
		/// Builds and configures a DatabaseSpecGenerator from the fields, forwards every list
		/// entry, runs it, and reports the outcome through OnProgress. Generator exceptions set
		/// exit code 1. Success requires either XML-only mode or a non-empty ChmFilePath
		/// afterwards.
		/// </summary>
		private void GenerateSpec() {
			// find the hhc if we need it
			// this can take a while on some machines, and we don't need it until sqlspec is complete
			if (!generateXmlOnly && String.IsNullOrEmpty(hhcPath)) {
				// The search runs only when help output is wanted and /hhc gave no path. An empty
				// result is reported, and the run goes on producing HTML.
				hhcPath = Util.GetHhcPath();
				if (String.IsNullOrEmpty(hhcPath)) {
					OnProgress(null, new ProgressEventArgs("Could not find hhc.exe, so CHM will not be generated, only HTML.", 1));
				}
			}

			// CreateDirectory does nothing if the folder already exists, and it creates any
			// missing parent folders.
			Directory.CreateDirectory(outputDirectory);
			
			// A new generator for each call, with OnProgress subscribed to its Progress event.
			// Every property and Add call below must happen before its GenerateSpec runs.
			sqlspec = new DatabaseSpecGenerator();
			
			// properties
			sqlspec.Progress += new ProgressEventHandler(OnProgress);
			sqlspec.PolyhedraClcPath = clcPath;
			sqlspec.IconFontSize = iconFontSize;
			sqlspec.InformixDbSchemaPath = ifxDbSchemaPath;
			sqlspec.InformixEnvVarCmd = ifxEnvVarSetup;
			// maxThreads is passed on as set; only the /threads switch checked its range.
			sqlspec.MaxThreads = maxThreads;
			sqlspec.SpacesPerTab = spacesPerTab;
			
			sqlspec.DeleteAuxiliaryFiles = deleteAuxFiles;
			
			sqlspec.DetailsHandler = detailsHandler;
			sqlspec.DetailsTarget = detailsTarget;
			
			sqlspec.LogDirectory = logDirectory;
			
			sqlspec.DdlGenPassword = ddlgenPass;
			sqlspec.DdlGenUser = ddlgenUser;
			sqlspec.DdlGenPath = ddlgenPath;
			sqlspec.DdlGenServer = ddlgenServer;
			
			sqlspec.Stylesheet = stylesheet;
			sqlspec.Colorize = colorize;
			sqlspec.CommentsFirst = commentsFirst;
			
			sqlspec.WhatsNewHours = whatsNewHours;
			
			sqlspec.Charset = charset;
			sqlspec.ChmLanguage = chmLanguage;
			
			sqlspec.PgDumpPath = pgdumpPath;
			
			sqlspec.Quiet = quiet;
			sqlspec.ChmName = chmName;
			
			sqlspec.Timeout = timeout;
			sqlspec.ConfigPath = configPath;
			sqlspec.ItemsPerRow = itemsPerRow;
			
			sqlspec.OutputDirectory = outputDirectory;
			sqlspec.MaxLabelLength = maxLabelLength;
			
			sqlspec.GenerateXmlOnly = generateXmlOnly;
			sqlspec.ParseXmlComments = parseXmlComments;
			
			sqlspec.DrawPieCharts = drawPieCharts;
			sqlspec.ShortNames = shortNames;
			
			// Empty when the search found no compiler. The generator then receives that empty path
			// along with the message already reported above.
			sqlspec.HtmlHelpCompilerPath = hhcPath;
			
			sqlspec.HideServerNames = hideServerNames;

			sqlspec.DatetimeFormat = datetimeFormat;
			
			sqlspec.EditExtendedProperties = editExtendedProps;
			sqlspec.EditExtendedPropertiesPage = editExtendedPropsPage;

			sqlspec.MaxCharsForSampleRowCell = maxCharsForSampleRowCell;
			sqlspec.SampleRowsTable = sampleRowsTable;
			sqlspec.SampleRowsView = sampleRowsView;
			sqlspec.SampleSortOrder = sampleSortOrder;
			sqlspec.UseMegabyteAsSizeUnit = useMbAsSizeUnit;
			
			sqlspec.DB2LookPassword = db2lookPassword;
			sqlspec.DB2LookUserName = db2lookUserName;
			
			sqlspec.DiagramsOnly = diagramsOnly;
			sqlspec.PreserveTags = preserveTags;
			sqlspec.PreserveFormattingOnExtendedProps = preserveFormattingOnExtendedProps;
			
			sqlspec.DescriptionPropertyName = descriptionPropertyName;
			
			sqlspec.DrawVml = drawVml;
			sqlspec.DrawSvg = drawSvg;
			
			sqlspec.DrawTabular = drawTabular;
			
			sqlspec.RdmDdlGenPath = rdmDdlgenPath;
			sqlspec.RdmDdlGenPassword = rdmDdlgenPass;
			sqlspec.RdmDdlGenUser = rdmDdlgenUser;
			
			sqlspec.RootName = rootName;
			
			sqlspec.SelectedNodeColor = selectedNodeColor;
			
			// The whole bit mask built from the defaults, switches and config elements goes over
			// as one value.
			sqlspec.DocumentDetail = detail;
			
			sqlspec.SsrsPassword = ssrsPass;
			sqlspec.SsrsUser = ssrsUser;
			sqlspec.SsrsDomain = ssrsDomain;
			
			sqlspec.DBUnloadPath = dbunloadPath;
			sqlspec.SsisPackagePassword = ssisPackagePassword;
			
			sqlspec.UseGraphViz = useGraphViz;
			sqlspec.GraphAllObjects = graphAllObjects;
			sqlspec.GraphVizBinPath = graphVizBinPath;
			
			sqlspec.DefaultTopic = defaultTopic;

			// arrays
			foreach (string p in externalObjectPaths)
				sqlspec.AddExternalObjectPath(p);
			
			// Lists are forwarded item by item in the order they were filled, and an empty list
			// adds nothing. Entries produced by Split keep empty pieces, so "a|" forwards "a"
			// followed by an empty string.
			foreach (string p in asXmlFromSqlPaths)
				sqlspec.AddAnalysisServicesDatabaseSchemaPath(p);

			foreach (string c in asConnectionStrings)
				sqlspec.AddAnalysisServicesConnectionString(c);
			
			foreach (string p in accessXmlFromSqlPaths)
				sqlspec.AddAccessDatabaseSchemaPath(p);

			foreach (string c in accessConnectionStrings)
				sqlspec.AddAccessConnectionString(c);
			
			foreach (string p in sqlserverXmlFromSqlPaths)
				sqlspec.AddDatabaseSchemaPath(p);

			foreach (string c in sqlserverConnectionStrings)
				sqlspec.AddConnectionString(c);
			
			foreach (string c in ssrsConnectionStrings)
				sqlspec.AddSsrsConnectionString(c);

			foreach (string p in ssrsXmlPaths)
				sqlspec.AddSsrsXmlPath(p);
			
			foreach (string c in ssisConnectionStrings)
				sqlspec.AddSsisConnectionString(c);
			
			foreach (string c in ssisSqlConnectionStrings)
				sqlspec.AddSsisSqlConnectionString(c);
			
			foreach (string p in ssisFiles)
				sqlspec.AddSsisFile(p);
			
			foreach (string p in ssisXmlPaths)
				sqlspec.AddSsisXmlPath(p);
			
			foreach (string c in oledbConnectionStrings)
				sqlspec.AddOledbConnectionString(c);
			
			// DB2 connection strings go to the OLE DB specific Add method, while DB2 schemas are
			// forwarded separately below without being matched to a connection.
			foreach (string c in db2ConnectionStrings)
				sqlspec.AddDB2OledbConnectionString(c);
			
			foreach (string p in db2XmlFromSqlPaths)
				sqlspec.AddDB2DatabaseSchemaPath(p);
			
			foreach (string s in db2Schemas)
				sqlspec.AddDB2Schema(s);
			
			foreach (string c in ifxConnectionStrings)
				sqlspec.AddInformixConnectionString(c);
			
			foreach (string p in ifxXmlFromSqlPaths)
				sqlspec.AddInformixDatabaseSchemaPath(p);
			
			foreach (string c in postgreConnectionStrings)
				sqlspec.AddPostgreConnectionString(c);
			
			foreach (string c in polyConnectionStrings)
				sqlspec.AddPolyhedraConnectionString(c);
			
			foreach (string c in vistaConnectionStrings)
				sqlspec.AddVistaDbConnectionString(c);
			
			foreach (string c in sqlAnywhereConnectionStrings)
				sqlspec.AddSqlAnywhereConnectionString(c);
			
			foreach (string p in sqlAnywhereXmlFromSqlPaths)
				sqlspec.AddSqlAnywhereDatabaseSchemaPath(p);
			
			foreach (string c in sybaseConnectionStrings)
				sqlspec.AddSybaseConnectionString(c);
			
			foreach (string p in sybaseXmlFromSqlPaths)
				sqlspec.AddSybaseDatabaseSchemaPath(p);
			
			foreach (string c in mysqlConnectionStrings)
				sqlspec.AddMySqlConnectionString(c);
			
			foreach (string p in mysqlXmlFromSqlPaths)
				sqlspec.AddMySqlDatabaseSchemaPath(p);
			
			foreach (string c in oracleConnectionStrings)
				sqlspec.AddOracleConnectionString(c);
			
			// Oracle schemas are forwarded after the connection strings and before the schema
			// paths. The lists stay separate, and no schema is tied to a particular connection.
			foreach (string s in oracleSchemas)
				sqlspec.AddOracleSchema(s);
			
			foreach (string p in oracleXmlFromSqlPaths)
				sqlspec.AddOracleDatabaseSchemaPath(p);
			
			foreach (string c in raimaOdbcConnectionStrings)
				sqlspec.AddRaimaOdbcConnectionString(c);
			
			foreach (string p in raimaXmlFromSqlPaths)
				sqlspec.AddRaimaDatabaseSchemaPath(p);
			
			foreach (string c in teradataConnectionStrings)
				sqlspec.AddTeradataConnectionString(c);
			
			foreach (string p in teradataXmlFromSqlPaths)
				sqlspec.AddTeradataDatabaseSchemaPath(p);
			
			foreach (string c in sqliteConnectionStrings)
				sqlspec.AddSqliteConnectionString(c);
			
			foreach (string p in sqliteXmlFromSqlPaths)
				sqlspec.AddSqliteDatabaseSchemaPath(p);
			
			// A generator exception is shown as an error through the same progress output, sets
			// exit code 1, and skips the success check below.
			try {
				sqlspec.GenerateSpec();
			}
			catch (Exception x) {
				OnProgress(null, new ProgressEventArgs(Util.GetExceptionMessage(x), true));
				Environment.ExitCode = 1;
				return;
			}

			// The run counts as successful in XML-only mode or when the generator produced a CHM
			// path. Otherwise the aborted-or-failed text from the strings resource is reported.
			if (generateXmlOnly || sqlspec.ChmFilePath.Length > 0)
				return;

			OnProgress(null, new ProgressEventArgs(strings.error_AbortedOrFailed, true));
			return;
		}

		/// <summary>
		/// Loads the XML file named by /d and overwrites options with any /SqlSpec child elements
		/// it holds. With no file named, switches and defaults stay exactly as parsed.
		/// </summary>
		private void PopulateOptionsFromConfigFile() {
			if (String.IsNullOrEmpty(configPath))
				return;
			
			XmlDocument config = new XmlDocument();
			// With no resolver, external DTDs or entities that the file references are not fetched
			// while it loads.
			config.XmlResolver = null;
			config.Load(configPath);

			// Each enum value other than None, and other than names starting with "Unused", maps
			// to an element named "Document" plus the value's name. For example,
			// DocumentDetail.Table is read from /SqlSpec/DocumentTable.
			foreach (DocumentDetail d in Enum.GetValues(typeof(DocumentDetail))) {
				if (d == DocumentDetail.None || d.ToString().StartsWith("Unused"))
					continue;
				SetDetailFromElement(config, d);
			}

			// GetConfigValue returns the element text, or else the current field value as a
			// string, so a missing element leaves the field unchanged. True becomes "True" and
			// converts back to true, and 60 becomes "60" and back to 60. A present element must
			// parse for its type, or Convert throws and MainImpl sets exit code 1.
			charset = Convert.ToString(GetConfigValue(config, "Charset", charset));
			sampleSortOrder = Convert.ToString(GetConfigValue(config, "SampleSortOrder", sampleSortOrder));
			chmName = Convert.ToString(GetConfigValue(config, "ChmName", chmName));
			// Convert.ToBoolean accepts only "true" or "false" in any letter case. Unlike the
			// command-line switches, a value such as "1" throws here.
			colorize = Convert.ToBoolean(GetConfigValue(config, "Colorize", colorize));
			commentsFirst = Convert.ToBoolean(GetConfigValue(config, "CommentsFirst", commentsFirst));
			datetimeFormat = Convert.ToInt32(GetConfigValue(config, "DateTimeFormat", datetimeFormat));
			descriptionPropertyName = Convert.ToString(GetConfigValue(config, "DescriptionPropertyName", descriptionPropertyName));
			drawPieCharts = Convert.ToBoolean(GetConfigValue(config, "DrawPieCharts", drawPieCharts));
			drawVml = Convert.ToBoolean(GetConfigValue(config, "DrawVml", drawVml));
			drawSvg = Convert.ToBoolean(GetConfigValue(config, "DrawSvg", drawSvg));
			useGraphViz = Convert.ToBoolean(GetConfigValue(config, "UseGraphViz", useGraphViz));
			// No conversion is needed because GetConfigValue already returns a string.
			graphVizBinPath = GetConfigValue(config, "GraphVizBinPath", graphVizBinPath);
            graphAllObjects = Convert.ToBoolean(GetConfigValue(config, "GraphAllObjects", graphAllObjects));
			editExtendedProps = Convert.ToBoolean(GetConfigValue(config, "EditExtendedProperties", editExtendedProps));
			editExtendedPropsPage = Convert.ToString(GetConfigValue(config, "EditExtendedPropertiesHandler", editExtendedPropsPage));
			generateXmlOnly = Convert.ToBoolean(GetConfigValue(config, "GenerateXmlOnly", generateXmlOnly));
			hideServerNames = Convert.ToBoolean(GetConfigValue(config, "HideServerNames", hideServerNames));
			itemsPerRow = Convert.ToInt32(GetConfigValue(config, "IconsPerRow", itemsPerRow));
			maxLabelLength = Convert.ToInt32(GetConfigValue(config, "LabelLength", maxLabelLength));
			maxCharsForSampleRowCell = Convert.ToInt32(GetConfigValue(config, "MaxCharsForSampleRowCell", maxCharsForSampleRowCell));
			// Used as written, since ParseCommandLine resolved the switch value to a full path
			// before this file was read.
			outputDirectory = Convert.ToString(GetConfigValue(config, "OutputPath", outputDirectory));
			parseXmlComments = Convert.ToBoolean(GetConfigValue(config, "ParseXmlComments", parseXmlComments));
			preserveTags = Convert.ToBoolean(GetConfigValue(config, "PreserveTags", preserveTags));
			preserveFormattingOnExtendedProps = Convert.ToBoolean(GetConfigValue(config, "PreserveFormattingOnExtendedProps", preserveFormattingOnExtendedProps));
			rootName = Convert.ToString(GetConfigValue(config, "RootName", rootName));
			sampleRowsTable = Convert.ToInt32(GetConfigValue(config, "SampleRowsTable", sampleRowsTable));
			sampleRowsView = Convert.ToInt32(GetConfigValue(config, "SampleRowsView", sampleRowsView));
			selectedNodeColor = Convert.ToString(GetConfigValue(config, "SelectedNodeColor", selectedNodeColor));
			shortNames = Convert.ToBoolean(GetConfigValue(config, "ShortNames", shortNames));
			drawTabular = Convert.ToBoolean(GetConfigValue(config, "TabularDependencies", drawTabular));
			timeout = Convert.ToInt32(GetConfigValue(config, "Timeout", timeout));
			whatsNewHours = Convert.ToInt32(GetConfigValue(config, "WhatsNew", whatsNewHours));
			stylesheet = Convert.ToString(GetConfigValue(config, "Stylesheet", stylesheet));
			ssisPackagePassword = Convert.ToString(GetConfigValue(config, "SsisPackagePassword", ssisPackagePassword));
			// Taken without the at-least-1 check that /threads applies.
			maxThreads = Convert.ToInt32(GetConfigValue(config, "Threads", maxThreads));
			spacesPerTab = Convert.ToInt32(GetConfigValue(config, "SpacesPerTab", spacesPerTab));
			iconFontSize = Convert.ToInt32(GetConfigValue(config, "IconFontSize", iconFontSize));
			
			// Each group replaces the list built from switches only when the file holds at least
			// one ConnectionString under that element. Otherwise the switch values are kept.
			AddConnectionStrings(config, "SqlServer", sqlserverConnectionStrings);
			AddConnectionStrings(config, "AnalysisServer", asConnectionStrings);
			AddConnectionStrings(config, "MySql", mysqlConnectionStrings);
			AddConnectionStrings(config, "Teradata", teradataConnectionStrings);
			AddConnectionStrings(config, "SQLite", sqliteConnectionStrings);

			// DB2, Informix and Oracle also collect a "schema" attribute from each
			// ConnectionString element into their schema lists.
			AddConnectionStrings(config, "DB2", "schema", db2ConnectionStrings, db2Schemas);
			AddConnectionStrings(config, "SybaseAse", sybaseConnectionStrings);
			AddConnectionStrings(config, "SqlAnywhere", sqlAnywhereConnectionStrings);
			AddConnectionStrings(config, "Informix", "schema", ifxConnectionStrings, ifxSchemas);
			AddConnectionStrings(config, "Postgresql", postgreConnectionStrings);

			AddConnectionStrings(config, "Oracle", "schema", oracleConnectionStrings, oracleSchemas);
			AddConnectionStrings(config, "Access", accessConnectionStrings);
			AddConnectionStrings(config, "Polyhedra", polyConnectionStrings);
			AddConnectionStrings(config, "VistaDB", vistaConnectionStrings);
			AddConnectionStrings(config, "RaimaRDM", raimaOdbcConnectionStrings);
			// These four pass false, so their text is kept verbatim and not passed through
			// CleanConnectionString. DTSX entries fill ssisFiles, not a connection list.
			AddConnectionStrings(config, "ReportServer", ssrsConnectionStrings, false);
			AddConnectionStrings(config, "Ssis", ssisConnectionStrings, false);
			AddConnectionStrings(config, "SsisSql", ssisSqlConnectionStrings, false);
			AddConnectionStrings(config, "DTSX", ssisFiles, false);
		}
	
		/// <summary>
		/// Replaces the array with the inner text of every /SqlSpec/elementName element, in
		/// document order. When none exist, the caller's array is left untouched.
		/// </summary>
		private void AddStringArray(XmlDocument config, string elementName, ref string[] array) {
			List<string> connectionStrings = new List<string>();
			XmlNodeList xmlconnStrList = config.SelectNodes("/SqlSpec/" + elementName);
			for (int i = 0; i < xmlconnStrList.Count; i++) {
				connectionStrings.Add(xmlconnStrList[i].InnerText);
			}
			if (connectionStrings.Count > 0) {
				array = new string[connectionStrings.Count];
				connectionStrings.CopyTo(array);
			}
		}

		/// <summary>
		/// The default form cleans each string with CleanConnectionString and the /ek key before
		/// storing it.
		/// </summary>
		private void AddConnectionStrings(XmlDocument config, string elementName, List<string> connstrs) {
			AddConnectionStrings(config, elementName, connstrs, true);
		}

		/// <summary>
		/// Gathers the inner text of each /SqlSpec/elementName/ConnectionString element, optionally
		/// cleaned with encryptionKey. It swaps the list contents only if at least one was found.
		/// The list is cleared and refilled in place, so the field keeps the same List instance
		/// that GenerateSpec later reads.
		/// </summary>
		private void AddConnectionStrings(XmlDocument config, string elementName, List<string> connstrs, bool cleanConnectionString) {
			List<string> connectionStrings = new List<string>();
			XmlNodeList xmlconnStrList = config.SelectNodes("/SqlSpec/" + elementName + "/ConnectionString");
			for (int i = 0; i < xmlconnStrList.Count; i++) {
				connectionStrings.Add(cleanConnectionString ?
					Util.CleanConnectionString(xmlconnStrList[i].InnerText, encryptionKey, false)
					: xmlconnStrList[i].InnerText
				);
			}
			if (connectionStrings.Count > 0) {
				connstrs.Clear();
				connstrs.AddRange(connectionStrings);
			}
		}

		/// <summary>
		/// Reads connection strings as the list form does, always cleaning them. It also collects
		/// the named attribute from those elements that carry it. The two lists are replaced
		/// independently. For example, three connections where only the second has schema="X" give
		/// three connections and a one-item schema list ["X"], so positions do not pair up.
		/// </summary>
		private void AddConnectionStrings(XmlDocument config, string elementName, string attrname, List<string> connectionStringArray, List<string> schemaArray) {
			List<string> connstrs = new List<string>();
			List<string> schemas = new List<string>();
			XmlNodeList xmlconnStrList = config.SelectNodes("/SqlSpec/" + elementName + "/ConnectionString");
			for (int i = 0; i < xmlconnStrList.Count; i++) {
				connstrs.Add(Util.CleanConnectionString(xmlconnStrList[i].InnerText, encryptionKey, false));
				if (xmlconnStrList[i].Attributes[attrname] != null)
					schemas.Add(xmlconnStrList[i].Attributes[attrname].Value);
			}
			if (connstrs.Count > 0) {
				connectionStringArray.Clear();
				connectionStringArray.AddRange(connstrs);
			}
			if (schemas.Count > 0) {
				schemaArray.Clear();
				schemaArray.AddRange(schemas);
			}
		}

		/// <summary>
		/// Returns the inner text of /SqlSpec/elementName. When the document or the element is
		/// missing, it returns the default's ToString(), or an empty string for a null default. An
		/// element that is present but empty yields an empty string, and the numeric and boolean
		/// conversions in the caller then throw.
		/// </summary>
		private string GetConfigValue(XmlDocument config, string elementName, object defaultValue) {
			if (config == null)
				return defaultValue == null ? String.Empty : defaultValue.ToString();

			XmlNode element = config.SelectSingleNode("/SqlSpec/" + elementName);
			if (element == null)
				return defaultValue == null ? String.Empty : defaultValue.ToString();

			return element.InnerText;
		}

		/// <summary>
		/// Changes the mask bit only when the matching Document element exists. Its text must be
		/// "true" or "false", or Convert.ToBoolean throws.
		/// </summary>
		private void SetDetailFromElement(XmlDocument config, DocumentDetail mask) {
			XmlNode element = config.SelectSingleNode("/SqlSpec/Document" + mask.ToString());
			if (element != null)
				SetDetail(mask, Convert.ToBoolean(element.InnerText));
		}

		/// <summary>
		/// Fills option fields from the switches and returns false whenever the run should stop: on
		/// help, on a switch given as the last argument with no value, or on an invalid number. On
		/// success it resolves outputDirectory to a full path. The config file is not touched here.
		/// </summary>
		bool ParseCommandLine(string[] args) {
			if (stringsResourceManager == null)
				stringsResourceManager = new ResourceManager("Syrenor.SqlSpec.strings", typeof(SqlSpecUI).Assembly);
			
			// '|' separates multiple values inside one argument unless /delim supplies another
			// character. Only connection-string switches and a few path switches use that
			// character; XML path switches such as /AX, /b and /OX always split on '|'.
			char delim = '|';
			bool foundDelim = false;
			int i;
			
			// scan args for /delim first
			for (i = 0; i<args.Length; i++)
				if (args[i++] == "/delim" && i < args.Length) {
					// Only the first character of the /delim value is used. For example, "/delim
					// ;" makes "/c a;b" add the two strings "a" and "b".
					delim = args[i][0];
					foundDelim = true;
					break;
				}

			// In this second pass, each recognized switch consumes the next argument as its value.
			// Repeated list switches append to their list, while repeated single-value switches
			// keep the last value. Unrecognized arguments, including /delim and its value, reach
			// the default case and are skipped one at a time.
			for (i = 0; i < args.Length; i++) {
				// Reset for each switch so that a failed conversion in an earlier switch cannot
				// reject a later one.
				bool parseError = false;
				switch (args[i]) {
					case "/dt":
						if (++i >= args.Length)
							return false;

						defaultTopic = args[i];
						break;
					case "/help":
					case "-help" :
					case "/?":
					case "-?":
						// Help stops the run with a false return, so MainImpl sets exit code 1
						// even though nothing failed.
						Util.GetHelp();
						return false;
					case "/gv":
						if (++i >= args.Length)
							return false;
						
						// Switches of this form turn an option on for any value except "0". Those
						// written as == "1" turn it on only for exactly "1", so "true" or "yes"
						// turns them off.
						useGraphViz = args[i] == "0" ? false : true;
						break;
					case "/gp":
						if (++i >= args.Length)
							return false;
						
						graphVizBinPath = args[i];
						break;
					case "/ga":
						if (++i >= args.Length)
							return false;

                        graphAllObjects = args[i] == "1" ? true : false;
                        break;
					case "/rn":
						if (++i >= args.Length)
							return false;
						
						rootName = args[i];
						break;
					case "/snc":
						if (++i >= args.Length)
							return false;
						
						selectedNodeColor = args[i];
						break;
					case "/A":
						if (++i >= args.Length)
							return false;
						
						// Connection-string switches split on the /delim character if one was
						// found, and on '|' otherwise.
						accessConnectionStrings.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/AX":
						if (++i >= args.Length)
							return false;

						// XML schema path switches split on '|' whatever /delim was set to.
						accessXmlFromSqlPaths.AddRange(args[i].Split('|'));
						break;
					case "/a":
						if (++i >= args.Length)
							return false;

						generateXmlOnly = args[i] == "1" ? true : false;
						break;
					case "/b":
						if (++i >= args.Length)
							return false;

						sqlserverXmlFromSqlPaths.AddRange(args[i].Split('|'));
						break;
					case "/B":
						if (++i >= args.Length)
							return false;

						asXmlFromSqlPaths.AddRange(args[i].Split('|'));
						break;
					case "/c":
						if (++i >= args.Length)
							return false;

						sqlserverConnectionStrings.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/cf":
						if (++i >= args.Length)
							return false;

						commentsFirst = args[i] == "1" ? true : false;
						break;
					case "/color":
						if (++i >= args.Length)
							return false;

						colorize = args[i] == "1" ? true : false;
						break;
					case "/my":
						if (++i >= args.Length)
							return false;

						mysqlConnectionStrings.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/myx":
						if (++i >= args.Length)
							return false;

						mysqlXmlFromSqlPaths.AddRange(args[i].Split('|'));
						break;
					case "/td":
						if (++i >= args.Length)
							return false;

						teradataConnectionStrings.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/tdx":
						if (++i >= args.Length)
							return false;

						teradataXmlFromSqlPaths.AddRange(args[i].Split('|'));
						break;
					case "/sqlite":
						if (++i >= args.Length)
							return false;

						sqliteConnectionStrings.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/sqlitex":
						if (++i >= args.Length)
							return false;

						sqliteXmlFromSqlPaths.AddRange(args[i].Split('|'));
						break;
					case "/DB2":
						if (++i >= args.Length)
							return false;

						db2ConnectionStrings.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/DB2S":
						if (++i >= args.Length)
							return false;

						db2Schemas.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/DB2U":
						if (++i >= args.Length)
							return false;

						db2lookUserName = args[i];
						break;
					case "/DB2P":
						if (++i >= args.Length)
							return false;

						db2lookPassword = args[i];
						break;
					case "/DB2X":
						if (++i >= args.Length)
							return false;

						db2XmlFromSqlPaths.AddRange(args[i].Split('|'));
						break;
					case "/dbu":
						if (++i >= args.Length)
							return false;

						dbunloadPath = args[i];
						break;
					case "/RDM":
						if (++i >= args.Length)
							return false;

						raimaOdbcConnectionStrings.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/RDMDDL":
						if (++i >= args.Length)
							return false;

						rdmDdlgenPath = args[i];
						break;
					case "/RDMDDLU":
						if (++i >= args.Length)
							return false;

						rdmDdlgenUser = args[i];
						break;
					case "/RDMDDLP":
						if (++i >= args.Length)
							return false;

						rdmDdlgenPass = args[i];
						break;
					case "/rs":
						if (++i >= args.Length)
							return false;

						ssrsConnectionStrings.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/rsx":
						if (++i >= args.Length)
							return false;

						// SSRS and SSIS path and file switches honor /delim like the
						// connection-string switches.
						ssrsXmlPaths.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/rsu":
						if (++i >= args.Length)
							return false;

						ssrsUser = args[i];
						break;
					case "/rsp":
						if (++i >= args.Length)
							return false;

						ssrsPass = args[i];
						break;
					case "/rsd":
						if (++i >= args.Length)
							return false;

						ssrsDomain = args[i];
						break;
					case "/is":
						if (++i >= args.Length)
							return false;

						ssisConnectionStrings.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/iss":
						if (++i >= args.Length)
							return false;

						ssisSqlConnectionStrings.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/isf":
						if (++i >= args.Length)
							return false;

						ssisFiles.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/isx":
						if (++i >= args.Length)
							return false;

						ssisXmlPaths.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/isp":
						if (++i >= args.Length)
							return false;

						ssisPackagePassword = args[i];
						break;
					case "/IFXXML":
						if (++i >= args.Length)
							return false;

						ifxXmlFromSqlPaths.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/IFX":
						if (++i >= args.Length)
							return false;

						ifxConnectionStrings.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/IFXCMD":
						if (++i >= args.Length)
							return false;

						ifxEnvVarSetup = args[i];
						break;
					case "/IFXDBS":
						if (++i >= args.Length)
							return false;

						ifxDbSchemaPath = args[i];
						break;
					case "/PG":
						if (++i >= args.Length)
							return false;

						postgreConnectionStrings.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/PGDUMP":
						if (++i >= args.Length)
							return false;

						pgdumpPath = args[i];
						break;
					case "/POLY":
						if (++i >= args.Length)
							return false;

						polyConnectionStrings.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/VDB":
						if (++i >= args.Length)
							return false;

						vistaConnectionStrings.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/CLC":
						if (++i >= args.Length)
							return false;

						clcPath = args[i];
						break;
					case "/SA":
						if (++i >= args.Length)
							return false;

						sqlAnywhereConnectionStrings.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/SAX":
						if (++i >= args.Length)
							return false;

						sqlAnywhereXmlFromSqlPaths.AddRange(args[i].Split('|'));
						break;
					case "/SY":
						if (++i >= args.Length)
							return false;

						sybaseConnectionStrings.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/SYX":
						if (++i >= args.Length)
							return false;

						sybaseXmlFromSqlPaths.AddRange(args[i].Split('|'));
						break;
					case "/C":
						if (++i >= args.Length)
							return false;

						asConnectionStrings.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/cl":
						if (++i >= args.Length)
							return false;

						chmLanguage = args[i];
						break;
					case "/cs":
						if (++i >= args.Length)
							return false;

						charset = args[i];
						break;
					case "/css":
						if (++i >= args.Length)
							return false;

						stylesheet = args[i];
						break;
					case "/d":
						if (++i >= args.Length)
							return false;

						// Only the path is stored here. PopulateOptionsFromConfigFile reads the
						// file after parsing finishes, so its values can overwrite any switch in
						// this method.
						configPath = args[i];
						break;
					case "/dh":
						if (++i >= args.Length)
							return false;

						detailsHandler = args[i];
						break;
					case "/dhtarget":
						if (++i >= args.Length)
							return false;

						detailsTarget = args[i];
						break;
					case "/desc":
						if (++i >= args.Length)
							return false;

						descriptionPropertyName = args[i];
						break;
					case "/D":
						if (++i >= args.Length)
							return false;

						// Parsed with the current culture. A non-numeric or negative value prints
						// the range message and fails the parse.
						try {
							datetimeFormat = Convert.ToInt32(args[i], CultureInfo.CurrentCulture);
						} catch {
							parseError = true;
						}

						if (parseError || datetimeFormat < 0) {
							Console.WriteLine("Datetime format must be positive or zero.");
							Console.WriteLine("See http://msdn2.microsoft.com/en-us/library/ms187928.aspx");
							Console.WriteLine("for details on which values are allowed.");
							Console.WriteLine();
							return false;
						}
						break;
					case "/DGPATH":
						if (++i >= args.Length)
							return false;

						ddlgenPath = args[i];
						break;
					case "/DGUSER":
						if (++i >= args.Length)
							return false;

						ddlgenUser = args[i];
						break;
					case "/DGPASS":
						if (++i >= args.Length)
							return false;

						ddlgenPass = args[i];
						break;
					case "/DGSERVER":
						if (++i >= args.Length)
							return false;

						ddlgenServer = args[i];
						break;
					case "/dd":
						if (++i >= args.Length)
							return false;

						diagramsOnly = args[i] == "1" ? true : false;
						break;
					case "/e":
						if (++i >= args.Length)
							return false;

						// External object paths always split on '|', whatever /delim was set to.
						string extObjs = args[i];
						externalObjectPaths.AddRange(extObjs.Split('|'));
						break;
					case "/ek":
						if (++i >= args.Length)
							return false;

						// Must be given here and not in the config file, because connection
						// strings read from the file are cleaned with this key.
						encryptionKey = args[i];
						break;
					case "/E":
						if (++i >= args.Length)
							return false;

						editExtendedProps = args[i] == "1" ? true : false;
						break;
					case "/EP":
						if (++i >= args.Length)
							return false;

						editExtendedPropsPage = args[i];
						break;
					case "/h":
						if (++i >= args.Length)
							return false;

						preserveFormattingOnExtendedProps = args[i] == "1" ? true : false;
						break;
					case "/hsn":
						if (++i >= args.Length)
							return false;

						hideServerNames = args[i] == "1" ? true : false;
						break;
					case "/ifs":
						if (++i >= args.Length)
							return false;

						try {
							// An unparsable font size falls back to 10, the field's initial value,
							// and parsing continues.
							iconFontSize = Convert.ToInt32(args[i]);
						} catch {
							iconFontSize = 10;
						}
						break;
					case "/hhc":
						if (++i >= args.Length)
							return false;

						hhcPath = args[i];
						break;
					case "/j":
						if (++i >= args.Length)
							return false;

						try {
							maxLabelLength = Convert.ToInt32(args[i], CultureInfo.CurrentCulture);
						} catch {
							parseError = true;
						}

						// For example, "/j 0" and "/j abc" both print the localized MaxLabelLength
						// error and stop the run.
						if (parseError || maxLabelLength < 1) {
							Console.WriteLine(stringsResourceManager.GetString("error.MaxLabelLength"));
							Console.WriteLine();
							return false;
						}
						break;
					case "/k":
						if (++i >= args.Length)
							return false;

						try {
							itemsPerRow = Convert.ToInt32(args[i], CultureInfo.CurrentCulture);
						} catch {
							parseError = true;
						}

						// For example, "/k 0" and "/k abc" both print the localized ItemsPerRow
						// error and stop the run.
						if (parseError || itemsPerRow < 1) {
							Console.WriteLine(stringsResourceManager.GetString("error.ItemsPerRow"));
							Console.WriteLine();
							return false;
						}
						break;
					case "/ld":
						if (++i >= args.Length)
							return false;

						logDirectory = args[i];
						break;
					case "/n":
						if (++i >= args.Length)
							return false;

						chmName = args[i];
						break;
					case "/o":
						if (++i >= args.Length)
							return false;

						outputDirectory = args[i];
						break;
					case "/O":
						if (++i >= args.Length)
							return false;


						// Oracle connection strings honor /delim. Oracle schemas from /OS are
						// split the same way and forwarded separately.
						oracleConnectionStrings.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/OLEDB":
						if (++i >= args.Length)
							return false;

						oledbConnectionStrings.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/OS":
						if (++i >= args.Length)
							return false;

						oracleSchemas.AddRange(foundDelim ? args[i].Split(delim) : args[i].Split('|'));
						break;
					case "/OX":
						if (++i >= args.Length)
							return false;

						oracleXmlFromSqlPaths.AddRange(args[i].Split('|'));
						break;
					case "/p":
						if (++i >= args.Length)
							return false;

						useMbAsSizeUnit = args[i] == "1" ? true : false;
						break;
					case "/pt":
						if (++i >= args.Length)
							return false;

						preserveTags = args[i] == "1" ? true : false;
						break;
					case "/vml":
						if (++i >= args.Length)
							return false;

						drawVml = args[i] == "1" ? true : false;
						break;
					case "/svg":
						if (++i >= args.Length)
							return false;

						drawSvg = args[i] == "1" ? true : false;
						break;
					case "/q":
						if (++i >= args.Length)
							return false;

						quiet = args[i] == "1" ? true : false;
						break;
					case "/r":
						if (++i >= args.Length)
							return false;

						// Pie charts and short names stay on unless the value is exactly "0".
						drawPieCharts = (args[i] == "0") ? false : true;
						break;
					case "/sn":
						if (++i >= args.Length)
							return false;

						shortNames = (args[i] == "0") ? false : true;
						break;
					case "/spt":
						if (++i >= args.Length)
							return false;

						// An unparsable value silently sets zero instead of failing. Negative
						// numbers are accepted.
						try {
							spacesPerTab = Convert.ToInt32(args[i], CultureInfo.CurrentCulture);
						} catch {
							spacesPerTab = 0;
						}
						break;
					case "/R":
						if (++i >= args.Length)
							return false;

						try {
							// "/R 0" is allowed, while "/R -1" or "/R x" prints the message and
							// stops the run.
							sampleRowsTable = Convert.ToInt32(args[i], CultureInfo.CurrentCulture);
						} catch {
							parseError = true;
						}

						if (parseError || sampleRowsTable < 0) {
							Console.WriteLine("Sample rows value passed in /R switch must be positive or zero.");
							Console.WriteLine();
							return false;
						}
						break;
					case "/RV":
						if (++i >= args.Length)
							return false;

						try {
							sampleRowsView = Convert.ToInt32(args[i], CultureInfo.CurrentCulture);
						} catch {
							parseError = true;
						}

						if (parseError || sampleRowsView < 0) {
							Console.WriteLine("Sample rows value passed in /RV switch must be positive or zero.");
							Console.WriteLine();
							return false;
						}
						break;
					case "/sso":
						if (++i >= args.Length)
							return false;

						sampleSortOrder = args[i];
						break;
					case "/S":
						if (++i >= args.Length)
							return false;

						try {
							maxCharsForSampleRowCell = Convert.ToInt32(args[i], CultureInfo.CurrentCulture);
						} catch {
							parseError = true;
						}

						if (parseError || maxCharsForSampleRowCell < 1) {
							Console.WriteLine("Maximum character length for sample row cell passed in /S switch must be positive.");
							Console.WriteLine();
							return false;
						}
						break;
					case "/t":
						if (++i >= args.Length)
							return false;

						try {
							timeout = Convert.ToInt32(args[i], CultureInfo.CurrentCulture);
						}
						catch {
							parseError = true;
						}

						// For example, "/t 0" or a non-numeric value prints the localized Timeout
						// error and stops the run.
						if (parseError || timeout < 1) {
							Console.WriteLine(stringsResourceManager.GetString("error.Timeout"));
							Console.WriteLine();
							return false;
						}
						break;
					case "/threads":
						if (++i >= args.Length)
							return false;

						try {
							maxThreads = Convert.ToInt32(args[i], CultureInfo.CurrentCulture);
						} catch {
							parseError = true;
						}

						// Only values below 1 are rejected here. The printed text also names an
						// upper limit, which this comparison does not check.
						if (parseError || maxThreads < 1) {
							Console.WriteLine("/threads must be between 1 and 255");
							Console.WriteLine();
							return false;
						}
						break;
					case "/T":
						if (++i >= args.Length)
							return false;

						drawTabular = args[i] == "1" ? true : false;
						break;
					case "/wn":
						if (++i >= args.Length)
							return false;

						try {
							// Unlike the other numeric switches, a conversion failure here prints
							// the exception's own message. No range is checked, so negative hours
							// are kept.
							whatsNewHours = Convert.ToInt32(args[i], CultureInfo.CurrentCulture);
						} catch (Exception x) {
							Console.WriteLine("Error parsing /wn flag.");
							Console.WriteLine(x.Message);
							return false;
						}
						break;
					case "/x":
						if (++i >= args.Length)
							return false;

						parseXmlComments = args[i] == "1" ? true : false;
						break;
					case "/X":
						if (++i >= args.Length)
							return false;

						deleteAuxFiles = args[i] == "1" ? true : false;
						break;
					// document detail flags
					case "/assembly":
						if (++i >= args.Length)
							return false;

						// Detail switches flip one bit of the mask through SetDetail. Most treat
						// any value but "0" as on, while /schemadependency, /endpoint, /job,
						// /message, /permission, /statistic, /symmetrickey, /systemobject,
						// /hiddenobject, /xmlschema and /parseddl need exactly "1".
						SetDetail(DocumentDetail.Assembly, args[i] == "0" ? false : true);
						break;
					case "/asymmetrickey":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.AsymmetricKey, args[i] == "0" ? false : true);
						break;
					case "/certificate":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Certificate, args[i] == "0" ? false : true);
						break;
					case "/column":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.ColumnDetails, args[i] == "0" ? false : true);
						break;
					case "/columnoverview":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.ColumnOverview, args[i] == "0" ? false : true);
						break;
					case "/paramoverview":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.ParameterOverview, args[i] == "0" ? false : true);
						break;
					case "/objectprops":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.ObjectProperties, args[i] == "0" ? false : true);
						break;
					case "/constraint":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Constraint, args[i] == "0" ? false : true);
						break;
					case "/cube":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Cube, args[i] == "0" ? false : true);
						break;
					case "/dbproperty":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.DatabaseProperty, args[i] == "0" ? false : true);
						break;
					case "/datasource":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.DataSource, args[i] == "0" ? false : true);
						break;
					case "/datasourceview":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.DataSourceView, args[i] == "0" ? false : true);
						break;
					case "/ddl":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.DDL, args[i] == "0" ? false : true);
						break;
					case "/default":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Default, args[i] == "0" ? false : true);
						break;
					case "/dependency":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Dependency, args[i] == "0" ? false : true);
						break;
					case "/columndependency":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.ColumnDependency, args[i] == "0" ? false : true);
						break;
					case "/schemadependency":
						if (++i >= args.Length)
							return false;

						// Needs exactly "1" to turn on. Any other value, including a mistyped one,
						// clears the bit.
						SetDetail(DocumentDetail.SchemaDependency, args[i] == "1" ? true : false);
						break;
					case "/createmodify":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.CreatedModified, args[i] == "0" ? false : true);
						break;
					case "/crossdatabase":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.CrossDatabaseDependency, args[i] == "0" ? false : true);
						break;
					case "/crossserver":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.CrossServerDependency, args[i] == "0" ? false : true);
						break;
					case "/dimension":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Dimension, args[i] == "0" ? false : true);
						break;
					case "/domain":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Domain, args[i] == "0" ? false : true);
						break;
					case "/endpoint":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Endpoint, args[i] == "1" ? true : false);
						break;
					case "/extendedproperty":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.ExtendedProperty, args[i] == "0" ? false : true);
						break;
					case "/foreignkey":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.ForeignKey, args[i] == "0" ? false : true);
						break;
					case "/fulltext":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Fulltext, args[i] == "0" ? false : true);
						break;
					case "/function":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Function, args[i] == "0" ? false : true);
						break;
					case "/index":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Index, args[i] == "0" ? false : true);
						break;
					case "/job":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Job, args[i] == "1" ? true : false);
						break;
					case "/login":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Login, args[i] == "0" ? false : true);
						break;
					case "/message":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Message, args[i] == "1" ? true : false);
						break;
					case "/mview":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.MaterializedView, args[i] == "0" ? false : true);
						break;
					case "/mining":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.MiningStructure, args[i] == "0" ? false : true);
						break;
					case "/objectsize":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.ObjectSize, args[i] == "0" ? false : true);
						break;
					case "/package":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Package, args[i] == "0" ? false : true);
						break;
					case "/partition":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Partition, args[i] == "0" ? false : true);
						break;
					case "/permission":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Permission, args[i] == "1" ? true : false);
						break;
					case "/policy":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Policy, args[i] == "0" ? false : true);
						break;
					case "/procedure":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Procedure, args[i] == "0" ? false : true);
						break;
					case "/report":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Report, args[i] == "0" ? false : true);
						break;
					case "/role":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Role, args[i] == "0" ? false : true);
						break;
					case "/rule":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Rule, args[i] == "0" ? false : true);
						break;
					case "/schema":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Schema, args[i] == "0" ? false : true);
						break;
					case "/sequence":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Sequence, args[i] == "0" ? false : true);
						break;
					case "/serverproperty":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.ServerProperty, args[i] == "0" ? false : true);
						break;
					case "/statistic":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Statistic, args[i] == "1" ? true : false);
						break;
					case "/symmetrickey":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.SymmetricKey, args[i] == "1" ? true : false);
						break;
					case "/synonym":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Synonym, args[i] == "0" ? false : true);
						break;
					case "/systemobject":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.SystemObject, args[i] == "1" ? true : false);
						break;
					case "/hiddenobject":
						if (++i >= args.Length)
							return false;

						// Although HiddenObject starts on in the default mask, this switch clears
						// it for any value other than "1".
						SetDetail(DocumentDetail.HiddenObject, args[i] == "1" ? true : false);
						break;
					case "/table":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Table, args[i] == "0" ? false : true);
						break;
					case "/tableusage":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.TableUsage, args[i] == "0" ? false : true);
						break;
					case "/trigger":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Trigger, args[i] == "0" ? false : true);
						break;
					case "/user":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.User, args[i] == "0" ? false : true);
						break;
					case "/usage":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.Usage, args[i] == "0" ? false : true);
						break;
					case "/type":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.UserDefinedType, args[i] == "0" ? false : true);
						break;
					case "/view":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.View, args[i] == "0" ? false : true);
						break;
					case "/xmlschema":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.XmlSchemaCollection, args[i] == "1" ? true : false);
						break;
					case "/parseddl":
						if (++i >= args.Length)
							return false;

						SetDetail(DocumentDetail.ParseDdlForDependency, args[i] == "1" ? true : false);
						break;

					// Unknown switches are skipped without error. Their value, if any, is then
					// tried as a switch on the next pass of the loop.
					default:
						break;
				}
			}

			// Resolves a relative path against the current working directory at parse time. For
			// example, "/o docs" becomes the working directory joined with "docs". This runs only
			// when parsing succeeds.
			outputDirectory = Path.GetFullPath(outputDirectory);

			return true;
		}

		/// <summary>
		/// Sets a bit with OR and clears it with AND-NOT, leaving every other bit unchanged. For
		/// example, SetDetail(DocumentDetail.Table, false) removes only Table, and setting an
		/// already set bit changes nothing.
		/// </summary>
		private void SetDetail(DocumentDetail d, bool val) {
			if (val)
				detail |= d;
			else
				detail &= ~d;
		}

		/// <summary>
		/// Prints a fixed evaluation banner to standard output. MainImpl calls it before and after
		/// generation when the license is not Valid.
		/// </summary>
		private void WriteEvalMessage() {
			Console.WriteLine("**************************************************************************");
			Console.WriteLine("**************************************************************************");
			Console.WriteLine("**************************************************************************");
			Console.WriteLine("***                                                                    ***");
			Console.WriteLine("***                    SYRENOR SQLSPEC EVALUATION                     ***");
			Console.WriteLine("***                                                                    ***");
			Console.WriteLine("*** If you like SqlSpec, please consider upgrading to the pay version. ***");
			Console.WriteLine("***                                                                    ***");
			Console.WriteLine("***          You can upgrade here: http://www.vendor.example           ***");
			Console.WriteLine("***                                                                    ***");
			Console.WriteLine("***                                                                    ***");
			Console.WriteLine("**************************************************************************");
			Console.WriteLine("**************************************************************************");
			Console.WriteLine("**************************************************************************");
		}
		
		/// <summary>
		/// Prints a fixed banner saying that the license key does not cover this build and where to
		/// upgrade it.
		/// </summary>
		private void WriteUpgradeRequiredMessage() {
			Console.WriteLine("**************************************************************************");
			Console.WriteLine("**************************************************************************");
			Console.WriteLine("**************************************************************************");
			Console.WriteLine("***                                                                    ***");
			Console.WriteLine("***      Your license key is not valid for this version of SqlSpec.    ***");
			Console.WriteLine("***                                                                    ***");
			Console.WriteLine("***           This occurs when your key is one or more years           ***");
			Console.WriteLine("***                  older than the SqlSpec build.                     ***");
			Console.WriteLine("***                                                                    ***");
			Console.WriteLine("***             You can upgrade your license key here:                 ***");
			Console.WriteLine("***                                                                    ***");
			Console.WriteLine("***            http://www.vendor.example/util/upgrade.aspx             ***");
			Console.WriteLine("***                                                                    ***");
			Console.WriteLine("**************************************************************************");
			Console.WriteLine("**************************************************************************");
			Console.WriteLine("**************************************************************************");
		}
	}
}
