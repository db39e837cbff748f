/*
 * Builds the "NFT Progress Tracker" worksheet, which totals oiled shoreline miles per
 * four-character county key and lays them out as one row per county under a title and two header
 * rows. A first pass over segments looks at each segment's latest survey and current status. It
 * puts the segment's oiling length into NFT, cleared and NOO buckets. A second pass over STRs
 * totals oiling on STR-linked segments and the monitor-and-maintenance share of it. Both passes
 * read lookups and snapping report data held on the partial class, and both add messages to its
 * shared warnings dictionary. The sheet writes the stored totals as plain values, while derived
 * columns, per-prefix subtotals and overall totals are Excel formulas that the spreadsheet
 * recalculates.
 */
using System;
using System.Collections.Generic;
using SocialExplorer.IO.FastDBF;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.POIFS.FileSystem;
using NPOI;
using NPOI.SS.UserModel;
using NPOI.HPSF;

namespace Report
{
    public partial class ReportManager
    {
        /// <summary>
        /// Appends the sheet to the given workbook; sector only changes the first-column header
        /// label. It reads segments, strs, strSegments, segmentStatuses, the lookup dictionaries,
        /// both snapping data sets, sortedCounties and sortedStates, so those must be filled before
        /// this runs.
        /// </summary>
        private void AddDashboardNFTProgressTrackerSheet(HSSFWorkbook workbook, string sector)
        {
            // Trench-only lengths are added on top of snapped oiling. The per-segment map is used
            // in the STR pass and the per-county map in column B.
            Dictionary<string, double> trenchOnlyOilingLengthsBySegment = GetTrenchOnlyOilingLengthsBySegment();
            Dictionary<string, double> trenchOnlyOilingLengthsByCounty = GetTrenchOnlyOilingLengthsByCounty();
            // These four dictionaries are filled only in the segment pass and keyed by the first
            // four characters of the op-div-and-segment name. A county missing from one of them
            // shows as a blank cell in the matching column.
            Dictionary<string, double> nftLengthsByCounty = new Dictionary<string, double>();
            Dictionary<string, double> nftRemediatedLengthsByCounty = new Dictionary<string, double>();
            Dictionary<string, double> nftNotRemediatedLengthsByCounty = new Dictionary<string, double>();
            Dictionary<string, double> notRemediatedLengthsByCounty = new Dictionary<string, double>();

            foreach (Segment segment in segments.Values)
            {
                string opDivAndSegName = GetOpDivAndSegNameFromSegment(segment);
                Survey mostRecentSurvey = GetMostRecentSurveyForSegment(segment, DateTime.MinValue, DateTime.MaxValue, -1, false);
                if (mostRecentSurvey == null)
                    continue;

                // Starts from that survey's treatment abbreviation, and stays empty when the
                // treatment ID has no entry in sirLookups.
                string SIRAbbrev = "";
                if (sirLookups.ContainsKey(mostRecentSurvey.Segment_Treatment_ID))
                    SIRAbbrev = sirLookups[mostRecentSurvey.Segment_Treatment_ID].Value;
                if (segmentStatuses.ContainsKey(segment.Segment_ID))
                {
                    // The last entry in the segment's status list is taken as its current status.
                    SegmentStatus currentStatus = segmentStatuses[segment.Segment_ID][segmentStatuses[segment.Segment_ID].Count - 1];
                    // The status replaces the survey abbreviation only when it has a real date
                    // (not DateTime.MaxValue) on or after the survey's start day. Because the
                    // survey time is cut to its date, a status dated the 10th wins over a survey
                    // started at 14:00 on the 10th.
                    if (currentStatus.StatusDate != DateTime.MaxValue
                        && currentStatus.StatusDate >= mostRecentSurvey.Survey_start_Date_Time.Date)
                        SIRAbbrev = segmentStatusLookups[currentStatus.SegmentStatus_ID].SegmentStatus_Abbrev;
                }

                // Substring(0, 4) throws if the name has fewer than four characters; the first two
                // of these four are later read as the state or op prefix.
                string county = opDivAndSegName.Substring(0, 4);

                double lengthsBasedOnMostRecentOiling = 0.0;
                // Data set A's most-recent-oiling length for this segment, converted to miles; it
                // stays 0 when A has no entry for the name.
                if (snappingReportDataA.SegmentOilingLengthsUsingMostRecentOiling.ContainsKey(GetOpDivAndSegNameFromSegment(segment)))
                    lengthsBasedOnMostRecentOiling = snappingReportDataA.SegmentOilingLengthsUsingMostRecentOiling[GetOpDivAndSegNameFromSegment(segment)]
                        * MetersToMiles;
                double lengthsBasedOnMostRecentOilingNotRemediated = 0.0;
                // Derived as D's most-recent length in miles minus A's; e.g. D at 2.0 miles and A
                // at 0.5 gives 1.5. When D has no entry the value stays 0, even if A had a length.
                if (snappingReportDataD.SegmentOilingLengthsUsingMostRecentOiling.ContainsKey(GetOpDivAndSegNameFromSegment(segment)))
                    lengthsBasedOnMostRecentOilingNotRemediated =
                        snappingReportDataD.SegmentOilingLengthsUsingMostRecentOiling[GetOpDivAndSegNameFromSegment(segment)]
                            * MetersToMiles
                        - lengthsBasedOnMostRecentOiling;

                // All three tests are case-insensitive substring matches, so any abbreviation
                // containing "nft" in any case qualifies. Cleared needs both "monitor" and
                // "maintenance" to appear.
                bool isNFT =
                    SIRAbbrev.ToLower().Contains("nft");
                bool isCleared =
                    SIRAbbrev.ToLower().Contains("monitor") && SIRAbbrev.ToLower().Contains("maintenance");
                bool isNOO =
                    SIRAbbrev.ToLower().Contains("noo");
                
                if (isNFT || isCleared || isNOO)
                {
                    // A missing key is seeded with zero before the add, so the += never hits
                    // KeyNotFoundException; the same pattern repeats for every dictionary below.
                    if (!nftLengthsByCounty.ContainsKey(county))
                        nftLengthsByCounty[county] = 0;
                    nftLengthsByCounty[county] += lengthsBasedOnMostRecentOiling;

                    if (!nftNotRemediatedLengthsByCounty.ContainsKey(county))
                        nftNotRemediatedLengthsByCounty[county] = 0;
                    nftNotRemediatedLengthsByCounty[county] += lengthsBasedOnMostRecentOilingNotRemediated;
                }
                // Cleared segments also feed column G with A-based miles and column J with the
                // D-minus-A remainder.
                if (isCleared)
                {
                    if (!nftRemediatedLengthsByCounty.ContainsKey(county))
                        nftRemediatedLengthsByCounty[county] = 0;
                    nftRemediatedLengthsByCounty[county] += lengthsBasedOnMostRecentOiling;

                    if (!notRemediatedLengthsByCounty.ContainsKey(county))
                        notRemediatedLengthsByCounty[county] = 0;
                    notRemediatedLengthsByCounty[county] += lengthsBasedOnMostRecentOilingNotRemediated;
                }
            } // end foreach segment

            // Filled in the STR pass and keyed by the four-character prefix of each linked
            // segment's op-div. The first feeds column C and the second the constant term of
            // column L.
            Dictionary<string, double> countyToOiledShorelineWithSTR_MileCount = new Dictionary<string, double>();
            Dictionary<string, double> countyToMonitorMaintenance_MileCount = new Dictionary<string, double>();

            foreach (STR str in strs.Values)
            {
                // STRs with a real deletion date are skipped; both DateTime.MinValue and
                // DateTime.MaxValue count as not deleted.
                if (str.STR_DeletedDate != DateTime.MinValue && str.STR_DeletedDate != DateTime.MaxValue)
                    continue;
                if (!strSegments.ContainsKey(str.STR_ID)) {
                    // The warnings dictionary serves as a set: the message is the key and the
                    // value is always null, so repeated identical problems collapse into one
                    // entry.
                    warnings["WARNING: there is a STR with id " + str.STR_ID + ", but there are no segmentSTR records for that STR"] = null;
                    continue;
                }

                // opCountyAndDiv holds the previous linked segment's prefix. It starts empty, so
                // the first segment can never set crossedBoundaries.
                string opCountyAndDiv = "";
                bool crossedBoundaries = false;
                foreach (SegmentSTR segmentSTR in strSegments[str.STR_ID])
                {
                    // A link to an unknown segment is reported and skipped without touching
                    // opCountyAndDiv, so the next segment is compared with the last valid one.
                    if (!segments.ContainsKey(segmentSTR.Segment_ID)) {
                        warnings["WARNING: the STR with id " + str.STR_ID + " contains a link to segment id + " + segmentSTR.Segment_ID + ", but there is no such segment"] = null;
                        continue;
                    }

                    Segment segment = segments[segmentSTR.Segment_ID];
                    string newOpCountyAndDiv = GetOpDivFromSegment(segment).Substring(0, 4);
                    if (opCountyAndDiv != "" && newOpCountyAndDiv != opCountyAndDiv)
                        crossedBoundaries = true;
                    opCountyAndDiv = newOpCountyAndDiv;

                    // Unlike the segment pass, this takes data set A's maximum-oiling length for
                    // the segment. It is converted to miles first, and the trench-only miles are
                    // added after the conversion.
                    double strOilingLength = 0;
                    string segmentName = GetOpDivAndSegNameFromSegment(segment);
                    if (snappingReportDataA.SegmentOilingLengthsUsingMaxOiling.ContainsKey(segmentName))
                        strOilingLength = snappingReportDataA.SegmentOilingLengthsUsingMaxOiling[segmentName];
                    strOilingLength *= MetersToMiles;
                    if (trenchOnlyOilingLengthsBySegment.ContainsKey(segmentName))
                        strOilingLength += trenchOnlyOilingLengthsBySegment[segmentName];

                    // Same abbreviation rule as the segment pass, except that a segment with no
                    // survey is still counted here.
                    string SIRAbbrev = "";
                    Survey mostRecentSurvey = GetMostRecentSurveyForSegment(segment, DateTime.MinValue, DateTime.MaxValue, -1, false);
                    if (mostRecentSurvey != null)
                    {
                        if (sirLookups.ContainsKey(mostRecentSurvey.Segment_Treatment_ID))
                            SIRAbbrev = sirLookups[mostRecentSurvey.Segment_Treatment_ID].Value;
                    }
                    if (segmentStatuses.ContainsKey(segment.Segment_ID))
                    {
                        SegmentStatus currentStatus = segmentStatuses[segment.Segment_ID][segmentStatuses[segment.Segment_ID].Count - 1];
                        // Because && binds tighter than ||, a missing survey alone lets the status
                        // decide; otherwise the status needs a real date on or after the survey
                        // day.
                        if (mostRecentSurvey == null || currentStatus.StatusDate != DateTime.MaxValue
                            && currentStatus.StatusDate >= mostRecentSurvey.Survey_start_Date_Time.Date)
                            SIRAbbrev = segmentStatusLookups[currentStatus.SegmentStatus_ID].SegmentStatus_Abbrev;
                    }

                    // Each linked segment's miles go to that segment's own county, so an STR
                    // spanning counties still has its miles split among them.
                    if (!countyToOiledShorelineWithSTR_MileCount.ContainsKey(newOpCountyAndDiv))
                        countyToOiledShorelineWithSTR_MileCount[newOpCountyAndDiv] = 0;
                    countyToOiledShorelineWithSTR_MileCount[newOpCountyAndDiv] += strOilingLength;
                    // Only the monitor-and-maintenance share is kept apart; it becomes the literal
                    // first term of each county's column L formula.
                    if (SIRAbbrev.ToLower().Contains("monitor") && SIRAbbrev.ToLower().Contains("maintenance"))
                    {
                        if (!countyToMonitorMaintenance_MileCount.ContainsKey(newOpCountyAndDiv))
                            countyToMonitorMaintenance_MileCount[newOpCountyAndDiv] = 0;
                        countyToMonitorMaintenance_MileCount[newOpCountyAndDiv] += strOilingLength;
                    }
                } // end foreach segmentSTR

                if (crossedBoundaries)
                    warnings["WARNING: the STR with id " + str.STR_ID + " contains segment from more than one county; ignoring the STR for STR Progress Tracker # columns"] = null;
            } // end foreach STR

            // Sheet names must be unique within a workbook, so calling this twice on the same
            // workbook fails at CreateSheet.
            HSSFSheet sheet = (HSSFSheet)workbook.CreateSheet("NFT Progress Tracker");
            // One data format object serves every "0.0" style; GetFormat returns the index for
            // that format string, adding it to the workbook if needed.
            HSSFDataFormat format = (HSSFDataFormat)workbook.CreateDataFormat();

            HSSFFont boldFont = (HSSFFont)workbook.CreateFont();
            boldFont.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;
            // Times New Roman is set only on regularFont and boldRegularFont; boldFont keeps the
            // workbook's default face.
            HSSFFont regularFont = (HSSFFont)workbook.CreateFont();
            regularFont.FontName = "Times New Roman";
            HSSFFont boldRegularFont = (HSSFFont)workbook.CreateFont();
            boldRegularFont.FontName = "Times New Roman";
            boldRegularFont.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;

            
            // The custom palette belongs to the whole workbook. Overwriting these built-in indexes
            // changes the RGB shown for them on every sheet of the workbook, while the index names
            // stay the same.
            HSSFPalette palette = workbook.GetCustomPalette();
            palette.SetColorAtIndex(HSSFColor.SeaGreen.Index, (byte)(0xc2), (byte)(0xd6), (byte)(0x9a));
            palette.SetColorAtIndex(HSSFColor.LightGreen.Index, (byte)(0xd7), (byte)(0xe4), (byte)(0xbc));
            palette.SetColorAtIndex(HSSFColor.Lavender.Index, (byte)(0xcc), (byte)(0xc0), (byte)(0xda));

            palette.SetColorAtIndex(HSSFColor.Grey25Percent.Index, (byte)(0xfd), (byte)(0xe9), (byte)(0xd9));
            palette.SetColorAtIndex(HSSFColor.Grey40Percent.Index, (byte)(0xfa), (byte)(0xc0), (byte)(0x90));
            palette.SetColorAtIndex(HSSFColor.Grey50Percent.Index, (byte)(0xf7), (byte)(0x96), (byte)(0x46));
            
            palette.SetColorAtIndex(HSSFColor.DarkYellow.Index, (byte)(0xff), (byte)(0xff), (byte)(0x00));
            palette.SetColorAtIndex(HSSFColor.LightYellow.Index, (byte)(0xff), (byte)(0xff), (byte)(0x66));
            palette.SetColorAtIndex(HSSFColor.LightBlue.Index, (byte)(0x8d), (byte)(0xb4), (byte)(0xe3));

            // Each CreateCellStyle call adds a new style to the workbook. Only the styles that are
            // given the "0.0" DataFormat show one decimal; the others keep the default number
            // format.
            HSSFCellStyle styleDataDefault = CreateCellStyle(workbook, false, true, boldRegularFont, -1, true);
            HSSFCellStyle titleStyle = CreateCellStyle(workbook, true, true, boldFont, -1, true);

            HSSFCellStyle styleHeaderFirstCol = CreateCellStyle(workbook, true, true, null, -1, true);
            HSSFCellStyle styleHeaderFirstColSeaGreen = CreateCellStyle(workbook, true, true, null, HSSFColor.SeaGreen.Index, true);
            HSSFCellStyle styleHeaderFirstColLightGreen = CreateCellStyle(workbook, true, true, null, HSSFColor.LightGreen.Index, true);
            HSSFCellStyle styleHeaderFirstColTotal = CreateCellStyle(workbook, true, true, boldFont, -1, true);
            HSSFCellStyle styleHeaderFirstColTotalSeaGreen = CreateCellStyle(workbook, true, true, boldFont, HSSFColor.SeaGreen.Index, true);
            HSSFCellStyle styleHeaderFirstColTotalLightGreen = CreateCellStyle(workbook, true, true, boldFont, HSSFColor.LightGreen.Index, true);

            HSSFCellStyle styleHeaderNonEmptyCol = CreateCellStyle(workbook, true, true, regularFont, -1, true);
            styleHeaderNonEmptyCol.DataFormat = format.GetFormat("0.0");
            HSSFCellStyle styleHeaderEmptyCol = CreateCellStyle(workbook, true, true, regularFont, -1, true);

            HSSFCellStyle styleHeaderNonEmptyColSeaGreen = CreateCellStyle(workbook, true, true, boldRegularFont, HSSFColor.SeaGreen.Index, true);
            styleHeaderNonEmptyColSeaGreen.DataFormat = format.GetFormat("0.0");
            HSSFCellStyle styleHeaderNonEmptyColLightGreen = CreateCellStyle(workbook, true, true, boldRegularFont, HSSFColor.LightGreen.Index, true);
            styleHeaderNonEmptyColLightGreen.DataFormat = format.GetFormat("0.0");

            HSSFCellStyle styleHeaderNonEmptyColSeaGreenLightGreen = CreateCellStyle(workbook, true, true, boldRegularFont, HSSFColor.SeaGreen.Index, true);
            HSSFCellStyle styleHeaderNonEmptyColLightGreenLightGreen = CreateCellStyle(workbook, true, true, boldRegularFont, HSSFColor.LightGreen.Index, true);


            // The three grey-index groups are chosen per state prefix by the switch further down,
            // and only when more than one state is present.
            HSSFCellStyle styleDataFirstCol = CreateCellStyle(workbook, false, true, boldRegularFont, HSSFColor.Grey25Percent.Index, true);
            HSSFCellStyle styleDataFirstCol2 = CreateCellStyle(workbook, false, true, boldRegularFont, HSSFColor.Grey40Percent.Index, true);
            HSSFCellStyle styleDataFirstCol3 = CreateCellStyle(workbook, false, true, boldRegularFont, HSSFColor.Grey50Percent.Index, true);
            HSSFCellStyle styleDataFirstColBold = CreateCellStyle(workbook, true, true, boldRegularFont, HSSFColor.Grey25Percent.Index, true);
            HSSFCellStyle styleDataFirstColBold2 = CreateCellStyle(workbook, true, true, boldRegularFont, HSSFColor.Grey40Percent.Index, true);
            HSSFCellStyle styleDataFirstColBold3 = CreateCellStyle(workbook, true, true, boldRegularFont, HSSFColor.Grey50Percent.Index, true);

            HSSFCellStyle styleDataNonEmptyCol = CreateCellStyle(workbook, true, true, regularFont, HSSFColor.Grey25Percent.Index, true);
            styleDataNonEmptyCol.DataFormat = format.GetFormat("0.0");
            HSSFCellStyle styleDataNonEmptyCol2 = CreateCellStyle(workbook, true, true, regularFont, HSSFColor.Grey25Percent.Index, true);
            HSSFCellStyle styleDataNonEmptyCol2b = CreateCellStyle(workbook, true, true, regularFont, HSSFColor.Grey40Percent.Index, true);
            styleDataNonEmptyCol2b.DataFormat = format.GetFormat("0.0");
            HSSFCellStyle styleDataNonEmptyCol2c = CreateCellStyle(workbook, true, true, regularFont, HSSFColor.Grey40Percent.Index, true);
            HSSFCellStyle styleDataNonEmptyCol3 = CreateCellStyle(workbook, true, true, regularFont, HSSFColor.Grey50Percent.Index, true);
            styleDataNonEmptyCol3.DataFormat = format.GetFormat("0.0");
            HSSFCellStyle styleDataNonEmptyCol3b = CreateCellStyle(workbook, true, true, regularFont, HSSFColor.Grey50Percent.Index, true);
            HSSFCellStyle styleDataNonEmptyColYellow = CreateCellStyle(workbook, true, true, null, HSSFColor.DarkYellow.Index, true);
            HSSFCellStyle styleDataNonEmptyColYellow2 = CreateCellStyle(workbook, true, true, null, HSSFColor.LightYellow.Index, true);
            HSSFCellStyle styleDataNonEmptyColBlue = CreateCellStyle(workbook, true, true, null, HSSFColor.LightBlue.Index, true);
            HSSFCellStyle styleDataNonEmptyColYellowBold = CreateCellStyle(workbook, true, true, boldFont, HSSFColor.DarkYellow.Index, true);
            HSSFCellStyle styleDataNonEmptyColYellowBold2 = CreateCellStyle(workbook, true, true, boldFont, HSSFColor.LightYellow.Index, true);
            HSSFCellStyle styleDataNonEmptyColBlueBold = CreateCellStyle(workbook, true, true, boldFont, HSSFColor.LightBlue.Index, true);
            HSSFCellStyle styleDataNonEmptyColYellowDecimal = CreateCellStyle(workbook, true, true, boldRegularFont, HSSFColor.DarkYellow.Index, true);
            styleDataNonEmptyColYellowDecimal.DataFormat = format.GetFormat("0.0");
            HSSFCellStyle styleDataNonEmptyColYellow2Float = CreateCellStyle(workbook, true, true, boldRegularFont, HSSFColor.DarkYellow.Index, true);
            HSSFCellStyle styleDataNonEmptyColYellow2Decimal = CreateCellStyle(workbook, true, true, boldRegularFont, HSSFColor.LightYellow.Index, true);
            styleDataNonEmptyColYellow2Decimal.DataFormat = format.GetFormat("0.0");
            HSSFCellStyle styleDataNonEmptyColYellow2Float2 = CreateCellStyle(workbook, true, true, boldRegularFont, HSSFColor.LightYellow.Index, true);
            HSSFCellStyle styleDataNonEmptyColBlueDecimal = CreateCellStyle(workbook, true, true, boldRegularFont, HSSFColor.LightBlue.Index, true);
            styleDataNonEmptyColBlueDecimal.DataFormat = format.GetFormat("0.0");


            // rowIndex is always the 0-based index of the next row to create, and it is advanced
            // after each row is written.
            int rowIndex = 0;
            int cellIndex = 0;

            // Column width
            sheet.SetColumnWidth(0, 4608);
            // Widths are in 1/256 of a character. Columns E, H and K (indexes 4, 7 and 10) get one
            // character as spacers, the others 15, and column A gets 4608, which is 18 characters.
            for (int i = 1; i <= 11; i++)
                sheet.SetColumnWidth(i, (i == 4 || i == 7 || i == 10 ? 1 : 15) * 256);

            // Title
            HSSFRow row = (HSSFRow)sheet.CreateRow(rowIndex);
            HSSFCell cell = (HSSFCell)row.CreateCell(0);
            cell.SetCellValue("STAGE III ESTABLISH NO FURTHER TREATMENT - Progress Tracker");
            cell.CellStyle = titleStyle;
            // Cells B to J are created with the title style so the style covers the whole merged
            // title range A1:J1.
            for (int i = 1; i <= 9; i++)
            {
                cell = (HSSFCell)row.CreateCell(i);
                cell.CellStyle = titleStyle;
            }
            sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(rowIndex, rowIndex, 0, 9));
            rowIndex++;

