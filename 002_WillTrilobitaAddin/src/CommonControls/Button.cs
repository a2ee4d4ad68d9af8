using System.Drawing;

namespace Will.Trilobita.Controls
{
	/// <summary>
	/// The dialogs' button: 20 pixels high, so its text is a size smaller than the form's.
	/// </summary>
	public class Button : System.Windows.Forms.Button
	{
		public Button()
		{
			this.Font = new Font(this.Font.FontFamily, 7f);
		}
	}
}
