using System;
using EnvDTE;

namespace Will.Trilobita.Addin
{
	/// <summary>
	/// Base of the add-in's commands. Connect registers each plug-in's command under cmdName and
	/// routes the IDE's QueryStatus and Exec for qualifiedName to doQueryStatus and doExec.
	/// </summary>
	public abstract class VSPlugIn
	{
		/// <summary>
		/// The IDE of the last plug-in made, which MyProject asks for the open project.
		/// </summary>
		private static _DTE Application = null;

		protected _DTE _applicationObject;
		protected AddIn _addInInstance;
		protected internal string _shortDescription = string.Empty;

		protected VSPlugIn(_DTE applicationDTE, AddIn addInInstance)
		{
			_applicationObject = applicationDTE;
			_addInInstance = addInInstance;
			Application = applicationDTE;
		}

		public abstract string cmdName { get; }

		public abstract string qualifiedName { get; }

		public abstract string longDescription { get; }

		public abstract int position { get; }

		public abstract int iconId { get; }

		protected abstract vsCommandStatus doQueryStatus();

		protected abstract bool doExec();

		public vsCommandStatus QueryStatus(string cmdName, _DTE applicationObject)
		{
			return doQueryStatus();
		}

		public bool Exec(string cmdName, _DTE applicationObject)
		{
			return doExec();
		}

		/// <summary>
		/// The project open in the IDE (the first of the active solution projects), or null.
		/// </summary>
		public static Project MyProject
		{
			get
			{
				try
				{
					Array Projects = (Array)Application.ActiveSolutionProjects;
					return Projects.Length > 0 ? (Project)Projects.GetValue(0) : null;
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// The code element of the given kind around the caret of the active document, or null.
		/// </summary>
		protected CodeElement selectedElement(vsCMElement AKind)
		{
			try
			{
				TextSelection Selection = (TextSelection)_applicationObject.ActiveDocument.Selection;
				return Selection.ActivePoint.get_CodeElement(AKind);
			}
			catch
			{
				return null;
			}
		}
	}
}
