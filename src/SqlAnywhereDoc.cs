/*
 * Builds an XML description of a SQL Anywhere database over ODBC by querying its system catalog
 * tables and, for table DDL, by running the dbunload tool and slicing its output. GetXml wraps
 * GetXmlImpl, which opens one connection and command and calls the Fetch methods in a fixed order,
 * each appending elements under the single database root. Later steps find nodes made by earlier
 * ones through XPath on attributes such as table_id, proc_id, name and shortname, so tables must
 * exist before columns, indexes, triggers, keys and sample rows, and types before columns and
 * parameters. Each query is recorded in currentQuery first, so a failure can be reported with the
 * SQL that caused it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlTypes;
using System.Text;
using System.Xml;

namespace Syrenor.SqlSpec
{
	/// <summary>
	/// Generates the database document for the SQL Anywhere platform on top of DocBase, which
	/// supplies the connection string, detail flags, progress events and dependency helpers used
	/// below.
	/// </summary>
	class SqlAnywhereDoc : DocBase
	{
		/// <summary>
		/// Parenthesized owner list spliced after "not in" by FetchTables and FetchProcedures when
		/// omitSystemObjects is set, so catalog objects owned by these users are left out.
		/// </summary>
		const string systemUsers = "('SYS','dbo','rs_systabgroup')";

		public SqlAnywhereDoc(string connectionString,
			int timeout,
			int sampleRowsTable,
            int sampleRowsView,
			int maxCharsForSampleRowCell,
			bool omitSystemObjects,
			int datetimeFormat,
			string outputDirectory,
			int whatsNewHours,
			bool parseXmlComments,
			string dbunloadPath,
			Visible.DocumentDetail detail,
			string sampleSortOrder,
			XmlDocument configXML)
			: base(connectionString,
                    timeout, sampleRowsTable, sampleRowsView, maxCharsForSampleRowCell, parseXmlComments,
                    omitSystemObjects, false, whatsNewHours,
                    detail,
                    sampleSortOrder,
                    configXML)
		{
			// dbunloadPath may still be replaced later by FetchCode if the given path is empty or
			// does not exist.
			this.dbunloadPath = dbunloadPath;
			this.datetimeFormat = datetimeFormat;
			this.outputDirectory = outputDirectory;
			systemTables.AddRange(new string[] {
				""
			});
			// The sample sort order is set to "none" here, whatever value was passed to the
			// constructor.
			this.sampleSortOrder = "none";
			// Marks the document as SQL Anywhere output for the shared base code.
			platform = Visible.Platform.SqlAnywhere;
		}

		string outputDirectory;
		/// <summary>
		/// Default of 100 only applies until the constructor assigns the caller's value.
		/// </summary>
		int datetimeFormat = 100;
		List<string> systemTables = new List<string>();
		/// <summary>
		/// Default executable name; FetchCode searches for it when the configured path is empty or
		/// missing.
		/// </summary>
		string dbunloadPath = "dbunload.exe";

		/// <summary>
		/// Runs the whole extraction and wraps any exception in an ApplicationException whose
		/// message carries the last SQL stored in currentQuery, keeping the original as the inner
		/// exception.
		/// </summary>
		public override XmlDocument GetXml()
		{
			try
			{
				return GetXmlImpl();
			}
			catch (Exception e)
			{
				throw new ApplicationException(String.Format("Error occured for SQL Anywhere, last query:\r\n\r\n{0}", currentQuery) , e);
			}
		}

		/// <summary>
		/// Gets an open connection to the database.
		/// </summary>
		/// <param name="connstr"></param>
		/// <returns></returns>
		public static IDbConnection GetOpenConnection(string connstr)
		{
			// Returns an already opened ODBC connection; the caller owns it and must dispose it.
			// Open throws if the connection string is bad or the server is unreachable.
			IDbConnection conn;

			{
				conn = new OdbcConnection(connstr);
			}

			conn.Open();

			return conn;
		}

		/// <summary>
		/// Left joins keep events that have no creator, no event type or no schedule; an event with
		/// several schedule rows yields one row per schedule. Flag codes become words, e.g. enabled
		/// 'Y' gives "yes" and location 'R' gives "remote", and source falls back to action when it
		/// is null.
		/// </summary>
		private const string eventQuery = @"
select 
	 se.event_id as id
    ,se.event_name as name
    ,su.user_name as creator
    ,case se.enabled when 'Y' then 'yes' else 'no' end as enabled
    ,case se.location when 'A' then 'all' when 'R' then 'remote' when 'C' then 'consolidated' end   as location
    ,st.name as eventType
    ,st.description as eventTypeDesc
    ,se.condition
    ,se.remarks
    ,coalesce(se.source,se.action) as source
	,ss.days_of_month
    ,ss.days_of_week
    ,ss.interval_amt
    ,ss.interval_units
    ,ss.recurring
    ,ss.sched_name
    ,ss.start_date
    ,ss.start_time
    ,ss.stop_time 
from sysevent se 
left join sysuser su on su.user_id=se.creator 
left join syseventtype st on st.event_type_id=se.event_type_id 
left join sysschedule ss on ss.event_id=se.event_id
order by se.event_name asc";

		/// <summary>
		/// Only rows with parm_type 0 are read, ordered by procedure and then parameter id so
		/// parameters are appended in declaration order. The datatype column prefers the
		/// user-defined type name and falls back to the base domain name.
		/// </summary>
		private const string procParamsQuery = @"
select 
    sp.proc_id
    ,sp.parm_id
    ,sp.parm_mode_in
    ,sp.parm_mode_out
    ,sp.width
    ,sp.scale
    ,sp.parm_name
    ,sp.[default]
    ,coalesce(st.type_name, sd.domain_name) as datatype 
from sysprocparm sp 
left join sysdomain sd on sd.domain_id=sp.domain_id 
left join sysusertype st on sp.user_type=st.type_id 
where sp.parm_type=0
order by sp.proc_id, sp.parm_id";

		/// <summary>
		/// Inner joins mean a user type is listed only when both its domain and its creator
		/// resolve.
		/// </summary>
		private const string typesQuery = @"
select 
    sut.type_name 
    ,sut.nulls
    ,sut.width 
    ,sut.scale
    ,sd.domain_name
    ,su.user_name
from sysusertype sut 
join sysdomain sd on sd.domain_id=sut.domain_id 
join sysuserperm su on su.user_id=sut.creator";

		/// <summary>
		/// Ordered by sequence within each index so FetchIndexes appends key columns in key order;
		/// an order flag of 'A' becomes "asc" and anything else "desc".
		/// </summary>
		private const string indexColumnsQuery = @"
select
    ic.table_id
    ,ic.index_id
    ,sc.column_name
    ,case when ic.[order]='A' then 'asc' else 'desc' end as sortorder
from sysixcol ic
join syscolumn sc on ic.table_id=sc.table_id and ic.column_id=sc.column_id
order by ic.table_id,ic.index_id,ic.sequence";

		/// <summary>
		/// Yields one row per foreign key column pair, with both tables qualified as owner.table so
		/// FetchForeignKeys can match them against the table name attribute; role is used as the
		/// constraint name.
		/// </summary>
		private const string foreignKeysQuery = @"
select 
     su1.user_name+'.'+st1.table_name as [table]
    ,su2.user_name+'.'+st2.table_name as refTable
    ,sf.role
    ,sc1.column_name as colName
    ,sc2.column_name as refColumn
from SYS.SYSFOREIGNKEY sf
join SYS.SYSFKCOL sfc on sf.foreign_key_id=sfc.foreign_key_id and sf.foreign_table_id=sfc.foreign_table_id
join SYS.SYSTABLE st1 on st1.table_id=sf.foreign_table_id
left join SYS.SYSCOLUMN sc1 on sc1.table_id=st1.table_id and sc1.column_id=sfc.foreign_column_id
join sysuserperm su1 on su1.user_id=st1.creator
join SYS.SYSTABLE st2 on st2.table_id=sf.primary_table_id
left join SYS.SYSCOLUMN sc2 on sc2.table_id=st2.table_id and sc2.column_id=sfc.primary_column_id
join sysuserperm su2 on su2.user_id=st2.creator";

		/// <summary>
		/// The datatype column uses the user type name when the column has one, otherwise the
		/// domain name; FetchColumns compares it with userDefinedType names to record dependencies.
		/// </summary>
		private const string tableColumnsQuery = @"
select coalesce(su.type_name,sd.domain_name) as datatype, sc.*, sc.* 
from syscolumn sc 
join sysdomain sd on sc.domain_id=sd.domain_id 
left join sysusertype su on sc.user_type=su.type_id";

		/// <summary>
		/// Lists user tables and views plus procedures and functions for GetAllObjects, each row
		/// holding server, database, a type code and owner.name. Tables map BASE to U and VIEW to
		/// V; a procedure row is tagged P or FN by searching its definition text for "create proc"
		/// or "create func".
		/// </summary>
		private const string allObjectsQuery = @"
select 
    @@servername
    ,db_name()
    ,case st.table_type when 'BASE' then 'U' else 'V' end as xtype
    ,su.user_name + '.' + st.table_name as name 
from systable st join sysuserperm su on su.user_id=st.creator
where su.user_name not in ('SYS','dbo','rs_systabgroup') and st.table_type in ('BASE','VIEW')
union all 
select 
    @@servername
    ,db_name()
    ,'P'
    ,su.user_name + '.' + st.proc_name as name 
from sysprocedure st join sysuserperm su on su.user_id=st.creator
where su.user_name not in ('SYS','dbo','rs_systabgroup') and st.proc_defn like '%create proc%' 
union all 
select 
    @@servername
    ,db_name()
    ,'FN'
    ,su.user_name + '.' + st.proc_name as name
from sysprocedure st join sysuserperm su on su.user_id=st.creator
where su.user_name not in ('SYS','dbo','rs_systabgroup') and st.proc_defn like '%create func%'
";

		/// <summary>
		/// Builds the document in dependency order on one command object: server info, types,
		/// tables then columns, indexes, routines, triggers, keys, events, sample rows, DDL,
		/// dependency scanning and finally comments. Each optional step runs only when its detail
		/// flag is set; the number in each progress event is the reported percentage.
		/// </summary>
		public XmlDocument GetXmlImpl()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<database/>");

			using (OdbcConnection conn = new OdbcConnection(this.connectionString))
			{
				using (OdbcCommand comm = conn.CreateCommand())
				{
					// The connection is opened after the command is created from it but before any
					// query runs.
					conn.Open();

					comm.CommandTimeout = this.timeout;
					// Always runs, since it sets the name, server and version attributes on the
					// root element.
					this.FetchServerProperties(comm, doc);
					if (Util.GetDetail(this.detail, Visible.DocumentDetail.ServerProperty))
					{
						this.OnProgress(new ProgressEventArgs("Fetching database properties", 5));
						this.FetchOtherServerProperties(comm, doc);
					}

					if (Util.GetDetail(this.detail, Visible.DocumentDetail.UserDefinedType))
					{
						this.OnProgress(new ProgressEventArgs("Fetching types", 5));
						this.FetchTypes(comm, doc);
					}

					if (Util.GetDetail(this.detail, Visible.DocumentDetail.Table) || Util.GetDetail(this.detail, Visible.DocumentDetail.View))
					{
						this.OnProgress(new ProgressEventArgs("Fetching tables and views", 10));
						// Tables must be fetched first because FetchColumns, FetchIndexes,
						// FetchTriggers, FetchForeignKeys and FetchSampleRows all locate their
						// parent table nodes by XPath.
						this.FetchTables(comm, doc);
						this.OnProgress(new ProgressEventArgs("Fetching columns", 15));
						this.FetchColumns(comm, doc);
					}

					if (Util.GetDetail(this.detail, Visible.DocumentDetail.Index))
					{
						this.OnProgress(new ProgressEventArgs("Fetching indexes", 20));
						this.FetchIndexes(comm, doc);
					}

					if (Util.GetDetail(this.detail, Visible.DocumentDetail.Procedure) || Util.GetDetail(this.detail, Visible.DocumentDetail.Function))
					{
						this.OnProgress(new ProgressEventArgs("Fetching procedures and functions", 25));
						FetchProcedures(comm, doc);
					}

					if (Util.GetDetail(this.detail, Visible.DocumentDetail.Trigger))
					{
						this.OnProgress(new ProgressEventArgs("Fetching triggers", 30));
						this.FetchTriggers(comm, doc);
					}

					if (Util.GetDetail(this.detail, Visible.DocumentDetail.ForeignKey))
					{
						this.OnProgress(new ProgressEventArgs("Fetching foreign keys", 40));
						this.FetchForeignKeys(comm, doc);
					}

					if (Util.GetDetail(this.detail, Visible.DocumentDetail.Job))
					{
						this.OnProgress(new ProgressEventArgs("Fetching events", 40));
						this.FetchEvents(comm, doc);
					}

					// Sample rows are fetched only when the table row limit is positive.
					if (this.sampleRowsTable > 0)
					{
						this.OnProgress(new ProgressEventArgs("Fetching sample rows", 55));
						this.FetchSampleRows(doc, comm);
					}

					// DDL is loaded when either flag is set, because XML comment parsing reads the
					// code elements.
					if (this.parseXmlComments || Util.GetDetail(this.detail, Visible.DocumentDetail.DDL))
					{
						this.OnProgress(new ProgressEventArgs("Fetching DDL", 60));
						FetchCode(doc);
					}

					if (Util.GetDetail(detail, Visible.DocumentDetail.Dependency))
					{
						this.OnProgress(new ProgressEventArgs("Fetching dependencies", 65));
						
						// Maps each object type to the XPath of its code elements; the
						// regular-expression scan can only find dependencies in objects whose code
						// was loaded by the steps above.
						var xpaths = new Dictionary<string, string>();
						xpaths.Add("V", "/database/table[@xtype='V']/code");
						xpaths.Add("P", "/database/procedure[@xtype='P']/code");
						xpaths.Add("FN", "/database/procedure[@xtype='FN']/code");
						xpaths.Add("TR", "/database/table/trigger/code");

						Util.FetchDependenciesUsingRegularExpressions(doc, xpaths, Visible.Platform.SqlAnywhere);
					}

					if (parseXmlComments) DatabaseSpecGenerator.DoParseXmlComments(doc);

					this.OnProgress(new ProgressEventArgs("Fetching comments", 75));
					// Failures while reading comments are logged and do not stop the document from
					// being returned.
					try
					{
						this.FetchExtendedProperties(comm, doc);
					}
					catch (Exception e)
					{
						LogException(e);
					}
				}
			}
			return doc;
		}

		/// <summary>
		/// Runs dbunload to write the database schema into a randomly named temp .sql file, then
		/// attaches matching CREATE statements as code elements to base tables and materialized
		/// views. Views, procedures and triggers get their code from the catalog instead. If the
		/// tool cannot be started or exits with a non-zero code, the method reports it and returns
		/// without adding any code.
		/// </summary>
		private void FetchCode(XmlDocument xml)
		{
			string tempFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName()) + ".sql";
			try
			{
				// When the configured path is empty or does not exist, the tool is searched for by
				// name; if that search returns null the old path is kept and starting the process
				// may then fail into the catch below.
				if (string.IsNullOrEmpty(dbunloadPath) || !System.IO.File.Exists(dbunloadPath))
				{  // search in other locations
					string tmp = Util.GetFullPath("dbunload.exe");
					if (tmp != null) dbunloadPath = tmp;
				}

				using (System.Diagnostics.Process p = new System.Diagnostics.Process())
				{
					p.StartInfo.FileName = this.dbunloadPath;
					p.StartInfo.UseShellExecute = false;
					p.StartInfo.RedirectStandardOutput = true;
					p.StartInfo.RedirectStandardError = true;
					// Double quotes inside the connection string are escaped with a backslash so
					// the whole string stays one quoted argument after -c.
					string quotedConnectionString = (connectionString ?? string.Empty).Replace("\"", "\\\"");
					p.StartInfo.Arguments = string.Format("-n -c \"{0}\" -r \"{1}\"", quotedConnectionString, tempFileName);
					p.Start();
					// Standard output is read to the end before WaitForExit; the error stream is
					// read only after the process has exited with a failure.
					string output = p.StandardOutput.ReadToEnd();
					p.WaitForExit();
					if (p.ExitCode != 0)
					{
						string err = p.StandardError.ReadToEnd();
						OnProgress(string.Format("dbunload failed, error follows:\r\n\r\n{0}", err));
						return;
					}
					else OnProgress("dbunload output: \r\n" + output);
				}
			}
			catch (Exception e)
			{
			    LogException("Unable to generate DDL for SQL Anywhere", e);
				return;
			}

			string ddl = null;
			using (System.IO.StreamReader r = new System.IO.StreamReader(tempFileName))
			{
				ddl = r.ReadToEnd();
			}

			// A lower-case copy is used for case-insensitive searching, while slices are cut from
			// the original text so the stored code keeps its case.
			string ddlLower = ddl.ToLower();

			ParseDdlForObject(ddl, ddlLower, xml, "/database/table[@xtype='U']", "create table", "\r\ngo");
			ParseDdlForObject(ddl, ddlLower, xml, "/database/table[@xtype='MATERIALIZED_VIEW']", "create materialized view", "\r\ngo");
		}

		/// <summary>
		/// Splits the DDL into pieces that start at startString and end at the following
		/// stopString, then gives each node selected by xpath the first piece whose first line
		/// names it. Matching is lower-case with double quotes removed, so a node named
		/// "DBA.Orders" matches a piece beginning CREATE TABLE "DBA"."Orders" (. Nodes with no
		/// matching piece get no code element.
		/// </summary>
		private void ParseDdlForObject(string ddl, string ddlLower, XmlDocument xml, string xpath, string startString, string stopString)
		{
			List<string> bits = new List<string>();
			int offset = 0;

			while (true)
			{
				// Searching resumes from the end of the previous piece, so pieces never overlap;
				// the loop ends when no further start keyword, or no stop marker after it, is
				// found.
				int start = ddlLower.IndexOf(startString, offset);
				if (start < 0) break;

				offset = ddlLower.IndexOf(stopString, start);
				if (offset < 0) break;

				// Length offset - start + 1 keeps the text up to and including the carriage return
				// of the stop marker, but not the "go" itself.
				string ddlBit = ddl.Substring(start, offset - start + 1);
				bits.Add(ddlBit);
			}

			XmlNodeList objects = xml.SelectNodes(xpath);
			for (int i = 0; i < objects.Count; i++)
			{
				string tableNameLower = objects[i].Attributes["name"].Value.ToLower();
				foreach (string ddlBit in bits)
				{
					// Quick test on the whole piece first; the stricter first-line test below
					// avoids attaching a table's code to a piece that only mentions it, such as
					// one referencing it in a foreign key.
					if (ddlBit.ToLower().Replace("\"", "").Contains(tableNameLower))
					{
						string line1 = ddlBit.Substring(0, ddlBit.IndexOf('\n')).ToLower().Replace("\"", "");
						if (line1.Contains(tableNameLower))
						{
							XmlElement code = xml.CreateElement("code");
							code.InnerText = Util.ReplaceInvalidChars(ddlBit);
							objects[i].AppendChild(code);
							// Only the first matching piece is attached to each node.
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads indexes in three passes: index rows become index elements under their table, key
		/// columns are then added under each index, and finally each index gets keys and
		/// description attributes built from those columns. Indexes whose table_id matches no table
		/// node are skipped, as are columns of skipped indexes.
		/// </summary>
		private void FetchIndexes(IDbCommand c, XmlDocument xml)
		{
			c.CommandText = currentQuery = "select si.table_id, si.index_id, si.index_name, si.remarks, si.[unique] from sysindex si";

			using (IDataReader r = c.ExecuteReader())
			{
				int count = r.FieldCount;

				int fTable_id = r.GetOrdinal("table_id");

				while (r.Read())
				{
					int table_id = r.GetInt32(fTable_id);

					// The table_id attribute looked up here exists only because FetchTables copies
					// every systable column onto the table element.
					XmlElement table = xml.SelectSingleNode(string.Format("/database/table[@table_id={0}]", table_id)) as XmlElement;
					if (table != null)
					{
						XmlElement index = xml.CreateElement("index");
						index.SetAttribute("xtype", "INDEX");
						Util.GetCell(index, "name", r, "index_name");
						Util.GetCell(index, "description", r, "remarks");
						Util.GetCell(index, "unique", r, "unique");
						Util.GetCell(index, "index_id", r, "index_id");

						table.AppendChild(index);
						// Records that the index belongs to its table so dependency output can
						// link the two.
						AddDependency(xml, table.Attributes["name"].Value, "U", index.GetAttribute("name"), "INDEX");
					}
				}
			}

			c.CommandText = currentQuery = indexColumnsQuery;

			using (IDataReader r = c.ExecuteReader())
			{
				int count = r.FieldCount;

				int fTable_id = r.GetOrdinal("table_id");
				int fIndex_id = r.GetOrdinal("index_id");
				int fsortOrder = r.GetOrdinal("sortorder");

				while (r.Read())
				{
					int table_id = r.GetInt32(fTable_id);
					int index_id = r.GetInt32(fIndex_id);

					// The index_id attribute set in the first pass is what lets the column rows
					// find their index.
					XmlElement index = xml.SelectSingleNode(string.Format("/database/table[@table_id={0}]/index[@index_id={1}]", table_id, index_id)) as XmlElement;
					if (index != null)
					{
						XmlElement column = xml.CreateElement("column");
						Util.GetCell(column, "name", r, "column_name");

						// The query already turned the order flag into "asc" or "desc"; here
						// anything other than "asc" counts as descending.
						column.SetAttribute("descending", (r.GetString(fsortOrder) == "asc" ? "False" : "True"));

						index.AppendChild(column);
					}
				}
			}

			//process index values to get the "keys" and "description" attributes
			XmlNodeList indexes = xml.SelectNodes("/database/table/index");

			// Builds, for example, "a asc, b desc" for columns a ascending and b descending, and a
			// description of "unique index on a asc, b desc" when the unique attribute is "Y",
			// otherwise "non-unique index on ...". An index with no columns gets empty keys.
			for (int i = 0; i < indexes.Count; i++)
			{
				string indexKeys = string.Empty;

				XmlNodeList indexColumns = indexes[i].SelectNodes("column");

				for (int j = 0; j < indexColumns.Count; j++)
				{
					if (j > 0) indexKeys += ", ";

					indexKeys += indexColumns[j].Attributes["name"].Value;
					indexKeys += (indexColumns[j].Attributes["descending"].Value == "True" ? " desc" : " asc");
				}

				((XmlElement)indexes[i]).SetAttribute("keys", indexKeys);
				((XmlElement)indexes[i]).SetAttribute("description", (indexes[i].Attributes["unique"].Value == "Y" ? "unique" : "non-unique") + " index on " + indexKeys);
			}
		}

		/// <summary>
		/// Adds one serverProperty element per database option row, with the option name and its
		/// current setting.
		/// </summary>
		private void FetchOtherServerProperties(IDbCommand c, XmlDocument xml)
		{
			c.CommandText = currentQuery = "select [option], setting from sysoption";
			using (IDataReader r = c.ExecuteReader())
			{
				while (r.Read())
				{
					XmlElement serverProperty = xml.CreateElement("serverProperty");

					Util.GetCell(serverProperty, "name", r, "option");
					Util.GetCell(serverProperty, "runValue", r, "setting");

					xml.DocumentElement.AppendChild(serverProperty);
				}
			}
		}

		/// <summary>
		/// Adds one userDefinedType element per user type; these must exist before FetchColumns and
		/// FetchProcedures so their type lookups can record UDT dependencies.
		/// </summary>
		private void FetchTypes(IDbCommand c, XmlDocument xml)
		{
			c.CommandText = currentQuery = typesQuery;
			using (IDataReader r = c.ExecuteReader())
			{
				while (r.Read())
				{
					XmlElement udt = xml.CreateElement("userDefinedType");

					udt.SetAttribute("xtype", "UDT");
					Util.GetCell(udt, "name", r, "type_name");
					Util.GetCell(udt, "schema", r, "user_name");
					Util.GetCell(udt, "baseType", r, "domain_name");
					Util.GetCell(udt, "length", r, "width");
					Util.GetCell(udt, "allowNull", r, "nulls");

					xml.DocumentElement.AppendChild(udt);
				}
			}
		}

		/// <summary>
		/// Adds one event element per row of eventQuery and, when the event has handler source, a
		/// code element holding a rebuilt CREATE EVENT statement. Typed events get TYPE and an
		/// optional WHERE clause; otherwise a schedule name adds SCHEDULE, a time window or start
		/// time, an EVERY interval, an ON list of days and a START DATE, all followed by HANDLER
		/// and the source.
		/// </summary>
		private void FetchEvents(IDbCommand c, XmlDocument xml)
		{
			c.CommandText = currentQuery = eventQuery;

			using (IDataReader r = c.ExecuteReader())
			{
				int fName = r.GetOrdinal("name");
				int fSource = r.GetOrdinal("source");
				int fEventType = r.GetOrdinal("eventType");
				int fSched_name = r.GetOrdinal("sched_name");
				int fCondition = r.GetOrdinal("condition");
				int fdays_of_week = r.GetOrdinal("days_of_week");
				int fdays_of_month = r.GetOrdinal("days_of_month");
				while (r.Read())
				{
					XmlElement job = xml.CreateElement("event");
					job.SetAttribute("xtype", "EVENT");

					Util.GetCell(job, "id", r, "id");
					Util.GetCell(job, "name", r, "name");
					Util.GetCell(job, "creator", r, "creator");
					Util.GetCell(job, "enabled", r, "enabled");
					Util.GetCell(job, "location", r, "location");
					Util.GetCell(job, "eventType", r, "eventType");
					Util.GetCell(job, "eventTypeDesc", r, "eventTypeDesc");
					Util.GetCell(job, "remarks", r, "remarks");
					Util.GetCell(job, "schedule", r, "sched_name");
					Util.GetCell(job, "startDate", r, "start_date");
					Util.GetCell(job, "startTime", r, "start_time");
					Util.GetCell(job, "stopTime", r, "stop_time");
					Util.GetCell(job, "interval", r, "interval_amt");
					Util.GetCell(job, "intervalUnits", r, "interval_units");
					Util.GetCell(job, "recurring", r, "recurring");	

					// days of week
					string days = string.Empty;
					// Each bit of the weekday mask selects one day, starting with Sunday at bit 0.
					// A mask of 0x05 gives "'Sunday' 'Tuesday' ", and the Replace turns the
					// separating quote-space-quote into a comma, giving "'Sunday','Tuesday' ".
					if (!r.IsDBNull(fdays_of_week))
					{
						byte daysOfWeek = r.GetByte(fdays_of_week);
						days += ((daysOfWeek & 0x01) == 0x01 ? "'Sunday' " : "");
						days += ((daysOfWeek & 0x02) == 0x02 ? "'Monday' " : "");
						days += ((daysOfWeek & 0x04) == 0x04 ? "'Tuesday' " : "");
						days += ((daysOfWeek & 0x08) == 0x08 ? "'Wednesday' " : "");
						days += ((daysOfWeek & 0x10) == 0x10 ? "'Thursday' " : "");
						days += ((daysOfWeek & 0x20) == 0x20 ? "'Friday' " : "");
						days += ((daysOfWeek & 0x40) == 0x40 ? "'Saturday' " : "");
						days = days.Replace("' '", "','");
					}

					// days of month
					string months = string.Empty;
					// Bit j-1 of the month-day mask means day j, for days 1 to 31; a mask of 5
					// (binary 101) gives "1, 3".
					if (!r.IsDBNull(fdays_of_month))
					{
						long daysOfMonth = r.GetInt64(fdays_of_month);
						for (int j = 1; j <= 31; j++)
						{
							int andValue = 1 << (j - 1);
							if ((daysOfMonth & andValue) == andValue)
							{
								months += string.IsNullOrEmpty(months) ? "" : ", ";
								months += j.ToString();
							}
						}
					}

					// The code element is built only when there is handler source; events without
					// it still get their attributes.
					if (!r.IsDBNull(r.GetOrdinal("source")))
					{
						string sql = string.Format("CREATE EVENT {0}\r\n", r.GetString(fName));
						if (!r.IsDBNull(fEventType))
						{
							sql += string.Format("TYPE {0}\r\n", r.GetString(fEventType));
							if (!r.IsDBNull(fCondition))
								sql += string.Format("WHERE {0}\r\n", r.GetString(fCondition));
						}
						else if (!r.IsDBNull(fSched_name))
						{
							sql += string.Format("SCHEDULE {0}\r\n", r.GetString(fSched_name));

							// When a stop time exists both times are written as a BETWEEN window;
							// with only a start time, START TIME is written instead.
							if (!r.IsDBNull(r.GetOrdinal("stop_time")))
								sql += string.Format("BETWEEN '{0}' AND '{1}'\r\n", r.GetValue(r.GetOrdinal("start_time")).ToString(),
									r.GetValue(r.GetOrdinal("stop_time")).ToString());
							else if (!r.IsDBNull(r.GetOrdinal("start_time")))
								sql += string.Format("START TIME '{0}'\r\n", r.GetValue(r.GetOrdinal("start_time")).ToString());

							// Uses the interval attribute set from interval_amt above, e.g. amount
							// 2 with units "HH" gives "EVERY 2 HOURS".
							if (!string.IsNullOrEmpty(job.GetAttribute("interval")))
								sql += string.Format("EVERY {0} {1}\r\n", job.GetAttribute("interval"), GetIntervalUnits(job.GetAttribute("intervalUnits")));

							if (!string.IsNullOrEmpty(days + months))
								sql += string.Format("ON ({0}{1})\r\n", days, months);

							if (!string.IsNullOrEmpty(job.GetAttribute("startDate")))
								sql += string.Format("START DATE '{0}'\r\n", job.GetAttribute("startDate"));
						}
						sql += "HANDLER\r\n";

						XmlElement xmlSql = xml.CreateElement("code");
						xmlSql.InnerText = sql + r.GetString(fSource);
						job.AppendChild(xmlSql);
					}

					xml.DocumentElement.AppendChild(job);
				}
			}
		}

		/// <summary>
		/// Turns a two-letter interval unit code into the word used in the rebuilt event statement:
		/// "HH" gives "HOURS", "SS" gives "SECONDS", "MM" gives "MINUTES", and any other code an
		/// empty string.
		/// </summary>
		private string GetIntervalUnits(string units)
		{
			switch (units)
			{
				case "HH":
					return "HOURS";
				case "SS":
					return "SECONDS";
				case "MM":
					return "MINUTES";
				default:
					return "";
			}
		}

		/// <summary>
		/// Attaches trigger elements to their tables and records a table-to-trigger dependency.
		/// Unnamed triggers are named from their object id, rows with no name at all are skipped,
		/// and triggers whose table cannot be found are dropped.
		/// </summary>
		private void FetchTriggers(IDbCommand c, XmlDocument xml)
		{
			c.CommandText = currentQuery = @"select 
                                                  coalesce(tr.trigger_name, convert(varchar,tr.object_id)) as trname,
                                                  tr.*, ta.table_name from systrigger tr join systable ta on ta.table_id=tr.table_id order by 1";

			using (IDataReader r = c.ExecuteReader())
			{
				int count = r.FieldCount;
				int fCode = r.GetOrdinal("trigger_defn");
				int fRemarks = r.GetOrdinal("remarks");
				int fName = r.GetOrdinal("trname");
				int fTableName = r.GetOrdinal("table_name");
				int ftime = r.GetOrdinal("trigger_time");

				while (r.Read())
				{
					if (!r.IsDBNull(fName))
					{
						//find the table for this record
						string tableName = r.GetString(fTableName);

						// Tables are matched on shortname, which has no owner, so with the same
						// table name under two owners the trigger goes to the first such table in
						// the document.
						XmlElement table = xml.SelectSingleNode(string.Format("/database/table[@shortname={0}]", Util.FixStringForXpathAttribute(tableName))) as XmlElement;
						if (table != null)
						{
							string tm = r.GetString(ftime);
							XmlElement trigger = xml.CreateElement("trigger");
							Util.GetCell(trigger, "name", r, "trname");
							trigger.SetAttribute("xtype", "TR");
							// A trigger_time of "B" marks the trigger as before; every other value
							// is recorded as after.
							trigger.SetAttribute((tm == "B" ? "isBefore" : "isAfter"), "1");

							if (parseXmlComments || Util.GetDetail(detail, Visible.DocumentDetail.DDL))
							{
								XmlElement code = xml.CreateElement("code");
								code.InnerText = r.GetString(fCode);
								trigger.AppendChild(code);
							}

							// The trigger's remarks are stored as an extended property keyed by
							// the trigger name with type "P".
							if (!r.IsDBNull(fRemarks)) Util.AddExtendedProperty(xml, r.GetString(fRemarks), r.GetString(fName), "P");

							table.AppendChild(trigger);
							AddDependency(xml, table.Attributes["name"].Value, "U", trigger.GetAttribute("name"), "TR");
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds one constraint element per foreign key column pair under the referencing table,
		/// matched on the owner-qualified name; a key over two columns therefore produces two
		/// constraint elements with the same role name.
		/// </summary>
		private void FetchForeignKeys(IDbCommand c, XmlDocument xml)
		{
			c.CommandText = currentQuery = foreignKeysQuery;

			using (IDataReader r = c.ExecuteReader())
			{
				int count = r.FieldCount;

				int fTable = r.GetOrdinal("table");

				while (r.Read())
				{
					if (!r.IsDBNull(fTable))
					{
						XmlElement table = xml.SelectSingleNode(string.Format("/database/table[@name={0}]", Util.FixStringForXpathAttribute(r.GetString(fTable)))) as XmlElement;
						if (table != null)
						{
							XmlElement c1 = xml.CreateElement("constraint");
							Util.GetCell(c1, "name", r, "role");
							Util.GetCell(c1, "parent", r, "table");
							c1.SetAttribute("xtype", "FK");
							c1.SetAttribute("isForeignKey", "1");
							c1.SetAttribute("type", "FOREIGN KEY");
							Util.GetCell(c1, "colName", r, "colName");
							Util.GetCell(c1, "refColumn", r, "refColumn");
							Util.GetCell(c1, "refTable", r, "refTable");
							table.AppendChild(c1);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds a procedure element per sysprocedure row, then a param element per parameter found
		/// through proc_id. A definition containing "create function" in lower case marks the
		/// routine as FN, otherwise P. Code elements are kept only when DDL or XML comment parsing
		/// is wanted.
		/// </summary>
		private void FetchProcedures(IDbCommand c, XmlDocument xml)
		{
			string sql = "select su.user_name + '.' + st.proc_name as name, su.user_name, st.* from sysprocedure st join sysuserperm su on su.user_id=st.creator";
			if (omitSystemObjects) sql += string.Format(" where su.user_name not in {0}", systemUsers);
			c.CommandText = currentQuery = sql;

			using (IDataReader r = c.ExecuteReader())
			{
				int count = r.FieldCount;
				int fCode = r.GetOrdinal("proc_defn");
				int fRemarks = r.GetOrdinal("remarks");
				int fName = r.GetOrdinal("proc_name");
				int fName1 = r.GetOrdinal("name");

				while (r.Read())
				{
					string proc_defn = r.GetString(fCode);
					string xType = (proc_defn.ToLower().IndexOf("create function") > -1) ? "FN" : "P";
					XmlElement procedure = xml.CreateElement("procedure");
					Util.GetCell(procedure, "name", r, "name");
					Util.GetCell(procedure, "schema", r, "user_name");
					Util.GetCell(procedure, "shortname", r, "proc_name");
					procedure.SetAttribute("xtype", xType);
					Util.GetCell(procedure, "proc_id", r, "proc_id");

					if (parseXmlComments || Util.GetDetail(detail, Visible.DocumentDetail.DDL))
					{
						XmlElement code = xml.CreateElement("code");
						code.InnerText = proc_defn;
						procedure.AppendChild(code);
					}

					// Remarks are stored as an extended property keyed by the owner-qualified name
					// and the routine's FN or P type.
					if (!r.IsDBNull(fRemarks)) Util.AddExtendedProperty(xml, r.GetString(fRemarks), r.GetString(fName1), xType);

					xml.DocumentElement.AppendChild(procedure);
				}
			}

			c.CommandText = currentQuery = procParamsQuery;

			using (IDataReader r = c.ExecuteReader())
			{
				int fproc_id = r.GetOrdinal("proc_id");
				int fmode_in = r.GetOrdinal("parm_mode_in");
				int fmode_out = r.GetOrdinal("parm_mode_out");
				int ftype_name = r.GetOrdinal("datatype");

				while (r.Read())
				{
					// Parameters whose proc_id matches no procedure element, for example because
					// system procedures were omitted, are skipped.
					int proc_id = r.GetInt32(fproc_id);

					XmlElement proc = xml.SelectSingleNode(string.Format("/database/procedure[@proc_id={0}]", proc_id)) as XmlElement;
					if (proc != null)
					{
						string in_ = r.GetString(fmode_in);
						string out_ = r.GetString(fmode_out);

						XmlElement param = xml.CreateElement("param");
						Util.GetCell(param, "name", r, "parm_name");
						Util.GetCell(param, "datatype", r, "datatype");
						Util.GetCell(param, "length", r, "width");
						Util.GetCell(param, "ordinal", r, "parm_id");
						Util.GetCell(param, "defaultValue", r, "default");

						// Both mode flags "Y" give "in/out", only the in flag gives "in", and
						// every other combination is recorded as "out".
						param.SetAttribute("inOut", in_ == "Y" && out_ == "Y" ? "in/out" : (in_ == "Y" ? "in" : "out"));

						proc.AppendChild(param);

						// dependencies

						string tname = r.GetString(ftype_name);
						// A parameter whose type name matches a fetched user-defined type makes
						// that type a dependency of the procedure.
						var n = xml.SelectSingleNode(string.Format("/database/userDefinedType[@name='{0}']", tname));
						if (n != null) AddDependency(xml, tname, "UDT", proc.Attributes["name"].Value, proc.Attributes["xtype"].Value);
					}
				}
			}
		}

		/// <summary>
		/// Adds column elements to the matching table by table_id, setting named attributes first
		/// and then copying every reader column under its lower-cased name. Columns flagged as
		/// primary key also add a constraint named PK_ plus the table's shortname, one per key
		/// column, so a two-column key gives two constraint elements.
		/// </summary>
		private void FetchColumns(IDbCommand c, XmlDocument xml)
		{
			c.CommandText = currentQuery = tableColumnsQuery;

			using (IDataReader r = c.ExecuteReader())
			{
				int count = r.FieldCount;

				int fTable_id = r.GetOrdinal("table_id");
				int fIsPrimaryKey = r.GetOrdinal("pkey");
				int ftype_name = r.GetOrdinal("datatype");

				while (r.Read())
				{
					int table_id = r.GetInt32(fTable_id);

					XmlElement table = xml.SelectSingleNode(string.Format("/database/table[@table_id={0}]", table_id)) as XmlElement;
					if (table != null)
					{
						XmlElement column = xml.CreateElement("column");
						Util.GetCell(column, "name", r, "column_name");
						Util.GetCell(column, "type", r, "datatype");
						Util.GetCell(column, "ordinal", r, "column_id");
						Util.GetCell(column, "allowNull", r, "nulls");
						Util.GetCell(column, "defaultValue", r, "default");
						Util.GetCell(column, "length", r, "width");
						Util.GetCell(column, "bytes", r, "width");

						// Copies every catalog column as well, so attributes such as table_id and
						// pkey are kept alongside the renamed ones set above.
						for (int j = 0; j < count; j++)
						{
							string name = r.GetName(j);
							Util.GetCell(column, name.ToLower(), r, name);
						}

						table.AppendChild(column);

						if (r.GetString(fIsPrimaryKey) == "Y")
						{
							XmlElement pk = xml.CreateElement("constraint");
							pk.SetAttribute("name", "PK_" + table.Attributes["shortname"].Value);
							pk.SetAttribute("isPrimaryKey", "1");
							pk.SetAttribute("type", "PRIMARY KEY");
							Util.GetCell(pk, "colName", r, "column_name");
							Util.GetCell(pk, "ordinal", r, "column_id");
							table.AppendChild(pk);
						}

						// dependencies
						string tname = r.GetString(ftype_name);
						// A column whose type name matches a fetched user-defined type makes that
						// type a dependency of the table or view.
						var n = xml.SelectSingleNode(string.Format("/database/userDefinedType[@name='{0}']", tname));
						if (n != null) AddDependency(xml, tname, "UDT", table.Attributes["name"].Value, table.Attributes["xtype"].Value);
					}
				}
			}
		}

		/// <summary>
		/// Adds one table element per systable row, named owner.table, with its type mapped from
		/// table_type: BASE to U, VIEW to V, MAT VIEW to MATERIALIZED_VIEW, and any other value
		/// kept as is. Global temporary tables are skipped entirely.
		/// </summary>
		private void FetchTables(IDbCommand c, XmlDocument xml)
		{
			string sql = "select su.user_name + '.' + st.table_name as name, st.* from systable st join sysuserperm su on su.user_id=st.creator";
			if (omitSystemObjects) sql += string.Format(" where su.user_name not in {0}", systemUsers);
			c.CommandText = currentQuery = sql;

			using (IDataReader r = c.ExecuteReader())
			{
				int count = r.FieldCount;
				int fTableType = r.GetOrdinal("table_type");
				int fCode = r.GetOrdinal("view_def");
				int fRemarks = r.GetOrdinal("remarks");
				int fName = r.GetOrdinal("table_name");
				int fName1 = r.GetOrdinal("name");

				while (r.Read())
				{
					string table_type = r.GetString(fTableType);

					XmlElement table = xml.CreateElement("table");
					string line = (table_type == "BASE" ? "U" : (table_type == "VIEW" ? "V" : (table_type == "MAT VIEW" ? "MATERIALIZED_VIEW" : table_type)));
					if (line == "GBL TEMP") continue;
					table.SetAttribute("xtype", line);

					Util.GetCell(table, "name", r, "name");
					Util.GetCell(table, "shortname", r, "table_name");
					Util.GetCell(table, "schema", r, "creator");
					Util.GetCell(table, "rowcount", r, "count");

					// Remarks become an extended property keyed by owner.table with the mapped
					// type.
					if (!r.IsDBNull(fRemarks)) Util.AddExtendedProperty(xml, r.GetString(fRemarks), r.GetString(fName1), line);

					// Copies every catalog column except remarks and table_name; this is what
					// gives each table its table_id attribute, which the later steps use to find
					// it.
					for (int j = 0; j < count; j++)
					{
						if (j == fRemarks || j == fName) continue;
						string name = r.GetName(j);

						// For views the definition text becomes a code element instead of an
						// attribute, and is dropped when neither DDL nor XML comment parsing is
						// wanted.
						if (table_type == "VIEW" || table_type == "MATERIALIZED_VIEW")
						{
							if (name == "view_def")
							{
								if (!parseXmlComments && !Util.GetDetail(detail, Visible.DocumentDetail.DDL)) continue;
								XmlElement code = xml.CreateElement("code");
								code.InnerText = r.GetString(fCode);
								table.AppendChild(code);
								continue;
							}
						}
						Util.GetCell(table, name.ToLower(), r, name);
					}

					xml.DocumentElement.AppendChild(table);
				}
			}
		}

		/// <summary>
		/// Turns a name such as "dba.Orders" with shortname "Orders" into "[dba].[Orders]",
		/// doubling any "]" inside either part. If there is no shortname, or the name does not end
		/// with "." plus the shortname, the name is returned unchanged.
		/// </summary>
		private static string QuoteTableName(XmlNode table)
		{
			string name = table.Attributes["name"].Value;
			XmlAttribute shortnameAttribute = table.Attributes["shortname"];
			if (shortnameAttribute == null || !name.EndsWith("." + shortnameAttribute.Value)) return name;

			string owner = name.Substring(0, name.Length - shortnameAttribute.Value.Length - 1);
			return "[" + owner.Replace("]", "]]") + "].[" + shortnameAttribute.Value.Replace("]", "]]") + "]";
		}

		/// <summary>
		/// For every table and view, selects up to sampleRowsTable rows and stores them as rows,
		/// row and col elements under the table. A failure for one table is reported as progress
		/// and the loop moves on to the next table.
		/// </summary>
		private void FetchSampleRows(XmlDocument xml, IDbCommand com)
		{
			string shortname = string.Empty;

			XmlNodeList tables = xml.SelectNodes("/database/table");
			for (int i = 0; i < tables.Count; i++)
			{
				shortname = tables[i].Attributes["name"].Value;
				try
				{
					com.CommandText = string.Format("select top {0} * from {1}", sampleRowsTable, QuoteTableName(tables[i]));

					using (IDataReader r = com.ExecuteReader())
					{
						XmlElement rows = xml.CreateElement("rows");
						while (r.Read())
						{
							XmlElement x = xml.CreateElement("row");

							for (int j = r.FieldCount, k = 0; k < j; k++)
							{
								XmlElement y = xml.CreateElement("col");

								string value = null;
								try
								{
									// A null cell is written as "NULL", and if reading a cell
									// throws, the exception message is stored as its value.
									value = r.IsDBNull(k) ? "NULL" : r.GetValue(k).ToString();
								}
								catch (Exception e)
								{
									value = e.Message;
								}

								// Values longer than the limit are cut and marked, e.g. a limit of
								// 5 turns "abcdefgh" into "abcde...".
								if (value.Length > maxCharsForSampleRowCell)
									value = value.Substring(0, maxCharsForSampleRowCell) + "...";

								y.SetAttribute("value", Util.ReplaceInvalidChars(value));

								x.AppendChild(y);
							}
							rows.AppendChild(x);
						}
						tables[i].AppendChild(rows);
					}
				}
				catch (Exception e)
				{
					OnProgress(new ProgressEventArgs(string.Format("Unable to fetch sample rows for {0}, Error: {1}", shortname, e.Message), 10));
				}
			}

		}

		/// <summary>
		/// Reads server name, version and database name from the one-row dummy table into root
		/// attributes, then stamps the document with the local time.
		/// </summary>
		private void FetchServerProperties(IDbCommand c, XmlDocument xml)
		{
			c.CommandText = currentQuery = "select @@servername, @@version, db_name() from dummy";

			using (IDataReader r = c.ExecuteReader())
			{
				if (r.Read())
				{
					xml.DocumentElement.SetAttribute("name", r.GetString(2));
					xml.DocumentElement.SetAttribute("server", r.GetString(0));
					xml.DocumentElement.SetAttribute("version", r.GetString(1));
				}
			}

			xml.DocumentElement.SetAttribute("currentTime", System.DateTime.Now.ToString());
		}

		/// <summary>
		/// Opens each connection string from the delimiter-separated list in turn and collects
		/// every table, view, procedure and function from allObjectsQuery as a DatabaseObject. A
		/// null or empty list returns an empty result, and a connection or query failure stops the
		/// method with that exception.
		/// </summary>
		internal static List<DatabaseObject> GetAllObjects(string connectionStrings, char delimiter)
		{
			var lst = new List<DatabaseObject>();
			if (!string.IsNullOrEmpty(connectionStrings))
			{
				foreach (string connectionString in connectionStrings.Split(delimiter))
				{
					using (var conn = new OdbcConnection(connectionString))
					{
						using (var cmd = conn.CreateCommand())
						{
							conn.Open();
							cmd.CommandText = allObjectsQuery;
							using (OdbcDataReader r = cmd.ExecuteReader())
							{
								while (r.Read())
								{
									lst.Add(new DatabaseObject(Visible.Platform.SqlAnywhere, r.GetString(0), r.GetString(1), r.GetString(2), r.GetString(3)));
								}
							}
						}
					}
				}
			}
			return lst;
		}
	}
}
