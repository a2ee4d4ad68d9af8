using System.Windows.Forms;

namespace Will.Trilobita.Controls
{
	/// <summary>
	/// Base of every Trilobita dialog: a fixed, centred dialog window without minimize or maximize
	/// boxes, shown with ShowDialog and closed through DialogResult.
	/// </summary>
	public class GlassForm : Form
	{
		public GlassForm()
		{
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterParent;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
		}
	}
}