            // Header 1
            row = (HSSFRow)sheet.CreateRow(rowIndex);
            // The tall row fits the multi-line titles, the longest of which breaks into five lines
            // at its newline characters.
            row.HeightInPoints = 68;
            cell = (HSSFCell)row.CreateCell(0);
            cell.CellStyle = styleHeaderFirstColTotal;
            // Only the literal sector "Houma" switches the label to PARISH; any other value, null
            // included, gives the two-line state/county label.
            cell.SetCellValue(sector == "Houma" ? "PARISH" : "STATE\nCOUNTY");
            // headerTitles, headerStyles, header2Styles and headerStylesCumulative are indexed by
            // column number 0 to 11 and must stay aligned. A null title marks column A, which is
            // written separately, or a spacer column, and every loop below uses that null test to
            // skip those columns.
            string[] headerTitles =
            {
                null,
                "All Observed\nOiling as of\nLast Survey",
                "Oiled\nShoreline\nwith STR",
                "Non-STR\nOiled\nShoreline to be\nSurveyed",
                null,
                "Non-STR\nOiled\nShoreline\nwith SIR and\nConfirmed NFT",
                "Non-STR\nOiled\nShoreline\nCleared to\nM & M",
                null,
                "Shoreline\nRecorded as\nNOO in either\nStage II or\nStage III",
                "NOO\nShoreline\nCleared to\nM & M",
                null,
                "Total\nShoreline\nCleared to\nM & M"
            };
            HSSFCellStyle[] headerStyles =
            {
                null,
                styleHeaderFirstColTotalSeaGreen,
                styleDataNonEmptyColYellowBold,
                styleHeaderFirstColTotalLightGreen,
                null,
                styleHeaderFirstColTotalLightGreen,
                styleDataNonEmptyColBlueBold,
                null,
                styleHeaderFirstColTotalLightGreen,
                styleDataNonEmptyColBlueBold,
                null,
                styleDataNonEmptyColBlueBold
            };
            // Used only for the overall Totals row; each entry has the "0.0" format and the same
            // fill as its header column.
            HSSFCellStyle[] headerStylesCumulative =
            {
                null,
                styleHeaderNonEmptyColSeaGreen,
                styleDataNonEmptyColYellowDecimal,
                styleHeaderNonEmptyColLightGreen,
                null,
                styleHeaderNonEmptyColLightGreen,
                styleDataNonEmptyColBlueDecimal,
                null,
                styleHeaderNonEmptyColLightGreen,
                styleDataNonEmptyColBlueDecimal,
                null,
                styleDataNonEmptyColBlueDecimal
            };

