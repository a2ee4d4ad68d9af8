/*
 * Shows, in a fixed dialog, the names of the DataTables it is given, with an OK button that closes
 * it through its DialogResult and through Enter as AcceptButton.
 */
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Will.Trilobita.Addin.Forms
{
	/// <summary>
	/// Lists the tables that Output C# can't export because they have no primary key.
	/// </summary>
	public class FmExport : Will.Trilobita.Controls.GlassForm
	{
		public FmExport(ArrayList ATables)
		{
			this.Text = "Output C#";
			this.ClientSize = new Size(280, 220);
			Label lblInfo = new Label();
			lblInfo.Text = "Set a primary key for these tables, or exclude them:";
			lblInfo.SetBounds(8, 8, 264, 20);
			ListBox lstTables = new ListBox();
			lstTables.SetBounds(8, 30, 264, 150);
			// Every item of ATables must be a DataTable; anything else throws InvalidCastException
			// in this loop.
			foreach (DataTable Tab in ATables)
				lstTables.Items.Add(Tab.TableName);
			Will.Trilobita.Controls.Button btnOK = new Will.Trilobita.Controls.Button();
			btnOK.Text = "OK";
			btnOK.SetBounds(200, 190, 72, 22);
			btnOK.DialogResult = DialogResult.OK;
			this.Controls.AddRange(new Control[] { lblInfo, lstTables, btnOK });
			this.AcceptButton = btnOK;
		}
	}
}
