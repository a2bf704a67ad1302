/*
 * Connects to an Analysis Services server through AMO and builds an XML description of one
 * database. The description holds the scripted database definition, server properties, an element
 * per major object, dependency records, data source view schemas and, optionally, recently changed
 * objects. GetXml is the entry point: it connects, creates the output folder, finds the database
 * named by the connection's catalog and hands it to GetXmlForDatabase, which runs the collection
 * steps in a fixed order. The outputDirectoryPlusServerDatabaseName field is set in GetXml and
 * read by ScriptObject, so GetXml must run before any scripting. The majorObjects list is filled
 * during the reflection walk and is never cleared, so it persists across calls on the same
 * instance.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Data;
using Microsoft.AnalysisServices;
using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
    class AnalysisServerDoc
    {
        /// <summary>
        /// Raised by GetXmlForDatabase with a step message and a percentage between 20 and 60.
        /// </summary>
        public event ProgressEventHandler Progress;
        protected void OnProgress(ProgressEventArgs e)
        {
            // With no subscribers the event is null, and invoking it then would throw a
            // NullReferenceException.
            if (Progress != null)
                Progress(this, e);
        }

        private string connectionString;
        private string outputDirectory;
        /// <summary>
        /// Set by GetXml. For example, with outputDirectory "C:\out", server "srv", instance "inst"
        /// and catalog "Sales", it becomes "C:\out\AnalysisServer.srv.inst.Sales".
        /// </summary>
        private string outputDirectoryPlusServerDatabaseName;
        /// <summary>
        /// One Scripter instance is reused for every ScriptObject call.
        /// </summary>
        private Microsoft.AnalysisServices.Scripter scripter = new Scripter();
        private Syrenor.Visible.DocumentDetail detail;
        /// <summary>
        /// Size of the recent-change window in hours; zero or less skips FetchWhatsNew entirely.
        /// </summary>
        private int whatsNewHours;
        /// <summary>
        /// Keys built by GetObjectKey for major objects that ReflectOnProperties has already
        /// scripted and described.
        /// </summary>
        private List<string> majorObjects = new List<string>();
        /// <summary>
        /// When true, GetXml passes the finished document to
        /// DatabaseSpecGenerator.DoParseXmlComments before saving it.
        /// </summary>
        private bool parseXmlComments;

        public AnalysisServerDoc(string connectionString, 
                                 string outputDirectory, 
                                 int whatsNewHours, 
                                 bool parseXmlComments,
                                 Syrenor.Visible.DocumentDetail detail)
        {
            this.connectionString = connectionString;
            this.outputDirectory = outputDirectory;
            this.whatsNewHours = whatsNewHours;
            this.detail = detail;
            this.parseXmlComments = parseXmlComments;
        }

        /// <summary>
        /// Returns true when a Server object can be constructed and false if construction throws.
        /// No connection is attempted.
        /// </summary>
        public static bool IsAmoInstalled()
        {
            try
            {
                Microsoft.AnalysisServices.Server s = new Microsoft.AnalysisServices.Server();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Connects with the stored connection string and returns the name of each database in the
        /// server's Databases collection, in that collection's order. Connection errors propagate
        /// to the caller.
        /// </summary>
        public List<string> GetDatabases()
        {
            List<string> returnDatabases = new List<string>();
            Server server = new Microsoft.AnalysisServices.Server();
            server.Connect(connectionString);
            foreach (Database db in server.Databases)
            {
                returnDatabases.Add(db.Name);
            }
            return returnDatabases;
        }

        public XmlDocument GetXml()
        {
            Server server = new Microsoft.AnalysisServices.Server();
            server.Connect(connectionString);
            // Uses "server.instance" when a named instance is present and the bare server name
            // otherwise, so "srv" with instance "inst" gives "srv.inst".
            string instanceName = string.IsNullOrEmpty(server.ConnectionInfo.InstanceName) ? server.ConnectionInfo.Server :
                String.Format("{0}.{1}", server.ConnectionInfo.Server, server.ConnectionInfo.InstanceName);
            outputDirectoryPlusServerDatabaseName = Path.Combine(outputDirectory, String.Format("{0}.{1}.{2}",
                Platform.AnalysisServer.ToString(), instanceName, server.ConnectionInfo.Catalog));
            // The folder must exist before ScriptObject and the final Save write files into it.
            if (!Directory.Exists(outputDirectoryPlusServerDatabaseName))
            {
                Directory.CreateDirectory(outputDirectoryPlusServerDatabaseName);
            }
            foreach (Database db in server.Databases)
            {
                // The comparison ignores case, so a catalog of "sales" matches a database named
                // "Sales".
                if (string.Compare(db.Name, server.ConnectionInfo.Catalog, true) == 0)
                {
                    XmlDocument xml = GetXmlForDatabase(server, db);
                    // This overwrites the currentTime set in GetXmlForDatabase with the time the whole
                    // build finished.
                    xml.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());
                    if (parseXmlComments)
                        DatabaseSpecGenerator.DoParseXmlComments(xml);
                    // The finished document is written as "<catalog>.xml" into the same folder as
                    // the per-object script files.
                    xml.Save(Path.Combine(outputDirectoryPlusServerDatabaseName, String.Format("{0}.xml", server.ConnectionInfo.Catalog)));
                    return xml;
                }
            }
            // Reached only when no database matches the catalog. The returned document has no
            // DocumentElement.
            return new XmlDocument();
        }


        /// <summary>
        /// Builds the document for one database in a fixed sequence. The later steps rely on the
        /// earlier ones: FetchSpecialDependencies reads the copied Database element, and the schema
        /// step finds the DataSourceView elements that ReflectOnProperties created.
        /// </summary>
        private XmlDocument GetXmlForDatabase(Microsoft.AnalysisServices.Server server, Microsoft.AnalysisServices.Database database)
        {
            OnProgress(new ProgressEventArgs("Fetching XMLA database script", 20));
            XmlDocument xml = new XmlDocument();
            // ScriptObject writes the database's create script to a file and returns its path,
            // which is loaded back here.
            xml.Load(ScriptObject(database));
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xml.NameTable);
            // XPath 1.0 has no default namespace, so the engine namespace must be bound to a
            // prefix for the Database element to match.
            nsmgr.AddNamespace("_666_", "http://schemas.microsoft.com/analysisservices/2003/engine");
            XmlNode dbNode = xml.SelectSingleNode("//_666_:Database", nsmgr);
            XmlDocument newXml = new XmlDocument();
            // Stripping the namespace declaration text puts the copied Database element in no
            // namespace. That lets later unprefixed XPaths such as /database/Database/Cubes match
            // it. The copy is wrapped in a new <database> root.
            newXml.LoadXml("<database>" + dbNode.OuterXml.Replace("xmlns=\"http://schemas.microsoft.com/analysisservices/2003/engine\"", "") + "</database>");
            newXml.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());
            newXml.DocumentElement.SetAttribute("Server", server.Name);
            OnProgress(new ProgressEventArgs("Fetching dependencies", 30));
            ReflectOnProperties(database, newXml, false);
            OnProgress(new ProgressEventArgs("Fetching server properties", 40));
            // Adds a Server element as the first child of the root.
            FetchServerProperties(server, newXml);
            OnProgress(new ProgressEventArgs("Fetching more dependencies", 50));
            FetchSpecialDependencies(newXml);
            OnProgress(new ProgressEventArgs("Fetching table schema", 60));
            // Each data source view's DataSet is written as a Schema child under the
            // DataSourceView element that FetchProperties added, found by its ID attribute.
            foreach (DataSourceView dsv in database.DataSourceViews)
            {
                XmlNode dsvNode = newXml.SelectSingleNode("/database/DataSourceView[@ID='" + dsv.ID + "']");
                XmlElement schemaElement = newXml.CreateElement("Schema");
                FetchSchema(dsv.Schema, schemaElement, newXml, dsv.Name);
                dsvNode.AppendChild(schemaElement);
            }
            OnProgress(new ProgressEventArgs("Fetching objects with recent changes", 60));
            // A window of zero or less skips the recent-change scan.
            if (whatsNewHours > 0)
                FetchWhatsNew(newXml);
            return newXml;

        }

        void FetchSpecialDependencies(XmlDocument xml)
        {
            // These XPaths read the scripted Database element copied under the root in GetXmlForDatabase,
            // not the per-object elements added by FetchProperties.
            XmlNodeList cubeDims = xml.SelectNodes("/database/Database/Cubes/Cube/Dimensions/Dimension");
            for (int i = 0; i < cubeDims.Count ; i++)
            {
                // "../../Name" climbs from the Dimension to its Dimensions list and then to the
                // owning Cube's Name.
                string cubeName = cubeDims[i].SelectSingleNode("../../Name").InnerText;
                // Cube dimensions are keyed as "cube dimension". For example, dimension "Date" in
                // cube "Sales" becomes "Sales Date".
                string cubeDimName = String.Format("{0} {1}", cubeName, cubeDims[i].SelectSingleNode("Name").InnerText);
                Util.AddDependency(xml, cubeName, "Cube", cubeDimName, "CubeDimension", Platform.AnalysisServer);
                // The cube dimension refers to a database-level dimension by its DimensionID. That
                // dimension's Name is looked up by matching the ID child element, which gives the
                // Dimension-to-CubeDimension record.
                string dimId = cubeDims[i].SelectSingleNode("DimensionID").InnerText;
                string dimName =  xml.SelectSingleNode(String.Format("/database/Database/Dimensions/Dimension[ID={0}]/Name",
                    Util.FixStringForXpathAttribute(dimId))).InnerText;
                Util.AddDependency(xml, dimName, "Dimension", cubeDimName, "CubeDimension", Platform.AnalysisServer);
            }

            // Finds each dimension used by a measure group, one level deeper than the cube
            // dimensions above.
            XmlNodeList measureDims = xml.SelectNodes("/database/Database/Cubes/Cube/MeasureGroups/MeasureGroup/Dimensions/Dimension");
            for (int i = 0; i < measureDims.Count; i++)
            {
                XmlNode cubeDimId = measureDims[i].SelectSingleNode("CubeDimensionID");
                // Four levels up (Dimension, Dimensions, MeasureGroup, MeasureGroups) reaches the
                // Cube, and two levels up reaches the MeasureGroup.
                XmlNode cubeName = measureDims[i].SelectSingleNode("../../../../Name");
                XmlNode mgName = measureDims[i].SelectSingleNode("../../Name");
                // A record is written only when all three lookups found a node; otherwise the
                // entry is skipped.
                if (cubeDimId != null && cubeName != null && mgName != null)
                {
                    string id = cubeDimId.InnerText;
                    string cname = cubeName.InnerText;
                    string mname = mgName.InnerText;
                    // Here the cube dimension side is keyed on "cubeName cubeDimensionName", with the
                    // name looked up from the CubeDimensionID within the same cube.
                    XmlNode cubeDimNameNode = measureDims[i].SelectSingleNode(String.Format("../../../../Dimensions/Dimension[ID={0}]/Name",
                        Util.FixStringForXpathAttribute(id)));
                    // Falls back to the raw CubeDimensionID when no dimension with that ID exists
                    // in the cube.
                    string cdname = cubeDimNameNode != null ? cubeDimNameNode.InnerText : id;
                    // For example, cube "Sales", cube dimension "Date" and measure group
                    // "Internet" give a record from "Sales Date" (CubeDimension) to "Sales
                    // Internet" (MeasureGroup).
                    Util.AddDependency(xml, String.Format("{0} {1}", cname, cdname),
                        "CubeDimension", String.Format("{0} {1}", cname, mname), "MeasureGroup", Platform.AnalysisServer);
                }
            }
        }

        void FetchWhatsNew(XmlDocument xml)
        {
            DateTime now = DateTime.Now;
            // Selects only direct children of the root that have Name and ID and at least one
            // timestamp, which are the elements FetchProperties appends. The Server element has no
            // ID and the Database's properties sit on the root itself, so neither is selected.
            XmlNodeList majorObjects = xml.SelectNodes("/database/*[@Name and @ID and (@CreatedTimestamp or @LastSchemaUpdate)]");
            for (int i = 0; i < majorObjects.Count ; i++)
            {
                XmlElement el = (XmlElement)majorObjects[i];
                string name = el.Name;
                string objName = el.GetAttribute("Name");
                // The timestamps were written with DateTime.ToString() in FetchProperties and are
                // parsed back with the current culture. A missing value becomes MinValue, which
                // always counts as older than the window.
                DateTime created = string.IsNullOrEmpty(el.GetAttribute("CreatedTimestamp")) ? DateTime.MinValue :
                   Convert.ToDateTime(el.GetAttribute("CreatedTimestamp"));
                DateTime modified = string.IsNullOrEmpty(el.GetAttribute("LastSchemaUpdate")) ? DateTime.MinValue :
                    Convert.ToDateTime(el.GetAttribute("LastSchemaUpdate"));

                // An object is skipped only when both its creation and its last schema update are
                // at least whatsNewHours old. With a 24-hour window, an object created 10 days ago
                // but updated 3 hours ago is still reported.
                if (now - created >= new TimeSpan(whatsNewHours, 0, 0))
                {
                    if (now - modified >= new TimeSpan(whatsNewHours, 0, 0))
                    {
                        continue;
                    }
                }

                XmlElement newElement = xml.CreateElement("recentChange");
                newElement.SetAttribute("xtype", name);
                newElement.SetAttribute("name", objName);
                // MinValue marks a missing timestamp, so that attribute is left off.
                if (created > DateTime.MinValue)
                    newElement.SetAttribute("created", created.ToString());
                if (modified > DateTime.MinValue)
                    newElement.SetAttribute("modified", modified.ToString());
                // isnew is set to "True" on every recentChange element.
                newElement.SetAttribute("isnew", true.ToString());
                xml.DocumentElement.AppendChild(newElement);
            }
        }

        private void FetchServerProperties(Server server, XmlDocument xml)
        {
            XmlElement serverElement = xml.CreateElement("Server");
            serverElement.SetAttribute("Name", server.Name);
            serverElement.SetAttribute("Edition", server.Edition.ToString());
            serverElement.SetAttribute("ProductLevel", server.ProductLevel);
            serverElement.SetAttribute("ProductName", server.ProductName);
            serverElement.SetAttribute("Version", server.Version);
            // Prepending places the Server element before the copied Database element and all
            // later additions.
            xml.DocumentElement.PrependChild(serverElement);
        }

        /// <summary>
        /// Walks the AMO object graph depth-first through reflection. Each major object not yet
        /// seen is optionally scripted to its own file, then its dependencies and properties are
        /// added to xml. The walk then descends into every public collection property of the
        /// current object, whether or not that object was new.
        /// </summary>
        private void ReflectOnProperties(object currentObject, XmlDocument xml, bool generateScript)
        {
            // make sure that we only come through this code path once (i mean there should be no cyclical object references at this point)
            MajorObject majorObject = currentObject as MajorObject;
            // Objects that are not MajorObjects are not recorded, but their collections are still
            // walked.
            if (majorObject != null)
            {
                // Each major object is processed once, keyed on its type name plus the names of
                // the object and each of its parents, so objects of the same type and name under
                // different parents are each scripted and described.
                string objKey = GetObjectKey(majorObject);
                if (!this.majorObjects.Contains(objKey))
                {
                    this.majorObjects.Add(objKey);

                    if (generateScript)
                    {
                        ScriptObject(majorObject);
                    }
                    FetchDependencies(majorObject, xml);
                    FetchProperties(majorObject, xml);
                }
            }

            // Considers only public instance properties. A property is followed when its type
            // implements ICollection.
            PropertyInfo[] infos = currentObject.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo info in infos)
            {
                // OwningCollection is excluded because it holds the collection that contains the
                // current object, and following it would walk back up the tree.
                if (typeof(ICollection).IsAssignableFrom(info.PropertyType) && info.Name != "OwningCollection")
                {
                    int numSubObjs = ((ICollection)info.GetValue(currentObject, null)).Count;
                    if (numSubObjs > 0)
                    {
                        foreach (object subObject in (ICollection)info.GetValue(currentObject, null))
                        {
                            // Nested objects are scripted, so each newly seen major object below
                            // the database gets its own file from ScriptObject.
                            ReflectOnProperties(subObject, xml, true);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Builds the type name followed by the names of the object and each ModelComponent
        /// ancestor, separated by newlines. A measure group "Internet" in cube "Sales" of database
        /// "AW" gives "MeasureGroup\nInternet\nSales\nAW", followed by any further named ancestors.
        /// </summary>
        private static string GetObjectKey(MajorObject mo)
        {
            StringBuilder key = new StringBuilder(mo.GetType().Name);
            for (ModelComponent c = mo; c != null; c = c.Parent as ModelComponent)
            {
                NamedComponent n = c as NamedComponent;
                // An unnamed ancestor still adds an empty segment, so the depth of the object
                // stays reflected in the key.
                key.Append('\n').Append(n != null ? n.Name : String.Empty);
            }
            return key.ToString();
        }

        /// <summary>
        /// Records a major object's common AMO properties as attributes. Processable objects, cubes
        /// and measure groups add their extra fields.
        /// </summary>
        private void FetchProperties(MajorObject mo, XmlDocument xml)
        {
            bool isServerDatabase = mo is Database;
            // A Database writes its properties onto the root element. Every other major object
            // gets a new element named after its AMO type, such as Cube or MeasureGroup, and that
            // element is appended at the end of this method.
            XmlElement el = isServerDatabase ? xml.DocumentElement : xml.CreateElement(mo.GetType().Name);

            if (mo is Database)
            {
                Database db = (Database)mo;
                // Bytes are divided by 1048576 to give megabytes. The "#.##" format keeps at most
                // two decimals, so 1,500,000 bytes gives "1.43", and zero gives an empty string.
                el.SetAttribute("EstimatedSizeMB", (db.EstimatedSize / 1048576.0).ToString("#.##"));// converts to MB
            }
            el.SetAttribute("Name", mo.Name);
            el.SetAttribute("ID", mo.ID);
            el.SetAttribute("Description", mo.Description);
            // These strings are what FetchWhatsNew later parses back with Convert.ToDateTime.
            el.SetAttribute("CreatedTimestamp", mo.CreatedTimestamp.ToString());
            el.SetAttribute("LastSchemaUpdate", mo.LastSchemaUpdate.ToString());
            el.SetAttribute("IsLoaded", mo.IsLoaded.ToString());
            // Only processable objects carry LastProcessed and State.
            if (mo is IProcessable)
            {
                IProcessable p = (IProcessable)mo;
                el.SetAttribute("LastProcessed", p.LastProcessed.ToString());
                el.SetAttribute("State", p.State.ToString());
            }
            if (mo is Cube)
            {
                Cube cube = (Cube)mo;
                el.SetAttribute("EstimatedRows", cube.EstimatedRows.ToString());
            }
            if (mo is MeasureGroup)
            {
                MeasureGroup mg = (MeasureGroup)mo;
                el.SetAttribute("EstimatedRows", mg.EstimatedRows.ToString());
                el.SetAttribute("EstimatedSizeMB", (mg.EstimatedSize / 1048576.0).ToString("#.##"));// converts to MB
            }

            // The Database element is the root itself, so only other objects are appended.
            if (!isServerDatabase)
                xml.DocumentElement.AppendChild(el);
        }

        /// <summary>
        /// Turns AMO's dependents and references of mo into dependency records, writing each record
        /// only if no identical one is already in the document. GetDependents gives objects that
        /// depend on mo. GetReferences gives objects that mo refers to.
        /// </summary>
        private void FetchDependencies(MajorObject mo, XmlDocument xml)
        {
            Hashtable dependents = new Hashtable();
            mo.GetDependents(dependents);
            foreach (object key in dependents.Keys)
            {
                // The record stores the short class name, such as "Cube", as the object type.
                string dependentObjectType = key.GetType().Name;
                string dependentObjectName = key.ToString();
                string objName = mo.Name;
                string objType = mo.GetType().Name;
                // Dependents of these four permission types produce no record.
                if (dependentObjectType == "DataSourcePermission" ||
                   dependentObjectType == "DimensionPermission" ||
                   dependentObjectType == "MiningModelPermission" ||
                   dependentObjectType == "MiningStructurePermission")
                { continue; }
                if (dependentObjectType == "CubePermission") //client side API throws exception when ToString called on this object
                {
                    dependentObjectName = ((CubePermission)key).Parent.Name + " " + key.ToString();
                }
                // Measure group names are prefixed with their cube's name, matching the "cube
                // measureGroup" keys used in FetchSpecialDependencies.
                if (dependentObjectType == "MeasureGroup")
                {
                    dependentObjectName = ((MeasureGroup)key).Parent.Name + " " + key.ToString();
                }
                if (objType == "MeasureGroup")
                {
                    objName = ((MeasureGroup)mo).Parent.Name + " " + mo.ToString();
                }

                // Searches the whole document for a record with the same four values, each escaped
                // by Util.FixStringForXpathAttribute for use inside the XPath. A pair already
                // recorded from another object is not added again.
                string basexpath = String.Format("//dependency[@objName={0} and @xtype={1} and @dependentObjectName={2} and @dependentObjectType={3}]",
                    Util.FixStringForXpathAttribute(objName),
                    Util.FixStringForXpathAttribute(objType),
                    Util.FixStringForXpathAttribute(dependentObjectName),
                    Util.FixStringForXpathAttribute(dependentObjectType));
                if (xml.SelectSingleNode(basexpath) == null)
                    Util.AddDependency(xml, objName, objType,
                        dependentObjectName, dependentObjectType, Platform.AnalysisServer);
            }
            Hashtable references = new Hashtable();
            // For references the direction is reversed: the referenced object is the owner and mo
            // is the dependent. The duplicate check below therefore swaps the pairs to
            // match.
            mo.GetReferences(references, false);
            foreach (object key in references.Keys)
            {
                string objType = mo.GetType().Name;
                string objName = mo.Name;
                string dependentObjectName = key.ToString();
                string dependentObjectType = key.GetType().Name;

                // In this loop the permission filter tests mo's own type rather than the
                // referenced object's type.
                if (objType == "DataSourcePermission" ||
                    objType == "DimensionPermission" ||
                    objType == "MiningModelPermission" ||
                    objType == "MiningStructurePermission")
                { continue; }

                if (objType == "CubePermission") //client side API throws exception when ToString called on this object
                {
                    // Unlike the dependents loop, this builds the name from mo.Name instead of
                    // ToString.
                    objName = ((CubePermission)mo).Parent.Name + " " + mo.Name;
                }
                if (objType == "MeasureGroup")
                {
                    objName = ((MeasureGroup)mo).Parent.Name + " " + mo.ToString();
                }
                if (dependentObjectType == "MeasureGroup")
                {
                    dependentObjectName = ((MeasureGroup)key).Parent.Name + " " + key.ToString();
                }

                // The first pair in the query is the referenced object and the second is mo,
                // matching the reversed record written below.
                string basexpath = String.Format("//dependency[@objName={0} and @xtype={1} and @dependentObjectName={2} and @dependentObjectType={3}]",
                    Util.FixStringForXpathAttribute(dependentObjectName),
                    Util.FixStringForXpathAttribute(dependentObjectType),
                    Util.FixStringForXpathAttribute(objName),
                    Util.FixStringForXpathAttribute(objType));
                if (xml.SelectSingleNode(basexpath) == null)
                    Util.AddDependency(xml, dependentObjectName, dependentObjectType,
                        objName, objType, Platform.AnalysisServer);
            }
        }

        /// <summary>
        /// Writes mo's create script as indented UTF-8 XML to "&lt;type&gt;.&lt;name&gt;.xml", with
        /// both parts passed through Util.FixUpFileName, and returns the path. Objects with the
        /// same type and name share that path, so a later call rewrites the file.
        /// </summary>
        private string ScriptObject(MajorObject mo)
        {
            string xtype = mo.GetType().Name;
            string objName = mo.Name;
            string scriptFile = Path.Combine(outputDirectoryPlusServerDatabaseName, String.Format("{0}.{1}.xml", Util.FixUpFileName(xtype), Util.FixUpFileName(objName)));
            // The using block disposes the writer, which flushes and closes the file before
            // GetXmlForDatabase loads it from the returned path.
            using (XmlTextWriter writer = new XmlTextWriter(scriptFile, Encoding.UTF8))
            {
                writer.Formatting = System.Xml.Formatting.Indented;
                writer.Indentation = 2;
                scripter.ScriptCreate(new MajorObject[] {mo}, writer, false);
            }
            return scriptFile;
        }

        /// <summary>
        /// Describes a data source view's DataSet under e: its extended properties, then one Table
        /// element per table with its columns and relations. It also records a
        /// DataSourceView-to-Table dependency for each table.
        /// </summary>
        private void FetchSchema(DataSet ds, XmlElement e, XmlDocument xml, string dataSourceViewName)
        {
            e.SetAttribute("Name", ds.DataSetName);
            FetchExtendedProperties(ds.ExtendedProperties, e, xml);
            foreach (DataTable dt in ds.Tables)
            {
                Util.AddDependency(xml, dataSourceViewName, "DataSourceView", dt.TableName, "Table", Platform.AnalysisServer);
                XmlElement tableEl = xml.CreateElement("Table");
                FetchExtendedProperties(dt.ExtendedProperties, tableEl, xml);
                tableEl.SetAttribute("Name", dt.TableName);
                tableEl.SetAttribute("CaseSensitive", dt.CaseSensitive.ToString());
                tableEl.SetAttribute("DisplayExpression", dt.DisplayExpression);
                foreach (DataColumn dc in dt.Columns)
                {
                    XmlElement columnEl = xml.CreateElement("Column");
                    FetchExtendedProperties(dc.ExtendedProperties, columnEl, xml);
                    columnEl.SetAttribute("Name", dc.ColumnName);
                    columnEl.SetAttribute("AllowDBNull", dc.AllowDBNull.ToString());
                    columnEl.SetAttribute("Caption", dc.Caption.ToString());
                    columnEl.SetAttribute("DataType", dc.DataType.Name);
                    columnEl.SetAttribute("Ordinal", dc.Ordinal.ToString());
                    columnEl.SetAttribute("Unique", dc.Unique.ToString());
                    // MaxLength is -1 when there is no limit, so only positive lengths are
                    // written.
                    if (dc.MaxLength > 0)
                        columnEl.SetAttribute("MaxLength", dc.MaxLength.ToString());
                    if (dc.DataType == typeof(DateTime))
                        columnEl.SetAttribute("DateTimeMode", dc.DateTimeMode.ToString());
                    if (!string.IsNullOrEmpty(dc.Expression))
                        columnEl.SetAttribute("Expression", dc.Expression.ToString());
                    // An unset DefaultValue is DBNull.Value, whose ToString is empty, so the
                    // attribute is left off.
                    if (!string.IsNullOrEmpty(dc.DefaultValue.ToString()))
                        columnEl.SetAttribute("DefaultValue", dc.DefaultValue.ToString());
                    if (dc.AutoIncrement)
                    {
                        columnEl.SetAttribute("AutoIncrement", dc.AutoIncrement.ToString());
                        columnEl.SetAttribute("AutoIncrementSeed", dc.AutoIncrementSeed.ToString());
                        columnEl.SetAttribute("AutoIncrementStep", dc.AutoIncrementStep.ToString());
                    }
                    tableEl.AppendChild(columnEl);
                }
                // A relation appears among the child table's ParentRelations and the parent
                // table's ChildRelations, so each relation is written under both tables.
                foreach (DataRelation dr in dt.ParentRelations)
                {
                    XmlElement prEl = xml.CreateElement("ParentRelation");
                    FetchExtendedProperties(dr.ExtendedProperties, prEl, xml);
                    FetchRelation(dr, prEl, xml);
                    tableEl.AppendChild(prEl);
                }
                foreach (DataRelation dr in dt.ChildRelations)
                {
                    XmlElement chEl = xml.CreateElement("ChildRelation");
                    FetchExtendedProperties(dr.ExtendedProperties, chEl, xml);
                    FetchRelation(dr, chEl, xml);
                    tableEl.AppendChild(chEl);
                }
                e.AppendChild(tableEl);
            }

        }

        /// <summary>
        /// Adds one ExtendedProperty element per key, with the key and its value converted through
        /// ToString.
        /// </summary>
        private void FetchExtendedProperties(PropertyCollection pc, XmlElement e, XmlDocument xml)
        {
            foreach (object key in pc.Keys)
            {
                XmlElement epEl = xml.CreateElement("ExtendedProperty");
                epEl.SetAttribute("Name", key.ToString());
                epEl.SetAttribute("Value", pc[key].ToString());
                e.AppendChild(epEl);
            }
        }

        /// <summary>
        /// Copies the relation's name, its tables and its Nested flag. Each child and parent column
        /// is added as an element naming the column and its table.
        /// </summary>
        private void FetchRelation(DataRelation r, XmlElement e, XmlDocument xml)
        {
            e.SetAttribute("Name", r.RelationName);
            e.SetAttribute("ChildTable", r.ChildTable.TableName);
            e.SetAttribute("Nested", r.Nested.ToString());
            e.SetAttribute("ParentTable", r.ParentTable.TableName);
            foreach (DataColumn dc in r.ChildColumns)
            {
                XmlElement ccEl = xml.CreateElement("ChildColumn");
                ccEl.SetAttribute("Name", dc.ColumnName);
                ccEl.SetAttribute("Table", dc.Table.TableName);
                e.AppendChild(ccEl);
            }
            foreach (DataColumn dc in r.ParentColumns)
            {
                XmlElement ccEl = xml.CreateElement("ParentColumn");
                ccEl.SetAttribute("Name", dc.ColumnName);
                ccEl.SetAttribute("Table", dc.Table.TableName);
                e.AppendChild(ccEl);
            }
        }

        private const string allObjectsQuery = "";

        /// <summary>
        /// Splits connectionStrings on the delimiter and connects with each part in turn. For each
        /// connection it lists the name and kind of every cube, dimension, data source, data source
        /// view, assembly, database permission and mining structure in the database named by that
        /// connection's catalog.
        /// </summary>
        internal static List<DatabaseObject> GetAllObjects(string connectionStrings, char delimiter)
        {
            List<DatabaseObject> allObjects = new List<DatabaseObject>();

            if (!string.IsNullOrEmpty(connectionStrings))
            {
                string[] connStrings = connectionStrings.Split(delimiter);
                for (int i = 0; i < connStrings.Length; i++)
                {
                    // Each Server is disposed when its using block ends, before the next
                    // connection string is used.
                    using (Server db = new Server())
                    {
                        db.Connect(connStrings[i]);
                        // The database is looked up by the connection's catalog name through the
                        // Databases indexer.
                        using (Database database = db.Databases[db.ConnectionInfo.Catalog])
                        {
                            foreach (Cube item in database.Cubes)
                            {
                                allObjects.Add(new DatabaseObject(Platform.AnalysisServer, db.Name, database.Name, "Cube", item.Name));
                            }

                            foreach (Dimension item in database.Dimensions)
                            {
                                allObjects.Add(new DatabaseObject(Platform.AnalysisServer, db.Name, database.Name, "Dimension", item.Name));
                            }

                            foreach (DataSource item in database.DataSources)
                            {
                                allObjects.Add(new DatabaseObject(Platform.AnalysisServer, db.Name, database.Name, "DataSource", item.Name));
                            }

                            foreach (DataSourceView item in database.DataSourceViews)
                            {
                                allObjects.Add(new DatabaseObject(Platform.AnalysisServer, db.Name, database.Name, "DataSourceView", item.Name));
                            }

                            foreach (Microsoft.AnalysisServices.Assembly item in database.Assemblies)
                            {
                                allObjects.Add(new DatabaseObject(Platform.AnalysisServer, db.Name, database.Name, "Assembly", item.Name));
                            }

                            foreach (DatabasePermission item in database.DatabasePermissions)
                            {
                                // Database permissions are recorded with the type "Permission".
                                allObjects.Add(new DatabaseObject(Platform.AnalysisServer, db.Name, database.Name, "Permission", item.Name));
                            }

                            foreach (MiningStructure item in database.MiningStructures)
                            {
                                allObjects.Add(new DatabaseObject(Platform.AnalysisServer, db.Name, database.Name, "MiningStructure", item.Name));
                            }
                        }
                    }
                }
            }
            // A null or empty connectionStrings returns an empty list without connecting.
            return allObjects;
        }
    }
}