            // Spacer cells are still created but are left empty and unstyled.
            for (int i = 1; i <= 11; i++)
            {
                cell = (HSSFCell)row.CreateCell(i);
                if (headerTitles[i] != null)
                {
                    cell.CellStyle = headerStyles[i];
                    cell.SetCellValue(headerTitles[i]);
                }
            }
            rowIndex++;

            // Header 2
            HSSFCellStyle[] header2Styles =
            {
                null,
                styleHeaderFirstColSeaGreen,
                styleDataNonEmptyColYellow,
                styleHeaderFirstColLightGreen,
                null,
                styleHeaderFirstColLightGreen,
                styleDataNonEmptyColBlue,
                null,
                styleHeaderFirstColLightGreen,
                styleDataNonEmptyColBlue,
                null,
                styleDataNonEmptyColBlue
            };
            row = (HSSFRow)sheet.CreateRow(rowIndex);
            cell = (HSSFCell)row.CreateCell(0);
            cell.CellStyle = styleHeaderFirstColTotal;
            // Column A is merged over both header rows so its label spans them; the merge uses
            // rowIndex - 1 because rowIndex has already moved to the second header row.
            sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(rowIndex - 1, rowIndex, 0, 0));
            for (int i = 1; i <= 11; i++)
            {
                cell = (HSSFCell)row.CreateCell(i);
                if (headerTitles[i] != null)
                {
                    cell.CellStyle = header2Styles[i];
                    cell.SetCellValue("Miles");
                }
            }
            rowIndex++;

