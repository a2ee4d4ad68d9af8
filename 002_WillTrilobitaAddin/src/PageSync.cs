/*
 * Add-in command that refreshes generated code for the class selected in the editor, when the
 * class name matches a table known to DbProvider. doQueryStatus enables the command only for such
 * a class. doExec sets the namespace and output folder, and exports the table unless the project
 * is a web service. It then merges the files from DbProvider.Files into the project folder that
 * holds the class.
 */
using System;
using Microsoft.VisualStudio.CommandBars ;
using System.Windows.Forms ;
using Will.Trilobita.Builder ;
using System.IO ;

namespace Will.Trilobita.Addin
{
	public class PageSync : VSPlugIn
	{//同步命令
		#region Constructor

		public override string  cmdName 
		{
			get 
			{
				return "PageSync";
			}
		}

		public override string  qualifiedName 
		{
			get 
			{
				return "Trilobita.Connect.PageSync";
			}
		}

		public override string  longDescription 
		{
			get 
			{
				return "Fabrikam Software ORMaper Table Refresh";
			}
		}


		public override int position 
		{
			get
			{
				return 1 ;
			}
		}
   

		public override int iconId 
		{
			get 
			{
				return 98;
			}
		}
		public PageSync (EnvDTE._DTE applicationDTE, EnvDTE.AddIn addInInstance): base(applicationDTE, addInInstance)
		{
			this._shortDescription = "Refresh The Table";
		}


		#endregion

		#region Core Sub Routines

		protected override EnvDTE.vsCommandStatus doQueryStatus () 
		{
			// The selection must be a class. If it is not, or if any lookup throws, the command
			// reports Unsupported.
			EnvDTE.CodeClass element = selectedElement (EnvDTE.vsCMElement.vsCMElementClass) as EnvDTE.CodeClass ;
			try
			{
				if (element == null)
					return EnvDTE.vsCommandStatus.vsCommandStatusUnsupported ;
                // The trimmed class name must resolve to a table through DbProvider.
                if (DbProvider.Instance.GetTable(element.Name.Trim()) != null)
                    return EnvDTE.vsCommandStatus.vsCommandStatusEnabled | EnvDTE.vsCommandStatus.vsCommandStatusSupported ;
                return EnvDTE.vsCommandStatus.vsCommandStatusUnsupported;
		    }
			catch
			{
				return EnvDTE.vsCommandStatus.vsCommandStatusUnsupported ;
			}
		}


		protected override bool doExec () 
		{
			try
			{
				EnvDTE.CodeClass element = selectedElement (EnvDTE.vsCMElement.vsCMElementClass) as EnvDTE.CodeClass ;
				string nameSpc = element.Namespace.FullName ;

                // The output folder is "ORMaper" under the process's current directory, and it is
                // created when missing.
                string path = Environment.CurrentDirectory + "\\ORMaper";
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
				DbProvider.Instance .DefaultNameSpace  = nameSpc; 
				DbProvider.Instance.OutPutPath  = path;
                // Web service projects skip the export but still merge whatever DbProvider.Files
                // holds.
                if (!ADOConfig.Instance.IsWebService(MyProject.FullName.Trim()))
                {
                    DbProvider.Instance.ExportSingleTable(element.Name.Trim());
                }

				FileInfo[] rs = DbProvider.Instance .Files ;
				if (rs!=null)
				{
					// Files are added to the same ProjectItems collection that holds the selected
					// class's file.
					EnvDTE.ProjectItems items = element .ProjectItem.Collection  ;
					foreach (FileInfo  file in rs)
					{
						// Files not yet in the project are copied in. Existing files are replaced
						// only when the name starts with "TB" in any case; others are left as they
						// are.
						// Item throws for a name the project does not hold.
						EnvDTE.ProjectItem item = null;
						try { item = items.Item (file.Name); } catch {}
						if (item==null)
						{
							items.AddFromFileCopy (file.FullName);
						}
						else
						{
							if(file.Name.Trim().Substring(0,2).ToUpper()=="TB")
							{
								items.Item (file.Name).Delete ();
								items.AddFromFileCopy (file.FullName);
							}
						}
						// Each file is deleted from the output folder after it is handled,
						// whichever branch ran.
						file.Delete ();
					}
				}
				return true;
			}
			catch (System.Exception ex)
			{
				// Any error is shown to the user and the command reports failure.
				System.Windows.Forms .MessageBox .Show (ex.Message);
				return false;
			}
		}

		#endregion
	}
}
