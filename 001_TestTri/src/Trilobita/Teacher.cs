using System;
using Will.Trilobita.Engine;

namespace TestTri.Trilobita
{
    #region Teacher

    /// <summary>
    /// Mapped row for the Teacher table. Only fields with a Field attribute are mapped, and the
    /// public setters call SetFlag to mark the row as changed.
    /// </summary>
    [Table("Teacher", false)]
    public class Teacher : TrilobitaRow
    {
        #region Class Fields
        [Field("ID", "N", -1, true, true)]
        private int _ID;
        [Field("Name", "S", -1, false, false)]
        private string _Name;
        #endregion

        #region Reference Methods
        public override string ToString()
        {
            return Name;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for new rows.
        /// </summary>
        public Teacher()
        {
            this.TableName = "Teacher";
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
        #endregion

        #region Class Static Methods
        /// <summary>
        /// Gets a row from the database based on Primary Key ID Supplied.
        /// </summary>
        /// <param name="AID"> The Primary Key of the row to find.</param>
        /// <returns> A filled Table Object, or null when no row has that ID. </returns>
        public static Teacher GetTeacher(int AID)
        {
            Teacher[] Rows = GetTeachers("select * from Teacher where ID = " + AID);
            return Rows == null ? null : Rows[0];
        }

        /// <summary>
        /// Allows the retrieval of Teacher objects using raw SQL.
        /// </summary>
        /// <param name="ASQL"> The SQL string used for the Search. </param>
        /// <returns> An array of Teacher defined by the SQL passed into this method. </returns>
        public static Teacher[] GetTeachers(string ASQL)
        {
            return TrilobitaRow.GetRowsFromSQL<Teacher>(ASQL);
        }
        #endregion
    }
    #endregion
}
