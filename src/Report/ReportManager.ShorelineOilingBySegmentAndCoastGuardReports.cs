/*
 * Builds shoreline oiling reports from the shared sortedSegments list.
 * WriteShorelineOilingBySegmentReport makes one pass over the segments and asks
 * GetCategoriesForSegment for each segment's oiled lengths per category. It passes that result to
 * GetSegmentCategorizationsString several times: once for the row text and once for each
 * running-total dictionary. After the loop, those dictionaries drive the summary sections, the
 * summary sheets, a CSV copy of the main sheet and a DBF file for mapping. The Coast Guard summary
 * writes one sheet for each of three days, summing meters per four-character op-div key and
 * converting to miles as it writes. The Big Five writer produces one sheet.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using SocialExplorer.IO.FastDBF;

namespace Report
{
	public partial class ReportManager
	{
        /// <summary>
        /// Writes the XLS workbook, the CSV copy in the "CSV" subfolder and then the DBF file, and
        /// returns a summary whose Totals hold the category lengths of every segment that was not
        /// skipped. The XLS goes to outputPath, or to its "other XLS" subfolder when
        /// putInOtherSubfolder is set.
        /// </summary>
        OilingSummaryLine WriteShorelineOilingBySegmentReport(
                                                   string reportTitle,
                                                   string sector,
                                                   ReportType rType,
                                                   DateTime noEarlierThanDate,
                                                   DateTime noLaterThanDate,
                                                   bool includeUnsurveyedSegments,
                                                   string outputPath,
                                                   string outputFileName,
                                                   bool putInOtherSubfolder)
		{

		    // ols.Totals is summed inside the segment loop, so the caller receives totals that
		    // match the rows written.
		    OilingSummaryLine ols = new OilingSummaryLine();

            ReportForm.AddOutputText("creating report " + reportTitle);

		    // These two arrays run in parallel: index i of the title array labels index i of the
		    // factor array. AppendTotalsLine multiplies lengths by the factor, so the first entry,
		    // 1, leaves meters unchanged.
		    string[] distUnitsTitle = { "m", "km", "mi" };
		    double[] distUnitsDivisor = { 1d, MetersToKilometers, MetersToMiles };

			HSSFWorkbook workbook = new HSSFWorkbook();
		    InitializeWorkbook(workbook);
            HSSFDataFormat format = (HSSFDataFormat)workbook.CreateDataFormat();

		    HSSFSheet sheetSummaryByStateAndOpDiv = null;
		    HSSFSheet sheetMobileAdditionalSummary = null;
		    // Only SegmentsMostRecent gets the two extra sheets. They are created before the main
		    // sheet, which puts them at indices 0 and 1 and the main sheet at index 2, as
		    // SetActiveSheet(2) relies on further down.
		    if (rType == ReportType.SegmentsMostRecent)
		    {
		        sheetSummaryByStateAndOpDiv = (HSSFSheet)workbook.CreateSheet("Summary By State & Op-Div");	//first sheet is different from all the others
		        sheetMobileAdditionalSummary = (HSSFSheet)workbook.CreateSheet("Mobile Additional Summary");	//second sheet is also different
            }

		    HSSFSheet sheet = (HSSFSheet)workbook.CreateSheet("ShorelineOilingBySegment");
		    string timestamp = DateTime.Now.ToString("dd-MMM-yyyy HH:mm");

		    // Holds the CSV text. Each line is appended alongside the matching main-sheet row, so
		    // the CSV mirrors that sheet's detail rows without any formatting.
		    StringBuilder sbBigSheet = new StringBuilder();

			HSSFFont fontTitle = (HSSFFont)workbook.CreateFont();			//CL-49
			fontTitle.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;	//CL-49

            HSSFCellStyle styleTitle = CreateCellStyle(		//CL-49
                                    workbook,
                                    isHeader: true,
                                    hasBorder: false,
                                    font: null,
                                    backgroundColor: -1,
                                    formatAsNumber: false);

            HSSFCellStyle styleHeader = CreateCellStyle(		//CL-49
                                    workbook,
                                    isHeader: true,
                                    hasBorder: true,
                                    font: null,
                                    backgroundColor: HSSFColor.LightCornflowerBlue.Index,
                                    formatAsNumber: true);

            HSSFCellStyle styleDetail = CreateCellStyle(		//CL-49
                                    workbook,
                                    isHeader: false,
                                    hasBorder: true,
                                    font: null,
                                    backgroundColor: -1,
                                    formatAsNumber: false);

            // Matches styleDetail except for the "0.0" number format set below. It is used for
            // non-integer subsheet values and for the mile figures in the op-div summary.
            HSSFCellStyle styleDetailZeroPts = CreateCellStyle(		//CL-49
                                    workbook,
                                    isHeader: false,
                                    hasBorder: true,
                                    font: null,
                                    backgroundColor: -1,
                                    formatAsNumber: false);
            styleDetailZeroPts.DataFormat = format.GetFormat("0.0");

            HSSFCellStyle styleTotals = CreateCellStyle(		//CL-49
                                    workbook,
                                    isHeader: false,
                                    hasBorder: true,
                                    font: fontTitle,
                                    backgroundColor: HSSFColor.LightCornflowerBlue.Index,
                                    formatAsNumber: false);

            // Totals style that keeps one decimal place and fills its background solid.
            HSSFCellStyle styleTotalsPts = CreateCellStyle(		//CL-49
                                    workbook,
                                    isHeader: false,
                                    hasBorder: true,
                                    font: fontTitle,
                                    backgroundColor: HSSFColor.LightCornflowerBlue.Index,
                                    formatAsNumber: false);
            styleTotalsPts.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
            styleTotalsPts.DataFormat = format.GetFormat("0.0");

		    HSSFRow row;
		    HSSFCell cell;
			// Zero-based index of the next free row on the main sheet. Each CreateRow(numRows++)
			// claims one row.
			int numRows = 0;

		    sbBigSheet.Append(reportTitle + "\r\n");
            // The title is merged across columns 0 to 13, which span the 14 fields of the header
            // string below.
            cell = (HSSFCell)sheet.CreateRow(numRows++).CreateCell(0);
		    cell.SetCellValue(reportTitle);
            cell.CellStyle = styleTitle;
            sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(0, 0, 0, 13));

			string metersLine = "All lengths shown are in METERS";
		    sbBigSheet.Append(metersLine + "\r\n");
            cell = (HSSFCell)sheet.CreateRow(numRows++).CreateCell(0);
		    cell.SetCellValue(metersLine);
            cell.CellStyle = styleTitle;
            sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(1, 1, 0, 13));

		    // The field order here has to match the comma-separated fields built by
		    // GetSegmentCategorizationsString, because the code writes cells by position.
		    string header = "Segment,Segment Length,Heavy,Moderate,Light,Very Light,Heavy TB,Moderate TB,Light TB,Negligible TB,TB Total,NOO,Survey Date,ESI Type";
			sbBigSheet.Append(header + "\r\n");			//CL-34a

			int cellNum = 0;
            // AddXlsHeader advances numRows past the header rows. The freeze pane then keeps the
            // top four rows (title, units line and header) visible while scrolling.
            AddXlsHeader(sheet, ref numRows, header, "", sector, styleHeader, XlsHeaderFormat.Standard);
		    sheet.CreateFreezePane(0, 4, 0, 4);

			// The dictionary names do not match their keys, so go by the code. The second
			// dictionary is keyed by the four-character op-div prefix, the next by "first two
			// characters, habitat", the one after by habitat alone, and summaryTotalsByState by
			// the full op-div string.
			Dictionary<string, ZoneCount> summaryTotalsOilingBySegment = new Dictionary<string, ZoneCount>();	// (category_abbreviation, ZoneCount) - sum over all segments of summario TB/NOO category amounts
			Dictionary<string, Dictionary<string, ZoneCount>> summaryTotalsByObStateAndOpDiv = new Dictionary<string, Dictionary<string, ZoneCount>>();	// (ObState, (category_abbreviation, ZoneCount)) - sum over all segments of summario TB/NOO category amounts
            Dictionary<string, Dictionary<string, ZoneCount>> summaryTotalsByCountyAndHabitat = new Dictionary<string, Dictionary<string, ZoneCount>>();	//CL-27
            Dictionary<string, Dictionary<string, ZoneCount>> summaryTotalsByStateShoreTypeAndCounty = new Dictionary<string, Dictionary<string, ZoneCount>>();	//CL-48
            Dictionary<string, Dictionary<string, ZoneCount>> summaryTotalsByState = new Dictionary<string, Dictionary<string, ZoneCount>>();	//CL-31
            double totalSegmentLength = 0;
            // An empty string means no subsheet has been started yet. A real prefix is always four
            // characters, so it can never equal this value.
            string lastSubsheet = "";
			int segmentsInSubsheet = 0;
			HSSFSheet subsheet = null;
			// Despite its name, this is the next free row on the current subsheet. Its final value
			// is where AddXlsTotals writes that sheet's totals.
			int subsheetTotalsStartRow = 0;
            HSSFRow subsheetRow = null;

			// A new subsheet starts whenever the four-character prefix changes from the previous
			// segment. Segments that share a prefix therefore have to be adjacent in
			// sortedSegments, or a second sheet with the same name would be attempted.
			foreach (Segment seg in sortedSegments)					// CL-31 - write subsheets sorted by obnum
			{
				string opDiv = GetOpDivFromSegment(seg);				// CL-31
				// Substring(0, 4) needs an op-div of at least four characters, otherwise it
				// throws.
				string bigSheetOpDiv = GetOpDivFromSegment(seg).Substring(0, 4);		// CL-31
				if (bigSheetOpDiv != lastSubsheet)				// --- CL-31 start new subsheet
				{
					if (lastSubsheet != "")						// finish off last subsheet
					{
					    // A subsheet can end up empty when every one of its segments was skipped
					    // as unsurveyed. Such a sheet is deleted instead of being given totals.
					    if (segmentsInSubsheet == 0)
					    {
                            workbook.RemoveSheetAt(workbook.GetSheetIndex(subsheet));		// CL-34 - remove sheets that contain nothing
					    }
						else
					    {
							AddXlsTotals(subsheet, subsheetTotalsStartRow, styleTotals, styleTotalsPts, distUnitsTitle, distUnitsDivisor);	// CL-49

						}
					}
					// The new subsheet repeats the main sheet's title, units line, header and
					// freeze pane, so detail rows start at the same row index on both.
					subsheetTotalsStartRow = 0;
					lastSubsheet = bigSheetOpDiv;
					subsheet = (HSSFSheet)workbook.CreateSheet(bigSheetOpDiv);	// prepare for a new subsheet
					segmentsInSubsheet = 0;							// CL-34 - not all subsheets will contain rows

				    cell = (HSSFCell)subsheet.CreateRow(subsheetTotalsStartRow++).CreateCell(0);
				    cell.SetCellValue(bigSheetOpDiv + " Only - " + reportTitle);
                    cell.CellStyle = styleTitle;
                    subsheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(0, 0, 0, 13));

				    cell = (HSSFCell)subsheet.CreateRow(subsheetTotalsStartRow++).CreateCell(0);
				    cell.SetCellValue("All lengths shown are in METERS");
                    cell.CellStyle = styleTitle;
                    subsheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(1, 1, 0, 13));

                    AddXlsHeader(subsheet, ref subsheetTotalsStartRow, header, "", sector, styleHeader, XlsHeaderFormat.Standard);
                    subsheet.CreateFreezePane(0, 4, 0, 4);
				}																				// --- CL-31 end start new subsheet

			    Dictionary<string, ZoneCount> oiledSpan;
			    string primaryCategory, notes;
			    DateTime lastDate;
                string tarBallWeathering, primaryESIType, majorityESIType;
                // The out value lastDate comes back as DateTime.MinValue when the segment has no
                // survey that qualifies in the date window. The check further down uses that value
                // to skip the segment.
                oiledSpan = 
                    GetCategoriesForSegment(seg, rType, noEarlierThanDate, noLaterThanDate, out primaryCategory, out lastDate, out notes, out tarBallWeathering,
                                            out majorityESIType, out primaryESIType);
                if (primaryCategory == "")
				{
					//CL-14 begin
					primaryCategory = "Undefined";
					//CL-14 end
				}
                if (majorityESIType == "<none>") majorityESIType = "";

			    // This skip happens before any totals are added, so an excluded segment affects no
			    // row and no dictionary. A subsheet may already have been created for it, though.
			    if (lastDate == DateTime.MinValue && !includeUnsurveyedSegments)					// CL-16
			        continue;

			    totalSegmentLength += seg.Total_length;

			    // Returns the row text and also adds this segment's spans into the dictionary
			    // passed in. The first field is the segment name and the rest are numbers.
			    string totals = GetSegmentCategorizationsString(seg, oiledSpan, summaryTotalsOilingBySegment);

                string habitat;
                // Each summary dictionary gets an empty inner dictionary the first time a key
                // appears. The same oiledSpan is then added into it, so one segment counts once in
                // every grouping.
                if (!summaryTotalsByObStateAndOpDiv.ContainsKey(bigSheetOpDiv))
                    summaryTotalsByObStateAndOpDiv[bigSheetOpDiv] = new Dictionary<string, ZoneCount>();
			    GetSegmentCategorizationsString(seg, oiledSpan, summaryTotalsByObStateAndOpDiv[bigSheetOpDiv]);	// CL-31

                habitat = GetHabitatNameFromESIType(majorityESIType);												//CL-27 - create sheet for this new Habitat type
                if (!summaryTotalsByStateShoreTypeAndCounty.ContainsKey(habitat))
					summaryTotalsByStateShoreTypeAndCounty[habitat] = new Dictionary<string, ZoneCount>();
				GetSegmentCategorizationsString(seg, oiledSpan, summaryTotalsByStateShoreTypeAndCounty[habitat]);		//CL-27, CL-48

                // Key is the first two characters of the four-character prefix, then ", ", then
                // the habitat name derived from the majority ESI type.
                string objStateHabState = bigSheetOpDiv.Substring(0, 2) + ", " + habitat;								//CL-31
                if (!summaryTotalsByCountyAndHabitat.ContainsKey(objStateHabState))								//CL-31
                    summaryTotalsByCountyAndHabitat[objStateHabState] = new Dictionary<string, ZoneCount>();
			    GetSegmentCategorizationsString(seg, oiledSpan, summaryTotalsByCountyAndHabitat[objStateHabState]);	// CL-31

			    if (!summaryTotalsByState.ContainsKey(opDiv))
                    summaryTotalsByState[opDiv] = new Dictionary<string, ZoneCount>();
                GetSegmentCategorizationsString(seg, oiledSpan, summaryTotalsByState[opDiv]);					// CL-31

			    GetSegmentCategorizationsString(seg, oiledSpan, ols.Totals);			// CL-65

                sbBigSheet.Append(totals);									//CL-34a
				cellNum = 0;
                row = (HSSFRow)sheet.CreateRow(numRows++);
                // The same values go to the main sheet and the current subsheet in the same
                // columns. segmentsInSubsheet records that this subsheet is no longer empty.
                subsheetRow = (HSSFRow)subsheet.CreateRow(subsheetTotalsStartRow++);
                segmentsInSubsheet++;
				// Splitting on commas assumes no field contains a comma. Every field after the
				// first is read with double.Parse, which uses the current culture.
				foreach (string val in totals.Split(",".ToCharArray()))
				{
					if (cellNum == 0)
					{
					    cell = (HSSFCell)row.CreateCell(cellNum);
					    cell.SetCellValue(val);
                        cell.CellStyle = styleDetail;
					    cell = (HSSFCell)subsheetRow.CreateCell(cellNum++);
					    cell.SetCellValue(val);
                        cell.CellStyle = styleDetail;
					}
					else
					{
						double numVal = double.Parse(val);
					    cell = (HSSFCell)row.CreateCell(cellNum);
						cell.SetCellValue(numVal);	//CL-29
                        cell.CellStyle = styleDetail;
					    cell = (HSSFCell)subsheetRow.CreateCell(cellNum++);
						cell.SetCellValue(numVal);	//CL-29
                        // Only the subsheet switches style on the value: 12.5 fails the integer
                        // test and gets the "0.0" style, while 12 keeps styleDetail. The main
                        // sheet always uses styleDetail.
                        cell.CellStyle = (numVal == (int)numVal ? styleDetail : styleDetailZeroPts);
					}
				}
                // Completes the CSV line with the survey date and the ESI type, quoted if it
                // contains a comma. The spreadsheet cells that follow get the unquoted values.
                string surveyDate = (lastDate != DateTime.MinValue ? lastDate.ToString("dd-MMM-yyyy") : "Not Surveyed");
                string rcStr = String.Format("{0},{1}", surveyDate, QuoteIfContainsComma(majorityESIType));
                sbBigSheet.AppendFormat("," + rcStr + "\r\n");					//CL-34a
				foreach (string val in new string[] { surveyDate, majorityESIType })
				{
				    cell = (HSSFCell)row.CreateCell(cellNum);
				    cell.SetCellValue(val);
                    cell.CellStyle = styleDetail;
				    cell = (HSSFCell)subsheetRow.CreateCell(cellNum++);
				    cell.SetCellValue(val);
                    cell.CellStyle = styleDetail;
                }
			}				// end foreach (Segment seg in sortedSegments)			CL-31

			// The last subsheet is never closed inside the loop, so it is either removed or given
			// totals here, in the same way.
			if (lastSubsheet != "")						// finish off last subsheet
			{
                if (segmentsInSubsheet == 0)
                    workbook.RemoveSheetAt(workbook.GetSheetIndex(subsheet));		// CL-34 - remove sheets that contain nothing
                else
                    AddXlsTotals(subsheet, subsheetTotalsStartRow, styleTotals, styleTotalsPts, distUnitsTitle, distUnitsDivisor);	// CL-49
			}

            //CL-29 begin
            for (int i = 0; i < distUnitsTitle.Length; i++)
                AppendTotalsLine(sbBigSheet, distUnitsTitle[i], distUnitsDivisor[i], totalSegmentLength, summaryTotalsOilingBySegment);	//CL-34
            // The main-sheet totals block starts at the first row after the detail rows. The
            // numRows += 6 below leaves room for it plus a gap.
            AddXlsTotals(sheet, numRows, styleTotals, styleTotalsPts, distUnitsTitle, distUnitsDivisor);	// CL-49

            numRows += 6;

			// With false, this writes the habitat and county sections onto the main sheet and
			// advances numRows past them.
			AddTotalsByCountyAndHabitat(false, workbook, sheet, header, ref numRows, sector, 
                                        summaryTotalsByObStateAndOpDiv, summaryTotalsByStateShoreTypeAndCounty, summaryTotalsByCountyAndHabitat, 
                                        styleTitle, styleHeader, styleDetail, styleDetailZeroPts, styleTotals, styleTotalsPts);			//CL-48

            //CL-29 end

			numRows += 3;
		    cell = (HSSFCell)sheet.CreateRow(numRows).CreateCell(0);
		    cell.SetCellValue("Summary by Operational Division");
            cell.CellStyle = styleTitle;
            sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(numRows, numRows, 0, 12));
			
			numRows++;
		    cell = (HSSFCell)sheet.CreateRow(numRows).CreateCell(0);
		    cell.SetCellValue("All lengths shown are in MILES");
            cell.CellStyle = styleTitle;
            sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(numRows, numRows, 0, 12));
			
			numRows++;
            AddXlsHeader(sheet, ref numRows, header, "", sector, styleHeader, XlsHeaderFormat.SummaryOpDiv);	// CL-31

			// rowCount counts only op-divs that have totals. The totals row below uses it to find
			// where the op-div rows begin.
			int rowCount = 0;
			foreach (string name in sortedOpDivNames)		// CL-31
			{
			    // Op-divs in sortedOpDivNames that had no included segment are skipped, so they
			    // get no row.
			    if (!summaryTotalsByState.ContainsKey(name))
				    continue;

				rowCount++;
				Dictionary<string, ZoneCount> counts = summaryTotalsByState[name];
				// Excel rows are 1-based, so the zero-based row 40 becomes "sum(C41:L41) - K41".
				// Column B sums columns C through L but leaves out K, the TB Total column. The
				// second formula sums columns C through J only.
				string formula = string.Format("sum(C{0}:L{0}) - K{0}", (numRows + 1).ToString());	//+1 because Excel rows are 1-biased
				string formula2 = string.Format("sum(C{0}:J{0})", (numRows + 1).ToString());	//+1 because Excel rows are 1-biased
				// A null segment makes GetSegmentCategorizationsString build the row from counts
				// alone. The "<NAME>" placeholder is then replaced with the op-div name.
				string totals = GetSegmentCategorizationsString(null, counts, null).Replace("<NAME>", name);
				cellNum = 0;
                row = (HSSFRow)sheet.CreateRow(numRows++);
				foreach (string val in totals.Split(",".ToCharArray()))
				{
					if (cellNum == 0)
					{
					    cell = (HSSFCell)row.CreateCell(cellNum++);
					    cell.SetCellValue(val);
                        cell.CellStyle = styleDetail;
					}
					else
					if (cellNum == 1)
					{
					    // Column 1 gets the formula, so the length field from the string is not
					    // used here.
					    cell = (HSSFCell)row.CreateCell(cellNum++);
					    cell.SetCellFormula(formula);
                        cell.CellStyle = styleDetailZeroPts;
					}
					else
					{
					    cell = (HSSFCell)row.CreateCell(cellNum++);
                       // The summary's units line says MILES, so each stored meter value is
                       // converted here.
                       cell.SetCellValue(double.Parse(val) * MetersToMiles);
                        cell.CellStyle = styleDetailZeroPts;
					}
				}
			    // The formula2 cell is placed in the column right after the last field of the
			    // string.
			    cell = (HSSFCell)row.CreateCell(cellNum++);
			    cell.SetCellFormula(formula2);
                cell.CellStyle = styleDetailZeroPts;
			}
		    row = (HSSFRow)sheet.CreateRow(numRows);
		    cell = (HSSFCell)row.CreateCell(0);
		    cell.SetCellValue("Totals");
            cell.CellStyle = styleTotals;
		    // The totals row is only given formulas when sortedCounties is non-empty, even though
		    // the rows above come from sortedOpDivNames.
		    if (sortedCounties.Count > 0)
		    {
		        // Columns 1 to 12 are columns B to M, because the header has 14 fields. The letter
		        // is worked out as an offset from "A", which only holds up to column Z.
		        for (int c = 1; c < header.Split(",".ToCharArray()).Length - 1; c++)
		        {
		            string cellNumStr = Char.ConvertFromUtf32(Char.ConvertToUtf32("A", 0) + c);	// Excel uses letters for some reason
		            // Example: with rowCount 3 and op-div rows at zero-based rows 20 to 22,
		            // numRows is 23, so the formula is sum(B21:B23).
		            string formula = String.Format("sum({0}{1}:{2}{3})", cellNumStr, (numRows - rowCount + 1).ToString(), cellNumStr, numRows.ToString());
		            cell = (HSSFCell)row.CreateCell(c);
		            cell.SetCellFormula(formula);
                    cell.CellStyle = styleTotalsPts;
		        }
		    }
		    numRows++;

			// Only exists for SegmentsMostRecent. Its row counter restarts at 0 because this is a
			// separate sheet.
			if (sheetSummaryByStateAndOpDiv != null)
			{
				numRows = 0;
			    cell = (HSSFCell)sheetSummaryByStateAndOpDiv.CreateRow(numRows).CreateCell(0);
			    cell.SetCellValue("Segment lengths surveyed on " + noLaterThanDate.ToString("dd-MMM-yyyy") + " and to-date totals");
                cell.CellStyle = styleTitle;
                sheetSummaryByStateAndOpDiv.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(numRows, numRows, 0, 7));
				numRows++;
			    cell = (HSSFCell)sheetSummaryByStateAndOpDiv.CreateRow(numRows).CreateCell(0);
			    cell.SetCellValue("All lengths shown are in KILOMETERS unless otherwise indicated");
                cell.CellStyle = styleTitle;
                sheetSummaryByStateAndOpDiv.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(numRows, numRows, 0, 7));
				numRows++;

			    // Each state gets a fresh dictionary for AddDayAndToDateTotalsByStateOpDivToXls to
			    // fill. The row reached after each state's block is recorded, and the grand totals
			    // call receives both the rows and the dictionaries.
			    List<int> cumulativeRowIndices = new List<int>();
			    Dictionary<string, Dictionary<string, ZoneCount>> summaryTotalsByStateAndOpDiv = new Dictionary<string, Dictionary<string, ZoneCount>>();

				foreach(string obState in sortedStates)
				{
					summaryTotalsByStateAndOpDiv[obState] = new Dictionary<string, ZoneCount>();
					AddDayAndToDateTotalsByStateOpDivToXls(	sheetSummaryByStateAndOpDiv, header, obState, sector, ref numRows, noLaterThanDate, summaryTotalsByStateAndOpDiv[obState],
                                                            styleHeader, styleDetail, styleDetailZeroPts, styleTotals, styleTotalsPts);
				    cumulativeRowIndices.Add(numRows);
				    numRows++;
				}
				AddXlsDayAndToDateGrandTotals(sheetSummaryByStateAndOpDiv, ref numRows, noLaterThanDate, header, sector, cumulativeRowIndices, summaryTotalsByStateAndOpDiv,
                                                            styleTitle, styleHeader, styleTotals, styleTotalsPts);
			}
           
			if (sheetMobileAdditionalSummary != null)
			{
				numRows = 0;
				// Calls the same routine as for the main sheet, but with true, and writes the
				// totals already gathered onto the second sheet.
				AddTotalsByCountyAndHabitat(true, workbook, sheetMobileAdditionalSummary, header, ref numRows, sector, 
                                                                summaryTotalsByObStateAndOpDiv, summaryTotalsByStateShoreTypeAndCounty, summaryTotalsByCountyAndHabitat, 
                                                                styleTitle, styleHeader, styleDetail, styleDetailZeroPts, styleTotals, styleTotalsPts);			//CL-48
			}

			//CL-34a - Write .CSV file identical to XLS file but with ALL formatting and extraneous fields removed
		    Directory.CreateDirectory(Path.Combine(outputPath, "CSV"));
		    // The CSV keeps outputFileName unchanged. The XLS name below swaps ".csv" for ".xls".
		    File.WriteAllText(Path.Combine(Path.Combine(outputPath, "CSV"), outputFileName), sbBigSheet.ToString());

			//CL-16 begin
		    string xlsOutputFile = Path.Combine(outputPath, outputFileName.Replace(".csv", ".xls"));	// CL-64
			if (putInOtherSubfolder)
			{
			    xlsOutputFile = Path.Combine(Path.Combine(outputPath, "other XLS"), outputFileName.Replace(".csv", ".xls"));
			}
		    using (FileStream file = new FileStream(xlsOutputFile, FileMode.Create))
		    {
				if (rType == ReportType.SegmentsMostRecent)
				{
                    // Index 2 is the main sheet only when the two summary sheets were created,
                    // which is why this is limited to SegmentsMostRecent.
                    workbook.SetActiveSheet(2);
				}
			    workbook.Write(file);
		    }
			//CL-16 end

			WriteShorelineOilingBySegmentForMappingReport(reportTitle, rType, noEarlierThanDate, noLaterThanDate,	// CL-41
														  includeUnsurveyedSegments, outputPath, outputFileName);

            return ols;
		}

        /// <summary>
        /// Builds scaled copies so the totals passed in stay in meters for the next unit. Zone
        /// counts are copied and only lengths are multiplied. With factor 1 and a total length of
        /// 1234.5, "&lt;LENGTH&gt;" becomes "1234.50".
        /// </summary>
        private void AppendTotalsLine(StringBuilder sb, string unitTitle, double factor, double totalSegmentLength, Dictionary<string, ZoneCount> totals)
        {
            Dictionary<string, ZoneCount> scaledTotals = new Dictionary<string, ZoneCount>();
            foreach (string category in totals.Keys)
                scaledTotals[category] = new ZoneCount { NumZones = totals[category].NumZones, TotalLength = totals[category].TotalLength * factor };

            sb.Append(GetSegmentCategorizationsString(null, scaledTotals, null)
                .Replace("<NAME>", "Totals (" + unitTitle + ")")
                .Replace("<LENGTH>", (totalSegmentLength * factor).ToString("0.00")) + "\r\n");
        }

        /// <summary>
        /// Writes one DBF record per segment that is not skipped, with fixed column widths. Segment
        /// name is 16 characters and length is 10 digits with 2 decimals.
        /// </summary>
        private void WriteShorelineOilingBySegmentForMappingReport(string reportTitle, ReportType rType, DateTime noEarlierThanDate, DateTime noLaterThanDate,
                                                                   bool includeUnsurveyedSegments, string outputPath, string outputFileName)
        {
            ReportForm.AddOutputText("creating report " + reportTitle + " for mapping");

            Directory.CreateDirectory(Path.Combine(outputPath, "DBF"));
            DbfFile dbf = new DbfFile();
            // Replace swaps every "csv" in the file name, not only the extension.
            dbf.Open(Path.Combine(Path.Combine(outputPath, "DBF"), outputFileName.Replace("csv", "dbf")), FileMode.Create);
            dbf.Header.AddColumn(new DbfColumn("DivSegName", DbfColumn.DbfColumnType.Character, 16, 0));
            dbf.Header.AddColumn(new DbfColumn("SegLength", DbfColumn.DbfColumnType.Number, 10, 2));
            dbf.Header.AddColumn(new DbfColumn("SurvDate", DbfColumn.DbfColumnType.Date));
            dbf.Header.AddColumn(new DbfColumn("OilingCat", DbfColumn.DbfColumnType.Character, 20, 0));
            dbf.Header.AddColumn(new DbfColumn("OilCatCode", DbfColumn.DbfColumnType.Character, 12, 0));
            dbf.Header.AddColumn(new DbfColumn("ESIType", DbfColumn.DbfColumnType.Character, 10, 0));

            foreach (Segment seg in sortedSegments)
            {
                string primaryCategory, notes, tarBallWeathering, majorityESIType, primaryESIType;
                DateTime surveyDate;
                GetCategoriesForSegment(seg, rType, noEarlierThanDate, noLaterThanDate, out primaryCategory, out surveyDate,
                                        out notes, out tarBallWeathering, out majorityESIType, out primaryESIType);
                if (surveyDate == DateTime.MinValue && !includeUnsurveyedSegments)
                    continue;

                DbfRecord dbfRecord = new DbfRecord(dbf.Header);
                // Lets FastDBF truncate values with more decimals than the column allows.
                // Total_length.ToString() can produce more than the two declared decimals.
                dbfRecord.AllowDecimalTruncate = true;
                dbfRecord[0] = GetOpDivAndSegNameFromSegment(seg);
                dbfRecord[1] = seg.Total_length.ToString();
                // Unsurveyed segments, written only when includeUnsurveyedSegments is set, get an
                // empty date field.
                dbfRecord[2] = surveyDate == DateTime.MinValue ? "" : surveyDate.ToString("MM/dd/yyyy");
                dbfRecord[3] = SimplifyTBUndeterminedValues(primaryCategory);
                dbfRecord[4] = MapCategorizationToCode(primaryCategory);
                dbfRecord[5] = majorityESIType == "<none>" ? "" : majorityESIType;
                dbf.Write(dbfRecord, true);
            }

            dbf.Close();
        }

        /// <summary>
        /// Writes one sheet each for date, the day before and the day before that. Each sheet
        /// recomputes its figures from all segments as of its own date.
        /// </summary>
        private void WriteCoastGuardStateCountySummary(string sector, DateTime date, string outputFilePath)
		{
			ReportForm.AddOutputText("creating survey summary for Coast Guard");
		    HSSFWorkbook workbook = new HSSFWorkbook();
		    InitializeWorkbook(workbook);
		    HSSFDataFormat format = (HSSFDataFormat)workbook.CreateDataFormat();

		    HSSFFont font = (HSSFFont)workbook.CreateFont();
		    font.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;

		    HSSFPalette pal = workbook.GetCustomPalette();
		    // Redefines the palette's Rose slot with a custom color. Every style below that uses
		    // HSSFColor.Rose.Index picks up this color.
		    pal.SetColorAtIndex(HSSFColor.Rose.Index, (byte)252, (byte)213, (byte)180);

			for (int i = 0; i < 3; i++)
			{
			    AddCoastGuardStateCountySummarySheet(workbook, format, font, sector, date);
			    date -= TimeSpan.FromDays(1);
			}

            using (FileStream file = new FileStream(outputFilePath, FileMode.Create))
            {
                workbook.Write(file);
            }
		}

        /// <summary>
        /// Column widths are in units of 1/256 of a character, so 256 * 18 gives each of the four
        /// columns 18 characters.
        /// </summary>
        private void AddCoastGuardStateCountySummarySheet(HSSFWorkbook workbook, HSSFDataFormat format, HSSFFont boldFont, string sector, DateTime date)
		{
		    const int numCols = 4;
		    HSSFSheet sheet = (HSSFSheet)workbook.CreateSheet("CG Summary " + date.ToString("dd-MMM-yyyy"));
		    for (int i = 0; i < numCols; i++)
		    {
                sheet.SetColumnWidth(i, 256 * 18);
		    }

            HSSFCellStyle summaryTitleStyle = CreateCellStyle(workbook, isHeader: true, hasBorder: true, font: boldFont, backgroundColor: -1, formatAsNumber: false);
            HSSFCellStyle detailTitleStyle = CreateCellStyle(workbook, isHeader: true, hasBorder: false, font: boldFont, backgroundColor: HSSFColor.LightGreen.Index, formatAsNumber: false);
            HSSFCellStyle stateTitleStyle = CreateCellStyle(workbook, isHeader: false, hasBorder: false, font: boldFont, backgroundColor: HSSFColor.Rose.Index, formatAsNumber: false);
            stateTitleStyle.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Bottom;
            HSSFCellStyle detailLeftStyle = CreateCellStyle(workbook, isHeader: false, hasBorder: true, font: null, backgroundColor: HSSFColor.LightYellow.Index, formatAsNumber: false);
            HSSFCellStyle detailCenterStyle = CreateCellStyle(workbook, isHeader: true, hasBorder: true, font: null, backgroundColor: HSSFColor.LightYellow.Index, formatAsNumber: true);
            HSSFCellStyle detailRightStyle = CreateCellStyle(workbook, isHeader: false, hasBorder: true, font: null, backgroundColor: -1, formatAsNumber: false);
            HSSFCellStyle detailRightNumberStyle = CreateCellStyle(workbook, isHeader: true, hasBorder: true, font: null, backgroundColor: -1, formatAsNumber: false);
            detailRightNumberStyle.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");
            HSSFCellStyle tableTotalsStyle = CreateCellStyle(workbook, isHeader: false, hasBorder: true, font: boldFont, backgroundColor: HSSFColor.Rose.Index, formatAsNumber: false);
            tableTotalsStyle.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
            tableTotalsStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Right;
            HSSFCellStyle tableTotalsNumberStyle = CreateCellStyle(workbook, isHeader: true, hasBorder: true, font: boldFont, backgroundColor: HSSFColor.Rose.Index, formatAsNumber: false);
            tableTotalsNumberStyle.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");

			// All three dictionaries hold meters and are keyed by the four-character op-div
			// prefix. Lines below give every key an entry in all three, so a key found in one is
			// found in every one.
			Dictionary <string, double> currentOiled = new Dictionary<string, double>();			// (county, value)
			Dictionary <string, double> allOiledMax = new Dictionary<string, double>();			// (county, value)
			Dictionary <string, double> allOiledSurveyed = new Dictionary<string, double>();			// (county, value)
			foreach (Segment seg in sortedSegments)
			{
			    string county = GetOpDivFromSegment(seg).Substring(0, 4);
			    if (!currentOiled.ContainsKey(county)) currentOiled[county] = 0;
			    if (!allOiledMax.ContainsKey(county)) allOiledMax[county] = 0;
			    if (!allOiledSurveyed.ContainsKey(county)) allOiledSurveyed[county] = 0;
			    string unused;
			    string primaryCategory;
			    string primaryESIType;
			    DateTime lastDate;
                // Current oiled length is the most recent categorization up to date. It is counted
                // only when a survey exists, and NOO and TB Total are left out.
                Dictionary<string, ZoneCount> oiledSpan = GetCategoriesForSegment(	seg, ReportType.SegmentsMostRecent, 
                                                                                    DateTime.MinValue, date, 
                                                                                    out primaryCategory, out lastDate, 
                                                                                    out unused, out unused, out unused, out primaryESIType);
			    if (lastDate != DateTime.MinValue)
			    {
                    foreach (string cat in oiledSpan.Keys)
                    {
                        if (cat == "NOO" || cat == "TB Total")
                            continue;
                        currentOiled[county] += oiledSpan[cat].TotalLength;
                    }
			    }
			    // Same sum, but using each segment's maximum oiling by length up to date.
			    oiledSpan = GetCategoriesForSegment(	seg, ReportType.SegmentsMaxOilingByLength,
															DateTime.MinValue, date,
			                                                out primaryCategory, out lastDate,
			                                                out unused, out unused, out unused, out primaryESIType);
			    if (lastDate != DateTime.MinValue)
			    {
			        foreach (string cat in oiledSpan.Keys)
			        {
			            if (cat == "NOO" || cat == "TB Total")
			                continue;
			            allOiledMax[county] += oiledSpan[cat].TotalLength;
			        }
			    }

                // Adds the surveyed length from the segment's most recent survey up to date. A
                // null survey adds nothing.
                Survey survey = GetMostRecentSurveyForSegment(seg, DateTime.MinValue, date, -1, true);
				if (survey != null)
                    allOiledSurveyed[county] += GetLengthOfSegmentSurvey(survey, seg);
			}

            int row = 0;
            HSSFCell cell = (HSSFCell)sheet.CreateRow(row).CreateCell(0);
			cell.SetCellValue("SCAT Survey Oiling Summary for " + date.ToString("dd-MMM-yyyy"));
            cell.CellStyle = summaryTitleStyle;
            sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row, 0, numCols - 1));
			row += 3;

			// begin county details

			cell = (HSSFCell)sheet.CreateRow(row).CreateCell(0);
			// Uses "Parish" for the Houma sector and "County" for every other sector.
			cell.SetCellValue("SCAT Survey Results by State & " + (sector == "Houma" ? "Parish" : "County") + " (Miles)");
			cell.CellStyle = detailTitleStyle;
			sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row, 0, numCols - 1));
			row++;

			foreach (string stateName in sortedStates)
			{
			    // Counts counties with any positive value. The loop after the header rows writes
			    // exactly these counties, since its skip test is the logical opposite, so maxRows
			    // equals the number of rows the totals formulas cover.
			    int maxRows = 0;		// to see if any rows printed for this state

			    foreach (string stateCountyKey in sortedCounties)
			    {
			        // County keys are matched to a state by their leading characters.
			        if (!stateCountyKey.StartsWith(stateName)) continue;
					if ((currentOiled.ContainsKey(stateCountyKey) && currentOiled[stateCountyKey] > 0)
					    || (allOiledMax.ContainsKey(stateCountyKey) && allOiledMax[stateCountyKey] > 0)
					    || (allOiledSurveyed.ContainsKey(stateCountyKey) && allOiledSurveyed[stateCountyKey] > 0))
					    maxRows++;
				}

				// States with no county to show get no title, no header and no totals.
				if (maxRows == 0) continue;

				HSSFRow stateTitleRow = (HSSFRow)sheet.CreateRow(row);

				cell = (HSSFCell)stateTitleRow.CreateCell(0);
				cell.SetCellValue(GetStateNameFromAbbreviation(stateName));
				cell.CellStyle = stateTitleStyle;
				sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row, 0, numCols - 1));
				row++;

				HSSFRow detailTitleRow = (HSSFRow)sheet.CreateRow(row);
				cell = (HSSFCell)detailTitleRow.CreateCell(0);
				cell.SetCellValue("County");
				cell.CellStyle = detailLeftStyle;

				cell = (HSSFCell)detailTitleRow.CreateCell(1);
				cell.SetCellValue("Current Oiled (Miles)");
				cell.CellStyle = detailCenterStyle;

				cell = (HSSFCell)detailTitleRow.CreateCell(2);
				cell.SetCellValue("All Oiled (Max) (Unique Miles)");
				cell.CellStyle = detailCenterStyle;

				cell = (HSSFCell)detailTitleRow.CreateCell(3);
				cell.SetCellValue("Assessed To Date (Unique Miles)");
				cell.CellStyle = detailCenterStyle;

				row++;
				foreach (string stateCountyKey in sortedCounties)
				{
				    if (!stateCountyKey.StartsWith(stateName)) continue;
					if ((!currentOiled.ContainsKey(stateCountyKey) || currentOiled[stateCountyKey] <= 0)
						&& (!allOiledMax.ContainsKey(stateCountyKey) || allOiledMax[stateCountyKey] <= 0)
						&& (!allOiledSurveyed.ContainsKey(stateCountyKey) || allOiledSurveyed[stateCountyKey] <= 0)) continue;
				    HSSFRow rowRow = (HSSFRow)sheet.CreateRow(row);
				    cell = (HSSFCell)rowRow.CreateCell(0);
                    cell.SetCellValue(GetHumanNameOfCounty(stateCountyKey));
                    cell.CellStyle = detailRightStyle;
                    cell = (HSSFCell)rowRow.CreateCell(1);
					double length = currentOiled.ContainsKey(stateCountyKey) ? currentOiled[stateCountyKey] : 0;
                    cell.SetCellValue(length * MetersToMiles);
                    cell.CellStyle = detailRightNumberStyle;
                    cell = (HSSFCell)rowRow.CreateCell(2);
					length = allOiledMax.ContainsKey(stateCountyKey) ? allOiledMax[stateCountyKey] : 0;
                    cell.SetCellValue(length * MetersToMiles);
                    cell.CellStyle = detailRightNumberStyle;
                    cell = (HSSFCell)rowRow.CreateCell(3);
                    // Read without a key check, which is safe because the dictionaries share keys
                    // as noted above.
                    cell.SetCellValue(allOiledSurveyed[stateCountyKey] * MetersToMiles);
                    cell.CellStyle = detailRightNumberStyle;
				    row++;
				}

                HSSFRow totalsRow = (HSSFRow)sheet.CreateRow(row);
                cell = (HSSFCell)totalsRow.CreateCell(0);
				cell.SetCellValue(GetStateNameFromAbbreviation(stateName) + " Total: ");  
                cell.CellStyle = tableTotalsStyle;
                cell = (HSSFCell)totalsRow.CreateCell(1);
                // After the loop, row is the totals row's zero-based index. With row 10 and
                // maxRows 3, the data rows are zero-based 7 to 9, so the formula is sum(B8:B10).
                string formula = string.Format("sum(B{0}:B{1})", (row - maxRows + 1).ToString(), row.ToString());
                cell.SetCellFormula(formula);
                cell.CellStyle = tableTotalsNumberStyle;
                cell = (HSSFCell)totalsRow.CreateCell(2);
                formula = string.Format("sum(C{0}:C{1})", (row - maxRows + 1).ToString(), row.ToString());
                cell.SetCellFormula(formula);
                cell.CellStyle = tableTotalsNumberStyle;
                cell = (HSSFCell)totalsRow.CreateCell(3);
                formula = string.Format("sum(D{0}:D{1})", (row - maxRows + 1).ToString(), row.ToString());
                cell.SetCellFormula(formula);
                cell.CellStyle = tableTotalsNumberStyle;
                // Leaves two blank rows before the next state's title.
                row += 3;
            }
        }

		/// <summary>
		/// Builds a workbook with a single Big Five sheet for the given date and writes it to
		/// outputFilePath.
		/// </summary>
		private void WriteBigFiveSummaryReport(string sector, DateTime date, string outputFilePath)
		{
			ReportForm.AddOutputText("creating Big Five summary report");
		    HSSFWorkbook workbook = new HSSFWorkbook();
		    InitializeWorkbook(workbook);
		    HSSFDataFormat format = (HSSFDataFormat)workbook.CreateDataFormat();

            HSSFFont font = (HSSFFont)workbook.CreateFont();
            font.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;

		    for (int i = 0; i < 1; i++)
			{
			    AddBigFiveSummarySheet(workbook, format, font, sector, date);
			    date -= TimeSpan.FromDays(1);
			}

            using (FileStream file = new FileStream(outputFilePath, FileMode.Create))
            {
                workbook.Write(file);
            }
		}
	}
}
