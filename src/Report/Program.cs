/*
 * Runs the report window; when the command line contains "-run-and-quit" it constructs the form
 * and closes it without starting the message loop.
 */
using System;
using System.Windows.Forms;

namespace Report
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
	    ReportForm rf = new ReportForm();
	    // Environment.CommandLine is the whole command line as one string, so this is a substring
	    // test and the flag matches anywhere in it.
	    if (Environment.CommandLine.Contains("-run-and-quit"))
		{
		    rf.Close();
		}
	    else
		{
		    Application.Run(new ReportForm());
		}
        }
    }
}
