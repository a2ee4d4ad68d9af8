/*
 * A dialog that edits one table column's name, type, length, auto-increment and nullability. The
 * constructor fills the type list from the provider's data types and selects the first one.
 * BindField must then be called before the form is shown, because the type handler and Confirm
 * read the bound Field. BindField copies the column and its extended properties DataLength,
 * TypeName and SavedName into the controls. Picking a type decides whether length and
 * auto-increment can be edited. Confirm writes the control values back into the same column and
 * closes with OK, while Cancel closes through its DialogResult.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Will.Trilobita.Addin.Forms
{
	public class FmFieldProperty : Will.Trilobita.Controls.GlassForm
	{
        private System.Windows.Forms.FolderBrowserDialog folderSel;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cmbFieldType;
        private System.Windows.Forms.CheckBox chkIsNull;
        private System.Windows.Forms.CheckBox chkAuto;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.TextBox txtLen;
        private Will.Trilobita.Controls.Button btnConfirm;
        private Will.Trilobita.Controls.Button btnCancel;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The column wrapper being edited; it is null until BindField assigns it.
        /// </summary>
        private Will.Trilobita.Addin.Controls.ORField Field;

		public FmFieldProperty()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();

            FillFieldType();
		}
        /// <summary>
        /// Each provider FieldInfo is added as an item, so the combo shows its ToString text and
        /// SelectedItem is the FieldInfo itself.
        /// </summary>
        private void FillFieldType()
        {
            this.cmbFieldType.Items.Clear();
            Will.Trilobita.Builder.FieldInfo[] infos=Will.Trilobita.Builder.DbProvider.Instance.GetDataType();
            foreach(Will.Trilobita.Builder.FieldInfo info in infos)
            {
                this.cmbFieldType.Items.Add(info);
            }
            // This needs GetDataType to return at least one entry, because setting index 0 on an
            // empty ComboBox throws.
            this.cmbFieldType.SelectedIndex=0;
        }
        internal void BindField(Will.Trilobita.Addin.Controls.ORField AField)
        {
            this.Field=AField;
            if(this.Field.IsPrimary)
            {
                this.chkIsNull.Checked=false;
                this.chkIsNull.Enabled=false;
            }
            if(this.Field.Column.AutoIncrement)
                this.chkAuto.Checked=true;
            else
                this.chkAuto.Checked=false;

            // A primary key can never be marked as allowing empty values, so the box is cleared
            // and locked whatever AllowDBNull holds.
            if(this.Field.IsPrimary)
            {
                this.chkIsNull.Checked=false;
                this.chkIsNull.Enabled=false;
            }
            else
            {
                if(this.Field.Column.AllowDBNull )
                    this.chkIsNull.Checked=true;
                else
                    this.chkIsNull.Checked=false;
            }
            this.txtName.Text=this.Field.Column.ColumnName;
            // This value can be replaced when the type below is selected, because the
            // SelectedIndexChanged handler resets the length for fixed-length types.
            this.txtLen.Text=this.Field.Column.ExtendedProperties["DataLength"].ToString();
            foreach(Will.Trilobita.Builder.FieldInfo  info in this.cmbFieldType.Items)
            {	
                // Matching trims and upper-cases both sides, so a stored TypeName of " varchar"
                // selects an item whose DataType is "VARCHAR". With no match, the previous
                // selection stays.
                if(info.DataType.Trim().ToUpper()==this.Field.Column.ExtendedProperties["TypeName"].ToString().Trim().ToUpper())
                {
                    this.cmbFieldType.SelectedItem=info;
                    break;
                }
            }
            // This runs after the type selection: a column not yet saved may be auto-increment
            // when the selected type allows it.
            if(this.Field.Column.ExtendedProperties["SavedName"].ToString().Trim()=="" && this.cmbFieldType.SelectedItem is Will.Trilobita.Builder.FieldInfo && ((Will.Trilobita.Builder.FieldInfo)this.cmbFieldType.SelectedItem).AllowAuto)
                this.chkAuto.Enabled=true;
            else
            {
                this.chkAuto.Enabled=false;
            }
        }
		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose(bool disposing )
		{
			// Only managed components are released here, and only on an explicit Dispose.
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
            this.label1 = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtLen = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.chkAuto = new System.Windows.Forms.CheckBox();
            this.btnConfirm = new Will.Trilobita.Controls.Button();
            this.btnCancel = new Will.Trilobita.Controls.Button();
            this.cmbFieldType = new System.Windows.Forms.ComboBox();
            this.chkIsNull = new System.Windows.Forms.CheckBox();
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
            this.label1.Location = new System.Drawing.Point(8, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(67, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "Field Name";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtName
            // 
            this.txtName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtName.Location = new System.Drawing.Point(75, 28);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(200, 21);
            this.txtName.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(7, 60);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(68, 23);
            this.label2.TabIndex = 2;
            this.label2.Text = "Field Type";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtLen
            // 
            this.txtLen.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtLen.Location = new System.Drawing.Point(226, 60);
            this.txtLen.Name = "txtLen";
            this.txtLen.Size = new System.Drawing.Size(48, 21);
            this.txtLen.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(169, 60);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(56, 23);
            this.label3.TabIndex = 4;
            this.label3.Text = "Length";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chkAuto
            // 
            this.chkAuto.Location = new System.Drawing.Point(16, 91);
            this.chkAuto.Name = "chkAuto";
            this.chkAuto.Size = new System.Drawing.Size(114, 24);
            this.chkAuto.TabIndex = 6;
            this.chkAuto.Text = "Incremental";
            this.chkAuto.CheckedChanged += new System.EventHandler(this.chkAuto_CheckedChanged);
            // 
            // btnConfirm
            // 
            this.btnConfirm.BackColor = System.Drawing.Color.Transparent;
            this.btnConfirm.Location = new System.Drawing.Point(72, 123);
            this.btnConfirm.Name = "btnConfirm";
            this.btnConfirm.Size = new System.Drawing.Size(75, 20);
            this.btnConfirm.TabIndex = 7;
            this.btnConfirm.Text = "Confirm";
            this.btnConfirm.UseVisualStyleBackColor = false;
            this.btnConfirm.Click += new System.EventHandler(this.btnConfirm_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.Transparent;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(160, 123);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 20);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            // 
            // cmbFieldType
            // 
            this.cmbFieldType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFieldType.Location = new System.Drawing.Point(75, 60);
            this.cmbFieldType.Name = "cmbFieldType";
            this.cmbFieldType.Size = new System.Drawing.Size(88, 20);
            this.cmbFieldType.TabIndex = 9;
            this.cmbFieldType.SelectedIndexChanged += new System.EventHandler(this.cmbFieldType_SelectedIndexChanged);
            // 
            // chkIsNull
            // 
            this.chkIsNull.Location = new System.Drawing.Point(163, 90);
            this.chkIsNull.Name = "chkIsNull";
            this.chkIsNull.Size = new System.Drawing.Size(114, 24);
            this.chkIsNull.TabIndex = 10;
            this.chkIsNull.Text = "Can be empty";
            // 
            // FmFieldProperty
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.ClientSize = new System.Drawing.Size(296, 168);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.chkIsNull);
            this.Controls.Add(this.cmbFieldType);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnConfirm);
            this.Controls.Add(this.txtLen);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chkAuto);
            this.Name = "FmFieldProperty";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Field Information";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
        #region 事件响应
        /// <summary>
        /// This runs for every selection change, including those made by the constructor and
        /// BindField, and keeps the length box and auto checkbox in line with the chosen type.
        /// </summary>
        private void cmbFieldType_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            Will.Trilobita.Builder.FieldInfo info=(Will.Trilobita.Builder.FieldInfo)cmbFieldType.SelectedItem;            
            try
            {
                // Auto-increment is offered only when the type supports it and the column has no
                // SavedName yet.
                if(info.AllowAuto && this.Field.Column.ExtendedProperties["SavedName"].ToString().Trim()=="")
                    this.chkAuto.Enabled=true;
                else
                {
                    this.chkAuto.Enabled=false;
                }

                if(info.AllowLenChange)
                {
                    this.txtLen.Enabled=true;
                    this.txtLen.Text=this.Field.Column.ExtendedProperties["DataLength"].ToString();
                    // A variable-length type keeps the column's stored length and falls back to
                    // the type default when that is blank, e.g. an empty DataLength with
                    // DefaultLen 50 shows "50".
                    if(this.txtLen.Text.Trim()=="")
                        this.txtLen.Text=info.DefaultLen.ToString();
                }
                else
                {
                    // A fixed-length type always shows its default length and locks the box.
                    this.txtLen.Enabled=false;
                    this.txtLen.Text=info.DefaultLen.ToString();
                }
            }
            catch
            {}
        }
        /// <summary>
        /// Values are applied to the column one by one. If a setter throws, the message is shown
        /// and the dialog stays open, but the properties set before it keep their new values.
        /// </summary>
        private void btnConfirm_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.Field.Column.AllowDBNull=this.chkIsNull.Checked;
                this.Field.Column.AutoIncrement=this.chkAuto.Checked;

                this.Field.Column.ColumnName=this.txtName.Text;
                this.Field.Column.ExtendedProperties["DataLength"]=this.txtLen.Text;
                // With a DropDownList combo, Text is the selected FieldInfo's display text, which
                // BindField later compares against DataType.
                this.Field.Column.ExtendedProperties["TypeName"]=this.cmbFieldType.Text;
            
                this.DialogResult=DialogResult.OK;
                this.Close();
            }
            catch(Exception ex)
            {
                Will.Trilobita.Controls.MessageBox.Show(ex.Message);
            }
        }

        private void chkAuto_CheckedChanged(object sender, System.EventArgs e)
        {
            // An auto-increment column cannot allow empty values, so chkIsNull is cleared and
            // locked; a primary key stays locked.
            if(chkAuto.Checked)
            {
                this.chkIsNull.Checked=false;
                this.chkIsNull.Enabled=false;
            }
            else
                this.chkIsNull.Enabled=!this.Field.IsPrimary;
        }
        #endregion
    }
}
