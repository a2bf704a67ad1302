/*
 * Builds an XML inventory of a Reporting Services catalog, falling back from the 2005 web service
 * to the 2010 one. GetXml creates a root element, walks the catalog recursively from "/" and
 * appends every item as a flat child of that root. Unless Terse is set, it also records server
 * properties, report query text, subscriptions and data source connections, then copies connection
 * details onto each report's data source references. The shared XmlDocument, the per-server output
 * directory and the Terse flag are the state all steps use. GetAllObjects runs a terse pass over
 * several server URLs and turns the results into DatabaseObject entries.
 */
namespace Syrenor.SqlSpec
{
	using System;
	using System.Xml;
	using System.IO;
	using Syrenor.SqlSpec.ReportService2005;
	using Syrenor.SqlSpec.ReportService2010;
	using System.Net;
	using System.Text;
	using System.Collections.Generic;

	/// <summary>
	/// Documents one report server, reached through the base URL given to the constructor; the web
	/// service endpoint file name is appended to that URL.
	/// </summary>
	internal class SsrsDoc : DocBase
	{
		private string url;
		private string outputDirectory;
		/// <summary>
		/// user, pass and domain choose the web service credentials; see FetchObjects2005 for how
		/// empty values are handled.
		/// </summary>
		private string user;
		private string pass;
		private string domain;
		/// <summary>
		/// When true, only catalog names, types and properties are gathered: no server properties,
		/// RDL, subscriptions, data source contents or per-object exclusion checks.
		/// </summary>
		private bool terse = false;
		public bool Terse
		{
			get { return terse; }
			set { terse = value; }
		}
		/// <summary>
		/// configXML and platform are inherited fields, so they are set after the base constructor
		/// has run.
		/// </summary>
		public SsrsDoc(string url, string outputDirectory, string user, string pass, string domain, XmlDocument configXML, Syrenor.Visible.DocumentDetail detail)
			: base(url,
			120, 0, 0, 0,
			false, true, false,
			0,
			detail,
			"none",
			configXML)
		{
			this.url = url;
			this.outputDirectory = outputDirectory;
			this.user = user;
			this.pass = pass;
			this.domain = domain;
			this.configXML = configXML;
			this.platform = Syrenor.Visible.Platform.ReportServer;
		}

		public override XmlDocument GetXml()
		{
			XmlDocument xml = new XmlDocument();
			xml.LoadXml("<database/>");

			UriBuilder ub = new UriBuilder(url);
			this.ServerName = ub.Host.ToUpper();
			this.DatabaseName = ub.Path.Replace("_vti_bin", "").Replace("/", ""); ;
			xml.DocumentElement.SetAttribute("server", this.ServerName);
			xml.DocumentElement.SetAttribute("name", this.DatabaseName);
			xml.DocumentElement.SetAttribute("url", this.url);

			// The combined per-server folder replaces the field, so FetchRdl writes its files into
			// it, e.g. "<output>\ReportServer.RPT01.ReportServer".
			outputDirectory = Path.Combine(outputDirectory, string.Format("{0}.{1}.{2}", Syrenor.Visible.Platform.ReportServer.ToString(), ServerName, DatabaseName));

			if (!Directory.Exists(outputDirectory))
			{
				Directory.CreateDirectory(outputDirectory);
			}

			/* FetchObjects2005 intentionally tries the 2005 service first, then falls back to 2010.
			 */
			try
			{
				// The 2005 walk rethrows only an error raised at the root folder, so only that
				// sends control to the 2010 attempt, which writes into the same document.
				FetchObjects2005(xml);
			}
			catch (Exception error2005)
			{
				try
				{
					FetchObjects2010(xml);
				}
				catch (Exception error2010)
				{
					var message = string.Format("Failed to fetch Report Server objects.  Errors below:\r\n\r\n{0}\r\n{1}\r\n\r\n{2}\r\n{3}",
						error2005.Message, error2005.StackTrace,
						error2010.Message, error2010.StackTrace);
					// Both stack traces are kept so that failures on both endpoints can be told
					// apart.
					throw new ApplicationException(message);
				}
			}

			// This runs after the whole walk because report DataSource references can only be
			// matched once every top-level DataSource element exists.
			if (!terse)
			{
				AssociateDataSourcePropsWithReports(xml);
			}

			return xml;
		}

