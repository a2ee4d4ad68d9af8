// Visual Studio stand-in (stubs/VisualStudio): a small Windows Forms program that plays the IDE's part for
// the Trilobita add-in and nothing more. It loads Trilobita.Connect, calls OnConnection and
// OnStartupComplete, shows the commands the add-in registers in a Tools menu (QueryStatus, then Exec, on
// click), hosts the tool windows it creates, and stands for one open project: a folder with a .csproj.
// The EnvDTE objects are Fakes that answer only the calls the add-in makes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using EnvDTE;
using Extensibility;
using Microsoft.VisualStudio.CommandBars;
using VSLangProj;

namespace VisualStudio
{
    internal class Ide : Form
    {
        internal readonly string ProjectFolder;
        internal readonly string ProjectFile;
        private readonly string RootNamespace;
        private readonly string ProgID;
        internal readonly _DTE Dte;
        private readonly AddIn AddInObject;
        private readonly Project ProjectObject;
        internal readonly IDTExtensibility2 Connect;
        internal readonly List<string> References = new List<string>();
        private readonly Dictionary<string, Command> Commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, ToolStripMenuItem> CommandItems = new Dictionary<string, ToolStripMenuItem>();
        internal readonly Dictionary<string, Form> ToolWindows = new Dictionary<string, Form>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Form, Window> WindowOf = new Dictionary<Form, Window>();
        private readonly List<OutputWindowPane> Panes = new List<OutputWindowPane>();
        private readonly ToolStripMenuItem ToolsMenu = new ToolStripMenuItem("Tools");
        private readonly TreeView SolutionTree = new TreeView();
        private readonly ListBox ReferenceList = new ListBox();
        internal readonly TextBox OutputBox = new TextBox();
        private Window ActiveWin = null;
        private Document ActiveDoc = null;
        private Window OutputWin;

        public Ide(string AProjectFolder, string AAddInPath)
        {
            ProjectFolder = Path.GetFullPath(AProjectFolder);
            string[] Projects = Directory.GetFiles(ProjectFolder, "*.csproj");
            if (Projects.Length == 0)
                throw new ArgumentException("No .csproj in " + ProjectFolder);
            ProjectFile = Projects[0];
            Match Root = Regex.Match(File.ReadAllText(ProjectFile), "<RootNamespace>([^<]+)</RootNamespace>");
            RootNamespace = Root.Success ? Root.Groups[1].Value : Path.GetFileNameWithoutExtension(ProjectFile);

            Text = "Visual Studio stand-in - " + Path.GetFileName(ProjectFile);
            ClientSize = new Size(800, 520);
            MenuStrip Menu = new MenuStrip();
            Menu.Items.Add(ToolsMenu);
            ToolsMenu.DropDownOpening += delegate { foreach (string Name in CommandItems.Keys) ShowStatus(Name); };
            SolutionTree.Dock = DockStyle.Fill;
            SolutionTree.NodeMouseDoubleClick += delegate (object S, TreeNodeMouseClickEventArgs E)
            {
                if (E.Node.Tag is string && File.Exists((string)E.Node.Tag))
                    Item((string)E.Node.Tag).Open(EnvDTE.Constants.vsViewKindTextView).Activate();
            };
            ReferenceList.Dock = DockStyle.Bottom;
            ReferenceList.Height = 80;
            OutputBox.Multiline = true;
            OutputBox.ReadOnly = true;
            OutputBox.ScrollBars = ScrollBars.Vertical;
            OutputBox.Dock = DockStyle.Bottom;
            OutputBox.Height = 120;
            Controls.AddRange(new Control[] { SolutionTree, Label("Solution Explorer", DockStyle.Top), Label("References", DockStyle.Bottom), ReferenceList, Label("Output", DockStyle.Bottom), OutputBox, Menu });
            MainMenuStrip = Menu;
            Activated += delegate { ActiveWin = null; };

            Dte = Fake.Make<_DTE>(DteAnswer);
            ProjectObject = MakeProject();
            OutputWin = MakeOutputWindow();
            RefreshTree();

            // The IDE loads the add-in by its ProgID, the full name of its class.
            Assembly AddInAssembly = Assembly.LoadFrom(AAddInPath);
            // The ProgID is fixed here, whatever class the loaded assembly holds; Visual Studio
            // takes it from the add-in's registration.
            ProgID = "Trilobita.Connect";
            Connect = (IDTExtensibility2)AddInAssembly.CreateInstance(ProgID);
            AddInObject = Fake.Make<AddIn>(delegate (string M, object[] A)
            {
                switch (M)
                {
                    case "get_ProgID": return ProgID;
                    case "get_Name": return "Trilobita";
                    case "get_Connected": return true;
                    case "get_Object": return Connect;
                    default: throw Fake.Unknown("AddIn." + M);
                }
            });
            Array Custom = new object[0];
            // Every run passes ext_cm_UISetup, so the add-in registers its commands on each start;
            // Visual Studio passes this mode only on an add-in's first load and ext_cm_Startup or
            // ext_cm_AfterStartup on later loads.
            Connect.OnConnection(Dte, ext_ConnectMode.ext_cm_UISetup, AddInObject, ref Custom);
            Connect.OnStartupComplete(ref Custom);
        }

