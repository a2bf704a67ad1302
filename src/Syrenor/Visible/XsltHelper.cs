/*
 * Answers yes/no questions about exclusion settings and files, and turns comment text into
 * HTML-style markup. IsExcluded depends on PopulateExcluded, which reads the config document once
 * and builds a set of dotted name keys. Every later call only looks keys up in that set. Yes/no
 * answers come back as the integers 1 and 0, and IsCommentWellFormed returns the string "1". An
 * instance needs the config document passed to the public constructor.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Microsoft.SqlServer.Management.Smo;

#pragma warning disable 1591

namespace Syrenor.Visible {
    class XsltHelper {

        #region Constructors

        /// <summary>
        /// Being private, this constructor stops anyone creating an instance without a config
        /// document, which PopulateExcluded needs.
        /// </summary>
        private XsltHelper() { }
        public XsltHelper(XmlDocument configXML) {
            this.configXML = configXML;
        }

        #endregion

        #region IsExcluded
        XmlDocument configXML;
        /// <summary>
        /// Holds the exclusion keys, and only their presence matters because every stored value is
        /// 0. It stays null until the first IsExcluded call builds it.
        /// </summary>
        Dictionary<string, byte> excluded;

        /// <summary>
        /// Which key shape is tried depends on which of platform, xtype, parentType and parentName
        /// are empty. Object keys are checked before parent keys, and the first match returns 1.
        /// For example, with platform empty, xtype "U", server "S", database "D" and object "T",
        /// the key checked is "S.D.U.T". When platform is given but xtype is empty, the object
        /// itself is never checked, only its parent.
        /// </summary>
        public int IsExcluded(string platform, string serverName, string databaseName, 
            string objectName, string xtype, string parentName, string parentType) {
            PopulateExcluded();

            if ((!String.IsNullOrEmpty(platform)) && (!String.IsNullOrEmpty(xtype))) {
                if (excluded.ContainsKey(String.Format("{0}.{1}.{2}.{3}.{4}",
                    platform, serverName, databaseName, xtype, objectName))) return 1;
            }

            if ((String.IsNullOrEmpty(platform)) && (!String.IsNullOrEmpty(xtype))) {
                if (excluded.ContainsKey(String.Format("{0}.{1}.{2}.{3}",
                    serverName, databaseName, xtype, objectName))) return 1;
            }

            if ((String.IsNullOrEmpty(platform)) && (String.IsNullOrEmpty(xtype))) {
                if (excluded.ContainsKey(String.Format("{0}.{1}.{2}",
                    serverName, databaseName, objectName))) return 1;
            }

            // Parent keys use the same shapes as object keys, so a child is excluded when its
            // parent is itself listed as an excluded object.
            if ((!String.IsNullOrEmpty(platform)) && (!String.IsNullOrEmpty(parentType)) && (!String.IsNullOrEmpty(parentName))) {
                if (excluded.ContainsKey(String.Format("{0}.{1}.{2}.{3}.{4}",
                    platform, serverName, databaseName, parentType, parentName))) return 1;
            }

            if ((String.IsNullOrEmpty(platform)) && (!String.IsNullOrEmpty(parentType)) && (!String.IsNullOrEmpty(parentName))) {
                if (excluded.ContainsKey(String.Format("{0}.{1}.{2}.{3}",
                    serverName, databaseName, parentType, parentName))) return 1;
            }

            // The three-part parent key is tried only when platform and parentType are both empty.
            if ((String.IsNullOrEmpty(platform)) && (String.IsNullOrEmpty(parentType)) && (!String.IsNullOrEmpty(parentName))) {
                if (excluded.ContainsKey(String.Format("{0}.{1}.{2}",
                    serverName, databaseName, parentName))) return 1;
            }

            return 0;
        }

        /// <summary>
        /// Each listed object adds three keys: server type, server, database, xtype and name; then
        /// the same without the server type; then server, database and name only. Objects marked
        /// excludeCodeOnly='true' are skipped entirely. An attribute that is missing leaves an
        /// empty segment in the key.
        /// </summary>
        private void PopulateExcluded() {
            lock (this) {
                // Testing for null inside the lock means that when two threads make the first call
                // together, the set is built only once.
                if (excluded != null) return;
                excluded = new Dictionary<string, byte>();

                foreach (XmlElement instance in configXML.SelectNodes("/configInfo/SqlSpec/exclude/server")) {
                    string serverName = instance.GetAttribute("name");
                    string serverType = instance.GetAttribute("type");

                    foreach (XmlElement database in instance.SelectNodes("database")) {
                        string databaseName = database.GetAttribute("name");

                        foreach (XmlElement obj in database.SelectNodes("object[not(@excludeCodeOnly='true')]")) {
                            string objectName = obj.GetAttribute("name");
                            string xtype = obj.GetAttribute("xtype");

                            string key = String.Format("{0}.{1}.{2}.{3}.{4}", serverType, serverName,
                                databaseName, xtype, objectName);
                            // Keys can repeat across objects, and the check stops Dictionary.Add
                            // from throwing on a duplicate.
                            if (!excluded.ContainsKey(key)) excluded.Add(key, 0);

                            key = String.Format("{0}.{1}.{2}.{3}", serverName,
                                databaseName, xtype, objectName);
                            if (!excluded.ContainsKey(key)) excluded.Add(key, 0);

                            key = String.Format("{0}.{1}.{2}", serverName,
                                databaseName, objectName);
                            if (!excluded.ContainsKey(key)) excluded.Add(key, 0);
                        }
                    }
                }
            }

        }
        #endregion


        #region FileExists
        public int FileExists(string directory, string filename) {
            // Gives 1 or 0 instead of a bool, to match the other yes/no methods.
            return File.Exists(Path.Combine(directory, filename)) ? 1 : 0;
        }
        #endregion

        #region GetFileContentsAsString
        public String GetFileContentsAsString(string path) {
            // A missing file gives an empty string instead of an exception.
            if (!File.Exists(path)) return String.Empty;

            using (StreamReader streamReader = new StreamReader(path)) {
                return streamReader.ReadToEnd();
            }
        }
        #endregion

        #region GetFileName
        public string GetFileName(string path) {
            return Path.GetFileName(path);
        }
        #endregion

        #region CompareNoCase
        public int CompareNoCase(string s1, string s2) {
            return String.Compare(s1, s2, true);
        }
        #endregion

        #region StripSchemaAndDelimiters
        public string StripSchemaAndDelimiters(string s, int strip) {
            // A strip value of zero or less returns the input unchanged.
            if (strip <= 0) return s;
            return Syrenor.SqlSpec.Util.StripSchemaAndDelimiters(false, s);
        }
        #endregion

        #region FormatCommentUnsafe
        /// <summary>
        /// Markup in the comment is not escaped, so any tags in it pass through. "\r\n" is replaced
        /// first, so a CRLF pair becomes one break instead of two.
        /// </summary>
        public string FormatCommentUnsafe(string comment) {
            return comment
                .Replace("\r\n", "<br/>")
                .Replace("\r", "<br/>")
                .Replace("\n", "<br/>")
            ;
        }

        #region FormatComment
        public string FormatComment(string comment) {
            // Escaping happens before the breaks are inserted, so the added <br/> tags are not
            // escaped themselves.
            return Syrenor.SqlSpec.Util.FixStringForXml(comment)
                .Replace("\r\n", "<br/>")
                .Replace("\r", "<br/>")
                .Replace("\n", "<br/>")
            ;
        }
        #endregion
        #endregion

        #region IsCommentWellFormed
        public string IsCommentWellFormed(string comment) {
            try {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // Wrapping the text in one root element lets plain text, or several top-level
                // elements, parse as a document.
                doc.LoadXml("<xml>" + comment + "</xml>");
                return "1";
            } catch (Exception err) {
                // On failure the caller gets the parser's message, escaped for XML, instead of
                // "1".
                return Syrenor.SqlSpec.Util.FixStringForXml(err.Message);
            }
        }
        #endregion

        #region FormatCommentPreserveSpaces
        public string FormatCommentPreserveSpaces(string comment) {
            return "<pre class='comment'>" + FormatComment(comment) + "</pre>";
        }
        #endregion

        #region Replace
        public string Replace(string s, string replaceThis, string withThat) {
            // This is a plain literal replace, and a null s throws.
            return s.Replace(replaceThis, withThat);
        }
        #endregion
    }
}
