/*
 * A wizard page for general documentation options: checkboxes, positive-number boxes, a charset
 * list, a sample sort-order list and an encryption-key box. The constructor that takes a
 * PanelWizard fills the lists, attaches tooltips and then loads remembered values through
 * Util.GetRegistryConfig. The public properties read and write the controls directly. The
 * batch-file button, or a silent call from elsewhere, goes through GenerateBatchFileNewWay. That
 * method merges these values with settings pulled from other wizard pages into one XML project
 * document and saves it. Outside silent mode it also writes a .bat file beside the project.
 * Checking the xml-only box disables a fixed set of output-formatting controls.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Xml;
using System.ComponentModel;

using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
	/// <summary>
	/// This user control provides optional settings.
	/// </summary>
	internal partial class OptionalSettings1: UserControl
	{
        /// <summary>
        /// Host wizard, set only by the PanelWizard constructor. GenerateBatchFileNewWay and
        /// AnyConnectionStringsWithPasswords reach through it to other pages' settings, so it must
        /// be non-null for them.
        /// </summary>
        private PanelWizard wizard;
		/// <summary>
		/// No control backs this value. It comes from the registry in PopulateControls or from the
		/// GraphVizBinPath setter, and is written out as a config element.
		/// </summary>
		private string graphVizBinPath;
		/// <summary>
		/// Created in the PanelWizard constructor and given every tooltip; it stays null under the
		/// default constructor, which Dispose allows for.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Prompt shown when saving a project interactively with no key while some connection
		/// string looks like it holds a password.
		/// </summary>
		private static string needEncryptionKey =
			"\r\nAt least one of your connection strings has passwords in it, but\r\n" +
			"you did not provide an encryption key.\r\n\r\n" +
			"To be safe, you can provide an encryption key to encrypt passwords \r\n" +
			"in the project file so they will not be stored as plaintext.  \r\n\r\n" +
			"When running from the command line, you will need to pass this \r\n" +
			"encryption key in the /ek command line argument.\r\n\r\n" +
			"Do you want to use an encryption key?";

		/// <summary>
		/// REM lines put ahead of the command in the batch file when a key is needed; the command
		/// then carries a placeholder instead of the real key.
		/// </summary>
		private const string explanation =
			"\r\n\r\nREM\r\nREM encryption key.  \r\n" +
			"REM fill in this value with the encryption key you chose when this batch file was created.  \r\n" +
			"REM For security reasons, SqlSpec does not write the key into the batch file.\r\nREM";

        //#########################################################################
        //  constructors
        //#########################################################################

        /// <summary>
        /// Default constructor - needed for VS designer
        /// </summary>
        public OptionalSettings1()
        {
            // Only the controls and list contents are set up here. wizard stays null and no
            // tooltips or registry values are loaded.
            InitializeComponent();
            Initialize();
        }

        /// <summary>
		/// Creates a new instance of the OptionalSettings1 class and initializes
        /// default values.
		/// </summary>
		public OptionalSettings1(PanelWizard wizard)
		{
			// InitializeComponent must come first, because Initialize fills the charset and
			// sampleSortOrder combo boxes it creates.
			InitializeComponent();
            Initialize();

            this.wizard = wizard;

			//set defaults
			timeout.Text = "60";
			// PopulateControls runs at the end of this constructor, so the values it reads from
			// the registry replace these two settings.
			viewChmOnCompletion.Checked = true;

			// Each CreateToolTip call below registers with this container, so Dispose can release
			// all of them together.
			components = new System.ComponentModel.Container();

			Util.CreateToolTip(components, drawPieCharts,
				"Check this if you want pie charts for table sizes, etc, to be drawn.  \r\n" +
				"Otherwise they will be represented in tabular form.");

			Util.CreateToolTip(components, drawVmlDiagrams,
				"Check this if you want dependency graphs drawn using Vector Markup Language (VML).\r\n" +
				"VML is supported by Internet Explorer and CHM.");

			Util.CreateToolTip(components, drawSvgDiagrams,
				"Check this if you want dependency graphs drawn using Scalable Vector Graphics (SVG).\r\n" +
				"SVG is supported by most browsers (Internet Explorer, Firefox, Opera, Safari, etc), but may require a downloadable plugin.");

			Util.CreateToolTip(components, charset,
				"Choose the charset encoding for the generated HTML files here.");

			Util.CreateToolTip(components, generateXmlOnly,
				"Check this if you want to generate XML only, not HTML or chm.");

			// Some tips hang on the label rather than its input box, and a few are attached to
			// both.
			Util.CreateToolTip(components, labelChmName,
				"A name for your chm file.  If you leave it blank, I'll choose one for you.");

			Util.CreateToolTip(components, labelIconsPerRow,
				"How many icons are displayed per row in dependency graphs.");

			Util.CreateToolTip(components, labelLabelLength,
				"How many chars appear in the labels in dependency graphs before they are cut off with ...");

			Util.CreateToolTip(components, labelMaxCharsInSampleCell,
				"How many chars appear in the sample data cells before they are cut off with ...");

			Util.CreateToolTip(components, labelSampleRowsTable,
				"How many sample rows from each TABLE to include in the documentation.");

			Util.CreateToolTip(components, labelSampleRowsView,
				"How many sample rows from each VIEW to include in the documentation.\r\n\r\n" +
                "Be careful about setting this to greater than zero.  If you have views in your database that join dozens of large, unindexed tables together or\r\n" +
                "are otherwise poorly performing, setting this to a non zero value may make SqlSpec appear to hang when it selects from the view.\r\n" +
                "Depending on how expensive your view is to select from, it could also put undue burden on your server.");

			Util.CreateToolTip(components, labelSampleSortOrder,
				"How to order sample rows in the documentation.  Ordering is by the primary key columns.  If no PK, no ordering will be used.");

			Util.CreateToolTip(components, parseXmlComments,
				"Check this if you are using the XML comments feature and want SqlSpec to parse them.");

			Util.CreateToolTip(components, generateBatchFile,
				"Here you can generate a .bat file to run SqlSpec from the command line with all the options you have selected in the GUI.");

			Util.CreateToolTip(components, whatsNewLabel,
				"Here you can specify a number of hours - any object that has been changed more recently than this will show up on a \"what's new\" page.\r\n" +
				"It's an easy way to see what's changed recently in your database.");

			Util.CreateToolTip(components, colorize,
				"Check this if you want the DDL in your documentation to be colorized.  It takes a bit longer, but it does make the code easier to read.");

			Util.CreateToolTip(components, labelTimeout,
				"Time in seconds to wait for the server to respond before giving up.  Set this to a larger value if you are getting timeout errors.");

			Util.CreateToolTip(components, commentsFirst,
				"Check this if you want comments about table/view columns to be displayed on the left hand side of the 'columns' section of the table/view detail pages.");

			Util.CreateToolTip(components, hideServerNames,
				"Check this if you don't want server names to appear in the contents tree.");

			Util.CreateToolTip(components, preserveTags,
				"Check this if you want to preserve HTML tags in extended properties.  Note that this will cause errors if your tags are not well-formed in the XML sense.");

			Util.CreateToolTip(components, tabularDependencies, "Check this if you want dependencies to be shown in a table.");

			Util.CreateToolTip(components, viewChmOnCompletion, "Check this if you want the generated CHM to be opened automatically once it is generated.");

			Util.CreateToolTip(components, encryptionKey,
				"Here you must enter an encryption key (it can be any string).  This key will be used to encrypt the\r\n" +
				"passwords in your connection strings so they are not stored as plaintext in the generated project file (ssproj).");

			Util.CreateToolTip(components, labelEncryptionKey,
				"Here you must enter an encryption key (it can be any string).  This key will be used to encrypt the\r\n" +
				"passwords in your connection strings so they are not stored as plaintext in the generated project file (ssproj).");

			Util.CreateToolTip(components, preserveFormattingOnExtendedProps,
				"If you check this, then linebreaks in your extended properties will be preserved");

			Util.CreateToolTip(components, shortNames,
				"If checked, objects names in the documentation will be shortened to one-part from two- and three-part names.\r\n" +
				"For example, '[dbo].[authors]' would be shortened to 'authors'.  Note that one-part names can be ambiguous\r\n" +
				"if you have objects in different schemas with the same name.");

			Util.CreateToolTip(components, labelThreads,
				"Specifies maximum number of threads to use to generate documentation.\r\n" +
				"If you have N processors, set this to N-1 or less so that your machine CPUs don't get maxxed out.");

			Util.CreateToolTip(components, threads,
				"Specifies maximum number of threads to use to generate documentation.\r\n" +
				"If you have N processors, you can set this to N-1 or less so that your CPUs don't all get pegged at 100%.");

			Util.CreateToolTip(components, labelSpacesPerTab,
				"If greater than zero, will replace tabs with this many spaces in the DDL that appears in the docs.");

			Util.CreateToolTip(components, spacesPerTab,
				"If greater than zero, will replace tabs with this many spaces in the DDL that appears in the docs.");

			Util.CreateToolTip(components, labelIconFontSize,
				"Size of font used in dependency and foreign key graphs.  10 is recommended,\r\n" +
				"but if you are printing pages you might want it a bit bigger, say 12.");

			Util.CreateToolTip(components, iconFontSize,
				"Size of font used in dependency and foreign key graphs.  10 is recommended,\r\n" +
				"but if you are printing pages you might want it a bit bigger, say 12.");

			Util.CreateToolTip(components, graphAllObjects,
				"Check this if you want to create a diagram that includes ALL objects in your database.\r\n" +
				"Note that if you have many objects in your database, you probably don't want this checked."); 

			useGraphViz.Visible = false;
			// Runs last so that remembered settings win over the designer values and the defaults
			// set above.
			PopulateControls();
		}

        /// <summary>
        /// Each bool property maps straight to a checkbox's Checked state. GenerateBatchFileNewWay
        /// writes the getter result with ToString, so the config holds "True" or "False".
        /// </summary>
        public bool GraphAllObjects
		{
			get
			{
				return graphAllObjects.Checked;
			}
			set
			{
				graphAllObjects.Checked = value;
			}
		}
        public bool ShortNames
        {
            get
            {
                return shortNames.Checked;
            }
            set
            {
                shortNames.Checked = value;
            }
        }
        public bool PreserveTags
        {
            get
            {
                return preserveTags.Checked;
            }
            set
            {
                preserveTags.Checked = value;
            }
        }
		public bool DrawVml
		{
			get
			{
				return drawVmlDiagrams.Checked;
			}
			set
			{
				drawVmlDiagrams.Checked = value;
			}
		}
		public bool DrawSvg
		{
			get
			{
				return drawSvgDiagrams.Checked;
			}
			set
			{
				drawSvgDiagrams.Checked = value;
			}
		}
		public bool DrawPieCharts
		{
			get
			{
				return drawPieCharts.Checked;
			}
			set
			{
				drawPieCharts.Checked = value;
			}
		}
		public bool GenerateXmlOnly
		{
			get
			{
				return generateXmlOnly.Checked;
			}
			set
			{
				generateXmlOnly.Checked = value;
			}
		}
		public bool ParseXmlComments
		{
			get
			{
				return parseXmlComments.Checked;
			}
			set
			{
				parseXmlComments.Checked = value;
			}
		}
		public bool Colorize
		{
			get
			{
				return colorize.Checked;
			}
			set
			{
				colorize.Checked = value;
			}
		}
		public bool CommentsFirst
		{
			get
			{
				return commentsFirst.Checked;
			}
			set
			{
				commentsFirst.Checked = value;
			}
		}
		public bool TabularDependencies
		{
			get
			{
				return tabularDependencies.Checked;
			}
			set
			{
				tabularDependencies.Checked = value;
			}
		}
		public bool ViewChmOnCompletion
		{
			get
			{
				return viewChmOnCompletion.Checked;
			}
			set
			{
				viewChmOnCompletion.Checked = value;
			}
		}
		public bool HideServerNames
		{
			get
			{
				return hideServerNames.Checked;
			}
			set
			{
				hideServerNames.Checked = value;
			}
		}
		public bool PreserveFormattingOnExtendedProps
		{
			get
			{
				return preserveFormattingOnExtendedProps.Checked;
			}
			set
			{
				preserveFormattingOnExtendedProps.Checked = value;
			}
		}
		public bool UseGraphViz
		{
			get
			{
				return true;
			}
			set
			{
			}
		}
		/// <summary>
		/// Plain pass-through to the field; an empty path is skipped by CreateConfigElement, so no
		/// element is written for it.
		/// </summary>
		public string GraphVizBinPath
		{
			get
			{
				return graphVizBinPath;
			}
			set
			{
				graphVizBinPath = value;
			}
		}
		/// <summary>
		/// Trimmed on read, so a name of only spaces becomes empty and CreateConfigElement then
		/// writes nothing for it.
		/// </summary>
		public string ChmName
		{
			get
			{
				return chmName.Text.Trim();
			}
			set
			{
				chmName.Text = value;
			}
		}
		/// <summary>
		/// Reads the selected item, not the typed text, and trims it.
		/// </summary>
		public string Charset
		{
			get
			{
				return charset.SelectedItem.ToString().Trim();
			}
			set
			{
				charset.SelectedItem = value;
			}
		}
		public string SampleSortOrder
		{
			get
			{
				return sampleSortOrder.SelectedItem.ToString().Trim();
			}
			set
			{
				sampleSortOrder.SelectedItem = value;
			}
		}
		/// <summary>
		/// Each int property parses its box's Text with Convert.ToInt32. An empty or non-numeric
		/// box throws FormatException, which reaches generateBatchFile_Click's catch when the batch
		/// file is built. Setters write the decimal string, for example 12 becomes "12".
		/// </summary>
		public int IconFontSize
		{
			get
			{
				return Convert.ToInt32(iconFontSize.Text);
			}
			set
			{
				iconFontSize.Text = value.ToString();
			}
		}
		public int WhatsNew
		{
			get
			{
				return Convert.ToInt32(whatsNew.Text);
			}
			set
			{
				whatsNew.Text = value.ToString();
			}
		}
		public int IconsPerRow
		{
			get
			{
				return Convert.ToInt32(iconsPerRow.Text);
			}
			set
			{
				iconsPerRow.Text = value.ToString();
			}
		}
		public int LabelLength
		{
			get
			{
				return Convert.ToInt32(labelLength.Text);
			}
			set
			{
				labelLength.Text = value.ToString();
			}
		}
		public int SampleRowsTable
		{
			get
			{
				return Convert.ToInt32(sampleRowsTable.Text);
			}
			set
			{
				sampleRowsTable.Text = value.ToString();
			}
		}
		public int SampleRowsView
		{
			get
			{
				return Convert.ToInt32(sampleRowsView.Text);
			}
			set
			{
				sampleRowsView.Text = value.ToString();
			}
		}
		public int MaxCharsForSampleRowCell
		{
			get
			{
				return Convert.ToInt32(maxCharsInSampleCell.Text);
			}
			set
			{
				maxCharsInSampleCell.Text = value.ToString();
			}
		}
		public int Timeout
		{
			get
			{
				return Convert.ToInt32(timeout.Text);
			}
			set
			{
				timeout.Text = value.ToString();
			}
		}
		public int Threads
		{
			get
			{
				return Convert.ToInt32(threads.Text);
			}
			set
			{
				threads.Text = value.ToString();
			}
		}
		public int SpacesPerTab
		{
			get
			{
				return Convert.ToInt32(spacesPerTab.Text);
			}
			set
			{
				spacesPerTab.Text = value.ToString();
			}
		}

        //#########################################################################
        //  helper methods
        //#########################################################################

        /// <summary>
        /// Initialize non-standard controls without copying settings.
        /// </summary>
        private void Initialize()
        {
            // character encodings
            EncodingInfo[] encodings = Encoding.GetEncodings();
            // Encoding.GetEncodings can list the same name more than once, so Contains keeps just
            // one copy of each name.
            List<string> sorted = new List<string>();
            foreach (EncodingInfo info in encodings)
            {
                if (! sorted.Contains(info.Name))
                {
                    sorted.Add(info.Name);
                }
            }
            // Sorted with the default string comparer before filling the combo box, so the list
            // appears alphabetically.
            sorted.Sort();
            foreach (String code in sorted)
            {
                charset.Items.Add(code);
            }
            // Prefers utf-8, then iso-8859-1. If neither name exists, nothing is selected until
            // PopulateControls assigns the remembered or default value.
            if (charset.Items.Contains("utf-8"))
            {
                charset.SelectedItem = "utf-8";
            }
            else if (charset.Items.Contains("iso-8859-1"))
            {
                charset.SelectedItem = "iso-8859-1";
            }

            //sample sort order
            sampleSortOrder.Items.Add("none");
            sampleSortOrder.Items.Add("asc");
            sampleSortOrder.Items.Add("desc");
            sampleSortOrder.SelectedItem = "none";

            // Each number box gets its own displayText string here, in both constructors.
            threads.displayText = "max threads";
            whatsNew.displayText = "what's new";
            maxCharsInSampleCell.displayText = "max chars for sample rows";
            labelLength.displayText = "max label length"; 
            sampleRowsTable.displayText = "sample rows"; 
            iconsPerRow.displayText = "icons per row"; 
            timeout.displayText = "timeout";
            spacesPerTab.displayText = "spaces per tab";
            iconFontSize.displayText = "icon font size";
        }

		/// <summary>
		/// Populate controls with defaults or remembered settings
		/// </summary>
		private void PopulateControls()
		{
			// read registry first
			charset.SelectedItem = Util.GetRegistryConfig("Charset", "utf-8");
			// Each call passes a registry name and the default string used when nothing is stored,
			// for example IconsPerRow falls back to "4".
			sampleSortOrder.SelectedItem = Util.GetRegistryConfig("SampleSortOrder", "none");
			chmName.Text = Util.GetRegistryConfig("ChmName", "");
			iconsPerRow.Text = Util.GetRegistryConfig("IconsPerRow", "4");
			maxCharsInSampleCell.Text = Util.GetRegistryConfig("MaxCharsInSampleCell", "100");
			sampleRowsTable.Text = Util.GetRegistryConfig("SampleRowsTable", "0");
			labelLength.Text = Util.GetRegistryConfig("LabelLength", "24");
            whatsNew.Text = Util.GetRegistryConfig("WhatsNew", "0");
			timeout.Text = Util.GetRegistryConfig("Timeout", "0");
			threads.Text = Util.GetRegistryConfig("Threads", "1");
			spacesPerTab.Text = Util.GetRegistryConfig("SpacesPerTab", "0");
			iconFontSize.Text = Util.GetRegistryConfig("IconFontSize", "10");

			// checkboxes
			preserveTags.Checked = Util.GetRegistryConfig("PreserveTags", "0") == "1";
			// Checkboxes count as checked only when the stored string is exactly "1". Any other
			// stored text, such as "true", leaves the box unchecked.
			generateXmlOnly.Checked = Util.GetRegistryConfig("GenerateXmlOnly", "0") == "1";
			hideServerNames.Checked = Util.GetRegistryConfig("HideServerNames", "0") == "1";
			drawPieCharts.Checked = Util.GetRegistryConfig("DrawPieCharts", "1") == "1";
			shortNames.Checked = Util.GetRegistryConfig("ShortNames", "1") == "1";
			drawVmlDiagrams.Checked = Util.GetRegistryConfig("DrawVml", "1") == "1";
			drawSvgDiagrams.Checked = Util.GetRegistryConfig("DrawSvg", "1") == "1";
			graphAllObjects.Checked = Util.GetRegistryConfig("GraphAllObjects", "0") == "1";
			// Stored as raw text with no control to show it.
			graphVizBinPath = Util.GetRegistryConfig("GraphVizBinPath", "");
			colorize.Checked = Util.GetRegistryConfig("Colorize", "0") == "1";
			commentsFirst.Checked = Util.GetRegistryConfig("CommentsFirst", "0") == "1";
			parseXmlComments.Checked = Util.GetRegistryConfig("ParseXmlComments", "0") == "1";
			viewChmOnCompletion.Checked = Util.GetRegistryConfig("ViewChmOnCompletion", "1") == "1";
			tabularDependencies.Checked = Util.GetRegistryConfig("TabularDependencies", "1") == "1";
			preserveFormattingOnExtendedProps.Checked = Util.GetRegistryConfig("PreserveFormattingOnExtendedProps", "1") == "1";
		}


		private void generateXmlOnly_CheckedChanged(object sender, EventArgs e)
		{
			// A single chained assignment gives every listed control the same Enabled value, the
			// inverse of the xml-only box. Controls not in this chain stay enabled whatever its
			// state, including the sample-row, timeout, threads, what's-new, spaces-per-tab and
			// font-size boxes and graphAllObjects.
			drawPieCharts.Enabled = drawSvgDiagrams.Enabled = viewChmOnCompletion.Enabled = parseXmlComments.Enabled = commentsFirst.Enabled = 
				colorize.Enabled = hideServerNames.Enabled = drawVmlDiagrams.Enabled = tabularDependencies.Enabled =
				iconsPerRow.Enabled = labelLength.Enabled = chmName.Enabled = charset.Enabled = shortNames.Enabled =
				preserveFormattingOnExtendedProps.Enabled = preserveTags.Enabled = !generateXmlOnly.Checked;
		}

		private void generateBatchFile_Click(object sender, EventArgs e)
		{
			// Path of the running assembly. It becomes the program that the generated batch file
			// calls.
			string location = Assembly.GetExecutingAssembly().Location;
			string app = Path.Combine(Path.GetDirectoryName(location), "SqlSpec");

			try
			{
				// Interactive mode: shows a save dialog and may prompt about the encryption key.
				GenerateBatchFileNewWay(sender, e, location, app, false);
			}
			catch (Exception x)
			{
				// Any failure while building or writing the files is reported through the wizard's
				// progress display instead of escaping the click handler.
				wizard.ShowProgress(Util.GetExceptionMessage(x), true);
			}
		}

		/// <summary>
		/// Builds the project XML and saves it. In silent mode it returns the path of a temporary
		/// project right after saving. Otherwise it also writes a .bat file and reports both paths.
		/// It returns null when the user cancels the dialog or chooses to go back and enter a key.
		/// </summary>
		internal string GenerateBatchFileNewWay(object sender, EventArgs e, string location, string app, bool silent)
		{
			string ssprojPath = null;
			// Checked once up front, because both the key prompt and the batch-file text depend on
			// it.
			bool anyWithPasswords = AnyConnectionStringsWithPasswords();
			if (silent)
			{
				// A random file name in the temp folder with a .ssproj extension; there is no
				// dialog and no key prompt on this path.
				ssprojPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ssproj");
			}
			else
			{
				using (SaveFileDialog sd = new SaveFileDialog())
				{
					sd.Title = "Save SqlSpec .ssproj file";
					sd.Filter = "SqlSpec project files (*.ssproj)|*.ssproj|All files (*.*)|*.*";
					// Cancelling the dialog returns null before anything is written.
					if (sd.ShowDialog() == DialogResult.OK)
						ssprojPath = sd.FileName;
					else
						return null;
				}

				if (string.IsNullOrEmpty(encryptionKey.Text.Trim()))
				{
					// The prompt only appears when the key box is blank and some connection string
					// looks like it has a password. Answering Yes returns null with nothing saved;
					// answering No carries on without a key.
					if (anyWithPasswords && MessageBox.Show(needEncryptionKey, "Please enter encryption key",
						MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
					{
						return null;
					}
				}
			}

			XmlDocument doc = new XmlDocument();
			// With no resolver, Load does not fetch external DTDs or entities referenced by the
			// loaded file.
			doc.XmlResolver = null;
			doc.LoadXml("<SqlSpec/>");
            // Load replaces the whole document, so a chosen config file becomes the base. Every
            // element written after this either overwrites a matching child of its root or is
            // appended.
            if (wizard.optionalSettings2.ConfigFile.Length > 0)
            {
                doc.Load(wizard.optionalSettings2.ConfigFile);
            }

			// Only the first child of the helper document's root is imported and appended.
			// ImportNode with deep=true brings along its whole subtree.
			if (wizard.objectsControl.Excluded.Count > 0)
			{
				XmlDocument xmlExcludes = Util.GetExclusionListAsXml(wizard.objectsControl.Excluded);
				XmlNode n = doc.ImportNode(xmlExcludes.DocumentElement.FirstChild, true);
				doc.DocumentElement.AppendChild(n);
			}

			if (wizard.optionalSettings2.ExtendedPropertyFilter.Count > 0)
			{
				XmlDocument xmlProps = Util.GetPropertyFilterAsXml(wizard.optionalSettings2.ExtendedPropertyFilter);
				XmlNode n = doc.ImportNode(xmlProps.DocumentElement.FirstChild, true);
				doc.DocumentElement.AppendChild(n);
			}

			// The values below come from this page, optionalSettings2 and objectsControl. An empty
			// value leaves any element already loaded from the config file untouched.
			CreateConfigElement(doc, "Charset", charset.SelectedItem.ToString().Trim());
			CreateConfigElement(doc, "ChmName", ChmName);
			CreateConfigElement(doc, "Colorize", Colorize);
			CreateConfigElement(doc, "CommentsFirst", CommentsFirst);
			CreateConfigElement(doc, "DateTimeFormat", wizard.optionalSettings2.DateTimeFormat);
			CreateConfigElement(doc, "DescriptionPropertyName", wizard.optionalSettings2.DescriptionPropertyName);
			CreateConfigElement(doc, "DrawPieCharts", DrawPieCharts);
			CreateConfigElement(doc, "DrawVml", DrawVml);
			CreateConfigElement(doc, "DrawSvg", DrawSvg);
			CreateConfigElement(doc, "UseGraphViz", UseGraphViz);
			CreateConfigElement(doc, "GraphAllObjects", GraphAllObjects);
			CreateConfigElement(doc, "GraphVizBinPath", GraphVizBinPath);
			CreateConfigElement(doc, "GenerateXmlOnly", GenerateXmlOnly);
			CreateConfigElement(doc, "HideServerNames", HideServerNames);
			CreateConfigElement(doc, "IconFontSize", IconFontSize);
			CreateConfigElement(doc, "IconsPerRow", IconsPerRow);
			CreateConfigElement(doc, "LabelLength", LabelLength);
			CreateConfigElement(doc, "MaxCharsForSampleRowCell", MaxCharsForSampleRowCell);
			CreateConfigElement(doc, "OutputPath", wizard.optionalSettings2.OutputPath);
			CreateConfigElement(doc, "ParseXmlComments", ParseXmlComments);
			CreateConfigElement(doc, "PreserveTags", PreserveTags);
			CreateConfigElement(doc, "PreserveFormattingOnExtendedProps", PreserveFormattingOnExtendedProps);
			CreateConfigElement(doc, "SampleRowsTable", SampleRowsTable);
			CreateConfigElement(doc, "SampleRowsView", SampleRowsView);
			CreateConfigElement(doc, "SampleSortOrder", sampleSortOrder.SelectedItem.ToString().Trim());
			CreateConfigElement(doc, "ShortNames", ShortNames);
			CreateConfigElement(doc, "SpacesPerTab", SpacesPerTab);
			CreateConfigElement(doc, "TabularDependencies", TabularDependencies);
			CreateConfigElement(doc, "Threads", Threads);
			CreateConfigElement(doc, "Timeout", Timeout);
			CreateConfigElement(doc, "WhatsNew", WhatsNew);

			// Writes one element per DocumentDetail member, skipping None and any member whose
			// name starts with "Unused".
			foreach (Visible.DocumentDetail d in Enum.GetValues(typeof(Visible.DocumentDetail)))
			{
				if (d != Syrenor.Visible.DocumentDetail.None && !d.ToString().StartsWith("Unused"))
				{
					CreateDetailElement(doc, d);
				}
			}

			// Each store type reads its list and separator from one of the connection-string
			// pages. An existing element of that name is replaced, or dropped if the list is
			// empty.
			AddConnectionStrings(doc, "SqlServer", wizard.connectionStringsControl1.SqlServerConnectionStrings, wizard.connectionStringsControl1.SqlServerDelimiter);
			AddConnectionStrings(doc, "AnalysisServer", wizard.connectionStringsControl1.AsConnectionStrings, wizard.connectionStringsControl1.AnalysisServerDelimiter);
			AddConnectionStrings(doc, "MySql", wizard.connectionStringsControl1.MySqlConnectionStrings, wizard.connectionStringsControl1.MySQLDelimiter);
			AddConnectionStrings(doc, "DB2", wizard.connectionStringsControl2.DB2ConnectionStrings, wizard.connectionStringsControl2.DB2Delimiter);
			AddConnectionStrings(doc, "SybaseAse", wizard.connectionStringsControl2.SybaseConnectionStrings, wizard.connectionStringsControl2.SybaseDelimiter);
			AddConnectionStrings(doc, "SqlAnywhere", wizard.connectionStringsControl2.SqlAnywhereConnectionStrings, wizard.connectionStringsControl2.SqlAnywhereDelimiter);
			AddConnectionStrings(doc, "Informix", wizard.connectionStringsControl2.InformixConnectionStrings, wizard.connectionStringsControl2.InformixDelimiter);
			AddConnectionStrings(doc, "Postgresql", wizard.connectionStringsControl1.PostgresqlConnectionStrings, wizard.connectionStringsControl1.PostgreSQLDelimiter);
			AddConnectionStrings(doc, "Oracle", wizard.connectionStringsControl1.OracleConnectionStrings, wizard.connectionStringsControl1.OracleDelimiter);
			AddConnectionStrings(doc, "Access", wizard.connectionStringsControl1.AccessConnectionStrings, wizard.connectionStringsControl1.AccessDelimiter);
			AddConnectionStrings(doc, "Polyhedra", wizard.connectionStringsControl2.PolyhedraConnectionStrings, wizard.connectionStringsControl2.PolyhedraDelimiter);
			AddConnectionStrings(doc, "VistaDB", wizard.connectionStringsControl2.VistaDBConnectionStrings, wizard.connectionStringsControl2.VistaDBDelimiter);
			AddConnectionStrings(doc, "RaimaRDM", wizard.connectionStringsControl2.RaimaConnectionStrings, wizard.connectionStringsControl2.RaimaDelimiter);
			AddConnectionStrings(doc, "Teradata", wizard.connectionStringsControl3.TeradataConnectionStrings, wizard.connectionStringsControl3.TeradataDelimiter);
			// These four entries pass false, so their strings are stored exactly as entered,
			// without Util.CleanConnectionString.
			AddConnectionStrings(doc, "ReportServer", wizard.connectionStringsControl1.ReportServerUrls, wizard.connectionStringsControl1.ReportServerDelimiter, false);
			AddConnectionStrings(doc, "Ssis", wizard.connectionStringsControl3.SsisConnectionStrings, wizard.connectionStringsControl3.SsisDelimiter, false);
			AddConnectionStrings(doc, "SsisSql", wizard.connectionStringsControl3.SsisSqlConnectionStrings, wizard.connectionStringsControl3.SsisSqlDelimiter, false);
			AddConnectionStrings(doc, "DTSX", wizard.connectionStringsControl3.SsisFiles, wizard.connectionStringsControl3.SsisFileDelimiter, false);

			// The project file is saved in both modes before anything is written to the batch
			// file.
			doc.Save(ssprojPath);

			// Silent callers get only the project path; no batch file or message is produced.
			if (silent)
			{
				return ssprojPath;
			}

			StringBuilder sb = new StringBuilder("@echo off\r\n");
			string encryptionKeyFlag = string.Empty;
			// The placeholder flag is added only when a key was entered and a password was
			// detected. The real key is never written to the file.
			if (anyWithPasswords && !string.IsNullOrEmpty(encryptionKey.Text.Trim()))
			{
				sb.Append(explanation);
				encryptionKeyFlag = " /ek REPLACE_ME_WITH_ENCRYPTION_KEY";
			}

			// For example, location C:\app\run.exe and project D:\p.ssproj give the line
			// "C:\app\run.exe" /d "D:\p.ssproj", followed by the placeholder flag when one is set.
			sb.AppendFormat("\r\n\"{0}\" /d \"{1}\"{2}", location, ssprojPath, encryptionKeyFlag);

			// The batch file sits beside the project with .bat appended, so D:\p.ssproj gives
			// D:\p.ssproj.bat.
			string batFile = ssprojPath + ".bat";
			// append=false overwrites any existing batch file of that name.
			using (StreamWriter sw = new StreamWriter(batFile, false))
			{
				sw.Write(sb);
			}

			string msg = string.Format("\r\n\r\nA .bat file has been created at this location:\r\n\t{0}", batFile);
			msg += string.Format("\r\n\r\nA project file has been created at this location:\r\n\t{0}", ssprojPath);
			// Reported as a non-error progress message that includes both file paths.
			wizard.OnProgress(this, new ProgressEventArgs(msg, false));

			try
			{
				// Any exception from the file association is swallowed so it cannot undo a save
				// that has already succeeded.
				Util.AssociateWithSsproj();
			}
			catch {}

			return ssprojPath;
		}

        private bool AnyConnectionStringsWithPasswords()
        {
            // Short-circuits on the first list that matches. The strings are read through the
            // wizard's own properties.
            return ContainsPassword(wizard.RaimaConnectionStrings) ||
                ContainsPassword(wizard.SqlServerConnectionStrings) ||
                ContainsPassword(wizard.AsConnectionStrings) ||
                ContainsPassword(wizard.MySqlConnectionStrings) ||
                ContainsPassword(wizard.DB2ConnectionStrings) ||
                ContainsPassword(wizard.SybaseConnectionStrings) ||
                ContainsPassword(wizard.SqlAnywhereConnectionStrings) ||
                ContainsPassword(wizard.InformixConnectionStrings) ||
                ContainsPassword(wizard.PostgresqlConnectionStrings) ||
                ContainsPassword(wizard.OracleConnectionStrings) ||
                ContainsPassword(wizard.AccessConnectionStrings) ||
                ContainsPassword(wizard.PolyhedraConnectionStrings) ||
                ContainsPassword(wizard.VistaDBConnectionStrings) ||
                ContainsPassword(wizard.TeradataConnectionStrings) ||
                ContainsPassword(wizard.SsisConnectionStrings) ||
                ContainsPassword(wizard.SsisSqlConnectionStrings) ||
                ContainsPassword(wizard.SsisFiles);
        }

        private bool ContainsPassword(string s)
        {
            // A case-insensitive substring test: "Server=x;PWD=abc" matches, and so does any other
            // text containing either word.
            string lower = s.ToLower();
            return lower.Contains("pwd") || lower.Contains("password");
        }

        private void AddConnectionStrings(XmlDocument config, string elementName, string connectionStrings, char separator)
        {
            // Default overload: every string is passed through Util.CleanConnectionString.
            AddConnectionStrings(config, elementName, connectionStrings, separator, true);
        }
        private void AddConnectionStrings(XmlDocument config, string elementName, string connectionStrings, char separator, bool cleanConnectionStrings)
        {
            // Removing first means the page's current list always replaces one loaded from the
            // config file rather than adding to it.
            XmlNode node = config.SelectSingleNode("/SqlSpec/" + elementName);

            if (node != null)
                config.DocumentElement.RemoveChild(node);

            string[] conns = connectionStrings.Split(separator);

            // Splitting an empty string gives one empty entry, so no element is written. Only the
            // first entry is checked, so "a;" still writes an empty second ConnectionString.
            if (conns.Length > 0 && conns[0].Length > 0)
            {
                XmlElement root = config.CreateElement(elementName);
                foreach (string conn in conns)
                {
                    XmlElement ce = config.CreateElement("ConnectionString");
                    // The trimmed key box text is handed to Util.CleanConnectionString along with
                    // each entry.
                    ce.InnerText = cleanConnectionStrings ? Util.CleanConnectionString(conn, encryptionKey.Text.Trim(), true) : conn;
                    root.AppendChild(ce);
                }

                config.DocumentElement.AppendChild(root);
            }
        }

        private void CreateDetailElement(XmlDocument config, Visible.DocumentDetail d)
        {
			// The element name is "Document" plus the enum member's name. The value comes from
			// Util.GetDetail applied to objectsControl's DocumentDetail.
			CreateConfigElement(config, "Document" + d.ToString(), Util.GetDetail(wizard.objectsControl.DocumentDetail, d));
		}

        private void CreateConfigElement(XmlDocument config, string elementName, object elementValue)
        {
            // Values whose text is empty are skipped, leaving any existing element as it was.
            if (!string.IsNullOrEmpty(elementValue.ToString()))
            {
                // The lookup only matches direct children of the root, so the same name is
                // overwritten rather than duplicated.
                XmlNode node = config.SelectSingleNode("/SqlSpec/" + elementName);

                if (node == null)
                {
                    XmlElement root = config.CreateElement(elementName);
                    root.InnerText = elementValue.ToString();
                    config.DocumentElement.AppendChild(root);
                }
                else
                {
                    ((XmlElement) node).InnerText = elementValue.ToString();
                }
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components is null under the default constructor, so the check skips disposing it
			// there.
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		///  Required method for designer support
		/// </summary>
		private void InitializeComponent()
		{
			this.parseXmlComments = new System.Windows.Forms.CheckBox();
			this.drawPieCharts = new System.Windows.Forms.CheckBox();
			this.labelMaxCharsInSampleCell = new System.Windows.Forms.Label();
			this.labelSampleRowsTable = new System.Windows.Forms.Label();
			this.generalGroupBox = new System.Windows.Forms.GroupBox();
			this.graphAllObjects = new System.Windows.Forms.CheckBox();
			this.useGraphViz = new System.Windows.Forms.CheckBox();
			this.labelSampleSortOrder = new System.Windows.Forms.Label();
			this.sampleSortOrder = new System.Windows.Forms.ComboBox();
			this.sampleRowsView = new Syrenor.SqlSpec.PositiveNumberBox();
			this.labelSampleRowsView = new System.Windows.Forms.Label();
			this.iconFontSize = new Syrenor.SqlSpec.PositiveNumberBox();
			this.labelIconFontSize = new System.Windows.Forms.Label();
			this.spacesPerTab = new Syrenor.SqlSpec.PositiveNumberBox();
			this.labelSpacesPerTab = new System.Windows.Forms.Label();
			this.threads = new Syrenor.SqlSpec.PositiveNumberBox();
			this.labelThreads = new System.Windows.Forms.Label();
			this.shortNames = new System.Windows.Forms.CheckBox();
			this.drawSvgDiagrams = new System.Windows.Forms.CheckBox();
			this.preserveFormattingOnExtendedProps = new System.Windows.Forms.CheckBox();
			this.tabularDependencies = new System.Windows.Forms.CheckBox();
			this.preserveTags = new System.Windows.Forms.CheckBox();
			this.hideServerNames = new System.Windows.Forms.CheckBox();
			this.commentsFirst = new System.Windows.Forms.CheckBox();
			this.timeout = new Syrenor.SqlSpec.PositiveNumberBox();
			this.labelTimeout = new System.Windows.Forms.Label();
			this.viewChmOnCompletion = new System.Windows.Forms.CheckBox();
			this.colorize = new System.Windows.Forms.CheckBox();
			this.whatsNew = new Syrenor.SqlSpec.PositiveNumberBox();
			this.whatsNewLabel = new System.Windows.Forms.Label();
			this.labelCharset = new System.Windows.Forms.Label();
			this.charset = new System.Windows.Forms.ComboBox();
			this.maxCharsInSampleCell = new Syrenor.SqlSpec.PositiveNumberBox();
			this.labelLength = new Syrenor.SqlSpec.PositiveNumberBox();
			this.labelLabelLength = new System.Windows.Forms.Label();
			this.sampleRowsTable = new Syrenor.SqlSpec.PositiveNumberBox();
			this.iconsPerRow = new Syrenor.SqlSpec.PositiveNumberBox();
			this.labelIconsPerRow = new System.Windows.Forms.Label();
			this.chmName = new System.Windows.Forms.TextBox();
			this.labelChmName = new System.Windows.Forms.Label();
			this.drawVmlDiagrams = new System.Windows.Forms.CheckBox();
			this.generateXmlOnly = new System.Windows.Forms.CheckBox();
			this.generateBatchFile = new System.Windows.Forms.Button();
			this.encryptionKey = new System.Windows.Forms.TextBox();
			this.labelEncryptionKey = new System.Windows.Forms.Label();
			this.generalGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// parseXmlComments
			// 
			this.parseXmlComments.AutoSize = true;
			this.parseXmlComments.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.parseXmlComments.Location = new System.Drawing.Point(156, 44);
			this.parseXmlComments.Name = "parseXmlComments";
			this.parseXmlComments.Size = new System.Drawing.Size(127, 20);
			this.parseXmlComments.TabIndex = 9;
			this.parseXmlComments.Text = "parse xml comments";
			this.parseXmlComments.UseVisualStyleBackColor = true;
			// 
			// drawPieCharts
			// 
			this.drawPieCharts.AutoSize = true;
			this.drawPieCharts.Checked = true;
			this.drawPieCharts.CheckState = System.Windows.Forms.CheckState.Checked;
			this.drawPieCharts.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.drawPieCharts.Location = new System.Drawing.Point(20, 104);
			this.drawPieCharts.Name = "drawPieCharts";
			this.drawPieCharts.Size = new System.Drawing.Size(106, 20);
			this.drawPieCharts.TabIndex = 5;
			this.drawPieCharts.Text = "draw pie charts";
			this.drawPieCharts.UseVisualStyleBackColor = true;
			// 
			// labelMaxCharsInSampleCell
			// 
			this.labelMaxCharsInSampleCell.AutoSize = true;
			this.labelMaxCharsInSampleCell.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelMaxCharsInSampleCell.Location = new System.Drawing.Point(311, 93);
			this.labelMaxCharsInSampleCell.Name = "labelMaxCharsInSampleCell";
			this.labelMaxCharsInSampleCell.Size = new System.Drawing.Size(95, 16);
			this.labelMaxCharsInSampleCell.TabIndex = 20;
			this.labelMaxCharsInSampleCell.Text = "sample cell chars:";
			// 
			// labelSampleRowsTable
			// 
			this.labelSampleRowsTable.AutoSize = true;
			this.labelSampleRowsTable.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelSampleRowsTable.Location = new System.Drawing.Point(298, 30);
			this.labelSampleRowsTable.Name = "labelSampleRowsTable";
			this.labelSampleRowsTable.Size = new System.Drawing.Size(108, 16);
			this.labelSampleRowsTable.TabIndex = 14;
			this.labelSampleRowsTable.Text = "sample rows (table):";
			// 
			// generalGroupBox
			// 
			this.generalGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.generalGroupBox.Controls.Add(this.graphAllObjects);
			this.generalGroupBox.Controls.Add(this.useGraphViz);
			this.generalGroupBox.Controls.Add(this.labelSampleSortOrder);
			this.generalGroupBox.Controls.Add(this.sampleSortOrder);
			this.generalGroupBox.Controls.Add(this.sampleRowsView);
			this.generalGroupBox.Controls.Add(this.labelSampleRowsView);
			this.generalGroupBox.Controls.Add(this.iconFontSize);
			this.generalGroupBox.Controls.Add(this.labelIconFontSize);
			this.generalGroupBox.Controls.Add(this.spacesPerTab);
			this.generalGroupBox.Controls.Add(this.labelSpacesPerTab);
			this.generalGroupBox.Controls.Add(this.threads);
			this.generalGroupBox.Controls.Add(this.labelThreads);
			this.generalGroupBox.Controls.Add(this.shortNames);
			this.generalGroupBox.Controls.Add(this.drawSvgDiagrams);
			this.generalGroupBox.Controls.Add(this.preserveFormattingOnExtendedProps);
			this.generalGroupBox.Controls.Add(this.tabularDependencies);
			this.generalGroupBox.Controls.Add(this.preserveTags);
			this.generalGroupBox.Controls.Add(this.hideServerNames);
			this.generalGroupBox.Controls.Add(this.commentsFirst);
			this.generalGroupBox.Controls.Add(this.timeout);
			this.generalGroupBox.Controls.Add(this.labelTimeout);
			this.generalGroupBox.Controls.Add(this.viewChmOnCompletion);
			this.generalGroupBox.Controls.Add(this.colorize);
			this.generalGroupBox.Controls.Add(this.whatsNew);
			this.generalGroupBox.Controls.Add(this.whatsNewLabel);
			this.generalGroupBox.Controls.Add(this.labelCharset);
			this.generalGroupBox.Controls.Add(this.charset);
			this.generalGroupBox.Controls.Add(this.labelMaxCharsInSampleCell);
			this.generalGroupBox.Controls.Add(this.maxCharsInSampleCell);
			this.generalGroupBox.Controls.Add(this.parseXmlComments);
			this.generalGroupBox.Controls.Add(this.drawPieCharts);
			this.generalGroupBox.Controls.Add(this.labelLength);
			this.generalGroupBox.Controls.Add(this.labelLabelLength);
			this.generalGroupBox.Controls.Add(this.sampleRowsTable);
			this.generalGroupBox.Controls.Add(this.iconsPerRow);
			this.generalGroupBox.Controls.Add(this.labelSampleRowsTable);
			this.generalGroupBox.Controls.Add(this.labelIconsPerRow);
			this.generalGroupBox.Controls.Add(this.chmName);
			this.generalGroupBox.Controls.Add(this.labelChmName);
			this.generalGroupBox.Controls.Add(this.drawVmlDiagrams);
			this.generalGroupBox.Controls.Add(this.generateXmlOnly);
			this.generalGroupBox.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.generalGroupBox.ForeColor = System.Drawing.Color.Black;
			this.generalGroupBox.Location = new System.Drawing.Point(8, 12);
			this.generalGroupBox.Name = "generalGroupBox";
			this.generalGroupBox.Size = new System.Drawing.Size(757, 309);
			this.generalGroupBox.TabIndex = 0;
			this.generalGroupBox.TabStop = false;
			this.generalGroupBox.Text = "General options";
			// 
			// graphAllObjects
			// 
			this.graphAllObjects.AutoSize = true;
			this.graphAllObjects.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.graphAllObjects.Location = new System.Drawing.Point(20, 64);
			this.graphAllObjects.Name = "graphAllObjects";
			this.graphAllObjects.Size = new System.Drawing.Size(110, 20);
			this.graphAllObjects.TabIndex = 3;
			this.graphAllObjects.Text = "graph all objects";
			this.graphAllObjects.UseVisualStyleBackColor = true;
			// 
			// useGraphViz
			// 
			this.useGraphViz.AutoSize = true;
			this.useGraphViz.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.useGraphViz.Location = new System.Drawing.Point(20, 164);
			this.useGraphViz.Name = "useGraphViz";
			this.useGraphViz.Size = new System.Drawing.Size(93, 20);
			this.useGraphViz.TabIndex = 2;
			this.useGraphViz.Text = "use GraphViz";
			this.useGraphViz.UseVisualStyleBackColor = true;
			// 
			// labelSampleSortOrder
			// 
			this.labelSampleSortOrder.AutoSize = true;
			this.labelSampleSortOrder.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelSampleSortOrder.Location = new System.Drawing.Point(306, 72);
			this.labelSampleSortOrder.Name = "labelSampleSortOrder";
			this.labelSampleSortOrder.Size = new System.Drawing.Size(100, 16);
			this.labelSampleSortOrder.TabIndex = 18;
			this.labelSampleSortOrder.Text = "sample sort order:";
			// 
			// sampleSortOrder
			// 
			this.sampleSortOrder.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.sampleSortOrder.FormattingEnabled = true;
			this.sampleSortOrder.Location = new System.Drawing.Point(407, 67);
			this.sampleSortOrder.Name = "sampleSortOrder";
			this.sampleSortOrder.Size = new System.Drawing.Size(106, 24);
			this.sampleSortOrder.TabIndex = 19;
			// 
			// sampleRowsView
			// 
			this.sampleRowsView.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.sampleRowsView.Location = new System.Drawing.Point(407, 47);
			this.sampleRowsView.Name = "sampleRowsView";
			this.sampleRowsView.Size = new System.Drawing.Size(106, 20);
			this.sampleRowsView.TabIndex = 17;
			this.sampleRowsView.Text = "0";
			// 
			// labelSampleRowsView
			// 
			this.labelSampleRowsView.AutoSize = true;
			this.labelSampleRowsView.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelSampleRowsView.Location = new System.Drawing.Point(300, 51);
			this.labelSampleRowsView.Name = "labelSampleRowsView";
			this.labelSampleRowsView.Size = new System.Drawing.Size(106, 16);
			this.labelSampleRowsView.TabIndex = 16;
			this.labelSampleRowsView.Text = "sample rows (view):";
			// 
			// iconFontSize
			// 
			this.iconFontSize.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.iconFontSize.Location = new System.Drawing.Point(606, 134);
			this.iconFontSize.Name = "iconFontSize";
			this.iconFontSize.Size = new System.Drawing.Size(84, 20);
			this.iconFontSize.TabIndex = 39;
			this.iconFontSize.Text = "10";
			// 
			// labelIconFontSize
			// 
			this.labelIconFontSize.AutoSize = true;
			this.labelIconFontSize.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelIconFontSize.Location = new System.Drawing.Point(525, 137);
			this.labelIconFontSize.Name = "labelIconFontSize";
			this.labelIconFontSize.Size = new System.Drawing.Size(80, 16);
			this.labelIconFontSize.TabIndex = 38;
			this.labelIconFontSize.Text = "icon font size:";
			// 
			// spacesPerTab
			// 
			this.spacesPerTab.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.spacesPerTab.Location = new System.Drawing.Point(606, 112);
			this.spacesPerTab.Name = "spacesPerTab";
			this.spacesPerTab.Size = new System.Drawing.Size(84, 20);
			this.spacesPerTab.TabIndex = 37;
			this.spacesPerTab.Text = "0";
			// 
			// labelSpacesPerTab
			// 
			this.labelSpacesPerTab.AutoSize = true;
			this.labelSpacesPerTab.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelSpacesPerTab.Location = new System.Drawing.Point(519, 115);
			this.labelSpacesPerTab.Name = "labelSpacesPerTab";
			this.labelSpacesPerTab.Size = new System.Drawing.Size(86, 16);
			this.labelSpacesPerTab.TabIndex = 36;
			this.labelSpacesPerTab.Text = "spaces per tab:";
			// 
			// threads
			// 
			this.threads.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.threads.Location = new System.Drawing.Point(606, 90);
			this.threads.Name = "threads";
			this.threads.Size = new System.Drawing.Size(84, 20);
			this.threads.TabIndex = 35;
			this.threads.Text = "1";
			// 
			// labelThreads
			// 
			this.labelThreads.AutoSize = true;
			this.labelThreads.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelThreads.Location = new System.Drawing.Point(531, 93);
			this.labelThreads.Name = "labelThreads";
			this.labelThreads.Size = new System.Drawing.Size(74, 16);
			this.labelThreads.TabIndex = 34;
			this.labelThreads.Text = "max threads:";
			// 
			// shortNames
			// 
			this.shortNames.AutoSize = true;
			this.shortNames.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.shortNames.Location = new System.Drawing.Point(156, 144);
			this.shortNames.Name = "shortNames";
			this.shortNames.Size = new System.Drawing.Size(88, 20);
			this.shortNames.TabIndex = 14;
			this.shortNames.Text = "short names";
			this.shortNames.UseVisualStyleBackColor = true;
			// 
			// drawSvgDiagrams
			// 
			this.drawSvgDiagrams.AutoSize = true;
			this.drawSvgDiagrams.Checked = true;
			this.drawSvgDiagrams.CheckState = System.Windows.Forms.CheckState.Checked;
			this.drawSvgDiagrams.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.drawSvgDiagrams.Location = new System.Drawing.Point(20, 44);
			this.drawSvgDiagrams.Name = "drawSvgDiagrams";
			this.drawSvgDiagrams.Size = new System.Drawing.Size(122, 20);
			this.drawSvgDiagrams.TabIndex = 1;
			this.drawSvgDiagrams.Text = "draw SVG diagrams";
			this.drawSvgDiagrams.UseVisualStyleBackColor = true;
			// 
			// preserveFormattingOnExtendedProps
			// 
			this.preserveFormattingOnExtendedProps.AutoSize = true;
			this.preserveFormattingOnExtendedProps.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.preserveFormattingOnExtendedProps.Location = new System.Drawing.Point(156, 124);
			this.preserveFormattingOnExtendedProps.Name = "preserveFormattingOnExtendedProps";
			this.preserveFormattingOnExtendedProps.Size = new System.Drawing.Size(126, 20);
			this.preserveFormattingOnExtendedProps.TabIndex = 13;
			this.preserveFormattingOnExtendedProps.Text = "preserve linebreaks";
			this.preserveFormattingOnExtendedProps.UseVisualStyleBackColor = true;
			// 
			// tabularDependencies
			// 
			this.tabularDependencies.AutoSize = true;
			this.tabularDependencies.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tabularDependencies.Location = new System.Drawing.Point(20, 84);
			this.tabularDependencies.Name = "tabularDependencies";
			this.tabularDependencies.Size = new System.Drawing.Size(134, 20);
			this.tabularDependencies.TabIndex = 4;
			this.tabularDependencies.Text = "tabular dependencies";
			this.tabularDependencies.UseVisualStyleBackColor = true;
			// 
			// preserveTags
			// 
			this.preserveTags.AutoSize = true;
			this.preserveTags.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.preserveTags.Location = new System.Drawing.Point(156, 104);
			this.preserveTags.Name = "preserveTags";
			this.preserveTags.Size = new System.Drawing.Size(121, 20);
			this.preserveTags.TabIndex = 12;
			this.preserveTags.Text = "preserve html tags";
			this.preserveTags.UseVisualStyleBackColor = true;
			// 
			// hideServerNames
			// 
			this.hideServerNames.AutoSize = true;
			this.hideServerNames.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.hideServerNames.Location = new System.Drawing.Point(156, 84);
			this.hideServerNames.Name = "hideServerNames";
			this.hideServerNames.Size = new System.Drawing.Size(118, 20);
			this.hideServerNames.TabIndex = 11;
			this.hideServerNames.Text = "hide server names";
			this.hideServerNames.UseVisualStyleBackColor = true;
			// 
			// commentsFirst
			// 
			this.commentsFirst.AutoSize = true;
			this.commentsFirst.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.commentsFirst.Location = new System.Drawing.Point(20, 144);
			this.commentsFirst.Name = "commentsFirst";
			this.commentsFirst.Size = new System.Drawing.Size(102, 20);
			this.commentsFirst.TabIndex = 7;
			this.commentsFirst.Text = "comments first";
			this.commentsFirst.UseVisualStyleBackColor = true;
			// 
			// timeout
			// 
			this.timeout.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.timeout.Location = new System.Drawing.Point(606, 69);
			this.timeout.Name = "timeout";
			this.timeout.Size = new System.Drawing.Size(84, 20);
			this.timeout.TabIndex = 33;
			this.timeout.Text = "60";
			// 
			// labelTimeout
			// 
			this.labelTimeout.AutoSize = true;
			this.labelTimeout.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelTimeout.Location = new System.Drawing.Point(554, 72);
			this.labelTimeout.Name = "labelTimeout";
			this.labelTimeout.Size = new System.Drawing.Size(51, 16);
			this.labelTimeout.TabIndex = 32;
			this.labelTimeout.Text = "timeout:";
			// 
			// viewChmOnCompletion
			// 
			this.viewChmOnCompletion.AutoSize = true;
			this.viewChmOnCompletion.Checked = true;
			this.viewChmOnCompletion.CheckState = System.Windows.Forms.CheckState.Checked;
			this.viewChmOnCompletion.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.viewChmOnCompletion.Location = new System.Drawing.Point(156, 24);
			this.viewChmOnCompletion.Name = "viewChmOnCompletion";
			this.viewChmOnCompletion.Size = new System.Drawing.Size(138, 20);
			this.viewChmOnCompletion.TabIndex = 8;
			this.viewChmOnCompletion.Text = "view CHM on complete";
			this.viewChmOnCompletion.UseVisualStyleBackColor = true;
			// 
			// colorize
			// 
			this.colorize.AutoSize = true;
			this.colorize.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.colorize.Location = new System.Drawing.Point(156, 64);
			this.colorize.Name = "colorize";
			this.colorize.Size = new System.Drawing.Size(90, 20);
			this.colorize.TabIndex = 10;
			this.colorize.Text = "colorize DDL";
			this.colorize.UseVisualStyleBackColor = true;
			// 
			// whatsNew
			// 
			this.whatsNew.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.whatsNew.Location = new System.Drawing.Point(606, 48);
			this.whatsNew.Name = "whatsNew";
			this.whatsNew.Size = new System.Drawing.Size(84, 20);
			this.whatsNew.TabIndex = 31;
			this.whatsNew.Text = "0";
			// 
			// whatsNewLabel
			// 
			this.whatsNewLabel.AutoSize = true;
			this.whatsNewLabel.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.whatsNewLabel.Location = new System.Drawing.Point(538, 51);
			this.whatsNewLabel.Name = "whatsNewLabel";
			this.whatsNewLabel.Size = new System.Drawing.Size(67, 16);
			this.whatsNewLabel.TabIndex = 30;
			this.whatsNewLabel.Text = "what\'s new:";
			// 
			// labelCharset
			// 
			this.labelCharset.AutoSize = true;
			this.labelCharset.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelCharset.Location = new System.Drawing.Point(355, 138);
			this.labelCharset.Name = "labelCharset";
			this.labelCharset.Size = new System.Drawing.Size(51, 16);
			this.labelCharset.TabIndex = 24;
			this.labelCharset.Text = "charset:";
			// 
			// charset
			// 
			this.charset.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.charset.FormattingEnabled = true;
			this.charset.Location = new System.Drawing.Point(407, 133);
			this.charset.Name = "charset";
			this.charset.Size = new System.Drawing.Size(106, 24);
			this.charset.TabIndex = 25;
			// 
			// maxCharsInSampleCell
			// 
			this.maxCharsInSampleCell.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.maxCharsInSampleCell.Location = new System.Drawing.Point(407, 91);
			this.maxCharsInSampleCell.Name = "maxCharsInSampleCell";
			this.maxCharsInSampleCell.Size = new System.Drawing.Size(106, 20);
			this.maxCharsInSampleCell.TabIndex = 21;
			this.maxCharsInSampleCell.Text = "100";
			// 
			// labelLength
			// 
			this.labelLength.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelLength.Location = new System.Drawing.Point(407, 112);
			this.labelLength.Name = "labelLength";
			this.labelLength.Size = new System.Drawing.Size(106, 20);
			this.labelLength.TabIndex = 23;
			this.labelLength.Text = "24";
			// 
			// labelLabelLength
			// 
			this.labelLabelLength.AutoSize = true;
			this.labelLabelLength.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelLabelLength.Location = new System.Drawing.Point(338, 116);
			this.labelLabelLength.Name = "labelLabelLength";
			this.labelLabelLength.Size = new System.Drawing.Size(68, 16);
			this.labelLabelLength.TabIndex = 22;
			this.labelLabelLength.Text = "label length:";
			// 
			// sampleRowsTable
			// 
			this.sampleRowsTable.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.sampleRowsTable.Location = new System.Drawing.Point(407, 26);
			this.sampleRowsTable.Name = "sampleRowsTable";
			this.sampleRowsTable.Size = new System.Drawing.Size(106, 20);
			this.sampleRowsTable.TabIndex = 15;
			this.sampleRowsTable.Text = "0";
			// 
			// iconsPerRow
			// 
			this.iconsPerRow.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.iconsPerRow.Location = new System.Drawing.Point(606, 27);
			this.iconsPerRow.Name = "iconsPerRow";
			this.iconsPerRow.Size = new System.Drawing.Size(84, 20);
			this.iconsPerRow.TabIndex = 29;
			this.iconsPerRow.Text = "4";
			// 
			// labelIconsPerRow
			// 
			this.labelIconsPerRow.AutoSize = true;
			this.labelIconsPerRow.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelIconsPerRow.Location = new System.Drawing.Point(542, 30);
			this.labelIconsPerRow.Name = "labelIconsPerRow";
			this.labelIconsPerRow.Size = new System.Drawing.Size(63, 16);
			this.labelIconsPerRow.TabIndex = 28;
			this.labelIconsPerRow.Text = "icons/row:";
			// 
			// chmName
			// 
			this.chmName.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chmName.Location = new System.Drawing.Point(407, 158);
			this.chmName.Name = "chmName";
			this.chmName.Size = new System.Drawing.Size(106, 20);
			this.chmName.TabIndex = 27;
			// 
			// labelChmName
			// 
			this.labelChmName.AutoSize = true;
			this.labelChmName.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelChmName.Location = new System.Drawing.Point(345, 160);
			this.labelChmName.Name = "labelChmName";
			this.labelChmName.Size = new System.Drawing.Size(61, 16);
			this.labelChmName.TabIndex = 26;
			this.labelChmName.Text = "chm name:";
			// 
			// drawVmlDiagrams
			// 
			this.drawVmlDiagrams.AutoSize = true;
			this.drawVmlDiagrams.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.drawVmlDiagrams.Location = new System.Drawing.Point(20, 24);
			this.drawVmlDiagrams.Name = "drawVmlDiagrams";
			this.drawVmlDiagrams.Size = new System.Drawing.Size(124, 20);
			this.drawVmlDiagrams.TabIndex = 0;
			this.drawVmlDiagrams.Text = "draw VML diagrams";
			this.drawVmlDiagrams.UseVisualStyleBackColor = true;
			// 
			// generateXmlOnly
			// 
			this.generateXmlOnly.AutoSize = true;
			this.generateXmlOnly.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.generateXmlOnly.Location = new System.Drawing.Point(20, 124);
			this.generateXmlOnly.Name = "generateXmlOnly";
			this.generateXmlOnly.Size = new System.Drawing.Size(115, 20);
			this.generateXmlOnly.TabIndex = 6;
			this.generateXmlOnly.Text = "generate xml only";
			this.generateXmlOnly.UseVisualStyleBackColor = true;
			this.generateXmlOnly.CheckedChanged += new System.EventHandler(this.generateXmlOnly_CheckedChanged);
			// 
			// generateBatchFile
			// 
			this.generateBatchFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.generateBatchFile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.generateBatchFile.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.generateBatchFile.Location = new System.Drawing.Point(585, 459);
			this.generateBatchFile.Name = "generateBatchFile";
			this.generateBatchFile.Size = new System.Drawing.Size(180, 24);
			this.generateBatchFile.TabIndex = 5;
			this.generateBatchFile.Text = "generate batch file";
			this.generateBatchFile.UseVisualStyleBackColor = true;
			this.generateBatchFile.Click += new System.EventHandler(this.generateBatchFile_Click);
			// 
			// encryptionKey
			// 
			this.encryptionKey.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.encryptionKey.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.encryptionKey.Location = new System.Drawing.Point(398, 460);
			this.encryptionKey.Name = "encryptionKey";
			this.encryptionKey.Size = new System.Drawing.Size(182, 20);
			this.encryptionKey.TabIndex = 4;
			// 
			// labelEncryptionKey
			// 
			this.labelEncryptionKey.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.labelEncryptionKey.AutoSize = true;
			this.labelEncryptionKey.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelEncryptionKey.Location = new System.Drawing.Point(306, 462);
			this.labelEncryptionKey.Name = "labelEncryptionKey";
			this.labelEncryptionKey.Size = new System.Drawing.Size(88, 16);
			this.labelEncryptionKey.TabIndex = 3;
			this.labelEncryptionKey.Text = "encryption key:";
			// 
			// OptionalSettings1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.encryptionKey);
			this.Controls.Add(this.labelEncryptionKey);
			this.Controls.Add(this.generateBatchFile);
			this.Controls.Add(this.generalGroupBox);
			this.Name = "OptionalSettings1";
			this.Size = new System.Drawing.Size(775, 491);
			this.generalGroupBox.ResumeLayout(false);
			this.generalGroupBox.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
