/*
 * Builds a foreign key between the given table and another table in the provider's current DataSet
 * by pairing parent and child columns one at a time. The type choice decides whether the given
 * table is the child (index 0) or the parent (index 1). It then lists the other tables that are
 * not yet related in that direction. Picking a table fills both column lists through the
 * ParentTable and ChildTable setters. Each added pair moves its two columns out of those lists and
 * into lstFK, and removing a pair puts them back. Confirm passes the pairs to SetFKey in list
 * order and closes with OK. The second constructor preloads an existing relation and locks the
 * type and table choices.
 */
namespace Will.Trilobita.Addin.Forms
{
	using System;
	using System.Drawing;
	using System.Data;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Will.Trilobita.Controls;
	using Button = Will.Trilobita.Controls.Button;
	using MessageBox = Will.Trilobita.Controls.MessageBox;

	/// <summary>
	/// Summary description for Foreign Key Setup for Tables.
	/// </summary>
	public class FmFKey : GlassForm
	{
		/// <summary>
		/// Filled only through the ParentTable and ChildTable properties, whose setters also refill
		/// the column lists.
		/// </summary>
		private System.Data.DataTable _ParentTable = null;
		private System.Data.DataTable _ChildTable = null;
		/// <summary>
		/// The table the dialog was opened for; the type handler reads it, so it must be set before
		/// cmbType changes.
		/// </summary>
		private System.Data.DataTable MyTable = null;

		private FolderBrowserDialog folderSel;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmbType;
		private System.Windows.Forms.Label lblTable;
		private System.Windows.Forms.ComboBox cmbTables;
		private System.Windows.Forms.Label lblParent;
		private System.Windows.Forms.Label lblSon;
		private System.Windows.Forms.GroupBox cg1;
		private System.Windows.Forms.ComboBox cmbParent;
		private System.Windows.Forms.ComboBox cmbSon;
		private Button btnCancel;
		private Button btnAdd;
		private Button btnRemove;
		private System.Windows.Forms.ListBox lstFK;
		private Button btnConfirm;
	
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Defualt Consturcor
		/// </summary>
		/// <param name="ATable"></param>
		public FmFKey(System.Data.DataTable ATable)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			MyTable=ATable;
			// Setting index 0 fires cmbType_SelectedIndexChanged, which needs MyTable, so this
			// line must follow the assignment above.
			cmbType.SelectedIndex=0;
		}

		/// <summary>
		/// Reset Relation
		/// </summary>
		/// <param name="ARelation"></param>
		public FmFKey(System.Data.DataRelation ARelation)
		{
			InitializeComponent();

			cmbType.Enabled=false;
			cmbTables.Enabled=false;

			// The setters fill the column lists first, and the loop then takes the existing pairs
			// out of them; reversing the order would leave used columns in the lists.
			this.ParentTable=ARelation.ParentTable;
			this.ChildTable=ARelation.ChildTable;
			DataColumn[] pcs=ARelation.ParentColumns;
			for(int i=0;i<pcs.Length;i++)
			{
				// Parent and child columns of a relation are matched by index.
				BindRelation b=new BindRelation(pcs[i],ARelation.ChildColumns[i]);
				lstFK.Items.Add(b);
				cmbParent.Items.Remove(pcs[i]);
				cmbSon.Items.Remove(ARelation.ChildColumns[i]);
			}
		}

		/// <summary>
		/// Setup parent table
		/// </summary>
		internal System.Data.DataTable ParentTable
		{
			get
			{
				return _ParentTable;
			}
			set
			{
				_ParentTable=value;
				// The setter rebuilds the list from all of the table's columns, dropping earlier
				// removals. For that reason the table handler also clears lstFK.
				lblParent.Text="主表:"+_ParentTable.TableName;
				cmbParent.Items.Clear();
				foreach(DataColumn dc in _ParentTable.Columns)
				{
					cmbParent.Items.Add(dc);
				}
			}
		}

