/*
 * Runs the reports once and checks the files they write. ReportRun is an xUnit class fixture: its
 * Output field calls RunReports on a MakeDatabase copy when the fixture is built, and ReportsTests
 * receives that one instance, so all its facts read from a single output folder. Facts look in the
 * CSV, HTML and DBF subfolders and in the top folder for .xls workbooks, opened with NPOI's
 * HSSFWorkbook and read through the TestSupport helpers. Where a check needs other data, a fact
 * passes extra SQL to MakeDatabase and makes its own RunReports call with html: false, which
 * leaves the shared output untouched.
 */
using System;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;
using static Report.Tests.TestSupport;

namespace Report.Tests
{
    /// <summary>One run of ReportManager.Run on the test database, with HTML, teams.txt and a snapping report.</summary>
    public class ReportRun
    {
        /// <summary>
        /// This field is initialised when xUnit creates the fixture, once for the whole
        /// ReportsTests class, so the report run happens before the first fact and a failure there
        /// fails every fact that uses it.
        /// </summary>
        public readonly string Output = RunReports(MakeDatabase());

        public string Csv(string pattern)
        {
            // The file names carry a varying part, so facts pass a wildcard pattern and Single
            // picks the one match in the CSV subfolder.
            return Single(Path.Combine(Output, "CSV"), pattern);
        }
    }

    /// <summary>The reports that one run writes (jobs 9-22).</summary>
    public class ReportsTests : IClassFixture<ReportRun>
    {
        /// <summary>
        /// This factor converts metres to statute miles and is used to build the expected values;
        /// for example, 800 m gives 0.497097, shown as 0.4971 with the "0.0000" format.
        /// </summary>
        const double MetersToMiles = 0.000621371192;
        readonly ReportRun run;

        public ReportsTests(ReportRun run)
        {
            this.run = run;
        }

        /// <summary>
        /// Each record whose foreign key points at nothing is named with its own ID and the missing
        /// one, and is then ignored. An unknown status ID falls back to 1, and a team member
        /// missing from the database gets no by-member report.
        /// </summary>
        [Fact]
        public void WarningsNameTheDanglingIdsAndUnknownLookups()
        {
            string[] warnings = File.ReadAllLines(Path.Combine(run.Output, "warnings.txt"));
            Assert.Contains("WARNING: ignoring segment with ID = S9, name = 099 because its Operational_Division id (ODX) does not correspond to an operational division in the database", warnings);
            Assert.Contains("WARNING: ignoring survey with ID = SVX, name = Lost because its Segment_ID (S99) does not correspond to a segment in the database", warnings);
            Assert.Contains("WARNING: ignoring zone with ID = ZX because its Survey_ID (SVNONE) does not correspond to a survey in the database", warnings);
            Assert.Contains("there is a segment comment for segment id S99 but there is no such segment", warnings);
            Assert.Contains("WARNING: there is a link from survey SV1 to People_ID P404 but there is no such person", warnings);
            Assert.Contains("for segment id S2, there is no such SegmentStatus_ID 9, defaulting to 1", warnings);
            Assert.Contains("WARNING: the team member Nobody was not found in the database; not writing a by-member report for this team member", warnings);
            Assert.DoesNotContain(warnings, w => w.Contains("exception"));
        }

        [Fact]
        public void HtmlReportsListCommentsByDateAndSummariseOiling()
        {
            string html = Path.Combine(run.Output, "HTML");
            string comments = File.ReadAllText(Path.Combine(html, "Segment_Comment_Report_All.html"));
            // The text "first comment" must appear before "second comment" in the page listing all
            // segment comments.
            Assert.True(comments.IndexOf("first comment") < comments.IndexOf("second comment"));
            // The Louisiana row counts 3 segments and 1900 m, the same 1900 m total as in the
            // oiling-by-segment CSV below.
            Assert.Contains("<tr><td>LA</td><td></td><td>3</td><td></td><td>1900</td></tr>", File.ReadAllText(Path.Combine(html, "Segment_Length_Report.html")));
            Assert.Contains("Heavy", File.ReadAllText(Path.Combine(html, "Shoreline_Oiling_Summary_By_State.html")));
        }

        [Fact]
        public void MilesSurveyedByDayAndByCounty()
        {
            // The last four fields of the 05-Jun-2010 line (2.05 and 1.18, then 5 and 3) repeat in
            // the Jefferson parish line.
            Assert.Equal("05-Jun-2010,0.93,0.93,2,2,2.05,1.18,5,3", Line(run.Csv("DailyAndTotalSurveyedSegmentMiles.csv"), "05-Jun-2010"));
            Assert.Equal("Jefferson,2.05,1.18,5,3", Line(run.Csv("TotalMilesSurveyedByParish_AsOf_*.csv"), "Jefferson"));
        }

