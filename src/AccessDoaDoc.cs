/*
 * Builds an XML description of an Access database file by combining two connections to the same
 * file: DAO for database properties, tables, columns, table indexes, relations and saved queries,
 * and OLE DB for index columns, check constraints and sample rows. GetXml is the only entry point.
 * It fills a document rooted at `<database>` in a fixed order, and each detail section runs only
 * when its flag is set in the inherited detail value. Later steps depend on earlier ones.
 * FetchDatabaseProperties sets DatabaseName and ServerName before index dependencies use them.
 * FetchTables creates the table elements that FetchForeignKeys then attaches constraints to. Most
 * reads of single DAO properties go through reflection helpers that log and skip failures instead
 * of throwing.
 */
using System;
using System.Reflection;
using System.Xml;
using dao;
using System.IO;
using System.Data.OleDb;

namespace Syrenor.SqlSpec
{
    /// <summary>
    /// Access flavour of the OLE DB documenter: the base class holds the connection string, detail
    /// flags, sample-row limits and logging, and this class fills the XML from DAO objects.
    /// </summary>
    internal class AccessDoaDoc : OledbDoc
    {
        #region Constructors
        /// <summary>
        /// Passes every setting to the base unchanged, fixing the platform to Access; no work
        /// happens until GetXml is called.
        /// </summary>
        public AccessDoaDoc(string connectionString, int whatsNewHours, Visible.DocumentDetail detail, int sampleRowsTable, int sampleRowsView, int maxCharsForSampleRowCell, int timeout, bool parseXmlComments, bool omitSystemObjects,
            string sampleSortOrder, XmlDocument configXML)
            : base(connectionString, whatsNewHours, detail, Syrenor.Visible.Platform.Access, sampleRowsTable, sampleRowsView, maxCharsForSampleRowCell, timeout, parseXmlComments, omitSystemObjects, sampleSortOrder, configXML) { }
        #endregion

        #region PUBLIC function GetXml: override
        /// <summary>
        /// Returns a new document on every call; exceptions from the unguarded table, relation and
        /// query passes leave this method after the OLE DB connection is disposed, while index,
        /// check and sample-row failures are only logged.
        /// </summary>
        public override XmlDocument GetXml()
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<database/>");
            xml.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());
            // The connection is created here but not opened; its DataSource is parsed from the
            // connection string and used as the file path, and the OLE DB helpers open it only
            // when they need it.
            OleDbConnection sc = new OleDbConnection(connectionString);
            try
            {
                DBEngine dbEngine = new DBEngineClass();
                // A Jet workspace is created for user "admin" with an empty password, and the
                // database below is opened through it.
                Workspace ws = dbEngine.CreateWorkspace("", "admin", "", WorkspaceTypeEnum.dbUseJet);
                // The data source of the OLE DB connection string supplies the file path for DAO.
                // The arguments after the path open the file shared and read-only.
                Database db = ws.OpenDatabase(sc.DataSource, false, true, "");
                // The root gets the file path here, before FetchDatabaseProperties adds the name,
                // server and version derived from the same file.
                xml.DocumentElement.SetAttribute("filename", sc.DataSource);

                // load database properties
                FetchDatabaseProperties(xml, db);

                // load tables
                if (Util.GetDetail(detail, Visible.DocumentDetail.Table))
                {
                    // Tables must be fetched before foreign keys, because FetchForeignKeys
                    // attaches each constraint to a table element it looks up by name in the
                    // document.
                    OnProgress(new ProgressEventArgs("Fetching tables", 30));
                    FetchTables(xml, db);
                    // Foreign keys are nested under the Table flag, so asking for ForeignKey alone
                    // produces nothing.
                    if (Util.GetDetail(detail, Visible.DocumentDetail.ForeignKey))
                    {
                        OnProgress(new ProgressEventArgs("Fetching foreign keys", 40));
                        FetchForeignKeys(xml, db);
                    }
                }

                // queries = views
                if (Util.GetDetail(detail, Visible.DocumentDetail.View) || Util.GetDetail(detail, Visible.DocumentDetail.Procedure))
                {
                    OnProgress(new ProgressEventArgs("Fetching queries", 50));
                    FetchQueries(xml, db);
                }

                // Index columns come through OLE DB and are separate from the per-table DAO
                // indexes written inside FetchTables.
                if (Util.GetDetail(detail, Visible.DocumentDetail.Index)) FetchIndexesUsingOledb(xml, sc);

                if (Util.GetDetail(detail, Visible.DocumentDetail.Constraint))
                {
                    OnProgress(new ProgressEventArgs("Fetching check constraints", 60));
                    FetchChecksUsingOledb(xml, sc);
                }

                // The DAO database and workspace are closed once all DAO reads are done; the later
                // steps use only the document and the OLE DB connection.
                db.Close();
                ws.Close();

                // DDL formatting works on the document built so far, so it runs after every DAO
                // and OLE DB fetch.
                if (Util.GetDetail(detail, Visible.DocumentDetail.DDL)) FormatCodeForAccess(xml);

                // get sample rows
                if (sampleRowsTable > 0)
                {
                    OnProgress(new ProgressEventArgs("Fetching sample rows", 1));
                    // A failure while fetching sample rows is logged and the document is still
                    // returned without them.
                    try
                    {
                        FetchSampleRows(xml, sc);
                    }
                    catch (Exception e1)
                    {
                        LogException("Failed to fetch sample rows.", e1);
                    }
                }
            }
            finally
            {
                if (sc != null) sc.Dispose();
            }

