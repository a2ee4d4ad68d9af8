/*
 * Draws one database table as a narrow strip with an icon and its name, tied to a tree node whose
 * Tag holds the DataTable. The strip's width is recomputed from the measured name both when it is
 * built and on every paint. A right-click menu leads to handlers that work through the shared
 * Builder.DbProvider.Instance and the project in VSPlugIn.MyProject: they regenerate and open
 * code, rename the table and delete it. Only the instance held in the static FocusTable also
 * offers the key dialogs. After either key dialog returns OK, the parent node is selected and then
 * this node again.
 */
namespace Will.Trilobita.Addin.Controls
{
	using System;
	using System.IO;
	using System.Drawing;
	using System.Data;
	using System.Windows.Forms;
	using System.ComponentModel;
	using Will.Trilobita.Addin.Forms;

	/// <summary>
	/// Summary description for Table.
	/// </summary>
	public class Table : Panel
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList ilist;
		private System.Windows.Forms.PictureBox pTable;
		/// <summary>
		/// Optional panel that a double-click shows or hides; while it is null, a double-click
		/// selects the bound tree node instead.
		/// </summary>
		public Panel FieldPanel=null;
		private TreeNode _BindNode=null;
		/// <summary>
		/// Shared by every instance; only the instance equal to it gets the primary and foreign key
		/// entries on right-click.
		/// </summary>
		internal static Table FocusTable=null;
		/// <summary>
		/// Used both to measure and to draw the name; this instance owns it and releases it in
		/// Dispose.
		/// </summary>
		private System.Drawing.Font f=new Font("Impact",10,FontStyle.Regular);
		private string TableName="";

