/*
 * A third page that follows page two's pattern with five stacked rows, reusing page two's static
 * helpers for layout, delimiters, tooltips and file browsing. Teradata and SQLite are each checked
 * once in the constructor, and each flag gates only its own box and accessors. The three SSIS rows
 * hold server names or package file paths, not connection strings, so they get their own tooltips.
 * The file browser for those rows appends bare paths.
 */
using System;
using System.Windows.Forms;

namespace Syrenor.SqlSpec
{
	/// <summary>
	/// The "Connections III" page: Teradata, SQLite, SSIS servers (package store), SSIS packages
	/// in SQL Server (msdb) and SSIS package files, each joined by its own delimiter.
	/// </summary>
	internal class ConnectionStringsControl3 : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Used only by the file browsers, to show errors in bold.
		/// </summary>
		private PanelWizard wizard;
		private bool isEval = true;
		private string version;
		private bool teradataInstalled;
		private bool sqliteInstalled;

		public ConnectionStringsControl3(bool isEval, string version, PanelWizard wizard)
		{
			this.isEval = isEval;
			this.version = version;
			this.wizard = wizard;
			// A missing client assembly counts as not installed.
			try {
				this.teradataInstalled = TeradataDoc.IsTeradataClientInstalled();
			} catch {
				this.teradataInstalled = false;
			}
			// Each check has its own try, so a failure to load one client does not mark the other
			// as missing.
			try {
				this.sqliteInstalled = SqliteDoc.IsSqliteClientInstalled();
			} catch {
				this.sqliteInstalled = false;
			}
			// Both flags are set before these calls because Initialize reads them, and
			// InitializeComponent must first create the labels and boxes that Initialize changes.
			InitializeComponent();
			Initialize();
		}

		#region Delimiters

		/// <summary>
		/// Each getter uses page two's rule: the first non-blank character, or '|' when the box is
		/// blank.
		/// </summary>
		public char TeradataDelimiter {
			get { return ConnectionStringsControl2.GetDelimiter(teradataDelimiter); }
			set { teradataDelimiter.Text = value.ToString(); }
		}

		public char SQLiteDelimiter {
			get { return ConnectionStringsControl2.GetDelimiter(sqliteDelimiter); }
			set { sqliteDelimiter.Text = value.ToString(); }
		}

		public char SsisDelimiter {
			get { return ConnectionStringsControl2.GetDelimiter(ssisDelimiter); }
			set { ssisDelimiter.Text = value.ToString(); }
		}

		public char SsisSqlDelimiter {
			get { return ConnectionStringsControl2.GetDelimiter(ssisSqlDelimiter); }
			set { ssisSqlDelimiter.Text = value.ToString(); }
		}

		public char SsisFileDelimiter {
			get { return ConnectionStringsControl2.GetDelimiter(ssisFileDelimiter); }
			set { ssisFileDelimiter.Text = value.ToString(); }
		}

		#endregion

		#region Connection strings

		/// <summary>
		/// Without the Teradata client the list is always empty, as MySQL's is on page one.
		/// </summary>
		public string TeradataConnectionStrings {
			get { return teradataInstalled ? teradataConnectionStrings.Text.Trim() : ""; }
			set { teradataConnectionStrings.Text = teradataInstalled ? value : string.Empty; }
		}

		/// <summary>
		/// Without System.Data.SQLite the list is always empty.
		/// </summary>
		public string SQLiteConnectionStrings {
			get { return sqliteInstalled ? sqliteConnectionStrings.Text.Trim() : ""; }
			set { sqliteConnectionStrings.Text = sqliteInstalled ? value : string.Empty; }
		}

		/// <summary>
		/// Whatever the property name says, this box holds server names as typed, which is what its
		/// caption asks for.
		/// </summary>
		public string SsisConnectionStrings {
			get { return ssisConnectionStrings.Text.Trim(); }
			set { ssisConnectionStrings.Text = value; }
		}

		public string SsisSqlConnectionStrings {
			get { return ssisSqlConnectionStrings.Text.Trim(); }
			set { ssisSqlConnectionStrings.Text = value; }
		}

		public string SsisFiles {
			get { return ssisFiles.Text.Trim(); }
			set { ssisFiles.Text = value; }
		}

		#endregion

		/// <summary>
		/// The two checks are independent, so either client can be missing without affecting the
		/// other row.
		/// </summary>
		private void Initialize()
		{
			if (!teradataInstalled) {
				teradataConnectionStrings.ReadOnly = true;
				labelTeradata.Text = "You must first install Teradata.Client.Provider.dll in the same folder as SqlSpec.exe to document Teradata databases.";
			}
			if (!sqliteInstalled) {
				sqliteConnectionStrings.ReadOnly = true;
				labelSqlite.Text = "You must first install System.Data.SQLite.dll in the same folder as SqlSpec.exe to document SQLite databases.";
			}
			components = new System.ComponentModel.Container();
			ConnectionStringsControl2.AddListToolTip(components, labelTeradata, "Teradata");
			ConnectionStringsControl2.AddListToolTip(components, labelSqlite, "SQLite");
			// The SSIS rows skip AddListToolTip, because that text speaks of connection strings
			// and a single CHM.
			Util.CreateToolTip(components, labelSsis, "Type the names of SSIS servers whose package store holds the packages you want to document.  \r\n"
				+ "Separate each with your favorite delimiter.");
			Util.CreateToolTip(components, labelSsisSql, "Type the names of SQL Servers whose msdb database holds the packages you want to document.  \r\n"
				+ "Separate each with your favorite delimiter.");
			Util.CreateToolTip(components, labelSsisFiles, "Type the paths of the .dtsx files you want to document.  \r\n"
				+ "Separate each with your favorite delimiter.");
			Util.CreateToolTip(components, browseSqlite, "Here you can browse for SQLite databases on your filesystem.");
			Util.CreateToolTip(components, browseSsisFiles, "Here you can browse for .dtsx files on your filesystem.");
		}

