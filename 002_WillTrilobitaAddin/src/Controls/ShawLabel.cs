using System.Drawing;
using System.Windows.Forms;

namespace Will.Trilobita.Addin.Controls
{
	/// <summary>
	/// The clickable label buttons across the top of ucORMaper.
	/// </summary>
	public class ShawLabel : Label
	{
		public ShawLabel()
		{
			this.Cursor = Cursors.Hand;
			this.BorderStyle = BorderStyle.FixedSingle;
			this.BackColor = Color.WhiteSmoke;
		}
	}
}
