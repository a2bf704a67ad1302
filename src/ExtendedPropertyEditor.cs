/*
 * Lets the user comment a database's objects: pick a platform label, fetch that database's objects
 * into a tree, edit the comment of the selected object, then save. AddConnectionString fills the
 * platform list and a per-label store of connection strings, which the platform and text box
 * handlers keep in step. Fetch builds a provider through CreateProvider and hangs each
 * ExtendedPropertyBase on a tree node's Tag. Selecting a node shows that item's PropValue, and
 * typing writes into it. Save hands the same provider back its items, and status and errors go out
 * through the Progress event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Syrenor.SqlSpec
{
    /// ----------------------------------------------------------------------------------------------------
    /// <summary>
    /// The "Add comments" tool: lists the objects of one database through the platform's
    /// ExtendedPropertyProvider, lets the user change their comments and saves the changed ones.
    /// </summary>
    /// ----------------------------------------------------------------------------------------------------
    internal class ExtendedPropertyEditor : Form
    {
        #region Private fields

        private System.ComponentModel.IContainer components;
        private Label labelPlatform;
        private ComboBox platform;
        private Label labelConnectionString;
        private TextBox connectionString;
        private Button fetch;
        private TreeView objects;
        private Label labelComment;
        private TextBox comment;
        private Button save;
        private Button close;

        /// <summary>
        /// Connection string per platform label, in the order the labels were added.
        /// </summary>
        private Dictionary<string, string> connectionStrings = new Dictionary<string, string>();
        /// <summary>
        /// Set only after a fetch that produced items; null makes Save refuse, and fetch_Click
        /// resets it first so a failed fetch cannot save items from an earlier one.
        /// </summary>
        private ExtendedPropertyProvider provider;
        /// <summary>
        /// Read from the registry in Initialize; CreateProvider passes it only to the SQL Server,
        /// Informix, Sybase ASE and SQL Anywhere providers.
        /// </summary>
        private string propName;

        #endregion

        #region Events

        /// <summary>
        /// Carries status and error text; bold marks errors and prompts, and with no handler
        /// attached OnProgress drops the message.
        /// </summary>
        public event ProgressEventHandler Progress;

        #endregion

        #region Constructors

        public ExtendedPropertyEditor()
        {
            this.InitializeComponent();

            // Runs after InitializeComponent because the tooltips attach to controls created
            // there.
            this.Initialize();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Offers a platform, by the label its provider is known under, with the connection string
        /// to start from (may be empty). The first one added is selected.
        /// </summary>
        public void AddConnectionString(string platformLabel, string connectionString)
        {
            // The string must be stored before the label is added, because selecting the first
            // item below raises platform_SelectedIndexChanged, which reads this entry and would
            // throw KeyNotFoundException without it. A repeated label replaces its stored string.
            this.connectionStrings[platformLabel] = connectionString;
            this.platform.Items.Add(platformLabel);
            if (this.platform.SelectedIndex < 0)
            {
                this.platform.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The provider for a platform label, as PanelWizard names the platforms.
        /// </summary>
        internal static ExtendedPropertyProvider CreateProvider(string platformLabel, string connectionString, string propName)
        {
            // Labels must match exactly, since a string switch is case-sensitive; an unknown or
            // null label throws ArgumentException, which fetch_Click catches and reports.
            switch (platformLabel)
            {
                case "SQL Server": return new SqlServerExtendedPropertyProvider(connectionString, propName);
                case "Oracle": return new OracleExtendedPropertyProvider(connectionString);
                case "PostgreSQL": return new PostgreExtendedPropertyProvider(connectionString);
                case "DB2": return new DB2ExtendedPropertyProvider(connectionString);
                case "Informix": return new InformixExtendedPropertyProvider(connectionString, propName);
                case "Sybase ASE": return new SybaseExtendedPropertyProvider(connectionString, propName);
                case "Sybase SQL Anywhere": return new SqlAnywhereExtendedPropertyProvider(connectionString, propName);
                default: throw new ArgumentException("Comments can't be edited for " + platformLabel + ".");
            }
        }

        #endregion

        #region Private methods

        private void Initialize()
        {
            // Created here rather than in InitializeComponent; the tooltips register with it, so
            // Dispose releases them.
            this.components = new System.ComponentModel.Container();
            // The same property the generator documents, as the wizard last saved it.
            this.propName = Util.GetRegistryConfig("DescriptionPropertyName", "MS_Description");

            Util.CreateToolTip(this.components, this.platform, "The kind of database whose objects you want to comment.");
            Util.CreateToolTip(this.components, this.connectionString, "Connection string of the database whose objects you want to comment.");
            Util.CreateToolTip(this.components, this.fetch, "Read the objects of this database and their current comments.");
            Util.CreateToolTip(this.components, this.comment, "The comment of the selected object.  Edit it here, then click Save.");
            Util.CreateToolTip(this.components, this.save, "Write the comments you changed to the database.");
        }

        private void OnProgress(string message, bool bold)
        {
            if (this.Progress != null)
            {
                this.Progress(this, new ProgressEventArgs(message, bold));
            }
        }

        private void platform_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Every item in the list came through AddConnectionString, so the key exists.
            this.connectionString.Text = this.connectionStrings[(string)this.platform.SelectedItem];
        }

        private void connectionString_TextChanged(object sender, EventArgs e)
        {
            // SelectedItem is null until a platform is added, and there is then no entry to
            // update.
            if (this.platform.SelectedItem != null)
            {
                // Keeps each platform's edited string, so switching away and back restores what
                // was typed.
                this.connectionStrings[(string)this.platform.SelectedItem] = this.connectionString.Text;
            }
        }

        /// <summary>
        /// Reads the objects afresh, so comments not yet saved are dropped.
        /// </summary>
        private void fetch_Click(object sender, EventArgs e)
        {
            // Clearing before the fetch means a failure leaves an empty tree, no selection and no
            // provider.
            this.objects.Nodes.Clear();
            this.comment.Text = string.Empty;
            this.comment.Enabled = false;
            this.provider = null;
            this.Cursor = Cursors.WaitCursor;
            try
            {
                // With no platform added this is null and CreateProvider throws, so the user sees
                // an error instead of a fetch.
                string label = (string)this.platform.SelectedItem;
                this.OnProgress(string.Format("Fetching objects from {0} database", label), false);
                ExtendedPropertyProvider p = CreateProvider(label, this.connectionString.Text, this.propName);
                p.FetchObjects();
                // A table-based provider leaves this null when the user declines to create its
                // comments table.
                if (p.ExtendedProperties != null)
                {
                    this.provider = p;
                    this.AddNodes(this.objects.Nodes, p.ExtendedProperties);
                    this.OnProgress("Objects fetched", false);
                }
            }
            catch (Exception ex)
            {
                // After an error the tree stays empty and provider stays null, so Save asks for a
                // fetch.
                this.OnProgress(Util.GetExceptionMessage(ex), true);
            }
            finally
            {
                // Runs on success and on error alike, so the wait cursor never outlives the fetch.
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// One node per object type, holding one node per object, whose children are added the
        /// same way (columns, indexes...).
        /// </summary>
        private void AddNodes(TreeNodeCollection nodes, Dictionary<string, List<ExtendedPropertyBase>> items)
        {
            // Type nodes appear in the dictionary's enumeration order.
            foreach (KeyValuePair<string, List<ExtendedPropertyBase>> pair in items)
            {
                TreeNode typeNode = nodes.Add(pair.Key);
                foreach (ExtendedPropertyBase ep in pair.Value)
                {
                    TreeNode node = typeNode.Nodes.Add(ep.ObjectDisplayName);
                    // The Tag is how objects_AfterSelect and comment_TextChanged find the item;
                    // type nodes keep a null Tag.
                    node.Tag = ep;
                    if (ep.Children != null)
                    {
                        // Children use the same type-to-items shape, so a table gets its own type
                        // nodes underneath, nested as deep as the data goes.
                        this.AddNodes(node.Nodes, ep.Children);
                    }
                }
            }
        }

        private void objects_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // A type node has no ExtendedPropertyBase in its Tag, so this gives null.
            ExtendedPropertyBase ep = e.Node.Tag as ExtendedPropertyBase;
            // Type nodes carry no comment.
            this.comment.Enabled = ep != null;
            // Setting Text raises comment_TextChanged; its comparison keeps a mere selection from
            // marking the item.
            this.comment.Text = ep != null ? ep.PropValue : string.Empty;
        }

        /// <summary>
        /// Only a real change is stored, since setting PropValue marks the item for saving.
        /// </summary>
        private void comment_TextChanged(object sender, EventArgs e)
        {
            // SelectedNode is null once the tree is cleared, and a type node yields null through
            // the cast.
            ExtendedPropertyBase ep = this.objects.SelectedNode != null ? this.objects.SelectedNode.Tag as ExtendedPropertyBase : null;
            if (ep != null && ep.PropValue != this.comment.Text)
            {
                ep.PropValue = this.comment.Text;
            }
        }

        private void save_Click(object sender, EventArgs e)
        {
            // True before any fetch, after a failed fetch, or when the provider returned no items.
            if (this.provider == null)
            {
                this.OnProgress("Click Fetch to read the objects before saving comments.", true);
                return;
            }

            this.Cursor = Cursors.WaitCursor;
            try
            {
                this.provider.Save();
                this.OnProgress("Comments saved", false);
            }
            catch (Exception ex)
            {
                // Errors are reported in bold; the edited items stay in the tree, so Save can be
                // tried again.
                this.OnProgress(Util.GetExceptionMessage(ex), true);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        private void close_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            // components is created in Initialize, so it is null if construction failed before
            // that.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The comment box starts disabled and is enabled by objects_AfterSelect only while an
        /// object node is selected.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelPlatform = new Label();
            this.platform = new ComboBox();
            this.labelConnectionString = new Label();
            this.connectionString = new TextBox();
            this.fetch = new Button();
            this.objects = new TreeView();
            this.labelComment = new Label();
            this.comment = new TextBox();
            this.save = new Button();
            this.close = new Button();
            this.SuspendLayout();
            // 
            // labelPlatform
            // 
            this.labelPlatform.AutoSize = true;
            this.labelPlatform.Font = new Font("Trebuchet MS", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.labelPlatform.Location = new Point(12, 15);
            this.labelPlatform.Name = "labelPlatform";
            this.labelPlatform.Size = new Size(50, 16);
            this.labelPlatform.TabIndex = 0;
            this.labelPlatform.Text = "Platform:";
            // 
            // platform
            // 
            this.platform.DropDownStyle = ComboBoxStyle.DropDownList;
            this.platform.Location = new Point(110, 12);
            this.platform.Name = "platform";
            this.platform.Size = new Size(180, 21);
            this.platform.TabIndex = 1;
            this.platform.SelectedIndexChanged += new EventHandler(this.platform_SelectedIndexChanged);
            // 
            // labelConnectionString
            // 
            this.labelConnectionString.AutoSize = true;
            this.labelConnectionString.Font = new Font("Trebuchet MS", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.labelConnectionString.Location = new Point(12, 43);
            this.labelConnectionString.Name = "labelConnectionString";
            this.labelConnectionString.Size = new Size(95, 16);
            this.labelConnectionString.TabIndex = 2;
            this.labelConnectionString.Text = "Connection string:";
            // 
            // connectionString
            // 
            this.connectionString.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.connectionString.Location = new Point(110, 40);
            this.connectionString.Name = "connectionString";
            this.connectionString.Size = new Size(389, 20);
            this.connectionString.TabIndex = 3;
            this.connectionString.TextChanged += new EventHandler(this.connectionString_TextChanged);
            // 
            // fetch
            // 
            this.fetch.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.fetch.Location = new Point(505, 38);
            this.fetch.Name = "fetch";
            this.fetch.Size = new Size(75, 23);
            this.fetch.TabIndex = 4;
            this.fetch.Text = "Fetch";
            this.fetch.Click += new EventHandler(this.fetch_Click);
            // 
            // objects
            // 
            this.objects.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.objects.HideSelection = false;
            this.objects.Location = new Point(12, 72);
            this.objects.Name = "objects";
            this.objects.Size = new Size(278, 350);
            this.objects.TabIndex = 5;
            this.objects.AfterSelect += new TreeViewEventHandler(this.objects_AfterSelect);
            // 
            // labelComment
            // 
            this.labelComment.AutoSize = true;
            this.labelComment.Font = new Font("Trebuchet MS", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.labelComment.Location = new Point(300, 72);
            this.labelComment.Name = "labelComment";
            this.labelComment.Size = new Size(55, 16);
            this.labelComment.TabIndex = 6;
            this.labelComment.Text = "Comment:";
            // 
            // comment
            // 
            this.comment.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.comment.Enabled = false;
            this.comment.Location = new Point(300, 92);
            this.comment.Multiline = true;
            this.comment.Name = "comment";
            this.comment.ScrollBars = ScrollBars.Vertical;
            this.comment.Size = new Size(280, 330);
            this.comment.TabIndex = 7;
            this.comment.TextChanged += new EventHandler(this.comment_TextChanged);
            // 
            // save
            // 
            this.save.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.save.Location = new Point(424, 432);
            this.save.Name = "save";
            this.save.Size = new Size(75, 23);
            this.save.TabIndex = 8;
            this.save.Text = "Save";
            this.save.Click += new EventHandler(this.save_Click);
            // 
            // close
            // 
            this.close.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.close.Location = new Point(505, 432);
            this.close.Name = "close";
            this.close.Size = new Size(75, 23);
            this.close.TabIndex = 9;
            this.close.Text = "Close";
            this.close.Click += new EventHandler(this.close_Click);
            // 
            // ExtendedPropertyEditor
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(592, 467);
            this.Controls.Add(this.labelPlatform);
            this.Controls.Add(this.platform);
            this.Controls.Add(this.labelConnectionString);
            this.Controls.Add(this.connectionString);
            this.Controls.Add(this.fetch);
            this.Controls.Add(this.objects);
            this.Controls.Add(this.labelComment);
            this.Controls.Add(this.comment);
            this.Controls.Add(this.save);
            this.Controls.Add(this.close);
            this.MinimumSize = new Size(500, 300);
            this.Name = "ExtendedPropertyEditor";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "SqlSpec - Add comments";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