		/// <summary>
		/// Setup Child Table
		/// </summary>
		internal System.Data.DataTable ChildTable
		{
			get
			{
				return _ChildTable;
			}
			set
			{
				_ChildTable=value;
				// Rebuilds the child column list the same way the parent setter rebuilds its list.
				lblSon.Text="从表:"+_ChildTable.TableName;
				cmbSon.Items.Clear();
				foreach(DataColumn dc in _ChildTable.Columns)
				{
					cmbSon.Items.Add(dc);
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.folderSel = new System.Windows.Forms.FolderBrowserDialog();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.cmbType = new System.Windows.Forms.ComboBox();
			this.lblTable = new System.Windows.Forms.Label();
			this.cmbTables = new System.Windows.Forms.ComboBox();
			this.cmbParent = new System.Windows.Forms.ComboBox();
			this.lblParent = new System.Windows.Forms.Label();
			this.cmbSon = new System.Windows.Forms.ComboBox();
			this.lblSon = new System.Windows.Forms.Label();
			this.cg1 = new System.Windows.Forms.GroupBox();
			this.lstFK = new System.Windows.Forms.ListBox();
			this.btnRemove = new Button();
			this.btnAdd = new Button();
			this.btnConfirm = new Button();
			this.btnCancel = new Button();
			this.cg1.SuspendLayout();
			this.SuspendLayout();
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 27);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Type:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cmbType
			// 
			this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbType.Items.AddRange(new object[] {
														 "主表",
														 "从表"});
			this.cmbType.Location = new System.Drawing.Point(56, 27);
			this.cmbType.Name = "cmbType";
			this.cmbType.Size = new System.Drawing.Size(56, 20);
			this.cmbType.TabIndex = 1;
			this.cmbType.SelectedIndexChanged += new System.EventHandler(this.cmbType_SelectedIndexChanged);
			// 
			// lblTable
			// 
			this.lblTable.Location = new System.Drawing.Point(123, 27);
			this.lblTable.Name = "lblTable";
			this.lblTable.Size = new System.Drawing.Size(97, 23);
			this.lblTable.TabIndex = 2;
			this.lblTable.Text = "Avalible Table";
			this.lblTable.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cmbTables
			// 
			this.cmbTables.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbTables.Items.AddRange(new object[] {
														   "主表",
														   "从表"});
			this.cmbTables.Location = new System.Drawing.Point(226, 27);
			this.cmbTables.Name = "cmbTables";
			this.cmbTables.Size = new System.Drawing.Size(120, 20);
			this.cmbTables.TabIndex = 3;
			this.cmbTables.SelectedIndexChanged += new System.EventHandler(this.cmbTables_SelectedIndexChanged);
			// 
			// cmbParent
			// 
			this.cmbParent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbParent.Location = new System.Drawing.Point(8, 44);
			this.cmbParent.Name = "cmbParent";
			this.cmbParent.Size = new System.Drawing.Size(128, 20);
			this.cmbParent.TabIndex = 5;
			// 
			// lblParent
			// 
			this.lblParent.Location = new System.Drawing.Point(4, 19);
			this.lblParent.Name = "lblParent";
			this.lblParent.Size = new System.Drawing.Size(140, 23);
			this.lblParent.TabIndex = 4;
			this.lblParent.Text = "Parent";
			this.lblParent.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cmbSon
			// 
			this.cmbSon.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbSon.Location = new System.Drawing.Point(8, 118);
			this.cmbSon.Name = "cmbSon";
			this.cmbSon.Size = new System.Drawing.Size(128, 20);
			this.cmbSon.TabIndex = 7;
			// 
			// lblSon
			// 
			this.lblSon.Location = new System.Drawing.Point(8, 94);
			this.lblSon.Name = "lblSon";
			this.lblSon.Size = new System.Drawing.Size(128, 23);
			this.lblSon.TabIndex = 6;
			this.lblSon.Text = "Child";
			this.lblSon.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cg1
			// 
			this.cg1.Controls.Add(this.lstFK);
			this.cg1.Controls.Add(this.btnRemove);
			this.cg1.Controls.Add(this.btnAdd);
			this.cg1.Controls.Add(this.cmbSon);
			this.cg1.Controls.Add(this.lblParent);
			this.cg1.Controls.Add(this.cmbParent);
			this.cg1.Controls.Add(this.lblSon);
			this.cg1.Location = new System.Drawing.Point(12, 59);
			this.cg1.Name = "cg1";
			this.cg1.Size = new System.Drawing.Size(333, 150);
			this.cg1.TabIndex = 8;
			this.cg1.TabStop = false;
			this.cg1.Text = "Select Fields";
			// 
			// lstFK
			// 
			this.lstFK.ItemHeight = 12;
			this.lstFK.Location = new System.Drawing.Point(176, 28);
			this.lstFK.Name = "lstFK";
			this.lstFK.Size = new System.Drawing.Size(144, 112);
			this.lstFK.TabIndex = 10;
			// 
			// btnRemove
			// 
			this.btnRemove.BackColor = System.Drawing.Color.Transparent;
			this.btnRemove.FlatStyle = FlatStyle.Flat;
			this.btnRemove.Location = new System.Drawing.Point(136, 89);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(32, 20);
			this.btnRemove.TabIndex = 9;
			this.btnRemove.Text = "<<";
			this.btnRemove.UseVisualStyleBackColor=false;
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.BackColor = System.Drawing.Color.Transparent;
			this.btnAdd.FlatStyle = FlatStyle.Flat;
			this.btnAdd.Location = new System.Drawing.Point(136, 65);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(32, 20);
			this.btnAdd.TabIndex = 8;
			this.btnAdd.Text = ">>";
			this.btnAdd.UseVisualStyleBackColor=false;
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnConfirm
			// 
			this.btnConfirm.BackColor = System.Drawing.Color.Transparent;
			this.btnConfirm.Location = new System.Drawing.Point(88, 217);
			this.btnConfirm.Name = "btnConfirm";
			this.btnConfirm.Size = new System.Drawing.Size(75, 20);
			this.btnConfirm.TabIndex = 9;
			this.btnConfirm.Text = "Confirm";
			this.btnConfirm.UseVisualStyleBackColor=false;
			this.btnConfirm.Click += new System.EventHandler(this.btnConfirm_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.BackColor = System.Drawing.Color.Transparent;
			this.btnCancel.Location = new System.Drawing.Point(184, 217);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 20);
			this.btnCancel.TabIndex = 10;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.UseVisualStyleBackColor=false;
			// 
			// FmFKey
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.ClientSize = new System.Drawing.Size(360, 267);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnConfirm);
			this.Controls.Add(this.cg1);
			this.Controls.Add(this.cmbTables);
			this.Controls.Add(this.lblTable);
			this.Controls.Add(this.cmbType);
			this.Controls.Add(this.label1);
			this.Name = "FmFKey";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Foreign Keys";
			this.Load += new System.EventHandler(this.FmFKey_Load);
			this.cg1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void cmbType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			cmbTables.Items.Clear();
			System.Data.DataSet ds=Builder.DbProvider.Instance.NowDataSet;
			// Tables are compared by TableName, and the given table itself is always skipped. For
			// example, if MyTable already has a parent relation from Orders, Orders is left out
			// here.
			if(cmbType.SelectedIndex==0)
			{
				lblTable.Text="选择主表";
				foreach(System.Data.DataTable dt in ds.Tables)
				{
					if(dt.TableName==this.MyTable.TableName)
					{
						//do nothing
					}
					else
					{
						bool Tag=false;
						foreach(DataRelation dlx in this.MyTable.ParentRelations)
						{
							if(dlx.ParentTable.TableName==dt.TableName)
							{
								Tag=true;break;
							}
						}
						if(!Tag)cmbTables.Items.Add(dt);
						// DisplayMember is set only in this branch and stays set afterwards; the
						// constructor's index 0 runs this branch before index 1 can be chosen.
						cmbTables.DisplayMember="TableName";
					}
				}
			}
			else
			{
				lblTable.Text="选择从表";
				foreach(System.Data.DataTable dt in ds.Tables)
				{
					if(dt.TableName==this.MyTable.TableName)
					{
						//do nothing
					}
					else
					{
						bool Tag=false;
						foreach(DataRelation dlx in this.MyTable.ChildRelations)
						{
							if(dlx.ChildTable.TableName==dt.TableName)
							{
								Tag=true;break;
							}
						}
						if(!Tag)cmbTables.Items.Add(dt);
					}
				}
			}
		}

