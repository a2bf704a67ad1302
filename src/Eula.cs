using System;
using System.Windows.Forms;

namespace Syrenor.SqlSpec
{
	/// <summary>
	/// The licence agreement shown at start until it is accepted. Accepting signs it in the
	/// registry and answers OK; declining answers Cancel, which ends the program.
	/// </summary>
	internal class Eula : Form
	{
		#region Private Fields

		private TextBox agreement;
		private Button accept;
		private Button decline;

		#endregion

		#region Constructors

		public Eula()
		{
			InitializeComponent();
		}

		#endregion

		#region Private Methods

		private void accept_Click(object sender, EventArgs e)
		{
			License.SignEula();
			this.DialogResult = DialogResult.OK;
		}

		private void InitializeComponent()
		{
			this.agreement = new TextBox();
			this.accept = new Button();
			this.decline = new Button();
			this.SuspendLayout();

			this.agreement.Multiline = true;
			this.agreement.ReadOnly = true;
			this.agreement.ScrollBars = ScrollBars.Vertical;
			// Focus starts on "I accept", so the text is not shown all selected.
			this.agreement.TabStop = false;
			this.agreement.SetBounds(8, 8, 476, 260);
			this.agreement.Text = "End User License Agreement\r\n\r\n" +
				"SqlSpec is licensed, not sold, under the terms of the license agreement that came with this copy.\r\n\r\n" +
				"Click \"I accept\" to agree to those terms and use SqlSpec, or \"I decline\" to close it.";
			this.accept.Name = "accept";
			this.accept.Text = "I accept";
			this.accept.SetBounds(328, 276, 75, 23);
			this.accept.Click += new EventHandler(this.accept_Click);
			this.decline.Name = "decline";
			this.decline.Text = "I decline";
			this.decline.DialogResult = DialogResult.Cancel;
			this.decline.SetBounds(409, 276, 75, 23);

			this.CancelButton = this.decline;
			this.ClientSize = new System.Drawing.Size(492, 308);
			this.Controls.AddRange(new Control[] { agreement, accept, decline });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "SqlSpec License Agreement";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
