/*
 * Writes every HTML page of one database, or of the project's external objects, in a single XSLT
 * pass. WriteDatabasePages loads the database XML and walks the pageGroups table to mark each
 * object that gets a page with _page and _list. It then flags the leftover root children with _o
 * and collects descriptions from the extended properties. PrepareElements, WritePlan, the optional
 * pie charts and dependency graphs, and AddObjectLinks add further marks in that order.
 * TransformPages then runs pages.xslt once over the whole document and splits its output into
 * files at the sqlspec-page markers. The lists and titles dictionaries, keyed by summary page file
 * name, carry each summary page from AddToList to WritePlan. pageTransform is loaded once and
 * reused by every later call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Xsl;
using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
    /// <summary>
    /// The page writer: every page the tree links, made by one XSLT stylesheet (misc/pages.xslt)
    /// from a database XML file that this code first marks up. Marks are attributes and elements
    /// whose names start with an underscore: _page (the object's page), _list (its summary
    /// page), _desc (its description), _o (a database-level item shown on default.htm), _html
    /// (colorized code), _c (the columns of a table of rows) and _plan (the summary pages and
    /// the labels).
    /// </summary>
    internal partial class DatabaseSpecGenerator
    {
        #region Page groups

        /// <summary>
        /// The object pages, as JavascriptTreeBuilder.Write and WriteServerScopedStuff link them:
        /// scope, detail flag ("" for always), summary page, file prefix, elements, title (a
        /// strings key or the tree's label), the attribute in the file name and the attribute
        /// holding the xtype ("" for the element name; "-" for no exclusion check). Scope R is
        /// every relational platform, R-X all of those but X.
        /// </summary>
        private static readonly string[][] pageGroups = new string[][]
        {
            new string[] { "ReportServer", "Report", "allReports.htm", "Report_", "/database/Report", "Reports", "Name", "xtype" },
            new string[] { "ReportServer", "DataSource", "allDataSources.htm", "DataSource_", "/database/DataSource", "Data Sources", "Name", "xtype" },
            new string[] { "IntegrationServer", "", "allPackages.htm", "package_", "/database/package", "Packages", "name", "xtype" },
            new string[] { "AnalysisServer", "Cube", "allCubes.htm", "Cube_", "/database/Cube", "Cubes", "Name", "" },
            new string[] { "AnalysisServer", "Dimension", "allDimensions.htm", "Dimension_", "/database/Dimension", "Dimensions", "Name", "" },
            new string[] { "AnalysisServer", "MiningStructure", "allMiningStructures.htm", "MiningStructure_", "/database/MiningStructure", "Mining Structures", "Name", "" },
            new string[] { "AnalysisServer", "DataSourceView", "allDataSourceViews.htm", "DataSourceView_", "/database/DataSourceView", "DataSource Views", "Name", "" },
            new string[] { "AnalysisServer", "DataSource", "allDataSources.htm", "RelationalDataSource_", "/database/RelationalDataSource", "Data Sources", "Name", "" },
            new string[] { "AnalysisServer", "DataSource", "allDataSources.htm", "OlapDataSource_", "/database/OlapDataSource", "Data Sources", "Name", "" },
            new string[] { "AnalysisServer", "Assembly", "allAssemblies.htm", "Assembly_", "/database/Assembly", "Assemblies", "Name", "" },
            new string[] { "AnalysisServer", "Permission", "allDatabasePermissions.htm", "DatabasePermission_", "/database/DatabasePermission", "Database Permissions", "Name", "" },
            new string[] { "AnalysisServer", "Role", "allRoles.htm", "Role_", "/database/Role", "Roles", "Name", "" },
            new string[] { "R", "Table", "allTables.htm", "table_", "/database/table[@xtype='U']", "Tables", "name", "xtype" },
            new string[] { "R", "View", "allViews.htm", "view_", "/database/table[@xtype='V']", "Views", "name", "xtype" },
            new string[] { "R", "Procedure", "allSprocs.htm", "sp_", "/database/procedure[@xtype='P' or @xtype='X' or @xtype='PC']", "StoredProcedures", "name", "xtype" },
            new string[] { "R", "Function", "allUDFs.htm", "udf_", "/database/procedure[@xtype='FN' or @xtype='IF' or @xtype='TF' or @xtype='FS' or @xtype='AF' or @xtype='FT']", "UserDefinedFunctions", "name", "xtype" },
            new string[] { "R", "Rule", "allRules.htm", "rule_", "/database/rule", "Rules", "name", "xtype" },
            new string[] { "R", "Default", "allDefaults.htm", "default_", "/database/default", "Defaults", "name", "xtype" },
            new string[] { "R", "Synonym", "allSynonyms.htm", "synonym_", "/database/synonym", "Synonyms", "name", "xtype" },
            new string[] { "R", "Domain", "allDomains.htm", "domain_", "/database/table[@xtype='DOMAIN']", "Domains", "name", "xtype" },
            new string[] { "R", "UserDefinedType", "allUDTs.htm", "udt_", "/database/userDefinedType", "UserDefinedTypes", "name", "xtype" },
            new string[] { "R", "Trigger", "allTriggers.htm", "trigger_", "/database/table/trigger | /database/trigger", "Triggers", "name", "xtype" },
            new string[] { "R", "Schema", "allSchemas.htm", "schema_", "/database/schema", "Schemas", "name", "xtype" },
            new string[] { "R", "XmlSchemaCollection", "allXmlSchemaCollections.htm", "xsc_", "/database/xml_schema_collection", "XML schema collections", "name", "xtype" },
            new string[] { "R", "Assembly", "allAssemblies.htm", "assembly_", "/database/assembly", "Assemblies", "name", "xtype" },
            new string[] { "R", "AsymmetricKey", "allAsymmetricKeys.htm", "asymmetrickey_", "/database/asymmetric_key", "Asymmetric Keys", "name", "xtype" },
            new string[] { "R", "SymmetricKey", "allSymmetricKeys.htm", "symmetrickey_", "/database/symmetric_key", "Symmetric Keys", "name", "xtype" },
            new string[] { "R", "Certificate", "allCertificates.htm", "certificate_", "/database/certificate", "Certificates", "name", "xtype" },
            new string[] { "R-MySQL", "Index", "allIndexes.htm", "index_", "/database/table/index", "Indexes", "name", "xtype" },
            new string[] { "R-MySQL", "Index", "allJoins.htm", "join_", "/database/table/join", "Joins", "name", "xtype" },
            new string[] { "SqlServer", "Fulltext", "allFullTextCatalogs.htm", "ftc_", "/database/fullTextCatalog", "Full Text Catalogs", "name", "xtype" },
            new string[] { "SqlServer", "Fulltext", "allFullTextIndexes.htm", "fti_", "/database/fullTextIndex", "Full Text Indexes", "name", "xtype" },
            new string[] { "SqlServer", "Partition", "allPartitionFunctions.htm", "pf_", "/database/partitionFunction", "Partition Functions", "name", "xtype" },
            new string[] { "SqlServer", "Partition", "allPartitionSchemes.htm", "ps_", "/database/partitionScheme", "Partition Schemes", "name", "xtype" },
            new string[] { "SqlServer", "", "allJobs.htm", "job_", "/database/job", "Jobs", "id", "-" },
            new string[] { "SqlServer", "", "allEndpoints.htm", "endpoint_", "/database/endpoint", "Endpoints", "name", "-" },
            new string[] { "R-SqlServer", "MaterializedView", "allMViews.htm", "materializedview_", "/database/table[@xtype='MATERIALIZED_VIEW']", "Materialized Views", "name", "xtype" },
            new string[] { "R-SqlServer", "Dimension", "allDimensions.htm", "dimension_", "/database/dimension", "Dimensions", "name", "xtype" },
            new string[] { "R-SqlServer", "Package", "allPackages.htm", "package_", "/database/package", "Packages", "name", "xtype" },
            new string[] { "R-SqlServer", "Sequence", "allSequences.htm", "sequence_", "/database/sequence", "Sequences", "name", "xtype" },
            // SQL Server's policies too, which the tree leaves out; default.htm links them
            new string[] { "R", "Policy", "allPolicies.htm", "policy_", "/database/policy", "Policies", "name", "xtype" },
            new string[] { "R-SqlServer", "MaterializedView", "allMQT.htm", "mqt_", "/database/table[@xtype='MQT']", "Materialized Query Tables", "name", "xtype" },
            new string[] { "R-SqlServer", "Domain", "allDomains.htm", "domain_", "/database/domain", "Domains", "name", "xtype" },
            new string[] { "SqlAnywhere", "Job", "allEvents.htm", "event_", "/database/event", "Events", "name", "xtype" },
        };

        /// <summary>
        /// The SQL Server server-level pages (WriteServerScopedStuff): page, title and elements.
        /// </summary>
        private static readonly string[][] serverPages = new string[][]
        {
            new string[] { "ServerProperties.htm", "ServerProperties", "/database/serverProperty | /database/server" },
            new string[] { "ServerConfiguration.htm", "Server Configuration", "/database/server/ConfigProperty | /database/serverConfiguration" },
            new string[] { "DiskProperties.htm", "Disks", "/database/DiskDrive | /database/LogicalDisk" },
            new string[] { "OperatingSystemProperties.htm", "Operating System", "/database/OperatingSystem | /database/ComputerSystem | /database/Processor" },
            new string[] { "DatabaseList.htm", "Databases", "/database/serverDatabase" },
            new string[] { "Logins.htm", "Logins", "/database/login" },
            new string[] { "Messages.htm", "Messages", "/database/message" },
        };

        /// <summary>Labels of child element tables, as strings keys.</summary>
        private static readonly string[] childLabels =
        {
            "column", "Columns", "index", "Indexes", "trigger", "Triggers", "param", "Parameters",
            "parameter", "Parameters", "constraint", "Constraints_LC", "permission", "Permissions",
            "rows", "Rows_LC", "code", "Code", "step", "JobSteps", "schedule", "JobSchedule",
            "_name", "Name", "_desc", "Description", "_parent", "ParentObject_LC",
        };

        /// <summary>The attributes a summary page shows besides name and description.</summary>
        private const string summaryAttributes = " type owner table rowcount datasizeKB indexsizeKB datasizeMB indexsizeMB created modified ";

        private static readonly Regex sqlTokens = new Regex(
            @"(?<c>--[^\r\n]*|/\*.*?\*/)|(?<s>'(?:[^']|'')*')|(?<k>\b(?:add|all|alter|and|as|asc|begin|between|by|case|check|column|commit|constraint|create|cross|cursor|declare|default|delete|desc|distinct|drop|else|end|exec|execute|exists|fetch|for|foreign|from|function|grant|group|having|if|in|index|inner|insert|into|is|join|key|left|like|not|null|on|or|order|outer|primary|procedure|references|return|returns|revoke|right|rollback|select|set|table|then|trigger|union|unique|update|values|view|when|where|while|with)\b)",
            RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        /// <summary>
        /// Compiled on the first TransformPages call and kept for the remaining databases and the
        /// external objects.
        /// </summary>
        private XslCompiledTransform pageTransform;

        #endregion

        #region WriteDatabasePages

        partial void WriteDatabasePages(string databaseXmlPath)
        {
            string directory = Path.GetDirectoryName(databaseXmlPath);
            string folder = Path.GetFileName(directory);
            // The folder name must contain a dot, because the part before the first dot names the
            // platform, as in GenerateDocumentation.
            Platform platform = (Platform)Enum.Parse(typeof(Platform), folder.Substring(0, folder.IndexOf('.')));

            XmlDocument xml = new XmlDocument();
            // With no resolver, loading the file fetches no external DTDs or entities.
            xml.XmlResolver = null;
            xml.Load(databaseXmlPath);
            XmlElement root = xml.DocumentElement;
            // Save gave every root its server and name, Analysis Services' too
            string databaseName = root.GetAttribute("name");
            string serverName = root.GetAttribute("server");
            OnProgress(new ProgressEventArgs(string.Format(strings.msg_TransformingXml2, serverName, databaseName), false));

            // _plan is appended under the root before any marking, so later passes over
            // descendants have to skip it, as PrepareElements does.
            XmlElement plan = CreatePlan(xml);
            // lists and titles are keyed by summary page file. claimed records every element any
            // group or server page selected, including excluded and unwanted ones, so those never
            // end up on default.htm.
            Dictionary<string, List<XmlElement>> lists = new Dictionary<string, List<XmlElement>>();
            Dictionary<string, string> titles = new Dictionary<string, string>();
            Dictionary<XmlNode, bool> claimed = new Dictionary<XmlNode, bool>();
            // Every platform except Report, Integration and Analysis Server counts as relational
            // for the "R" scopes.
            bool relational = platform != Platform.ReportServer && platform != Platform.IntegrationServer && platform != Platform.AnalysisServer;

            foreach (string[] g in pageGroups)
            {
                // "R" means any relational platform. "R-X" means relational but not X, so
                // "R-SqlServer" is false on SqlServer and true on any other relational platform.
                // Anything else must equal the platform name.
                bool inScope = g[0] == "R" ? relational
                    : g[0].StartsWith("R-") ? relational && platform.ToString() != g[0].Substring(2)
                    : platform.ToString() == g[0];
                // g[1] must name a DocumentDetail member. An empty value makes the group wanted
                // whenever it is in scope.
                bool wanted = inScope && (g[1].Length == 0 || Util.GetDetail(DocumentDetail, (DocumentDetail)Enum.Parse(typeof(DocumentDetail), g[1])));

                foreach (XmlElement e in xml.SelectNodes(g[4]))
                {
                    // The element is claimed before any of the skips below, so an excluded object
                    // stays off default.htm too.
                    claimed[e] = true;
                    string xtype = g[7].Length == 0 ? e.Name : e.GetAttribute(g[7]);
                    // Skips unwanted groups and elements that an earlier group already paged, so
                    // the first matching group wins. The exclusion check uses the file-name
                    // attribute (g[6]) as the name and is skipped only for "-" groups such as jobs
                    // and endpoints.
                    if (!wanted || e.HasAttribute("_page") || (g[7] != "-" && Util.IsObjectExcluded(e.GetAttribute(g[6]), xtype, databaseName, serverName, platform, configInfo, xml)))
                        continue;
                    // The page name is the prefix plus the fixed-up value of the name attribute.
                    // For example, a table "Orders" becomes "table_Orders.htm" if FixUpFileName
                    // leaves it unchanged, and a job is named by its id.
                    e.SetAttribute("_page", g[3] + Util.FixUpFileName(e.GetAttribute(g[6])) + ".htm");
                    // AddToList sets _list, and the title is recorded only when the file is first
                    // seen. Groups that share a file, such as the Analysis Services data sources,
                    // therefore end up in one summary page.
                    AddToList(lists, titles, g[2], g[5], e);
                }
            }

            // a package's procedures and types, which the tree links under the package
            foreach (XmlElement package in xml.SelectNodes("/database/package[@_page]"))
            {
                // A package name "OWNER.PKG" is matched against the owner and object_name of
                // procedures and types. Names with fewer than two parts are skipped, and parts
                // after the second are ignored.
                string[] parts = package.GetAttribute("name").Split('.');
                if (parts.Length < 2)
                    continue;
                foreach (XmlElement e in xml.SelectNodes(string.Format("/database/procedure[@owner={0} and @object_name={1}] | /database/userDefinedType[@owner={0} and @object_name={1}]", Util.FixStringForXpathAttribute(parts[0]), Util.FixStringForXpathAttribute(parts[1]))))
                {
                    // These members get a page only when they have none yet and have both a name
                    // and an xtype. They join no summary list, and their prefix comes from the
                    // xtype.
                    if (!e.HasAttribute("_page") && e.GetAttribute("name").Length > 0 && e.GetAttribute("xtype").Length > 0)
                        e.SetAttribute("_page", Util.GetFilePrefixFromXtype(e.GetAttribute("xtype")) + Util.FixUpFileName(e.GetAttribute("name")) + ".htm");
                }
            }

            // The column overview needs ColumnOverview plus Table or View detail. It lists only
            // columns whose table or view received a page, and _parent becomes its first column.
            if (Util.GetDetail(DocumentDetail, DocumentDetail.ColumnOverview) && (Util.GetDetail(DocumentDetail, DocumentDetail.Table) || Util.GetDetail(DocumentDetail, DocumentDetail.View)))
                AddToList(lists, titles, "allTableColumns.htm", "AllTableColumns", xml.SelectNodes("/database/table[@_page and (@xtype='U' or @xtype='V')]/column"));
            // The parameter overview follows the same rule, for the param and parameter children
            // of procedures that received a page.
            if (Util.GetDetail(DocumentDetail, DocumentDetail.ParameterOverview) && (Util.GetDetail(DocumentDetail, DocumentDetail.Procedure) || Util.GetDetail(DocumentDetail, DocumentDetail.Function)))
                AddToList(lists, titles, "allProcedureParameters.htm", "AllProcedureParameters", xml.SelectNodes("/database/procedure[@_page]/param | /database/procedure[@_page]/parameter"));
            if (WhatsNewHours > 0)
            {
                // written even when nothing changed, as the tree links it when it exists
                titles["whatsnew.htm"] = "recent changes";
                // The list and its title are set first, so the empty list still becomes a plan
                // entry and the null title passed to AddToList never replaces them.
                lists["whatsnew.htm"] = new List<XmlElement>();
                AddToList(lists, titles, "whatsnew.htm", null, xml.SelectNodes("/database/recentChange"));
            }
            // Server-level pages apply only to SQL Server. A selection that finds nothing adds no
            // list and so produces no file.
            if (platform == Platform.SqlServer)
            {
                foreach (string[] p in serverPages)
                {
                    XmlNodeList nodes = xml.SelectNodes(p[2]);
                    foreach (XmlNode n in nodes)
                        claimed[n] = true;
                    AddToList(lists, titles, p[0], p[1], nodes);
                }
            }

            // what else the database element holds goes on default.htm
            foreach (XmlNode n in root.ChildNodes)
            {
                // Marks the remaining root children for default.htm, leaving out claimed elements,
                // underscore marks, and dependency, extendedProperty and recentChange elements.
                if (n is XmlElement && !claimed.ContainsKey(n) && !n.Name.StartsWith("_") && n.Name != "dependency" && n.Name != "extendedProperty" && n.Name != "recentChange")
                    ((XmlElement)n).SetAttribute("_o", "1");
            }

            Dictionary<string, string> descriptions = new Dictionary<string, string>();
            // The key is "parentObj|objName", or "" for a property without objType, which is the
            // database's own description. A property with an empty parentObj and objName "Orders"
            // therefore matches root child "Orders" (key "|Orders"), and column "Id" of table
            // "Orders" uses "Orders|Id". When a key repeats, the later property wins.
            foreach (XmlElement p in xml.SelectNodes("/database/extendedProperty"))
            {
                if (p.GetAttribute("propName") == DescriptionPropertyName)
                    descriptions[p.HasAttribute("objType") ? p.GetAttribute("parentObj") + "|" + p.GetAttribute("objName") : ""] = p.InnerText;
            }

            // The order matters. PrepareElements needs the _page and _o marks. WritePlan reads the
            // _desc and MB attributes that PrepareElements sets. The charts, graphs and links all
            // need _page, and the transform reads everything.
            PrepareElements(xml, descriptions);
            WritePlan(plan, lists, titles);
            if (DrawPieCharts)
                AddPieCharts(xml, plan, databaseName);
            if (DrawSvg || DrawVml)
                AddDependencyGraphs(xml, platform, serverName, databaseName);
            AddObjectLinks(xml, serverName, databaseName);
            // The pages are written into the database's own folder, next to its XML file.
            TransformPages(xml, directory, platform, serverName, databaseName);
        }

        #endregion

        #region WriteExternalObjectPages

        partial void WriteExternalObjectPages()
        {
            // The marks go on a clone, so configInfo, which the tree and later stages still read,
            // stays unchanged.
            XmlDocument xml = (XmlDocument)configInfo.Clone();
            // The local time is stored using the current culture's date format.
            xml.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());
            XmlElement plan = CreatePlan(xml);
            Dictionary<string, List<XmlElement>> lists = new Dictionary<string, List<XmlElement>>();
            Dictionary<string, string> titles = new Dictionary<string, string>();
            foreach (XmlElement e in xml.SelectNodes("/configInfo/object"))
            {
                string xtype = e.GetAttribute("xtype");
                XmlElement definition = xml.SelectSingleNode(string.Format("/configInfo/SqlSpec/definitions/object[@xtype={0}]", Util.FixStringForXpathAttribute(xtype))) as XmlElement;
                // The xtype is used as-is in the page name but fixed up in the list name. For
                // example, xtype "app" with name "Billing" gives "app_Billing.htm" in "allapp.htm"
                // if FixUpFileName leaves both unchanged.
                e.SetAttribute("_page", xtype + "_" + Util.FixUpFileName(e.GetAttribute("name")) + ".htm");
                // The title is the definition's plural when it has one, otherwise the xtype.
                // WritePlan still tries it as a strings key first.
                AddToList(lists, titles, "all" + Util.FixUpFileName(xtype) + ".htm", definition != null && definition.HasAttribute("plural") ? definition.GetAttribute("plural") : xtype, e);
            }

            // With no extended properties here, only comment or description attributes become
            // descriptions.
            PrepareElements(xml, new Dictionary<string, string>());
            WritePlan(plan, lists, titles);
            AddObjectLinks(xml, string.Empty, string.Empty);
            // A null platform becomes an empty platform parameter in TransformPages.
            TransformPages(xml, Path.Combine(OutputDirectory, "ExternalObjects"), null, string.Empty, string.Empty);
        }

        #endregion

        #region Markup

        /// <summary>Adds the _plan element with the labels from the strings resource.</summary>
        private XmlElement CreatePlan(XmlDocument xml)
        {
            XmlElement plan = xml.CreateElement("_plan");
            xml.DocumentElement.AppendChild(plan);
            // This is the resource set of the current UI culture, or of a parent culture when that
            // one has none; every entry becomes a label named by its key.
            foreach (DictionaryEntry entry in strings.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true))
                AddLabel(plan, (string)entry.Key, entry.Value as string);
            // The array holds pairs: an element name at the even index and a strings key at the
            // odd one. For example, n="param" gets the text of Parameters, so the stylesheet can
            // look up child table labels by element name.
            for (int i = 0; i < childLabels.Length; i += 2)
                AddLabel(plan, childLabels[i], strings.ResourceManager.GetString(childLabels[i + 1]));
            return plan;
        }

        private static void AddLabel(XmlElement plan, string name, string text)
        {
            XmlElement s = plan.OwnerDocument.CreateElement("s");
            s.SetAttribute("n", name);
            // A missing key or a resource that is not a string gives an empty label rather than a
            // null.
            s.InnerText = text ?? string.Empty;
            plan.AppendChild(s);
        }

        /// <summary>
        /// An empty element set creates no list and no title. An element added to two files ends
        /// with the later file in _list but stays in both lists.
        /// </summary>
        private static void AddToList(Dictionary<string, List<XmlElement>> lists, Dictionary<string, string> titles, string file, string title, IEnumerable elements)
        {
            foreach (XmlElement e in elements)
            {
                if (!lists.ContainsKey(file))
                {
                    lists[file] = new List<XmlElement>();
                    titles[file] = title;
                }
                e.SetAttribute("_list", file);
                lists[file].Add(e);
            }
        }

        private static void AddToList(Dictionary<string, List<XmlElement>> lists, Dictionary<string, string> titles, string file, string title, XmlElement element)
        {
            AddToList(lists, titles, file, title, new XmlElement[] { element });
        }

        /// <summary>
        /// Sets descriptions, sizes and code as the options ask, and the columns of each table of
        /// child elements (on the first child of each name).
        /// </summary>
        private void PrepareElements(XmlDocument xml, Dictionary<string, string> descriptions)
        {
            // The elements are copied out first, because the loop below moves children with
            // AppendChild. Everything inside _plan is left out.
            List<XmlElement> elements = new List<XmlElement>();
            foreach (XmlElement e in xml.DocumentElement.SelectNodes("descendant-or-self::*[not(ancestor-or-self::_plan)]"))
                elements.Add(e);

            foreach (XmlElement e in elements)
            {
                // child rows that have an ordinal (columns, parameters) in its order
                List<XmlElement> ordered = new List<XmlElement>();
                foreach (XmlNode n in e.ChildNodes)
                {
                    double ordinal;
                    // Only children whose ordinal parses as an invariant number are reordered. The
                    // other children keep their places, ahead of the reordered ones.
                    if (n is XmlElement && double.TryParse(((XmlElement)n).GetAttribute("ordinal"), NumberStyles.Float, CultureInfo.InvariantCulture, out ordinal))
                        ordered.Add((XmlElement)n);
                }
                // AppendChild moves each child to the end, so they end up in ascending ordinal
                // order. OrderBy is stable, so equal ordinals keep document order; ordinals 3, 1,
                // 2 become 1, 2, 3.
                foreach (XmlElement n in ordered.OrderBy(o => double.Parse(o.GetAttribute("ordinal"), CultureInfo.InvariantCulture)))
                    e.AppendChild(n);

                string description;
                // parent is the parent element's name attribute. It is "" for the root and for
                // direct children of the root.
                string parent = e.ParentNode == xml.DocumentElement || e == xml.DocumentElement ? "" : ((XmlElement)e.ParentNode).GetAttribute("name");
                // The extended property description wins. Without one, the comment attribute is
                // used, or else description, which GetAttribute returns as "" when it is missing.
                if (!descriptions.TryGetValue(e == xml.DocumentElement ? "" : parent + "|" + e.GetAttribute("name"), out description))
                    description = e.HasAttribute("comment") ? e.GetAttribute("comment") : e.GetAttribute("description");
                // extendedProperty elements never get a _desc of their own, and empty descriptions
                // add nothing.
                if (!string.IsNullOrEmpty(description) && e.Name != "extendedProperty")
                    e.SetAttribute("_desc", description);

                if (UseMegabyteAsSizeUnit)
                {
                    // An ArrayList copy is looped over, because attributes are added and removed
                    // during the loop.
                    foreach (XmlAttribute a in new ArrayList(e.Attributes))
                    {
                        long kb;
                        if (a.Name.EndsWith("sizeKB") && long.TryParse(a.Value, out kb))
                        {
                            // For example, datasizeKB="2560" becomes datasizeMB="2.5" and the KB
                            // attribute is removed. The decimal separator follows the current
                            // culture, and values that are not integers stay in KB.
                            e.SetAttribute(a.Name.Substring(0, a.Name.Length - 2) + "MB", (kb / 1024.0).ToString("0.##", CultureInfo.CurrentCulture));
                            e.RemoveAttributeNode(a);
                        }
                    }
                }

                if (e.Name == "code")
                {
                    string code = e.InnerText;
                    // Tabs are replaced in the element's text itself, so both the plain and the
                    // colored code show spaces.
                    if (SpacesPerTab > 0)
                        e.InnerText = code = code.Replace("\t", new string(' ', SpacesPerTab));
                    // _html holds markup that is already escaped, built from the code after tab
                    // expansion.
                    if (Colorize)
                        e.SetAttribute("_html", ColorizeSql(code));
                }
            }

            // Only elements with pages and the root get tables of child rows.
            foreach (XmlElement e in elements)
            {
                if (!e.HasAttribute("_page") && e != xml.DocumentElement)
                    continue;
                Dictionary<string, List<XmlElement>> groups = new Dictionary<string, List<XmlElement>>();
                foreach (XmlNode n in e.ChildNodes)
                {
                    // Children are grouped by element name, skipping code, rows and underscore
                    // marks. Under the root, only children marked _o count, because only those
                    // show on default.htm.
                    if (n is XmlElement && n.Name != "code" && n.Name != "rows" && !n.Name.StartsWith("_") && (e.HasAttribute("_page") || ((XmlElement)n).HasAttribute("_o")))
                    {
                        if (!groups.ContainsKey(n.Name))
                            groups[n.Name] = new List<XmlElement>();
                        groups[n.Name].Add((XmlElement)n);
                    }
                }
                foreach (List<XmlElement> group in groups.Values)
                    AddColumns(group[0], group, null, null);
            }
        }

        /// <summary>
        /// Adds _c elements naming the columns of a table of rows: _parent, _name, the
        /// attributes (those in only when given), _desc where a row has one.
        /// </summary>
        private void AddColumns(XmlElement target, List<XmlElement> rows, string first, string only)
        {
            // Column order is first (such as _parent), then attributes in the order they first
            // appear across all rows, with name and Name both shown as _name, and then _desc.
            List<string> columns = new List<string>();
            bool described = false;
            if (first != null)
                columns.Add(first);
            foreach (XmlElement row in rows)
            {
                described |= row.HasAttribute("_desc");
                foreach (XmlAttribute a in row.Attributes)
                {
                    string name = a.Name == "name" || a.Name == "Name" ? "_name" : a.Name;
                    // only is space-delimited and matched with spaces around the name, so " type "
                    // is found in summaryAttributes while "xtype" is not. _name is always kept,
                    // and marks, comment and description never become columns.
                    if (!columns.Contains(name) && (name == "_name" || (!name.StartsWith("_") && name != "comment" && name != "description" && (only == null || only.Contains(" " + name + " ")))))
                        columns.Add(name);
                }
            }
            if (described)
                columns.Insert(CommentsFirst ? columns.IndexOf("_name") + 1 : columns.Count, "_desc");
            foreach (string column in columns)
            {
                XmlElement c = target.OwnerDocument.CreateElement("_c");
                c.SetAttribute("n", column);
                // target is the first row of a child table, or the plan's list element for a
                // summary page.
                target.AppendChild(c);
            }
        }

        /// <summary>Adds a list element for each summary page, with the columns it shows.</summary>
        private void WritePlan(XmlElement plan, Dictionary<string, List<XmlElement>> lists, Dictionary<string, string> titles)
        {
            foreach (KeyValuePair<string, List<XmlElement>> list in lists)
            {
                XmlElement l = plan.OwnerDocument.CreateElement("list");
                l.SetAttribute("file", list.Key);
                // The title is looked up as a strings key, and the raw text is used when no such
                // key exists, as with "recent changes" or a plural.
                l.SetAttribute("title", strings.ResourceManager.GetString(titles[list.Key]) ?? titles[list.Key]);
                // Only object lists get "objects", since their rows have pages. Column, parameter,
                // change and server lists do not.
                bool objects = list.Value.Count > 0 && list.Value[0].HasAttribute("_page");
                // If any row is not a direct child of the root, such as a column, a parameter or a
                // trigger under a table, the list gets a _parent column first.
                bool children = list.Value.Exists(e => e.ParentNode != e.OwnerDocument.DocumentElement);
                if (objects)
                    l.SetAttribute("objects", "1");
                // The server-level pages are marked "vertical" by their file name.
                if (Array.Exists(serverPages, p => p[0] == list.Key))
                    l.SetAttribute("vertical", "1");
                // Object summaries show only summaryAttributes (plus name and description). The
                // other lists show every attribute.
                AddColumns(l, list.Value, children ? "_parent" : null, objects ? summaryAttributes : null);
                plan.AppendChild(l);
            }
        }

        /// <summary>Code as HTML, with comments, strings and keywords in spans.</summary>
        private static string ColorizeSql(string code)
        {
            StringBuilder html = new StringBuilder();
            int last = 0;
            foreach (Match m in sqlTokens.Matches(code))
            {
                // Text between matches is escaped, and each match is wrapped in a span whose class
                // names the group that matched. "select 'x' -- y" gives spans k, s and c.
                html.Append(Util.FixStringForXml(code.Substring(last, m.Index - last)));
                html.AppendFormat("<span class=\"{0}\">{1}</span>", m.Groups["c"].Success ? "c" : m.Groups["s"].Success ? "s" : "k", Util.FixStringForXml(m.Value));
                last = m.Index + m.Length;
            }
            // The text after the last match, or all of it when nothing matched, is escaped and
            // appended.
            return html.Append(Util.FixStringForXml(code.Substring(last))).ToString();
        }

        #endregion

        #region Charts, graphs and links

        /// <summary>The colours of the pie slices, largest first.</summary>
        private static readonly string[] pieColors = { "#3366cc", "#dc3912", "#ff9900", "#109618", "#990099", "#0099c6", "#dd4477", "#66aa00", "#b82e2e", "#316395" };

        /// <summary>
        /// For DrawPieCharts: a pie chart (inline SVG) of the tables default.htm lists as the
        /// largest by each size, as a pie element of the plan; each table drawn gets the colour
        /// of its slice in _pie_&lt;size&gt;, for the legend.
        /// </summary>
        private void AddPieCharts(XmlDocument xml, XmlElement plan, string databaseName)
        {
            OnProgress(new ProgressEventArgs(string.Format(strings.msg_DrawingPieCharts, databaseName)));
            // Both KB and MB are tried, because PrepareElements may have turned KB into MB; a size
            // no table has draws no chart.
            foreach (string a in new string[] { "rowcount", "datasizeKB", "datasizeMB" })
            {
                // the ten largest, as the stylesheet sorts them
                List<KeyValuePair<XmlElement, double>> tables = new List<KeyValuePair<XmlElement, double>>();
                // This takes every root child named table that has a page, so views count too.
                foreach (XmlElement t in xml.SelectNodes("/*/table[@_page]"))
                {
                    double size;
                    // Sizes are parsed as invariant numbers. Unparsable, zero and negative values
                    // are left out.
                    if (double.TryParse(t.GetAttribute(a), NumberStyles.Float, CultureInfo.InvariantCulture, out size) && size > 0)
                        tables.Add(new KeyValuePair<XmlElement, double>(t, size));
                }
                // The ten largest are kept, one for each colour in pieColors.
                tables = tables.OrderByDescending(t => t.Value).Take(10).ToList();
                if (tables.Count == 0)
                    continue;

                // Slices share the total of the tables drawn, not of the whole database.
                double total = tables.Sum(t => t.Value), start = 0;
                StringBuilder svg = new StringBuilder("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"160\" height=\"160\">");
                for (int i = 0; i < tables.Count; i++)
                {
                    // Sizes 300 and 100 give a total of 400, so the first slice spans 0 to 1.5π
                    // and the second 1.5π to 2π.
                    double end = start + tables[i].Value / total * 2 * Math.PI;
                    // A single table gets a full circle, because an arc that starts and ends at
                    // the same point draws nothing.
                    if (tables.Count == 1)
                        svg.AppendFormat("<circle cx=\"80\" cy=\"80\" r=\"78\" fill=\"{0}\"/>", pieColors[i]);
                    else
                        svg.AppendFormat(CultureInfo.InvariantCulture, "<path d=\"M80,80 L{0:0.##},{1:0.##} A78,78 0 {2},1 {3:0.##},{4:0.##} Z\" fill=\"{5}\" stroke=\"#fff\"/>",
                            80 + 78 * Math.Sin(start), 80 - 78 * Math.Cos(start), end - start > Math.PI ? 1 : 0, 80 + 78 * Math.Sin(end), 80 - 78 * Math.Cos(end), pieColors[i]);
                    // The table gets the colour of its slice, so the stylesheet's legend can match
                    // rows to slices.
                    tables[i].Key.SetAttribute("_pie_" + a, pieColors[i]);
                    start = end;
                }
                XmlElement pie = xml.CreateElement("pie");
                pie.SetAttribute("a", a);
                pie.InnerText = svg.Append("</svg>").ToString();
                plan.AppendChild(pie);
            }
        }

        /// <summary>
        /// For DrawSvg and DrawVml: the dependency graph of each object page, as _graph: what the
        /// object depends on in rows of ItemsPerRow above it, its dependents in rows below, each a
        /// box linked to its page and labelled with its name cut to MaxLabelLength, in
        /// IconFontSize. The same boxes are drawn in SVG and in VML, the VML for Internet Explorer
        /// and the CHM only, the SVG then for the other browsers only.
        /// </summary>
        private void AddDependencyGraphs(XmlDocument xml, Platform platform, string serverName, string databaseName)
        {
            // Names map to pages, and the first element with a given name wins. Graphs are keyed
            // by name only, so objects with the same name share one.
            Dictionary<string, string> pages = new Dictionary<string, string>();
            Dictionary<string, List<string[]>> dependsOn = new Dictionary<string, List<string[]>>();
            Dictionary<string, List<string[]>> dependents = new Dictionary<string, List<string[]>>();
            foreach (XmlElement e in xml.SelectNodes("//*[@_page and @name]"))
            {
                if (!pages.ContainsKey(e.GetAttribute("name")))
                    pages[e.GetAttribute("name")] = e.GetAttribute("_page");
            }
            foreach (XmlElement d in xml.SelectNodes("//dependency"))
            {
                // dependentObjectName depends on objName: the dependent lists objName (with its
                // xtype) above it, and objName lists the dependent (with dependentObjectType)
                // below it.
                AddDependency(dependsOn, d.GetAttribute("dependentObjectName"), d.GetAttribute("objName"), d.GetAttribute("xtype"));
                AddDependency(dependents, d.GetAttribute("objName"), d.GetAttribute("dependentObjectName"), d.GetAttribute("dependentObjectType"));
            }

            // Box height and gap follow the font size; f=8 gives h=22 and gap=16.
            int f = IconFontSize, h = 2 * f + 6, gap = 2 * f;
            // Excluded objects are dropped from both the upper and lower rows.
            Predicate<string[]> shown = d => !Util.IsObjectExcluded(d[0], d[1], databaseName, serverName, platform, configInfo, xml);
            foreach (XmlElement e in xml.SelectNodes("//*[@_page and @name]"))
            {
                string name = e.GetAttribute("name");
                List<string[]> above = dependsOn.ContainsKey(name) ? dependsOn[name].FindAll(shown) : new List<string[]>();
                List<string[]> below = dependents.ContainsKey(name) ? dependents[name].FindAll(shown) : new List<string[]>();
                // An object whose dependencies are all excluded, or that has none, gets no graph.
                if (above.Count + below.Count == 0)
                    continue;

                // the boxes, row by row: the object's row between the rows of the others
                List<string[]> centre = new List<string[]> { new string[] { name, e.HasAttribute("xtype") ? e.GetAttribute("xtype") : e.Name } };
                List<string[]> all = above.Concat(centre).Concat(below).ToList();
                // The box width comes from the longest label, capped at MaxLabelLength+3 to leave
                // room for "...", at 0.6f per character plus f. With f=10 and a longest name of 20
                // characters under the cap, w=130. perRow is at least 1.
                int perRow = Math.Max(1, ItemsPerRow), w = all.Max(d => Math.Min(d[0].Length, MaxLabelLength + 3)) * f * 6 / 10 + f;
                // The width fits the wider of the upper and lower first rows; the centre row has
                // one box. With perRow 4, six above and two below, it is 4·(w+gap)+gap.
                int width = Math.Min(perRow, Math.Max(above.Count, below.Count)) * (w + gap) + gap, height = gap;
                List<int[]> boxes = new List<int[]>();
                foreach (List<string[]> group in new List<string[]>[] { above, centre, below })
                {
                    // Each group starts on a fresh row. height grows by h+gap after each row, so
                    // it ends as the total height including the top gap.
                    for (int i = 0; i < group.Count; i += perRow, height += h + gap)
                    {
                        int inRow = Math.Min(perRow, group.Count - i);
                        for (int j = 0; j < inRow; j++)
                            boxes.Add(new int[] { (width - inRow * (w + gap) + gap) / 2 + j * (w + gap), height });
                    }
                }

                StringBuilder svg = new StringBuilder(), vml = new StringBuilder();
                svg.AppendFormat("<svg xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\" width=\"{0}\" height=\"{1}\" font-family=\"Verdana, Arial, sans-serif\" font-size=\"{2}\">", width, height, f);
                vml.AppendFormat("<v:group style=\"position:relative;width:{0}px;height:{1}px\" coordsize=\"{0},{1}\">", width, height);
                // Boxes follow the order of all, so the centre box sits at index above.Count.
                int[] c = boxes[above.Count];
                for (int i = 0; i < all.Count; i++)
                {
                    if (i != above.Count)
                    {
                        // Lines run from the bottom edge of each upper box to the top of the
                        // centre box, and from the top edge of each lower box to the bottom of the
                        // centre box.
                        int y = i < above.Count ? boxes[i][1] + h : boxes[i][1];
                        svg.AppendFormat("<line x1=\"{0}\" y1=\"{1}\" x2=\"{2}\" y2=\"{3}\" stroke=\"#808080\"/>", boxes[i][0] + w / 2, y, c[0] + w / 2, i < above.Count ? c[1] : c[1] + h);
                        vml.AppendFormat("<v:line from=\"{0},{1}\" to=\"{2},{3}\" strokecolor=\"#808080\"/>", boxes[i][0] + w / 2, y, c[0] + w / 2, i < above.Count ? c[1] : c[1] + h);
                    }
                }
                for (int i = 0; i < all.Count; i++)
                {
                    // Names longer than MaxLabelLength are cut to that length and "..." is added;
                    // the title keeps the full name.
                    string n = all[i][0], text = Util.FixStringForXml(n.Length > MaxLabelLength ? n.Substring(0, MaxLabelLength) + "..." : n);
                    // The centre box and names without a page are drawn without a link.
                    string href = i == above.Count || !pages.ContainsKey(n) ? null : Util.FixStringForXml(pages[n]);
                    string color = Util.GetColorFromXtype(all[i][1]), title = Util.FixStringForXml(n + " (" + Util.GetFriendlyNameFromXtype(all[i][1]) + ")");
                    svg.Append(href == null ? "<g>" : "<a xlink:href=\"" + href + "\">");
                    // The centre box has a darker stroke, and the text baseline sits at the box
                    // middle plus f/3.
                    svg.AppendFormat("<title>{0}</title><rect x=\"{1}\" y=\"{2}\" width=\"{3}\" height=\"{4}\" fill=\"{5}\" stroke=\"{6}\"/><text x=\"{7}\" y=\"{8}\" text-anchor=\"middle\">{9}</text>",
                        title, boxes[i][0], boxes[i][1], w, h, color, i == above.Count ? "#000000" : "#404040", boxes[i][0] + w / 2, boxes[i][1] + h / 2 + f / 3, text);
                    svg.Append(href == null ? "</g>" : "</a>");
                    vml.AppendFormat("<v:rect style=\"position:absolute;left:{0}px;top:{1}px;width:{2}px;height:{3}px\" fillcolor=\"{4}\" strokecolor=\"{5}\" title=\"{6}\"{7}><v:textbox inset=\"0,2px,0,0\" style=\"font-size:{8}px;text-align:center\">{9}</v:textbox></v:rect>",
                        boxes[i][0], boxes[i][1], w, h, color, i == above.Count ? "#000000" : "#404040", title, href == null ? "" : " href=\"" + href + "\"", f, text);
                }
                svg.Append("</svg>");
                vml.Append("</v:group>");

                // The VML goes inside an IE-only conditional comment. With both formats, the SVG
                // goes in a comment form that only browsers other than IE render; with SVG alone
                // it is written plainly.
                e.SetAttribute("_graph", (DrawVml ? "<!--[if IE]>" + vml + "<![endif]-->" : "")
                    + (DrawSvg && DrawVml ? "<!--[if !IE]><!-->" + svg + "<!--<![endif]-->" : DrawSvg ? svg.ToString() : ""));
            }
        }

        /// <summary>Adds an object (name and xtype) to the list of another, once.</summary>
        private static void AddDependency(Dictionary<string, List<string[]>> lists, string owner, string name, string xtype)
        {
            if (!lists.ContainsKey(owner))
                lists[owner] = new List<string[]>();
            // Duplicates are checked by name only, so the first xtype recorded for a name is kept.
            if (!lists[owner].Exists(d => d[0] == name))
                lists[owner].Add(new string[] { name, xtype });
        }

        /// <summary>
        /// For EditExtendedProperties (with EditExtendedPropertiesPage) and DetailsHandler: the
        /// address of each object page's links to them, as _edit and _details, with the server,
        /// database, object name and type in the query.
        /// </summary>
        private void AddObjectLinks(XmlDocument xml, string serverName, string databaseName)
        {
            // Edit links need both the flag and a page address; details links need only
            // DetailsHandler.
            bool edit = EditExtendedProperties && !string.IsNullOrEmpty(EditExtendedPropertiesPage);
            if (!edit && string.IsNullOrEmpty(DetailsHandler))
                return;
            foreach (XmlElement e in xml.SelectNodes("//*[@_page]"))
            {
                // Every value is escaped with Uri.EscapeDataString. The name falls back to the
                // Name attribute, and the type falls back to the element name when there is no
                // xtype.
                string query = string.Format("server={0}&database={1}&object={2}&type={3}", Uri.EscapeDataString(serverName), Uri.EscapeDataString(databaseName),
                    Uri.EscapeDataString(e.HasAttribute("name") ? e.GetAttribute("name") : e.GetAttribute("Name")), Uri.EscapeDataString(e.HasAttribute("xtype") ? e.GetAttribute("xtype") : e.Name));
                if (edit)
                    e.SetAttribute("_edit", EditExtendedPropertiesPage + (EditExtendedPropertiesPage.Contains("?") ? "&" : "?") + query);
                if (!string.IsNullOrEmpty(DetailsHandler))
                    e.SetAttribute("_details", DetailsHandler + (DetailsHandler.Contains("?") ? "&" : "?") + query);
            }
        }

        #endregion

        #region Transform

        /// <summary>
        /// Runs the stylesheet over the marked-up XML and writes each page it makes into
        /// directory, with the style sheets one level up.
        /// </summary>
        private void TransformPages(XmlDocument xml, string directory, Platform? platform, string serverName, string databaseName)
        {
            if (pageTransform == null)
            {
                pageTransform = new XslCompiledTransform();
                using (XmlReader r = XmlReader.Create(typeof(DatabaseSpecGenerator).Assembly.GetManifestResourceStream("Syrenor.SqlSpec.misc.pages.xslt")))
                    pageTransform.Load(r);
            }
            // sqlspec.css is extracted into OutputDirectory on every call, one level above the
            // database folders.
            Util.ExtractFileResourceToFileSystem("Syrenor.SqlSpec.misc.sqlspec.css", "sqlspec.css", OutputDirectory);
            string css = string.Empty;
            if (!string.IsNullOrEmpty(Stylesheet) && File.Exists(Stylesheet))
            {
                css = Path.GetFileName(Stylesheet);
                // The copy is skipped when Stylesheet already is that file in OutputDirectory;
                // otherwise it overwrites any older copy.
                if (Path.GetFullPath(Path.Combine(OutputDirectory, css)) != Path.GetFullPath(Stylesheet))
                    File.Copy(Stylesheet, Path.Combine(OutputDirectory, css), true);
            }

            // A leading space is followed by names that each end in a space, the same form
            // summaryAttributes uses. With neither detail flag set and HideServerNames on, this
            // gives " created modified rowcount datasizeKB indexsizeKB datasizeMB indexsizeMB
            // server Server ".
            string hide = " "
                + (Util.GetDetail(DocumentDetail, DocumentDetail.CreatedModified) ? "" : "created modified ")
                + (Util.GetDetail(DocumentDetail, DocumentDetail.ObjectSize) ? "" : "rowcount datasizeKB indexsizeKB datasizeMB indexsizeMB ")
                + (HideServerNames ? "server Server " : "");

            XsltArgumentList args = new XsltArgumentList();
            // The stylesheet reaches XsltHelper, built on configInfo, through this namespace.
            args.AddExtensionObject("urn:Syrenor.Visible.XsltHelper", new XsltHelper(configInfo));
            args.AddParam("platform", "", platform.HasValue ? platform.Value.ToString() : string.Empty);
            args.AddParam("server", "", serverName);
            args.AddParam("database", "", databaseName);
            args.AddParam("css", "", css);
            args.AddParam("hide", "", hide);
            // the project file's filter, or the wizard's in its place (BuildConfigInfo)
            XmlNode filter = configInfo.SelectSingleNode("/configInfo/SqlSpec/PropertyFilter");
            // "a, b,,c" becomes [a, b, c], so propFilter is "|a|b|c|", or "" when the list is
            // empty.
            string[] properties = filter == null ? new string[0] : filter.InnerText.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
            args.AddParam("propFilter", "", properties.Length == 0 ? string.Empty : "|" + string.Join("|", properties) + "|");
            args.AddParam("descProp", "", DescriptionPropertyName ?? string.Empty);
            args.AddParam("shortNames", "", ShortNames ? 1 : 0);
            args.AddParam("hideServerNames", "", HideServerNames ? 1 : 0);
            args.AddParam("preserveTags", "", PreserveTags ? 1 : 0);
            args.AddParam("preserveSpaces", "", PreserveFormattingOnExtendedProps ? 1 : 0);
            args.AddParam("drawTabular", "", DrawTabular ? 1 : 0);
            args.AddParam("imageDir", "", Path.Combine(OutputDirectory, "images"));
            args.AddParam("detailsTarget", "", DetailsTarget ?? string.Empty);

            // the html output method writes the meta tag naming the encoding
            Encoding encoding = Encoding.GetEncoding(string.IsNullOrEmpty(Charset) ? "utf-8" : Charset);
            // The stylesheet's output settings are cloned so that only the encoding changes.
            XmlWriterSettings settings = pageTransform.OutputSettings.Clone();
            settings.Encoding = encoding;
            // All pages are buffered in memory and decoded back with the same encoding before
            // splitting.
            MemoryStream output = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(output, settings))
                pageTransform.Transform(xml, args, writer);

            // The capture group keeps the file names in the result.
            // "x<!--sqlspec-page:a.htm-->A<!--sqlspec-page:b.htm-->B" splits into [x, a.htm, A,
            // b.htm, B]; part 0, before the first marker, is dropped.
            string[] parts = Regex.Split(encoding.GetString(output.ToArray()), "<!--sqlspec-page:(.*?)-->");
            for (int i = 1; i + 1 < parts.Length; i += 2)
                File.WriteAllText(Path.Combine(directory, parts[i]), parts[i + 1], encoding);
        }

        #endregion
    }
}
