/*
 * Writes two summary tables into one NPOI .xls sheet: shoreline lengths by county (or parish),
 * then by state and habitat. Each table can use a dashboard layout nine columns wide or a plain
 * summary layout thirteen columns wide. Both tables follow the same steps: a merged heading, an
 * optional miles note, a column header from AddXlsHeader, and one data row per area built by
 * splitting the comma-separated text from GetSegmentCategorizationsString. After those come a
 * subtotal row and a thin spacer at each change of state once a second state appears, an overall
 * Totals row, and note rows. Data cells hold numbers scaled by MetersToMiles, while every total is
 * an Excel formula over those cells, so the sheet recomputes when opened. The caller's row counter
 * is passed by reference and left on the first free row after the second table.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Compression;
using System.Drawing;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.POIFS.FileSystem;
using SocialExplorer.IO.FastDBF;

namespace Report
{
    public partial class ReportManager
    {
        /// <summary>
        /// Starts at the 0-based sheet row held in row and moves it past both tables and their
        /// notes. The plain layout uses the caller's style arguments throughout; the dashboard
        /// layout uses mostly the styles built below. The sector text only picks Parish or County
        /// for the first heading, and it is also handed on to AddXlsHeader.
        /// </summary>
        private void AddTotalsByCountyAndHabitat(bool isOnDashboardDetailedOilingSheet, HSSFWorkbook workbook, HSSFSheet sheet,
            String header, ref int row, String sector, Dictionary<String, Dictionary<String, ZoneCount>> totalsByCounty,
            Dictionary<String, Dictionary<String, ZoneCount>> totalsByHabitat, Dictionary<String, Dictionary<String, ZoneCount>> totalsByStateHabitat,
            HSSFCellStyle cellStyleTitle, HSSFCellStyle cellStyleColumnHeader, HSSFCellStyle cellStyleData, HSSFCellStyle cellStyleDataRounded,
            HSSFCellStyle cellStyleTotalWhole, HSSFCellStyle cellStyleTotalDecimal)
        {
            // add data
            HSSFRow dataRow;
            HSSFCell cell;
            // column keeps its value after each table's row loop, and that table's Totals row
            // reads the last value to know how many columns to sum.
            int column = 0;

            // GetFormat returns the index of the "0.0" pattern, adding it to the workbook if it is
            // not there yet. Styles given this index show one decimal place.
            HSSFDataFormat format = (HSSFDataFormat)workbook.CreateDataFormat();
            // These three fonts are created in the workbook on every call and are shared by the
            // styles built below.
            HSSFFont boldFont = (HSSFFont)workbook.CreateFont();
            boldFont.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;
            HSSFFont timesNewRoman = (HSSFFont)workbook.CreateFont();
            timesNewRoman.FontName = "Times New Roman";
            HSSFFont timesNewRomanBold = (HSSFFont)workbook.CreateFont();
            timesNewRomanBold.FontName = "Times New Roman";
            timesNewRomanBold.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;

            // SetColorAtIndex overwrites these five slots of the workbook-wide palette with the
            // given RGB triples. Any other style in the same workbook that fills with one of these
            // indices also shows the new color, and the built-in names no longer describe what is
            // displayed.
            HSSFPalette customPalette = workbook.GetCustomPalette();
            customPalette.SetColorAtIndex(HSSFColor.SeaGreen.Index, (byte)215, (byte)228, (byte)188);
            customPalette.SetColorAtIndex(HSSFColor.Lavender.Index, (byte)204, (byte)192, (byte)218);
            customPalette.SetColorAtIndex(HSSFColor.Grey25Percent.Index, (byte)253, (byte)233, (byte)217);
            customPalette.SetColorAtIndex(HSSFColor.Grey40Percent.Index, (byte)250, (byte)192, (byte)144);
            customPalette.SetColorAtIndex(HSSFColor.Grey50Percent.Index, (byte)247, (byte)150, (byte)70);

            // Every one of the eighteen styles below gets borders and text wrapping, since each
            // call passes true for hasBorder and formatAsNumber. A true second argument centers
            // text horizontally. Each call to this method adds all eighteen to the workbook again,
            // and an .xls workbook can hold only a limited number of cell styles.
            HSSFCellStyle cellStyleSummaryDashOilingDetailTitle = CreateCellStyle(workbook, false, true, timesNewRomanBold, -1, true);
            HSSFCellStyle cellStyleSummaryDashOilingDetailMiles = CreateCellStyle(workbook, true, true, timesNewRomanBold, -1, true);
            HSSFCellStyle cellStyleSummaryDashOilingDetailColumnHeaderWrapping = CreateCellStyle(workbook, true, true, null, -1, true);
            HSSFCellStyle cellStyleSummaryDashOilingDetailColumnHeaderWrapping2 = CreateCellStyle(workbook, true, true, null, -1, true);
            // Filled with the redefined SeaGreen slot. This style is put on the MILES cells under
            // each dashboard header.
            HSSFCellStyle cellStyleSummaryDashOilingDetailColumnHeaderWrapping3 = CreateCellStyle(workbook, true, true, null, HSSFColor.SeaGreen.Index, true);
            HSSFCellStyle cellStyleSummaryDashOilingDetailTotalsWhole = CreateCellStyle(workbook, true, true, timesNewRomanBold, HSSFColor.Lavender.Index, true);
            HSSFCellStyle cellStyleSummaryDashOilingDetailTotalsWhole2 = CreateCellStyle(workbook, true, true, boldFont, HSSFColor.SeaGreen.Index, true);
            HSSFCellStyle cellStyleSummaryDashOilingDetailTotalsDecimal = CreateCellStyle(workbook, true, true, timesNewRoman, -1, true);
            // Only the styles that are given this "0.0" format show one decimal; the rest use the
            // default number display.
            cellStyleSummaryDashOilingDetailTotalsDecimal.DataFormat = format.GetFormat("0.0");
            HSSFCellStyle cellStyleSummaryDashOilingDetailTotalsDecimal2 = CreateCellStyle(workbook, true, true, timesNewRomanBold, HSSFColor.SeaGreen.Index, true);
            cellStyleSummaryDashOilingDetailTotalsDecimal2.DataFormat = format.GetFormat("0.0");
            // The three WithData sets differ only in which redefined palette slot fills them. The
            // state switch below picks set 1, 2 or 3 for MS, AL and FL.
            HSSFCellStyle cellStyleSummaryDashOilingDetailWithDataWhole = CreateCellStyle(workbook, false, true, timesNewRomanBold, HSSFColor.Grey25Percent.Index, true);
            HSSFCellStyle cellStyleSummaryDashOilingDetailWithDataWhole2 = CreateCellStyle(workbook, false, true, timesNewRomanBold, HSSFColor.Grey40Percent.Index, true);
            HSSFCellStyle cellStyleSummaryDashOilingDetailWithDataWhole3 = CreateCellStyle(workbook, false, true, timesNewRomanBold, HSSFColor.Grey50Percent.Index, true);
            HSSFCellStyle cellStyleSummaryDashOilingDetailWithDataMilesWhole = CreateCellStyle(workbook, true, true, timesNewRomanBold, HSSFColor.Grey25Percent.Index, true);
            HSSFCellStyle cellStyleSummaryDashOilingDetailWithDataMilesWhole2 = CreateCellStyle(workbook, true, true, timesNewRomanBold, HSSFColor.Grey40Percent.Index, true);
            HSSFCellStyle cellStyleSummaryDashOilingDetailWithDataMilesWhole3 = CreateCellStyle(workbook, true, true, timesNewRomanBold, HSSFColor.Grey50Percent.Index, true);
            HSSFCellStyle cellStyleSummaryDashOilingDetailWithDataMilesDecimal = CreateCellStyle(workbook, true, true, timesNewRoman, HSSFColor.Grey25Percent.Index, true);
            cellStyleSummaryDashOilingDetailWithDataMilesDecimal.DataFormat = format.GetFormat("0.0");
            HSSFCellStyle cellStyleSummaryDashOilingDetailWithDataMilesDecimal2 = CreateCellStyle(workbook, true, true, timesNewRoman, HSSFColor.Grey40Percent.Index, true);
            cellStyleSummaryDashOilingDetailWithDataMilesDecimal2.DataFormat = format.GetFormat("0.0");
            HSSFCellStyle cellStyleSummaryDashOilingDetailWithDataMilesDecimal3 = CreateCellStyle(workbook, true, true, timesNewRoman, HSSFColor.Grey50Percent.Index, true);
            cellStyleSummaryDashOilingDetailWithDataMilesDecimal3.DataFormat = format.GetFormat("0.0");

            // Heading row for the county table, written at the current row before any increment.
            dataRow = (HSSFRow)sheet.CreateRow(row);
            cell = (HSSFCell)dataRow.CreateCell(0);
            if (isOnDashboardDetailedOilingSheet)
            {
                cell.SetCellValue("DETAILED BREAKDOWN OF OILING CONDITIONS - As of Last Stage III Survey");
            }
            else
            {
                // The Houma sector is labelled by parish and every other sector by county, e.g.
                // "Summary by Parish".
                cell.SetCellValue("Summary by " + (sector == "Houma" ? "Parish" : "County"));
            }
            // A bordered wrapping style in the dashboard, the caller's title style otherwise.
            cell.CellStyle = isOnDashboardDetailedOilingSheet ? cellStyleSummaryDashOilingDetailColumnHeaderWrapping : cellStyleTitle;
            if (isOnDashboardDetailedOilingSheet)
            {
                // Blank bordered cells are created across the rest of the heading because a merged
                // region in Excel draws its borders from the cells it covers. Without these cells
                // the merged heading would show no border on its right part.
                for (int c = 1; c <= 8; c++)
                {
                    cell = (HSSFCell)dataRow.CreateCell(c);
                    cell.CellStyle = cellStyleSummaryDashOilingDetailMiles;
                }
            }
            // Spans columns A to I (indices 0 to 8) in the dashboard and A to M (0 to 12) in the
            // plain layout, matching the width of the data rows.
            sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row, 0, isOnDashboardDetailedOilingSheet ? 8 : 12));
            row++;

            // Only the plain layout gets this second line.
            if (!isOnDashboardDetailedOilingSheet)
            {
                cell = (HSSFCell)sheet.CreateRow(row).CreateCell(0);
                cell.SetCellValue("All lengths shown are in MILES");
                cell.CellStyle = cellStyleTitle;
                sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row, 0, isOnDashboardDetailedOilingSheet ? 8 : 12));
                row++;
            }

            // AddXlsHeader writes the column header and advances row itself. The layout picks both
            // the header style and the XlsHeaderFormat.
            AddXlsHeader(sheet, ref row, header, "", sector, isOnDashboardDetailedOilingSheet ? cellStyleSummaryDashOilingDetailTotalsWhole2 : cellStyleColumnHeader, isOnDashboardDetailedOilingSheet ?
                XlsHeaderFormat.SummaryCountyDashboardDetail : XlsHeaderFormat.SummaryCounty);

            if (isOnDashboardDetailedOilingSheet)
            {
                dataRow = (HSSFRow)sheet.CreateRow(row);
                cell = (HSSFCell)dataRow.CreateCell(0);
                cell.CellStyle = cellStyleSummaryDashOilingDetailColumnHeaderWrapping2;
                for (int c = 1; c <= 8; c++)
                {
                    cell = (HSSFCell)dataRow.CreateCell(c);
                    cell.SetCellValue("MILES");
                    cell.CellStyle = cellStyleSummaryDashOilingDetailColumnHeaderWrapping3;
                }
                // Merges column A of the row above this units row with column A of the units row,
                // so the first header cell spans both lines.
                sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row - 1, row, 0, 0));
                row++;
                // After the increment, row - 3 skips back past the units row and the row above it.
                // This restyles column A of the row before those two. That row must exist, because
                // GetRow returns null for a row never created.
                sheet.GetRow(row - 3).GetCell(0).CellStyle = cellStyleSummaryDashOilingDetailColumnHeaderWrapping2;
            }

            // add the totals by county

            List<int> countyTotalRows = new List<int>();
            // state holds the two-character prefix of the current group and stays empty until the
            // first county. areaCount counts data rows in the current group, which gives the
            // subtotal range, and dataCount counts groups started so far.
            String state = "";
            int areaCount = 0;
            int dataCount = 0;

            // The working styles start as the unfilled bordered styles and change only when
            // sortedStates has more than one entry.
            HSSFCellStyle workCellStyle = cellStyleSummaryDashOilingDetailTitle;
            HSSFCellStyle workCellStyleBigger = cellStyleSummaryDashOilingDetailMiles;
            HSSFCellStyle workCellStyleSmaller = cellStyleSummaryDashOilingDetailTotalsDecimal;

            // Counties are visited in sortedCounties order and grouped by their first two
            // characters. Counties sharing a prefix must be adjacent in that order; otherwise one
            // prefix would form several groups, each with its own subtotal.
            foreach (String county in sortedCounties)
            {
                // A county missing from totalsByCounty produces no row and does not start a new
                // group.
                if (!totalsByCounty.ContainsKey(county))
                {
                    continue;
                }
                // A new prefix closes the previous group, if there is one, before the first row of
                // the new group is written.
                if (state != county.Substring(0, 2))
                {
                    // Nothing is closed for the very first county, because state is still empty at
                    // that point.
                    if (state != "")
                    {
                        // close out this state's totals
                        dataRow = (HSSFRow)sheet.CreateRow(row);
                        // The subtotal row is written at the current row, directly under the
                        // group's last data row.
                        cell = (HSSFCell)dataRow.CreateCell(0);
                        cell.SetCellValue(state + " Totals");
                        cell.CellStyle = isOnDashboardDetailedOilingSheet ? workCellStyleBigger : cellStyleTotalWhole;
                        // add totals row for the state
                        for (int c = 1; c <= (isOnDashboardDetailedOilingSheet ? 8 : 12); c++)
                        {
                            // Turns a column index into a single letter by offsetting from "A": 1
                            // gives B, 8 gives I, 12 gives M. Only indices up to 25 map to one
                            // letter.
                            String cr = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + c);
                            // The range covers exactly the areaCount rows just written. For
                            // example, counties written at 0-based rows 10, 11 and 12 leave row at
                            // 13 and areaCount at 3, so the formula is sum(B11:B13): the same
                            // three rows in 1-based A1 terms.
                            String formula = String.Format("sum({0}{1}:{2}{3})", cr, row - areaCount + 1, cr, row);
                            cell = (HSSFCell)dataRow.CreateCell(c);
                            cell.SetCellFormula(formula);
                            cell.CellStyle = isOnDashboardDetailedOilingSheet ? workCellStyleSmaller : cellStyleTotalDecimal;
                        }
                        row++;
                    }

                    // dataCount is above zero from the second group on, so the spacer falls
                    // between a subtotal and the next group and never above the first group.
                    if (dataCount > 0)
                    {
                        // add a gap between the states when there is data to report
                        dataRow = (HSSFRow)sheet.CreateRow(row);
                        // Row height is in twips (1/20 point), so 100 makes a 5-point spacer row.
                        dataRow.Height = 100;
                        row++;
                    }

                    // Counting starts a new group; the county rows that follow are counted from
                    // zero in areaCount.
                    dataCount++;
                    areaCount = 0;
                    state = county.Substring(0, 2);
                    // Only MS, AL and FL switch the working styles. Any other prefix keeps the
                    // styles already in effect, which for the first group are the unfilled
                    // defaults.
                    if (sortedStates.Count > 1)
                    {
                        switch (state)
                        {
                            case "MS":
                                workCellStyle = cellStyleSummaryDashOilingDetailWithDataWhole;
                                workCellStyleBigger = cellStyleSummaryDashOilingDetailWithDataMilesWhole;
                                workCellStyleSmaller = cellStyleSummaryDashOilingDetailWithDataMilesDecimal;
                                break;
                            case "AL":
                                workCellStyle = cellStyleSummaryDashOilingDetailWithDataWhole2;
                                workCellStyleBigger = cellStyleSummaryDashOilingDetailWithDataMilesWhole2;
                                workCellStyleSmaller = cellStyleSummaryDashOilingDetailWithDataMilesDecimal2;
                                break;
                            case "FL":
                                workCellStyle = cellStyleSummaryDashOilingDetailWithDataWhole3;
                                workCellStyleBigger = cellStyleSummaryDashOilingDetailWithDataMilesWhole3;
                                workCellStyleSmaller = cellStyleSummaryDashOilingDetailWithDataMilesDecimal3;
                                break;
                        }
                    }
                }

                // add the data for this county to the sheet
                countyTotalRows.Add(row);
                // Every county row is recorded in countyTotalRows, which the overall Totals row
                // sums. Subtotal rows are never recorded, so no length is counted twice.
                areaCount++;

                // The key is known to be present from the ContainsKey check above.
                Dictionary<String, ZoneCount> zoneCounts = totalsByCounty[county];
                String totalFormula;
                String totalOiledFormula;
                if (isOnDashboardDetailedOilingSheet)
                {
                    // row + 1 turns the 0-based row into the 1-based row of an A1 reference, so
                    // row 10 gives sum(C11:H11). In the dashboard, column B sums C through H of
                    // its own row.
                    totalFormula = String.Format("sum(C{0}:H{0})", (row + 1));
                }
                else
                {
                    // In the plain layout, column B adds C through L and then takes out column K,
                    // so every column in that span except K counts.
                    totalFormula = String.Format("sum(C{0}:L{0}) - K{0}", (row + 1));
                }
                String rowData;
                if (isOnDashboardDetailedOilingSheet)
                {
                    // The trailing cell of each row sums a narrower span than column B: C to G in
                    // the dashboard and C to J in the plain layout.
                    totalOiledFormula = String.Format("sum(C{0}:G{0})", (row + 1));
                    // The dashboard passes these six category names, so the fields follow that
                    // order. The plain layout takes the method's default set. Either way, the text
                    // carries a "<NAME>" placeholder that is replaced below.
                    rowData = GetSegmentCategorizationsString(null, zoneCounts, null, new String[] { "Heavy",
                                "Moderate", "Light", "Very Light",
                                "TB Total", "NOO" });
                }
                else
                {
                    totalOiledFormula = String.Format("sum(C{0}:J{0})", (row + 1));
                    rowData = GetSegmentCategorizationsString(null, zoneCounts, null);
                }
                // When states holds one entry, only the county's readable name is shown. Otherwise
                // the two-character prefix is appended, so a county under MS reads "<name> MS".
                if (states.Count == 1)
                {
                    rowData = rowData.Replace("<NAME>", GetHumanNameOfCounty(county));
                }
                else
                {
                    rowData = rowData.Replace("<NAME>", GetHumanNameOfCounty(county) + " " + county.Substring(0, 2));
                }
                column = 0;
                dataRow = (HSSFRow)sheet.CreateRow(row);
                // Each comma-separated field becomes one cell, left to right. A field that itself
                // contained a comma would shift every later cell one column to the right.
                foreach (String value in rowData.Split(",".ToCharArray()))
                {
                    if (column == 0)
                    {
                        // The first field is written as text into column A.
                        cell = (HSSFCell)dataRow.CreateCell(column++);
                        cell.SetCellValue(value);
                        cell.CellStyle = isOnDashboardDetailedOilingSheet ? workCellStyle : cellStyleData;
                    }
                    else if (column == 1)
                    {
                        // The second field's value is not written; column B gets the row-total
                        // formula instead.
                        cell = (HSSFCell)dataRow.CreateCell(column++);
                        cell.SetCellFormula(totalFormula);
                        cell.CellStyle = isOnDashboardDetailedOilingSheet ? cellStyleSummaryDashOilingDetailTotalsDecimal : cellStyleDataRounded;
                    }
                    else if (isOnDashboardDetailedOilingSheet && column == 7 && snappingReportDataD != null &&
                        snappingReportDataD.SegmentOilingLengthsByCountyUsingMaxOiling.ContainsKey(county))
                    {
                        // In the dashboard's column H (index 7), when snapping data holds a length
                        // for this county, the cell becomes that stored number minus the sum of C
                        // through G in the same row. The number is written into the formula as
                        // text, and the field's own value is not used. With no snapping data or no
                        // entry for the county, the field falls through to the numeric branch
                        // below.
                        String nooFormula = String.Format("{0} - sum(C{1}:G{1})", snappingReportDataD.SegmentOilingLengthsByCountyUsingMaxOiling[county], row + 1);
                        cell = (HSSFCell)dataRow.CreateCell(column++);
                        cell.SetCellFormula(nooFormula);
                        cell.CellStyle = isOnDashboardDetailedOilingSheet ? cellStyleSummaryDashOilingDetailTotalsDecimal : cellStyleDataRounded;
                    }
                    else
                    {
                        cell = (HSSFCell)dataRow.CreateCell(column++);
                        // Every remaining field is parsed as a number and scaled by MetersToMiles.
                        // double.Parse throws FormatException for a field that is empty or not
                        // numeric.
                        double m = double.Parse(value) * MetersToMiles;
                        String d = m.ToString("0.0");
                        // A value that rounds to "0.0" at one decimal, such as 0.04, leaves the
                        // cell blank; 0.06 is stored. The cell still gets its style so borders
                        // stay continuous, and SUM counts the blank as zero.
                        if (d != "0.0")
                        {
                            // The full unrounded value is stored; any rounding on screen comes
                            // from the cell style.
                            cell.SetCellValue(m);
                        }
                        cell.CellStyle = isOnDashboardDetailedOilingSheet ? cellStyleSummaryDashOilingDetailTotalsDecimal : cellStyleDataRounded;
                    }
                }

                // and add the total at the end
                cell = (HSSFCell)dataRow.CreateCell(column++);
                cell.SetCellFormula(totalOiledFormula);
                cell.CellStyle = isOnDashboardDetailedOilingSheet ? cellStyleSummaryDashOilingDetailTotalsDecimal : cellStyleDataRounded;

                row++;
            }

            // dataCount above one means more than one group was started. The last group's subtotal
            // is written here, because the loop only closes a group when the next one begins. With
            // a single group no subtotal is written; the Totals row below covers it.
            if (dataCount > 1)
            {
                // close out this state's totals
                dataRow = (HSSFRow)sheet.CreateRow(row);
                cell = (HSSFCell)dataRow.CreateCell(0);
                cell.SetCellValue(state + " Totals");
                cell.CellStyle = isOnDashboardDetailedOilingSheet ? workCellStyleBigger : cellStyleTotalWhole;

                // add totals row for the state
                for (int c = 1; c <= (isOnDashboardDetailedOilingSheet ? 8 : 12); c++)
                {
                    String cr = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + c);
                    // Same range rule as in the loop: row still points at this subtotal row, so
                    // the range ends on the row just above it.
                    String formula = String.Format("sum({0}{1}:{2}{3})", cr, row - areaCount + 1, cr, row);
                    cell = (HSSFCell)dataRow.CreateCell(c);
                    cell.SetCellFormula(formula);
                    cell.CellStyle = isOnDashboardDetailedOilingSheet ? workCellStyleSmaller : cellStyleTotalDecimal;
                }

                // add a gap between the states
                row++;
                dataRow = (HSSFRow)sheet.CreateRow(row);
                // Spacer after the last subtotal, 5 points high like the others.
                dataRow.Height = 100;
                row++;
            }

            // and add the overall total
            dataRow = (HSSFRow)sheet.CreateRow(row);
            cell = (HSSFCell)dataRow.CreateCell(0);
            cell.SetCellValue("Totals");
            cell.CellStyle = isOnDashboardDetailedOilingSheet ? cellStyleSummaryDashOilingDetailTotalsWhole : cellStyleTotalWhole;
            // With no county rows, the Totals row holds only its label.
            if (countyTotalRows.Count > 0)
            {
                // column still holds the value from the last county row, so the sums run from B
                // through that row's trailing total. Each county row is taken to have the same
                // number of fields.
                for (int c = 1; c < column; c++)
                {
                    String rc = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + c);
                    String formulaRows = "";
                    foreach (int r in countyTotalRows)
                    {
                        if (formulaRows != "")
                        {
                            // countyTotalRows holds distinct values because row rises after every
                            // county, so IndexOf returns each entry's position in the list. With
                            // 31 rows, the first 30 references fill the first inner sum and the
                            // 31st opens a second one.
                            formulaRows += countyTotalRows.IndexOf(r) % 30 == 0 ? "),sum(" : ","; // an .xls function takes at most 30 arguments
                        }
                        // r + 1 converts the stored 0-based row into A1 numbering, e.g. C11 for
                        // row 10.
                        formulaRows += rc + (r + 1);
                    }
                    // The outer sum adds the inner sums. With 30 or fewer rows there is just one
                    // inner sum, so the result is sum(sum(...)).
                    String totalFormula = String.Format("sum(sum({0}))", formulaRows);
                    cell = (HSSFCell)dataRow.CreateCell(c);
                    cell.SetCellFormula(totalFormula);
                    cell.CellStyle = isOnDashboardDetailedOilingSheet ? cellStyleSummaryDashOilingDetailTotalsDecimal2 : cellStyleTotalDecimal;
                }
            }

            // Moves past the Totals row so the notes or the gap start below it.
            row++;
            if (isOnDashboardDetailedOilingSheet)
            {
                // Dashboard-only notes, each on its own row merged across A to I.
                String[] notes = { "Notes:",
                                      "1) Data do not account for shoreline oiling documented by other observers or all Stage II shoreline operations.",
                                      "2) Data reflect changes due to cleanup and natural removal on re-surveyed segments." };
                foreach (String note in notes)
                {
                    cell = (HSSFCell)sheet.CreateRow(row).CreateCell(0);
                    cell.SetCellValue(note);
                    sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row, 0, 8));
                    row++;
                }
            }

            // add a break before working on the next sheet
            row += 3;

            // add a heading for this table
            dataRow = (HSSFRow)sheet.CreateRow(row);
            // Heading for the habitat table, three blank rows below the last note or Totals row
            // because of the skip just above.
            cell = (HSSFCell)dataRow.CreateCell(0);
            if (isOnDashboardDetailedOilingSheet)
            {
                cell.SetCellValue("DETAILED BREAKDOWN OF OILING CONDITIONS - As of Last Stage III Survey");
            }
            else
            {
                // The plain layout's habitat heading has no parish or county wording.
                cell.SetCellValue("Summary by Habitat");
            }
            // Same styling and border-filling cells as the county heading.
            cell.CellStyle = isOnDashboardDetailedOilingSheet ? cellStyleSummaryDashOilingDetailColumnHeaderWrapping : cellStyleTitle;
            if (isOnDashboardDetailedOilingSheet)
            {
                for (int c = 1; c <= 8; c++)
                {
                    cell = (HSSFCell)dataRow.CreateCell(c);
                    cell.CellStyle = cellStyleSummaryDashOilingDetailMiles;
                }
            }
            sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row, 0, isOnDashboardDetailedOilingSheet ? 8 : 12));
            row++;

            // As for the county table, only the plain layout gets the miles note.
            if (!isOnDashboardDetailedOilingSheet)
            {
                dataRow = (HSSFRow)sheet.CreateRow(row);
                cell = (HSSFCell)dataRow.CreateCell(0);
                cell.SetCellValue("All lengths shown are in MILES");
                cell.CellStyle = cellStyleTitle;
                sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row, 0, isOnDashboardDetailedOilingSheet ? 8 : 12));
                row++;
            }

            // Same header call as above, with the habitat variants of the header format.
            AddXlsHeader(sheet, ref row, header, "", sector, isOnDashboardDetailedOilingSheet ? cellStyleSummaryDashOilingDetailTotalsWhole2 : cellStyleColumnHeader,
                isOnDashboardDetailedOilingSheet ? XlsHeaderFormat.SummaryHabitatDashboardDetail : XlsHeaderFormat.SummaryHabitat);

            if (isOnDashboardDetailedOilingSheet)
            {
                dataRow = (HSSFRow)sheet.CreateRow(row);
                cell = (HSSFCell)dataRow.CreateCell(0);
                cell.CellStyle = cellStyleSummaryDashOilingDetailColumnHeaderWrapping2;
                for (int c = 1; c <= 8; c++)
                {
                    cell = (HSSFCell)dataRow.CreateCell(c);
                    cell.SetCellValue("MILES");
                    cell.CellStyle = cellStyleSummaryDashOilingDetailColumnHeaderWrapping3;
                }
                // As above, column A of the header row is merged down into the units row.
                sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row - 1, row, 0, 0));
                row++;
                // Restyles column A of the third row back, as was done for the county table.
                sheet.GetRow(row - 3).GetCell(0).CellStyle = cellStyleSummaryDashOilingDetailColumnHeaderWrapping2;
            }

            // add the totals by habitat
            List<int> totalRows = new List<int>();
            // Group counters are reset so the habitat table forms its own groups.
            state = "";
            areaCount = 0;
            dataCount = 0;

            // The working styles are reset as well, so the first habitat group does not inherit
            // the fill of the last county group.
            workCellStyle = cellStyleSummaryDashOilingDetailTitle;
            workCellStyleBigger = cellStyleSummaryDashOilingDetailMiles;
            workCellStyleSmaller = cellStyleSummaryDashOilingDetailTotalsDecimal;

            // States come in sortedStates order, and within each state the habitats come in the
            // fixed order Beach, Marsh, Other.
            foreach (String s in sortedStates)
            {
                foreach (String habitat in new String[] { "Beach", "Marsh", "Other" })
                {
                    // Keys combine the state text and habitat with a comma and space, e.g. "AL,
                    // Marsh". Combinations missing from totalsByStateHabitat are skipped, and a
                    // state with none of the three starts no group.
                    String st = s + ", " + habitat;
                    if (!totalsByStateHabitat.ContainsKey(st))
                    {
                        continue;
                    }
                    // Because the outer loop runs by state, each state forms at most one group
                    // here, unlike the county table where grouping depends on adjacency.
                    if (state != s)
                    {
                        if (state != "")
                        {
                            // close out this state's totals
                            dataRow = (HSSFRow)sheet.CreateRow(row);
                            cell = (HSSFCell)dataRow.CreateCell(0);
                            cell.SetCellValue(state + " Totals");
                            cell.CellStyle = isOnDashboardDetailedOilingSheet ? workCellStyleBigger : cellStyleTotalWhole;
                            // add totals row for the state
                            for (int c = 1; c <= (isOnDashboardDetailedOilingSheet ? 8 : 12); c++)
                            {
                                String cr = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + c);
                                String formula = String.Format("sum({0}{1}:{2}{3})", cr, row - areaCount + 1, cr, row);
                                cell = (HSSFCell)dataRow.CreateCell(c);
                                cell.SetCellFormula(formula);
                                cell.CellStyle = isOnDashboardDetailedOilingSheet ? workCellStyleSmaller : cellStyleTotalDecimal;
                            }
                            row++;
                        }

                        if (dataCount > 0)
                        {
                            // add a gap between the states
                            dataRow = (HSSFRow)sheet.CreateRow(row);
                            dataRow.Height = 100;
                            row++;
                        }

                        dataCount++;
                        areaCount = 0;
                        state = s;
                        // Same style switch as for counties: MS, AL and FL each get their own
                        // filled set.
                        if (sortedStates.Count > 1)
                        {
                            switch (state)
                            {
                                case "MS":
                                    workCellStyle = cellStyleSummaryDashOilingDetailWithDataWhole;
                                    workCellStyleBigger = cellStyleSummaryDashOilingDetailWithDataMilesWhole;
                                    workCellStyleSmaller = cellStyleSummaryDashOilingDetailWithDataMilesDecimal;
                                    break;
                                case "AL":
                                    workCellStyle = cellStyleSummaryDashOilingDetailWithDataWhole2;
                                    workCellStyleBigger = cellStyleSummaryDashOilingDetailWithDataMilesWhole2;
                                    workCellStyleSmaller = cellStyleSummaryDashOilingDetailWithDataMilesDecimal2;
                                    break;
                                case "FL":
                                    workCellStyle = cellStyleSummaryDashOilingDetailWithDataWhole3;
                                    workCellStyleBigger = cellStyleSummaryDashOilingDetailWithDataMilesWhole3;
                                    workCellStyleSmaller = cellStyleSummaryDashOilingDetailWithDataMilesDecimal3;
                                    break;
                            }
                        }
                    }

                    // add the data for this area to the sheet
                    totalRows.Add(row);
                    // Recorded in totalRows for the habitat Totals row.
                    areaCount++;

                    // The key is known to be present from the check above.
                    Dictionary<String, ZoneCount> zoneCounts = totalsByStateHabitat[st];
                    String totalFormula;
                    String totalOiledFormula;
                    if (isOnDashboardDetailedOilingSheet)
                    {
                        // Row formulas match the county table, again with row + 1 for A1
                        // numbering.
                        totalFormula = String.Format("sum(C{0}:H{0})", (row + 1));
                    }
                    else
                    {
                        totalFormula = String.Format("sum(C{0}:L{0}) - K{0}", (row + 1));
                    }
                    String rowData;
                    if (isOnDashboardDetailedOilingSheet)
                    {
                        totalOiledFormula = String.Format("sum(C{0}:G{0})", (row + 1));
                        rowData = GetSegmentCategorizationsString(null, zoneCounts, null, new String[] { "Heavy",
                                "Moderate", "Light", "Very Light",
                                "TB Total", "NOO" });
                    }
                    else
                    {
                        totalOiledFormula = String.Format("sum(C{0}:J{0})", (row + 1));
                        rowData = GetSegmentCategorizationsString(null, zoneCounts, null).Replace("<NAME>", habitat);
                    }
                    // The placeholder becomes the habitat word; column A then adds the state, so a
                    // row reads e.g. "Marsh - AL".
                    rowData = rowData.Replace("<NAME>", habitat);
                    column = 0;
                    dataRow = (HSSFRow)sheet.CreateRow(row);
                    // Unlike the county table, the habitat rows have no column-H override, so
                    // every field from column C on goes through the numeric branch.
                    foreach (String value in rowData.Split(",".ToCharArray()))
                    {
                        if (column == 0)
                        {
                            cell = (HSSFCell)dataRow.CreateCell(column++);
                            // The state text comes from sortedStates, not from a county prefix.
                            cell.SetCellValue(value + " - " + state);
                            cell.CellStyle = isOnDashboardDetailedOilingSheet ? workCellStyle : cellStyleData;
                        }
                        else if (column == 1)
                        {
                            cell = (HSSFCell)dataRow.CreateCell(column++);
                            // Column B again gets the row-total formula instead of the field's
                            // value.
                            cell.SetCellFormula(totalFormula);
                            cell.CellStyle = isOnDashboardDetailedOilingSheet ? cellStyleSummaryDashOilingDetailTotalsDecimal : cellStyleDataRounded;
                        }
                        else
                        {
                            cell = (HSSFCell)dataRow.CreateCell(column++);
                            // Same conversion and blank-when-rounds-to-zero rule as in the county
                            // rows.
                            double m = double.Parse(value) * MetersToMiles;
                            String d = m.ToString("0.0");
                            if (d != "0.0")
                            {
                                cell.SetCellValue(m);
                            }
                            cell.CellStyle = isOnDashboardDetailedOilingSheet ? cellStyleSummaryDashOilingDetailTotalsDecimal : cellStyleDataRounded;
                        }
                    }

                    // and add the total at the end
                    cell = (HSSFCell)dataRow.CreateCell(column++);
                    // Trailing total of the narrower span, one column past the last field.
                    cell.SetCellFormula(totalOiledFormula);
                    cell.CellStyle = isOnDashboardDetailedOilingSheet ? cellStyleSummaryDashOilingDetailTotalsDecimal : cellStyleDataRounded;

                    row++;
                }
            }

            // Closes the last habitat group when there were at least two groups, as for counties.
            if (dataCount > 1)
            {
                // close out this state's totals
                dataRow = (HSSFRow)sheet.CreateRow(row);
                cell = (HSSFCell)dataRow.CreateCell(0);
                cell.SetCellValue(state + " Totals");
                cell.CellStyle = isOnDashboardDetailedOilingSheet ? workCellStyleBigger : cellStyleTotalWhole;

                // add totals row for the state
                for (int c = 1; c <= (isOnDashboardDetailedOilingSheet ? 8 : 12); c++)
                {
                    String cr = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + c);
                    // Covers the areaCount habitat rows directly above this subtotal row.
                    String formula = String.Format("sum({0}{1}:{2}{3})", cr, row - areaCount + 1, cr, row);
                    cell = (HSSFCell)dataRow.CreateCell(c);
                    cell.SetCellFormula(formula);
                    cell.CellStyle = isOnDashboardDetailedOilingSheet ? workCellStyleSmaller : cellStyleTotalDecimal;
                }

                // add a gap between the states
                row++;
                dataRow = (HSSFRow)sheet.CreateRow(row);
                dataRow.Height = 100;
                row++;
            }

            // and add the overall total
            dataRow = (HSSFRow)sheet.CreateRow(row);
            cell = (HSSFCell)dataRow.CreateCell(0);
            cell.SetCellValue("Totals");
            cell.CellStyle = isOnDashboardDetailedOilingSheet ? cellStyleSummaryDashOilingDetailTotalsWhole : cellStyleTotalWhole;
            // With no habitat rows, only the Totals label is written.
            if (totalRows.Count > 0)
            {
                // Unlike the county Totals row, every habitat row goes into one flat sum with no
                // grouping into inner sums.
                for (int c = 1; c < column; c++)
                {
                    String rc = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + c);
                    String formulaRows = "";
                    foreach (int r in totalRows)
                    {
                        if (formulaRows != "")
                        {
                            formulaRows += ",";
                        }
                        formulaRows += rc + (r + 1);
                    }
                    // For rows 5, 6 and 8 in column C, this gives sum(C6,C7,C9).
                    String totalFormula = String.Format("sum({0})", formulaRows);
                    cell = (HSSFCell)dataRow.CreateCell(c);
                    cell.SetCellFormula(totalFormula);
                    cell.CellStyle = isOnDashboardDetailedOilingSheet ? cellStyleSummaryDashOilingDetailTotalsDecimal2 : cellStyleTotalDecimal;
                }
            }

            // Moves past the Totals row before the notes.
            row++;
            if (isOnDashboardDetailedOilingSheet)
            {
                // Dashboard habitat notes, merged across the nine-column width.
                String[] notes = { "Notes:", "1) Marsh can include mangroves; Beach includes sand beach, shell beach, and mixed sand & shell beach.",
                                    "2) Data do not account for shoreline oiling documented by other observers or by Stage II shoreline operations.",
                                    "3) Data reflect changes due to cleanup and natural removal on re-surveyed segments." };
                foreach (String note in notes)
                {
                    cell = (HSSFCell)sheet.CreateRow(row).CreateCell(0);
                    cell.SetCellValue(note);
                    sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row, 0, 8));
                    row++;
                }
            }
            else
            {
                // Plain-layout notes listing which ESI types fall under each habitat, merged
                // across the thirteen-column width.
                String[] notes = { "Marsh = ESI type 10A, 10B, 10C, or 10D", "Beach = ESI type 3A, 3B, 4, 5, or 6A (coded as 6)", "Other = any other ESI type" };
                foreach (String note in notes)
                {
                    cell = (HSSFCell)sheet.CreateRow(row).CreateCell(0);
                    cell.SetCellValue(note);
                    sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row, 0, 12));
                    row++;
                }
            }
        }

        /// <summary>
        /// Returns a new style added to the workbook on every call. isHeader centers text
        /// horizontally, a null font keeps the workbook default, and a backgroundColor of -1 means
        /// no fill. Any other backgroundColor is used as a palette index for a solid fill.
        /// formatAsNumber only turns on text wrapping and sets no number format; callers assign
        /// DataFormat themselves.
        /// </summary>
        private HSSFCellStyle CreateCellStyle(HSSFWorkbook workbook, bool isHeader, bool hasBorder, HSSFFont font = null, short backgroundColor = -1, bool formatAsNumber = false)
        {
            HSSFCellStyle cellStyle = (HSSFCellStyle)workbook.CreateCellStyle();
            if (isHeader)
            {
                cellStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            }
            // Vertical centering applies to every style, header or not.
            cellStyle.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
            if (hasBorder)
            {
                // AddCellStyleBorders is applied only when hasBorder is true.
                AddCellStyleBorders(cellStyle);
            }
            if (font != null)
            {
                cellStyle.SetFont(font);
            }
            if (backgroundColor != -1)
            {
                // A solid pattern is needed because Excel paints a cell's foreground color only
                // through a fill pattern; setting the color alone shows nothing.
                cellStyle.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
                cellStyle.FillForegroundColor = backgroundColor;
            }
            if (formatAsNumber)
            {
                // This flag only controls wrapping; the resulting style has no number format of
                // its own.
                cellStyle.WrapText = true;
            }
            return cellStyle;
        }
    }
}
