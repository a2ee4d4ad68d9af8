/*
 * Runs the add-in inside an IDE host against a throwaway project folder and checks its two
 * commands, the mapper tool window and the generated C# output. xUnit builds a new instance per
 * test, so each test gets its own folder, project file, database connection and shown IDE, and
 * Dispose tears them down. The helpers reach into WinForms controls by name and index to drive the
 * mapper and code windows as a user would.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;
using VisualStudio;
using Will.Trilobita.Addin.Controls;
using Xunit;

namespace Trilobita.Tests
{
    /// <summary>The add-in's jobs in the Visual Studio stand-in, on a project folder of the tests' own, under Xvfb.</summary>
    public class VisualStudioTests : IDisposable
    {
        private const string Face = "Trilobita.Connect.TrilobitaFace";
        private const string Sync = "Trilobita.Connect.PageSync";
        /// <summary>
        /// A "N"-formatted Guid is 32 hex digits without hyphens, so folders from separate test
        /// instances never collide.
        /// </summary>
        private readonly string Folder = Path.Combine(Path.GetTempPath(), "MyApp" + Guid.NewGuid().ToString("N"));
        private readonly Ide Studio;

        public VisualStudioTests()
        {
            DbProviderTests.Connect();
            Directory.CreateDirectory(Folder);
            // The expected namespace in the export test begins with the RootNamespace written
            // here.
            File.WriteAllText(Path.Combine(Folder, "MyApp.csproj"), "<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup><RootNamespace>MyApp</RootNamespace></PropertyGroup></Project>");
            // The add-in's install step, as stubs/VisualStudio/start does it.
            File.Copy(typeof(Will.Trilobita.Engine.TrilobitaRow).Assembly.Location, Environment.SystemDirectory + "\\TrilobitaEngine.dll", true);
            Studio = new Ide(Folder, typeof(global::Trilobita.Connect).Assembly.Location);
            Studio.Show();
        }

        public void Dispose()
        {
            Studio.Dispose();
            // Deletion is recursive because the tests add a Trilobita subfolder and the engine DLL
            // under the project folder.
            Directory.Delete(Folder, true);
        }

        private Form ToolWindow
        {
            // Single throws unless exactly one tool window is registered.
            get { return Studio.ToolWindows.Values.Single(); }
        }

        private ucORMaper Mapper
        {
            // The cast throws if the window's first child is not the mapper control.
            get { return (ucORMaper)ToolWindow.Controls[0]; }
        }

        private string Generated(string AName)
        {
            return Path.Combine(Folder, "Trilobita", AName);
        }

        private void OutputCSharp()
        {
            Mapper.LoadTables();
            // Each loaded table must have a primary key before export runs.
            Assert.All(Will.Trilobita.Builder.DbProvider.Instance.NowDataSet.Tables.Cast<System.Data.DataTable>(), T => Assert.NotEmpty(T.PrimaryKey));
            // Find searches nested children; indexing [0] throws if no control carries that name.
            Control Export = Mapper.Controls.Find("BtnExport", true)[0];
            // Invoking the protected OnClick raises Click on a plain Control reference, as a user
            // click would.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Export, new object[] { EventArgs.Empty });
        }

        /// <summary>Opens a project file in a code window with the caret at the text given.</summary>
        private void OpenAt(string APath, string AText)
        {
            Studio.OpenCode(APath).Activate();
            TextBox Editor = (TextBox)Application.OpenForms.Cast<Form>().Last(F => F.Text == Path.GetFileName(APath)).Controls["Editor"];
            // For "class Program { }" and "{", IndexOf gives 14; text that is absent gives -1,
            // which SelectionStart rejects with an exception.
            Editor.SelectionStart = Editor.Text.IndexOf(AText);
        }

        [Fact]
        public void OnConnection_RegistersBothCommandsThatAnswerQueryStatus()
        {
            Assert.Equal("Trilobita Generate", Studio.CommandItems[Face].Text);
            Assert.Equal("Refresh The Table", Studio.CommandItems[Sync].Text);
            Assert.Equal(vsCommandStatus.vsCommandStatusSupported, Studio.QueryStatus(Face));
            // With no code window open, only Face reports itself supported.
            Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported, Studio.QueryStatus(Sync));
        }

        [Fact]
        public void TrilobitaFace_ShowsTheOrMaperWindow()
        {
            // Hiding first makes the later Visible check prove that the command showed the window
            // again.
            ToolWindow.Hide();
            File.WriteAllText(Path.Combine(Folder, "Program.cs"), "class Program { }");
            OpenAt(Path.Combine(Folder, "Program.cs"), "{");
            Assert.Equal(vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported, Studio.QueryStatus(Face));
            Assert.True(Studio.RunCommand(Face));
            Assert.True(ToolWindow.Visible);
            Assert.IsType<ucORMaper>(ToolWindow.Controls[0]);
        }

        [Fact]
        public void OutputCSharp_WritesTheClassesIntoTheProjectAndAddsTheEngine()
        {
            OutputCSharp();
            Assert.Contains("namespace MyApp.Trilobita", File.ReadAllText(Generated("Student.cs")));
            Assert.True(File.Exists(Generated("Teacher.cs")));
            Assert.True(File.Exists(Path.Combine(Folder, "TrilobitaEngine.dll")));
            // The project must end up with exactly one reference, the engine DLL copied into its
            // own folder.
            Assert.Equal(new[] { Path.Combine(Folder, "TrilobitaEngine.dll") }, Studio.References);
        }

        [Fact]
        public void PageSync_RegeneratesTheClassAtTheCaret()
        {
            OutputCSharp();
            // Removing Teacher.cs means its reappearance can only come from the Sync command.
            File.Delete(Generated("Teacher.cs"));
            OpenAt(Generated("Student.cs"), "public Student()");
            Assert.Equal(vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported, Studio.QueryStatus(Sync));
            Assert.True(Studio.RunCommand(Sync));
            Assert.Contains("class Teacher", File.ReadAllText(Generated("Teacher.cs")));
        }
    }
}
