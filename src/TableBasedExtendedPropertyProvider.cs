using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.Data;

namespace Syrenor.SqlSpec
{
    /// <summary>
    /// provides extended properties for platforms that store extended properties in a table.
    /// extended property means user-entered documentation (comments) for database objects.
    /// </summary>
    internal abstract class TableBasedExtendedPropertyProvider : ExtendedPropertyProvider
    {
        /// <summary>
        /// Filled by String.Format with the DDL as {0}, so any literal braces added to this text
        /// must be doubled or formatting throws.
        /// </summary>
        private const string tableMissingMsg = @"
To annotate your database with comments, you must first create a table to store them.  

Do you want me to create one now?  Here's the DDL I will execute: 

{0}

Once the table has been created, try clicking the Fetch button again.";

        protected string connectionString;
        protected string propName;
        protected Dictionary<string, List<ExtendedPropertyBase>> objects;

        public override Dictionary<string, List<ExtendedPropertyBase>> ExtendedProperties { 
            get { return this.objects; }
        }

        public TableBasedExtendedPropertyProvider(string connectionString, string propName)
        {
            this.connectionString = connectionString;
            this.propName = propName;
        }

        public override void Save()
        {
            // One connection is shared by every item's Save, so all dirty comments in the tree are
            // written through it; it is disposed even if a write throws partway.
            using(IDbConnection conn = GetOpenConnection())
            {
                // this is tricky and worth an explanation.
                // we don't want to call save() on all items, just the dirty ones.
                // happily, our XXXEP classes all call save() on their children in their save() implementation...
                // so as long as we call save() on all the top-level items, the dirty ones will be updated no matter how deeply nested.
                foreach (List<ExtendedPropertyBase> list in this.objects.Values)
                {
                    foreach (ExtendedPropertyBase ep in list)
                    {
                        // Each item saves itself only when dirty and then recurses into its
                        // children, so calling Save on top-level items reaches every nested
                        // change.
                        ep.Save(conn);
                    }
                }
            }
        }

        public override void FetchObjects()
        {
            // When the comments table is missing, the user is offered its DDL; the default button
            // is No, so pressing Enter leaves the database untouched.
            if (!CheckExtendedPropertyTableExists())
            {
                string ddl = GetTableDDL();
                string msg = String.Format(tableMissingMsg, ddl);

                DialogResult promptResult = MessageBox.Show(msg, "Need to add table for storing comments", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                if (promptResult == DialogResult.Yes)
                {
                    using (IDbConnection conn = GetOpenConnection())
                    {
                        using (IDbCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandText = ddl;
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    // Declining leaves this.objects as it was (null on first fetch), so callers
                    // must not assume ExtendedProperties is populated after this call.
                    return;
                }
            }

            // Rebuilt on every fetch, so edits not yet saved are discarded by a refetch.
            this.objects = new Dictionary<string, List<ExtendedPropertyBase>>();

            DocBase doc = GetDocumenter();
            XmlDocument doc0 = doc.GetXml();

            // Only tables ("U") and views ("V") are collected here; other object kinds get no
            // entries from this provider.
            this.FetchObjects(doc0, "TABLE", "U");
            this.FetchObjects(doc0, "VIEW", "V");
        }

        public abstract bool CheckExtendedPropertyTableExists();

        public abstract DocBase GetDocumenter();

        public abstract void FetchObjects(XmlDocument xml, string objType, string xtype);

        public abstract string GetTableDDL();
    }
}
