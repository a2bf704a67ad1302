using System;
using System.Windows.Forms;
using System.Data;
using System.Collections.Generic;

namespace Syrenor.SqlSpec
{
	/// <summary>
	/// Dialog for picking Oracle schemas; yields one connection string and one schema per selected
	/// schema, so that the wizard pairs them by position.
	/// </summary>
	class ConnectionBrowserOracle : ConnectionBrowserBase
	{
		#region Constructors

		public ConnectionBrowserOracle(IConnectionStringProvider provider)
			: base(provider)
		{ }

		#endregion

		#region Protected Methods

		protected override void Init()
		{
			this.Text = "Browse for Oracle schemas";
			labelServer.Text = "Data source:";
			labelDatabase.Text = "Schemas:";
			// The TNS name carries host and port, so the port box is not used.
			extra.Visible = extra.Enabled = labelExtra.Visible = labelExtra.Enabled = false;
			Util.CreateToolTip(components, server, "Type in an Oracle data source (TNS name) here.");
			Util.CreateToolTip(components, login, "Specify a login here.");
			Util.CreateToolTip(components, password, "Specify a password here.");
			Util.CreateToolTip(components, refresh, "Click here to refresh the list of schemas.");
			Util.CreateToolTip(components, database, "Choose the schemas you want to generate documentation for here.");
		}

		#endregion

		#region Public Properties

		public override List<string> ConnectionStrings
		{
			get
			{
				List<string> connectionStrings = new List<string>();
				foreach (object selectedObject in database.SelectedItems)
					connectionStrings.Add(ConnectionString);
				return connectionStrings;
			}
		}

		public override List<string> Schemas
		{
			get
			{
				List<string> schemas = new List<string>();
				foreach (object selectedObject in database.SelectedItems)
					schemas.Add(selectedObject.ToString());
				return schemas;
			}
		}

		#endregion

		#region Private Properties

		private string ConnectionString
		{
			get
			{
				return string.Format("Provider=OraOLEDB.Oracle;Data Source={0};User Id={1};Password={2};",
					server.Text, login.Text, password.Text);
			}
		}

		#endregion

		#region Protected Methods

		protected override void PopulateDatabases()
		{
			// Connects the way OracleDoc does: OLE DB first, then ODBC.
			using (IDbConnection conn = OracleDoc.GetOpenConnection(ConnectionString))
			using (IDbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = "select username from all_users order by username";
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
	}
}
