/*
 * Builds the student window in code and runs every button, the list's selection change and the
 * form's Load through Run, which turns a thrown exception into an error box. Each Student row
 * shown is kept in its list item's Tag, and Selected hands that row back to Rename, Delete and the
 * detail pane. The teacher combo box holds Teacher rows after an empty first item. A picture
 * chosen with Picture... waits in NewImage until the next Add or Rename saves it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TestTri.Trilobita;

namespace TestTri
{
    /// <summary>
    /// TestTri's main window: lists the students with their teachers, and adds, renames, deletes and
    /// finds them through the Trilobita rows.
    /// </summary>
    public class Form1 : Form
    {
        private ListView lvStudents = new ListView();
        private TextBox txtName = new TextBox();
        private ComboBox cboTeacher = new ComboBox();
        private TextBox txtID = new TextBox();
        private PictureBox picDetail = new PictureBox();
        private Label lblTeacher = new Label();
        /// <summary>
        /// The picture chosen but not yet saved; null when none is waiting, and cleared after each
        /// Add or Rename whose Save returns.
        /// </summary>
        private Image NewImage = null;

        public Form1()
        {
            Text = "TestTri";
            ClientSize = new Size(640, 400);
            lvStudents.Name = "lvStudents";
            lvStudents.View = View.Details;
            lvStudents.FullRowSelect = true;
            lvStudents.MultiSelect = false;
            // Keeps the selected row highlighted while focus is on the text boxes or buttons, so
            // the row that Rename and Delete act on stays visible.
            lvStudents.HideSelection = false;
            lvStudents.Columns.Add("ID", 50);
            lvStudents.Columns.Add("Name", 150);
            lvStudents.Columns.Add("Teacher", 150);
            lvStudents.SetBounds(8, 8, 360, 384);
            // Moving from one row to another fires this once as the old row is deselected and once
            // for the new one, which is why ShowSelected returns on an empty selection.
            lvStudents.SelectedIndexChanged += delegate { Run(ShowSelected); };
            Controls.Add(lvStudents);

            AddLabel("Name", 8);
            txtName.SetBounds(450, 8, 180, 20);
            AddLabel("Teacher", 34);
            cboTeacher.DropDownStyle = ComboBoxStyle.DropDownList;
            cboTeacher.SetBounds(450, 34, 180, 20);
            AddLabel("ID", 60);
            txtID.SetBounds(450, 60, 60, 20);
            Controls.AddRange(new Control[] { txtName, cboTeacher, txtID });

            AddButton("Picture...", 0, 0, ChoosePicture);
            AddButton("Add", 1, 0, AddStudent);
            AddButton("Rename", 0, 1, RenameStudent);
            AddButton("Delete", 1, 1, DeleteStudent);
            AddButton("Find", 0, 2, FindStudents);
            AddButton("Find ID", 1, 2, FindStudent);
            // Both reload the teacher list afterwards, so the combo box is read again from the
            // Teacher table.
            AddButton("Save Rows", 0, 3, delegate { OtherMethods.SaveRows(); LoadTeachers(); });
            AddButton("Transaction", 1, 3, delegate { OtherMethods.Transaction(); LoadTeachers(); });
            AddButton("All", 0, 4, LoadStudents);

            lblTeacher.SetBounds(376, 250, 254, 20);
            picDetail.SetBounds(376, 274, 254, 118);
            picDetail.SizeMode = PictureBoxSizeMode.Zoom;
            Controls.AddRange(new Control[] { lblTeacher, picDetail });

            Load += delegate { Run(delegate { LoadTeachers(); LoadStudents(); }); };
        }

        private void AddLabel(string AText, int ATop)
        {
            Label Lab = new Label();
            Lab.Text = AText;
            Lab.SetBounds(376, ATop + 3, 70, 20);
            Controls.Add(Lab);
        }

        private void AddButton(string AText, int AColumn, int ARow, MethodInvoker AClick)
        {
            Button Btn = new Button();
            Btn.Text = AText;
            // Two columns 128 pixels apart from x 376, and rows 30 apart from y 92: column 1, row
            // 3 (Transaction) lands at (504, 182), and row 4 ends at 238, above the teacher label
            // at 250.
            Btn.SetBounds(376 + AColumn * 128, 92 + ARow * 30, 120, 26);
            Btn.Click += delegate { Run(AClick); };
            Controls.Add(Btn);
        }

        /// <summary>Runs a job of the window, showing its error instead of losing it.</summary>
        private void Run(MethodInvoker AJob)
        {
            try
            {
                AJob();
            }
            catch (Exception Ex)
            {
                MessageBox.Show(this, Ex.Message, "TestTri", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void LoadTeachers()
        {
            cboTeacher.Items.Clear();
            // The empty first item is not a Teacher, so FindStudents reads it as any teacher and
            // AddStudent refuses it.
            cboTeacher.Items.Add("");
            // GetTeachers can give null, leaving only the empty item; each Teacher shows in the
            // list as its Name through ToString.
            Teacher[] Teachers = Teacher.GetTeachers("select * from Teacher order by ID");
            if (Teachers != null)
                cboTeacher.Items.AddRange(Teachers);
        }

        private void LoadStudents()
        {
            ShowStudents(Student.GetStudents("select * from Student order by ID"));
        }

        private void ShowStudents(Student[] AStudents)
        {
            lvStudents.Items.Clear();
            // A null array shows an empty list. A null row inside the array throws
            // NullReferenceException at GetTeacher.
            foreach (Student Row in AStudents ?? new Student[0])
            {
                Teacher Tea = Row.GetTeacher();
                ListViewItem Item = new ListViewItem(new string[] { Row.ID.ToString(), Row.Name, Tea == null ? "" : Tea.Name });
                Item.Tag = Row;
                lvStudents.Items.Add(Item);
            }
        }

        private Student Selected
        {
            get
            {
                // Throws rather than giving null, so the Run around each caller shows the message
                // and the action stops.
                if (lvStudents.SelectedItems.Count == 0)
                    throw new Exception("Select a student first.");
                return (Student)lvStudents.SelectedItems[0].Tag;
            }
        }

        private void ShowSelected()
        {
            if (lvStudents.SelectedItems.Count == 0)
                return;
            Student Row = Selected;
            Teacher Tea = Row.GetTeacher();
            txtName.Text = Row.Name;
            lblTeacher.Text = "Teacher: " + (Tea == null ? "(none)" : Tea.Name);
            // Shows the stored picture, not NewImage, so a chosen but unsaved picture leaves the
            // pane when another row is selected, though it still waits in NewImage.
            picDetail.Image = Row.DetailImage;
        }

        private void ChoosePicture()
        {
            using (OpenFileDialog Dialog = new OpenFileDialog())
            {
                Dialog.Filter = "Images|*.jpg;*.jpeg;*.png;*.bmp;*.gif";
                if (Dialog.ShowDialog(this) == DialogResult.OK)
                    picDetail.Image = NewImage = Image.FromFile(Dialog.FileName);
            }
        }

        private void AddStudent()
        {
            if (!(cboTeacher.SelectedItem is Teacher))
                throw new Exception("Choose the student's teacher.");
            Student Row = new Student();
            Row.Name = txtName.Text;
            Row.TeacherID = ((Teacher)cboTeacher.SelectedItem).ID;
            Row.DetailImage = NewImage;
            Row.Save();
            // If Save throws, Run shows the error before this line is reached, and the picture
            // stays for the next try.
            NewImage = null;
            LoadStudents();
        }

        private void RenameStudent()
        {
            Student Row = Selected;
            Row.Name = txtName.Text;
            Row.DetailImage = NewImage;
            Row.Save();
            NewImage = null;
            LoadStudents();
        }

        private void DeleteStudent()
        {
            Student Row = Selected;
            Row.Delete();
            Row.Save();
            LoadStudents();
        }

        /// <summary>Finds the students whose name and teacher equal the ones entered; empty ones match all.</summary>
        private void FindStudents()
        {
            Student Example = new Student();
            Example.Name = txtName.Text;
            if (cboTeacher.SelectedItem is Teacher)
                Example.TeacherID = ((Teacher)cboTeacher.SelectedItem).ID;
            ShowStudents(Student.GetStudents(Example));
        }

        private void FindStudent()
        {
            int AID;
            // Empty or non-numeric text such as "12a" stops here with a message.
            if (!int.TryParse(txtID.Text, out AID))
                throw new Exception("Enter a student ID.");
            try
            {
                // If GetStudent gives null, ShowStudents throws NullReferenceException on that
                // row, and the catch below turns it into a readable message.
                ShowStudents(new Student[] { Student.GetStudent(AID) });
            }
            catch (NullReferenceException)
            {
                throw new Exception("No student has ID " + AID + ".");
            }
        }
    }
}
