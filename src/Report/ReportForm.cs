/*
 * Runs a desktop front end that checks a database path, an output folder and an optional set of
 * snapping report text files, then runs ReportManager on a BackgroundWorker. Text-changed handlers
 * colour each status label green or maroon, and the Run handler refuses to start while any maroon
 * label has text. Report progress arrives through the static AddOutputText and FlagError, which
 * only write to a locked buffer. A 100 ms UI timer moves that buffer into the output box and
 * disables the inputs while the worker is busy. A command line carrying -run-and-quit skips the
 * dialog flow and runs one report synchronously into a reports folder beside the database.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Report
{
	public class ReportForm : Form
	{

		private Button RunId;
		private Label label1;
		private TextBox DatabaseFilePathId;
		private Button BrowseDatabaseFileId;
		private Label DatabaseFileStatusMessageId;
		private Label OutputDirectoryStatusMessageId;
		private Button BrowseOutputDirectoryId;
		private TextBox OutputDirectoryPathId;
		private Label label4;
		private TextBox OutputId;
		private Button CopyOutputId;
		private CheckBox AddVirtualNOOCheckboxId;
		private GroupBox groupBox1;
		private Label ErrorMessageId;
		private CheckBox IncludeHTMLCheckboxId;
		private Label label6;
		private Label label7;
		private CheckBox OutputDirectoryDefaultsCheckboxId;
		private Label RunningMessageId;
		private Label label3;
		private TextBox MinimumVirtualZoneLengthId;
		private Label label2;
		private CheckBox WriteMostRecentSurveyForEachSpillDayId;

		/// <summary>
		/// Designer container, released in Dispose when it was created.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Runs worker_DoWork off the UI thread; its IsBusy flag drives the enabling of controls in
		/// timer_Tick and blocks a second run in RunId_Click.
		/// </summary>
		private BackgroundWorker worker = new BackgroundWorker();

		/// <summary>
		/// Output text waiting to be shown, appended by AddOutputText from any thread and drained
		/// by CheckForPendingOutputText on the UI thread; every access takes a lock on _singleton.
		/// </summary>
		private string pendingOutputText = "";
		/// <summary>
		/// Set by FlagError during a run and reset by RunId_Click; while true, each timer tick
		/// shows ErrorMessageId.
		/// </summary>
		private bool errorEncountered = false;


		/// <summary>
		/// Most recently constructed form; the static AddOutputText and FlagError reach the form
		/// only through it and do nothing while it is null.
		/// </summary>
		private static ReportForm _singleton = null;

		private Label label5;
		private Label SnapingReportFileStatusMessageId;
		private Button BrowseSnappingReportFileId;
		private TextBox SnappingReportFilePathId;
		private Label label9;
		private GroupBox groupBox2;
		private CheckBox LimitToDateId;
		private DateTimePicker LimitToDateDateId;


		/// <summary>
		/// Parsed contents of the _A, _B and _D snapping report files, filled by
		/// ReadSnappingReportData and passed to ReportManager.Run; null means no snapping data was
		/// loaded for the run.
		/// </summary>
		private ReportManager.SnappingReportData snappingReportDataA = null;
		private ReportManager.SnappingReportData snappingReportDataB = null;
		private ReportManager.SnappingReportData snappingReportDataD = null;


		/// <summary>
		/// The order matters: the defaults checkbox is restored before the database path so the
		/// database handler can fill the output folder from it. Each handler is also called
		/// directly because assigning an unchanged Text raises no TextChanged, and the calls
		/// replace the designer's maroon "." status text, which RunId_Click would otherwise read as
		/// an error.
		/// </summary>
		public ReportForm() {
			
			InitializeComponent();

			_singleton = this;
						
			worker.DoWork += new DoWorkEventHandler(worker_DoWork);

			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += new EventHandler(timer_Tick);
			timer.Start();

			AddVirtualNOOCheckboxId.Checked = Properties.Settings.Default.AddVirtualNOO;
			MinimumVirtualZoneLengthId.Text = Properties.Settings.Default.MinimumVirtualNOOLength;
			IncludeHTMLCheckboxId.Checked = Properties.Settings.Default.IncludeHTML;
			OutputDirectoryDefaultsCheckboxId.Checked = Properties.Settings.Default.OutputDirectoryDefaultsToDBDirectory;
			OutputDirectoryDefaultsCheckboxId_CheckedChanged(null, null);
			DatabaseFilePathId.Text = Properties.Settings.Default.DefaultDatabasePath;
			DatabaseFilePathId_TextChanged(null, null);
			OutputDirectoryPathId.Text = Properties.Settings.Default.DefaultOuputDirectoryPath;
			OutputDirectoryPathId_TextChanged(null, null);
			SnappingReportFilePathId_TextChanged(null, null);

			// Element 0 is the executable path, so args[1] is the first real argument, such as a
			// file dropped onto the executable; a leading '-' marks it as a switch rather than a
			// path.
			string[] args = Environment.GetCommandLineArgs();
			if (args.Length > 1 && !args[1].StartsWith("-")) {
				DatabaseFilePathId.Text = args[1];
				DatabaseFilePathId_TextChanged(null, null);
			}
			// The switch may appear anywhere in the command line, but at least two arguments must
			// follow the executable, and args[1] is taken as the database path whatever it holds.
			if (args.Length > 2 && Environment.CommandLine.Contains("-run-and-quit")) {
				RunAndQuit(args[1]);
			}

		}


		/// <summary>
		/// Runs one report synchronously, from the constructor, before the form is shown; progress
		/// text still reaches the buffer because _singleton was set first. Output always goes to a
		/// "reports" folder beside the database.
		/// </summary>
		private void RunAndQuit( string dbFilePath ) {

			string directoryPath = Path.GetDirectoryName( dbFilePath );
			string reportDirectoryPath = Path.Combine( directoryPath, "reports" );

			// A previous reports folder is moved into reports_archives under a name built from
			// year, month, day, hour, minute and second, each zero-padded, so the new run starts
			// from an empty folder.
			if (Directory.Exists(reportDirectoryPath)) {

				// Move the old reports directory somewhere else...
				string reportArchiveDirectoryPath = Path.Combine(directoryPath, "reports_archives");
				Directory.CreateDirectory(reportArchiveDirectoryPath);
				string archiveDirectoryName = "archived at " +
					DateTime.Now.Year.ToString("0000") + "_" +
					DateTime.Now.Month.ToString("00") + "_" +
					DateTime.Now.Day.ToString("00") + "_" +
					DateTime.Now.TimeOfDay.Hours.ToString("00") + "_" +
					DateTime.Now.TimeOfDay.Minutes.ToString("00") + "_" +
					DateTime.Now.TimeOfDay.Seconds.ToString("00");
				string archiveDestinationPath = Path.Combine(reportArchiveDirectoryPath, archiveDirectoryName);

				Directory.Move(reportDirectoryPath, archiveDestinationPath);

			}

			Directory.CreateDirectory(reportDirectoryPath);

			bool writeHtml = Environment.CommandLine.Contains("-html");
			bool writeMrsEveryDay = Environment.CommandLine.Contains("-write-MRS-each-day");
			bool addVirtualNoo = Environment.CommandLine.Contains("-add-virtual-noo");
			// Default when the switch has no usable value; for example "-add-virtual-noo:40"
			// yields 40, while a bare "-add-virtual-noo" or "-add-virtual-noo:" keeps 55.
			double minimumVirtualNOOLength = 55;
			if (addVirtualNoo) {
				string[] strings = Environment.CommandLine.Split(" ".ToCharArray());
				foreach (string str in strings) {
					if (str.StartsWith("-add-virtual-noo:")) {
						// TryParse stores 0 when it fails, so the default has to be put back.
						if (!Double.TryParse(str.Split(":".ToCharArray())[1], out minimumVirtualNOOLength)) {
							minimumVirtualNOOLength = 55;
						}
					}
				}
			}

			// Only the first file in the database folder whose name starts with snapping_report is
			// used. If it fails the checks in ReadSnappingReportData, a message box is shown and
			// the run continues with whatever snapping data the fields already hold.
			string[] filePaths = Directory.GetFiles(directoryPath);
			foreach (string filePath in filePaths) {
				if (Path.GetFileName(filePath).ToLower().StartsWith("snapping_report")) {
					ReadSnappingReportData(filePath);
					break;
				}
			}

			ReportManager reportManager = new ReportManager();
			// The date limit is off here, so DateTime.MaxValue is passed only to fill the
			// parameter.
			reportManager.Run(dbFilePath, reportDirectoryPath, addVirtualNoo, minimumVirtualNOOLength, writeHtml, writeMrsEveryDay, false, DateTime.MaxValue,
				snappingReportDataA, snappingReportDataB, snappingReportDataD);
		
		}

		/// <summary>
		/// Accepts any one of the _A, _B, _C or _D files, matched case-insensitively, and derives
		/// the other names from it. Only _A, _B and _D are required and read. Returns false after
		/// showing a message box when the suffix is wrong or a required file is missing, leaving
		/// the fields untouched.
		/// </summary>
		private bool ReadSnappingReportData( string path ) {
			if (!(path.ToLower().EndsWith("_a.txt") || path.ToLower().EndsWith("_b.txt") || path.ToLower().EndsWith("_c.txt") || path.ToLower().EndsWith("_d.txt"))) {
				MessageBox.Show("The snapping report file you specified does not end with the correct suffix.", "Unable to Run");
				return false;
			}
			// Each accepted suffix is six characters long, so cutting six leaves the shared stem;
			// for example "snapping_report_x_c.txt" gives "snapping_report_x", from which
			// "_A.txt", "_B.txt" and "_D.txt" are rebuilt.
			string pathWithoutSuffix = path.Substring(0, path.Length - 6);
			if (!File.Exists(pathWithoutSuffix + "_A.txt") ||
				!File.Exists(pathWithoutSuffix + "_B.txt") ||
				!File.Exists(pathWithoutSuffix + "_D.txt")) {
				MessageBox.Show("One or more of the _A, _B, or _D snapping report .txt files is missing.", "Unable to Run");
				return false;
			}
			snappingReportDataA = new ReportManager.SnappingReportData();
			ReadSnappingReportDataFile(pathWithoutSuffix + "_A.txt", snappingReportDataA);
			snappingReportDataB = new ReportManager.SnappingReportData();
			ReadSnappingReportDataFile(pathWithoutSuffix + "_B.txt", snappingReportDataB);
			snappingReportDataD = new ReportManager.SnappingReportData();
			ReadSnappingReportDataFile(pathWithoutSuffix + "_D.txt", snappingReportDataD);
			return true;
		}

		/// <summary>
		/// Makes eight passes over the whole file, one per section. Each pass looks for a header
		/// line that must match exactly, skips past it and a following line, then reads
		/// tab-separated rows into one dictionary of snappingReportData. Every occurrence of a
		/// header is read, and a repeated key overwrites the earlier value. A row with too few
		/// columns or a non-numeric length throws.
		/// </summary>
		private void ReadSnappingReportDataFile( string path, ReportManager.SnappingReportData snappingReportData ) {
			string[] fileLines = File.ReadAllLines(path);

			// We don't really check for proper formatting. We could eg correctly return null if, say, the start or
			// end tags were wrong, or not found.

			int index = 0;
			while (index < fileLines.Length) {
				if (fileLines[index] != "Segment oiling lengths using MAX OILING") {
					index++;
					continue;
				}
				index += 2;
				// The segment sections end at a blank or whitespace-only line, or at the end of
				// the file; column 0 is the key and column 1 the length.
				for (; index < fileLines.Length && fileLines[index].Trim() != ""; index++) {
					string[] items = fileLines[index].Split("\t".ToCharArray());
					snappingReportData.SegmentOilingLengthsUsingMaxOiling[items[0]] = Double.Parse(items[1]);
				}
				index++;
			}

			index = 0;
			while (index < fileLines.Length) {
				if (fileLines[index] != "Segment oiling lengths using MOST-RECENT OILING") {
					index++;
					continue;
				}
				index += 2;
				for (; index < fileLines.Length && fileLines[index].Trim() != ""; index++) {
					string[] items = fileLines[index].Split("\t".ToCharArray());
					snappingReportData.SegmentOilingLengthsUsingMostRecentOiling[items[0]] = Double.Parse(items[1]);
				}
				index++;
			}

			index = 0;
			while (index < fileLines.Length) {
				if (fileLines[index] != "By-habitat oiling lengths using MAX OILING") {
					index++;
					continue;
				}
				index += 2;
				// The habitat sections end only at a truly empty line. The first three columns are
				// joined with '-' to form the key: a row "A\tB\tC\t12.5" stores 12.5 under
				// "A-B-C".
				for (; index < fileLines.Length && fileLines[index] != ""; index++) {
					string[] items = fileLines[index].Split("\t".ToCharArray());
					snappingReportData.SegmentOilingLengthsByStateHabitatCategoryUsingMaxOiling[items[0] + "-" + items[1] + "-" + items[2]] = Double.Parse(items[3]);
				}
				index++;
			}

			index = 0;
			while (index < fileLines.Length) {
				if (fileLines[index] != "By-habitat oiling lengths using MOST-RECENT") {
					index++;
					continue;
				}
				index += 2;
				for (; index < fileLines.Length && fileLines[index] != ""; index++) {
					string[] items = fileLines[index].Split("\t".ToCharArray());
					snappingReportData.SegmentOilingLengthsByStateHabitatCategoryUsingMostRecentOiling[items[0] + "-" + items[1] + "-" + items[2]] = Double.Parse(items[3]);
				}
				index++;
			}

			index = 0;
			while (index < fileLines.Length) {
				if (fileLines[index] != "By-category oiling lengths using MAX OILING") {
					index++;
					continue;
				}
				index += 2;
				for (; index < fileLines.Length && fileLines[index] != ""; index++) {
					string[] items = fileLines[index].Split("\t".ToCharArray());
					// Here two key columns are joined, so "A\tB\t7" stores 7 under "A-B".
					snappingReportData.SegmentOilingLengthsByCountyCategoryUsingMaxOiling[items[0] + "-" + items[1]] = Double.Parse(items[2]);
				}
				index++;
			}

			index = 0;
			while (index < fileLines.Length) {
				if (fileLines[index] != "By-category oiling lengths using MOST-RECENT") {
					index++;
					continue;
				}
				index += 2;
				for (; index < fileLines.Length && fileLines[index] != ""; index++) {
					string[] items = fileLines[index].Split("\t".ToCharArray());
					snappingReportData.SegmentOilingLengthsByCountyCategoryUsingMostRecentOiling[items[0] + "-" + items[1]] = Double.Parse(items[2]);
				}
				index++;
			}

			index = 0;
			while (index < fileLines.Length) {
				if (fileLines[index] != "By-county oiling lengths using MAX OILING") {
					index++;
					continue;
				}
				// The county sections skip three lines instead of two and stop at the first line
				// starting with "Total", so the totals row is never stored.
				index += 3;
				for (; index < fileLines.Length && !fileLines[index].StartsWith("Total"); index++) {
					string[] items = fileLines[index].Split("\t".ToCharArray());
					snappingReportData.SegmentOilingLengthsByCountyUsingMaxOiling[items[0]] = Double.Parse(items[1]);
				}
				index++;
			}

			index = 0;
			while (index < fileLines.Length) {
				if (fileLines[index] != "By-county oiling lengths using MOST-RECENT OILING") {
					index++;
					continue;
				}
				index += 3;
				for (; index < fileLines.Length && !fileLines[index].StartsWith("Total"); index++) {
					string[] items = fileLines[index].Split("\t".ToCharArray());
					snappingReportData.SegmentOilingLengthsByCountyUsingMostRecentOiling[items[0]] = Double.Parse(items[1]);
				}
				index++;
			}

		}

		/// <summary>
		/// Runs every 100 ms on the UI thread, which makes it the one place where worker state is
		/// mirrored into the controls. The output folder box and its Browse button stay disabled
		/// while the defaults checkbox is checked, even when idle.
		/// </summary>
		void timer_Tick(object sender, EventArgs e) {
			bool shouldEnable = !this.worker.IsBusy;
			AddVirtualNOOCheckboxId.Enabled = shouldEnable;
			MinimumVirtualZoneLengthId.Enabled = shouldEnable;
			IncludeHTMLCheckboxId.Enabled = shouldEnable;
			WriteMostRecentSurveyForEachSpillDayId.Enabled = shouldEnable;
			LimitToDateId.Enabled = shouldEnable;
			LimitToDateDateId.Enabled = shouldEnable;
			OutputDirectoryDefaultsCheckboxId.Enabled = shouldEnable;
			DatabaseFilePathId.Enabled = shouldEnable;
			BrowseDatabaseFileId.Enabled = shouldEnable;
			OutputDirectoryPathId.Enabled = shouldEnable && !OutputDirectoryDefaultsCheckboxId.Checked;
			BrowseOutputDirectoryId.Enabled = shouldEnable && !OutputDirectoryDefaultsCheckboxId.Checked;
			SnappingReportFilePathId.Enabled = shouldEnable;
			BrowseSnappingReportFileId.Enabled = shouldEnable;
			RunId.Enabled = shouldEnable;

			RunningMessageId.Visible = !shouldEnable;

			// Drains the text buffer here so that background code never touches the controls.
			CheckForPendingOutputText();

		}

		/// <summary>
		/// Adds an empty line to the output.
		/// </summary>
		public static void AddOutputText() {
			AddOutputText("");
		}

		/// <summary>
		/// Safe to call from the worker thread because it only appends to the buffer under the
		/// lock. Calls made before any form has been constructed are dropped, and each call adds a
		/// CRLF line end.
		/// </summary>
		public static void AddOutputText(string s) {
			if (ReportForm._singleton == null) {
				return;
			}
			lock (ReportForm._singleton) {
				_singleton.pendingOutputText += s + "\r\n";
			}
		}

		/// <summary>
		/// Appends the whole buffer at once, moves the caret to the end so the box scrolls to the
		/// newest line, then empties the buffer inside the same lock so no text can arrive between
		/// the copy and the reset.
		/// </summary>
		private void CheckForPendingOutputText() {
			lock (ReportForm._singleton) {
				
				if (pendingOutputText != "") {
					this.OutputId.Text += pendingOutputText;
					_singleton.OutputId.SelectionStart = _singleton.OutputId.Text.Length;
					_singleton.OutputId.ScrollToCaret();
					pendingOutputText = "";
				}

				if (errorEncountered) {
					_singleton.ErrorMessageId.Visible = true;
				}

			}
		}

		/// <summary>
		/// Records that a run hit an error; the label appears on the next timer tick and stays
		/// visible until the next Run click.
		/// </summary>
		public static void FlagError() {
			if (ReportForm._singleton == null) {
				return;
			}
			lock (ReportForm._singleton) {
				_singleton.errorEncountered = true;
			}
		}

		/// <summary>
		/// Writes the current option values and paths back to the user settings that the
		/// constructor restores. The limit-to-date and per-day survey options are not among them.
		/// </summary>
		private void SaveSettings() {
			Properties.Settings.Default["AddVirtualNOO"] = this.AddVirtualNOOCheckboxId.Checked;
			Properties.Settings.Default.MinimumVirtualNOOLength = this.MinimumVirtualZoneLengthId.Text;
			Properties.Settings.Default["IncludeHTML"] = this.IncludeHTMLCheckboxId.Checked;
			Properties.Settings.Default["OutputDirectoryDefaultsToDBDirectory"] = this.OutputDirectoryDefaultsCheckboxId.Checked;
			Properties.Settings.Default["DefaultDatabasePath"] = this.DatabaseFilePathId.Text;
			Properties.Settings.Default["DefaultOuputDirectoryPath"] = this.OutputDirectoryPathId.Text;
			Properties.Settings.Default.Save();
		}

		/// <summary>
		/// A status label only blocks the run when it is maroon and has text. An empty path gives
		/// empty text and does not block, so the snapping report file is optional.
		/// </summary>
		private void RunId_Click(object sender, EventArgs e) {
			if ((DatabaseFileStatusMessageId.ForeColor == Color.Maroon && DatabaseFileStatusMessageId.Text != "") ||
				(OutputDirectoryStatusMessageId.ForeColor == Color.Maroon && OutputDirectoryStatusMessageId.Text != "") ||
				(SnapingReportFileStatusMessageId.ForeColor == Color.Maroon && SnapingReportFileStatusMessageId.Text != "")
				) {

				MessageBox.Show("Please correct problems with the database, output directory, and/or snapping report text boxes.", "Unable to Run");
			} else {
				// Old snapping data is cleared on every run and is reloaded only when the status
				// label has text, which past the check above means it is green.
				snappingReportDataA = snappingReportDataB = snappingReportDataD = null;
				if (SnapingReportFileStatusMessageId.Text != "") {
					if (!ReadSnappingReportData(SnappingReportFilePathId.Text)) {
						return;
					}
				}
				if (worker.IsBusy) {
					MessageBox.Show("A report run is already in progress. Please wait for it to finish.", "Unable to Run");
				} else {

					// Output and error state are reset only once a run will really start, so a
					// refused click keeps the previous results on screen.
					pendingOutputText = "";
					this.ErrorMessageId.Visible = false;
					this.errorEncountered = false;
					String errorString;
					String reportDirectoryPath = CreateOutputDirectory(out errorString);
					if (reportDirectoryPath == "") {
						MessageBox.Show(errorString, "Unable to Run");
					} else {
						RunId.Enabled = false;
						this.OutputId.Clear();
						// The new timestamped folder reaches worker_DoWork as e.Argument.
						worker.RunWorkerAsync(reportDirectoryPath);
					}
				}
			}
		}

		/// <summary>
		/// Runs on the worker thread. The minimum virtual zone length falls back to 55 when the
		/// text does not parse, since TryParse would otherwise leave 0.
		/// </summary>
		private void worker_DoWork(object sender, DoWorkEventArgs e) {
			ReportManager reportManager = new ReportManager();
			double minimumVirtualZoneLength = 55;
			if (!Double.TryParse(MinimumVirtualZoneLengthId.Text, out minimumVirtualZoneLength)) {
				minimumVirtualZoneLength = 55;
			}
			reportManager.Run(DatabaseFilePathId.Text, (string) e.Argument, AddVirtualNOOCheckboxId.Checked, minimumVirtualZoneLength, IncludeHTMLCheckboxId.Checked, WriteMostRecentSurveyForEachSpillDayId.Checked, LimitToDateId.Checked, LimitToDateDateId.Value, snappingReportDataA, snappingReportDataB, snappingReportDataD);
		
		}

		/// <summary>
		/// Creates a subfolder of the chosen output directory named from year, month, day, hour,
		/// minute and second, each zero-padded. On failure it returns "" and sets errorString. Two
		/// runs started in the same second get the same folder, because creating a folder that
		/// already exists does nothing.
		/// </summary>
		public string CreateOutputDirectory( out string errorString ) {
			errorString = "";
			if (!Directory.Exists(OutputDirectoryPathId.Text)) {
				errorString = OutputDirectoryPathId.Text + " is not a valid directory.";
				return "";
			}
			String prefix =
				DateTime.Now.Year.ToString("0000") + "_" +
				DateTime.Now.Month.ToString("00") + "_" +
				DateTime.Now.Day.ToString("00") + "_" +
				DateTime.Now.TimeOfDay.Hours.ToString("00") + "_" +
				DateTime.Now.TimeOfDay.Minutes.ToString("00") + "_" +
				DateTime.Now.TimeOfDay.Seconds.ToString("00");
			string reportDirectoryPath = Path.Combine(OutputDirectoryPathId.Text, prefix);
			Directory.CreateDirectory(reportDirectoryPath);
			if (!Directory.Exists(reportDirectoryPath)) {
				errorString = "Unable to create the output directory " + reportDirectoryPath;
				return "";
			}
			return reportDirectoryPath;
		}

		/// <summary>
		/// Returns the single .mdb file in the folder, skipping names that contain "interface" or
		/// "viewer" in any case. The .mdb test itself is case-sensitive. No match and more than one
		/// match both return "" with a message in errorString.
		/// </summary>
		public string FindDBFile( string directoryPath, out string errorString ) {
			string foundFilePath = "";
			int nFound = 0;
			errorString = "";
			String[] filePaths = Directory.GetFiles(directoryPath);
			foreach (string filePath in filePaths) {
				string fileName = Path.GetFileName(filePath);
				if (fileName.EndsWith(".mdb") && !fileName.ToLower().Contains("interface") && !fileName.ToLower().Contains("viewer")) {
					foundFilePath = filePath;
					nFound += 1;
				}
			}
			if (foundFilePath == "") {
				errorString = "Unable to find an .mdb file in the specified directory.";
				return "";
			}
			if (nFound > 1) {
				errorString = "There is more than one .mdb data file in the specified directory.";
				return "";
			}
			return foundFilePath;
		}

		/// <summary>
		/// Only the first dropped path is used; a file or a folder is then checked by the text
		/// handler.
		/// </summary>
		private void DatabaseFilePathId_DragDrop(object sender, DragEventArgs e) {
			Array a = (Array)e.Data.GetData(DataFormats.FileDrop);
			if (a == null) {
				return;
			}
			string s = a.GetValue(0).ToString();
			DatabaseFilePathId.Text = s;
			DatabaseFilePathId_TextChanged(null, null);
		}

		private void DatabaseFilePathId_DragEnter(object sender, DragEventArgs e) {
			e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;  
		}

		/// <summary>
		/// Drops are ignored while the box is disabled, which the timer keeps it while the defaults
		/// checkbox is checked.
		/// </summary>
		private void OutputDirectoryPathId_DragDrop(object sender, DragEventArgs e) {
			if (!OutputDirectoryPathId.Enabled) {
				return;
			}
			Array a = (Array)e.Data.GetData(DataFormats.FileDrop);
			if (a == null) {
				return;
			}
			string s = a.GetValue(0).ToString();
			OutputDirectoryPathId.Text = s;
			OutputDirectoryPathId_TextChanged(null, null);
		}

		private void OutputDirectoryPathId_DragEnter(object sender, DragEventArgs e) {
			if (!OutputDirectoryPathId.Enabled) {
				return;
			}
			e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;  
		}

		private void SnappingReportFilePathId_DragDrop(object sender, DragEventArgs e) {
			Array a = (Array)e.Data.GetData(DataFormats.FileDrop);
			if (a == null) {
				return;
			}
			string s = a.GetValue(0).ToString();
			SnappingReportFilePathId.Text = s;
			SnappingReportFilePathId_TextChanged(null, null);
		}

		private void SnappingReportFilePathId_DragEnter(object sender, DragEventArgs e) {
			e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;  
		}

		/// <summary>
		/// Sets the status label for the database path, checking in order: path syntax, then
		/// whether it is a folder, then the file's existence, extension and name. A valid file may
		/// also fill the output folder.
		/// </summary>
		private void DatabaseFilePathId_TextChanged(object sender, EventArgs e) {
			if (DatabaseFilePathId.Text == "") {
				DatabaseFileStatusMessageId.Text = "";
			} else {
				try {
					// Relies on Path.HasExtension throwing for illegal path characters; the result
					// itself is ignored here.
					System.IO.Path.HasExtension(DatabaseFilePathId.Text); // Just want to throw the exception for an invalid path...
				} catch {
					DatabaseFileStatusMessageId.ForeColor = Color.Maroon;
					DatabaseFileStatusMessageId.Text = "The specified path is invalid (it may contain illegal characters).";
					return;
				}
				// A path without an extension is treated as a folder. A name with a dot in it is
				// taken as a file path instead.
				if (!Path.HasExtension(DatabaseFilePathId.Text)) {
					if (!Directory.Exists(DatabaseFilePathId.Text)) {
						DatabaseFileStatusMessageId.ForeColor = Color.Maroon;
						DatabaseFileStatusMessageId.Text = "The specified directory does not exist.";
						return;
					}
					string errorString;
					string foundFilePath = FindDBFile(DatabaseFilePathId.Text, out errorString);
					if (foundFilePath != "") {
						// Replacing the text with the found file raises TextChanged again, and
						// that nested call validates the file and sets the status, so nothing more
						// is done here.
						DatabaseFilePathId.Text = foundFilePath;
						return;
					}
					DatabaseFileStatusMessageId.ForeColor = Color.Maroon;
					DatabaseFileStatusMessageId.Text = errorString;
					return;
				}
				if (!File.Exists(DatabaseFilePathId.Text)) {
					DatabaseFileStatusMessageId.ForeColor = Color.Maroon;
					DatabaseFileStatusMessageId.Text = "The specified file does not exist.";
				} else if (Path.GetExtension(DatabaseFilePathId.Text).ToLower() != ".mdb") {
					DatabaseFileStatusMessageId.ForeColor = Color.Maroon;
					DatabaseFileStatusMessageId.Text = "The specified file does not end in .mdb.";
				} else if (Path.GetFileName(DatabaseFilePathId.Text).ToLower().Contains("interface") || Path.GetFileName(DatabaseFilePathId.Text).ToLower().Contains("viewer")) {
					DatabaseFileStatusMessageId.ForeColor = Color.Maroon;
					DatabaseFileStatusMessageId.Text = "You cannot run reports on a SCATdb Interface/Viewer file.";
				} else {
					DatabaseFileStatusMessageId.ForeColor = Color.DarkGreen;
					DatabaseFileStatusMessageId.Text = "Valid .mdb data file.";
					// The file is still accepted without one of the three expected names; the
					// label only gets a warning appended and stays green.
					if (!Path.GetFileName(DatabaseFilePathId.Text).ToLower().Contains("houma") &&
						!Path.GetFileName(DatabaseFilePathId.Text).ToLower().Contains("mobile") &&
						!Path.GetFileName(DatabaseFilePathId.Text).ToLower().Contains("miami")
						) {
						DatabaseFileStatusMessageId.Text += " HOWEVER, your .mdb file should have Houma, Mobile, or Miami in the name.";
					}
					if (OutputDirectoryDefaultsCheckboxId.Checked) {
						// Setting the output path triggers its own validation handler.
						OutputDirectoryPathId.Text = Path.GetDirectoryName(DatabaseFilePathId.Text);
					}
				}
			}
		}

		/// <summary>
		/// A path with an extension that is not an existing folder, such as a dropped file, is
		/// replaced by its parent folder. The change raises this handler again to validate the
		/// parent. The last condition stops the replacement when the parent is the same string, so
		/// the handler cannot keep rewriting the text.
		/// </summary>
		private void OutputDirectoryPathId_TextChanged(object sender, EventArgs e) {
			if (OutputDirectoryPathId.Text == "") {
				OutputDirectoryStatusMessageId.Text = "";
			} else if (Path.HasExtension(OutputDirectoryPathId.Text) && !Directory.Exists(OutputDirectoryPathId.Text) && Path.GetDirectoryName(OutputDirectoryPathId.Text) != OutputDirectoryPathId.Text) {
				OutputDirectoryPathId.Text = Path.GetDirectoryName(OutputDirectoryPathId.Text);
			} else if (!Directory.Exists(OutputDirectoryPathId.Text)) {
				OutputDirectoryStatusMessageId.ForeColor = Color.Maroon;
				OutputDirectoryStatusMessageId.Text = "The specified directory does not exist.";
			} else {
				OutputDirectoryStatusMessageId.ForeColor = Color.DarkGreen;
				OutputDirectoryStatusMessageId.Text = "Valid output directory.";
			}
		}

		/// <summary>
		/// Checks run in order and stop at the first failure: syntax, extension present, file
		/// exists, .txt extension in any case, name starting with snapping_report. Only green text
		/// lets RunId_Click load the files.
		/// </summary>
		private void SnappingReportFilePathId_TextChanged(object sender, EventArgs e) {
			if (SnappingReportFilePathId.Text == "") {
				SnapingReportFileStatusMessageId.Text = "";
				return;
			}
			try {
				System.IO.Path.HasExtension(SnappingReportFilePathId.Text); // Just want to throw the exception for an invalid path...
			} catch {
				SnapingReportFileStatusMessageId.ForeColor = Color.Maroon;
				SnapingReportFileStatusMessageId.Text = "The specified path is invalid (it may contain illegal characters).";
				return;
			}
			if (!Path.HasExtension(SnappingReportFilePathId.Text)) {
				SnapingReportFileStatusMessageId.ForeColor = Color.Maroon;
				SnapingReportFileStatusMessageId.Text = "You must specify the path to a snapping_report_....text file.";
				return;
			}
			if (!File.Exists(SnappingReportFilePathId.Text)) {
				SnapingReportFileStatusMessageId.ForeColor = Color.Maroon;
				SnapingReportFileStatusMessageId.Text = "The specified file does not exist.";
				return;
			}
			if (Path.GetExtension(SnappingReportFilePathId.Text).ToLower() != ".txt") {
				SnapingReportFileStatusMessageId.ForeColor = Color.Maroon;
				SnapingReportFileStatusMessageId.Text = "The specified file name does not end in .txt.";
				return;
			}
			if (!Path.GetFileName(SnappingReportFilePathId.Text).ToLower().StartsWith("snapping_report")) {
				SnapingReportFileStatusMessageId.ForeColor = Color.Maroon;
				SnapingReportFileStatusMessageId.Text = "The specified file name does not start with 'snapping_report'.";
				return;
			}
			SnapingReportFileStatusMessageId.ForeColor = Color.DarkGreen;
			SnapingReportFileStatusMessageId.Text = "Valid snapping_report_....txt file.";
		}

		/// <summary>
		/// Picking a file sets the text, which runs the validation handler; cancelling leaves the
		/// path unchanged.
		/// </summary>
		private void BrowseDatabaseFileId_Click(object sender, EventArgs e) {
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "MS Access SCATdb Database Files (*.mdb)|*.mdb";
			dialog.InitialDirectory = Environment.CurrentDirectory;
			dialog.Title = "Select a Database File";
			if (dialog.ShowDialog() == DialogResult.OK) {
				DatabaseFilePathId.Text = dialog.FileName;
			}
		}

		private void BrowseOutputDirectoryId_Click(object sender, EventArgs e) {
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			dialog.Description = "Select a Folder for Your report.exe Output";
			dialog.RootFolder = Environment.SpecialFolder.Desktop;
			dialog.ShowNewFolderButton = true;
			if (dialog.ShowDialog() == DialogResult.OK) {
				OutputDirectoryPathId.Text = dialog.SelectedPath;
			}
		}

		private void BrowseSnappingReportFileId_Click(object sender, EventArgs e) {
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "Text Files (*.txt)|*.txt";
			dialog.InitialDirectory = Environment.CurrentDirectory;
			dialog.Title = "Select a snapping_report....txt File";
			if (dialog.ShowDialog() == DialogResult.OK) {
				SnappingReportFilePathId.Text = dialog.FileName;
			}
		}

		/// <summary>
		/// The clipboard is cleared first, so an empty output box leaves it empty rather than
		/// holding earlier content. The lock keeps the copy from running while
		/// CheckForPendingOutputText is rewriting the box.
		/// </summary>
		private void CopyOutputId_Click(object sender, EventArgs e) {
			lock (ReportForm._singleton) {
				Clipboard.Clear();
				if (!string.IsNullOrEmpty(OutputId.Text)) {
					Clipboard.SetText(OutputId.Text);
				}
			}
		}

		/// <summary>
		/// Settings are saved on every close, including when closing after a run-and-quit start.
		/// </summary>
		private void ReportForm_FormClosing(object sender, FormClosingEventArgs e) {
			SaveSettings();
		}

		/// <summary>
		/// Checking the box makes the output path read-only and clears it, then reruns the database
		/// handler so a valid database refills the path with its folder. Unchecking keeps the
		/// current path and makes it editable again.
		/// </summary>
		private void OutputDirectoryDefaultsCheckboxId_CheckedChanged(object sender, EventArgs e) {
			bool OutputDirectoryInputEnabled = !OutputDirectoryDefaultsCheckboxId.Checked;
			BrowseOutputDirectoryId.Enabled = OutputDirectoryInputEnabled;
			OutputDirectoryPathId.ReadOnly = !OutputDirectoryInputEnabled;
			if (!OutputDirectoryInputEnabled) {
				OutputDirectoryPathId.Clear();
				DatabaseFilePathId_TextChanged(null, null);
			}
		}

    /// <summary>
    /// Releases the designer container's components along with the form.
    /// </summary>
    protected override void Dispose( bool disposing ) {
      if( disposing && (components != null) )  {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Creates and lays out the controls and wires their event handlers. The three status labels
    /// start maroon with "." as text, and the path boxes accept drops.
    /// </summary>
    private void InitializeComponent()
    {
      this.RunId = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.DatabaseFilePathId = new System.Windows.Forms.TextBox();
      this.BrowseDatabaseFileId = new System.Windows.Forms.Button();
      this.DatabaseFileStatusMessageId = new System.Windows.Forms.Label();
      this.OutputDirectoryStatusMessageId = new System.Windows.Forms.Label();
      this.BrowseOutputDirectoryId = new System.Windows.Forms.Button();
      this.OutputDirectoryPathId = new System.Windows.Forms.TextBox();
      this.label4 = new System.Windows.Forms.Label();
      this.OutputId = new System.Windows.Forms.TextBox();
      this.CopyOutputId = new System.Windows.Forms.Button();
      this.AddVirtualNOOCheckboxId = new System.Windows.Forms.CheckBox();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.LimitToDateDateId = new System.Windows.Forms.DateTimePicker();
      this.LimitToDateId = new System.Windows.Forms.CheckBox();
      this.WriteMostRecentSurveyForEachSpillDayId = new System.Windows.Forms.CheckBox();
      this.label3 = new System.Windows.Forms.Label();
      this.MinimumVirtualZoneLengthId = new System.Windows.Forms.TextBox();
      this.IncludeHTMLCheckboxId = new System.Windows.Forms.CheckBox();
      this.label2 = new System.Windows.Forms.Label();
      this.ErrorMessageId = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this.label7 = new System.Windows.Forms.Label();
      this.OutputDirectoryDefaultsCheckboxId = new System.Windows.Forms.CheckBox();
      this.RunningMessageId = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.SnapingReportFileStatusMessageId = new System.Windows.Forms.Label();
      this.BrowseSnappingReportFileId = new System.Windows.Forms.Button();
      this.SnappingReportFilePathId = new System.Windows.Forms.TextBox();
      this.label9 = new System.Windows.Forms.Label();
      this.groupBox2 = new System.Windows.Forms.GroupBox();
      this.groupBox1.SuspendLayout();
      this.groupBox2.SuspendLayout();
      this.SuspendLayout();
      // 
      // RunId
      // 
      this.RunId.Location = new System.Drawing.Point(123, 354);
      this.RunId.Name = "RunId";
      this.RunId.Size = new System.Drawing.Size(95, 23);
      this.RunId.TabIndex = 0;
      this.RunId.Text = "Run";
      this.RunId.UseVisualStyleBackColor = true;
      this.RunId.Click += new System.EventHandler(this.RunId_Click);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(11, 35);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(106, 13);
      this.label1.TabIndex = 1;
      this.label1.Text = ".mdb file to report on:";
      // 
      // DatabaseFilePathId
      // 
      this.DatabaseFilePathId.AllowDrop = true;
      this.DatabaseFilePathId.Location = new System.Drawing.Point(123, 32);
      this.DatabaseFilePathId.Multiline = true;
      this.DatabaseFilePathId.Name = "DatabaseFilePathId";
      this.DatabaseFilePathId.Size = new System.Drawing.Size(540, 45);
      this.DatabaseFilePathId.TabIndex = 2;
      this.DatabaseFilePathId.TextChanged += new System.EventHandler(this.DatabaseFilePathId_TextChanged);
      this.DatabaseFilePathId.DragDrop += new System.Windows.Forms.DragEventHandler(this.DatabaseFilePathId_DragDrop);
      this.DatabaseFilePathId.DragEnter += new System.Windows.Forms.DragEventHandler(this.DatabaseFilePathId_DragEnter);
      // 
      // BrowseDatabaseFileId
      // 
      this.BrowseDatabaseFileId.Location = new System.Drawing.Point(669, 35);
      this.BrowseDatabaseFileId.Name = "BrowseDatabaseFileId";
      this.BrowseDatabaseFileId.Size = new System.Drawing.Size(75, 23);
      this.BrowseDatabaseFileId.TabIndex = 3;
      this.BrowseDatabaseFileId.Text = "Browse...";
      this.BrowseDatabaseFileId.UseVisualStyleBackColor = true;
      this.BrowseDatabaseFileId.Click += new System.EventHandler(this.BrowseDatabaseFileId_Click);
      // 
      // DatabaseFileStatusMessageId
      // 
      this.DatabaseFileStatusMessageId.AutoSize = true;
      this.DatabaseFileStatusMessageId.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.DatabaseFileStatusMessageId.ForeColor = System.Drawing.Color.Maroon;
      this.DatabaseFileStatusMessageId.Location = new System.Drawing.Point(120, 80);
      this.DatabaseFileStatusMessageId.Name = "DatabaseFileStatusMessageId";
      this.DatabaseFileStatusMessageId.Size = new System.Drawing.Size(11, 13);
      this.DatabaseFileStatusMessageId.TabIndex = 4;
      this.DatabaseFileStatusMessageId.Text = ".";
      // 
      // OutputDirectoryStatusMessageId
      // 
      this.OutputDirectoryStatusMessageId.AutoSize = true;
      this.OutputDirectoryStatusMessageId.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.OutputDirectoryStatusMessageId.ForeColor = System.Drawing.Color.Maroon;
      this.OutputDirectoryStatusMessageId.Location = new System.Drawing.Point(120, 207);
      this.OutputDirectoryStatusMessageId.Name = "OutputDirectoryStatusMessageId";
      this.OutputDirectoryStatusMessageId.Size = new System.Drawing.Size(11, 13);
      this.OutputDirectoryStatusMessageId.TabIndex = 8;
      this.OutputDirectoryStatusMessageId.Text = ".";
      // 
      // BrowseOutputDirectoryId
      // 
      this.BrowseOutputDirectoryId.Location = new System.Drawing.Point(669, 162);
      this.BrowseOutputDirectoryId.Name = "BrowseOutputDirectoryId";
      this.BrowseOutputDirectoryId.Size = new System.Drawing.Size(75, 23);
      this.BrowseOutputDirectoryId.TabIndex = 7;
      this.BrowseOutputDirectoryId.Text = "Browse...";
      this.BrowseOutputDirectoryId.UseVisualStyleBackColor = true;
      this.BrowseOutputDirectoryId.Click += new System.EventHandler(this.BrowseOutputDirectoryId_Click);
      // 
      // OutputDirectoryPathId
      // 
      this.OutputDirectoryPathId.AllowDrop = true;
      this.OutputDirectoryPathId.Location = new System.Drawing.Point(123, 159);
      this.OutputDirectoryPathId.Multiline = true;
      this.OutputDirectoryPathId.Name = "OutputDirectoryPathId";
      this.OutputDirectoryPathId.Size = new System.Drawing.Size(540, 45);
      this.OutputDirectoryPathId.TabIndex = 6;
      this.OutputDirectoryPathId.TextChanged += new System.EventHandler(this.OutputDirectoryPathId_TextChanged);
      this.OutputDirectoryPathId.DragDrop += new System.Windows.Forms.DragEventHandler(this.OutputDirectoryPathId_DragDrop);
      this.OutputDirectoryPathId.DragEnter += new System.Windows.Forms.DragEventHandler(this.OutputDirectoryPathId_DragEnter);
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(32, 162);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(85, 13);
      this.label4.TabIndex = 5;
      this.label4.Text = "Output directory:";
      // 
      // OutputId
      // 
      this.OutputId.Location = new System.Drawing.Point(123, 534);
      this.OutputId.Multiline = true;
      this.OutputId.Name = "OutputId";
      this.OutputId.ReadOnly = true;
      this.OutputId.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      this.OutputId.Size = new System.Drawing.Size(621, 218);
      this.OutputId.TabIndex = 9;
      // 
      // CopyOutputId
      // 
      this.CopyOutputId.Location = new System.Drawing.Point(123, 758);
      this.CopyOutputId.Name = "CopyOutputId";
      this.CopyOutputId.Size = new System.Drawing.Size(190, 23);
      this.CopyOutputId.TabIndex = 10;
      this.CopyOutputId.Text = "Copy Ouput Text To Clipboard";
      this.CopyOutputId.UseVisualStyleBackColor = true;
      this.CopyOutputId.Click += new System.EventHandler(this.CopyOutputId_Click);
      // 
      // AddVirtualNOOCheckboxId
      // 
      this.AddVirtualNOOCheckboxId.Location = new System.Drawing.Point(21, 15);
      this.AddVirtualNOOCheckboxId.Name = "AddVirtualNOOCheckboxId";
      this.AddVirtualNOOCheckboxId.Size = new System.Drawing.Size(368, 38);
      this.AddVirtualNOOCheckboxId.TabIndex = 11;
      this.AddVirtualNOOCheckboxId.Text = "Add a \"virtual\" NOO zone to make up the difference to the survey length (checked " +
    "= Mobile-style, unchecked = Houma-style)";
      this.AddVirtualNOOCheckboxId.UseVisualStyleBackColor = true;
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.LimitToDateDateId);
      this.groupBox1.Controls.Add(this.LimitToDateId);
      this.groupBox1.Controls.Add(this.WriteMostRecentSurveyForEachSpillDayId);
      this.groupBox1.Controls.Add(this.label3);
      this.groupBox1.Controls.Add(this.MinimumVirtualZoneLengthId);
      this.groupBox1.Controls.Add(this.IncludeHTMLCheckboxId);
      this.groupBox1.Controls.Add(this.label2);
      this.groupBox1.Controls.Add(this.AddVirtualNOOCheckboxId);
      this.groupBox1.Location = new System.Drawing.Point(238, 347);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(507, 154);
      this.groupBox1.TabIndex = 12;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Options";
      // 
      // LimitToDateId
      // 
      this.LimitToDateId.AutoSize = true;
      this.LimitToDateId.Location = new System.Drawing.Point(21, 128);
      this.LimitToDateId.Name = "LimitToDateId";
      this.LimitToDateId.Size = new System.Drawing.Size(223, 17);
      this.LimitToDateId.TabIndex = 21;
      this.LimitToDateId.Text = "Include records only up to (and including):";
      this.LimitToDateId.UseVisualStyleBackColor = true;
      // 
      // WriteMostRecentSurveyForEachSpillDayId
      // 
      this.WriteMostRecentSurveyForEachSpillDayId.AutoSize = true;
      this.WriteMostRecentSurveyForEachSpillDayId.Location = new System.Drawing.Point(21, 103);
      this.WriteMostRecentSurveyForEachSpillDayId.Name = "WriteMostRecentSurveyForEachSpillDayId";
      this.WriteMostRecentSurveyForEachSpillDayId.Size = new System.Drawing.Size(281, 17);
      this.WriteMostRecentSurveyForEachSpillDayId.TabIndex = 20;
      this.WriteMostRecentSurveyForEachSpillDayId.Text = "Write a MostRecentSurvey file for each spill day so far";
      this.WriteMostRecentSurveyForEachSpillDayId.UseVisualStyleBackColor = true;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(335, 57);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(38, 13);
      this.label3.TabIndex = 19;
      this.label3.Text = "meters";
      // 
      // MinimumVirtualZoneLengthId
      // 
      this.MinimumVirtualZoneLengthId.AllowDrop = true;
      this.MinimumVirtualZoneLengthId.Location = new System.Drawing.Point(251, 54);
      this.MinimumVirtualZoneLengthId.Name = "MinimumVirtualZoneLengthId";
      this.MinimumVirtualZoneLengthId.Size = new System.Drawing.Size(78, 20);
      this.MinimumVirtualZoneLengthId.TabIndex = 18;
      // 
      // IncludeHTMLCheckboxId
      // 
      this.IncludeHTMLCheckboxId.AutoSize = true;
      this.IncludeHTMLCheckboxId.Location = new System.Drawing.Point(21, 79);
      this.IncludeHTMLCheckboxId.Name = "IncludeHTMLCheckboxId";
      this.IncludeHTMLCheckboxId.Size = new System.Drawing.Size(278, 17);
      this.IncludeHTMLCheckboxId.TabIndex = 12;
      this.IncludeHTMLCheckboxId.Text = "Include HTML output files (uncommonly used feature)";
      this.IncludeHTMLCheckboxId.UseVisualStyleBackColor = true;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(58, 57);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(187, 13);
      this.label2.TabIndex = 17;
      this.label2.Text = "Minimum length for virtual NOO zones:";
      // 
      // ErrorMessageId
      // 
      this.ErrorMessageId.AutoSize = true;
      this.ErrorMessageId.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.ErrorMessageId.ForeColor = System.Drawing.Color.Maroon;
      this.ErrorMessageId.Location = new System.Drawing.Point(120, 516);
      this.ErrorMessageId.Name = "ErrorMessageId";
      this.ErrorMessageId.Size = new System.Drawing.Size(486, 13);
      this.ErrorMessageId.TabIndex = 13;
      this.ErrorMessageId.Text = "An error occurred during the report generation. See the output text below for det" +
    "ails.";
      this.ErrorMessageId.Visible = false;
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new System.Drawing.Point(120, 16);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(511, 13);
      this.label6.TabIndex = 14;
      this.label6.Text = "You can drag-and-drop an .mdb data file or folder onto this text box, or onto repo" +
    "rt.exe itself when starting it.";
      // 
      // label7
      // 
      this.label7.AutoSize = true;
      this.label7.Location = new System.Drawing.Point(120, 141);
      this.label7.Name = "label7";
      this.label7.Size = new System.Drawing.Size(268, 13);
      this.label7.TabIndex = 15;
      this.label7.Text = "You can drag-and-drop a file or folder onto this text box.";
      // 
      // OutputDirectoryDefaultsCheckboxId
      // 
      this.OutputDirectoryDefaultsCheckboxId.AutoSize = true;
      this.OutputDirectoryDefaultsCheckboxId.Location = new System.Drawing.Point(123, 119);
      this.OutputDirectoryDefaultsCheckboxId.Name = "OutputDirectoryDefaultsCheckboxId";
      this.OutputDirectoryDefaultsCheckboxId.Size = new System.Drawing.Size(243, 17);
      this.OutputDirectoryDefaultsCheckboxId.TabIndex = 13;
      this.OutputDirectoryDefaultsCheckboxId.Text = "Output directory defaults to database directory";
      this.OutputDirectoryDefaultsCheckboxId.UseVisualStyleBackColor = true;
      this.OutputDirectoryDefaultsCheckboxId.CheckedChanged += new System.EventHandler(this.OutputDirectoryDefaultsCheckboxId_CheckedChanged);
      // 
      // RunningMessageId
      // 
      this.RunningMessageId.AutoSize = true;
      this.RunningMessageId.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.RunningMessageId.ForeColor = System.Drawing.Color.Maroon;
      this.RunningMessageId.Location = new System.Drawing.Point(119, 496);
      this.RunningMessageId.Name = "RunningMessageId";
      this.RunningMessageId.Size = new System.Drawing.Size(66, 13);
      this.RunningMessageId.TabIndex = 16;
      this.RunningMessageId.Text = "Running...";
      this.RunningMessageId.Visible = false;
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(140, 21);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(481, 13);
      this.label5.TabIndex = 21;
      this.label5.Text = "You can drag-and-drop a file onto this text box. Use any of the files A, B, C, or " +
    "D (all four will be read).";
      // 
      // SnapingReportFileStatusMessageId
      // 
      this.SnapingReportFileStatusMessageId.AutoSize = true;
      this.SnapingReportFileStatusMessageId.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.SnapingReportFileStatusMessageId.ForeColor = System.Drawing.Color.Maroon;
      this.SnapingReportFileStatusMessageId.Location = new System.Drawing.Point(140, 66);
      this.SnapingReportFileStatusMessageId.Name = "SnapingReportFileStatusMessageId";
      this.SnapingReportFileStatusMessageId.Size = new System.Drawing.Size(11, 13);
      this.SnapingReportFileStatusMessageId.TabIndex = 20;
      this.SnapingReportFileStatusMessageId.Text = ".";
      // 
      // BrowseSnappingReportFileId
      // 
      this.BrowseSnappingReportFileId.Location = new System.Drawing.Point(628, 40);
      this.BrowseSnappingReportFileId.Name = "BrowseSnappingReportFileId";
      this.BrowseSnappingReportFileId.Size = new System.Drawing.Size(75, 23);
      this.BrowseSnappingReportFileId.TabIndex = 19;
      this.BrowseSnappingReportFileId.Text = "Browse...";
      this.BrowseSnappingReportFileId.UseVisualStyleBackColor = true;
      this.BrowseSnappingReportFileId.Click += new System.EventHandler(this.BrowseSnappingReportFileId_Click);
      // 
      // SnappingReportFilePathId
      // 
      this.SnappingReportFilePathId.AllowDrop = true;
      this.SnappingReportFilePathId.Location = new System.Drawing.Point(143, 37);
      this.SnappingReportFilePathId.Multiline = true;
      this.SnappingReportFilePathId.Name = "SnappingReportFilePathId";
      this.SnappingReportFilePathId.Size = new System.Drawing.Size(479, 26);
      this.SnappingReportFilePathId.TabIndex = 18;
      this.SnappingReportFilePathId.TextChanged += new System.EventHandler(this.SnappingReportFilePathId_TextChanged);
      this.SnappingReportFilePathId.DragDrop += new System.Windows.Forms.DragEventHandler(this.SnappingReportFilePathId_DragDrop);
      this.SnappingReportFilePathId.DragEnter += new System.Windows.Forms.DragEventHandler(this.SnappingReportFilePathId_DragEnter);
      // 
      // label9
      // 
      this.label9.AutoSize = true;
      this.label9.Location = new System.Drawing.Point(6, 45);
      this.label9.Name = "label9";
      this.label9.Size = new System.Drawing.Size(131, 13);
      this.label9.TabIndex = 17;
      this.label9.Text = "snapping_report_....txt file:";
      // 
      // groupBox2
      // 
      this.groupBox2.Controls.Add(this.label5);
      this.groupBox2.Controls.Add(this.label9);
      this.groupBox2.Controls.Add(this.SnapingReportFileStatusMessageId);
      this.groupBox2.Controls.Add(this.SnappingReportFilePathId);
      this.groupBox2.Controls.Add(this.BrowseSnappingReportFileId);
      this.groupBox2.Location = new System.Drawing.Point(35, 232);
      this.groupBox2.Name = "groupBox2";
      this.groupBox2.Size = new System.Drawing.Size(709, 96);
      this.groupBox2.TabIndex = 22;
      this.groupBox2.TabStop = false;
      this.groupBox2.Text = "OPTIONAL file used only when creating dashboard reports";
      // 
      // LimitToDateDateId
      // 
      this.LimitToDateDateId.Location = new System.Drawing.Point(244, 126);
      this.LimitToDateDateId.Name = "LimitToDateDateId";
      this.LimitToDateDateId.Size = new System.Drawing.Size(200, 20);
      this.LimitToDateDateId.TabIndex = 22;
      // 
      // ReportForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(757, 798);
      this.Controls.Add(this.groupBox2);
      this.Controls.Add(this.RunningMessageId);
      this.Controls.Add(this.OutputDirectoryDefaultsCheckboxId);
      this.Controls.Add(this.label7);
      this.Controls.Add(this.label6);
      this.Controls.Add(this.ErrorMessageId);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.CopyOutputId);
      this.Controls.Add(this.OutputId);
      this.Controls.Add(this.OutputDirectoryStatusMessageId);
      this.Controls.Add(this.BrowseOutputDirectoryId);
      this.Controls.Add(this.OutputDirectoryPathId);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.DatabaseFileStatusMessageId);
      this.Controls.Add(this.BrowseDatabaseFileId);
      this.Controls.Add(this.DatabaseFilePathId);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.RunId);
      this.Name = "ReportForm";
      this.Text = "Report.exe -- Report Tool for SCATdb";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ReportForm_FormClosing);
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.groupBox2.ResumeLayout(false);
      this.groupBox2.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
	}
}
