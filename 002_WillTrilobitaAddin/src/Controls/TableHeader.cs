using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Will.Trilobita.Builder;

namespace Will.Trilobita.Addin.Controls
{
	/// <summary>
	/// Header of a table's field list: the table name, the captions of the ORField columns, and
	/// Commit, which writes the table's pending field changes to the database and reloads the
	/// diagram.
	/// </summary>
	public class TableHeader : System.Windows.Forms.Panel
	{
		/// <summary>
		/// Where the header stands; the field rows take its left edge.
		/// </summary>
		internal static Point location = new Point(0, 0);

		private DataTable _Table;
		private LinkLabel lnkCommit = new LinkLabel();

		public TableHeader(DataTable ATable)
		{
			_Table = ATable;
			this.Height = 40;
			this.BackColor = Color.WhiteSmoke;
			lnkCommit.Text = "Commit";
			lnkCommit.AutoSize = true;
			lnkCommit.Location = new Point(130, 3);
			lnkCommit.LinkClicked += new LinkLabelLinkClickedEventHandler(lnkCommit_LinkClicked);
			this.Controls.Add(lnkCommit);
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			base.OnLocationChanged(e);
			location = this.Location;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.DrawString(_Table.TableName, this.Font, Brushes.Black, 4, 4);
			e.Graphics.DrawString("Field", this.Font, Brushes.DimGray, 40, 22);
			e.Graphics.DrawString("Type", this.Font, Brushes.DimGray, 129, 22);
			e.Graphics.DrawString("Null", this.Font, Brushes.DimGray, 160, 22);
			e.Graphics.DrawLine(Pens.Gainsboro, 0, 39, this.Width, 39);
		}

		/// <summary>
		/// Writes the New, Property and Delete marks of the fields to the database, then loads the
		/// tables again and selects this one, so the diagram shows what the database now holds.
		/// </summary>
		internal void Commit()
		{
			string Name = _Table.TableName;
			DbProvider.Instance.CommitTableChange(_Table);
			Control Owner = this.Parent;
			while (Owner != null && !(Owner is ucORMaper))
				Owner = Owner.Parent;
			if (Owner != null)
			{
				((ucORMaper)Owner).LoadTables();
				((ucORMaper)Owner).SetTable(Name);
			}
		}

		private void lnkCommit_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				Commit();
			}
			catch (Exception ex)
			{
				Will.Trilobita.Controls.MessageBox.Show(ex.Message);
			}
		}
	}
}
