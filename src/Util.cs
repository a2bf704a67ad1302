/*
 * Copies database rows into XML attributes, records dependency and extended-property elements in a
 * database XML document, and answers exclusion questions from a config XML document, along with
 * name parsing, string escaping, password handling and small program chores. The six-argument
 * AddDependency, and FetchDependenciesUsingRegularExpressions through it, check exclusion against
 * the static configXML, databaseName and serverName, so those must be set first. When configXML is
 * null, no object is treated as excluded. Multi-part names are split and unquoted by SplitName and
 * Unquote, which both the dependency scanner and the name helpers use. The xtypes table is the
 * single lookup behind the prefix, friendly-name, colour, object-type and element-name helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
    /// <summary>
    /// Helpers shared by the documenters, the page and tree writers and the wizard.
    /// </summary>
    internal static class Util
    {
        #region Fields
        /// <summary>
        /// The config, database and server of the documenter that ran last (DocBase sets them).
        /// AddDependency reads them to leave out dependencies on excluded objects.
        /// </summary>
        internal static XmlDocument configXML;
        /// <summary>
        /// Only the six-argument AddDependency reads this and serverName; the longer forms take
        /// server and database per side.
        /// </summary>
        internal static string databaseName;
        internal static string serverName;

        /// <summary>
        /// propName written by the two shorter AddExtendedProperty overloads.
        /// </summary>
        private const string defaultPropertyName = "MS_Description";

        /// <summary>
        /// One row per xtype: xtype, page prefix, friendly name, diagram colour, object type (as the
        /// extended-property readers name it), element name.
        /// </summary>
        private static readonly string[][] xtypes = new string[][]
        {
            new string[] { "U", "table_", "Table", "#c6dbef", "TABLE", "table" },
            new string[] { "V", "view_", "View", "#c7e9c0", "VIEW", "table" },
            new string[] { "P", "sp_", "Procedure", "#fdd0a2", "PROCEDURE", "procedure" },
            new string[] { "X", "sp_", "Extended Procedure", "#fdd0a2", "PROCEDURE", "procedure" },
            new string[] { "PC", "sp_", "CLR Procedure", "#fdd0a2", "PROCEDURE", "procedure" },
            new string[] { "MACRO", "sp_", "Macro", "#fdd0a2", "MACRO", "procedure" },
            new string[] { "FN", "udf_", "Function", "#dadaeb", "FUNCTION", "procedure" },
            new string[] { "IF", "udf_", "Inline Function", "#dadaeb", "FUNCTION", "procedure" },
            new string[] { "TF", "udf_", "Table Function", "#dadaeb", "FUNCTION", "procedure" },
            new string[] { "FS", "udf_", "CLR Function", "#dadaeb", "FUNCTION", "procedure" },
            new string[] { "FT", "udf_", "CLR Table Function", "#dadaeb", "FUNCTION", "procedure" },
            new string[] { "AF", "udf_", "Aggregate Function", "#dadaeb", "FUNCTION", "procedure" },
            new string[] { "TR", "trigger_", "Trigger", "#fcbba1", "TRIGGER", "trigger" },
            new string[] { "TA", "trigger_", "CLR Trigger", "#fcbba1", "TRIGGER", "trigger" },
            new string[] { "R", "rule_", "Rule", "#e0e0e0", "RULE", "rule" },
            new string[] { "D", "default_", "Default", "#e0e0e0", "DEFAULT", "default" },
            new string[] { "SN", "synonym_", "Synonym", "#f0f0f0", "SYNONYM", "synonym" },
            new string[] { "DOMAIN", "domain_", "Domain", "#fff7bc", "DOMAIN", "table" },
            new string[] { "UDT", "udt_", "Type", "#fee391", "TYPE", "userDefinedType" },
            new string[] { "SCHEMA", "schema_", "Schema", "#ffffff", "SCHEMA", "schema" },
            new string[] { "INDEX", "index_", "Index", "#ffffff", "INDEX", "index" },
            new string[] { "JOIN", "join_", "Join", "#ffffff", "JOIN", "join" },
            new string[] { "MATERIALIZED_VIEW", "materializedview_", "Materialized View", "#a1d99b", "MATERIALIZED VIEW", "table" },
            new string[] { "MQT", "mqt_", "Materialized Query Table", "#a1d99b", "TABLE", "table" },
            new string[] { "PACKAGE", "package_", "Package", "#bcbddc", "PACKAGE", "package" },
            new string[] { "SEQUENCE", "sequence_", "Sequence", "#f0f0f0", "SEQUENCE", "sequence" },
            new string[] { "POLICY", "policy_", "Policy", "#f0f0f0", "POLICY", "policy" },
            new string[] { "DIMENSION", "dimension_", "Dimension", "#f0f0f0", "DIMENSION", "dimension" },
            new string[] { "EVENT", "event_", "Event", "#f0f0f0", "EVENT", "event" },
            new string[] { "ASSEMBLY", "assembly_", "Assembly", "#f0f0f0", "ASSEMBLY", "assembly" },
            new string[] { "XML_SCHEMA_COLLECTION", "xsc_", "XML Schema Collection", "#f0f0f0", "XML SCHEMA COLLECTION", "xml_schema_collection" },
            new string[] { "ASYMMETRIC_KEY", "asymmetrickey_", "Asymmetric Key", "#f0f0f0", "ASYMMETRIC KEY", "asymmetric_key" },
            new string[] { "SYMMETRIC_KEY", "symmetrickey_", "Symmetric Key", "#f0f0f0", "SYMMETRIC KEY", "symmetric_key" },
            new string[] { "CERTIFICATE", "certificate_", "Certificate", "#f0f0f0", "CERTIFICATE", "certificate" },
            new string[] { "FULL_TEXT_CATALOG", "ftc_", "Full Text Catalog", "#f0f0f0", "FULLTEXT CATALOG", "fullTextCatalog" },
            new string[] { "FULL_TEXT_INDEX", "fti_", "Full Text Index", "#f0f0f0", "FULLTEXT INDEX", "fullTextIndex" },
            new string[] { "PARTITION_FUNCTION", "pf_", "Partition Function", "#f0f0f0", "PARTITION FUNCTION", "partitionFunction" },
            new string[] { "PARTITION_SCHEME", "ps_", "Partition Scheme", "#f0f0f0", "PARTITION SCHEME", "partitionScheme" },
        };

        /// <summary>
        /// Schema-rowset columns (OLE DB and SQLite GetSchema) that SetAttributes writes under
        /// the attribute names the rest of the program reads.
        /// </summary>
        private static readonly string[,] schemaColumns = new string[,]
        {
            { "DESCRIPTION", "comment" },
            { "VIEW_DEFINITION", "code" }, { "PROCEDURE_DEFINITION", "code" }, { "TRIGGER_DEFINITION", "code" },
            { "TABLE_DEFINITION", "code" }, { "INDEX_DEFINITION", "code" },
            { "PK_TABLE_NAME", "refTable" }, { "FKEY_TO_TABLE", "refTable" },
            { "FK_COLUMN_NAME", "colName" }, { "FKEY_FROM_COLUMN", "colName" },
            { "PK_COLUMN_NAME", "refColumn" }, { "FKEY_TO_COLUMN", "refColumn" },
            { "CONSTRAINT_TYPE", "type" }, { "DATA_TYPE", "type" },
            { "ORDINAL_POSITION", "ordinal" }, { "COLUMN_DEFAULT", "defaultValue" }, { "IS_NULLABLE", "allowNull" },
            { "CHARACTER_MAXIMUM_LENGTH", "length" }, { "NUMERIC_PRECISION", "precision" }, { "NUMERIC_SCALE", "scale" },
            { "DATE_CREATED", "created" }, { "DATE_MODIFIED", "modified" }, { "COLUMN_FLAGS", "flags" },
        };

        /// <summary>The columns that name the row's own object, most specific first.</summary>
        private static readonly string[] nameColumns = { "VIEW_COLUMN_NAME", "TRIGGER_NAME", "FK_NAME", "INDEX_NAME", "COLUMN_NAME", "CONSTRAINT_NAME", "PROCEDURE_NAME", "TABLE_NAME", "TYPE_NAME" };
        #endregion

        #region Reader and row copies
        /// <summary>
        /// Copies one column of the current row into an attribute; a missing column or a DB null
        /// writes nothing.
        /// </summary>
        internal static void GetCell(XmlElement element, string attributeName, IDataReader reader, string columnName)
        {
            // Linear search by column name, compared case-insensitively so "table_name" finds
            // "TABLE_NAME"; a reader without that column leaves the element untouched.
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (string.Equals(reader.GetName(i), columnName, StringComparison.OrdinalIgnoreCase))
                {
                    // Characters XML 1.0 forbids are dropped before they reach the attribute; a DB
                    // null leaves any earlier value of the attribute in place.
                    if (!reader.IsDBNull(i))
                        element.SetAttribute(attributeName, ReplaceInvalidChars(reader.GetValue(i).ToString()));
                    // Stops at the first matching column, even when its value was null.
                    return;
                }
            }
        }

        /// <summary>
        /// Copies the first fieldCount columns of the current row as attributes named after the
        /// columns.
        /// </summary>
        internal static void AddAttributes(IDataReader reader, XmlElement element, int fieldCount)
        {
            // Only columns 0 to fieldCount-1 are copied, so a caller can leave out trailing
            // columns.
            for (int i = 0; i < fieldCount; i++)
            {
                // EncodeLocalName makes any column name a legal attribute name, e.g. a space
                // becomes _x0020_.
                if (!reader.IsDBNull(i))
                    element.SetAttribute(XmlConvert.EncodeLocalName(reader.GetName(i)), ReplaceInvalidChars(reader.GetValue(i).ToString()));
            }
        }

        /// <summary>
        /// With no parentType the parent comes from FK_TABLE_NAME when the table has it, else
        /// TABLE_NAME.
        /// </summary>
        internal static void SetAttributes(DataTable table, DataRow row, XmlElement element)
        {
            SetAttributes(table, row, element, null);
        }

        /// <summary>
        /// Copies every column of a schema row as an attribute, then sets name, parent and the other
        /// attributes the program reads from the standard schema columns. parentType says which
        /// column names the parent: INDEX_NAME for "INDEX", VIEW_NAME for "V", else the table.
        /// </summary>
        internal static void SetAttributes(DataTable table, DataRow row, XmlElement element, string parentType)
        {
            // Raw columns are copied first, so the derived attributes below overwrite any raw
            // attribute of the same name.
            foreach (DataColumn column in table.Columns)
            {
                if (row[column] != DBNull.Value)
                    element.SetAttribute(XmlConvert.EncodeLocalName(column.ColumnName), ReplaceInvalidChars(row[column].ToString()));
            }

            // Example: parentType "INDEX" gives INDEX_NAME, "V" gives VIEW_NAME; a foreign-key
            // rowset carrying FK_TABLE_NAME uses that, anything else TABLE_NAME.
            string parentColumn = parentType == "INDEX" ? "INDEX_NAME" : parentType == "V" ? "VIEW_NAME"
                : table.Columns.Contains("FK_TABLE_NAME") ? "FK_TABLE_NAME" : "TABLE_NAME";
            string name = null;
            // The parent column is skipped, so for an index-column row with INDEX_NAME=IX1,
            // COLUMN_NAME=Col1 and parentType "INDEX", the search passes INDEX_NAME and stops at
            // COLUMN_NAME: name "Col1", parent "IX1".
            foreach (string nameColumn in nameColumns)
            {
                if (nameColumn != parentColumn && table.Columns.Contains(nameColumn) && row[nameColumn] != DBNull.Value)
                {
                    name = row[nameColumn].ToString();
                    break;
                }
            }
            // Null when the parent column is absent or null in this row.
            string parent = table.Columns.Contains(parentColumn) && row[parentColumn] != DBNull.Value ? row[parentColumn].ToString() : null;
            // A row with no name column of its own (a table, a view) is named by the table column.
            if (name == null)
            {
                // Example: a row with only TABLE_NAME=Orders gets name="Orders" and no parent
                // attribute.
                name = parent;
                parent = null;
            }
            // Neither attribute is written when no name or parent column had a value.
            if (name != null)
                element.SetAttribute("name", ReplaceInvalidChars(name));
            if (parent != null)
                element.SetAttribute("parent", ReplaceInvalidChars(parent));

            // Rows are applied in table order, so a later mapping wins: a row holding both
            // CONSTRAINT_TYPE and DATA_TYPE ends with type set from DATA_TYPE.
            for (int i = 0; i < schemaColumns.GetLength(0); i++)
            {
                string column = schemaColumns[i, 0];
                if (table.Columns.Contains(column) && row[column] != DBNull.Value)
                    element.SetAttribute(schemaColumns[i, 1], ReplaceInvalidChars(row[column].ToString()));
            }
        }
        #endregion

        #region Dependencies
        /// <summary>
        /// Records that depName (of depType) depends on name (of xtype). Nothing is added, and false
        /// is returned, when the same dependency is already there or either side is excluded.
        /// </summary>
        internal static bool AddDependency(XmlDocument xml, string name, string xtype, string depName, string depType, Platform platform)
        {
            // Both sides are checked in the database and server held in the static fields; a null
            // configXML excludes nothing.
            if (IsObjectExcluded(name, xtype, databaseName, serverName, platform, configXML)
                || IsObjectExcluded(depName, depType, databaseName, serverName, platform, configXML))
                return false;

            // Duplicate check on the four names only; each value goes through
            // FixStringForXpathAttribute so a name such as O'Neil still forms a valid XPath
            // literal. The path only finds entries under a root element named database.
            string xpath = string.Format("/database/dependency[@objName={0} and @xtype={1} and @dependentObjectName={2} and @dependentObjectType={3}]",
                FixStringForXpathAttribute(name), FixStringForXpathAttribute(xtype), FixStringForXpathAttribute(depName), FixStringForXpathAttribute(depType));
            if (xml.SelectSingleNode(xpath) != null)
                return false;

            // Attribute values are written as given, without ReplaceInvalidChars.
            XmlElement dependency = xml.CreateElement("dependency");
            dependency.SetAttribute("objName", name);
            dependency.SetAttribute("xtype", xtype);
            dependency.SetAttribute("dependentObjectName", depName);
            dependency.SetAttribute("dependentObjectType", depType);
            xml.DocumentElement.AppendChild(dependency);
            // True tells the caller a new element was appended.
            return true;
        }

        /// <summary>
        /// As the six-argument form, for sides that may lie in other databases or servers.
        /// </summary>
        internal static void AddDependency(XmlDocument xml, Platform platform, string server, string database, string name, string xtype, Platform depPlatform, string depServer, string depDatabase, string depName, string depXtype)
        {
            // Null ids mean neither objId nor dependentObjectId is written.
            AddDependency(xml, platform, server, database, null, name, xtype, depPlatform, depServer, depDatabase, null, depName, depXtype);
        }

        /// <summary>
        /// As the eleven-argument form, with an id for each side (the SSIS DTSID).
        /// </summary>
        internal static void AddDependency(XmlDocument xml, Platform platform, string server, string database, string id, string name, string xtype, Platform depPlatform, string depServer, string depDatabase, string depId, string depName, string depXtype)
        {
            // Each side is checked against its own server, database and platform, so a
            // cross-database dependency is dropped when either end is excluded where it lives.
            if (IsObjectExcluded(name, xtype, database, server, platform, configXML)
                || IsObjectExcluded(depName, depXtype, depDatabase, depServer, depPlatform, configXML))
                return;

            // The duplicate key is the eight name, type, database and server attributes; platform
            // and ids are not part of it, so two entries differing only in those count as one.
            string xpath = string.Format("/database/dependency[@objName={0} and @xtype={1} and @objDatabase={2} and @objServer={3} and @dependentObjectName={4} and @dependentObjectType={5} and @dependentObjectDatabase={6} and @dependentObjectServer={7}]",
                FixStringForXpathAttribute(name), FixStringForXpathAttribute(xtype), FixStringForXpathAttribute(database), FixStringForXpathAttribute(server),
                FixStringForXpathAttribute(depName), FixStringForXpathAttribute(depXtype), FixStringForXpathAttribute(depDatabase), FixStringForXpathAttribute(depServer));
            if (xml.SelectSingleNode(xpath) != null)
                return;

            XmlElement dependency = xml.CreateElement("dependency");
            dependency.SetAttribute("objName", name);
            dependency.SetAttribute("xtype", xtype);
            // Platform is stored as its enum name, e.g. "SqlServer".
            dependency.SetAttribute("objPlatform", platform.ToString());
            dependency.SetAttribute("objServer", server);
            dependency.SetAttribute("objDatabase", database);
            // Ids are written only when given, e.g. a package task's DTSID.
            if (id != null)
                dependency.SetAttribute("objId", id);
            dependency.SetAttribute("dependentObjectName", depName);
            dependency.SetAttribute("dependentObjectType", depXtype);
            dependency.SetAttribute("dependentObjectPlatform", depPlatform.ToString());
            dependency.SetAttribute("dependentObjectServer", depServer);
            dependency.SetAttribute("dependentObjectDatabase", depDatabase);
            if (depId != null)
                dependency.SetAttribute("dependentObjectId", depId);
            xml.DocumentElement.AppendChild(dependency);
        }

        /// <summary>
        /// Finds, in the code that each XPath selects (key: the xtype of the code's owner), the
        /// names of the other objects of the database, and records a dependency for each. A null
        /// dictionary scans views, procedures, functions, triggers and packages.
        /// </summary>
        internal static void FetchDependenciesUsingRegularExpressions(XmlDocument xml, Dictionary<string, string> xpaths, Platform platform)
        {
            // The keys here are used only as a fallback type when the code's owner has no xtype
            // attribute.
            if (xpaths == null)
            {
                xpaths = new Dictionary<string, string>();
                // Views, materialized views and materialized query tables are all held as table
                // elements with a code child.
                xpaths.Add("V", "/database/table[@xtype='V' or @xtype='MATERIALIZED_VIEW' or @xtype='MQT']/code");
                xpaths.Add("P", "/database/procedure/code");
                // The union covers triggers nested under their tables and triggers listed at the
                // top level.
                xpaths.Add("TR", "/database/table/trigger/code | /database/trigger/code");
                xpaths.Add("PACKAGE", "/database/package/code");
            }

            // owner name, owner xtype, code
            List<string[]> codes = new List<string[]>();
            // Every code text is collected once, before the object loop, so each is scanned by
            // each object's pattern.
            foreach (KeyValuePair<string, string> pair in xpaths)
            {
                // The selected code nodes are cast to XmlElement, so each XPath must select
                // elements.
                foreach (XmlElement code in xml.SelectNodes(pair.Value))
                {
                    // A code element that carries its own name is its own owner; otherwise the
                    // element holding it, e.g. the procedure around a procedure/code child.
                    XmlElement owner = code.HasAttribute("name") ? code : (XmlElement)code.ParentNode;
                    // Example: a code child of table[@xtype='V'] gets owner type "V" from the
                    // attribute; an owner without xtype takes the dictionary key.
                    string ownerType = owner.HasAttribute("xtype") ? owner.GetAttribute("xtype") : pair.Key;
                    // Each entry: [0] owner name, [1] owner type, [2] code text.
                    codes.Add(new string[] { owner.GetAttribute("name"), ownerType, code.InnerText });
                }
            }

            // only what code names: not users, roles, logins, jobs and the like
            foreach (XmlElement obj in xml.SelectNodes("/database/*[self::table or self::view or self::procedure or self::synonym or self::userDefinedType or self::type or self::sequence or self::package or self::rule or self::default or self::domain or self::macro or self::xml_schema_collection][@name and @xtype and @xtype!='SCHEMA']"))
            {
                // The name as stored, possibly schema-qualified and quoted; GetNamePattern splits
                // it.
                string name = obj.GetAttribute("name");
                string xtype = obj.GetAttribute("xtype");
                // One case-insensitive pattern per object, reused against every code text, so the
                // work grows as objects times code bodies.
                Regex regex = new Regex(GetNamePattern(name, platform), RegexOptions.IgnoreCase);
                foreach (string[] code in codes)
                {
                    // Skips code whose owner has this same name, so a body naming itself adds no
                    // self-dependency; a match records that the code's owner depends on this
                    // object.
                    if (code[0] != name && regex.IsMatch(code[2]))
                        AddDependency(xml, name, xtype, code[0], code[1], platform);
                }
            }
        }

        /// <summary>
        /// A pattern for a name as code may write it: each part plain or quoted, the schema
        /// optional, not inside a longer word or after another qualifier.
        /// </summary>
        private static string GetNamePattern(string name, Platform platform)
        {
            // The quote styles this platform's code may use around a name part.
            string quotes = GetQuoteChars(platform);
            List<string> parts = new List<string>();
            // SplitName keeps the quotes, so a dot inside [a.b] does not split the part.
            foreach (string segment in SplitName(name, quotes))
            {
                // Quotes are removed before escaping, e.g. "[Order Details]" becomes the escaped
                // text of Order Details.
                string part = Regex.Escape(Unquote(segment));
                List<string> forms = new List<string>();
                forms.Add(part);
                // Each part may appear plain or in any quote style; for SQL Server "dbo" yields
                // (?:dbo|\[dbo]|"dbo").
                foreach (char open in quotes)
                    forms.Add(Regex.Escape(open.ToString()) + part + Regex.Escape(CloseQuote(open).ToString()));
                parts.Add("(?:" + string.Join("|", forms.ToArray()) + ")");
            }

            // The last part, the object itself, must always be present.
            string pattern = parts[parts.Count - 1];
            // Earlier parts form one optional prefix with optional spaces round the dots:
            // "dbo.Orders" matches "Orders", "dbo.Orders" and "[dbo] . [Orders]".
            if (parts.Count > 1)
                pattern = "(?:" + string.Join(@"\s*\.\s*", parts.GetRange(0, parts.Count - 1).ToArray()) + @"\s*\.\s*)?" + pattern;
            // The lookbehind rejects a match after a word character, $, #, @, a dot, a quote, a
            // backtick or ], so "xOrders", "@Orders" and "other.Orders" do not count; the
            // lookahead rejects word characters and opening quotes after the name but allows a
            // dot, so "Orders.OrderId" still counts.
            return @"(?<![\w$#@.""`\]])" + pattern + @"(?![\w$#@""`\[])";
        }
        #endregion

        #region Extended properties
        /// <summary>
        /// The xtype is turned into an object type through the xtypes table (e.g. "P" gives
        /// "PROCEDURE"); no parent; property name MS_Description.
        /// </summary>
        internal static void AddExtendedProperty(XmlDocument xml, string value, string objName, string xtype)
        {
            AddExtendedProperty(xml, value, objName, GetObjectTypeFromXtype(xtype), null, defaultPropertyName);
        }

        /// <summary>
        /// The object type is taken as given; property name MS_Description.
        /// </summary>
        internal static void AddExtendedProperty(XmlDocument xml, string value, string objName, string objType, string parentName)
        {
            AddExtendedProperty(xml, value, objName, objType, parentName, defaultPropertyName);
        }

        /// <summary>
        /// Adds /database/extendedProperty[@propName, @objName, @objType, @parentObj] with the value
        /// as its text, the shape the extended-property editors read back.
        /// </summary>
        internal static void AddExtendedProperty(XmlDocument xml, string value, string objName, string objType, string parentName, string propName)
        {
            // No duplicate check: two calls for the same object and property append two elements.
            XmlElement property = xml.CreateElement("extendedProperty");
            property.SetAttribute("propName", propName);
            property.SetAttribute("objName", objName);
            // A null or empty objType or parentName leaves that attribute out rather than writing
            // it empty.
            if (!string.IsNullOrEmpty(objType))
                property.SetAttribute("objType", objType);
            if (!string.IsNullOrEmpty(parentName))
                property.SetAttribute("parentObj", parentName);
            // The value is the element's text, with characters XML 1.0 forbids removed.
            property.InnerText = ReplaceInvalidChars(value);
            xml.DocumentElement.AppendChild(property);
        }
        #endregion

        #region Exclusion
        /// <summary>
        /// True when the config lists the object under
        /// exclude/server[@name,@type]/database[@name]/object[@name,@xtype] (any root), unless the
        /// entry only hides code. An entry without xtype matches every xtype.
        /// </summary>
        internal static bool IsObjectExcluded(string name, string xtype, string databaseName, string serverName, Platform platform, XmlDocument configXml)
        {
            // Without a config nothing is excluded.
            if (configXml == null)
                return false;

            // //exclude finds the list under any root; an entry with no xtype or an empty one
            // matches every xtype, and entries marked excludeCodeOnly='true' never count. Server,
            // platform, database and name must match exactly.
            string xpath = string.Format("//exclude/server[@name={0} and @type={1}]/database[@name={2}]/object[@name={3} and (@xtype={4} or not(@xtype) or @xtype='') and not(@excludeCodeOnly='true')]",
                FixStringForXpathAttribute(serverName), FixStringForXpathAttribute(platform.ToString()), FixStringForXpathAttribute(databaseName),
                FixStringForXpathAttribute(name), FixStringForXpathAttribute(xtype));
            return configXml.SelectSingleNode(xpath) != null;
        }

        /// <summary>
        /// As the six-argument form; an object inside another (an index or trigger of a table) is
        /// also excluded when the object that holds it in databaseXml is.
        /// </summary>
        internal static bool IsObjectExcluded(string name, string xtype, string databaseName, string serverName, Platform platform, XmlDocument configXml, XmlDocument databaseXml)
        {
            // A direct entry for the object settles it before its holder is looked at.
            if (IsObjectExcluded(name, xtype, databaseName, serverName, platform, configXml))
                return true;
            // Without the database document there is no way to find the holder.
            if (configXml == null || databaseXml == null)
                return false;

            // Only elements two levels under the root are searched, so an index IX1 inside table
            // Orders is found and Orders is checked; a top-level object has no holder to check.
            XmlNode node = databaseXml.SelectSingleNode(string.Format("/database/*/*[@name={0} and @xtype={1}]",
                FixStringForXpathAttribute(name), FixStringForXpathAttribute(xtype)));
            // The holder is the found element's parent.
            XmlElement parent = node == null ? null : node.ParentNode as XmlElement;
            // A holder without xtype passes an empty xtype, which only matches config entries
            // whose xtype is empty or absent.
            return parent != null && parent.HasAttribute("name")
                && IsObjectExcluded(parent.GetAttribute("name"), parent.GetAttribute("xtype"), databaseName, serverName, platform, configXml);
        }

        /// <summary>
        /// The exclusion list as a project file holds it:
        /// SqlSpec/exclude/server[@name,@type]/database[@name]/object[@name,@xtype].
        /// </summary>
        internal static XmlDocument GetExclusionListAsXml(List<DatabaseObject> excluded)
        {
            // A new document each call; the list given is not changed.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<SqlSpec><exclude/></SqlSpec>");
            // FirstChild is the exclude element loaded just above.
            XmlElement exclude = (XmlElement)doc.DocumentElement.FirstChild;
            foreach (DatabaseObject o in excluded)
            {
                // One server element per server name and platform pair, so every object of a
                // server groups under it.
                XmlElement server = (XmlElement)exclude.SelectSingleNode(string.Format("server[@name={0} and @type={1}]",
                    FixStringForXpathAttribute(o.server), FixStringForXpathAttribute(o.platform.ToString())));
                if (server == null)
                {
                    server = doc.CreateElement("server");
                    server.SetAttribute("name", o.server);
                    server.SetAttribute("type", o.platform.ToString());
                    exclude.AppendChild(server);
                }
                // One database element per name within each server.
                XmlElement database = (XmlElement)server.SelectSingleNode(string.Format("database[@name={0}]", FixStringForXpathAttribute(o.database)));
                if (database == null)
                {
                    database = doc.CreateElement("database");
                    database.SetAttribute("name", o.database);
                    server.AppendChild(database);
                }
                // Objects are always appended, so a repeated object in the list gives repeated
                // elements.
                XmlElement obj = doc.CreateElement("object");
                obj.SetAttribute("name", o.name);
                obj.SetAttribute("xtype", o.xtype);
                database.AppendChild(obj);
            }
            return doc;
        }

        /// <summary>
        /// The property filter as a project file holds it: SqlSpec/PropertyFilter, comma-separated
        /// (PanelWizard reads it back).
        /// </summary>
        internal static XmlDocument GetPropertyFilterAsXml(List<string> filter)
        {
            // A new document each call; an empty list gives an empty PropertyFilter element.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<SqlSpec><PropertyFilter/></SqlSpec>");
            // Items are joined with plain commas, with no escaping.
            doc.DocumentElement.FirstChild.InnerText = string.Join(",", filter.ToArray());
            return doc;
        }
        #endregion

        #region Names
        /// <summary>
        /// Part 0 is the schema (empty for a one-part name), part 1 the object: the last part.
        /// Quoting of the platform ([a] for SQL Server, `a` for MySQL, "a") is removed.
        /// </summary>
        internal static string ParseName(string fullName, int part, Platform platform)
        {
            // The platform decides which quote characters protect dots inside a part.
            List<string> parts = SplitName(fullName, GetQuoteChars(platform));
            // Example: "dbo.Orders" gives "dbo" for part 0, "Orders" gives "". With three parts,
            // "db.dbo.Orders", part 0 gives the first part, "db".
            if (part == 0)
                return parts.Count > 1 ? Unquote(parts[0]) : string.Empty;
            // Any part other than 0 returns the last part, unquoted.
            return Unquote(parts[parts.Count - 1]);
        }

        /// <summary>
        /// Drops the first part of a multi-part name (the schema) and, if asked, the quoting of the
        /// rest.
        /// </summary>
        internal static string StripSchemaAndDelimiters(string name, bool stripSchema, bool stripDelimiters)
        {
            // The quote set is fixed here and does not depend on the platform.
            List<string> parts = SplitName(name, "[`\"");
            // Only the first part goes: "db.dbo.T" becomes "dbo.T"; a one-part name is kept.
            if (stripSchema && parts.Count > 1)
                parts.RemoveAt(0);
            // Example: "[dbo].[My Table]" with both flags set gives "My Table".
            if (stripDelimiters)
                parts = parts.ConvertAll(Unquote);
            // Parts are rejoined with plain dots; no quoting is added back.
            return string.Join(".", parts.ToArray());
        }

        /// <summary>
        /// Drops the schema; the quoting is dropped too unless keepDelimiters.
        /// </summary>
        internal static string StripSchemaAndDelimiters(bool keepDelimiters, string name)
        {
            // Note the order and sense: true here keeps the quotes, which is stripDelimiters false
            // in the other overload.
            return StripSchemaAndDelimiters(name, true, !keepDelimiters);
        }

        private static string GetQuoteChars(Platform platform)
        {
            // The quote characters that open a quoted name part on each platform.
            switch (platform)
            {
                case Platform.SqlServer:
                case Platform.Sybase:
                case Platform.SqlAnywhere:
                case Platform.Access:
                    // SQL Server style brackets or double quotes.
                    return "[\"";
                case Platform.MySQL:
                    // MySQL backticks or double quotes.
                    return "`\"";
                default:
                    // Every other platform only double quotes.
                    return "\"";
            }
        }

        private static char CloseQuote(char open)
        {
            // Only '[' has a different closing character; the others close with themselves.
            return open == '[' ? ']' : open;
        }

        /// <summary>Splits at the dots outside quotes; each part keeps its quotes.</summary>
        private static List<string> SplitName(string name, string quotes)
        {
            List<string> parts = new List<string>();
            StringBuilder current = new StringBuilder();
            // '\0' means the scan is outside quotes; otherwise it holds the character that ends
            // the quote.
            char close = '\0';
            // A null name is read as empty and gives one empty part.
            foreach (char c in name ?? string.Empty)
            {
                // Inside quotes every character, dots included, is kept; the closer ends the
                // quote.
                if (close != '\0')
                {
                    if (c == close)
                        close = '\0';
                }
                else if (quotes.IndexOf(c) >= 0)
                    close = CloseQuote(c);
                else if (c == '.')
                {
                    parts.Add(current.ToString());
                    current.Length = 0;
                    // The dot itself is not kept in either part.
                    continue;
                }
                current.Append(c);
            }
            // The last part is always added, so "a." gives "a" and an empty part.
            parts.Add(current.ToString());
            return parts;
        }

        private static string Unquote(string part)
        {
            // Unquoted only when the first and last characters are a matching pair from [ ` ";
            // "[a" or a lone "[" is returned unchanged.
            if (part.Length >= 2 && "[`\"".IndexOf(part[0]) >= 0 && part[part.Length - 1] == CloseQuote(part[0]))
            {
                string close = CloseQuote(part[0]).ToString();
                // Doubled closers inside collapse to one: "[a]]b]" becomes "a]b".
                return part.Substring(1, part.Length - 2).Replace(close + close, close);
            }
            return part;
        }

        /// <summary>
        /// Unknown xtypes get an empty prefix.
        /// </summary>
        internal static string GetFilePrefixFromXtype(string xtype)
        {
            return GetXtypeColumn(xtype, 1, string.Empty);
        }

        /// <summary>
        /// Unknown xtypes are shown under their own code.
        /// </summary>
        internal static string GetFriendlyNameFromXtype(string xtype)
        {
            return GetXtypeColumn(xtype, 2, xtype);
        }

        /// <summary>
        /// Unknown xtypes are drawn white.
        /// </summary>
        internal static string GetColorFromXtype(string xtype)
        {
            return GetXtypeColumn(xtype, 3, "#ffffff");
        }

        /// <summary>
        /// Unknown xtypes are passed on as the object type.
        /// </summary>
        internal static string GetObjectTypeFromXtype(string xtype)
        {
            return GetXtypeColumn(xtype, 4, xtype);
        }

        /// <summary>
        /// Unknown xtypes are written as table elements.
        /// </summary>
        internal static string NodeNameFromType(string xtype)
        {
            return GetXtypeColumn(xtype, 5, "table");
        }

        /// <summary>
        /// Linear, case-sensitive search of the first column; example: "TF" with column 1 gives
        /// "udf_", while "tf" finds nothing and gets the caller's default.
        /// </summary>
        private static string GetXtypeColumn(string xtype, int column, string unknown)
        {
            foreach (string[] row in xtypes)
            {
                if (row[0] == xtype)
                    return row[column];
            }
            return unknown;
        }

        internal static string GetFriendlyNameForPlatform(Platform platform)
        {
            // Platforms not listed here are shown by their enum name, e.g. "PostgreSQL".
            switch (platform)
            {
                case Platform.SqlServer: return "SQL Server";
                case Platform.AnalysisServer: return "Analysis Services";
                case Platform.ReportServer: return "Reporting Services";
                case Platform.IntegrationServer: return "Integration Services";
                case Platform.Sybase: return "Sybase ASE";
                case Platform.SqlAnywhere: return "SQL Anywhere";
                case Platform.RaimaRdmServer: return "Raima RDM Server";
                default: return platform.ToString();
            }
        }

        /// <summary>
        /// Characters that can't be in a file name, or that break a link, become replacement.
        /// </summary>
        internal static string FixUpFileName(string fileName)
        {
            // Default replacement is an underscore.
            return FixUpFileName(fileName, "_");
        }

        internal static string FixUpFileName(string fileName, string replacement)
        {
            // Backslash, slash, colon, *, ?, ", <, >, |, # and % and control characters are
            // replaced; dots are kept. Example: "dbo.Order/Line#1" becomes "dbo.Order_Line_1". A $
            // in the replacement is doubled so it is inserted as text, not read as a group
            // reference.
            return Regex.Replace(fileName ?? string.Empty, @"[\\/:*?""<>|#%\x00-\x1f]", replacement.Replace("$", "$$"));
        }

        /// <summary>
        /// "(local)", "." and "localhost", alone or before an instance name, become the machine name.
        /// </summary>
        internal static string FixLocalServerName(string serverName)
        {
            // The lookahead needs a backslash or the end after the match, so ".\SQLEXPRESS"
            // becomes HOST\SQLEXPRESS on a machine named HOST, but "localhost2" is left alone; the
            // match ignores case.
            return Regex.Replace(serverName ?? string.Empty, @"^(\(local\)|\.|localhost)(?=\\|$)", Environment.MachineName.Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        /// <summary>Backslashes (server\instance) become underscores, for folder names.</summary>
        internal static string ReplaceWacks(string s)
        {
            // Unlike the helpers around it, a null s is not mapped to empty.
            return s.Replace('\\', '_');
        }
        #endregion

        #region Strings
        /// <summary>
        /// An XPath string literal for s: quoted with ' or ", or built with concat() when s holds
        /// both.
        /// </summary>
        internal static string FixStringForXpathAttribute(string s)
        {
            // A null gives the empty literal ''.
            if (s == null)
                return "''";
            // No apostrophe: single quotes suffice.
            if (s.IndexOf('\'') < 0)
                return "'" + s + "'";
            // An apostrophe but no double quote: double quotes suffice.
            if (s.IndexOf('"') < 0)
                return "\"" + s + "\"";
            // Both kinds: apostrophes are cut out and rejoined as "'" pieces; It's "x" becomes
            // concat('It',"'",'s "x"').
            return "concat('" + s.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>Escapes the markup characters for XML or HTML text.</summary>
        internal static string FixStringForXml(string s)
        {
            // Null gives an empty string.
            if (s == null)
                return string.Empty;
            // & is replaced first, so the entities added afterwards are not escaped a second time;
            // apostrophes are left as they are.
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        /// <summary>Removes the characters that XML 1.0 does not allow.</summary>
        internal static string ReplaceInvalidChars(string s)
        {
            // Null stays null, unlike FixStringForXml.
            if (s == null)
                return null;
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (XmlConvert.IsXmlChar(s[i]))
                    sb.Append(s[i]);
                else if (i + 1 < s.Length && XmlConvert.IsXmlSurrogatePair(s[i + 1], s[i]))
                    sb.Append(s[i]).Append(s[++i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Plain Regex.Escape, kept for callers.
        /// </summary>
        internal static string EscapeStringForRegex(string s)
        {
            return Regex.Escape(s);
        }

        internal static string GetExceptionMessage(Exception e)
        {
            // Outermost message first, then each inner one on its own line: "Load failed" with
            // inner "File missing" gives "Load failed\r\nFile missing".
            StringBuilder sb = new StringBuilder(e.Message);
            for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
                sb.Append("\r\n").Append(inner.Message);
            return sb.ToString();
        }

        internal static string GetExceptionMessage(string message, Exception e)
        {
            // The caller's message is placed before the exception chain.
            return message + "\r\n" + GetExceptionMessage(e);
        }
        #endregion

        #region Connection strings
        /// <summary>
        /// Matches the value after pwd= or password= at the start or after a semicolon, spaces
        /// allowed round the '='; the value is a quoted string, quotes included, or everything up
        /// to the next semicolon. Example: "Server=s;Password=abc;" matches "abc", "Pwd = 'a;b'"
        /// matches "'a;b'".
        /// </summary>
        private static readonly Regex passwordRegex = new Regex(@"(?<=(?:^|;)\s*(?:pwd|password)\s*=\s*)(""[^""]*""|'[^']*'|[^;]*)", RegexOptions.IgnoreCase);

        /// <summary>The connection string with its password hidden, for messages.</summary>
        internal static string CleanConnectionString(string connectionString)
        {
            // Each password becomes five asterisks whatever its length.
            return passwordRegex.Replace(connectionString, "*****");
        }

        /// <summary>
        /// Encrypts (encrypt true, for a project file) or decrypts the password of a connection
        /// string with AES under a key derived from encryptionKey. An empty key leaves it as it is.
        /// </summary>
        internal static string CleanConnectionString(string connectionString, string encryptionKey, bool encrypt)
        {
            // A null or empty key returns the string unchanged in both directions.
            if (string.IsNullOrEmpty(encryptionKey))
                return connectionString;

            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            {
                // The key is the 32-byte SHA-256 of the UTF-8 passphrase, so AES-256 with the
                // default mode and padding of Aes.Create.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(encryptionKey));
                // Each password match is handed to the delegate and replaced by what it returns;
                // the rest of the string is kept.
                return passwordRegex.Replace(connectionString, delegate (Match m)
                {
                    if (encrypt)
                    {
                        // A fresh IV per password, so the same password encrypts to different text
                        // each time.
                        aes.GenerateIV();
                        // For a quoted password the quotes are part of the match, so they are
                        // encrypted and come back on decryption.
                        byte[] plain = Encoding.UTF8.GetBytes(m.Value);
                        using (ICryptoTransform t = aes.CreateEncryptor())
                        {
                            byte[] cipher = t.TransformFinalBlock(plain, 0, plain.Length);
                            // Layout: IV then ciphertext, Base64-encoded; Base64 has no semicolon,
                            // so the regex finds the whole value again when decrypting.
                            byte[] all = new byte[aes.IV.Length + cipher.Length];
                            aes.IV.CopyTo(all, 0);
                            cipher.CopyTo(all, aes.IV.Length);
                            return Convert.ToBase64String(all);
                        }
                    }
                    // The stored text must be Base64; anything else makes Convert.FromBase64String
                    // throw FormatException.
                    byte[] data = Convert.FromBase64String(m.Value.Trim());
                    // The IV is one block: 128 bits, so the first 16 bytes.
                    byte[] iv = new byte[aes.BlockSize / 8];
                    Array.Copy(data, iv, iv.Length);
                    // The IV is set on the shared Aes object before the decryptor is created,
                    // since CreateDecryptor uses the current IV.
                    aes.IV = iv;
                    using (ICryptoTransform t = aes.CreateDecryptor())
                        return Encoding.UTF8.GetString(t.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                });
            }
        }

        /// <summary>
        /// A property (ServerVersion, DataSource, Database) of a provider connection, read by
        /// reflection; null when the connection has none.
        /// </summary>
        internal static object GetProperty(string propertyName, IDbConnection connection)
        {
            // Public instance property found by exact name; exceptions from its getter reach the
            // caller.
            PropertyInfo property = connection.GetType().GetProperty(propertyName);
            return property == null ? null : property.GetValue(connection, null);
        }

        /// <summary>
        /// The objects of every connection the wizard holds, listed by each platform's documenter.
        /// </summary>
        internal static List<DatabaseObject> GetAllObjects(IConnectionStringProvider provider)
        {
            // Each documenter's objects are appended in the order of these calls.
            List<DatabaseObject> objects = new List<DatabaseObject>();
            objects.AddRange(SqlServerDoc.GetAllObjects(provider.SqlServerConnectionStrings, provider.SqlServerDelimiter));
            objects.AddRange(AnalysisServerDoc.GetAllObjects(provider.AsConnectionStrings, provider.AnalysisServerDelimiter));
            objects.AddRange(SsrsDoc.GetAllObjects(provider.ReportServerUrls, provider.ReportServerDelimiter));
            objects.AddRange(OracleDoc.GetAllObjects(provider.OracleConnectionStrings, provider.OracleSchemas, provider.OracleDelimiter));
            objects.AddRange(MySqlDoc2.GetAllObjects(provider.MySqlConnectionStrings, provider.MySQLDelimiter));
            objects.AddRange(OledbDoc.GetAllObjects(provider.AccessConnectionStrings, provider.AccessDelimiter, true));
            objects.AddRange(DB2Doc.GetAllObjects(provider.DB2ConnectionStrings, string.Empty, provider.DB2Delimiter));
            objects.AddRange(PostgreDoc.GetAllObjects(provider.PostgresqlConnectionStrings, provider.PostgreSQLDelimiter));
            objects.AddRange(PolyhedraDoc.GetAllObjects(provider.PolyhedraConnectionStrings, provider.PolyhedraDelimiter));
            objects.AddRange(InformixDoc.GetAllObjects(provider.InformixConnectionStrings, provider.InformixDelimiter));
            objects.AddRange(SybaseDoc.GetAllObjects(provider.SybaseConnectionStrings, provider.SybaseDelimiter));
            objects.AddRange(VistaDbDoc.GetAllObjects(provider.VistaDBConnectionStrings, provider.VistaDBDelimiter));
            objects.AddRange(SqlAnywhereDoc.GetAllObjects(provider.SqlAnywhereConnectionStrings, provider.SqlAnywhereDelimiter));
            objects.AddRange(RaimaRdmDoc.GetAllObjects(provider.RaimaConnectionStrings, provider.RaimaDelimiter));
            return objects;
        }
        #endregion

        #region Details
        internal static bool GetDetail(DocumentDetail detail, DocumentDetail flag)
        {
            // True when any bit of flag is set in detail, so a combined flag reads as "any of
            // them".
            return (detail & flag) != 0;
        }

        /// <summary>
        /// Code is scripted for the DDL detail, and for parsing it for dependencies.
        /// </summary>
        internal static bool ShouldFetchDDL(DocumentDetail detail, Platform platform)
        {
            // Example: Dependency and ParseDdlForDependency without DDL still give true;
            // Dependency alone gives false.
            return GetDetail(detail, DocumentDetail.DDL)
                || (GetDetail(detail, DocumentDetail.Dependency) && GetDetail(detail, DocumentDetail.ParseDdlForDependency));
        }

        /// <summary>
        /// Sets or clears mask in detail from /SqlSpec/Document&lt;mask&gt; (True/False); an absent
        /// element leaves it.
        /// </summary>
        internal static void SetDetailFromElement(XmlDocument doc, DocumentDetail mask, ref DocumentDetail detail)
        {
            // mask must be a single named flag, since its name forms the element name, e.g. Table
            // gives /SqlSpec/DocumentTable.
            XmlNode element = doc.SelectSingleNode("/SqlSpec/Document" + mask.ToString());
            if (element == null)
                return;
            // Convert.ToBoolean takes "True" or "False" in any case; other text throws
            // FormatException.
            if (Convert.ToBoolean(element.InnerText))
                detail |= mask;
            else
                detail &= ~mask;
        }
        #endregion

        #region Files and programs
        internal static byte[] StreamToByteArray(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Copies from the stream's current position to its end.
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>Writes an embedded resource to directory\fileName.</summary>
        internal static void ExtractFileResourceToFileSystem(string resourceName, string fileName, string directory)
        {
            // resourceName must be the exact manifest name; an existing file is overwritten.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                File.WriteAllBytes(Path.Combine(directory, fileName), StreamToByteArray(stream));
        }

        internal static void DeleteFile(string path)
        {
            // File.Delete does not throw when the file does not exist.
            File.Delete(path);
        }

        /// <summary>
        /// The full path of a program beside the exe or in a folder on PATH (off Windows, also
        /// without its .exe/.bat extension); null when there is none.
        /// </summary>
        internal static string GetFullPath(string fileName)
        {
            List<string> names = new List<string>();
            names.Add(fileName);
            // A '/' separator means a non-Windows system, where tools may lack the extension:
            // "dot.exe" is also tried as "dot".
            if (Path.DirectorySeparatorChar == '/')
                names.Add(Path.GetFileNameWithoutExtension(fileName));

            List<string> dirs = new List<string>();
            // The program's own folder comes first, so a copy beside the exe wins over one on
            // PATH.
            dirs.Add(AppDomain.CurrentDomain.BaseDirectory);
            // PATH is split on the platform's separator; with no PATH only the program folder is
            // searched.
            dirs.AddRange((Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator));
            foreach (string dir in dirs)
            {
                foreach (string name in names)
                {
                    try
                    {
                        // Entries may be written in quotes, which are trimmed before combining.
                        string path = Path.Combine(dir.Trim('"'), name);
                        // In each folder the full name is tried before the name without extension.
                        if (File.Exists(path))
                            return Path.GetFullPath(path);
                    }
                    catch (ArgumentException) { } // a PATH entry that is no path
                }
            }
            return null;
        }

        /// <summary>
        /// hhc.exe of the HTML Help Workshop, in its usual install folders or on PATH; "" when none.
        /// </summary>
        internal static string GetHhcPath()
        {
            // The 32-bit Program Files folder is tried first.
            foreach (string folder in new string[] { Environment.GetEnvironmentVariable("ProgramFiles(x86)"), Environment.GetEnvironmentVariable("ProgramFiles") })
            {
                if (!string.IsNullOrEmpty(folder) && File.Exists(Path.Combine(folder, @"HTML Help Workshop\hhc.exe")))
                    return Path.Combine(folder, @"HTML Help Workshop\hhc.exe");
            }
            // Falls back to the general search; empty string rather than null when not found.
            return GetFullPath("hhc.exe") ?? string.Empty;
        }

        /// <summary>
        /// The folder holding GraphViz's dot.exe: the given one, the usual install folders, PATH, or
        /// one the user picks; "" when none.
        /// </summary>
        internal static string GetGraphVizBinPathGui(string path)
        {
            // A given folder that holds dot.exe is used without searching.
            if (!string.IsNullOrEmpty(path) && File.Exists(Path.Combine(path, "dot.exe")))
                return path;

            foreach (string folder in new string[] { Environment.GetEnvironmentVariable("ProgramFiles"), Environment.GetEnvironmentVariable("ProgramFiles(x86)") })
            {
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                    continue;
                // The first Graphviz* folder whose bin holds dot.exe wins.
                foreach (string dir in Directory.GetDirectories(folder, "Graphviz*"))
                {
                    if (File.Exists(Path.Combine(dir, @"bin\dot.exe")))
                        return Path.Combine(dir, "bin");
                }
            }

            string dot = GetFullPath("dot.exe");
            // Only a hit ending in dot.exe is taken, so an extensionless dot found off Windows
            // goes on to the prompt.
            if (dot != null && dot.EndsWith("dot.exe", StringComparison.OrdinalIgnoreCase))
                return Path.GetDirectoryName(dot);

            // Asks the user before opening a folder picker.
            if (MessageBox.Show("Diagrams need GraphViz (dot.exe), which was not found.  Do you want to locate its bin folder?", "GraphViz", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    dialog.Description = "Select the folder that holds dot.exe";
                    // A chosen folder counts only if it holds dot.exe.
                    if (dialog.ShowDialog() == DialogResult.OK && File.Exists(Path.Combine(dialog.SelectedPath, "dot.exe")))
                        return dialog.SelectedPath;
                }
            }
            // Empty string when not found or declined.
            return string.Empty;
        }

        internal static void LaunchPage(string url)
        {
            // Mono's shell execute opens neither files nor addresses; the desktop's opener does.
            ProcessStartInfo info = new ProcessStartInfo(url);
            // On Windows the shell opens the file or address with its associated program.
            info.UseShellExecute = true;
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // The url is wrapped in quotes so it reaches xdg-open as one argument.
                info = new ProcessStartInfo("xdg-open", "\"" + url + "\"");
                info.UseShellExecute = false;
            }
            Process.Start(info);
        }

        /// <summary>
        /// Opens .ssproj project files with this program (for the current user).
        /// </summary>
        internal static void AssociateWithSsproj()
        {
            // Written under the current user's Software\Classes, so no machine-wide key is
            // touched.
            using (RegistryKey ext = Registry.CurrentUser.CreateSubKey(@"Software\Classes\.ssproj"))
                ext.SetValue("", "SqlSpec.Project");
            // The command runs this exe, quoted, with the opened file passed as "%1".
            using (RegistryKey command = Registry.CurrentUser.CreateSubKey(@"Software\Classes\SqlSpec.Project\shell\open\command"))
                command.SetValue("", string.Format("\"{0}\" \"%1\"", Assembly.GetExecutingAssembly().Location));
        }
        #endregion

        #region Program and windows
        internal static string GetVersion()
        {
            // Major and minor only, e.g. "5.2".
            Version v = Assembly.GetExecutingAssembly().GetName().Version;
            return v.Major + "." + v.Minor;
        }

        internal static string GetMediumVersion()
        {
            Version v = Assembly.GetExecutingAssembly().GetName().Version;
            // Adds the build number, e.g. "5.2.14".
            return v.Major + "." + v.Minor + "." + v.Build;
        }

        /// <summary>A setting of the current user, under License.registryPath.</summary>
        internal static string GetRegistryConfig(string name, string defaultValue)
        {
            // Opened read-only; a missing key or value returns defaultValue, and a non-string
            // value is turned into text, e.g. a DWORD 1 gives "1".
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(License.registryPath, false))
            {
                object value = key == null ? null : key.GetValue(name);
                return value == null ? defaultValue : value.ToString();
            }
        }

        internal static void SetRegistryConfig(string name, string value)
        {
            // The key is created when absent; a null value is stored as an empty string.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(License.registryPath))
                key.SetValue(name, value ?? string.Empty);
        }

        internal static void CreateToolTip(IContainer container, Control control, string text)
        {
            // The tooltip belongs to the container and is disposed with it; it stays up for 30
            // seconds.
            ToolTip toolTip = new ToolTip(container);
            toolTip.AutoPopDelay = 30000;
            toolTip.SetToolTip(control, text);
        }

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Hides or shows the console window with this title (Windows only).
        /// </summary>
        internal static void SetConsoleWindowVisibility(bool visible, string title)
        {
            // FindWindow and ShowWindow come from user32, so other systems do nothing.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;
            // Finds a top-level window whose title equals title exactly, of any class.
            IntPtr hWnd = FindWindow(null, title);
            // 1 shows the window normally, 0 hides it; an unfound window is left alone.
            if (hWnd != IntPtr.Zero)
                ShowWindow(hWnd, visible ? 1 : 0);
        }

        /// <summary>Prints the command-line switches.</summary>
        internal static void GetHelp()
        {
            // The version fills {0} in the help text.
            Console.WriteLine(help, GetVersion());
            // The wizard's Help link has no console to show it on.
            if (Application.OpenForms.Count > 0)
                MessageBox.Show(string.Format(help, GetVersion()), "SqlSpec");
        }

        /// <summary>
        /// Used as a format string, so a literal brace added here must be doubled.
        /// </summary>
        private const string help = @"SqlSpec {0} - database documentation generator

Usage: SqlSpec.exe [switch value]...   (every switch takes one value; lists split on /delim)

Sources
  /c  SQL Server connection strings        /b    SQL Server XML files
  /C  Analysis Services connection strings /B    Analysis Services XML files
  /A  Access connection strings            /AX   Access XML files
  /rs Report Server URLs                   /rsx  Report Server XML files
  /rsu /rsp /rsd  Report Server user, password, domain
  /is SSIS package store servers           /iss  SSIS servers (msdb)
  /isf SSIS .dtsx files                    /isx  SSIS XML files    /isp  SSIS package password
  /OLEDB OLE DB connection strings
  /DB2 DB2 connection strings  /DB2S schemas  /DB2X XML files  /DB2U /DB2P db2look user, password
  /IFX Informix connection strings  /IFXXML XML files  /IFXCMD env script  /IFXDBS dbschema path
  /PG PostgreSQL connection strings        /PGDUMP pg_dump path
  /POLY Polyhedra connection strings       /CLC  clc path
  /VDB VistaDB connection strings
  /SA SQL Anywhere connection strings      /SAX  XML files     /dbu  dbunload path
  /SY Sybase ASE connection strings        /SYX  XML files
  /DGPATH /DGUSER /DGPASS /DGSERVER  Sybase ddlgen path, user, password, server
  /my MySQL connection strings             /myx  XML files
  /O  Oracle connection strings  /OS schemas  /OX XML files
  /RDM Raima RDM ODBC connection strings   /RDMDDL /RDMDDLU /RDMDDLP  ddlgen path, user, password
  /td Teradata connection strings          /tdx  XML files
  /sqlite SQLite connection strings        /sqlitex XML files
  /e  external object files                /d    project (config) file
  /ek key for the passwords of the project file
  /delim list delimiter (default |)

Output
  /o output folder          /a 1 XML only          /n CHM name         /hhc hhc.exe path
  /cl CHM language          /cs charset            /css stylesheet     /dt default topic
  /rn root name             /snc selected node color                    /ld log folder
  /dh /dhtarget details handler and target         /desc comment property name
  /E 1 edit extended properties  /EP edit page     /q 1 quiet
  /x 1 parse XML comments   /X 1 delete auxiliary files
  /cf 1 comments first      /color 1 colorize DDL  /h 1 preserve comment formatting
  /pt 1 preserve tags       /p 1 sizes in MB       /hsn 1 hide server names
  /dd 1 diagrams only       /T 1 tabular dependencies
  /ga 1 graph all objects   /gv 0 no GraphViz      /gp GraphViz bin folder
  /r 0 no pie charts        /sn 0 no short names   /vml 1  /svg 1  diagram formats
  /D datetime format        /j max label length    /k items per row    /ifs icon font size
  /t timeout (s)            /threads threads       /spt spaces per tab /wn what's new (hours)
  /R sample rows (tables)   /RV sample rows (views) /S sample cell size /sso asc|desc|none

Details (0 leaves out, 1 includes)
  /assembly /asymmetrickey /certificate /column /columnoverview /paramoverview /objectprops
  /constraint /cube /dbproperty /datasource /datasourceview /ddl /default /dependency
  /columndependency /schemadependency /createmodify /crossdatabase /crossserver /dimension
  /domain /endpoint /extendedproperty /foreignkey /fulltext /function /index /job /login
  /message /mview /mining /objectsize /package /partition /permission /policy /procedure
  /report /role /rule /schema /sequence /serverproperty /statistic /symmetrickey /synonym
  /systemobject /hiddenobject /table /tableusage /trigger /user /usage /type /view
  /xmlschema /parseddl

  /? /help  this text";
        #endregion
    }
}
