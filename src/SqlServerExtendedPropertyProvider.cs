/*
 * Loads SQL Server object metadata and existing comments into a tree of ExtendedPropertySqlServer
 * items, then writes back any that were edited. FetchObjects asks the documenter for an XML
 * description and records the server version. It then creates one database-level entry plus
 * top-level items per object type, each holding the value found in a matching extendedProperty
 * element. Tables, views and routines get child items for their columns, indexes, triggers or
 * parameters. Save opens a connection and saves each top-level item, and recursion in
 * ExtendedPropertyBase reaches the dirty children. FetchObjects must run before Save or
 * ExtendedProperties is used.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
    public class SqlServerExtendedPropertyProvider : ExtendedPropertyProvider
    {
        /// <summary>
        /// Set by FetchObjects from the documenter and passed to every item created afterwards.
        /// </summary>
        private int majorVersion;
        private string connectionString;
        private string propName;
        /// <summary>
        /// SCHEMA or USER, chosen in FetchObjects. The helper fetch methods read it, so it must be
        /// set before they run.
        /// </summary>
        private string schemaOrUser;
        /// <summary>
        /// Null until FetchObjects runs. Keys are object type strings such as DATABASE, TABLE or
        /// TRIGGER, and each list holds top-level items with their children hanging below them.
        /// </summary>
        private Dictionary<string, List<ExtendedPropertyBase>> objects;

        public SqlServerExtendedPropertyProvider(string connectionString, string propName)
        {
            this.connectionString = connectionString;
            this.propName = propName;
        }

        public override Dictionary<string, List<ExtendedPropertyBase>> ExtendedProperties
        {
            get { return this.objects; }
        }

        /// <summary>
        /// Returns an opened connection that the caller owns and must dispose, as Save does with
        /// using.
        /// </summary>
        public override IDbConnection GetOpenConnection()
        {
            SqlConnection cnn = new SqlConnection(this.connectionString);
            cnn.Open();
            return cnn;
        }

        public override void Save()
        {
            using(IDbConnection conn = this.GetOpenConnection())
            {
                // this is tricky and worth an explanation.
                // we don't want to call save() on all items, just the dirty ones.
                // happily, our XXXEP classes all call save() on their children in their save() implementation...
                // so as long as we call save() on all the top-level items, the dirty ones will be updated no matter how deeply nested.
                foreach (List<ExtendedPropertyBase> list in this.objects.Values)
                {
                    foreach (ExtendedPropertyBase ep in list)
                    {
                        ep.Save(conn);
                    }
                }
            }
        }

        public override void FetchObjects()
        {
            // Replaces any earlier result, so edits from a previous fetch that were never saved
            // are dropped.
            this.objects = new Dictionary<string, List<ExtendedPropertyBase>>();
            string tempPath = System.IO.Path.GetTempPath();
            DocumentDetail detail = (DocumentDetail.Table | DocumentDetail.View | DocumentDetail.Procedure | DocumentDetail.Function | DocumentDetail.Trigger | DocumentDetail.Schema | DocumentDetail.ExtendedProperty);
            SqlServerDoc doc = new SqlServerDoc(this.connectionString, 300, 0, 0, 0, true, 100, tempPath, 0, false, true, detail, null, null);
            List<string> filenames = new List<string>();
            XmlDocument doc0 = doc.GetXml(filenames);
            this.majorVersion = doc.MajorVersion;
            // Major versions above 8 address level 0 as SCHEMA and older ones as USER: 9 gives
            // SCHEMA, 8 gives USER.
            this.schemaOrUser = doc.MajorVersion > 8 ? "SCHEMA" : "USER";


            // put the db entry into the outer dictionary as its own list so it can have it's own extended properties
            XmlElement dbNode = doc0.SelectSingleNode(String.Format("/database/extendedProperty[@propName={0} and not(@objType)]", Util.FixStringForXpathAttribute(this.propName))) as XmlElement;
            // When no such element exists, the database entry starts with an empty comment, and
            // writing it later takes the add branch of the batch.
            string oldDbComment = dbNode != null ? dbNode.InnerText : string.Empty;

            if (!this.objects.ContainsKey(("DATABASE")))
            {
                this.objects.Add("DATABASE", new List<ExtendedPropertyBase>());
            }
            // A level-0 type of DATABASE makes ExtendedPropertySqlServer pass NULL for both
            // level-0 arguments, so the property targets the database itself.
            this.objects["DATABASE"].Add(new ExtendedPropertySqlServer(doc.DatabaseName, "DATABASE", null, null, null, null, this.propName, oldDbComment, this.majorVersion));

            // Several xtype codes share one objType key, so their items land in one list in call
            // order. Tables and views are read from table elements, and routines from procedure
            // elements.
            this.FetchObjects(doc0, "TABLE", "U", "table");
            this.FetchObjects(doc0, "VIEW", "V", "table");
            this.FetchObjects(doc0, "PROCEDURE", "P", "procedure");
            this.FetchObjects(doc0, "PROCEDURE", "PC", "procedure");
            this.FetchObjects(doc0, "PROCEDURE", "X", "procedure");
            this.FetchObjects(doc0, "FUNCTION", "FN", "procedure");
            this.FetchObjects(doc0, "FUNCTION", "TF", "procedure");
            this.FetchObjects(doc0, "FUNCTION", "IF", "procedure");
            this.FetchObjects(doc0, "FUNCTION", "FS", "procedure");
            this.FetchObjects(doc0, "FUNCTION", "AF", "procedure");
            this.FetchObjects(doc0, "FUNCTION", "FT", "procedure");
            // Schemas and triggers listed at the top level are addressed by their name alone at
            // level 0.
            this.FetchDatabaseScopedObjects(doc0, "SCHEMA", "SCHEMA", "schema");
            this.FetchDatabaseScopedObjects(doc0, "TRIGGER", "TR", "trigger");
            this.FetchDatabaseScopedObjects(doc0, "TRIGGER", "TA", "trigger");
        }

        /// <summary>
        /// Adds one top-level item per matching element, using the element's name as the level-0
        /// name and objType as the level-0 type, with no deeper levels and no children. The
        /// existing comment is looked up by property name, object name and type, and an item with
        /// no match starts with an empty value.
        /// </summary>
        private void FetchDatabaseScopedObjects(XmlDocument xml, string objType, string xtype, string xpathName)
        {
            XmlNodeList list = xml.SelectNodes(String.Format("/database/{0}[@xtype='{1}']", xpathName, xtype));

            foreach (XmlElement elem in list)
            {
                string propValue = null;
                string name = elem.GetAttribute("name");

                // try to fetch the existing comment from the database and assign it to this object
                XmlNode ep = xml.SelectSingleNode(String.Format("/database/extendedProperty[@propName={0} and @objName={1} and @objType={2}]", Util.FixStringForXpathAttribute(this.propName), Util.FixStringForXpathAttribute(name), Util.FixStringForXpathAttribute(objType)));

                if (ep != null)
                {
                    propValue = ep.InnerText;
                }

                ExtendedPropertySqlServer temp = new ExtendedPropertySqlServer(name, objType, null, null, null, null, this.propName, String.IsNullOrEmpty(propValue) ? String.Empty : propValue, this.majorVersion);

                if(!this.objects.ContainsKey(objType))
                {
                    this.objects.Add(objType, new List<ExtendedPropertyBase>());
                }

                this.objects[objType].Add(temp);
            }
        }

        /// <summary>
        /// Creates a two-level item per matching element, with the schema or owner at level 0 and
        /// the object at level 1 typed objType, and then attaches its children. The comment lookup
        /// matches the full element name rather than the parsed parts.
        /// </summary>
        private void FetchObjects(XmlDocument xml, string objType, string xtype, string xpathName)
        {
            XmlNodeList list = xml.SelectNodes(String.Format( "/database/{0}[@xtype='{1}']", xpathName, xtype));

            foreach (XmlElement elem in list)
            {
                string propValue = null;
                string name = elem.GetAttribute("name");
                // Parts 0 and 1 of the element name, as parsed for SQL Server, become the level-0
                // and level-1 names.
                string levelZeroName = Util.ParseName(name, 0, Platform.SqlServer);
                string levelOneName = Util.ParseName(name, 1, Platform.SqlServer);

                // try to fetch the existing comment from the database and assign it to this object
                XmlNode ep = xml.SelectSingleNode(String.Format("/database/extendedProperty[@propName={0} and @objName={1} and @objType={2}]", Util.FixStringForXpathAttribute(this.propName), Util.FixStringForXpathAttribute(name), Util.FixStringForXpathAttribute(objType)));

                if (ep != null)
                {
                    propValue = ep.InnerText;
                }

                // A missing comment is stored as an empty string rather than null, so the value is
                // always a string.
                ExtendedPropertySqlServer temp = new ExtendedPropertySqlServer(levelZeroName, this.schemaOrUser, levelOneName, objType, null, null, this.propName, String.IsNullOrEmpty(propValue) ? String.Empty : propValue, this.majorVersion);

                if(!this.objects.ContainsKey(objType))
                {
                    this.objects.Add(objType, new List<ExtendedPropertyBase>());
                }

                this.objects[objType].Add(temp);

                // Tables get column, index and trigger children, views get only columns, and
                // procedures and functions get their parameters. Each group is keyed by its child
                // type under the parent.
                if (objType == "TABLE" || objType == "VIEW")
                {
                    this.FetchChildObjects(xml, levelZeroName, objType, elem, name, levelOneName, temp, "column", "COLUMN");

                    if(objType == "TABLE")
                    {
                        this.FetchChildObjects(xml, levelZeroName, objType, elem, name, levelOneName, temp, "index", "INDEX");
                        this.FetchChildObjects(xml, levelZeroName, objType, elem, name, levelOneName, temp, "trigger", "TRIGGER");
                    }
                }

                if (objType == "FUNCTION" || objType == "PROCEDURE")
                {
                    this.FetchChildObjects(xml, levelZeroName, objType, elem, name, levelOneName, temp, "param", "PARAMETER");
                }
            }
        }

        /// <summary>
        /// Adds one child per child element under the parent item, keyed by childType. Each child
        /// is addressed as schema at level 0, parent object at level 1 and child at level 2.
        /// </summary>
        private void FetchChildObjects(XmlDocument xml, string levelZeroName, string parentType, XmlElement elem, string parentName, string parentOnePartName, ExtendedPropertySqlServer ep, string childElement, string childType)
        {
            XmlNodeList columns = elem.SelectNodes(childElement);

            foreach(XmlElement column in columns)
            {
                string propValue = null;
                string name = column.GetAttribute("name");
                string temp = name;

                // A dotted child name keeps only part 1 for the level-2 name, while the comment
                // lookup below still uses the full name.
                if(temp.Contains("."))
                {
                    temp = Util.ParseName(temp, 1, Platform.SqlServer);
                }

                // try to fetch the existing comment from the database and assign it to this object
                XmlNode colEP = xml.SelectSingleNode(String.Format("/database/extendedProperty[@propName={0} and @objName={1} and @parentObj={2} and @objType={3}]", Util.FixStringForXpathAttribute(this.propName), Util.FixStringForXpathAttribute(name), Util.FixStringForXpathAttribute(parentName), Util.FixStringForXpathAttribute(childType)));

                // The lookup also requires parentObj to equal the parent's full name, so
                // same-named children of different parents keep separate comments. With no match,
                // propValue stays null and becomes an empty value.
                if (colEP != null)
                {
                    propValue = colEP.InnerText;
                }

                // NOTE:  here we switched the lx names around to put our new child object into the right place in the tree
                ep.AddChild(new ExtendedPropertySqlServer(levelZeroName, this.schemaOrUser, parentOnePartName, parentType, temp, childType, this.propName, String.IsNullOrEmpty(propValue) ? String.Empty : propValue, this.majorVersion), childType);
            }
        }
    }
}
