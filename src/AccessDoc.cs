/*
 * Builds the XML description of an Access database file through the shared OLE DB fetch steps of
 * its base class. It adds Access-specific root attributes, reformats code text, and can append
 * sample rows. It passes Platform.Access to the base constructor, so the shared steps emit
 * procedures as view-like table elements and skip dependency scanning.
 */
using System;
using System.Xml;
using System.Data.OleDb ;
using System.IO;

using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
    /// <summary>
    /// Document doctor to create xml file to an Access database
    /// </summary>
    class AccessDoc : OledbDoc
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="detail"></param>
        /// <param name="timeout"></param>
        public AccessDoc(string connectionString, int whatsNewHours, Syrenor.Visible.DocumentDetail detail, int sampleRowsTable, int sampleRowsView, int maxCharsForSampleRowCell, int timeout, bool parseXmlComments, bool omitSystemObjects, string sampleSortOrder, XmlDocument configXML)
            : base(connectionString, whatsNewHours, detail, Syrenor.Visible.Platform.Access, sampleRowsTable, sampleRowsView, maxCharsForSampleRowCell, timeout, parseXmlComments, omitSystemObjects, sampleSortOrder, configXML)
        {
        }

        /// <summary>
        /// GetXml
        /// </summary>
        /// <returns></returns>
        public override XmlDocument GetXml()
        {
            using (OleDbConnection conn = new OleDbConnection(connectionString))
            {
                conn.Open();
                XmlDocument xml = new XmlDocument();
                xml.LoadXml("<database/>");
                // The database name is the file name without its extension, for example
                // C:\data\Sales.accdb gives Sales; the full path goes into the filename attribute.
                string dbName = Path.GetFileNameWithoutExtension(conn.DataSource);
                xml.DocumentElement.SetAttribute("name", dbName);
                xml.DocumentElement.SetAttribute("filename", conn.DataSource);
                xml.DocumentElement.SetAttribute("serverVersion", conn.ServerVersion);
                xml.DocumentElement.SetAttribute("provider", conn.Provider);
                xml.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());
                // For a UNC path the server is the host part in upper case; for any other path it
                // is the local machine name.
                xml.DocumentElement.SetAttribute("server", OledbDoc.GetServerNameFromPathForAccess(conn.DataSource));
                FetchEverything(xml, conn);
                
                // Runs after FetchEverything because it rewrites the code child elements that
                // FixDdl creates there.
                if (Util.GetDetail(detail, Syrenor.Visible.DocumentDetail.DDL))
                {
                    FormatCodeForAccess(xml);
                }

                // Sample rows are optional; a failure here is logged and the document built so far
                // is still returned.
                if (this.sampleRowsTable > 0)
                {
                    OnProgress(new ProgressEventArgs("Fetching sample rows", 1));
                    try
                    {
                        FetchSampleRows(xml, conn);
                    }
                    catch (Exception e)
                    {
                        LogException("Failed to fetch sample rows.", e);
                    }
                }
                return xml;
            }
        }
    }
}