            // Data and subtotals

            List<int> dataRowNumbers = new List<int>();
            // currentOp is the two-character prefix of the group being written; the empty string
            // means no group has started yet.
            string currentOp = "";
            // subtotalRows counts the groups started, and dataRows counts the county rows in the
            // current group, which the subtotal formula uses to find its range.
            int subtotalRows = 0;
            int dataRows = 0;
            // These defaults stay in use when only one state is present, or when the prefix is not
            // MS, AL or FL.
            HSSFCellStyle styleData = styleDataDefault;
            HSSFCellStyle styleDataBold = titleStyle;
            HSSFCellStyle dataStyleNonEmptyCol = styleHeaderNonEmptyCol;
            HSSFCellStyle dataStyleNonEmptyColYellow = styleHeaderEmptyCol;
            // A group ends only when the prefix changes. Counties that share a prefix must
            // therefore sit next to each other in sortedCounties, or they form separate subtotal
            // groups.
            foreach (string county in sortedCounties)
            {
                if (currentOp != county.Substring(0, 2))
                {
                    // Write subtotal row, if needed
                    if (currentOp != "")
                    {
                        row = (HSSFRow)sheet.CreateRow(rowIndex);
                        cell = (HSSFCell)row.CreateCell(0);
                        cell.SetCellValue(currentOp + " Totals");
                        cell.CellStyle = styleDataBold;
                        for (int i = 1; i <= 11; i++)
                        {
                            if (headerTitles[i] != null)
                            {
                                // Adding i to the code of "A" gives letters B to L for columns 1
                                // to 11; this works only while every column fits in one letter.
                                string columnLetter = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + i);
                                // The group's data rows sit at 0-based rows rowIndex - dataRows to
                                // rowIndex - 1, which are Excel rows rowIndex - dataRows + 1 to
                                // rowIndex. For example, data at indexes 3, 4 and 5 with rowIndex
                                // 6 gives sum(B4:B6).
                                string formula = string.Format("sum({0}{1}:{2}{3})",
                                    columnLetter, (rowIndex - dataRows + 1).ToString(), columnLetter, rowIndex.ToString());

                                cell = (HSSFCell)row.CreateCell(i);
                                cell.SetCellFormula(formula);
                                cell.CellStyle = dataStyleNonEmptyCol;
                            }
                        }
                        rowIndex++;
                    }

                    // Prepare styles for this op
                    subtotalRows++;
                    dataRows = 0;
                    currentOp = county.Substring(0, 2);
                    // Per-state shading applies only when more than one state appears. An unknown
                    // prefix falls to the default case and keeps whatever styles the previous
                    // group used.
                    if (sortedStates.Count > 1)
                    {
                        switch (currentOp)
                        {
                            case "MS":
                                styleData = styleDataFirstCol;
                                styleDataBold = styleDataFirstColBold;
                                dataStyleNonEmptyCol = styleDataNonEmptyCol;
                                dataStyleNonEmptyColYellow = styleDataNonEmptyCol2;
                                break;
                            case "AL":
                                styleData = styleDataFirstCol2;
                                styleDataBold = styleDataFirstColBold2;
                                dataStyleNonEmptyCol = styleDataNonEmptyCol2b;
                                dataStyleNonEmptyColYellow = styleDataNonEmptyCol2c;
                                break;
                            case "FL":
                                styleData = styleDataFirstCol3;
                                styleDataBold = styleDataFirstColBold3;
                                dataStyleNonEmptyCol = styleDataNonEmptyCol3;
                                dataStyleNonEmptyColYellow = styleDataNonEmptyCol3b;
                                break;
                            default:
                                break;
                        }
                    }
                }