        [Fact]
        public void AllSurveysAndSegmentsListsEachSurveyAndEachUnsurveyedSegment()
        {
            // Every survey has a line with its team, time and type, and a segment with no survey
            // still appears, marked Not Surveyed with empty survey fields; the count of 7 covers
            // every line of the file.
            string[] lines = File.ReadAllLines(run.Csv("AllSurveysAndSegments_*.csv"));
            Assert.Contains("LAJF1-001,1000.00,Team B,05-Jun-2010 10:00,Ground,1000.00,STR", lines);
            Assert.Contains("LAJF1-003,400.00,Team C,04-Jun-2010 09:00,PIST,400.00,STR", lines);
            Assert.Contains("ALMO2-010,800.00,Not Surveyed,,,,", lines);
            Assert.Equal(7, lines.Length);
        }

        [Fact]
        public void ShorelineOilingBySegmentWritesWorkbookCsvWithTotalsAndMappingDbf()
        {
            string csv = run.Csv("SOBySeg_MostRecentSurvey_*.csv");
            // The LAJF1-001 line takes its figures from the 05-Jun-2010 survey. The km totals are
            // the metre totals divided by 1000, so 1900.00 m gives 1.90 and 300.00 m gives 0.30.
            Assert.Equal("LAJF1-001,1000.00,0.00,0.00,300.00,0.00,0.00,0.00,200.00,0.00,200.00,500.00,05-Jun-2010,10A", Line(csv, "LAJF1-001"));
            Assert.Equal("Totals (m),1900.00,0.00,300.00,300.00,0.00,0.00,0.00,200.00,0.00,200.00,1000.00", Line(csv, "Totals (m)"));
            Assert.Equal("Totals (km),1.90,0.00,0.30,0.30,0.00,0.00,0.00,0.20,0.00,0.20,1.00", Line(csv, "Totals (km)"));

            // The workbook has the CSV's file name with .xls instead. Its title is merged over
            // columns 0 to 13, matching the 14 fields of a CSV data line, and its third sheet is
            // the active one.
            HSSFWorkbook workbook = Workbook(Path.Combine(run.Output, Path.GetFileName(csv).Replace(".csv", ".xls")));
            Assert.Equal(2, workbook.ActiveSheetIndex);
            ISheet sheet = workbook.GetSheet("ShorelineOilingBySegment");
            var title = sheet.GetMergedRegion(0);
            Assert.Equal(new[] { 0, 0, 0, 13 }, new[] { title.FirstRow, title.LastRow, title.FirstColumn, title.LastColumn });
            ICellStyle header = sheet.GetRow(2).GetCell(0).CellStyle;
            Assert.Equal(NPOI.HSSF.Util.HSSFColor.LightCornflowerBlue.Index, header.FillForegroundColor);
            Assert.Equal(HorizontalAlignment.Center, header.Alignment);
            Assert.Equal(BorderStyle.Thin, header.BorderTop);
            // Data rows start at row 4, below the styled header in row 2, and the oiling figures
            // are numeric cells rather than text.
            Assert.Equal("LAJF1-001", sheet.GetRow(4).GetCell(0).StringCellValue);
            Assert.Equal(300, sheet.GetRow(4).GetCell(4).NumericCellValue);
            Assert.Contains("Parish", Cells(sheet));
            Assert.Contains("Shoreline Habitat", Cells(sheet));

            // The DBF copy holds one record per segment; its date reads 20100605 because dBase
            // date fields store yyyyMMdd.
            var records = Dbf(Path.Combine(run.Output, "DBF", Path.GetFileName(csv).Replace(".csv", ".dbf")));
            Assert.Equal(3, records.Count);
            Assert.Equal(new[] { "LAJF1-001", "1000.00", "20100605", "Light", "Light", "10A" }, records[0].Values.ToArray());
        }

