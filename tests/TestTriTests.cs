/*
 * Runs TestTri's row classes and form through the engine against SampleDb, whose connection string
 * comes from TestTri's own config file. StudentNoKey maps the Student table without a key field,
 * so the keyless and decimal paths can be checked on the same table. Helpers create uniquely named
 * rows so each test finds its own data by name among rows left by earlier runs. The assembly
 * attribute turns off parallel runs, since tests in different classes switch the static engine
 * connection string and share the test database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using TestTri;
using TestTri.Trilobita;
using Will.Trilobita.Engine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Trilobita.Tests
{
    /// <summary>Student's Name and TeacherID alone: a row type with no key field, its teacher a decimal.</summary>
    [Table("Student", false)]
    public class StudentNoKey : TrilobitaRow
    {
        [Field("Name", "S", -1, false, false)]
        private string _Name;
        /// <summary>
        /// The decimal TeacherID lets the culture test check how a decimal is written to an int
        /// column.
        /// </summary>
        [Field("TeacherID", "N", -1, false, false)]
        private decimal _TeacherID;

        public string Name { get { return _Name; } set { _Name = value; SetFlag(); } }
        public decimal TeacherID { get { return _TeacherID; } set { _TeacherID = value; SetFlag(); } }
    }

    /// <summary>The engine's jobs through TestTri's rows, on SampleDb as TestTri's own setting names it.</summary>
    public class TestTriTests
    {
        public TestTriTests()
        {
            // Runs before every test, so a test that points the engine at another database doesn't
            // affect the next.
            Will.Trilobita.Engine.Configuration.SetDbConnString(ConfigurationManager.OpenExeConfiguration(typeof(Form1).Assembly.Location).AppSettings.Settings["DbConnString"].Value);
        }

        private static Teacher AnyTeacher()
        {
            // GetTeachers gives null rather than an empty array when nothing matches, so a teacher
            // is created only on an empty table.
            Teacher[] Teachers = Teacher.GetTeachers("select * from Teacher");
            if (Teachers != null)
                return Teachers[0];
            Teacher Row = new Teacher();
            Row.Name = "Tests";
            Row.Save();
            return Row;
        }

        private static Student NewStudent(string AName)
        {
            Student Row = new Student();
            Row.Name = AName;
            Row.TeacherID = AnyTeacher().ID;
            Row.Save();
            return Row;
        }

        private static int CountTeachers(string AName)
        {
            Teacher[] Rows = Teacher.GetTeachers("select * from Teacher where Name = '" + AName + "'");
            // Null from GetTeachers counts as zero matches.
            return Rows == null ? 0 : Rows.Length;
        }

        [Fact]
        public void Insert_ReadsIdentityBackSetsKeysAndFiresAfterNewRow()
        {
            Student Row = new Student();
            bool Fired = false;
            Row.AfterNewRowEvent += delegate { Fired = true; };
            Row.Name = "Insert " + Guid.NewGuid();
            Row.TeacherID = AnyTeacher().ID;
            Row.Save();
            Assert.True(Row.ID > 0);
            // Keys is the column name, a full-width bar and the value, so an ID of 42 gives
            // "ID｜42".
            Assert.Equal("ID｜" + Row.ID, Row.Keys);
            Assert.True(Fired);
            Assert.Equal(WillStatus.Newed, Row.Status);
            Assert.Equal(Row.Name, Student.GetStudent(Row.ID).Name);

            // No key field, and a decimal written under a culture whose decimal separator is a comma.
            CultureInfo Culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as decimal separator, so culture-bound formatting would write
            // 12,0 where 12.0 is needed.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                StudentNoKey NoKey = new StudentNoKey();
                NoKey.Name = "NoKey " + Guid.NewGuid();
                NoKey.TeacherID = AnyTeacher().ID + 0.0m;
                NoKey.Save();
                Assert.Equal("", NoKey.Keys);
                // The stored TeacherID, read back through Student, equals the decimal's integer
                // part.
                Assert.Equal((int)NoKey.TeacherID, Student.GetStudents("select * from Student where Name = '" + NoKey.Name + "'")[0].TeacherID);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = Culture;
            }
        }

        [Fact]
        public void Update_WritesNameAndPictureBytes()
        {
            // Read back through GetStudent, so the row starts at status None rather than Newed.
            Student Row = Student.GetStudent(NewStudent("Update " + Guid.NewGuid()).ID);
            Assert.Equal(WillStatus.None, Row.Status);
            Row.Name = "Renamed " + Guid.NewGuid();
            // The 8x6 bitmap is stored as Detail bytes, compared after the round trip, and the
            // image rebuilt from them keeps width 8.
            Row.DetailImage = new Bitmap(8, 6);
            Assert.Equal(WillStatus.Update, Row.Status);
            Row.Save();
            Student Saved = Student.GetStudent(Row.ID);
            Assert.Equal(Row.Name, Saved.Name);
            Assert.Equal(Row.Detail, Saved.Detail);
            Assert.Equal(8, Saved.DetailImage.Width);
        }

        [Fact]
        public void Delete_RemovesTheRowByKeys()
        {
            Student Row = NewStudent("Delete " + Guid.NewGuid());
            Row.Delete();
            // Delete is followed by Save, after which the status is Deleted and the row is gone.
            Row.Save();
            Assert.Equal(WillStatus.Deleted, Row.Status);
            Assert.Null(Student.GetStudents("select * from Student where ID = " + Row.ID));
        }

        [Fact]
        public void SaveBatch_CommitsAllOrRollsBackAll()
        {
            // Counts are taken before and after, since earlier runs leave rows with these names.
            int Saved = CountTeachers("TestSaveRows");
            OtherMethods.SaveRows();
            Assert.Equal(Saved + 1, CountTeachers("TestSaveRows"));

            int Rejected = CountTeachers("TestTransaction");
            // Transaction must add no row, so its count stays unchanged.
            OtherMethods.Transaction();
            Assert.Equal(Rejected, CountTeachers("TestTransaction"));

            string Name = "Batch " + Guid.NewGuid();
            Teacher Good = new Teacher();
            Good.Name = Name;
            Teacher TooLong = new Teacher();
            TooLong.Name = new string('x', 51);
            // The 51-character name makes the batch fail: Save returns false, and Good, earlier in
            // the list, is not kept either.
            Assert.False(TrilobitaRow.Save(new List<TrilobitaRow> { Good, TooLong }));
            Assert.Equal(0, CountTeachers(Name));
        }

        [Fact]
        public void QueryBySql_ReturnsLoadedRowsWithKeysOrNull()
        {
            Student Row = NewStudent("Sql " + Guid.NewGuid());
            Student[] Found = Student.GetStudents("select * from Student where Name = '" + Row.Name + "'");
            Assert.Single(Found);
            Assert.Equal(Row.ID, Found[0].ID);
            Assert.Equal(Row.Keys, Found[0].Keys);
            Assert.Null(Student.GetStudents("select * from Student where ID = -1"));
            // Reading the same table into the keyless type leaves Keys empty.
            Assert.Equal("", TrilobitaRow.GetRowsFromSQL<StudentNoKey>("select * from Student where ID = " + Row.ID).Single().Keys);

            // The reader keeps its connection: the next caller gets another one.
            var Reader = DbOperator.GetTrilobitaRows("select * from Student where ID = " + Row.ID);
            Assert.Single(Student.GetStudents("select * from Student where ID = " + Row.ID));
            Assert.True(Reader.Read());
            Reader.Close();
        }

        [Fact]
        public void QueryByExample_MatchesTheNonEmptyFields()
        {
            string Name = "Example " + Guid.NewGuid();
            Student First = NewStudent(Name);
            NewStudent(Name);
            NewStudent("Other " + Guid.NewGuid());
            Student Example = new Student();
            Example.Name = Name;
            // Only Name is set on the example, so the two students with that name match and the
            // third doesn't.
            Student[] Found = Student.GetStudents(Example);
            Assert.Equal(2, Found.Length);
            Assert.All(Found, delegate (Student S) { Assert.Equal(Name, S.Name); Assert.Equal(WillStatus.None, S.Status); });
            // Found[0] is the first of the two inserted.
            Assert.Equal(First.Keys, Found[0].Keys);
            StudentNoKey NoKey = new StudentNoKey();
            NoKey.Name = Name;
            Assert.Equal(2, TrilobitaRow.GetTrilobitaRows(NoKey).Length);
        }

        [Fact]
        public void Settings_NewConnStringReachesPooledConnections()
        {
            string SampleDb = ConfigurationManager.OpenExeConfiguration(typeof(Form1).Assembly.Location).AppSettings.Settings["DbConnString"].Value;
            Assert.NotNull(Teacher.GetTeachers("select * from Teacher"));
            DbProviderTests.Connect();
            // The insert after the switch must land in the tests' database, even though
            // connections were opened on SampleDb just before.
            Will.Trilobita.Engine.Configuration.SetDbConnString(DbProviderTests.ConnString);
            Teacher Row = new Teacher();
            Row.Name = "Settings " + Guid.NewGuid();
            Row.Save();
            Assert.Single(Teacher.GetTeachers("select * from Teacher where Name = '" + Row.Name + "'"));
            Will.Trilobita.Engine.Configuration.SetDbConnString(SampleDb);
            // After switching back, SampleDb has no row with that name.
            Assert.Equal(0, CountTeachers(Row.Name));
        }

        [Fact]
        public void Pool_GivesEachCallerItsOwnConnection()
        {
            // One more than the pool holds, so at least one is new.
            List<DbConnectPool.Connection> Held = new List<DbConnectPool.Connection>();
            // For a pool reporting 5, Count runs from 5 down to 0, taking 6 connections.
            for (int Count = DbConnectPool.Instance.GetPoolLinks(); Count >= 0; Count--)
                Held.Add(DbConnectPool.Instance.GetConnection());
            using (DbConnectPool.Connection Next = DbConnectPool.Instance.GetConnection())
            {
                // Distinct shows no connection was handed out twice.
                Assert.Equal(Held.Count, Held.Distinct().Count());
                Assert.DoesNotContain(Next, Held);
            }
            Held.ForEach(delegate (DbConnectPool.Connection C) { C.Dispose(); });
        }

        [Fact]
        public void Form1_OpensWithTheStudentsListed()
        {
            Student Row = NewStudent("Form " + Guid.NewGuid());
            using (Form1 Form = new Form1())
            {
                Form.Show();
                // DoEvents runs pending messages so the list is filled before the check.
                Application.DoEvents();
                ListView List = (ListView)Form.Controls["lvStudents"];
                // Column 1 must hold the new student's name and column 2 must not be empty.
                Assert.Contains(List.Items.Cast<ListViewItem>(), delegate (ListViewItem I) { return I.SubItems[1].Text == Row.Name && I.SubItems[2].Text != ""; });
            }
        }
    }
}
