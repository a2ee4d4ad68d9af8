/*
 * Draws one parent-to-child relation as a grey line ending in a dot, as its own transparent
 * control whose bounds just cover the segment, with a tooltip listing the relation's column pairs.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Will.Trilobita.Addin.Controls
{
	/// <summary>
	/// The line in the diagram from a parent table's tile to its child's, for one DataRelation;
	/// its tooltip names the relation and its columns.
	/// </summary>
	public class Relation : Control
	{
		private Point From;
		private Point To;
		private static ToolTip tip = new ToolTip();

		public Relation(Table AParent, Table AChild, DataRelation ARelation)
		{
			this.SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			this.BackColor = Color.Transparent;
			Point P1 = new Point(AParent.Right, AParent.Top + AParent.Height / 2);
			Point P2 = new Point(AChild.Left, AChild.Top + AChild.Height / 2);
			// The control spans both points plus 4 pixels above and 5 below for the dot: parent
			// edge (100, 50) and child edge (200, 80) give bounds (100, 46, 101, 39), From (0, 4)
			// and To (100, 34).
			this.SetBounds(Math.Min(P1.X, P2.X), Math.Min(P1.Y, P2.Y) - 4, Math.Abs(P2.X - P1.X) + 1, Math.Abs(P2.Y - P1.Y) + 9);
			From = new Point(P1.X - Left, P1.Y - Top);
			To = new Point(P2.X - Left, P2.Y - Top);
			string Cols = "";
			for (int i = 0; i < ARelation.ChildColumns.Length; i++)
				Cols += (i > 0 ? ", " : "") + ARelation.ParentColumns[i].ColumnName + " -> " + ARelation.ChildColumns[i].ColumnName;
			tip.SetToolTip(this, ARelation.RelationName + ": " + Cols);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			e.Graphics.DrawLine(Pens.Gray, From, To);
			e.Graphics.FillEllipse(Brushes.DimGray, To.X - 4, To.Y - 3, 6, 6);
		}
	}
}
