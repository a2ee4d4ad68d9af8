using System.Windows.Forms;

namespace Will.Trilobita.Controls
{
	/// <summary>
	/// The dialogs' flat button.
	/// </summary>
	public class Button : System.Windows.Forms.Button
	{
		public Button()
		{
			this.FlatStyle = FlatStyle.Flat;
		}
	}
}
