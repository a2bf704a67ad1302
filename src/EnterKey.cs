/*
 * Checks a trimmed licensee and key against License. A valid pair is written and closes the dialog
 * with OK. A key that needs an upgrade shows the upgrade link, and anything else shows a refusal
 * in red while the dialog stays open.
 */
using System;
using System.Windows.Forms;

namespace Syrenor.SqlSpec
{
	/// <summary>
	/// Takes a licensee and a license key. A pair that License finds valid is stored and answers
	/// OK; anything else is refused with a message and the dialog stays open.
	/// </summary>
	internal class EnterKey : Form
	{
		#region Private Fields

		private Label labelLicensee;
		private Label labelKey;
		private Label message;
		private TextBox licensee;
		private TextBox key;
		private Button ok;
		private Button cancel;

		#endregion

		#region Constructors

		public EnterKey()
		{
			InitializeComponent();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// The OK button has no DialogResult of its own, so the form closes only when this handler
		/// sets one for a valid pair.
		/// </summary>
		private void ok_Click(object sender, EventArgs e)
		{
			string name = licensee.Text.Trim();
			string license = key.Text.Trim();
			// The trimmed values that are checked here are the same ones that get stored.
			switch (License.GetLicenseState(name, license))
			{
				case LicenseState.Valid:
					License.WriteLicense(name, license);
					this.DialogResult = DialogResult.OK;
					return;
				case LicenseState.RequiresUpgrade:
					message.Text = "This license key is not valid for this version of SqlSpec. You need to purchase an upgrade license: " + PanelWizard.upgradeLicenseLink;
					return;
				default:
					message.Text = "The licensee and license key you entered are not valid.";
					return;
			}
		}

		private void InitializeComponent()
		{
			this.labelLicensee = new Label();
			this.labelKey = new Label();
			this.message = new Label();
			this.licensee = new TextBox();
			this.key = new TextBox();
			this.ok = new Button();
			this.cancel = new Button();
			this.SuspendLayout();

			this.labelLicensee.Text = "Licensee:";
			this.labelLicensee.SetBounds(8, 12, 80, 16);
			this.licensee.Name = "licensee";
			this.licensee.SetBounds(92, 9, 300, 20);
			this.labelKey.Text = "License key:";
			this.labelKey.SetBounds(8, 38, 80, 16);
			this.key.Name = "key";
			this.key.SetBounds(92, 35, 300, 20);
			this.message.Name = "message";
			this.message.ForeColor = System.Drawing.Color.Red;
			this.message.SetBounds(8, 62, 384, 44);
			this.ok.Name = "ok";
			this.ok.Text = "OK";
			this.ok.SetBounds(236, 112, 75, 23);
			this.ok.Click += new EventHandler(this.ok_Click);
			this.cancel.Text = "Cancel";
			this.cancel.DialogResult = DialogResult.Cancel;
			this.cancel.SetBounds(317, 112, 75, 23);

			this.AcceptButton = this.ok;
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(400, 144);
			this.Controls.AddRange(new Control[] { labelLicensee, licensee, labelKey, key, message, ok, cancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Enter your license key";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
