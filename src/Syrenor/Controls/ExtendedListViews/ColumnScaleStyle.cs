/*
 * Two named choices for how columns scale: Slide and Spring.
 */
using System.Windows.Forms;

namespace Syrenor.Controls.ExtendedListViews
{
	public enum ColumnScaleStyle 
	{
		Slide,
		Spring,
	}
}
