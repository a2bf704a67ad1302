/*
 * Adapts the shared connection browser form to MySQL. Init hides the port box, which this form
 * does not use. PopulateDatabases lists the names returned by `show databases`. ConnectionStrings
 * builds one connection string per selected name from the same server, login and password boxes.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Collections.Generic;

namespace Syrenor.SqlSpec
{
	class ConnectionBrowserMySQL : ConnectionBrowserBase
	{
		#region Constructors

		public ConnectionBrowserMySQL(IConnectionStringProvider provider)
			: base(provider)
		{ }

		#endregion

		#region Protected Methods

		protected override void Init()
		{
			server.Text = "localhost";
			this.Text = "Browse for MySQL databases";
			// The extra field and its label are both hidden and disabled, and neither connection
			// string has a port key.
			extra.Visible = extra.Enabled = labelExtra.Visible = labelExtra.Enabled = false;
			Util.CreateToolTip(components, server, "Type in an MySQL server name here.");
			Util.CreateToolTip(components, login, "Specify a login here.");
			Util.CreateToolTip(components, password, "Specify a password here.");
			Util.CreateToolTip(components, refresh, "Click here to refresh the list of databases.");
			Util.CreateToolTip(components, database, "Choose the databases you want to generate documentation for here.");
		}

		#endregion

		#region Public Properties

		public override List<string> ConnectionStrings
		{
			get
			{
				List<string> connectionStrings = new List<string>();
				// The placeholders are out of argument order: {3} is the selected name. So server
				// localhost, login root, password pw and item shop give
				// server=localhost;database=shop;uid=root;pwd=pw;.
				foreach (object selectedObject in database.SelectedItems)
					connectionStrings.Add(string.Format("server={0};database={3};uid={1};pwd={2};",
						server.Text, login.Text, password.Text, selectedObject.ToString()));
				return connectionStrings;
			}
		}

		#endregion

        #region Protected Methods

		protected override void PopulateDatabases()
		{
            string connString = string.Format("server={0};uid={1};pwd={2};", server.Text, login.Text, password.Text);
			string sql = "show databases;";
            // GetMySqlConnection supplies the IDbConnection, and the using blocks dispose the
            // command and connection even if opening or the query throws.
            using (IDbConnection conn = MySqlDoc2.GetMySqlConnection(connString))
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
						// Each row's first column is a database name, appended without clearing
						// the list, so a repeated call adds the names again.
						database.Items.Add(rdr.GetString(0));
					}
				}
			}
		}
        #endregion
	} 
}