        [Fact]
        public void CoastGuardAndBigFiveSummaries()
        {
            HSSFWorkbook coastGuard = Workbook(Single(run.Output, "SurveySummaryForCoastGuard_*.xls"));
            Assert.Equal(3, coastGuard.NumberOfSheets);
            var cells = Cells(coastGuard.GetSheet("CG Summary 05-Jun-2010"));
            int jefferson = cells.IndexOf("Jefferson");
            // Jefferson's next cell is (300 + 300 + 200) m = 800 m = 0.4971 miles, and the cell
            // three along is 1900 m = 1.1806 miles, both printed with four decimals.
            Assert.Equal(((300 + 300 + 200) * MetersToMiles).ToString("0.0000"), cells[jefferson + 1]);
            Assert.Equal(((1000 + 500 + 400) * MetersToMiles).ToString("0.0000"), cells[jefferson + 3]);

            HSSFWorkbook bigFive = Workbook(Single(run.Output, "BigFiveSummary_*.xls"));
            // The first sheet's name begins with "Summary as of ", and row 4 of that sheet is the
            // header naming six columns in order.
            Assert.StartsWith("Summary as of ", bigFive.GetSheetAt(0).SheetName);
            Assert.Contains("Louisiana", string.Join(" ", Cells(bigFive.GetSheetAt(0))));
            Assert.Equal(new[] { "Parish", "Total Shoreline Surveyed", "Currently Oiled", "Currently No Oil Observed", "Total Shoreline Oiled", "SCAT Assessed to Date" },
                bigFive.GetSheetAt(0).GetRow(4).Cells.Select(c => c.StringCellValue));
        }

        [Fact]
        public void ShorelineOilingByZoneWritesCsvAndDbf()
        {
            string csv = run.Csv("SOByZone_MostRecentSurvey_*.csv");
            string[] lines = File.ReadAllLines(csv);
            // The unique zone ID joins the segment, the survey date as yyyyMMdd and the team
            // letter: LAJF1-001 + 20100605 + B.
            Assert.Contains("LAJF1-00120100605B,LAJF1-001,LAJF1,001,1000,2010-06-05 10:00,2010-Jun-05,10:00,Team B,B,False,200,2,UI,1,,TB,Light TB Oiling,Light_TB,weathered,10A", lines);
            var records = Dbf(Path.Combine(run.Output, "DBF", Path.GetFileName(csv).Replace(".csv", ".dbf")));
            // The DBF has one record per CSV line, the header excepted.
            Assert.Equal(lines.Length - 1, records.Count);
            // In the DBF, a primary flag of False is kept in the logical field as F, its
            // upper-cased first letter.
            Assert.Equal("Light_TB", records[1]["OilCatCode"]);
            Assert.Equal("F", records[1]["IsPrimary"]);
        }

        [Fact]
        public void TeamMemberReportListsTheSurveysOfThatMember()
        {
            // The member's file holds the header and two surveys of LAJF1-001 by two different
            // teams, the 01-Jun-2010 one first.
            string[] lines = File.ReadAllLines(run.Csv("SOSurvBy_Smith_AsOf_*.csv"));
            Assert.Equal(3, lines.Length);
            Assert.Equal("LAJF1-001,01-Jun-2010,Team A,400.00,0.00,0.00,0.00,0.00,0.00,0.00,0.00,0.00,600.00", lines[1]);
            Assert.Equal("LAJF1-001,05-Jun-2010,Team B,0.00,0.00,300.00,0.00,0.00,0.00,200.00,0.00,200.00,500.00", lines[2]);
        }

        [Fact]
        public void AllZonesAndMonitoringZones()
        {
            string csv = run.Csv("AllZonesAsOf_*.csv");
            var records = Dbf(Path.Combine(run.Output, "DBF", Path.GetFileName(csv).Replace(".csv", ".dbf")));
            // The DBF matches the CSV line for line, and no zone in it carries the comment
            // monitoring; the separate MMZones DBF holds a single zone.
            Assert.Equal(File.ReadAllLines(csv).Length - 1, records.Count);
            Assert.Equal(7, records.Count);
            Assert.DoesNotContain(records, r => r["ZoneCommnt"] == "monitoring");

            var mm = Dbf(Single(Path.Combine(run.Output, "DBF"), "MMZonesAsOf_*.dbf"));
            Assert.Single(mm);
            Assert.Equal("LAJF1-00220100606A", mm[0]["UniqueZnID"]);
            Assert.Equal("Very Light", mm[0]["OilingCat"]);
            Assert.Equal("Doe, Jane", mm[0]["Team1"]);
        }

