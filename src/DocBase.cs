/*
 * Holds the settings and helpers shared by platform-specific documenters that describe a database
 * as an XML document. Subclasses implement GetXml and set platform, then use the helpers to add
 * extended properties and sample rows to table and view elements and to build a SQL script that
 * loads excluded objects into a temp table. Messages and errors go out through the Progress event,
 * and currentQuery keeps the last SQL sent so failures can report it. The constructor and the
 * DatabaseName and ServerName setters also write to Util's static fields, so Util sees the values
 * of whichever instance set them last.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;


using Microsoft.SqlServer.Management.Smo;

using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
    internal abstract class DocBase
    {
        #region Fields
        protected string connectionString = null;
        protected int sampleRowsTable = 0;
        protected int sampleRowsView = 0;
        protected bool showPermissions = false;
        protected bool parseXmlComments = false;
        protected int whatsNewHours;
        protected Visible.DocumentDetail detail;
        /// <summary>
        /// Set just before each command runs, so LogException(Exception) and the sample-row error
        /// message can show the SQL that failed.
        /// </summary>
        protected string currentQuery;
        protected string schema;
        protected XmlDocument configXML = null;
        protected Platform platform; // subclass should assign this

        private string databaseName;
        private string serverName;
        #endregion

        #region Abstract
        public abstract XmlDocument GetXml();
        #endregion

        #region Events
        //
        // event Progress: "Progress"
        //
        public event ProgressEventHandler Progress;

        //
        // Trigger event Progress.
        //
        protected void OnProgress(ProgressEventArgs e)
        {
            // With no subscribers the message is dropped and nothing is raised.
            if (Progress != null)
            {
                Progress(this, e);
            }
        }

        /// <summary>
        /// The message is always passed through String.Format, so literal braces in it must be
        /// doubled even when no args are given.
        /// </summary>
        protected void OnProgress(string format, params object[] args)
        {
            OnProgress(String.Format(format, args));
        }

        protected void OnProgress(string message)
        {
            OnProgress(new ProgressEventArgs(message));
        }

        protected void OnProgress(string message, bool bold)
        {
            OnProgress(new ProgressEventArgs(message, bold));
        }
        #endregion

        #region Defaults
        /// <summary>
        /// These initializers run before the constructor body, which overwrites all four with its
        /// arguments, so these values are never the ones in effect.
        /// </summary>
        protected int timeout = 60;
        protected int maxCharsForSampleRowCell = 50;
        protected bool omitSystemObjects = true;
        protected string sampleSortOrder = "none";
        #endregion

        #region Constructors
        public DocBase(
            string connectionString,
            int timeout,
            int sampleRowsTable,
            int sampleRowsView,
            int maxCharsForSampleRowCell,
            bool parseXmlComments,
            bool omitSystemObjects,
            bool showPermissions,
            int whatsNewHours,
            Visible.DocumentDetail detail,
            string sampleSortOrder,
            XmlDocument configXML
        )
        {
            this.connectionString = connectionString;
            this.timeout = timeout;
            this.sampleRowsTable = sampleRowsTable;
            this.sampleRowsView = sampleRowsView;
            this.maxCharsForSampleRowCell = maxCharsForSampleRowCell;
            this.parseXmlComments = parseXmlComments;
            this.omitSystemObjects = omitSystemObjects;
            this.showPermissions = showPermissions;
            this.whatsNewHours = whatsNewHours;
            this.detail = detail;
            this.sampleSortOrder = sampleSortOrder;
            this.configXML = configXML;            
            // Util keeps one static copy, so a second instance built with a different config
            // replaces it for both.
            Util.configXML = configXML;
        }
        #endregion

        #region Properties
        public string Schema { get { return schema; } set { schema = value; } }
        public int Timeout { get { return timeout; } set { timeout = value; } }
        public int SampleRowsTable { get { return sampleRowsTable; } set { sampleRowsTable = value; } }
        public int SampleCellSize { get { return maxCharsForSampleRowCell; } set { maxCharsForSampleRowCell = value; } }
        public string ConnectionString { get { return connectionString; } set { connectionString = value; } }
        public int WhatsNewHours { get { return whatsNewHours; } set { whatsNewHours = value; } }
        /// <summary>
        /// Setting the name also updates Util's static copy, and the exclusion XPath reads these
        /// names; set them before GetExcludedObjectsInTempTable, whose script is built only once.
        /// </summary>
        public string DatabaseName { get { return databaseName; } set { databaseName = value; Util.databaseName = value; } }
        public string ServerName { get { return serverName; } set { serverName = value; Util.serverName = value; } }
        #endregion

        #region Virtual
        /// <summary>
        /// Only subclasses that override this support a list of servers; the base version always
        /// throws NotSupportedException.
        /// </summary>
        public virtual XmlDocument GetXml(List<string> sqlServerNames)
        {
            throw new NotSupportedException();
        }

        protected virtual void LogException(string message, Exception e)
        {
            LogException(message, e, true);
        }

        protected virtual void LogException(Exception e)
        {
            // Wraps the last query into the message and, through the two-argument overload, always
            // includes the stack trace.
            LogException( String.Format("Error occured. Last query: \r\n\r\n{0}\r\n\r\n", currentQuery), e );
        }

        /// <summary>
        /// withDetails adds the stack trace as a fourth line; both forms raise Progress with the
        /// bold flag set.
        /// </summary>
        protected virtual void LogException(string message, Exception e, bool withDetails)
        {
            if (withDetails)
            {
                OnProgress(new ProgressEventArgs(
                    String.Format("{0}\r\n{1}\r\n{2}\r\n{3}",
                        message, e.GetType().FullName, e.Message, e.StackTrace), true));
            }
            else
            {
                OnProgress(new ProgressEventArgs(
                    String.Format("{0}\r\n{1}\r\n{2}",
                        message, e.GetType().FullName, e.Message), true));                
            }
        }

        /// <summary>
        /// Delegates to Util, adding this instance's platform and config document to the caller's
        /// name, type, database and server.
        /// </summary>
        protected virtual bool IsObjectExcluded(
            string name,
            string xtype,
            string databaseName,
            string serverName)
        {
            return Util.IsObjectExcluded(name, xtype, databaseName, serverName, platform, configXML);
        }

        protected virtual bool AddDependency(
            XmlDocument xml,
            string name,
            string xtype,
            string depName,
            string depType)
        {
            return Util.AddDependency(xml, name, xtype, depName, depType, platform);
        }
        
        public virtual string GetExtendedPropertyTableName()
        {
            return ExtendedPropertyTableBased.ExtendePropertyTableName;
        }

        /// <summary>
        /// Cache for the generated script; it is rebuilt only while it is null or empty, so it is
        /// built once per instance.
        /// </summary>
        private string excludedObjectsInTempTable;
        public virtual string GetExcludedObjectsInTempTable()
        {
            if (String.IsNullOrEmpty(excludedObjectsInTempTable))
            {
                StringBuilder sbObjectsToExclude = new StringBuilder();
                // The script starts by creating the session temp table #t with owner, name and
                // two-character xtype columns, all non-null.
                sbObjectsToExclude.AppendLine("create table #t(owner varchar(255) not null, name varchar(255) not null, xtype varchar(2) not null)");
                if (configXML == null)
                {
                    // Without a config document, #t gets one row of asterisks instead of being
                    // left empty.
                    sbObjectsToExclude.AppendLine("insert #t select '*****','*****','**'");
                }
                else
                {
                    // Selects object entries for this server, platform and database, skipping any
                    // marked excludeCodeOnly='true'; the format has no quotes around its
                    // placeholders, so FixStringForXpathAttribute must supply complete XPath
                    // literals.
                    string xpath = String.Format(
                        "//exclude/server[@name={0} and @type={1}]/database[@name={2}]/object[not(@excludeCodeOnly='true')]",
                        Util.FixStringForXpathAttribute(this.ServerName),                 // server name
                        Util.FixStringForXpathAttribute(this.platform.ToString()),        // db platform
                        Util.FixStringForXpathAttribute(this.DatabaseName));              // database name

                    string fullName, schemaName, objName;
                    foreach (XmlElement elem in configXML.SelectNodes(xpath))
                    {
                        fullName = elem.GetAttribute("name");
                        // ParseName splits the configured full name by platform rules; part 0 is
                        // used as the owner and part 1 as the object name.
                        schemaName = Util.ParseName(fullName, 0, platform);
                        objName = Util.ParseName(fullName, 1, platform);
                        // Each value is escaped by doubling single quotes, so order's becomes
                        // 'order''s' inside the insert; a null value is written as empty quotes.
                        sbObjectsToExclude.AppendFormat("insert #t values('{0}','{1}','{2}')\r\n",
                            EscapeSqlLiteral(schemaName), EscapeSqlLiteral(objName), EscapeSqlLiteral(elem.GetAttribute("xtype")));
                    }
                }
                excludedObjectsInTempTable = sbObjectsToExclude.ToString();
            }

            return excludedObjectsInTempTable;
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Null passes through unchanged; AppendFormat then writes it as an empty string.
            return value == null ? null : value.Replace("'", "''");
        }

        public virtual void FetchExtendedProperties(IDbCommand c, XmlDocument xml)
        {
            // Proceeds only when the extended property table appears in the XML as a user table,
            // by full name or by short name; otherwise nothing is queried.
            if (xml.SelectSingleNode(
                String.Format("/database/table[@xtype='U' and @name='{0}']", GetExtendedPropertyTableName())) == null 
                &&
                xml.SelectSingleNode(
                    String.Format("/database/table[@xtype='U' and @shortname='{0}']", GetExtendedPropertyTableName())) == null )
            {
                // Extended Properties table does not exist
                return;
            }

            // select * means columns are read by position below, so the table's column order must
            // match that layout.
            string query = "select * from " + GetExtendedPropertyTableName();

            c.CommandText = currentQuery = query;
            using (IDataReader r = c.ExecuteReader())
            {
                string schemaName, entityProp1, entityProp2, attrProp1, attrProp2, propName, propValue;
                while (r.Read())
                {
                    // Column layout read here: 0 schema, 1 read and discarded, 2 and 3 entity
                    // parts, 4 and 5 attribute parts, 6 value, 7 property name.
                    schemaName = GetStringAtIndex(r, 0);

                    GetStringAtIndex(r, 1);

                    entityProp1 = GetStringAtIndex(r, 2);

                    entityProp2 = GetStringAtIndex(r, 3);

                    attrProp1 = GetStringAtIndex(r, 4);

                    attrProp2 = GetStringAtIndex(r, 5);

                    propValue = GetStringAtIndex(r, 6);

                    propName = GetStringAtIndex(r, 7);

                    // A schema prefixes the first entity part, so dbo and Orders become
                    // dbo.Orders.
                    if (!String.IsNullOrEmpty(schemaName))
                        entityProp1 = schemaName + "." + entityProp1;

                    // Attribute-level properties take precedence and need entity plus both
                    // attribute parts; otherwise both entity parts are needed, and rows meeting
                    // neither rule are ignored.
                    if (!String.IsNullOrEmpty(entityProp1) && !String.IsNullOrEmpty(attrProp1) && !String.IsNullOrEmpty(attrProp2))
                    {
                        Util.AddExtendedProperty(xml, propName, attrProp1, attrProp2, entityProp1, propValue);
                    }
                    else if (!String.IsNullOrEmpty(entityProp1) && !String.IsNullOrEmpty(entityProp2))
                    {
                        Util.AddExtendedProperty(xml, propName, entityProp1, entityProp2, null, propValue);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the trimmed text, or null for DBNull; a read error is reported through Progress
        /// and also yields null, so the reading loop carries on with the remaining columns.
        /// </summary>
        private string GetStringAtIndex(IDataReader r, int index)
        {
            try
            {
                return r.IsDBNull(index) ? null : r.GetValue(index).ToString().Trim();
            }
            catch (Exception e)
            {
                OnProgress(Util.GetExceptionMessage(
                    "Failed to fetch comment, index=" + index.ToString() + ".", e));
                return null;
            }
        }

        /// <summary>
        /// Runs two passes over non-nested table elements: user tables with sampleRowsTable and
        /// primary key sorting, then all other types with sampleRowsView and no sorting. The format
        /// gets the row count as {0} and the table name as {1}.
        /// </summary>
        protected virtual void FetchSampleRows(IDbCommand c, XmlDocument xml, string queryFormatCountThenTableName)
        {
            FetchSampleRowsImpl(
                c, 
                xml, 
                queryFormatCountThenTableName, 
                "/database/table[@xtype='U' and (@nested!='YES' or not(@nested))]", 
                sampleRowsTable,
                true);
            FetchSampleRowsImpl(
                c, 
                xml, 
                queryFormatCountThenTableName, 
                "/database/table[@xtype!='U' and (@nested!='YES' or not(@nested))]", 
                sampleRowsView,
                false);
        }

        /// <summary>
        /// Returns an empty string unless sampleSortOrder is exactly asc or desc. Primary key
        /// columns come first from constraint elements flagged isPrimaryKey=1 via colName, else
        /// from the column children of a type P constraint. With key columns A and B and asc, the
        /// result is " ORDER BY A asc, B asc", starting with a space so it can be appended directly
        /// to the query.
        /// </summary>
        protected string GetOrderByClause(XmlElement tableElement)
        {
            string orderByClause = String.Empty;
            if (tableElement != null)
            {
                // Should we do sorting by primary key
                if ((sampleSortOrder == "asc") || (sampleSortOrder == "desc"))
                {
                    XmlNodeList pkNodes = tableElement.SelectNodes("constraint[@isPrimaryKey=1]");
                    foreach (XmlElement pkElement in pkNodes)
                    {
                        // for composity primary key, there will be multiple pk element
                        orderByClause += string.IsNullOrEmpty(orderByClause) ? " ORDER BY " : ", ";
                        orderByClause += pkElement.GetAttribute("colName") + " " + sampleSortOrder;
                    }

                    if (string.IsNullOrEmpty(orderByClause))
                    {
                        // if still empty, then check the columns of the primary key constraint
                        pkNodes = tableElement.SelectNodes("constraint[@constraint_type='P']/column");
                        foreach (XmlElement ixElement in pkNodes)
                        {
                            // for composity primary key, there will be multiple pk element
                            orderByClause += string.IsNullOrEmpty(orderByClause) ? " ORDER BY " : ", ";
                            orderByClause += ixElement.GetAttribute("name") + " " + sampleSortOrder;
                        }
                    }
                }
            }

            return orderByClause;
        }

        protected virtual void FetchSampleRowsImpl(
            IDbCommand c, 
            XmlDocument xml,
            string queryFormat,
            string xpath, 
            int rowcount,  // required -- if zero, then don't fetch any rows
            bool sortable
        )
        {
            // Zero or a negative count skips the pass without sending any query.
            if (rowcount <= 0)
            {
                return; 
            }

            string idForErrorMsg = string.Empty;
            XmlNodeList list = xml.SelectNodes(xpath);
            for (int i = 0; i < list.Count; i++)
            {
                // Kept outside the try so the catch below can name the table whose fetch failed.
                idForErrorMsg = list[i].Attributes["name"].Value;
                try
                {
                    string orderByClause = sortable ? GetOrderByClause(list[i] as XmlElement) : string.Empty;
                    // The order clause is appended after the formatted query, so the format must
                    // end where an ORDER BY can follow.
                    c.CommandText = currentQuery = string.Format(queryFormat, rowcount, idForErrorMsg) + orderByClause;

                    using (IDataReader r = c.ExecuteReader())
                    {
                        // The rows element is attached only after the reader finishes, so a
                        // failure mid-read leaves the table without sample rows, and the loop
                        // moves on to the next table.
                        XmlElement rows = xml.CreateElement("rows");
                        XmlElement row;
                        int count; int j;
                        XmlElement col;
                        string s;
                        object o;
                        byte[] x; int aix; int b; 
                        while (r.Read())
                        {
                            row = xml.CreateElement("row");
                            // One col element is written per result column, in reader order, with
                            // no column names recorded.
                            count = r.FieldCount;
                            for (j = 0; j < count; j++)
                            {
                                col = xml.CreateElement("col");
                                s = null;
                                try
                                {
                                    o = r.GetValue(j);

                                    if (o is byte[])
                                    {
                                        x = o as byte[];
                                        s = "0x";
                                        // Each byte becomes two hex digits, so only half of
                                        // maxCharsForSampleRowCell bytes are taken. With a limit
                                        // of 50, at most 25 bytes are read.
                                        aix = x.Length > maxCharsForSampleRowCell / 2 ? maxCharsForSampleRowCell / 2 : x.Length;
                                        for (b = 0; b < aix; b++ )
                                        {
                                            s += x[b].ToString("X2"); 
                                        }
                                    }
                                    else
                                    {
                                        // A database null comes back as DBNull, whose text is
                                        // empty, so such cells get an empty value.
                                        s = o.ToString();
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failure reading one cell stores the error message as that
                                    // cell's value and the row continues.
                                    s = e.Message;
                                }

                                // truncate value if necessary
                                if (s.Length > maxCharsForSampleRowCell)
                                {
                                    // With a limit of 50, an 80-character value becomes its first
                                    // 50 characters plus "...", 53 in all; 25 bytes of binary give
                                    // "0x" plus 50 hex digits, 52 characters, which is also cut to
                                    // 50 plus "...".
                                    s = s.Substring(0, maxCharsForSampleRowCell) + "...";
                                }

                                // Util.ReplaceInvalidChars is applied to every value before it is
                                // stored as the attribute.
                                col.SetAttribute("value", Util.ReplaceInvalidChars(s));
                                row.AppendChild(col);
                            }
                            rows.AppendChild(row);
                        }
                        list[i].AppendChild(rows);
                    }
                }
                catch (Exception e)
                {
                    // Errors are reported and swallowed per table, so one bad table or view does
                    // not stop the rest.
                    OnProgress(new ProgressEventArgs(
                        string.Format("Unable to fetch sample rows for {0}\r\nQuery: {1}\r\nError: {2}", idForErrorMsg, currentQuery, e.Message), 10));
                }
            }
        }
        #endregion
    }
}
