/*
 * Builds the "STR Progress Tracker" sheet of an NPOI .xls workbook from data the class already
 * holds in memory. A first pass walks each STR and its linked segments and tallies per-county STR
 * counts and segment miles into dictionaries. The county key is the first four characters of a
 * segment's op-div string, and the state is the first two characters of that key. A second pass
 * writes a merged title row, two merged header rows, one row per entry of sortedCounties,
 * SUM-formula subtotal rows between states, and a grand total row. Data problems are recorded as
 * keys in this.warnings, and processing continues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using NPOI.HPSF;
using NPOI.HSSF;
using NPOI.HSSF.UserModel;
using NPOI.Util;
using NPOI.HSSF.Record;
using NPOI.HSSF.Util;

namespace Report
{
    public partial class ReportManager
    {
        /// <summary>
        /// Reads strs, strSegments, segments, segmentStatuses, the lookup tables and
        /// sortedCounties/sortedStates, and appends one sheet to the workbook. The sector argument
        /// only chooses the first header label: "Houma" gives "PARISH", and anything else gives
        /// "STATE\nCOUNTY".
        /// </summary>
        private void AddDashboardSTRProgressTrackerSheet(HSSFWorkbook workbook, string sector)
        {
            // These lengths are added after the MetersToMiles conversion below, so they enter the
            // per-segment miles without being converted.
            Dictionary<string, double> trenchOnlyOilingLengthsBySegment = GetTrenchOnlyOilingLengthsBySegment();

            // Per-county STR counts. An STR adds at most one to Generated, plus at most one of
            // Cleared, Completed or Active, chosen in that order of precedence.
            Dictionary<string, int> countStrsGenerated = new Dictionary<string, int>();
            Dictionary<string, int> countStrsActive = new Dictionary<string, int>();
            Dictionary<string, int> countStrsCompleted = new Dictionary<string, int>();
            Dictionary<string, int> countStrsCleared = new Dictionary<string, int>();

            // Per-county miles. Each resolved segment adds its miles to Generated, plus at most
            // one status bucket. Keys are the segment's own county, so an STR spanning counties
            // still contributes miles to each county it touches.
            Dictionary<string, double> milesStrsGenerated = new Dictionary<string, double>();
            Dictionary<string, double> milesStrsActive = new Dictionary<string, double>();
            Dictionary<string, double> milesSirsPreInspection = new Dictionary<string, double>();
            Dictionary<string, double> milesSirsNoos = new Dictionary<string, double>();
            Dictionary<string, double> milesClearedToMM = new Dictionary<string, double>();

            // foreach str
            foreach (STR str in this.strs.Values)
            {
                // MinValue and MaxValue both mean "no date". Only a real date in between marks the
                // STR as deleted, and the same convention is used for the active and completed
                // dates below.
                if (str.STR_DeletedDate != DateTime.MinValue && str.STR_DeletedDate != DateTime.MaxValue)
                {
                    // skip deleted STRs
                    continue;
                }

                // An STR with no segment links is skipped for both counts and miles. warnings is
                // used as a set, so repeating the same message adds nothing new.
                if (!this.strSegments.ContainsKey(str.STR_ID))
                {
                    // Storing the message as a key means identical warnings collapse into a single
                    // entry.
                    this.warnings["WARNING: there is a STR with id " + str.STR_ID + ", but there are no segmentSTR records for that STR"] = null;
                    continue;
                }

                // Per-STR accumulators. After the segment loop, county holds the county of the
                // last resolved segment.
                int countOfSegments = 0;
                int countOfClearedSegments = 0;
                string county = "";
                bool strSpansMultipleCounties = false;

                // foreach segment on the str
                foreach (SegmentSTR str_segment in this.strSegments[str.STR_ID])
                {
                    // Unknown segment ids are warned about and skipped before countOfSegments is
                    // incremented. If every link is unresolved, both counters stay 0 and the STR
                    // falls into the Cleared branch under the empty county key "".
                    if (!this.segments.ContainsKey(str_segment.Segment_ID))
                    {
                        this.warnings["WARNING: the STR with id " + str.STR_ID + " contains a link to segment id + " + str_segment.Segment_ID + ", but there is no such segment"] = null;
                        continue;
                    }

                    ReportManager.Segment segment = this.segments[str_segment.Segment_ID];

                    // Counts only segments that resolved. It is compared with
                    // countOfClearedSegments to decide whether the whole STR is cleared.
                    countOfSegments++;

                    String segmentOpDiv = this.GetOpDivFromSegment(segment);
                    // The first four characters of the op-div are the county key used by every
                    // dictionary here. An op-div shorter than four characters makes Substring
                    // throw.
                    String segmentCounty = segmentOpDiv.Substring(0, 4);
                    // Each segment is compared only with the previous one. Any change of county
                    // across the STR's segments sets the flag, and the flag is never reset within
                    // the STR.
                    if (county != "" && segmentCounty != county)
                    {
                        strSpansMultipleCounties = true;
                    }
                    county = segmentCounty;

                    // Segments without an entry in the max-oiling table contribute 0 meters before
                    // the trench-only miles are added.
                    double miles = 0;
                    String segmentName = this.GetOpDivAndSegNameFromSegment(segment);
                    
                    if (this.snappingReportDataA.SegmentOilingLengthsUsingMaxOiling.ContainsKey(segmentName))
                    {
                        miles = this.snappingReportDataA.SegmentOilingLengthsUsingMaxOiling[segmentName];
                    }

                    // The snapping table holds meters, so it is converted here before the
                    // trench-only value is added.
                    miles *= MetersToMiles;

                    if (trenchOnlyOilingLengthsBySegment.ContainsKey(segmentName))
                    {
                        miles += trenchOnlyOilingLengthsBySegment[segmentName];
                    }

                    // get segment status
                    string segmentStatusAbbrev = "";
                    // Looks at the full date range for the latest survey. Its treatment lookup
                    // gives the starting status abbreviation, and the segment status below may
                    // override it.
                    Survey lastSurveyForSegment = this.GetMostRecentSurveyForSegment(segment, DateTime.MinValue, DateTime.MaxValue, -1, false);
                    if (lastSurveyForSegment != null)
                    {
                        // A treatment id missing from sirLookups leaves the abbreviation empty. An
                        // empty abbreviation matches no bucket and so only counts toward Generated
                        // or Active.
                        if (this.sirLookups.ContainsKey(lastSurveyForSegment.Segment_Treatment_ID))
                        {
                            SIRLookup segmentTreatment = this.sirLookups[lastSurveyForSegment.Segment_Treatment_ID];
                            segmentStatusAbbrev = segmentTreatment.Value;
                        }
                    }

                    // The last entry of the segment's status list is taken as the current status,
                    // so a list present in the dictionary must be non-empty.
                    if (this.segmentStatuses.ContainsKey(segment.Segment_ID))
                    {
                        SegmentStatus segmentStatus = this.segmentStatuses[segment.Segment_ID][this.segmentStatuses[segment.Segment_ID].Count - 1]; // last segment status in the list
                        // A status dated MaxValue is ignored whenever a survey exists. The survey
                        // start is truncated to its date, so a status dated the same day wins. For
                        // example, a survey started at 10:30 on day D and a status dated D give D
                        // >= D, and the status abbreviation is used.
                        if (lastSurveyForSegment == null || (segmentStatus.StatusDate != DateTime.MaxValue && segmentStatus.StatusDate >= lastSurveyForSegment.Survey_start_Date_Time.Date))
                        {
                            // Only use the segment status if one of the following is true
                            //   (1) there is no last survey for this segment
                            //  or
                            //   (2) the overall segment status date is after the start date of
                            //       the last survey for this segment
                            //
                            //  We think this logic is safe because of the way the segment status
                            //    gets updated when a survey is deleted.
                            segmentStatusAbbrev = this.segmentStatusLookups[segmentStatus.SegmentStatus_ID].SegmentStatus_Abbrev;
                        }
                    }

                    // Matching is case-insensitive substring matching. A segment counts as cleared
                    // when its abbreviation mentions noo or nft, unless it also mentions
                    // pre-inspection; this mirrors the order of the miles buckets below.
                    if (segmentStatusAbbrev.ToLower().Contains("noo") || segmentStatusAbbrev.ToLower().Contains("nft")) // Reported as No Oil Found or NFT in Field/T2Tool
                    {
                        if (!segmentStatusAbbrev.ToLower().Contains("pre-inspection")) // but not reported as Pre-Inspection
                        {
                            countOfClearedSegments++;
                        }
                    }

                    // tabulate miles
                    if (!milesStrsGenerated.ContainsKey(segmentCounty)) milesStrsGenerated[segmentCounty] = 0;
                    milesStrsGenerated[segmentCounty] += miles;

                    // The order of this else-if chain decides the bucket. Pre-inspection is tested
                    // first, so an abbreviation containing both "pre-inspection" and "noo" lands
                    // here, not in the NOO bucket. These miles are written in the "STR Completed"
                    // Miles column.
                    if (segmentStatusAbbrev.ToLower().Contains("pre-inspection"))
                    {
                        if (!milesSirsPreInspection.ContainsKey(segmentCounty)) milesSirsPreInspection[segmentCounty] = 0;
                        milesSirsPreInspection[segmentCounty] += miles;
                    }
                    else if (segmentStatusAbbrev.ToLower().Contains("noo") || segmentStatusAbbrev.ToLower().Contains("nft")) // Reported as No Oil Found or NFT in Field/T2Tool
                    {
                        if (!milesSirsNoos.ContainsKey(segmentCounty)) milesSirsNoos[segmentCounty] = 0;
                        milesSirsNoos[segmentCounty] += miles;
                    }
                    else if (segmentStatusAbbrev.ToLower().Contains("monitor") && segmentStatusAbbrev.ToLower().Contains("maintenance")
                                || segmentStatusAbbrev.ToLower().Contains("str (maintenance)")
                                || segmentStatusAbbrev.ToLower().Contains("maintenance (str)")
                            )
                    {
                        if (!milesClearedToMM.ContainsKey(segmentCounty)) milesClearedToMM[segmentCounty] = 0;
                        milesClearedToMM[segmentCounty] += miles;
                    }
                    else if (str.STR_ActiveDate != DateTime.MinValue && str.STR_ActiveDate != DateTime.MaxValue)
                    {
                        if (!milesStrsActive.ContainsKey(segmentCounty)) milesStrsActive[segmentCounty] = 0;
                        milesStrsActive[segmentCounty] += miles;
                    }
                }

                // A multi-county STR is left out of every count column, although its miles were
                // already added per segment's county above.
                if (strSpansMultipleCounties)
                {
                    // warn about str spanning segments
                    this.warnings["WARNING: the STR with id " + str.STR_ID + " contains segment from more than one county; ignoring the STR for STR Progress Tracker # columns"] = null;
                }
                else
                {
                    // update counts
                    if (!countStrsGenerated.ContainsKey(county)) countStrsGenerated[county] = 0;
                    countStrsGenerated[county]++;

                    // All resolved segments cleared beats a completed date, which beats an active
                    // date. An STR matching none of these appears only in the Generated count.
                    if (countOfClearedSegments == countOfSegments)
                    {
                        if (!countStrsCleared.ContainsKey(county)) countStrsCleared[county] = 0;
                        countStrsCleared[county]++;
                    }
                    else if (str.STR_CompletedDate != DateTime.MinValue && str.STR_CompletedDate != DateTime.MaxValue)
                    {
                        if (!countStrsCompleted.ContainsKey(county)) countStrsCompleted[county] = 0;
                        countStrsCompleted[county]++;
                    }
                    else if (str.STR_ActiveDate != DateTime.MinValue && str.STR_ActiveDate != DateTime.MaxValue)
                    {
                        if (!countStrsActive.ContainsKey(county)) countStrsActive[county] = 0;
                        countStrsActive[county]++;
                    }
                }
            }

            // create report
            HSSFSheet s = (HSSFSheet)workbook.CreateSheet("STR Progress Tracker");
            // df turns the "0.0" format string into a format index. Styles given that format
            // display miles with one decimal.
            HSSFDataFormat df = (HSSFDataFormat)workbook.CreateDataFormat();

            // set fonts
            HSSFFont bold = (HSSFFont)workbook.CreateFont();
            bold.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;

            HSSFFont normal = (HSSFFont)workbook.CreateFont();
            normal.FontName = "Times New Roman";

            HSSFFont boldTimes = (HSSFFont)workbook.CreateFont();
            boldTimes.FontName = "Times New Roman";
            boldTimes.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;

            // set palette
            HSSFPalette customPalette = workbook.GetCustomPalette();
            // The custom palette belongs to the workbook, so redefining these indices changes
            // those colors for every sheet in the workbook that uses them.
            customPalette.SetColorAtIndex(HSSFColor.SeaGreen.Index, (byte)(0xC2), (byte)(0xD6), (byte)(0x9A));
            customPalette.SetColorAtIndex(HSSFColor.Lavender.Index, (byte)(0xCC), (byte)(0xC0), (byte)(0xDA));
            customPalette.SetColorAtIndex(HSSFColor.Grey25Percent.Index, (byte)(0xFD), (byte)(0xE9), (byte)(0xD9));
            customPalette.SetColorAtIndex(HSSFColor.Grey40Percent.Index, (byte)(0xFA), (byte)(0xC0), (byte)(0x90));
            customPalette.SetColorAtIndex(HSSFColor.Grey50Percent.Index, (byte)(0xF7), (byte)(0x96), (byte)(0x46));
            customPalette.SetColorAtIndex(HSSFColor.DarkYellow.Index, (byte)(0xFF), (byte)(0xFF), (byte)(0x00));
            customPalette.SetColorAtIndex(HSSFColor.LightYellow.Index, (byte)(0xFF), (byte)(0xFF), (byte)(0x66));
            customPalette.SetColorAtIndex(HSSFColor.LightBlue.Index, (byte)(0x8D), (byte)(0xB4), (byte)(0xE3));

            // set styles
            HSSFCellStyle cellStyleLeft = CreateCellStyle(workbook, false, true, boldTimes, -1, true);

            HSSFCellStyle cellStyleTitle = CreateCellStyle(workbook, true, true, bold, -1, true);
            HSSFCellStyle cellStyleHeader = CreateCellStyle(workbook, true, true, null, -1, true);
            HSSFCellStyle cellStyleHeaderGreen = CreateCellStyle(workbook, true, true, null, HSSFColor.SeaGreen.Index, true);

            HSSFCellStyle cellStyleHeaderLavendar = CreateCellStyle(workbook, true, true, bold, -1, true);
            HSSFCellStyle cellStyleHeaderLavendarGreen = CreateCellStyle(workbook, true, true, bold, HSSFColor.SeaGreen.Index, true);

            HSSFCellStyle cellStyleRightGreenTimesA = CreateCellStyle(workbook, true, true, normal, -1, true);
            cellStyleRightGreenTimesA.DataFormat = df.GetFormat("0.0");
            HSSFCellStyle cellStyleRightGreenTimesC = CreateCellStyle(workbook, true, true, normal, -1, true);
            HSSFCellStyle cellStyleRightLavendarGreenC = CreateCellStyle(workbook, true, true, boldTimes, HSSFColor.SeaGreen.Index, true);
            cellStyleRightLavendarGreenC.DataFormat = df.GetFormat("0.0");
            HSSFCellStyle cellStyleRightLavendarGreenA = CreateCellStyle(workbook, true, true, boldTimes, HSSFColor.SeaGreen.Index, true);

            HSSFCellStyle cellStyleTotalTimesPaleOrange = CreateCellStyle(workbook, false, true, boldTimes, HSSFColor.Grey25Percent.Index, true);
            HSSFCellStyle cellStyleTotalTimesOrange = CreateCellStyle(workbook, false, true, boldTimes, HSSFColor.Grey40Percent.Index, true);
            HSSFCellStyle cellStyleTotalTimesOrange2 = CreateCellStyle(workbook, false, true, boldTimes, HSSFColor.Grey50Percent.Index, true);
            HSSFCellStyle cellStyleTotalTimesOrangeC = CreateCellStyle(workbook, true, true, boldTimes, HSSFColor.Grey25Percent.Index, true);
            HSSFCellStyle cellStyleTotalTimesOrangeC2 = CreateCellStyle(workbook, true, true, boldTimes, HSSFColor.Grey40Percent.Index, true);
            HSSFCellStyle cellStyleTotalTimesOrangeC3 = CreateCellStyle(workbook, true, true, boldTimes, HSSFColor.Grey50Percent.Index, true);
            HSSFCellStyle cellStyleTotalTimesPaleOrangeA = CreateCellStyle(workbook, true, true, normal, HSSFColor.Grey25Percent.Index, true);
            cellStyleTotalTimesPaleOrangeA.DataFormat = df.GetFormat("0.0");
            HSSFCellStyle cellStyleTotalTimesPaleOrangeC = CreateCellStyle(workbook, true, true, normal, HSSFColor.Grey25Percent.Index, true);
            HSSFCellStyle cellStyleTotalTimesOrangeA = CreateCellStyle(workbook, true, true, normal, HSSFColor.Grey40Percent.Index, true);
            cellStyleTotalTimesOrangeA.DataFormat = df.GetFormat("0.0");
            HSSFCellStyle cellStyleTotalTimesOrangeC4 = CreateCellStyle(workbook, true, true, normal, HSSFColor.Grey40Percent.Index, true);
            HSSFCellStyle cellStyleTotalTimesOrangeA2 = CreateCellStyle(workbook, true, true, normal, HSSFColor.Grey50Percent.Index, true);
            cellStyleTotalTimesOrangeA2.DataFormat = df.GetFormat("0.0");
            HSSFCellStyle cellStyleTotalTimesOrangeC5 = CreateCellStyle(workbook, true, true, normal, HSSFColor.Grey50Percent.Index, true);

            HSSFCellStyle cellStyleHeaderDarkYellow = CreateCellStyle(workbook, true, true, null, HSSFColor.DarkYellow.Index, true);
            HSSFCellStyle cellStyleHeaderLightYellow = CreateCellStyle(workbook, true, true, null, HSSFColor.LightYellow.Index, true);
            HSSFCellStyle cellStyleHeaderLightBlue = CreateCellStyle(workbook, true, true, null, HSSFColor.LightBlue.Index, true);

            HSSFCellStyle cellStyleHeaderDarkYellowBold = CreateCellStyle(workbook, true, true, bold, HSSFColor.DarkYellow.Index, true);
            HSSFCellStyle cellStyleHeaderLightYellowBold = CreateCellStyle(workbook, true, true, bold, HSSFColor.LightYellow.Index, true);
            HSSFCellStyle cellStyleHeaderLightBlueBold = CreateCellStyle(workbook, true, true, bold, HSSFColor.LightBlue.Index, true);

            HSSFCellStyle cellStyleTotalDarkYellowA = CreateCellStyle(workbook, true, true, boldTimes, HSSFColor.DarkYellow.Index, true);
            cellStyleTotalDarkYellowA.DataFormat = df.GetFormat("0.0");
            HSSFCellStyle cellStyleTotalDarkYellowC = CreateCellStyle(workbook, true, true, boldTimes, HSSFColor.DarkYellow.Index, true);
            HSSFCellStyle cellStyleTotalLightYellowA = CreateCellStyle(workbook, true, true, boldTimes, HSSFColor.LightYellow.Index, true);
            cellStyleTotalLightYellowA.DataFormat = df.GetFormat("0.0");
            HSSFCellStyle cellStyleTotalLightYellowC = CreateCellStyle(workbook, true, true, boldTimes, HSSFColor.LightYellow.Index, true);
            HSSFCellStyle cellStyleTotalLightBlueA = CreateCellStyle(workbook, true, true, boldTimes, HSSFColor.LightBlue.Index, true);
            cellStyleTotalLightBlueA.DataFormat = df.GetFormat("0.0");

            // create rows
            int rowIndex = 0, colIndex;
            int cellIndex = 0;
            // Number of county rows written since the last subtotal. It sets how far up each
            // subtotal SUM reaches.
            int currentCountyGroupRowCount = 0;

            // Width is in 1/256 of a character, so 72 * 64 = 4608 gives column A a width of 18
            // characters.
            s.SetColumnWidth(0, 72 * 64); // width in 256ths of a character for type
            // Sets widths for the pairs (1,2), (3,4), (5,6) and (7,8), each a count column
            // followed by a miles column. 24 * 64 gives 6 characters and 36 * 64 gives 9; column 9
            // is 44 * 64, or 11 characters.
            for (colIndex = 1; colIndex < 9; colIndex += 2)
            {
                s.SetColumnWidth(colIndex, 24 * 64); // width in 256ths of a character for type
                s.SetColumnWidth(colIndex + 1, 36 * 64); // width in 256ths of a character for type
            }
            s.SetColumnWidth(9, 44 * 64); // width in 256ths of a character for type

            // title row
            HSSFRow titleRow = (HSSFRow)s.CreateRow(rowIndex);
            HSSFCell titleCell = (HSSFCell)titleRow.CreateCell(0);
            titleCell.SetCellValue("STAGE III ACTIVE SHORELINE RESPONSE - STR Progress Tracker");
            titleCell.CellStyle = cellStyleTitle;
            // fill in row with empty cells
            for (colIndex = 1; colIndex <= 9; colIndex++)
            {
                titleCell = (HSSFCell)titleRow.CreateCell(colIndex);
                titleCell.CellStyle = cellStyleTitle;
            }
            s.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(rowIndex, rowIndex, 0, 9));
            rowIndex++;

            // headers (counts/miles)
            HSSFRow r = (HSSFRow)s.CreateRow(rowIndex);
            r.HeightInPoints = 54; // new height in points

            HSSFCell cell1 = (HSSFCell)r.CreateCell(0);
            cell1.CellStyle = cellStyleHeaderLavendar;
            // Column A's header is merged over both header rows further down.
            cell1.SetCellValue(sector == "Houma" ? "PARISH" : "STATE\nCOUNTY");

            // colIndex < 7 gives the dark-yellow bold style to the Generated, Active and Completed
            // pairs, and the light-yellow style to the SIR pair (7,8). Each label cell is merged
            // with the cell to its right.
            for (colIndex = 1; colIndex < 9; colIndex += 2)
            {
                HSSFCell cell = (HSSFCell)r.CreateCell(colIndex);
                cell.CellStyle = colIndex < 7 ? cellStyleHeaderDarkYellowBold : cellStyleHeaderLightYellowBold;

                switch (colIndex)
                {
                    case 1: cell.SetCellValue("STR\nGenerated"); break;
                    case 3: cell.SetCellValue("STR\nActive"); break;
                    case 5: cell.SetCellValue("STR\nCompleted"); break;
                    case 7: cell.SetCellValue("SIR\nSubmitted"); break;
                }

                // fill in second cell
                cell = (HSSFCell)r.CreateCell(colIndex + 1);
                cell.CellStyle = colIndex < 7 ? cellStyleHeaderDarkYellowBold : cellStyleHeaderLightYellowBold;

                s.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(rowIndex, rowIndex, colIndex, colIndex + 1));
            }

            HSSFCell cell2 = (HSSFCell)r.CreateCell(9);
            cell2.CellStyle = cellStyleHeaderLightBlueBold;
            cell2.SetCellValue("STR\nShoreline\nCleared to\nM & M");

            rowIndex++;

            // headers ( # / miles)
            r = (HSSFRow)s.CreateRow(rowIndex);
            cell1 = (HSSFCell)r.CreateCell(0);
            cell1.CellStyle = cellStyleHeaderLavendar;
            // Merges column A across this row and the one above, so the county label spans both
            // header rows.
            s.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(rowIndex - 1, rowIndex, 0, 0));
            for (colIndex = 1; colIndex < 9; colIndex += 2)
            {
                cell2 = (HSSFCell)r.CreateCell(colIndex);
                cell2.CellStyle = colIndex < 7 ? cellStyleHeaderDarkYellow : cellStyleHeaderLightYellow;
                cell2.SetCellValue("#");

                cell2 = (HSSFCell)r.CreateCell(colIndex + 1);
                cell2.CellStyle = colIndex < 7 ? cellStyleHeaderDarkYellow : cellStyleHeaderLightYellow;
                // colIndex < 5 puts "(Miles)" under Generated and Active and "Miles" under
                // Completed and SIR.
                cell2.SetCellValue(colIndex < 5 ? "(Miles)" : "Miles");
            }
            cell2 = (HSSFCell)r.CreateCell(9);
            cell2.CellStyle = cellStyleHeaderLightBlue;
            cell2.SetCellValue("Miles");
            rowIndex++;

            // add data rows and keep track of rows added for each state
            List<int> regionalCountyWithTotalsRowIndexes = new List<int>();
            string lastStateName = "";
            int totalStatesProcessed = 0;

            // start with default style
            HSSFCellStyle currentCellStyleLeft = cellStyleLeft;
            HSSFCellStyle currentCellStyleTotalLabels = cellStyleTitle;

            HSSFCellStyle currentCellStyleTotalMiles = cellStyleRightGreenTimesA;
            HSSFCellStyle currentCellStyleTotalCounts = cellStyleRightGreenTimesC;

            // Counties of one state must be adjacent in sortedCounties. A state code that
            // reappears after another state starts a second group with its own subtotal row.
            foreach (string county in this.sortedCounties)
            {
                // (first, we need to add a total row if this is a new state)
                if (lastStateName != county.Substring(0, 2))
                {
                    // On the first county lastStateName is still "", so no subtotal is written.
                    // Later, the previous state's subtotal is written before the first county of
                    // the new state.
                    if (lastStateName != "")
                    {
                        // (add a total row before the new state is processed)
                        r = (HSSFRow)s.CreateRow(rowIndex);

                        cell1 = (HSSFCell)r.CreateCell(0);
                        cell1.SetCellValue(lastStateName + " Totals");
                        cell1.CellStyle = currentCellStyleTotalLabels;

                        for (colIndex = 1; colIndex <= 9; colIndex++)
                        {
                            // set the total label cell
                            String regionColumnId = Char.ConvertFromUtf32(Char.ConvertToUtf32("A", 0) + colIndex);
                            // rowIndex is the 0-based index of the subtotal row, which is also the
                            // 1-based number of the last county row above it. For county rows at
                            // 0-based 3..5, with rowIndex 6 and count 3, this gives sum(B4:B6).
                            String sumFunction = String.Format("sum({0}{1}:{2}{3})", regionColumnId, rowIndex + 1 - currentCountyGroupRowCount, regionColumnId, rowIndex);

                            cell2 = (HSSFCell)r.CreateCell(colIndex);
                            cell2.SetCellFormula(sumFunction);
                            // Odd columns 1, 3, 5 and 7 hold counts; columns 2, 4, 6, 8 and 9 hold
                            // miles and use the one-decimal style.
                            cell2.CellStyle = (colIndex == 1 || colIndex == 3 || colIndex == 5 || colIndex == 7) ? currentCellStyleTotalCounts : currentCellStyleTotalMiles;
                        }

                        rowIndex++;
                    }

                    totalStatesProcessed++;
                    currentCountyGroupRowCount = 0;
                    lastStateName = county.Substring(0, 2);

                    // and set styles for the totals
                    if (this.sortedStates.Count > 1) // if we only have one state, we don't need different styles
                    {
                        switch (lastStateName)
                        {
                            case "MS":
                                currentCellStyleLeft = cellStyleTotalTimesPaleOrange;
                                currentCellStyleTotalLabels = cellStyleTotalTimesOrangeC;
                                currentCellStyleTotalMiles = cellStyleTotalTimesPaleOrangeA;
                                currentCellStyleTotalCounts = cellStyleTotalTimesPaleOrangeC;
                                break;
                            case "AL":
                                currentCellStyleLeft = cellStyleTotalTimesOrange;
                                currentCellStyleTotalLabels = cellStyleTotalTimesOrangeC2;
                                currentCellStyleTotalMiles = cellStyleTotalTimesOrangeA;
                                currentCellStyleTotalCounts = cellStyleTotalTimesOrangeC4;
                                break;
                            case "FL":
                                currentCellStyleLeft = cellStyleTotalTimesOrange2;
                                currentCellStyleTotalLabels = cellStyleTotalTimesOrangeC3;
                                currentCellStyleTotalMiles = cellStyleTotalTimesOrangeA2;
                                currentCellStyleTotalCounts = cellStyleTotalTimesOrangeC5;
                                break;
                        }
                    }
                }

                // add a row for the county
                r = (HSSFRow)s.CreateRow(rowIndex);

                // The index is recorded before rowIndex advances, so it is this county row's
                // 0-based index.
                regionalCountyWithTotalsRowIndexes.Add(rowIndex);
                currentCountyGroupRowCount++;

                cellIndex = 0;

                cell1 = (HSSFCell)r.CreateCell(cellIndex++);
                // At this point lastStateName already equals the current county's state code.
                cell1.SetCellValue(GetHumanNameOfCounty(county) + " - " + lastStateName);
                cell1.CellStyle = currentCellStyleLeft;

                cell1 = (HSSFCell)r.CreateCell(cellIndex++);
                int cellValue;
                // Zero counts are left blank, though the cell still gets its style. SUM formulas
                // treat blank cells as 0.
                cellValue = (countStrsGenerated.ContainsKey(county) ? countStrsGenerated[county] : 0);
                string cellValueString = cellValue.ToString();
                if (cellValueString != "0")
                {
                    cell1.SetCellValue(cellValue);
                }
                cell1.CellStyle = cellStyleRightGreenTimesC;

                cell1 = (HSSFCell)r.CreateCell(cellIndex++);
                double cellValueD;
                cellValueD = milesStrsGenerated.ContainsKey(county) ? milesStrsGenerated[county] : 0;
                // Miles are compared after one-decimal formatting, so any value that rounds to
                // "0.0", such as 0.04, is also left blank.
                cellValueString = cellValueD.ToString("0.0");
                if (cellValueString != "0.0")
                {
                    cell1.SetCellValue(cellValueD);
                }
                cell1.CellStyle = cellStyleRightGreenTimesA;

                cell1 = (HSSFCell)r.CreateCell(cellIndex++);
                cellValue = (countStrsActive.ContainsKey(county) ? countStrsActive[county] : 0);
                cellValueString = cellValue.ToString();
                if (cellValueString != "0")
                {
                    cell1.SetCellValue(cellValue);
                }
                cell1.CellStyle = cellStyleRightGreenTimesC;

                cell1 = (HSSFCell)r.CreateCell(cellIndex++);
                cellValueD = milesStrsActive.ContainsKey(county) ? milesStrsActive[county] : 0;
                cellValueString = cellValueD.ToString("0.0");
                if (cellValueString != "0.0")
                {
                    cell1.SetCellValue(cellValueD);
                }
                cell1.CellStyle = cellStyleRightGreenTimesA;

                cell1 = (HSSFCell)r.CreateCell(cellIndex++);
                cellValue = (countStrsCompleted.ContainsKey(county) ? countStrsCompleted[county] : 0);
                cellValueString = cellValue.ToString();
                if (cellValueString != "0")
                {
                    cell1.SetCellValue(cellValue);
                }
                cell1.CellStyle = cellStyleRightGreenTimesC;

                cell1 = (HSSFCell)r.CreateCell(cellIndex++);
                // The "STR Completed" Miles column shows pre-inspection miles, not miles of
                // completed STRs.
                cellValueD = milesSirsPreInspection.ContainsKey(county) ? milesSirsPreInspection[county] : 0;
                cellValueString = cellValueD.ToString("0.0");
                if (cellValueString != "0.0")
                {
                    cell1.SetCellValue(cellValueD);
                }
                cell1.CellStyle = cellStyleRightGreenTimesA;

                cell1 = (HSSFCell)r.CreateCell(cellIndex++);
                // The SIR Submitted "#" column shows the count of STRs whose segments are all
                // cleared.
                cellValue = (countStrsCleared.ContainsKey(county) ? countStrsCleared[county] : 0);
                cellValueString = cellValue.ToString();
                if (cellValueString != "0")
                {
                    cell1.SetCellValue(cellValue);
                }
                cell1.CellStyle = cellStyleRightGreenTimesC;

                cell1 = (HSSFCell)r.CreateCell(cellIndex++);
                // The SIR Submitted Miles column shows NOO/NFT miles.
                cellValueD = milesSirsNoos.ContainsKey(county) ? milesSirsNoos[county] : 0;
                cellValueString = cellValueD.ToString("0.0");
                if (cellValueString != "0.0")
                {
                    cell1.SetCellValue(cellValueD);
                }
                cell1.CellStyle = cellStyleRightGreenTimesA;

                cell1 = (HSSFCell)r.CreateCell(cellIndex++);
                // Column 9 holds monitor/maintenance miles under the "Cleared to M & M" header.
                cellValueD = milesClearedToMM.ContainsKey(county) ? milesClearedToMM[county] : 0;
                cellValueString = cellValueD.ToString("0.0");
                if (cellValueString != "0.0")
                {
                    cell1.SetCellValue(cellValueD);
                }
                cell1.CellStyle = cellStyleRightGreenTimesA;

                // After each county row cellIndex equals 10, which bounds the grand-total loop
                // below.
                rowIndex++;
            }

            // add a total row for the last state
            if (totalStatesProcessed > 1)
            {
                r = (HSSFRow)s.CreateRow(rowIndex);

                cell1 = (HSSFCell)r.CreateCell(0);
                cell1.SetCellValue(lastStateName + " Totals");
                cell1.CellStyle = currentCellStyleTotalLabels;

                for (colIndex = 1; colIndex <= 9; colIndex++)
                {
                    String regionColumnId = Char.ConvertFromUtf32(Char.ConvertToUtf32("A", 0) + colIndex);
                    String sumFunction = String.Format("sum({0}{1}:{2}{3})", regionColumnId, rowIndex + 1 - currentCountyGroupRowCount, regionColumnId, rowIndex);

                    cell2 = (HSSFCell)r.CreateCell(colIndex);
                    cell2.SetCellFormula(sumFunction);
                    cell2.CellStyle = (colIndex == 1 || colIndex == 3 || colIndex == 5 || colIndex == 7) ? currentCellStyleTotalCounts : currentCellStyleTotalMiles;
                }

                rowIndex++;
            }

            // add a total row summing the county rows
            r = (HSSFRow)s.CreateRow(rowIndex);

            cell1 = (HSSFCell)r.CreateCell(0);
            cell1.SetCellValue("Totals");
            cell1.CellStyle = cellStyleHeaderLavendar;

            // With no county rows, the Totals row holds only its label.
            if (regionalCountyWithTotalsRowIndexes.Count > 0)
            {
                // the rest of these columns sum the county rows
                for (colIndex = 1; colIndex < cellIndex; colIndex++)
                {
                    String regionColumnId = Char.ConvertFromUtf32(Char.ConvertToUtf32("A", 0) + colIndex);
                    String sumFormulaString = "";

                    foreach (int regionalCountyWithTotalsRowIndex in regionalCountyWithTotalsRowIndexes)
                    {
                        // List positions 30, 60 and so on open a new inner sum group. For example,
                        // 65 counties give sum(sum(30 refs),sum(30 refs),sum(5 refs)). IndexOf
                        // finds the right position because row indexes in the list are unique and
                        // increasing.
                        if (sumFormulaString != "") sumFormulaString += regionalCountyWithTotalsRowIndexes.IndexOf(regionalCountyWithTotalsRowIndex) % 30 == 0 ? "),sum(" : ","; // an .xls function takes at most 30 arguments
                        // Adds one to turn the 0-based row index into the 1-based row number used
                        // in the formula.
                        sumFormulaString = sumFormulaString + regionColumnId + (regionalCountyWithTotalsRowIndex + 1);
                    }

                    String sumFunction = String.Format("sum(sum({0}))", sumFormulaString);

                    cell2 = (HSSFCell)r.CreateCell(colIndex);
                    cell2.SetCellFormula(sumFunction);

                    // Colors match the header groups: dark yellow for Generated, Active and
                    // Completed, light yellow for SIR, and light blue for M & M. Count columns
                    // have no decimal format, and miles columns show one decimal.
                    if (colIndex == 1 || colIndex == 3 || colIndex == 5)
                    {
                        cell2.CellStyle = cellStyleTotalDarkYellowC;
                    }
                    if (colIndex == 2 || colIndex == 4 || colIndex == 6)
                    {
                        cell2.CellStyle = cellStyleTotalDarkYellowA;
                    }
                    if (colIndex == 7)
                    {
                        cell2.CellStyle = cellStyleTotalLightYellowC;
                    }
                    if (colIndex == 8)
                    {
                        cell2.CellStyle = cellStyleTotalLightYellowA;
                    }
                    if (colIndex == 9)
                    {
                        cell2.CellStyle = cellStyleTotalLightBlueA;
                    }
                }
            }
        }
    }
}
