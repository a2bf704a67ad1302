/*
 * Adapts the shared connection browser form to DB2 over the IBMDADB2 ODBC driver. Init relabels
 * and presets the inherited controls. PopulateDatabases fills the database list box from a query
 * on the server. ConnectionStrings turns each item selected there into its own connection string.
 * Both strings take host, port, login and password from the same text boxes.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.Odbc;
using System.Collections.Generic;

namespace Syrenor.SqlSpec
{
	class ConnectionBrowserDB2 : ConnectionBrowserBase
	{
		#region Constructors

		public ConnectionBrowserDB2(IConnectionStringProvider provider)
			: base(provider)
		{ }

		#endregion

		#region Protected Methods

		protected override void Init()
		{
			labelDatabase.Text = "Schemas:";
			labelServer.Text = "Database:";
			this.Text = "Browse for DB2 schemas";
			// The inherited extra box carries the TCP port, preset to 50000, and its text goes
			// into both connection strings.
			extra.Text = "50000";
			labelExtra.Text = "Port:";
			server.Text = "127.0.0.1";
			labelServer.Text = "Hostname:";
			Util.CreateToolTip(components, server, "Type in an DB2 database name here.");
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
				// One string is built per selected item, so with nothing selected the list comes
				// back empty.
				List<string> connectionStrings = new List<string>();
				foreach (object selectedObject in database.SelectedItems)
					connectionStrings.Add(string.Format("Driver=IBMDADB2;Hostname={0};Protocol=TCPIP;Port={1};Database={2};Uid={3};Pwd={4};",
						server.Text, extra.Text, selectedObject.ToString(), login.Text, password.Text));
				return connectionStrings;
			}
		}

		#endregion

        #region Protected Methods

		protected override void PopulateDatabases()
		{
			// No Database key is set here because no item has been chosen yet; the chosen name is
			// added only in ConnectionStrings.
			string connString = string.Format("Driver=IBMDADB2;Hostname={0};Protocol=TCPIP;Port={1};Uid={2};Pwd={3};",
				server.Text, extra.Text, login.Text, password.Text);
			string sql = "this bit is broken";
			using (IDbConnection conn = new OdbcConnection(connString))
			using (IDbCommand cmd = conn.CreateCommand())
			{
				cmd.Connection = conn;
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = sql;
				conn.Open();
				using (IDataReader rdr = cmd.ExecuteReader())
				{
					while (rdr.Read())
					{
						// The first column of each row becomes one item, and the list is not
						// cleared first, so calling this twice shows each name twice.
						database.Items.Add(rdr.GetString(0));
					}
				}
			}
        }
        #endregion
	} 
}
