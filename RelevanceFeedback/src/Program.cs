/*
 * Starts the application with visual styles and opens the profile form, but only while the local
 * clock is before a fixed cutoff; after that a message box reports that the version has expired,
 * and no form opens.
 */
using System;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            if (DateTime.Now < new DateTime(2011, 1, 1))
            {
                Application.EnableVisualStyles();
                // This call must come before any window is created, so it stays ahead of
                // Application.Run.
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new ProfileForm());
            }
            else
            {
                MessageBox.Show("This version expired on 1 January 2011.\nPlease obtain a new version if you want to continue using this application.", "Version expired", MessageBoxButtons.OK);
            }
        }
    }
}
