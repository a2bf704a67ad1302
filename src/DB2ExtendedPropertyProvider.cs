/*
 * Collects DB2 remarks for tables, views and their columns into property entries and writes them
 * back. FetchObjects builds a documenter limited to tables and views, reads its XML, and fills the
 * objects map keyed by "TABLE" or "VIEW"; each entry holds one child entry per column. Save opens
 * one connection and passes it to every entry in turn. The map is null until FetchObjects runs, so
 * ExtendedProperties returns null and Save throws before then.
 */
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
    public class DB2ExtendedPropertyProvider : ExtendedPropertyProvider
    {
        private string connectionString;

        /// <summary>
        /// Keyed by object type; each list holds one entry per table or view, in the XML's document
        /// order. Each FetchObjects call replaces the whole map.
        /// </summary>
        private Dictionary<string, List<ExtendedPropertyBase>> objects;

        public override Dictionary<string, List<ExtendedPropertyBase>> ExtendedProperties
        {
            get { return objects; }
        }

        public DB2ExtendedPropertyProvider(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public override IDbConnection GetOpenConnection()
        {
            return DB2Doc.GetConnection(connectionString, true);
        }

        public override void Save()
        {
            using (IDbConnection conn = GetOpenConnection())
            {
                // One connection is shared by all entries and disposed after the loop; an
                // exception from any entry's Save stops the loop, so later entries are not saved.
                foreach (List<ExtendedPropertyBase> l in objects.Values)
                {
                    foreach (ExtendedPropertyBase ep in l)
                    {
                        ep.Save(conn);
                    }
                }
            }
        }

        public override void FetchObjects()
        {
            objects = new Dictionary<string, List<ExtendedPropertyBase>>();
            
            DocumentDetail dd = DocumentDetail.Table | DocumentDetail.View;
            DocBase d = new DB2Doc(connectionString, new List<string>(), 300, 0, 0, 0, true, null, null, false, 0, dd, null, null);
            XmlDocument xml = d.GetXml();

            // The XML marks tables with xtype U and views with xtype V; each call maps one of
            // these to the type name used as the map key.
            FetchObjects(xml, "TABLE", "U");
            FetchObjects(xml, "VIEW", "V");
        }

        private void FetchObjects(XmlDocument xml, string objType, string xtype)
        {
            XmlNodeList nl = xml.SelectNodes(string.Format("/database/table[@xtype='{0}']", xtype));
            foreach (XmlElement elem in nl)
            {
                string fullName = elem.GetAttribute("name");
                string remarks = elem.GetAttribute("remarks");

                string schema, objName;
                schema = Util.ParseName(fullName, 0, Platform.DB2);
                objName = Util.ParseName(fullName, 1, Platform.DB2);

                ExtendedPropertyDB2 ep = new ExtendedPropertyDB2(schema, "SCHEMA", objName, objType, null, null, string.IsNullOrEmpty(remarks) ? string.Empty : remarks);
                if (!objects.ContainsKey(objType))
                {
                    objects.Add(objType, new List<ExtendedPropertyBase>());
                }
                objects[objType].Add(ep);
                XmlNodeList columns = elem.SelectNodes("column");
                foreach (XmlElement column in columns)
                {
                    string colRemarks = column.GetAttribute("remarks");
                    string colName = column.GetAttribute("name");

                    ep.AddChild(new ExtendedPropertyDB2(schema, "SCHEMA", objName, objType, colName, "COLUMN", string.IsNullOrEmpty(colRemarks) ? string.Empty : colRemarks), "COLUMN");
                }
            }
        }
    }
}