		private void browseSqlite_Click(object sender, EventArgs e)
		{
			// For example, a file a.db is appended as "Data Source=a.db;Version=3;".
			ConnectionStringsControl2.BrowseFiles(this, wizard, "SQLite files (*.db;*.sqlite;*.db3)|*.db;*.sqlite;*.db3|All files (*.*)|*.*", sqliteConnectionStrings, SQLiteDelimiter, "Data Source={0};Version=3;");
		}

		private void browseSsisFiles_Click(object sender, EventArgs e)
		{
			// "{0}" appends each path unchanged.
			ConnectionStringsControl2.BrowseFiles(this, wizard, "SSIS packages (*.dtsx)|*.dtsx|All files (*.*)|*.*", ssisFiles, SsisFileDelimiter, "{0}");
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Disposing the container also releases the tooltips made in Initialize.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components = null;
		private GroupBox groupBoxTeradata;
		private Label labelTeradata;
		private TextBox teradataConnectionStrings;
		private Label teradataDelimiterLabel;
		private TextBox teradataDelimiter;
		private GroupBox groupBoxSqlite;
		private Label labelSqlite;
		private TextBox sqliteConnectionStrings;
		private Label sqliteDelimiterLabel;
		private TextBox sqliteDelimiter;
		private Button browseSqlite;
		private GroupBox groupBoxSsis;
		private Label labelSsis;
		private TextBox ssisConnectionStrings;
		private Label ssisDelimiterLabel;
		private TextBox ssisDelimiter;
		private GroupBox groupBoxSsisSql;
		private Label labelSsisSql;
		private TextBox ssisSqlConnectionStrings;
		private Label ssisSqlDelimiterLabel;
		private TextBox ssisSqlDelimiter;
		private GroupBox groupBoxSsisFiles;
		private Label labelSsisFiles;
		private TextBox ssisFiles;
		private Label ssisFileDelimiterLabel;
		private TextBox ssisFileDelimiter;
		private Button browseSsisFiles;

		/// <summary>
		/// Indexes 0 to 4 stack the five rows 64 apart, and the page size matches page two's.
		/// </summary>
		private void InitializeComponent()
		{
			this.browseSqlite = new Button();
			this.browseSsisFiles = new Button();
			this.SuspendLayout();
			this.groupBoxTeradata = ConnectionStringsControl2.LayoutGroup(0, "Teradata", "Teradata .NET connection strings to Teradata databases, separated by delimiters:",
				out labelTeradata, out teradataConnectionStrings, out teradataDelimiterLabel, out teradataDelimiter, null, null);
			this.groupBoxSqlite = ConnectionStringsControl2.LayoutGroup(1, "SQLite", "System.Data.SQLite connection strings to SQLite databases, separated by delimiters:",
				out labelSqlite, out sqliteConnectionStrings, out sqliteDelimiterLabel, out sqliteDelimiter, browseSqlite, new EventHandler(this.browseSqlite_Click));
			this.groupBoxSsis = ConnectionStringsControl2.LayoutGroup(2, "Microsoft Integration Services (package store)", "Names of SSIS servers, separated by delimiters:",
				out labelSsis, out ssisConnectionStrings, out ssisDelimiterLabel, out ssisDelimiter, null, null);
			this.groupBoxSsisSql = ConnectionStringsControl2.LayoutGroup(3, "Microsoft Integration Services (SQL Server)", "Names of SQL Servers holding SSIS packages in msdb, separated by delimiters:",
				out labelSsisSql, out ssisSqlConnectionStrings, out ssisSqlDelimiterLabel, out ssisSqlDelimiter, null, null);
			this.groupBoxSsisFiles = ConnectionStringsControl2.LayoutGroup(4, "Microsoft Integration Services (files)", "Paths to SSIS package files (.dtsx), separated by delimiters:",
				out labelSsisFiles, out ssisFiles, out ssisFileDelimiterLabel, out ssisFileDelimiter, browseSsisFiles, new EventHandler(this.browseSsisFiles_Click));
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.AddRange(new Control[] { groupBoxTeradata, groupBoxSqlite, groupBoxSsis, groupBoxSsisSql, groupBoxSsisFiles });
			this.Name = "ConnectionStringsControl3";
			this.Size = new System.Drawing.Size(748, 530);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
