/*
 * Dialog that lists every column of a DataTable as a checkbox, with the current primary key
 * columns already ticked. Confirm passes the ticked columns to DbProvider.SetPrimaryKey and closes
 * with OK. On failure it shows the error message instead.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Will.Trilobita.Builder ;

namespace Will.Trilobita.Addin.Forms
{
	public class FmPrimaryKey : Will.Trilobita.Controls.GlassForm
	{
		private System.Windows.Forms.FolderBrowserDialog folderSel;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.CheckedListBox chkListPK;
		private Will.Trilobita.Controls.Button btnConfirm;
		private Will.Trilobita.Controls.Button btnCancel;
		private System.ComponentModel.IContainer components;		
		private DataTable MyTable=null ;

		public FmPrimaryKey(DataTable ATable)
		{
			InitializeComponent();
			this.MyTable =ATable; 
			FillFields();
		}

		private void FillFields()
		{
			DataColumn [] PkCols =this.MyTable .PrimaryKey ;
			foreach (DataColumn col in MyTable.Columns )
			{
				bool b=false;
				foreach (DataColumn dc in PkCols)
				{
					// Names are matched after trimming and ignoring case, so " ID" matches "id".
					if( dc.ColumnName.Trim().ToUpper()==col.ColumnName.Trim().ToUpper())
					{
						b=true;
						break;
					}
				}
				// The items are the DataColumn objects themselves, so btnConfirm_Click can cast
				// them back.
				chkListPK.Items.Add (col,b);
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.folderSel = new System.Windows.Forms.FolderBrowserDialog();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.chkListPK = new System.Windows.Forms.CheckedListBox();
			this.btnConfirm =new Will.Trilobita.Controls.Button ();
			this.btnCancel = new Will.Trilobita.Controls.Button ();
			this.SuspendLayout();
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			
            // 
			// chkListPK
			// 
			this.chkListPK.Location = new System.Drawing.Point(24, 32);
			this.chkListPK.Name = "chkListPK";
			this.chkListPK.Size = new System.Drawing.Size(208, 116);
			this.chkListPK.TabIndex = 0;
			
			// 
			// btnConfirm
			// 
			this.btnConfirm.BackColor = System.Drawing.Color.Transparent;
			this.btnConfirm.Location = new System.Drawing.Point(40, 159);
			this.btnConfirm.Name = "btnConfirm";
			this.btnConfirm.Size = new System.Drawing.Size(75, 20);
			this.btnConfirm.TabIndex = 1;
			this.btnConfirm.Text = "Confirm";
			this.btnConfirm.UseVisualStyleBackColor = false;
			this.btnConfirm.Click += new System.EventHandler(this.btnConfirm_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.BackColor = System.Drawing.Color.Transparent;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(136, 159);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 20);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = false;
			// 
			// FmPrimaryKey
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.ClientSize = new System.Drawing.Size(264, 192);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnConfirm);
			this.Controls.Add(this.chkListPK);
			this.Name = "FmPrimaryKey";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Primary Key";
			this.ResumeLayout(false);

		}
		#endregion
		private void btnConfirm_Click(object sender, System.EventArgs e)
		{			
			// The array follows the order of the ticked items in the list. With nothing ticked, an
			// empty array is passed on.
			DataColumn [] aCol=new DataColumn[this.chkListPK.CheckedItems .Count ];
			for(int i=0;i<aCol.Length ;i++)
			{
				aCol[i]=(DataColumn)this.chkListPK.CheckedItems[i];
			}
		
			try
			{
				DbProvider.Instance .SetPrimaryKey (this.MyTable.TableName,aCol);
				base.DialogResult  = DialogResult.OK ;
				base.Close ();
			}
			catch (Exception ex)
			{
				// The result becomes Cancel, which closes a modally shown form after the handler
				// returns.
				base.DialogResult =DialogResult.Cancel ;
				Will.Trilobita.Controls.MessageBox.Show (ex.Message);
			}
		}	
	}
}
