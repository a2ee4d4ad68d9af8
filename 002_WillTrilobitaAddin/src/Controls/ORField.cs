/*
 * A row control that draws one DataColumn as a 186 by 20 strip: tree connector lines, a key icon,
 * the trimmed column name, the trimmed type name and a nullable checkbox. The column's pending
 * change is kept as a marker string in its "OperType" extended property. The constructor reads
 * that marker into OperType, the menu handlers write both back together, and OnPaint and SQL read
 * OperType to pick a background colour and a verb. A right click builds a menu for editing
 * properties, deleting, restoring or adding a column. Adding creates a sibling ORField whose
 * column joins the same DataTable and whose control joins the same parent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Will.Trilobita.Addin.Forms ;
using Will.Trilobita.Builder ;
using System.Data;

namespace Will.Trilobita.Addin.Controls
{ 
    public class ORField : Panel
	{//自定义控件
		private System.Windows.Forms.ImageList ilist;
		private System.Windows.Forms.CheckBox chkIsEmpty;
		private System.ComponentModel.IContainer components;	

		/// <summary>
		/// One ToolTip is shared by every ORField, and each handler sets the text for a single
		/// control.
		/// </summary>
		static ToolTip tooTip =new ToolTip();//提示
		/// <summary>
		/// Kept in step with the column's "OperType" marker, so any new ORField built over the same
		/// column starts in the same state.
		/// </summary>
		internal FieldOper OperType=FieldOper.None ;
 
 
		private DataColumn _Column=null ;
		/// <summary>
		/// OnPaint draws key image 0 when true and image 1 when false.
		/// </summary>
		private bool _IsPrimary=true;
		 
		public ORField(DataColumn AColumn,bool AIsPrimary)
		{
			InitializeComponent();
			_Column  = AColumn ;
			this.Height=20;
			this.Width =186;

			this.Controls.Add(chkIsEmpty);
			// At x=171 the checkbox sits between the vertical grid lines drawn at 167 and 185.
			chkIsEmpty.Location =new Point (171,-3);
			chkIsEmpty.Visible =true;

			_IsPrimary =AIsPrimary;
			// The row's left edge lines up with the static TableHeader.location X.
			this.Left=TableHeader.location.X ;
			
			// The column must already carry an "OperType" entry, because ToString is called on the
			// lookup result; mAddNew_Click seeds it with an empty string.
			string s= _Column.ExtendedProperties ["OperType"].ToString().Trim();
			// Any marker other than the three listed, including an empty one, maps to None.
			switch(s)
			{
				case "1>1":
					OperType=FieldOper.AddNew ; break;
				case "1=1":
					OperType=FieldOper.Update ;break;
				case "1<1":
					OperType=FieldOper.Delete ;break;
				default:
					OperType=FieldOper.None ;break;
			}

			// The whole strip is user-painted and double-buffered, because OnPaint redraws every
			// element each time.
			this.SetStyle (ControlStyles.UserPaint ,true);
			this.SetStyle (ControlStyles.AllPaintingInWmPaint ,true);
			this.SetStyle (ControlStyles.DoubleBuffer ,true);
		}

		/// <summary>
		/// Returns the verb for the pending change, or an empty string when OperType is None.
		/// </summary>
		public string SQL
		{
			get
			{
				switch(OperType)
				{
					case FieldOper.AddNew :
						return "Insert" ;
						 
					case FieldOper.Update :
						return "Update" ;
					 
					case FieldOper.Delete :
						return "Delete" ;
					 
					default:
						return "";
				}
			}
		}

		internal DataColumn Column
		{
			get
			{
				return this._Column ;
			}
		}

		internal bool IsPrimary 
		{
			get
			{
				return this._IsPrimary ;
			}
			set
			{
				this._IsPrimary  =value ;
				// Repaints the child controls as well, so the key icon switches to match.
				Invalidate(true);
			}
		}

		/// <summary>
		/// When true, OnPaint uses yellow in place of the colour for the current state.
		/// </summary>
		private bool IsOn=false ;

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
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ORField));
			this.ilist = new System.Windows.Forms.ImageList(this.components);
			this.chkIsEmpty = new System.Windows.Forms.CheckBox();
			// 
			// ilist
			// 
			this.ilist.ImageSize = new System.Drawing.Size(16, 16);
			this.ilist.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilist.ImageStream")));
			this.ilist.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// chkIsEmpty
			// 
			this.chkIsEmpty.BackColor = System.Drawing.Color.Transparent;
			this.chkIsEmpty.Enabled = false;
			this.chkIsEmpty.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkIsEmpty.Location = new System.Drawing.Point(99, 17);
			this.chkIsEmpty.Name = "chkIsEmpty";
			this.chkIsEmpty.TabIndex = 0;
			
			// 
			// ORField
			//
			 
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ORField_MouseUp);
			this.MouseEnter += new System.EventHandler(this.ORField_MouseEnter);
			this.MouseLeave += new System.EventHandler(this.ORField_MouseLeave);

		}
		#endregion

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			// The background shows the pending change, so each state gets its own colour.
			switch(this.OperType)
			{					
				case FieldOper.AddNew :
					this.BackColor =Color.Bisque;break;				 
				case FieldOper.Update :
					this.BackColor =Color.LightGoldenrodYellow;break;				 
				case FieldOper.Delete :
					this.BackColor =Color.Honeydew ;break;
				default:
					this.BackColor=Color.Transparent ;break;
			}
			// The highlight takes precedence over the state colour.
			if (IsOn)
				this.BackColor=Color.Yellow ;

			Color clLine=Color.LightGray;
			Color clText=Color.Black;
 
			// The connector is a vertical line at x=7 and a horizontal line at y=10 out to x=16.
			// Each one is paired with a WhiteSmoke line one pixel over.
			e.Graphics .DrawLine(new Pen (clLine,1),new Point (7,0),new Point (7,20 ));
			e.Graphics .DrawLine(new Pen (Color.WhiteSmoke,1),new Point (8,0),new Point (8,20 ));
			e.Graphics .DrawLine(new Pen (clLine,1),new Point (7,10),new Point (16,10));
			e.Graphics .DrawLine(new Pen (Color.WhiteSmoke,1),new Point (8,11),new Point (16,11 ));
			
			int i=0;
			if (!IsPrimary)
				i=1;
			e.Graphics .DrawImage (ilist.Images[i] ,new Point (20,0)) ;


			// Names longer than 12 characters are cut to 12 and followed by "..", so
			// "CustomerAddress1" is drawn as "CustomerAddr..".
			string f =Column.ColumnName ;
			if (f.Length >12)
				f=f.Substring (0,12)+"..";
			e.Graphics .DrawString (f,this.Font,new SolidBrush (clText),40.0F,2.5F);
			 
			// The type name is cut to 5 characters, so "varchar" shows as "varch". The column must
			// carry a "TypeName" entry.
			f=Column.ExtendedProperties["TypeName"].ToString() ;			 
			if (f.Length >5)
				f=f.Substring (0,5);
			e.Graphics .DrawString (f ,this.Font,new SolidBrush(clText),129.0F,2.5F);
			// The checkbox is disabled in InitializeComponent, so it only mirrors AllowDBNull and
			// is set again on every paint.
			if (Column.AllowDBNull)
				chkIsEmpty.Checked =true;
			else
				chkIsEmpty.Checked =false;
			//画表格
			e.Graphics.DrawLine(Pens.Gainsboro,new Point (16,18),new Point(186,18));//底线
			// The separators at x=37, 127 and 167 divide the icon, name, type and checkbox cells.
			e.Graphics.DrawLine(Pens.Gainsboro,new Point (37,18),new Point(37,5));//竖
			e.Graphics.DrawLine(Pens.Gainsboro,new Point (127,18),new Point(127,5));//竖
			e.Graphics.DrawLine(Pens.Gainsboro,new Point (167,18),new Point(167,5));//竖

			e.Graphics.DrawLine(Pens.Gainsboro,new Point (185,18),new Point (185,5));//竖
		}


		#region  事件
		private void ORField_MouseUp(object sender, MouseEventArgs e)
		{
			  
			if( e.Button ==MouseButtons .Right )
			{
				// A new menu is built on every right click, so its items always match the current
				// OperType.
				ContextMenuStrip menu=new ContextMenuStrip ();
				ToolStripMenuItem miProperry ;
				ToolStripMenuItem miCancel;
				ToolStripMenuItem miCreate ;
				ToolStripMenuItem miDelCancel;

				// Rows not marked Delete get Property and Delete, and Update rows also get
				// Restore. Delete rows get only Restore. Every row gets New.
				if (OperType!=FieldOper.Delete )
				{
					miProperry=new ToolStripMenuItem("Property",this.ilist.Images[2]  );
					miCancel=new ToolStripMenuItem("Delete",this.ilist.Images[3]  );
										
					miProperry.Click +=new EventHandler(this.mProperty_Click);
					miCancel .Click +=new EventHandler(this.mDel_Click);
					
					menu .Items .Add (miProperry);
					menu .Items .Add (miCancel);

					if (OperType ==FieldOper.Update )
					{
						// On an updated row, Restore goes through mBackUpdate_Click, which also
						// calls DbProvider; on a deleted row, Restore only clears the marker.
						miDelCancel=new ToolStripMenuItem("Restore",this.ilist.Images[5]  );
						miDelCancel.Click +=new EventHandler(this.mBackUpdate_Click);
						menu .Items .Add (miDelCancel);
					}

				}
				else
				{
					miDelCancel=new ToolStripMenuItem("Restore",this.ilist.Images[5]  );
					miDelCancel.Click +=new EventHandler(this.mBack_Click);
					menu .Items .Add (miDelCancel);					
				}
				miCreate=new ToolStripMenuItem("New",this.ilist.Images[4]   );
				miCreate.Click +=new EventHandler(this.mAddNew_Click);
				menu.Items.Add (miCreate);
				menu.Show (this, new Point(e.X,e.Y));
			
			}
		}


		private void mProperty_Click(object sender,EventArgs e)
		{			
			FmFieldProperty fm=new FmFieldProperty ();
			fm.BindField (this);
			if (fm.ShowDialog()==DialogResult .OK )
			{
				// Only None or Update becomes Update, so a new column keeps its AddNew state and a
				// deleted one stays deleted.
				if (OperType !=FieldOper.AddNew  && OperType !=FieldOper.Delete )
				{
					OperType =FieldOper.Update ;				
					this.Column .ExtendedProperties ["OperType"] ="1=1";
				}
				tooTip.SetToolTip  (this,"The field is in Update status");
				this.Invalidate ();
 
			}
			// The dialog is disposed whether or not it returned OK.
			fm.Dispose ();
		}

		private void mDel_Click(object sender,EventArgs e)
		{
			if (Will.Trilobita.Controls.MessageBox.Show ("Tip",
				"Delete Field?",MessageBoxButtons.YesNo)==DialogResult.Yes )
			{
				// A column that was only added here is removed from its table, and its row is
				// removed and disposed instead of being marked.
				if (OperType ==FieldOper.AddNew )
				{
					this.Column .Table .Columns .Remove (this.Column);
					
					this.Parent.Controls.Remove(this);
					this.Dispose();
				}
				else
				{
					// A column that already existed stays in the table and is only marked, so the
					// change can be undone with Restore.
					OperType =FieldOper.Delete ;
					this.Column .ExtendedProperties ["OperType"] ="1<1";
					tooTip.SetToolTip  (this,"The field is in Delete status");
					this.Invalidate ();
				}
			}
		}
		
		private void mAddNew_Click(object sender,EventArgs e)
		{
			// The new column is seeded with every extended property key, so the lookups in the
			// constructor and in OnPaint find an entry. The empty OperType maps to None until OK.
			DataColumn col=new DataColumn ();
			col.ExtendedProperties.Add ("DataLength","");
			col.ExtendedProperties.Add ("TypeName","");
		
			col.ExtendedProperties.Add ("SavedName","");
			col.ExtendedProperties.Add ("SavedType","");
			col.ExtendedProperties.Add ("SavedLen","");
			col.ExtendedProperties.Add ("SavedIsNull","");
			col.ExtendedProperties.Add ("SaveAuto","");
			col.ExtendedProperties.Add ("OperType","");
			
			FmFieldProperty fm=new FmFieldProperty ();
			// The row is created before the dialog opens so the dialog can bind to it. It starts
			// as a non-primary column.
			ORField myField=new ORField (col,false);
			fm.BindField (myField);
			if (fm.ShowDialog()==DialogResult .OK )
			{
				// Only on OK are the column and the row attached, to this row's table and to its
				// parent.
				this.Column .Table.Columns.Add (col);
				this.Parent.Controls .Add (myField);
				
				// Sets the new row at index 1 in the parent's controls, which fixes where it falls
				// in the top docking order.
				this.Parent.Controls.SetChildIndex (myField,1);

				myField.Column.ExtendedProperties ["OperType"]="1>1";
				myField.OperType =FieldOper.AddNew ;
				tooTip.SetToolTip  (myField,"The field is in Create status");
				myField.Dock =DockStyle.Top ;
				myField.Visible=true;
				myField.Invalidate ();
			}
			else
			{
				// On cancel, both the column and the row are discarded.
				col.Dispose ();
				myField.Dispose();
			}
			fm.Dispose ();
		}

		private void mBack_Click (object sender, EventArgs e)
		{
			// Clearing the marker to empty makes any later constructor read None.
			OperType =FieldOper.None ;
			tooTip.SetToolTip  (this,"The field has been restored");
			this.Column .ExtendedProperties ["OperType"] ="";
			this.Invalidate ();
		}

		private void mBackUpdate_Click (object sender, EventArgs e)
		{
			
			// The provider is asked to restore the column's table before the local state is
			// cleared.
			DbProvider.Instance.RestoreTable (Column);
			OperType =FieldOper.None ;			
			this.Column .ExtendedProperties ["OperType"] ="";
			this.Invalidate ();
		}

		/// <summary>
		/// The mouse enter and leave handlers are wired up but do nothing.
		/// </summary>
		private void ORField_MouseEnter(object sender, EventArgs e)
		{
		}

		private void ORField_MouseLeave(object sender, EventArgs e)
		{
		}
		#endregion


	}
}
