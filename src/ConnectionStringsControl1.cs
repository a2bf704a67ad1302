/*
 * A WinForms panel that collects connection strings (and Report Server URLs) for seven platforms,
 * each in its own text box beside a small box that sets the delimiter for that platform. The
 * browse buttons open dialogs whose results are appended to the matching box, using the delimiter
 * the box holds at that moment. The string properties return the trimmed box text, and the
 * delimiter properties return one character. Two flags, amoInstalled and mysqlInstalled, must be
 * set before Initialize runs, because Initialize reads them to disable or relabel the Analysis
 * Server and MySQL inputs. Errors from the browse dialogs are reported through the IShowProgress
 * that the constructors receive.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Text;
using System.Windows.Forms;

namespace Syrenor.SqlSpec {
	internal class ConnectionStringsControl1 : System.Windows.Forms.UserControl {
		
        /// <summary>
        /// The same wizard object is also stored in progress. It is handed to the Oracle, MySQL and
        /// PostgreSQL browser dialogs.
        /// </summary>
        private PanelWizard wizard;
        /// <summary>
        /// Only the full constructor sets this, by probing AnalysisServerDoc.IsAmoInstalled. When
        /// it is false, Initialize disables the Analysis Server box and its browse button and shows
        /// the install tooltip instead.
        /// </summary>
        private bool amoInstalled = false;
		private bool smoInstalled = false;
        /// <summary>
        /// Gates both the MySQL text box, which Initialize makes read-only, and the
        /// MySqlConnectionStrings property, which reads and writes empty text while this is false.
        /// </summary>
        private bool mysqlInstalled = false;
		private bool isEval = true;
		private string version;
		/// <summary>
		/// Used only by ShowProgress, so every browse failure ends up here.
		/// </summary>
		private IShowProgress progress;
        /// <summary>
        /// Not bound to any control. It is filled only by the Oracle browse dialog or the
        /// OracleSchemas setter, and the dialog joins entries with the Oracle delimiter.
        /// </summary>
        private string oracleSchemas = string.Empty;

		/// <summary>
		/// This constructor leaves amoInstalled and mysqlInstalled at false. Initialize therefore
		/// disables the Analysis Server inputs and makes the MySQL box read-only. Initialize does
		/// not read wizard, so assigning it afterwards is harmless.
		/// </summary>
		public ConnectionStringsControl1(PanelWizard wizard) {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            Initialize();
            this.wizard = wizard;
            this.progress = wizard;
		}

        public ConnectionStringsControl1(bool isEval, bool smoInstalled, 
            bool mysqlInstalled, string version, PanelWizard wizard) {
            this.isEval = isEval;
		    this.version = version;
			this.progress = wizard;
            this.wizard = wizard;
			this.smoInstalled = smoInstalled;
            this.mysqlInstalled = mysqlInstalled;
            // Any exception from the probe is swallowed and treated as "not installed". A failed
            // check disables the Analysis Server inputs instead of aborting construction of the
            // panel.
            try {
                this.amoInstalled = AnalysisServerDoc.IsAmoInstalled();
            } catch {
                this.amoInstalled = false;
            }
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		    
            // Must follow InitializeComponent, because Initialize touches the controls it creates.
            // It must also follow the flag assignments above, because it reads amoInstalled and
            // mysqlInstalled.
            Initialize();
		}

        /// <summary>
        /// All seven delimiter properties share one rule. The getter trims the box and takes its
        /// first character. A blank or whitespace-only box falls back to '|'. For example, " ;, "
        /// yields ';'. Changing a delimiter does not rewrite separators already in the text,
        /// because the browse handlers read it only while appending.
        /// </summary>
        public char ReportServerDelimiter {
            get { 
                if(!String.IsNullOrEmpty(ssrsDelimiter.Text.Trim()))
                    return ssrsDelimiter.Text.Trim()[0]; 
                else return '|';
            }
            set { ssrsDelimiter.Text = value.ToString(); }
        }

        public char SqlServerDelimiter {
            get { 
                if(!String.IsNullOrEmpty(sqlDelimiter.Text.Trim()))
                    return sqlDelimiter.Text.Trim()[0]; 
                else return '|';
            }
            set { sqlDelimiter.Text = value.ToString(); }
        }

        public char AnalysisServerDelimiter {
            get { 
                if(!String.IsNullOrEmpty(asDelimiter.Text.Trim()))
                    return asDelimiter.Text.Trim()[0]; 
                else return '|';
            }
            set { asDelimiter.Text = value.ToString(); }
        }

        public char AccessDelimiter {
            get { 
                if(!String.IsNullOrEmpty(accessDelimiter.Text.Trim()))
                    return accessDelimiter.Text.Trim()[0]; 
                else return '|';
            }
            set { accessDelimiter.Text = value.ToString(); }
        }

        public char MySQLDelimiter {
            get { 
                if(!String.IsNullOrEmpty(mysqlDelimiter.Text.Trim()))
                    return mysqlDelimiter.Text.Trim()[0]; 
                else return '|';
            }
            set { mysqlDelimiter.Text = value.ToString(); }
        }

        public char PostgreSQLDelimiter {
            get { 
                if(!String.IsNullOrEmpty(postgresqlDelimiter.Text.Trim()))
                    return postgresqlDelimiter.Text.Trim()[0]; 
                else return '|';
            }
            set { postgresqlDelimiter.Text = value.ToString(); }
        }

        public char OracleDelimiter {
            get { 
                if(!String.IsNullOrEmpty(oracleDelimiter.Text.Trim()))
                    return oracleDelimiter.Text.Trim()[0]; 
                else return '|';
            }
            set { oracleDelimiter.Text = value.ToString(); }
        }


        /// <summary>
        /// The string getters strip leading and trailing whitespace from the box. The setters store
        /// the value unchanged.
        /// </summary>
        public string ReportServerUrls {
            get { return reportServerURLs.Text.Trim(); }
            set { reportServerURLs.Text = value; }
        }

        public string SqlServerConnectionStrings {
            get { return sqlConnectionStrings.Text.Trim(); }
            set { sqlConnectionStrings.Text = value; }
        }

        public string AsConnectionStrings {
            get { return asConnectionStrings.Text.Trim(); }
            set { asConnectionStrings.Text = value; }
        }

        public string AccessConnectionStrings {
            get { return accessConnectionStrings.Text.Trim(); }
            set { accessConnectionStrings.Text = value; }
        }

        public string MySqlConnectionStrings {
			// While MySQL is not installed, the getter returns empty whatever the box shows, and
			// the setter clears the box instead of storing the value.
			get { return mysqlInstalled ? mysqlConnectionStrings.Text.Trim() : ""; }
            set { mysqlConnectionStrings.Text = mysqlInstalled ? value : string.Empty; }
        }

        public string OracleConnectionStrings {
            get { return oracleConnectionStrings.Text.Trim(); }
            set { oracleConnectionStrings.Text = value; }
        }

        public string OracleSchemas {
            get { return oracleSchemas; }
            set { oracleSchemas = value; }
        }

        public string PostgresqlConnectionStrings {
            get { return postgresqlConnectionStrings.Text.Trim(); }
            set { postgresqlConnectionStrings.Text = value; }
        }

        /// <summary>
        /// Applies the installation flags to the controls, then builds the tooltips. The Analysis
        /// Server and MySQL label tooltips choose between usage text and install instructions from
        /// the same flags.
        /// </summary>
        private void Initialize() {
            if(!this.amoInstalled) {
                asConnectionStrings.Enabled = false;
                browseAs.Enabled = false;
            }
            // The box stays visible but read-only, and its label text is replaced with an install
            // instruction.
            if(!this.mysqlInstalled) {
                mysqlConnectionStrings.ReadOnly = true;
                labelMysql.Text = "You must first install MySql.Data.dll in the same folder as SqlSpec.exe to document MySQL databases.";
            }
            // The container created here owns every tooltip made below. Dispose releases it, so
            // tooltips must be created through it to be cleaned up.
            components = new System.ComponentModel.Container();
            Util.CreateToolTip(components, labelSqlServer, 
                "Type as many connection strings to SQL Server 2000/2005/2008 databases as you like in this box.  \r\n"
                + "Separate each with your favorite delimiter.  The spec for all databases here " +
                "will be created in a single CHM.");
            Util.CreateToolTip(components, browseAs, 
                "Here you can browse for Analysis Server databases on your network.");
            Util.CreateToolTip(components, browseSql, 
                "Here you can browse for SQL Server databases on your network.");
            Util.CreateToolTip(components, browseAccess, 
                "Here you can browse for MS Access databases on your filesystem.");
            Util.CreateToolTip(components, this.labelAccess, 
                "Type as many connection strings to MS Access databases as you like in this box.  \r\n"
                + "Separate each with your favorite delimiter.  The spec for all databases here " +
                "will be created in a single CHM.");
            Util.CreateToolTip(components, this.labelOracle, 
                "Type as many connection strings to Oracle databases as you like in this box.  \r\n"
                + "Separate each with your favorite delimiter.  The spec for all databases here " +
                "will be created in a single CHM.");
            Util.CreateToolTip(components, this.labelReportServer, 
                "Type URLs to Reporting Services 2005/2008 servers in this box,\r\n" + 
                "for example http://MYSERVER/reportserver.  Separate each with your favorite delimiter.");
            Util.CreateToolTip(components, this.labelPostgresql, 
                "Type as many connection strings to PostgreSQL databases as you like in this box.  \r\n"
                + "Separate each with your favorite delimiter.  The spec for all databases here " +
                "will be created in a single CHM.");
			Util.CreateToolTip(components, this.labelAnalysisServices,
				amoInstalled ? 
					"Type as many connection strings to Analysis Server 2005 databases as you like in this box.  \r\n"
						+ "Separate each with your favorite delimiter.  The spec for all databases here " +
						"will be created in a single CHM."
				: 
					"Before you can create documentation for Analysis Server 2005 databases, you need to install SMO/AMO.\r\n" 
						+ "See the help file for where you can download it.");
            Util.CreateToolTip(components, this.labelMysql,
                mysqlInstalled ?
                    "Type as many connection strings to MySQL 5.0 (or above) databases as you like in this box.  \r\n"
						+ "Separate each with your favorite delimiter.  The spec for all databases here " +
						"will be created in a single CHM."
                :
                    "Before you can create documentation for MySQL databases, you need to install Connector/.NET for MySQL.\r\n"
                    + "MySql.Data.dll must be in the same directory as SqlSpec.exe\r\n"
                    + "Download it here: http://dev.mysql.com/downloads/connector/net\r\n"
                    + "See the help file for more information.");
        }

        /// <summary>
        /// Forwards to the IShowProgress given at construction. The browse handlers pass exception
        /// text with bold set to true.
        /// </summary>
        private void ShowProgress(string message, bool bold) {
            progress.ShowProgress(message, bold);
        }

		/// <summary>
		/// Opens the SQL Server browser and, on OK, appends each returned string. The delimiter is
		/// inserted only when the box already holds non-blank text, and this is rechecked on each
		/// pass. So box "A" plus B and C with '|' gives "A|B|C", while an empty box gives "B|C". An
		/// exception leaves any text appended before it and is reported through ShowProgress.
		/// </summary>
		private void browseSql_Click(object sender, System.EventArgs e) {
			try {
                using (ConnectionBrowser c = new ConnectionBrowser(Syrenor.Visible.Platform.SqlServer)) {
                    if (c.ShowDialog() == DialogResult.OK) {
                        foreach (string s in c.ConnectionStrings) {
							if (sqlConnectionStrings.Text.Trim().Length > 0) 
								sqlConnectionStrings.Text += SqlServerDelimiter;
							sqlConnectionStrings.Text += s;
						}
					}
				}
			} catch (Exception ex) {
                ShowProgress(Util.GetExceptionMessage(ex), /* bold */ true);
			}
		}

		/// <summary>
		/// Same append pattern, using the Analysis Server delimiter. This handler is unreachable by
		/// click while amoInstalled is false, because Initialize disables the button.
		/// </summary>
		private void browseAs_Click(object sender, System.EventArgs e) {
			try {
                using (ConnectionBrowser c = new ConnectionBrowser(Syrenor.Visible.Platform.AnalysisServer)) {
					if (c.ShowDialog() == DialogResult.OK) {
						foreach (string s in c.ConnectionStrings) {
							if (asConnectionStrings.Text.Trim().Length > 0) 
								asConnectionStrings.Text += AnalysisServerDelimiter;
							asConnectionStrings.Text += s;
						}
					}
				}
			} catch (Exception ex) {
                ShowProgress(Util.GetExceptionMessage(ex), /* bold */ true);
			}
		}

		/// <summary>
		/// Turns each file picked in a multi-select dialog into an OLE DB string with the file path
		/// as Data Source. The strings are joined with the Access delimiter in a StringBuilder, and
		/// the result is appended once, preceded by the delimiter if the box is non-blank. Picking
		/// a.mdb and b.accdb into an empty box gives "Provider=Microsoft.ACE.OLEDB.12.0;Data
		/// Source=a.mdb|Provider=Microsoft.ACE.OLEDB.12.0;Data Source=b.accdb".
		/// </summary>
		private void browseAccess_Click(object sender, System.EventArgs e) {
            try {
                using (OpenFileDialog ofd = new OpenFileDialog()) {
                    ofd.InitialDirectory = @"c:\";
                    ofd.Filter = "access files (*.mdb;*.accdb)|*.mdb;*.accdb|All files (*.*)|*.*";
                    ofd.CheckFileExists = true;
                    ofd.Multiselect = true;
                    if (ofd.ShowDialog(this) == DialogResult.OK) {
                        if ((ofd.FileNames != null) && (ofd.FileNames.Length > 0)) {
                            StringBuilder cb = new StringBuilder();
                            for (int i = 0; i < ofd.FileNames.Length; i++) {
                                if (i > 0) cb.Append(this.AccessDelimiter);
                                // Path.GetExtension includes the leading dot, and ToLower folds
                                // the case, so "X.ACCDB" gives ".accdb".
                                string ext = Path.GetExtension(ofd.FileNames[i]).ToLower();
                                if ((ext == "accdb") || (ext == ".accdb")) {
                                    cb.AppendFormat(@"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0}", ofd.FileNames[i]);
                                } else {
                                    cb.AppendFormat(@"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0}", ofd.FileNames[i]);
                                }
                            }
                            // Checked after the loop, so the existing text gets exactly one
                            // separator before the whole new batch.
                            if (accessConnectionStrings.Text.Trim().Length > 0)
                                accessConnectionStrings.Text += this.AccessDelimiter;
                            accessConnectionStrings.Text += cb.ToString();
                        }
                    }
                }
            } catch (Exception ex) {
                ShowProgress(Util.GetExceptionMessage(ex), /* bold */ true);
            }
		}

        /// <summary>
        /// Besides the connection strings, the Oracle browser returns schemas. They go into the
        /// off-screen oracleSchemas field with the same delimiter and the same non-blank rule, so
        /// OracleSchemas grows alongside the box.
        /// </summary>
        private void browseOracle_Click(object sender, System.EventArgs e) {
            try {
                using (ConnectionBrowserBase c = new ConnectionBrowserOracle(wizard)) {
                    if (c.ShowDialog() == DialogResult.OK) {
                        foreach (string s in c.ConnectionStrings) {
                            if (oracleConnectionStrings.Text.Trim().Length > 0) 
                                oracleConnectionStrings.Text += OracleDelimiter;
                            oracleConnectionStrings.Text += s;
                        }
                        foreach (string schema in c.Schemas) {
                            if (oracleSchemas.Trim().Length > 0)
                                oracleSchemas += OracleDelimiter;
                            oracleSchemas += schema;
                        }
                    }
                }
            } catch (Exception ex) {
                ShowProgress(Util.GetExceptionMessage(ex), /* bold */ true);
            }
        }

        /// <summary>
        /// Text appended here lands in the box even while it is read-only. MySqlConnectionStrings
        /// still returns empty unless MySQL was reported installed.
        /// </summary>
        private void browseMySQL_Click(object sender, System.EventArgs e) {
            try {
                using (ConnectionBrowserBase c = new ConnectionBrowserMySQL(wizard)) {
                    if (c.ShowDialog() == DialogResult.OK) {
                        foreach (string s in c.ConnectionStrings) {
                            if (mysqlConnectionStrings.Text.Trim().Length > 0)
                                mysqlConnectionStrings.Text += MySQLDelimiter;
                            mysqlConnectionStrings.Text += s;
                        }
                    }
                }
            } catch (Exception ex) {
                ShowProgress(Util.GetExceptionMessage(ex), /* bold */ true);
            }
        }

        /// <summary>
        /// Same append pattern, using the PostgreSQL delimiter and the wizard-backed PostgreSQL
        /// browser.
        /// </summary>
        private void browsePostgreSQL_Click(object sender, System.EventArgs e) {
            try {
                using (ConnectionBrowserBase c = new ConnectionBrowserPostgreSQL(wizard)) {
                    if (c.ShowDialog() == DialogResult.OK) {
                        foreach (string s in c.ConnectionStrings) {
                            if (postgresqlConnectionStrings.Text.Trim().Length > 0)
                                postgresqlConnectionStrings.Text += PostgreSQLDelimiter;
                            postgresqlConnectionStrings.Text += s;
                        }
                    }
                }
            } catch (Exception ex) {
                ShowProgress(Util.GetExceptionMessage(ex), /* bold */ true);
            }
        }

		#region Windows Form Designer generated code
        private System.Windows.Forms.Label labelSqlServer;
        private System.Windows.Forms.Label labelAnalysisServices;        
        
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// The components container is null unless Initialize ran. When present, it holds the
			// tooltips, which are released here before the base control disposes its children.
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
        // Required designer variable.
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox sqlConnectionStrings;        
        private System.Windows.Forms.TextBox asConnectionStrings;
        private System.Windows.Forms.Button browseAs;
        private System.Windows.Forms.Button browseSql;
        private System.Windows.Forms.Button browseAccess;
        private System.Windows.Forms.TextBox accessConnectionStrings;
        private System.Windows.Forms.Label labelAccess;
        private System.Windows.Forms.TextBox mysqlConnectionStrings;
        private System.Windows.Forms.Label labelMysql;
        private System.Windows.Forms.TextBox postgresqlConnectionStrings;
        private System.Windows.Forms.Label labelPostgresql;
        private System.Windows.Forms.GroupBox groupBoxAccess;
        private System.Windows.Forms.GroupBox groupBoxAnalysisServer;
        private System.Windows.Forms.GroupBox groupBoxMySQL;
        private System.Windows.Forms.GroupBox groupBoxPostgreSQL;
        private TextBox oracleConnectionStrings;
        private Label labelOracle;
        private GroupBox groupBoxOracle;
        private GroupBox groupBoxSqlServer;
        private GroupBox groupBoxReportServer;
        private Label labelReportServer;
        private TextBox reportServerURLs;
        private Button browseOracle;
        private Button browseMySQL;
        private Button browsePostgreSQL;
        /// <summary>
        /// Each platform's delimiter box starts with "|" from the designer and is read only through
        /// its matching delimiter property, never directly by the handlers.
        /// </summary>
        private Label sqlDelimiterLabel;
        private TextBox sqlDelimiter;
        private Label accessDelimiterLabel;
        private TextBox accessDelimiter;
        private Label asDelimiterLabel;
        private TextBox asDelimiter;
        private Label mysqlDelimiterLabel;
        private TextBox mysqlDelimiter;
        private Label postgresqlDelimiterLabel;
        private TextBox postgresqlDelimiter;
        private Label oracleDelimiterLabel;
        private TextBox oracleDelimiter;
        private Label ssrsDelimiterLabel;
        private TextBox ssrsDelimiter;

        /// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.labelSqlServer = new System.Windows.Forms.Label();
            this.labelAnalysisServices = new System.Windows.Forms.Label();
            this.sqlConnectionStrings = new System.Windows.Forms.TextBox();
            this.asConnectionStrings = new System.Windows.Forms.TextBox();
            this.browseAs = new System.Windows.Forms.Button();
            this.browseSql = new System.Windows.Forms.Button();
            this.browseAccess = new System.Windows.Forms.Button();
            this.accessConnectionStrings = new System.Windows.Forms.TextBox();
            this.labelAccess = new System.Windows.Forms.Label();
            this.mysqlConnectionStrings = new System.Windows.Forms.TextBox();
            this.labelMysql = new System.Windows.Forms.Label();
            this.postgresqlConnectionStrings = new System.Windows.Forms.TextBox();
            this.labelPostgresql = new System.Windows.Forms.Label();
            this.groupBoxAccess = new System.Windows.Forms.GroupBox();
            this.accessDelimiterLabel = new System.Windows.Forms.Label();
            this.accessDelimiter = new System.Windows.Forms.TextBox();
            this.groupBoxAnalysisServer = new System.Windows.Forms.GroupBox();
            this.asDelimiterLabel = new System.Windows.Forms.Label();
            this.asDelimiter = new System.Windows.Forms.TextBox();
            this.groupBoxMySQL = new System.Windows.Forms.GroupBox();
            this.mysqlDelimiterLabel = new System.Windows.Forms.Label();
            this.mysqlDelimiter = new System.Windows.Forms.TextBox();
            this.browseMySQL = new System.Windows.Forms.Button();
            this.groupBoxPostgreSQL = new System.Windows.Forms.GroupBox();
            this.postgresqlDelimiterLabel = new System.Windows.Forms.Label();
            this.postgresqlDelimiter = new System.Windows.Forms.TextBox();
            this.browsePostgreSQL = new System.Windows.Forms.Button();
            this.oracleConnectionStrings = new System.Windows.Forms.TextBox();
            this.labelOracle = new System.Windows.Forms.Label();
            this.groupBoxOracle = new System.Windows.Forms.GroupBox();
            this.oracleDelimiterLabel = new System.Windows.Forms.Label();
            this.oracleDelimiter = new System.Windows.Forms.TextBox();
            this.browseOracle = new System.Windows.Forms.Button();
            this.groupBoxSqlServer = new System.Windows.Forms.GroupBox();
            this.sqlDelimiterLabel = new System.Windows.Forms.Label();
            this.sqlDelimiter = new System.Windows.Forms.TextBox();
            this.groupBoxReportServer = new System.Windows.Forms.GroupBox();
            this.ssrsDelimiterLabel = new System.Windows.Forms.Label();
            this.ssrsDelimiter = new System.Windows.Forms.TextBox();
            this.labelReportServer = new System.Windows.Forms.Label();
            this.reportServerURLs = new System.Windows.Forms.TextBox();
            this.groupBoxAccess.SuspendLayout();
            this.groupBoxAnalysisServer.SuspendLayout();
            this.groupBoxMySQL.SuspendLayout();
            this.groupBoxPostgreSQL.SuspendLayout();
            this.groupBoxOracle.SuspendLayout();
            this.groupBoxSqlServer.SuspendLayout();
            this.groupBoxReportServer.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelSqlServer
            // 
            this.labelSqlServer.AutoSize = true;
            this.labelSqlServer.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSqlServer.Location = new System.Drawing.Point(12, 20);
            this.labelSqlServer.Name = "labelSqlServer";
            this.labelSqlServer.Size = new System.Drawing.Size(471, 16);
            this.labelSqlServer.TabIndex = 0;
            this.labelSqlServer.Text = "SqlClient connection strings to SQL Server 2000/2005/2008 databases, separated by" +
                " delimiters:";
            // 
            // labelAnalysisServices
            // 
            this.labelAnalysisServices.AutoSize = true;
            this.labelAnalysisServices.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelAnalysisServices.Location = new System.Drawing.Point(8, 20);
            this.labelAnalysisServices.Name = "labelAnalysisServices";
            this.labelAnalysisServices.Size = new System.Drawing.Size(417, 16);
            this.labelAnalysisServices.TabIndex = 0;
            this.labelAnalysisServices.Text = "Connection strings to Analysis Server 2005/2008 databases, separated by delimite" +
                "rs:";
            // 
            // sqlConnectionStrings
            // 
            this.sqlConnectionStrings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sqlConnectionStrings.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sqlConnectionStrings.Location = new System.Drawing.Point(8, 40);
            this.sqlConnectionStrings.Name = "sqlConnectionStrings";
            this.sqlConnectionStrings.Size = new System.Drawing.Size(692, 20);
            this.sqlConnectionStrings.TabIndex = 1;
            // 
            // asConnectionStrings
            // 
            this.asConnectionStrings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.asConnectionStrings.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.asConnectionStrings.Location = new System.Drawing.Point(8, 40);
            this.asConnectionStrings.Name = "asConnectionStrings";
            this.asConnectionStrings.Size = new System.Drawing.Size(693, 20);
            this.asConnectionStrings.TabIndex = 1;
            // 
            // browseAs
            // 
            this.browseAs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseAs.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.browseAs.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseAs.Location = new System.Drawing.Point(705, 40);
            this.browseAs.Name = "browseAs";
            this.browseAs.Size = new System.Drawing.Size(32, 20);
            this.browseAs.TabIndex = 2;
            this.browseAs.Text = "...";
            this.browseAs.UseVisualStyleBackColor = true;
            this.browseAs.Click += new System.EventHandler(this.browseAs_Click);
            // 
            // browseSql
            // 
            this.browseSql.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseSql.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.browseSql.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseSql.Location = new System.Drawing.Point(704, 40);
            this.browseSql.Name = "browseSql";
            this.browseSql.Size = new System.Drawing.Size(32, 20);
            this.browseSql.TabIndex = 2;
            this.browseSql.Text = "...";
            this.browseSql.UseVisualStyleBackColor = true;
            this.browseSql.Click += new System.EventHandler(this.browseSql_Click);
            // 
            // browseAccess
            // 
            this.browseAccess.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseAccess.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.browseAccess.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseAccess.Location = new System.Drawing.Point(705, 40);
            this.browseAccess.Name = "browseAccess";
            this.browseAccess.Size = new System.Drawing.Size(32, 20);
            this.browseAccess.TabIndex = 2;
            this.browseAccess.Text = "...";
            this.browseAccess.UseVisualStyleBackColor = true;
            this.browseAccess.Click += new System.EventHandler(this.browseAccess_Click);
            // 
            // accessConnectionStrings
            // 
            this.accessConnectionStrings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.accessConnectionStrings.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.accessConnectionStrings.Location = new System.Drawing.Point(8, 40);
            this.accessConnectionStrings.Name = "accessConnectionStrings";
            this.accessConnectionStrings.Size = new System.Drawing.Size(693, 20);
            this.accessConnectionStrings.TabIndex = 1;
            // 
            // labelAccess
            // 
            this.labelAccess.AutoSize = true;
            this.labelAccess.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelAccess.Location = new System.Drawing.Point(4, 20);
            this.labelAccess.Name = "labelAccess";
            this.labelAccess.Size = new System.Drawing.Size(516, 16);
            this.labelAccess.TabIndex = 0;
            this.labelAccess.Text = "OLEDB connection strings to Access 97/2000/XP/2003/2007/2010 databases, separated" +
                " by delimiters:";
            // 
            // mysqlConnectionStrings
            // 
            this.mysqlConnectionStrings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mysqlConnectionStrings.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mysqlConnectionStrings.Location = new System.Drawing.Point(8, 40);
            this.mysqlConnectionStrings.Name = "mysqlConnectionStrings";
            this.mysqlConnectionStrings.Size = new System.Drawing.Size(692, 20);
            this.mysqlConnectionStrings.TabIndex = 1;
            // 
            // labelMysql
            // 
            this.labelMysql.AutoSize = true;
            this.labelMysql.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelMysql.Location = new System.Drawing.Point(8, 20);
            this.labelMysql.Name = "labelMysql";
            this.labelMysql.Size = new System.Drawing.Size(427, 16);
            this.labelMysql.TabIndex = 0;
            this.labelMysql.Text = "Connector/.NET connection strings to MySQL 5.0+ databases, separated by delimiter" +
                "s:";
            // 
            // postgresqlConnectionStrings
            // 
            this.postgresqlConnectionStrings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.postgresqlConnectionStrings.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.postgresqlConnectionStrings.Location = new System.Drawing.Point(8, 40);
            this.postgresqlConnectionStrings.Name = "postgresqlConnectionStrings";
            this.postgresqlConnectionStrings.Size = new System.Drawing.Size(692, 20);
            this.postgresqlConnectionStrings.TabIndex = 1;
            // 
            // labelPostgresql
            // 
            this.labelPostgresql.AutoSize = true;
            this.labelPostgresql.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPostgresql.Location = new System.Drawing.Point(8, 24);
            this.labelPostgresql.Name = "labelPostgresql";
            this.labelPostgresql.Size = new System.Drawing.Size(373, 16);
            this.labelPostgresql.TabIndex = 0;
            this.labelPostgresql.Text = "ODBC connection strings to PostgreSQL databases, separated by delimiters:";
            // 
            // groupBoxAccess
            // 
            this.groupBoxAccess.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxAccess.Controls.Add(this.accessDelimiterLabel);
            this.groupBoxAccess.Controls.Add(this.accessDelimiter);
            this.groupBoxAccess.Controls.Add(this.labelAccess);
            this.groupBoxAccess.Controls.Add(this.accessConnectionStrings);
            this.groupBoxAccess.Controls.Add(this.browseAccess);
            this.groupBoxAccess.Font = new System.Drawing.Font("Trebuchet MS", 8.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxAccess.ForeColor = System.Drawing.Color.Black;
            this.groupBoxAccess.Location = new System.Drawing.Point(4, 197);
            this.groupBoxAccess.Name = "groupBoxAccess";
            this.groupBoxAccess.Size = new System.Drawing.Size(741, 64);
            this.groupBoxAccess.TabIndex = 2;
            this.groupBoxAccess.TabStop = false;
            this.groupBoxAccess.Text = "Microsoft Access";
            // 
            // accessDelimiterLabel
            // 
            this.accessDelimiterLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.accessDelimiterLabel.AutoSize = true;
            this.accessDelimiterLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.accessDelimiterLabel.Location = new System.Drawing.Point(644, 20);
            this.accessDelimiterLabel.Name = "accessDelimiterLabel";
            this.accessDelimiterLabel.Size = new System.Drawing.Size(56, 16);
            this.accessDelimiterLabel.TabIndex = 9;
            this.accessDelimiterLabel.Text = "delimiter:";
            // 
            // accessDelimiter
            // 
            this.accessDelimiter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.accessDelimiter.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.accessDelimiter.Location = new System.Drawing.Point(702, 17);
            this.accessDelimiter.Name = "accessDelimiter";
            this.accessDelimiter.Size = new System.Drawing.Size(35, 20);
            this.accessDelimiter.TabIndex = 8;
            this.accessDelimiter.Text = "|";
            // 
            // groupBoxAnalysisServer
            // 
            this.groupBoxAnalysisServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxAnalysisServer.Controls.Add(this.asDelimiterLabel);
            this.groupBoxAnalysisServer.Controls.Add(this.asDelimiter);
            this.groupBoxAnalysisServer.Controls.Add(this.labelAnalysisServices);
            this.groupBoxAnalysisServer.Controls.Add(this.asConnectionStrings);
            this.groupBoxAnalysisServer.Controls.Add(this.browseAs);
            this.groupBoxAnalysisServer.Font = new System.Drawing.Font("Trebuchet MS", 8.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxAnalysisServer.ForeColor = System.Drawing.Color.Black;
            this.groupBoxAnalysisServer.Location = new System.Drawing.Point(4, 68);
            this.groupBoxAnalysisServer.Name = "groupBoxAnalysisServer";
            this.groupBoxAnalysisServer.Size = new System.Drawing.Size(741, 64);
            this.groupBoxAnalysisServer.TabIndex = 1;
            this.groupBoxAnalysisServer.TabStop = false;
            this.groupBoxAnalysisServer.Text = "Microsoft Analysis Server";
            // 
            // asDelimiterLabel
            // 
            this.asDelimiterLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.asDelimiterLabel.AutoSize = true;
            this.asDelimiterLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.asDelimiterLabel.Location = new System.Drawing.Point(644, 19);
            this.asDelimiterLabel.Name = "asDelimiterLabel";
            this.asDelimiterLabel.Size = new System.Drawing.Size(56, 16);
            this.asDelimiterLabel.TabIndex = 9;
            this.asDelimiterLabel.Text = "delimiter:";
            // 
            // asDelimiter
            // 
            this.asDelimiter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.asDelimiter.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.asDelimiter.Location = new System.Drawing.Point(702, 16);
            this.asDelimiter.Name = "asDelimiter";
            this.asDelimiter.Size = new System.Drawing.Size(35, 20);
            this.asDelimiter.TabIndex = 8;
            this.asDelimiter.Text = "|";
            // 
            // groupBoxMySQL
            // 
            this.groupBoxMySQL.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxMySQL.Controls.Add(this.mysqlDelimiterLabel);
            this.groupBoxMySQL.Controls.Add(this.mysqlDelimiter);
            this.groupBoxMySQL.Controls.Add(this.browseMySQL);
            this.groupBoxMySQL.Controls.Add(this.labelMysql);
            this.groupBoxMySQL.Controls.Add(this.mysqlConnectionStrings);
            this.groupBoxMySQL.Font = new System.Drawing.Font("Trebuchet MS", 8.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxMySQL.ForeColor = System.Drawing.Color.Black;
            this.groupBoxMySQL.Location = new System.Drawing.Point(4, 325);
            this.groupBoxMySQL.Name = "groupBoxMySQL";
            this.groupBoxMySQL.Size = new System.Drawing.Size(741, 64);
            this.groupBoxMySQL.TabIndex = 4;
            this.groupBoxMySQL.TabStop = false;
            this.groupBoxMySQL.Text = "MySQL";
            // 
            // mysqlDelimiterLabel
            // 
            this.mysqlDelimiterLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mysqlDelimiterLabel.AutoSize = true;
            this.mysqlDelimiterLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mysqlDelimiterLabel.Location = new System.Drawing.Point(644, 20);
            this.mysqlDelimiterLabel.Name = "mysqlDelimiterLabel";
            this.mysqlDelimiterLabel.Size = new System.Drawing.Size(56, 16);
            this.mysqlDelimiterLabel.TabIndex = 9;
            this.mysqlDelimiterLabel.Text = "delimiter:";
            // 
            // mysqlDelimiter
            // 
            this.mysqlDelimiter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mysqlDelimiter.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mysqlDelimiter.Location = new System.Drawing.Point(702, 17);
            this.mysqlDelimiter.Name = "mysqlDelimiter";
            this.mysqlDelimiter.Size = new System.Drawing.Size(35, 20);
            this.mysqlDelimiter.TabIndex = 8;
            this.mysqlDelimiter.Text = "|";
            // 
            // browseMySQL
            // 
            this.browseMySQL.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseMySQL.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.browseMySQL.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseMySQL.Location = new System.Drawing.Point(704, 40);
            this.browseMySQL.Name = "browseMySQL";
            this.browseMySQL.Size = new System.Drawing.Size(32, 20);
            this.browseMySQL.TabIndex = 4;
            this.browseMySQL.Text = "...";
            this.browseMySQL.UseVisualStyleBackColor = true;
            this.browseMySQL.Click += new System.EventHandler(this.browseMySQL_Click);
            // 
            // groupBoxPostgreSQL
            // 
            this.groupBoxPostgreSQL.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxPostgreSQL.Controls.Add(this.postgresqlDelimiterLabel);
            this.groupBoxPostgreSQL.Controls.Add(this.postgresqlDelimiter);
            this.groupBoxPostgreSQL.Controls.Add(this.browsePostgreSQL);
            this.groupBoxPostgreSQL.Controls.Add(this.labelPostgresql);
            this.groupBoxPostgreSQL.Controls.Add(this.postgresqlConnectionStrings);
            this.groupBoxPostgreSQL.Font = new System.Drawing.Font("Trebuchet MS", 8.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxPostgreSQL.ForeColor = System.Drawing.Color.Black;
            this.groupBoxPostgreSQL.Location = new System.Drawing.Point(4, 390);
            this.groupBoxPostgreSQL.Name = "groupBoxPostgreSQL";
            this.groupBoxPostgreSQL.Size = new System.Drawing.Size(741, 64);
            this.groupBoxPostgreSQL.TabIndex = 5;
            this.groupBoxPostgreSQL.TabStop = false;
            this.groupBoxPostgreSQL.Text = "PostgreSQL";
            // 
            // postgresqlDelimiterLabel
            // 
            this.postgresqlDelimiterLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.postgresqlDelimiterLabel.AutoSize = true;
            this.postgresqlDelimiterLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.postgresqlDelimiterLabel.Location = new System.Drawing.Point(644, 20);
            this.postgresqlDelimiterLabel.Name = "postgresqlDelimiterLabel";
            this.postgresqlDelimiterLabel.Size = new System.Drawing.Size(56, 16);
            this.postgresqlDelimiterLabel.TabIndex = 9;
            this.postgresqlDelimiterLabel.Text = "delimiter:";
            // 
            // postgresqlDelimiter
            // 
            this.postgresqlDelimiter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.postgresqlDelimiter.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.postgresqlDelimiter.Location = new System.Drawing.Point(702, 17);
            this.postgresqlDelimiter.Name = "postgresqlDelimiter";
            this.postgresqlDelimiter.Size = new System.Drawing.Size(35, 20);
            this.postgresqlDelimiter.TabIndex = 8;
            this.postgresqlDelimiter.Text = "|";
            // 
            // browsePostgreSQL
            // 
            this.browsePostgreSQL.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browsePostgreSQL.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.browsePostgreSQL.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browsePostgreSQL.Location = new System.Drawing.Point(704, 40);
            this.browsePostgreSQL.Name = "browsePostgreSQL";
            this.browsePostgreSQL.Size = new System.Drawing.Size(32, 20);
            this.browsePostgreSQL.TabIndex = 5;
            this.browsePostgreSQL.Text = "...";
            this.browsePostgreSQL.UseVisualStyleBackColor = true;
            this.browsePostgreSQL.Click += new System.EventHandler(this.browsePostgreSQL_Click);
            // 
            // oracleConnectionStrings
            // 
            this.oracleConnectionStrings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.oracleConnectionStrings.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.oracleConnectionStrings.Location = new System.Drawing.Point(8, 40);
            this.oracleConnectionStrings.Name = "oracleConnectionStrings";
            this.oracleConnectionStrings.Size = new System.Drawing.Size(693, 20);
            this.oracleConnectionStrings.TabIndex = 1;
            // 
            // labelOracle
            // 
            this.labelOracle.AutoSize = true;
            this.labelOracle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelOracle.Location = new System.Drawing.Point(8, 20);
            this.labelOracle.Name = "labelOracle";
            this.labelOracle.Size = new System.Drawing.Size(465, 16);
            this.labelOracle.TabIndex = 0;
            this.labelOracle.Text = "OLEDB or ODBC connection strings to Oracle 9i (or above) databases, separated by" +
                " delimiters:";
            // 
            // groupBoxOracle
            // 
            this.groupBoxOracle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxOracle.Controls.Add(this.oracleDelimiterLabel);
            this.groupBoxOracle.Controls.Add(this.oracleDelimiter);
            this.groupBoxOracle.Controls.Add(this.browseOracle);
            this.groupBoxOracle.Controls.Add(this.labelOracle);
            this.groupBoxOracle.Controls.Add(this.oracleConnectionStrings);
            this.groupBoxOracle.Font = new System.Drawing.Font("Trebuchet MS", 8.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxOracle.ForeColor = System.Drawing.Color.Black;
            this.groupBoxOracle.Location = new System.Drawing.Point(4, 261);
            this.groupBoxOracle.Name = "groupBoxOracle";
            this.groupBoxOracle.Size = new System.Drawing.Size(741, 64);
            this.groupBoxOracle.TabIndex = 3;
            this.groupBoxOracle.TabStop = false;
            this.groupBoxOracle.Text = "Oracle";
            // 
            // oracleDelimiterLabel
            // 
            this.oracleDelimiterLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.oracleDelimiterLabel.AutoSize = true;
            this.oracleDelimiterLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.oracleDelimiterLabel.Location = new System.Drawing.Point(644, 20);
            this.oracleDelimiterLabel.Name = "oracleDelimiterLabel";
            this.oracleDelimiterLabel.Size = new System.Drawing.Size(56, 16);
            this.oracleDelimiterLabel.TabIndex = 9;
            this.oracleDelimiterLabel.Text = "delimiter:";
            // 
            // oracleDelimiter
            // 
            this.oracleDelimiter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.oracleDelimiter.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.oracleDelimiter.Location = new System.Drawing.Point(702, 17);
            this.oracleDelimiter.Name = "oracleDelimiter";
            this.oracleDelimiter.Size = new System.Drawing.Size(35, 20);
            this.oracleDelimiter.TabIndex = 8;
            this.oracleDelimiter.Text = "|";
            // 
            // browseOracle
            // 
            this.browseOracle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseOracle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.browseOracle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseOracle.Location = new System.Drawing.Point(704, 40);
            this.browseOracle.Name = "browseOracle";
            this.browseOracle.Size = new System.Drawing.Size(32, 20);
            this.browseOracle.TabIndex = 3;
            this.browseOracle.Text = "...";
            this.browseOracle.UseVisualStyleBackColor = true;
            this.browseOracle.Click += new System.EventHandler(this.browseOracle_Click);
            // 
            // groupBoxSqlServer
            // 
            this.groupBoxSqlServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxSqlServer.Controls.Add(this.sqlDelimiterLabel);
            this.groupBoxSqlServer.Controls.Add(this.sqlDelimiter);
            this.groupBoxSqlServer.Controls.Add(this.browseSql);
            this.groupBoxSqlServer.Controls.Add(this.sqlConnectionStrings);
            this.groupBoxSqlServer.Controls.Add(this.labelSqlServer);
            this.groupBoxSqlServer.Font = new System.Drawing.Font("Trebuchet MS", 8.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxSqlServer.ForeColor = System.Drawing.Color.Black;
            this.groupBoxSqlServer.Location = new System.Drawing.Point(4, 4);
            this.groupBoxSqlServer.Name = "groupBoxSqlServer";
            this.groupBoxSqlServer.Size = new System.Drawing.Size(741, 64);
            this.groupBoxSqlServer.TabIndex = 0;
            this.groupBoxSqlServer.TabStop = false;
            this.groupBoxSqlServer.Text = "Microsoft SQL Server";
            // 
            // sqlDelimiterLabel
            // 
            this.sqlDelimiterLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.sqlDelimiterLabel.AutoSize = true;
            this.sqlDelimiterLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sqlDelimiterLabel.Location = new System.Drawing.Point(644, 20);
            this.sqlDelimiterLabel.Name = "sqlDelimiterLabel";
            this.sqlDelimiterLabel.Size = new System.Drawing.Size(56, 16);
            this.sqlDelimiterLabel.TabIndex = 7;
            this.sqlDelimiterLabel.Text = "delimiter:";
            // 
            // sqlDelimiter
            // 
            this.sqlDelimiter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.sqlDelimiter.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sqlDelimiter.Location = new System.Drawing.Point(702, 17);
            this.sqlDelimiter.Name = "sqlDelimiter";
            this.sqlDelimiter.Size = new System.Drawing.Size(35, 20);
            this.sqlDelimiter.TabIndex = 6;
            this.sqlDelimiter.Text = "|";
            // 
            // groupBoxReportServer
            // 
            this.groupBoxReportServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxReportServer.Controls.Add(this.ssrsDelimiterLabel);
            this.groupBoxReportServer.Controls.Add(this.ssrsDelimiter);
            this.groupBoxReportServer.Controls.Add(this.labelReportServer);
            this.groupBoxReportServer.Controls.Add(this.reportServerURLs);
            this.groupBoxReportServer.Font = new System.Drawing.Font("Trebuchet MS", 8.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxReportServer.ForeColor = System.Drawing.Color.Black;
            this.groupBoxReportServer.Location = new System.Drawing.Point(4, 132);
            this.groupBoxReportServer.Name = "groupBoxReportServer";
            this.groupBoxReportServer.Size = new System.Drawing.Size(741, 64);
            this.groupBoxReportServer.TabIndex = 3;
            this.groupBoxReportServer.TabStop = false;
            this.groupBoxReportServer.Text = "Microsoft Report Server";
            // 
            // ssrsDelimiterLabel
            // 
            this.ssrsDelimiterLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ssrsDelimiterLabel.AutoSize = true;
            this.ssrsDelimiterLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ssrsDelimiterLabel.Location = new System.Drawing.Point(644, 20);
            this.ssrsDelimiterLabel.Name = "ssrsDelimiterLabel";
            this.ssrsDelimiterLabel.Size = new System.Drawing.Size(56, 16);
            this.ssrsDelimiterLabel.TabIndex = 9;
            this.ssrsDelimiterLabel.Text = "delimiter:";
            // 
            // ssrsDelimiter
            // 
            this.ssrsDelimiter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ssrsDelimiter.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ssrsDelimiter.Location = new System.Drawing.Point(702, 17);
            this.ssrsDelimiter.Name = "ssrsDelimiter";
            this.ssrsDelimiter.Size = new System.Drawing.Size(35, 20);
            this.ssrsDelimiter.TabIndex = 8;
            this.ssrsDelimiter.Text = "|";
            // 
            // labelReportServer
            // 
            this.labelReportServer.AutoSize = true;
            this.labelReportServer.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelReportServer.Location = new System.Drawing.Point(8, 20);
            this.labelReportServer.Name = "labelReportServer";
            this.labelReportServer.Size = new System.Drawing.Size(295, 16);
            this.labelReportServer.TabIndex = 0;
            this.labelReportServer.Text = "URLs to Report Server 2005/2008, separated by delimiters:";
            // 
            // reportServerURLs
            // 
            this.reportServerURLs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.reportServerURLs.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.reportServerURLs.Location = new System.Drawing.Point(8, 40);
            this.reportServerURLs.Name = "reportServerURLs";
            this.reportServerURLs.Size = new System.Drawing.Size(729, 20);
            this.reportServerURLs.TabIndex = 1;
            // 
            // ConnectionStringsControl1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxReportServer);
            this.Controls.Add(this.groupBoxSqlServer);
            this.Controls.Add(this.groupBoxPostgreSQL);
            this.Controls.Add(this.groupBoxMySQL);
            this.Controls.Add(this.groupBoxOracle);
            this.Controls.Add(this.groupBoxAnalysisServer);
            this.Controls.Add(this.groupBoxAccess);
            this.Name = "ConnectionStringsControl1";
            this.Size = new System.Drawing.Size(748, 530);
            this.groupBoxAccess.ResumeLayout(false);
            this.groupBoxAccess.PerformLayout();
            this.groupBoxAnalysisServer.ResumeLayout(false);
            this.groupBoxAnalysisServer.PerformLayout();
            this.groupBoxMySQL.ResumeLayout(false);
            this.groupBoxMySQL.PerformLayout();
            this.groupBoxPostgreSQL.ResumeLayout(false);
            this.groupBoxPostgreSQL.PerformLayout();
            this.groupBoxOracle.ResumeLayout(false);
            this.groupBoxOracle.PerformLayout();
            this.groupBoxSqlServer.ResumeLayout(false);
            this.groupBoxSqlServer.PerformLayout();
            this.groupBoxReportServer.ResumeLayout(false);
            this.groupBoxReportServer.PerformLayout();
            this.ResumeLayout(false);

		}
        #endregion
    }
}
