/*
 * Drives ReportForm the way a user would, reaching its controls by name through the TestSupport
 * helpers, and checks what the form shows back. It covers the status text and colour beside each
 * path box, the settings kept from one instance to the next, the background report run, clipboard
 * copying, and a batch run of Report.exe started under mono. Private handlers such as the
 * drag-drop and timer-tick handlers are called directly with Call, and the background worker is
 * read with Get. Tests that need files build a database with MakeDatabase or take an empty folder
 * from NewDirectory.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static Report.Tests.TestSupport;

namespace Report.Tests
{
    /// <summary>The window (jobs 1-8).</summary>
    public class ReportFormTests
    {
        /// <summary>
        /// Settings.Default.Reload rereads the stored values, so the second form must find what the
        /// first one saved when it closed, not values still held in memory by the settings object;
        /// the settings class is reached by reflection from the form's assembly.
        /// </summary>
        [Fact]
        public void SettingsAreSavedOnCloseAndRestoredAtTheNextStart()
        {
            string db = MakeDatabase();
            ReportForm form = new ReportForm();
            form.Show();
            // With the defaults box checked, the output directory is never typed here; the asserts
            // on the next form expect it to equal the database file's folder.
            Find<CheckBox>(form, "OutputDirectoryDefaultsCheckboxId").Checked = true;
            Find<TextBox>(form, "DatabaseFilePathId").Text = db;
            Find<CheckBox>(form, "IncludeHTMLCheckboxId").Checked = true;
            Find<CheckBox>(form, "AddVirtualNOOCheckboxId").Checked = false;
            Find<TextBox>(form, "MinimumVirtualZoneLengthId").Text = "77";
            form.Close();

            object settings = typeof(ReportForm).Assembly.GetType("Report.Properties.Settings").GetProperty("Default").GetValue(null);
            settings.GetType().GetMethod("Reload").Invoke(settings, null);

            // The second form is only constructed, never shown, so its boxes must already hold the
            // restored values after construction.
            ReportForm next = new ReportForm();
            Assert.Equal(db, Find<TextBox>(next, "DatabaseFilePathId").Text);
            Assert.Equal(Path.GetDirectoryName(db), Find<TextBox>(next, "OutputDirectoryPathId").Text);
            Assert.True(Find<CheckBox>(next, "IncludeHTMLCheckboxId").Checked);
            Assert.False(Find<CheckBox>(next, "AddVirtualNOOCheckboxId").Checked);
            Assert.Equal("77", Find<TextBox>(next, "MinimumVirtualZoneLengthId").Text);
        }

        [Fact]
        public void DatabaseBoxShowsItsStatusAndTheOutputDirectoryFollowsIt()
        {
            ReportForm form = new ReportForm();
            TextBox box = Find<TextBox>(form, "DatabaseFilePathId");
            Label status = Find<Label>(form, "DatabaseFileStatusMessageId");
            // This box is checked before the database path is set, so that setting the path also
            // fills the output box with the file's folder.
            Find<CheckBox>(form, "OutputDirectoryDefaultsCheckboxId").Checked = true;
            string db = MakeDatabase();
            string dir = Path.GetDirectoryName(db);

            box.Text = db;
            Assert.Equal("Valid .mdb data file.", status.Text);
            Assert.Equal(Color.DarkGreen, status.ForeColor);
            Assert.Equal(dir, Find<TextBox>(form, "OutputDirectoryPathId").Text);

            // The box is cleared and then given the bare folder; a folder holding a single .mdb
            // file is replaced in the box by that file's full path.
            box.Text = "";
            box.Text = dir;
            Assert.Equal(db, box.Text);
            // The box is emptied again so that only the drop can bring the path back; the handler
            // gets a FileDrop data object holding the one database path.
            box.Text = "";
            Call(form, "DatabaseFilePathId_DragDrop", box, new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { db }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
            Assert.Equal(db, box.Text);

            // A second copy with none of the expected site names is still accepted, with a warning
            // appended. Once the folder holds two .mdb files, the folder itself can no longer be
            // resolved and the message turns maroon.
            File.Copy(db, Path.Combine(dir, "other.mdb"));
            box.Text = Path.Combine(dir, "other.mdb");
            Assert.Contains("HOWEVER, your .mdb file should have Houma, Mobile, or Miami in the name.", status.Text);
            box.Text = dir;
            Assert.Equal("There is more than one .mdb data file in the specified directory.", status.Text);
            Assert.Equal(Color.Maroon, status.ForeColor);

            // The remaining messages are checked one case each: a missing file, a name without the
            // .mdb ending, a SCATdb Interface copy, a missing directory and an empty directory
            // from NewDirectory.
            box.Text = Path.Combine(dir, "missing.mdb");
            Assert.Equal("The specified file does not exist.", status.Text);
            box.Text = Path.Combine(dir, "teams.txt");
            Assert.Equal("The specified file does not end in .mdb.", status.Text);
            File.Copy(db, Path.Combine(dir, "Houma_Interface.mdb"));
            box.Text = Path.Combine(dir, "Houma_Interface.mdb");
            Assert.Equal("You cannot run reports on a SCATdb Interface/Viewer file.", status.Text);
            box.Text = Path.Combine(dir, "nowhere");
            Assert.Equal("The specified directory does not exist.", status.Text);
            box.Text = NewDirectory();
            Assert.Equal("Unable to find an .mdb file in the specified directory.", status.Text);
        }

        [Fact]
        public void OutputDirectoryBoxShowsItsStatus()
        {
            ReportForm form = new ReportForm();
            // This box is unchecked so that the output box keeps what is typed instead of
            // following the database box.
            Find<CheckBox>(form, "OutputDirectoryDefaultsCheckboxId").Checked = false;
            TextBox box = Find<TextBox>(form, "OutputDirectoryPathId");
            Label status = Find<Label>(form, "OutputDirectoryStatusMessageId");
            string dir = Path.GetDirectoryName(MakeDatabase());

            box.Text = Path.Combine(dir, "nowhere");
            Assert.Equal("The specified directory does not exist.", status.Text);
            Assert.Equal(Color.Maroon, status.ForeColor);
            // A path to an existing file in the folder is cut back to its directory, which is then
            // accepted.
            box.Text = Path.Combine(dir, "teams.txt");
            Assert.Equal(dir, box.Text);
            Assert.Equal("Valid output directory.", status.Text);
            // An empty box shows no message at all rather than an error.
            box.Text = "";
            Assert.Equal("", status.Text);
        }

        [Fact]
        public void SnappingReportBoxShowsItsStatus()
        {
            ReportForm form = new ReportForm();
            TextBox box = Find<TextBox>(form, "SnappingReportFilePathId");
            Label status = Find<Label>(form, "SnapingReportFileStatusMessageId");
            string dir = Path.GetDirectoryName(MakeDatabase());

            // MakeDatabase leaves snapping_report_test_A.txt beside the database but no _C file,
            // so only the first path passes. The later cases each fail one check: the extension,
            // the snapping_report prefix, and a bare directory instead of a file.
            box.Text = Path.Combine(dir, "snapping_report_test_A.txt");
            Assert.Equal("Valid snapping_report_....txt file.", status.Text);
            box.Text = Path.Combine(dir, "snapping_report_test_C.txt");
            Assert.Equal("The specified file does not exist.", status.Text);
            box.Text = Path.Combine(dir, "Houma_test.mdb");
            Assert.Equal("The specified file name does not end in .txt.", status.Text);
            box.Text = Path.Combine(dir, "teams.txt");
            Assert.Equal("The specified file name does not start with 'snapping_report'.", status.Text);
            box.Text = dir;
            Assert.Equal("You must specify the path to a snapping_report_....text file.", status.Text);
            Assert.Equal(Color.Maroon, status.ForeColor);
        }

        /// <summary>
        /// Pumps the message loop while the worker is busy, for at most 1200 rounds of 50 ms (about
        /// a minute), so the worker's completion event can run on this thread. The timer handler is
        /// then called once by hand so that whatever it refreshes is current before the asserts. If
        /// the worker is still busy after a minute, the loop just stops and the asserts that follow
        /// fail.
        /// </summary>
        static void WaitForRun(ReportForm form)
        {
            BackgroundWorker worker = Get<BackgroundWorker>(form, "worker");
            for (int i = 0; i < 1200 && worker.IsBusy; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Call(form, "timer_Tick", null, EventArgs.Empty);
        }

        [Fact]
        public void RunWritesTheReportsInATimeStampedFolderInTheBackground()
        {
            string db = MakeDatabase();
            string dir = Path.GetDirectoryName(db);
            ReportForm form = new ReportForm();
            form.Show();
            Find<CheckBox>(form, "OutputDirectoryDefaultsCheckboxId").Checked = false;
            Find<TextBox>(form, "DatabaseFilePathId").Text = db;
            // The output folder does not exist, so the click is refused with an "Unable to Run"
            // message box, which CloseMessageBoxDuring dismisses, and no report folder appears in
            // dir.
            Find<TextBox>(form, "OutputDirectoryPathId").Text = Path.Combine(dir, "nowhere");
            Button run = Find<Button>(form, "RunId");

            Assert.Equal("Unable to Run", CloseMessageBoxDuring(run.PerformClick));
            Assert.Empty(Directory.GetDirectories(dir));

            Find<TextBox>(form, "OutputDirectoryPathId").Text = dir;
            Find<TextBox>(form, "SnappingReportFilePathId").Text = Path.Combine(dir, "snapping_report_test_A.txt");
            // One timer tick right after the click shows the run in progress: Run and the database
            // box are disabled and the running label is visible.
            run.PerformClick();
            Call(form, "timer_Tick", null, EventArgs.Empty);
            Assert.False(run.Enabled);
            Assert.False(Find<TextBox>(form, "DatabaseFilePathId").Enabled);
            Assert.True(Find<Label>(form, "RunningMessageId").Visible);
            WaitForRun(form);

            Assert.True(run.Enabled);
            Assert.False(Find<Label>(form, "RunningMessageId").Visible);
            Assert.Contains("finished report.exe run", Find<TextBox>(form, "OutputId").Text);
            Assert.False(Find<Label>(form, "ErrorMessageId").Visible);
            // The reports go into exactly one new subfolder of the output directory, whose name
            // ends in a time stamp: a four-digit year and five two-digit fields joined by
            // underscores.
            string reports = Directory.GetDirectories(dir).Single();
            Assert.Matches(@"\d{4}_\d\d_\d\d_\d\d_\d\d_\d\d$", reports);
            Single(reports, "Dashboard_*.xls");
        }

        [Fact]
        public void RunShowsTheErrorLineWhenAReportFails()
        {
            // The file has a Houma name and the .mdb ending, so it passes the name checks, but its
            // content is plain text rather than a database. The report run therefore fails, which
            // shows in the error label and as an exception line in the output box.
            string dir = NewDirectory();
            File.WriteAllText(Path.Combine(dir, "Houma_broken.mdb"), "not a database");
            ReportForm form = new ReportForm();
            form.Show();
            Find<CheckBox>(form, "OutputDirectoryDefaultsCheckboxId").Checked = true;
            Find<TextBox>(form, "DatabaseFilePathId").Text = Path.Combine(dir, "Houma_broken.mdb");
            Find<TextBox>(form, "SnappingReportFilePathId").Text = "";
            Find<Button>(form, "RunId").PerformClick();
            WaitForRun(form);

            Assert.True(Find<Label>(form, "ErrorMessageId").Visible);
            Assert.Contains(">>>>> exception error while writing reports", Find<TextBox>(form, "OutputId").Text);
            ClearError(form);
        }

        [Fact]
        public void CopyOutputPutsTheOutputTextOnTheClipboard()
        {
            ReportForm form = new ReportForm();
            form.Show();
            Find<TextBox>(form, "OutputId").Text = "creating report X";
            Find<Button>(form, "CopyOutputId").PerformClick();
            Assert.Equal("creating report X", Clipboard.GetText());
        }

        [Fact]
        public void BatchRunArchivesOldReportsAndWritesNewOnesBesideTheDatabase()
        {
            string db = MakeDatabase();
            string dir = Path.GetDirectoryName(db);
            Directory.CreateDirectory(Path.Combine(dir, "reports"));
            File.WriteAllText(Path.Combine(dir, "reports", "old.txt"), "old");

            // Report.exe is started under mono from the test's own base directory, with the
            // database path and three switches: run and quit, write HTML, and a virtual NOO
            // minimum of 150. It must exit with code 0 within two minutes.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Report.exe") + "\" \"" + db + "\" -run-and-quit -html -add-virtual-noo:150");
            start.UseShellExecute = false;
            using (Process process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(120000));
                Assert.Equal(0, process.ExitCode);
            }

            // The reports folder that already existed ends up whole inside a single "archived at
            // ..." folder under reports_archives, still holding old.txt, while the new reports are
            // in a reports folder beside the database.
            string archive = Directory.GetDirectories(Path.Combine(dir, "reports_archives")).Single();
            Assert.StartsWith("archived at ", Path.GetFileName(archive));
            Assert.True(File.Exists(Path.Combine(archive, "old.txt")));
            string reports = Path.Combine(dir, "reports");
            Single(reports, "Dashboard_*.xls");
            Assert.True(File.Exists(Path.Combine(reports, "HTML", "Segment_Length_Report.html")));
            Assert.DoesNotContain(">>>>> exception", File.ReadAllText(Path.Combine(reports, "warnings.txt")));
            // In the test data, survey SV4 of LAJF1-003 measures 400 m while its zones sum to 300
            // m; that 100 m gap is below the 150 passed on the command line, and the warning says
            // no virtual NOO zone is added.
            Assert.Contains(File.ReadAllLines(Path.Combine(reports, "warnings.txt")), w => w.Contains("survey SV4 of segment LAJF1-003 total 300 m but the survey length is 400 m and we are not adding a virtual NOO zone"));
        }
    }
}
