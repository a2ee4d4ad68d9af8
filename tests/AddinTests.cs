/*
 * Drives the add-in's ucORMaper control against the tests' database after DbProviderTests.Connect
 * has pointed DbProvider.Instance at it. Table flags are written into ADOConfig.Instance under a
 * project key before LoadTables and deleted in finally blocks, so a failing assert leaves no flag
 * to change the icons later tests see. Private click handlers and VSPlugIn's static Application
 * field are reached through reflection. The foreign-key dialog is driven by a WinForms Timer that
 * closes message boxes until only the dialog remains.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Will.Trilobita.Addin;
using Will.Trilobita.Addin.Controls;
using Will.Trilobita.Addin.Forms;
using Will.Trilobita.Builder;
using Xunit;

namespace Trilobita.Tests
{
    /// <summary>The add-in's ORMaper window on the tests' database, under Xvfb.</summary>
    public class AddinTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own control.
        /// </summary>
        private readonly ucORMaper Mapper = new ucORMaper();

        public AddinTests()
        {
            DbProviderTests.Connect();
            // Creates the control and its children before any test searches them or loads the
            // tree.
            Mapper.CreateControl();
        }

        private TreeView Tree
        {
            // Searches the whole child hierarchy; indexing [0] throws if no control named tvTables
            // exists.
            get { return (TreeView)Mapper.Controls.Find("tvTables", true)[0]; }
        }

        [Fact]
        public void LoadTables_ShowsTheTablesWithTheirAdoConfigFlags()
        {
            // Flags are kept under the open project, or "InitProject" before one is open.
            string Project = VSPlugIn.MyProject == null ? "InitProject" : VSPlugIn.MyProject.FullName;
            // Teacher and Student get different flag strings, which the asserts below expect as
            // image indexes 10 and 8.
            ADOConfig.Instance.SetFieldProperty(Project, "Teacher", "1=1");
            ADOConfig.Instance.SetFieldProperty(Project, "Student", "1>2");
            try
            {
                Mapper.LoadTables();
                TreeNodeCollection Nodes = Tree.Nodes[0].Nodes;
                Assert.Equal(10, Nodes.Cast<TreeNode>().Single(N => N.Text == "Teacher").ImageIndex);
                Assert.Equal(8, Nodes.Cast<TreeNode>().Single(N => N.Text == "Student").ImageIndex);
                // The node's Tag holds its DataTable, whose DisplayExpression carries the flag
                // string.
                Assert.Equal("1>2", ((DataTable)Nodes.Cast<TreeNode>().Single(N => N.Text == "Student").Tag).DisplayExpression);
            }
            finally
            {
                ADOConfig.Instance.DeleteFieldProperty(Project, "Teacher");
                ADOConfig.Instance.DeleteFieldProperty(Project, "Student");
            }
            // Reloading after the deletes puts Teacher back at image index 1.
            Mapper.LoadTables();
            Assert.Equal(1, Tree.Nodes[0].Nodes.Cast<TreeNode>().Single(N => N.Text == "Teacher").ImageIndex);
        }

        [Fact]
        public void ExcludeAndObjectPool_WithNoProjectOpenKeepTheFlagsUnderInitProject()
        {
            // Nulling this private static field is how the test gets the no-project case; the
            // asserts then read the flags under InitProject, and finally restores the saved value.
            System.Reflection.FieldInfo Ide = typeof(VSPlugIn).GetField("Application", BindingFlags.NonPublic | BindingFlags.Static);
            object Saved = Ide.GetValue(null);
            Ide.SetValue(null, null);
            try
            {
                Mapper.LoadTables();
                Mapper.SetTable("Teacher");
                // Each handler is invoked twice: the first click stores its string ("1=1" for the
                // object pool, "1>2" for disable), the second leaves the node at image index 1.
                foreach (string Handler in new[] { "mObjPool_Click", "mDisableTable_Click" })
                {
                    MethodInfo Click = typeof(ucORMaper).GetMethod(Handler, BindingFlags.NonPublic | BindingFlags.Instance);
                    Click.Invoke(Mapper, new object[] { null, EventArgs.Empty });
                    Assert.Equal(Handler == "mObjPool_Click" ? "1=1" : "1>2", ADOConfig.Instance.GetFieldProperty("InitProject", "Teacher"));
                    Click.Invoke(Mapper, new object[] { null, EventArgs.Empty });
                    Assert.Equal(1, Tree.SelectedNode.ImageIndex);
                }
            }
            finally
            {
                ADOConfig.Instance.DeleteFieldProperty("InitProject", "Teacher");
                Ide.SetValue(null, Saved);
            }
        }

        [Fact]
        public void ForeignKey_AFailedConfirmKeepsTheDialogOpenWithItsPairs()
        {
            DbProvider.Instance.GetDbStruct();
            DataTable Quiz = DbProvider.Instance.AddTable("Quiz");
            try
            {
                // Teacher.Name is no key, so the foreign key is refused.
                FmFKey Fm = new FmFKey(Quiz);
                bool Stayed = false;
                // ShowDialog blocks this thread, so a WinForms Timer, whose Tick runs on the same
                // message loop, inspects and closes the forms.
                Timer Closer = new Timer();
                Closer.Interval = 300;
                Closer.Tick += delegate
                {
                    // Each tick closes any open form titled Trilobita other than the dialog; once
                    // none remains, the dialog's state is recorded and closing it ends ShowDialog.
                    Form Message = Application.OpenForms.Cast<Form>().FirstOrDefault(F => F != Fm && F.Text == "Trilobita");
                    if (Message != null)
                        Message.Close();
                    else
                    {
                        Closer.Stop();
                        // The one pair added before Confirm must still be listed after the
                        // refusal.
                        Stayed = Fm.Visible && ((ListBox)Fm.Controls.Find("lstFK", true)[0]).Items.Count == 1;
                        Fm.Close();
                    }
                };
                Fm.Shown += delegate
                {
                    ((ComboBox)Fm.Controls.Find("cmbTables", true)[0]).SelectedItem = DbProvider.Instance.GetTable("Teacher");
                    ((ComboBox)Fm.Controls.Find("cmbParent", true)[0]).SelectedItem = DbProvider.Instance.GetTable("Teacher").Columns["Name"];
                    ((ComboBox)Fm.Controls.Find("cmbSon", true)[0]).SelectedIndex = 0;
                    ((Button)Fm.Controls.Find("btnAdd", true)[0]).PerformClick();
                    // Started before the Confirm click so its ticks can run inside any modal
                    // message box that click opens.
                    Closer.Start();
                    ((Button)Fm.Controls.Find("btnConfirm", true)[0]).PerformClick();
                };
                Fm.ShowDialog();
                Closer.Dispose();
                Assert.True(Stayed);
            }
            finally
            {
                DbProvider.Instance.DeleteTable("Quiz");
            }
        }

        [Fact]
        public void FieldListCommit_WritesThePendingNewColumnAndRedraws()
        {
            DbProvider.Instance.AddTable("Exam");
            try
            {
                Mapper.LoadTables();
                Mapper.SetTable("Exam");
                DataTable Exam = (DataTable)Tree.SelectedNode.Tag;
                // The column is only marked on the in-memory table; the header's Commit is what
                // writes it.
                DbProviderTests.NewColumn(Exam, "Score", "int", "4", true, false);
                // Single requires exactly one TableHeader among the diagram panel's child panels,
                // the one for Exam.
                TableHeader Header = Mapper.Controls.Find("pnlDiagram", true)[0].Controls.OfType<Panel>()
                    .SelectMany(P => P.Controls.OfType<TableHeader>()).Single();
                Header.Commit();
                Assert.Equal("int", DbProvider.Instance.GetDbStruct().Tables["Exam"].Columns["Score"].ExtendedProperties["TypeName"]);
                Assert.Equal("Exam", Tree.SelectedNode.Text);
                // After the commit the node's column has an empty OperType, so nothing is left
                // marked.
                Assert.Equal("", ((DataTable)Tree.SelectedNode.Tag).Columns["Score"].ExtendedProperties["OperType"]);
            }
            finally
            {
                DbProvider.Instance.DeleteTable("Exam");
            }
        }
    }
}