        private static Label Label(string AText, DockStyle ADock)
        {
            Label Lab = new Label();
            Lab.Text = AText;
            Lab.Dock = ADock;
            Lab.Height = 18;
            Lab.BackColor = Color.Gainsboro;
            return Lab;
        }

        #region Commands

        private object DteAnswer(string M, object[] A)
        {
            switch (M)
            {
                case "get_Commands": return Fake.Make<Commands>(CommandsAnswer);
                case "get_CommandBars": return Fake.Make<CommandBars>(delegate (string M2, object[] A2)
                {
                    if (M2 == "get_Item" && "Tools".Equals(A2[0]))
                        return Fake.Make<CommandBar>(delegate (string M3, object[] A3)
                        {
                            if (M3 == "get_Name") return "Tools";
                            throw Fake.Unknown("CommandBar." + M3);
                        });
                    throw Fake.Unknown("CommandBars." + M2 + " " + (A2.Length > 0 ? A2[0] : ""));
                });
                case "get_Windows": return Fake.Make<Windows>(WindowsAnswer);
                case "get_ActiveWindow": return ActiveWin;
                case "get_ActiveDocument": return ActiveDoc;
                // This is always the one project, whatever is selected; Visual Studio gives the
                // projects selected in Solution Explorer.
                case "get_ActiveSolutionProjects": return new object[] { ProjectObject };
                case "get_Name": return "Visual Studio stand-in";
                default: throw Fake.Unknown("DTE." + M);
            }
        }

        private object CommandsAnswer(string M, object[] A)
        {
            switch (M)
            {
                case "Item":
                    Command Found;
                    if (Commands.TryGetValue(A[0].ToString(), out Found))
                        return Found;
                    throw new ArgumentException("No command " + A[0]);
                case "AddNamedCommand":
                    string Name = ((AddIn)A[0]).ProgID + "." + A[1];
                    if (Commands.ContainsKey(Name))
                        throw new ArgumentException("Command " + Name + " exists already");
                    string ButtonText = (string)A[2];
                    string ToolTip = (string)A[3];
                    Command Cmd = Fake.Make<Command>(delegate (string M2, object[] A2)
                    {
                        switch (M2)
                        {
                            case "get_Name": return Name;
                            case "Delete":
                                Commands.Remove(Name);
                                if (CommandItems.ContainsKey(Name))
                                {
                                    ToolsMenu.DropDownItems.Remove(CommandItems[Name]);
                                    CommandItems.Remove(Name);
                                }
                                return null;
                            case "AddControl":
                                ToolStripMenuItem MenuItem = new ToolStripMenuItem(ButtonText);
                                MenuItem.ToolTipText = ToolTip;
                                MenuItem.Click += delegate { RunCommand(Name); };
                                // The command bar in A2[0] is ignored, so every control goes into
                                // the Tools menu, where Visual Studio adds it to the bar it is
                                // given; the position in A2[1] counts from 1 and is clamped into
                                // the menu's range.
                                ToolsMenu.DropDownItems.Insert(Math.Max(0, Math.Min((int)A2[1] - 1, ToolsMenu.DropDownItems.Count)), MenuItem);
                                CommandItems[Name] = MenuItem;
                                return Fake.Make<CommandBarControl>(delegate (string M3, object[] A3)
                                {
                                    switch (M3)
                                    {
                                        case "set_Enabled": MenuItem.Enabled = (bool)A3[0]; return null;
                                        case "set_Visible": MenuItem.Visible = (bool)A3[0]; return null;
                                        case "get_Caption": return MenuItem.Text;
                                        default: throw Fake.Unknown("CommandBarControl." + M3);
                                    }
                                });
                            default: throw Fake.Unknown("Command." + M2);
                        }
                    });
                    Commands[Name] = Cmd;
                    return Cmd;
                default: throw Fake.Unknown("Commands." + M);
            }
        }

