/*
 * Turns the XML model of documented database objects into a GraphViz .dot script, then runs
 * dot.exe to produce a PNG diagram plus a client-side image map. Render loads the model and walks
 * every object under /model/server/database. For each one it loads the per-database XML file
 * holding columns, keys and dependencies, and hands the gathered lists to GetDotScript.
 * GetDotScript appends node text and edge text to two lists shared across all objects. Render
 * writes those lists after the preamble so all nodes come before all edges, then the legend
 * (except in icons-only style) and the closing brace. The diagram style picks both the templates
 * and the output file suffix.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Xml;
using Syrenor.SqlSpec;
using Syrenor.Visible;

#endregion


namespace Syrenor.SqlSpec
{
	/// <summary>
	/// Draws diagrams of the documented objects using GraphViz.
	/// </summary>
	class ConnectedGraphViz
	{
		/// <summary>
		/// HTML-like table label for the detailed and compact styles: {0} is the object name, also
		/// used as the PORT of the header cell that dependency edges attach to, {1} the link
		/// target, {2} the header colour and {3} the concatenated coldef rows; quotes are doubled
		/// because this is a verbatim string.
		/// </summary>
		const string nodedef = @"
  ""{0}"" [
    URL=""{1}""
    tooltip=""{0}""
    label=<
    <TABLE BORDER=""0"" CELLBORDER=""1"" CELLSPACING=""0"" BGCOLOR=""#ffffff"">
      <TR><TD PORT=""{0}"" BGCOLOR=""{2}"" ALIGN=""CENTER"">{0}</TD></TR>{3}
    </TABLE>>
  ];";

        /// <summary>
        /// Shaped node for the icons-only style: {0} name, {1} link, {2} friendly type name shown
        /// in the tooltip, {3} GraphViz shape, {4} fill colour; style=filled is what makes GraphViz
        /// paint the fillcolor.
        /// </summary>
        const string simplenodedef = @"
  ""{0}"" [
    URL=""{1}""
    tooltip=""{2}: {0}""
    label=""{0}""
    shape=""{3}""
    fillcolor=""{4}""
    style=""filled""
  ];";

		/// <summary>
		/// One column row: {0} is both the shown column name and the cell PORT, so foreign-key
		/// edges can attach to that exact column; {1} is the column type and {2} the background,
		/// grey for primary-key columns.
		/// </summary>
		const string coldef = @"
      <TR><TD PORT=""{0}"" BGCOLOR=""{2}"" ALIGN=""LEFT"">{0} {1}</TD></TR>";

		/// <summary>
		/// Graph opening for the table-style diagrams; {0} database name and {1} style suffix form
		/// the graph name, and the doubled '{{' escapes string.Format so a single '{' opens the
		/// body that Render closes with '}' at the end.
		/// </summary>
		const string digraphPreamble = @"
digraph ""{0}{1}"" {{
  graph [
    rankdir=""RL""
    bgcolor=""#FFFFFF""
    nodesep=""0.15""
    ranksep=""0.50""
    splines=""polyline"" 
  ];
  node [
    fontname=""Courier New""
    fontsize=""10""
    shape=""plaintext""
  ];
  edge [
    arrowsize=""0.9""
  ];";

        /// <summary>
        /// Graph opening for icons-only diagrams; it sets no default shape because every simple
        /// node carries its own shape attribute.
        /// </summary>
        const string simplePreamble = @"
digraph ""{0}{1}"" {{
  node [
    fontname=""Courier New""
    fontsize=""10""
  ];
  edge [
    arrowsize=""0.9""
  ];";

        /// <summary>
        /// Event for subscribers to get updates on progress of the overall operation.
        /// </summary>
        public event ProgressEventHandler Progress;

        // raise the progress event
        void OnProgress(string message)
        {
            // The event field is null when nobody has subscribed, and invoking it then would
            // throw.
            if (Progress != null)
            {
                Progress(this, new ProgressEventArgs(message, false));
            }
        }

        // directory to save output
        readonly string outputDirectory;

        // path to graphviz dot.exe
        readonly string graphVizBinPath;

        /// <summary>
        /// C'tor
        /// </summary>
        /// <param name="outputDirectory">Path to directory to place files.</param>
        public ConnectedGraphViz(string outputDirectory, string graphVizBinPath)
        {
            this.outputDirectory = outputDirectory;
            this.graphVizBinPath = graphVizBinPath;
        }

        /// <summary>
        /// render connected graphs using GraphViz
        /// </summary>
        public void Render(
            string modelXml,
            System.Xml.XmlDocument xmlConfig,
            DiagramStyle diagramStyle
        )
        {
            // load the xml model
            XmlDocument xml = new XmlDocument();
            // Holds the per-database XML file currently in use; it is reused across objects and
            // reloaded only when the computed path changes.
            XmlDocument tablexml = new XmlDocument();
            xml.LoadXml(modelXml);

            // determine if we are generating the simple icons-only diagram
            bool simple = diagramStyle == DiagramStyle.IconsOnly;

            // for output filename
            string typeOfOutput = string.Empty;
            // The suffix goes into the .dot, .png and .map file names and the graph name, so the
            // three styles don't overwrite one another; an unlisted style leaves it empty.
            switch (diagramStyle)
            {
                case DiagramStyle.IconsOnly:
                    typeOfOutput = "_iconsOnly";
                    break;

                case DiagramStyle.KeyColumnsOnly:
                    typeOfOutput = "_compact";
                    break;

                case DiagramStyle.AllColumns:
                    typeOfOutput = "_detailed";
                    break;
            }

            // Path of the file now loaded in tablexml; starting at null forces a load for the
            // first object.
            string tablexmlfilepath = null;

            // get database name
            string databaseName = xml.DocumentElement.GetAttribute("name");

            // set path to .dot file
            string dotFilePath = Path.Combine(
                outputDirectory,
                Path.Combine(
                    "models",
                    Util.FixUpFileName(databaseName, "_") + typeOfOutput + ".dot"
                )
            );

            // write the .dot file
            OnProgress(string.Format("Drawing diagram for '{0}' {1} using GraphViz", databaseName,
                diagramStyle == DiagramStyle.KeyColumnsOnly ? "(compact)" : diagramStyle == DiagramStyle.AllColumns ? "(detailed)" : "(icons only)"));
            OnProgress("Writing .dot file here: " + dotFilePath);
            // The models subdirectory must already exist, since StreamWriter does not create
            // missing directories and throws DirectoryNotFoundException instead.
            using (StreamWriter sw = new StreamWriter(dotFilePath))
            {
                // Fills the preamble's {0} and {1}, so for compact style the graph name is the
                // fixed-up database name followed by '_compact'.
                sw.Write(simple ? simplePreamble : digraphPreamble, Util.FixUpFileName(databaseName), typeOfOutput);

                // Nodes and edges are collected separately over all objects so that every node
                // definition is written before any edge.
                List<string> nodeDefinitions = new List<string>();
				List<string> nodeRelationships = new List<string>();

                // iterate over all 'object' from model
				foreach (XmlElement obj in xml.SelectNodes("/model/server/database/object"))
                {
                    // build path to xml file for this object
                    string parentName = Util.FixLocalServerName(obj.ParentNode.ParentNode.Attributes["name"].Value);
                    // Each object's parent is a database element and its grandparent a server
                    // element; the server's name and type attribute plus the database's name form
                    // the directory and file of the per-database XML.
                    string parentDoctype = obj.ParentNode.ParentNode.Attributes["type"].Value;
                    string type = obj.ParentNode.Attributes["name"].Value;

                    // load the looked-up document (cache locally while same)
					string xtype = obj.GetAttribute("xtype");
					string objName = obj.GetAttribute("name");
                    // Example: server type 'sql', server name 'srv' (after FixLocalServerName and
                    // ReplaceWacks) and database 'db' give docDir 'sql.srv.db' and file
                    // outputDirectory/sql.srv.db/db.xml.
                    string docDir = parentDoctype + "." + Util.ReplaceWacks(parentName) + "." + type;
                    string tablexmlfilepathnew = Path.Combine( outputDirectory, Path.Combine(docDir, type + ".xml"));

                    // Consecutive objects from the same database share one file, so it is loaded
                    // once per such run instead of once per object.
                    if (tablexmlfilepath != tablexmlfilepathnew)
                    {
                        tablexml.Load(tablexmlfilepathnew);
                        tablexmlfilepath = tablexmlfilepathnew;
                    }

                    // Per-object data for GetDotScript: columns as {name, type}, primary-key
                    // column names, foreign keys as {column, referenced table, referenced column},
                    // this table's columns that others reference, and names of related objects.
                    List<string[]> columns = new List<string[]>();
                    List<string> primaryKeys = new List<string>();
                    List<string[]> foreignKeys = new List<string[]>();
                    List<string> refColumns = new List<string>();
                    List<string> dependencies = new List<string>();

                    // extract only colname and type
                    if (xtype == "U" || xtype == "V")
                    {
                        // Only tables (U) and views (V) get column rows; the XPath matches any
                        // element with this xtype and name anywhere in the file, with both values
                        // passed through Util.FixStringForXpathAttribute first.
                        XmlNodeList table_cols =
                            tablexml.SelectNodes(
                                string.Format(
                                    @"//*[@xtype={0} and @name={1}]/column",
									Util.FixStringForXpathAttribute(xtype),
									Util.FixStringForXpathAttribute(objName)
								)
                            );

                        foreach (XmlElement table_col in table_cols)
                        {
                            string name = table_col.GetAttribute("name");
                            string type2 = table_col.GetAttribute("type");
                            columns.Add(new string[] { name, type2 });
                        }
                    }

					// Foreign keys, referenced columns and primary keys are gathered for tables
					// only.
					if (xtype == "U")
					{
						// get FK info
						XmlNodeList fk_constraints =
							tablexml.SelectNodes(
                                string.Format(
									@"//*[@xtype={0} and @name={1}]/constraint[@isForeignKey='1']",
									Util.FixStringForXpathAttribute(xtype),
									Util.FixStringForXpathAttribute(objName)
								)
							);

						foreach (XmlElement fk_col in fk_constraints)
						{
                            string refTable = fk_col.GetAttribute("refTable");

                            // only output the fk link if the ref'ed table is in our object model
                            // so that we don't get dangling links
                            if (xml.SelectSingleNode(string.Format("/model/server/database/object[@name={0}]",
                                Util.FixStringForXpathAttribute(refTable))) != null)
                            {
                                // Both the local and the referenced column are kept so the
                                // detailed edge can run port to port.
                                foreignKeys.Add(new string[] { fk_col.GetAttribute("colName"),
                                        refTable,
                                        fk_col.GetAttribute("refColumn") });
                            }
						}

                        // find which columns in this table are referenced by FK columns in other tables
                        fk_constraints =
                            tablexml.SelectNodes(
                                string.Format(
                                    @"//*[@xtype={0}]/constraint[@isForeignKey='1' and @refTable={1}]",
                                    Util.FixStringForXpathAttribute(xtype),
					                Util.FixStringForXpathAttribute(objName)
                                )
                            );

                        // Every table of the same xtype whose foreign key targets this object
                        // contributes its referenced column; repeats are harmless because the list
                        // is only searched.
                        foreach (XmlElement fk_col in fk_constraints)
                        {
                            refColumns.Add(fk_col.GetAttribute("refColumn"));
                        }

                        // set PK columns (need this info to set 'link to' column position for FK links)
                        fk_constraints = 
                            tablexml.SelectNodes(
                                string.Format(
                                    @"//*[@xtype={0} and @name={1}]/constraint[@isPrimaryKey=1]",
                                    Util.FixStringForXpathAttribute(xtype),
                                    Util.FixStringForXpathAttribute(objName)
                                )
                            );

                        // Each primary-key constraint contributes its colName; these columns are
                        // shaded grey and always kept in compact style.
                        foreach(XmlElement fk in fk_constraints)
                        {
                            primaryKeys.Add(fk.GetAttribute("colName"));
                        }
					}

					// handle triggers, for example
                    XmlNodeList dep_rows =
                        tablexml.SelectNodes(
                            string.Format(
                                @"//dependency[@dependentObjectType={0} and @dependentObjectName={1}]",
                                Util.FixStringForXpathAttribute(xtype),
                                Util.FixStringForXpathAttribute(objName)
                            )
                        );

					// Dependency rows are read for every object type, not only tables: each row
					// naming this object as the dependent contributes its objName.
					foreach (XmlElement dep_row in dep_rows)
					{
						string name = dep_row.GetAttribute("objName");
						// The named object becomes an edge only if it exists somewhere in the
						// model; the XPath is absolute, so it searches the whole model even though
						// it is called on obj.
						if (obj.SelectSingleNode(
							string.Format("/model/server/database/object[@name={0}]",
                            Util.FixStringForXpathAttribute(name))
                        ) != null)
						{
							dependencies.Add(name);
						}
					}

                    // Appends this object's node and edges to the shared lists.
                    GetDotScript(xmlConfig, xtype, objName, docDir, dependencies, columns, primaryKeys, foreignKeys, refColumns, diagramStyle, nodeDefinitions, nodeRelationships);
                }

                foreach (string s in nodeDefinitions)
                {
                    sw.WriteLine(s);
                }

                foreach (string s in nodeRelationships)
                {
                    sw.WriteLine(s);
                }

                // The legend is an HTML table node, so it is left out of the icons-only diagram.
                if (!simple)
                {
                    sw.WriteLine(GetLegend());
                }
                // Closes the '{' opened by the preamble.
                sw.Write("}");
            }

            // make images dir
			string imagesDir = System.IO.Path.Combine(this.outputDirectory, @"images");
            if (!Directory.Exists(imagesDir))
            {
	            Directory.CreateDirectory(imagesDir);
            }

            // init graphviz output
            string output = null;

            // draw chart and image map with graphviz
			using( Process graphViz = new Process() )
			{
				// dot.exe is expected directly inside graphVizBinPath.
				graphViz.StartInfo.FileName = Path.Combine(graphVizBinPath, "dot.exe");
				graphViz.StartInfo.UseShellExecute = false;
				graphViz.StartInfo.RedirectStandardOutput = true;
				graphViz.StartInfo.RedirectStandardError = true;
				// One run writes both outputs: -Tcmapx with its -o gives the image map and -Tpng
				// with its -o the picture, both named images/<database><suffix>; -Kdot picks the
				// dot layout and -v sends verbose progress to standard error.
				graphViz.StartInfo.Arguments = string.Format(
					"-v -Tcmapx -o\"{0}{1}.map\" -Tpng -o\"{0}{1}.png\" -Kdot \"{2}\"", 
					Path.Combine(imagesDir, Util.FixUpFileName(databaseName)),
					typeOfOutput,
					dotFilePath);
				graphViz.Start();

				// Only standard error is read, since each format writes to its own -o file;
				// reading it to the end before WaitForExit keeps the child from blocking on a full
				// error pipe.
				output = graphViz.StandardError.ReadToEnd();

				graphViz.WaitForExit();
			}

			// The verbose GraphViz log is passed on to subscribers without checking the exit code.
			OnProgress("GraphViz output:\r\n\r\n" + output);
        }

        /// <summary>
        /// Builds a legend node whose row colours come from Util.GetColorFromXtype for one xtype
        /// per object kind, matching the header colours of the nodes; the PK row reuses coldef's
        /// primary-key grey.
        /// </summary>
        private string GetLegend()
        {
            return string.Format(@"
  ""Legend"" [
    tooltip=""Legend""
    label=<
    <TABLE BORDER=""0"" CELLBORDER=""1"" CELLSPACING=""0"" BGCOLOR=""#ffffff"">
      <TR><TD BGCOLOR=""#ffffff"" ALIGN=""CENTER""><B>LEGEND</B></TD></TR>
      <TR><TD BGCOLOR=""{0}"" ALIGN=""CENTER"">Tables</TD></TR>
      <TR><TD BGCOLOR=""#dddddd"" ALIGN=""CENTER"">PK column</TD></TR>
      <TR><TD BGCOLOR=""{1}"" ALIGN=""CENTER"">Views</TD></TR>
      <TR><TD BGCOLOR=""{2}"" ALIGN=""CENTER"">Procedures</TD></TR>
      <TR><TD BGCOLOR=""{3}"" ALIGN=""CENTER"">Functions</TD></TR>
      <TR><TD BGCOLOR=""{4}"" ALIGN=""CENTER"">Triggers</TD></TR>
      <TR><TD BGCOLOR=""{5}"" ALIGN=""CENTER"">Types</TD></TR>
      <TR><TD BGCOLOR=""{6}"" ALIGN=""CENTER"">Packages</TD></TR>
      <TR><TD BGCOLOR=""{7}"" ALIGN=""CENTER"">Materialized Views</TD></TR>
      <TR><TD BGCOLOR=""{8}"" ALIGN=""CENTER"">Domains</TD></TR>
    </TABLE>>
  ];",
            Util.GetColorFromXtype("U"),
            Util.GetColorFromXtype("V"),
            Util.GetColorFromXtype("P"),
            Util.GetColorFromXtype("FN"),
            Util.GetColorFromXtype("TR"),
            Util.GetColorFromXtype("UDT"),
            Util.GetColorFromXtype("PACKAGE"),
            Util.GetColorFromXtype("MQT"),
            Util.GetColorFromXtype("DOMAIN")
            );
        }

        /// <summary>
        /// Turns one object's gathered data into one node definition and zero or more edges,
        /// appended to the shared lists; htmlDirectory is the object's docDir and is used to build
        /// a page link relative to the images directory.
        /// </summary>
        private void GetDotScript(
            XmlDocument xmlConfig,
            string xtype,
            string name,
            string htmlDirectory,
            List<string> dependencies,
            List<string[]> columns,
            List<string> primaryKeys,
            List<string[]> foreignKeys,
            List<string> refColumns,
            DiagramStyle diagramStyle,
            List<string> nodeDefinitions,
			List<string> nodeRelationships
        )
        {
            bool iconsOnly = diagramStyle == DiagramStyle.IconsOnly;
            string simpleColor = Util.GetColorFromXtype(xtype);

            // we need to style external objects based on the .config file
            string htmlDir = Util.GetFilePrefixFromXtype(xtype);
            // An empty file prefix marks an object type the code treats as external; such objects
            // get a different link and may take their colour from the config file.
            bool isExternalObject = htmlDir == string.Empty;
			// The image map lives in the images directory, so '../' climbs back to outputDirectory
			// before entering docDir.
			string bightmlDir = "../" + htmlDirectory + "/";

            // use same html file prefix as user-visible xml uses
            string htmlFilePrefix = htmlDir;
			// Example: docDir 'a.b.c', prefix 'x' and name 'Orders' give '../a.b.c/xOrders.htm'
			// when FixUpFileName leaves the name as it is.
			string linkPath = bightmlDir + htmlFilePrefix + Util.FixUpFileName(name) + ".htm";

            // external objects link to their own pages
            if (isExternalObject)
            {
                linkPath = "../ExternalObjects/" + xtype + "_" + Util.FixUpFileName(name) + ".htm";
            }

            // see if externalobject mentioned in config file has a color to override xtype
            if (isExternalObject)
            {
	            // Looks for a color attribute on the config's definition of this xtype; if none
	            // exists, the colour from Util stays.
	            XmlNode nd = xmlConfig.SelectSingleNode(
                    string.Format("/SqlSpec/definitions/object[@xtype={0}]/@color",
                    Util.FixStringForXpathAttribute(xtype))
                    );

	            if (nd != null)
	            {
		            simpleColor = nd.Value;
		            // ensure that colors are web-valid
		            if (simpleColor.Length > 0 && simpleColor[0] != '#')
		            {
			            // Example: a configured 'ff8800' becomes '#ff8800'; an empty value is kept
			            // as is.
			            simpleColor = '#' + simpleColor;
		            }
	            }
            }

            StringBuilder ssColumns = new StringBuilder();
            // Icons-only nodes show no columns, so column rows are built only for the table-style
            // diagrams.
            if (!iconsOnly)
            {
                // compute column names
                foreach (string[] strs in columns)
                {
					bool showColumn;
					// Compact style keeps a column only if it is a primary key, the local column
					// of a kept foreign key, or a column other tables reference; detailed style
					// shows every column.
					if (diagramStyle == DiagramStyle.KeyColumnsOnly)
					{
						showColumn = primaryKeys.Contains(strs[0]);

						foreach (string[] fk_row in foreignKeys)
						{
							if (strs[0] == fk_row[0])
							{
								showColumn = true;
								break;
							}
						}

                        foreach (string refColumn in refColumns)
						{
                            if (strs[0] == refColumn)
							{
								showColumn = true;
								break;
							}
						}

						if (showColumn)
						{
							ssColumns.AppendFormat(coldef, strs[0], strs[1], primaryKeys.Contains(strs[0]) ? "#dddddd" : "#ffffff");
						}
					}
					else
					{
                        // Grey background marks primary-key columns, the same test used in compact
                        // style.
                        ssColumns.AppendFormat(coldef, strs[0], strs[1], primaryKeys.Contains(strs[0]) ? "#dddddd" : "#ffffff");
					}
                }
            }

            {
                // Objects other than tables and views have no columns, so their table-style node
                // is just the header cell.
                string nodeDefinition = iconsOnly
                    ? string.Format(
                        simplenodedef,
                        name,
                        linkPath,
                        Util.GetFriendlyNameFromXtype(xtype),
                        GetIconShapeFromXtype(xtype),
                        simpleColor
                     )
                    : string.Format(
                        nodedef,
                        name,
                        linkPath,
                        simpleColor,
                        ssColumns.ToString()
                    );

                nodeDefinitions.Add(nodeDefinition);
            }

            // Foreign-key edges run from this table to the referenced table; in icons-only style
            // they are plain node-to-node arrows.
            foreach (string[] fk in foreignKeys)
            {
                if (iconsOnly)
                {
                    nodeRelationships.Add(
                        string.Format(
                            "\"{0}\" -> \"{1}\";",
                            name,
                            fk[1]
                        )
                    );
                }
                else
                {
                    // The edge leaves the referencing column's port on its west side and enters
                    // the referenced column's port on the east side; dir=back with arrowtail=crow
                    // puts a crow's foot at this table's end.
                    nodeRelationships.Add(
                        string.Format(
                            "\"{0}\":\"{1}\":w -> \"{2}\":\"{3}\":e [dir=back arrowhead=dot arrowtail=crow];",
                            name,
                            fk[0],
                            fk[1],
                            fk[2]
                        )
                    );
                }
            }

            // links for dependrows
            foreach (string dr in dependencies)
            {
                // Dashed edges run from this object to each objName found in rows naming it as
                // dependent; in table style they attach to the header cell, whose port equals the
                // node name.
                if (iconsOnly)
                {
                    nodeRelationships.Add(
                        string.Format(
                            "\"{0}\" -> \"{1}\" [arrowhead=normal arrowtail=none style=dashed];",
                            name,
                            dr
                        )
                    );
                }
                else
                {
                    nodeRelationships.Add(
                        string.Format(
                            "\"{0}\":\"{0}\":w -> \"{1}\":\"{1}\":e [arrowhead=normal arrowtail=none style=dashed];",
                            name,
                            dr
                        )
                    );
                }
            }
        }

        /// <summary>
        /// Maps an xtype to a GraphViz shape for the icons-only style; any xtype not listed,
        /// including external ones, falls back to box like tables.
        /// </summary>
        private string GetIconShapeFromXtype(string xtype)
        {
            // http://www.graphviz.org/doc/info/attrs.html#k:shape
            string buff = xtype;
            switch (buff)
            {
                case "U": return "box";
                case "MQT":
                case "V": return "Mrecord";
                case "UDT":
                case "DOMAIN": return "ellipse";
                case "PACKAGE": return "hexagon";
                case "TR":
                case "TA": return "parallelogram";
                case "X":
                case "P":
                case "PC": return "ellipse";
                case "AF":
                case "FS":
                case "FT":
                case "FN":
                case "IF":
                case "TF": return "egg";

                default: return "box";
            }
        }
    }
}
