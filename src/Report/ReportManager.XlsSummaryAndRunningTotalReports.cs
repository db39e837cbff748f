/*
 * Builds HSSF spreadsheet content for shoreline oiling reports: a per-county summary sheet in
 * miles, a daily running-total workbook saved to disk, and per-state and grand day and to-date
 * totals in kilometres and miles. Lengths come from the class's segment and survey collections in
 * meters and are scaled by the class's conversion factors. AddXlsHeader writes every two-row
 * header: it asks GetXlsColumnHeaderForXlsFormat for each title, drops null titles, sizes columns
 * with GetXlsHeaderColumnWidth and moves the caller's row counter down by two. Many totals are
 * spreadsheet formulas that point back at 1-based row numbers recorded while rows were written, so
 * row bookkeeping must stay in step with the rows actually created.
 */
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.POIFS.FileSystem;
using SocialExplorer.IO.FastDBF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Report
{
    public partial class ReportManager
    {
        /// <summary>
        /// Adds one sheet to the workbook with per-county surveyed, oiled and assessed lengths,
        /// grouped by state, with per-state subtotal rows and, when more than one state is present,
        /// a grand total row. It first walks sortedSegments to fill three county-keyed tables in
        /// meters, then writes rows and converts each value to miles as it goes. The format
        /// argument is not read here. Segment division names must be at least four characters long,
        /// because the state and county keys are taken as prefixes of them.
        /// </summary>
        private void AddBigFiveSummarySheet(HSSFWorkbook workbook, HSSFDataFormat format, HSSFFont boldFont, string sector, DateTime asOfDate)
        {
            //
            // create hash lookup of state to state length for 5 categories
            // of interest, counting counties in which we have results only
            //
            Dictionary<string, object> OpDivStatesHash = new Dictionary<string, object>();
            // County key, which is the first four characters of the division, mapped to the summed
            // length in meters from every category except NOO and TB Total in the segment's most
            // recent survey.
            Dictionary<string, double> countyToOiledLength = new Dictionary<string, double>();
            // County key mapped to the summed surveyed length in meters of each segment's most
            // recent survey up to asOfDate.
            Dictionary<string, double> countyToSurveyedLength = new Dictionary<string, double>();

            foreach (Segment segment in this.sortedSegments)
            {
                // The state is recorded for every segment, including unsurveyed ones, so a state
                // appears in the sheet even when none of its segments were surveyed.
                OpDivStatesHash[GetOpDivFromSegment(segment).Substring(0, 2)] = null;

                //
                // get total, oiled, and surveyed shoreline for county
                //
                string county = GetOpDivFromSegment(segment).Substring(0, 4);
                // Both tables are seeded with zero for every county seen, so the later += never
                // hits a missing key.
                if (!countyToOiledLength.ContainsKey(county))
                {
                    countyToOiledLength[county] = 0.0;
                }

                if (!countyToSurveyedLength.ContainsKey(county))
                {
                    countyToSurveyedLength[county] = 0.0;
                }

                //
                // count only last survey
                //

                string primaryCategory;
                DateTime segMostRecentSurveyDate;
                string notes;
                string tarBallWeathering;
                string majorityESIType;
                string primaryESIType;
                // Asks for the most recent categorisation up to asOfDate. Only the returned zones
                // and the most recent survey date are used here; the other out values are
                // discarded.
                Dictionary<string, ZoneCount> segmentLengthZones = this.GetCategoriesForSegment(segment,
                    ReportType.SegmentsMostRecent,
                    DateTime.MinValue, asOfDate,
                    out primaryCategory,
                    out segMostRecentSurveyDate,
                    out notes, out tarBallWeathering, out majorityESIType, out primaryESIType);

                // A MinValue date is treated as no survey up to asOfDate, so the segment adds
                // nothing to its county's oiled or surveyed length.
                if (segMostRecentSurveyDate != DateTime.MinValue)
                {
                    //
                    // accumulate oiled miles for state/division
                    //
                    foreach (string categoryName in segmentLengthZones.Keys)
                    {

                        // NOO is left out because it means no oil observed. TB Total is left out
                        // as well, so the oiled length comes only from the other category entries.
                        if (categoryName != "NOO" && categoryName != "TB Total")
                        {
                            countyToOiledLength[county] += segmentLengthZones[categoryName].TotalLength;
                        }
                    }

                    //
                    // get amount surveyed
                    //
                    Survey survey = this.GetMostRecentSurveyForSegment(segment, DateTime.MinValue, asOfDate, -1, true);
                    if (survey != null)
                    {
                        // A null survey adds nothing, even when categories were found for the
                        // segment.
                        countyToSurveyedLength[county] += this.GetLengthOfSegmentSurvey(survey, segment);
                    }
                }
            }

            //
            // get county by county amount surveyed b/c some covered multiple items
            //

            Dictionary<string, double> counties2SurveyedLength = new Dictionary<string, double>();

            // Computed separately from countyToSurveyedLength: here every survey in sortedSurveys
            // counts, not just the most recent one per segment, so a segment surveyed three times
            // adds its surveyed length three times. This feeds the SCAT Assessed to Date column.
            foreach (string county in this.sortedCounties)
            {
                double length = 0.0;
                foreach (Survey survey in this.sortedSurveys)
                {
                    // The county match is a prefix test on the full division-and-segment name, so
                    // a county key that is a prefix of another would also collect that other
                    // county's surveys.
                    string fullSegName = GetOpDivAndSegNameFromSegment(this.segments[survey.Segment_ID]);
                    // Sums across all survey dates, with no asOfDate limit applied here.
                    if (fullSegName.StartsWith(county))
                    {
                        length += this.GetLengthOfSegmentSurvey(survey, this.segments[survey.Segment_ID]);
                    }
                }

                counties2SurveyedLength[county] = length;
            }

            //
            // create formats
            //
            HSSFCellStyle titleCellStyle = this.CreateCellStyle(workbook, true, false, boldFont, -1, false);
            // The two data styles below begin the same and differ only in the two-decimal number
            // format set on the value style. The totals styles follow the same pattern.
            HSSFCellStyle colHeaderCellStyle = this.CreateCellStyle(workbook, true, true, boldFont, HSSFColor.LightCornflowerBlue.Index, true);
            HSSFCellStyle statesCellStyle = this.CreateCellStyle(workbook, false, false, boldFont, HSSFColor.LightCornflowerBlue.Index, false);
            HSSFCellStyle dataCellStyle = this.CreateCellStyle(workbook, false, true, null, -1, false);
            HSSFCellStyle dataCellForValueStyle = this.CreateCellStyle(workbook, false, true, null, -1, false);
            dataCellForValueStyle.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");
            HSSFCellStyle totalsCellStyle = this.CreateCellStyle(workbook, false, true, boldFont, HSSFColor.LightCornflowerBlue.Index, false);
            HSSFCellStyle totalsCellForValueStyle = this.CreateCellStyle(workbook, false, true, boldFont, HSSFColor.LightCornflowerBlue.Index, false);
            totalsCellForValueStyle.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");

            //
            // create sheet
            //
            List<int> grandTotalsRows = new List<int>();
            int row = 0;
            int cell;
            int columnCount = 6;
            HSSFRow xlsRow;
            HSSFCell xlsCell;

            // The sheet name carries the as-of date, so the name changes with each report date.
            HSSFSheet bigFiveSummarySheet = (HSSFSheet)workbook.CreateSheet("Summary as of " + asOfDate.ToString("dd-MMM-yyyy"));
            for (int column = 0; column < columnCount; ++column)
            {
                // 5 * 1024 = 5120 width units, which is 20 characters at NPOI's 1/256-character
                // scale.
                bigFiveSummarySheet.SetColumnWidth(column, 5 * 1024);
            }

            xlsCell = (HSSFCell)bigFiveSummarySheet.CreateRow(row).CreateCell(0);
            xlsCell.SetCellValue(sector + " ICP - Most Recent Ground Survey as of " + asOfDate.ToString("dd-MMM-yyyy"));
            xlsCell.CellStyle = titleCellStyle;
            // The title spans columns A through F.
            bigFiveSummarySheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row, 0, columnCount - 1));
            ++row;

            xlsCell = (HSSFCell)bigFiveSummarySheet.CreateRow(row).CreateCell(0);
            xlsCell.SetCellValue("All lengths shown are in MILES");
            xlsCell.CellStyle = titleCellStyle;
            bigFiveSummarySheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row, 0, columnCount - 1));
            ++row;

            //
            // leave a blank line when several states are reported
            //
            if (OpDivStatesHash.Count > 1)
            {
                // The blank spacer row, the state title rows and the grand totals row all depend
                // on the same condition: more than one distinct state prefix among the segments.
                ++row;
            }

            //
            // loop through all states and then all counties in that state
            //
            foreach (string state in this.sortedStates)
            {
                //
                // skip if state is not in OpDiv State Hash.  This can be caused by user specifying selections at the 
                // State or OpDiv level.
                //
                if (!OpDivStatesHash.ContainsKey(state))
                {
                    // States with no segments in the selection are skipped, so they get no header
                    // or subtotal rows.
                    continue;
                }

                //
                // write state as title for that state's counties
                //
                if (OpDivStatesHash.Count > 1)
                {
                    xlsCell = (HSSFCell)bigFiveSummarySheet.CreateRow(row).CreateCell(0);
                    xlsCell.SetCellValue(GetStateNameFromAbbreviation(state));
                    xlsCell.CellStyle = statesCellStyle;
                    bigFiveSummarySheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row, 0, columnCount - 1));
                    ++row;
                }

                //
                // write state column headers
                //
                string[] dayColumns = new string[] { ((sector == "Houma") ? "Parish" : "County"), "Total Shoreline Surveyed", "Currently Oiled", "Currently No Oil Observed", "Total Shoreline Oiled", "SCAT Assessed to Date" };

                xlsRow = (HSSFRow)bigFiveSummarySheet.CreateRow(row);
                cell = 0;
                foreach (string dayColumn in dayColumns)
                {
                    xlsCell = (HSSFCell)xlsRow.CreateCell(cell);
                    xlsCell.SetCellValue(dayColumn);
                    xlsCell.CellStyle = colHeaderCellStyle;
                    ++cell;
                }

                ++row;

                // Counts the county rows written for this state, so the subtotal formulas can
                // reach back over exactly that many rows.
                int dayTotalRows = 0;
                foreach (string county in this.sortedCounties)
                {
                    // skip if county/parish is not for the active state name.
                    // this can be caused by user specifying selections at the 
                    // County level

                    if (!county.StartsWith(state))
                    {
                        // Counties are matched to the state by prefix, the same four-character
                        // county and two-character state convention used to build the tables.
                        continue;
                    }

                    ++dayTotalRows;
                    //
                    // write county data - segment/unique segment length in column A,
                    // oiled length in column D
                    //
                    xlsRow = (HSSFRow)bigFiveSummarySheet.CreateRow(row);

                    // Only slots 1, 2 and 5 are filled. Slot 0 is the name, slot 3 is a formula
                    // and slot 4 is left empty.
                    double[] columnContents = new double[columnCount];
                    // A county in sortedCounties that no segment touched gets 0 here instead of a
                    // lookup failure.
                    columnContents[1] = countyToSurveyedLength.ContainsKey(county) ? countyToSurveyedLength[county] : 0.0;
                    columnContents[2] = countyToOiledLength.ContainsKey(county) ? countyToOiledLength[county] : 0.0;
                    columnContents[5] = counties2SurveyedLength.ContainsKey(county) ? counties2SurveyedLength[county] : 0.0;

                    for (int column = 0; column < columnCount; ++column)
                    {
                        xlsCell = (HSSFCell)xlsRow.CreateCell(column);

                        if (column == 0)
                        {
                            xlsCell.SetCellValue(this.GetHumanNameOfCounty(county));
                            xlsCell.CellStyle = dataCellStyle;
                        }
                        else if (column == 3)
                        {
                            // NPOI rows are 0-based while formulas use 1-based rows, hence row +
                            // 1. For example, at 0-based row 5 the formula is B6 - C6, which is
                            // surveyed minus oiled and gives the no-oil-observed length.
                            string formula = string.Format("B{0} - C{1}", (row + 1).ToString(), (row + 1).ToString());
                            xlsCell.SetCellFormula(formula);
                            xlsCell.CellStyle = dataCellForValueStyle;
                        }
                        else if (column == 4)
                        {
                            // Column E gets a style but no value or formula, so it shows empty.
                            xlsCell.CellStyle = dataCellForValueStyle;
                        }
                        else
                        {
                            // Stored values are in meters and are converted to miles only when
                            // written.
                            xlsCell.SetCellValue(columnContents[column] * MetersToMiles);
                            xlsCell.CellStyle = dataCellForValueStyle;
                        }
                    }

                    ++row;
                }

                //
                // add in subtotals
                //
                grandTotalsRows.Add(row + 1);

                xlsRow = (HSSFRow)bigFiveSummarySheet.CreateRow(row);
                for (int column = 0; column < columnCount; ++column)
                {
                    xlsCell = (HSSFCell)xlsRow.CreateCell(column);
                    if (column == 0)
                    {
                        xlsCell.SetCellValue("Totals");
                        xlsCell.CellStyle = totalsCellStyle;
                    }
                    else
                    {
                        // Turns a column index into a letter by adding it to A. This works only
                        // for columns A through Z.
                        string col = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + column);
                        // Sums the county rows just above. Example: header at 0-based row 3, three
                        // counties at rows 4 to 6, totals at row 7 gives sum(B5:B7), which is
                        // 1-based rows 5 to 7.
                        string formula = string.Format("sum({0}{1}:{2}{3})", col, (row - dayTotalRows + 1).ToString(), col, row);
                        xlsCell.SetCellFormula(formula);
                        xlsCell.CellStyle = totalsCellForValueStyle;
                    }
                }

                // Leaves one blank row between one state's totals and the next state's title or
                // header.
                row += 2;
            }

            //
            // write grand totals
            //
            if (OpDivStatesHash.Count > 1)
            {
                // Written at the row following the last state block's blank spacer.
                xlsRow = (HSSFRow)bigFiveSummarySheet.CreateRow(row);
                for (int column = 0; column < columnCount; ++column)
                {
                    xlsCell = (HSSFCell)xlsRow.CreateCell(column);

                    if (column == 0)
                    {
                        xlsCell.SetCellValue("Grand Totals");
                        xlsCell.CellStyle = totalsCellStyle;
                    }
                    else
                    {
                        List<string> columnParts = new List<string>();
                        string col = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + column);
                        foreach (int totalRow in grandTotalsRows)
                        {
                            columnParts.Add(col + totalRow.ToString());
                        }

                        // Adds the state Totals cells together, for example B8+B15 for subtotals
                        // on 1-based rows 8 and 15.
                        string formula = string.Join("+", columnParts.ToArray());

                        xlsCell.SetCellFormula(formula);
                        xlsCell.CellStyle = totalsCellForValueStyle;
                    }
                }
            }
        }

        /// <summary>
        /// Writes a one-sheet workbook to filePath, creating or overwriting the file, with one row
        /// per summary line. It holds the date, the per-category lengths in miles, and two formula
        /// columns derived from those lengths. The column layout comes from the comma-separated
        /// columnsString, which both the header and the data loop split, so the two stay aligned.
        /// </summary>
        private void WriteDailyRunningTotalReport(string title, string sector, List<OilingSummaryLine> summaryLines, string filePath)
        {
            //
            // create workbook and standard stuff - format, sheet, styles, header row.
            //
            ReportForm.AddOutputText("creating running total report");
            HSSFWorkbook workbook = new HSSFWorkbook();
            // Sets the document properties before any sheets are added.
            InitializeWorkbook(workbook);
            HSSFDataFormat formatter = (HSSFDataFormat)workbook.CreateDataFormat();
            HSSFFont boldFont = (HSSFFont)workbook.CreateFont();
            boldFont.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;
            HSSFCellStyle dataCellStyle = this.CreateCellStyle(workbook, false, false, null, -1, false);
            HSSFCellStyle dataCellStyle2 = this.CreateCellStyle(workbook, false, true, null, -1, false);
            HSSFCellStyle dataCellForValueStyle = this.CreateCellStyle(workbook, false, true, null, -1, false);
            // Unlike the summary sheet's built-in two-decimal format, this value style shows one
            // decimal through a custom format string.
            dataCellForValueStyle.DataFormat = formatter.GetFormat("0.0");
            HSSFCellStyle titleCellStyle = this.CreateCellStyle(workbook, false, false, boldFont, -1, false);
            HSSFCellStyle colHeaderCellStyle = this.CreateCellStyle(workbook, true, true, null, HSSFColor.LightCornflowerBlue.Index, true);
            HSSFSheet runningTotalSheet = (HSSFSheet)workbook.CreateSheet("Running Totals");
            HSSFRow xlsRow;
            HSSFCell xlsCell;

            int row = 0;
            int cell;
            string[] titleLines = new string[] { title };
            // Column letters follow this order: A Date, B Total Surveyed, C to F the four oiling
            // levels, G to J the four TB levels, K TB Total, L NOO and M Currently Oiled. The
            // formula strings below rely on these positions.
            string columnsString = "Date,Total Surveyed,Heavy,Moderate,Light,Very Light,Heavy TB,Moderate TB,Light TB,Negligible TB,TB Total,NOO,Currently Oiled";
            // With a single title line, only the first branch of the style choice is ever used.
            for (int i = 0; i < titleLines.Length; ++i)
            {
                xlsRow = (HSSFRow)runningTotalSheet.CreateRow(row);
                xlsCell = (HSSFCell)xlsRow.CreateCell(0);
                xlsCell.CellStyle = (i == 0) ? titleCellStyle : dataCellStyle;
                xlsCell.SetCellValue(titleLines[i]);
                // Each title row is merged across as many columns as columnsString has, 13 here.
                runningTotalSheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row, 0, columnsString.Split(",".ToCharArray()).Length - 1));
                ++row;
            }

            // Standard format keeps every column title unchanged. The empty state is not used by
            // that format. The call moves row past the two header rows.
            this.AddXlsHeader(runningTotalSheet, ref row, columnsString, string.Empty, sector, colHeaderCellStyle, ReportManager.XlsHeaderFormat.Standard);

            //
            // write data for segment/day
            //
            foreach (OilingSummaryLine summaryLine in summaryLines)
            {
                xlsRow = (HSSFRow)runningTotalSheet.CreateRow(row);
                cell = 0;
                // Cell order follows the split order of columnsString, so the cell index and the
                // column letter used in the formulas match.
                foreach (string column in columnsString.Split(",".ToCharArray()))
                {
                    xlsCell = (HSSFCell)xlsRow.CreateCell(cell);
                    ++cell;
                    switch (column)
                    {
                        case "Date":
                            xlsCell.CellStyle = dataCellStyle2;
                            xlsCell.SetCellValue(summaryLine.Date.ToString("dd-MMM-yyyy"));
                            break;
                        case "Total Surveyed":
                            xlsCell.CellStyle = dataCellForValueStyle;
                            // Sums C through L, which are the oiling, TB, TB Total and NOO
                            // columns, then subtracts K so that TB Total is not added on top of
                            // the individual columns. On row index 4 this reads sum(C5:L5) - K5.
                            string formula = string.Format("sum(C{0}:L{0}) - K{0}", (row + 1).ToString());
                            xlsCell.SetCellFormula(formula);
                            break;
                        case "Currently Oiled":
                            xlsCell.CellStyle = dataCellForValueStyle;
                            // Sums C through J, the four oiling levels and four TB levels, leaving
                            // out TB Total and NOO.
                            string formula2 = string.Format("sum(C{0}:J{0})", (row + 1).ToString());
                            xlsCell.SetCellFormula(formula2);
                            break;
                        default:
                            xlsCell.CellStyle = dataCellForValueStyle;
                            // A category missing from the totals writes 0 instead of leaving the
                            // cell empty.
                            double cellValue = 0.0;
                            if (summaryLine.Totals.ContainsKey(column))
                            {
                                cellValue = summaryLine.Totals[column].TotalLength * ReportManager.MetersToMiles;
                            }
                            // A key with the " Oiling" suffix is checked second, so it wins when
                            // both forms of the name are present.
                            if (summaryLine.Totals.ContainsKey(column + " Oiling"))
                            {
                                cellValue = summaryLine.Totals[column + " Oiling"].TotalLength * ReportManager.MetersToMiles;
                            }
                            xlsCell.SetCellValue(cellValue);
                            break;
                    }
                }
                
                ++row;
            }

            //
            // write out file
            //
            using (FileStream xlsFile = new FileStream(filePath, FileMode.Create))
            {
                workbook.Write(xlsFile);
            }
        }

        /// <summary>
        /// Attaches fresh document summary and summary property sets, with a fixed company name and
        /// subject, so they are stored with the saved workbook.
        /// </summary>
        private static void InitializeWorkbook(HSSFWorkbook workbook)
        {
            DocumentSummaryInformation documentSummaryInformation = PropertySetFactory.CreateDocumentSummaryInformation();
            documentSummaryInformation.Company = "DALMELIA";
            workbook.DocumentSummaryInformation = documentSummaryInformation;

            SummaryInformation summaryInformation = PropertySetFactory.CreateSummaryInformation();
            summaryInformation.Subject = "SCATdb Report";
            workbook.SummaryInformation = summaryInformation;
        }

        /// <summary>
        /// Writes a two-row header starting at row and moves row down by two. A column whose title
        /// comes back null gets no cell, and the column index does not advance, so the next title
        /// takes its place. Titles containing TB share one merged Trace Oiling cell on the top row
        /// and show their own titles on the second row. Every other title is merged down across
        /// both rows. In the SummaryStateOpDiv format no column is grouped this way.
        /// </summary>
        private void AddXlsHeader(HSSFSheet sheet, ref int row, string header, string state, string sector, HSSFCellStyle cellStyle, ReportManager.XlsHeaderFormat headerFormat)
        {
            HSSFRow headerRow = (HSSFRow)sheet.CreateRow(row);
            HSSFRow subHeaderRow = (HSSFRow)sheet.CreateRow(row + 1);

            if (headerFormat == ReportManager.XlsHeaderFormat.DashboardScatSurveys ||
                headerFormat == ReportManager.XlsHeaderFormat.SummaryCountyDashboardDetail ||
                headerFormat == ReportManager.XlsHeaderFormat.SummaryHabitatDashboardDetail)
            {
                // Dashboard formats get a taller top header row, which leaves room for the
                // multi-line titles produced for those formats.
                headerRow.HeightInPoints = 40;
            }

            // Zero means no TB column has been seen yet, and the merge after the loop depends on
            // that.
            int tbColumnStart = 0;
            int tbColumnEnd = 0;
            string[] headerItems = header.Split(",".ToCharArray());

            int column = 0;
            for (int headerItemNumber = 0; headerItemNumber < headerItems.Length; ++headerItemNumber)
            {
                string columnTitle = this.GetXlsColumnHeaderForXlsFormat(headerItems[headerItemNumber], headerFormat, sector, state);

                if (columnTitle == null)
                {
                    continue;
                }

                // The width is chosen from the translated title, not from the raw header item.
                sheet.SetColumnWidth(column, this.GetXlsHeaderColumnWidth(columnTitle, headerFormat));

                HSSFCell centerCell = (HSSFCell)headerRow.CreateCell(column);
                HSSFCell tbCell = (HSSFCell)subHeaderRow.CreateCell(column);


                centerCell.CellStyle = cellStyle;
                tbCell.CellStyle = cellStyle;

                // For SummaryStateOpDiv, the one TB title that survives translation is written
                // like any other column.
                if (columnTitle.Contains("TB") && headerFormat != ReportManager.XlsHeaderFormat.SummaryStateOpDiv)
                {
                    //
                    // if this is the first tb column, then set up centered header
                    //
                    if (tbColumnStart == 0)
                    {
                        tbColumnStart = column;
                        centerCell.SetCellValue("Trace Oiling");
                    }

                    //
                    // always write trace column specific to segment oil amount
                    //
                    tbColumnEnd = column;
                    tbCell.SetCellValue(columnTitle);
                }
                else
                {
                    //
                    // otherwise, just write the header as it is
                    //
                    centerCell.SetCellValue(columnTitle);
                    // Merges the cell across both header rows so single titles fill the two-row
                    // header height.
                    sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row + 1, column, column));
                }

                ++column;
            }

            // A single merge covers the first through last TB columns on the top row. It assumes
            // the TB columns are next to each other in the header string.
            if (tbColumnStart != 0)
                sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row, tbColumnStart, tbColumnEnd));

            row += 2;
        }

        /// <summary>
        /// Maps a raw column name to the title shown for the given format, or returns null to drop
        /// the column. Standard returns every name unchanged. Checks run in sequence and each can
        /// overwrite colTitle. For example, Heavy TB becomes null in SummaryStateOpDiv and the
        /// dashboard detail formats, while TB Total becomes a two-line Trace title.
        /// </summary>
        private string GetXlsColumnHeaderForXlsFormat(string columnHeader, XlsHeaderFormat headerFormat, string sector, string state)
        {
            //
            // include all headers
            //
            string colTitle = columnHeader;

            //
            // change headers for each format
            //
            if (headerFormat != ReportManager.XlsHeaderFormat.Standard)
            {
                if (columnHeader == "Segment")
                {
                    // Formats not listed here keep the title Segment.
                    switch (headerFormat)
                    {
                        case ReportManager.XlsHeaderFormat.SummaryCounty:
                            // Again one named sector gets Parish, and all others get County.
                            colTitle = (sector == "Houma") ? "Parish" : "County";
                            break;
                        case ReportManager.XlsHeaderFormat.SummaryCountyDashboardDetail:
                        case ReportManager.XlsHeaderFormat.DashboardScatSurveys:
                            // The embedded newline gives a two-line header, which pairs with the
                            // taller header row.
                            colTitle = (sector == "Houma") ? "PARISH" : "STATE\nCOUNTY";
                            break;
                        case ReportManager.XlsHeaderFormat.SummaryHabitat:
                        case ReportManager.XlsHeaderFormat.SummaryHabitatDashboardDetail:
                            colTitle = "Shoreline Habitat";
                            break;
                        case ReportManager.XlsHeaderFormat.SummaryStateOpDiv:
                            // Builds the title from the full state name, for example a state
                            // abbreviation turning into its name followed by Divisions.
                            colTitle = this.GetStateNameFromAbbreviation(state) + " Divisions";
                            break;
                        case ReportManager.XlsHeaderFormat.SummaryOpDiv:
                            colTitle = "Operational Division";
                            break;
                    }
                }

                if (columnHeader == "Segment Length")
                {
                    if (headerFormat == ReportManager.XlsHeaderFormat.SummaryStateOpDiv)
                    {
                        // A null title drops Segment Length from SummaryStateOpDiv headers
                        // entirely.
                        colTitle = null;
                    }
                    else
                    {
                        if (headerFormat == ReportManager.XlsHeaderFormat.SummaryCountyDashboardDetail || headerFormat == ReportManager.XlsHeaderFormat.SummaryHabitatDashboardDetail)
                        {
                            colTitle = "Total Shoreline Surveyed";
                        }
                        else
                        {
                            colTitle = "Total Surveyed";
                        }
                    }
                }

                if (columnHeader == "Survey Date")
                {
                    if (headerFormat == ReportManager.XlsHeaderFormat.SummaryStateOpDiv)
                    {
                        // In SummaryStateOpDiv the Survey Date column position is retitled Grand
                        // Total.
                        colTitle = "Grand Total";
                    }
                    else
                    {
                        if (headerFormat == ReportManager.XlsHeaderFormat.SummaryCountyDashboardDetail || headerFormat == ReportManager.XlsHeaderFormat.SummaryHabitatDashboardDetail)
                        {
                            colTitle = "Oiled as of Last Survey";
                        }
                        else
                        {
                            colTitle = "Currently Oiled";
                        }
                    }
                }

                if (columnHeader == "NOO")
                {
                    if (headerFormat == ReportManager.XlsHeaderFormat.SummaryStateOpDiv ||
                        headerFormat == ReportManager.XlsHeaderFormat.SummaryCountyDashboardDetail ||
                        headerFormat == ReportManager.XlsHeaderFormat.SummaryHabitatDashboardDetail)
                    {
                        colTitle = "No Oil Observed";
                    }
                }

                // In these three formats the individual TB levels are dropped and only the TB
                // Total column remains, retitled as Trace.
                if (headerFormat == ReportManager.XlsHeaderFormat.SummaryStateOpDiv ||
                    headerFormat == ReportManager.XlsHeaderFormat.SummaryCountyDashboardDetail ||
                    headerFormat == ReportManager.XlsHeaderFormat.SummaryHabitatDashboardDetail)
                {
                    if (columnHeader == "TB Total")
                    {
                        colTitle = "Trace\n(< 1%)";
                    }
                    else if (columnHeader.Contains("TB"))
                    {
                        colTitle = null;
                    }
                }

                if (columnHeader == "ESI Type")
                {
                    // ESI Type is dropped from every non-Standard format.
                    colTitle = null;
                }
            }

            return colTitle;
        }

        /// <summary>
        /// Returns a column width in NPOI units of 1/256 of a character. Checks run in order and
        /// later matches overwrite earlier ones. For example, County in SummaryCounty goes from 9
        /// to 20, giving 5120. Titles are matched after translation, so a translated Trace title
        /// does not contain TB and keeps the base width.
        /// </summary>
        private int GetXlsHeaderColumnWidth(string columnTitle, ReportManager.XlsHeaderFormat headerFormat)
        {
            int width = 9;

            if (headerFormat == ReportManager.XlsHeaderFormat.SummaryHabitat || headerFormat == ReportManager.XlsHeaderFormat.SummaryHabitatDashboardDetail)
            {
                width = 13;
            }

            // Name-like columns such as segment, county, parish, division or habitat get the
            // widest setting.
            if (columnTitle == "Segment" || columnTitle.ToLower().Contains("county") || columnTitle.ToLower().Contains("parish") || columnTitle.Contains("Division") || columnTitle.Contains("Habitat"))
            {
                width = 20;
            }

            // No title that AddXlsHeader passes in starts with Trace Oiling, because that text is
            // only written into the group cell.
            if (columnTitle.StartsWith("Trace Oiling"))
            {
                width = 11;
            }

            if (columnTitle.Contains("TB"))
            {
                width = 13;
            }

            if (columnTitle == "Date" || columnTitle == "Survey Date" || columnTitle == "Currently Oiled" || columnTitle == "Grand Total")
            {
                width = 13;
            }

            // The 18-character width applies outside the dashboard formats. The dashboard formats
            // never produce Total Shoreline Surveyed from GetXlsColumnHeaderForXlsFormat, so in
            // practice this covers callers that pass that title directly.
            if (headerFormat != ReportManager.XlsHeaderFormat.DashboardScatSurveys &&
                headerFormat != ReportManager.XlsHeaderFormat.SummaryCountyDashboardDetail &&
                headerFormat != ReportManager.XlsHeaderFormat.SummaryHabitatDashboardDetail &&
                columnTitle == "Total Shoreline Surveyed")
            {
                width = 18;
            }

            if (columnTitle == "Oiled as of Last Survey")
            {
                width = 13;
            }

            // DashboardScatSurveys never goes below 13 characters.
            if (headerFormat == ReportManager.XlsHeaderFormat.DashboardScatSurveys && width < 13)
            {
                width = 13;
            }

            // Example: a width of 13 characters gives 3328 units.
            return width * 256;
        }

        /// <summary>
        /// Appends three total rows from row downward, one per entry in units and factors, which
        /// must each hold at least three items. Each row sums columns B through L over 1-based rows
        /// 4 to row and multiplies by that row's factor. Rows whose unit is m get the whole-number
        /// style and the others the decimal style.
        /// </summary>
        private void AddXlsTotals(HSSFSheet sheet, int row, HSSFCellStyle styleWhole, HSSFCellStyle styleDecimal, string[] units, double[] factors)
        {
            //
            // return if no data written
            //
            if (row < 4)
            {
                return;
            }

            for (int column = 0; column < 3; ++column)
            {
                HSSFRow xlsRow = (HSSFRow)sheet.CreateRow(row + column);
                HSSFCell xlsCell = (HSSFCell)xlsRow.CreateCell(0);
                xlsCell.SetCellValue("Totals (" + units[column] + ")");

                for (int i = 1; i < 12; ++i)
                {
                    string col = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + i);
                    // The factor is placed into the formula through the double's default string
                    // form. With row 10 and factor 2, column B reads sum(B4:B10) * 2.
                    string formula = string.Format("sum({0}{1}:{2}{3}) * {4}", col, (4).ToString(), col, (row).ToString(), factors[column]);
                    xlsCell = (HSSFCell)xlsRow.CreateCell(i);
                    xlsCell.SetCellFormula(formula);
                    xlsCell.CellStyle = (units[column] == "m") ? styleWhole : styleDecimal;
                }
            }
        }

        /// <summary>
        /// Writes a SummaryStateOpDiv header and then one row per division of state that has any
        /// segment surveyed up to latestDate. Each row holds that division's lengths in km for
        /// segments last surveyed on the same day as latestDate. Two state day-total rows in km and
        /// mi follow. As a side effect it adds every surveyed segment of the state into the
        /// caller's stateToDateTotals, whatever the survey day, and it moves row past everything
        /// written.
        /// </summary>
        private void AddDayAndToDateTotalsByStateOpDivToXls(HSSFSheet sheet, string header, string state, string sector, ref int row, DateTime latestDate, Dictionary<string, ZoneCount> stateToDateTotals,
            HSSFCellStyle cellStyleColumnHeader, HSSFCellStyle cellStyleData, HSSFCellStyle cellStyleDataRounded, HSSFCellStyle cellStyleTotalWhole, HSSFCellStyle cellStyleTotalDecimal)
        {
            this.AddXlsHeader(sheet, ref row, header, state, sector, cellStyleColumnHeader, ReportManager.XlsHeaderFormat.SummaryStateOpDiv);

            //
            // now loop through division column headers and write values for each - if no data for division, skip
            //
            HSSFRow xlsRow;
            HSSFCell xlsCell;
            int cell = 0;
            int dayTotalRows = 0;
            foreach (string opDiv in this.sortedOpDivNames)
            {
                //
                // accumulate totals for the opdiv
                //
                if (!opDiv.StartsWith(state))
                {
                    // Divisions are matched to the state by name prefix.
                    continue;
                }

                Dictionary<string, ZoneCount> opDivTotals = new Dictionary<string, ZoneCount>();

                int opDivSegmentCount = 0;

                string primaryCategory;
                DateTime lastSurveyDate;
                string notes;
                string tarBallWeathering;
                string majorityESIType;
                string primaryESIType;
                // Segments are matched to the division by prefix of the segment's division name,
                // so the whole segment list is scanned once per division.
                foreach (Segment segment in sortedSegments)
                {
                    if (!this.GetOpDivFromSegment(segment).StartsWith(opDiv))
                        continue;

                    Dictionary<string, ZoneCount> segmentLengthZones = this.GetCategoriesForSegment(segment, ReportType.SegmentsMostRecent, DateTime.MinValue, latestDate, out primaryCategory, out lastSurveyDate, out notes, out tarBallWeathering, out majorityESIType, out primaryESIType);
                    //
                    // only segments surveyed up to the latest date are counted
                    //
                    if (lastSurveyDate != DateTime.MinValue)
                    {
                        // Counts segments surveyed at any date up to latestDate, not just on
                        // latestDate. A division can therefore get a row even when all its day
                        // values are zero.
                        ++opDivSegmentCount;

                        //
                        // accumulate day totals if this segment was last surveyed on the day,
                        // and always accumulate to date totals
                        //
                        if (lastSurveyDate.Date == latestDate.Date)
                        {
                            // The string result is ignored. The call is made so the segment's
                            // zones are added into the dictionary passed as the last argument.
                            this.GetSegmentCategorizationsString(segment, segmentLengthZones, opDivTotals);
                        }

                        // The same segment is added to the caller's to-date dictionary whether or
                        // not it was surveyed on latestDate.
                        this.GetSegmentCategorizationsString(segment, segmentLengthZones, stateToDateTotals);
                    }
                }

                //
                // only write if division had segments mesh criteria
                //
                if (opDivSegmentCount == 0)
                {
                    continue;
                }

                ++dayTotalRows;
                xlsRow = (HSSFRow)sheet.CreateRow(row);
                cell = 0;
                //
                // write name of op div in first cell
                //
                xlsCell = (HSSFCell)xlsRow.CreateCell(cell);
                xlsCell.SetCellValue(opDiv);
                xlsCell.CellStyle = cellStyleData;

                //
                // write data out for each cell - in km for this section
                //
                string data = this.GetCategorizationsString(opDivTotals, false, true);
                ++cell;
                foreach (string datum in data.Split(",".ToCharArray()))
                {
                    xlsCell = (HSSFCell)xlsRow.CreateCell(cell++);
                    // double.Parse uses the current culture, the same culture in which the numbers
                    // were formatted into the string.
                    xlsCell.SetCellValue(double.Parse(datum) * ReportManager.MetersToKilometers);
                    xlsCell.CellStyle = cellStyleDataRounded;
                }

                //
                // write TB total
                //
                xlsCell = (HSSFCell)xlsRow.CreateCell(cell);
                // Adds columns B through G of this row, with row + 1 converting to a 1-based row
                // number.
                xlsCell.SetCellFormula(string.Format("sum(B{0}:G{0})", (row + 1).ToString()));
                xlsCell.CellStyle = cellStyleDataRounded;

                ++row;
            }

            string[] units = new string[] { "km", "mi" };
            double[] factors = new double[] { 1.0, KilometersToMiles };

            for (int i = 0; i < units.Length; ++i)
            {
                xlsRow = (HSSFRow)sheet.CreateRow(row);
                cell = 0;

                xlsCell = (HSSFCell)xlsRow.CreateCell(cell++);
                xlsCell.SetCellValue(state + " day total (" + units[i] + ")");
                xlsCell.CellStyle = cellStyleTotalWhole;

                for (int column2 = 1; column2 < 8; ++column2)
                {
                    string col = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + cell);
                    xlsCell = (HSSFCell)xlsRow.CreateCell(cell++);
                    // Both rows sum the same division rows in km. i is subtracted because row has
                    // already moved down one for the mi row. Example: three divisions at 0-based
                    // rows 10 to 12, km row 13 gives sum(B11:B13) * 1, and the mi row at 14 gives
                    // 14-1-3+1 = 11, the same range times KilometersToMiles.
                    xlsCell.SetCellFormula(string.Format("sum({0}{1}:{0}{2}) * {3}", col, (row - i - dayTotalRows + 1).ToString(), (row - i).ToString(), factors[i].ToString()));
                    xlsCell.CellStyle = cellStyleTotalDecimal;
                }

                ++row;
            }
        }

        /// <summary>
        /// Writes sheet-wide day totals by adding up cells from each state's day-total rows, then a
        /// to-date section. That section has a title, one header and a km and mi row per state
        /// taken from statesToDateTotals, and finally grand to-date rows that add up those state
        /// rows. statesToDateTotals must hold an entry for every state in sortedStates, or the
        /// lookup throws. row is advanced past everything written.
        /// </summary>
        private void AddXlsDayAndToDateGrandTotals(HSSFSheet sheet, ref int row, DateTime noLaterThanDate,
            string header, string sector, List<int> dayTotalRows, Dictionary<string, Dictionary<string, ZoneCount>> statesToDateTotals,
            HSSFCellStyle styleTitle, HSSFCellStyle styleColumnHeader, HSSFCellStyle styleWhole, HSSFCellStyle styleDecimal)
        {
            //
            // write Day totals first, but in reverse order - it makes calculations easier!
            //
            string[] units = new string[] { "km", "mi" };
            double[] factors = new double[] { 1.0, KilometersToMiles };

            // i = 0 writes the km row and i = 1 the mi row. The offsets below use i to pick the
            // matching row of each pair.
            for (int i = 0; i < units.Length; ++i)
            {
                HSSFRow xlsRow = (HSSFRow)sheet.CreateRow(row++);
                HSSFCell xlsCell = (HSSFCell)xlsRow.CreateCell(0);
                xlsCell.SetCellValue("Day TOTAL (" + units[i] + ")");
                xlsCell.CellStyle = styleWhole;

                // This cell is created again at column 1 inside the loop below, so the formula
                // written there is what remains.
                xlsCell = (HSSFCell)xlsRow.CreateCell(1);
                xlsCell.CellStyle = styleWhole;

                for (int column = 1; column < 8; ++column)
                {
                    string col = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + column);

                    List<string> columnParts = new List<string>();
                    foreach (int totalRow in dayTotalRows)
                    {
                        // Each state's km value is read from the row at totalRow - 1 and its mi
                        // value from totalRow, read as 1-based numbers. With a recorded value of
                        // 14, the km row uses B13 and the mi row uses B14.
                        columnParts.Add(col + (totalRow + i - 1).ToString());
                    }

                    string formula = string.Join("+", columnParts.ToArray());

                    xlsCell = (HSSFCell)xlsRow.CreateCell(column);
                    xlsCell.SetCellFormula(formula);
                    xlsCell.CellStyle = styleDecimal;
                }
            }

            // Together with the next line, this leaves three blank rows before the to-date title.
            ++row;
            row += 2;

            //
            // write to-dates header
            //
            HSSFCell cell = (HSSFCell)sheet.CreateRow(row).CreateCell(0);
            cell.SetCellValue("To-Date Totals as of " + noLaterThanDate.ToString("dd-MMM-yyyy"));
            cell.CellStyle = styleTitle;
            // The to-date title and note span columns A through H, the label column plus the seven
            // value columns.
            sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row, 0, 7));

            ++row;
            cell = (HSSFCell)sheet.CreateRow(row).CreateCell(0);
            cell.SetCellValue("All lengths shown are in KILOMETERS unless otherwise indicated");
            cell.CellStyle = styleTitle;
            sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row, 0, 7));

            ++row;

            //
            // save line for grand total to-date row
            //
            string[] unitsTitle = new string[] { "km", "mi" };
            // State to-date values are converted straight from meters into each unit, not derived
            // by a formula as the day totals are.
            double[] unitsFactor = new double[] { ReportManager.MetersToKilometers, ReportManager.MetersToMiles };
            List<int> grandTotalRows = new List<int>();

            foreach (string state in this.sortedStates)
            {
                // Each state gets its own header, so per-state division titles can change with the
                // state name.
                this.AddXlsHeader(sheet, ref row, header, state, sector, styleColumnHeader, ReportManager.XlsHeaderFormat.SummaryStateOpDiv);

                int column = 0;
                for (int i = 0; i < unitsTitle.Length; ++i)
                {
                    //
                    // write state to-date totals out first - row
                    //
                    HSSFRow xlsRow = (HSSFRow)sheet.CreateRow(row);
                    column = 0;
                    
                    cell = (HSSFCell)xlsRow.CreateCell(column++);
                    cell.SetCellValue(state + " to-date Total (" + unitsTitle[i] + ")");
                    cell.CellStyle = styleWhole;

                    string data = this.GetCategorizationsString(statesToDateTotals[state], false, true);
                    foreach (string datum in data.Split(",".ToCharArray()))
                    {
                        cell = (HSSFCell)xlsRow.CreateCell(column++);
                        cell.SetCellValue(double.Parse(datum) * unitsFactor[i]);
                        cell.CellStyle = styleDecimal;
                    }

                    cell = (HSSFCell)xlsRow.CreateCell(column);
                    // Adds columns B through G of this same row, with row + 1 converting to
                    // 1-based.
                    cell.SetCellFormula(string.Format("sum(B{0}:G{0})", (row + 1).ToString()));
                    cell.CellStyle = styleDecimal;

                    ++row;
                    if (i == 0)
                    {
                        // save line for grand total row
                        grandTotalRows.Add(row);
                    }
                }
            }

            // Leaves one blank row before the grand to-date rows.
            ++row;

            //
            // write to-date totals - cycle thu kms first - this is in reverse order intentionally
            //
            for (int i = 0; i < unitsTitle.Length; ++i)
            {
                HSSFRow xlsRow = (HSSFRow)sheet.CreateRow(row++);
                HSSFCell xlsCell = (HSSFCell)xlsRow.CreateCell(0);
                xlsCell.SetCellValue("To-Date TOTAL (" + unitsTitle[i] + ")");
                xlsCell.CellStyle = styleWhole;

                for (int column = 1; column < 8; ++column)
                {
                    string col = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + column);

                    List<string> columnParts = new List<string>();
                    foreach (int grandTotalRow in grandTotalRows)
                    {
                        // Adding i selects each state's km row for i = 0 and its mi row for i = 1.
                        // With a km row at 0-based row 20, the stored 21 gives B21 and B22.
                        columnParts.Add(col + (grandTotalRow + i).ToString());
                    }

                    string formula = string.Join("+", columnParts.ToArray());

                    xlsCell = (HSSFCell)xlsRow.CreateCell(column);
                    xlsCell.SetCellFormula(formula);
                    xlsCell.CellStyle = styleDecimal;
                }
            }
        }
    }
}