        /// <summary>Asks the add-in for a command's status, as the IDE does before it shows the command.</summary>
        internal vsCommandStatus QueryStatus(string AName)
        {
            vsCommandStatus Status = vsCommandStatus.vsCommandStatusUnsupported;
            object Text = null;
            ((IDTCommandTarget)Connect).QueryStatus(AName, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref Status, ref Text);
            return Status;
        }

        private void ShowStatus(string AName)
        {
            vsCommandStatus Status = QueryStatus(AName);
            CommandItems[AName].Visible = (Status & vsCommandStatus.vsCommandStatusSupported) != 0;
            CommandItems[AName].Enabled = (Status & vsCommandStatus.vsCommandStatusEnabled) != 0;
        }

        /// <summary>What a click on a command does: Exec when the add-in says it is enabled.</summary>
        internal bool RunCommand(string AName)
        {
            if ((QueryStatus(AName) & vsCommandStatus.vsCommandStatusEnabled) == 0)
                return false;
            object In = null, Out = null;
            bool Handled = false;
            ((IDTCommandTarget)Connect).Exec(AName, vsCommandExecOption.vsCommandExecOptionDoDefault, ref In, ref Out, ref Handled);
            return Handled;
        }

        #endregion

        #region Windows

        /// <summary>A window of the stand-in: Visible, Activate, Close (hides, as for a tool window), Caption.</summary>
        private Window MakeWindow(Form AForm, string AKind, object AObject)
        {
            Window Win = null;
            Win = Fake.Make<Window>(delegate (string M, object[] A)
            {
                switch (M)
                {
                    case "get_Visible": return AForm.Visible;
                    case "set_Visible": if ((bool)A[0]) AForm.Show(this); else AForm.Hide(); return null;
                    case "Activate": AForm.Show(this); AForm.Activate(); ActiveWin = Win; return null;
                    // Code windows are hidden too and stay open, where Visual Studio closes a
                    // document window.
                    case "Close": AForm.Hide(); return null;
                    case "set_Linkable": return null;
                    case "get_Caption": return AForm.Text;
                    case "set_Caption": AForm.Text = (string)A[0]; return null;
                    case "get_Kind": return AKind;
                    case "get_Object": return AObject;
                    default: throw Fake.Unknown("Window." + M);
                }
            });
            AForm.FormClosing += delegate (object S, FormClosingEventArgs E)
            {
                if (E.CloseReason == CloseReason.UserClosing) { E.Cancel = true; AForm.Hide(); }
            };
            AForm.Activated += delegate { ActiveWin = Win; };
            WindowOf[AForm] = Win;
            return Win;
        }

