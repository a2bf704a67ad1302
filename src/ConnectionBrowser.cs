using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
	/// <summary>
	/// Dialog for picking SQL Server or Analysis Server databases on the network; one connection
	/// string per selected database. An empty login means Windows authentication.
	/// </summary>
	class ConnectionBrowser : ConnectionBrowserBase
	{
		#region Private Fields

		private Platform platform;

		#endregion

		#region Constructors

		/// <summary>
		/// The captions depend on the platform, which Init cannot see yet, so they are set here.
		/// </summary>
		public ConnectionBrowser(Platform platform)
			: base(null)
		{
			this.platform = platform;
			string name = platform == Platform.AnalysisServer ? "Analysis Server" : "SQL Server";
			this.Text = String.Format("Browse for {0} databases", name);
			server.Text = "localhost";
			Util.CreateToolTip(components, server, String.Format("Type in a {0} name here.", name));
			Util.CreateToolTip(components, login, "Specify a login here, or leave it empty to use Windows authentication.");
			Util.CreateToolTip(components, password, "Specify a password here.");
			Util.CreateToolTip(components, refresh, "Click here to refresh the list of databases.");
			Util.CreateToolTip(components, database, "Choose the databases you want to generate documentation for here.");
		}

		#endregion

		#region Protected Methods

		protected override void Init()
		{
			// An instance name goes with the server name, so the port box is not used.
			extra.Visible = extra.Enabled = labelExtra.Visible = labelExtra.Enabled = false;
		}

		protected override void PopulateDatabases()
		{
			if (platform == Platform.AnalysisServer)
			{
				AnalysisServerDoc doc = new AnalysisServerDoc(GetConnectionString(null), null, 0, false, DocumentDetail.None);
				foreach (string name in doc.GetDatabases())
					database.Items.Add(name);
				return;
			}

			using (IDbConnection conn = new SqlConnection(GetConnectionString("master")))
			using (IDbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = "select name from master.dbo.sysdatabases order by name";
				conn.Open();
				using (IDataReader rdr = cmd.ExecuteReader())
				{
					while (rdr.Read())
					{
						database.Items.Add(rdr.GetString(0));
					}
				}
			}
		}

		#endregion

		#region Public Properties

		public override List<string> ConnectionStrings
		{
			get
			{
				List<string> connectionStrings = new List<string>();
				foreach (object selectedObject in database.SelectedItems)
					connectionStrings.Add(GetConnectionString(selectedObject.ToString()));
				return connectionStrings;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Analysis Server names the database with Catalog, SQL Server with Initial Catalog; a null
		/// database leaves it out.
		/// </summary>
		private string GetConnectionString(string databaseName)
		{
			string cs = String.Format("Data Source={0};", server.Text);
			if (databaseName != null)
				cs += String.Format(platform == Platform.AnalysisServer ? "Catalog={0};" : "Initial Catalog={0};", databaseName);
			if (login.Text.Trim().Length == 0)
				return cs + "Integrated Security=SSPI;";
			return cs + String.Format("User ID={0};Password={1};", login.Text, password.Text);
		}

		#endregion
	}
}
