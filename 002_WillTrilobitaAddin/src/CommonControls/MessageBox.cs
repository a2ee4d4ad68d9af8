using System.Windows.Forms;

namespace Will.Trilobita.Controls
{
	/// <summary>
	/// Trilobita's message box, handed on to Windows Forms' MessageBox.
	/// </summary>
	public class MessageBox
	{
		public static DialogResult Show(string AText)
		{
			return System.Windows.Forms.MessageBox.Show(AText, "Trilobita");
		}

		public static DialogResult Show(string ACaption, string AText, MessageBoxButtons AButtons)
		{
			return System.Windows.Forms.MessageBox.Show(AText, ACaption, AButtons);
		}
	}
}