                // Only county rows are recorded, so the overall totals skip subtotal rows and
                // never count a mile twice.
                dataRowNumbers.Add(rowIndex);
                dataRows++;

                cellIndex = 0;
                row = (HSSFRow)sheet.CreateRow(rowIndex);

                // Cell 0
                cell = (HSSFCell)row.CreateCell(cellIndex++);
                // The label repeats the two-character prefix after the county's readable name.
                cell.SetCellValue(GetHumanNameOfCounty(county) + " - " + currentOp);
                cell.CellStyle = styleData;

                // Cell 1
                cell = (HSSFCell)row.CreateCell(cellIndex++);
                // Column B is data set A's most-recent-oiling length for the county plus the
                // trench-only miles for that county.
                double val = 0.0;
                if (snappingReportDataA.SegmentOilingLengthsByCountyUsingMostRecentOiling.ContainsKey(county))
                    val = snappingReportDataA.SegmentOilingLengthsByCountyUsingMostRecentOiling[county];
                if (trenchOnlyOilingLengthsByCounty.ContainsKey(county))
                    val += trenchOnlyOilingLengthsByCounty[county];
                // A value that rounds to "0.0" leaves the cell blank but styled. For example, 0.04
                // stays empty, while 0.3 is stored unrounded and the style only controls how it is
                // shown.
                string displayVal = val.ToString("0.0");
                if (displayVal != "0.0")
                    cell.SetCellValue(val);
                cell.CellStyle = styleHeaderNonEmptyCol;

