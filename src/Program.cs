/*
 * Loads the log and archive paths, the SMTP settings and a user id from the database, then opens
 * the notification window. A failure in any of these loads shows its message and ends the program.
 */
using System;
using System.Windows.Forms;

namespace MiracleServiceNotification
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                db.getLogPathAndArchive();
                db.getSMTPSettings();
                db.getMSUserID();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Settings.Default.Title);
                return;
            }
            // Blocks on the message loop until the form closes.
            Application.Run(new frmMain());
        }
    }
}
