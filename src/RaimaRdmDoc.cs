/*
 * Builds an XML description of one RDM Server database by reading its catalog tables over a single
 * ODBC connection, adding an optional DDL pass through an external export tool, and also lists
 * object names for a set of connection strings. GetXml wraps GetXmlImpl, which creates a
 * <database> root and calls fetch methods in a fixed order, each gated by the detail flags and
 * each appending elements to that shared document. Later steps find their targets through
 * attributes written by earlier ones: tableid, viewid, col_addr, procedure id, index shortname and
 * foreign key join_addr. FetchProperties must run first because it sets ServerName, DatabaseName
 * and databaseId, which feed the dbid filters and dependency entries that follow. Every catalog
 * statement is recorded in currentQuery before it runs, so a failure can report the query that was
 * in progress.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Xml;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;

namespace Syrenor.SqlSpec
{
    /// <summary>
    /// Fills the base document's fields from RDM catalog queries; the ddlgen settings and the
    /// version and database id fields declared at the end of the class hold the state shared
    /// between the fetch steps.
    /// </summary>
    internal class RaimaRdmDoc : DocBase
    {
        string userName = String.Empty;
        /// <summary>
        /// Format for the dotted names of indexes and joins; table "orders" with index "ord_ix"
        /// gives "orders.ord_ix".
        /// </summary>
        const string twoPartName = "{0}.{1}";

        /// <summary>
        /// Passes the sampling, comment-parsing and detail options to the base class, along with
        /// whether Permission detail is set, and keeps the ddlgen path and credentials for
        /// FetchCode.
        /// </summary>
        public RaimaRdmDoc(string connectionString, string ddlgenPath, string ddlgenUser,
            string ddlgenPass, bool omitSystemObjects, int sampleRowsTable,
            int sampleRowsView, int sampleCellSize, bool parseXmlComments, Syrenor.Visible.DocumentDetail detail,
            string sampleSortOrder, XmlDocument configXML)
            : base(connectionString, 300, sampleRowsTable, sampleRowsView, sampleCellSize, parseXmlComments, omitSystemObjects,
                Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Permission), 0, detail, sampleSortOrder, configXML)
        {
            this.ddlgenPath = ddlgenPath;
            this.ddlgenPass = ddlgenPass;
            this.ddlgenUser = ddlgenUser;
            platform = Syrenor.Visible.Platform.RaimaRdmServer;
        }

        /// <summary>
        /// Any exception from the build is wrapped in an ApplicationException that keeps the
        /// original as its inner exception. Only statements assigned through currentQuery appear in
        /// the message, and the per-table schema query in FetchKeys sets CommandText alone.
        /// </summary>
        public override XmlDocument GetXml()
        {
            try
            {
                return GetXmlImpl();
            }
            catch (Exception exe)
            {
                // {0} is a line break used twice, so a blank line separates the message from the
                // query text.
                throw new ApplicationException(String.Format("Error occured for Raima RDM Server, last query:{0}{0}{1}", Environment.NewLine, currentQuery), exe);
            }
        }

        /// <summary>
        /// The call order is a dependency chain: table and view nodes must exist before columns
        /// attach to them, columns must carry col_addr before index columns are resolved, foreign
        /// keys must carry join_addr before joins are placed, and procedures must carry id before
        /// their text is attached.
        /// </summary>
        private XmlDocument GetXmlImpl()
        {
            XmlDocument xml = new XmlDocument();
            // Every fetch method appends to or searches under this root, so all XPath lookups
            // start at /database.
            xml.LoadXml("<database/>");
            using (OdbcConnection connection = new OdbcConnection(connectionString))
            {
                connection.Open();
                OnProgress(new ProgressEventArgs("Fetching database properties"));
                // FetchProperties also rejects servers older than major version 8, which stops the
                // whole build before anything else is fetched.
                FetchProperties(connection, xml);
                // Types are always fetched, whatever the detail flags, because FetchColumns turns
                // each column's data_type code into a name by looking up these <type> nodes.
                FetchTypes(connection, xml);

                if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Table))
                {
                    OnProgress(new ProgressEventArgs("Fetching tables"));
                    FetchTables(connection, xml);
                }
                if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.View))
                {
                    OnProgress(new ProgressEventArgs("Fetching views"));
                    FetchViews(connection, xml);
                }
                // Columns attach to table or view nodes, so this step runs whenever either of them
                // was fetched. With neither, there would be no nodes to hold them.
                if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Table) || Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.View))
                {
                    OnProgress(new ProgressEventArgs("Fetching columns"));
                    FetchColumns(connection, xml);
                }
                // Index columns are resolved through the col_addr values written by FetchColumns,
                // so when tables and views were not fetched, no index finds its table and nothing
                // is added.
                if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Index))
                {
                    OnProgress(new ProgressEventArgs("Fetching indexes"));
                    FetchIndexes(connection, xml);
                }
                // keys
                if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Table))
                {
                    OnProgress(new ProgressEventArgs("Fetching keys"));
                    // Joins are built inside FetchKeys from the foreign key constraints it adds
                    // there, so FetchCode, which runs later, can find <join> nodes to attach DDL
                    // to.
                    FetchKeys(connection, xml);
                }
                // procedures
                if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Procedure) || Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Function))
                {
                    OnProgress(new ProgressEventArgs("Fetching procedures"));
                    FetchProcedures(connection, xml);
                    // Procedure text can only be attached after FetchProcedures has created nodes
                    // carrying the id attribute it searches for.
                    if (parseXmlComments || Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.DDL))
                        FetchProcCode(connection, xml);
                }
                // sample rows
                if (sampleRowsTable > 0)
                {
                    OnProgress(new ProgressEventArgs("Fetching sample rows"));
                    FetchSampleRows(connection, xml);
                }
                // DDL
                if (parseXmlComments || Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.DDL))
                    if (!String.IsNullOrEmpty(ddlgenPath))
                    {
                        OnProgress(new ProgressEventArgs("Fetching DDL"));
                        FetchCode(connection, xml);
                    }

                if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.Dependency))
                {
                    OnProgress(new ProgressEventArgs("Fetching dependencies"));
                    FetchDependencies(connection, xml);

                    // The regular-expression dependency pass runs last, after every <code> element
                    // from procedures, views and the DDL export has been added.
                    if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.ParseDdlForDependency))
                    {
                        OnProgress(new ProgressEventArgs("Parsing DDL for dependencies"));
                        Util.FetchDependenciesUsingRegularExpressions(xml, null, Syrenor.Visible.Platform.RaimaRdmServer);
                    }
                }

            }
            // The connection is closed by the using block before the finished document is
            // returned.
            return xml;
        }

        /// <summary>
        /// Rebuilds procedure source from syscat.systext by joining the txtln lines of consecutive
        /// rows that share a procid, then hands each finished block to AddProcedureDDL. Rows with a
        /// null procid are skipped. There is no ORDER BY, so a procedure's lines must arrive
        /// together; if another id comes between them, that procedure receives more than one
        /// &lt;code&gt; element.
        /// </summary>
        private void FetchProcCode(OdbcConnection connection, XmlDocument xml)
        {
            using (OdbcCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery = "select * from syscat.systext";
                IDataReader reader = command.ExecuteReader();
                try
                {
                    int txtlnOrdinal, procidOrdinal;
                    string ddl = String.Empty;
                    // lastID starts at -1, so the first id change calls AddProcedureDDL with -1,
                    // which it ignores, and the empty string is never stored.
                    int lastID = -1, id;
                    txtlnOrdinal = reader.GetOrdinal("txtln");
                    procidOrdinal = reader.GetOrdinal("procid");

                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(procidOrdinal))
                        {
                            id = reader.GetInt32(procidOrdinal);
                            // Example: rows (5,"a"), (5,"b"), (7,"c") flush "a" + newline + "b" to
                            // procedure 5 when 7 arrives, and the final call below stores "c" for
                            // procedure 7.
                            if (id != lastID)
                            {
                                AddProcedureDDL(xml, ddl, lastID);
                                ddl = String.Empty;
                                lastID = id;
                            }
                            // A newline goes only between lines, so a block has no leading or
                            // trailing line break.
                            if (!String.IsNullOrEmpty(ddl))
                                ddl += Environment.NewLine;
                            ddl += reader.GetString(txtlnOrdinal);
                        }
                    }

                    // Flushes the last group. With no usable rows lastID is still -1 and nothing
                    // is added.
                    AddProcedureDDL(xml, ddl, lastID);
                }
                finally
                {
                    if (reader != null)
                        reader.Dispose();
                }
            }
        }

        /// <summary>
        /// Attaches one block of text as a &lt;code&gt; child of the procedure whose id attribute
        /// equals lastID. Ids of zero or below are ignored, and ids with no matching node are
        /// dropped without error. Functions get no id attribute in FetchProcedures, so text can
        /// only land on procedures.
        /// </summary>
        private static void AddProcedureDDL(XmlDocument xml, string ddl, int lastID)
        {
            if (lastID > 0)
            {
                XmlNode node = xml.SelectSingleNode(String.Format("/database/procedure[@id={0}]", lastID));
                if (node != null)
                {
                    XmlElement xmlElement = xml.CreateElement("code");
                    xmlElement.InnerText = ddl;
                    node.AppendChild(xmlElement);
                }
            }
        }

        /// <summary>
        /// Runs the external DDL tool into a temporary .sql file, reads the whole file, cuts it
        /// into CREATE statements by kind, and attaches each statement as &lt;code&gt; to the
        /// matching index, join, table or view node.
        /// </summary>
        private void FetchCode(OdbcConnection connection, XmlDocument xml)
        {
            // raima RDM DDL is rather lousy, we need to parse everything in one shot
            // build a file name
            string dataFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".sql");
            // run ddl generator from raima rdm
            using (Process prc = new System.Diagnostics.Process())
            {
                // UseShellExecute must be false for the standard output and error streams to be
                // redirected.
                prc.StartInfo.FileName = ddlgenPath;
                prc.StartInfo.UseShellExecute = false;
                prc.StartInfo.RedirectStandardOutput = true;
                prc.StartInfo.RedirectStandardError = true;
                // The temporary path goes after -o in quotes. The server name, ddlgen user and
                // password are joined by semicolons after -L, and the database name is the last
                // argument.
                prc.StartInfo.Arguments = String.Format(" -B -b -s -o \"{0}\" -L {1};{2};{3} {4}", dataFile, ServerName, ddlgenUser, ddlgenPass, DatabaseName);
                prc.Start();
                // Output is drained in the background and stderr is read before waiting on the process.
                prc.BeginOutputReadLine();
                string error = prc.StandardError.ReadToEnd();
                prc.WaitForExit();
                int returnValue = prc.ExitCode;
                // A nonzero exit code is reported through OnProgress together with the captured
                // error text, and the method returns, so no DDL is attached.
                if (prc.ExitCode != 0)
                {
                    OnProgress(new ProgressEventArgs(String.Format("ddlgen.exe failed, error follows:{0}{0}{1}", Environment.NewLine, error), 50));
                    return;
                }
            }
            // load the file to string
            string file = null;

            // The file is decoded as ASCII, so any byte above 127 comes out as '?'.
            using (Stream stream = File.Open(dataFile, FileMode.Open))
                file = Encoding.ASCII.GetString(Util.StreamToByteArray(stream));

            // parse tables                
            List<string> tables = new List<string>();
            List<string> views = new List<string>();
            List<string> indexes = new List<string>();
            List<string> joins = new List<string>();

            // Each loop takes the text from a keyword up to, but not including, the next ';', then
            // continues searching from that ';'. Example: "CREATE TABLE a (x int); CREATE TABLE b
            // (y int);" yields "CREATE TABLE a (x int)" and "CREATE TABLE b (y int)". A statement
            // with no ';' after it ends the loop, and the search is case-sensitive, so lowercase
            // keywords are not found.
            int k = 0, createStart;
            while (true)
            {
                createStart = file.IndexOf("CREATE TABLE", k);
                if (createStart < 0)
                    break;
                k = file.IndexOf(";", createStart);
                if (k < 0)
                    break;
                tables.Add(file.Substring(createStart, k - createStart));
            }
            // parse view
            k = 0;
            while (true)
            {
                createStart = file.IndexOf("CREATE VIEW", k);
                if (createStart < 0)
                    break;
                k = file.IndexOf(";", createStart);
                if (k < 0)
                    break;
                views.Add(file.Substring(createStart, k - createStart));
            }

            // parse index
            k = 0;
            while (true)
            {
                // "CREATE INDEX" does not match "CREATE UNIQUE INDEX" or "CREATE OPTIONAL INDEX",
                // so each kind needs its own loop. All three go into one list, plain indexes
                // first, which decides which statement wins when several match.
                createStart = file.IndexOf("CREATE INDEX", k);
                if (createStart < 0)
                    break;
                k = file.IndexOf(";", createStart);
                if (k < 0)
                    break;
                indexes.Add(file.Substring(createStart, k - createStart));
            }
            // parse unique index
            k = 0;
            while (true)
            {
                createStart = file.IndexOf("CREATE UNIQUE INDEX", k);
                if (createStart < 0)
                    break;
                k = file.IndexOf(";", createStart);
                if (k < 0)
                    break;
                indexes.Add(file.Substring(createStart, k - createStart));
            }
            // parse optional index
            k = 0;
            while (true)
            {
                createStart = file.IndexOf("CREATE OPTIONAL INDEX", k);
                if (createStart < 0)
                    break;
                k = file.IndexOf(";", createStart);
                if (k < 0)
                    break;
                indexes.Add(file.Substring(createStart, k - createStart));
            }
            // parse joins
            k = 0;
            while (true)
            {
                // Join statements are collected separately because they attach to <join> nodes,
                // not to <index> nodes.
                createStart = file.IndexOf("CREATE JOIN", k);
                if (createStart < 0)
                    break;
                k = file.IndexOf(";", createStart);
                if (k < 0)
                    break;
                joins.Add(file.Substring(createStart, k - createStart));
            }

            // join to xml
            // indexes
            XmlNodeList nodes = xml.SelectNodes("/database/table/index");
            // Index nodes and their shortname attribute come from FetchIndexes, so this step finds
            // nothing when index detail was not requested.
            string shortName, tableName, index;
            XmlElement newXmlElement;
            for (int i = 0; i < nodes.Count; i++)
            {
                shortName = nodes[i].Attributes["shortname"].Value.ToLower();
                tableName = nodes[i].SelectSingleNode("../@name").Value.ToLower();
                foreach (string idx in indexes)
                {
                    index = idx.ToLower();
                    // The lowercased statement must contain both the index short name and the
                    // table name as substrings, and the first statement in list order that does is
                    // used. Because this is a substring test, a short name that appears inside
                    // another statement's text also matches that statement.
                    if (index.Contains(shortName) && index.Contains(tableName))
                    {
                        newXmlElement = xml.CreateElement("code");
                        // The statement text is passed through Util.ReplaceInvalidChars before it
                        // becomes the element's text.
                        newXmlElement.InnerText = Util.ReplaceInvalidChars(idx);
                        nodes[i].AppendChild(newXmlElement);
                        break;
                    }
                }
            }
            // joins
            nodes = xml.SelectNodes("/database/table/join");
            string shortName2, tableName2, join;
            // Join nodes come from the sysjoin step in FetchKeys. They carry the same shortname
            // attribute and are matched the same substring way as indexes.
            for (int i = 0; i < nodes.Count; i++)
            {
                shortName2 = nodes[i].Attributes["shortname"].Value.ToLower();
                tableName2 = nodes[i].SelectSingleNode("../@name").Value.ToLower();
                foreach (string join2 in joins)
                {
                    join = join2.ToLower();
                    if (join.Contains(shortName2) && join.Contains(tableName2))
                    {
                        newXmlElement = xml.CreateElement("code");
                        newXmlElement.InnerText = Util.ReplaceInvalidChars(join2);
                        nodes[i].AppendChild(newXmlElement);
                        break;
                    }
                }
            }
            // tables
            nodes = xml.SelectNodes("/database/table[@xtype='U']");
            string tableName3;
            // Only user tables (xtype U) are matched here. Views follow below with their own rule.
            for (int i = 0; i < nodes.Count; i++)
            {
                tableName3 = nodes[i].Attributes["name"].Value.ToLower();
                foreach (string tbl in tables)
                {
                    // The text before the first '(' holds the keyword and the qualified name.
                    // "CREATE TABLE sales.orders (id int" gives "create table sales.orders ",
                    // which splits into create, table, sales and orders, so the table "orders"
                    // matches.
                    string tbl2 = tbl.Substring(0, tbl.IndexOf('(')).ToLower();
                    // The table name must equal a whole word of that text. The first statement in
                    // file order is taken.
                    if (Array.IndexOf(tbl2.Split(new char[] { ' ', '\t', '\r', '\n', '"', '.' }, StringSplitOptions.RemoveEmptyEntries), tableName3) >= 0)
                    {
                        XmlElement newXmlElement2 = xml.CreateElement("code");
                        newXmlElement2.InnerText = Util.ReplaceInvalidChars(tbl);
                        nodes[i].AppendChild(newXmlElement2);
                        break;
                    }
                }
            }
            // view
            nodes = xml.SelectNodes("/database/table[@xtype='V']");
            string viewName;
            for (int i = 0; i < nodes.Count; i++)
            {
                viewName = nodes[i].Attributes["name"].Value.ToLower();
                foreach (string vw in views)
                {
                    // Views are matched on the text before the first '(', like tables, and a view
                    // statement without '(' is compared in full.
                    int vwParen = vw.IndexOf('(');
                    string vw2 = vw.Substring(0, vwParen < 0 ? vw.Length : vwParen).ToLower();
                    // Unlike tables, this is a plain substring test on the lowercased prefix, so
                    // the first view statement in file order whose prefix contains the view name
                    // wins.
                    if (vw2.Contains(viewName))
                    {
                        XmlElement newXmlElement3 = xml.CreateElement("code");
                        newXmlElement3.InnerText = Util.ReplaceInvalidChars(vw);
                        nodes[i].AppendChild(newXmlElement3);
                        break;
                    }
                }
            }
            // The temporary file is removed once all DDL has been attached. A failed delete is
            // ignored and leaves the file in the temp folder.
            try { File.Delete(dataFile); }
            catch { }
        }

        /// <summary>
        /// Takes the first "PRIMARY KEY" in the DDL and the text between the next '(' and the next
        /// ')', then splits it on commas. For "PRIMARY KEY (a, b)" that gives "a" and " b", trimmed
        /// to a and b. Work is done only for keys of more than one column and only when the node
        /// already has a primary key constraint. That constraint's parent, description and name are
        /// copied onto a new constraint for each column not yet present.
        /// </summary>
        [Obsolete("used this before figuring out we could fetch pks using GetSchemaTable")]
        private void ParseTableDdlForPrimaryKeyColumns(string code, XmlNode node, XmlDocument xml)
        {
            int i = code.IndexOf("PRIMARY KEY");
            if (i > -1)
            {
                int y1 = code.IndexOf("(", i) + 1;
                int y2 = code.IndexOf(")", i);
                string keys = code.Substring(y1, y2 - y1);
                string[] pks = keys.Split(',');
                if (pks.Length > 1)
                {
                    XmlElement keyNode = node.SelectSingleNode(@"constraint[@isPrimaryKey='1']") as XmlElement;
                    if (keyNode != null)
                    {
                        foreach (string pk in pks)
                        {
                            XmlNode existing = node.SelectSingleNode(String.Format(
                                @"constraint[@isPrimaryKey='1' and @colName={0}]", Util.FixStringForXpathAttribute(pk.Trim())));
                            if (existing == null)
                            {
                                XmlElement newKey = xml.CreateElement("constraint");
                                newKey.SetAttribute("parent", keyNode.GetAttribute("parent"));
                                newKey.SetAttribute("colName", pk.Trim());
                                newKey.SetAttribute("isPrimaryKey", "1");
                                newKey.SetAttribute("type", "PRIMARY KEY");
                                newKey.SetAttribute("description", keyNode.GetAttribute("description"));
                                newKey.SetAttribute("name", keyNode.GetAttribute("name"));
                                node.AppendChild(newKey);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Copies every column of every syscat.systypes row onto a &lt;type&gt; element under the
        /// column's own name. FetchColumns relies on the data_type and type_name values found here.
        /// </summary>
        private void FetchTypes(OdbcConnection connection, XmlDocument xml)
        {
            using (OdbcCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery = "select * from syscat.systypes";
                IDataReader reader = command.ExecuteReader();
                try
                {
                    int fields = reader.FieldCount;
                    while (reader.Read())
                    {
                        XmlElement element = xml.CreateElement("type");
                        for (int i = 0; i < fields; i++)
                            Util.GetCell(element, reader.GetName(i), reader, reader.GetName(i));
                        xml.DocumentElement.AppendChild(element);
                    }
                }
                finally
                {
                    if (reader != null)
                        reader.Dispose();
                }
            }
        }

        /// <summary>
        /// Turns syscat.sysdepends rows into dependency entries between the views and tables
        /// already in the document. A null id is mapped to Int32.MinValue, which marks it as
        /// absent, and one row can yield both a view-on-view and a view-on-table entry.
        /// </summary>
        private void FetchDependencies(OdbcConnection connection, XmlDocument xml)
        {
            using (OdbcCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery = "select * from syscat.sysdepends";
                IDataReader reader = command.ExecuteReader();
                try
                {
                    int viewUsesOrdinal = reader.GetOrdinal("viewuses");
                    int usedViewOrdinal = reader.GetOrdinal("usedview");
                    int usedTableOrdinal = reader.GetOrdinal("usedtable");
                    int viewUsesValue, usedViewValue, usedTableValue;
                    XmlNode node1, node2, node3, node4;
                    while (reader.Read())
                    {
                        viewUsesValue = reader.IsDBNull(viewUsesOrdinal) ? Int32.MinValue : reader.GetInt32(viewUsesOrdinal);
                        usedViewValue = reader.IsDBNull(usedViewOrdinal) ? Int32.MinValue : reader.GetInt32(usedViewOrdinal);
                        usedTableValue = reader.IsDBNull(usedTableOrdinal) ? Int32.MinValue : reader.GetInt32(usedTableOrdinal);
                        if (viewUsesValue > Int32.MinValue && usedViewValue > Int32.MinValue)
                        {
                            // Ids are resolved to names through the viewid and tableid attributes
                            // written by FetchViews and FetchTables. A pair is skipped when either
                            // side is not in the document, for example when view detail was off.
                            node1 = xml.SelectSingleNode(String.Format("/database/table[@xtype='V' and @viewid={0}]/@name", viewUsesValue));
                            node2 = xml.SelectSingleNode(String.Format("/database/table[@xtype='V' and @viewid={0}]/@name", usedViewValue));
                            if (node1 != null && node2 != null)
                                Util.AddDependency(xml, Syrenor.Visible.Platform.RaimaRdmServer, ServerName, DatabaseName, node2.Value, "V",
                                    Syrenor.Visible.Platform.RaimaRdmServer, ServerName, DatabaseName, node1.Value, "V");
                        }
                        if (viewUsesValue > Int32.MinValue && usedTableValue > Int32.MinValue)
                        {
                            node3 = xml.SelectSingleNode(String.Format("/database/table[@xtype='V' and @viewid={0}]/@name", viewUsesValue));
                            node4 = xml.SelectSingleNode(String.Format("/database/table[@xtype='U' and @tableid={0}]/@name", usedTableValue));
                            if (node3 != null && node4 != null)
                                Util.AddDependency(xml, Syrenor.Visible.Platform.RaimaRdmServer, ServerName, DatabaseName, node4.Value, "U",
                                    Syrenor.Visible.Platform.RaimaRdmServer, ServerName, DatabaseName, node3.Value, "V");
                        }
                    }
                }
                finally
                {
                    if (reader != null)
                        reader.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads procedures and then functions with the same command and adds both as
        /// &lt;procedure&gt; elements. Only procedures get an id attribute (from procid), which
        /// FetchProcCode needs to attach source text.
        /// </summary>
        private void FetchProcedures(OdbcConnection connection, XmlDocument xml)
        {
            using (OdbcCommand command = connection.CreateCommand())
            {
                // procedures
                command.CommandText = currentQuery = "select * from syscat.sysproc";
                IDataReader reader = command.ExecuteReader();
                try
                {
                    XmlElement element;
                    while (reader.Read())
                    {
                        element = xml.CreateElement("procedure");
                        element.SetAttribute("xtype", "P");
                        Util.GetCell(element, "name", reader, "name");
                        Util.GetCell(element, "id", reader, "procid");
                        Util.GetCell(element, "args", reader, "inpargs");
                        Util.GetCell(element, "module", reader, "module");
                        Util.GetCell(element, "devicename", reader, "devicename");
                        xml.DocumentElement.AppendChild(element);

                        // extended properties
                        if (!reader.IsDBNull(reader.GetOrdinal("comment")))
                            Util.AddExtendedProperty(xml, reader.GetString(reader.GetOrdinal("comment")), reader.GetString(reader.GetOrdinal("name")), "P", null);
                    }
                }
                finally
                {
                    if (reader != null)
                        reader.Dispose();
                }
                // functions
                command.CommandText = currentQuery = "select * from syscat.sysfunc";
                IDataReader reader2 = command.ExecuteReader();
                try
                {
                    XmlElement element;
                    string type;
                    while (reader2.Read())
                    {
                        element = xml.CreateElement("procedure");
                        // The function kind is read by position, so this depends on the first
                        // column of syscat.sysfunc being the kind flag. "s" gives xtype FN and
                        // every other value gives AF.
                        type = reader2.GetString(0);
                        element.SetAttribute("xtype", type == "s" ? "FN" : "AF");
                        Util.GetCell(element, "name", reader2, "name");
                        Util.GetCell(element, "module", reader2, "module");
                        Util.GetCell(element, "devicename", reader2, "devicename");
                        xml.DocumentElement.AppendChild(element);

                        // extended properties
                        if (!reader2.IsDBNull(reader2.GetOrdinal("comment")))
                            Util.AddExtendedProperty(xml, reader2.GetString(reader2.GetOrdinal("comment")), reader2.GetString(reader2.GetOrdinal("name")), "P", null);
                    }
                }
                finally
                {
                    if (reader2 != null)
                        reader2.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs "select * from" each table or view node name and keeps at most sampleRowsTable rows
        /// as &lt;rows&gt;/&lt;row&gt;/&lt;col value&gt;. An error for one object is reported
        /// through OnProgress and the loop moves on to the next.
        /// </summary>
        private void FetchSampleRows(OdbcConnection connection, XmlDocument xml)
        {
            string tableName = String.Empty;
            XmlNodeList nodes = xml.SelectNodes("/database/table");
            using (OdbcCommand command = connection.CreateCommand())
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    tableName = nodes[i].Attributes["name"].Value;
                    try
                    {
                        command.CommandText = currentQuery = "select * from " + tableName;
                        IDataReader reader = command.ExecuteReader();
                        try
                        {
                            XmlElement xmlElement = xml.CreateElement("rows");
                            int sampleRows = 0;
                            while (reader.Read())
                            {
                                // The count is checked after Read, so with a limit of 3, rows 1 to
                                // 3 are built and the fourth Read triggers the break.
                                if (sampleRows++ >= sampleRowsTable)
                                    break;
                                XmlElement row = xml.CreateElement("row");
                                int fieldCount = reader.FieldCount, j;
                                for (j = 0; j < fieldCount; j++)
                                {
                                    XmlElement col = xml.CreateElement("col");
                                    // A database null, or a null from GetValue, is written as the
                                    // text "NULL".
                                    string value = "NULL";
                                    object valueObj = reader.GetValue(j);
                                    if (valueObj != null && valueObj != DBNull.Value)
                                    {
                                        if (valueObj is byte[])
                                        {
                                            byte[] binary = valueObj as byte[];
                                            value = "0x";
                                            // Binary values are rendered as "0x" followed by two
                                            // hex digits per byte for at most half the cell limit.
                                            // With a limit of 50, 25 bytes give 52 characters,
                                            // which the cut below trims to 50.
                                            int len = binary.Length > maxCharsForSampleRowCell / 2 ? maxCharsForSampleRowCell / 2 : binary.Length;
                                            for (int k = 0; k < len; k++)
                                                value += binary[k].ToString("X2");
                                        }
                                        else
                                            value = valueObj.ToString();
                                    }
                                    // Every value, binary included, is cut to
                                    // maxCharsForSampleRowCell characters.
                                    if (value.Length > maxCharsForSampleRowCell)
                                        value = value.Substring(0, maxCharsForSampleRowCell);
                                    col.SetAttribute("value", Util.ReplaceInvalidChars(value));
                                    row.AppendChild(col);
                                }
                                xmlElement.AppendChild(row);
                            }
                            ((XmlElement)nodes[i]).AppendChild(xmlElement);
                        }
                        finally
                        {
                            if (reader != null)
                                reader.Dispose();
                        }
                    }
                    catch (Exception exe)
                    {
                        OnProgress(new ProgressEventArgs(String.Format("Unable to fetch sample rows for {0}, Error: {1}", tableName, exe.Message), 10));
                    }
                }
            }
        }

        /// <summary>
        /// Adds primary keys, foreign keys and joins to user tables, in that order. The join step
        /// finds its table through the join_addr copied onto foreign key constraints earlier in
        /// this method, so the foreign key query must run first.
        /// </summary>
        private void FetchKeys(OdbcConnection connection, XmlDocument xml)
        {
            using (OdbcCommand command = connection.CreateCommand())
            {
                XmlNodeList nodes = xml.SelectNodes("/database/table[@xtype='U']");
                // primary keys use this
                for (int i = 0; i < nodes.Count; i++)
                {
                    string tableName = nodes[i].Attributes["name"].Value;
                    command.CommandText = String.Format("select * from {0}", tableName);
                    // CommandBehavior.KeyInfo makes the reader's schema table report which columns
                    // are key columns. Only the schema is read from this reader, never its rows.
                    using (OdbcDataReader reader = command.ExecuteReader(CommandBehavior.KeyInfo))
                    {
                        DataTable schemaTable = reader.GetSchemaTable();
                        int isKeyOrdinal = schemaTable.Columns["IsKey"].Ordinal;
                        int columnNameOrdinal = schemaTable.Columns["ColumnName"].Ordinal;
                        foreach (DataRow schemaRow in schemaTable.Rows)
                        {
                            // Each key column becomes its own constraint. A two-column key gives
                            // two constraints, both named "PK" with the same parent.
                            if (Convert.ToBoolean(schemaRow[isKeyOrdinal]))
                            {
                                string columnName = Convert.ToString(schemaRow[columnNameOrdinal]);

                                XmlElement newKey = xml.CreateElement("constraint");
                                newKey.SetAttribute("parent", tableName);
                                newKey.SetAttribute("colName", columnName);
                                newKey.SetAttribute("isPrimaryKey", "1");
                                newKey.SetAttribute("type", "PRIMARY KEY");
                                newKey.SetAttribute("description", "primary key");
                                newKey.SetAttribute("name", "PK");
                                ((XmlElement)nodes[i]).AppendChild(newKey);
                            }
                        }
                    }
                }

                // foreign keys use this
                command.CommandText = currentQuery = String.Format(@"
select 
sc2.name as fkcolumn, st2.name as fktable, db2.name as fkdatabase, 
sc1.name as pkcolumn, st1.name as pktable, db1.name as pkdatabase, fk.name as fkeyname, fk.join_addr as join_addr
from sysforkey fk
join syskey k on k.key_addr=fk.key_addr
join systable st1 on st1.tableid=k.tableid
join systable st2 on st2.tableid=fk.tableid
join syscolumn sc1 on sc1.col_addr=k.cols
join syscolumn sc2 on sc2.col_addr=fk.cols
join sysdb db1 on db1.dbid=st1.dbid
join sysdb db2 on db2.dbid=st2.dbid
where st2.dbid={0}", databaseId);
                IDataReader fkReader = command.ExecuteReader();
                try
                {
                    while (fkReader.Read())
                    {
                        string sourceColumn = fkReader.GetString(0);
                        string sourceTable = fkReader.GetString(1);
                        string sourceDb = fkReader.GetString(2);
                        string parentColumn = fkReader.GetString(3);
                        string parentTable = fkReader.GetString(4);
                        string parentDb = fkReader.GetString(5);
                        string name = fkReader.GetString(6);
                        // The source table is found by name among user tables only, so rows whose
                        // table is not in the document are skipped.
                        XmlNode node = xml.SelectSingleNode(String.Format("/database/table[@xtype='U' and @name='{0}']", sourceTable));
                        if (node != null)
                        {
                            XmlElement newKey = xml.CreateElement("constraint");
                            newKey.SetAttribute("parent", sourceTable);
                            newKey.SetAttribute("name", name);
                            newKey.SetAttribute("colName", sourceColumn);
                            newKey.SetAttribute("database", sourceDb);
                            newKey.SetAttribute("type", "FOREIGN KEY");
                            newKey.SetAttribute("isForeignKey", "1");
                            newKey.SetAttribute("description", String.Format("foreign key from {0} to {1}", sourceTable, parentTable));
                            newKey.SetAttribute("refTable", parentTable);
                            newKey.SetAttribute("refColumn", parentColumn);
                            newKey.SetAttribute("refDatabase", parentDb);
                            // join_addr is stored on the constraint so that the sysjoin loop below
                            // can find this constraint again.
                            Util.GetCell(newKey, "join_addr", fkReader, "join_addr");
                            node.AppendChild(newKey);
                        }
                    }
                }
                finally
                {
                    if (fkReader != null)
                        fkReader.Dispose();
                }
                command.CommandText = currentQuery = String.Format(@"select join_addr, name, ordering from 
                                                               syscat.sysjoin where dbid={0};", databaseId);
                IDataReader joinReader = command.ExecuteReader();
                try
                {
                    while (joinReader.Read())
                    {
                        // Several constraints can share one join_addr, one per column. Only the
                        // first match decides which table receives the join.
                        int join_addr = joinReader.GetInt32(0);
                        // find the table using this join_addr
                        XmlNodeList tableNodes = xml.SelectNodes(String.Format(
                            "/database/table[@xtype='U']/constraint[@join_addr={0}]", join_addr));
                        if (tableNodes.Count > 0)
                        {
                            // add this join to it
                            string joinName = String.Format(twoPartName, tableNodes[0].ParentNode.Attributes["name"].Value, joinReader.GetString(joinReader.GetOrdinal("name")));
                            XmlElement join = xml.CreateElement("join");
                            join.SetAttribute("xtype", "JOIN");
                            Util.GetCell(join, "shortname", joinReader, "name");
                            join.SetAttribute("name", joinName);
                            Util.GetCell(join, "ordering", joinReader, "ordering");
                            Util.GetCell(join, "join_addr", joinReader, "join_addr");

                            join.SetAttribute("members", tableNodes[0].ParentNode.Attributes["name"].Value);
                            // owner is the table the foreign key refers to and members is the
                            // table that holds it. Both receive a dependency on the join below.
                            join.SetAttribute("owner", tableNodes[0].Attributes["refTable"].Value);
                            tableNodes[0].ParentNode.AppendChild(join);
                            Util.AddDependency(xml, Syrenor.Visible.Platform.RaimaRdmServer, ServerName, DatabaseName, tableNodes[0].ParentNode.Attributes["name"].Value, "U",
                                Syrenor.Visible.Platform.RaimaRdmServer, ServerName, DatabaseName, joinName, "JOIN");
                            Util.AddDependency(xml, Syrenor.Visible.Platform.RaimaRdmServer, ServerName, DatabaseName, tableNodes[0].Attributes["refTable"].Value, "U",
                                Syrenor.Visible.Platform.RaimaRdmServer, ServerName, DatabaseName, joinName, "JOIN");
                        }
                    }
                }
                finally
                {
                    if (joinReader != null)
                        joinReader.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds index nodes from syscat.sysindex and then fills in their key columns from
        /// syscat.sysindexcol. Column names come from the col_addr values written by FetchColumns,
        /// so that step must have run first.
        /// </summary>
        private void FetchIndexes(OdbcConnection connection, XmlDocument xml)
        {
            using (OdbcCommand command = connection.CreateCommand())
            {
                // indexes first
                command.CommandText = currentQuery = String.Format("select * from syscat.sysindex where dbid={0}", databaseId);
                IDataReader reader = command.ExecuteReader();
                try
                {
                    int fieldCount = reader.FieldCount;
                    int tableIDOrdinal = reader.GetOrdinal("tableid");
                    while (reader.Read())
                    {
                        // get the corresponding table
                        int tableID = reader.GetInt32(tableIDOrdinal);
                        // The lookup is by tableid alone, which only user table nodes carry, so
                        // indexes attach only to tables.
                        XmlNode tableNode = xml.SelectSingleNode(String.Format("/database/table[@tableid={0}]", tableID));
                        if (tableNode != null)
                        {
                            string tableName = tableNode.Attributes["name"].Value;
                            string shortName = reader.GetString(reader.GetOrdinal("name"));
                            string indexName = String.Format(twoPartName, tableName, shortName);
                            XmlElement index = xml.CreateElement("index");
                            index.SetAttribute("xtype", "INDEX");
                            index.SetAttribute("name", indexName);
                            index.SetAttribute("shortname", shortName);
                            Util.GetCell(index, "indexno", reader, "indexno");
                            string type =reader.IsDBNull(reader.GetOrdinal("type"))? null : reader.GetString(reader.GetOrdinal("type"));
                            // Type "u" gives "unique index", "n" gives "non-unique index", and any
                            // other value, null included, gives "optional index". The "unique
                            // index" text is tested again below to decide whether UNIQUE
                            // constraints are added.
                            index.SetAttribute("description", (type=="u"? "unique" : (type=="n"? "non-unique": "optional")) + " index");
                            // keys starts empty so that the column loop below can tell whether a
                            // separator is needed.
                            index.SetAttribute("keys", "");
                            tableNode.AppendChild(index);
                            Util.AddDependency(xml, Syrenor.Visible.Platform.RaimaRdmServer, ServerName, DatabaseName, tableName, "U",
                                Syrenor.Visible.Platform.RaimaRdmServer, ServerName, DatabaseName, indexName, "INDEX");
                        }
                    }
                }
                finally
                {
                    if (reader != null)
                        reader.Dispose();
                }
                // index columns
                command.CommandText = currentQuery = String.Format("select * from syscat.sysindexcol where dbid={0}", databaseId);
                IDataReader reader2 = command.ExecuteReader();
                try
                {
                    int fieldCount = reader2.FieldCount;
                    int nameOrdinal = reader2.GetOrdinal("name");
                    while (reader2.Read())
                    {
                        XmlElement column = xml.CreateElement("column");
                        string indexName = reader2.GetString(nameOrdinal);
                        Util.GetCell(column, "ordinal", reader2, "seqno");
                        // The descending attribute receives the text of the test type == 1, that
                        // is "True" or "False".
                        bool isAscending = Convert.ToInt32(reader2.GetValue(reader2.GetOrdinal("type"))) == 1;
                        column.SetAttribute("descending", isAscending.ToString());
                        // get col_addr corresponding from syscolumn
                        int sortColAddr = Convert.ToInt32(reader2.GetValue(reader2.GetOrdinal("sortcol")));
                        // col_addr is matched as a string across all tables, so the first column
                        // in the document with that address supplies the name.
                        XmlNode colNameNode = xml.SelectSingleNode(String.Format("/database/table/column[@col_addr='{0}']/@name", sortColAddr));
                        if (colNameNode != null)
                        {
                            column.SetAttribute("name", colNameNode.Value);
                            // The index is found by short name alone across all tables, so when
                            // several tables use the same short name, every column goes to the
                            // first such index.
                            XmlNode index = xml.SelectSingleNode(String.Format("/database/table/index[@shortname='{0}']", indexName));
                            if (index != null)
                            {
                                // Columns are added in result order: the first gives "a", the next
                                // "a, b".
                                index.Attributes["keys"].Value = String.IsNullOrEmpty(index.Attributes["keys"].Value)? colNameNode.Value :
                                    index.Attributes["keys"].Value  + ", " + colNameNode.Value;
                                index.AppendChild(column);
                            }
                            // if unique, also append to constraint
                            if (index != null && index.Attributes["description"].Value == "unique index")
                            {
                                XmlElement uc = xml.CreateElement("constraint");
                                uc.SetAttribute("parent", index.ParentNode.Attributes["name"].Value);
                                uc.SetAttribute("colName", colNameNode.Value);
                                uc.SetAttribute("isUnique", "1");
                                uc.SetAttribute("type", "UNIQUE");
                                uc.SetAttribute("description", "unique constraint");
                                Util.GetCell(uc, "name", reader2, "name");
                                index.ParentNode.AppendChild(uc);
                            }
                        }
                    }
                }
                finally
                {
                    if (reader2 != null)
                        reader2.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads every column of the current database and attaches it to its table or view node,
        /// with size, nullability, default value, type name and comment.
        /// </summary>
        private void FetchColumns(OdbcConnection connection, XmlDocument xml)
        {
            using (OdbcCommand command = connection.CreateCommand())
            {
                currentQuery = String.Format("select * from syscat.syscolumn where dbid={0}", databaseId);
                command.CommandText = currentQuery;
                using (IDataReader reader = command.ExecuteReader())
                {
                    int fieldCount = reader.FieldCount;
                    int tableIDOrdinal = reader.GetOrdinal("tableid");
                    int colCommentsOrdinal = reader.GetOrdinal("comment");
                    int lengthOrdinal = reader.GetOrdinal("size");

                    while (reader.Read())
                    {
                        int tableID = reader.GetInt32(tableIDOrdinal);
                        string objectType = reader.GetString(reader.GetOrdinal("table_type"));
                        // table_type "b" means the id is looked up as a user tableid, and any
                        // other value as a viewid. Columns whose owner is not in the document are
                        // skipped.
                        XmlNode node = objectType == "b" ? xml.SelectSingleNode(String.Format("/database/table[@xtype='U' and @tableid={0}]", tableID)) :
                            xml.SelectSingleNode(String.Format("/database/table[@xtype='V' and @viewid={0}]", tableID));
                        if (node != null)
                        {
                            XmlElement element = xml.CreateElement("column");
                            Util.GetCell(element, "name", reader, "name");
                            Util.GetCell(element, "precision", reader, "prec");
                            Util.GetCell(element, "scale", reader, "scale");
                            Util.GetCell(element, "ordinal", reader, "colno");
                            Util.GetCell(element, "col_addr", reader, "col_addr");
                            Util.GetCell(element, "defaultValue", reader, "deflt_val");
                            // A null or non-positive size leaves out the length attribute.
                            int length = reader.IsDBNull(lengthOrdinal) ? 0 : Convert.ToInt32(reader.GetValue(lengthOrdinal));
                            if (length > 0)
                                element.SetAttribute("length", length.ToString());
                            string extendedProp = reader.IsDBNull(colCommentsOrdinal) ? null : reader.GetString(colCommentsOrdinal);
                            if (!String.IsNullOrEmpty(extendedProp))
                                Util.AddExtendedProperty(xml, extendedProp, reader.GetString(reader.GetOrdinal("name")), "COLUMN", node.Attributes["name"].Value);
                            int col_type = reader.GetInt16(reader.GetOrdinal("col_type"));
                            // col_type values 1, 2 and 3 give allowNull "no" and every other value
                            // gives "yes".
                            element.SetAttribute("allowNull", col_type == 1 || col_type == 2 || col_type == 3 ? "no" : "yes");
                            int data_type = reader.GetInt16(reader.GetOrdinal("data_type"));
                            // The type name comes from the <type> nodes built by FetchTypes. An
                            // unknown code leaves the column without a type attribute.
                            XmlNode type = xml.SelectSingleNode(String.Format("/database/type[@data_type={0}]/@type_name", data_type));
                            if (type != null)
                                element.SetAttribute("type", type.Value);
                            node.AppendChild(element);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a &lt;table xtype="V"&gt; node for each view in the current database, in name
        /// order. When comments are parsed or DDL is requested, it also rebuilds each view's text
        /// from syscat.systext, joined through view_addr.
        /// </summary>
        private void FetchViews(OdbcConnection connection, XmlDocument xml)
        {
            using (OdbcCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery = String.Format("select * from syscat.sysview where dbid={0} order by name", databaseId);
                IDataReader reader = command.ExecuteReader();
                try
                {
                    int fieldCount = reader.FieldCount;
                    int tableCommentsOrdinal = reader.GetOrdinal("comment");
                    while (reader.Read())
                    {
                        XmlElement element = xml.CreateElement("table");
                        element.SetAttribute("xtype", "V");
                        Util.GetCell(element, "name", reader, "name");
                        Util.GetCell(element, "viewid", reader, "viewid");
                        string extendedProp = reader.IsDBNull(tableCommentsOrdinal) ? null : reader.GetString(tableCommentsOrdinal);
                        if (!String.IsNullOrEmpty(extendedProp))
                            Util.AddExtendedProperty(xml, extendedProp, reader.GetString(reader.GetOrdinal("name")), "VIEW", null);
                        xml.DocumentElement.AppendChild(element);
                    }
                }
                finally
                {
                    if (reader != null)
                        reader.Dispose();
                }
                // View text is grouped the same way as procedure text: consecutive rows with the
                // same viewid are joined by newlines, and a change of id flushes the finished
                // block.
                if (parseXmlComments || Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.DDL))
                {
                    command.CommandText = currentQuery = String.Format(@"select v.viewid, t.txtln from syscat.systext t join syscat.sysview v on t.view_addr=v.view_addr where v.dbid={0}", databaseId);
                    using (IDataReader viewReader = command.ExecuteReader())
                    {
                        try
                        {
                            int viewID = Int32.MinValue;
                            int thisViewID = Int32.MinValue;
                            string code = String.Empty;
                            XmlNode viewNode = null;
                            while (viewReader.Read())
                            {
                                viewID = viewReader.GetInt32(0);
                                // The first row sets the current id, so the first block is not
                                // flushed before it has any text.
                                if (thisViewID == Int32.MinValue)
                                    thisViewID = viewID;
                                // new ddl part
                                if (viewID != thisViewID && !String.IsNullOrEmpty(code))
                                {
                                    viewNode = xml.SelectSingleNode(String.Format("/database/table[@xtype='V' and @viewid={0}]", thisViewID));
                                    if (viewNode != null)
                                    {
                                        XmlElement xmlElement = xml.CreateElement("code");
                                        xmlElement.InnerText = code;
                                        viewNode.AppendChild(xmlElement);
                                    }
                                    thisViewID = viewID;
                                    code = String.Empty;
                                }
                                code += String.IsNullOrEmpty(code)? viewReader.GetString(1) : Environment.NewLine + viewReader.GetString(1);
                            }
                            // last one
                            viewNode = xml.SelectSingleNode(String.Format("/database/table[@xtype='V' and @viewid={0}]", viewID));
                            if (viewNode != null)
                            {
                                XmlElement xmlElement = xml.CreateElement("code");
                                xmlElement.InnerText = code;
                                viewNode.AppendChild(xmlElement);
                            }
                        }
                        finally
                        {
                            if (viewReader != null)
                                viewReader.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a &lt;table xtype="U"&gt; node for each table in the current database, in name
        /// order, then copies the row and page counts from the statistics views onto those nodes.
        /// </summary>
        private void FetchTables(OdbcConnection connection, XmlDocument xml)
        {
            using (OdbcCommand command = connection.CreateCommand())
            {
                command.CommandText = currentQuery = String.Format("select * from syscat.systable where dbid={0} order by name", databaseId);
                IDataReader reader = command.ExecuteReader();
                try
                {
                    int fieldCount = reader.FieldCount;
                    int tableCommentsOrdinal = reader.GetOrdinal("comment");
                    while (reader.Read())
                    {
                        XmlElement element = xml.CreateElement("table");
                        element.SetAttribute("xtype", "U");
                        Util.GetCell(element, "name", reader, "name");
                        Util.GetCell(element, "tableid", reader, "tableid");
                        string extendedProp =  reader.IsDBNull(tableCommentsOrdinal) ? null :  reader.GetString(tableCommentsOrdinal); ;
                        if (!String.IsNullOrEmpty(extendedProp))
                            Util.AddExtendedProperty(xml, extendedProp, reader.GetString(reader.GetOrdinal("name")), "TABLE", null);
                        xml.DocumentElement.AppendChild(element);
                    }
                }
                finally
                {
                    if (reader != null)
                        reader.Dispose();
                }

                // The statistics query has no dbid filter. Rows for tables of other databases find
                // no node and are ignored.
                command.CommandText = currentQuery = "select * from syscat.systabstat;";
                IDataReader reader2 = command.ExecuteReader();
                try
                {
                    while (reader2.Read())
                    {
                        int id = reader2.GetInt32(reader2.GetOrdinal("tableid"));
                        long norows = reader2.GetInt64(reader2.GetOrdinal("norows"));
                        long nopages = reader2.GetInt64(reader2.GetOrdinal("nopages"));
                        XmlElement element = xml.SelectSingleNode(String.Format("/database/table[@tableid={0}]", id)) as XmlElement;
                        if (element != null)
                        {
                            element.SetAttribute("rowcount", norows.ToString());
                            // datasizeKB receives the nopages value as read, without any
                            // conversion.
                            element.SetAttribute("datasizeKB", nopages.ToString());
                        }
                    }
                }
                finally
                {
                    if (reader2 != null)
                        reader2.Dispose();
                }
                // index sizes
                command.CommandText = currentQuery = "select tableid, sum(nopages) as nopages from syscat.sysndxstat group by tableid;";
                IDataReader reader3 = command.ExecuteReader();
                try
                {
                    while (reader3.Read())
                    {
                        int id = reader3.GetInt32(reader3.GetOrdinal("tableid"));
                        long nopages = reader3.GetInt64(reader3.GetOrdinal("nopages"));
                        XmlElement element = xml.SelectSingleNode(String.Format("/database/table[@tableid={0}]", id)) as XmlElement;
                        if (element != null)
                        {
                            element.SetAttribute("indexsizeKB", nopages.ToString());
                        }
                    }
                }
                finally
                {
                    if (reader3 != null)
                        reader3.Dispose();
                }
            }
        }

        /// <summary>
        /// Records the server name, time and version on the root, resolves DatabaseName and
        /// databaseId for the later queries, and adds server and database property elements when
        /// those details are requested.
        /// </summary>
        private void FetchProperties(OdbcConnection connection, XmlDocument xml)
        {
            ServerName = connection.DataSource;
            xml.DocumentElement.SetAttribute("server", ServerName);
            xml.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());
            string serverVersion = connection.ServerVersion;
            // The version must contain at least two dots: "8.1.2" gives major 8 and minor 1, while
            // "8.1" leaves secondDotIndex at -1 and the Substring call throws.
            int firstDotIndex = serverVersion.IndexOf('.');
            int secondDotIndex = serverVersion.IndexOf('.', firstDotIndex + 1);
            string majorVersionString = serverVersion.Substring(0, firstDotIndex);
            string minorVersionString = serverVersion.Substring(firstDotIndex + 1, secondDotIndex - firstDotIndex - 1);
            majorVersion = Convert.ToInt32(majorVersionString);
            minorVersion = Convert.ToInt32(minorVersionString);
            // This exception is raised before any catalog query runs, and GetXml wraps it with the
            // query text.
            if (majorVersion < 8)
                throw new NotSupportedException("SqlSpec supports Raima RDM Server 8.0 and above only.");
            xml.DocumentElement.SetAttribute("version", serverVersion);
            OdbcCommand command = connection.CreateCommand();
            try
            {
                command.CommandText = currentQuery = "select database()";
                using (IDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                        DatabaseName = reader.GetString(0);
                    // sometimes database comes out as "master,wwiext"
                    if (DatabaseName.Contains(","))
                    {
                        string[] names = DatabaseName.Split(',');
                        for(int i=0; i<names.Length; i++)
                            if (connection.ConnectionString.Contains(names[i]))
                            {
                                DatabaseName = names[i];
                                break;
                            }
                    }
                }

                // Apostrophes are doubled to keep the SQL literal intact. If no sysdb row matches,
                // databaseId keeps its previous value, which is 0 for a new instance.
                command.CommandText = currentQuery = String.Format("select dbid from syscat.sysdb where name='{0}'", DatabaseName.Replace("'", "''"));
                using (IDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                        databaseId = reader.GetInt32(0);
                }

                // parameters
                if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.ServerProperty))
                {
                    // Only the first sysparms row is read, and each of its columns becomes a
                    // serverProperty with its name and value as text.
                    command.CommandText = currentQuery = "select * from syscat.sysparms";
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            int fields = reader.FieldCount;
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                XmlElement element = xml.CreateElement("serverProperty");
                                element.SetAttribute("name", reader.GetName(i));
                                element.SetAttribute("runValue", reader.GetValue(i).ToString());
                                xml.DocumentElement.AppendChild(element);
                            }
                        }
                    }
                }

                // properties
                if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.DatabaseProperty))
                {
                    // Each column of the database's sysdb row becomes a databaseProperty, and
                    // owner_name is also copied to the root's owner attribute.
                    command.CommandText = currentQuery = String.Format("select * from syscat.sysdb where dbid={0}", databaseId);
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            int fields = reader.FieldCount;
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                XmlElement element = xml.CreateElement("databaseProperty");
                                string element_name = reader.GetName(i);
                                if (element_name == "owner_name")
                                    xml.DocumentElement.SetAttribute("owner", reader.GetValue(i).ToString());
                                element.SetAttribute("name", element_name);
                                element.SetAttribute("value", reader.GetValue(i).ToString());
                                xml.DocumentElement.AppendChild(element);
                            }
                        }
                    }
                }

            }
            finally
            {
                // The command is disposed here because it is created outside a using block.
                command.Dispose();
            }
            // The name is written after any comma list has been resolved above.
            xml.DocumentElement.SetAttribute("name", DatabaseName);
        }

        #region static methods

        /// <summary>
        /// Splits connectionStrings on delim, opens each connection in turn, and collects table
        /// (U), view (V) and procedure (P) names with that connection's data source and database
        /// name. A null or empty input gives an empty list, and any connection or query error is
        /// not caught here.
        /// </summary>
        internal static List<DatabaseObject> GetAllObjects(string connectionStrings, char delim)
        {
            List<DatabaseObject> objects = new List<DatabaseObject>();
            if (!String.IsNullOrEmpty(connectionStrings))
            {
                string[] connectStrings = connectionStrings.Split(delim);
                foreach (string connectString in connectStrings)
                {
                    using (OdbcConnection connection = new OdbcConnection(connectString))
                    using (OdbcCommand command = connection.CreateCommand())
                    {
                        connection.Open();
                        string dbName = String.Empty;
                        // dbID stays 0 when no sysdb row matches the name, and the table and view
                        // queries then filter on dbid 0.
                        int dbID = 0;
                        // The database name is used as returned, with no resolution of comma lists
                        // as in FetchProperties.
                        command.CommandText = "select database()";
                        using (IDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                                dbName = reader.GetString(0);
                        }
                        command.CommandText = String.Format("select dbid from syscat.sysdb where name='{0}'", dbName.Replace("'", "''"));
                        using (IDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                                dbID = reader.GetInt32(0);
                        }
                        // tables
                        command.CommandText = String.Format("select name from syscat.systable where dbid={0}", dbID);
                        using (IDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                                objects.Add(new DatabaseObject(Syrenor.Visible.Platform.RaimaRdmServer, connection.DataSource, dbName, "U", reader.GetString(0)));
                        }
                        // views
                        command.CommandText = String.Format("select name from syscat.sysview where dbid={0}", dbID);
                        using (IDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                                objects.Add(new DatabaseObject(Syrenor.Visible.Platform.RaimaRdmServer, connection.DataSource, dbName, "V", reader.GetString(0)));
                        }
                        // procedures
                        command.CommandText = String.Format("select name from syscat.sysproc", dbID);
                        using (IDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                                objects.Add(new DatabaseObject(Syrenor.Visible.Platform.RaimaRdmServer, connection.DataSource, dbName, "P", reader.GetString(0)));
                        }
                    }
                }
            }
            return objects;
        }
        #endregion

        /// <summary>
        /// Set by the constructor and read by GetXmlImpl and FetchCode to decide on and run the
        /// external DDL export.
        /// </summary>
        string ddlgenPath, ddlgenUser, ddlgenPass;
        /// <summary>
        /// Set in FetchProperties. databaseId feeds the dbid filters of the table, view, column,
        /// index and key queries that follow.
        /// </summary>
        int majorVersion, minorVersion, databaseId;
    }
}