                // Cell 2
                cell = (HSSFCell)row.CreateCell(cellIndex++);
                val = (countyToOiledShorelineWithSTR_MileCount.ContainsKey(county) ? countyToOiledShorelineWithSTR_MileCount[county] : 0.0);
                displayVal = val.ToString("0.0");
                if (displayVal != "0.0")
                    cell.SetCellValue(val);
                cell.CellStyle = styleHeaderNonEmptyCol;

                // Cell 3
                string remainingFormula = string.Format("B{0} - C{0}", (rowIndex + 1).ToString()); // NPOI's row indices start at 0, but Excel's at 1
                cell = (HSSFCell)row.CreateCell(cellIndex++);
                // Column D is computed in the sheet as column B minus column C; a blank B or C
                // counts as zero there.
                cell.SetCellFormula(remainingFormula);
                cell.CellStyle = dataStyleNonEmptyCol;

                // Cell 4 is a spacer column
                cellIndex++;

                // Cell 5
                cell = (HSSFCell)row.CreateCell(cellIndex++);
                val = (nftLengthsByCounty.ContainsKey(county) ? nftLengthsByCounty[county] : 0.0);
                displayVal = val.ToString("0.0");
                if (displayVal != "0.0")
                    cell.SetCellValue(val);
                cell.CellStyle = styleHeaderNonEmptyCol;

