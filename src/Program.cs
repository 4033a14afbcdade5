/*
 * Starts the application: it reads the command-line switch and runs the main form, passing whether
 * the beta firmware channel is used.
 */
using System;
using System.Windows.Forms;

namespace SV43FirmwareTool
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool beta = false;
            // Only an argument that is exactly "beta", with case counted, turns on beta mode, and
            // all other arguments are ignored.
            foreach (string arg in args)
            {
                if (arg == "beta")
                    beta = true;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(beta));
        }
    }
}
