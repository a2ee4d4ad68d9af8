using System;
using Extensibility;
using EnvDTE;
using Microsoft.VisualStudio.CommandBars;
using Will.Trilobita.Addin;

namespace Trilobita
{
    public partial class Connect
    {
        /// <summary>
        /// Keeps the IDE and the add-in, makes the plug-ins, registers each one's command on the
        /// Tools command bar and creates the ORMaper tool window that TrilobitaFace shows.
        /// </summary>
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
        {
            applicationObject = (EnvDTE._DTE)application;
            addInInstance = (EnvDTE.AddIn)addInInst;
            TrilobitaFace face = new TrilobitaFace(applicationObject, addInInstance);
            Plugins.Add(face);
            Plugins.Add(new PageSync(applicationObject, addInInstance));
            CommandBar tools = ((CommandBars)applicationObject.CommandBars)["Tools"];
            foreach (VSPlugIn plugin in Plugins)
            {
                try
                {
#pragma warning disable 612
                    InsertCommand(tools, plugin.cmdName, plugin._shortDescription, plugin.longDescription, plugin.position, plugin.iconId);
#pragma warning restore 612
                }
                catch (Exception ex)
                {
                    message("Command {0} not registered: {1}", plugin.cmdName, ex.Message);
                }
            }
            face.MakeWindow();
        }
    }
}