        [Fact]
        public void TrenchesOilingByCountyEsiDebrisAndStrReports()
        {
            // The trench appears both on the workbook's named sheet and as the only DBF record.
            Assert.Contains("T1", Cells(Workbook(Single(run.Output, "Trenches_*.xls")).GetSheet("Sub-Surface Oil (Trenches)")));
            var trenches = Dbf(Single(Path.Combine(run.Output, "DBF"), "Trenches_*.dbf"));
            Assert.Equal("T1", trenches.Single()["TrenchName"]);

            Assert.Equal("LAJF,10A,400,0,300,0", Line(run.Csv("OilingByCountyESI_*.csv"), "LAJF,10A"));
            // Debris notes come from both the survey and the zone level, one line each after the
            // header.
            Assert.Equal(new[] { "LAJF1-001,01-Jun-2010,Survey,debris seen", "LAJF1-001,01-Jun-2010,Zone,rig debris" },
                File.ReadAllLines(run.Csv("DebrisAsOf_*.csv")).Skip(1));
            Assert.Contains("STR-1,Grand Isle,Active,Stage III", Line(run.Csv("STRReportAsOf_*.csv"), ",Doe,"));
            // In the HTML STR report the comment text is HTML-escaped, with & written as &amp;.
            Assert.Contains("<b>Comments</b>: tar &amp; mousse<br /> raked</div>", File.ReadAllText(Single(Path.Combine(run.Output, "HTML"), "STRReportAsOf_*.html")));
        }

        [Fact]
        public void SegmentStatusReports()
        {
            var current = Workbook(Single(run.Output, "SegmentStatusCurrent_*.xls"));
            Assert.Contains("STR Active", Cells(current.GetSheet("Segment Status LA")));
            var records = Dbf(Single(Path.Combine(run.Output, "DBF"), "SegmentStatusCurrent_*.dbf"));
            Assert.Equal(3, records.Count);
            Assert.Equal("NFT", records[1]["Status"]);
            // The three stage workbooks only have to exist, each found once by its pattern.
            foreach (string name in new[] { "SegmentStatusCurrentStageIII_*.xls", "SegmentStatusCurrentStage4_*.xls", "SegmentStatusCurrentStage5_*.xls" })
                Single(run.Output, name);
            Assert.Contains("STR Active", Cells(Workbook(Single(run.Output, "SegmentStatusFullHistory_*.xls")).GetSheet("Segment History LA")));
            Single(run.Output, "SegmentStatusFullHistoryStage4Only_*.xls");

            // a later survey with another primary category than the max-oiling one, and an outcome typed in with a comma
            string output = RunReports(MakeDatabase(
                "INSERT INTO tblSurvey VALUES ('SV6', 'S1', 'Team D', '', '', '', '', '2010-06-07 09:00:00', 1000.0, 1, 3, '', 3, 0, NULL, 'Ground', '2010-06-07 00:00:00', 'OK');" +
                "INSERT INTO tblZone SELECT * FROM tblZone WHERE Zone_ID = 'Z3';" +
                "UPDATE tblZone SET Zone_ID = 'Z8', Survey_ID = 'SV6', Zone_length = 100, SO_Categorization = 'Very Light' WHERE rowid = last_insert_rowid();" +
                "INSERT INTO tblLookup_Segment_Treatment VALUES (4, 'Other');" +
                "UPDATE tblSurvey SET Segment_Treatment_ID = 4, Segment_Treatment_Required_Other = 'rake, then watch' WHERE Survey_ID = 'SV5';"), html: false);
            // In the second run, the LAJF1-001 line's primary category is Very Light, the category
            // of Z8 on the newer survey SV6, and the DBF's PriOilCat field says the same.
            string csv = Single(Path.Combine(output, "CSV"), "SegmentStatusCurrent_*.csv");
            Assert.EndsWith(",Very Light,1,1,0,0", Line(csv, "LAJF1-001"));
            Assert.Equal("Very Light", Dbf(Single(Path.Combine(output, "DBF"), "SegmentStatusCurrent_*.dbf"))[0]["PriOilCat"]);
            // Survey SV5 now has treatment 4, Other, with free text that holds a comma, so the CSV
            // writes it quoted as one field, in both current status and full history.
            Assert.StartsWith("LAJF1-003,400,\"rake, then watch\",Stage III,PIST,", Line(csv, "LAJF1-003"));
            Assert.Contains(File.ReadAllLines(Single(Path.Combine(output, "CSV"), "SegmentStatusFullHistory_*.csv")), l => l.Contains(",\"rake, then watch\",Stage III,"));
        }