        private object WindowsAnswer(string M, object[] A)
        {
            switch (M)
            {
                case "Item":
                    string Key = A[0].ToString();
                    // Only the Output window, by its kind, and the tool windows created here, by
                    // their GUID, are found; any other key throws here, where Visual Studio finds
                    // every open window.
                    if (Key.Equals(EnvDTE.Constants.vsWindowKindOutput, StringComparison.OrdinalIgnoreCase))
                        return OutputWin;
                    if (ToolWindows.ContainsKey(Key))
                        return WindowOf[ToolWindows[Key]];
                    throw new ArgumentException("No window " + Key);
                case "CreateToolWindow2":
                    // (AddIn, assembly path, class name, caption, guid, ref control)
                    Control Hosted = (Control)Assembly.LoadFrom((string)A[1]).CreateInstance((string)A[2]);
                    Form Tool = new Form();
                    Tool.Text = (string)A[3];
                    Tool.ClientSize = new Size(820, 620);
                    Hosted.Dock = DockStyle.Fill;
                    Tool.Controls.Add(Hosted);
                    ToolWindows[(string)A[4]] = Tool;
                    A[5] = Hosted;
                    return MakeWindow(Tool, "Tool", Hosted);
                default: throw Fake.Unknown("Windows." + M);
            }
        }

        private Window MakeOutputWindow()
        {
            OutputWindowPanes PaneList = Fake.Make<OutputWindowPanes>(delegate (string M, object[] A)
            {
                switch (M)
                {
                    case "GetEnumerator": return Panes.GetEnumerator();
                    case "Add":
                        string Name = (string)A[0];
                        OutputWindowPane Pane = Fake.Make<OutputWindowPane>(delegate (string M2, object[] A2)
                        {
                            switch (M2)
                            {
                                case "get_Name": return Name;
                                // Every pane writes into the one Output box of the main form,
                                // where Visual Studio keeps each pane's text apart.
                                case "OutputString": OutputBox.AppendText(((string)A2[0]).Replace("\r\n", Environment.NewLine)); return null;
                                default: throw Fake.Unknown("OutputWindowPane." + M2);
                            }
                        });
                        Panes.Add(Pane);
                        return Pane;
                    default: throw Fake.Unknown("OutputWindowPanes." + M);
                }
            });
            OutputWindow Output = Fake.Make<OutputWindow>(delegate (string M, object[] A)
            {
                if (M == "get_OutputWindowPanes") return PaneList;
                throw Fake.Unknown("OutputWindow." + M);
            });
            // The Output window's Visible and Activate act on an empty form of its own, while the
            // text goes to the main form's Output box.
            return MakeWindow(new Form(), EnvDTE.Constants.vsWindowKindOutput, Output);
        }

        #endregion

        #region Project

        private Project MakeProject()
        {
            VSProject VsProject = Fake.Make<VSProject>(delegate (string M, object[] A)
            {
                if (M != "get_References")
                    throw Fake.Unknown("VSProject." + M);
                return Fake.Make<References>(delegate (string M2, object[] A2)
                {
                    if (M2 != "Add")
                        throw Fake.Unknown("References." + M2);
                    string RefPath = (string)A2[0];
                    if (!References.Contains(RefPath))
                    {
                        // References are kept in memory and shown in the list; the .csproj is not
                        // changed, where Visual Studio adds the reference to the project.
                        References.Add(RefPath);
                        ReferenceList.Items.Add(RefPath);
                    }
                    return Fake.Make<Reference>(delegate (string M3, object[] A3)
                    {
                        if (M3 == "get_Path") return RefPath;
                        throw Fake.Unknown("Reference." + M3);
                    });
                });
            });
            Properties Props = Fake.Make<Properties>(delegate (string M, object[] A)
            {
                if (M != "Item")
                    throw Fake.Unknown("Properties." + M);
                string Name = A[0].ToString();
                object Value;
                if (Name == "RootNamespace") Value = RootNamespace;
                else if (Name == "LocalPath") Value = ProjectFolder + Path.DirectorySeparatorChar;
                else throw new ArgumentException("No property " + Name);
                return Fake.Make<Property>(delegate (string M2, object[] A2)
                {
                    if (M2 == "get_Value") return Value;
                    throw Fake.Unknown("Property." + M2);
                });
            });
            return Fake.Make<Project>(delegate (string M, object[] A)
            {
                switch (M)
                {
                    case "get_FullName": return ProjectFile;
                    case "get_Name": return Path.GetFileNameWithoutExtension(ProjectFile);
                    case "get_Properties": return Props;
                    case "get_ProjectItems": return Items(ProjectFolder);
                    case "get_Object": return VsProject;
                    default: throw Fake.Unknown("Project." + M);
                }
            });
        }

