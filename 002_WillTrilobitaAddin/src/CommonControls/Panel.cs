using System.Drawing;
using System.Windows.Forms;

namespace Will.Trilobita.Controls
{
	/// <summary>
	/// A panel with a caption bar across its top (the 20 pixels its users leave free with Padding),
	/// showing Image and Caption, and at the right, when HasExpandButton is set, a button that folds the
	/// panel to its caption bar and opens it again.
	/// </summary>
	public class Panel : System.Windows.Forms.Panel
	{
		private string _Caption = string.Empty;
		private bool _HasExpandButton = false;
		private Image _Image = null;
		private int ExpandedHeight = 0;

		public Panel()
		{
			this.SetStyle(ControlStyles.ResizeRedraw, true);
		}

		public string Caption
		{
			get { return _Caption; }
			set { _Caption = value; Invalidate(); }
		}

		public bool HasExpandButton
		{
			get { return _HasExpandButton; }
			set { _HasExpandButton = value; Invalidate(); }
		}

		public Image Image
		{
			get { return _Image; }
			set { _Image = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			g.FillRectangle(Brushes.Gainsboro, 0, 0, Width, 19);
			g.DrawRectangle(Pens.LightGray, 0, 0, Width - 1, Height - 1);
			int TextLeft = 4;
			if (_Image != null)
			{
				g.DrawImage(_Image, 2, 2, 16, 16);
				TextLeft = 20;
			}
			g.DrawString(_Caption, Font, Brushes.Black, TextLeft, 3);
			if (_HasExpandButton)
			{
				g.DrawRectangle(Pens.Gray, Width - 15, 5, 9, 9);
				g.DrawLine(Pens.Black, Width - 13, 9, Width - 9, 9);
				if (ExpandedHeight > 0)
					g.DrawLine(Pens.Black, Width - 11, 7, Width - 11, 11);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (!_HasExpandButton || e.X < Width - 16 || e.Y > 16)
				return;
			if (ExpandedHeight > 0)
			{
				Height = ExpandedHeight;
				ExpandedHeight = 0;
			}
			else
			{
				ExpandedHeight = Height;
				Height = 20;
			}
			Invalidate();
		}
	}
}
