/*
 * Dialog that gets a SQL Server connection string, either typed whole or built from server,
 * database, user and password fields. On Connect the string is given to DbProvider and stored for
 * the current project through ADOConfig. The dialog closes with OK only when both calls return.
 * Otherwise the error is shown in lblInfo and the dialog stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;
using Will.Trilobita.Builder ;

namespace Will.Trilobita.Addin.Forms
{
	public class FmNewDb : Will.Trilobita.Controls.GlassForm
	{
		private System.Windows.Forms.Label label1;
		private Will.Trilobita.Controls.Button btnOK;
		private Will.Trilobita.Controls.Button btnCancel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox txtServer;
		private System.Windows.Forms.TextBox txtDB;
		private System.Windows.Forms.TextBox txtUser;
		private System.Windows.Forms.TextBox txtPsd;
		private System.Windows.Forms.RadioButton rdSQL;
		private System.Windows.Forms.RadioButton rdCONN;
		private System.Windows.Forms.TextBox txtConn;
		private System.Windows.Forms.Label lblInfo;
		private System.ComponentModel.Container components = null;

		public FmNewDb()
		{
			InitializeComponent();          
			this.Invalidate(true);          
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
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
			this.label1 = new System.Windows.Forms.Label();
			this.btnOK =new Will.Trilobita.Controls.Button ();
			this.btnCancel = new Will.Trilobita.Controls.Button ();
			this.txtServer = new System.Windows.Forms.TextBox();
			this.txtDB = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtUser = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.txtPsd = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.rdSQL = new System.Windows.Forms.RadioButton();
			this.rdCONN = new System.Windows.Forms.RadioButton();
			this.txtConn = new System.Windows.Forms.TextBox();
			this.lblInfo = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(10, 60);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Server";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// btnOK
			// 
			this.btnOK.BackColor = System.Drawing.Color.Transparent;
			this.btnOK.Location = new System.Drawing.Point(68, 219);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(72, 20);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "Connect";
			this.btnOK.UseVisualStyleBackColor = false;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.BackColor = System.Drawing.Color.Transparent;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(172, 219);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(72, 20);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = false;
			// 
			// txtServer
			// 
			this.txtServer.Location = new System.Drawing.Point(68, 60);
			this.txtServer.Name = "txtServer";
			this.txtServer.Size = new System.Drawing.Size(177, 21);
			this.txtServer.TabIndex = 5;
			// 
			// txtDB
			// 
			this.txtDB.Location = new System.Drawing.Point(68, 85);
			this.txtDB.Name = "txtDB";
			this.txtDB.Size = new System.Drawing.Size(177, 21);
			this.txtDB.TabIndex = 7;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(12, 84);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(54, 23);
			this.label2.TabIndex = 6;
			this.label2.Text = "Database";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtUser
			// 
			this.txtUser.Location = new System.Drawing.Point(68, 111);
			this.txtUser.Name = "txtUser";
			this.txtUser.Size = new System.Drawing.Size(177, 21);
			this.txtUser.TabIndex = 9;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(26, 111);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(40, 23);
			this.label3.TabIndex = 8;
			this.label3.Text = "User";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtPsd
			// 
			this.txtPsd.Location = new System.Drawing.Point(68, 138);
			this.txtPsd.Name = "txtPsd";
			this.txtPsd.PasswordChar = '*';
			this.txtPsd.Size = new System.Drawing.Size(177, 21);
			this.txtPsd.TabIndex = 11;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(26, 138);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(40, 23);
			this.label4.TabIndex = 10;
			this.label4.Text = "Password";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// rdSQL
			// 
			this.rdSQL.AutoSize = true;
			this.rdSQL.Location = new System.Drawing.Point(68, 38);
			this.rdSQL.Name = "rdSQL";
			this.rdSQL.Size = new System.Drawing.Size(101, 16);
			this.rdSQL.TabIndex = 12;
			this.rdSQL.Text = "SQLSERVER2000";
			this.rdSQL.UseVisualStyleBackColor = true;						
			// 
			// rdCONN
			// 
			this.rdCONN.AutoSize = true;
			this.rdCONN.Checked = true;
			this.rdCONN.Location = new System.Drawing.Point(68, 165);
			this.rdCONN.Name = "rdCONN";
			this.rdCONN.Size = new System.Drawing.Size(107, 16);
			this.rdCONN.TabIndex = 13;
			this.rdCONN.TabStop = true;
			this.rdCONN.Text = "Connect String";
			this.rdCONN.UseVisualStyleBackColor = true;			
			// 
			// txtConn
			// 
			this.txtConn.Location = new System.Drawing.Point(68, 187);
			this.txtConn.Name = "txtConn";
			this.txtConn.Size = new System.Drawing.Size(177, 21);
			this.txtConn.TabIndex = 14;
			// 
			// lblInfo
			// 
			this.lblInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.lblInfo.Location = new System.Drawing.Point(4, 242);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(256, 42);
			this.lblInfo.TabIndex = 15;
			this.lblInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// FmNewDb
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.ClientSize = new System.Drawing.Size(265, 288);
			this.Controls.Add(this.lblInfo);
			this.Controls.Add(this.txtConn);
			this.Controls.Add(this.rdCONN);
			this.Controls.Add(this.rdSQL);
			this.Controls.Add(this.txtPsd);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.txtUser);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.txtDB);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtServer);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.label1);
			this.Name = "FmNewDb";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "SQLSERVER Connection";
			this.Load += new System.EventHandler(this.FmNewDb_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			string connstring="";
            // "Connect String" is checked by default. In that mode the text is used as typed, with
            // no checks, even if it is empty.
            if (rdCONN.Checked )
            {
                connstring = txtConn.Text.Trim();
            }
            else
            {
                // Server and database are required only when the string is built. The first
                // missing one is reported and the dialog stays open.
                if (txtServer.Text.Trim()=="")
                {
                    lblInfo.Text="Server Name Needed";
                    return ;
                }
                if (txtDB.Text.Trim()=="")
                {
                   lblInfo.Text="Database Name Needed";
                   return ;
                }

                // A blank user gives integrated security. For example, server "srv" and database
                // "Shop" give "Initial Catalog=Shop;Data Source=srv;Integrated Security=SSPI".
                // Field values are joined without trimming.
                connstring = "Initial Catalog="+txtDB.Text + ";Data Source="+txtServer.Text+";" +
                    (txtUser.Text.Trim()=="" ? "Integrated Security=SSPI"
                    : "User ID="+txtUser.Text+";Password="+txtPsd.Text   ) ;
             
            }
			// Each DoEvents call lets waiting window messages, such as label repaints, run between
			// the steps.
			Application.DoEvents  ();

            try
            {
               
                Application.DoEvents ();
                DbProvider .Instance .ConnString   =connstring ;
				Application.DoEvents  ();
			
				Application.DoEvents  ();
			
				Application.DoEvents  ();
               
               	// The string is stored under the full name of the current project. DialogResult is
               	// set to OK only after both calls return, which closes the modal dialog.
               	ADOConfig.Instance.SetADOString (VSPlugIn.MyProject.FullName,connstring);  
				Application.DoEvents  ();
                base.DialogResult = DialogResult.OK;
            }
            catch (System.Exception ex)
            {
                // Any exception from either call keeps the dialog open and shows its message.
                lblInfo.Text = "Error:" + ex.Message;              
            }
        }

        private void FmNewDb_Load(object sender, System.EventArgs e)
        {

        }

	}
}
