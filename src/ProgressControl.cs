using System;
using System.Drawing;
using System.Windows.Forms;

namespace Syrenor.SqlSpec
{
    /// ----------------------------------------------------------------------------------------------------
    /// <summary>
    /// Specifies the user control that is used to display progress
    /// </summary>
    /// ----------------------------------------------------------------------------------------------------
    internal class ProgressControl : UserControl, IShowProgress
    {
        #region Private fields

        private System.ComponentModel.IContainer components;
        private RichTextBox progress;

        #endregion

        #region Constructors

        /// ----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressControl"/> class.
        /// </summary>
        /// ----------------------------------------------------------------------------------------------------
        public ProgressControl()
        {
            this.InitializeComponent();

            this.Initialize();
        }

        #endregion

        #region Private methods

        /// ----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Initializes this instance
        /// </summary>
        /// ----------------------------------------------------------------------------------------------------
        private void Initialize()
        {
            // The container is created after InitializeComponent, which does not create one, so
            // the tooltip has an owner and is disposed together with the control.
            this.components = new System.ComponentModel.Container();
            Util.CreateToolTip(this.components, this.progress, "Here you can monitor progress as your documentation is generated.");

            // With URL detection on, links written into the log become clickable and raise
            // LinkClicked.
            this.progress.DetectUrls = true;
            this.progress.LinkClicked += this.progressLinkClicked;
        }

        private void progressLinkClicked(object sender, LinkClickedEventArgs e)
        {
            // Any failure to open the link is swallowed so a bad link cannot break the progress
            // view.
            try
            {
                Util.LaunchPage(e.LinkText);
            }
            catch { }
        }

        #endregion

        #region IShowProgress Members

        /// ----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Show progress info
        /// </summary>
        /// <param name="message">The info</param>
        /// <param name="bold">Specifies whether the text should be bold</param>
        /// ----------------------------------------------------------------------------------------------------
        public void ShowProgress(string message, bool bold)
        {
            // Forwards with finished set to false; the three-argument overload does not use
            // finished either.
            this.ShowProgress(message, bold, false);
        }

