/*
 * Main window of a desktop tool that turns database metadata into documentation. A column of link
 * labels on the left picks which one of seven docked child panels fills the central panel. Go
 * gathers settings and delimiter-joined connection lists from those panels into a
 * DatabaseSpecGenerator and runs it on a thread-pool thread. Start-up reads the license state,
 * probes optional client libraries, builds the panels, then loads a project XML file named on the
 * command line or already held by the options panel. Progress from the worker and from error
 * handlers reaches the progress panel through OnProgress, which marshals onto the UI thread, and
 * the final "finished" message re-enables the buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
    /// <summary>
    /// Implements IShowProgress and IConnectionStringProvider; the child panels receive this form
    /// in their constructors, so they can reach its progress output and the connection-string
    /// properties at the end of the class.
    /// </summary>
    internal class PanelWizard : System.Windows.Forms.Form, IShowProgress, IConnectionStringProvider
    {
        #region Public Fields, Properties, Delegates and Events

        /// <summary>
        /// Page opened from Initialize when a user whose license needs an upgrade answers Yes to
        /// the prompt.
        /// </summary>
        internal static string upgradeLicenseLink = "http://www.vendor.example/util/upgrade.aspx";
        internal static string upgradeLink = "http://www.vendor.example";
        internal static string upgradeMessage = "This is an evaluation version of SqlSpec.  If you like SqlSpec, please consider upgrading to the full version.  Upgrade here: ";

        /// <summary>
        /// Matches the three-argument ShowProgress overload so OnProgress can hand it to
        /// BeginInvoke as a typed delegate with an object[] of arguments.
        /// </summary>
        private delegate void ShowProgressDelegate(string progressText, bool bold, bool finished);

        #endregion

        #region Private Fields

        /// <summary>
        /// Used as the first part of the window title and inside the licensee text shown by
        /// license_Click.
        /// </summary>
        private const string appname = "Syrenor SqlSpec";
        /// <summary>
        /// Which tab is showing: 0 Connections I, 1 Connections II, 2 Connections III, 3 objects, 4
        /// Options I, 5 Options II, 6 Progress. Each tab handler sets it and ProcessCmdKey reads it
        /// to step with the arrow keys.
        /// </summary>
        private int linkIndex;
        /// <summary>
        /// Result of each library probe in Initialize, forced to false when the probe throws.
        /// </summary>
        private bool smoInstalled;
        private bool amoInstalled;
        private bool mysqlInstalled;
        /// <summary>
        /// Read once in Initialize; decides the window title, the eval banner and whether the
        /// upgrade prompt appears.
        /// </summary>
        private LicenseState licenseState;
        /// <summary>
        /// Medium version text, then " - ", then the release date in yyyy/MM/dd form; passed to
        /// several panels and used in the title.
        /// </summary>
        private string version;
        /// <summary>
        /// Filled by GenerateSpec after a run; while null or empty the view handlers show a "Can't
        /// find" box instead of launching.
        /// </summary>
        private string pathToChm;
        /// <summary>
        /// Set by GenerateSpec like pathToChm; ShowProgress enables viewHtm only when this path
        /// exists on disk.
        /// </summary>
        private string pathToHtml;
        /// <summary>
        /// When not empty, GenerateSpec deletes this file after a run and clears the project path,
        /// and SaveSettings stores an empty ConfigFile instead of it.
        /// </summary>
        private string pathTempConfigToDelete;
        /// <summary>
        /// A new generator is created on every Go click and handed to the worker thread as its
        /// state object.
        /// </summary>
        private DatabaseSpecGenerator sqlspec;
        /// <summary>
        /// Created in Initialize to own the tooltips, so Dispose frees them with the form.
        /// </summary>
        private IContainer components;
        private System.Windows.Forms.Panel panel;
        private System.Windows.Forms.LinkLabel databases;
        private System.Windows.Forms.Label syrenorHeader;
        private System.Windows.Forms.Label sqlspecHeader;
        private System.Windows.Forms.LinkLabel options1;
        private System.Windows.Forms.LinkLabel progress;
        private System.Windows.Forms.LinkLabel syrenor;
        private System.Windows.Forms.LinkLabel help;
        private System.Windows.Forms.Button go;
        private System.Windows.Forms.Button license;
        /// <summary>
        /// The seven child panels are created in Initialize, not in InitializeComponent, so these
        /// fields stay null until Initialize has run.
        /// </summary>
        internal ConnectionStringsControl1 connectionStringsControl1;
        internal ConnectionStringsControl2 connectionStringsControl2;
        internal ConnectionStringsControl3 connectionStringsControl3;
        internal ProgressControl progressControl;
        internal OptionalSettings1 optionalSettings1;
        internal OptionalSettings2 optionalSettings2;
        internal ObjectsControl objectsControl;
        private System.Windows.Forms.Label evalLabel;
        private System.Windows.Forms.Button viewChm;
        private System.Windows.Forms.LinkLabel otherDatabases;
        private System.Windows.Forms.PictureBox mibeDexLogo;
        private System.Windows.Forms.Button viewHtm;
        private System.Windows.Forms.LinkLabel objects;
        private System.Windows.Forms.LinkLabel addCommentsLink;
        private System.Windows.Forms.LinkLabel yetOtherDatabases;
        private System.Windows.Forms.LinkLabel checkForUpdate;
        private System.Windows.Forms.LinkLabel options2;
        /// <summary>
        /// Starts true; Initialize recomputes it from licenseState and license_Click clears it
        /// after a key is accepted.
        /// </summary>
        private bool isEval = true;

        #endregion

        /// <summary>
        /// InitializeComponent must run first because Initialize touches designer controls such as
        /// panel, viewChm and evalLabel.
        /// </summary>
        public PanelWizard(string[] args)
        {
            InitializeComponent();
            Initialize(args);
            // The logo is hidden after setup, so it never shows even though InitializeComponent
            // loads its image.
            mibeDexLogo.Visible = false;
        }

        #region Private Methods

        /// <summary>
        /// Opens the chm path produced by the last run; a launch failure is reported bold in the
        /// progress panel instead of being thrown.
        /// </summary>
        private void ViewChm()
        {
            if (!String.IsNullOrEmpty(this.pathToChm))
            {
                try
                {
                    Util.LaunchPage(this.pathToChm);
                }
                catch (Exception ex)
                {
                    // OnProgress queues the message through BeginInvoke, so even on the UI thread
                    // it shows after this handler returns.
                    this.OnProgress(null, new ProgressEventArgs(Util.GetExceptionMessage(ex), true));
                }
            }
            else
            {
                MessageBox.Show("Can't find a chm file to open.");
            }
        }

        /// <summary>
        /// Hover effect shared by all the link labels: each MouseEnter and MouseLeave flips the
        /// link colour, so starting from the black set in InitializeComponent, enter gives green
        /// and leave gives black again.
        /// </summary>
        private void mouseEnterLeave(object sender, EventArgs e)
        {
            LinkLabel ll = sender as LinkLabel;
            if (ll != null)
            {
                if (ll.LinkColor == Color.Green)
                    ll.LinkColor = Color.Black;
                else
                    ll.LinkColor = Color.Green;
            }
        }

        /// <summary>
        /// Opens the product web page; errors go to the progress panel rather than a message box.
        /// </summary>
        private void syrenor_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Util.LaunchPage("http://www.vendor.example/index.html?refer=sqlspec");
            }
            catch (Exception ex)
            {
                this.OnProgress(null, new ProgressEventArgs(Util.GetExceptionMessage(ex), true));
            }
        }

        /// <summary>
        /// Util.GetHelp opens the help; any exception is shown bold in the progress panel.
        /// </summary>
        private void help_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Util.GetHelp();
            }
            catch (Exception ex)
            {
                this.OnProgress(null, new ProgressEventArgs(Util.GetExceptionMessage(ex), true));
            }
        }

        /// <summary>
        /// Every tab handler follows one pattern: enable and show its own panel, disable and hide
        /// the other six, paint its link Gainsboro to match the panel background, paint the others
        /// white, and record its linkIndex.
        /// </summary>
        private void objects_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            objectsControl.Enabled = objectsControl.Visible = true;
            // A chained assignment evaluates right to left, so the single false reaches every
            // property in the chain.
            connectionStringsControl2.Enabled = connectionStringsControl3.Enabled = connectionStringsControl3.Visible = connectionStringsControl2.Visible = connectionStringsControl1.Enabled = connectionStringsControl1.Visible = optionalSettings1.Enabled = optionalSettings1.Visible = optionalSettings2.Enabled = optionalSettings2.Visible = progressControl.Enabled = progressControl.Visible = false;
            objects.BackColor = System.Drawing.Color.Gainsboro;
            options1.BackColor = options2.BackColor = otherDatabases.BackColor = yetOtherDatabases.BackColor = progress.BackColor = databases.BackColor = System.Drawing.Color.White;
            this.linkIndex = 3;
        }

        /// <summary>
        /// Progress tab, index 6. ShowProgress and go_ClickImpl also call it with null arguments to
        /// bring output to the front before writing.
        /// </summary>
        private void progress_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            progressControl.Enabled = progressControl.Visible = true;
            objectsControl.Enabled = objectsControl.Visible = connectionStringsControl3.Enabled = connectionStringsControl3.Visible = connectionStringsControl2.Visible = connectionStringsControl2.Enabled = connectionStringsControl1.Enabled = connectionStringsControl1.Visible = optionalSettings1.Enabled = optionalSettings1.Visible = optionalSettings2.Enabled = optionalSettings2.Visible = false;
            progress.BackColor = System.Drawing.Color.Gainsboro;
            objects.BackColor = options2.BackColor = otherDatabases.BackColor = yetOtherDatabases.BackColor = options1.BackColor = databases.BackColor = System.Drawing.Color.White;
            this.linkIndex = 6;

        }

        private void options_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            optionalSettings1.Enabled = optionalSettings1.Visible = true;
            objectsControl.Enabled = objectsControl.Visible = connectionStringsControl3.Enabled = connectionStringsControl3.Visible = connectionStringsControl2.Visible = connectionStringsControl2.Enabled = connectionStringsControl1.Enabled = connectionStringsControl1.Visible = progressControl.Enabled = progressControl.Visible = optionalSettings2.Enabled = optionalSettings2.Visible = false;
            options1.BackColor = System.Drawing.Color.Gainsboro;
            objects.BackColor = options2.BackColor = otherDatabases.BackColor = yetOtherDatabases.BackColor = progress.BackColor = databases.BackColor = System.Drawing.Color.White;
            this.linkIndex = 4;
        }

        /// <summary>
        /// Options II tab, index 5.
        /// </summary>
        private void options2_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            optionalSettings2.Enabled = optionalSettings2.Visible = true;

            objectsControl.Enabled = objectsControl.Visible = optionalSettings1.Enabled = optionalSettings1.Visible = connectionStringsControl3.Enabled = connectionStringsControl3.Visible = connectionStringsControl2.Visible = connectionStringsControl2.Enabled = connectionStringsControl1.Enabled = connectionStringsControl1.Visible = progressControl.Enabled = progressControl.Visible = false;
            options2.BackColor = System.Drawing.Color.Gainsboro;
            objects.BackColor = options1.BackColor = otherDatabases.BackColor = yetOtherDatabases.BackColor = progress.BackColor = databases.BackColor = System.Drawing.Color.White;
            this.linkIndex = 5;
        }

        private void connectionStrings_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            connectionStringsControl1.Enabled = connectionStringsControl1.Visible = true;
            objectsControl.Enabled = objectsControl.Visible = connectionStringsControl3.Enabled = connectionStringsControl3.Visible = connectionStringsControl2.Visible = connectionStringsControl2.Enabled = progressControl.Enabled = progressControl.Visible = optionalSettings1.Enabled = optionalSettings1.Visible = optionalSettings2.Enabled = optionalSettings2.Visible = false;
            databases.BackColor = System.Drawing.Color.Gainsboro;
            objects.BackColor = options2.BackColor = otherDatabases.BackColor = yetOtherDatabases.BackColor = progress.BackColor = options1.BackColor = System.Drawing.Color.White;
            this.linkIndex = 0;

        }

        /// <summary>
        /// Connections II tab, index 1.
        /// </summary>
        private void otherDatabases_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            connectionStringsControl2.Enabled = connectionStringsControl2.Visible = true;
            objectsControl.Enabled = objectsControl.Visible = connectionStringsControl1.Visible = connectionStringsControl1.Enabled = connectionStringsControl3.Enabled = connectionStringsControl3.Visible = progressControl.Enabled = progressControl.Visible = optionalSettings1.Enabled = optionalSettings1.Visible = optionalSettings2.Enabled = optionalSettings2.Visible = false;
            otherDatabases.BackColor = System.Drawing.Color.Gainsboro;
            objects.BackColor = options2.BackColor = databases.BackColor = yetOtherDatabases.BackColor = progress.BackColor = options1.BackColor = System.Drawing.Color.White;
            this.linkIndex = 1;
        }

        /// <summary>
        /// Connections III tab, index 2.
        /// </summary>
        private void yetOtherDatabases_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            connectionStringsControl3.Enabled = connectionStringsControl3.Visible = true;
            objectsControl.Enabled = objectsControl.Visible = connectionStringsControl1.Visible = connectionStringsControl1.Enabled = connectionStringsControl2.Enabled = connectionStringsControl2.Visible = progressControl.Enabled = progressControl.Visible = optionalSettings1.Enabled = optionalSettings1.Visible = optionalSettings2.Enabled = optionalSettings2.Visible = false;
            yetOtherDatabases.BackColor = System.Drawing.Color.Gainsboro;
            objects.BackColor = options2.BackColor = databases.BackColor = otherDatabases.BackColor = progress.BackColor = options1.BackColor = System.Drawing.Color.White;
            this.linkIndex = 2;
        }

        /// <summary>
        /// In eval mode opens the key dialog; once licensed it shows the stored licensee and key in
        /// the progress panel.
        /// </summary>
        private void license_Click(object sender, System.EventArgs e)
        {

            if (isEval)
            {
                // The using block disposes the dialog whether or not a key was accepted.
                using (EnterKey ek = new EnterKey())
                {

                    // OK switches this session to licensed: banner hidden, isEval cleared and the
                    // title rebuilt without the evaluation suffix, using a format with no " - "
                    // between name and version.
                    if (ek.ShowDialog() == DialogResult.OK)
                    {
                        evalLabel.Visible = evalLabel.Enabled = false;
                        isEval = false;
                        this.Text = String.Format("{0} {1}", appname, version);
                    }
                }
            }
            else
            {

                // Fallback text, shown unless both registry values exist and both convert to
                // non-empty strings.
                string fullLicenseKeyInfo = "Unable to read licensee information from registry";
                // The key is opened read-only, and a null result, meaning the key is absent,
                // leaves the fallback text.
                using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Syrenor\SqlSpec\2.0", false))
                {
                    if (rk != null)
                    {
                        object licenseKey = rk.GetValue("License");
                        if (licenseKey != null)
                        {
                            object licensee = rk.GetValue("Licensee");
                            if (licensee != null)
                            {
                                string key = licenseKey.ToString();
                                if (!String.IsNullOrEmpty(key))
                                {
                                    string licenseeStr = licensee.ToString();
                                    if (!String.IsNullOrEmpty(licenseeStr))
                                    {
                                        fullLicenseKeyInfo = String.Format("\r\n\r\nThe licensing information for this copy of {0} is:\r\n\r\n   Licensee: {1}\r\nLicense Key: {2}", appname, licenseeStr, key);
                                    }
                                }
                            }
                        }
                    }

                    // Shown non-bold, and it also switches to the Progress tab, because
                    // ShowProgress calls progress_LinkClicked.
                    ShowProgress(fullLicenseKeyInfo, false);
                }
            }
        }

        /// <summary>
        /// Runs once from the constructor: license and title, library probes, panel creation and
        /// layout, hover and tooltip wiring, then settings from the command line or a remembered
        /// project file.
        /// </summary>
        private void Initialize(string[] args)
        {
            // No output exists yet; ShowProgress enables these only after a finished run whose
            // files exist.
            viewChm.Enabled = viewHtm.Enabled = false;

            licenseState = License.ReadLicense();
            // Every state other than Valid, RequiresUpgrade included, counts as evaluation for the
            // panels built below.
            isEval = !(licenseState == LicenseState.Valid);


            // For example, a release date of 31 Jan 2020 gives a suffix of 2020/01/31.
            version = Util.GetMediumVersion() + " - " + License.WhenReleased.ToString("yyyy/MM/dd");

            if (licenseState == LicenseState.Valid)
            {
                this.Text = String.Format("{0} - {1}", appname, version);
                evalLabel.Enabled = evalLabel.Visible = false;
            }
            else if (licenseState == LicenseState.RequiresUpgrade)
            {
                this.Text = String.Format("{0} - {1} - UPGRADE REQUIRED", appname, version);
                evalLabel.Text = "Upgrade Required";
                string message = "Your license key is not valid for this version of SqlSpec.\r\n" +
                                  "You need to purchase an upgrade license.\r\n" +
                                  "Do you want to purchase an upgrade license?." +
                                  "";

                string link = upgradeLicenseLink;
                // This modal prompt runs inside the constructor, so it appears before the main
                // window is shown.
                if (DialogResult.Yes == MessageBox.Show(message, "Upgrade Required", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    Util.LaunchPage(link);
                }
            }
            else
            {
                this.Text = String.Format("{0} - {1} - EVALUATION", appname, version);

            }



            // Each probe has its own try, so an exception from one only marks that library missing
            // and the other probes still run.
            try
            {
                smoInstalled = SmoScripter.IsSmoInstalled();
            }
            catch
            {
                smoInstalled = false;
            }

            try
            {
                amoInstalled = AnalysisServerDoc.IsAmoInstalled();
            }
            catch
            {
                amoInstalled = false;
            }

            try
            {
                mysqlInstalled = MySqlDoc2.IsMySqlClientInstalled();
            }
            catch
            {
                mysqlInstalled = false;
            }

            // Built here rather than in the designer because their constructors need isEval, the
            // probe results, version and this form.
            this.optionalSettings1 = new OptionalSettings1(this);
            this.optionalSettings2 = new OptionalSettings2(this);

            this.connectionStringsControl1 = new ConnectionStringsControl1(isEval, smoInstalled, mysqlInstalled, version, this);
            this.connectionStringsControl2 = new ConnectionStringsControl2(isEval, version, this);
            this.connectionStringsControl3 = new ConnectionStringsControl3(isEval, version, this);

            this.progressControl = new ProgressControl();
            this.objectsControl = new ObjectsControl(version, this, this);

            // All seven panels live in one container and are docked Fill, so they overlap; the tab
            // handlers decide which one is visible.
            this.panel.Controls.Add(this.optionalSettings1);
            this.panel.Controls.Add(this.optionalSettings2);
            this.panel.Controls.Add(this.connectionStringsControl1);
            this.panel.Controls.Add(this.connectionStringsControl2);
            this.panel.Controls.Add(this.connectionStringsControl3);
            this.panel.Controls.Add(this.progressControl);
            this.panel.Controls.Add(this.objectsControl);

            // Each hover-coloured link subscribes to both events, since mouseEnterLeave only
            // toggles and needs enter and leave paired.
            this.checkForUpdate.MouseEnter += new EventHandler(mouseEnterLeave);
            this.checkForUpdate.MouseLeave += new EventHandler(mouseEnterLeave);
            this.syrenor.MouseEnter += new EventHandler(mouseEnterLeave);
            this.syrenor.MouseLeave += new EventHandler(mouseEnterLeave);
            this.help.MouseEnter += new EventHandler(mouseEnterLeave);
            this.help.MouseLeave += new EventHandler(mouseEnterLeave);
            this.databases.MouseEnter += new EventHandler(mouseEnterLeave);
            this.otherDatabases.MouseLeave += new EventHandler(mouseEnterLeave);
            this.otherDatabases.MouseEnter += new EventHandler(mouseEnterLeave);
            this.yetOtherDatabases.MouseLeave += new EventHandler(mouseEnterLeave);
            this.yetOtherDatabases.MouseEnter += new EventHandler(mouseEnterLeave);
            this.databases.MouseLeave += new EventHandler(mouseEnterLeave);
            this.objects.MouseEnter += new EventHandler(mouseEnterLeave);
            this.objects.MouseLeave += new EventHandler(mouseEnterLeave);
            this.options1.MouseEnter += new EventHandler(mouseEnterLeave);
            this.options1.MouseLeave += new EventHandler(mouseEnterLeave);
            this.options2.MouseEnter += new EventHandler(mouseEnterLeave);
            this.options2.MouseLeave += new EventHandler(mouseEnterLeave);
            this.progress.MouseEnter += new EventHandler(mouseEnterLeave);
            this.progress.MouseLeave += new EventHandler(mouseEnterLeave);
            this.addCommentsLink.MouseEnter += new EventHandler(mouseEnterLeave);
            this.addCommentsLink.MouseLeave += new EventHandler(mouseEnterLeave);
            // Dock Fill sizes each panel to the container and tracks its resizes.
            this.optionalSettings1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.optionalSettings1.Dock = DockStyle.Fill;
            this.optionalSettings2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.optionalSettings2.Dock = DockStyle.Fill;
            this.progressControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.progressControl.Dock = DockStyle.Fill;
            this.connectionStringsControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.connectionStringsControl1.Dock = DockStyle.Fill;
            this.connectionStringsControl2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.connectionStringsControl2.Dock = DockStyle.Fill;
            this.connectionStringsControl3.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.connectionStringsControl3.Dock = DockStyle.Fill;
            this.objectsControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.objectsControl.Dock = DockStyle.Fill;

            connectionStrings_LinkClicked(null, null);
            // The container is created before the tooltips so each one is registered with it and
            // freed in Dispose.
            components = new System.ComponentModel.Container();
            Util.CreateToolTip(components, this.databases, "Here is where you choose which databases you want to document.");
            Util.CreateToolTip(components, this.otherDatabases, "Here is where you choose which databases you want to document.");
            Util.CreateToolTip(components, this.yetOtherDatabases, "Here is where you choose which databases you want to document.");
            Util.CreateToolTip(components, this.progress, "This tab shows the progress as your documentation is generated.");
            Util.CreateToolTip(components, this.options1, "Several options are available here.");
            Util.CreateToolTip(components, this.go, "Press this button when you are ready to generate your documentation.");
            Util.CreateToolTip(components, this.help, "Display a help file in your browser.");
            Util.CreateToolTip(components, this.syrenor, "Visit our website.");
            Util.CreateToolTip(components, this.objects, "Here is where you choose what objects in each database you want to document.");
            Util.CreateToolTip(components, this.addCommentsLink, "This will launch a GUI that allows you to annotate your database objects with comments");
            // A project path given as the first argument takes priority, and the registry detail
            // flags and the options panel's file are not read then.
            if (args.Length > 0)
            {
                try
                {
                    // InitializeFromConfig reports its own load and root-element errors; this
                    // catch covers later failures such as a value Convert cannot parse.
                    this.InitializeFromConfig(args[0], false);
                }
                catch (Exception ex)
                {
                    this.ShowProgress(Util.GetExceptionMessage(String.Format("Failed to initialize from project file: {0}", args[0]), ex), true);
                }
            }
            else
            {
                // No command line: restore the detail flags saved by the last run, and keep the
                // control's default when FetchDetail returns None.
                DocumentDetail detail = this.FetchDetail();
                if (detail != DocumentDetail.None)
                {
                    this.objectsControl.DocumentDetail = detail;
                }

                // A project file path already held by optionalSettings2 is loaded next, so its
                // values override the restored detail flags.
                if (!String.IsNullOrEmpty(optionalSettings2.ConfigFile))
                {
                    try
                    {
                        this.InitializeFromConfig(optionalSettings2.ConfigFile, false);
                    }
                    catch (Exception ex)
                    {
                        this.ShowProgress(Util.GetExceptionMessage(String.Format("Failed to initialize from project file: {0}", optionalSettings2.ConfigFile), ex), true);
                    }
                }
            }
        }

        /// <summary>
        /// Up and Down step through the tabs in linkIndex order, e.g. index 3 plus Down calls
        /// options_LinkClicked and becomes 4. Returning true stops the arrow reaching the focused
        /// control. Down at index 6 or Up at index 0 has no case and goes to the base handler.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {

            if (keyData == Keys.Down)
            {
                switch (linkIndex)
                {
                    case 0:
                        otherDatabases_LinkClicked(this, null);
                        return true;
                    case 1:
                        yetOtherDatabases_LinkClicked(this, null);
                        return true;
                    case 2:
                        objects_LinkClicked(this, null);
                        return true;
                    case 3:
                        options_LinkClicked(this, null);
                        return true;
                    case 4:
                        options2_LinkClicked(this, null);
                        return true;
                    case 5: 
                        progress_LinkClicked(this, null);                        
                        return true;
                }
            }
            if (keyData == Keys.Up)
            {
                switch (linkIndex)
                {
                    case 1:
                        connectionStrings_LinkClicked(this, null);
                        return true;
                    case 2:
                        otherDatabases_LinkClicked(this, null);
                        return true;
                    case 3:
                        yetOtherDatabases_LinkClicked(this, null);
                        return true;
                    case 4:
                        objects_LinkClicked(this, null);
                        return true;
                    case 5:
                        options_LinkClicked(this, null);
                        return true;
                    case 6:
                        options2_LinkClicked(this, null);
                        return true;
                }
            }
          
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Returns the joined list from the project file when it has any entries, otherwise the
        /// current value, so a file without that element leaves the panel's list unchanged.
        /// </summary>
        private string GetConnectionStrings(XmlDocument config, bool append, string currentStrings, string elementName, char delimiter)
        {
            string strings = AddConnectionStringFromConfig(config, elementName, delimiter);
            if (!String.IsNullOrEmpty(strings))
            {
                return strings;
            }
            return currentStrings;
        }

        /// <summary>
        /// Reads a project file into the panels: detail flags, one connection list per source kind,
        /// then option values. Load and root-element errors are reported and return early with
        /// nothing changed; a bad option value throws to the caller after earlier settings were
        /// already applied.
        /// </summary>
        internal void InitializeFromConfig(string configPath, bool append)
        {
            XmlDocument doc = new XmlDocument();

            try
            {
                // Missing files and malformed XML both land here, and the method returns before
                // touching any setting.
                doc.Load(configPath);
            }
            catch (Exception ex)
            {
                this.ShowProgress(Util.GetExceptionMessage(String.Format("Error parsing project file at {0}.", configPath), ex), true);
                return;
            }

            if (doc.DocumentElement == null)
            {
                this.ShowProgress(String.Format("Error parsing project file at {0}.  There is no root element.  Is this error even possible?\r\n\r\nFor an example project file, see: http://vendor.example/sqlspec.htm", configPath), true);
                return;
            }


            // The root element's name must match the one the XPath queries below start from;
            // anything else is reported with the name that was found.
            if (doc.DocumentElement != null && doc.DocumentElement.Name != "SqlSpec")
            {
                this.ShowProgress(String.Format("Error parsing project file at {0}.  expected <SqlSpec> as root element, instead found root element named <{1}>\r\n\r\nFor an example project file, see: http://vendor.example/sqlspec.htm", configPath, doc.DocumentElement.Name), true);
                return;
            }

            // Starts from the current flags and passes each enum member except None and names
            // beginning with "Unused" to Util.SetDetailFromElement by reference, writing the
            // combined result back once.
            DocumentDetail detail = this.objectsControl.DocumentDetail;
            foreach (DocumentDetail dh in Enum.GetValues(typeof(DocumentDetail)))
            {
                if (dh != DocumentDetail.None && !dh.ToString().StartsWith("Unused"))
                {
                    Util.SetDetailFromElement(doc, dh, ref detail);
                }
            }
            objectsControl.DocumentDetail = detail;

            // Each list comes from the ConnectionString children of its element, joined with that
            // kind's delimiter from the owning panel.
            SqlServerConnectionStrings = GetConnectionStrings(doc, append, SqlServerConnectionStrings, "SqlServer", this.SqlServerDelimiter);
            AsConnectionStrings = GetConnectionStrings(doc, append, AsConnectionStrings, "AnalysisServer", this.AnalysisServerDelimiter);
            MySqlConnectionStrings = GetConnectionStrings(doc, append, MySqlConnectionStrings, "MySql", this.MySQLDelimiter);
            OracleConnectionStrings = GetConnectionStrings(doc, append, OracleConnectionStrings, "Oracle", this.OracleDelimiter);
            AccessConnectionStrings = GetConnectionStrings(doc, append, AccessConnectionStrings, "Access", this.AccessDelimiter);
            ReportServerUrls = GetConnectionStrings(doc, append, ReportServerUrls, "ReportServer", this.ReportServerDelimiter);
            PostgresqlConnectionStrings = GetConnectionStrings(doc, append, PostgresqlConnectionStrings, "Postgresql", this.PostgreSQLDelimiter);
            InformixConnectionStrings = GetConnectionStrings(doc, append, InformixConnectionStrings, "Informix", this.InformixDelimiter);
            SybaseConnectionStrings = GetConnectionStrings(doc, append, SybaseConnectionStrings, "SybaseAse", this.SybaseDelimiter);
            DB2ConnectionStrings = GetConnectionStrings(doc, append, DB2ConnectionStrings, "DB2", this.DB2Delimiter);
            PolyhedraConnectionStrings = GetConnectionStrings(doc, append, PolyhedraConnectionStrings, "Polyhedra", this.PolyhedraDelimiter);
            SqlAnywhereConnectionStrings = GetConnectionStrings(doc, append, SqlAnywhereConnectionStrings, "SqlAnywhere", this.SqlAnywhereDelimiter);
            VistaDBConnectionStrings = GetConnectionStrings(doc, append, VistaDBConnectionStrings, "VistaDB", this.VistaDBDelimiter);
            RaimaConnectionStrings = GetConnectionStrings(doc, append, RaimaConnectionStrings, "RaimaRDM", this.RaimaDelimiter);
            TeradataConnectionStrings = GetConnectionStrings(doc, append, TeradataConnectionStrings, "Teradata", this.TeradataDelimiter);
            SsisConnectionStrings = GetConnectionStrings(doc, append, SsisConnectionStrings, "Ssis", this.SsisDelimiter);
            SsisSqlConnectionStrings = GetConnectionStrings(doc, append, SsisSqlConnectionStrings, "SsisSql", this.SsisSqlDelimiter);
            // Package files are read from the DTSX element into SsisFiles.
            SsisFiles = GetConnectionStrings(doc, append, SsisFiles, "DTSX", this.SsisFileDelimiter);

            // Stored so SaveSettings can persist it and CheckGraphViz can look for model elements
            // in it.
            optionalSettings2.ConfigFile = configPath;
            // Each option is the text of a direct child of the root, or the default given here;
            // Convert throws on text it cannot parse, e.g. "yes" for a boolean or "ten" for an
            // integer.
            optionalSettings1.Charset = Convert.ToString(GetConfigValue(doc, "Charset", "utf-8"));
            optionalSettings1.SampleSortOrder = Convert.ToString(GetConfigValue(doc, "SampleSortOrder", "none"));
            optionalSettings1.ChmName = Convert.ToString(GetConfigValue(doc, "ChmName", ""));
            optionalSettings1.Colorize = Convert.ToBoolean(GetConfigValue(doc, "Colorize", "False"));
            optionalSettings1.CommentsFirst = Convert.ToBoolean(GetConfigValue(doc, "CommentsFirst", "False"));
            optionalSettings2.DateTimeFormat = Convert.ToInt32(GetConfigValue(doc, "DateTimeFormat", "100"));
            optionalSettings2.DescriptionPropertyName = Convert.ToString(GetConfigValue(doc, "DescriptionPropertyName", "MS_Description"));
            optionalSettings1.DrawPieCharts = Convert.ToBoolean(GetConfigValue(doc, "DrawPieCharts", "False"));
            optionalSettings1.DrawVml = Convert.ToBoolean(GetConfigValue(doc, "DrawVml", "False"));
            optionalSettings1.DrawSvg = Convert.ToBoolean(GetConfigValue(doc, "DrawSvg", "False"));
            optionalSettings1.UseGraphViz = Convert.ToBoolean(GetConfigValue(doc, "UseGraphViz", "False"));
            optionalSettings1.GraphAllObjects = Convert.ToBoolean(GetConfigValue(doc, "GraphAllObjects", "False"));
            // Already a string, so no Convert call is needed.
            optionalSettings1.GraphVizBinPath = this.GetConfigValue(doc, "GraphVizBinPath", String.Empty);
            optionalSettings1.GenerateXmlOnly = Convert.ToBoolean(GetConfigValue(doc, "GenerateXmlOnly", "False"));
            optionalSettings1.HideServerNames = Convert.ToBoolean(GetConfigValue(doc, "HideServerNames", "False"));
            optionalSettings1.IconsPerRow = Convert.ToInt32(GetConfigValue(doc, "IconsPerRow", "4"));
            optionalSettings1.IconFontSize = Convert.ToInt32(GetConfigValue(doc, "IconFontSize", "10"));
            optionalSettings1.LabelLength = Convert.ToInt32(GetConfigValue(doc, "LabelLength", "24"));
            optionalSettings1.MaxCharsForSampleRowCell = Convert.ToInt32(GetConfigValue(doc, "MaxCharsForSampleRowCell", "20"));
            // The default is a folder named output under the working directory at load time, e.g.
            // C:\work gives C:\work\output.
            optionalSettings2.OutputPath = Convert.ToString(GetConfigValue(doc, "OutputPath", Path.Combine(Directory.GetCurrentDirectory(), "output")));
            optionalSettings1.ParseXmlComments = Convert.ToBoolean(GetConfigValue(doc, "ParseXmlComments", "False"));
            optionalSettings1.PreserveTags = Convert.ToBoolean(GetConfigValue(doc, "PreserveTags", "False"));
            optionalSettings1.PreserveFormattingOnExtendedProps = Convert.ToBoolean(GetConfigValue(doc, "PreserveFormattingOnExtendedProps", "False"));
            optionalSettings2.PropertyFilter = Convert.ToString(GetConfigValue(doc, "PropertyFilter", ""));
            optionalSettings1.SampleRowsTable = Convert.ToInt32(GetConfigValue(doc, "SampleRowsTable", "0"));
            optionalSettings1.SampleRowsView = Convert.ToInt32(GetConfigValue(doc, "SampleRowsView", "0"));
            optionalSettings1.ShortNames = Convert.ToBoolean(GetConfigValue(doc, "ShortNames", "False"));
            optionalSettings1.TabularDependencies = Convert.ToBoolean(GetConfigValue(doc, "TabularDependencies", "False"));
            optionalSettings1.Timeout = Convert.ToInt32(GetConfigValue(doc, "Timeout", "60"));
            optionalSettings1.WhatsNew = Convert.ToInt32(GetConfigValue(doc, "WhatsNew", "0"));
            optionalSettings1.Threads = Convert.ToInt32(GetConfigValue(doc, "Threads", "1"));
            optionalSettings1.SpacesPerTab = Convert.ToInt32(GetConfigValue(doc, "SpacesPerTab", "0"));
        }

        /// <summary>
        /// Only a direct child of the root matches, and the first one wins; an element that exists
        /// but is empty returns "", which Convert.ToInt32 and Convert.ToBoolean both reject.
        /// </summary>
        private string GetConfigValue(XmlDocument config, string elementName, string defaultValue)
        {
            XmlNode node = config.SelectSingleNode("/SqlSpec/" + elementName);
            if (node == null)
                return defaultValue;
            else
                return node.InnerText;
        }

        /// <summary>
        /// Joins the inner text of every matching ConnectionString node with the separator. Example
        /// with ';': nodes "a" and "b" give "a;b". An empty first node adds no separator, so ""
        /// then "b" gives "b". No nodes gives an empty string.
        /// </summary>
        private string AddConnectionStringFromConfig(XmlDocument config, string elementName, char separator)
        {
            string connectionStrings = string.Empty;
            XmlNodeList nodesFound = config.SelectNodes("/SqlSpec/" + elementName + "/ConnectionString");
            for (int i = 0; i < nodesFound.Count; i++)
            {
                if (!string.IsNullOrEmpty(connectionStrings))
                    connectionStrings += separator;

                connectionStrings += nodesFound[i].InnerText;
            }
            return connectionStrings;
        }

        /// <summary>
        /// Button handler that only delegates to ViewChm.
        /// </summary>
        private void viewChm_Click(object sender, EventArgs e)
        {
            this.ViewChm();
        }

        /// <summary>
        /// Persists the run's settings through Util.SetRegistryConfig as text: detail flags as a
        /// decimal ulong, booleans as "1" or "0". go_ClickImpl calls it before any connection
        /// string is added to the generator.
        /// </summary>
        private void SaveSettings()
        {

            Util.SetRegistryConfig("DocumentDetail", ((ulong)this.objectsControl.DocumentDetail).ToString());
            Util.SetRegistryConfig("Charset", this.optionalSettings1.Charset);
            Util.SetRegistryConfig("SampleSortOrder", this.optionalSettings1.SampleSortOrder);
            Util.SetRegistryConfig("ChmName", this.optionalSettings1.ChmName);
            // A temporary project file is not remembered, because GenerateSpec deletes it after
            // the run.
            Util.SetRegistryConfig("ConfigFile", String.IsNullOrEmpty(pathTempConfigToDelete) ? this.optionalSettings2.ConfigFile : "");
            Util.SetRegistryConfig("IconFontSize", this.optionalSettings1.IconFontSize.ToString());
            Util.SetRegistryConfig("IconsPerRow", this.optionalSettings1.IconsPerRow.ToString());
            // The registry name differs from the project-file element MaxCharsForSampleRowCell
            // read by InitializeFromConfig.
            Util.SetRegistryConfig("MaxCharsInSampleCell", this.optionalSettings1.MaxCharsForSampleRowCell.ToString());
            Util.SetRegistryConfig("OutputPath", this.optionalSettings2.OutputPath);
            Util.SetRegistryConfig("SampleRowsTable", this.optionalSettings1.SampleRowsTable.ToString());
            Util.SetRegistryConfig("SampleRowsView", this.optionalSettings1.SampleRowsView.ToString());
            Util.SetRegistryConfig("Threads", this.optionalSettings1.Threads.ToString());
            Util.SetRegistryConfig("SpacesPerTab", this.optionalSettings1.SpacesPerTab.ToString());
            Util.SetRegistryConfig("LabelLength", this.optionalSettings1.LabelLength.ToString());
            Util.SetRegistryConfig("WhatsNew", this.optionalSettings1.WhatsNew.ToString());
            Util.SetRegistryConfig("Timeout", this.optionalSettings1.Timeout.ToString());
            Util.SetRegistryConfig("DescriptionPropertyName", this.optionalSettings2.DescriptionPropertyName.ToString());
            Util.SetRegistryConfig("PropertyFilter", this.optionalSettings2.PropertyFilter.ToString());
            Util.SetRegistryConfig("GraphVizBinPath", optionalSettings1.GraphVizBinPath);
            Util.SetRegistryConfig("PreserveFormattingOnExtendedProps", this.optionalSettings1.PreserveFormattingOnExtendedProps ? "1" : "0");
            Util.SetRegistryConfig("PreserveTags", this.optionalSettings1.PreserveTags ? "1" : "0");
            Util.SetRegistryConfig("GenerateXmlOnly", this.optionalSettings1.GenerateXmlOnly ? "1" : "0");
            Util.SetRegistryConfig("HideServerNames", this.optionalSettings1.HideServerNames ? "1" : "0");
            Util.SetRegistryConfig("DrawPieCharts", this.optionalSettings1.DrawPieCharts ? "1" : "0");
            Util.SetRegistryConfig("ShortNames", this.optionalSettings1.ShortNames ? "1" : "0");
            Util.SetRegistryConfig("DrawVml", this.optionalSettings1.DrawVml ? "1" : "0");
            Util.SetRegistryConfig("DrawSvg", this.optionalSettings1.DrawSvg ? "1" : "0");
            Util.SetRegistryConfig("UseGraphViz", this.optionalSettings1.UseGraphViz ? "1" : "0");
            Util.SetRegistryConfig("GraphAllObjects", this.optionalSettings1.GraphAllObjects ? "1" : "0");
            Util.SetRegistryConfig("TabularDependencies", this.optionalSettings1.TabularDependencies ? "1" : "0");
            Util.SetRegistryConfig("Colorize", this.optionalSettings1.Colorize ? "1" : "0");
            Util.SetRegistryConfig("CommentsFirst", this.optionalSettings1.CommentsFirst ? "1" : "0");
            Util.SetRegistryConfig("ParseXmlComments", this.optionalSettings1.ParseXmlComments ? "1" : "0");
            Util.SetRegistryConfig("ViewChmOnCompletion", this.optionalSettings1.ViewChmOnCompletion ? "1" : "0");
        }

        /// <summary>
        /// Reads back the flags SaveSettings wrote. Empty text, non-numeric text and values that
        /// overflow a ulong all give None, which Initialize treats as nothing stored.
        /// </summary>
        private DocumentDetail FetchDetail()
        {
            string str = Util.GetRegistryConfig("DocumentDetail", "0");
            if (String.IsNullOrEmpty(str))
                return DocumentDetail.None;
            try
            {
                // The number is cast directly to the enum, so unknown bits are kept.
                return (DocumentDetail)Convert.ToUInt64(str);
            }
            catch
            {
                return DocumentDetail.None;
            }
        }

        /// <summary>
        /// Wraps the real work so any exception is shown in the progress panel. The pending temp
        /// path is cleared so GenerateSpec will not delete that file and SaveSettings will store it
        /// as a normal project path.
        /// </summary>
        private void go_Click(object sender, EventArgs e)
        {
            try
            {
                go_ClickImpl(sender, e);
            }
            catch (Exception ex)
            {
                this.ShowProgress(Util.GetExceptionMessage(ex), true);
                pathTempConfigToDelete = null;
            }
        }

        /// <summary>
        /// Returns true without looking for the graph tool when GraphAllObjects is off and there is
        /// no project file or it has no models/model nodes. Otherwise it asks
        /// Util.GetGraphVizBinPathGui for a path, stores a non-empty result and returns true, and
        /// returns false on empty, which makes go_ClickImpl stop with no message.
        /// </summary>
        private bool CheckGraphViz()
        {
            if (!optionalSettings1.GraphAllObjects)
            {
                // check if any model objects are in our project file
                // oh boy, more XML fun!
                if (string.IsNullOrEmpty(optionalSettings2.ConfigFile))
                    return true;

                XmlDocument doc = new XmlDocument();
                // Load failures throw out of here to go_Click, which reports them.
                doc.Load(optionalSettings2.ConfigFile);
                if (doc.SelectNodes("/SqlSpec/models/model").Count == 0)
                    return true;
            }

            // they said they wanted some models, check for graphviz            
            string path = Util.GetGraphVizBinPathGui(optionalSettings1.GraphVizBinPath);
            bool res = !string.IsNullOrEmpty(path);
            if (res)
            {
                // The found path is written back to the options panel so SaveSettings persists it
                // and the generator receives it below.
                optionalSettings1.GraphVizBinPath = path; // graphviz is installed, all things are okay
                return true;
            }

            return false;
        }

        /// <summary>
        /// Switches to Progress, checks the help compiler and the graph tool, builds a generator
        /// from the options panels, adds each non-empty connection string, saves settings, then
        /// queues the run on the thread pool. Returning early at a check leaves Go enabled and the
        /// previous generator untouched.
        /// </summary>
        private void go_ClickImpl(object sender, EventArgs e)
        {
            // Shown first so messages from the checks and from the run appear in view.
            progress_LinkClicked(null, null);
            
            // Disabled until the finished message checks that the new output files exist.
            this.viewChm.Enabled = this.viewHtm.Enabled = false;
            string hhcPath = Util.GetHhcPath();
            // Only when HTML output is wanted and no compiler path was found: Yes opens the
            // download page and cancels this run, No goes on with an empty compiler path.
            if (!optionalSettings1.GenerateXmlOnly && hhcPath.Length == 0 && System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show(strings.error_DownloadHtmlHelpWorkshop, strings.UI_DatabaseSpecGenerator, MessageBoxButtons.YesNo))
            {
                try
                {
                    Util.LaunchPage("http://go.microsoft.com/fwlink/?LinkId=14188");
                }
                catch (Exception ex)
                {
                    this.OnProgress(null, new ProgressEventArgs(Util.GetExceptionMessage(ex), true));
                }
                return;
            }

            if (!CheckGraphViz())
                return;

            // Clears old output and forgets the previous chm path before the new generator starts
            // reporting.
            this.progressControl.ClearProgress();
            this.pathToChm = string.Empty;
            this.sqlspec = new DatabaseSpecGenerator();
            // The generator raises Progress on the worker thread, and OnProgress moves each
            // message onto the UI thread.
            this.sqlspec.Progress += new ProgressEventHandler(this.OnProgress);

            this.sqlspec.DefaultTopic = this.optionalSettings2.DefaultTopic;
            this.sqlspec.DescriptionPropertyName = this.optionalSettings2.DescriptionPropertyName;
            this.sqlspec.Timeout = this.optionalSettings1.Timeout;
            this.sqlspec.ConfigPath = this.optionalSettings2.ConfigFile;
            this.sqlspec.OutputDirectory = this.optionalSettings2.OutputPath;
            this.sqlspec.ChmName = this.optionalSettings1.ChmName;
            this.sqlspec.IconFontSize = this.optionalSettings1.IconFontSize;
            this.sqlspec.ItemsPerRow = this.optionalSettings1.IconsPerRow;
            this.sqlspec.MaxLabelLength = this.optionalSettings1.LabelLength;
            this.sqlspec.GenerateXmlOnly = this.optionalSettings1.GenerateXmlOnly;
            this.sqlspec.ParseXmlComments = this.optionalSettings1.ParseXmlComments;
            this.sqlspec.DrawPieCharts = optionalSettings1.DrawPieCharts;
            this.sqlspec.WhatsNewHours = optionalSettings1.WhatsNew;
            this.sqlspec.HideServerNames = optionalSettings1.HideServerNames;
            this.sqlspec.HtmlHelpCompilerPath = hhcPath;
            this.sqlspec.UseGraphViz = optionalSettings1.UseGraphViz;
            this.sqlspec.GraphAllObjects = optionalSettings1.GraphAllObjects;
            this.sqlspec.GraphVizBinPath = optionalSettings1.GraphVizBinPath;
            this.sqlspec.DrawVml = optionalSettings1.DrawVml;
            this.sqlspec.DrawSvg = optionalSettings1.DrawSvg;
            this.sqlspec.DrawTabular = optionalSettings1.TabularDependencies;
            this.sqlspec.DatetimeFormat = optionalSettings2.DateTimeFormat;
            this.sqlspec.MaxCharsForSampleRowCell = optionalSettings1.MaxCharsForSampleRowCell;
            this.sqlspec.SampleRowsTable = optionalSettings1.SampleRowsTable;
            this.sqlspec.SampleRowsView = optionalSettings1.SampleRowsView;
            this.sqlspec.SampleSortOrder = optionalSettings1.SampleSortOrder;
            this.sqlspec.Charset = optionalSettings1.Charset;
            this.sqlspec.Colorize = optionalSettings1.Colorize;
            this.sqlspec.CommentsFirst = optionalSettings1.CommentsFirst;
            this.sqlspec.PreserveTags = optionalSettings1.PreserveTags;
            this.sqlspec.PreserveFormattingOnExtendedProps = optionalSettings1.PreserveFormattingOnExtendedProps;
            this.sqlspec.ShortNames = optionalSettings1.ShortNames;
            this.sqlspec.MaxThreads = optionalSettings1.Threads;
            this.sqlspec.SpacesPerTab = optionalSettings1.SpacesPerTab;
            // One array is reused for every split below.
            string[] array;
            // Schemas are split on the Oracle delimiter, and empty pieces are passed on too,
            // unlike the connection lists below.
            if (!String.IsNullOrEmpty(OracleSchemas))
            {
                array = OracleSchemas.Split(OracleDelimiter);
                for (int i = 0; i < array.Length; i++)
                    sqlspec.AddOracleSchema(array[i]);
            }
            DocumentDetail detail = this.objectsControl.DocumentDetail;
            this.sqlspec.DocumentDetail = detail;
            // Settings are written before the connection lists are processed, so they persist even
            // if a later step throws.
            this.SaveSettings();
            // The generator's own lists are replaced only when the panels have entries.
            if (objectsControl.Excluded.Count > 0)
            {
                this.sqlspec.Excluded.Clear();
                this.sqlspec.Excluded.AddRange(objectsControl.Excluded);
            }
            if (optionalSettings2.ExtendedPropertyFilter.Count > 0)
            {
                this.sqlspec.PropertyFilter.Clear();
                this.sqlspec.PropertyFilter.AddRange(optionalSettings2.ExtendedPropertyFilter);
            }
            // Split on an empty string yields one empty piece, which the Length check skips, so an
            // empty list adds nothing. Example with ';': "a;;b" adds "a" and "b".
            array = this.PolyhedraConnectionStrings.Split(this.connectionStringsControl2.PolyhedraDelimiter);
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Length > 0)
                    {
                        this.sqlspec.AddPolyhedraConnectionString(array[i]);
                    }
                }
            }

            array = this.ReportServerUrls.Split(this.connectionStringsControl1.ReportServerDelimiter);
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Length > 0)
                    {
                        this.sqlspec.AddSsrsConnectionString(array[i]);
                    }
                }
            }

            array = this.VistaDBConnectionStrings.Split(this.connectionStringsControl2.VistaDBDelimiter);
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Length > 0)
                    {
                        this.sqlspec.AddVistaDbConnectionString(array[i]);
                    }
                }
            }

            array = this.SybaseConnectionStrings.Split(this.connectionStringsControl2.SybaseDelimiter);
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Length > 0)
                    {
                        this.sqlspec.AddSybaseConnectionString(array[i]);
                    }
                }
            }

            array = this.SqlAnywhereConnectionStrings.Split(this.connectionStringsControl2.SqlAnywhereDelimiter);
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Length > 0)
                    {
                        this.sqlspec.AddSqlAnywhereConnectionString(array[i]);
                    }
                }
            }

            array = this.InformixConnectionStrings.Split(this.connectionStringsControl2.InformixDelimiter);
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Length > 0)
                    {
                        this.sqlspec.AddInformixConnectionString(array[i]);
                    }
                }
            }

            array = this.DB2ConnectionStrings.Split(this.connectionStringsControl2.DB2Delimiter);
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Length > 0)
                    {
                        this.sqlspec.AddDB2OledbConnectionString(array[i]);
                    }
                }
            }

            array = this.PostgresqlConnectionStrings.Split(this.connectionStringsControl1.PostgreSQLDelimiter);
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Length > 0)
                    {
                        this.sqlspec.AddPostgreConnectionString(array[i]);
                    }
                }
            }

            array = this.MySqlConnectionStrings.Split(this.connectionStringsControl1.MySQLDelimiter);
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Length > 0)
                    {
                        this.sqlspec.AddMySqlConnectionString(array[i]);
                    }
                }
            }

            array = this.OracleConnectionStrings.Split(this.connectionStringsControl1.OracleDelimiter);
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Length > 0)
                    {
                        this.sqlspec.AddOracleConnectionString(array[i]);
                    }
                }
            }

            array = this.AccessConnectionStrings.Split(this.connectionStringsControl1.AccessDelimiter);
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Length > 0)
                    {
                        this.sqlspec.AddAccessConnectionString(array[i]);
                    }
                }
            }

            array = this.AsConnectionStrings.Split(this.connectionStringsControl1.AnalysisServerDelimiter);
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Length > 0)
                    {
                        this.sqlspec.AddAnalysisServicesConnectionString(array[i]);
                    }
                }
            }

            array = this.SqlServerConnectionStrings.Split(this.connectionStringsControl1.SqlServerDelimiter);
            // From here the loop also needs a non-empty first piece, so with ';' the list ";a"
            // adds nothing, while "a;;b" still adds "a" and "b".
            if (array != null && array[0].Length > 0)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Length > 0)
                    {
                        this.sqlspec.AddConnectionString(array[i]);
                    }
                }
            }

            array = this.RaimaConnectionStrings.Split(this.connectionStringsControl2.RaimaDelimiter);
            if (array != null && array[0].Length > 0)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Length > 0)
                    {
                        this.sqlspec.AddRaimaOdbcConnectionString(array[i]);
                    }
                }
            }

            array = this.TeradataConnectionStrings.Split(this.connectionStringsControl3.TeradataDelimiter);
            if (array != null && array[0].Length > 0)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Length > 0)
                    {
                        this.sqlspec.AddTeradataConnectionString(array[i]);
                    }
                }
            }

            array = this.SsisConnectionStrings.Split(this.connectionStringsControl3.SsisDelimiter);
            if (array != null && array[0].Length > 0)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Length > 0)
                    {
                        this.sqlspec.AddSsisConnectionString(array[i]);
                    }
                }
            }

            array = this.SsisSqlConnectionStrings.Split(this.connectionStringsControl3.SsisSqlDelimiter);
            if (array != null && array[0].Length > 0)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Length > 0)
                    {
                        this.sqlspec.AddSsisSqlConnectionString(array[i]);
                    }
                }
            }

            // Package file paths come from SsisFiles and are split on SsisFileDelimiter.
            array = this.SsisFiles.Split(this.connectionStringsControl3.SsisFileDelimiter);
            if (array != null && array[0].Length > 0)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Length > 0)
                    {
                        this.sqlspec.AddSsisFile(array[i]);
                    }
                }
            }

            // Unlike the other kinds, the SQLite list is only read here and is never loaded from a
            // project file.
            array = this.SQLiteConnectionStrings.Split(this.connectionStringsControl3.SQLiteDelimiter);
            if (array != null && array[0].Length > 0)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Length > 0)
                    {
                        this.sqlspec.AddSqliteConnectionString(array[i]);
                    }
                }
            }

            // Stays disabled until ShowProgress handles the finished message that GenerateSpec
            // always posts.
            go.Enabled = false;
            // The run happens on a pool thread with the generator passed as state, so the UI stays
            // responsive while it works.
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(GenerateSpec), sqlspec);
        }

        /// <summary>
        /// Runs on the pool thread. It generates, records the output paths, deletes a pending temp
        /// project file, and always posts a finished message.
        /// </summary>
        private void GenerateSpec(object state)
        {
            try
            {
                DatabaseSpecGenerator generator = (DatabaseSpecGenerator)state;
                generator.GenerateSpec();

                // set url references to new output
                if (!generator.GenerateXmlOnly)
                {
                    // Paths are set before the finally posts the finished message, so ShowProgress
                    // sees them when it checks for the files.
                    if (generator.ChmFilePath.Length > 0)
                        this.pathToChm = generator.ChmFilePath;

                    if (generator.HtmlFilePath.Length > 0)
                        this.pathToHtml = generator.HtmlFilePath;
                }

                // After a run that used a temporary project file, the file is deleted and the
                // stored path cleared, so the next Go does not reuse it.
                if (!String.IsNullOrEmpty(pathTempConfigToDelete) && File.Exists(pathTempConfigToDelete))
                {
                    Util.DeleteFile(pathTempConfigToDelete);
                    optionalSettings2.ConfigFile = string.Empty;
                }
            }
            catch (Exception ex)
            {
                // Generation errors are reported bold; the finished message still follows from the
                // finally.
                OnProgress(null, new ProgressEventArgs(Util.GetExceptionMessage(ex), true));
            }
            finally
            {
                // The text is null with the finished flag set, so the UI re-enables Go whether the
                // run succeeded or failed.
                OnProgress(null, new ProgressEventArgs(null, false, true));
            }

        }

        /// <summary>
        /// Button handler that only delegates to ViewHtml.
        /// </summary>
        private void viewHtm_Click(object sender, EventArgs e)
        {
            ViewHtml();
        }

        /// <summary>
        /// Same flow as ViewChm, using the HTML path from the last run.
        /// </summary>
        private void ViewHtml()
        {
            if (!string.IsNullOrEmpty(pathToHtml))
            {
                try
                {
                    Util.LaunchPage(pathToHtml);
                }
                catch (Exception ex)
                {
                    OnProgress(null, new ProgressEventArgs(Util.GetExceptionMessage(ex), true));
                }
            }
            else
            {
                MessageBox.Show("Can't find a html file to open.");
            }
        }

        /// <summary>
        /// Opens the comment editor non-modally with the first connection string of seven source
        /// kinds. A list that is empty or only whitespace passes "". Example with '|': "a|b" passes
        /// "a". Any exception, including a null list, is shown in the progress panel.
        /// </summary>
        private void addCommentsLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ExtendedPropertyEditor editor = null;
            try
            {
                editor = new ExtendedPropertyEditor();
                // The editor's progress uses the same marshalling path as a generation run.
                editor.Progress += new ProgressEventHandler(OnProgress);
                editor.AddConnectionString("SQL Server", !string.IsNullOrEmpty(this.SqlServerConnectionStrings.Trim()) ? this.SqlServerConnectionStrings.Split(this.SqlServerDelimiter)[0] : "");
                editor.AddConnectionString("Oracle", !string.IsNullOrEmpty(this.OracleConnectionStrings.Trim()) ? this.OracleConnectionStrings.Split(this.OracleDelimiter)[0] : "");
                editor.AddConnectionString("PostgreSQL", !string.IsNullOrEmpty(this.PostgresqlConnectionStrings.Trim()) ? this.PostgresqlConnectionStrings.Split(this.PostgreSQLDelimiter)[0] : "");
                editor.AddConnectionString("DB2", !string.IsNullOrEmpty(this.DB2ConnectionStrings.Trim()) ? this.DB2ConnectionStrings.Split(this.DB2Delimiter)[0] : "");
                editor.AddConnectionString("Informix", !string.IsNullOrEmpty(this.InformixConnectionStrings.Trim()) ? this.InformixConnectionStrings.Split(this.InformixDelimiter)[0] : "");
                editor.AddConnectionString("Sybase ASE", !string.IsNullOrEmpty(this.SybaseConnectionStrings.Trim()) ? this.SybaseConnectionStrings.Split(this.SybaseDelimiter)[0] : "");
                editor.AddConnectionString("Sybase SQL Anywhere", !string.IsNullOrEmpty(this.SqlAnywhereConnectionStrings.Trim()) ? this.SqlAnywhereConnectionStrings.Split(this.SqlAnywhereDelimiter)[0] : "");
                editor.Show();
            }
            catch (Exception ex)
            {
                this.OnProgress(null, new ProgressEventArgs(Util.GetExceptionMessage(ex), true));
            }
        }

        /// <summary>
        /// Fetches the latest version number over HTTP on the UI thread, so the window waits for
        /// the reply. Any network, read or parse failure is reported in the progress panel.
        /// </summary>
        private void checkForUpdate_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create("http://www.vendor.example/download/version_stable.txt");
                req.Method = "GET";
                System.Net.HttpWebResponse resp = (System.Net.HttpWebResponse)req.GetResponse();
                using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                {
                    string latest = sr.ReadToEnd();
                    string current = Util.GetVersion();
                    // Both strings are parsed as doubles with the current culture. Example:
                    // current "2.4" and latest "2.5" gives 2.4 >= 2.5 false, so the download
                    // prompt appears.
                    double l = Convert.ToDouble(latest);
                    double c = Convert.ToDouble(current);

                    if (c >= l)
                    {
                        System.Windows.Forms.MessageBox.Show("You are running the most up-to-date version of SqlSpec.", "Up to date!", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    }
                    else if (System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show(string.Format("You are running SqlSpec v{0}.  Do you want to download the latest version, v{1}?", current, latest), "Update needed", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1))
                    {
                        Util.LaunchPage("http://www.vendor.example/download.htm");
                    }
                }
            }
            catch (Exception ex)
            {
                ShowProgress(Util.GetExceptionMessage("unable to check for updates.", ex), true);
            }
        }

        /// <summary>
        /// components holds the tooltips made in Initialize; the designer controls are disposed
        /// through the base class.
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
        /// Designer layout for the fixed controls and link handlers; the seven child panels are
        /// added later in Initialize.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PanelWizard));
            this.panel = new System.Windows.Forms.Panel();
            this.databases = new System.Windows.Forms.LinkLabel();
            this.syrenorHeader = new System.Windows.Forms.Label();
            this.sqlspecHeader = new System.Windows.Forms.Label();
            this.options1 = new System.Windows.Forms.LinkLabel();
            this.progress = new System.Windows.Forms.LinkLabel();
            this.syrenor = new System.Windows.Forms.LinkLabel();
            this.help = new System.Windows.Forms.LinkLabel();
            this.go = new System.Windows.Forms.Button();
            this.license = new System.Windows.Forms.Button();
            this.evalLabel = new System.Windows.Forms.Label();
            this.viewChm = new System.Windows.Forms.Button();
            this.otherDatabases = new System.Windows.Forms.LinkLabel();
            this.mibeDexLogo = new System.Windows.Forms.PictureBox();
            this.viewHtm = new System.Windows.Forms.Button();
            this.objects = new System.Windows.Forms.LinkLabel();
            this.addCommentsLink = new System.Windows.Forms.LinkLabel();
            this.yetOtherDatabases = new System.Windows.Forms.LinkLabel();
            this.checkForUpdate = new System.Windows.Forms.LinkLabel();
            this.options2 = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.mibeDexLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel.BackColor = System.Drawing.Color.Gainsboro;
            this.panel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.panel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel.Location = new System.Drawing.Point(192, 67);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(707, 475);
            this.panel.TabIndex = 15;
            // 
            // databases
            // 
            this.databases.ActiveLinkColor = System.Drawing.Color.Green;
            this.databases.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.databases.LinkColor = System.Drawing.Color.Black;
            this.databases.Location = new System.Drawing.Point(26, 90);
            this.databases.Name = "databases";
            this.databases.Size = new System.Drawing.Size(168, 28);
            this.databases.TabIndex = 3;
            this.databases.TabStop = true;
            this.databases.Text = "Connections I";
            this.databases.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.databases.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.connectionStrings_LinkClicked);
            // 
            // syrenorHeader
            // 
            this.syrenorHeader.BackColor = System.Drawing.Color.WhiteSmoke;
            this.syrenorHeader.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.syrenorHeader.Font = new System.Drawing.Font("Trebuchet MS", 27.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.syrenorHeader.Location = new System.Drawing.Point(5, 5);
            this.syrenorHeader.Name = "syrenorHeader";
            this.syrenorHeader.Size = new System.Drawing.Size(188, 63);
            this.syrenorHeader.TabIndex = 0;
            this.syrenorHeader.Text = "Syrenor";
            this.syrenorHeader.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // sqlspecHeader
            // 
            this.sqlspecHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sqlspecHeader.BackColor = System.Drawing.Color.Gainsboro;
            this.sqlspecHeader.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.sqlspecHeader.Font = new System.Drawing.Font("Trebuchet MS", 27.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sqlspecHeader.ImageAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.sqlspecHeader.Location = new System.Drawing.Point(192, 5);
            this.sqlspecHeader.Name = "sqlspecHeader";
            this.sqlspecHeader.Size = new System.Drawing.Size(707, 63);
            this.sqlspecHeader.TabIndex = 1;
            this.sqlspecHeader.Text = "SqlSpec";
            this.sqlspecHeader.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // options1
            // 
            this.options1.ActiveLinkColor = System.Drawing.Color.Green;
            this.options1.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.options1.LinkColor = System.Drawing.Color.Black;
            this.options1.Location = new System.Drawing.Point(26, 207);
            this.options1.Name = "options1";
            this.options1.Size = new System.Drawing.Size(168, 28);
            this.options1.TabIndex = 6;
            this.options1.TabStop = true;
            this.options1.Text = "Options I";
            this.options1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.options1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.options_LinkClicked);
            // 
            // progress
            // 
            this.progress.ActiveLinkColor = System.Drawing.Color.Green;
            this.progress.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.progress.LinkColor = System.Drawing.Color.Black;
            this.progress.Location = new System.Drawing.Point(26, 265);
            this.progress.Name = "progress";
            this.progress.Size = new System.Drawing.Size(168, 28);
            this.progress.TabIndex = 7;
            this.progress.TabStop = true;
            this.progress.Text = "Progress";
            this.progress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.progress.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.progress_LinkClicked);
            // 
            // syrenor
            // 
            this.syrenor.ActiveLinkColor = System.Drawing.Color.Green;
            this.syrenor.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.syrenor.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.syrenor.LinkColor = System.Drawing.Color.Black;
            this.syrenor.Location = new System.Drawing.Point(25, 476);
            this.syrenor.Name = "syrenor";
            this.syrenor.Size = new System.Drawing.Size(167, 20);
            this.syrenor.TabIndex = 10;
            this.syrenor.TabStop = true;
            this.syrenor.Text = "Syrenor";
            this.syrenor.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.syrenor_LinkClicked);
            // 
            // help
            // 
            this.help.ActiveLinkColor = System.Drawing.Color.Green;
            this.help.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.help.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.help.LinkColor = System.Drawing.Color.Black;
            this.help.Location = new System.Drawing.Point(25, 444);
            this.help.Name = "help";
            this.help.Size = new System.Drawing.Size(167, 20);
            this.help.TabIndex = 9;
            this.help.TabStop = true;
            this.help.Text = "Help";
            this.help.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.help_LinkClicked);
            // 
            // go
            // 
            this.go.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.go.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.go.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.go.Location = new System.Drawing.Point(810, 550);
            this.go.Name = "go";
            this.go.Size = new System.Drawing.Size(88, 28);
            this.go.TabIndex = 14;
            this.go.Text = "Go";
            this.go.UseVisualStyleBackColor = true;
            this.go.Click += new System.EventHandler(this.go_Click);
            // 
            // license
            // 
            this.license.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.license.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.license.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.license.Location = new System.Drawing.Point(192, 550);
            this.license.Name = "license";
            this.license.Size = new System.Drawing.Size(112, 28);
            this.license.TabIndex = 11;
            this.license.Text = "&License key...";
            this.license.UseVisualStyleBackColor = true;
            this.license.Click += new System.EventHandler(this.license_Click);
            // 
            // evalLabel
            // 
            this.evalLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.evalLabel.BackColor = System.Drawing.Color.Gainsboro;
            this.evalLabel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.evalLabel.Font = new System.Drawing.Font("Trebuchet MS", 27.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.evalLabel.ForeColor = System.Drawing.Color.Red;
            this.evalLabel.Location = new System.Drawing.Point(508, 12);
            this.evalLabel.Name = "evalLabel";
            this.evalLabel.Size = new System.Drawing.Size(384, 52);
            this.evalLabel.TabIndex = 2;
            this.evalLabel.Text = "Evaluation Copy";
            // 
            // viewChm
            // 
            this.viewChm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.viewChm.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.viewChm.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.viewChm.Location = new System.Drawing.Point(716, 550);
            this.viewChm.Name = "viewChm";
            this.viewChm.Size = new System.Drawing.Size(88, 28);
            this.viewChm.TabIndex = 13;
            this.viewChm.Text = "&View chm";
            this.viewChm.UseVisualStyleBackColor = true;
            this.viewChm.Click += new System.EventHandler(this.viewChm_Click);
            // 
            // otherDatabases
            // 
            this.otherDatabases.ActiveLinkColor = System.Drawing.Color.Green;
            this.otherDatabases.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.otherDatabases.LinkColor = System.Drawing.Color.Black;
            this.otherDatabases.Location = new System.Drawing.Point(26, 120);
            this.otherDatabases.Name = "otherDatabases";
            this.otherDatabases.Size = new System.Drawing.Size(166, 28);
            this.otherDatabases.TabIndex = 4;
            this.otherDatabases.TabStop = true;
            this.otherDatabases.Text = "Connections II";
            this.otherDatabases.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.otherDatabases.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.otherDatabases_LinkClicked);
            // 
            // mibeDexLogo
            // 
            this.mibeDexLogo.Image = ((System.Drawing.Image)(resources.GetObject("mibeDexLogo.Image")));
            this.mibeDexLogo.InitialImage = ((System.Drawing.Image)(resources.GetObject("mibeDexLogo.InitialImage")));
            this.mibeDexLogo.Location = new System.Drawing.Point(32, 8);
            this.mibeDexLogo.Name = "mibeDexLogo";
            this.mibeDexLogo.Size = new System.Drawing.Size(124, 56);
            this.mibeDexLogo.TabIndex = 15;
            this.mibeDexLogo.TabStop = false;
            // 
            // viewHtm
            // 
            this.viewHtm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.viewHtm.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.viewHtm.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.viewHtm.Location = new System.Drawing.Point(622, 550);
            this.viewHtm.Name = "viewHtm";
            this.viewHtm.Size = new System.Drawing.Size(88, 28);
            this.viewHtm.TabIndex = 12;
            this.viewHtm.Text = "V&iew html";
            this.viewHtm.UseVisualStyleBackColor = true;
            this.viewHtm.Click += new System.EventHandler(this.viewHtm_Click);
            // 
            // objects
            // 
            this.objects.ActiveLinkColor = System.Drawing.Color.Green;
            this.objects.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.objects.LinkColor = System.Drawing.Color.Black;
            this.objects.Location = new System.Drawing.Point(26, 178);
            this.objects.Name = "objects";
            this.objects.Size = new System.Drawing.Size(166, 28);
            this.objects.TabIndex = 5;
            this.objects.TabStop = true;
            this.objects.Text = "Choose objects";
            this.objects.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.objects.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.objects_LinkClicked);
            // 
            // addCommentsLink
            // 
            this.addCommentsLink.ActiveLinkColor = System.Drawing.Color.Green;
            this.addCommentsLink.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.addCommentsLink.LinkColor = System.Drawing.Color.Black;
            this.addCommentsLink.Location = new System.Drawing.Point(25, 411);
            this.addCommentsLink.Name = "addCommentsLink";
            this.addCommentsLink.Size = new System.Drawing.Size(162, 28);
            this.addCommentsLink.TabIndex = 8;
            this.addCommentsLink.TabStop = true;
            this.addCommentsLink.Text = "Add comments";
            this.addCommentsLink.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.addCommentsLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.addCommentsLink_LinkClicked);
            // 
            // yetOtherDatabases
            // 
            this.yetOtherDatabases.ActiveLinkColor = System.Drawing.Color.Green;
            this.yetOtherDatabases.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.yetOtherDatabases.LinkColor = System.Drawing.Color.Black;
            this.yetOtherDatabases.Location = new System.Drawing.Point(26, 149);
            this.yetOtherDatabases.Name = "yetOtherDatabases";
            this.yetOtherDatabases.Size = new System.Drawing.Size(166, 28);
            this.yetOtherDatabases.TabIndex = 16;
            this.yetOtherDatabases.TabStop = true;
            this.yetOtherDatabases.Text = "Connections III";
            this.yetOtherDatabases.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.yetOtherDatabases.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.yetOtherDatabases_LinkClicked);
            // 
            // checkForUpdate
            // 
            this.checkForUpdate.ActiveLinkColor = System.Drawing.Color.Green;
            this.checkForUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkForUpdate.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkForUpdate.LinkColor = System.Drawing.Color.Black;
            this.checkForUpdate.Location = new System.Drawing.Point(25, 505);
            this.checkForUpdate.Name = "checkForUpdate";
            this.checkForUpdate.Size = new System.Drawing.Size(167, 20);
            this.checkForUpdate.TabIndex = 17;
            this.checkForUpdate.TabStop = true;
            this.checkForUpdate.Text = "Check for updates";
            this.checkForUpdate.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.checkForUpdate_LinkClicked);
            // 
            // options2
            // 
            this.options2.ActiveLinkColor = System.Drawing.Color.Green;
            this.options2.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.options2.LinkColor = System.Drawing.Color.Black;
            this.options2.Location = new System.Drawing.Point(26, 236);
            this.options2.Name = "options2";
            this.options2.Size = new System.Drawing.Size(166, 28);
            this.options2.TabIndex = 18;
            this.options2.TabStop = true;
            this.options2.Text = "Options II";
            this.options2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.options2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.options2_LinkClicked);
            // 
            // PanelWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(904, 584);
            this.Controls.Add(this.options2);
            this.Controls.Add(this.checkForUpdate);
            this.Controls.Add(this.yetOtherDatabases);
            this.Controls.Add(this.addCommentsLink);
            this.Controls.Add(this.objects);
            this.Controls.Add(this.viewHtm);
            this.Controls.Add(this.mibeDexLogo);
            this.Controls.Add(this.otherDatabases);
            this.Controls.Add(this.viewChm);
            this.Controls.Add(this.evalLabel);
            this.Controls.Add(this.license);
            this.Controls.Add(this.panel);
            this.Controls.Add(this.go);
            this.Controls.Add(this.syrenor);
            this.Controls.Add(this.help);
            this.Controls.Add(this.progress);
            this.Controls.Add(this.options1);
            this.Controls.Add(this.sqlspecHeader);
            this.Controls.Add(this.syrenorHeader);
            this.Controls.Add(this.databases);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(920, 620);
            this.Name = "PanelWizard";
            this.Text = "SqlSpec";
            ((System.ComponentModel.ISupportInitialize)(this.mibeDexLogo)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        #region IShowProgress Members

        /// <summary>
        /// Non-final message, so Go and the view buttons keep their state.
        /// </summary>
        public void ShowProgress(string message, bool bold)
        {
            ShowProgress(message, bold, false);
        }

        /// <summary>
        /// Must run on the UI thread; worker code reaches it through OnProgress. Every call brings
        /// the Progress tab forward. A finished call re-enables Go, enables each view button only
        /// if its file exists, and opens the chm, or failing that the HTML, when
        /// ViewChmOnCompletion is set.
        /// </summary>
        public void ShowProgress(string progressText, bool bold, bool finished)
        {
            progress_LinkClicked(null, null); // forces progress control to front

            ((IShowProgress)this.progressControl).ShowProgress(progressText, bold);
            if (finished)
            {
                go.Enabled = true;
                // File.Exists returns false for a null or empty path, so a run that produced no
                // chm leaves the button disabled.
                viewChm.Enabled = File.Exists(pathToChm);
                viewHtm.Enabled = File.Exists(pathToHtml);
                if (optionalSettings1.ViewChmOnCompletion && File.Exists(pathToChm))
                {
                    try
                    {
                        Util.LaunchPage(pathToChm);
                    }
                    catch (Exception ex)
                    {
                        // A launch failure is reported as an ordinary message, not finished, so
                        // this block is not entered again.
                        ShowProgress(Util.GetExceptionMessage(ex), true);
                    }
                }
                else if (optionalSettings1.ViewChmOnCompletion && File.Exists(pathToHtml))
                {
                    try
                    {
                        Util.LaunchPage(pathToHtml);
                    }
                    catch (Exception ex)
                    {
                        ShowProgress(Util.GetExceptionMessage(ex), true);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Handler for generator and editor progress events. BeginInvoke queues the message on the
        /// UI thread and returns at once; any exception, such as the form having no window handle
        /// yet or anymore, silently drops the message.
        /// </summary>
        internal void OnProgress(object sender, ProgressEventArgs e)
        {
            try
            {
                this.BeginInvoke(
                   (ShowProgressDelegate)ShowProgress,
                   new object[] { e.ProgressText, e.Bold, e.Finished });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lets other code mark the current project file as temporary so a run deletes it and
        /// SaveSettings does not remember it.
        /// </summary>
        public string PathTempConfigToDelete
        {
            get { return pathTempConfigToDelete; }
            set { this.pathTempConfigToDelete = value; }
        }

        public char ReportServerDelimiter
        {
            get { return connectionStringsControl1.ReportServerDelimiter; }
            set { this.connectionStringsControl1.ReportServerDelimiter = value; }
        }

        public char SqlServerDelimiter
        {
            get { return connectionStringsControl1.SqlServerDelimiter; }
            set { this.connectionStringsControl1.SqlServerDelimiter = value; }
        }

        public char OracleDelimiter
        {
            get { return connectionStringsControl1.OracleDelimiter; }
            set { this.connectionStringsControl1.OracleDelimiter = value; }
        }

        public char MySQLDelimiter
        {
            get { return connectionStringsControl1.MySQLDelimiter; }
            set { this.connectionStringsControl1.MySQLDelimiter = value; }
        }

        public char AnalysisServerDelimiter
        {
            get { return connectionStringsControl1.AnalysisServerDelimiter; }
            set { this.connectionStringsControl1.AnalysisServerDelimiter = value; }
        }

        public char AccessDelimiter
        {
            get { return connectionStringsControl1.AccessDelimiter; }
            set { this.connectionStringsControl1.AccessDelimiter = value; }
        }

        /// <summary>
        /// Connections II owns DB2, Polyhedra, Informix, Sybase, VistaDB, SqlAnywhere and Raima
        /// delimiters.
        /// </summary>
        public char DB2Delimiter
        {
            get { return connectionStringsControl2.DB2Delimiter; }
            set { this.connectionStringsControl2.DB2Delimiter = value; }
        }

        public char PostgreSQLDelimiter
        {
            get { return connectionStringsControl1.PostgreSQLDelimiter; }
            set { this.connectionStringsControl1.PostgreSQLDelimiter = value; }
        }

        public char PolyhedraDelimiter
        {
            get { return connectionStringsControl2.PolyhedraDelimiter; }
            set { this.connectionStringsControl2.PolyhedraDelimiter = value; }
        }

        public char InformixDelimiter
        {
            get { return connectionStringsControl2.InformixDelimiter; }
            set { this.connectionStringsControl2.InformixDelimiter = value; }
        }

        public char SybaseDelimiter
        {
            get { return connectionStringsControl2.SybaseDelimiter; }
            set { this.connectionStringsControl2.SybaseDelimiter = value; }
        }

        public char VistaDBDelimiter
        {
            get { return connectionStringsControl2.VistaDBDelimiter; }
            set { this.connectionStringsControl2.VistaDBDelimiter = value; }
        }

        public char SqlAnywhereDelimiter
        {
            get { return connectionStringsControl2.SqlAnywhereDelimiter; }
            set { this.connectionStringsControl2.SqlAnywhereDelimiter = value; }
        }

        public char RaimaDelimiter
        {
            get { return connectionStringsControl2.RaimaDelimiter; }
            set { this.connectionStringsControl2.RaimaDelimiter = value; }
        }

        /// <summary>
        /// Connections III owns Teradata, SQLite and the three Ssis delimiters.
        /// </summary>
        public char TeradataDelimiter
        {
            get { return connectionStringsControl3.TeradataDelimiter; }
            set { this.connectionStringsControl3.TeradataDelimiter = value; }
        }

        public char SQLiteDelimiter
        {
            get { return connectionStringsControl3.SQLiteDelimiter; }
            set { this.connectionStringsControl3.SQLiteDelimiter = value; }
        }

        public char SsisDelimiter
        {
            get { return connectionStringsControl3.SsisDelimiter; }
            set { this.connectionStringsControl3.SsisDelimiter = value; }
        }

        public char SsisFileDelimiter
        {
            get { return connectionStringsControl3.SsisFileDelimiter; }
            set { this.connectionStringsControl3.SsisFileDelimiter = value; }
        }

        public char SsisSqlDelimiter
        {
            get { return connectionStringsControl3.SsisSqlDelimiter; }
            set { this.connectionStringsControl3.SsisSqlDelimiter = value; }
        }

        /// <summary>
        /// List properties forward to the owning panel like the delimiters. The setters are
        /// private, so only this form writes them, mainly InitializeFromConfig. All of them throw
        /// before Initialize has created the panels.
        /// </summary>
        public string ReportServerUrls
        {
            get { return connectionStringsControl1.ReportServerUrls; }
            private set { connectionStringsControl1.ReportServerUrls = value; }
        }

        public string SqlServerConnectionStrings
        {
            get { return connectionStringsControl1.SqlServerConnectionStrings; }
            private set { this.connectionStringsControl1.SqlServerConnectionStrings = value; }
        }

        public string OracleConnectionStrings
        {
            get { return connectionStringsControl1.OracleConnectionStrings; }
            private set { this.connectionStringsControl1.OracleConnectionStrings = value; }
        }

        /// <summary>
        /// Schema list read by go_ClickImpl and split on OracleDelimiter; no project-file element
        /// fills it.
        /// </summary>
        public string OracleSchemas
        {
            get { return connectionStringsControl1.OracleSchemas; }
            private set { this.connectionStringsControl1.OracleSchemas = value; }
        }

        public string MySqlConnectionStrings
        {
            get { return connectionStringsControl1.MySqlConnectionStrings; }
            private set { this.connectionStringsControl1.MySqlConnectionStrings = value; }
        }

        public string AsConnectionStrings
        {
            get { return connectionStringsControl1.AsConnectionStrings; }
            private set { this.connectionStringsControl1.AsConnectionStrings = value; }
        }

        public string AccessConnectionStrings
        {
            get { return connectionStringsControl1.AccessConnectionStrings; }
            private set { this.connectionStringsControl1.AccessConnectionStrings = value; }
        }

        public string DB2ConnectionStrings
        {
            get { return connectionStringsControl2.DB2ConnectionStrings; }
            private set { this.connectionStringsControl2.DB2ConnectionStrings = value; }
        }

        public string PostgresqlConnectionStrings
        {
            get { return connectionStringsControl1.PostgresqlConnectionStrings; }
            private set { this.connectionStringsControl1.PostgresqlConnectionStrings = value; }
        }

        public string PolyhedraConnectionStrings
        {
            get { return connectionStringsControl2.PolyhedraConnectionStrings; }
            private set { this.connectionStringsControl2.PolyhedraConnectionStrings = value; }
        }

        public string InformixConnectionStrings
        {
            get { return connectionStringsControl2.InformixConnectionStrings; }
            private set { this.connectionStringsControl2.InformixConnectionStrings = value; }
        }

        public string SybaseConnectionStrings
        {
            get { return connectionStringsControl2.SybaseConnectionStrings; }
            private set { this.connectionStringsControl2.SybaseConnectionStrings = value; }
        }
        public string VistaDBConnectionStrings
        {
            get { return connectionStringsControl2.VistaDBConnectionStrings; }
            private set { this.connectionStringsControl2.VistaDBConnectionStrings = value; }
        }

        public string SqlAnywhereConnectionStrings
        {
            get { return connectionStringsControl2.SqlAnywhereConnectionStrings; }
            private set { this.connectionStringsControl2.SqlAnywhereConnectionStrings = value; }
        }

        public string RaimaConnectionStrings
        {
            get { return connectionStringsControl2.RaimaConnectionStrings; }
            private set { this.connectionStringsControl2.RaimaConnectionStrings = value; }
        }

        public string TeradataConnectionStrings
        {
            get { return connectionStringsControl3.TeradataConnectionStrings; }
            private set { this.connectionStringsControl3.TeradataConnectionStrings = value; }
        }

        public string SsisConnectionStrings
        {
            get { return connectionStringsControl3.SsisConnectionStrings; }
            private set { this.connectionStringsControl3.SsisConnectionStrings = value; }
        }

        public string SsisSqlConnectionStrings
        {
            get { return connectionStringsControl3.SsisSqlConnectionStrings; }
            private set { this.connectionStringsControl3.SsisSqlConnectionStrings = value; }
        }

        public string SsisFiles
        {
            get { return connectionStringsControl3.SsisFiles; }
            private set { this.connectionStringsControl3.SsisFiles = value; }
        }

        /// <summary>
        /// Read by go_ClickImpl; with a private setter and no project-file element, it changes only
        /// through the Connections III panel.
        /// </summary>
        public string SQLiteConnectionStrings
        {
            get { return connectionStringsControl3.SQLiteConnectionStrings; }
            private set { this.connectionStringsControl3.SQLiteConnectionStrings = value; }
        }
    }
}
