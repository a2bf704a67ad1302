/*
 * Builds an XML description of one MySQL database by running INFORMATION_SCHEMA queries, SHOW
 * commands and a read of mysql.proc over a connection created by reflection from MySql.Data.dll.
 * GetXml wraps GetXmlImpl, which opens one connection and reuses one command for every query.
 * FetchProperties must run first because it sets majorVersion, DatabaseName and ServerName, and
 * later queries and version checks depend on them. Tables, columns, keys, triggers, indexes,
 * routines and parameters become child elements of the root <database> element. Servers with a
 * major version of 4 or lower fall back to SHOW TABLES and SHOW COLUMNS and skip routines,
 * constraints and triggers. Each query is stored in currentQuery before it runs, so a failure can
 * report it.
 */
namespace Syrenor.SqlSpec
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Data;
    using System.Data.SqlClient;
    using System.Xml;
	using System.Reflection;
	using System.IO;
	using Syrenor.Visible;

	/// <summary>
	/// Turns a MySQL connection string into the shared XML document model of DocBase, with settings
	/// such as detail, timeout and sample row limits taken from the base class.
	/// </summary>
	internal class MySqlDoc2 : DocBase
	{
        /// <summary>
        /// Lists every view and base table in schema {0} as an xtype code and a name; because
        /// TABLE_TYPE is limited to two values, the else branch maps only 'BASE TABLE' to 'U'.
        /// </summary>
        const string allObjectsQuery = @"
select
    case TABLE_TYPE when 'VIEW' then 'V' else 'U' end
    ,TABLE_NAME
from INFORMATION_SCHEMA.TABLES 
where TABLE_SCHEMA='{0}' 
and TABLE_TYPE in ('VIEW','BASE TABLE')";

        /// <summary>
        /// Reads routines of schema {0} straight from mysql.proc so their raw param_list can be
        /// parsed; the name must stay the first column because FetchProcedures reads it by ordinal
        /// 0.
        /// </summary>
        const string procParams = @"
select
    name
    ,type
    ,specific_name
    ,language
    ,sql_data_access
    ,is_deterministic
    ,security_type
    ,param_list
    ,returns
    ,body
    ,definer
    ,created
    ,modified
    ,sql_mode
    ,comment
from mysql.proc
where db='{0}'
";

        /// <summary>
        /// Returns the character set, collation and path of schema {0}; every non-null value read
        /// becomes an attribute on the root element.
        /// </summary>
        const string databaseQuery = @"
select 
    DEFAULT_CHARACTER_SET_NAME
    ,DEFAULT_COLLATION_NAME
    ,SQL_PATH 
from INFORMATION_SCHEMA.SCHEMATA where SCHEMA_NAME='{0}'";
        
        /// <summary>
        /// Returns the triggers defined on table {1} of schema {0}; both placeholders are filled
        /// with EscapeLiteral.
        /// </summary>
        const string triggersQuery = @"
select
    TRIGGER_CATALOG
    ,TRIGGER_SCHEMA
    ,TRIGGER_NAME
    ,EVENT_MANIPULATION
    ,EVENT_OBJECT_CATALOG
    ,EVENT_OBJECT_SCHEMA
    ,EVENT_OBJECT_TABLE
    ,ACTION_ORDER
    ,ACTION_CONDITION
    ,ACTION_STATEMENT
    ,ACTION_ORIENTATION
    ,ACTION_TIMING
    ,ACTION_REFERENCE_OLD_TABLE
    ,ACTION_REFERENCE_NEW_TABLE
    ,ACTION_REFERENCE_OLD_ROW
    ,ACTION_REFERENCE_NEW_ROW
    ,CREATED
    ,SQL_MODE
    ,DEFINER
from INFORMATION_SCHEMA.TRIGGERS where TRIGGER_SCHEMA='{0}' and EVENT_OBJECT_TABLE='{1}'
";

        /// <summary>
        /// Returns one row per column of every key on table {1}, so a two-column foreign key
        /// produces two constraint elements; PRIMARY rows are skipped here because FetchIndexes
        /// emits them.
        /// </summary>
        const string constraintsQuery = @"
select
    CONSTRAINT_CATALOG
    ,CONSTRAINT_SCHEMA
    ,CONSTRAINT_NAME
    ,TABLE_CATALOG
    ,TABLE_SCHEMA
    ,TABLE_NAME
    ,COLUMN_NAME
    ,ORDINAL_POSITION
    ,POSITION_IN_UNIQUE_CONSTRAINT
    ,REFERENCED_TABLE_SCHEMA
    ,REFERENCED_TABLE_NAME
    ,REFERENCED_COLUMN_NAME
from INFORMATION_SCHEMA.KEY_COLUMN_USAGE where TABLE_SCHEMA='{0}' and TABLE_NAME='{1}'
";
        
        /// <summary>
        /// Returns one row per column of table {1} in schema {0}; used only when the major version
        /// is above 4.
        /// </summary>
        const string columnsQuery = @"
select 
    TABLE_CATALOG
    ,TABLE_SCHEMA
    ,TABLE_NAME
    ,COLUMN_NAME
    ,ORDINAL_POSITION
    ,COLUMN_DEFAULT
    ,IS_NULLABLE
    ,DATA_TYPE
    ,CHARACTER_MAXIMUM_LENGTH
    ,CHARACTER_OCTET_LENGTH
    ,NUMERIC_PRECISION
    ,NUMERIC_SCALE
    ,CHARACTER_SET_NAME
    ,COLLATION_NAME
    ,COLUMN_TYPE
    ,COLUMN_KEY
    ,EXTRA
    ,PRIVILEGES
    ,COLUMN_COMMENT
from INFORMATION_SCHEMA.COLUMNS where TABLE_SCHEMA='{0}' and TABLE_NAME='{1}'
";
        
        /// <summary>
        /// Has no placeholder, so string.Format leaves it unchanged, and it lists tables of the
        /// connection's current database.
        /// </summary>
        const string tablesQuery40 = @"SHOW TABLES";
        
        /// <summary>
        /// Returns size, engine, date and comment data for each view and base table of schema {0};
        /// CREATE_TIME and UPDATE_TIME become created and modified, which FetchWhatsNew reads.
        /// </summary>
        const string tablesQuery50 = @"
select
    TABLE_CATALOG
    ,TABLE_SCHEMA
    ,TABLE_NAME
    ,TABLE_TYPE
    ,ENGINE
    ,VERSION
    ,ROW_FORMAT
    ,TABLE_ROWS
    ,AVG_ROW_LENGTH
    ,DATA_LENGTH
    ,MAX_DATA_LENGTH
    ,INDEX_LENGTH
    ,DATA_FREE
    ,AUTO_INCREMENT
    ,CREATE_TIME
    ,UPDATE_TIME
    ,CHECK_TIME
    ,TABLE_COLLATION
    ,CHECKSUM
    ,CREATE_OPTIONS
    ,TABLE_COMMENT
from INFORMATION_SCHEMA.TABLES where TABLE_SCHEMA='{0}' and TABLE_TYPE in ('VIEW','BASE TABLE')
";
      
        /// <summary>
        /// Returns procedures and functions of schema {0}; ROUTINE_TYPE decides between the P and
        /// FN xtype codes.
        /// </summary>
        const string procsQuery = @"
select
    SPECIFIC_NAME
    ,ROUTINE_CATALOG
    ,ROUTINE_SCHEMA
    ,ROUTINE_NAME
    ,ROUTINE_TYPE
    ,DTD_IDENTIFIER
    ,ROUTINE_BODY
    ,ROUTINE_DEFINITION
    ,EXTERNAL_NAME
    ,EXTERNAL_LANGUAGE
    ,PARAMETER_STYLE
    ,IS_DETERMINISTIC
    ,SQL_DATA_ACCESS
    ,SQL_PATH
    ,SECURITY_TYPE
    ,CREATED
    ,LAST_ALTERED
    ,SQL_MODE
    ,ROUTINE_COMMENT
    ,DEFINER
from INFORMATION_SCHEMA.ROUTINES where ROUTINE_SCHEMA='{0}' and ROUTINE_TYPE in ('PROCEDURE','FUNCTION')
";
        
		/// <summary>
		/// Message used by GetXml when loading the client assembly fails with a file-not-found
		/// error that names MySql.Data.
		/// </summary>
		const string mysqlDataMissingMsg = @"It appears SqlSpec could not load MySql.Data.dll.  
This dll is used by SqlSpec to connect to your MySQL server.  
You can download it here: http://dev.mysql.com/downloads/connector/net
It's part of the MySQL Connector/NET component.

After installing Connector/NET, you must copy MySql.Data.dll 
to the directory where SqlSpec.exe is installed.";

        /// <summary>
        /// Format for index names as table.key, for example "orders.PRIMARY", so indexes with the
        /// same key name on different tables stay distinct in the XML.
        /// </summary>
        static string twoPartName = "{0}.{1}";
        /// <summary>
        /// Zero until FetchProperties parses the server version; each check of "majorVersion &gt;
        /// 4" therefore needs FetchProperties to have run.
        /// </summary>
        int majorVersion; 
        
		public MySqlDoc2(string connectionString, int timeout, int sampleRowsTable, int sampleRowsView, int maxCharsForSampleRowCell, 
			bool parseXmlComments, int whatsNewHours, Syrenor.Visible.DocumentDetail detail, string sampleSortOrder, XmlDocument configXML):
		base(connectionString, timeout, sampleRowsTable, sampleRowsView, maxCharsForSampleRowCell, 
            parseXmlComments, true, false, whatsNewHours,detail,sampleSortOrder, configXML)
		{
            // The caller's sampleSortOrder is overwritten below, so the argument has no effect for
            // this platform.
            platform = Platform.MySQL;
            //mysql is case sensitive on most platforms, so it would be unlikely to have two tables with the same name
            this.sampleSortOrder = "none";
		}

		/// <summary>
		/// Loads MySql.Data.dll from the folder of the executing assembly; if the file is absent
		/// LoadFrom throws FileNotFoundException, which GetXml turns into the install message.
		/// </summary>
		static Assembly GetMySqlDataAssembly()
		{
			return Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "MySql.Data.dll"));
		}

		/// <summary>
		/// Prepares a value for a single-quoted SQL literal by doubling backslashes and single
		/// quotes, so O'Brien becomes O''Brien and a\b becomes a\\b; null passes through and
		/// string.Format renders it empty.
		/// </summary>
		static string EscapeLiteral(string value)
		{
			if (value == null) return value;
			return value.Replace("\\", "\\\\").Replace("'", "''");
		}

		/// <summary>
		/// Prepares a name for a backtick-quoted identifier by doubling backticks, so a`b is
		/// written as `a``b`; null passes through unchanged.
		/// </summary>
		static string EscapeIdentifier(string value)
		{
			if (value == null) return value;
			return value.Replace("`", "``");
		}

		/// <summary>
		/// Every failure leaves as an ApplicationException; currentQuery holds the last query
		/// assigned, which may precede the step that actually failed, for example an XML parse.
		/// </summary>
		public override XmlDocument GetXml()
		{
			try
			{
				return GetXmlImpl();
			}
			catch(Exception ex)
			{
				// A missing MySql.Data assembly gets the install instructions instead of the query
				// text.
				if (ex is System.IO.FileNotFoundException && ex.Message.Contains("MySql.Data"))
				{
					throw new ApplicationException(mysqlDataMissingMsg, ex);
				}

                throw new ApplicationException(string.Format("Error occured for MySQL, last query:\r\n\r\n{0}", this.currentQuery), ex);
			}
		}

		private XmlDocument GetXmlImpl()
		{
            XmlDocument xml = new XmlDocument();
			// Every fetch step appends to this root element, and the XPath expressions below all
			// start from /database.
			xml.LoadXml("<database/>");

            using(IDbConnection connection = GetMySqlConnection(connectionString))
			{
				using(IDbCommand c = connection.CreateCommand())
				{
					try
					{
						// The timeout is set before Open; a client that rejects it leaves the
						// command with its default.
						c.CommandTimeout = timeout;
					}
					catch{} //some client (connector/odbc-5.3.2 doesn't support timeouts apparently.

					connection.Open();

					OnProgress(new ProgressEventArgs("Fetching server properties", 10));
					// Must run before the other fetches: it sets majorVersion, DatabaseName and
					// ServerName, which they use in queries and version checks.
					FetchProperties(connection, c, xml);

					if (Util.GetDetail(detail, DocumentDetail.Table) || Util.GetDetail(detail, DocumentDetail.View))
					{
						OnProgress(new ProgressEventArgs("Fetching tables", 20));
						// Runs when either tables or views are requested; FetchTables filters each
						// row by its own type.
						FetchTables(c, xml);
					}

					//routines are only supported starting at 5.0
					if (majorVersion > 4 && Util.GetDetail(detail, DocumentDetail.Procedure))
					{
						OnProgress(new ProgressEventArgs("Fetching procedures", 30));
						// Routines come after tables so dependency parsing and FetchWhatsNew see
						// both kinds of element.
						FetchProcedures(c, xml);
					}

                    //parse dependencies
                    if (Util.GetDetail(detail, DocumentDetail.Dependency))
                    {
                        OnProgress(new ProgressEventArgs("Fetching dependencies", 40));
                        // Maps each object type code to the XPath of its code elements; code
                        // elements exist only when parseXmlComments or DDL detail is on, so
                        // otherwise no dependencies are found.
                        Dictionary<string, string> xpaths = new Dictionary<string, string>();
                        xpaths.Add("V", "/database/table[@xtype='V']/code");
                        xpaths.Add("P", "/database/procedure[@xtype='P']/code");
                        xpaths.Add("FN", "/database/procedure[@xtype='FN']/code");
                        xpaths.Add("TR", "/database/table/trigger/code");
                        Util.FetchDependenciesUsingRegularExpressions(xml, xpaths, Platform.MySQL);
                    }

					if (this.whatsNewHours > 0)
					{
						// Runs after tables and routines are added, since it reads their created
						// and modified attributes.
						FetchWhatsNew(xml);
					}

					if (this.parseXmlComments)
					{
						OnProgress(new ProgressEventArgs("Parsing xml comments", 50));
						DatabaseSpecGenerator.DoParseXmlComments(xml);
					}

					// Comments kept in the side table by the comment editor, as the other
					// table-based platforms read them.
					OnProgress(new ProgressEventArgs("Fetching comments", 60));
					// A failure while reading comments is logged and the document is still
					// returned.
					try { FetchExtendedProperties(c, xml); }
					catch (Exception ex) { LogException(ex); }
				}
			}
			
            return xml;
		}

		/// <summary>
		/// Creates the connection type by name with the connection string as its only constructor
		/// argument; the connection is returned unopened, and the caller owns and disposes it.
		/// </summary>
		internal static IDbConnection GetMySqlConnection(string connstr)
		{
			Assembly mySqlData = GetMySqlDataAssembly();
			// Assembly.CreateInstance returns null when the type is not found, and the cast yields
			// null if the object is not an IDbConnection.
			return mySqlData.CreateInstance("MySql.Data.MySqlClient.MySqlConnection", false, BindingFlags.CreateInstance, null, new object[]{connstr}, null, null) as IDbConnection;
		}

		/// <summary>
		/// Adds a &lt;recentChange&gt; element for each direct child of &lt;database&gt; that has
		/// xtype, name and a created or modified attribute. An element is recent when either
		/// date is within whatsNewHours of the local time now.
		/// </summary>
		private void FetchWhatsNew(XmlDocument xml)
		{
			// Local time, compared against dates parsed from the attributes in the current
			// culture.
			DateTime now = DateTime.Now;

			// Only direct children of the root match, so tables and routines are checked but
			// nested triggers and indexes are not.
			XmlNodeList nodes = xml.SelectNodes("/database/*[@xtype and @name and (@created or @modified)]");
			for(int i = 0; i < nodes.Count; i++)
			{
				XmlElement node = (XmlElement)nodes[i];
				string xtype = node.GetAttribute("xtype");
				string name = node.GetAttribute("name");
				// A missing date becomes MinValue, whose age in hours is enormous, so it never
				// counts as recent on its own.
				DateTime created = string.IsNullOrEmpty(node.GetAttribute("created")) ? 
					DateTime.MinValue : Convert.ToDateTime(node.GetAttribute("created"));

				DateTime modified = string.IsNullOrEmpty(node.GetAttribute("modified")) ? 
					DateTime.MinValue : Convert.ToDateTime(node.GetAttribute("modified"));

				// An element is skipped only when both dates are old; with whatsNewHours 24, a
				// table created two hours ago and never modified is still reported.
				if ((now - created).TotalHours >= whatsNewHours)
				{
					if ((now - modified).TotalHours >= whatsNewHours)
					{
						continue;
					}
				}

				XmlElement recentChange = xml.CreateElement("recentChange");
				recentChange.SetAttribute("xtype", xtype);
				recentChange.SetAttribute("name", name);
				// Attributes are written only for dates that were present.
				if (created > DateTime.MinValue)
					recentChange.SetAttribute("created", created.ToString());
				if (modified > DateTime.MinValue)
					recentChange.SetAttribute("modified", modified.ToString());
				recentChange.SetAttribute("isnew", true.ToString());
				xml.DocumentElement.AppendChild(recentChange);
			}
		}

		private void FetchProperties(IDbConnection connection, IDbCommand c, XmlDocument xml)
		{
			// A version string such as "5.7.31-log" must contain at least one dot; the text before
			// the first dot, "5", becomes majorVersion.
			string version = Util.GetProperty("ServerVersion", connection).ToString().Trim();
			OnProgress(new ProgressEventArgs("MySQL server version: " + version, 1));
			
			string majorVersion = version.Substring(0, version.IndexOf('.'));
			this.majorVersion = Convert.ToInt32(majorVersion);
        	
            string dataSource = (Util.GetProperty("DataSource", connection)).ToString().Trim();

            // DatabaseName and ServerName feed every later query and every dependency record.
            DatabaseName = connection.Database;
            ServerName = dataSource;
            
            xml.DocumentElement.SetAttribute("name", connection.Database);
			xml.DocumentElement.SetAttribute("version", version);
			xml.DocumentElement.SetAttribute("server", dataSource);
			xml.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());

			//only with version 5+, INFORMATION_SCHEMA is supported
			if (this.majorVersion > 4 && Util.GetDetail(detail, DocumentDetail.DatabaseProperty))
			{
				// One row is expected for the current schema; only non-null columns become
				// attributes.
				c.CommandText = currentQuery = string.Format(databaseQuery, EscapeLiteral(connection.Database));
				using(IDataReader r = c.ExecuteReader())
				{
					while(r.Read())
					{
						if(!r.IsDBNull(r.GetOrdinal("DEFAULT_CHARACTER_SET_NAME")))
						{
							xml.DocumentElement.SetAttribute("default_char_set", r.GetString(r.GetOrdinal("DEFAULT_CHARACTER_SET_NAME")));
						}
						if(!r.IsDBNull(r.GetOrdinal("DEFAULT_COLLATION_NAME")))
						{
							xml.DocumentElement.SetAttribute("default_collation", r.GetString(r.GetOrdinal("DEFAULT_COLLATION_NAME")));
						}
						if(!r.IsDBNull(r.GetOrdinal("SQL_PATH")))
						{
							xml.DocumentElement.SetAttribute("sql_path", r.GetString(r.GetOrdinal("SQL_PATH")));
						}
					}
				}
			}

			if (Util.GetDetail(detail, DocumentDetail.ServerProperty))
			{
				// SHOW VARIABLES reports a single value, so configValue and runValue both receive
				// it.
				c.CommandText = currentQuery = @"SHOW VARIABLES;";
				using(IDataReader r = c.ExecuteReader())
				{
					while(r.Read())
					{
						XmlElement el = xml.CreateElement("serverProperty");
						Util.GetCell(el, "name", r, "Variable_name");
						Util.GetCell(el, "configValue", r, "Value");
						Util.GetCell(el, "runValue", r, "Value");
						xml.DocumentElement.AppendChild(el);
					}
				}

				// Each engine row becomes an engine element with its support level and comment.
				c.CommandText = currentQuery = @"SHOW ENGINES;";
				using(IDataReader r = c.ExecuteReader())
				{
					while(r.Read())
					{
						XmlElement el = xml.CreateElement("engine");
						Util.GetCell(el, "name", r, "Engine");
						Util.GetCell(el, "support", r, "Support");
						Util.GetCell(el, "comment", r, "Comment");
						xml.DocumentElement.AppendChild(el);
					}
				}
			}

			if (parseXmlComments || Util.GetDetail(detail, DocumentDetail.DDL))
			{
				//get the ddl syntax to create the database
				c.CommandText = currentQuery = string.Format("SHOW CREATE DATABASE `{0}`;", EscapeIdentifier(connection.Database));
				using(IDataReader r = c.ExecuteReader())
				{
					while(r.Read())
					{
						XmlElement el = xml.CreateElement("code");
						el.InnerText = Util.ReplaceInvalidChars(r.GetString(1));
						xml.DocumentElement.AppendChild(el);
					}
				}
			}
		}

		private void FetchProcedures(IDbCommand c, XmlDocument xml)
		{
			Dictionary<string, string> names = new Dictionary<string,string>();

			//first, fetch general routine properties
			string query = string.Format(procsQuery, EscapeLiteral(this.DatabaseName));
			c.CommandText = currentQuery = query;
			using(IDataReader r = c.ExecuteReader())
			{
				while(r.Read())
				{
					XmlElement procElem = xml.CreateElement("procedure");
					// The query only returns PROCEDURE or FUNCTION, so anything other than
					// PROCEDURE is marked FN.
					string type = r.GetString(r.GetOrdinal("ROUTINE_TYPE"));
					string name = r.GetString(r.GetOrdinal("ROUTINE_NAME"));
					procElem.SetAttribute("xtype", type == "PROCEDURE" ? "P" : "FN");
					procElem.SetAttribute("name", name);
					// A procedure and a function may share a name, so a later entry replaces an
					// earlier one.
					names[name] = type;

					Util.GetCell(procElem, "dtd_identifier", r, "DTD_IDENTIFIER");
					Util.GetCell(procElem, "external_name", r, "EXTERNAL_NAME");
					Util.GetCell(procElem, "external_language", r, "EXTERNAL_LANGUAGE");
					Util.GetCell(procElem, "parameter_style", r, "PARAMETER_STYLE");
					Util.GetCell(procElem, "deterministic", r, "IS_DETERMINISTIC");
					Util.GetCell(procElem, "sql_data_access", r, "SQL_DATA_ACCESS");
					Util.GetCell(procElem, "sql_path", r, "SQL_PATH");
					Util.GetCell(procElem, "security_type", r, "SECURITY_TYPE");
					// created and modified are the attributes FetchWhatsNew reads for recent
					// changes.
					Util.GetCell(procElem, "created", r, "CREATED");
					Util.GetCell(procElem, "modified", r, "LAST_ALTERED");
					Util.GetCell(procElem, "sql_mode", r, "SQL_MODE");
					Util.GetCell(procElem, "comment", r, "ROUTINE_COMMENT");
					Util.GetCell(procElem, "definer", r, "DEFINER");
					xml.DocumentElement.AppendChild(procElem);
				}
			}

			//now, fetch data from param_list.  we need to parse it
			c.CommandText = currentQuery = string.Format(procParams, EscapeLiteral(DatabaseName));
			using(IDataReader r = c.ExecuteReader())
			{
				//necessary to read bytes instead of string (see http://www.eggheadcafe.com/software/aspnet/33024590/comments-removed-from-mysqlpn.aspx)
				ASCIIEncoding e = new ASCIIEncoding();
				while(r.Read())
				{
					int paramListOrdinal = r.GetOrdinal("param_list");
					string type = r.GetString(r.GetOrdinal("type"));

					//nice format: encrypt_pw(password varchar(50), salt varchar(35), method varchar(10))
					//very nice format: encrypt_pw(<parameters><parameter><pNumber>1</pNumber><pType>"password"</pType><pDataType>"varchar(50)"</pDataType><pMode>IN</pMode></parameter><parameter><pNumber>2</pNumber><pType>"salt"</pType><pDataType>"varchar(35)"</pDataType><pMode>IN</pMode></parameter><parameter><pNumber>3</pNumber><pType>"method"</pType><pDataType>"varchar(10)"</pDataType><pMode>IN</pMode></parameter></parameters>)
					if(r.IsDBNull(paramListOrdinal) == false)
					{
						// param_list arrives as bytes and is decoded as ASCII before parsing.
						string paramList = e.GetString((byte[])r.GetValue(paramListOrdinal));

						//if the param list is stored in XML, parse it
						if(paramList.Contains("<parameters>"))
						{
							try
							{
								XmlDocument tempXml = new XmlDocument();
								// If the XML cannot be loaded, the failure is logged and the raw
								// text is split as is.
								string xmlText = paramList.Replace("--", "");
								tempXml.LoadXml(xmlText);
								paramList = tempXml.InnerText;
							}
							catch(Exception ex)
							{
								LogException("Parsing param_list XML failed", ex);
							}
						}

						// Splits only on comma followed by a space, so "decimal(10,2)" stays in
						// one piece. A procedure entry reads "IN qty decimal(10,2)", giving mode,
						// name and type; with no mode word it reads "qty decimal(10,2)" and the
						// mode is IN. A function entry reads "qty decimal(10,2)", giving name
						// and type. A parameter that fails to parse is logged and skipped; the
						// rest are kept.
						string[] parameters = paramList.Split(new string[]{", "}, StringSplitOptions.RemoveEmptyEntries);
						for(int j = 0; j < parameters.Length; j++)
						{
							try
							{
								// Example: "INOUT total int unsigned" splits into four pieces;
								// mode INOUT gives first 1, the name is "total" and the type is
								// "int unsigned", while the mode is written with its original
								// case.
								string[] pieces = parameters[j].Trim().Split(new char[]{' '});
								if(type == "PROCEDURE")
								{
									string mode = pieces[0].Trim().ToUpperInvariant();
									int first = (mode == "IN" || mode == "OUT" || mode == "INOUT") ? 1 : 0;
									string dataType = "";

									for(int i = first + 1; i < pieces.Length; i++)
									{
										dataType += pieces[i] + " ";
									}
									// j is the zero-based position in the list and is stored as
									// the parameter ordinal; column 0 is the routine name.
									AddParam(xml, j, r.GetString(0), pieces[first].Trim(), dataType.Trim(), first == 1 ? pieces[0].Trim() : "IN");
								}
								else if(type == "FUNCTION")
								{
									string dataType = "";

									//data_type_parameter1 data_type_parameter2...
									for(int i = 1; i < pieces.Length; i++)
									{
										dataType += pieces[i] + " ";
									}
									// Functions get no inOut attribute; their return type is not
									// part of param_list.
									AddParam(xml, j, r.GetString(0), pieces[0].Trim(), dataType.Trim(), null);
								}
							}
							catch(Exception ex)
							{
								LogException(string.Format("Parsing param_list failed. param_list:\r\n{0}\r\n\r\nparam:\r\n{1}", paramList, parameters[j]), ex);
							}
						}
					}
				}
			}

			if (parseXmlComments || Util.GetDetail(detail, DocumentDetail.DDL))
			{
				//get the ddl syntax to create each procedure
				XmlNodeList procs = xml.SelectNodes("/database/procedure");
				for(int i = 0; i < procs.Count; i++)
				{
					XmlElement procElem = (XmlElement)procs[i];
					string type = procElem.GetAttribute("xtype");
					// xtype P maps back to PROCEDURE and FN to FUNCTION.
					string short_type = type == "P" ? "PROCEDURE" : "FUNCTION";
					query = string.Format("SHOW CREATE {0} `{1}`", short_type, EscapeIdentifier(procElem.GetAttribute("name")));
					c.CommandText = currentQuery = query;
					using(IDataReader r = c.ExecuteReader())
					{
						while(r.Read())
						{
							XmlElement el = xml.CreateElement("code");
							el.InnerText = Util.ReplaceInvalidChars(r.GetString(2));
							procElem.AppendChild(el);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds a param element to the first procedure element with the given name; if no such
		/// element exists, the parameter is dropped without a log entry.
		/// </summary>
		private void AddParam(XmlDocument xml, int ordinal, string procName, string paramName, string datatype, string inout)
		{
			// The name is quoted for the XPath attribute test by Util.FixStringForXpathAttribute.
			XmlElement procElem = xml.SelectSingleNode(string.Format("/database/procedure[@name={0}]", Util.FixStringForXpathAttribute(procName))) as XmlElement;
			if (procElem != null)
			{
				XmlElement param = xml.CreateElement("param");
				param.SetAttribute("name", paramName);
				param.SetAttribute("datatype", datatype);
				param.SetAttribute("ordinal", ordinal.ToString());
				if (inout != null)
				{
					param.SetAttribute("inOut", inout);
				}
				procElem.AppendChild(param);
			}
		}

		/// <summary>
		/// Works in two phases: first it lists tables and views as elements, then it walks every
		/// table element to add columns, keys, triggers, indexes, sample rows and DDL, one query
		/// per table per feature.
		/// </summary>
		private void FetchTables(IDbCommand c, XmlDocument xml)
		{
			if (majorVersion > 4)
			{
				string query = string.Format(tablesQuery50, EscapeLiteral(DatabaseName));
				c.CommandText = currentQuery = query;
				using(IDataReader r = c.ExecuteReader())
				{
					while(r.Read())
					{
						string tableType = r.GetString(r.GetOrdinal("TABLE_TYPE"));

						// Views and tables are filtered separately, so requesting only views
						// yields no U elements.
						if (tableType == "VIEW" && !Util.GetDetail(detail, DocumentDetail.View)) continue;
						if (tableType != "VIEW" && !Util.GetDetail(detail, DocumentDetail.Table)) continue;

						XmlElement elem = xml.CreateElement("table");
						elem.SetAttribute("xtype", tableType == "VIEW" ? "V" : "U");
						Util.GetCell(elem, "name", r, "TABLE_NAME");
						Util.GetCell(elem, "engine", r, "ENGINE");
						Util.GetCell(elem, "version", r, "VERSION");
						Util.GetCell(elem, "row_format", r, "ROW_FORMAT");
						Util.GetCell(elem, "rowcount", r, "TABLE_ROWS");
						Util.GetCell(elem, "avg_row_length", r, "AVG_ROW_LENGTH");
						Util.GetCell(elem, "datasizeKB", r, "DATA_LENGTH");
						Util.GetCell(elem, "max_data_length", r, "MAX_DATA_LENGTH");
						Util.GetCell(elem, "indexsizeKB", r, "INDEX_LENGTH");
						Util.GetCell(elem, "data_free", r, "DATA_FREE");
						Util.GetCell(elem, "auto_increment", r, "AUTO_INCREMENT");
						Util.GetCell(elem, "created", r, "CREATE_TIME");
						Util.GetCell(elem, "modified", r, "UPDATE_TIME");
						Util.GetCell(elem, "check_time", r, "CHECK_TIME");
						Util.GetCell(elem, "collation", r, "TABLE_COLLATION");
						Util.GetCell(elem, "checksum", r, "CHECKSUM");
						Util.GetCell(elem, "create_options", r, "CREATE_OPTIONS");
						Util.GetCell(elem, "comment", r, "TABLE_COMMENT");
						xml.DocumentElement.AppendChild(elem);
					}
				}
			}
			else if (Util.GetDetail(detail, DocumentDetail.Table))
			{
				// Before version 5 views cannot be told apart, so every row is marked U and only
				// the Table detail is checked.
				string query = string.Format(tablesQuery40, DatabaseName);
				c.CommandText = currentQuery = query;
				using(IDataReader r = c.ExecuteReader())
				{
					while(r.Read())
					{
						XmlElement elem = xml.CreateElement("table");
						elem.SetAttribute("xtype", "U");
						elem.SetAttribute("name", r.GetString(0));
						xml.DocumentElement.AppendChild(elem);
					}
				}
			}

			XmlNodeList tableNodes = xml.SelectNodes("/database/table");
			for (int i = 0; i < tableNodes.Count; i++)
			{
				XmlElement tableElem = (XmlElement)tableNodes[i];
				string typeCode = tableElem.GetAttribute("xtype");
				string type = typeCode == "U" ? "TABLE" : "VIEW";
				string name = tableElem.GetAttribute("name");
                // Reset for each table so text from the previous table cannot carry over.
                string codeText = ""; //must set codeText again for each table

                // Progress messages are sent only for the first table, all at 20 percent.
                bool firstTime = i == 0;
                if (firstTime)
                {
                    OnProgress(new ProgressEventArgs("Fetching columns", 20));
                }
				// Columns are fetched for views as well as tables.
				FetchColumns(c, xml, tableElem, name);

				//views don't support indexes, constraints, or triggers
				if (typeCode == "U")
				{
					//do this here since there's no code stored for constraints or triggers in the db
					bool constraintOrFK = Util.GetDetail(detail, DocumentDetail.Constraint) || Util.GetDetail(detail, DocumentDetail.ForeignKey);

					if(constraintOrFK)
					{
						if (firstTime)
						{
							OnProgress(new ProgressEventArgs("Fetching constraints", 20));
						}
						// Adds unique and foreign-key column rows; primary keys come from
						// FetchIndexes.
						FetchConstraints(c, xml, tableElem, name);
					}

					if (Util.GetDetail(detail, DocumentDetail.Trigger))
					{
						if (firstTime)
						{
							OnProgress(new ProgressEventArgs("Fetching triggers", 20));
						}
						FetchTriggers(c, xml, tableElem, name);
					}

					if (Util.GetDetail(detail, DocumentDetail.Index))
					{
						if (firstTime)
						{
							OnProgress(new ProgressEventArgs("Fetching indexes", 20));
						}
						// Adds index elements and, for PRIMARY, one constraint element per key
						// column.
						FetchIndexes(c, xml, tableElem, name);
					}
				}

				if (this.sampleRowsTable > 0)
				{
					try
					{
						// A failure reading sample rows is logged and does not stop the rest of
						// the table's data.
						FetchSampleRows(c, xml, tableElem, name);
					}
					catch(Exception e)
					{
						LogException(e);
					}
				}

				if(parseXmlComments || Util.GetDetail(detail, DocumentDetail.DDL))
				{
					//get the ddl syntax to create each view
					//"SHOW CREATE TABLE" works for both tables and views
					string query = string.Format("SHOW CREATE {0} `{1}`", type, EscapeIdentifier(name));
					c.CommandText = currentQuery = query;
					using(IDataReader r = c.ExecuteReader())
					{
						while(r.Read())
						{
							XmlElement el = xml.CreateElement("code");
                            codeText = r.GetString(1);
                            el.InnerText = Util.ReplaceInvalidChars(codeText);
							tableElem.AppendChild(el);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads at most sampleRowsTable rows with LIMIT; the table name is not qualified, so it
		/// resolves in the connection's current database.
		/// </summary>
		private void FetchSampleRows(IDbCommand c, XmlDocument xml, XmlElement elem, string tableName)
		{
			string query = string.Format("select * from `{1}` limit {0};", this.sampleRowsTable, EscapeIdentifier(tableName));
			c.CommandText = currentQuery = query;

			XmlElement rows = xml.CreateElement("rows");
			using(IDataReader r = c.ExecuteReader())
			{
				while(r.Read())
				{
					XmlElement row = xml.CreateElement("row");
					for(int i = 0; i < r.FieldCount; i++)
					{
						XmlElement col = xml.CreateElement("col");
						// Each value is converted with ToString, so a DBNull cell becomes an empty
						// string.
						string value = r.GetValue(i).ToString();
						
						// Long values are cut to maxCharsForSampleRowCell characters; with a limit
						// of 5, "abcdefgh" is stored as "abcde".
						if (value.Length > this.maxCharsForSampleRowCell)
						{
							value = value.Substring(0, this.maxCharsForSampleRowCell);
						}

						col.SetAttribute("value", Util.ReplaceInvalidChars(value));
						row.AppendChild(col);
					}
					rows.AppendChild(row);
				}
			}
			// The rows element is appended even when the table is empty.
			elem.AppendChild(rows);
		}

		/// <summary>
		/// SHOW INDEX returns one row per column of each index; the first row of a key creates the
		/// index element and records a dependency, and later rows add column children, so key
		/// idx(a,b) on t gives index "t.idx" with columns a and b.
		/// </summary>
		private void FetchIndexes(IDbCommand c, XmlDocument xml, XmlElement tableElem, string tableName)
		{
			string query = string.Format("SHOW INDEX FROM `{0}` FROM `{1}`", EscapeIdentifier(tableName), EscapeIdentifier(this.DatabaseName));
			c.CommandText = currentQuery = query;
			using(IDataReader r = c.ExecuteReader())
			{
				while(r.Read())
				{
                    string name = string.Format(twoPartName, tableName, r.GetString(r.GetOrdinal("Key_name")));
					string shortname = r.GetString(r.GetOrdinal("Key_name"));

					XmlElement indexElem = null;

                    // The lookup uses both the table name and the two-part index name, so an index
                    // is found again only within its own table.
                    indexElem = xml.SelectSingleNode(string.Format("/database/table[@name={0}]/index[@name={1}]", Util.FixStringForXpathAttribute(tableName), Util.FixStringForXpathAttribute(name))) as XmlElement;
					if (indexElem != null)
					{
						//add modifier to existing index
						XmlElement mod = xml.CreateElement("column");
						Util.GetCell(mod, "name", r, "Column_name");
						Util.GetCell(mod, "ordinal", r, "Seq_in_index");
						// SHOW INDEX is not read for sort order, so every column is written as
						// ascending.
						mod.SetAttribute("descending", "False");
						indexElem.AppendChild(mod);
					}
					else
					{
						indexElem = xml.CreateElement("index");
						indexElem.SetAttribute("xtype", "INDEX");
						indexElem.SetAttribute("name", name);
						Util.GetCell(indexElem, "shortname", r, "Key_name");

						Util.GetCell(indexElem, "non_unique", r, "Non_unique");
						Util.GetCell(indexElem, "collation", r, "Collation");
						Util.GetCell(indexElem, "cardinality", r, "Cardinality");
						Util.GetCell(indexElem, "sub_part", r, "Sub_part");
						Util.GetCell(indexElem, "packed", r, "Packed");
						Util.GetCell(indexElem, "null", r, "Null");
						Util.GetCell(indexElem, "index_type", r, "Index_type");
						Util.GetCell(indexElem, "comment", r, "Comment");
						tableElem.AppendChild(indexElem);
						
						//add modifier
						XmlElement mod = xml.CreateElement("column");
						Util.GetCell(mod, "name", r, "Column_name");
						Util.GetCell(mod, "ordinal", r, "Seq_in_index");
						mod.SetAttribute("descending", "False");
						indexElem.AppendChild(mod);


						// Recorded once per index, on the row that creates it, linking the table
						// to the index.
						Util.AddDependency(xml,
							Platform.MySQL, ServerName, DatabaseName, tableName, "U",
							Platform.MySQL, ServerName, DatabaseName, name, "INDEX");

					}

					// Each column row of the primary key adds its own constraint element, so a
					// two-column key produces two.
					if (shortname == "PRIMARY")
					{

						XmlElement elem = xml.CreateElement("constraint");
						elem.SetAttribute("parent", tableName);
						elem.SetAttribute("name", name);
						elem.SetAttribute("shortname", shortname);		
						elem.SetAttribute("type", "PRIMARY KEY");
						elem.SetAttribute("isPrimaryKey", "1");
						elem.SetAttribute("description", "primary key");

						Util.GetCell(elem, "colName", r, "Column_name");
						Util.GetCell(elem, "ordinal", r, "Seq_in_index");
						tableElem.AppendChild(elem);
					}
				}
			}
		}

		/// <summary>
		/// Appends one column element per column of the table or view, from INFORMATION_SCHEMA when
		/// the major version is above 4 and from SHOW COLUMNS otherwise.
		/// </summary>
		private void FetchColumns(IDbCommand c, XmlDocument xml, XmlElement elem, string name)
		{
			//don't use the INFORMATION_SCHEMA if it's not available
			if (majorVersion > 4)
			{
				string query = string.Format(columnsQuery, EscapeLiteral(this.DatabaseName), EscapeLiteral(name));
				c.CommandText = currentQuery = query;

				using(IDataReader r = c.ExecuteReader())
				{
					while(r.Read())
					{
						XmlElement column = xml.CreateElement("column");
						Util.GetCell(column, "name", r, "COLUMN_NAME");
						Util.GetCell(column, "ordinal", r, "ORDINAL_POSITION");
						Util.GetCell(column, "defaultValue", r, "COLUMN_DEFAULT");
						Util.GetCell(column, "allowNull", r, "IS_NULLABLE");
						Util.GetCell(column, "type", r, "DATA_TYPE");
						Util.GetCell(column, "length", r, "CHARACTER_MAXIMUM_LENGTH");
						Util.GetCell(column, "bytes", r, "CHARACTER_OCTET_LENGTH");
						Util.GetCell(column, "precision", r, "NUMERIC_PRECISION");
						Util.GetCell(column, "scale", r, "NUMERIC_SCALE");
						Util.GetCell(column, "character_set", r, "CHARACTER_SET_NAME");
						Util.GetCell(column, "collation", r, "COLLATION_NAME");
						Util.GetCell(column, "column_type", r, "COLUMN_TYPE");
						Util.GetCell(column, "column_key", r, "COLUMN_KEY");
						Util.GetCell(column, "extra", r, "EXTRA");
						Util.GetCell(column, "privileges", r, "PRIVILEGES");
						Util.GetCell(column, "comment", r, "COLUMN_COMMENT");

						//represented by an editbox, which doesn't preserve whitespace
						column.SetAttribute("column_type", column.GetAttribute("column_type").Replace(",", ", "));
						elem.AppendChild(column);
					}
				}
			}
			else
			{
				// SHOW COLUMNS has no ordinal column, so ordinals count from 1 in row order; type
				// and column_type both come from Type.
				string query = string.Format("SHOW COLUMNS FROM `{0}`", EscapeIdentifier(name));
				c.CommandText = currentQuery = query;

				int ordinal = 0;
				using(IDataReader r = c.ExecuteReader())
				{
					while(r.Read())
					{
						XmlElement column = xml.CreateElement("column");
						
						Util.GetCell(column, "name", r, "Field");
						column.SetAttribute("ordinal", (++ordinal).ToString());
						Util.GetCell(column, "defaultValue", r, "Default");
						Util.GetCell(column, "allowNull", r, "Null");
						Util.GetCell(column, "type", r, "Type");
						Util.GetCell(column, "column_type", r, "Type");
						//NOTE: this will end up being an editbox, which doesn't preserve whitespace
						column.SetAttribute("column_type", column.GetAttribute("column_type").Replace(",", ", "));
						elem.AppendChild(column);
					}
				}
			}
														 
		}

		/// <summary>
		/// For major version 5 and above, adds one constraint element per key column row except
		/// PRIMARY; only rows with a referenced column are marked as foreign keys, and other rows,
		/// such as unique keys, get no type attribute.
		/// </summary>
		private void FetchConstraints(IDbCommand c, XmlDocument xml, XmlElement elem, string tablename)
		{
			//constraints aren't supported until major version 5
			if (majorVersion > 4)
			{
				string query = string.Format(constraintsQuery, EscapeLiteral(this.DatabaseName), EscapeLiteral(tablename));
				c.CommandText = currentQuery = query;
				using(IDataReader r = c.ExecuteReader())
				{
					while(r.Read())
					{
						string name = r.GetString(r.GetOrdinal("CONSTRAINT_NAME"));

						if (name != "PRIMARY")
						{
							XmlElement constraint = xml.CreateElement("constraint");
							constraint.SetAttribute("parent", tablename);
							Util.GetCell(constraint, "name", r, "CONSTRAINT_NAME");
							Util.GetCell(constraint, "shortname", r, "CONSTRAINT_NAME");
							Util.GetCell(constraint, "colName", r, "COLUMN_NAME");
							Util.GetCell(constraint, "ordinal", r, "ORDINAL_POSITION");
							Util.GetCell(constraint, "position_in_unique_constraint", r, "POSITION_IN_UNIQUE_CONSTRAINT");
							Util.GetCell(constraint, "refSchema", r, "REFERENCED_TABLE_SCHEMA");
							Util.GetCell(constraint, "refTable", r, "REFERENCED_TABLE_NAME");
							Util.GetCell(constraint, "refColumn", r, "REFERENCED_COLUMN_NAME");
				
							// A non-null referenced column is what marks the row as a foreign key.
							if (!r.IsDBNull(r.GetOrdinal("REFERENCED_COLUMN_NAME")))
							{
								constraint.SetAttribute("isForeignKey", "1");
								constraint.SetAttribute("type", "FOREIGN KEY");
								constraint.SetAttribute("description", string.Format("foreign key from {0} to {1}", tablename, r.GetString(r.GetOrdinal("REFERENCED_TABLE_NAME"))));
							}

							elem.AppendChild(constraint);
						}
					}
				}
			}
		}

		/// <summary>
		/// For major version 5 and above, appends one trigger element per trigger on the table and
		/// records a table-to-trigger dependency for each.
		/// </summary>
		private void FetchTriggers(IDbCommand c, XmlDocument xml, XmlElement tableElem, string tableName)
		{
			//triggers aren't supported until major version 5
			if (majorVersion > 4)
			{
				string query = string.Format(triggersQuery, EscapeLiteral(this.DatabaseName), EscapeLiteral(tableName));
				c.CommandText = currentQuery = query;
				using(IDataReader r = c.ExecuteReader())
				{
					while(r.Read())
					{
						XmlElement elem = xml.CreateElement("trigger");
						elem.SetAttribute("xtype", "TR");
						Util.GetCell(elem, "name", r, "TRIGGER_NAME");
						Util.GetCell(elem, "event_manipulation", r, "EVENT_MANIPULATION");
						Util.GetCell(elem, "action_order", r, "ACTION_ORDER");
						Util.GetCell(elem, "action_condition", r, "ACTION_CONDITION");
						Util.GetCell(elem, "action_orientation", r, "ACTION_ORIENTATION");
						Util.GetCell(elem, "action_timing", r, "ACTION_TIMING");
						Util.GetCell(elem, "action_reference_old_table", r, "ACTION_REFERENCE_OLD_TABLE");
						Util.GetCell(elem, "action_reference_new_table", r, "ACTION_REFERENCE_NEW_TABLE");
						Util.GetCell(elem, "action_reference_old_row", r, "ACTION_REFERENCE_OLD_ROW");
						Util.GetCell(elem, "action_reference_new_row", r, "ACTION_REFERENCE_NEW_ROW");
						Util.GetCell(elem, "created", r, "CREATED");
						Util.GetCell(elem, "definer", r, "DEFINER");
				
						if(!r.IsDBNull(r.GetOrdinal("SQL_MODE")))
						{
							//represented by an editbox, which doesn't preserve whitespace
							elem.SetAttribute("sql_mode", r.GetString(r.GetOrdinal("SQL_MODE")).Replace(",", ", "));
						}

						//code normally isn't stored in the database for triggers, but we need to set it so we can fetch
						//dependencies
						if(parseXmlComments || Util.GetDetail(detail, DocumentDetail.DDL))
						{
							// The statement becomes a code element, which the regex dependency
							// pass searches under /database/table/trigger/code.
							if(!r.IsDBNull(r.GetOrdinal("ACTION_STATEMENT")))
							{
								XmlElement code = xml.CreateElement("code");
								code.InnerText = Util.ReplaceInvalidChars(r.GetString(r.GetOrdinal("ACTION_STATEMENT")));
								elem.AppendChild(code);
							}
						}
						tableElem.AppendChild(elem);

						// Recorded for every trigger, whether or not its code was stored.
						Util.AddDependency(xml,
							Platform.MySQL, ServerName, DatabaseName, tableName, "U",
							Platform.MySQL, ServerName, DatabaseName, r.GetString(r.GetOrdinal("TRIGGER_NAME")), "TR");
					}
				}
			}
		}

        

		/// <summary>
		/// Retrives all objects from the databases in the delimited connection string list.
		/// </summary>
		/// <param name="connectionStrings"></param>
		/// <param name="delim"></param>
		internal static List<DatabaseObject> GetAllObjects(string connectionStrings, char delim)
		{
            // A null or empty list returns an empty result; each connection string is opened in
            // turn, and an exception from any of them ends the call without returning the earlier
            // results.
            List<DatabaseObject> output = new List<DatabaseObject>();
			if (string.IsNullOrEmpty(connectionStrings) == false)
			{
				foreach(string connectionString in connectionStrings.Split(delim))
				{
					using(IDbConnection c = MySqlDoc2.GetMySqlConnection(connectionString))
					using(IDbCommand command = c.CreateCommand())
					{
						c.Open();
						string server = (Util.GetProperty("DataSource", c)).ToString().Trim();
						string db = c.Database;
						// Queries the database named in that connection string, not DatabaseName,
						// since this is a static method.
						command.CommandText = string.Format(allObjectsQuery, EscapeLiteral(db));
						using(IDataReader r = command.ExecuteReader())
						{
							while(r.Read())
							{
                                // Column 0 is the V or U code and column 1 the name.
                                output.Add(new DatabaseObject(Platform.MySQL, server, db, r.GetString(0), r.GetString(1)));
							}
						}
					}
				}
			}
            return output;
		}

		public static bool IsMySqlClientInstalled()
		{
			try
			{
				// The connection is created but never opened, so the dummy connection string only
				// has to be accepted by the constructor; any exception, including a missing
				// MySql.Data.dll, returns false.
				MySqlDoc2.GetMySqlConnection("server=a;database=b;uid=c;pwd=d;");
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
