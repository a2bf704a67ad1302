/*
 * Text box whose Validating handler, hooked up by both constructors, keeps focus until the text
 * parses as an int of zero or more, and otherwise shows a message naming displayText.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace Syrenor.SqlSpec {
	class PositiveNumberBox : TextBox
	{
		public string displayText;

		public PositiveNumberBox()
		{
			this.CausesValidation = true;
			this.Validating += new CancelEventHandler( TextBox_Validation );
		}

		public PositiveNumberBox( string displayText )
		{
			this.CausesValidation = true;
			this.Validating += new CancelEventHandler( TextBox_Validation );
			this.displayText = displayText;
		}

		private void TextBox_Validation (object sender, System.ComponentModel.CancelEventArgs ce)
		{
			try {
				int i = int.Parse(this.Text);
				// Zero passes; a negative such as -5 is thrown into the same catch as a parse
				// failure, so both get one message.
				if ( i < 0 )
				    throw new System.Exception();
			}
			catch (Exception) {
				ce.Cancel = true;
				MessageBox.Show( string.Format("Please enter a positive numeric value, or zero in the '{0}' box.", displayText) );
			}
		}
	}
}
