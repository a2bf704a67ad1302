/*
 * Builds the whole output from the database XML files written earlier. GenerateDocumentation first
 * normalises ChmName and creates the output folders. It then groups the XML paths by platform,
 * taking the platform from the folder name before its first dot, and can add an all-objects model
 * for each database. Next it draws the GraphViz diagrams from a copy of the SqlSpec section,
 * writes each database's pages, the model pages and the navigation tree in a fixed order, and
 * builds the CHM from the tree script when the HTML Help compiler exists. DiagramsOnly stops after
 * the diagrams and their pages. chmFilePath and htmlFilePath, set along the way, choose the path
 * named in the final message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
    /// <summary>
    /// The second stage: the output folders, the pages of each database, the data model diagrams,
    /// the navigation tree and the CHM.
    /// </summary>
    internal partial class DatabaseSpecGenerator
    {
        #region Documentation

        /// <summary>
        /// Writes the documentation from the database XML files saved by the first stage.
        /// </summary>
        partial void GenerateDocumentation()
        {
            // the tree and CHM files are named after ChmName: "if you leave it blank, I'll choose
            // one for you"
            if (string.IsNullOrEmpty(ChmName))
            {
                // A null or empty name falls back to "default", so the extension strip below only
                // ever runs on a name the user gave.
                ChmName = "default";
            }
            else if (ChmName.EndsWith(".chm", StringComparison.OrdinalIgnoreCase))
            {
                // The match ignores case, so "Sales.CHM" becomes "Sales"; CompileChm appends
                // ".chm" again when it names the compiled file.
                ChmName = ChmName.Substring(0, ChmName.Length - 4);
            }

            // the tree, the diagrams and the external object pages write into these folders but
            // never create them
            foreach (string folder in new string[] { "script", "images", "models", "ExternalObjects" })
            {
                // Directory.CreateDirectory also creates OutputDirectory itself when needed and
                // does nothing for a folder that already exists, so repeated runs into the same
                // output are fine.
                Directory.CreateDirectory(Path.Combine(OutputDirectory, folder));
            }
            // The scripts are extracted before the DiagramsOnly check, so they land in the script
            // folder even when only diagrams are wanted.
            Util.ExtractFileResourceToFileSystem("Syrenor.SqlSpec.misc.ua.js", "ua.js", Path.Combine(OutputDirectory, "script"));
            Util.ExtractFileResourceToFileSystem("Syrenor.SqlSpec.misc.ftiens4.js", "ftiens4.js", Path.Combine(OutputDirectory, "script"));

            // With neither a database XML file nor a custom contents item that has a non-empty
            // name, the run ends here, and the message carries true like the finishing messages
            // below.
            if (databaseXmlPaths.Count == 0 && configInfo.SelectNodes("/configInfo/SqlSpec/customContents/item[string-length(@name)!=0]").Count == 0)
            {
                // the tree needs a root to hang anything on
                OnProgress(new ProgressEventArgs(strings.error_NoConnectionStrings, true));
                return;
            }

            // ConnectedGraphViz reads the project file's definitions from the root SqlSpec
            XmlDocument projectXml = new XmlDocument();
            // A deep copy of the SqlSpec section becomes the root of projectXml.
            // AddAllObjectsModel then adds each generated model to both this copy and configInfo.
            projectXml.AppendChild(projectXml.ImportNode(configInfo.SelectSingleNode("/configInfo/SqlSpec"), true));

            // per platform, in the order the platforms first appear: the database folders, names,
            // server names and XML paths
            List<Platform> platforms = new List<Platform>();
            // Each platform maps to four parallel lists: 0 the database folder, 1 the database
            // name (the XML file name without extension), 2 the server name, 3 the XML path. The
            // same index in all four describes one database.
            Dictionary<Platform, List<string>[]> databases = new Dictionary<Platform, List<string>[]>();
            foreach (string xmlPath in databaseXmlPaths)
            {
                string dir = Path.GetDirectoryName(xmlPath);
                // The folder part before the first dot must be a Platform member name, for example
                // "SqlServer" in "SqlServer.x"; Enum.Parse throws on anything else.
                Platform platform = (Platform)Enum.Parse(typeof(Platform), Path.GetFileName(dir).Split('.')[0]);
                XmlDocument xml = new XmlDocument();
                xml.Load(xmlPath);
                // The union accepts the attribute in either spelling. A database without it gets
                // an empty server name, which later drops server names from the tree for its whole
                // platform.
                XmlNode server = xml.SelectSingleNode("/database/@server | /database/@Server");
                string serverName = server != null ? server.Value : string.Empty;

                if (!databases.ContainsKey(platform))
                {
                    // platforms keeps the order in which platforms first appear, so the tree lists
                    // them in the order of databaseXmlPaths.
                    platforms.Add(platform);
                    databases[platform] = new List<string>[] { new List<string>(), new List<string>(), new List<string>(), new List<string>() };
                }
                databases[platform][0].Add(dir);
                databases[platform][1].Add(Path.GetFileNameWithoutExtension(xmlPath));
                databases[platform][2].Add(serverName);
                databases[platform][3].Add(xmlPath);

                if (GraphAllObjects)
                {
                    // The model is named after the database folder, and its database element after
                    // the XML file name.
                    AddAllObjectsModel(projectXml, xml, platform, Path.GetFileName(dir), Path.GetFileNameWithoutExtension(xmlPath), serverName);
                }
            }

            // Diagrams are drawn before the DiagramsOnly exit and before any page, and they
            // include the all-objects models added above.
            DrawDiagrams(projectXml);
            // The same encoding writes the model pages, the tree and the CHM sitemap files.
            Encoding encoding = Encoding.GetEncoding(Charset);
            if (DiagramsOnly)
            {
                // the diagrams and their pages, nothing else
                WriteModelPages(encoding);
                // In this mode the finishing message points at the models folder instead of a tree
                // page or CHM.
                OnProgress(new ProgressEventArgs(string.Format(strings.msg_FinishedYourOutputIsHere, Path.Combine(OutputDirectory, "models")), true));
                return;
            }

            foreach (string xmlPath in databaseXmlPaths)
            {
                // Every database's pages exist before the tree is built.
                WriteDatabasePages(xmlPath);
            }

            // DefaultTopic wins. Otherwise the first database's folder is used, giving for example
            // "SqlServer.x/default.htm"; with only custom contents the value is empty.
            string rightPage = !string.IsNullOrEmpty(DefaultTopic) ? DefaultTopic
                : databaseXmlPaths.Count > 0 ? Path.GetFileName(Path.GetDirectoryName(databaseXmlPaths[0])) + "/default.htm" : string.Empty;

            // The builder is disposed when the block ends, after WriteTreeHtml. The tree sections
            // are written in the order of the calls inside the block.
            using (JavascriptTreeBuilder tree = new JavascriptTreeBuilder(OutputDirectory, configInfo, ChmName, HideServerNames, ShortNames, WhatsNewHours, DocumentDetail, encoding))
            {
                tree.RootName = RootName;
                tree.SelectedNodeColor = SelectedNodeColor;
                tree.WritePreamble();
                foreach (Platform platform in platforms)
                {
                    // a platform without server names gets labels without them
                    List<string> serverNames = databases[platform][2].Contains(string.Empty) ? null : databases[platform][2];
                    tree.Write(databases[platform][0], databases[platform][1], serverNames, platform);
                }
                if (databases.ContainsKey(Platform.SqlServer))
                {
                    // Only SQL Server gets server-scoped nodes, and it receives all four lists,
                    // including server names that may be blank.
                    tree.WriteServerScopedStuff(databases[Platform.SqlServer][0], databases[Platform.SqlServer][1], databases[Platform.SqlServer][2], databases[Platform.SqlServer][3], Platform.SqlServer);
                }
                // Model pages are written here, before tree.WriteModels adds their nodes.
                WriteModelPages(encoding);
                tree.WriteModels();
                // External object pages are written only when the project lists object elements,
                // but WriteExternalObjects is called either way.
                if (configInfo.SelectNodes("/configInfo/object").Count > 0)
                {
                    OnProgress(new ProgressEventArgs(strings.msg_GeneratingExternalObjects));
                    WriteExternalObjectPages();
                }
                tree.WriteExternalObjects();
                tree.WriteCustomContents();
                tree.WritePostamble();
                tree.WriteTreeHtml(rightPage);
                // Kept so the final message has a path when no CHM gets built.
                htmlFilePath = tree.HtmlFilePath;
            }
            OnProgress(new ProgressEventArgs(strings.msg_FinishedGeneratingHtmlFiles));

            // Without a compiler path, or with a path to a missing file, the CHM step is skipped
            // without any message.
            if (!string.IsNullOrEmpty(HtmlHelpCompilerPath) && File.Exists(HtmlHelpCompilerPath))
            {
                CompileChm(rightPage, encoding);
            }

            // A successful CompileChm leaves the CHM's full path in chmFilePath, which this
            // message prefers over the tree's HTML page.
            OnProgress(new ProgressEventArgs(string.Format(strings.msg_FinishedYourOutputIsHere, chmFilePath.Length > 0 ? chmFilePath : htmlFilePath), true));
        }

        #endregion

        #region Diagrams

        /// <summary>
        /// Adds to the project's models one model of all the tables, views and routines of a
        /// database, for GraphAllObjects.
        /// </summary>
        private void AddAllObjectsModel(XmlDocument projectXml, XmlDocument xml, Platform platform, string modelName, string databaseName, string serverName)
        {
            // The element nesting is model > server > database > object. It is built once in
            // projectXml and then deep-imported into both documents.
            XmlElement model = projectXml.CreateElement("model");
            model.SetAttribute("name", modelName);
            XmlElement server = projectXml.CreateElement("server");
            server.SetAttribute("name", serverName);
            server.SetAttribute("type", platform.ToString());
            XmlElement database = projectXml.CreateElement("database");
            database.SetAttribute("name", databaseName);
            // AppendChild returns the node it appended, so this one chain hangs server under model
            // and database under server.
            model.AppendChild(server).AppendChild(database);

            // the tables, views and routines, whose columns, keys and dependencies the diagrams
            // draw; the first stage left the excluded objects out
            foreach (XmlElement element in xml.SelectNodes("/database/table[@name and @xtype] | /database/procedure[@name and @xtype]"))
            {
                string name = element.GetAttribute("name");
                string xtype = element.GetAttribute("xtype");
                // Only elements whose xtype gives a non-empty file prefix become objects of the
                // model; the rest are left out.
                if (Util.GetFilePrefixFromXtype(xtype).Length > 0)
                {
                    XmlElement obj = projectXml.CreateElement("object");
                    obj.SetAttribute("xtype", xtype);
                    obj.SetAttribute("name", name);
                    database.AppendChild(obj);
                }
            }

            // the tree and the model pages read the models from configInfo
            foreach (XmlDocument doc in new XmlDocument[] { projectXml, configInfo })
            {
                // Both documents are searched with "//SqlSpec", because SqlSpec is the root of
                // projectXml and sits under configInfo in the other. The first model added creates
                // the models element, and later models reuse it.
                XmlNode models = doc.SelectSingleNode("//SqlSpec/models");
                if (models == null)
                {
                    models = doc.SelectSingleNode("//SqlSpec").AppendChild(doc.CreateElement("models"));
                }
                // ImportNode makes a separate deep copy for each document, including projectXml
                // itself, so each document gets its own copy of the model.
                models.AppendChild(doc.ImportNode(model, true));
            }
        }

        /// <summary>
        /// Draws each model of the project in the three styles with GraphViz.
        /// </summary>
        private void DrawDiagrams(XmlDocument projectXml)
        {
            // The models come from projectXml, so both the project's own models and any
            // GraphAllObjects models are drawn.
            XmlNodeList models = projectXml.SelectNodes("/SqlSpec/models/model");
            if (models.Count == 0 || !UseGraphViz)
            {
                return;
            }
            // When dot.exe is missing, no image is drawn and WriteModelPages later writes "No
            // diagram was drawn." on every model page.
            if (!File.Exists(Path.Combine(GraphVizBinPath, "dot.exe")))
            {
                OnProgress(new ProgressEventArgs(string.Format("GraphViz was not found ({0}), so no diagrams are drawn.", Path.Combine(GraphVizBinPath, "dot.exe")), true));
                return;
            }

            OnProgress(new ProgressEventArgs(strings.msg_GeneratingDataModels));
            ConnectedGraphViz graphViz = new ConnectedGraphViz(OutputDirectory, GraphVizBinPath);
            // GraphViz progress messages are passed on to this generator's own Progress listeners.
            graphViz.Progress += delegate(object sender, ProgressEventArgs e) { OnProgress(e); };
            foreach (XmlElement model in models)
            {
                OnProgress(new ProgressEventArgs(string.Format(strings.msg_GeneratingDataModelDiagram, model.GetAttribute("name"))));
                // Each model is rendered once per style. The pages, suffixes and labels arrays in
                // WriteModelPages list the three styles in this same order.
                foreach (DiagramStyle style in new DiagramStyle[] { DiagramStyle.IconsOnly, DiagramStyle.KeyColumnsOnly, DiagramStyle.AllColumns })
                {
                    graphViz.Render(model.OuterXml, projectXml, style);
                }
            }
        }

        /// <summary>
        /// Writes models/allDataModels.htm and the three pages of each model that the tree links,
        /// each showing its diagram when GraphViz drew one.
        /// </summary>
        private void WriteModelPages(Encoding encoding)
        {
            // Models are read from configInfo, which AddAllObjectsModel has also filled. With no
            // models, not even allDataModels.htm is written.
            XmlNodeList models = configInfo.SelectNodes("/configInfo/SqlSpec/models/model");
            if (models.Count == 0)
            {
                return;
            }

            // These three arrays go together by index: the page name part, the image suffix and
            // the link text of each style.
            string[] pages = { "simple", "compact", "detailed" };
            string[] suffixes = { "_iconsOnly", "_compact", "_detailed" };
            string[] labels = { "icons only", "compact", "detailed" };
            StringBuilder list = new StringBuilder();

            foreach (XmlElement model in models)
            {
                string name = model.GetAttribute("name");
                // m is used in both the page names and the image names, so a page and its diagram
                // share one form of the model name.
                string m = Util.FixUpFileName(name);
                StringBuilder links = new StringBuilder();
                for (int i = 0; i < pages.Length; i++)
                {
                    // For a model whose fixed-up name is "Sales", this builds the links
                    // model_simple_Sales.htm | model_compact_Sales.htm | model_detailed_Sales.htm.
                    // The index list and the top of each of the three pages both show them.
                    links.AppendFormat("{0}<a href=\"model_{1}_{2}.htm\">{3}</a>", i > 0 ? " | " : "", pages[i], m, labels[i]);
                }
                list.AppendFormat("<li>{0}: {1}</li>\r\n", WebUtility.HtmlEncode(name), links);

                for (int i = 0; i < pages.Length; i++)
                {
                    string image = Path.Combine(OutputDirectory, Path.Combine("images", m + suffixes[i]));
                    // An image is shown only when its PNG exists. The .map file's text is embedded
                    // as-is right after the img, for the usemap reference that shares its name.
                    string diagram = File.Exists(image + ".png")
                        ? string.Format("<img src=\"../images/{0}{1}.png\" usemap=\"#{0}{1}\" border=\"0\"/>\r\n{2}", m, suffixes[i], File.Exists(image + ".map") ? File.ReadAllText(image + ".map") : string.Empty)
                        : "<p>No diagram was drawn.</p>";
                    WriteModelPage(Path.Combine(OutputDirectory, Path.Combine("models", string.Format("model_{0}_{1}.htm", pages[i], m))), name, "<p>" + links + "</p>\r\n" + diagram, encoding);
                }
            }
            // The index page's links are relative, which works because it lives in the same models
            // folder as the pages it links.
            WriteModelPage(Path.Combine(OutputDirectory, Path.Combine("models", "allDataModels.htm")), strings.DataModels, "<ul>\r\n" + list + "</ul>", encoding);
        }

        /// <summary>Writes one page of the models folder.</summary>
        private void WriteModelPage(string path, string title, string body, Encoding encoding)
        {
            // Any existing page is overwritten. The title is HTML-encoded, but the body is written
            // as raw HTML.
            using (StreamWriter sw = new StreamWriter(path, false, encoding))
            {
                sw.WriteLine("<html>\r\n<head>\r\n<meta http-equiv=\"Content-Type\" content=\"text/html; charset={0}\"/>\r\n<title>{1}</title>\r\n</head>\r\n<body>\r\n<h2>{1}</h2>\r\n{2}\r\n</body>\r\n</html>",
                    encoding.WebName, WebUtility.HtmlEncode(title), body);
            }
        }

        #endregion

        #region CHM

        /// <summary>
        /// Writes the HTML Help project, contents and index, and compiles them with
        /// HtmlHelpCompilerPath into the CHM.
        /// </summary>
        private void CompileChm(string rightPage, Encoding encoding)
        {
            // chmName also picks the tree script read below (tree_<chmName>.js), so it has to
            // match the name the tree builder wrote.
            string chmName = Util.FixUpFileName(ChmName);
            string[] auxiliaryFiles = { chmName + ".hhp", chmName + ".hhc", chmName + ".hhk" };

            // the contents mirror the tree: read back its gFld and addChildren lines
            string treeJs = File.ReadAllText(Path.Combine(OutputDirectory, Path.Combine("script", "tree_" + chmName + ".js")));
            Dictionary<string, string[]> nodes = new Dictionary<string, string[]>();
            Dictionary<string, string[]> children = new Dictionary<string, string[]>();
            // This matches lines like `id = gFld("text", "page")`, whose quoted parts may hold
            // backslash escapes. Group 1 is the node id, group 2 its text and group 3 its page.
            // When the same id appears twice, the later line wins.
            foreach (Match match in Regex.Matches(treeJs, "^\\s*(\\w+) = gFld\\(\"((?:[^\"\\\\]|\\\\.)*)\",\\s*\"((?:[^\"\\\\]|\\\\.)*)\"\\)", RegexOptions.Multiline))
            {
                // A backslash followed by any character is replaced by that character. For
                // example, \" becomes " and \\ becomes \.
                nodes[match.Groups[1].Value] = new string[] { Regex.Replace(match.Groups[2].Value, "\\\\(.)", "$1"), Regex.Replace(match.Groups[3].Value, "\\\\(.)", "$1") };
            }
            foreach (Match match in Regex.Matches(treeJs, "^\\s*(\\w+)\\.addChildren\\(\\[([\\w,]*)\\]\\)", RegexOptions.Multiline))
            {
                // This matches lines like `parent.addChildren([a,b,c])` and maps the parent id to
                // ["a","b","c"]. Only word characters and commas may appear between the brackets.
                children[match.Groups[1].Value] = match.Groups[2].Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }

            StringBuilder contents = new StringBuilder();
            // The contents start from the id "foldersTree". Nodes not reachable from it are
            // missing from the contents but still appear in the index.
            WriteSitemapNode(contents, "foldersTree", nodes, children);
            List<string[]> keywords = new List<string[]>();
            foreach (string[] node in nodes.Values)
            {
                // The index takes every node that has a page, sorted by text without regard to
                // case; entries with the same text are all kept.
                if (node[1].Length > 0)
                {
                    keywords.Add(node);
                }
            }
            keywords.Sort(delegate(string[] a, string[] b) { return string.Compare(a[0], b[0], StringComparison.OrdinalIgnoreCase); });
            StringBuilder index = new StringBuilder();
            foreach (string[] keyword in keywords)
            {
                index.AppendLine(SitemapEntry(keyword));
            }

            StringBuilder project = new StringBuilder();
            // The project names the contents and index files and the default topic, with slashes
            // turned into backslashes ("SqlServer.x/default.htm" becomes
            // "SqlServer.x\default.htm"). RootName is used as the title.
            project.AppendFormat("[OPTIONS]\r\nCompatibility=1.1 or later\r\nCompiled file={0}.chm\r\nContents file={1}\r\nIndex file={2}\r\nDefault topic={3}\r\nDisplay compile progress=No\r\nLanguage={4}\r\nTitle={5}\r\n\r\n[FILES]\r\n",
                chmName, auxiliaryFiles[1], auxiliaryFiles[2], rightPage.Replace('/', '\\'), ChmLanguage, RootName);
            foreach (string file in Directory.GetFiles(OutputDirectory, "*", SearchOption.AllDirectories))
            {
                // Only web files found anywhere under the output folder are listed. The auxiliary
                // files and .dot files do not match the pattern.
                if (Regex.IsMatch(Path.GetExtension(file), "^\\.(htm|html|css|js|png|gif|jpg)$", RegexOptions.IgnoreCase))
                {
                    // Paths are relative to OutputDirectory with backslashes. For example,
                    // "C:\out\models\a.htm" under "C:\out" becomes "models\a.htm".
                    project.AppendLine(file.Substring(OutputDirectory.Length).TrimStart(Path.DirectorySeparatorChar, '/').Replace('/', '\\'));
                }
            }

            // One template serves both the contents and the index: {0} takes the charset name and
            // {1} the entries.
            const string sitemap = "<!DOCTYPE HTML PUBLIC \"-//IETF//DTD HTML//EN\">\r\n<HTML>\r\n<HEAD>\r\n<meta http-equiv=\"Content-Type\" content=\"text/html; charset={0}\">\r\n</HEAD>\r\n<BODY>\r\n<OBJECT type=\"text/site properties\">\r\n<param name=\"ImageType\" value=\"Folder\">\r\n</OBJECT>\r\n<UL>\r\n{1}</UL>\r\n</BODY>\r\n</HTML>\r\n";
            // the compiler reads "[OPTIONS]" from the first byte: no byte order mark
            Encoding projectEncoding = encoding is UTF8Encoding ? new UTF8Encoding(false) : encoding;
            // The contents and index are also written with projectEncoding, so they carry no byte
            // order mark either.
            File.WriteAllText(Path.Combine(OutputDirectory, auxiliaryFiles[0]), project.ToString(), projectEncoding);
            File.WriteAllText(Path.Combine(OutputDirectory, auxiliaryFiles[1]), string.Format(sitemap, encoding.WebName, contents), projectEncoding);
            File.WriteAllText(Path.Combine(OutputDirectory, auxiliaryFiles[2]), string.Format(sitemap, encoding.WebName, index), projectEncoding);

            OnProgress(new ProgressEventArgs(string.Format(strings.msg_CompilingChm, chmName + ".chm")));
            int exitCode;
            using (Process hhc = new Process())
            {
                hhc.StartInfo.FileName = HtmlHelpCompilerPath;
                // The project file is quoted and given without a path, so the working directory
                // below lets the compiler find it.
                hhc.StartInfo.Arguments = "\"" + auxiliaryFiles[0] + "\"";
                hhc.StartInfo.WorkingDirectory = OutputDirectory;
                hhc.StartInfo.UseShellExecute = false;
                hhc.StartInfo.CreateNoWindow = true;
                hhc.StartInfo.RedirectStandardOutput = true;
                hhc.Start();
                // All standard output is read before WaitForExit, so the compiler cannot stall on
                // a full output pipe; the whole text becomes one progress message.
                OnProgress(new ProgressEventArgs(hhc.StandardOutput.ReadToEnd()));
                hhc.WaitForExit();
                exitCode = hhc.ExitCode;
            }

            // hhc.exe returns 1 when it made the CHM
            string chmPath = Path.Combine(OutputDirectory, chmName + ".chm");
            // Success needs both the exit code and the file on disk. Otherwise chmFilePath stays
            // as it was and the error message reports the exit code.
            if (exitCode == 1 && File.Exists(chmPath))
            {
                chmFilePath = Path.GetFullPath(chmPath);
            }
            else
            {
                OnProgress(new ProgressEventArgs(string.Format(strings.error_HtmlHelpWorkshop, exitCode), true));
            }

            // The project, contents and index files are deleted whether or not compiling
            // succeeded.
            if (DeleteAuxiliaryFiles)
            {
                foreach (string file in auxiliaryFiles)
                {
                    File.Delete(Path.Combine(OutputDirectory, file));
                }
                // and the GraphViz input of the diagrams
                foreach (string file in Directory.GetFiles(Path.Combine(OutputDirectory, "models"), "*.dot"))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>Appends a tree node and its children to the CHM contents.</summary>
        private static void WriteSitemapNode(StringBuilder sb, string id, Dictionary<string, string[]> nodes, Dictionary<string, string[]> children)
        {
            // An id without a gFld line writes no entry of its own, but its children are still
            // nested. An id without an addChildren line is a leaf.
            if (nodes.ContainsKey(id))
            {
                sb.AppendLine(SitemapEntry(nodes[id]));
            }
            if (children.ContainsKey(id))
            {
                sb.AppendLine("<UL>");
                foreach (string child in children[id])
                {
                    WriteSitemapNode(sb, child, nodes, children);
                }
                sb.AppendLine("</UL>");
            }
        }

        /// <summary>One sitemap entry: the text and, when it has one, the page of a node.</summary>
        private static string SitemapEntry(string[] node)
        {
            // Both the text and the page are HTML-encoded, and slashes in the page become
            // backslashes ("x/a.htm" becomes "x\a.htm"). A node with an empty page gets no Local
            // param.
            return string.Format("<LI><OBJECT type=\"text/sitemap\"><param name=\"Name\" value=\"{0}\">{1}</OBJECT>",
                WebUtility.HtmlEncode(node[0]), node[1].Length > 0 ? string.Format("<param name=\"Local\" value=\"{0}\">", WebUtility.HtmlEncode(node[1].Replace('/', '\\'))) : string.Empty);
        }

        #endregion
    }
}