                // Cell 6
                cell = (HSSFCell)row.CreateCell(cellIndex++);
                val = (nftRemediatedLengthsByCounty.ContainsKey(county) ? nftRemediatedLengthsByCounty[county] : 0.0);
                displayVal = val.ToString("0.0");
                if (displayVal != "0.0")
                    cell.SetCellValue(val);
                cell.CellStyle = styleHeaderNonEmptyCol;

                // Cell 7 is a spacer column
                cellIndex++;

                // Cell 8
                cell = (HSSFCell)row.CreateCell(cellIndex++);
                val = (nftNotRemediatedLengthsByCounty.ContainsKey(county) ? nftNotRemediatedLengthsByCounty[county] : 0.0);
                displayVal = val.ToString("0.0");
                if (displayVal != "0.0")
                    cell.SetCellValue(val);
                cell.CellStyle = styleHeaderNonEmptyCol;

                // Cell 9
                cell = (HSSFCell)row.CreateCell(cellIndex++);
                val = (notRemediatedLengthsByCounty.ContainsKey(county) ? notRemediatedLengthsByCounty[county] : 0.0);
                displayVal = val.ToString("0.0");
                if (displayVal != "0.0")
                    cell.SetCellValue(val);
                cell.CellStyle = styleHeaderNonEmptyCol;

