namespace Will.Trilobita.Addin.Forms
{
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using Will.Trilobita.Controls;
	/// <summary>
	/// Summary description for FmORMaper.
	/// </summary>
	public class FmORMaper : GlassForm
	{
		/// <summary>
		/// Docked to fill the form, so the mapping control resizes with the window.
		/// </summary>
		private Will.Trilobita.Addin.Controls.ucORMaper ucORMaper1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// This form only hosts the ucORMaper control and adds no behaviour of its own.
		/// </summary>
		public FmORMaper()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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
			this.ucORMaper1 = new Will.Trilobita.Addin.Controls.ucORMaper();
			this.Controls.Add(this.ucORMaper1);
			// 
			// ucORMaper1
			// 
			this.ucORMaper1.BackColor = System.Drawing.Color.White;
			this.ucORMaper1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ucORMaper1.Location = new System.Drawing.Point(0, 0);
			this.ucORMaper1.Name = "ucORMaper1";
			this.ucORMaper1.Size = new System.Drawing.Size(699, 326);
			this.ucORMaper1.TabIndex = 0;
			// 
			// FmORMaper
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(704, 352);
			this.Name = "FmORMaper";
			this.Text = "FmORMaper";

		}
		#endregion

	}
}
