/*
 * Adds a Visual Studio command that shows a tool window hosting the ucORMaper control. MakeWindow
 * looks the window up by the GUID in guidstr and creates it only if that lookup yields nothing,
 * then stores the hosted control in ucORMaper.ActiveORMaper. doExec reuses the cached window
 * field, or finds it by the same GUID, and brings it forward. doQueryStatus disables the command
 * while no project is available or the tool window itself is active.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

using EnvDTE;
using VSLangProj;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

using Will.Trilobita;
using Will.Trilobita.Addin;
using Will.Trilobita.Addin.Controls;

namespace Will.Trilobita.Addin 
{
	/// <summary>
	/// Trilobita addin
	/// </summary>
	public class TrilobitaFace : VSPlugIn
	{
		#region manadatary methods.

		override public string cmdName
		{ 
			get{ return "TrilobitaFace"; }
		}
      
		override public string qualifiedName    
		{ 
			get{ return "Trilobita.Connect.TrilobitaFace"; }
		}
      
		override public string longDescription 
		{
			get{ return "Contoso Software Trilobita ORMaper"; }
		}

		override public int position
		{
			get{ return 1; }
		}
       
		override public int iconId
		{
			get{ return 94; }
		}
       
		/// <summary>
		/// Constructor for TrilobitaFace
		/// </summary>
		/// <param name="applicationDTE"></param>
		/// <param name="addInInstance"></param>
		public TrilobitaFace( _DTE applicationDTE, AddIn addInInstance ): base( applicationDTE, addInInstance)
		{
			_shortDescription = "Trilobita Generate";
		}
	
		/// <summary>
		/// Handle queryStatus
		/// </summary>
		/// <returns></returns>
		override protected vsCommandStatus doQueryStatus()
		{
			try
			{
				// Either case leaves the command supported but not enabled; any exception makes it
				// unsupported.
				if ( ( MyProject == null ) || ( _applicationObject.ActiveWindow == windowToolWindow ))
				{
					return vsCommandStatus.vsCommandStatusSupported;
				}
				
				return vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
			}
			catch
			{
				return vsCommandStatus.vsCommandStatusUnsupported;
			}
		}

		internal void MakeWindow()
		{
			object o = null;

            try
            {
                // A failed lookup is only logged, so execution falls through to creation with the
                // field still null.
                windowToolWindow = _applicationObject.Windows.Item(guidstr);
            }
            catch (System.Exception  ex)
            {
                Console.Write(ex.Message);
            }

			if( windowToolWindow == null )
			{
				try
				{
					Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();

					// The host creates the control from this assembly's file by its type name and
					// returns the instance through o.
					windowToolWindow = ((Windows2)_applicationObject.Windows).CreateToolWindow2(
						_addInInstance,myAssembly.Location,
						"Will.Trilobita.Addin.Controls.ucORMaper",
						"Contoso Trilobita Configuration",guidstr,ref o);
				
					objControl = (ucORMaper)o;
					windowToolWindow.Visible = true;
					// The control is published through a static member so other code can reach the
					// one active instance.
					ucORMaper.ActiveORMaper = objControl;
					windowToolWindow.Linkable = false;

                    windowToolWindow.Close(vsSaveChanges.vsSaveChangesNo);
                    windowToolWindow.Activate();
				}
				catch(System.Exception ex )
				{
					Console.Write(ex.Message);
				}
			} 
		}

		/// <summary>
		/// Handle do execute.
		/// </summary>
		/// <returns></returns>
		override protected bool doExec()
		{
			if( windowToolWindow == null )
				windowToolWindow = _applicationObject.Windows.Item(guidstr);
            
			if(!windowToolWindow.Visible)
				windowToolWindow.Visible = true;

            windowToolWindow.Activate();
			return true;
		}

		/// <summary>
		/// Both MakeWindow and doExec use this GUID, so they find the same tool window.
		/// </summary>
		internal static string guidstr = "{858C3FCD-8B39-4540-A592-F31C1520B275}";
		private EnvDTE.Window windowToolWindow;
		private ucORMaper objControl;
		#endregion manadatary methods.
	}
}