            return xml;
        }
        #endregion

        #region FetchChecks
        /// <summary>
        /// Opens the shared connection if it is still closed, so whichever OLE DB step runs first
        /// opens it; any failure, including failing to open, is logged and the document keeps what
        /// it already has.
        /// </summary>
        private void FetchChecksUsingOledb(XmlDocument xml, OleDbConnection sc)
        {
            try
            {
                if (sc.State == System.Data.ConnectionState.Closed) sc.Open();
                FetchChecks(xml, sc);
            }
            catch (Exception ex)
            {
                LogException("Failed to fetch check constraints using OLEDB", ex);
            }
        }
        #endregion

        #region FetchIndexes
        /// <summary>
        /// Same lazy-open pattern as the check constraints, but the exception is logged without a
        /// message.
        /// </summary>
        private void FetchIndexesUsingOledb(XmlDocument xml, OleDbConnection sc)
        {
            try
            {
                if (sc.State == System.Data.ConnectionState.Closed) sc.Open();
                FetchIndexColumns(xml, sc);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }
        /// <summary>
        /// Appends one index element per DAO index of the table, named "Table.Index"; a failure on
        /// any index stops the remaining indexes of that table only, because the loop is inside the
        /// try.
        /// </summary>
        private void FetchIndexes(XmlDocument xml, TableDef t, XmlElement table)
        {
            try
            {
                foreach (Index index in t.Indexes)
                {
                    string iname = string.Format("{0}.{1}", table.GetAttribute("name"), index.Name);
                    XmlElement indexElem = xml.CreateElement("index");
                    indexElem.SetAttribute("xtype", "INDEX");
                    indexElem.SetAttribute("name", iname);
                    // Each attribute is read by property name through the DAO index interface, and
                    // an empty value leaves the attribute out.
                    WriteProperty(indexElem, "clustered", "Clustered", typeof(_Index), index);
                    WriteProperty(indexElem, "distinctCount", "DistinctCount", typeof(_Index), index);
                    WriteProperty(indexElem, "isForeign", "Foreign", typeof(_Index), index);
                    WriteProperty(indexElem, "isUnique", "Unique", typeof(_Index), index);
                    WriteProperty(indexElem, "allowNull", "IgnoreNulls", typeof(_Index), index);
                    WriteProperty(indexElem, "isPrimaryKey", "Primary", typeof(_Index), index);

                    // Builds a readable summary from three flags; for example a non-clustered,
                    // unique primary index on Orders gives "non-clustered, unique primary key on
                    // Orders".
                    indexElem.SetAttribute("description", string.Format("{0}clustered, {1}unique {2} on {3}",
                        (index.Clustered) ? "" : "non-",
                        (index.Unique) ? "" : "non-",
                        (index.Primary) ? "primary key" : "index",
                        table.GetAttribute("name")));

                    // Records that the index depends on its table (type "U"), using the server and
                    // database names set earlier by FetchDatabaseProperties.
                    if (Util.GetDetail(detail, Visible.DocumentDetail.Dependency))
                    {
                        Util.AddDependency(xml, Visible.Platform.Access, ServerName, DatabaseName, table.GetAttribute("name"),
                            "U", Visible.Platform.Access, ServerName, DatabaseName, iname, "INDEX");
                    }
                    table.AppendChild(indexElem);
                }
            }
            catch (Exception ex)
            {
                LogException(string.Format("Failed to fetch indexes for {0}", t.Name), ex);
            }
        }
        #endregion

        #region FetchQueries
        /// <summary>
        /// Writes every saved query as a table element with xtype "V", for both the View and
        /// Procedure flags, carrying its columns, parameters and SQL text.
        /// </summary>
        private void FetchQueries(XmlDocument xml, Database db)
        {
            foreach (QueryDef q in db.QueryDefs)
            {
                // Queries whose names start with "~sq" are skipped unless hidden objects are
                // requested.
                if (Util.GetDetail(detail, Visible.DocumentDetail.HiddenObject) || !q.Name.StartsWith("~sq"))
                {
                    XmlElement elem = xml.CreateElement("table");
                    elem.SetAttribute("xtype", "V");
                    WriteProperty(elem, "name", "Name", typeof(_QueryDef), q);
                    WriteProperty(elem, "connect", "Connect", typeof(_QueryDef), q);
                    WriteProperty(elem, "created", "DateCreated", typeof(_QueryDef), q);
                    WriteProperty(elem, "modified", "LastUpdated", typeof(_QueryDef), q);
                    WriteProperty(elem, "updatable", "Updatable", typeof(_QueryDef), q);

                    // The numeric query type is compared with each listed code, and a match sets
                    // the one flag attribute named beside it; a value that matches none of them
                    // sets no flag.
                    Int16 qtype = q.Type;
                    if (qtype == 240) elem.SetAttribute("isAction", "1");
                    if (qtype == 64) elem.SetAttribute("isAppend", "1");
                    if (qtype == 160) elem.SetAttribute("isCompound", "1");
                    if (qtype == 16) elem.SetAttribute("isCrosstab", "1");
                    if (qtype == 96) elem.SetAttribute("isDDL", "1");
                    if (qtype == 32) elem.SetAttribute("isDelete", "1");
                    if (qtype == 80) elem.SetAttribute("isMakeTable", "1");
                    if (qtype == 224) elem.SetAttribute("isProcedure", "1");
                    if (qtype == 0) elem.SetAttribute("isSelect", "1");
                    if (qtype == 128) elem.SetAttribute("isSetOperation", "1");
                    if (qtype == 144) elem.SetAttribute("isSPTBulk", "1");
                    if (qtype == 112) elem.SetAttribute("isSQLPassThrough", "1");
                    if (qtype == 48) elem.SetAttribute("isUpdate", "1");

                    // Any exception while reading the Description property is swallowed, so a
                    // query without one is still documented, only without a description.
                    try
                    {
                        Util.AddExtendedProperty(xml, q.Properties["Description"].Value.ToString(), q.Name, "VIEW", null);
                    }
                    catch { }

                    // Query fields go through the same FetchColumns as table fields, so views and
                    // tables share one column format.
                    foreach (Field f in q.Fields)
                    {
                        FetchColumns(xml, elem, f, q.Name);
                    }

                    FetchQueryParameters(xml, elem, q);

                    // A code element is added only when the SQL text is non-empty.
                    string codeSql = q.SQL;
                    if (!string.IsNullOrEmpty(q.SQL))
                    {
                        XmlElement code = xml.CreateElement("code");
                        code.InnerText = codeSql;
                        elem.AppendChild(code);
                    }

                    xml.DocumentElement.AppendChild(elem);
                }
            }
        }
        #endregion

        #region FetchQueryParameters
        /// <summary>
        /// A failure in the parameter collection is logged, and the parameters already appended are
        /// kept.
        /// </summary>
        private void FetchQueryParameters(XmlDocument xml, XmlElement elem, QueryDef q)
        {
            try
            {
                foreach (Parameter param in q.Parameters)
                {
                    FetchParameter(xml, elem, param);
                }
            }
            catch (Exception ex)
            {
                LogException("FetchQueryParameters failed:", ex);
            }
        }
        #endregion

        #region FetchParameter
        /// <summary>
        /// Each parameter becomes a param element with its name and a type name from
        /// GetAccessTypeNameFromInt; a failure skips only that parameter.
        /// </summary>
        private void FetchParameter(XmlDocument xml, XmlElement parent, Parameter p)
        {
            try
            {
                XmlElement param = xml.CreateElement("param");
                param.SetAttribute("name", p.Name);
                param.SetAttribute("type", GetAccessTypeNameFromInt(Convert.ToInt32(p.Type)));
                parent.AppendChild(param);
            }
            catch (Exception ex)
            {
                LogException("FetchParameter failed:", ex);
            }
        }
        #endregion

        #region FetchForeignKeys
        /// <summary>
        /// Emits one constraint element per field of each relation, so a relation over two columns
        /// gives two elements with the same name, each with its own column pair.
        /// </summary>
        private void FetchForeignKeys(XmlDocument xml, Database db)
        {
            foreach (Relation rel in db.Relations)
            {
                foreach (Field f in rel.Fields)
                {
                    XmlElement elem = xml.CreateElement("constraint");
                    elem.SetAttribute("name", rel.Name);
                    elem.SetAttribute("shortname", rel.Name); // shortname contains the key name without the table name in it
                    elem.SetAttribute("isForeignKey", "1");
                    elem.SetAttribute("type", "FOREIGN KEY");
                    elem.SetAttribute("parent", rel.Table);
                    elem.SetAttribute("refTable", rel.ForeignTable);
                    elem.SetAttribute("colName", f.Name);
                    elem.SetAttribute("refColumn", f.ForeignName);

                    // Each relation flag is tested with a bitwise AND against the attribute mask
                    // and written as "1" or "0".
                    int attributes = rel.Attributes;
                    bool isDeleteCascade = (attributes & (int)RelationAttributeEnum.dbRelationDeleteCascade) > 0;
                    bool isDisabled = (attributes & (int)RelationAttributeEnum.dbRelationDontEnforce) > 0;
                    bool isInherited = (attributes & (int)RelationAttributeEnum.dbRelationInherited) > 0;
                    bool isLeft = (attributes & (int)RelationAttributeEnum.dbRelationLeft) > 0;
                    bool isRight = (attributes & (int)RelationAttributeEnum.dbRelationRight) > 0;
                    bool isUnique = (attributes & (int)RelationAttributeEnum.dbRelationUnique) > 0;
                    bool isUpdateCascade = (attributes & (int)RelationAttributeEnum.dbRelationUpdateCascade) > 0;

                    elem.SetAttribute("isDeleteCascade", (isDeleteCascade) ? "1" : "0");
                    elem.SetAttribute("isDisabled", (isDisabled) ? "1" : "0");
                    elem.SetAttribute("isInherited", (isInherited) ? "1" : "0");
                    elem.SetAttribute("isLeft", (isLeft) ? "1" : "0");
                    elem.SetAttribute("isRight", (isRight) ? "1" : "0");
                    elem.SetAttribute("isUnique", (isUnique) ? "1" : "0");
                    elem.SetAttribute("isUpdateCascade", (isUpdateCascade) ? "1" : "0");

                    // The parent table is found by XPath among user tables (xtype 'U'); when it is
                    // missing, for example a system table that was filtered out, the constraint is
                    // dropped.
                    XmlElement tableElem = xml.SelectSingleNode(string.Format("/database/table[@xtype='U' and @name={0}]", Util.FixStringForXpathAttribute(rel.Table))) as XmlElement;
                    if (tableElem != null) tableElem.AppendChild(elem);
                }
            }
        }
        #endregion

        #region FetchDatabaseProperties
        /// <summary>
        /// Sets the DatabaseName and ServerName members that later dependency records read, so this
        /// must run before FetchTables and FetchIndexes.
        /// </summary>
        private void FetchDatabaseProperties(XmlDocument xml, Database db)
        {
            // The database name is the file name without its folder or extension, so a database at
            // C:\data\Sales.mdb is named Sales.
            DatabaseName = Path.GetFileNameWithoutExtension(db.Name);
            xml.DocumentElement.SetAttribute("name", DatabaseName);
            ServerName = GetServerNameFromPathForAccess(db.Name);
            xml.DocumentElement.SetAttribute("server", ServerName);
            xml.DocumentElement.SetAttribute("version", db.Version);
        }
        #endregion

        #region FetchTables
        /// <summary>
        /// Appends each table to the root before its columns and indexes are added, so a failure
        /// inside a later table leaves the earlier ones in place.
        /// </summary>
        private void FetchTables(XmlDocument xml, Database db)
        {
            foreach (TableDef t in db.TableDefs)
            {
                // Tables whose names start with "MSys" are included only when system objects are
                // requested.
                if (!t.Name.StartsWith("MSys") || Util.GetDetail(detail, Visible.DocumentDetail.SystemObject))
                {
                    XmlElement elem = xml.CreateElement("table");
                    elem.SetAttribute("xtype", "U");
                    WriteProperty(elem, "name", "Name", typeof(_TableDef), t);
                    WriteProperty(elem, "created", "DateCreated", typeof(_TableDef), t);
                    WriteProperty(elem, "modified", "LastUpdated", typeof(_TableDef), t);
                    WriteProperty(elem, "updatable", "Updatable", typeof(_TableDef), t);
                    WriteProperty(elem, "rowcount", "RecordCount", typeof(_TableDef), t);
                    WriteProperty(elem, "connect", "Connect", typeof(_TableDef), t);
                    WriteProperty(elem, "sourceTable", "SourceTableName", typeof(_TableDef), t);
                    WriteProperty(elem, "validationRule", "ValidationRule", typeof(_TableDef), t);
                    WriteProperty(elem, "validationText", "ValidationText", typeof(_TableDef), t);
                    // The Description read below failing does not stop the table; the exception is
                    // swallowed and the table just has no extended property.
                    xml.DocumentElement.AppendChild(elem);
                    try
                    {
                        Util.AddExtendedProperty(xml, t.Properties["Description"].Value.ToString(), t.Name, "TABLE", null);
                    }
                    catch { }

                    foreach (Field f in t.Fields)
                    {
                        FetchColumns(xml, elem, f, t.Name);
                    }

                    // DAO indexes are written here per table, in addition to the OLE DB index
                    // columns GetXml may add later.
                    if (Util.GetDetail(detail, Visible.DocumentDetail.Index)) FetchIndexes(xml, t, elem);
                }
            }
        }

        /// <summary>
        /// Appends one column element to the given table or query element; parentName is used only
        /// to attach the column's description.
        /// </summary>
        private void FetchColumns(XmlDocument xml, XmlElement e, Field f, string parentName)
        {
            XmlElement column = xml.CreateElement("column");

            WriteProperty(column, "name", "Name", typeof(_Field), f);
            // When the Type lookup fails, GetPropertyAsInt logs the failure and returns 0, which
            // is then passed to GetAccessTypeNameFromInt.
            column.SetAttribute("type", GetAccessTypeNameFromInt(GetPropertyAsInt("Type", typeof(_Field), f)));
            WriteProperty(column, "length", "Size", typeof(_Field), f);
            WriteProperty(column, "collation", "CollatingOrder", typeof(_Field), f);
            WriteProperty(column, "ordinal", "OrdinalPosition", typeof(_Field), f);
            WriteProperty(column, "sourceColumn", "SourceField", typeof(_Field), f);
            WriteProperty(column, "sourceTable", "SourceTable", typeof(_Field), f);
            WriteProperty(column, "allowZeroLength", "AllowZeroLength", typeof(_Field), f);
            // allowNull is the inverse of Required; for example Required true gives "False", and a
            // failed read yields false and therefore "True".
            column.SetAttribute("allowNull", (!GetPropertyAsBool("Required", typeof(_Field), f)).ToString());
            WriteProperty(column, "validationRule", "ValidationRule", typeof(_Field), f);
            WriteProperty(column, "validationText", "ValidationText", typeof(_Field), f);
            WriteProperty(column, "defaultValue", "DefaultValue", typeof(_Field), f);
            WriteProperty(column, "updatable", "DataUpdatable", typeof(_Field), f);
            try
            {
                Util.AddExtendedProperty(xml, f.Properties["Description"].Value.ToString(), f.Name, "COLUMN", parentName);
            }
            catch { }

            // If the Attributes read fails, the mask is 0 and every flag below comes out "False".
            int attributes = GetPropertyAsInt("Attributes", typeof(_Field), f);
            bool isAutoIncrement = (attributes & (int)FieldAttributeEnum.dbAutoIncrField) > 0;
            bool isDescending = (attributes & (int)FieldAttributeEnum.dbDescending) > 0;
            bool isFixedLength = (attributes & (int)FieldAttributeEnum.dbFixedField) > 0;
            bool isHyperlink = (attributes & (int)FieldAttributeEnum.dbHyperlinkField) > 0;
            bool isSystemField = (attributes & (int)FieldAttributeEnum.dbSystemField) > 0;
            bool isUpdatable = (attributes & (int)FieldAttributeEnum.dbUpdatableField) > 0;
            bool isVariableLength = (attributes & (int)FieldAttributeEnum.dbVariableField) > 0;

            column.SetAttribute("autoIncrement", (isAutoIncrement) ? "True" : "False");
            column.SetAttribute("descending", (isDescending) ? "True" : "False");
            column.SetAttribute("fixedLength", (isFixedLength) ? "True" : "False");
            column.SetAttribute("hyperlink", (isHyperlink) ? "True" : "False");
            column.SetAttribute("system", (isSystemField) ? "True" : "False");
            // This updatable value replaces the attribute written earlier from DataUpdatable,
            // since SetAttribute overwrites an existing attribute with the same name.
            column.SetAttribute("updatable", (isUpdatable) ? "True" : "False");
            column.SetAttribute("variableLength", (isVariableLength) ? "True" : "False");

            e.AppendChild(column);
        }
        #endregion

        #region Access-specific Helper Methods

        #region GetPropertyAsInt
        /// <summary>
        /// Reads a named property by reflection on the given interface type and converts it to int;
        /// any failure, including a missing property, is logged and gives 0.
        /// </summary>
        private int GetPropertyAsInt(string propertyName, Type type, object o)
        {
            try
            {
                PropertyInfo prop = type.GetProperty(propertyName);
                return Convert.ToInt32(prop.GetValue(o, null));
            }
            catch (Exception ex)
            {
                LogException(string.Format("Failed to fetch property '{0}'", propertyName), ex);
            }
            return 0;
        }
        #endregion

        #region GetPropertyAsBool
        /// <summary>
        /// Same as GetPropertyAsInt but returns false on any failure, which the callers then have
        /// to interpret.
        /// </summary>
        private bool GetPropertyAsBool(string propertyName, Type type, object o)
        {
            try
            {
                PropertyInfo prop = type.GetProperty(propertyName);
                return Convert.ToBoolean(prop.GetValue(o, null));
            }
            catch (Exception ex)
            {
                LogException(string.Format("Failed to fetch property '{0}'", propertyName), ex);
            }
            return false;
        }
        #endregion

        #region WriteProperty
        /// <summary>
        /// Copies one DAO property into one XML attribute by reflection, so callers can list many
        /// properties without handling each failure themselves.
        /// </summary>
        private void WriteProperty(XmlElement elem, string attrName, string propertyName, Type type, object o)
        {
            try
            {
                PropertyInfo prop = type.GetProperty(propertyName);
                // A property missing from the interface type is skipped silently, without logging.
                if (prop == null) return;

                // A null property value makes ToString throw, and that is caught and logged below,
                // so the attribute is left out.
                string value = prop.GetValue(o, null).ToString();
                // Empty strings are not written; for example a local table with an empty Connect
                // gets no connect attribute.
                if (!string.IsNullOrEmpty(value)) elem.SetAttribute(attrName, value);
            }
            catch (Exception ex)
            {
                LogException(string.Format("Failed to fetch property '{0}'", propertyName), ex);
            }
        }
        #endregion

        #region GetAccessTypeNameFromInt
        /// <summary>
        /// Maps a DAO data type code to the lower-case name used in the document, except "OLE
        /// object" for long binary.
        /// </summary>
        private string GetAccessTypeNameFromInt(int type)
        {
            switch ((DataTypeEnum)type)
            {
                case DataTypeEnum.dbBigInt: return "bigint";
                case DataTypeEnum.dbBinary: return "binary";
                case DataTypeEnum.dbBoolean: return "boolean";
                case DataTypeEnum.dbByte: return "byte";
                case DataTypeEnum.dbChar: return "char";
                case DataTypeEnum.dbCurrency: return "currency";
                case DataTypeEnum.dbDate: return "datetime";
                case DataTypeEnum.dbDecimal: return "decimal";
                case DataTypeEnum.dbDouble: return "double";
                case DataTypeEnum.dbFloat: return "float";
                case DataTypeEnum.dbGUID: return "guid";
                case DataTypeEnum.dbInteger: return "int";
                case DataTypeEnum.dbLong: return "long";
                case DataTypeEnum.dbLongBinary: return "OLE object";
                case DataTypeEnum.dbMemo: return "memo";
                case DataTypeEnum.dbNumeric: return "numeric";
                case DataTypeEnum.dbSingle: return "single";
                case DataTypeEnum.dbText: return "text";
                case DataTypeEnum.dbTime: return "time";
                case DataTypeEnum.dbTimeStamp: return "timestamp";
                case DataTypeEnum.dbVarBinary: return "varbinary";
                // Any code not listed, including the 0 returned by a failed lookup unless it
                // matches a case, becomes "unknown".
                default: return "unknown";
            }
        }
        #endregion

        #endregion

    }
}
