/*
 * Manages one named extended property for Sybase tables, views, their columns and table indexes,
 * stored as rows in a separate property table. FetchObjects reads the documenter XML for one
 * xtype, splits each full name into owner and name, looks up the current value among the
 * extendedProperty elements, and adds an entry keyed by object type. Columns and, for tables,
 * indexes become child entries carrying the owner as level zero with type USER.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Syrenor.Visible;
using System.Xml;

namespace Syrenor.SqlSpec
{
    class SybaseExtendedPropertyProvider : TableBasedExtendedPropertyProvider
    {
        /// <summary>
        /// Level columns are nullable, which is why the row's delete uses coalesce; PropName and
        /// PropVal are not null.
        /// </summary>
        const string tableDDL = @"
create table {0}
(
     LevelZeroName varchar(100) 
    ,LevelZeroType varchar(100) 
    ,LevelOneName varchar(100) 
    ,LevelOneType varchar(100) 
    ,LevelTwoName varchar(100) 
    ,LevelTwoType varchar(100) 
    ,PropName varchar(100) not null
    ,PropVal varchar(2048) not null
)";

        public SybaseExtendedPropertyProvider(string connectionString, string propName): base(connectionString, propName) {}

        public override IDbConnection GetOpenConnection()
        {
            return SybaseDoc.GetOpenConnection(connectionString);
        }

        public override void FetchObjects(XmlDocument xml, string objType, string xtype)
        {
            XmlNodeList nl = xml.SelectNodes(string.Format("/database/table[@xtype='{0}']", xtype));
            foreach (XmlElement elem in nl)
            {
                string fullName = elem.GetAttribute("name");
                string owner, objName;
                // Part 0 of the parsed name becomes the owner in level zero, part 1 the object
                // name in level one.
                owner = Util.ParseName(fullName, 0, Platform.Sybase);
                objName = Util.ParseName(fullName, 1, Platform.Sybase);

                string propVal = null;
                // The top-level lookup keys on the unsplit full name, not the split parts; the
                // helper's result is placed without quotes, so it must produce the XPath literal.
                XmlNode node = xml.SelectSingleNode(string.Format("/database/extendedProperty[@propName={0} and @objName={1} and @objType={2}]", Util.FixStringForXpathAttribute(propName), Util.FixStringForXpathAttribute(fullName), Util.FixStringForXpathAttribute(objType)));
                if (node != null)
                {
                    propVal = node.InnerText;
                }

                ExtendedPropertySybase ep = new ExtendedPropertySybase(owner, "USER", objName, objType, string.Empty, string.Empty, propName, string.IsNullOrEmpty(propVal)?string.Empty:propVal);
                if (!objects.ContainsKey(objType))
                {
                    objects.Add(objType, new List<ExtendedPropertyBase>());
                }
                objects[objType].Add(ep);

                // Views get only column children, while tables also get index children.
                if (objType == "TABLE" || objType == "VIEW")
                {
                    FetchChildObjects(xml, objType, elem, objName, ep, "column", "COLUMN", owner, "USER");
                }

                if (objType == "TABLE")
                {
                    FetchChildObjects(xml, objType, elem, objName, ep, "index", "INDEX", owner, "USER");
                }
            }
        }

        private void FetchChildObjects(XmlDocument xml, string objType, XmlElement elem, string tableName, ExtendedPropertySybase ep, string childElement, string childType, string level0name, string level0type)
        {
            XmlNodeList nl = elem.SelectNodes(childElement);

            foreach (XmlElement child in nl)
            {
                string propVal = null;

                string objName = child.GetAttribute("name");

                // A dotted child name is reduced to ParseName's part 1, so lookup and stored
                // level-two name use the short form.
                if (objName.Contains("."))
                {
                    objName = Util.ParseName(objName, 1, Platform.Sybase);
                }

                // parentObj is owner plus dot plus table name; for owner dbo and table items the
                // lookup uses dbo.items, which must match the XML's full name.
                XmlNode node = xml.SelectSingleNode(string.Format("/database/extendedProperty[@propName={0} and @objName={1} and @parentObj={2} and @objType={3}]",
                    Util.FixStringForXpathAttribute(propName),
                    Util.FixStringForXpathAttribute(objName),
                    Util.FixStringForXpathAttribute(level0name + "." + tableName),
                    Util.FixStringForXpathAttribute(childType)
                    ));
                if (node != null)
                {
                    propVal = node.InnerText;
                }

               // Children carry the owner in level zero, the table name and type in level one, and
               // their own name and COLUMN or INDEX in level two.
               ep.AddChild(new ExtendedPropertySybase(level0name, level0type, tableName, objType, objName, childType, propName,string.IsNullOrEmpty(propVal)?string.Empty:propVal), childType);
            }
        }

        public override DocBase GetDocumenter()
        {
            // Index is included in the detail flags so index elements appear in the XML for
            // tables.
            DocumentDetail dd = DocumentDetail.Table | DocumentDetail.View | DocumentDetail.Index;
            return new SybaseDoc(connectionString, 300, 0, 0, 0, true, false, false, System.IO.Path.GetTempPath(), 0, 100, null, null, null, null, dd, null, null);
        }

        public override bool CheckExtendedPropertyTableExists()
        {
            string query = string.Format("SELECT * FROM sysobjects where type='U' and name='{0}'", ExtendedPropertyTableBased.ExtendePropertyTableName);
            using (IDbConnection conn = GetOpenConnection())
            {
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = query;
                    cmd.CommandType = CommandType.Text;

                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        // Any user table row with that name means the property table exists;
                        // otherwise false.
                        if (reader.Read())
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public override string GetTableDDL()
        {
            return string.Format(tableDDL, ExtendedPropertyTableBased.ExtendePropertyTableName);
        }
    }
}
