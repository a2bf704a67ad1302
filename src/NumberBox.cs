/*
 * Text box that will not let focus leave until its text parses as an int, using a Validating
 * handler hooked up by both constructors.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace Syrenor.SqlSpec {
	class NumberBox : TextBox
	{
		public string displayText;

		public NumberBox()
		{
			this.CausesValidation = true;
			this.Validating += new CancelEventHandler( TextBox_Validation );
		}

		public NumberBox( string displayText )
		{
			this.CausesValidation = true;
			this.Validating += new CancelEventHandler( TextBox_Validation );
			this.displayText = displayText;
		}

		private void TextBox_Validation (object sender, System.ComponentModel.CancelEventArgs ce)
		{
			try {
				int.Parse(this.Text);
			}
			catch (Exception) {
				// Cancelling keeps focus in this box; an empty box or a value beyond int range
				// also fails here.
				ce.Cancel = true;
				MessageBox.Show( string.Format("Please enter a numeric value in the '{0}' box.", displayText) );
			}
		}
	}
}
