/*
 * Shows a modal prompt with one text box for a table name, prefilled with AName; the caller reads
 * TableName after ShowDialog returns OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Will.Trilobita.Addin.Forms
{
	/// <summary>
	/// Asks for a table name: New Table and Change Table Name. OK is taken only with a name.
	/// </summary>
	public class FmtableUpdate : Will.Trilobita.Controls.GlassForm
	{
		private System.Windows.Forms.TextBox txtName = new System.Windows.Forms.TextBox();
		private Will.Trilobita.Controls.Button btnOK = new Will.Trilobita.Controls.Button();
		private Will.Trilobita.Controls.Button btnCancel = new Will.Trilobita.Controls.Button();

		public FmtableUpdate(string ATitle, string AName)
		{
			this.Text = ATitle;
			this.ClientSize = new Size(260, 80);
			Label label1 = new Label();
			label1.Text = "Table Name";
			label1.SetBounds(8, 12, 70, 20);
			txtName.SetBounds(80, 10, 170, 21);
			txtName.Text = AName;
			btnOK.Text = "OK";
			btnOK.SetBounds(80, 45, 72, 22);
			// OK has no DialogResult of its own, so the form stays open until btnOK_Click accepts
			// the name.
			btnOK.Click += new EventHandler(btnOK_Click);
			btnCancel.Text = "Cancel";
			btnCancel.SetBounds(170, 45, 72, 22);
			btnCancel.DialogResult = DialogResult.Cancel;
			this.Controls.AddRange(new Control[] { label1, txtName, btnOK, btnCancel });
			this.AcceptButton = btnOK;
			this.CancelButton = btnCancel;
		}

		/// <summary>
		/// The name entered, trimmed.
		/// </summary>
		public string TableName
		{
			// Trimming makes a name of only spaces count as empty, so OK refuses it.
			get { return txtName.Text.Trim(); }
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			if (TableName == "")
			{
				Will.Trilobita.Controls.MessageBox.Show("Table Name Needed");
				return;
			}
			// Setting DialogResult closes the modal form and hands OK back to ShowDialog.
			this.DialogResult = DialogResult.OK;
		}
	}
}
