/*
 * Exercises DbProvider.Instance's table, key, column and export operations against a database the
 * tests build themselves. Connect drops and recreates TrilobitaTests, runs SampleDb.sql into it
 * with sqlcmd under mono, and records success in a static flag so later calls, from this class or
 * AddinTests, only reset ConnString. Tests change the provider's in-memory tables, commit them,
 * then reread the structure through Reload to check what the database holds. Each test deletes the
 * tables it adds, and NewColumn builds columns the way the field list's New does for
 * CommitTableChange to write.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using MySqlConnector;
using Will.Trilobita.Builder;
using Xunit;

namespace Trilobita.Tests
{
    /// <summary>The builder's jobs through DbProvider.Instance, on a database of the tests' own shaped like SampleDb.</summary>
    public class DbProviderTests
    {
        /// <summary>
        /// Server-level string with no catalog; ConnString adds the tests' database, and the
        /// bad-string test appends a wrong password to it.
        /// </summary>
        private const string Server = "Data Source=127.0.0.1;User ID=sa;Password=Trilobita1";
        internal const string ConnString = Server + ";Initial Catalog=TrilobitaTests";
        /// <summary>
        /// Static, so the database is built at most once per test process however many instances
        /// call Connect.
        /// </summary>
        private static bool Created;
        private readonly DbProvider Provider = DbProvider.Instance;

        public DbProviderTests()
        {
            Connect();
            Provider.GetDbStruct();
        }

        /// <summary>Creates the tests' database once, from SampleDb.sql, and connects DbProvider to it.</summary>
        internal static void Connect()
        {
            if (!Created)
            {
                using (MySqlConnection Conn = new MySqlConnection(Server))
                {
                    Conn.Open();
                    // Dropped first so rows and tables left from an earlier run don't carry into
                    // this one.
                    new MySqlCommand("drop database if exists TrilobitaTests; create database TrilobitaTests", Conn).ExecuteNonQuery();
                }
                // sqlcmd.exe runs under mono with the same sa login on the script RepoPath finds;
                // UseShellExecute false starts it directly.
                Process SqlCmd = Process.Start(new ProcessStartInfo("mono", "sqlcmd.exe -S 127.0.0.1 -d TrilobitaTests -U sa -P Trilobita1 -i " + RepoPath("001_TestTri/SampleDb.sql")) { UseShellExecute = false });
                SqlCmd.WaitForExit();
                // A nonzero exit fails the calling test and leaves Created false, so the next
                // Connect tries again.
                Assert.Equal(0, SqlCmd.ExitCode);
                Created = true;
            }
            // Set on every call, so a test that pointed the provider elsewhere is put back here.
            DbProvider.Instance.ConnString = ConnString;
        }

        internal static string RepoPath(string AName)
        {
            string Dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binary's folder until one contains 001_TestTri; at the root
            // GetDirectoryName returns null and Path.Combine then throws, so a missing folder ends
            // in an exception.
            while (!Directory.Exists(Path.Combine(Dir, "001_TestTri")))
                Dir = Path.GetDirectoryName(Dir);
            return Path.Combine(Dir, AName);
        }

        /// <summary>A column as the field list's New makes it, marked for adding.</summary>
        internal static DataColumn NewColumn(DataTable ATable, string AName, string AType, string ALength, bool ANull, bool AAuto)
        {
            DataColumn Col = new DataColumn(AName);
            foreach (string Key in new string[] { "SavedName", "SavedType", "SavedLen", "SavedIsNull", "SaveAuto" })
                Col.ExtendedProperties.Add(Key, "");
            // Empty Saved values and OperType "1>1" make a column not yet in the database;
            // CommitTableChange adds such columns, as the tests' reloads show.
            Col.ExtendedProperties.Add("OperType", "1>1");
            Col.ExtendedProperties.Add("TypeName", AType);
            Col.ExtendedProperties.Add("DataLength", ALength);
            Col.AllowDBNull = ANull;
            Col.AutoIncrement = AAuto;
            ATable.Columns.Add(Col);
            return Col;
        }

        private DataTable Reload(string ATable)
        {
            // Rereads the whole structure, so the table reflects what was committed rather than
            // the in-memory copy; the collection indexer gives null when no table has that name.
            return Provider.GetDbStruct().Tables[ATable];
        }

        [Fact]
        public void Connect_ReadsTablesKeysColumnsAndRelations()
        {
            DataSet Ds = Provider.GetDbStruct();
            DataTable Student = Ds.Tables["Student"];
            Assert.Equal(new[] { "ID" }, Student.PrimaryKey.Select(C => C.ColumnName));
            Assert.True(Student.Columns["ID"].AutoIncrement);
            Assert.Equal("int", Student.Columns["ID"].ExtendedProperties["TypeName"]);
            Assert.Equal("varchar", Student.Columns["Name"].ExtendedProperties["TypeName"]);
            Assert.Equal("50", Student.Columns["Name"].ExtendedProperties["DataLength"]);
            Assert.Equal("image", Student.Columns["Detail"].ExtendedProperties["TypeName"]);
            Assert.True(Student.Columns["Name"].AllowDBNull);
            Assert.False(Ds.Tables["Teacher"].Columns["Name"].AllowDBNull);
            // SampleDb's relation is looked up by name on the parent's ChildRelations.
            DataRelation Rel = Ds.Tables["Teacher"].ChildRelations["FK_Student_Teacher"];
            Assert.Equal("TeacherID", Rel.ChildColumns.Single().ColumnName);
            Assert.Equal("ID", Rel.ParentColumns.Single().ColumnName);
        }

        [Fact]
        public void Connect_BadStringThrowsAndKeepsTheOldOne()
        {
            // The setter throws for the wrong password, and the next assert checks that the
            // previous string stayed in place.
            Assert.ThrowsAny<Exception>(delegate { Provider.ConnString = Server + ";Password=wrong;Initial Catalog=TrilobitaTests"; });
            Assert.Equal(ConnString, Provider.ConnString);
        }

        [Fact]
        public void Tables_AddRenameDelete()
        {
            Assert.NotNull(Provider.AddTable("Room"));
            Assert.NotNull(Reload("Room"));
            Provider.UpdateTabelName("Room", "Hall");
            Assert.Null(Reload("Room"));
            // AddTable gives a new table one column, Default Field, which survives the rename.
            Assert.Equal("Default Field", Reload("Hall").Columns[0].ColumnName);
            Provider.DeleteTable("Hall");
            Assert.Null(Reload("Hall"));

            // A child table goes with its relation to the parent.
            DataTable Mark = Provider.AddTable("Mark");
            NewColumn(Mark, "StudentID", "int", "4", false, false);
            Provider.CommitTableChange(Mark);
            Provider.SetFKey("Mark", "Student", new[] { Mark.Columns["StudentID"] }, new[] { Provider.GetTable("Student").Columns["ID"] });
            Provider.DeleteTable("Mark");
            // Checked both on the provider's copy and after a fresh read.
            Assert.Null(Provider.GetTable("Mark"));
            Assert.Null(Reload("Mark"));
        }

        [Fact]
        public void Keys_TwoColumnPrimaryKeyAndForeignKey()
        {
            DataTable Enrolment = Provider.AddTable("Enrolment");
            NewColumn(Enrolment, "StudentID", "int", "4", false, false);
            Provider.CommitTableChange(Enrolment);
            // Reloaded so the key is set on columns as the database reports them, including the
            // committed StudentID.
            Enrolment = Reload("Enrolment");
            // Two columns give a composite key, read back in the same order.
            Provider.SetPrimaryKey("Enrolment", new[] { Enrolment.Columns["Default Field"], Enrolment.Columns["StudentID"] });
            Enrolment = Reload("Enrolment");
            Assert.Equal(new[] { "Default Field", "StudentID" }, Enrolment.PrimaryKey.Select(C => C.ColumnName));

            Provider.SetFKey("Enrolment", "Student", new[] { Enrolment.Columns["StudentID"] }, new[] { Provider.GetTable("Student").Columns["ID"] });
            // The relation name follows FK_child_parent, as SampleDb's FK_Student_Teacher does.
            Assert.Equal("StudentID", Reload("Student").ChildRelations["FK_Enrolment_Student"].ChildColumns.Single().ColumnName);
            // RmoveFKey takes the parent first and the child second, the reverse of SetFKey's
            // order.
            Provider.RmoveFKey("Student", "Enrolment");
            Assert.Empty(Reload("Enrolment").ParentRelations);
            Provider.DeleteTable("Enrolment");
        }

        [Fact]
        public void Columns_CommitAddAlterRenameDropAndIdentity()
        {
            DataTable Course = Provider.AddTable("Course");
            NewColumn(Course, "Title", "varchar", "20", true, false);
            NewColumn(Course, "Code", "char", "5", false, false);
            NewColumn(Course, "ID", "int", "4", false, true);
            NewColumn(Course, "Photo", "varbinary", "100", true, false);
            NewColumn(Course, "Fee", "numeric", "9", true, false);
            Provider.CommitTableChange(Course);
            // numeric already maps to decimal on the in-memory column when the commit returns,
            // before any reload.
            Assert.Equal(typeof(decimal), Course.Columns["Fee"].DataType);
            Course = Reload("Course");
            Assert.Equal("100", Course.Columns["Photo"].ExtendedProperties["DataLength"]);
            Assert.Equal("20", Course.Columns["Title"].ExtendedProperties["DataLength"]);
            Assert.True(Course.Columns["Title"].AllowDBNull);
            Assert.False(Course.Columns["Code"].AllowDBNull);
            Assert.Equal("char", Course.Columns["Code"].ExtendedProperties["TypeName"]);
            Assert.True(Course.Columns["ID"].AutoIncrement);

            // The second commit renames and alters Title, marked "1=1"; Code, marked "1<1", is
            // absent after the reload; ID is marked "1=1" with nothing changed and must keep its
            // identity.
            DataColumn Title = Course.Columns["Title"];
            Title.ColumnName = "Subject";
            Title.ExtendedProperties["TypeName"] = "nvarchar";
            Title.ExtendedProperties["DataLength"] = "40";
            Title.AllowDBNull = false;
            Title.ExtendedProperties["OperType"] = "1=1";
            Course.Columns["Code"].ExtendedProperties["OperType"] = "1<1";
            Course.Columns["ID"].ExtendedProperties["OperType"] = "1=1";
            Provider.CommitTableChange(Course);
            Course = Reload("Course");
            Assert.Null(Course.Columns["Title"]);
            Assert.Null(Course.Columns["Code"]);
            Assert.Equal("nvarchar", Course.Columns["Subject"].ExtendedProperties["TypeName"]);
            Assert.Equal("40", Course.Columns["Subject"].ExtendedProperties["DataLength"]);
            Assert.False(Course.Columns["Subject"].AllowDBNull);
            Assert.True(Course.Columns["ID"].AutoIncrement);

            DataColumn Subject = Course.Columns["Subject"];
            Subject.ColumnName = "Topic";
            Subject.ExtendedProperties["TypeName"] = "text";
            Subject.AllowDBNull = true;
            // RestoreTable puts back the values held in the column's Saved properties: name
            // Subject, type nvarchar, not null.
            Provider.RestoreTable(Subject);
            Assert.Equal("Subject", Subject.ColumnName);
            Assert.Equal("nvarchar", Subject.ExtendedProperties["TypeName"]);
            Assert.False(Subject.AllowDBNull);

            // A later column's failure rolls the edit back (on SQL Server), so no Saved value moves.
            Subject.ColumnName = "Topic";
            Subject.ExtendedProperties["OperType"] = "1=1";
            // Bad is added after the renamed column so the commit fails on it, after Topic's
            // rename has been attempted.
            NewColumn(Course, "Bad", "nosuchtype", "", true, false);
            Assert.ThrowsAny<Exception>(delegate { Provider.CommitTableChange(Course); });
            Assert.Equal("Subject", Subject.ExtendedProperties["SavedName"]);
            Provider.DeleteTable("Course");
        }

        [Fact]
        public void Export_WritesClassesThatCompileAndWork()
        {
            // A GUID-named temp folder per run, so files from an earlier export can't be compiled
            // by mistake.
            string Dir = Path.Combine(Path.GetTempPath(), "TrilobitaExport" + Guid.NewGuid().ToString("N"));
            Provider.OutPutPath = Dir;
            Provider.DefaultNameSpace = "Exported";
            Provider.ExportSingleTable("Student");
            // Exporting Student is expected to write Teacher.cs too, since both files are compiled
            // together below.
            string[] Files = { Path.Combine(Dir, "Student.cs"), Path.Combine(Dir, "Teacher.cs") };

            // The generated classes reference only System, System.Data and the engine assembly
            // holding TrilobitaRow.
            CompilerParameters Options = new CompilerParameters(new[] { "System.dll", "System.Data.dll", typeof(Will.Trilobita.Engine.TrilobitaRow).Assembly.Location });
            Options.GenerateInMemory = true;
            CompilerResults Result = new CSharpCodeProvider().CompileAssemblyFromFile(Options, Files);
            // Errors are turned into strings so a failure prints every compiler message; warnings
            // are ignored.
            Assert.Empty(Result.Errors.Cast<CompilerError>().Where(E => !E.IsWarning).Select(E => E.ToString()));

            // The engine's connection is set separately from DbProvider's, to the same test
            // database.
            Will.Trilobita.Engine.Configuration.SetDbConnString(ConnString);
            Type TeacherType = Result.CompiledAssembly.GetType("Exported.Teacher");
            // dynamic lets the test use the properties and Save of a type known only at run time.
            dynamic Row = Activator.CreateInstance(TeacherType);
            Row.Name = "Exported " + Guid.NewGuid();
            Row.Save();
            // An ID above zero shows the identity value was read back into the row on Save.
            Assert.True(Row.ID > 0);
            // The string overload of GetTeachers is looked up by its parameter types.
            Array Found = (Array)TeacherType.GetMethod("GetTeachers", new[] { typeof(string) }).Invoke(null, new object[] { "select * from Teacher where ID = " + Row.ID });
            Assert.Equal((string)Row.Name, ((dynamic)Found.GetValue(0)).Name);

            // A table without a primary key, as AddTable makes it.
            DataTable Note = Provider.AddTable("Note");
            // Renaming Default Field and marking it "1=1" commits a rename, and the table keeps no
            // primary key.
            Note.Columns["Default Field"].ColumnName = "Title";
            Note.Columns["Title"].ExtendedProperties["OperType"] = "1=1";
            Provider.CommitTableChange(Note);
            Provider.GetDbStruct();
            try
            {
                Provider.ExportSingleTable("Note");
                Result = new CSharpCodeProvider().CompileAssemblyFromFile(Options, Path.Combine(Dir, "Note.cs"));
                Assert.Empty(Result.Errors.Cast<CompilerError>().Where(E => !E.IsWarning).Select(E => E.ToString()));
                dynamic NoteRow = Activator.CreateInstance(Result.CompiledAssembly.GetType("Exported.Note"));
                NoteRow.Title = "Exported";
                NoteRow.Save();
                // For the keyless table, the generated class offers a parameterless GetNote, whose
                // row's Title must match the one just saved.
                Assert.Equal("Exported", ((dynamic)Result.CompiledAssembly.GetType("Exported.Note").GetMethod("GetNote").Invoke(null, new object[0])).Title);
            }
            finally
            {
                Provider.DeleteTable("Note");
            }
        }
    }
}