		/// <summary>
		/// Defaut Constructor
		/// </summary>
		public Table()
		{
			TableName="MyTable";
			// With UserPaint, AllPaintingInWmPaint and DoubleBuffer all set, Table_Paint draws the
			// whole strip into an off-screen buffer, which avoids flicker.
			this.SetStyle(ControlStyles.UserPaint,true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint,true);
			this.SetStyle(ControlStyles.DoubleBuffer,true);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="AName">Default Name</param>
		/// <param name="ANode">Bound Tree Node</param>
		public Table(string AName,TreeNode ANode)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			TableName=AName;
			_BindNode=ANode;
			// A 1x1 scratch bitmap supplies a Graphics for MeasureString before the control is
			// shown. Width is the measured name plus 20: a name measuring 80.4 pixels rounds to
			// 80, giving a width of 100.
			Bitmap bitmap1 = new Bitmap(1,1,System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			Graphics g1 = Graphics.FromImage(bitmap1);
			SizeF size=g1.MeasureString(TableName,f);
			this.Width=Convert.ToInt32(size.Width)+20;
			g1.Dispose();
			bitmap1.Dispose();
		}

		/// <summary>
		/// Get Tree Node
		/// </summary>
		public TreeNode BindNode
		{
			get
			{
				return _BindNode;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// The font is created by this instance, so it is disposed together with the
				// designer components.
				f.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows.Forms Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Table));
			this.pTable = new System.Windows.Forms.PictureBox();
			this.ilist = new System.Windows.Forms.ImageList(this.components);
			((System.ComponentModel.ISupportInitialize)(this.pTable)).BeginInit();
			this.SuspendLayout();
			// 
			// pTable
			// 
			this.pTable.Image = ((System.Drawing.Image)(resources.GetObject("pTable.Image")));
			this.pTable.Location = new System.Drawing.Point(17, 17);
			this.pTable.Name = "pTable";
			this.pTable.Size = new System.Drawing.Size(16, 16);
			this.pTable.TabIndex = 0;
			this.pTable.TabStop = false;
			this.pTable.Visible = false;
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
			// 
			// Table
			// 
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.pTable);
			this.Size = new System.Drawing.Size(120, 24);
			this.DoubleClick += new System.EventHandler(this.Table_DoubleClick);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.Table_Paint);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Table_MouseUp);
			((System.ComponentModel.ISupportInitialize)(this.pTable)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void Table_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Bitmap bitmap1 = new Bitmap(1,1,System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			Graphics g1 = Graphics.FromImage(bitmap1);
			// Measuring again on each paint lets a rename take effect on the next Invalidate.
			SizeF size=g1.MeasureString(TableName,f);
			this.Width=Convert.ToInt32(size.Width)+20;
			g1.Dispose();
			bitmap1.Dispose();
			e.Graphics.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			Color cl=Color.Gray;
			Color cl2=Color.DimGray;
			Pen p=new Pen(cl,1);
			// A gray line on the last pixel row forms the bottom border. The hidden pTable only
			// supplies the icon drawn at 0,0, and the name starts at x=18 so it clears the
			// 16-pixel icon.
			e.Graphics.DrawLine(p,0,this.Height-1,this.Width,this.Height-1);
			e.Graphics.DrawImage(this.pTable.Image,0,0);
			e.Graphics.DrawString(TableName,f,new SolidBrush(cl2),new PointF(18,2));
		}

		private void Table_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button==MouseButtons.Right)
			{
				ContextMenuStrip cms=new ContextMenuStrip();
				// Menu icons come from ilist indexes 0 to 5 in the order the items appear, so the
				// image list must hold at least six images. A new menu is built on every
				// right-click.
				ToolStripMenuItem mSync=new ToolStripMenuItem("Refresh Code",ilist.Images[0]);
				mSync.Click+=new EventHandler(mSync_Click);
				ToolStripMenuItem mViewCode=new ToolStripMenuItem("View Code",ilist.Images[1]);
				mViewCode.Click+=new EventHandler(mCheckCode_Click);
				cms.Items.Add(mSync);
				cms.Items.Add(mViewCode);
				ToolStripSeparator tss=new ToolStripSeparator();
				ToolStripMenuItem mUpdate=new ToolStripMenuItem("Change Table Name",ilist.Images[2]);
				mUpdate.Click+=new EventHandler(mUpdate_Click);
				ToolStripMenuItem mDelete=new ToolStripMenuItem("Delete Table",ilist.Images[3]);
				mDelete.Click+=new EventHandler(mDelete_Click);
				cms.Items.AddRange(new ToolStripItem[]{tss,mUpdate,mDelete});
				// The key entries appear only when this strip is the focused table.
				if(this==Table.FocusTable)
				{
					ToolStripSeparator tss2=new ToolStripSeparator();
					ToolStripMenuItem mKey=new ToolStripMenuItem("Set Primary Key",ilist.Images[4]);
					mKey.Click+=new EventHandler(mKey_Click);
					ToolStripMenuItem mFKey=new ToolStripMenuItem("Set Foreign Key",ilist.Images[5]);
					mFKey.Click+=new EventHandler(mFKey_Click);
					cms.Items.AddRange(new ToolStripItem[]{tss2,mKey,mFKey});
				}
				cms.Show(this,new Point(e.X,e.Y));
			}
		}

		private void mCheckCode_Click(object sender, System.EventArgs e)
		{
			EnvDTE.ProjectItem fitem=null;
			try
			{
				// Generated code sits in the project folder Trilobita under the table's name plus
				// .cs. A missing folder or file ends up in the catch and is shown as a message.
				fitem=VSPlugIn.MyProject.ProjectItems.Item("Trilobita");
				EnvDTE.ProjectItem item=fitem.ProjectItems.Item(this.TableName+".cs");
				EnvDTE.Window win=item.Open(EnvDTE.Constants.vsViewKindTextView);
				win.Visible=true;
				win.Activate();
			}
			catch(System.Exception error)
			{
				Will.Trilobita.Controls.MessageBox.Show("View Code Error:"+error.Message);
			}
		}

		private void mSync_Click(object sender, System.EventArgs e)
		{
			SyncTableCode();
		}

		private void SyncTableCode()
		{
			try{
				// Code is generated only after the table has a primary key; a null or empty key
				// array stops here with a message.
				if(Builder.DbProvider.Instance.GetTable(TableName).PrimaryKey==null || Builder.DbProvider.Instance.GetTable(TableName).PrimaryKey.Length==0)
				{
					Will.Trilobita.Controls.MessageBox.Show("Please set primary key for the table");return;
				}
				// When the root namespace can't be read, the namespace stays Will.Trilobita;
				// otherwise it is the root namespace plus .Trilobita. With no open project, the
				// method returns from inside the try.
				string DefaultSpace="Will.Trilobita";
				try
				{
					if(VSPlugIn.MyProject==null){Will.Trilobita.Controls.MessageBox.Show("Open your project first");return;}
					DefaultSpace=VSPlugIn.MyProject.Properties.Item("RootNamespace").Value.ToString().Trim()+".Trilobita";
				}
				catch{}
				// The Trilobita folder under the current directory is deleted and created again,
				// so each export starts in an empty folder.
				string p=Environment.CurrentDirectory+"\\Trilobita";
				if(Directory.Exists(p))Directory.Delete(p,true);
				Directory.CreateDirectory(p);
				// The namespace and output path are set on the shared provider before
				// ExportSingleTable is called.
				Builder.DbProvider.Instance.DefaultNameSpace=DefaultSpace;
				Builder.DbProvider.Instance.OutPutPath=p;
				Builder.DbProvider.Instance.ExportSingleTable(this.TableName.Trim());
				FileInfo[] fl=Builder.DbProvider.Instance.Files;
				if(fl!=null)
				{
					EnvDTE.ProjectItem fItem=null;
					try
					{
						// Item throws when the folder is missing; the exception is swallowed,
						// which leaves fItem null so that the folder is added below.
						fItem=VSPlugIn.MyProject.ProjectItems.Item("Trilobita");
					}
					catch{}
					if(fItem==null)
					{
						try
						{
							fItem=VSPlugIn.MyProject.ProjectItems.AddFolder("Trilobita",EnvDTE.Constants.vsProjectItemKindPhysicalFolder);
						}
						catch(System.Exception error)
						{
							Will.Trilobita.Controls.MessageBox.Show(error.Message);
						}
					}
					foreach(FileInfo fi in fl)
					{
						try
						{
							// An existing project item is deleted and then replaced by a copy. If
							// the lookup or the delete throws, the file is treated as new and only
							// copied. AddFromFileCopy copies the file into the project, so the
							// exported copy is deleted afterwards.
							fItem.ProjectItems.Item(fi.Name).Delete();
							fItem.ProjectItems.AddFromFileCopy(fi.FullName);
						}
						catch
						{
							fItem.ProjectItems.AddFromFileCopy(fi.FullName);
						}
						fi.Delete();
					}
				}
				try
				{
					// LocalPath is joined to the file name without a separator, so it must already
					// end in one. Failures while copying or referencing the engine DLL are
					// ignored.
					string Path=VSPlugIn.MyProject.Properties.Item("LocalPath").Value.ToString();
					System.IO.File.Copy(System.Environment.SystemDirectory+"\\TrilobitaEngine.dll",Path+"TrilobitaEngine.dll",true);
					((VSLangProj.VSProject)VSPlugIn.MyProject.Object).References.Add(Path+"TrilobitaEngine.dll");
				}
				catch{}
			}
			catch(System.Exception error)
			{
				Will.Trilobita.Controls.MessageBox.Show(error.Message);
			}
		}

		private void Table_DoubleClick(object sender, System.EventArgs e)
		{
			if(FieldPanel==null)
			{
				if(this.BindNode!=null)
				{
					this.BindNode.TreeView.SelectedNode=this.BindNode;
				}
			}
			else
			{
				if(FieldPanel.Visible)
					FieldPanel.Visible=false;
				else
					FieldPanel.Visible=true;
				// The parent repaints so that the change in the panel's visibility shows.
				this.Parent.Invalidate();
			}
		}

		private void mUpdate_Click(object sender, System.EventArgs e)
		{
			try
			{
				FmtableUpdate fu=new FmtableUpdate("Change Table Name",this.TableName);
				if(fu.ShowDialog()==DialogResult.OK)
				{
					// The provider renames the table first. If that throws, the strip and the tree
					// node keep the old name.
					Builder.DbProvider.Instance.UpdateTabelName(TableName,fu.TableName);
					this.TableName=fu.TableName;
					this.BindNode.Text=fu.TableName;
					this.Invalidate();
				}
				fu.Dispose();
			}
			catch(Exception error)
			{
				Will.Trilobita.Controls.MessageBox.Show(error.Message);
			}
		}

		private void mDelete_Click(object sender, System.EventArgs e)
		{
			try
			{
				// After the provider deletes the table, every control on the parent is cleared,
				// not only this strip, and then the tree node is removed.
				Builder.DbProvider.Instance.DeleteTable(this.TableName);
				this.Parent.Controls.Clear();
				this.BindNode.Remove();
			}
			catch(Exception error)
			{
				Will.Trilobita.Controls.MessageBox.Show(error.Message);
			}
		}

		private void mKey_Click(object sender, System.EventArgs e)
		{
			// The cast requires the bound node's Tag to be a DataTable.
			FmPrimaryKey fpk=new FmPrimaryKey((DataTable)this.BindNode.Tag);
			if(fpk.ShowDialog()==DialogResult.OK)
			{
				// Selecting the parent and then this node again makes the selection change and
				// return, even though this node was already selected.
				this.BindNode.TreeView.SelectedNode=BindNode.Parent;
				BindNode.TreeView.SelectedNode=BindNode;
			}
			fpk.Dispose();
		}

		private void mFKey_Click(object sender, System.EventArgs e)
		{
			FmFKey fpk=new FmFKey((DataTable)this.BindNode.Tag);
			if(fpk.ShowDialog()==DialogResult.OK)
			{
				this.BindNode.TreeView.SelectedNode=BindNode.Parent;
				// Uses the same parent-then-node reselection as the primary key handler.
				BindNode.TreeView.SelectedNode=BindNode;
			}
			fpk.Dispose();
		}
	}
}
