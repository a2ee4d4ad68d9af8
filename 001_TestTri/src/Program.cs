/*
 * Starts a Windows Forms app: it sets up text rendering, gives the Trilobita engine the database
 * connection string from the app config, then runs Form1. A helper class builds pairs of Teacher
 * rows with only Name set and passes each pair to TrilobitaRow.Save in one call.
 */
using System;
using System.Windows.Forms;
using Will.Trilobita.Engine;
using TestTri.Trilobita;

namespace TestTri
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main ()
        {
            Application.EnableVisualStyles ();
            // This must run before any window is created; Windows Forms throws if it is called
            // after that.
            Application.SetCompatibleTextRenderingDefault (false);
            // If the config has no DbConnString key, AppSettings returns null.
            Configuration.SetDbConnString (System.Configuration.ConfigurationManager.AppSettings["DbConnString"]);
            Application.Run (new Form1 ());
        }
    }

    class OtherMethods
    {
        public static void SaveRows ()
        {
            Teacher[] teachers = new Teacher[2];
            teachers[0] = new Teacher ();
            teachers[0].Name = "TestSaveRows";
            teachers[1] = new Teacher ();
            teachers[1].Name = "Test2";
            TrilobitaRow.Save (teachers);
        }
        public static void Transaction ()
        {
            Teacher[] teachers = new Teacher[2];
            teachers[0] = new Teacher ();
            teachers[0].Name = "TestTransaction";
            teachers[1] = new Teacher ();
            teachers[1].Name = "Test233333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333333";
            TrilobitaRow.Save (teachers);
        }
    }
}
