/*
 * Manages one named extended property for Informix tables, views, their columns and table indexes,
 * kept as rows in a separate property table. FetchObjects walks the documenter XML for one xtype,
 * looks up each object's current value among the XML's extendedProperty elements, and adds an
 * entry to the objects map keyed by object type, with column and index entries as children.
 * Connections open through OLE DB, falling back to ODBC. CheckExtendedPropertyTableExists and
 * GetTableDDL support detecting and creating the property table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using Syrenor.Visible;
using System.Xml;

namespace Syrenor.SqlSpec
{
    class InformixExtendedPropertyProvider : TableBasedExtendedPropertyProvider
    {
        /// <summary>
        /// Level columns allow NULL, which is why the row's delete compares them through NVL;
        /// PropVal is lvarchar here where the other providers use varchar.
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
    ,PropVal lvarchar(2048) not null
)";

        public InformixExtendedPropertyProvider(string connectionString, string propName)
            : base(connectionString, propName) { }

        public override IDbConnection GetOpenConnection()
        {
            IDbConnection conn;
            try
            {
               // OLE DB is tried first; any exception while creating or opening it makes the same
               // connection string be retried through ODBC.
               conn = new OleDbConnection(connectionString);
               conn.Open();
               return conn;
            }
            catch (Exception ex1)
            {
               try
                  {
                    conn = new OdbcConnection(connectionString);
                    conn.Open();
                    return conn;
                  }
               catch (Exception ex2)
                  {
                  // Both driver errors are put into one message; the original exceptions are not
                  // attached to the thrown exception.
                  string Message = string.Format(@"
Failed to connect to Informix using either OLEDB or ODBC using connection string:

{0}

OLEDB error was:

{1}

ODBC error was:

{2}", connectionString, ex1.Message, ex2.Message);

                  throw new ApplicationException(Message);
                  }
            }
        }

        public override void FetchObjects(XmlDocument xml, string objType, string xtype)
        {
            XmlNodeList nl = xml.SelectNodes(string.Format("/database/table[@xtype='{0}']", xtype));
            foreach (XmlElement elem in nl)
            {
                string tableName = elem.GetAttribute("name");

                string propVal = null;
                // The lookup matches objName against the unsplit table name; the helper's output
                // is placed without surrounding quotes, so it must supply the XPath literal
                // itself. No match leaves the value empty.
                XmlNode node = xml.SelectSingleNode(string.Format("/database/extendedProperty[@propName={0} and @objName={1} and @objType={2}]", Util.FixStringForXpathAttribute(propName), Util.FixStringForXpathAttribute(tableName), Util.FixStringForXpathAttribute(objType)));
                if (node != null)
                {
                    propVal = node.InnerText;
                }

                // Level zero stays empty and the table name goes in level one, so the row
                // identifies the object only by name and type.
                ExtendedPropertyInformix ep = new ExtendedPropertyInformix(string.Empty, string.Empty, tableName, objType, string.Empty, string.Empty, propName, string.IsNullOrEmpty(propVal) ? string.Empty : propVal);
                if (!objects.ContainsKey(objType))
                {
                    objects.Add(objType, new List<ExtendedPropertyBase>());
                }
                objects[objType].Add(ep);

                // Views get column children only; index children are added for tables alone.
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

        private void FetchChildObjects(XmlDocument xml, string objType, XmlElement elem, string tableName, ExtendedPropertyInformix ep, string childElement, string childType)
        {
            XmlNodeList nl = elem.SelectNodes(childElement);

            foreach (XmlElement child in nl)
            {
                string propVal = null;

                string objName = child.GetAttribute("name");

                // A dotted child name is cut to ParseName's part 1, so both the lookup and the
                // stored level-two name use the short form.
                if (objName.Contains("."))
                {
                    objName = Util.ParseName(objName, 1, Platform.Informix);
                }

                // parentObj is matched against the table name, so same-named columns or indexes of
                // different tables stay separate.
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

               // Children repeat the parent's table name and type in level one and carry their own
               // name and COLUMN or INDEX in level two.
               ep.AddChild(new ExtendedPropertyInformix(string.Empty, string.Empty, tableName, objType, objName, childType, propName, string.IsNullOrEmpty(propVal)?string.Empty:propVal), childType);
            }
        }

        public override DocBase GetDocumenter()
        {
            DocumentDetail dd = DocumentDetail.Table | DocumentDetail.View | DocumentDetail.Index;
            return new InformixDoc(connectionString, new List<string>(), 300, 0, 0, 0, true, false, 0, null, null, dd, null, null);
        }

        public override bool CheckExtendedPropertyTableExists()
        {
            string query = string.Format("SELECT * FROM systables where tabname='{0}'", ExtendedPropertyTableBased.ExtendePropertyTableName);
            using (IDbConnection conn = GetOpenConnection())
            {
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = query;
                    cmd.CommandType = CommandType.Text;

                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        // Any row returned for that tabname counts as the table existing; no row
                        // gives false.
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
