/*
 * Manages one named extended property for MySQL tables, views, their columns and table indexes,
 * stored as rows in a separate property table. FetchObjects reads the documenter XML for one
 * xtype, looks up each object's current value among the extendedProperty elements, and adds an
 * entry per object to the objects map keyed by type, attaching columns and, for tables, indexes as
 * children. Entries missing from the XML get an empty value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Syrenor.Visible;
using System.Xml;

namespace Syrenor.SqlSpec
{
    class MySqlExtendedPropertyProvider : TableBasedExtendedPropertyProvider
    {
        /// <summary>
        /// Level columns are nullable, which is why the row's delete wraps them in coalesce;
        /// PropName and PropVal are not null.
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

        public MySqlExtendedPropertyProvider(string connectionString, string propName)
            : base(connectionString, propName) { }

        public override IDbConnection GetOpenConnection()
        {
            // The caller owns the opened connection and must dispose it.
            IDbConnection conn = MySqlDoc2.GetMySqlConnection(connectionString);
            conn.Open();
            return conn;
        }

        public override DocBase GetDocumenter()
        {
            // Index is included in the detail flags so the XML carries the index elements that
            // FetchObjects reads for tables.
            DocumentDetail dd = DocumentDetail.Table | DocumentDetail.View | DocumentDetail.Index ;
            return new MySqlDoc2(connectionString, 300, 0, 0, 0, false, 0, dd, null, null);
        }

        public override void FetchObjects(XmlDocument xml, string objType, string xtype)
        {
            XmlNodeList nl = xml.SelectNodes(string.Format("/database/table[@xtype='{0}']", xtype));
            foreach (XmlElement elem in nl)
            {
                string tableName = elem.GetAttribute("name");

                string propVal = null;
                // Lookup keys on the unsplit table name and object type; the helper's result is
                // placed without quotes, so it must form the XPath literal. No match leaves the
                // value empty.
                XmlNode node = xml.SelectSingleNode(string.Format("/database/extendedProperty[@propName={0} and @objName={1} and @objType={2}]", Util.FixStringForXpathAttribute(propName), Util.FixStringForXpathAttribute(tableName), Util.FixStringForXpathAttribute(objType)));
                if (node != null)
                {
                    propVal = node.InnerText;
                }

                // Level zero stays empty; the table name and its type fill level one.
                ExtendedPropertyMySql ep = new ExtendedPropertyMySql(string.Empty, string.Empty, tableName, objType, string.Empty, string.Empty, propName, string.IsNullOrEmpty(propVal) ? string.Empty : propVal);
                if (!objects.ContainsKey(objType))
                {
                    objects.Add(objType, new List<ExtendedPropertyBase>());
                }
                objects[objType].Add(ep);

                // Views get only column children, while tables get both columns and indexes.
                if (objType == "TABLE" || objType == "VIEW")
                {
                    FetchChildObjects(xml, objType, elem, tableName, ep, "column", "COLUMN");
                }

                if (objType == "TABLE")
                {
                    FetchChildObjects(xml, objType, elem, tableName, ep, "index", "INDEX");
                }
            }
        }

        private void FetchChildObjects(XmlDocument xml, string objType, XmlElement elem, string tableName, ExtendedPropertyMySql ep, string childElement, string childType)
        {
            XmlNodeList nl = elem.SelectNodes(childElement);

            foreach (XmlElement child in nl)
            {
                string propVal = null;

                string objName = child.GetAttribute("name");

                // Dotted child names are reduced to ParseName's part 1, so lookup and stored
                // level-two name both use the short form.
                if (objName.Contains("."))
                {
                    objName = Util.ParseName(objName, 1, Platform.MySQL);
                }

                XmlNode node = xml.SelectSingleNode(string.Format("/database/extendedProperty[@propName={0} and @objName={1} and @parentObj={2} and @objType={3}]",
                    Util.FixStringForXpathAttribute(propName),
                    Util.FixStringForXpathAttribute(objName),
                    Util.FixStringForXpathAttribute(tableName),
                    Util.FixStringForXpathAttribute(childType)
                    ));
                if (node != null)
                {
                    propVal = node.InnerText;
                }

                // Each child repeats the parent's table name and type in level one and stores its
                // own name and COLUMN or INDEX in level two.
                ep.AddChild(new ExtendedPropertyMySql(string.Empty, string.Empty, tableName, objType, objName, childType, propName, string.IsNullOrEmpty(propVal) ? string.Empty : propVal), childType);
            }
        }

        public override bool CheckExtendedPropertyTableExists()
        {
            string query = "SHOW TABLES";
            using (IDbConnection conn = GetOpenConnection())
            {
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = query;
                    cmd.CommandType = CommandType.Text;

                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        // Every table name is read and compared with ==, an exact case-sensitive
                        // match; the first hit returns true, and reaching the end gives false.
                        while(reader.Read())
                        {
                            string tableName = reader.GetString(0);
                            if (tableName == ExtendedPropertyTableBased.ExtendePropertyTableName)
                            {
                                return true;
                            }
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