        /// ----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Show progress info
        /// </summary>
        /// <param name="message">The progress message</param>
        /// <param name="bold">Specifies whether the text should be bold</param>
        /// <param name="finished">Specifies whether the process is finished</param>
        /// ----------------------------------------------------------------------------------------------------
        public void ShowProgress(string message, bool bold, bool finished)
        {
            // A null or empty message adds nothing, so no bare timestamp line appears.
            if (string.IsNullOrEmpty(message)) return;

            // The lock only serializes callers of this method that reach it; it does not marshal
            // to the UI thread, so callers must already be on the thread that owns the control.
            lock (this.progress)
            {
                // Each entry is one line: local time in 24-hour form, " - ", the message and CRLF,
                // e.g. "2024-01-05 14:03:09 - Scripting tables\r\n".
                string s = string.Format("{0} - {1}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), message);

                // The length is read before appending so it marks where the new line starts; the
                // highlight below selects from here for the full entry.
                int len = this.progress.Text.Length;

                this.progress.AppendText(s);
                // Focus is taken on every message, which pulls keyboard focus to the log each time
                // progress is shown.
                this.progress.Focus();

                if (bold)
                {
                    // The "bold" option only recolours the new line in dark red; the font set here
                    // is Consolas 8.25 regular, the same as the box's own font, so the weight
                    // never changes.
                    this.progress.SelectionStart = len;
                    this.progress.SelectionLength = s.Length;
                    this.progress.SelectionFont = new Font("Consolas", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
                    this.progress.SelectionColor = Color.DarkRed;
                }

                // Moving the caret to the end and scrolling keeps the newest line in view and ends
                // the highlight selection, so later typed or appended text does not inherit it.
                this.progress.SelectionStart = this.progress.Text.Length;
                this.progress.ScrollToCaret();
            }
        }

        /// ----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Clear progress
        /// </summary>
        /// ----------------------------------------------------------------------------------------------------
        public void ClearProgress()
        {
            // Clears the whole log, including the dark red formatting of earlier lines.
            this.progress.Text = string.Empty;
        }

        #endregion

        #region Component Designer generated code

        /// ----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        /// ----------------------------------------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            // The components container holds the tooltip; it is null only if construction failed
            // before Initialize ran.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the box is anchored on all four sides so it grows with the panel and
        /// keeps a 4-pixel margin.
        /// </summary>
        private void InitializeComponent()
        {
            this.progress = new RichTextBox();
            this.SuspendLayout();
            // 
            // progress
            // 
            this.progress.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.progress.BorderStyle = BorderStyle.FixedSingle;
            this.progress.Font = new Font("Consolas", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.progress.Location = new Point(4, 4);
            this.progress.Name = "progress";
            this.progress.Size = new Size(447, 375);
            this.progress.TabIndex = 0;
            this.progress.Text = "";
            // 
            // ProgressControl
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.progress);
            this.Name = "ProgressControl";
            this.Size = new Size(457, 382);
            this.ResumeLayout(false);
        }

        #endregion
    }

    /// ----------------------------------------------------------------------------------------------------
    /// <summary>
    /// Specifies the event arguments used for the event that is raised when progress is made
    /// </summary>
    /// ----------------------------------------------------------------------------------------------------
    public class ProgressEventArgs : EventArgs
    {
        #region Private fields

        /// <summary>
        /// Bold and finished are set once in the constructor; instances are immutable.
        /// </summary>
        private readonly bool bold;
        private readonly bool finished;
        /// <summary>
        /// Defaults to empty, but every constructor assigns it.
        /// </summary>
        private string progressText = string.Empty;

        #endregion

        #region Constructors

        /// ----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressEventArgs"/> class.
        /// </summary>
        /// <param name="progress">The progress text</param>
        /// <param name="bold">Whether the text should be bold</param>
        /// <param name="finished">Whether the process is finished</param>
        /// ----------------------------------------------------------------------------------------------------
        public ProgressEventArgs(string progress, bool bold, bool finished)
        {
            // The text is stored as given, so a null argument replaces the empty-string default
            // and ProgressText then returns null.
            this.progressText = progress;
            this.bold = bold;
            this.finished = finished;
        }

        /// ----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressEventArgs"/> class.
        /// </summary>
        /// <param name="progress">The progress text</param>
        /// ----------------------------------------------------------------------------------------------------
        public ProgressEventArgs(string progress) :
            this(progress, false, false)
        {
        }

        /// ----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressEventArgs"/> class.
        /// </summary>
        /// <param name="progress">The progress text</param>
        /// <param name="bold">Whether the text should be bold</param>
        /// ----------------------------------------------------------------------------------------------------
        public ProgressEventArgs(string progress, bool bold) :
            this(progress, bold, false)
        {
        }

        /// ----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressEventArgs"/> class.
        /// </summary>
        /// <param name="progress">The progress text</param>
        /// <param name="dummy">Dummy parameter used to avoid constructor similar to another</param>
        /// ----------------------------------------------------------------------------------------------------
        public ProgressEventArgs(string progress, int dummy) :
            this(progress, false, false)
        {
        }

        #endregion

        #region Public properties

        /// ----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Gets the progress text
        /// </summary>
        /// ----------------------------------------------------------------------------------------------------
        public string ProgressText
        {
            get { return this.progressText; }
        }

        /// ----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Gets whether the text should be bold
        /// </summary>
        /// ----------------------------------------------------------------------------------------------------
        public bool Bold
        {
            get { return this.bold; }
        }

        /// ----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Gets whether the process is finished
        /// </summary>
        /// ----------------------------------------------------------------------------------------------------
        public bool Finished
        {
            get { return this.finished; }
        }

        #endregion
    }
}