                // Cell 10 is a spacer column
                cellIndex++;

                // Cell 11
                double monitorMaintenanceMiles = (countyToMonitorMaintenance_MileCount.ContainsKey(county) ? countyToMonitorMaintenance_MileCount[county] : 0.0);
                // Column L is the STR monitor-and-maintenance miles, written as a literal number,
                // plus columns G and J of the same row. For example, 2.5 miles on row index 7
                // gives "2.5 + G8 + J8".
                string formula2 = string.Format("{0} + G{1} + J{1}", monitorMaintenanceMiles, (rowIndex + 1).ToString());
                cell = (HSSFCell)row.CreateCell(cellIndex++);
                cell.SetCellFormula(formula2);
                cell.CellStyle = dataStyleNonEmptyCol;

                // Moves past column L; the next county row resets cellIndex to 0 anyway.
                cellIndex++;


                rowIndex++;
            }

            // Write another subtotal row, if needed
            if (subtotalRows > 1)
            {
                row = (HSSFRow)sheet.CreateRow(rowIndex);
                cell = (HSSFCell)row.CreateCell(0);
                cell.SetCellValue(currentOp + " Totals");
                cell.CellStyle = styleDataBold;
                for (int i = 1; i <= 11; i++)
                {
                    if (headerTitles[i] != null)
                    {
                        string columnLetter = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + i);
                        string formula = string.Format("sum({0}{1}:{2}{3})",
                                columnLetter, (rowIndex - dataRows + 1).ToString(), columnLetter, rowIndex.ToString());

                        cell = (HSSFCell)row.CreateCell(i);
                        cell.SetCellFormula(formula);
                        cell.CellStyle = dataStyleNonEmptyCol;
                    }
                }
                rowIndex++;
            }

            // Overall totals
            row = (HSSFRow)sheet.CreateRow(rowIndex);
            cell = (HSSFCell)row.CreateCell(0);
            cell.SetCellValue("Totals");
            cell.CellStyle = styleHeaderFirstColTotal;
            // With no counties the Totals row holds only its label.
            if (dataRowNumbers.Count > 0)
            {
                for (int i = 1; i <= 11; i++)
                {
                    if (headerTitles[i] != null)
                    {
                        string columnLetter = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + i);

                        string sums = "";
                        // Builds a comma list of this column's county cells and opens a new inner
                        // sum every 30 entries; IndexOf gives each entry's position because the
                        // row numbers are all distinct. For example, 65 rows at indexes 3 to 67
                        // give sum(sum(B4,…,B33),sum(B34,…,B63),sum(B64,…,B68)).
                        foreach (int dataRowNumber in dataRowNumbers)
                        {
                            if (sums != "")
                                sums += dataRowNumbers.IndexOf(dataRowNumber) % 30 == 0 ? "),sum(" : ","; // an .xls function takes at most 30 arguments
                            sums += columnLetter + (dataRowNumber + 1).ToString(); // NPOI's row indices start at 0, but Excel's at 1
                        }

                        // The outer sum receives one argument per group of 30 county cells.
                        string formula = string.Format("sum(sum({0}))", sums);

                        cell = (HSSFCell)row.CreateCell(i);
                        cell.SetCellFormula(formula);
                        cell.CellStyle = headerStylesCumulative[i];
                    }
                }
            }
        }
    }
}
