/*
 * Adapts the shared connection browser form to PostgreSQL through the ODBC PostgreSQL UNICODE
 * driver. Init presets the host and port. PopulateDatabases reads database names from the
 * pg_database catalog. ConnectionStrings emits one connection string per selected name, and both
 * strings share the server, port, login and password boxes.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.Odbc;
using System.Collections.Generic;

namespace Syrenor.SqlSpec
{
	class ConnectionBrowserPostgreSQL : ConnectionBrowserBase
	{
		#region Constructors

		public ConnectionBrowserPostgreSQL(IConnectionStringProvider provider)
			: base(provider)
		{ }

		#endregion

		#region Protected Methods

		protected override void Init()
		{
			this.Text = "Browse for PostgreSQL databases";
			// The extra box holds the port, preset to PostgreSQL's standard 5432.
			extra.Text = "5432";
			labelExtra.Text = "Port:";
			server.Text = "localhost";
			Util.CreateToolTip(components, server, "Type in an PostgreSQL server name here.");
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
				// The doubled braces are format escapes that produce a literal {PostgreSQL
				// UNICODE}. {3} is the port and {4} the selected name, so localhost, 5432 and item
				// sales give Server=localhost;Port=5432;Database=sales;....
				foreach (object selectedObject in database.SelectedItems)
					connectionStrings.Add(string.Format("Driver={{PostgreSQL UNICODE}};Server={0};Port={3};Database={4};Uid={1};Pwd={2};",
						server.Text, login.Text, password.Text, extra.Text, selectedObject.ToString()));
				return connectionStrings;
			}
		}

		#endregion

        #region Protected Methods

		protected override void PopulateDatabases()
		{
			// The string names the postgres database, which a PostgreSQL cluster creates by
			// default, so the listing can connect before the user has chosen a database.
			string connString = string.Format("Driver={{PostgreSQL UNICODE}};Server={0};Port={3};Uid={1};Pwd={2};Database=postgres;",
				server.Text, login.Text, password.Text, extra.Text);
			// pg_database has a row for every database in the cluster, including the template
			// databases, so those show up in the list too.
			string sql = "select datname from pg_database;";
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
						// Names are appended without clearing the list, so calling this again adds
						// each name a second time.
						database.Items.Add(rdr.GetString(0));
					}
				}
			}
        }
        #endregion
	} 
}
