/*
 * Tests for ReportForm and ReportManager that reach private form members by reflection through
 * TestSupport. Each test builds a fresh SQLite database with its snapping report files, optionally
 * adding SQL. It either calls the form's snapping report reader directly or runs every report into
 * a new directory. It then checks single lines of the CSV output, the names and counts of the .xls
 * files, and the error text. A test that leaves the form's error flag set clears it at the end.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static Report.Tests.TestSupport;

namespace Report.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RulesTests
    {
        [Fact]
        public void SnappingReportReaderReadsEachSectionAndRefusesIncompleteSets()
        {
            string dir = Path.GetDirectoryName(MakeDatabase());
            ReportForm form = new ReportForm();
            // The path names set D, yet the check reads snappingReportDataA, so one call fills
            // every section of the set.
            Assert.True((bool)Call(form, "ReadSnappingReportData", Path.Combine(dir, "snapping_report_test_D.txt")));
            ReportManager.SnappingReportData data = Get<ReportManager.SnappingReportData>(form, "snappingReportDataA");
            Assert.Equal(700, data.SegmentOilingLengthsUsingMaxOiling["LAJF1-001"]);
            Assert.Equal(500, data.SegmentOilingLengthsUsingMostRecentOiling["LAJF1-001"]);
            Assert.Equal(0.25, data.SegmentOilingLengthsByStateHabitatCategoryUsingMaxOiling["LA-Marsh-Heavy"]);
            Assert.Equal(0.2, data.SegmentOilingLengthsByStateHabitatCategoryUsingMostRecentOiling["LA-Marsh-Light"]);
            Assert.Equal(0.05, data.SegmentOilingLengthsByCountyCategoryUsingMaxOiling["LAJF-Neg_TB"]);
            Assert.Equal(0.2, data.SegmentOilingLengthsByCountyCategoryUsingMostRecentOiling["LAJF-Light"]);
            Assert.Equal(new[] { "LAJF" }, data.SegmentOilingLengthsByCountyUsingMaxOiling.Keys);
            Assert.Equal(0.3, data.SegmentOilingLengthsByCountyUsingMostRecentOiling["LAJF"]);

            // Starting at true means the later Assert.False proves the call really returned false.
            bool read = true;
            // A file name without a set suffix is refused: a message box titled "Unable to Run"
            // appears and the reader returns false.
            Assert.Equal("Unable to Run", CloseMessageBoxDuring(() => read = (bool)Call(form, "ReadSnappingReportData", Path.Combine(dir, "snapping_report_test.txt"))));
            Assert.False(read);
            // With B deleted, reading the set through its A file also fails, so an incomplete set
            // is refused.
            File.Delete(Path.Combine(dir, "snapping_report_test_B.txt"));
            Assert.Equal("Unable to Run", CloseMessageBoxDuring(() => read = (bool)Call(form, "ReadSnappingReportData", Path.Combine(dir, "snapping_report_test_A.txt"))));
            Assert.False(read);
        }

        [Fact]
        public void CsvSplitterHandlesQuotesAndLeadingSpaces()
        {
            // The space before the quoted field is dropped, the comma inside quotes stays, the
            // empty field is kept and doubled quotes become one.
            Assert.Equal(new[] { "a", "b,c", "", "say \"hi\"", "f" }, CSVSplitter.Split("a, \"b,c\",,\"say \"\"hi\"\"\",f"));
        }

        [Fact]
        public void MostRecentMaxOilingAndByLengthChooseDifferentSurveys()
        {
            string output = RunReports(MakeDatabase(), html: false);
            Func<string, string> segment1 = name => Line(Single(Path.Combine(output, "CSV"), name), "LAJF1-001");
            Assert.Equal("LAJF1-001,1000.00,0.00,0.00,300.00,0.00,0.00,0.00,200.00,0.00,200.00,500.00,05-Jun-2010,10A", segment1("SOBySeg_MostRecentSurvey_*.csv"));
            // Max oiling picks the 01-Jun survey: 400 in the second column and 600 in the last,
            // which together make the 1000 length. Most recent and MOByLengthSurvey both pick
            // 05-Jun.
            Assert.Equal("LAJF1-001,1000.00,400.00,0.00,0.00,0.00,0.00,0.00,0.00,0.00,0.00,600.00,01-Jun-2010,10A", segment1("SOBySeg_MaxOilingSurvey_*.csv"));
            Assert.Equal("LAJF1-001,1000.00,0.00,0.00,300.00,0.00,0.00,0.00,200.00,0.00,200.00,500.00,05-Jun-2010,10A", segment1("SOBySeg_MOByLengthSurvey_*.csv"));
            // Baseline for LAJF1-003: without virtual NOO its latest survey is 03-Jun, with
            // oiling.
            Assert.Equal("LAJF1-003,400.00,0.00,300.00,0.00,0.00,0.00,0.00,0.00,0.00,0.00,0.00,03-Jun-2010,4",
                Line(Single(Path.Combine(output, "CSV"), "SOBySeg_MostRecentSurvey_*.csv"), "LAJF1-003"));
        }

        [Fact]
        public void VirtualNooZoneFillsTheSurveyAndAPistSurveyBacktracksToSameDayPistZones()
        {
            // LAJF1-002 gets two PIST surveys on 07-Jun, the later one without zones; LAJF1-003's PIST survey has only an earlier Ground survey
            string output = RunReports(MakeDatabase(
                "INSERT INTO tblSurvey VALUES ('SV6', 'S2', 'Team D', '', '', '', '', '2010-06-07 08:00:00', 500.0, 1, 3, '', 3, 0, NULL, 'PIST', '2010-06-07 00:00:00', 'OK')," +
                "  ('SV7', 'S2', 'Team D', '', '', '', '', '2010-06-07 09:00:00', 500.0, 1, 3, '', 3, 0, NULL, 'PIST', '2010-06-07 00:00:00', 'OK');" +
                "INSERT INTO tblZone SELECT * FROM tblZone WHERE Zone_ID = 'Z3';" +
                "UPDATE tblZone SET Zone_ID = 'Z8', Survey_ID = 'SV6', Zone_length = 200 WHERE rowid = last_insert_rowid();"),
                addVirtualNOO: true, minimumVirtualNOOLength: 55, html: false);
            string csv = Single(Path.Combine(output, "CSV"), "SOBySeg_MostRecentSurvey_*.csv");
            // The 200 comes from Z8, the zone copied onto SV6. Subtracting it from the 500 length
            // leaves 300. The zoneless 09:00 PIST survey therefore backtracks to SV6 on the same
            // day.
            Assert.StartsWith("LAJF1-002,500.00,0.00,0.00,200.00,0.00,0.00,0.00,0.00,0.00,0.00,300.00,07-Jun-2010,", Line(csv, "LAJF1-002"));
            // With no same-day zones to fall back on, the 04-Jun PIST survey shows no oiling.
            Assert.StartsWith("LAJF1-003,400.00,0.00,0.00,0.00,0.00,0.00,0.00,0.00,0.00,0.00,0.00,04-Jun-2010,", Line(csv, "LAJF1-003"));
        }

        [Fact]
        public void DateLimitLeavesOutLaterRecords()
        {
            // A limit of 23:59 on 04-Jun stamps the output names 2010-06-04 and drops the 05-Jun
            // survey, so LAJF1-001 falls back to 01-Jun.
            string output = RunReports(MakeDatabase(), html: false, limitToDate: true, limitDate: new DateTime(2010, 6, 4, 23, 59, 0));
            string csv = Path.Combine(output, "CSV", "SOBySeg_MostRecentSurvey_2010-06-04.csv");
            Assert.Equal("LAJF1-001,1000.00,400.00,0.00,0.00,0.00,0.00,0.00,0.00,0.00,0.00,600.00,01-Jun-2010,10A", Line(csv, "LAJF1-001"));
            Assert.DoesNotContain(File.ReadAllLines(csv), l => l.StartsWith("LAJF1-002"));
            Assert.Single(File.ReadAllLines(Path.Combine(output, "CSV", "STRReportAsOf_2010-06-04.csv")));

            // A limit on 15 May still yields a coverage file named for that date.
            output = RunReports(MakeDatabase(), html: false, limitToDate: true, limitDate: new DateTime(2010, 5, 15));
            Single(output, "DailyTeamCoverage_2010-05-15.xls");
        }

        [Fact]
        public void MostRecentSurveyFileForEachSpillDayAndRunningTotals()
        {
            string output = RunReports(MakeDatabase(), html: false, mostRecentSurveyEachDay: true);
            // One most-recent-survey workbook is written for each spill day, 36 in all.
            Assert.Equal(36, Directory.GetFiles(output, "SOBySeg_MostRecentSurvey_2010-*.xls").Length);
            // The 04-Jun daily file matches what the date-limited run gave for that day.
            Assert.Equal("LAJF1-001,1000.00,400.00,0.00,0.00,0.00,0.00,0.00,0.00,0.00,0.00,600.00,01-Jun-2010,10A",
                Line(Path.Combine(output, "CSV", "SOBySeg_MostRecentSurvey_2010-06-04.csv"), "LAJF1-001"));
            var cells = Cells(Workbook(Single(output, "RunningTotal_AsOf_*.xls")).GetSheet("Running Totals"));
            Assert.Contains("05-Jun-2010", cells);
        }

        [Fact]
        public void MissingDatabaseGivesTheErrorLine()
        {
            // The form must exist before Run so that the error lines reach its output box.
            ReportForm form = new ReportForm();
            string output = NewDirectory();
            new ReportManager().Run(Path.Combine(output, "Houma_missing.mdb"), output, false, 55, false, false, false, DateTime.MaxValue, null, null, null);
            // OutputText makes the form flush its pending text before reading it.
            Assert.Contains(">>>>> exception error while writing reports: Could not find file", OutputText(form));
            Assert.True(Get<bool>(form, "errorEncountered"));
            Assert.Contains("Could not find file", File.ReadAllText(Path.Combine(output, "warnings.txt")));
            // A later test's newest form would otherwise inherit the error flag.
            ClearError(form);
        }
    }
}
