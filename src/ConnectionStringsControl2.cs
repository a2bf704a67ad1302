/*
 * Lays out seven platform groups as stacked rows, one per platform, and exposes each row's list
 * text and delimiter character as a pair of properties. Every row is built by the static
 * LayoutGroup helper. The Append, BrowseFiles, GetDelimiter and AddListToolTip helpers are static
 * too, so page three uses them as well. A browse button opens a picker, either the DB2 browser
 * dialog or a file dialog, and appends each chosen entry to its box with the delimiter currently
 * typed for that row. The constructor checks for VistaDB once, and that flag then gates the
 * VistaDB box, its caption and both accessors.
 */
using System;
using System.Windows.Forms;

namespace Syrenor.SqlSpec
{
	/// <summary>
	/// The "Connections II" page: DB2, Informix, Sybase ASE, SQL Anywhere, Polyhedra, VistaDB and
	/// Raima RDM, each a list of connection strings joined by its own delimiter.
	/// </summary>
	internal class ConnectionStringsControl2 : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Passed to the DB2 browser dialog, and used to report in bold any error raised while
		/// browsing.
		/// </summary>
		private PanelWizard wizard;
		private bool isEval = true;
		private string version;
		/// <summary>
		/// Set once in the constructor and never changed afterwards, so the VistaDB row keeps the
		/// state it had at construction.
		/// </summary>
		private bool vistaDbInstalled;

		public ConnectionStringsControl2(bool isEval, string version, PanelWizard wizard)
		{
			this.isEval = isEval;
			this.version = version;
			this.wizard = wizard;
			// A missing client assembly counts as not installed.
			try {
				this.vistaDbInstalled = VistaDbDoc.IsVistaDbInstalled();
			} catch {
				this.vistaDbInstalled = false;
			}
			// The flag is set before these two calls because Initialize reads it.
			// InitializeComponent must run before Initialize, since Initialize changes controls
			// and hangs tooltips on labels that only exist after layout.
			InitializeComponent();
			Initialize();
		}

		#region Delimiters

		/// <summary>
		/// The first non-blank character of the box, or '|' when it is blank.
		/// </summary>
		internal static char GetDelimiter(TextBox box)
		{
			// Only the first character counts. For example, "  ;; " trims to ";;" and yields ';',
			// while a box holding only spaces yields '|'.
			string s = box.Text.Trim();
			return s.Length > 0 ? s[0] : '|';
		}

		/// <summary>
		/// A setter stores the character as a one-character string. Assigning a whitespace
		/// character therefore reads back as '|', because the getter trims it away.
		/// </summary>
		public char DB2Delimiter {
			get { return GetDelimiter(db2Delimiter); }
			set { db2Delimiter.Text = value.ToString(); }
		}

		public char InformixDelimiter {
			get { return GetDelimiter(informixDelimiter); }
			set { informixDelimiter.Text = value.ToString(); }
		}

		public char SybaseDelimiter {
			get { return GetDelimiter(sybaseDelimiter); }
			set { sybaseDelimiter.Text = value.ToString(); }
		}

		public char SqlAnywhereDelimiter {
			get { return GetDelimiter(sqlAnywhereDelimiter); }
			set { sqlAnywhereDelimiter.Text = value.ToString(); }
		}

		public char PolyhedraDelimiter {
			get { return GetDelimiter(polyhedraDelimiter); }
			set { polyhedraDelimiter.Text = value.ToString(); }
		}

		public char VistaDBDelimiter {
			get { return GetDelimiter(vistaDBDelimiter); }
			set { vistaDBDelimiter.Text = value.ToString(); }
		}

		public char RaimaDelimiter {
			get { return GetDelimiter(raimaDelimiter); }
			set { raimaDelimiter.Text = value.ToString(); }
		}

		#endregion

		#region Connection strings

		/// <summary>
		/// Getters trim only the outer whitespace and return the list whole, with its delimiters
		/// still inside. Setters store the value untrimmed.
		/// </summary>
		public string DB2ConnectionStrings {
			get { return db2ConnectionStrings.Text.Trim(); }
			set { db2ConnectionStrings.Text = value; }
		}

		public string InformixConnectionStrings {
			get { return informixConnectionStrings.Text.Trim(); }
			set { informixConnectionStrings.Text = value; }
		}