        [Fact]
        public void DailyTeamCoverage()
        {
            // The first sheet is named for the latest survey day, and two cells after the
            // 03-Jun-2010 label, 400 m shows as 0.2485 miles (400 × 0.000621371192 ≈ 0.248548).
            HSSFWorkbook coverage = Workbook(Single(run.Output, "DailyTeamCoverage_*.xls"));
            Assert.Equal(3, coverage.NumberOfSheets);
            Assert.Equal("As Of 05-Jun-2010", coverage.GetSheetName(0));
            var cells = Cells(coverage.GetSheetAt(0));
            Assert.Equal("0.2485", cells[cells.IndexOf("03-Jun-2010") + 2]);
            // With every survey moved to one day, the workbook still has three sheets, the first
            // named for that day, and the Dashboard is still written.
            string oneDay = RunReports(MakeDatabase("UPDATE tblSurvey SET Survey_start_Date_Time = '2010-07-15 09:00:00';"), html: false);
            coverage = Workbook(Single(oneDay, "DailyTeamCoverage_*.xls"));
            Assert.Equal(3, coverage.NumberOfSheets);
            Assert.Equal("As Of 15-Jul-2010", coverage.GetSheetName(0));
            cells = Cells(coverage.GetSheetAt(0));
            Assert.Equal("4.0000", cells[cells.IndexOf("15-Jul-2010") + 1]);
            Single(oneDay, "Dashboard_*.xls");
        }

        [Fact]
        public void DashboardTrackersAndOilingBreakdownUseTheSnappingReport()
        {
            HSSFWorkbook dashboard = Workbook(Single(run.Output, "Dashboard_*.xls"));
            // The STR and NFT trackers both show 700 + 500 = 1200 m, which is 0.7456 miles.
            string strMiles = ((700 + 500) * MetersToMiles).ToString("0.0000");
            Assert.Contains(strMiles, Cells(dashboard.GetSheet("STR Progress Tracker")));
            Assert.Contains(strMiles, Cells(dashboard.GetSheet("NFT Progress Tracker")));
            var breakdown = Cells(dashboard.GetSheet("Oiling Breakdown"));
            Assert.Contains("0.1500", breakdown);
            Assert.Contains("PARISH", breakdown);
            Assert.Contains("Shoreline Habitat", Cells(dashboard.GetSheet("Habitat")));

            // 31 more parishes, in the snapping report too, and a segment whose status is NOO with NOO shoreline in the _D report
            string db = MakeDatabase(
                "WITH RECURSIVE n(i) AS (SELECT 10 UNION ALL SELECT i + 1 FROM n WHERE i < 40) INSERT INTO tblOpDivisions SELECT 'ODC' || i, 'LA' || i || '1', '' FROM n;" +
                "WITH RECURSIVE n(i) AS (SELECT 10 UNION ALL SELECT i + 1 FROM n WHERE i < 40) INSERT INTO tblSegment SELECT 'SC' || i, 'ODC' || i, '001', 100.0, '', '', 0, '', '2010-06-01 00:00:00', 'OK' FROM n;" +
                "INSERT INTO tblLookup_SegmentStatus VALUES (4, 'NOO', 'No oil observed');" +
                "INSERT INTO tblSegmentStatus VALUES ('SS3', 'S4', 4, 3, 'Survey', '2010-06-04 00:00:00', 0);");
            // Builds one tab-separated line of 0.1 for each added parish, LA10 to LA40, the same
            // 31 names the SQL above gives its divisions; each line is inserted after the LAJF
            // line of the A, B and D snapping reports.
            string parishes = string.Concat(Enumerable.Range(10, 31).Select(i => "LA" + i + "\t0.1\n"));
            foreach (string suffix in new[] { "A", "B", "D" })
            {
                string snapping = Path.Combine(Path.GetDirectoryName(db), "snapping_report_test_" + suffix + ".txt");
                string text = File.ReadAllText(snapping).Replace("LAJF\t0.4\n", "LAJF\t0.4\n" + parishes);
                // Only the D report also gets a 400 m line for LAJF1-003.
                File.WriteAllText(snapping, suffix == "D" ? text.Replace("LAJF1-001\t500\n", "LAJF1-001\t500\nLAJF1-003\t400\n") : text);
            }
            dashboard = Workbook(Single(RunReports(db, html: false), "Dashboard_*.xls"));
            var nft = Cells(dashboard.GetSheet("NFT Progress Tracker"));
            // Jefferson's NFT cell, six cells after its label, must equal those 400 m in miles,
            // 0.2485.
            Assert.Equal((400 * MetersToMiles).ToString("0.0000"), nft[nft.IndexOf("Jefferson - LA") + 6]);
        }
    }
}
