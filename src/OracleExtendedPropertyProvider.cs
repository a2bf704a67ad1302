using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
    public class OracleExtendedPropertyProvider : ExtendedPropertyProvider
    {
        private string connectionString;
        private Dictionary<string, List<ExtendedPropertyBase>> objects;

        public override Dictionary<string, List<ExtendedPropertyBase>> ExtendedProperties
        {
            get { return this.objects; }
        }

        public OracleExtendedPropertyProvider(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public override IDbConnection GetOpenConnection()
        {
            return OracleDoc.GetOpenConnection(this.connectionString);
        }

        public override void Save()
        {
            using (IDbConnection conn = this.GetOpenConnection())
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
            // Rebuilt on every fetch, discarding unsaved edits.
            this.objects = new Dictionary<string, List<ExtendedPropertyBase>>();
            DocumentDetail detail = DocumentDetail.Table | DocumentDetail.View | DocumentDetail.MaterializedView | DocumentDetail.ExtendedProperty;
            // Only tables, views, materialized views and their comments are requested for
            // documenting.
            OracleDoc doc = new OracleDoc(this.connectionString, 300, 0, 0, 0, false, 0, true, detail, null, null);
            XmlDocument doc0 = doc.GetXml();
            this.FetchObjects(doc0, "TABLE", "U");
            this.FetchObjects(doc0, "VIEW", "V");
        }

        /// <summary>
        /// fetches tables and columns.  ignores indexes and triggers because you can't document those directly in oracle.
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="objType"></param>
        /// <param name="xtype"></param>
        private void FetchObjects(XmlDocument xml, string objType, string xtype)
        {
            // Views are matched through the same table element, distinguished only by xtype.
            XmlNodeList list = xml.SelectNodes(String.Format("/database/table[@xtype='{0}']", xtype));

            foreach (XmlElement elem in list)
            {
                // The name is schema-qualified and split into schema (part 0) and object (part 1).
                string name = elem.GetAttribute("name");
                string comment = elem.GetAttribute("comments");

                string levelZeroName = Util.ParseName(name, 0, Platform.Oracle);
                string levelOneName = Util.ParseName(name, 1, Platform.Oracle);

                // An absent or empty comments attribute becomes an empty string, so PropValue is
                // never null and Replace in GetUpdateQuery cannot throw.
                ExtendedPropertyOracle ep = new ExtendedPropertyOracle(levelZeroName, "SCHEMA", levelOneName, objType, null, null, String.IsNullOrEmpty(comment) ? String.Empty : comment);

                if (!this.objects.ContainsKey(objType))
                {
                    this.objects.Add(objType, new List<ExtendedPropertyBase>());
                }

                this.objects[objType].Add(ep);

                XmlNodeList columns = elem.SelectNodes("column");

                foreach (XmlElement column in columns)
                {
                    string colComment = column.GetAttribute("comments");
                    string colName = column.GetAttribute("name");
                    // Column children keep the parent's schema and object at levels 0 and 1, so
                    // their update statement names schema.table.column.
                    ep.AddChild(new ExtendedPropertyOracle(levelZeroName, "SCHEMA", levelOneName, objType, colName, "COLUMN", String.IsNullOrEmpty(colComment) ? String.Empty : colComment), "COLUMN");
                }
            }
        }
    }
}