		public string SybaseConnectionStrings {
			get { return sybaseConnectionStrings.Text.Trim(); }
			set { sybaseConnectionStrings.Text = value; }
		}

		public string SqlAnywhereConnectionStrings {
			get { return sqlAnywhereConnectionStrings.Text.Trim(); }
			set { sqlAnywhereConnectionStrings.Text = value; }
		}

		public string PolyhedraConnectionStrings {
			get { return polyhedraConnectionStrings.Text.Trim(); }
			set { polyhedraConnectionStrings.Text = value; }
		}

		/// <summary>
		/// Without the VistaDB client the list is always empty, as MySQL's is on page one.
		/// </summary>
		public string VistaDBConnectionStrings {
			get { return vistaDbInstalled ? vistaDBConnectionStrings.Text.Trim() : ""; }
			// Without the client, an assigned value is dropped, so the read-only box stays empty.
			set { vistaDBConnectionStrings.Text = vistaDbInstalled ? value : string.Empty; }
		}

		public string RaimaConnectionStrings {
			get { return raimaConnectionStrings.Text.Trim(); }
			set { raimaConnectionStrings.Text = value; }
		}

		#endregion

		private void Initialize()
		{
			// The box is made read-only and its caption is replaced by the install notice. The
			// getter's empty result still holds even if text gets into the box some other way.
			if (!vistaDbInstalled) {
				vistaDBConnectionStrings.ReadOnly = true;
				labelVistaDB.Text = "You must first install VistaDB.4.dll or VistaDB.NET20.dll in the same folder as SqlSpec.exe to document VistaDB databases.";
			}
			// The container is created here and not in the field initializer. Dispose releases it,
			// which frees every tooltip made below along with the control.
			components = new System.ComponentModel.Container();
			AddListToolTip(components, labelDB2, "DB2");
			AddListToolTip(components, labelInformix, "Informix");
			AddListToolTip(components, labelSybase, "Sybase ASE");
			AddListToolTip(components, labelSqlAnywhere, "SQL Anywhere");
			AddListToolTip(components, labelPolyhedra, "Polyhedra");
			AddListToolTip(components, labelVistaDB, "VistaDB");
			AddListToolTip(components, labelRaima, "Raima RDM Server");
			Util.CreateToolTip(components, browseDB2, "Here you can browse for DB2 schemas on a server.");
			Util.CreateToolTip(components, browseVistaDB, "Here you can browse for VistaDB databases on your filesystem.");
		}

		/// <summary>
		/// Shared with page three, so every list box there gets the same tooltip wording.
		/// </summary>
		internal static void AddListToolTip(System.ComponentModel.IContainer components, Label label, string platform)
		{
			Util.CreateToolTip(components, label,
				"Type as many connection strings to " + platform + " databases as you like in this box.  \r\n"
				+ "Separate each with your favorite delimiter.  The spec for all databases here " +
				"will be created in a single CHM.");
		}

		/// <summary>
		/// Appends text to a list box, with a delimiter only when the box already holds some.
		/// </summary>
		internal static void Append(TextBox box, char delimiter, string text)
		{
			// A box holding only blanks gets no delimiter. For example, with '|', "a" plus "b"
			// becomes "a|b", an empty box plus "b" becomes "b", and "  " plus "b" becomes "  b".
			if (box.Text.Trim().Length > 0)
				box.Text += delimiter;
			box.Text += text;
		}

		/// <summary>
		/// The dialog is disposed by the using block, and the strings are appended in the order the
		/// dialog returns them. The dialog catches its own refresh failures, so this catch reports
		/// only errors raised while creating or showing it.
		/// </summary>
		private void browseDB2_Click(object sender, EventArgs e)
		{
			try {
				using (ConnectionBrowserBase c = new ConnectionBrowserDB2(wizard)) {
					if (c.ShowDialog() == DialogResult.OK) {
						foreach (string s in c.ConnectionStrings)
							Append(db2ConnectionStrings, DB2Delimiter, s);
					}
				}
			} catch (Exception ex) {
				wizard.ShowProgress(Util.GetExceptionMessage(ex), /* bold */ true);
			}
		}