        /// <summary>The items of a folder of the project; Item throws ArgumentException for a missing name, as Visual Studio does.</summary>
        private ProjectItems Items(string AFolder)
        {
            return Fake.Make<ProjectItems>(delegate (string M, object[] A)
            {
                switch (M)
                {
                    case "Item":
                        // Any file or folder on disk is found, listed in the .csproj or not;
                        // Visual Studio looks only among the project's items.
                        string Path1 = Path.Combine(AFolder, A[0].ToString());
                        if (File.Exists(Path1) || Directory.Exists(Path1))
                            return Item(Path1);
                        throw new ArgumentException("The parameter is incorrect.");
                    case "AddFolder":
                        // The folder is made on disk only and the .csproj is not changed, where
                        // Visual Studio also adds it to the project.
                        Directory.CreateDirectory(Path.Combine(AFolder, (string)A[0]));
                        RefreshTree();
                        return Item(Path.Combine(AFolder, (string)A[0]));
                    case "AddFromFileCopy":
                        string Target = Path.Combine(AFolder, Path.GetFileName((string)A[0]));
                        // The copy is made on disk only and the .csproj is not changed, where
                        // Visual Studio also adds the file to the project.
                        File.Copy((string)A[0], Target, true);
                        RefreshTree();
                        return Item(Target);
                    default: throw Fake.Unknown("ProjectItems." + M);
                }
            });
        }

        private ProjectItem Item(string APath)
        {
            return Fake.Make<ProjectItem>(delegate (string M, object[] A)
            {
                switch (M)
                {
                    case "get_Name": return Path.GetFileName(APath);
                    case "get_ProjectItems": return Items(APath);
                    case "get_Collection": return Items(Path.GetDirectoryName(APath));
                    case "Delete":
                        if (Directory.Exists(APath)) Directory.Delete(APath, true);
                        else File.Delete(APath);
                        RefreshTree();
                        return null;
                    // The view kind is ignored, so every file opens as text in a new code window.
                    case "Open": return OpenCode(APath);
                    default: throw Fake.Unknown("ProjectItem." + M);
                }
            });
        }

        private void RefreshTree()
        {
            SolutionTree.Nodes.Clear();
            TreeNode Root = new TreeNode(Path.GetFileName(ProjectFile));
            AddFolderNodes(Root, ProjectFolder);
            SolutionTree.Nodes.Add(Root);
            Root.ExpandAll();
        }

        private static void AddFolderNodes(TreeNode ANode, string AFolder)
        {
            foreach (string Dir in Directory.GetDirectories(AFolder))
            {
                string Name = Path.GetFileName(Dir);
                if (Name == "bin" || Name == "obj" || Name.StartsWith("."))
                    continue;
                TreeNode Node = new TreeNode(Name);
                AddFolderNodes(Node, Dir);
                ANode.Nodes.Add(Node);
            }
            foreach (string FilePath in Directory.GetFiles(AFolder))
                ANode.Nodes.Add(new TreeNode(Path.GetFileName(FilePath)) { Tag = FilePath });
        }

        #endregion

        #region Code windows