		private void cmbTables_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(cmbType.SelectedIndex==0)
			{
				// SelectedItem is one of the DataTables added by the type handler.
				this.ParentTable=(System.Data.DataTable)cmbTables.SelectedItem;
				this.ChildTable=MyTable;
			}
			else
			{
				this.ParentTable=MyTable;
				this.ChildTable=(System.Data.DataTable)cmbTables.SelectedItem;
			}
			lstFK.Items.Clear();
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			if(cmbParent.SelectedItem==null)
			{
				MessageBox.Show("选择主字段");
			}
			else if(cmbSon.SelectedItem==null)
			{
				MessageBox.Show("选择从字段");
			}
			else
			{
				// Removing both chosen columns from their lists means neither can be paired again
				// until the pair is removed.
				BindRelation br=new BindRelation((DataColumn)cmbParent.SelectedItem,(DataColumn)cmbSon.SelectedItem);
				lstFK.Items.Add(br);
				cmbParent.Items.Remove(cmbParent.SelectedItem);
				cmbSon.Items.Remove(cmbSon.SelectedItem);
			}
		}

		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			if(lstFK.SelectedItem==null)return;
			BindRelation br=(BindRelation)lstFK.SelectedItem;
			lstFK.Items.Remove(lstFK.SelectedItem);
			// Returned columns go to the end of their lists rather than back to their old
			// positions.
			cmbParent.Items.Add(br.ParentColumn);
			cmbSon.Items.Add(br.ChildColumn);
		}

		private void btnConfirm_Click(object sender, System.EventArgs e)
		{
			try
			{
				// With no pairs, a message is shown and the dialog stays open.
				if(lstFK.Items==null || lstFK.Items.Count==0)
				{
					MessageBox.Show("没有关联字段,无法建立外键");return;
				}
				// Index i of both arrays comes from the same pair. The child table and columns are
				// passed before the parent ones.
				DataColumn[] pDcs=new DataColumn[lstFK.Items.Count];
				DataColumn[] sDcs=new DataColumn[lstFK.Items.Count];
				for(int i=0;i<pDcs.Length;i++)
				{
					pDcs[i]=((BindRelation)lstFK.Items[i]).ParentColumn;
					sDcs[i]=((BindRelation)lstFK.Items[i]).ChildColumn;
				}
				Builder.DbProvider.Instance.SetFKey(this.ChildTable.TableName,this.ParentTable.TableName,sDcs,pDcs);
				this.DialogResult=DialogResult.OK;
				this.Close();
			}
			catch(System.Exception error)
			{
				// A failed save does not count as OK, and the dialog stays open with the chosen
				// pairs.
				this.DialogResult=DialogResult.None;
				MessageBox.Show(error.Message);
			}
		}

		private void FmFKey_Load(object sender, System.EventArgs e)
		{
		
		}
	}
	/// <summary>
	/// One parent-to-child column pair; lstFK shows its ToString text, for example Id=OrderId.
	/// </summary>
	internal class BindRelation
	{
		internal DataColumn ParentColumn=null;
		internal DataColumn ChildColumn=null;
		internal BindRelation(DataColumn AParentColumn,DataColumn AChildColumn)
		{
			ParentColumn=AParentColumn;
			ChildColumn=AChildColumn;
		}
		public override string ToString()
		{
			return ParentColumn.ColumnName+"="+ChildColumn.ColumnName;
		}
	}
}
