using System.Data;
using System.Linq;
using System.Windows.Forms;
using Will.Trilobita.Addin;
using Will.Trilobita.Addin.Controls;
using Will.Trilobita.Builder;
using Xunit;

namespace Trilobita.Tests
{
    /// <summary>The add-in's ORMaper window on the tests' database, under Xvfb.</summary>
    public class AddinTests
    {
        private readonly ucORMaper Mapper = new ucORMaper();

        public AddinTests()
        {
            DbProviderTests.Connect();
            Mapper.CreateControl();
        }

        private TreeView Tree
        {
            get { return (TreeView)Mapper.Controls.Find("tvTables", true)[0]; }
        }

        [Fact]
        public void LoadTables_ShowsTheTablesWithTheirAdoConfigFlags()
        {
            // Flags are kept under the open project, or "InitProject" before one is open.
            string Project = VSPlugIn.MyProject == null ? "InitProject" : VSPlugIn.MyProject.FullName;
            ADOConfig.Instance.SetFieldProperty(Project, "Teacher", "1=1");
            ADOConfig.Instance.SetFieldProperty(Project, "Student", "1>2");
            try
            {
                Mapper.LoadTables();
                TreeNodeCollection Nodes = Tree.Nodes[0].Nodes;
                Assert.Equal(10, Nodes.Cast<TreeNode>().Single(N => N.Text == "Teacher").ImageIndex);
                Assert.Equal(8, Nodes.Cast<TreeNode>().Single(N => N.Text == "Student").ImageIndex);
                Assert.Equal("1>2", ((DataTable)Nodes.Cast<TreeNode>().Single(N => N.Text == "Student").Tag).DisplayExpression);
            }
            finally
            {
                ADOConfig.Instance.DeleteFieldProperty(Project, "Teacher");
                ADOConfig.Instance.DeleteFieldProperty(Project, "Student");
            }
            Mapper.LoadTables();
            Assert.Equal(1, Tree.Nodes[0].Nodes.Cast<TreeNode>().Single(N => N.Text == "Teacher").ImageIndex);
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
                DbProviderTests.NewColumn(Exam, "Score", "int", "4", true, false);
                TableHeader Header = Mapper.Controls.Find("pnlDiagram", true)[0].Controls.OfType<Panel>()
                    .SelectMany(P => P.Controls.OfType<TableHeader>()).Single();
                Header.Commit();
                Assert.Equal("int", DbProvider.Instance.GetDbStruct().Tables["Exam"].Columns["Score"].ExtendedProperties["TypeName"]);
                Assert.Equal("Exam", Tree.SelectedNode.Text);
                Assert.Equal("", ((DataTable)Tree.SelectedNode.Tag).Columns["Score"].ExtendedProperties["OperType"]);
            }
            finally
            {
                DbProvider.Instance.DeleteTable("Exam");
            }
        }
    }
}
