/*
 * Visual Studio add-in entry point that passes command status queries and command execution to
 * plugin objects in Plugins, matched by each plugin's qualifiedName. QueryStatus and Exec scan the
 * list in order and hand the first match the command name and the DTE application object. A
 * command no plugin claims is reported as unsupported and left unhandled. The diagnostic helpers
 * write lines to an output pane named "Refactor". The obsolete helpers rebuild a named command and
 * its command bar control, so all of these depend on applicationObject and addInInstance being set
 * first.
 */
using System;
using Extensibility;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using System.Collections;
namespace Trilobita
{
    public partial class Connect : IDTExtensibility2, IDTCommandTarget
    {
        /// <summary>
        /// Prefix that turns a short command name into its full name, e.g. "X" becomes
        /// "Trilobita.Connect.X".
        /// </summary>
        private const string CmdQualifier= "Trilobita.Connect.";
        private EnvDTE._DTE applicationObject;
        private EnvDTE.AddIn addInInstance;
        private string privateVarCase = String.Empty;
        /// <summary>
        /// Each element is cast to VSPlugIn during the loops below, so an element of any other type
        /// throws InvalidCastException there.
        /// </summary>
        private ArrayList Plugins= new ArrayList();
        public Connect()
        {
        }
        public void QueryStatus(string cmdName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
        {
            // Status is set only when no text is requested. For other requests the status passed
            // in is left as it was.
            if(neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
            {
                foreach (Will.Trilobita.Addin.VSPlugIn plugin in Plugins)
                {
                    if (plugin.qualifiedName == cmdName)
                    {
                        status = plugin.QueryStatus(cmdName,applicationObject);
                        return;
                    }
                }
                // Reached only when no plugin's qualifiedName equals cmdName.
                status = vsCommandStatus.vsCommandStatusUnsupported;
            }
        }
        public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
        {
            // handled stays false for non-default execute options and for names no plugin claims.
            handled = false;
            if(executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
            {
                foreach (Will.Trilobita.Addin.VSPlugIn plugin in Plugins)
                {
                    if (plugin.qualifiedName == commandName)
                    {
                        // The first plugin with a matching name wins, and later duplicates are
                        // never consulted.
                        handled=plugin.Exec(commandName,applicationObject);
                        return;
                    }
                }
            }
        }
        public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
        {
        }
        public void OnAddInsUpdate(ref System.Array custom)
        {
        }
        public void OnStartupComplete(ref System.Array custom)
        {
        }
        public void OnBeginShutdown(ref System.Array custom)
        {
        }
        /// <summary>
        /// Re-entrancy guard for checkControl: a nested call while a scan is running returns at
        /// once.
        /// </summary>
        private bool checking = false;
        private void checkControl(Microsoft.VisualStudio.CommandBars.CommandBar cmdBar,string caption)
        {
            if(checking) return;
            try
            {
                checking=true;
                foreach (Microsoft.VisualStudio.CommandBars.CommandBarControl Cont in cmdBar.Controls)
                {
                    // Captions are compared exactly and case-sensitively, and only the first
                    // matching control is reported.
                    if(Cont.Caption==caption)
                    {
                        message("control for Cmd {0} in CommandBar {1}, enabled:{2}, visible {3}",caption,cmdBar.Name,Cont.Enabled,Cont.Visible);
                        return;
                    }
                }
                message("Did not find caption {0} on commandbar {1}",caption,cmdBar.Name);
            }
            finally
            {
                // Runs on every exit, including an exception from the COM enumeration, so the
                // guard is always released.
                checking = false;
            }
        }
        #region stuff
        /// <summary>
        /// The text is built with String.Format, so braces in format must match the args given or a
        /// FormatException is thrown.
        /// </summary>
        protected void message(string format, params object[] args)
        {
            message(String.Format(format, args));
        }
        protected void message(string msg)
        {
            EnvDTE.Window w = applicationObject.Windows.Item(EnvDTE.Constants.vsWindowKindOutput);
            string name = w.Caption;
            string kind = w.Kind;
            // If the window's Object is not an OutputWindow, the message is dropped without
            // output.
            EnvDTE.OutputWindow owin = w.Object as EnvDTE.OutputWindow;
            EnvDTE.OutputWindowPane owinpane = null;
            if (owin != null)
            {
                try
                {
                    // Find the pane for this task.
                    foreach (EnvDTE.OutputWindowPane p in owin.OutputWindowPanes)
                    {
                        string n = p.Name;
                        // The loop does not stop early, so if several panes share the name, the
                        // last one is used. The pane is created only when none exists.
                        if (n == "Refactor") owinpane = p;
                    }
                    if (owinpane == null)
                        owinpane = owin.OutputWindowPanes.Add("Refactor");
                    if (owinpane != null)
                    {
                        owinpane.OutputString(msg);
                        owinpane.OutputString("\r\n");
                    }
                }
                catch (Exception e)
                {
                    string emsg = e.Message;
                }
            }
        }
        [Obsolete()]
        private EnvDTE.Command InsertCommand(
            CommandBar popup, string cmd, string shortDesc, string longDesc,
            int position, int icon)
        {
            // Add a command and command bar control to a command bar popup.
            // Make sure the command does not already exist.
            EnvDTE.Command command = null;
            if (HasCommand(CmdQualifier + cmd, out command))
            {
                command.Delete();
            }
            // Create the command and add it to the popup.
            EnvDTE.Commands commands = applicationObject.Commands;
            object[] noContext = new object[] { };
            // The true argument marks icon as an Office bitmap ID. The final value adds the
            // Enabled and Supported flags to give the command's initial status.
            EnvDTE.Command newCommand = commands.AddNamedCommand(
                addInInstance, cmd,
                shortDesc, longDesc, true,
                icon, ref noContext,
                (int)vsCommandStatus.vsCommandStatusEnabled +
                (int)vsCommandStatus.vsCommandStatusSupported);

            // The control is placed at the given position inside the popup and forced to be
            // enabled and visible.
            CommandBarControl controld = (CommandBarControl)newCommand.AddControl(popup, position);
            controld.Enabled = true;
            controld.Visible = true;
            return newCommand;
        }
        [Obsolete()]
        public Boolean HasCommand(string commName, out EnvDTE.Command command)
        {
            try
            {
                EnvDTE.Commands commands = this.applicationObject.Commands;
                // Commands.Item throws for an unknown name, so the catch path is how a missing
                // command is detected.
                command = commands.Item(commName, -1);
                return true;
            }
            catch (Exception)
            {
            }
            command = null;
            return false;
        }
        #endregion stuff
    }
}
