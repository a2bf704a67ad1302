/*
 * Generates the navigation tree for the documentation output: a script file script/tree_<name>.js
 * made of JavaScript assignments such as f0_2_1 = gFld(label, link) followed by
 * parent.addChildren([...]) calls, plus a frameset page and a tree page that loads that script.
 * The constructor opens the script writer and WritePreamble resets the shared counter and writes
 * tree settings. The public section writers each add zero or more top-level folders, then
 * WritePostamble attaches f0 to f(roots-1) to foldersTree and Dispose closes the file. The field
 * roots is the shared state: each top-level folder takes its current value as its N, and deeper
 * node names append child indexes, so a variable name encodes its path in the tree. foldersTree is
 * only assigned by Write or WriteCustomContents while roots is still 0, so one of them has to run
 * before any other section.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using Syrenor.Visible;
using System.Xml.XPath;

namespace Syrenor.SqlSpec
{
	/// <summary>
	///  Class for code-generating the tree Javascript for SqlSpec documentation.
	/// </summary>
	internal class JavascriptTreeBuilder : IDisposable
	{
        /// <summary>
        /// Count of top-level folders emitted so far, and also the N of the next fN variable.
        /// WriteServerScopedStuff, WriteJobOrEndpoint, WriteModels and WriteExternalObjects
        /// increment it only when they write fN.addChildren, while Write and WriteCustomContents
        /// advance it once per database or item regardless; WritePostamble lists f0 through
        /// f(roots-1).
        /// </summary>
        private int roots = 0; // number of root nodes in the tree (there can be more than one DB)
		private string outputDirectory = null;
		/// <summary>
		/// Writer for script/tree_&lt;name&gt;.js, opened by the constructor and set to null by
		/// Dispose; every Write* method appends to it, so all of them must run before Dispose,
		/// after which they would throw NullReferenceException.
		/// </summary>
		private StreamWriter js = null;
		/// <summary>
		/// Configuration document supplying content roots, models, external object definitions and
		/// custom contents; it is also handed to Util.IsObjectExcluded for every object considered.
		/// </summary>
		private XmlDocument configXml = null;
        /// <summary>
        /// Chm name after Util.FixUpFileName; the same value names the script file, the tree page
        /// and the frameset page, which is how the three files find each other.
        /// </summary>
        private string chmNameStripped = null;
        /// <summary>
        /// When set, Write drops the server part from generated database labels.
        /// </summary>
        private bool hideServerNames = false;
        /// <summary>
        /// When true, WriteChildren shortens index and trigger labels through
        /// Util.StripSchemaAndDelimiters; links are unaffected.
        /// </summary>
        private bool shortNames = true;
        /// <summary>
        /// Filter consulted through GetDetail to decide which object categories Write emits.
        /// </summary>
        private DocumentDetail detail;
        /// <summary>
        /// Only tested for being greater than 0, which adds a recent changes leaf to each database
        /// folder when whatsnew.htm exists.
        /// </summary>
        private int whatsNewHours;
        /// <summary>
        /// Null until WriteTreeHtml has run; afterwards the full path of the frameset page.
        /// </summary>
        private string htmlFilePath = null;
        private string selectedNodeColor = "gray";
        private string rootName = "Database Documentation";
        private Encoding encoding;

        /// <summary>Get or set the root name (default is "Database Documentation")</summary>
        public string RootName { get { return rootName; } set { rootName = value; } }

        /// <summary>Get or set the selected node color (default is gray)</summary>
        public string SelectedNodeColor { get { return selectedNodeColor; } set { selectedNodeColor = value; } }

        /// <summary>Returns the name of the main HTML file (which is usually default.htm)</summary>
        public string HtmlFilePath { get { return htmlFilePath; } }

		/// <summary>Constructor</summary>
		/// <param name="outputDirectory">The directory in which the Javascript should be output.</param>
		/// <param name="configXml">The xml document containing the configuration info</param>
        /// <param name="chmName">The name of the CHM file</param>
        /// <param name="hideServerNames">true if we hide server names, false if we show them</param>
        /// <param name="shortNames">true if get names like routine.foobar from routine.dbo.foobar</param>
        /// <param name="whatsNewHours">0 to show all items; >0 for "whats new" page showing items modified with that time</param>
        /// <param name="detail">what to document (all, or just tables&amp;views)</param>
		/// <param name="encoding">Encoding to use to generate files that are not UTF16</param>
		public JavascriptTreeBuilder(string outputDirectory, XmlDocument configXml, string chmName, bool hideServerNames, bool shortNames, int whatsNewHours, DocumentDetail detail, Encoding encoding)
		{
            // Stores the settings and opens the script file immediately, so a missing script
            // subfolder under outputDirectory makes construction fail rather than a later write.
            this.hideServerNames = hideServerNames;
			this.outputDirectory = outputDirectory;
			this.configXml = configXml;
            // Stripped once here so every file name and link derived from it agrees.
            chmNameStripped = Util.FixUpFileName(chmName);
            this.detail = detail;
            this.whatsNewHours = whatsNewHours;
            this.shortNames = shortNames;
            this.encoding = encoding;
            // Append is false, so any earlier tree script with the same name is overwritten; the
            // path is outputDirectory combined with the relative script\tree_<stripped name>.js.
            this.js = new StreamWriter(Path.Combine(outputDirectory, string.Format("script\\tree_{0}.js", chmNameStripped)), false);
		}

		/// <summary>
		/// Close the streamwriter to free the file up.
		/// </summary>
		public void Dispose()
		{
            // The null check and the reset to null make a second Dispose call do nothing.
            if (js != null)
            {
                js.Dispose();
                js = null;
            }
			GC.SuppressFinalize(this);
		}

        /// <summary>Write the main HTML file to disk.</summary>
        /// <param name="rightPage">The default page to load into the right-hand pane</param>
        public void WriteTreeHtml(string rightPage)
        {
            // tree.htm
            using (StreamWriter sw = new StreamWriter(Path.Combine(outputDirectory, string.Format("tree_{0}.htm", chmNameStripped)), false))
            {
                // treehtml is a composite format string: its CSS braces are doubled so they
                // survive formatting, and {0} becomes the stripped name, so the page loads the
                // script/tree_<name>.js written by this object.
                sw.WriteLine(treehtml, chmNameStripped);
            }

            // default.htm
            htmlFilePath = Path.Combine(outputDirectory, chmNameStripped + ".htm");
            using (StreamWriter sw = new StreamWriter(htmlFilePath, false))
            {
                // framehtml placeholders: {0} is rootName used as the page title, {1} the stripped
                // name selecting tree_<name>.htm for the left frame, and {2} the page shown in the
                // right frame.
                sw.WriteLine(framehtml, rootName, chmNameStripped, rightPage);
            }
        }
        
        /// <summary>Write the header needed for something called visible tree.  Required.
        /// </summary>
		public void WritePreamble()
		{
            // Numbering restarts at f0, and Write or WriteCustomContents only create foldersTree
            // while roots is 0, so this call belongs before any section writer.
            this.roots = 0;

            // Global settings read by the tree scripts that treehtml loads before this file; they
            // are plain JavaScript assignments, one per line.
            js.WriteLine("USETEXTLINKS = 1");
            js.WriteLine("STARTALLOPEN = 0");
            js.WriteLine("HIGHLIGHT = 1");
            // The only setting taken from a property; SelectedNodeColor is placed between double
            // quotes without escaping, so it must not contain a double quote.
            js.WriteLine("HIGHLIGHT_BG = \"" + selectedNodeColor + "\"");
            js.WriteLine("PRESERVESTATE = 1");
            js.WriteLine("GLOBALTARGET=\"R\"");
            js.WriteLine("BUILDALL = 0");
            js.WriteLine("USEICONS = 0");
            js.WriteLine("USEFRAMES = 1");
            js.WriteLine("WRAPTEXT = 0");
            js.WriteLine("ICONPATH = \"images/\"");
            js.WriteLine();
        }

        /// <summary>Write the end that is required.</summary>
        public void WritePostamble()
        {
            // finish off the tree
            js.Write("\r\nfoldersTree.addChildren([");
            // Lists every root folder in creation order; with roots = 3 the output is
            // foldersTree.addChildren([f0,f1,f2]), and with roots = 0 the array is empty.
            for (int i = 0; i < roots; i++)
            {
                if (i > 0)
                    js.Write(",");
                js.Write("f" + i.ToString());
            }
            // Closes the array and assigns the tree's treeID as its own statement; the explicit
            // \r\n sequences keep one statement per line, since Write adds no line ends.
            js.Write("])\r\nfoldersTree.treeID = \"L1\"\r\n");
        }

        /// <summary>Write server-scoped info: server props, server config, disks, operating system, databases, logins, messages, jobs, endpoints</summary>
        public void WriteServerScopedStuff(List<string> outputDirectories, List<string> databaseNames, List<string> serverNames, List<string> xmlPaths, Platform platform)
        {
            // Several documented databases can share one server; only the first list index for
            // each server name produces a server folder, and its outputDirectory and xmlPath
            // supply all the pages.
            List<string> serverNamesSeen = new List<string>();

            // The four lists are read in parallel by index i, so each must have at least as many
            // entries as outputDirectories.
            for (int i = 0; i < outputDirectories.Count; i++)
            {
                // List.Contains uses ordinary case-sensitive string equality, so server names
                // differing only in case produce separate folders.
                if (!serverNamesSeen.Contains(serverNames[i]))
                {
                    serverNamesSeen.Add(serverNames[i]);

                    // Both accumulators are passed by reference to the helpers: childFolders
                    // collects node names for addChildren and childIndex is the next free child
                    // number.
                    string childFolders = string.Empty; // comma-separated list of child nodes
                    int childIndex = 0;

                    StringBuilder childWriter = new StringBuilder();
                    // The folder header is buffered in childWriter instead of going straight to
                    // js, so a server with none of the pages below leaves no trace in the script.
                    childWriter.AppendFormat("f{0} = gFld(\"{1} ({2})\",\"\")", roots, FixStringForJavaScript(serverNames[i]), Util.GetFriendlyNameForPlatform(platform));

                    // Call order fixes the child numbers, and each helper advances childIndex only
                    // when it adds a node, so numbering stays dense: if DiskProperties.htm is
                    // missing, Operating System becomes f{N}_2 rather than f{N}_3.
                    WriteServerScoped(outputDirectories[i], databaseNames[i], serverNames[i], xmlPaths[i], "Server Properties", "ServerProperties.htm", ref childFolders, ref childIndex, childWriter);
                    WriteServerScoped(outputDirectories[i], databaseNames[i], serverNames[i], xmlPaths[i], "Server Configuration", "ServerConfiguration.htm", ref childFolders, ref childIndex, childWriter);
                    WriteServerScoped(outputDirectories[i], databaseNames[i], serverNames[i], xmlPaths[i], "Disks", "DiskProperties.htm", ref childFolders, ref childIndex, childWriter);
                    WriteServerScoped(outputDirectories[i], databaseNames[i], serverNames[i], xmlPaths[i], "Operating System", "OperatingSystemProperties.htm", ref childFolders, ref childIndex, childWriter);
                    WriteServerScoped(outputDirectories[i], databaseNames[i], serverNames[i], xmlPaths[i], "Databases", "DatabaseList.htm", ref childFolders, ref childIndex, childWriter);
                    WriteServerScoped(outputDirectories[i], databaseNames[i], serverNames[i], xmlPaths[i], "Logins", "Logins.htm", ref childFolders, ref childIndex, childWriter);
                    WriteServerScoped(outputDirectories[i], databaseNames[i], serverNames[i], xmlPaths[i], "Messages", "Messages.htm", ref childFolders, ref childIndex, childWriter);
                    // Jobs link their pages by the id attribute and endpoints by name, while both
                    // are labelled by name.
                    WriteServerScopedWithChildren(outputDirectories[i], databaseNames[i], serverNames[i], xmlPaths[i], "Jobs", "allJobs.htm", ref childFolders, ref childIndex, childWriter, "job", "id");
                    WriteServerScopedWithChildren(outputDirectories[i], databaseNames[i], serverNames[i], xmlPaths[i], "Endpoints", "allEndpoints.htm", ref childFolders, ref childIndex, childWriter, "endpoint", "name");

                    // Only a server with at least one child is written and counted; otherwise the
                    // buffered header is discarded and the same N goes to the next server.
                    if (!string.IsNullOrEmpty(childFolders))
                    {
                        childWriter.AppendLine();
                        childWriter.AppendFormat("f{0}.addChildren([{1}])", roots, childFolders);
                        js.WriteLine(childWriter.ToString());
                        roots++;
                    }
                }
            }
        }

        /// <summary>Writes information for a server-scoped item to the tree</summary>
        public void WriteServerScoped(string outputDirectory, string databaseName, string serverName, string xmlPath, string labelName, string fileName, ref string childFolders, ref int childIndex, StringBuilder childWriter)
        {
            // A node is added only when the summary page exists in the database's output
            // directory; the callers in this file pass fixed labels, which are written without
            // escaping.
            if (File.Exists(Path.Combine(outputDirectory, fileName)))
            {
                // The caller has not advanced roots yet, so this name shares the N of the server
                // folder being built.
                string thisNode = string.Format("f{0}_{1}", roots, childIndex);
                childWriter.AppendLine();
                // Links are relative to the parent of outputDirectory: Path.GetFileName keeps only
                // its last segment, so C:\out\db1 with ServerProperties.htm gives
                // db1/ServerProperties.htm.
                childWriter.AppendFormat("{0} = gFld(\"{1}\", \"{2}/{3}\")", thisNode, labelName, Path.GetFileName(outputDirectory), fileName);
                // A comma is added only between names: the list grows from empty to f2_0 and then
                // to f2_0,f2_1.
                childFolders += (string.IsNullOrEmpty(childFolders) ? "" : ",");
                childFolders += thisNode;
                childIndex++;
            }
        }

        /// <summary>Writes information for a server-scoped folder and its children</summary>
        public void WriteServerScopedWithChildren(string outputDirectory, string databaseName, string serverName, string xmlPath, string labelName, string fileName, ref string childFolders, ref int childIndex, StringBuilder childWriter, string elementName, string attributeUsedForHref)
        {
            // Needs both the summary page on disk and matching elements in the XML at xmlPath,
            // which is loaded again on every call.
            if (File.Exists(Path.Combine(outputDirectory, fileName)))
            {
                XmlDocument xml2 = new XmlDocument();
                xml2.Load(xmlPath);
                XPathNavigator navigator = xml2.CreateNavigator();
                // Selects all /database/<elementName> elements and sorts them by their name
                // attribute as ascending text, so child numbers follow alphabetical order rather
                // than document order.
                XPathExpression exp = navigator.Compile("/database/" + elementName);
                exp.AddSort("@name", System.Xml.XPath.XmlSortOrder.Ascending, System.Xml.XPath.XmlCaseOrder.None, "", System.Xml.XPath.XmlDataType.Text);

                XPathNodeIterator iterator2 = navigator.Select(exp);
                string childNodes = string.Empty;

                // Computed before the loop from the current childIndex; the counter advances only
                // after the folder proves to have children.
                string thisNode = string.Format("f{0}_{1}", roots, childIndex); // e.g. f2_4

                while (iterator2.MoveNext())
                {
                    // CurrentPosition is 1-based, so the folder header and its entry in
                    // childFolders are written once, on the first element; with no matching
                    // elements nothing is written even though the summary page exists.
                    if (iterator2.CurrentPosition == 1)
                    {
                        childWriter.AppendLine();
                        childWriter.AppendFormat("{0} = gFld(\"{1}\", \"{2}/{3}\")", thisNode, labelName, Path.GetFileName(outputDirectory), fileName);
                        childFolders += (string.IsNullOrEmpty(childFolders) ? "" : ",");
                        childFolders += thisNode;
                    }

                    childNodes += string.IsNullOrEmpty(childNodes) ? "" : ",";
                    // Children are numbered from 1, giving names such as f2_7_1 and f2_7_2 under
                    // f2_7.
                    childNodes += string.Format("{0}_{1}", thisNode, iterator2.CurrentPosition);

                    XPathNavigator tempPath3 = iterator2.Current.Clone();
                    childWriter.AppendLine();
                    // The label comes from the name attribute and the link from
                    // attributeUsedForHref as <dir>/<elementName>_<fixed-up value>.htm, for
                    // example db1/job_ followed by the fixed-up job id.
                    childWriter.AppendFormat("{0}_{1} = gFld(\"{2}\", \"{3}/{4}_{5}.htm\")", thisNode, iterator2.CurrentPosition, FixStringForJavaScript(tempPath3.GetAttribute("name", "")), Path.GetFileName(outputDirectory), elementName, Util.FixUpFileName(tempPath3.GetAttribute(attributeUsedForHref, "")));
                }

                // childNodes is non-empty exactly when the header was written, so childIndex moves
                // on only when a node was added to childFolders.
                if (!string.IsNullOrEmpty(childNodes))
                {
                    childWriter.AppendLine();
                    childWriter.AppendFormat("{0}.addChildren([{1}])", thisNode, childNodes);
                    childIndex++;
                }
            }
        }

        /// <summary>Writes a specified job or endpoint (server-scoped) folder.</summary>
        public void WriteJobs(List<string> outputDirectories, List<string> databaseNames, List<string> serverNames, List<string> xmlPaths)
        {
            // Elements named job, per-server pages allJobs.htm and job pages keyed by the id
            // attribute; nodePage is null so the default all<folderName>.htm link applies.
            WriteJobOrEndpoint(outputDirectories, databaseNames, serverNames, xmlPaths, "job", "Jobs", "id", "Agent Jobs (SQL Server)", null, true);
        }

        /// <summary>Writes a specified job or endpoint (server-scoped) folder.</summary>
        public void WriteEndpoints(List<string> outputDirectories, List<string> databaseNames, List<string> serverNames, List<string> xmlPaths)
        {
            // Same as WriteJobs for endpoint elements, with pages keyed by the name attribute and
            // per-server pages allEndpoints.htm.
            WriteJobOrEndpoint(outputDirectories, databaseNames, serverNames, xmlPaths, "endpoint", "Endpoints", "name", "Endpoints (SQL Server)", null, true);
        }

		/// <summary>Write a specified job or endpoint (server-scoped) folder.</summary>
		/// <param name="nodeTitle">node title</param>
		/// <param name="nodePage">node target - overrides the default pattern</param>
        private void WriteJobOrEndpoint(List<string> outputDirectories, List<string> databaseNames, List<string> serverNames,
            List<string> xmlPaths, string objName, string folderName, string nameAttribute, string nodeTitle, string nodePage, bool hasChildren)
        {
            // With no outputs nothing is listed, and no fN is written or counted.
            if (outputDirectories.Count == 0)
                return;

            // Builds one top folder fN holding one subfolder per server, each holding that
            // server's objects; jobFolderStarted makes the top header appear once, on the first
            // object found in any file.
            List<string> serverNamesSeen = new List<string>();
            bool jobFolderStarted = false;
            string jobFolderChildren = string.Empty;

            // Iterates xmlPaths but indexes outputDirectories with the same i, so both lists must
            // line up and outputDirectories must be at least as long.
            for (int i = 0; i < xmlPaths.Count; i++)
            {
                XmlDocument xml2 = new XmlDocument();
                xml2.Load(xmlPaths[i]);

                // Every XML file must carry /database/@server; otherwise SelectSingleNode returns
                // null and reading Value throws NullReferenceException.
                string currentServerName = xml2.SelectSingleNode("/database/@server").Value;

                // A server is recorded as seen only once one of its files yields an object, so if
                // the first database on a server has none, the next database on that server is
                // still examined.
                if (!serverNamesSeen.Contains(currentServerName))
                {
                    XPathNavigator navigator = xml2.CreateNavigator();
                    XPathExpression exp = navigator.Compile("/database/" + objName);
                    exp.AddSort("@name", System.Xml.XPath.XmlSortOrder.Ascending, System.Xml.XPath.XmlCaseOrder.None, "", System.Xml.XPath.XmlDataType.Text);

                    XPathNodeIterator iterator2 = navigator.Select(exp);
                    string children = string.Empty;

                    while (iterator2.MoveNext())
                    {
                        if (!jobFolderStarted)
                        {
                            js.WriteLine("f{0} = gFld(\"{1}\", \"\")", roots, nodeTitle);
                            jobFolderStarted = true;
                        }

                        if (iterator2.CurrentPosition == 1)
                        {
                            serverNamesSeen.Add(currentServerName);
                            // Subfolders are named with the file index i, not a running count, so
                            // names can skip numbers, such as f3_0 and f3_2 when file 1 repeats a
                            // server; addChildren lists the names explicitly, so the gap does not
                            // matter.
                            jobFolderChildren += (string.IsNullOrEmpty(jobFolderChildren) ? string.Format("f{0}_{1}", roots, i) : string.Format(",f{0}_{1}", roots, i));
                            if (string.IsNullOrEmpty(nodePage))
                            {
                                // The default link is <dir>/all<folderName>.htm, for example
                                // db1/allJobs.htm; a non-null nodePage replaces only the file
                                // name.
                                js.WriteLine("f{0}_{1} = gFld(\"{2}\", \"{3}/all{4}.htm\")", roots, i, FixStringForJavaScript(currentServerName), Path.GetFileName(outputDirectories[i]), folderName);
                            }
                            else
                            {
                                js.WriteLine("f{0}_{1} = gFld(\"{2}\", \"{3}/{4}\")", roots, i, FixStringForJavaScript(currentServerName), Path.GetFileName(outputDirectories[i]), nodePage);
                            }
                        }

                        // With hasChildren false only the per-server folders would be written;
                        // both callers pass true.
                        if (hasChildren)
                        {
                            children += string.IsNullOrEmpty(children) ? string.Format("f{0}_{1}_{2}", roots, i, iterator2.CurrentPosition) : string.Format(",f{0}_{1}_{2}", roots, i, iterator2.CurrentPosition);
                            XPathNavigator tempPath3 = iterator2.Current.Clone();
                            // Object nodes use the 1-based iterator position as their third index
                            // and link to <dir>/<objName>_<fixed-up key>.htm.
                            js.WriteLine("f{0}_{1}_{2} = gFld(\"{3}\", \"{4}/{5}_{6}.htm\")", roots, i, iterator2.CurrentPosition, FixStringForJavaScript(tempPath3.GetAttribute("name","")), Path.GetFileName(outputDirectories[i]), objName, Util.FixUpFileName(tempPath3.GetAttribute(nameAttribute,"")));
                        }
                    }
                    // Attaches the objects to this server's subfolder, ahead of the top folder's
                    // addChildren, which is written after all files.
                    if (!string.IsNullOrEmpty(children))
                        js.WriteLine("f{0}_{1}.addChildren([{2}])", roots, i, children);
                }
            }

            // The root counter advances only when at least one server contributed a subfolder.
            if (!string.IsNullOrEmpty(jobFolderChildren))
            {
                js.WriteLine("f{0}.addChildren([{1}])", roots, jobFolderChildren);
                roots++;
            }
        }

        /// <summary>Write the models</summary>
        public void WriteModels()
        {
            // Each configured model gets three sibling leaves directly under one folder, numbered
            // 3i, 3i+1 and 3i+2 for the simple, compact and detailed pages; model 1 therefore uses
            // f{N}_3, f{N}_4 and f{N}_5.
            string children = string.Empty;
            XmlNodeList models = configXml.SelectNodes("/configInfo/SqlSpec/models/model");
            for (int i = 0; i < models.Count; i++)
            {
                // children is empty only on the first pass, so the folder header is written once
                // and only when at least one model exists.
                if (string.IsNullOrEmpty(children))
                {
                    js.WriteLine("f{0} = gFld(\"Data model diagrams\", \"models/allDataModels.htm\")", roots);
                }
                // XmlElement.GetAttribute returns an empty string when the attribute is missing,
                // and that empty value is then used for both label and file name.
                string model = ((XmlElement)models[i]).GetAttribute("name");
                // The display name is escaped for JavaScript, while the file part goes through
                // Util.FixUpFileName.
                js.WriteLine("f{0}_{1} = gFld(\"{2}\", \"models/model_simple_{3}.htm\")", roots, 3 * i, FixStringForJavaScript(model), Util.FixUpFileName(model));
                js.WriteLine("f{0}_{1} = gFld(\"{2}\", \"models/model_compact_{3}.htm\")", roots, 3 * i + 1, FixStringForJavaScript(model), Util.FixUpFileName(model));
                js.WriteLine("f{0}_{1} = gFld(\"{2}\", \"models/model_detailed_{3}.htm\")", roots, 3 * i + 2, FixStringForJavaScript(model), Util.FixUpFileName(model));

                // Each of the three appends adds a comma only when the list is already non-empty,
                // yielding f{N}_0,f{N}_1,f{N}_2 and so on in order.
                children += string.IsNullOrEmpty(children) ? string.Format("f{0}_{1}", roots, (3 * i)) : string.Format(",f{0}_{1}", roots, (3 * i));
                children += string.IsNullOrEmpty(children) ? string.Format("f{0}_{1}", roots, (3 * i + 1)) : string.Format(",f{0}_{1}", roots, (3 * i + 1));
                children += string.IsNullOrEmpty(children) ? string.Format("f{0}_{1}", roots, (3 * i + 2)) : string.Format(",f{0}_{1}", roots, (3 * i + 2));
            }
            // With no models nothing was written, so the root counter stays unchanged.
            if (!string.IsNullOrEmpty(children))
            {
                js.WriteLine("f{0}.addChildren([{1}])", roots, children);
                roots++;
            }
        }

        /// <summary>Write external objects</summary>
        public void WriteExternalObjects()
        {
            string children = string.Empty;
            // The section exists only when the configuration lists at least one object element.
            if (configXml.SelectNodes("/configInfo/object").Count > 0)
            {
                if (string.IsNullOrEmpty(children))
                {
                    js.WriteLine("f{0} = gFld(\"External objects\", \"\")", roots);
                }

                // loop through different external object types (ssis package, ssrs report, etc.)
                XmlNodeList xtypes = configXml.SelectNodes("/configInfo/SqlSpec/definitions/object/@xtype");
                // One subfolder per object type defined under definitions, numbered by its
                // position eoType; a type with no objects writes nothing but still uses its
                // number, so subfolder indexes may have gaps.
                for (int eoType = 0; eoType < xtypes.Count; eoType++) 
                {
                    string xtype = xtypes[eoType].Value;    // e.g. SSIS/SSRS
                    // Looks up the plural label for the type, with the xtype quoted by
                    // Util.FixStringForXpathAttribute; if the definition has no plural attribute,
                    // SelectSingleNode returns null and Value throws.
                    string xtypeDescription = configXml.SelectSingleNode(string.Format("/configInfo/SqlSpec/definitions/object[@xtype={0}]/@plural", Util.FixStringForXpathAttribute(xtype))).Value;
                    // find external objects of this type
                    XmlNodeList externalObjects = configXml.SelectNodes(string.Format("/configInfo/object[@xtype={0}]/@name", Util.FixStringForXpathAttribute(xtype)));   // e.g. "f:\foo.dtsx", "/foo/package1"
                    // Ensures the subfolder header and its entry in children are written once,
                    // before the first object of the type.
                    bool hasEoOfThisType = false; // we need to add the parent node if there are child nodes
                    string thisTypeChildren = string.Empty;
                    // Objects of this type are the name attributes of matching /configInfo/object
                    // elements in document order; each becomes f{N}_{eoType}_{k} with k counted
                    // from 0.
                    for (int eoOfThisType = 0; eoOfThisType < externalObjects.Count; eoOfThisType++)
                    {
                        if (hasEoOfThisType == false)
                        {
                            // Links use the fixed folder ExternalObjects rather than a database
                            // directory, and the type page is all<fixed-up xtype>.htm.
                            js.WriteLine("f{0}_{1} = gFld(\"{2}\", \"ExternalObjects/all{3}.htm\")", roots, eoType, FixStringForJavaScript(xtypeDescription), Util.FixUpFileName(xtype));
                            children += string.IsNullOrEmpty(children) ? string.Format("f{0}_{1}", roots, eoType) : string.Format(",f{0}_{1}", roots, eoType);
                        }
                        hasEoOfThisType = true;

                        // Object pages are named <xtype>_<fixed-up object name>.htm under
                        // ExternalObjects, and the label is the object name escaped for
                        // JavaScript.
                        js.WriteLine("f{0}_{1}_{2} = gFld(\"{3}\", \"ExternalObjects/{4}_{5}.htm\")", roots, eoType, eoOfThisType,
                            FixStringForJavaScript(externalObjects[eoOfThisType].Value), xtype, Util.FixUpFileName(externalObjects[eoOfThisType].Value));
                        thisTypeChildren += string.IsNullOrEmpty(thisTypeChildren) ? string.Format("f{0}_{1}_{2}", roots, eoType, eoOfThisType)
                                                                        : string.Format(",f{0}_{1}_{2}", roots, eoType, eoOfThisType);

                    }
                    // Each subfolder's addChildren is written right after its objects, before the
                    // top-level addChildren below.
                    if (!string.IsNullOrEmpty(thisTypeChildren))
                    {
                        js.WriteLine("f{0}_{1}.addChildren([{2}])", roots, eoType, thisTypeChildren);
                    }
                }
            }

            // roots advances only when some type had objects.
            if (!string.IsNullOrEmpty(children))
            {
                js.WriteLine("f{0}.addChildren([{1}])", roots, children);
                roots++;
            }
        }

        /// <summary>Write all customContents</summary>
        public void WriteCustomContents()
        {
            // This local list is named roots and hides the field, so the field is reached as
            // this.roots throughout; only items with a non-empty name attribute are selected,
            // since string-length of a missing attribute is 0.
            XmlNodeList roots = configXml.SelectNodes("/configInfo/SqlSpec/customContents/item[string-length(@name)!=0]");

            for (int i = 0; i < roots.Count; i++)
            {
                // When custom contents come before every other section, foldersTree is created
                // here, with an empty link.
                if (this.roots == 0)
                {
                    js.WriteLine("foldersTree = gFld(\"" + FixStringForJavaScript(rootName) + "\", \"\")");
                }

                XmlElement rootNode = (XmlElement)roots[i];

                string name = rootNode.GetAttribute("name");
                string href = rootNode.GetAttribute("href");
                // Each top-level item becomes its own root folder; the name is escaped for
                // JavaScript while the href only has double quotes escaped, and an empty href
                // gives an empty link.
                js.WriteLine("f{0} = gFld(\"{1}\", \"{2}\")", this.roots, FixStringForJavaScript(name), (string.IsNullOrEmpty(href) ? "" : href.Replace("\"", "\\\"")));

                XmlNodeList children = rootNode.SelectNodes("item[string-length(@name)!=0]");

                // Child variables are written before AddChildren refers to them, because the
                // generated script runs top to bottom and addChildren needs those variables
                // already assigned.
                WriteChildren(children, string.Format("f{0}", this.roots));
                
                AddChildren(children, string.Format("f{0}", this.roots));
                
                // Every selected item consumes a root number, even one without children.
                this.roots++;
            }
        }

        /// <summary>Calls addChildren for an item and all of its children</summary>
        /// <param name="children">Children to recursively add</param>
        /// <param name="parent">The part of the name preceding the "._n".  For example, "f0_1".</param>
        private void AddChildren(XmlNodeList children, string parent)
        {
            // Emits one parent.addChildren call naming parent_0 through parent_(n-1); the names
            // match WriteChildren because both number the same node list by position, and an empty
            // list writes nothing.
            int size = children.Count;
            if (size > 0)
            {
                js.Write("{0}.addChildren([", parent);
                for (int i = 0; i < size; i++)
                {
                    if (i > 0)
                        js.Write(",");
                    js.Write("{0}_{1}", parent, i);
                }
                js.Write("])");
                js.WriteLine();
            }
        }

        /// <summary>Write all children, recursively, for a customContents item</summary>
        /// <param name="nodes">The nodes to generate children for</param>
        /// <param name="parent">Parent node</param>
        private void WriteChildren(XmlNodeList nodes, string parent)
        {
            // Depth-first: each node is written, then its whole subtree, then its own addChildren
            // line. For an item f2 with children A (which has child A1) and B, the output is f2_0
            // = A, f2_0_0 = A1, f2_0.addChildren([f2_0_0]), f2_1 = B, and the caller then writes
            // f2.addChildren([f2_0,f2_1]).
            for (int i = 0; i < nodes.Count; i++)
            {
                XmlElement node = (XmlElement)nodes[i];

                string name = node.GetAttribute("name");
                string href = node.GetAttribute("href");

                js.WriteLine("{0}_{1} = gFld(\"{2}\", \"{3}\")", parent, i, FixStringForJavaScript(name), (string.IsNullOrEmpty(href) ? "" : href.Replace("\"", "\\\"")));

                // Only nested item elements with a non-empty name count, the same filter as for
                // top-level items; recursion depth equals the nesting depth in the configuration.
                XmlNodeList children = node.SelectNodes("item[string-length(@name)!=0]");

                WriteChildren(children, string.Format("{0}_{1}", parent, i));

                AddChildren(children, string.Format("{0}_{1}", parent, i));
            }
        }

        /// <summary>Fix a string to make it safe for inclusion in javascript</summary>
        /// <param name="s">string to fix</param>
        /// <returns>returns fixed string</returns>
        private string FixStringForJavaScript(string s)
        {
            // Backslashes are doubled before quotes are escaped; in the reverse order the
            // backslash added for each quote would itself be doubled. For example the text a\b"c
            // becomes a\\b\"c. A null argument throws NullReferenceException.
            return s.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>Shortcut</summary>
        private bool GetDetail(DocumentDetail d)
        {
            // Delegates to Util.GetDetail with the detail chosen at construction, keeping the
            // category checks in Write short.
            return Util.GetDetail(detail, d);
        }

        /// <summary>
        /// Write to the specified Javascript stream the treegraph of the xml file identified on creation.
        /// </summary>
        public void Write(List<string> outputDirectories, List<string> databaseNames, List<string> serverNames, Platform platform)
        {
            // the main tree files
            if (roots == 0 && outputDirectories.Count > 0)
            {
                // foldersTree is created only if nothing has been written yet, linking to
                // default.htm in the first database's output folder; calls made while roots is
                // above 0 reuse the existing tree.
                js.WriteLine("foldersTree = gFld(\"" + FixStringForJavaScript(rootName) + "\", \"{0}/default.htm\")", Path.GetFileName(outputDirectories[0]));
            }

            // Each output directory becomes one root folder fN whose children are the object
            // categories, numbered by childIndex.
            for (int docLoop = 0; docLoop < outputDirectories.Count; docLoop++)
            {
                if (serverNames != null)
                {
                    // With server names, a configured contentRoot has to match platform, server
                    // and database.
                    XmlNode t = configXml.SelectSingleNode(string.Format("/configInfo/SqlSpec/contentRoots/contentRoot[@serverType={0} and @server={1} and @database={2}]/@name", Util.FixStringForXpathAttribute(platform.ToString()), Util.FixStringForXpathAttribute(serverNames[docLoop]), Util.FixStringForXpathAttribute(databaseNames[docLoop])));
                    // A configured name replaces the generated label and is written as configured,
                    // without JavaScript escaping.
                    if (t != null)
                    {
                        js.WriteLine("f{0} = gFld(\"{1}\", \"{2}/default.htm\")", roots, t.Value, Path.GetFileName(outputDirectories[docLoop]));
                    }
                    else
                    {
                        // The generated label is server.database followed by the platform's
                        // friendly name in parentheses, or just database and platform when
                        // hideServerNames is set; server S1 and database Sales give S1.Sales
                        // (...).
                        js.WriteLine("f{0} = gFld(\"{1}{2} ({3})\", \"{4}/default.htm\")", roots, hideServerNames ? "" : FixStringForJavaScript(serverNames[docLoop]) + ".", FixStringForJavaScript(databaseNames[docLoop]), Util.GetFriendlyNameForPlatform(platform), Path.GetFileName(outputDirectories[docLoop]));
                    }
                }
                else
                {
                    // Without server names the lookup ignores @server, so any contentRoot for this
                    // platform and database name matches.
                    XmlNode t = configXml.SelectSingleNode(string.Format("/configInfo/SqlSpec/contentRoots/contentRoot[@serverType={0} and @database={1}]/@name", Util.FixStringForXpathAttribute(platform.ToString()), Util.FixStringForXpathAttribute(databaseNames[docLoop])));
                    if (t != null)
                    {
                        js.WriteLine("f{0} = gFld(\"{1}\", \"{2}/default.htm\")", roots, t.Value, Path.GetFileName(outputDirectories[docLoop]));
                    }
                    else
                    {
                        js.WriteLine("f{0} = gFld(\"{1} ({2})\", \"{3}/default.htm\")", roots, FixStringForJavaScript(databaseNames[docLoop]), Util.GetFriendlyNameForPlatform(platform), Path.GetFileName(outputDirectories[docLoop]));
                    }
                }

                XmlDocument xml = new XmlDocument();
                // Every category below is read from <databaseName>.xml inside the database's own
                // output directory.
                xml.Load(Path.Combine(outputDirectories[docLoop], databaseNames[docLoop] + ".xml"));
                // childIndex advances after every enabled category even when the helper writes
                // nothing, so child numbers can skip, while currentDatabaseChildren lists only
                // nodes actually written. If Tables is written as f0_0 and Views finds nothing,
                // Procedures becomes f0_2.
                int childIndex = 0;
                string currentDatabaseChildren = string.Empty;

                // Report server documents use capitalised element and attribute names such as
                // Report and @Name.
                if (platform == Platform.ReportServer)
                {
                    if (GetDetail(DocumentDetail.Report))
                    {
                        WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/Report/@Name", childIndex, "Reports", "allReports.htm", "Report_", true, platform);
                        childIndex++;
                    }
                    if (GetDetail(DocumentDetail.DataSource))
                    {
                        WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/DataSource/@Name", childIndex, "Data Sources", "allDataSources.htm", "DataSource_", true, platform);
                        childIndex++;
                    }
                }
                else if (platform == Platform.IntegrationServer)
                {
                    // Packages are listed without a GetDetail check, and the package_ prefix makes
                    // WriteChildren add each package's procedures and types beneath it.
                    WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/package/@name", childIndex, "Packages", "allPackages.htm", "package_", true, platform);
                    childIndex++;
                }
                else if (platform == Platform.AnalysisServer)
                {
                    // For this platform xtypeInAttribute is false, so the owning element's name,
                    // such as Cube, is handed to the exclusion check as the type.
                    if (GetDetail(DocumentDetail.Cube))
                    {
                        WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/Cube/@Name", childIndex, "Cubes", "allCubes.htm", "Cube_", false, platform);
                        childIndex++;
                    }
                    if (GetDetail(DocumentDetail.Dimension))
                    {
                        WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/Dimension/@Name", childIndex, "Dimensions", "allDimensions.htm", "Dimension_", false, platform);
                        childIndex++;
                    }
                    if (GetDetail(DocumentDetail.MiningStructure))
                    {
                        WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/MiningStructure/@Name", childIndex, "Mining Structures", "allMiningStructures.htm", "MiningStructure_", false, platform);
                        childIndex++;
                    }
                    if (GetDetail(DocumentDetail.DataSourceView))
                    {
                        WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/DataSourceView/@Name", childIndex, "DataSource Views", "allDataSourceViews.htm", "DataSourceView_", false, platform);
                        childIndex++;
                    }
                    if (GetDetail(DocumentDetail.DataSource))
                    {
                        // Relational and OLAP data sources are separate folders but share
                        // allDataSources.htm as their summary page, and both follow the DataSource
                        // setting.
                        WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/RelationalDataSource/@Name", childIndex, "Relational DataSources", "allDataSources.htm", "RelationalDataSource_", false, platform);
                        childIndex++;
                    }
                    if (GetDetail(DocumentDetail.DataSource))
                    {
                        WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/OlapDataSource/@Name", childIndex, "Olap DataSources", "allDataSources.htm", "OlapDataSource_", false, platform);
                        childIndex++;
                    }
                    if (GetDetail(DocumentDetail.Assembly))
                    {
                        WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/Assembly/@Name", childIndex, "Assemblies", "allAssemblies.htm", "Assembly_", false, platform);
                        childIndex++;
                    }
                    if (GetDetail(DocumentDetail.Permission))
                    {
                        WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/DatabasePermission/@Name", childIndex, "Database Permissions", "allDatabasePermissions.htm", "DatabasePermission_", false, platform);
                        childIndex++;
                    }
                    if (GetDetail(DocumentDetail.Role))
                    {
                        WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/Role/@Name", childIndex, "Roles", "allRoles.htm", "Role_", false, platform);
                        childIndex++;
                    }
                }
                else
                {
                    // For these platforms tables, views, procedures and related objects get an
                    // extra schema level from WriteSchemaScopedChildren, which takes element paths
                    // rather than @name paths because it reads name and xtype from each element.
                    if (platform == Platform.SqlServer || platform == Platform.Oracle || platform == Platform.PostgreSQL || platform == Platform.DB2 || platform == Platform.Sybase || platform == Platform.SqlAnywhere)
                    {
                        if (GetDetail(DocumentDetail.Table))
                        {
                            WriteSchemaScopedChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/table[@xtype='U']", childIndex, "Tables", "allTables.htm", "table_", true, platform);
                            childIndex++;
                        }
                        if (GetDetail(DocumentDetail.View))
                        {
                            WriteSchemaScopedChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/table[@xtype='V']", childIndex, platform == Platform.Access ? "Queries" : "Views", "allViews.htm", "view_", true, platform);
                            childIndex++;
                        }
                        if (GetDetail(DocumentDetail.Procedure))
                        {
                            // Procedure elements are divided between the Procedures and Functions
                            // folders by their xtype attribute values.
                            WriteSchemaScopedChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/procedure[@xtype='P' or @xtype='X' or @xtype='PC']", childIndex, "Procedures", "allSprocs.htm", "sp_", true, platform);
                            childIndex++;
                        }
                        if (GetDetail(DocumentDetail.Function))
                        {
                            WriteSchemaScopedChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/procedure[@xtype='FN' or @xtype='IF' or @xtype='TF' or @xtype='FS' or @xtype='AF' or @xtype='FT']", childIndex, "Functions", "allUDFs.htm", "udf_", true, platform);
                            childIndex++;
                        }
                        if (GetDetail(DocumentDetail.Rule))
                        {
                            WriteSchemaScopedChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/rule", childIndex, "Rules", "allRules.htm", "rule_", true, platform);
                            childIndex++;
                        }
                        if (GetDetail(DocumentDetail.Default))
                        {
                            WriteSchemaScopedChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/default", childIndex, "Defaults", "allDefaults.htm", "default_", true, platform);
                            childIndex++;
                        }
                        if (GetDetail(DocumentDetail.Synonym))
                        {
                            WriteSchemaScopedChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/synonym", childIndex, "Synonyms", "allSynonyms.htm", "synonym_", true, platform);
                            childIndex++;
                        }
                        if (GetDetail(DocumentDetail.Domain))
                        {
                            WriteSchemaScopedChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/table[@xtype='DOMAIN']", childIndex, "Domains", "allDomains.htm", "domain_", true, platform);
                            childIndex++;
                        }
                    }
                    else
                    {
                        // Remaining platforms list the same categories flat, one level below the
                        // category folder, selecting the name attributes directly.
                        if (GetDetail(DocumentDetail.Table))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/table[@xtype='U']/@name", childIndex, "Tables", "allTables.htm", "table_", true, platform);
                            childIndex++;
                        }
                        if (GetDetail(DocumentDetail.View))
                        {
                            // Access databases label the view category Queries.
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/table[@xtype='V']/@name", childIndex, platform == Platform.Access ? "Queries" : "Views", "allViews.htm", "view_", true, platform);
                            childIndex++;
                        }
                        if (GetDetail(DocumentDetail.Procedure))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/procedure[@xtype='P' or @xtype='X' or @xtype='PC']/@name", childIndex, "Procedures", "allSprocs.htm", "sp_", true, platform);
                            childIndex++;
                        }
                        if (GetDetail(DocumentDetail.Function))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/procedure[@xtype='FN' or @xtype='IF' or @xtype='TF' or @xtype='FS' or @xtype='AF' or @xtype='FT']/@name", childIndex, "Functions", "allUDFs.htm", "udf_", true, platform);
                            childIndex++;
                        }
                        if (GetDetail(DocumentDetail.Rule))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/rule/@name", childIndex, "Rules", "allRules.htm", "rule_", true, platform);
                            childIndex++;
                        }
                        if (GetDetail(DocumentDetail.Default))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/default/@name", childIndex, "Defaults", "allDefaults.htm", "default_", true, platform);
                            childIndex++;
                        }
                        if (GetDetail(DocumentDetail.Synonym))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/synonym/@name", childIndex, "Synonyms", "allSynonyms.htm", "synonym_", true, platform);
                            childIndex++;
                        }
                        if (GetDetail(DocumentDetail.Domain))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/table[@xtype='DOMAIN']/@name", childIndex, "Domains", "allDomains.htm", "domain_", true, platform);
                            childIndex++;
                        }
                    }

                    // The categories from here on apply to every platform reaching this branch,
                    // whether it took the schema-scoped or the flat path above.
                    if (GetDetail(DocumentDetail.UserDefinedType))
                    {
                        WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/userDefinedType/@name", childIndex, "Types", "allUDTs.htm", "udt_", true, platform);
                        childIndex++;
                    }

                    if (GetDetail(DocumentDetail.Trigger))
                    {
                        // Triggers are taken both from under tables and from the database level;
                        // SelectNodes returns the union in document order.
                        WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/table/trigger/@name | /database/trigger/@name", childIndex, "Triggers", "allTriggers.htm", "trigger_", true, platform);
                        childIndex++;
                    }

                    if (GetDetail(DocumentDetail.Schema))
                    {
                        WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/schema/@name", childIndex, "Schemas", "allSchemas.htm", "schema_", true, platform);
                        childIndex++;
                    }

                    if (GetDetail(DocumentDetail.XmlSchemaCollection))
                    {
                        WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/xml_schema_collection/@name", childIndex, "XML schema collections", "allXmlSchemaCollections.htm", "xsc_", true, platform);
                        childIndex++;
                    }

                    if (GetDetail(DocumentDetail.Assembly))
                    {
                        WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/assembly/@name", childIndex, "Assemblies", "allAssemblies.htm", "assembly_", true, platform);
                        childIndex++;
                    }

                    if (GetDetail(DocumentDetail.AsymmetricKey))
                    {
                        WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/asymmetric_key/@name", childIndex, "Asymmetric Keys", "allAsymmetricKeys.htm", "asymmetrickey_", true, platform);
                        childIndex++;
                    }

                    if (GetDetail(DocumentDetail.SymmetricKey))
                    {
                        WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/symmetric_key/@name", childIndex, "Symmetric Keys", "allSymmetricKeys.htm", "symmetrickey_", true, platform);
                        childIndex++;
                    }

                    if (GetDetail(DocumentDetail.Certificate))
                    {
                        WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/certificate/@name", childIndex, "Certificates", "allCertificates.htm", "certificate_", true, platform);
                        childIndex++;
                    }

                    // Indexes and joins are skipped for MySQL, and both follow the Index setting.
                    if (platform != Platform.MySQL)
                    {
                        if (GetDetail(DocumentDetail.Index))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/table/index/@name", childIndex, "Indexes", "allIndexes.htm", "index_", true, platform);
                            childIndex++;
                        }

                        if (GetDetail(DocumentDetail.Index))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/table/join/@name", childIndex, "Joins", "allJoins.htm", "join_", true, platform);
                            childIndex++;
                        }
                    }

                    // Full-text and partition folders are SQL Server only; every other platform
                    // reaching this point instead tries materialized views, dimensions, packages,
                    // sequences, policies, materialized query tables and domains, each written
                    // only if matching, non-excluded elements exist.
                    if (platform == Platform.SqlServer)
                    {
                        if (GetDetail(DocumentDetail.Fulltext))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/fullTextCatalog/@name", childIndex, "Full Text Catalogs", "allFullTextCatalogs.htm", "ftc_", true, platform);
                            childIndex++;
                        }

                        if (GetDetail(DocumentDetail.Fulltext))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/fullTextIndex/@name", childIndex, "Full Text Indexes", "allFullTextIndexes.htm", "fti_", true, platform);
                            childIndex++;
                        }

                        if (GetDetail(DocumentDetail.Partition))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/partitionFunction/@name", childIndex, "Partition Functions", "allPartitionFunctions.htm", "pf_", true, platform);
                            childIndex++;
                        }

                        if (GetDetail(DocumentDetail.Partition))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/partitionScheme/@name", childIndex, "Partition Schemes", "allPartitionSchemes.htm", "ps_", true, platform);
                            childIndex++;
                        }
                    }
                    else
                    {
                        if (GetDetail(DocumentDetail.MaterializedView))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/table[@xtype='MATERIALIZED_VIEW']/@name", childIndex, "Materialized Views", "allMViews.htm", "materializedview_", true, platform);
                            childIndex++;
                        }

                        if (GetDetail(DocumentDetail.Dimension))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/dimension/@name", childIndex, "Dimensions", "allDimensions.htm", "dimension_", true, platform);
                            childIndex++;
                        }

                        if (GetDetail(DocumentDetail.Package))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/package/@name", childIndex, "Packages", "allPackages.htm", "package_", true, platform);
                            childIndex++;
                        }

                        if (GetDetail(DocumentDetail.Sequence))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/sequence/@name", childIndex, "Sequences", "allSequences.htm", "sequence_", true, platform);
                            childIndex++;
                        }

                        if (GetDetail(DocumentDetail.Policy))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/policy/@name", childIndex, "Policies", "allPolicies.htm", "policy_", true, platform);
                            childIndex++;
                        }

                        if (GetDetail(DocumentDetail.MaterializedView))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/table[@xtype='MQT']/@name", childIndex, "Materialized Query Tables", "allMQT.htm", "mqt_", true, platform);
                            childIndex++;
                        }

                        if (GetDetail(DocumentDetail.Domain))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/domain/@name", childIndex, "Domains", "allDomains.htm", "domain_", true, platform);
                            childIndex++;
                        }
                    }
                    if (platform == Platform.SqlAnywhere)
                    {
                        // SQL Anywhere events are listed under the Job setting.
                        if (GetDetail(DocumentDetail.Job))
                        {
                            WriteChildren(outputDirectories[docLoop], ref currentDatabaseChildren, xml, "/database/event/@name", childIndex, "Events", "allEvents.htm", "event_", true, platform);
                            childIndex++;
                        }
                    }
                }
                // Overview leaves are added only if the related categories are documented and the
                // page exists on disk.
                if (GetDetail(DocumentDetail.ColumnOverview))
                {
                    if (GetDetail(DocumentDetail.View) || GetDetail(DocumentDetail.Table))
                    {
                        WriteLeafPage(outputDirectories[docLoop], ref currentDatabaseChildren, "allTableColumns.htm", "all table columns", childIndex);
                        childIndex++;
                    }
                }
                if (GetDetail(DocumentDetail.ParameterOverview))
                {
                    if (GetDetail(DocumentDetail.Procedure) || GetDetail(DocumentDetail.Function))
                    {
                        WriteLeafPage(outputDirectories[docLoop], ref currentDatabaseChildren, "allProcedureParameters.htm", "all procedure params", childIndex);
                        childIndex++;
                    }
                }

                // "whats new" node
                if (whatsNewHours > 0)
                {
                    // Adds the recent changes leaf when whatsNewHours is positive and whatsnew.htm
                    // exists.
                    WriteLeafPage(outputDirectories[docLoop], ref currentDatabaseChildren, "whatsnew.htm", "recent changes", childIndex);
                    childIndex++;
                }
                
                // add the children to this node, which will actually be contained in the next node
                js.WriteLine("f{0}.addChildren([{1}])", roots, currentDatabaseChildren);


                // Each database consumes one root number, and its addChildren line above is
                // written even when no category produced a node, in which case the list is empty.
                roots++;
            }
        }

        /// <summary>Writes a leaf node, but only if it exists.</summary>
        /// <param name="directory">Directory of the document.</param>
        /// <param name="currentDatabaseChildren">comma delimited list of functions to call to add the child pages (eg f0_0,f0_1).</param>
        /// <param name="filename">The filename of the document.</param>
        /// <param name="title">The title of the node.</param>
        /// <param name="childIndex">The child index for this overall database document.</param>
        private void WriteLeafPage(string directory, ref string currentDatabaseChildren, string filename, string title, int childIndex)
        {
            // The leaf is written only if the file exists; the caller advances childIndex either
            // way.
            if (File.Exists(Path.Combine(directory, filename)))
            {
                // Registers the leaf in the parent's child list; the parent's addChildren is
                // emitted later in Write, after this assignment.
                currentDatabaseChildren += (string.IsNullOrEmpty(currentDatabaseChildren)) ? string.Format("f{0}_{1}", roots, childIndex) : string.Format(",f{0}_{1}", roots, childIndex);
                js.WriteLine("f{0}_{1} = gFld(\"{2}\", \"{3}/{4}\")", roots, childIndex, FixStringForJavaScript(title), Path.GetFileName(directory), filename);
            }
        }

        /// <summary>Writes children of a Database node, but with an extra level for the schemas.</summary>
        /// <param name="directory">Directory of the document.</param>
        /// <param name="currentDatabaseChildren">comma delimited list of functions to call to add the child pages (eg f0_0,f0_1).</param>
        /// <param name="xml">the xml node to process.</param>
        /// <param name="xpath">the xpath of the nodes to process.</param>
        /// <param name="childIndex">The child index for this overall database document.</param>
        /// <param name="title">The title to display in the tree.</param>
        /// <param name="summaryPage">The shortname of the HTML that contains a full summary.</param>
        /// <param name="prefix">The file prefix of the detailed document.</param>
        /// <param name="xtypeInAttribute">Whether the xtype is in the rootname or the childname.</param>
        private void WriteSchemaScopedChildren(string directory, ref string currentDatabaseChildren, XmlDocument xml, string xpath, int childIndex, string title, string summaryPage, string prefix, bool xtypeInAttribute, Platform platform)
        {
            // Builds three levels: f{N}_{c} for the category, f{N}_{c}_{s} per schema and
            // f{N}_{c}_{s}_{k} per object, with s and k counted from 0.
            bool childFolderStarted = false;

            // Both attributes are required here; a missing one makes SelectSingleNode return null
            // and Value throw.
            string databaseName = xml.SelectSingleNode("/database/@name").Value;

            string serverName = xml.SelectSingleNode("/database/@server").Value;

            // each schema has child nodes for each object type
            string lastSchemaName = string.Empty;
            string thisSchemaChildren = string.Empty;
            string thisSchemaVar = string.Empty;
            // Starts at -1 so the first schema seen gets index 0.
            int currentSchema = -1;

            int schemaChildren = 0;

            XPathNavigator xpathNavigator = xml.CreateNavigator();
            XPathExpression xpathWithSortRule = xpathNavigator.Compile(xpath);
            // Sorting by @name is what keeps objects of one schema together, since a schema is
            // detected only by a change from the previous object's schema part.
            xpathWithSortRule.AddSort("@name", System.Xml.XPath.XmlSortOrder.Ascending, System.Xml.XPath.XmlCaseOrder.None, "", System.Xml.XPath.XmlDataType.Text);
            XPathNodeIterator iter = xpathNavigator.Select(xpathWithSortRule);

            while (iter.MoveNext())
            {
                string name = iter.Current.GetAttribute("name","");
                string xtype = xtypeInAttribute ? iter.Current.GetAttribute("xtype", "") : iter.Current.Name;
                // Excluded objects are skipped before any output, so if every object is excluded
                // no category folder is written at all.
                if (!Util.IsObjectExcluded(name, xtype, databaseName, serverName, platform, configXml, xml))
                {

                    if (!childFolderStarted)
                    {
                        js.WriteLine("f{0}_{1} = gFld(\"{2}\", \"{3}/{4}\")", roots, childIndex, FixStringForJavaScript(title), Path.GetFileName(directory), summaryPage);
                        currentDatabaseChildren += (string.IsNullOrEmpty(currentDatabaseChildren)) ? string.Format("f{0}_{1}", roots, childIndex) : string.Format(",f{0}_{1}", roots, childIndex);
                        childFolderStarted = true;
                    }

                    string schemaName = Util.ParseName(name, 0, platform);
                    // A schema change flushes the previous schema's addChildren, opens a new
                    // schema folder with an empty link and resets the per-schema counter. With
                    // schema parts S, S, T under f1_0 the output is f1_0_0 = S, f1_0_0_0,
                    // f1_0_0_1, f1_0_0.addChildren([f1_0_0_0,f1_0_0_1]), f1_0_1 = T, f1_0_1_0.
                    if (schemaName != lastSchemaName)
                    {
                        if (!string.IsNullOrEmpty(thisSchemaChildren))
                        {
                            js.WriteLine("f{0}_{1}_{2}.addChildren([{3}])", roots, childIndex, currentSchema, thisSchemaChildren);
                        }

                        currentSchema++;
                        lastSchemaName = schemaName;
                        thisSchemaChildren = string.Empty;
                        schemaChildren = 0;
                        js.WriteLine("f{0}_{1}_{2} = gFld(\"{3}\", \"\")", roots, childIndex, currentSchema, FixStringForJavaScript(schemaName));
                        // Collects every schema folder name for the category's addChildren written
                        // after the loop.
                        thisSchemaVar += string.IsNullOrEmpty(thisSchemaVar) ? string.Format("f{0}_{1}_{2}", roots, childIndex, currentSchema) : string.Format(",f{0}_{1}_{2}", roots, childIndex, currentSchema);
                    }

                    string currentNodeName = string.Format("f{0}_{1}_{2}_{3}", roots, childIndex, currentSchema, schemaChildren);

                    // The label is part 1 of the parsed name, while the link uses the whole name
                    // as <dir>/<prefix><fixed-up full name>.htm.
                    js.WriteLine("{0} = gFld(\"{1}\", \"{2}/{3}\")",
                        currentNodeName, FixStringForJavaScript(Util.ParseName(name, 1, platform)), Path.GetFileName(directory), prefix + Util.FixUpFileName(name) + ".htm");

                    if (!string.IsNullOrEmpty(thisSchemaChildren))
                    {
                        thisSchemaChildren += ",";
                    }

                    thisSchemaChildren += currentNodeName;

                    schemaChildren++;
                }
            }

            // add the schema nodes to the folder
            if (!string.IsNullOrEmpty(thisSchemaVar))
            {
                // The category's addChildren comes before the last schema's; every variable it
                // names is already assigned above, so the order holds.
                js.WriteLine("f{0}_{1}.addChildren([{2}])", roots, childIndex, thisSchemaVar);
            }

            // the last schema still needs its children added
            if (!string.IsNullOrEmpty(thisSchemaChildren))
            {
                // The final schema never meets a following schema change, so its children are
                // attached here; in the S, S, T example this writes
                // f1_0_1.addChildren([f1_0_1_0]).
                js.WriteLine("f{0}_{1}_{2}.addChildren([{3}])", roots, childIndex, currentSchema, thisSchemaChildren);
            }
        }

        /// <summary>Write a folder and all of its children, detailed info stored in a javascript variable.</summary>
        /// <param name="directory">the HTML directory of the documents to link to.</param>
        /// <param name="currentDatabaseChildren">comma delimited list of functions to call to add the child pages (eg f0_0,f0_1).</param>
        /// <param name="xml">the xml node to process.</param>
        /// <param name="xpath">the xpath of the nodes to process.</param>
        /// <param name="childIndex">The child index for this overall database document.</param>
        /// <param name="title">The title to display in the tree.</param>
        /// <param name="summaryPage">The shortname of the HTML that contains a full summary.</param>
        /// <param name="prefix">The file prefix of the detailed document.</param>
        /// <param name="xtypeInAttribute">Whether the xtype is in the rootname or the childname.</param>
        private void WriteChildren(string directory, ref string currentDatabaseChildren, XmlDocument xml, string xpath, int childIndex, string title, string summaryPage, string prefix, bool xtypeInAttribute, Platform platform)
        {
            // Flat variant: a category folder f{N}_{c} with objects f{N}_{c}_{k}, taken in
            // document order of the selected name attributes rather than sorted.
            bool childFolderStarted = false;
            XmlNodeList children = xml.SelectNodes(xpath);   // e.g. /database/procedure[@xtype='P' or @xtype='X' or @xtype='PC']/@name

            // Accepts @name or the capitalised @Name used by report and analysis documents; if
            // neither exists, reading Value throws.
            string databaseName = xml.SelectSingleNode("/database/@name") != null ? xml.SelectSingleNode("/database/@name").Value : xml.SelectSingleNode("/database/@Name").Value;
            // The server attribute is optional here, and a missing one passes null to the
            // exclusion check.
            XmlNode serverNameNode = xml.SelectSingleNode("/database/@server | /database/@Server");
            string serverName = serverNameNode != null ? serverNameNode.Value : null;

            string childrenName = string.Empty;
            int childrenCount = 0;
            for (int i = 0; i < children.Count; i++)
            {
                string name = children[i].Value;
                // Every xpath passed in this file selects name attributes, so the cast to
                // XmlAttribute holds and OwnerElement is the object's element.
                string xtype = xtypeInAttribute ? ((XmlAttribute)children[i]).OwnerElement.GetAttribute("xtype") : ((XmlAttribute)children[i]).OwnerElement.Name;
                if (!Util.IsObjectExcluded(name, xtype, databaseName, serverName, platform, configXml, xml))
                {
                    if (!childFolderStarted)
                    {
                        js.WriteLine("f{0}_{1} = gFld(\"{2}\", \"{3}/{4}\")", roots, childIndex, FixStringForJavaScript(title), Path.GetFileName(directory), summaryPage);
                        currentDatabaseChildren += (string.IsNullOrEmpty(currentDatabaseChildren)) ? string.Format("f{0}_{1}", roots, childIndex) : string.Format(",f{0}_{1}", roots, childIndex);
                        childFolderStarted = true;
                    }

                    string title2 = name;
                    // shortNames only shortens labels of indexes and triggers, with different
                    // flags for each; the link always uses the full name.
                    if (shortNames)
                    {
                        if (prefix == "index_")
                        {
                            title2 = Util.StripSchemaAndDelimiters(title2, true, true);
                        }
                        else if (prefix == "trigger_")
                        {
                            title2 = Util.StripSchemaAndDelimiters(title2, true, false);
                        }
                    }

                    string currentNodeName = string.Format("f{0}_{1}_{2}", roots, childIndex, childrenCount); // e.g. f1_4_3 - node 4 child 3 of node 1

                    // Labels are escaped for JavaScript; file names are the category prefix plus
                    // the name after Util.FixUpFileName, for example sp_ plus the fixed-up
                    // procedure name.
                    js.WriteLine("{0} = gFld(\"{1}\", \"{2}/{3}\")",
                        currentNodeName, FixStringForJavaScript(title2), Path.GetFileName(directory), prefix + Util.FixUpFileName(name) + ".htm");

                    if (!string.IsNullOrEmpty(childrenName))
                        childrenName +=",";

                    childrenName += currentNodeName;

                    childrenCount++;

                    // Packages get a further level listing procedures and user-defined types whose
                    // owner and object_name match the two parts of the package name.
                    if (prefix == "package_")
                    {
                        WriteSubChildren(name, directory, xml, currentNodeName, "/database/procedure[@owner={0} and @object_name={1}] | /database/userDefinedType[@owner={0} and @object_name={1}]");
                    }
                }
            }

            // The category's addChildren is written only when some object survived exclusion.
            if (!string.IsNullOrEmpty(childrenName))
            {
                js.WriteLine("f{0}_{1}.addChildren([{2}])", roots, childIndex, childrenName);
            }
        }

        /// <summary>
        /// Writes submenus for a package (procedures and UDT's).
        /// </summary>
        /// <param name="parentName">The a.b parent string (e.g. dbo.Summer).</param>
        /// <param name="directory">the output directory.</param>
        /// <param name="xml">the current XML.</param>
        /// <param name="parentNode">The ordinal node string (e.g. f0_2_1)</param>
        /// <param name="subChildrenXpath">The expression to use to find sub children.</param>
        private void WriteSubChildren(string parentName, string directory, XmlDocument xml, string parentNode, string subChildrenXpath)
        {
            int childrenCount = 0;
            string childrenName = string.Empty;

            // Splits the package name on dots and uses only the first two parts as owner and
            // object name: dbo.Summer gives dbo and Summer, and a name without a dot adds no
            // children.
            string[] x = parentName.Split('.');
            if (x.Length > 1)
            {
                // Both parts are quoted by Util.FixStringForXpathAttribute before being
                // substituted into the {0} and {1} slots of the template.
                XmlNodeList subChildren = xml.SelectNodes(string.Format(subChildrenXpath, Util.FixStringForXpathAttribute(x[0]),
                    Util.FixStringForXpathAttribute(x[1])));

                for (int shortcut = 0; shortcut < subChildren.Count; shortcut++)
                {
                    string name = ((XmlElement)subChildren[shortcut]).GetAttribute("name");
                    string xtype = ((XmlElement)subChildren[shortcut]).GetAttribute("xtype");

                    // Elements lacking a name or xtype are skipped without using a number, so
                    // child indexes stay dense from 0.
                    if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(xtype))
                    {
                        string currentNodeName = string.Format("{0}_{1}", parentNode, childrenCount); // e.g. f1_4_3
                        js.WriteLine("{0} = gFld(\"{1}\", \"{2}/{3}\")",
                            currentNodeName, FixStringForJavaScript(name), Path.GetFileName(directory), Util.GetFilePrefixFromXtype(xtype) + Util.FixUpFileName(name) + ".htm");

                        if (!string.IsNullOrEmpty(childrenName))
                            childrenName += ",";

                        childrenName += currentNodeName;

                        childrenCount++;
                    }
                }
            }

            // The parent package node gets addChildren only when at least one child was written.
            if (!string.IsNullOrEmpty(childrenName))
            {
                js.WriteLine("{0}.addChildren([{1}])", parentNode, childrenName);
            }
        }

        /// <summary>
        /// Frameset page with a 200-pixel tree frame named treeframe and a content frame named
        /// basefrm; the braces of the empty op function are doubled so string.Format leaves them
        /// intact.
        /// </summary>
        private static string framehtml =
@"
<HTML>
 <HEAD>
  <meta http-equiv=""Content-Type"" content=""text/html; charset=utf-8""/>
  <TITLE>{0}</TITLE>
  <SCRIPT>
   function op() {{ }}
  </SCRIPT>
 </HEAD>
 <FRAMESET COLS=""200,*""> 
   <FRAME SRC=""tree_{1}.htm"" name=""treeframe""> 
   <FRAME SRC=""{2}"" name=""basefrm""> 
 </FRAMESET> 
</HTML>";

        /// <summary>
        /// Tree page: the generated script is loaded after ua.js and ftiens4.js because it calls
        /// gFld, which it never defines itself, and initializeDocument is called inline in the body
        /// once all three scripts have loaded.
        /// </summary>
        private static string treehtml =
@"
<HTML>
 <HEAD>
  <meta http-equiv=""Content-Type"" content=""text/html; charset=utf-8""/>
  <style>
   BODY {{ background-color: white }}
   TD {{ font-size:9pt; font-family:verdana,helvetica; text-decoration: none; white-space:nowrap; }}
   A {{ text-decoration: none; color: black }}
  </style>
  <script src=""script/ua.js""></script>
  <script src=""script/ftiens4.js""></script>
  <script src=""script/tree_{0}.js""></script>
 </HEAD>
 <BODY topmargin=""16"" marginheight=""16"">
 <SCRIPT>initializeDocument()</SCRIPT>
  <NOSCRIPT>
    A tree for site navigation will open here if you enable JavaScript in your browser.
  </NOSCRIPT>
 </BODY>
</HTML>";

    }
}
