/*
 * Declares a handler delegate taking a sender and mouse event arguments.
 */
using System.Windows.Forms;

namespace Syrenor.Controls.ExtendedListViews
{
    public delegate void ContextMenuEventHandler( object sender, MouseEventArgs e );
}
