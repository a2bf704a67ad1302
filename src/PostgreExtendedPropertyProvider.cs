using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.Data.Odbc;
using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
    public class PostgreExtendedPropertyProvider : ExtendedPropertyProvider
    {
        private string connectionString;
        private Dictionary<string, List<ExtendedPropertyBase>> objects;

        public override Dictionary<string, List<ExtendedPropertyBase>> ExtendedProperties
        {
            get { return this.objects; }
        }

        public PostgreExtendedPropertyProvider(string connectionString)
            : base()
        {
            this.connectionString = connectionString;
        }

        public override IDbConnection GetOpenConnection()
        {
            IDbConnection conn = new OdbcConnection(this.connectionString);
            conn.Open();
            return conn;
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
            this.objects = new Dictionary<string, List<ExtendedPropertyBase>>();
            DocumentDetail detail = (DocumentDetail.Table | DocumentDetail.View | DocumentDetail.Procedure | DocumentDetail.Function | DocumentDetail.ExtendedProperty);
            // Procedures and functions are requested, but only tables and views are collected
            // below.
            PostgreDoc doc = new PostgreDoc(this.connectionString, 300, 0, 0, 0, 0, true, false, null, detail, null, null);
            XmlDocument doc0 = doc.GetXml();
            this.FetchObjects(doc0, "TABLE", "U", "table");
            this.FetchObjects(doc0, "VIEW", "V", "table");
        }

        /// <summary>
        /// fetches tables and columns.  ignores indexes and triggers because you can't document those directly in PostgreSQL
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="objType"></param>
        /// <param name="xtype"></param>
        /// <param name="xpathName"></param>
        private void FetchObjects(XmlDocument xml, string objType, string xtype, string xpathName)
        {
            XmlNodeList list = xml.SelectNodes(String.Format("/database/{0}[@xtype='{1}']", xpathName, xtype));

            foreach (XmlElement elem in list)
            {
                string name = elem.GetAttribute("name");
                // This document uses a "comment" attribute, not "comments" as in the Oracle
                // output.
                string comment = elem.GetAttribute("comment");
                string levelZeroName = Util.ParseName(name, 0, Platform.PostgreSQL);
                string levelOneName = Util.ParseName(name, 1, Platform.PostgreSQL);
                // Postgres comments carry no property name; an empty comment becomes "" so Replace
                // in GetUpdateQuery cannot throw.
                ExtendedPropertyPostgre ep = new ExtendedPropertyPostgre(levelZeroName, "SCHEMA", levelOneName, objType, null, null, null, String.IsNullOrEmpty(comment) ? String.Empty : comment);

                if (!this.objects.ContainsKey(objType))
                {
                    this.objects.Add(objType, new List<ExtendedPropertyBase>());
                }

                this.objects[objType].Add(ep);

                // Columns are read only for table elements, which include views because both are
                // fetched with xpathName "table".
                if (xpathName == "table")
                {
                    XmlNodeList columns = elem.SelectNodes("column");

                    foreach (XmlElement column in columns)
                    {
                        string colComment = column.GetAttribute("comment");
                        string colName = column.GetAttribute("name");
                        // Columns get the parent's schema and object as levels 0 and 1, so the
                        // saved statement is COMMENT ON COLUMN schema.table.column.
                        ep.AddChild(new ExtendedPropertyPostgre(levelZeroName, "SCHEMA", levelOneName, objType, colName, "COLUMN", null, String.IsNullOrEmpty(colComment) ? String.Empty : colComment), "COLUMN");
                    }
                }
            }
        }
    }
}
