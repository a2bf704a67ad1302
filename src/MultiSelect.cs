/*
 * Dialog with two lists of database objects; the caller sets LeftList and RightList, calls
 * PopulateListViews, then shows it. Each arrow button calls Move, which edits the two List objects
 * directly and redraws both boxes from them. The mode only chooses the captions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Syrenor.SqlSpec
{
	/// <summary>
	/// What the two lists of a MultiSelect dialog stand for.
	/// </summary>
	internal enum MultiSelectMode
	{
		/// <summary>Left: objects documented; right: objects left out.</summary>
		ObjectExcluder,
		/// <summary>Left: objects available; right: objects in the diagram.</summary>
		ModelChooser
	}

	/// <summary>
	/// Two lists of database objects and buttons that move the selected objects between them. The
	/// moves change LeftList and RightList themselves, so after OK the caller reads the choice
	/// from the lists it set.
	/// </summary>
	internal class MultiSelect : Form
	{
		#region Private Fields

		/// <summary>
		/// Replaced by the LeftList setter; moves then edit the caller's own list, and pressing
		/// Cancel does not undo moves already made.
		/// </summary>
		private List<DatabaseObject> leftList = new List<DatabaseObject>();
		private List<DatabaseObject> rightList = new List<DatabaseObject>();
		private Label leftLabel;
		private Label rightLabel;
		private ListBox left;
		private ListBox right;
		private Button moveRight;
		private Button moveAllRight;
		private Button moveLeft;
		private Button moveAllLeft;
		private Button ok;
		private Button cancel;

		#endregion

		#region Constructors

		/// <summary>
		/// The mode affects only the title and labels; moving works the same in both.
		/// </summary>
		public MultiSelect(MultiSelectMode mode)
		{
			InitializeComponent();
			if (mode == MultiSelectMode.ObjectExcluder)
			{
				this.Text = "Exclude objects";
				leftLabel.Text = "Objects to document:";
				rightLabel.Text = "Objects to leave out:";
			}
			else
			{
				this.Text = "Choose objects for the diagram";
				leftLabel.Text = "Available objects:";
				rightLabel.Text = "Objects in the diagram:";
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Setting this does not redraw the box; PopulateListViews must follow.
		/// </summary>
		public List<DatabaseObject> LeftList
		{
			get { return leftList; }
			set { leftList = value; }
		}

		public List<DatabaseObject> RightList
		{
			get { return rightList; }
			set { rightList = value; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Shows the two lists as they are now; call it after setting them.
		/// </summary>
		public void PopulateListViews()
		{
			Fill(left, leftList);
			Fill(right, rightList);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// BeginUpdate and EndUpdate keep the box from repainting once per added item; with no
		/// DisplayMember set, each object shows as its ToString text.
		/// </summary>
		private static void Fill(ListBox box, List<DatabaseObject> list)
		{
			box.BeginUpdate();
			box.Items.Clear();
			foreach (DatabaseObject o in list)
				box.Items.Add(o);
			box.EndUpdate();
		}

		/// <summary>
		/// Moves the selected objects, or all of them, from one list to the other.
		/// </summary>
		private void Move(ListBox fromBox, List<DatabaseObject> from, List<DatabaseObject> to, bool all)
		{
			// Snapshot of the chosen objects; with nothing selected it is empty and the move only
			// redraws.
			List<DatabaseObject> moving = new List<DatabaseObject>();
			foreach (DatabaseObject o in (all ? (System.Collections.IList)fromBox.Items : fromBox.SelectedItems))
				moving.Add(o);
			foreach (DatabaseObject o in moving)
			{
				from.Remove(o);
				// Moved objects go to the end of the target list. Left [A, B, C], right [D], B
				// selected and moved right: left becomes [A, C], right [D, B].
				to.Add(o);
			}
			// Rebuilding both boxes also clears their selections.
			PopulateListViews();
		}

		private void moveRight_Click(object sender, EventArgs e)
		{
			Move(left, leftList, rightList, false);
		}

		private void moveAllRight_Click(object sender, EventArgs e)
		{
			Move(left, leftList, rightList, true);
		}

		private void moveLeft_Click(object sender, EventArgs e)
		{
			Move(right, rightList, leftList, false);
		}

		private void moveAllLeft_Click(object sender, EventArgs e)
		{
			Move(right, rightList, leftList, true);
		}

		/// <summary>
		/// MultiExtended lets Shift and Ctrl pick several objects at once; OK and Cancel close the
		/// dialog through their DialogResult, with no click handlers.
		/// </summary>
		private void InitializeComponent()
		{
			this.leftLabel = new Label();
			this.rightLabel = new Label();
			this.left = new ListBox();
			this.right = new ListBox();
			this.moveRight = new Button();
			this.moveAllRight = new Button();
			this.moveLeft = new Button();
			this.moveAllLeft = new Button();
			this.ok = new Button();
			this.cancel = new Button();
			this.SuspendLayout();

			this.leftLabel.SetBounds(8, 8, 300, 16);
			this.rightLabel.SetBounds(376, 8, 300, 16);
			this.left.Name = "left";
			this.left.SelectionMode = SelectionMode.MultiExtended;
			this.left.HorizontalScrollbar = true;
			this.left.SetBounds(8, 28, 320, 360);
			this.right.Name = "right";
			this.right.SelectionMode = SelectionMode.MultiExtended;
			this.right.HorizontalScrollbar = true;
			this.right.SetBounds(376, 28, 320, 360);
			this.moveRight.Name = "moveRight";
			this.moveRight.Text = ">";
			this.moveRight.SetBounds(336, 120, 32, 23);
			this.moveRight.Click += new EventHandler(this.moveRight_Click);
			this.moveAllRight.Name = "moveAllRight";
			this.moveAllRight.Text = ">>";
			this.moveAllRight.SetBounds(336, 150, 32, 23);
			this.moveAllRight.Click += new EventHandler(this.moveAllRight_Click);
			this.moveLeft.Name = "moveLeft";
			this.moveLeft.Text = "<";
			this.moveLeft.SetBounds(336, 200, 32, 23);
			this.moveLeft.Click += new EventHandler(this.moveLeft_Click);
			this.moveAllLeft.Name = "moveAllLeft";
			this.moveAllLeft.Text = "<<";
			this.moveAllLeft.SetBounds(336, 230, 32, 23);
			this.moveAllLeft.Click += new EventHandler(this.moveAllLeft_Click);
			this.ok.Name = "ok";
			this.ok.Text = "OK";
			this.ok.DialogResult = DialogResult.OK;
			this.ok.SetBounds(540, 398, 75, 23);
			this.cancel.Text = "Cancel";
			this.cancel.DialogResult = DialogResult.Cancel;
			this.cancel.SetBounds(621, 398, 75, 23);

			this.AcceptButton = this.ok;
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(704, 430);
			this.Controls.AddRange(new Control[] { leftLabel, rightLabel, left, right, moveRight, moveAllRight,
				moveLeft, moveAllLeft, ok, cancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		#endregion
	}
}
