using System;
using System.IO;
using Will.Trilobita.Engine;
using System.Drawing;

namespace TestTri.Trilobita
{
    #region Student

    /// <summary>
    /// Mapped row for the Student table. Only fields with a Field attribute are mapped, and the
    /// public setters call SetFlag to mark the row as changed.
    /// </summary>
    [Table("Student", false)]
    public class Student : TrilobitaRow
    {
        #region Class Fields
        /// <summary>
        /// ID has no public setter. It is assigned only by the hard-copy constructor or by the
        /// engine.
        /// </summary>
        [Field("ID", "N", -1, true, true)]
        private int _ID;
        /// <summary>
        /// Not mapped. Holds the ID as of the last load or commit, and the after-commit handlers
        /// refresh it.
        /// </summary>
        private int OldID;
        [Field("Name", "S", -1, false, false)]
        private string _Name;
        [Field("Detail", "S", -1, false, false)]
        private byte[] _Detail;
        [Field("TeacherID", "N", -1, false, false)]
        private int _TeacherID;
        #endregion

        #region Reference Methods
        public override string ToString()
        {
            return Name;
        }
        #endregion

        #region Class Methods
        #region Additional Field Methods
        public Image DetailImage
        {
            get
            {
                // A null Detail, or bytes that are not a valid image, are caught here and give
                // null instead of an exception.
                try
                {
                    // GDI+ reads an image from its stream for as long as the image lives, so a copy
                    // that needs no stream is returned before the stream is closed.
                    MemoryStream ms = new MemoryStream(Detail);
                    Image loaded = Image.FromStream(ms);
                    Image result = new Bitmap(loaded);
                    loaded.Dispose();
                    ms.Close();
                    return result;
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                try
                {
                    // A null image leaves Detail unchanged rather than clearing the stored bytes.
                    if(value == null) return;
                    MemoryStream ms = new MemoryStream();
                    value.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                    byte[] result = new byte[(int)ms.Length];
                    // Save leaves the position at the end, so without this rewind Read would copy
                    // nothing.
                    ms.Position = 0;
                    ms.Read(result, 0, (int)ms.Length);
                    ms.Close();
                    Detail = result;
                }
                catch (Exception e)
                {
                    // On failure the error only goes to the console and Detail keeps its old
                    // value.
                    Console.Write(e.Message);
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for new rows. The handlers keep OldID in step with ID after each commit.
        /// </summary>
        public Student()
        {
            this.TableName = "Student";
            this.AfterNewRowEvent += new NewedRow(AfterNewRow);
            this.AfterUpdateRowEvent += new UpdatedRow(AfterUpdateRow);
        }

        /// <summary>
        /// HardCopy Constructor. Creates a row that is already loaded.
        /// </summary>
        private Student(int AID, string AName, byte[] ADetail, int ATeacherID)
        {
            // Assigns the backing fields directly, so SetFlag is never called and the row stays
            // loaded.
            this.Status = WillStatus.None;
            this._ID = AID;
            this._Name = AName;
            this._Detail = ADetail;
            this._TeacherID = ATeacherID;
            this.OldID = AID;
        }
        #endregion

        #region PropertyFields
        /// <summary>
        /// The row ID. This field is read-only.
        /// </summary>
        public int ID
        {
            get { return this._ID; }
        }

        public string Name
        {
            get { return this._Name; }
            set { this._Name = value; this.SetFlag(); }
        }

        public byte[] Detail
        {
            get { return this._Detail; }
            set { this._Detail = value; this.SetFlag(); }
        }

        public int TeacherID
        {
            get { return this._TeacherID; }
            set { this._TeacherID = value; this.SetFlag(); }
        }
        #endregion

        #region Related Tables Methods

        #region Related to Teacher by TeacherID matching Teacher.ID
        /// <summary>
        /// This will retrieve a Teacher row selecting ID 
        /// where the TeacherID matches it.
        /// </summary>
        /// <returns>Teacher</returns>
        public Teacher GetTeacher()
        {
            return Teacher.GetTeacher(this._TeacherID);
        }
        #endregion

        #endregion

        #region Overridden Methods
        #region New/Update events overridden Methods
        /// <summary>
        /// This is the event handler method for after new row commit. 
        /// It records the current ID as the old ID.
        /// </summary>
        private void AfterNewRow()
        {
            this.OldID = this._ID;
        }

        /// <summary>
        /// This is the event handler method for after update existing row commit. 
        /// It records the current ID as the old ID.
        /// </summary>
        private void AfterUpdateRow()
        {
            this.OldID = this._ID;
        }
        #endregion
        #endregion
        #endregion

        #region Class Static Methods
        /// <summary>
        /// Gets a row from the database based on Primary Key ID Supplied.
        /// </summary>
        /// <param name="AID"> The Primary Key of the row to find.</param>
        /// <returns> A filled Table Object </returns>
        public static Student GetStudent(int AID)
        {
            // AID is an int, so only digits reach the SQL. The first match is taken, so at least
            // one row must exist.
            return GetStudents("select * from Student where ID = " + AID)[0];
        }

        /// <summary>
        /// Gets an array of Students objects that match the criteria set in ARow.
        /// </summary>
        /// <param name="ARow"> A row describing the rows to retrieve.
        /// </param>       
        /// <returns> An array of Student objects as defined. </returns>
        public static Student[] GetStudents(Student ARow)
        {
            return TrilobitaRow.GetTrilobitaRows<Student>(ARow);
        }

        /// <summary>
        /// Allows the retrieval of Student objects using raw SQL.  
        /// Pass in the SQL as a string value and this will return an array of Student
        /// objects that fit the criteria.
        /// </summary>
        /// <param name="ASQL"> 
        /// The SQL string used for the Search.
        /// </param>
        /// <returns> An array of Student defined by the SQL passed into this method. </returns>
        public static Student[] GetStudents(string ASQL)
        {
            return TrilobitaRow.GetRowsFromSQL<Student>(ASQL);
        }
        #endregion
    }
    #endregion
}