        /// <summary>A code window showing the file's text; while it is active it is the active document.</summary>
        internal Window OpenCode(string APath)
        {
            Form Code = new Form();
            Code.Text = Path.GetFileName(APath);
            Code.ClientSize = new Size(640, 480);
            TextBox Editor = new TextBox();
            Editor.Name = "Editor";
            Editor.Multiline = true;
            Editor.ScrollBars = ScrollBars.Both;
            Editor.WordWrap = false;
            Editor.Dock = DockStyle.Fill;
            Editor.Font = new Font(FontFamily.GenericMonospace, 9);
            Editor.Text = File.ReadAllText(APath).Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            Code.Controls.Add(Editor);
            Document Doc = Fake.Make<Document>(delegate (string M, object[] A)
            {
                switch (M)
                {
                    case "get_FullName": return APath;
                    case "get_Name": return Path.GetFileName(APath);
                    case "get_Selection": return Selection(APath, Editor);
                    default: throw Fake.Unknown("Document." + M);
                }
            });
            Code.Activated += delegate { ActiveDoc = Doc; };
            ActiveDoc = Doc;
            return MakeWindow(Code, "Document", Doc);
        }

        private TextSelection Selection(string APath, TextBox AEditor)
        {
            VirtualPoint Point = Fake.Make<VirtualPoint>(delegate (string M, object[] A)
            {
                if (M == "get_CodeElement")
                    return (vsCMElement)A[0] == vsCMElement.vsCMElementClass ? ClassAt(APath, AEditor.Text, AEditor.SelectionStart) : null;
                throw Fake.Unknown("TextPoint." + M);
            });
            return Fake.Make<TextSelection>(delegate (string M, object[] A)
            {
                if (M == "get_ActivePoint") return Point;
                throw Fake.Unknown("TextSelection." + M);
            });
        }

        /// <summary>The class whose braces hold the caret, with its namespace and project item, or null.</summary>
        private CodeClass ClassAt(string APath, string AText, int ACaret)
        {
            CodeClass Found = null;
            // Classes are found by scanning the text, so "class" and braces inside comments or
            // strings count too, where Visual Studio's code model parses the code; with an outer
            // class at index 10 and a nested one at index 50 both holding a caret at 60, the later
            // match, the nested class, is kept.
            foreach (Match Decl in Regex.Matches(AText, @"\bclass\s+(\w+)[^{]*\{"))
            {
                int Depth = 1, End = Decl.Index + Decl.Length;
                while (End < AText.Length && Depth > 0)
                {
                    if (AText[End] == '{') Depth++;
                    else if (AText[End] == '}') Depth--;
                    End++;
                }
                if (Decl.Index > ACaret || End < ACaret)
                    continue;
                string Name = Decl.Groups[1].Value;
                // The namespace is the nearest "namespace" before the declaration, whether or not
                // it encloses the class.
                Match Ns = Regex.Match(AText.Substring(0, Decl.Index), @"\bnamespace\s+([\w.]+)", RegexOptions.RightToLeft);
                string NsName = Ns.Success ? Ns.Groups[1].Value : "";
                Found = Fake.Make<CodeClass>(delegate (string M, object[] A)
                {
                    switch (M)
                    {
                        case "get_Name": return Name;
                        // A nested class's full name is the namespace and its own name, without
                        // its outer class, unlike Visual Studio's Namespace.Outer.Inner.
                        case "get_FullName": return NsName == "" ? Name : NsName + "." + Name;
                        case "get_Namespace": return Fake.Make<CodeNamespace>(delegate (string M2, object[] A2)
                        {
                            if (M2 == "get_FullName") return NsName;
                            throw Fake.Unknown("CodeNamespace." + M2);
                        });
                        case "get_ProjectItem": return Item(APath);
                        default: throw Fake.Unknown("CodeClass." + M);
                    }
                });
            }
            return Found;
        }

        #endregion

        [STAThread]
        private static void Main(string[] AArgs)
        {
            if (AArgs.Length < 1)
            {
                Console.Error.WriteLine("usage: VisualStudio.exe <project folder>");
                Environment.Exit(2);
            }
            Application.EnableVisualStyles();
            Application.Run(new Ide(AArgs[0], Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WillTrilobitaAddin.dll")));
        }
    }
}