		private void FetchObjects2010(XmlDocument xml)
		{
			using (ReportingService2010 rs = new ReportingService2010())
			{
				// Credentials are picked the same way as in FetchObjects2005.
				rs.Credentials = string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pass) || string.IsNullOrEmpty(domain) ?
					(string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pass) ?
						System.Net.CredentialCache.DefaultCredentials : new System.Net.NetworkCredential(user, pass))
					: new System.Net.NetworkCredential(user, pass, domain);

				rs.Url = url + "/ReportService2010.asmx";

				if (!terse) FetchServerProperties(xml, rs);
				// In this version ListChildren logs errors at every level, the root included, so a
				// failure here does not leave GetXml.
				ListChildren(xml, "/", rs, null);
			}
		}

		private void FetchObjects2005(XmlDocument xml)
		{
			using (ReportingService2005 rs = new ReportingService2005())
			{
				// With user, pass and domain all set, a domain credential is used; with only user
				// and pass set, a credential without a domain; otherwise the process's default
				// credentials.
				rs.Credentials = string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pass) || string.IsNullOrEmpty(domain) ?
					(string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pass) ?
						System.Net.CredentialCache.DefaultCredentials : new System.Net.NetworkCredential(user, pass))
					: new System.Net.NetworkCredential(user, pass, domain);

				rs.Url = url + "/ReportService2005.asmx";

				if (!terse) FetchServerProperties(xml, rs);
				ListChildren(xml, "/", rs, null);
			}
		}

		/// <summary>
		/// Copies Server, Database and Extension from each top-level DataSource element onto the
		/// report's DataSource child of the same Name. Only Report elements are visited, and
		/// references with no matching top-level data source keep only their Name.
		/// </summary>
		private void AssociateDataSourcePropsWithReports(XmlDocument xml)
		{
			XmlNodeList reports = xml.SelectNodes("/database/Report/DataSource");
			for (int i = 0; i < reports.Count; i++)
			{
				XmlElement pds = reports[i] as XmlElement;
				string name = pds.GetAttribute("Name");
				// The name is escaped for XPath before it is put into the predicate.
				XmlElement ds = xml.SelectSingleNode(string.Format("/database/DataSource[@Name={0}]", Util.FixStringForXpathAttribute(name))) as XmlElement;
				if (ds != null)
				{
					pds.SetAttribute("Server", ds.GetAttribute("Server"));
					pds.SetAttribute("Database", ds.GetAttribute("Database"));
					pds.SetAttribute("Extension", ds.GetAttribute("Extension"));
				}
			}
		}

		/// <summary>
		/// Walks one folder of the 2010 catalog, then recurses into items that can have children.
		/// Every item becomes a child of the document root, whatever its depth.
		/// </summary>
		private void ListChildren(XmlDocument xml, string path, ReportingService2010 rs, string catalogItemType)
		{
			try
			{
				// The folder path is tested against the exclusion rules even in terse mode, so an
				// excluded folder yields no elements and no recursion below it.
				if (Util.IsObjectExcluded(path, "Folder", this.DatabaseName, this.ServerName, Syrenor.Visible.Platform.ReportServer, this.configXML))
				{
					return;
				}

				Syrenor.SqlSpec.ReportService2010.CatalogItem[] items = rs.ListChildren(path, false);

				foreach (Syrenor.SqlSpec.ReportService2010.CatalogItem e in items)
				{
					string type = this.GetItemType(e);
					XmlElement elem = xml.CreateElement(this.GetItemType(e));
					elem.SetAttribute("xtype", type);

					// get basic object info
					Syrenor.SqlSpec.ReportService2010.Property[] props = rs.GetProperties(e.Path, null);
					foreach (Syrenor.SqlSpec.ReportService2010.Property p in props)
					{
						// Each catalog property becomes an attribute named after the property,
						// e.g. Name, Path or CreationDate.
						elem.SetAttribute(p.Name, p.Value);
					}

					// force report name uniqueness
					if (type == "Report")
					{
						string originalName = elem.GetAttribute("Name");
						string name = originalName;
						int copyIndex = 2;
						while (true)
						{
							// Trace: "Sales" exists, so the name becomes "Sales;2"; if "Sales;2"
							// exists too, the next loop makes it "Sales;3". Each candidate is
							// checked again, so the loop ends at the first free name.
							XmlElement existingElem = xml.SelectSingleNode(string.Format("/database/Report[@Name={0}]", Util.FixStringForXpathAttribute(name))) as XmlElement;
							if (existingElem == null)
							{
								break;
							}
							OnProgress(string.Format("Found {0} reports with the name '{1}'.  Adding wart to force uniqueness.", copyIndex, originalName));
							name = originalName + ";" + copyIndex;
							elem.SetAttribute("Name", name);
							copyIndex++;
						}
					}

					// add specific object information
					if (!terse)
					{
						string objName = elem.GetAttribute("Name");

						//exclusion match
						if (Util.IsObjectExcluded(objName, type, this.DatabaseName, this.ServerName, Syrenor.Visible.Platform.ReportServer, this.configXML))
						{
							OnProgress(string.Format("Excluding {0}: '{1}'", type, objName));
							// An excluded item is neither appended nor recursed into.
							continue;
						}
						else
						{
							// The switch is on the service's type name, not on the string from
							// GetItemType, though both are the same here.
							switch (e.TypeName)
							{
								case "Report":
									FetchRdl(e, rs, elem, xml);
									FetchSubscriptions(e, rs, elem, xml);
									break;
								case "DataSource":
									FetchDataSourceProperties(rs, e, elem);
									break;
							}
						}
					}

					xml.DocumentElement.AppendChild(elem);

					// get children... bad form to use recursion like this, but hey, it's an import util
					if (HasChildren(e))
					{
						// The item's type name is passed down only for the error message; it is
						// null only for the root call.
						this.ListChildren(xml, e.Path, rs, e.TypeName);
					}
				}
			}
			catch (Exception ex)
			{
				// Any error, including one from FetchSubscriptions, ends the loop, so later items
				// in this folder are not read; the error is logged and not rethrown.
				this.LogException(string.Format("ListChildren failed on object '{0}' of type '{1}'", path, catalogItemType), ex);
			}
		}

		/// <summary>
		/// Same walk as the 2010 overload, but item types come from ItemTypeEnum and are mapped to
		/// strings by GetItemType.
		/// </summary>
		private void ListChildren(XmlDocument xml, string path, ReportingService2005 rs, string catalogItemType)
		{
			try
			{
				if (Util.IsObjectExcluded(path, "Folder", this.DatabaseName, this.ServerName, Syrenor.Visible.Platform.ReportServer, this.configXML))
				{
					return;
				}

				Syrenor.SqlSpec.ReportService2005.CatalogItem[] items = rs.ListChildren(path, false);

				foreach (Syrenor.SqlSpec.ReportService2005.CatalogItem e in items)
				{
					// GetItemType maps any enum value it does not list to "Unknown", which then
					// becomes the element name.
					string type = this.GetItemType(e);
					XmlElement elem = xml.CreateElement(this.GetItemType(e));
					elem.SetAttribute("xtype", type);

					// get basic object info
					Syrenor.SqlSpec.ReportService2005.Property[] props = rs.GetProperties(e.Path, null);
					foreach (Syrenor.SqlSpec.ReportService2005.Property p in props)
					{
						elem.SetAttribute(p.Name, p.Value);
					}

					// force report name uniqueness
					if (type == "Report")
					{
						string originalName = elem.GetAttribute("Name");
						string name = originalName;
						int copyIndex = 2;
						while (true)
						{
							XmlElement existingElem = xml.SelectSingleNode(string.Format("/database/Report[@Name={0}]", Util.FixStringForXpathAttribute(name))) as XmlElement;
							if (existingElem == null)
							{
								break;
							}
							OnProgress(string.Format("Found {0} reports with the name '{1}'.  Adding wart to force uniqueness.", copyIndex, originalName));
							name = originalName + ";" + copyIndex;
							elem.SetAttribute("Name", name);
							copyIndex++;
						}
					}

					// add specific object information
					if (!terse)
					{
						string objName = elem.GetAttribute("Name");

						//exclusion match
						if (Util.IsObjectExcluded(objName, type, this.DatabaseName, this.ServerName, Syrenor.Visible.Platform.ReportServer, this.configXML))
						{
							OnProgress(string.Format("Excluding {0}: '{1}'", type, objName));
							continue;
						}
						else
						{
							switch (e.Type)
							{
								case ItemTypeEnum.Report:
									FetchRdl(e, rs, elem, xml);
									FetchSubscriptions(e, rs, elem, xml);
									break;
								case ItemTypeEnum.DataSource:
									FetchDataSourceProperties(rs, e, elem);
									break;
							}
						}
					}

					xml.DocumentElement.AppendChild(elem);

					// get children... bad form to use recursion like this, but hey, it's an import util
					if (HasChildren(e))
					{
						// Passing a non-null type string below the root means errors in subfolders
						// are logged and not rethrown.
						this.ListChildren(xml, e.Path, rs, e.Type.ToString());
					}
				}
			}
			catch (Exception ex)
			{
				// The error is logged and not rethrown, except at the root so that the 2010
				// endpoint can be tried. The rest of this folder's items are skipped.
				this.LogException(string.Format("ListChildren failed on object '{0}' of type '{1}'", path, catalogItemType), ex);
				if (catalogItemType == null) throw;
			}
		}

		/// <summary>
		/// Records the connection string and extension, then parses server and database out of the
		/// string for known providers. Building a connection object parses the string without
		/// opening it.
		/// </summary>
		private void FetchDataSourceProperties(ReportingService2005 rs, Syrenor.SqlSpec.ReportService2005.CatalogItem ci, XmlElement e)
		{
			try
			{
				Syrenor.SqlSpec.ReportService2005.DataSourceDefinition def = rs.GetDataSourceContents(ci.Path);
				e.SetAttribute("ConnectionString", def.ConnectString);
				e.SetAttribute("Extension", def.Extension);
				// "SQL" and "OLEDB-MD" strings are parsed with SqlClient rules; "OLEDB" and
				// "ORACLE" with OleDb rules. Any other extension gets no Server or Database
				// attribute.
				if (def.Extension == "SQL" || def.Extension == "OLEDB-MD")
				{
					using (System.Data.SqlClient.SqlConnection sc = new System.Data.SqlClient.SqlConnection(def.ConnectString))
					{
						e.SetAttribute("Server", sc.DataSource);
						e.SetAttribute("Database", sc.Database);
					}
				}
				else if (def.Extension == "OLEDB" || def.Extension == "ORACLE")
				{
					using (System.Data.OleDb.OleDbConnection oc = new System.Data.OleDb.OleDbConnection(def.ConnectString))
					{
						e.SetAttribute("Server", oc.DataSource);
						e.SetAttribute("Database", oc.Database);
					}
				}
			}
			catch (Exception ex)
			{
				// A parse failure is logged and the element keeps whatever attributes were already
				// set.
				this.LogException("Failed to fetch datasource properties.", ex);
			}
		}
		/// <summary>
		/// 2010 counterpart of the overload above, with the same extension rules.
		/// </summary>
		private void FetchDataSourceProperties(ReportingService2010 rs, Syrenor.SqlSpec.ReportService2010.CatalogItem ci, XmlElement e)
		{
			try
			{
				Syrenor.SqlSpec.ReportService2010.DataSourceDefinition def = rs.GetDataSourceContents(ci.Path);
				e.SetAttribute("ConnectionString", def.ConnectString);
				e.SetAttribute("Extension", def.Extension);
				if (def.Extension == "SQL" || def.Extension == "OLEDB-MD")
				{
					using (System.Data.SqlClient.SqlConnection sc = new System.Data.SqlClient.SqlConnection(def.ConnectString))
					{
						e.SetAttribute("Server", sc.DataSource);
						e.SetAttribute("Database", sc.Database);
					}
				}
				else if (def.Extension == "OLEDB" || def.Extension == "ORACLE")
				{
					using (System.Data.OleDb.OleDbConnection oc = new System.Data.OleDb.OleDbConnection(def.ConnectString))
					{
						e.SetAttribute("Server", oc.DataSource);
						e.SetAttribute("Database", oc.Database);
					}
				}
			}
			catch (Exception ex)
			{
				this.LogException("Failed to fetch datasource properties.", ex);
			}
		}

		/// <summary>
		/// Formats the message, exception type, text and stack trace as one progress message.
		/// </summary>
		protected override void LogException(string message, Exception e)
		{
			var m = string.Format("{0}\r\n{1}\r\n{2}\r\n{3}", message,
				e.GetType().FullName, e.Message, e.StackTrace);
			OnProgress(new ProgressEventArgs(m, 1));
		}

		/// <summary>
		/// Adds one Subscription child per subscription on the report. Errors are not caught here;
		/// they reach ListChildren, where the rest of the folder is skipped.
		/// </summary>
		private void FetchSubscriptions(Syrenor.SqlSpec.ReportService2005.CatalogItem item, ReportingService2005 rs, XmlElement elem, XmlDocument xml)
		{
			Syrenor.SqlSpec.ReportService2005.Subscription[] subs = rs.ListSubscriptions(item.Path, null);
			for (int i = 0; i < subs.Length; i++)
			{
				XmlElement x = xml.CreateElement("Subscription");
				x.SetAttribute("Description", subs[i].Description);
				x.SetAttribute("IsDataDriven", subs[i].IsDataDriven.ToString());
				x.SetAttribute("Owner", subs[i].Owner);
				// LastExecuted is formatted with the current culture.
				x.SetAttribute("LastExecuted", subs[i].LastExecuted.ToString());
				x.SetAttribute("EventType", subs[i].EventType);
				elem.AppendChild(x);
			}
		}
		/// <summary>
		/// The 2010 ListSubscriptions takes only the item path.
		/// </summary>
		private void FetchSubscriptions(Syrenor.SqlSpec.ReportService2010.CatalogItem item, ReportingService2010 rs, XmlElement elem, XmlDocument xml)
		{
			Syrenor.SqlSpec.ReportService2010.Subscription[] subs = rs.ListSubscriptions(item.Path);
			for (int i = 0; i < subs.Length; i++)
			{
				XmlElement x = xml.CreateElement("Subscription");
				x.SetAttribute("Description", subs[i].Description);
				x.SetAttribute("IsDataDriven", subs[i].IsDataDriven.ToString());
				x.SetAttribute("Owner", subs[i].Owner);
				x.SetAttribute("LastExecuted", subs[i].LastExecuted.ToString());
				x.SetAttribute("EventType", subs[i].EventType);
				elem.AppendChild(x);
			}
		}

		/// <summary>
		/// Adds one serverProperty element per system property, then stamps version details and the
		/// local time on the root element.
		/// </summary>
		private void FetchServerProperties(XmlDocument xml, ReportingService2005 rs)
		{
			try
			{
				Syrenor.SqlSpec.ReportService2005.Property[] p = rs.GetSystemProperties(null);
				foreach (Syrenor.SqlSpec.ReportService2005.Property x in p)
				{
					XmlElement elem = xml.CreateElement("serverProperty");
					elem.SetAttribute("name", x.Name);
					elem.SetAttribute("value", x.Value);
					xml.DocumentElement.AppendChild(elem);
				}
			}
			catch (Exception ex)
			{
				this.LogException("Failed to enumerate report server properties", ex);
			}
			// The server info header is checked for null before use, because it may not be set,
			// for example when the call above failed.
			if (rs.ServerInfoHeaderValue != null)
			{
				xml.DocumentElement.SetAttribute("version", rs.ServerInfoHeaderValue.ReportServerVersion);
				xml.DocumentElement.SetAttribute("build", rs.ServerInfoHeaderValue.ReportServerVersionNumber);
				xml.DocumentElement.SetAttribute("edition", rs.ServerInfoHeaderValue.ReportServerEdition);
			}
			// currentTime uses local time in the current culture's format.
			xml.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());
		}
		private void FetchServerProperties(XmlDocument xml, ReportingService2010 rs)
		{
			try
			{
				Syrenor.SqlSpec.ReportService2010.Property[] p = rs.GetSystemProperties(null);
				foreach (Syrenor.SqlSpec.ReportService2010.Property x in p)
				{
					XmlElement elem = xml.CreateElement("serverProperty");
					elem.SetAttribute("name", x.Name);
					elem.SetAttribute("value", x.Value);
					xml.DocumentElement.AppendChild(elem);
				}
			}
			catch (Exception ex)
			{
				this.LogException("Failed to enumerate report server properties", ex);
			}
			if (rs.ServerInfoHeaderValue != null)
			{
				xml.DocumentElement.SetAttribute("version", rs.ServerInfoHeaderValue.ReportServerVersion);
				xml.DocumentElement.SetAttribute("build", rs.ServerInfoHeaderValue.ReportServerVersionNumber);
				xml.DocumentElement.SetAttribute("edition", rs.ServerInfoHeaderValue.ReportServerEdition);
			}
			xml.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());
		}

		/// <summary>
		/// Saves the report definition as "&lt;name&gt;.xml" in the output directory, overwriting
		/// any file of that name, and then reads it back to pull out queries.
		/// </summary>
		private void FetchRdl(Syrenor.SqlSpec.ReportService2005.CatalogItem item, ReportingService2005 rs, XmlElement elem, XmlDocument xml)
		{
			try
			{
				// A lower-case "name" attribute is added alongside the property-derived "Name".
				elem.SetAttribute("name", elem.GetAttribute("Name"));
				// The file name uses Name after the uniqueness suffix, so reports sharing a name
				// get separate files.
				string outFile = Path.Combine(this.outputDirectory, Util.FixUpFileName((elem.GetAttribute("Name"))) + ".xml");
				using (StreamWriter sw = new StreamWriter(outFile, false))
				{
					// The definition bytes are decoded as UTF-8 before they are written.
					sw.Write(UTF8Encoding.UTF8.GetString(rs.GetReportDefinition(item.Path)));
				}
				this.ParseRdl(elem, xml, outFile);
			}
			catch (Exception ex)
			{
				this.LogException("Failed to fetch RDL.", ex);
			}
		}
		/// <summary>
		/// 2010 version; the definition is read with GetItemDefinition instead of
		/// GetReportDefinition.
		/// </summary>
		private void FetchRdl(Syrenor.SqlSpec.ReportService2010.CatalogItem item, ReportingService2010 rs, XmlElement elem, XmlDocument xml)
		{
			try
			{
				elem.SetAttribute("name", elem.GetAttribute("Name"));
				string outFile = Path.Combine(this.outputDirectory, Util.FixUpFileName((elem.GetAttribute("Name"))) + ".xml");
				using (StreamWriter sw = new StreamWriter(outFile, false))
				{
					sw.Write(UTF8Encoding.UTF8.GetString(rs.GetItemDefinition(item.Path)));
				}
				this.ParseRdl(elem, xml, outFile);
			}
			catch (Exception ex)
			{
				this.LogException("Failed to fetch RDL.", ex);
			}
		}

		/// <summary>
		/// Runs the query extraction once per RDL namespace, 2008, 2005 and 2010. Only queries in
		/// the namespace the file actually uses match, so the other passes find nothing.
		/// </summary>
		private void ParseRdl(XmlElement elem, XmlDocument xml, string path)
		{
			XmlDocument x = new XmlDocument();
			// With no resolver set, loading does not fetch external DTDs or entities.
			x.XmlResolver = null;
			x.Load(path);
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(x.NameTable);
			nsmgr.AddNamespace("_2008_", "http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition");
			this.ParseRdl(elem, xml, x, nsmgr, "_2008_");
			nsmgr.RemoveNamespace("_2008_", "http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition");
			nsmgr.AddNamespace("_2005_", "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition");
			this.ParseRdl(elem, xml, x, nsmgr, "_2005_");
			nsmgr.RemoveNamespace("_2005_", "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition");
			nsmgr.AddNamespace("_2010_", "http://schemas.microsoft.com/sqlserver/reporting/2010/01/reportdefinition");
			this.ParseRdl(elem, xml, x, nsmgr, "_2010_");
			nsmgr.RemoveNamespace("_2010_", "http://schemas.microsoft.com/sqlserver/reporting/2010/01/reportdefinition");
		}

		/// <summary>
		/// For each dataset query in the given namespace, records the data source reference, a
		/// dependency and the query text on the report element.
		/// </summary>
		private void ParseRdl(XmlElement elem, XmlDocument xml, XmlDocument x, XmlNamespaceManager nsmgr, string nameSpace)
		{
			XmlNodeList sql = x.SelectNodes(string.Format("/{0}:Report/{0}:DataSets/{0}:DataSet/{0}:Query/{0}:CommandText", nameSpace), nsmgr);
			for (int i = 0; i < sql.Count; i++)
			{
				string dsName = "";
				string dataSetName = "";
				// DataSourceName is a sibling of CommandText inside Query, while "../../@Name" is
				// the Name attribute of the enclosing DataSet.
				XmlNode dsnode = sql[i].SelectSingleNode(string.Format("../{0}:DataSourceName", nameSpace), nsmgr);
				XmlNode dasetnode = sql[i].SelectSingleNode("../../@Name", nsmgr);
				if (dsnode != null) dsName = dsnode.InnerText;
				if (dasetnode != null) dataSetName = dasetnode.Value;
				// Each query is preceded by a SQL comment banner naming its dataset and data
				// source, so the concatenated code stays readable.
				string sqlText = string.Format("\r\n\r\n\r\n--\r\n-- DataSet: {0}, DataSource: {1}\r\n--\r\n\r\n", dataSetName, dsName) + sql[i].InnerText;
				// A DataSource child is added once per distinct name; a query with no
				// DataSourceName adds one with an empty Name.
				XmlNode n = elem.SelectSingleNode(string.Format("DataSource[@Name={0}]", Util.FixStringForXpathAttribute(dsName)));
				if (n == null)
				{
					XmlElement ds = xml.CreateElement("DataSource");
					ds.SetAttribute("Name", dsName);
					elem.AppendChild(ds);
				}
				// A dependency is recorded only when a data source name was found.
				if (!string.IsNullOrEmpty(dsName))
				{
					Util.AddDependency(xml, Syrenor.Visible.Platform.ReportServer, this.ServerName, this.DatabaseName, dsName,
						"DataSource", Syrenor.Visible.Platform.ReportServer, this.ServerName, this.DatabaseName, elem.GetAttribute("Name"), "Report");
				}
				// All queries of a report are appended to a single code element.
				XmlElement codeElem = elem.SelectSingleNode("code") as XmlElement;
				if (codeElem != null)
				{
					codeElem.InnerText += sqlText;
				}
				else
				{
					codeElem = xml.CreateElement("code");
					codeElem.InnerText = sqlText;
					elem.AppendChild(codeElem);
				}
			}
		}

		/// <summary>
		/// Any type not listed here, such as Folder, is walked into by ListChildren.
		/// </summary>
		private bool HasChildren(Syrenor.SqlSpec.ReportService2010.CatalogItem item)
		{
			return item.TypeName != "LinkedReport" &&
					item.TypeName != "DataSource" &&
					item.TypeName != "Resource" &&
					item.TypeName != "DataSet" &&
					item.TypeName != "Report";
		}
		/// <summary>
		/// The 2005 list is shorter, so here Resource and Model items are walked into as well.
		/// </summary>
		private bool HasChildren(Syrenor.SqlSpec.ReportService2005.CatalogItem item)
		{
			return item.Type != ItemTypeEnum.LinkedReport &&
					item.Type != ItemTypeEnum.DataSource &&
					item.Type != ItemTypeEnum.Report;
		}

		private string GetItemType(Syrenor.SqlSpec.ReportService2010.CatalogItem item)
		{
			return item.TypeName;
		}
		private string GetItemType(Syrenor.SqlSpec.ReportService2005.CatalogItem item)
		{
			switch (item.Type)
			{
				case ItemTypeEnum.DataSource:
					return "DataSource";
				case ItemTypeEnum.Folder:
					return "Folder";
				case ItemTypeEnum.LinkedReport:
					return "LinkedReport";
				case ItemTypeEnum.Model:
					return "Model";
				case ItemTypeEnum.Report:
					return "Report";
				case ItemTypeEnum.Resource:
					return "Resource";
				default:
					return "Unknown";
			}
		}

		/// <summary>
		/// Splits connectionStrings on delim and treats each piece as a report server URL. Each is
		/// read in terse mode with default credentials into the temp folder, and one DatabaseObject
		/// is produced for every Folder, Report and LinkedReport element. A null or empty input
		/// gives an empty list.
		/// </summary>
		internal static List<DatabaseObject> GetAllObjects(string connectionStrings, char delim)
		{
			List<DatabaseObject> list = new List<DatabaseObject>();
			if (!string.IsNullOrEmpty(connectionStrings))
			{
				foreach (string connectionString in connectionStrings.Split(delim))
				{
					SsrsDoc sd = new SsrsDoc(connectionString, Path.GetTempPath(), null, null, null, null, Syrenor.Visible.DocumentDetail.DataSource | Syrenor.Visible.DocumentDetail.Report);
					sd.Terse = true;
					// GetXml can throw when both endpoints fail, and that ends the whole method.
					XmlDocument xml = sd.GetXml();
					var server = xml.SelectSingleNode("/database/@server").Value;
					var database = xml.SelectSingleNode("/database/@name").Value;
					XmlNodeList items = xml.SelectNodes("/database/Folder | /database/Report | /database/LinkedReport");
					foreach (XmlElement e in items)
					{
						// xtype holds the type string set in ListChildren, and Name may carry a
						// ";n" uniqueness suffix.
						var type = e.GetAttribute("xtype");
						var name = e.GetAttribute("Name");
						list.Add(new DatabaseObject(Syrenor.Visible.Platform.ReportServer, server, database, type, name));
					}
				}
			}
			return list;
		}

	}
}
