/*
 * Builds the SQLite documentation model as an XmlDocument by loading System.Data.SQLite.dll from
 * the program's own directory at run time and calling SQLiteConnection.GetSchema through
 * reflection. GetXml wraps GetXmlImpl, which opens one connection and records server properties.
 * It then fills the <database> root with tables, columns, indexes, triggers, views and foreign
 * keys per the detail flags, followed by sample rows and DDL-based dependencies. FetchObjects
 * creates top-level elements, while FetchChildObjects attaches child rows under parents found by
 * XPath, so parents must be fetched first. Failures are rethrown with either an install hint or
 * the last query.
 */
#region Using directives

using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Xml;

#endregion

namespace Syrenor.SqlSpec
{
	/// <summary>
	/// The primary driver class for SqlSpec when the platform is SQLite.
	/// </summary>
	class SqliteDoc : DocBase
	{
        /// <summary>
        /// Shown when the client DLL cannot be loaded; GetXml picks it by matching a
        /// FileNotFoundException whose message names System.Data.SQLite.
        /// </summary>
        private const string clientDllMissingMsg = @"It appears SqlSpec could not load System.Data.SQLite.dll.  
This dll is used by SqlSpec to connect to your SQLite database.  
You can download it here: http://sqlite.phxsoftware.com

After installing, you must copy System.Data.SQLite.dll
to the directory where SqlSpec.exe is installed.";

        /// <summary>
        /// Create a SqlSpec SQLite connection.
        /// </summary>
        /// <param name="configXML"></param>
        public SqliteDoc(
            string connectionString,
			int timeout,
			int sampleRowsTable,
			int sampleRowsView,
			int sampleCellSize,
			bool omitSystemObjects,
			bool parseXmlComments,
			int whatsNewHours,
			Syrenor.Visible.DocumentDetail detail,
            string sampleSortOrder,
            XmlDocument configXML
		)

			: base(connectionString, timeout, sampleRowsTable, sampleRowsView, sampleCellSize, parseXmlComments, omitSystemObjects, Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Permission), whatsNewHours, detail, sampleSortOrder, configXML)
		{
            // sampling not supported for Sqlite
            this.sampleSortOrder = "none";

            platform = Syrenor.Visible.Platform.SQLite;
		}

