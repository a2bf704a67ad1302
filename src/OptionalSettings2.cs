/*
 * A wizard page that collects the output folder, an optional project file, a default topic,
 * comment and filter property names and a datetime style, and manages named data model diagrams
 * stored inside the project XML file. The project file text box drives the diagram features: its
 * TextChanged handler reloads the XML, refills the diagram list, enables the edit and delete
 * buttons, and may ask the wizard to reinitialize from the file. The new, edit and delete handlers
 * each read the file fresh from disk, change it, save it, and then rerun that handler so the list
 * matches the file. Initial values come from Util.GetRegistryConfig, and the hosting PanelWizard
 * supplies database objects, error display and project file generation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Xml;
using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
    /// <summary>
    /// The hosting PanelWizard is reached through the wizard field, including its optionalSettings1
    /// and objectsControl members, so most handlers need the wizard constructor.
    /// </summary>
    class OptionalSettings2 : UserControl
    {
        /// <summary>
        /// The wizard is stored before Initialize runs because PopulateControls sets the project
        /// file text, which raises configFile_TextChanged, and that handler reads
        /// wizard.objectsControl. InitializeComponent must come before Initialize because
        /// Initialize touches the controls it creates.
        /// </summary>
        public OptionalSettings2(PanelWizard wizard)
        {
            this.wizard = wizard;
            InitializeComponent();
            Initialize();
        }
        /// <summary>
        /// Stays null when the parameterless constructor is used; the diagram and browse handlers
        /// dereference it.
        /// </summary>
        PanelWizard wizard;

        /// <summary>
        /// Overwrites the defaults set in Initialize with stored settings or fallbacks; the output
        /// path fallback is an "output" folder beside the executing assembly, not the current
        /// directory. Assigning configFile.Text here raises TextChanged, which loads that file's
        /// diagrams when the text actually changes.
        /// </summary>
        private void PopulateControls()
        {
            configFile.Text = Util.GetRegistryConfig("ConfigFile", "");
            outputPath.Text = Util.GetRegistryConfig("OutputPath", Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "output"));
            descriptionPropertyName.Text = Util.GetRegistryConfig("DescriptionPropertyName", "MS_Description");
            propertyFilter.Text = Util.GetRegistryConfig("PropertyFilter", "");
            // Convert.ToInt32 throws on a non-numeric stored value; a numeric value outside the
            // known list is mapped to the first entry by the DateTimeFormat setter, so a stored
            // "120" selects index 15 and "999" selects index 0.
            DateTimeFormat = Convert.ToInt32(Util.GetRegistryConfig("dateTimeFormat", "100"));
        }

        /// <summary>
        /// Leaves wizard null and skips Initialize, so there are no tooltips, no component
        /// container and no stored settings.
        /// </summary>
        public OptionalSettings2()
        {
            InitializeComponent();
        }

        private void Initialize()
        {
            // Selecting an item up front keeps the DateTimeFormat getter from throwing on index -1
            // before PopulateControls sets the real value.
            dateTimeFormat.SelectedIndex = 0;
            // Placeholder only; PopulateControls replaces it with the stored or assembly-relative
            // path.
            outputPath.Text = Path.Combine(Directory.GetCurrentDirectory(), "output");
            // InitializeComponent never creates this container, so it is made here; the tooltips
            // are registered in it and Dispose releases them through it.
            components = new System.ComponentModel.Container();
            Util.CreateToolTip(components, outputPath, "This is the directory that your documentation will be generated in.");
            Util.CreateToolTip(components, configFile, "This is the project file you can use to define data models, exclusion lists, custom navigation hierarchies, and the like.");
            Util.CreateToolTip(components, browseConfig, "Click to browse for a project file.");
            Util.CreateToolTip(components, browseOutput, "Click to browse for the output folder.");
            Util.CreateToolTip(components, browseDefaultTopic, "Click to browse for a html page that will be used for the CHM's default topic.");
            Util.CreateToolTip(components, defaultTopic, "Type path to a html page that will be used for the CHM's default topic.");
                                 
            Util.CreateToolTip(components, diagramName, "If you want to add a data model diagram, type a name for your diagram here.");
            Util.CreateToolTip(components, editDiagram, "Click this to edit the selected diagram.  Here 'edit' means 'change which objects are in the diagram.'");
            Util.CreateToolTip(components, deleteDiagram, "Click this to remove the selected diagram.");
            Util.CreateToolTip(components, newDiagram, "Click this to choose objects for a new diagram.");
            Util.CreateToolTip(components, chooseDiagram, "Choose an existing diagram from this list.");
                                    
            Util.CreateToolTip(components, labelDatetimeFormat, "Choose a datetime format for dates appearing in the documentation.");
            Util.CreateToolTip(components, descriptionPropertyName, "Specify which extended property you want for object comments.  MS_Description is the standard here.");
            Util.CreateToolTip(components, labelPropertyFilter, "Enter a comma-separated list of extended property names here if you want to filter the extended\r\n" +
                                                                 "properties that are shown in the documentation.  Only properties you enter here will be shown.\r\n" +
                                                                 "Leave it blank if you want all extended properties to be shown.");
            Util.CreateToolTip(components, propertyFilter, "Enter a comma-separated list of extended property names here if you want to filter the extended\r\n" +
                                                            "properties that are shown in the documentation.  Only properties you enter here will be shown.\r\n" +
                                                            "Leave it blank if you want all extended properties to be shown.");



            // The two handlers are run by hand so that the new, edit and delete buttons start in
            // the right enabled state: with an empty diagram name "new" is disabled, and with no
            // loadable project file "edit" and "delete" are disabled.
            diagramName_TextChanged(null, null);
            configFile_TextChanged(null, null);
            // Runs last so that setting the project file path reloads the diagram list with the
            // tooltips and button states already in place.
            PopulateControls();
        }

        /// <summary>
        /// Returns the raw, untrimmed text; ExtendedPropertyFilter is the parsed form.
        /// </summary>
        public string PropertyFilter
        {
            get
            {
                return propertyFilter.Text;
            }
            set
            {
                propertyFilter.Text = value;
            }
        }

        public string DescriptionPropertyName
        {
            get
            {
                return descriptionPropertyName.Text.Trim();
            }
            set
            {
                descriptionPropertyName.Text = value;
            }
        }

        public string DefaultTopic
        {
            get
            {
                return defaultTopic.Text.Trim();
            }
            set
            {
                defaultTopic.Text = value;
            }
        }

        public string OutputPath
        {
            get
            {
                return outputPath.Text;
            }
            set
            {
                outputPath.Text = value;
            }
        }
        
        /// <summary>
        /// Splits the filter text on commas, trims each token and drops the empty ones, so " a,
        /// ,b," gives ["a", "b"] and an empty box gives an empty list, never a list holding one
        /// empty string.
        /// </summary>
        public List<string> ExtendedPropertyFilter
        {
            get
            {
                List<string> tokens = new List<string>();
                tokens.AddRange(propertyFilter.Text.Split(new char[] { ',' }));
                int i = 0;
                while (i < tokens.Count)
                {
                    tokens[i] = tokens[i].Trim();
                    if (String.IsNullOrEmpty(tokens[i]))
                    {
                        tokens.RemoveAt(i);
                        // The index is not advanced after a removal because the next token has
                        // shifted into position i.
                        continue;
                    }
                    i++;
                }
                return tokens;
            }
        }
        
        /// <summary>
        /// The setter can be called from a worker thread; Control.Invoke runs SetConfigFile on the
        /// UI thread and blocks until it finishes. Either way the change raises
        /// configFile_TextChanged.
        /// </summary>
        public string ConfigFile
        {
            get
            {
                return configFile.Text;
            }
            set
            {
                if (this.configFile.InvokeRequired)
                {
                    this.Invoke(new SetTextCallback(this.SetConfigFile), new object[] { value });
                }
                else
                {
                    this.SetConfigFile(value);
                }
            }
        }

        private void SetConfigFile(String text)
        {
            this.configFile.Text = text;
        }

        /// <summary>
        /// Maps the dropdown position to a numeric style code and back. Each code must stay paired
        /// with the item text at the same position in the list filled in InitializeComponent; for
        /// example index 15 returns 120 and setting 120 selects index 15.
        /// </summary>
        public int DateTimeFormat
        {
            get
            {
                switch (dateTimeFormat.SelectedIndex)
                {
                    case 0: return 100;
                    case 1: return 101;
                    case 2: return 102;
                    case 3: return 103;
                    case 4: return 104;
                    case 5: return 105;
                    case 6: return 106;
                    case 7: return 107;
                    case 8: return 108;
                    case 9: return 109;

                    case 10: return 110;
                    case 11: return 111;
                    case 12: return 112;
                    case 13: return 113;
                    case 14: return 114;
                    case 15: return 120;
                    case 16: return 121;
                    case 17: return 126;
                    case 18: return 130;
                    case 19: return 131; 

                    // Also reached when nothing is selected (index -1), which is why Initialize
                    // selects the first item.
                    default: throw new ApplicationException("Unexpected index in datetime drop down");
                }
            }

            set
            {
                int val = value;
                switch (val)
                {
                    case 100:                       dateTimeFormat.SelectedIndex = 0; return;
                    case 101:                       dateTimeFormat.SelectedIndex = 1; return;
                    case 102: 						dateTimeFormat.SelectedIndex = 2; return;
                    case 103: 						dateTimeFormat.SelectedIndex = 3; return;
                    case 104: 						dateTimeFormat.SelectedIndex = 4; return;
                    case 105: 						dateTimeFormat.SelectedIndex = 5; return;
                    case 106: 						dateTimeFormat.SelectedIndex = 6; return;
                    case 107: 						dateTimeFormat.SelectedIndex = 7; return;
                    case 108: 						dateTimeFormat.SelectedIndex = 8; return;
                    case 109: 						dateTimeFormat.SelectedIndex = 9; return;
                    
                    case 110: 						dateTimeFormat.SelectedIndex = 10; return;
                    case 111: 						dateTimeFormat.SelectedIndex = 11; return;
                    case 112: 						dateTimeFormat.SelectedIndex = 12; return;
                    case 113: 						dateTimeFormat.SelectedIndex = 13; return;
                    case 114: 						dateTimeFormat.SelectedIndex = 14; return;
                    case 120: 						dateTimeFormat.SelectedIndex = 15; return;
                    case 121: 						dateTimeFormat.SelectedIndex = 16; return;
                    case 126: 						dateTimeFormat.SelectedIndex = 17; return;
                    case 130: 						dateTimeFormat.SelectedIndex = 18; return;
                    case 131: 						dateTimeFormat.SelectedIndex = 19; return;
                    
                    // Any code not in the list, such as 115, silently becomes the first entry
                    // (100) instead of raising an error.
                    default:                        dateTimeFormat.SelectedIndex = 0; return;
                }                
            }
        }

        /// <summary>
        /// On OK, assigning the path raises configFile_TextChanged, which reloads the diagram list
        /// and, when wizard.objectsControl exists, already calls InitializeFromConfig; the explicit
        /// call afterwards then runs again with the same file.
        /// </summary>
        private void browseConfig_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Title = "SqlSpec project file";
                ofd.Multiselect = false;
                ofd.CheckFileExists = true;
                ofd.Filter = "SqlSpec project files (*.ssproj;*.xml)|*.ssproj;*.xml|All files (*.*)|*.*";
                if (!String.IsNullOrEmpty(configFile.Text.Trim()))
                {
                    // The dialog opens in the folder of the current path, if one was typed.
                    ofd.InitialDirectory = System.IO.Path.GetDirectoryName(configFile.Text.Trim());
                }
                DialogResult result = ofd.ShowDialog();
                if (result == DialogResult.OK)
                {
                    configFile.Text = ofd.FileName;
                    wizard.InitializeFromConfig(ofd.FileName, true);
                }
            }
        }

        /// <summary>
        /// The browser starts at the current output path; on Cancel the text box is left unchanged.
        /// </summary>
        private void browseOutput_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog fb = new FolderBrowserDialog())
            {
                fb.SelectedPath = outputPath.Text;
                fb.Description = "Choose a folder where SqlSpec will write your database spec.";
                DialogResult result = fb.ShowDialog();
                if (result == DialogResult.OK)
                {
                    outputPath.Text = fb.SelectedPath;
                }
            }
        }

        /// <summary>
        /// A diagram can be created only when its name contains something other than whitespace.
        /// </summary>
        private void diagramName_TextChanged(object sender, EventArgs e)
        {
            newDiagram.Enabled = !String.IsNullOrEmpty(diagramName.Text.Trim());
        }

        /// <summary>
        /// Rebuilds the diagram dropdown from every model element under a SqlSpec element in the
        /// project file, then enables edit and delete only if at least one diagram was found.
        /// </summary>
        private void configFile_TextChanged(object sender, EventArgs e)
        {
            editDiagram.Enabled = deleteDiagram.Enabled = false;
            try
            {
                String configPath = configFile.Text.Trim();
                XmlDocument config = GetConfig();
                if(config != null)
                {
                    // The leading "//" matches a SqlSpec element anywhere in the document, not
                    // only at the root.
                    XmlNodeList models = config.SelectNodes("//SqlSpec/models/model");
                    chooseDiagram.Items.Clear();
                    // Clearing the list does not touch the name box, so the new button's state is
                    // recomputed from the current name.
                    diagramName_TextChanged(null, null);
                    foreach(XmlElement el in models)
                    {
                        // A model element without a name attribute gives an empty entry, since
                        // GetAttribute returns an empty string.
                        chooseDiagram.Items.Add(el.GetAttribute("name"));
                    }
                    if (chooseDiagram.Items.Count > 0)
                    {
                        chooseDiagram.SelectedIndex = 0;
                    }
                    // Reinitializing from the file happens only after the wizard's objects control
                    // has been created.
                    if (wizard.objectsControl != null)
                        wizard.InitializeFromConfig(configFile.Text, true);
                }
            }
            catch { }
            editDiagram.Enabled = deleteDiagram.Enabled = chooseDiagram.Items.Count > 0;
        }

        /// <summary>
        /// Creates a diagram under the typed name. If no project file is set, one is generated
        /// through the wizard's first settings page and recorded as a temporary file for the wizard
        /// to delete. All known database objects start on the left of the chooser and the user
        /// moves the wanted ones to the right.
        /// </summary>
        private void newDiagram_Click(object sender, EventArgs e)
        {
            try
            {
                if (String.IsNullOrEmpty(configFile.Text.Trim()))
                {
                    string newConfigFile = wizard.optionalSettings1.GenerateBatchFileNewWay(null, null, null, null, true);
                    if (!String.IsNullOrEmpty(newConfigFile))
                    {
                        // Setting the text reloads the (empty) diagram list from the new file
                        // before the object chooser opens.
                        this.configFile.Text = newConfigFile;
                        wizard.PathTempConfigToDelete = newConfigFile;
                    }
                    else
                    {
                        MessageBox.Show("Unable to generate ssproj file.", "Unable to generate ssproj file.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                
                List<DatabaseObject> objects = GetObjects();
                // Null means GetObjects has already shown the error, so nothing more is reported
                // here.
                if (objects == null)
                {
                    return;
                }
                if (objects.Count == 0)
                {
                    MessageBox.Show("You need to enter some connection strings first, before choosing objects for your diagrams.", "No objects found.", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                using(MultiSelect multiSelect = new MultiSelect(MultiSelectMode.ModelChooser))
                {                    
                    multiSelect.LeftList = objects;       
                    multiSelect.RightList = new List<DatabaseObject>();
                    multiSelect.PopulateListViews();               
                    if (DialogResult.OK == multiSelect.ShowDialog())
                    {
                        // SaveDiagram appends a model and does not look for an existing one with
                        // the same name.
                        SaveDiagram(multiSelect.RightList, diagramName.Text.Trim());
                    }
                }                
            }
            catch(Exception ex)
            {
                wizard.ShowProgress(Util.GetExceptionMessage(ex), true);
            }
        }

        /// <summary>
        /// Opens the chooser with the selected diagram's objects on the right and every other known
        /// object on the left; on OK the old model is replaced by one built from the new right-hand
        /// list under the same name.
        /// </summary>
        private void editDiagram_Click(object sender, EventArgs e)
        {
            try
            {
                List<DatabaseObject> objects = GetObjects();
                XmlDocument config = GetConfig();
                int index = chooseDiagram.SelectedIndex;
                // With nothing selected the index is -1 and this throws; the catch below shows the
                // message through the wizard.
                string name = chooseDiagram.Items[index].ToString();
                
                List<DatabaseObject> rightItems = new List<DatabaseObject>();
                // The diagram name is passed through Util.FixStringForXpathAttribute before it is
                // put into the XPath predicate.
                XmlNodeList xnl = config.SelectNodes(String.Format("/SqlSpec/models/model[@name={0}]/server/database/object", Util.FixStringForXpathAttribute(name)));
                foreach (XmlElement xe in xnl)
                {
                    // The XML nests object inside database inside server, so the grandparent
                    // carries the platform type and server name and the parent carries the
                    // database name.
                    string dbType = ((XmlElement)xe.ParentNode.ParentNode).GetAttribute("type");
                    string serverName = Util.FixLocalServerName(((XmlElement)xe.ParentNode.ParentNode).GetAttribute("name"));
                    string databaseName = ((XmlElement)xe.ParentNode).GetAttribute("name");
                    string xtype = xe.GetAttribute("xtype");
                    string objectName = xe.GetAttribute("name");
                    // Enum.Parse throws on a type attribute that is not a Platform name, which
                    // ends the edit through the catch below.
                    rightItems.Add(new DatabaseObject((Platform)Enum.Parse(typeof(Platform), dbType), serverName, databaseName, xtype, objectName));
                }

                foreach(DatabaseObject dbo in rightItems)
                {
                    // List.IndexOf compares with DatabaseObject's Equals, so an object is removed
                    // from the left list only when that comparison treats the parsed and loaded
                    // objects as equal.
                    int index2 = objects.IndexOf(dbo);
                    if(index2 >= 0)
                    {
                        objects.RemoveAt(index2);
                    }
                }

                using(MultiSelect multiSelect = new MultiSelect(MultiSelectMode.ModelChooser))
                {
                    multiSelect.LeftList = objects;       
                    multiSelect.RightList = rightItems;
                    multiSelect.PopulateListViews();               
                    if (DialogResult.OK == multiSelect.ShowDialog())
                    {
                        // The removal saves the file and reloads the list before SaveDiagram runs;
                        // SaveDiagram reads the file again from disk, so it starts from the
                        // version without the old model.
                        RemoveDiagram(name, false);
                        SaveDiagram(multiSelect.RightList, name);
                    }
                }
            }
            catch (Exception ex)
            {
                wizard.ShowProgress(Util.GetExceptionMessage(ex), true);
            }
        }

        private void deleteDiagram_Click(object sender, EventArgs e)
        {
            try
            {
                // With no selection SelectedItem is null and the resulting exception is shown
                // through the wizard.
                this.RemoveDiagram(chooseDiagram.SelectedItem.ToString(), true);
            }
            catch (Exception ex)
            {
                wizard.ShowProgress(Util.GetExceptionMessage(ex), true);
            }
        }

        /// <summary>
        /// Removes the first model with the given name from the project file, saves it and
        /// refreshes the dropdown. The confirmation prompt appears only when confirm is true; if
        /// the file cannot be loaded or no such model exists, nothing is saved.
        /// </summary>
        private void RemoveDiagram(string diagramName, bool confirm)
        {
            if (!confirm || DialogResult.Yes == MessageBox.Show(String.Format("Removing diagram '{0}'.  Are you sure?", diagramName), "Remove digram", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
            {
                String configPath = configFile.Text.Trim();
                XmlDocument config = GetConfig();
                if (config != null)
                {
                    XmlNode model = config.SelectSingleNode(String.Format("//SqlSpec/models/model[@name={0}]", Util.FixStringForXpathAttribute(diagramName)));
                    if (model != null)
                    {
                        model.ParentNode.RemoveChild(model);
                        config.Save(configPath);
                        configFile_TextChanged(null, null);
                    }
                    
                }
            }
        }
        
        /// <summary>
        /// Loads the project file, adds a models element under the root if there is none, appends a
        /// model with fixed layout attributes, and groups the objects under server elements keyed
        /// by name and platform and database elements keyed by name. For example, two tables in the
        /// same database of one server give one server, one database and two object elements. The
        /// file is then saved and the dropdown reloaded.
        /// </summary>
        private void SaveDiagram(List<DatabaseObject> databaseObjects, string name)
        {
            string configPath = configFile.Text.Trim();
            XmlDocument config = GetConfig();
            if (config != null)
            {
                // This absolute path only matches when the root element is SqlSpec; with any other
                // root a new models element is added under that root.
                XmlNode xnModels = config.SelectSingleNode("/SqlSpec/models");
                if (xnModels == null)
                {
                    XmlElement xeModels = config.CreateElement("models");
                    config.DocumentElement.AppendChild(xeModels);
                    xnModels = xeModels;
                }
                XmlElement xeModel = config.CreateElement("model");
                xeModel.SetAttribute("name", name);
                xeModel.SetAttribute("iconsPerRow", "10");
                xeModel.SetAttribute("seed", "1");
                xeModel.SetAttribute("allowOverlap", "0");
                xeModel.SetAttribute("horizontalSpace", "75");
                xeModel.SetAttribute("verticalSpace", "75");
                xeModel.SetAttribute("maxLabelLength", "24");
                xnModels.AppendChild(xeModel);



                
                foreach (DatabaseObject dbo in databaseObjects)
                {
                    // Server and database elements are looked up before being created, so objects
                    // that share a server and platform, or a database, are placed under the same
                    // element.
                    XmlNode xnServer = config.SelectSingleNode(String.Format("/SqlSpec/models/model[@name={0}]/server[@name={1} and @type={2}]", Util.FixStringForXpathAttribute(name), Util.FixStringForXpathAttribute(dbo.server), Util.FixStringForXpathAttribute(dbo.platform.ToString())));
                    if (xnServer == null)
                    {
                        XmlElement xeServer = config.CreateElement("server");
                        xeServer.SetAttribute("name", dbo.server);
                        xeServer.SetAttribute("type", dbo.platform.ToString());
                        xeModel.AppendChild(xeServer);
                        xnServer = xeServer;
                    }

                    XmlNode xnDatabase = config.SelectSingleNode(String.Format("/SqlSpec/models/model[@name={0}]/server[@name={1} and @type={2}]/database[@name={3}]", Util.FixStringForXpathAttribute(name), Util.FixStringForXpathAttribute(dbo.server), Util.FixStringForXpathAttribute(dbo.platform.ToString()), Util.FixStringForXpathAttribute(dbo.database)));
                    if (xnDatabase == null)
                    {
                        XmlElement xeDatabase = config.CreateElement("database");
                        xeDatabase.SetAttribute("name", dbo.database);
                        xnServer.AppendChild(xeDatabase);
                        xnDatabase = xeDatabase;
                    }

                    XmlElement xeObject = config.CreateElement("object");
                    xeObject.SetAttribute("xtype", dbo.xtype);
                    xeObject.SetAttribute("name", dbo.name);
                    xnDatabase.AppendChild(xeObject);
                }

                config.Save(configPath);
                configFile_TextChanged(null, null);
            }
        }

        /// <summary>
        /// Shows a wait cursor while Util.GetAllObjects runs and restores the normal cursor in
        /// finally, even when it fails. Returns null after showing the error, so callers can tell a
        /// failure apart from an empty list.
        /// </summary>
        private List<DatabaseObject> GetObjects()
        {
            List<DatabaseObject> result = new List<DatabaseObject>();
            try
            {
                this.Cursor = Cursors.WaitCursor;
                result = Util.GetAllObjects(wizard);
            }
            catch (Exception exc)
            {
                wizard.ShowProgress(Util.GetExceptionMessage(exc), true);
                return null;
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
            return result;
        }

        /// <summary>
        /// Returns a newly loaded document, or null when the path does not name an existing file or
        /// the file cannot be parsed; exceptions are swallowed. Because each call loads its own
        /// copy, changes reach the file only through an explicit Save.
        /// </summary>
        private XmlDocument GetConfig()
        {
            try
            {
                string configFilePath = this.configFile.Text.Trim();
                if (File.Exists(configFilePath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(this.configFile.Text.Trim());
                    return doc;
                }
            }
            catch
            {
            }
            return null;
        }

        private void browseDefaultTopic_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// components holds the tooltips created in Initialize; it is null when the parameterless
        /// constructor was used, hence the check.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Matches SetConfigFile so the ConfigFile setter can pass it to Control.Invoke.
        /// </summary>
        private delegate void SetTextCallback(string text);

        /// <summary>
        /// Designer-generated layout: it creates the controls, fills the datetime list in the order
        /// the DateTimeFormat switch expects, and wires the TextChanged and Click handlers. It sets
        /// no Text on configFile, so it does not raise configFile_TextChanged itself.
        /// </summary>
        private void InitializeComponent()
        {
            this.browseDefaultTopic = new System.Windows.Forms.Button();
            this.defaultTopic = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.browseConfig = new System.Windows.Forms.Button();
            this.configFile = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.browseOutput = new System.Windows.Forms.Button();
            this.outputPath = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.diagramBox = new System.Windows.Forms.GroupBox();
            this.deleteDiagram = new System.Windows.Forms.Button();
            this.diagramName = new System.Windows.Forms.TextBox();
            this.chooseDiagram = new System.Windows.Forms.ComboBox();
            this.editDiagram = new System.Windows.Forms.Button();
            this.newDiagram = new System.Windows.Forms.Button();
            this.sqlGroupBox = new System.Windows.Forms.GroupBox();
            this.labelPropertyFilter = new System.Windows.Forms.Label();
            this.propertyFilter = new System.Windows.Forms.RichTextBox();
            this.descriptionPropertyName = new System.Windows.Forms.TextBox();
            this.labelDescriptionPropertyName = new System.Windows.Forms.Label();
            this.labelDatetimeFormat = new System.Windows.Forms.Label();
            this.dateTimeFormat = new System.Windows.Forms.ComboBox();
            this.groupBox1.SuspendLayout();
            this.diagramBox.SuspendLayout();
            this.sqlGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // browseDefaultTopic
            // 
            this.browseDefaultTopic.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseDefaultTopic.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.browseDefaultTopic.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseDefaultTopic.Location = new System.Drawing.Point(765, 168);
            this.browseDefaultTopic.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.browseDefaultTopic.Name = "browseDefaultTopic";
            this.browseDefaultTopic.Size = new System.Drawing.Size(35, 20);
            this.browseDefaultTopic.TabIndex = 57;
            this.browseDefaultTopic.Text = "...";
            this.browseDefaultTopic.UseVisualStyleBackColor = true;
            this.browseDefaultTopic.Click += new System.EventHandler(this.browseDefaultTopic_Click);
            // 
            // defaultTopic
            // 
            this.defaultTopic.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.defaultTopic.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.defaultTopic.Location = new System.Drawing.Point(22, 168);
            this.defaultTopic.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.defaultTopic.Name = "defaultTopic";
            this.defaultTopic.Size = new System.Drawing.Size(737, 20);
            this.defaultTopic.TabIndex = 56;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(13, 145);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(77, 16);
            this.label2.TabIndex = 55;
            this.label2.Text = "Default topic:";
            // 
            // browseConfig
            // 
            this.browseConfig.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseConfig.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.browseConfig.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseConfig.Location = new System.Drawing.Point(765, 112);
            this.browseConfig.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.browseConfig.Name = "browseConfig";
            this.browseConfig.Size = new System.Drawing.Size(35, 20);
            this.browseConfig.TabIndex = 54;
            this.browseConfig.Text = "...";
            this.browseConfig.UseVisualStyleBackColor = true;
            this.browseConfig.Click += new System.EventHandler(this.browseConfig_Click);
            // 
            // configFile
            // 
            this.configFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.configFile.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.configFile.Location = new System.Drawing.Point(22, 112);
            this.configFile.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.configFile.Name = "configFile";
            this.configFile.Size = new System.Drawing.Size(737, 20);
            this.configFile.TabIndex = 53;
            this.configFile.TextChanged += new System.EventHandler(this.configFile_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(13, 90);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(197, 16);
            this.label1.TabIndex = 52;
            this.label1.Text = "Path to optional project file (.ssproj):";
            // 
            // browseOutput
            // 
            this.browseOutput.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseOutput.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.browseOutput.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseOutput.Location = new System.Drawing.Point(765, 57);
            this.browseOutput.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.browseOutput.Name = "browseOutput";
            this.browseOutput.Size = new System.Drawing.Size(35, 20);
            this.browseOutput.TabIndex = 51;
            this.browseOutput.Text = "...";
            this.browseOutput.UseVisualStyleBackColor = true;
            this.browseOutput.Click += new System.EventHandler(this.browseOutput_Click);
            // 
            // outputPath
            // 
            this.outputPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.outputPath.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.outputPath.Location = new System.Drawing.Point(22, 57);
            this.outputPath.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.outputPath.Name = "outputPath";
            this.outputPath.Size = new System.Drawing.Size(737, 20);
            this.outputPath.TabIndex = 50;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(13, 35);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(74, 16);
            this.label6.TabIndex = 49;
            this.label6.Text = "Output path:";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.outputPath);
            this.groupBox1.Controls.Add(this.browseDefaultTopic);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.browseOutput);
            this.groupBox1.Controls.Add(this.configFile);
            this.groupBox1.Controls.Add(this.browseConfig);
            this.groupBox1.Controls.Add(this.defaultTopic);
            this.groupBox1.Location = new System.Drawing.Point(3, 4);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox1.Size = new System.Drawing.Size(807, 208);
            this.groupBox1.TabIndex = 58;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Paths";
            // 
            // diagramBox
            // 
            this.diagramBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.diagramBox.Controls.Add(this.deleteDiagram);
            this.diagramBox.Controls.Add(this.diagramName);
            this.diagramBox.Controls.Add(this.chooseDiagram);
            this.diagramBox.Controls.Add(this.editDiagram);
            this.diagramBox.Controls.Add(this.newDiagram);
            this.diagramBox.Font = new System.Drawing.Font("Trebuchet MS", 9.75F);
            this.diagramBox.Location = new System.Drawing.Point(398, 213);
            this.diagramBox.Name = "diagramBox";
            this.diagramBox.Size = new System.Drawing.Size(412, 125);
            this.diagramBox.TabIndex = 59;
            this.diagramBox.TabStop = false;
            this.diagramBox.Text = "Data model diagrams";
            // 
            // deleteDiagram
            // 
            this.deleteDiagram.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.deleteDiagram.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.deleteDiagram.Location = new System.Drawing.Point(19, 55);
            this.deleteDiagram.Name = "deleteDiagram";
            this.deleteDiagram.Size = new System.Drawing.Size(42, 24);
            this.deleteDiagram.TabIndex = 2;
            this.deleteDiagram.Text = "del";
            this.deleteDiagram.UseVisualStyleBackColor = true;
            this.deleteDiagram.Click += new System.EventHandler(this.deleteDiagram_Click);
            // 
            // diagramName
            // 
            this.diagramName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.diagramName.Font = new System.Drawing.Font("Trebuchet MS", 8.25F);
            this.diagramName.Location = new System.Drawing.Point(113, 25);
            this.diagramName.Name = "diagramName";
            this.diagramName.Size = new System.Drawing.Size(292, 20);
            this.diagramName.TabIndex = 1;
            this.diagramName.TextChanged += new System.EventHandler(this.diagramName_TextChanged);
            // 
            // chooseDiagram
            // 
            this.chooseDiagram.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.chooseDiagram.Font = new System.Drawing.Font("Trebuchet MS", 8.25F);
            this.chooseDiagram.FormattingEnabled = true;
            this.chooseDiagram.Location = new System.Drawing.Point(113, 52);
            this.chooseDiagram.Name = "chooseDiagram";
            this.chooseDiagram.Size = new System.Drawing.Size(292, 24);
            this.chooseDiagram.TabIndex = 4;
            // 
            // editDiagram
            // 
            this.editDiagram.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.editDiagram.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.editDiagram.Location = new System.Drawing.Point(67, 55);
            this.editDiagram.Name = "editDiagram";
            this.editDiagram.Size = new System.Drawing.Size(40, 24);
            this.editDiagram.TabIndex = 3;
            this.editDiagram.Text = "edit";
            this.editDiagram.UseVisualStyleBackColor = true;
            this.editDiagram.Click += new System.EventHandler(this.editDiagram_Click);
            // 
            // newDiagram
            // 
            this.newDiagram.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.newDiagram.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.newDiagram.Location = new System.Drawing.Point(19, 26);
            this.newDiagram.Name = "newDiagram";
            this.newDiagram.Size = new System.Drawing.Size(88, 24);
            this.newDiagram.TabIndex = 0;
            this.newDiagram.Text = "new";
            this.newDiagram.UseVisualStyleBackColor = true;
            this.newDiagram.Click += new System.EventHandler(this.newDiagram_Click);
            // 
            // sqlGroupBox
            // 
            this.sqlGroupBox.Controls.Add(this.labelPropertyFilter);
            this.sqlGroupBox.Controls.Add(this.propertyFilter);
            this.sqlGroupBox.Controls.Add(this.descriptionPropertyName);
            this.sqlGroupBox.Controls.Add(this.labelDescriptionPropertyName);
            this.sqlGroupBox.Controls.Add(this.labelDatetimeFormat);
            this.sqlGroupBox.Controls.Add(this.dateTimeFormat);
            this.sqlGroupBox.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sqlGroupBox.ForeColor = System.Drawing.Color.Black;
            this.sqlGroupBox.Location = new System.Drawing.Point(3, 213);
            this.sqlGroupBox.Name = "sqlGroupBox";
            this.sqlGroupBox.Size = new System.Drawing.Size(389, 125);
            this.sqlGroupBox.TabIndex = 60;
            this.sqlGroupBox.TabStop = false;
            this.sqlGroupBox.Text = "SQL Server options";
            // 
            // labelPropertyFilter
            // 
            this.labelPropertyFilter.AutoSize = true;
            this.labelPropertyFilter.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPropertyFilter.Location = new System.Drawing.Point(28, 76);
            this.labelPropertyFilter.Name = "labelPropertyFilter";
            this.labelPropertyFilter.Size = new System.Drawing.Size(85, 16);
            this.labelPropertyFilter.TabIndex = 4;
            this.labelPropertyFilter.Text = "property filter:";
            // 
            // propertyFilter
            // 
            this.propertyFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.propertyFilter.Font = new System.Drawing.Font("Trebuchet MS", 8.25F);
            this.propertyFilter.Location = new System.Drawing.Point(116, 76);
            this.propertyFilter.Name = "propertyFilter";
            this.propertyFilter.Size = new System.Drawing.Size(268, 43);
            this.propertyFilter.TabIndex = 5;
            this.propertyFilter.Text = "";
            // 
            // descriptionPropertyName
            // 
            this.descriptionPropertyName.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.descriptionPropertyName.Location = new System.Drawing.Point(116, 52);
            this.descriptionPropertyName.Name = "descriptionPropertyName";
            this.descriptionPropertyName.Size = new System.Drawing.Size(267, 20);
            this.descriptionPropertyName.TabIndex = 3;
            this.descriptionPropertyName.Text = "MS_Description";
            // 
            // labelDescriptionPropertyName
            // 
            this.labelDescriptionPropertyName.AutoSize = true;
            this.labelDescriptionPropertyName.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDescriptionPropertyName.Location = new System.Drawing.Point(8, 54);
            this.labelDescriptionPropertyName.Name = "labelDescriptionPropertyName";
            this.labelDescriptionPropertyName.Size = new System.Drawing.Size(105, 16);
            this.labelDescriptionPropertyName.TabIndex = 2;
            this.labelDescriptionPropertyName.Text = "comment property:";
            // 
            // labelDatetimeFormat
            // 
            this.labelDatetimeFormat.AutoSize = true;
            this.labelDatetimeFormat.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDatetimeFormat.Location = new System.Drawing.Point(20, 25);
            this.labelDatetimeFormat.Name = "labelDatetimeFormat";
            this.labelDatetimeFormat.Size = new System.Drawing.Size(94, 16);
            this.labelDatetimeFormat.TabIndex = 0;
            this.labelDatetimeFormat.Text = "datetime format:";
            // 
            // dateTimeFormat
            // 
            this.dateTimeFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dateTimeFormat.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dateTimeFormat.FormattingEnabled = true;
            this.dateTimeFormat.Items.AddRange(new object[] {
            "mon dd yyyy hh:miAM (or PM)",
            "mm/dd/yy",
            "yy.mm.dd",
            "dd/mm/yy",
            "dd.mm.yy",
            "dd-mm-yy",
            "dd mon yy",
            "Mon dd, yy",
            "hh:mm:ss",
            "mon dd yyyy hh:mi:ss:mmmAM (or PM)",
            "mm-dd-yy",
            "yy/mm/dd",
            "yymmdd",
            "dd mon yyyy hh:mm:ss:mmm(24h)",
            "hh:mi:ss:mmm(24h)",
            "yyyy-mm-dd hh:mi:ss(24h)",
            "yyyy-mm-dd hh:mi:ss.mmm(24h)",
            "yyyy-mm-dd Thh:mm:ss.mmm(no spaces)",
            "dd mon yyyy hh:mi:ss:mmmAM",
            "dd/mm/yy hh:mi:ss:mmmAM"});
            this.dateTimeFormat.Location = new System.Drawing.Point(116, 21);
            this.dateTimeFormat.Name = "dateTimeFormat";
            this.dateTimeFormat.Size = new System.Drawing.Size(202, 24);
            this.dateTimeFormat.TabIndex = 1;
            // 
            // OptionalSettings2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.sqlGroupBox);
            this.Controls.Add(this.diagramBox);
            this.Controls.Add(this.groupBox1);
            this.Font = new System.Drawing.Font("Trebuchet MS", 9.75F);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "OptionalSettings2";
            this.Size = new System.Drawing.Size(815, 460);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.diagramBox.ResumeLayout(false);
            this.diagramBox.PerformLayout();
            this.sqlGroupBox.ResumeLayout(false);
            this.sqlGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Created in Initialize rather than in InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Button browseDefaultTopic;
        private TextBox defaultTopic;
        private Label label2;
        private Button browseConfig;
        /// <summary>
        /// Its text is the only record of the project file path; every change reloads the diagram
        /// list from disk.
        /// </summary>
        private TextBox configFile;
        private Label label1;
        private Button browseOutput;
        private TextBox outputPath;
        private Label label6;
        private GroupBox groupBox1;
        private GroupBox diagramBox;
        private Button deleteDiagram;
        private TextBox diagramName;
        private ComboBox chooseDiagram;
        private Button editDiagram;
        private Button newDiagram;
        private GroupBox sqlGroupBox;
        private Label labelPropertyFilter;
        private RichTextBox propertyFilter;
        private TextBox descriptionPropertyName;
        private Label labelDescriptionPropertyName;
        private Label labelDatetimeFormat;
        /// <summary>
        /// DropDownList style limits the selection to the listed items, so SelectedIndex is -1 or
        /// one of 0 to 19.
        /// </summary>
        private ComboBox dateTimeFormat;
    }
}