		/// <summary>
		/// Lets the user pick files and appends one entry per file, formatted with format.
		/// </summary>
		internal static void BrowseFiles(IWin32Window owner, PanelWizard wizard, string filter, TextBox box, char delimiter, string format)
		{
			// Each chosen path is put into the format at {0}. For example, the VistaDB format
			// turns a file x.vdb4 into "Data Source=x.vdb4; Open Mode=SharedReadOnly". The
			// delimiter is the value the caller passed at click time. Any failure is reported
			// through the wizard and is not rethrown.
			try {
				using (OpenFileDialog ofd = new OpenFileDialog()) {
					ofd.Filter = filter;
					// The dialog itself refuses names of files that do not exist, so only existing
					// paths reach Append.
					ofd.CheckFileExists = true;
					ofd.Multiselect = true;
					if (ofd.ShowDialog(owner) == DialogResult.OK) {
						foreach (string file in ofd.FileNames)
							Append(box, delimiter, String.Format(format, file));
					}
				}
			} catch (Exception ex) {
				wizard.ShowProgress(Util.GetExceptionMessage(ex), /* bold */ true);
			}
		}

		private void browseVistaDB_Click(object sender, EventArgs e)
		{
			// VistaDBDelimiter is read when the button is clicked, so the delimiter typed at that
			// moment is used.
			BrowseFiles(this, wizard, "VistaDB files (*.vdb3;*.vdb4)|*.vdb3;*.vdb4|All files (*.*)|*.*", vistaDBConnectionStrings, VistaDBDelimiter, "Data Source={0}; Open Mode=SharedReadOnly");
		}

		#region Windows Form Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components = null;
		private GroupBox groupBoxDB2;
		private Label labelDB2;
		private TextBox db2ConnectionStrings;
		private Label db2DelimiterLabel;
		private TextBox db2Delimiter;
		private Button browseDB2;
		private GroupBox groupBoxInformix;
		private Label labelInformix;
		private TextBox informixConnectionStrings;
		private Label informixDelimiterLabel;
		private TextBox informixDelimiter;
		private GroupBox groupBoxSybase;
		private Label labelSybase;
		private TextBox sybaseConnectionStrings;
		private Label sybaseDelimiterLabel;
		private TextBox sybaseDelimiter;
		private GroupBox groupBoxSqlAnywhere;
		private Label labelSqlAnywhere;
		private TextBox sqlAnywhereConnectionStrings;
		private Label sqlAnywhereDelimiterLabel;
		private TextBox sqlAnywhereDelimiter;
		private GroupBox groupBoxPolyhedra;
		private Label labelPolyhedra;
		private TextBox polyhedraConnectionStrings;
		private Label polyhedraDelimiterLabel;
		private TextBox polyhedraDelimiter;
		private GroupBox groupBoxVistaDB;
		private Label labelVistaDB;
		private TextBox vistaDBConnectionStrings;
		private Label vistaDBDelimiterLabel;
		private TextBox vistaDBDelimiter;
		private Button browseVistaDB;
		private GroupBox groupBoxRaima;
		private Label labelRaima;
		private TextBox raimaConnectionStrings;
		private Label raimaDelimiterLabel;
		private TextBox raimaDelimiter;

