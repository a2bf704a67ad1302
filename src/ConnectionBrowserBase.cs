using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Syrenor.SqlSpec
{
	/// <summary>
	/// The browse dialog that the platform dialogs derive from: a server box, an extra box (the
	/// port by default), a login and a password, and a list of the databases found there. A
	/// subclass captions the boxes in Init, fills the list in PopulateDatabases and builds one
	/// connection string per selected entry.
	/// </summary>
	abstract class ConnectionBrowserBase : Form
	{
		#region Protected Fields

		protected System.ComponentModel.IContainer components;
		protected IConnectionStringProvider provider;
		protected Label labelServer;
		protected Label labelExtra;
		protected Label labelLogin;
		protected Label labelPassword;
		protected Label labelDatabase;
		protected TextBox server;
		protected TextBox extra;
		protected TextBox login;
		protected TextBox password;
		protected ListBox database;
		protected Button refresh;
		protected Button ok;
		protected Button cancel;

		#endregion

		#region Constructors

		/// <summary>
		/// components exists before Init runs, because every Init hangs its tooltips on it.
		/// </summary>
		protected ConnectionBrowserBase(IConnectionStringProvider provider)
		{
			this.provider = provider;
			InitializeComponent();
			components = new System.ComponentModel.Container();
			Init();
		}

		#endregion

		#region Protected Methods

		protected abstract void Init();

		/// <summary>
		/// Adds the databases (or schemas) found on the server to the list.
		/// </summary>
		protected abstract void PopulateDatabases();

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// One connection string per selected entry.
		/// </summary>
		public abstract List<string> ConnectionStrings { get; }

		/// <summary>
		/// The schemas chosen, for the platforms whose lists hold schemas; empty for the others.
		/// </summary>
		public virtual List<string> Schemas
		{
			get { return new List<string>(); }
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Each refresh adds to the list; a failure to connect is shown and leaves the dialog open.
		/// </summary>
		private void refresh_Click(object sender, EventArgs e)
		{
			Cursor = Cursors.WaitCursor;
			try
			{
				PopulateDatabases();
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, Util.GetExceptionMessage(ex), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		private void InitializeComponent()
		{
			this.labelServer = new Label();
			this.labelExtra = new Label();
			this.labelLogin = new Label();
			this.labelPassword = new Label();
			this.labelDatabase = new Label();
			this.server = new TextBox();
			this.extra = new TextBox();
			this.login = new TextBox();
			this.password = new TextBox();
			this.database = new ListBox();
			this.refresh = new Button();
			this.ok = new Button();
			this.cancel = new Button();
			this.SuspendLayout();

			this.labelServer.Text = "Server:";
			this.labelServer.SetBounds(8, 12, 80, 16);
			this.server.SetBounds(92, 9, 260, 20);
			this.labelExtra.Text = "Port:";
			this.labelExtra.SetBounds(8, 38, 80, 16);
			this.extra.SetBounds(92, 35, 80, 20);
			this.labelLogin.Text = "Login:";
			this.labelLogin.SetBounds(8, 64, 80, 16);
			this.login.SetBounds(92, 61, 260, 20);
			this.labelPassword.Text = "Password:";
			this.labelPassword.SetBounds(8, 90, 80, 16);
			this.password.SetBounds(92, 87, 260, 20);
			this.password.PasswordChar = '*';
			this.labelDatabase.Text = "Databases:";
			this.labelDatabase.SetBounds(8, 118, 80, 16);
			this.refresh.Text = "refresh the list";
			this.refresh.SetBounds(252, 113, 100, 23);
			this.refresh.Click += new EventHandler(this.refresh_Click);
			this.database.SelectionMode = SelectionMode.MultiExtended;
			this.database.SetBounds(8, 140, 344, 160);
			this.ok.Text = "OK";
			this.ok.DialogResult = DialogResult.OK;
			this.ok.SetBounds(196, 310, 75, 23);
			this.cancel.Text = "Cancel";
			this.cancel.DialogResult = DialogResult.Cancel;
			this.cancel.SetBounds(277, 310, 75, 23);

			this.AcceptButton = this.ok;
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(362, 342);
			this.Controls.AddRange(new Control[] { labelServer, server, labelExtra, extra, labelLogin, login,
				labelPassword, password, labelDatabase, refresh, database, ok, cancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		#endregion
	}
}
