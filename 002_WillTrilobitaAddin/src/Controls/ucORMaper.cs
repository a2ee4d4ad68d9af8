/*
 * A WinForms control that lists database tables in a tree and draws the selected table with its
 * parent and child relations. LoadTables fills the tree from DbProvider's schema DataSet, tagging
 * each table node with its DataTable and loading a per-table flag from ADOConfig into
 * DataTable.DisplayExpression: "1>2" marks an excluded table, "1=1" an object-pool table.
 * Selecting a node rebuilds pnlDiagram, and right-click menus toggle the flags and persist them
 * under ProjectKey. Export first requires a primary key on each non-excluded table, then generates
 * source into a Trilobita folder, copies it into the active project and adds a reference.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections;
using System.IO;
namespace Will.Trilobita.Addin.Controls
{
	public class ucORMaper :System.Windows.Forms.UserControl
	{
		
		internal static ucORMaper ActiveORMaper=null;

		/// <summary>
		/// DataTable tagged on the selected node; set by AfterSelect, nulled by a click on empty
		/// tree space, and read by the menu handlers.
		/// </summary>
		DataTable SelTable =null;
		/// <summary>
		/// Table control for the selected table; each Relation on the diagram connects to it.
		/// </summary>
		Table SeTableControl=null;

		

		System.Collections.ArrayList Froms = new System.Collections.ArrayList();
		System.Collections.ArrayList Tos = new System.Collections.ArrayList();

		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.ImageList ilist;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.Panel pnlLeft;
		private System.Windows.Forms.TreeView tvTables;
		private System.Windows.Forms.Panel pnlTop;
		private System.Windows.Forms.Panel pnlPaint;
		private System.Windows.Forms.Panel pnlBot;
		private System.Windows.Forms.Panel pnlCenter;
		private System.Windows.Forms.Panel pnlCon;
		private System.Windows.Forms.Panel pnlDiagram;
		private System.Windows.Forms.Panel panel1;
		private ShawLabel BtnExport;
		private ShawLabel btnNew;
		private ShawLabel btnBack;
		private System.Windows.Forms.Panel pnlButton;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.TextBox txtConnString;
		private Will.Trilobita.Controls.Panel pnlConnect;
		private Will.Trilobita.Controls.Panel panel2;
		private Will.Trilobita.Controls.Panel panel3;
		internal System.Windows.Forms.CheckBox rdViewState;

		public ucORMaper()
		{
			// 该调用是 Windows.Forms 设计器所必需的。
			InitializeComponent();
			// Together these three styles make the control paint off-screen in its own WM_PAINT,
			// which avoids flicker on resize.
			this.SetStyle(ControlStyles.UserPaint,true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint,true);
			this.SetStyle(ControlStyles.DoubleBuffer,true);
			// The three ShawLabel buttons are built here, 88 px apart at x = 198, 286 and 374 on
			// pnlButton.
			btnNew = new ShawLabel();
			this.pnlButton.Controls.Add(btnNew);
			btnNew.Visible = true;
			btnNew.Location = new System.Drawing.Point(198, 7);
			btnNew.Name = "btnNew";
			btnNew.Size = new System.Drawing.Size(75, 20);
			btnNew.TabIndex = 8;
			btnNew.Text = "New Database";
			btnNew.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			btnNew.Click +=new EventHandler(lblNew_Click);
			BtnExport =new ShawLabel();
			this.pnlButton.Controls.Add(BtnExport);
			BtnExport.Visible = true;
			BtnExport.Location = new System.Drawing.Point(286, 7);
			BtnExport.Name = "BtnExport";
			BtnExport.Size = new System.Drawing.Size(75, 20);
			BtnExport.TabIndex = 9;
			BtnExport.Text = "Output C#";
			BtnExport.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			BtnExport.Click +=new EventHandler(lblExport_Click);
			btnBack = new ShawLabel();
			this.pnlButton.Controls.Add(btnBack);
			btnBack.Visible = true;
			btnBack.Location = new System.Drawing.Point(374, 7);
			btnBack.Name = "btnBack";
			btnBack.Size = new System.Drawing.Size(75, 20);
			btnBack.TabIndex = 10;
			btnBack.Text = "Refresh Database";
			btnBack.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			btnBack.Click +=new EventHandler(lblBack_Click);
			// InitializeComponent already checked this box, so the assignment raises no
			// CheckedChanged and writes nothing to ADOConfig.
			this.rdViewState.Checked=true;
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

		#region 组件设计器生成的代码
		/// <summary> 
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucORMaper));
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.ilist = new System.Windows.Forms.ImageList(this.components);
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.pnlLeft = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel2 = new Will.Trilobita.Controls.Panel();
			this.tvTables = new System.Windows.Forms.TreeView();
			this.pnlConnect = new Will.Trilobita.Controls.Panel();
			this.txtConnString = new System.Windows.Forms.TextBox();
			this.pnlTop = new System.Windows.Forms.Panel();
			this.pnlButton = new System.Windows.Forms.Panel();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.pnlPaint = new System.Windows.Forms.Panel();
			this.pnlBot = new System.Windows.Forms.Panel();
			this.rdViewState = new System.Windows.Forms.CheckBox();
			this.pnlCenter = new System.Windows.Forms.Panel();
			this.pnlCon = new System.Windows.Forms.Panel();
			this.panel3 = new Will.Trilobita.Controls.Panel();
			this.pnlDiagram = new System.Windows.Forms.Panel();
			this.pnlLeft.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.pnlConnect.SuspendLayout();
			this.pnlTop.SuspendLayout();
			this.pnlButton.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.pnlBot.SuspendLayout();
			this.pnlCenter.SuspendLayout();
			this.pnlCon.SuspendLayout();
			this.panel3.SuspendLayout();
			this.pnlDiagram.SuspendLayout();
			this.SuspendLayout();
			// 
			// ilist
			// 
			this.ilist.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilist.ImageStream")));
			this.ilist.TransparentColor = System.Drawing.Color.Transparent;
			this.ilist.Images.SetKeyName(0, "");
			this.ilist.Images.SetKeyName(1, "");
			this.ilist.Images.SetKeyName(2, "");
			this.ilist.Images.SetKeyName(3, "");
			this.ilist.Images.SetKeyName(4, "");
			this.ilist.Images.SetKeyName(5, "");
			this.ilist.Images.SetKeyName(6, "");
			this.ilist.Images.SetKeyName(7, "");
			this.ilist.Images.SetKeyName(8, "");
			this.ilist.Images.SetKeyName(9, "");
			this.ilist.Images.SetKeyName(10, "");
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 1000;
			// 
			// pnlLeft
			// 
			this.pnlLeft.Controls.Add(this.panel1);
			this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlLeft.Location = new System.Drawing.Point(0, 0);
			this.pnlLeft.Name = "pnlLeft";
			this.pnlLeft.Size = new System.Drawing.Size(208, 525);
			this.pnlLeft.TabIndex = 9;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.panel2);
			this.panel1.Controls.Add(this.pnlConnect);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(208, 525);
			this.panel1.TabIndex = 13;
			this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
			this.panel1.Resize += new System.EventHandler(this.panel1_Resize);
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(211)), ((System.Byte)(211)), ((System.Byte)(211)));
			this.panel2.Caption = "Database Tables";
			this.panel2.Controls.Add(this.tvTables);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.HasExpandButton = true;
			this.panel2.Image = null;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Padding = new System.Windows.Forms.Padding(2, 20, 2, 2);
			this.panel2.Size = new System.Drawing.Size(208, 422);
			this.panel2.TabIndex = 14;
			this.panel2.Text = "Database Tables";
			// 
			// tvTables
			// 
			this.tvTables.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.tvTables.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvTables.ImageIndex = 0;
			this.tvTables.ImageList = this.ilist;
			this.tvTables.Location = new System.Drawing.Point(2, 20);
			this.tvTables.Name = "tvTables";
			this.tvTables.SelectedImageIndex = 0;
			this.tvTables.Size = new System.Drawing.Size(204, 400);
			this.tvTables.TabIndex = 12;
			this.tvTables.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tvTables_MouseUp);
			this.tvTables.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvTables_AfterSelect);
			this.tvTables.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvTables_MouseDown);
			// 
			// pnlConnect
			// 
			this.pnlConnect.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(211)), ((System.Byte)(211)), ((System.Byte)(211)));
			this.pnlConnect.Caption = "Further Information";
			this.pnlConnect.Controls.Add(this.txtConnString);
			this.pnlConnect.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlConnect.HasExpandButton = true;
			this.pnlConnect.Image = null;
			this.pnlConnect.Location = new System.Drawing.Point(0, 422);
			this.pnlConnect.Name = "pnlConnect";
			this.pnlConnect.Padding = new System.Windows.Forms.Padding(2, 20, 2, 2);
			this.pnlConnect.Size = new System.Drawing.Size(208, 103);
			this.pnlConnect.TabIndex = 13;
			this.pnlConnect.Text = "Further Information";
			// 
			// txtConnString
			// 
			this.txtConnString.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtConnString.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtConnString.Location = new System.Drawing.Point(2, 20);
			this.txtConnString.Multiline = true;
			this.txtConnString.Name = "txtConnString";
			this.txtConnString.Size = new System.Drawing.Size(204, 81);
			this.txtConnString.TabIndex = 2;
			this.txtConnString.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// pnlTop
			// 
			this.pnlTop.Controls.Add(this.pnlButton);
			this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlTop.Location = new System.Drawing.Point(0, 0);
			this.pnlTop.Name = "pnlTop";
			this.pnlTop.Size = new System.Drawing.Size(800, 40);
			this.pnlTop.TabIndex = 8;
			// 
			// pnlButton
			// 
			this.pnlButton.Controls.Add(this.pictureBox1);
			this.pnlButton.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlButton.Location = new System.Drawing.Point(0, 0);
			this.pnlButton.Name = "pnlButton";
			this.pnlButton.Size = new System.Drawing.Size(800, 40);
			this.pnlButton.TabIndex = 13;
			this.pnlButton.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlButton_Paint);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(8, 6);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(144, 26);
			this.pictureBox1.TabIndex = 11;
			this.pictureBox1.TabStop = false;
			// 
			// pnlPaint
			// 
			this.pnlPaint.Location = new System.Drawing.Point(88, 56);
			this.pnlPaint.Name = "pnlPaint";
			this.pnlPaint.Size = new System.Drawing.Size(376, 28);
			this.pnlPaint.TabIndex = 8;
			this.pnlPaint.Visible = false;
			this.pnlPaint.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlPaint_Paint);
			// 
			// pnlBot
			// 
			this.pnlBot.Controls.Add(this.rdViewState);
			this.pnlBot.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlBot.Location = new System.Drawing.Point(0, 565);
			this.pnlBot.Name = "pnlBot";
			this.pnlBot.Size = new System.Drawing.Size(800, 35);
			this.pnlBot.TabIndex = 12;
			this.pnlBot.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlBot_Paint);
			// 
			// rdViewState
			// 
			this.rdViewState.BackColor = System.Drawing.Color.Transparent;
			this.rdViewState.Checked = true;
			this.rdViewState.CheckState = System.Windows.Forms.CheckState.Checked;
			this.rdViewState.Dock = System.Windows.Forms.DockStyle.Left;
			this.rdViewState.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.rdViewState.Location = new System.Drawing.Point(0, 0);
			this.rdViewState.Name = "rdViewState";
			this.rdViewState.Size = new System.Drawing.Size(144, 35);
			this.rdViewState.TabIndex = 1;
			this.rdViewState.Text = "是否适用WEBSERVICE";
			this.rdViewState.UseVisualStyleBackColor = false;
			this.rdViewState.Visible = false;
			this.rdViewState.CheckedChanged += new System.EventHandler(this.rdViewState_CheckedChanged);
			// 
			// pnlCenter
			// 
			this.pnlCenter.Controls.Add(this.pnlCon);
			this.pnlCenter.Controls.Add(this.pnlLeft);
			this.pnlCenter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlCenter.Location = new System.Drawing.Point(0, 40);
			this.pnlCenter.Name = "pnlCenter";
			this.pnlCenter.Size = new System.Drawing.Size(800, 525);
			this.pnlCenter.TabIndex = 13;
			// 
			// pnlCon
			// 
			this.pnlCon.Controls.Add(this.panel3);
			this.pnlCon.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlCon.Location = new System.Drawing.Point(208, 0);
			this.pnlCon.Name = "pnlCon";
			this.pnlCon.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
			this.pnlCon.Size = new System.Drawing.Size(592, 525);
			this.pnlCon.TabIndex = 13;
			// 
			// panel3
			// 
			this.panel3.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(211)), ((System.Byte)(211)), ((System.Byte)(211)));
			this.panel3.Caption = "Table Information";
			this.panel3.Controls.Add(this.pnlDiagram);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel3.HasExpandButton = true;
			this.panel3.Image = null;
			this.panel3.Location = new System.Drawing.Point(5, 0);
			this.panel3.Name = "panel3";
			this.panel3.Padding = new System.Windows.Forms.Padding(2, 20, 2, 2);
			this.panel3.Size = new System.Drawing.Size(587, 525);
			this.panel3.TabIndex = 6;
			this.panel3.Text = "Table Information";
			// 
			// pnlDiagram
			// 
			this.pnlDiagram.BackColor = System.Drawing.Color.White;
			this.pnlDiagram.Controls.Add(this.pnlPaint);
			this.pnlDiagram.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlDiagram.Location = new System.Drawing.Point(2, 20);
			this.pnlDiagram.Name = "pnlDiagram";
			this.pnlDiagram.Size = new System.Drawing.Size(583, 503);
			this.pnlDiagram.TabIndex = 5;
			this.pnlDiagram.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlDiagram_Paint);
			// 
			// ucORMaper
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pnlCenter);
			this.Controls.Add(this.pnlBot);
			this.Controls.Add(this.pnlTop);
			this.Name = "ucORMaper";
			this.Size = new System.Drawing.Size(800, 600);
			this.Load += new System.EventHandler(this.ucORMaper_Load);
			this.Resize += new System.EventHandler(this.ucORMaper_Resize);
			this.pnlLeft.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.pnlConnect.ResumeLayout(false);
			this.pnlConnect.PerformLayout();
			this.pnlTop.ResumeLayout(false);
			this.pnlButton.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.pnlBot.ResumeLayout(false);
			this.pnlCenter.ResumeLayout(false);
			this.pnlCon.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.pnlDiagram.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		private void tvTables_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Only table nodes carry a DataTable tag; the root has none, so selecting it leaves
			// SelTable null and the previous diagram stays.
			this.SelTable=(DataTable)tvTables.SelectedNode.Tag; 
			if(SelTable==null)return;
			Froms.Clear();
			Tos.Clear();
			// Removing and disposing one control at a time frees each control's handle, which
			// Controls.Clear alone would not do.
			while(this.pnlDiagram.Controls.Count>0)
			{
				Control FormControl = this.pnlDiagram.Controls[0];
				this.pnlDiagram.Controls.Remove(FormControl);
				FormControl.Dispose();
			}
			SeTableControl = new Table(SelTable.TableName,tvTables.SelectedNode);
			Table.FocusTable=SeTableControl;
			this.pnlDiagram.Controls.Add(SeTableControl );
			// Layout: selected table at x = 195, its field panel 45 px left at x = 150 and 205 px
			// wide, parents at x = 11, children at x = 380.
			SeTableControl.Left=195;
			SeTableControl.Top=40;
			System.Windows.Forms.Panel FieldPanel=new System.Windows.Forms.Panel();
			this.pnlDiagram.Controls.Add(FieldPanel );
			FieldPanel.Left=SeTableControl.Left-45;
			FieldPanel.Top=SeTableControl.Bottom+1;
			FieldPanel.Width=205;
			FieldPanel.Height=240;
			FieldPanel.Visible=true;
			System.Windows.Forms.Panel FieldList=new System.Windows.Forms.Panel();
			FieldPanel.Controls.Add(FieldList);
			FieldList.Dock=DockStyle.Fill;
			FieldList.AutoScroll=true;
			SeTableControl.FieldPanel=FieldPanel;
			TableHeader hea= new TableHeader(this.SelTable) ;
			FieldPanel.Controls.Add(hea);
			hea.Dock =DockStyle.Top;
			
			// Key membership is tested by DataColumn reference, so a column in PrimaryKey gets
			// ORField(col, true).
			DataColumn[] keys=SelTable.PrimaryKey;
			ORField f;
			foreach(DataColumn col in SelTable.Columns)
			{
				f=null;
				foreach(DataColumn key in keys)
				{
					if(key==col)
					{
						f = new ORField(col,true);
						break;
					}
				}
				if(f==null)f= new ORField(col,false);
				FieldList.Controls.Add(f);
				f.Dock=DockStyle.Top;
				f.Visible=true;
			}
			// Each parent is matched to a tree node by trimmed, upper-cased name; relationNode
			// stays null when nothing matches. With three parents their tops are 40, 80 and 120.
			int iParentsTop=40;if(SelTable.ParentRelations!=null && SelTable.ParentRelations.Count>0)
								   {
									   foreach(DataRelation rel in SelTable.ParentRelations)
									   {
										   DataTable dt = rel.ParentTable;
						
										   TreeNode relationNode=null;
										   foreach(TreeNode nde in tvTables.Nodes[0].Nodes)
										   {
											   if(((DataTable)nde.Tag).TableName.Trim().ToUpper()==dt.TableName.Trim().ToUpper())
											   {
												   relationNode = nde;
												   break;			
											   }
										   }
										   Table par=new Table(dt.TableName,relationNode);
										   par.Tag = dt;
										   this.pnlDiagram.Controls.Add(par);
										   par.Left=11;
										   par.Top=iParentsTop;
										   // If a Relation cannot be built, the message is shown,
										   // the parent table stays on the diagram and the loop
										   // goes on.
										   try
										   {
											   Relation rela = new Relation(par,SeTableControl,rel);
											   this.pnlDiagram.Controls.Add(rela);
											   rela.Visible=true;
										   }
										   catch(Exception ex)
										   {
											   Will.Trilobita.Controls.MessageBox.Show(ex.Message);
										   }
										   iParentsTop+=40;
									   }
								   }
			int iChildTop=40;
			// Mirrors the parent loop: children stack down the right column from 40 in 40 px
			// steps, with the selected table as the relation's first end.
			if(SelTable.ChildRelations.Count>0)
			{
				foreach(DataRelation rel in SelTable.ChildRelations)
				{
					DataTable dt = rel.ChildTable;
					TreeNode relationNode=null;
					foreach(TreeNode nde in tvTables.Nodes[0].Nodes)
					{
						if(((DataTable)nde.Tag).TableName.Trim().ToUpper()==dt.TableName.Trim().ToUpper())
						{
							relationNode = nde;
							break;			
						}
					}
					Table chld=new Table(dt.TableName,relationNode);
					chld.Tag = dt;
					this.pnlDiagram.Controls.Add(chld);
					chld.Left=380;
					chld.Top=iChildTop;
					try
					{
						Relation rela = new Relation(SeTableControl,chld,rel);
						this.pnlDiagram.Controls.Add(rela);
						rela.Visible=true;
					}
					catch(Exception ex)
					{
						Will.Trilobita.Controls.MessageBox.Show(ex.Message);
					}
					iChildTop+=40;
				}
			}
			// Passing true also repaints the child controls just added.
			this.pnlDiagram.Invalidate(true);
		}

		private void tvTables_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Selecting the node under the pointer lets a right-click act on that node; a click on
			// empty space clears SelTable so the menu offers nothing for table nodes.
			TreeNode nod = this.tvTables.GetNodeAt(e.X,e.Y);
			if(nod!=null)
				this.tvTables.SelectedNode = nod;
			else
				this.SelTable = null;
		}

		private void tvTables_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			ContextMenuStrip mnu = new System.Windows.Forms.ContextMenuStrip();
			if(e.Button!=MouseButtons.Right)
				return;
			// The root offers only New Table; a table node offers Exclude/Restore and, unless
			// excluded, the object-pool toggle.
			if(this.tvTables.SelectedNode==this.tvTables.Nodes[0])
			{
				ToolStripMenuItem mShowC = new ToolStripMenuItem("New Table",this.ilist.Images[4]);
				mShowC.Click +=new EventHandler(mAddTable_Click);
				mnu.Items.Add(mShowC);
			}
			else
			{
				if(SelTable==null)return;
				// The flag is a single value, so an excluded table gets no pool item and cannot be
				// both excluded and pooled.
				string strCaption=(SelTable.DisplayExpression=="1>2")?"Restore":"Exclude";
				ToolStripMenuItem mDis = new ToolStripMenuItem(strCaption,this.ilist.Images[3]);
				mDis.Click +=new EventHandler(mDisableTable_Click);
				mnu.Items.Add(mDis);
				if(SelTable.DisplayExpression!="1>2")
				{
					string strCap1=(SelTable.DisplayExpression=="1=1")?"Cancel Object Pool":"Create Object Pool";
					ToolStripMenuItem mobjPool = new ToolStripMenuItem(strCap1,this.ilist.Images[7]);
					mobjPool.Click +=new EventHandler(mObjPool_Click);
					mnu.Items.Add(mobjPool);
				}
			}
			mnu.Show(this.tvTables,new Point(e.X,e.Y));
		}

		private void pnlDiagram_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// WhiteSmoke bands at x 1–151 and 360–510 sit behind the parent and child columns;
			// three nested rectangles then form the border.
			e.Graphics.FillRectangle(Brushes.WhiteSmoke,1,1,150,pnlDiagram.Height);
			e.Graphics.FillRectangle(Brushes.WhiteSmoke,360,1,150,pnlDiagram.Height);
			e.Graphics.DrawString("Parents",this.Font,Brushes.Black,5,5);
			e.Graphics.DrawString("Children",this.Font,Brushes.Black,325,5);

			e.Graphics.SmoothingMode =SmoothingMode.HighQuality;
			e.Graphics.DrawRectangle(Pens.LightGray,0,0,pnlDiagram.Width-1,pnlDiagram.Height-1);
			e.Graphics.DrawRectangle(Pens.WhiteSmoke,1,1,pnlDiagram.Width-3,pnlDiagram.Height-3);
			e.Graphics.DrawRectangle(Pens.WhiteSmoke,2,2,pnlDiagram.Width-5,pnlDiagram.Height-5);
			this.tvTables.Invalidate(true);
		}

		internal void Clear()
		{
			tvTables.Nodes[0].Nodes.Clear();
		}

		/// <summary>
		/// The key ADOConfig keeps the table flags under: the open project's full name, or
		/// "InitProject" while no project is open.
		/// </summary>
		private static string ProjectKey
		{
			get
			{
				EnvDTE.Project Prj=VSPlugIn.MyProject;
				return Prj==null?"InitProject":Prj.FullName;
			}
		}

		internal void LoadTables()
		{

			try
			{
				txtConnString.Text = Will.Trilobita.Builder.DbProvider.Instance.ConnString;
				tvTables.Nodes.Clear();
				TreeNode root =new TreeNode("Database Information",0,0);
				tvTables.Nodes.Add(root);
				DataSet ds= Will.Trilobita.Builder.DbProvider.Instance.GetDbStruct();
				if(ds!=null)
				{
					// An empty schema returns with only the root node and leaves pnlDiagram as it
					// was.
					if(ds.Tables.Count==0)return;
					int imageIndex;
					TreeNode nd;
					foreach(DataTable dt in ds.Tables)
					{
						// DisplayExpression holds the stored flag for the table rather than a
						// display expression.
						dt.DisplayExpression=ADOConfig.Instance.GetFieldProperty(ProjectKey,dt.TableName);
						imageIndex=1;
						// Icon indices match the toggle handlers: 8 excluded, 10 pooled, 1
						// otherwise.
						switch(dt.DisplayExpression)
						{
							case "1>2":
								imageIndex=8;
								break;
							case "1=1":
								imageIndex=10;
								break;
							default:
								imageIndex=1;
								break;
						}
						nd = new TreeNode(dt.TableName,imageIndex,imageIndex);
						root.Nodes.Add(nd);
						nd.Tag = dt;	
					}
					tvTables.ExpandAll();
				}
				this.pnlDiagram.Controls.Clear();
			}
			catch(Exception ex)
			{
				// Any exception, from the provider or ADOConfig, is shown with an "Init Error:"
				// prefix; the tree may then hold only part of the tables.
				Will.Trilobita.Controls.MessageBox.Show("Init Error:"+ex.Message);
			}
		}

		private void lblNew_Click(object sender, System.EventArgs e)
		{
			NewDatabase();
		}
		private void NewDatabase()
		{
			Will.Trilobita.Addin.Forms.FmNewDb fm = new Will.Trilobita.Addin.Forms.FmNewDb();
			// Tables are reloaded only when the dialog returns OK.
			if(fm.ShowDialog()==DialogResult.OK)
			{
				this.LoadTables();
			}
		}
		private void mObjPool_Click(object sender, System.EventArgs e)
		{
			// Turning pooling off deletes the stored entry instead of storing an empty value; both
			// icon indices are set so the node looks the same selected or not.
			if(SelTable.DisplayExpression=="1=1")
			{
				SelTable.DisplayExpression="";
				ADOConfig.Instance.DeleteFieldProperty(ProjectKey,SelTable.TableName);
				TreeNode nd=tvTables.SelectedNode;
				tvTables.SelectedNode.SelectedImageIndex=1;
				nd.ImageIndex=1;
				
			}
			else
			{
				SelTable.DisplayExpression="1=1";
				ADOConfig.Instance.SetFieldProperty(ProjectKey,SelTable.TableName,"1=1");
				TreeNode nd=tvTables.SelectedNode;
				tvTables.SelectedNode.SelectedImageIndex=10;
				nd.ImageIndex=10;
			}
		}

		private bool CheckValidTable()
		{
			ArrayList invalidTables=new ArrayList();
			// With no table nodes, export is refused without a dialog.
			if(this.tvTables.Nodes[0].Nodes.Count==0)return false;
			foreach(TreeNode nd in this.tvTables.Nodes[0].Nodes)
			{
				DataTable dt=(DataTable)nd.Tag;
				// Excluded tables are skipped. Example: A has a key, B has none but is excluded, C
				// has none; only C is listed and export stops.
				if(dt.DisplayExpression !="1>2")
				{
					if(	dt.PrimaryKey==null ||	dt.PrimaryKey.Length==0)
						invalidTables.Add(dt);
				}
			}
			if(invalidTables.Count==0)
				return true;
			else
			{
				Will.Trilobita.Addin.Forms.FmExport fm = new Will.Trilobita.Addin.Forms.FmExport(invalidTables);
				fm.ShowDialog();
				return false;
			}
		}

		internal void SetTable(string ATableName)
		{
			if(this.tvTables.Nodes[0].Nodes.Count==0)return;
			foreach(TreeNode nd in this.tvTables.Nodes[0].Nodes)
			{
				// Names match trimmed and case-insensitively; setting SelectedNode raises
				// AfterSelect, which redraws the diagram. No match leaves the selection unchanged.
				if(nd.Text.Trim().ToUpper()==ATableName.ToUpper().Trim())
				{
					this.tvTables.SelectedNode = nd;
					break;
				}
			}
		}
		private void lblExport_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Returning here happens before the button is disabled; the finally block still
				// re-enables it.
				if(!CheckValidTable())return;
				this.BtnExport.Enabled = false;
				string strNameSpace="Will.Trilobita";
				try
				{
					// With RootNamespace "MyApp" this yields "MyApp.Trilobita"; any failure
					// reading the property keeps "Will.Trilobita".
					strNameSpace = VSPlugIn.MyProject.Properties.Item("RootNamespace").Value.ToString().Trim()+".Trilobita";
				}
				catch
				{
				}
				// The folder under the process's current directory is deleted recursively and
				// recreated, so files from an earlier export never carry over.
				string OutputFolder = System.Environment.CurrentDirectory+"\\Trilobita";
				if(System.IO.Directory.Exists(OutputFolder))
					System.IO.Directory.Delete(OutputFolder,true);
				System.IO.Directory.CreateDirectory(OutputFolder);
				Will.Trilobita.Builder.DbProvider.Instance.DefaultNameSpace = strNameSpace;
				Will.Trilobita.Builder.DbProvider.Instance.OutPutPath = OutputFolder;
				// DoEvents lets the disabled button repaint before the export runs.
				Application.DoEvents();
				Trilobita.Builder.DbProvider.Instance.ExportSourceFile(null);
				DirectoryInfo dir = new DirectoryInfo(OutputFolder);
				EnvDTE.ProjectItem prjItem=null;
				try
				{
					// Item throws when the folder is not in the project, so the failure is
					// swallowed and a null item leads to AddFolder.
					prjItem = VSPlugIn.MyProject.ProjectItems.Item("Trilobita");
				}
				catch
				{
				}
				if(prjItem==null)
						prjItem= VSPlugIn.MyProject.ProjectItems.AddFolder(dir.Name,EnvDTE.Constants.vsProjectItemKindPhysicalFolder);
				
				FileInfo[] files= dir.GetFiles();
				foreach(System.IO.FileInfo fi in files )
				{
					try
					{
						// An existing item of the same name is removed first so the copy replaces
						// it; the local file is then deleted, leaving the output folder empty.
						prjItem.ProjectItems.Item(fi.Name).Delete();
					}
					catch
					{
					}
					prjItem.ProjectItems.AddFromFileCopy(fi.FullName);
					fi.Delete();
				}
				AddRefrence();
			}
			catch(Exception ex)
			{
				Will.Trilobita.Controls.MessageBox.Show(ex.Message);
			}
			finally
			{
				this.BtnExport.Enabled = true;
			}
				
		}

		void AddRefrence()
		{
			// LocalPath is joined to the file name without a separator, so it must end with one.
			string localpath = VSPlugIn.MyProject.Properties.Item("LocalPath").Value.ToString();
			// TrilobitaEngine.dll is copied from the system directory, overwriting any copy
			// already in the project folder; a failure to add the reference is ignored.
			System.IO.File.Copy(System.Environment.SystemDirectory+"\\TrilobitaEngine.dll",localpath+"TrilobitaEngine.dll",true);
			try
			{
				((VSLangProj.VSProject)VSPlugIn.MyProject.Object).References.Add(localpath+"TrilobitaEngine.dll");
			}
			catch
			{
			}
		}

		private void lblBack_Click(object sender, System.EventArgs e)
		{
			LoadTables();
		}

		private void mDisableTable_Click(object sender, System.EventArgs e)
		{
			// Same toggle as the pool handler with "1>2"; excluding overwrites a "1=1" pool flag,
			// since one value holds both.
			if(SelTable.DisplayExpression=="1>2")
			{
				SelTable.DisplayExpression="";
				ADOConfig.Instance.DeleteFieldProperty(ProjectKey,SelTable.TableName);
				TreeNode nd=tvTables.SelectedNode;
				tvTables.SelectedNode.SelectedImageIndex=1;
				nd.ImageIndex=1;
				
			}
			else
			{
				SelTable.DisplayExpression="1>2";
				ADOConfig.Instance.SetFieldProperty(ProjectKey,SelTable.TableName,"1>2");
				TreeNode nd=tvTables.SelectedNode;
				tvTables.SelectedNode.SelectedImageIndex=8;
				nd.ImageIndex=8;
			}

		}

		private void pnlPaint_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		
			// Fonts and the hatch brush are created on each paint and disposed before returning.
			Font tm = new Font("Impact",10.0f);
			
			e.Graphics.DrawString("Share Code Zoon - O/R Maper",tm,Brushes.DimGray,170,9);
			HatchBrush hb = new HatchBrush(HatchStyle.NarrowHorizontal,Color.WhiteSmoke,Color.Gray);
			tm.Dispose();
			tm = new Font("Times New Roman",17.0f,FontStyle.Bold);
			e.Graphics.DrawString("Example Studio",tm,hb,1,0);
			tm.Dispose();
			hb.Dispose();

		}
		private void pnlBot_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			e.Graphics.DrawLine(Pens.WhiteSmoke,new Point(0,3),new Point(this.pnlBot.Width,3));
			e.Graphics.DrawLine(Pens.WhiteSmoke,new Point(0,4),new Point(this.pnlBot.Width,4));
			e.Graphics.DrawLine(Pens.LightGray,new Point(0,5),new Point(this.pnlBot.Width,5));
			// The light gray copy drawn 1 px left and 2 px lower than the black text gives it a
			// shadow.
			Font tm = new Font("Times New Roman",12.0f,FontStyle.Bold);
			e.Graphics.DrawString("Example Studio   2003-2005",tm,Brushes.LightGray,this.Width-200,12);
			e.Graphics.DrawString("Example Studio   2003-2005",tm,Brushes.Black,this.Width-199,10);
			tm.Dispose();
			
		}




		private void lblBlue_Click(object sender, System.EventArgs e)
		{
			// Convert.ToString turns the sender's Tag into the style string passed on with IsSave
			// true.
			string styleString = Convert.ToString(((Control)sender).Tag);
			DisplayStyle(styleString,true);

		}
		private void DisplayStyle(string strTmp,bool IsSave)
		{
			
		}

		private void ucORMaper_Load(object sender, System.EventArgs e)
		{
		
		}

		private void mAddTable_Click(object sender, System.EventArgs e)
		{
			Will.Trilobita.Addin.Forms.FmtableUpdate fm = new Will.Trilobita.Addin.Forms.FmtableUpdate("New Table","");
			if(fm.ShowDialog()==DialogResult.OK)
			{
				// On success the new node gets the plain icon and is selected, which raises
				// AfterSelect and draws the new table.
				DataTable dat=Will.Trilobita.Builder.DbProvider.Instance.AddTable(fm.TableName);
				if(dat!=null)
				{
					TreeNode tn =new TreeNode(fm.TableName,1,1);
					tn.Tag = dat;
					this.tvTables.Nodes[0].Nodes.Add(tn);
					tvTables.SelectedNode = tn;
				}
				else
				{
					Trilobita.Controls.MessageBox.Show("Create Error");
				}
			}
		}

		private void pnlButton_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode=SmoothingMode.HighQuality;
			// Three separator lines at y 33–35 run along the bottom of the 40 px button bar.
			g.DrawLine(Pens.LightGray,new Point(0,33),new Point(this.pnlButton.Width,33));
			g.DrawLine(Pens.WhiteSmoke,new Point(0,34),new Point(this.pnlButton.Width,34));
			g.DrawLine(Pens.WhiteSmoke,new Point(0,35),new Point(this.pnlButton.Width,35));
		}

		private void panel1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			// Each rectangle is 6 px narrower on the right, leaving a gap between the tree border
			// and the diagram column.
			g.DrawRectangle(Pens.LightGray,0,0,this.panel1.Width-1-6,this.panel1.Height-1);
			g.DrawRectangle(Pens.WhiteSmoke,1,1,this.panel1.Width-3-6,this.panel1.Height-3);
			g.DrawRectangle(Pens.WhiteSmoke,2,2,this.panel1.Width-5-6,this.panel1.Height-5);
		}

		private void panel1_Resize(object sender, System.EventArgs e)
		{
			tvTables.Left=3;
			tvTables.Top=3;
			// Keeps the tree 3 px inside the border: width is panel width minus 13 (6 gap, 7
			// border), so 208 gives 195.
			tvTables.Width=this.panel1.Width-7-6;
			tvTables.Height=this.panel1.Height-7;
		}

		private void rdViewState_CheckedChanged(object sender, System.EventArgs e)
		{
			// Saved under the project's full name rather than ProjectKey, so an open project is
			// needed here.
			ADOConfig.Instance.SetIsWebService(VSPlugIn.MyProject.FullName,rdViewState.Checked);
		}

		private void ucORMaper_Resize(object sender, System.EventArgs e)
		{
			// Passing true repaints the children too; pnlBot's text is placed from this.Width and
			// needs redrawing on each resize.
			this.Invalidate(true);
		}
	}
}