		/// <summary>
		/// Lays out one group box the way page one does: caption, list box, delimiter box
		/// (default "|") and, when given, a "..." button.
		/// </summary>
		internal static GroupBox LayoutGroup(int index, string title, string caption, out Label label, out TextBox box,
			out Label delimiterLabel, out TextBox delimiter, Button browse, EventHandler browseClick)
		{
			// This regular font is given to every child control explicitly, so the children do not
			// take on the bold font assigned to the group further down.
			System.Drawing.Font regular = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			// Sized first: the anchors of the boxes below keep their distance to this size.
			GroupBox group = new GroupBox();
			group.Size = new System.Drawing.Size(741, 64);
			label = new Label();
			box = new TextBox();
			delimiterLabel = new Label();
			delimiter = new TextBox();

			label.AutoSize = true;
			label.Font = regular;
			label.Location = new System.Drawing.Point(8, 20);
			label.Text = caption;
			box.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			box.Font = regular;
			box.Location = new System.Drawing.Point(8, 40);
			// With a button the box ends at 8 + 693 = 701, which leaves room for the 32-wide
			// button at 704. Without one it ends at 737, inside the 741-wide group.
			box.Size = new System.Drawing.Size(browse != null ? 693 : 729, 20);
			// The delimiter controls are anchored right, so they stay at the group's right edge
			// when the page widens and the list box stretches.
			delimiterLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			delimiterLabel.AutoSize = true;
			delimiterLabel.Font = regular;
			delimiterLabel.Location = new System.Drawing.Point(644, 20);
			delimiterLabel.Text = "delimiter:";
			delimiter.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			delimiter.Font = regular;
			delimiter.Location = new System.Drawing.Point(702, 17);
			delimiter.Size = new System.Drawing.Size(35, 20);
			delimiter.Text = "|";

			group.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			group.Controls.Add(delimiterLabel);
			group.Controls.Add(delimiter);
			if (browse != null) {
				browse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
				browse.FlatStyle = FlatStyle.Flat;
				browse.Font = regular;
				browse.Location = new System.Drawing.Point(704, 40);
				browse.Size = new System.Drawing.Size(32, 20);
				browse.Text = "...";
				browse.UseVisualStyleBackColor = true;
				browse.Click += browseClick;
				group.Controls.Add(browse);
			}
			group.Controls.Add(label);
			group.Controls.Add(box);
			group.Font = new System.Drawing.Font("Trebuchet MS", 8.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			group.ForeColor = System.Drawing.Color.Black;
			// The step equals the group height of 64, so the rows touch. Index 0 sits at y 4,
			// index 1 at 68, and index 6 at 388.
			group.Location = new System.Drawing.Point(4, 4 + index * 64);
			// The tab order follows the vertical position.
			group.TabIndex = index;
			group.TabStop = false;
			group.Text = title;
			return group;
		}

		/// <summary>
		/// The two browse buttons are created before their LayoutGroup calls because LayoutGroup
		/// only configures a button it is given. Rows without a button pass null for both the
		/// button and its handler.
		/// </summary>
		private void InitializeComponent()
		{
			this.browseDB2 = new Button();
			this.browseVistaDB = new Button();
			this.SuspendLayout();
			this.groupBoxDB2 = LayoutGroup(0, "IBM DB2", "IBM.Data.DB2, OLEDB or ODBC connection strings to DB2 databases, separated by delimiters:",
				out labelDB2, out db2ConnectionStrings, out db2DelimiterLabel, out db2Delimiter, browseDB2, new EventHandler(this.browseDB2_Click));
			this.groupBoxInformix = LayoutGroup(1, "IBM Informix", "OLEDB or ODBC connection strings to Informix databases, separated by delimiters:",
				out labelInformix, out informixConnectionStrings, out informixDelimiterLabel, out informixDelimiter, null, null);
			this.groupBoxSybase = LayoutGroup(2, "Sybase ASE", "AseClient, OLEDB or ODBC connection strings to Sybase ASE databases, separated by delimiters:",
				out labelSybase, out sybaseConnectionStrings, out sybaseDelimiterLabel, out sybaseDelimiter, null, null);
			this.groupBoxSqlAnywhere = LayoutGroup(3, "Sybase SQL Anywhere", "ODBC connection strings to SQL Anywhere databases, separated by delimiters:",
				out labelSqlAnywhere, out sqlAnywhereConnectionStrings, out sqlAnywhereDelimiterLabel, out sqlAnywhereDelimiter, null, null);
			this.groupBoxPolyhedra = LayoutGroup(4, "Polyhedra", "OLEDB connection strings to Polyhedra databases, separated by delimiters:",
				out labelPolyhedra, out polyhedraConnectionStrings, out polyhedraDelimiterLabel, out polyhedraDelimiter, null, null);
			this.groupBoxVistaDB = LayoutGroup(5, "VistaDB", "Connection strings to VistaDB databases, separated by delimiters:",
				out labelVistaDB, out vistaDBConnectionStrings, out vistaDBDelimiterLabel, out vistaDBDelimiter, browseVistaDB, new EventHandler(this.browseVistaDB_Click));
			this.groupBoxRaima = LayoutGroup(6, "Raima RDM Server", "ODBC connection strings to Raima RDM Server databases, separated by delimiters:",
				out labelRaima, out raimaConnectionStrings, out raimaDelimiterLabel, out raimaDelimiter, null, null);
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.AddRange(new Control[] { groupBoxDB2, groupBoxInformix, groupBoxSybase, groupBoxSqlAnywhere,
				groupBoxPolyhedra, groupBoxVistaDB, groupBoxRaima });
			this.Name = "ConnectionStringsControl2";
			this.Size = new System.Drawing.Size(748, 530);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