		/// <summary>
		/// Order matters: parent elements must exist before FetchChildObjects attaches columns,
		/// indexes, index columns, triggers and foreign keys to them, and rows whose parent element
		/// is missing are not attached.
		/// </summary>
		private XmlDocument GetXmlImpl()
		{
            XmlDocument xml = new XmlDocument();

            // Loaded up front so its SQLiteConnection type can be found for the GetSchema lookup
            // below.
            Assembly client = GetClientAssembly();

            xml.LoadXml("<database/>");
            using( IDbConnection con = GetConnection(connectionString) )
            {
            using (IDbCommand cmd = con.CreateCommand())
            {
                try { cmd.CommandTimeout = timeout; }
                catch { } // some commands do not support timeouts

                con.Open();

                OnProgress("Fetching server properties");
                // Sets ServerName and DatabaseName, which the trigger dependencies below use, so
                // it must run before any fetch.
                this.FetchProperties(con, cmd, xml);

                Type conntype = client.GetType("System.Data.SQLite.SQLiteConnection");
                // GetSchema(string, string[]) is found by reflection because the type exists only
                // in the assembly loaded from file; each call passes a collection name and null
                // restrictions.
                MethodInfo mi = conntype.GetMethod("GetSchema", new Type[] { typeof(string), typeof(string[]) });

                /************************************************************************/
                /* The System.Data.SQLite's GetSchema appears to work somewhat like SQL Server's.
                 * You can ask it for tables, columns, indexes, etc, and the client dll will give you back a
                 * DataTable with the information.  The connection string provides the database context.  One
                 * difference to note is that GetSchema only works on the connected database - you can only
                 * ask for TABLES, VIEWS, INDEXES, etc in the currently connected sqlite database.
                 /************************************************************************/

                if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Table))
                {
                    OnProgress("Fetching tables");
                    this.FetchObjects(con, mi, xml, "TABLES", "U", "table");
                    // Columns go under the table element whose name equals the row's parent
                    // attribute, with the escaped parent name filling '{0}' in the XPath.
                    this.FetchChildObjects(con, mi, xml, "TABLECOLUMNS", "column", "/database/table[@xtype='U' and @name={0}]", "COLUMN", "U");
                }

                if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Index))
                {
                    OnProgress("Fetching indexes");
                    this.FetchChildObjects(con, mi, xml, "INDEXES", "index", "/database/table[@xtype='U' and @name={0}]", "INDEX", "U");
                    // Index columns are matched by index name across all tables, so they rely on
                    // the index elements fetched just before.
                    this.FetchChildObjects(con, mi, xml, "INDEXCOLUMNS", "column", "/database/table[@xtype='U']/index[@name={0}]", "COLUMN", "INDEX");
                }

                if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Trigger))
                {
                    OnProgress("Fetching triggers");
                    // Triggers hang under their table, and FetchChildObjects also records a
                    // dependency entry linking the table and the trigger.
                    this.FetchChildObjects(con, mi, xml, "TRIGGERS", "trigger", "/database/table[@xtype='U' and @name={0}]", "TR", "U");
                }

                if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.View))
                {
                    OnProgress("Fetching views");
                    this.FetchObjects(con, mi, xml, "VIEWS", "V", "table");
                    this.FetchChildObjects(con, mi, xml, "VIEWCOLUMNS", "column", "/database/table[@xtype='V' and @name={0}]", "COLUMN", "V");
                }

                if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.ForeignKey))
                {
                    OnProgress("Fetching foreign keys");
                    this.FetchChildObjects(con, mi, xml, "FOREIGNKEYS", "constraint", "/database/table[@xtype='U' and @name={0}]", "FK", "U");

                    // find foreign keys and set name back to normal
                    XmlNodeList nl = xml.SelectNodes("/database/table[@xtype='U']/constraint[@type='FOREIGN KEY']");
                    // Only constraints whose type is 'FOREIGN KEY' are marked; isForeignKey='1' is
                    // what the diagram code searches for. Example: parent 'Orders' and refTable
                    // 'Customers' give 'foreign key from Orders to Customers'.
                    foreach (XmlElement el in nl)
                    {
                        el.SetAttribute("shortname", el.GetAttribute("name"));
                        el.SetAttribute("description", string.Format("foreign key from {0} to {1}", el.GetAttribute("parent"), el.GetAttribute("refTable")));
                        el.SetAttribute("isForeignKey", "1");
                    }
                }

                // Sampling runs if either limit is positive; the template places {1} after 'from'
                // and {0} after 'limit'.
                if (sampleRowsTable > 0 || sampleRowsView > 0)
                {
                    OnProgress("Fetching sample rows");
                    FetchSampleRows(cmd, xml, "select * from {1} limit {0}");
                }

                if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Dependency))
                {
                    OnProgress("Parsing DDL for dependencies");
                    // Runs last so the DDL parsing sees every element collected above.
                    Util.FetchDependenciesUsingRegularExpressions(xml, null, Syrenor.Visible.Platform.SQLite);
                }
            }
			}

			return xml;
		}

        /// <summary>
        /// Creates one top-level element per GetSchema row, copying the row's values onto it
        /// through Util.SetAttributes; a non-empty code attribute is also copied into a child
        /// &lt;code&gt; element after ReplaceInvalidChars.
        /// </summary>
        private void FetchObjects(IDbConnection connection, MethodInfo mi, XmlDocument xml, string restriction, string xtype, string elementName)
        {
            DataTable dt = (DataTable)mi.Invoke(connection, new object[] { restriction, null });

            foreach (DataRow dr in dt.Rows)
            {
                XmlElement e = xml.CreateElement(elementName);
                e.SetAttribute("xtype", xtype);

                Util.SetAttributes(dt, dr, e);

                string code = e.GetAttribute("code");
                if (!string.IsNullOrEmpty(code))
                {
                    XmlElement ce = xml.CreateElement("code");
                    ce.InnerText = Util.ReplaceInvalidChars(code);
                    e.AppendChild(ce);
                }

                xml.DocumentElement.AppendChild(e);
            }
        }

        /// <summary>
        /// Like FetchObjects, but each row's parent attribute selects its parent through the xpath
        /// template; rows with no parent attribute or no matching parent are created but never
        /// attached, so they don't appear in the document.
        /// </summary>
        private void FetchChildObjects(IDbConnection connection, MethodInfo mi, XmlDocument xml, string restriction, string elementName, string xpath, string xtype, string parentType)
        {
            DataTable dt = (DataTable)mi.Invoke(connection, new object[] { restriction, null });

            foreach (DataRow dr in dt.Rows)
            {
                XmlElement e = xml.CreateElement(elementName);
                e.SetAttribute("xtype", xtype);

                Util.SetAttributes(dt, dr, e, parentType);

                string code = e.GetAttribute("code");
                if (!string.IsNullOrEmpty(code))
                {
                    XmlElement ce = xml.CreateElement("code");
                    ce.InnerText = Util.ReplaceInvalidChars(code);
                    e.AppendChild(ce);
                }

                string parent = e.GetAttribute("parent");
                if (!string.IsNullOrEmpty(parent))
                {
                    XmlNode parentNode = xml.SelectSingleNode(string.Format(xpath, Util.FixStringForXpathAttribute(parent)));

                    if (parentNode != null)
                    {
                        parentNode.AppendChild(e);
                    }

                    // Only for triggers, and the dependency is added even when no parent element
                    // was found.
                    if (xtype == "TR")
                    {
                        Util.AddDependency(
                            xml,
                            Syrenor.Visible.Platform.SQLite,
                            this.ServerName,
                            this.DatabaseName,
                            parent,
                            parentType,
                            Syrenor.Visible.Platform.SQLite,
                            this.ServerName,
                            this.DatabaseName,
                            e.GetAttribute("name"),
                            xtype
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Reads ServerVersion and DataSource from the connection through Util.GetProperty and
        /// stamps them, the machine name and the current local time on the root element.
        /// </summary>
        private void FetchProperties(IDbConnection connection, IDbCommand c, XmlDocument xml)
		{
            string version = Util.GetProperty("ServerVersion", connection).ToString().Trim();
            this.OnProgress("SQLite version: " + version);

            // SQLite doesn't have an analog to SQL Server's SERVERPROPERTY().
            // Just set these two to sensible defaults (meaning 'the local machine', and 'database name' is the filename)
            this.ServerName = System.Environment.MachineName;
            this.DatabaseName = Util.GetProperty("DataSource", connection).ToString().Trim();
            xml.DocumentElement.SetAttribute("name", this.DatabaseName);
            xml.DocumentElement.SetAttribute("version", version);
            xml.DocumentElement.SetAttribute("server", this.ServerName);
            xml.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());
		}

        /// <summary>
        /// Determines whether the SQLite client can be instantiated
        /// </summary>
        /// <returns></returns>
        public static bool IsSqliteClientInstalled()
        {
            // Succeeds if the DLL loads and a connection object can be created; no Open call is
            // made, so the placeholder file name is never touched, and any exception yields false.
            try
            {
                GetConnection("Data Source=filename; Version=3;");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Main method to create the XML model of the SQLite database.
        /// </summary>
        /// <returns></returns>
		public override XmlDocument GetXml()
		{
			try
			{
				return this.GetXmlImpl();
			}
			catch (Exception e)
			{
                // A missing client DLL gets the install hint; any other failure reports
                // currentQuery with the original exception kept as the inner one.
                if (e is FileNotFoundException && e.Message.Contains("System.Data.SQLite"))
                {
                    throw new ApplicationException( clientDllMissingMsg, e);
                }
                else
                {
                    throw new ApplicationException(String.Format("Error occured for SQLite, last query:\r\n\r\n{0}", currentQuery), e);
                }
			}

		}

        /// <summary>
        /// Create a connection to a sqlite database. 
        /// </summary>
        /// <param name="connstr"></param>
        /// <returns></returns>
        internal static IDbConnection GetConnection(string connstr)
        {
            Assembly client = GetClientAssembly();

            // Calls the SQLiteConnection(string) constructor by reflection; 'as' yields null if
            // the created object is not an IDbConnection.
            return client.CreateInstance("System.Data.SQLite.SQLiteConnection",
               false, BindingFlags.CreateInstance, null,
               new object[] { connstr },
               null, null) as IDbConnection;
        }

        private static Assembly GetClientAssembly()
        {
            // The DLL is looked for only next to the executing assembly, as the install message
            // says; LoadFrom throws FileNotFoundException when it is absent.
            return Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "System.Data.SQLite.dll"));
        }
    }
}
