/*
 * Builds two reports from the survey, segment, team-member and STR data that ReportManager already
 * holds. The daily team coverage workbook gets three sheets. Each sheet has one block per state: a
 * three-row header, one row per calendar day with surveyed miles by habitat and oiling category,
 * and a Totals row of spreadsheet formulas. A Grand Totals row is added when more than one state
 * block is written. The STR report writes one CSV line per STR and can then reread that CSV to
 * render an HTML page of labelled fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using System.Web;


using SocialExplorer.IO.FastDBF;

using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using System.Drawing;


namespace Report
{
    public partial class ReportManager
    {
        /// <summary>
        /// Maps a stage description, or an STR's stage when the description is null, to a stage
        /// number. Examples: "III-a" gives 3, "SCCP" gives 5, "4" gives 4, and "Phase X" gives the
        /// fallback 2. The "III" test is case-sensitive, while the "sccp" test ignores case.
        /// </summary>
        private int GetStageFromDescriptionOrStrAsInteger(String description, STR str)
        {
            if (description == null)
            {
                // Assume Stage 2 if there's no description and no STR
                if (str == null)
                    return 2;

                // STRs that weren't explicitly marked as a Stage 3 STR will default to 
                // Stage 3 if the string doesn't contain -3-, -M-, or S3-.
                if (str.STR_Treatment_Stage_ID == 0)
                {
                    // The marker test lowercases the STR number, so "AB-M-7" matches "-m-". An STR
                    // with stage ID 0 whose number has none of the three markers returns 3 without
                    // looking up a description.
                    if (!str.STR_Number.ToLower().Contains("-3-") && 
                        !str.STR_Number.ToLower().Contains("-m-") &&
                        !str.STR_Number.ToLower().Contains("s3-"))
                    {
                        return 3;
                    }
                }
                // Any other STR has its stage ID looked up in segmentStageLookups, and that
                // description then goes through the same checks as a passed-in description.
                description = segmentStageLookups[str.STR_Treatment_Stage_ID].Segment_Treatment_Stage_Description;
            }
            if (description.StartsWith("III"))
                return 3;
            if (description.ToLower().StartsWith("sccp"))
                return 5;
            int v = 0;
            // Int32.TryParse accepts only a whole integer string, so "2A" fails and falls through
            // to 2.
            if (Int32.TryParse(description, out v))
                return v;
            return 2;
        }

        /// <summary>
        /// Lowercases the ID and removes the four words wherever they appear, even inside longer
        /// words. For example, "SegmentStatus12" becomes "12" and "Survey_ID" becomes "_id".
        /// </summary>
        private string StripWordsFromId(string id)
        {
            return id.ToLower().
                Replace("segment", "").
                Replace("status", "").
                Replace("survey", "").
                Replace("str", "");
        }
        
        /// <summary>
        /// Writes a workbook of three coverage sheets to outputPath/outputFileName, replacing any
        /// existing file because of FileMode.Create.
        /// </summary>
        private void WriteDailyTeamCoverageReport(DateTime latestDate, string outputPath, string outputFileName)
        {
            ReportForm.AddOutputText("creating daily team coverage report");

            HSSFWorkbook workbook = new HSSFWorkbook();
            InitializeWorkbook(workbook);

            HSSFFont boldFont = (HSSFFont)workbook.CreateFont();
            boldFont.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;

            DateTime upToDate = latestDate;
            // Builds sheets for latestDate, then one day earlier, then two days earlier. Each
            // sheet covers surveys only up to its own date, so sheet names stay distinct.
            for (int i = 0; i < 3; i++)
            {
                AddDailyTeamCoverageSheet(workbook, boldFont, upToDate);
                upToDate -= TimeSpan.FromDays(1);
            }

            using (FileStream stream = new FileStream(Path.Combine(outputPath, outputFileName), FileMode.Create))
            {
                workbook.Write(stream);
            }
        }

        private void AddDailyTeamCoverageSheet(HSSFWorkbook workbook, HSSFFont boldFont, DateTime upToDate)
        {
            // The order of these columns must match the order in which
            // AddDailyTeamCoverageForStateAndDate creates cells, because formulas refer to columns
            // by position. Index 1 is B (team count), 2 is C (total miles) and 13 is N (oiled
            // miles). Width is in characters, and NumDecimals selects the number or text summary
            // style. The Info tags drive the Totals formulas and the merging of the trace header.
            ColumnInfo[] columns = new ColumnInfo[] {
                new ColumnInfo ( "Date", 14 ),
                new ColumnInfo ( "Number of Teams", 10 ),
                new ColumnInfo ( "Total Miles Surveyed", 11, 2),
                new ColumnInfo ( "Average Miles Surveyed by a Team per Day", 15, 2, "[average]"),
                new ColumnInfo ( "Number of Teams Surveying Beach Habitats", 18 ),
                new ColumnInfo ( "Total Miles of Beach Habitats Surveyed per Day", 18, 2),
                new ColumnInfo ( "Average Miles of Beach Habitats Surveyed by a Team per Day", 23, 2, "[average]"),
                new ColumnInfo ( "Number of Teams Surveying Marsh Habitats", 18 ),
                new ColumnInfo ( "Total Miles of Marsh Habitats Surveyed per Day", 20, 2),
                new ColumnInfo ( "Average Miles of Marsh Habitats Surveyed by a Team per Day", 24, 2, "[average]"),
                new ColumnInfo ( "Number of Teams Surveying Other Habitats", 18 ),
                new ColumnInfo ( "Total Miles of Other Habitats Surveyed per Day", 20, 2 ),
                new ColumnInfo ( "Average Miles of Other Habitats Surveyed by a Team per Day", 24, 2, "[average]"),
                new ColumnInfo ( "Miles of Oiled Shoreline Surveyed per Day", 18, 2 ),
                new ColumnInfo ( "Average Miles of Oiled Shoreline Surveyed by a Team per Day", 24, 2, "[average_col_b]"),
                new ColumnInfo ( "Miles of Heavy Surveyed per Day", 16 ,2),
                new ColumnInfo ( "Miles of Moderate Surveyed per Day", 17, 2 ),
                new ColumnInfo ( "Miles of Light Surveyed per Day", 16, 2 ),
                new ColumnInfo ( "Miles of Very Light Surveyed per Day", 19, 2 ),
                new ColumnInfo ( "Miles of Heavy TB Surveyed per Day", 18, 2, "[trace][trace_start]"),
                new ColumnInfo ( "Miles of Moderate TB Surveyed per Day", 21, 2, "[trace]"),
                new ColumnInfo ( "Miles of Light TB Surveyed per Day", 17, 2, "[trace]"),
                new ColumnInfo ( "Miles of Negligible TB Surveyed per Day", 20, 2, "[trace]"),
                new ColumnInfo ( "Total Miles of TB Surveyed per Day", 18, 2, "[trace][trace_end]"),
                new ColumnInfo ( "Miles of No Oil Observed Shoreline Surveyed per Day", 20, 2 ),
                new ColumnInfo ( "Average Miles of No Oiled Oberserved Shoreline Surveyed by a Team per Day", 28, 2, "[average_col_b]"),
                new ColumnInfo ( "Number of Segments Surveyed per Day", 17 ),
                new ColumnInfo ( "Average Number of Segments Surveyed by a Team per Day", 20, 2, "[average_col_b]"),
                new ColumnInfo ( "Weather Day", 10 )
            };

            // The sheet name is built from the date in dd-MMM-yyyy form. The freeze pane on the
            // next line keeps the first state's three header rows in view.
            HSSFSheet sheet = (HSSFSheet)workbook.CreateSheet("As Of " + upToDate.ToString("dd-MMM-yyyy"));
            sheet.CreateFreezePane(0, 3, 0, 3);

            for (int i = 0; i < columns.Length; i++)
            {
                // Column widths are set in units of 1/256 of a character, hence the
                // multiplication.
                sheet.SetColumnWidth(i, columns[i].Width * 256);
            }

            HSSFCellStyle cellStyleStateHeader = CreateCellStyle(workbook, false, false, boldFont, HSSFColor.LightCornflowerBlue.Index, false);
            HSSFCellStyle cellStyleHeader = CreateCellStyle(workbook, true, true, boldFont, HSSFColor.LightCornflowerBlue.Index, true);
            cellStyleHeader.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Bottom;
            HSSFCellStyle cellStyleText = CreateCellStyle(workbook, false, true);
            HSSFCellStyle cellStyleNumber = CreateCellStyle(workbook, false, true);
            cellStyleNumber.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");

            HSSFCellStyle cellStyleSummaryHeader = CreateCellStyle(workbook, false, true, boldFont, HSSFColor.LightCornflowerBlue.Index, false);
            HSSFCellStyle cellStyleSummaryNumber = CreateCellStyle(workbook, false, true, boldFont, HSSFColor.LightCornflowerBlue.Index, false);
            cellStyleSummaryNumber.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");

            // Used as a set of two-character state prefixes taken from each segment's op div.
            // Substring(0, 2) needs an op div of at least two characters.
            Dictionary<string, Object> statesWithSegments = new Dictionary<string, object>();
            foreach (Segment segment in sortedSegments)
                statesWithSegments[GetOpDivFromSegment(segment).Substring(0, 2)] = null;

            // The survey date range is scanned across all states. If there are no surveys, min
            // stays at MaxValue, the day loop below never runs, and every state block is skipped.
            DateTime minSurveyDate = DateTime.MaxValue;
            DateTime maxSurveyDate = DateTime.MinValue;
            foreach (Survey survey in sortedSurveys)
            {
                if (survey.Survey_start_Date_Time < minSurveyDate)
                    minSurveyDate = survey.Survey_start_Date_Time;
                if (survey.Survey_start_Date_Time > maxSurveyDate)
                    maxSurveyDate = survey.Survey_start_Date_Time;
            }

            // The start is clamped to a fixed earliest date, so older surveys produce no rows.
            if (minSurveyDate < new DateTime(2010, 5, 1))
                minSurveyDate = new DateTime(2010, 5, 1);

            // The end is capped at the sheet's as-of date. The day loop compares only dates, so
            // any time part of upToDate does not matter.
            if (maxSurveyDate.Date > upToDate)
                maxSurveyDate = upToDate;

            int row = 0;
            List<int>summaryRows = new List<int>();
            // State blocks follow the order of sortedStates. States with no segments are skipped.
            foreach (string state in sortedStates)
            {
                if (!statesWithSegments.ContainsKey(state))
                    continue;

                // This is the 1-based spreadsheet row of the state's first data row. NPOI rows are
                // 0-based, and the state name plus two header rows come first. For example, when
                // row is 0, the first data row is NPOI row 3, which is spreadsheet row 4.
                int firstRowForState = row + 4;

                Dictionary<string, int> numTeamsByHabitatTotals = new Dictionary<string, int>();
                Dictionary<string, int> numDaysByHabitat = new Dictionary<string, int>();

                // Writes exactly one row per day in the range, even on days with no surveys. On
                // those days the Weather Day column is set to 1.
                for (DateTime d = minSurveyDate.Date; d <= maxSurveyDate.Date; d += TimeSpan.FromDays(1))
                {
                    AddDailyTeamCoverageForStateAndDate(state,
                        d, columns, sheet, ref row, d == minSurveyDate.Date,
                        ref numTeamsByHabitatTotals, ref numDaysByHabitat, cellStyleStateHeader, cellStyleHeader, cellStyleText, cellStyleNumber);
                }
                // Row is unchanged only when the date range was empty. In that case no header or
                // totals are written for the state.
                if (row == firstRowForState - 4)
                    continue;

                HSSFRow sRow = (HSSFRow)sheet.CreateRow(row);
                HSSFCell sCell = (HSSFCell)sRow.CreateCell(0);
                sCell.SetCellValue("Totals");
                sCell.CellStyle = cellStyleSummaryHeader;
                // Here row is the 0-based index of the Totals row, which equals the 1-based number
                // of the last data row. So sum(C4:C20) covers every data row of the state.
                for (int i = 1; i < columns.Length; i++)
                {
                    string formulaText = String.Format("sum({0}{1}:{2}{3})",
                        GetColumnLetterFromIndex(i), firstRowForState.ToString(),
                        GetColumnLetterFromIndex(i), row.ToString());
                    // Average columns are not summed. They are recomputed from this Totals row,
                    // dividing the previous column by the one before it. For column D on
                    // spreadsheet row 21 the formula is IF( B21 = 0, 0, C21 / B21).
                    if (columns[i].Info.Contains("[average]"))
                        formulaText = String.Format("IF( {2}{0} = 0, 0, {1}{0} / {2}{0})",
                            (row+1).ToString(), GetColumnLetterFromIndex(i-1), GetColumnLetterFromIndex(i-2));
                    // These averages always divide the previous column by column B, the total team
                    // count.
                    if (columns[i].Info.Contains("[average_col_b]"))
                        formulaText = String.Format("IF( B{0} = 0, 0, {1}{0} / B{0})",
                            (row+1).ToString(), GetColumnLetterFromIndex(i - 1));
                    sCell = (HSSFCell)sRow.CreateCell(i);
                    sCell.SetCellFormula(formulaText);
                    sCell.CellStyle = columns[i].NumDecimals == 0 ? cellStyleSummaryHeader : cellStyleSummaryNumber;
                }
                // After this step, row is the 1-based number of the Totals row just written, which
                // is the reference Grand Totals needs. The second increment leaves a blank row
                // before the next state.
                row += 1;

                summaryRows.Add(row);
                row += 1;
            }

            // Grand Totals lists each state's Totals cell, for example sum(C21,C45). Averages are
            // recomputed on this row with the same formulas as the Totals rows.
            if (summaryRows.Count > 1)
            {
                HSSFRow sRow = (HSSFRow)sheet.CreateRow(row);
                HSSFCell sCell = (HSSFCell)sRow.CreateCell(0);
                sCell.SetCellValue("Grand Totals");
                sCell.CellStyle = cellStyleSummaryHeader;
                for (int i = 1; i < columns.Length; i++)
                {
                    string formulaText = "sum(";
                    for(int s = 0; s < summaryRows.Count; s++)
                    {
                        if(s > 0)
                            formulaText += ",";
                        formulaText += String.Format("{0}{1}", GetColumnLetterFromIndex(i), summaryRows[s].ToString());
                    }
                    formulaText += ")";
                    if (columns[i].Info.Contains("[average]"))
                        formulaText = String.Format("IF( {2}{0} = 0, 0, {1}{0} / {2}{0})",
                            (row + 1).ToString(), GetColumnLetterFromIndex(i - 1), GetColumnLetterFromIndex(i - 2));
                    if (columns[i].Info.Contains("[average_col_b]"))
                        formulaText = String.Format("IF( B{0} = 0, 0, {1}{0} / B{0})",
                            (row + 1).ToString(), GetColumnLetterFromIndex(i - 1));
                    sCell = (HSSFCell)sRow.CreateCell(i);
                    sCell.SetCellFormula(formulaText);
                    sCell.CellStyle = columns[i].NumDecimals == 0 ? cellStyleSummaryHeader : cellStyleSummaryNumber;
                }
                row += 1;
            }
        }

        /// <summary>
        /// Writes one data row, preceded by the state's header rows when isFirstDateForState is
        /// set, and advances row past everything it writes. The two ref dictionaries carry
        /// per-state counts of team-days and days for each habitat across calls.
        /// </summary>
        private void AddDailyTeamCoverageForStateAndDate(string state, 
            DateTime date, ColumnInfo[] columns, HSSFSheet sheet, ref int row, bool isFirstDateForState,
            ref Dictionary<string, int> numTeamsByHabitatTotals,
            ref Dictionary<string, int> numDaysByHabitat,
            HSSFCellStyle cellStyleStateHeader, HSSFCellStyle cellStyleHeader, HSSFCellStyle cellStyleText, HSSFCellStyle cellStyleNumber)
        {
            Dictionary<string, double> habitatMilesSurveyed = new Dictionary<string, double>();
            List<Team> teamsOnDate = new List<Team>();
            Dictionary<string, int> numTeamsByHabitat = new Dictionary<string, int>();
            // Several dictionaries with null values serve as sets, so repeated keys count once.
            Dictionary<string, Object> uniqueHabitatsOnDate = new Dictionary<string, object>();
            Dictionary<string, ZoneCount> categorizationsOnDate = new Dictionary<string, ZoneCount>();
            Dictionary<string, Object> segmentsSurveyedOnDate = new Dictionary<string, object>();
            int numSurveys = 0;
            double oiledMilesSurveyed = 0;

            foreach (Survey survey in sortedSurveys)
            {
                // Every survey is scanned for each state and date. Only surveys whose start falls
                // on this date and whose op div and segment name start with the state prefix are
                // counted.
                if (survey.Survey_start_Date_Time.Date != date)
                    continue;

                Segment segment = segments[survey.Segment_ID];
                string opDiv = GetOpDivAndSegNameFromSegment(segment);
                if (!opDiv.StartsWith(state))
                    continue;
                // Warnings are keyed by their message, so a repeated problem is recorded once. The
                // survey is then left out of every count.
                if (!cachedSurveyTeamMembers.ContainsKey(survey))
                {
                    warnings["there are no cached survey team members for survey " + survey.Survey_ID] = null;
                    continue;
                }

                // Surveys are grouped into teams by shared people. A survey joins the first team
                // already holding any of its non-blank member IDs. If its members are spread over
                // several teams, a warning is recorded and the first match is kept.
                int teamIndex = -1;
                foreach (String personId in cachedSurveyTeamMembers[survey])
                {
                    if (personId.Trim() == "")
                        continue;

                    for (int t = 0; t < teamsOnDate.Count; t++)
                    {
                        if (teamsOnDate[t].people.ContainsKey(personId))
                        {
                            if (teamIndex != -1 && teamIndex != t)
                                warnings["WARNING: there are different people on more than one team in surveys of segment " + segment.Segment_ID + " on " + date.ToString("dd-MMM-yyyy")] = null;                                
                            else teamIndex = t;
                        }
                    }
                }

                // When no member matched, a new team is started. All of the survey's member IDs
                // are then added to the chosen team, so later surveys by any of them join it.
                if (teamIndex == -1)
                {
                    teamIndex = teamsOnDate.Count;
                    teamsOnDate.Add(new Team());
                }

                foreach (String personId in cachedSurveyTeamMembers[survey])
                {
                    teamsOnDate[teamIndex].people[personId] = null;
                }

                numSurveys++;
                segmentsSurveyedOnDate[survey.Segment_ID] = null;

                // Every counted survey adds its length, converted from meters with MetersToMiles,
                // to "Total" and to its habitat. Every team is marked as having surveyed "Total".
                if (!habitatMilesSurveyed.ContainsKey("Total"))
                    habitatMilesSurveyed["Total"] = 0;
                habitatMilesSurveyed["Total"] += GetLengthOfSegmentSurvey(survey, segment) * MetersToMiles;
                teamsOnDate[teamIndex].habitats["Total"] = null;

                Dictionary<string, ZoneCount> categorizations = new Dictionary<string, ZoneCount>();
                String primaryCategory, primaryESIType, notes, tarballWeathering;                

                // Fills categorizations with this survey's zone counts per oiling category and
                // returns the primary ESI type. That type is mapped to a habitat name on the next
                // line.
                AddCategoriesForSurvey(survey, categorizations, null,
                    out primaryCategory, out primaryESIType, out notes, out tarballWeathering, false);
                
                String habitat = GetHabitatNameFromESIType ( primaryESIType );

                if (!habitatMilesSurveyed.ContainsKey(habitat))
                    habitatMilesSurveyed[habitat] = 0;
                // Only "Beach", "Marsh" and "Other" are written to the row. Miles under any other
                // habitat name are counted in "Total" but get no column of their own.
                habitatMilesSurveyed[habitat] += GetLengthOfSegmentSurvey(survey, segment) * MetersToMiles;
                teamsOnDate[teamIndex].habitats[habitat] = null;

                // Zone counts and lengths are merged across all of the date's surveys, per
                // category name.
                foreach (String categoryName in categorizations.Keys)
                {
                    ZoneCount zoneCount = categorizations[categoryName];
                    if (!categorizationsOnDate.ContainsKey(categoryName))
                        categorizationsOnDate[categoryName] = new ZoneCount();
                    categorizationsOnDate[categoryName].NumZones += zoneCount.NumZones;
                    categorizationsOnDate[categoryName].TotalLength += zoneCount.TotalLength;
                }

                oiledMilesSurveyed += GetOilingLengthForSurvey(survey) * MetersToMiles;
            }

            // Each team counts once per habitat it surveyed that day. For example, a team with
            // beach and marsh surveys adds 1 to Total, 1 to Beach and 1 to Marsh.
            foreach(Team team in teamsOnDate)
            {
                foreach (String habitat in team.habitats.Keys)
                {

                    if(!numTeamsByHabitatTotals.ContainsKey(habitat))
                        numTeamsByHabitatTotals[habitat] = 0;
                    numTeamsByHabitatTotals[habitat]++;

                    if (!numTeamsByHabitat.ContainsKey(habitat))
                        numTeamsByHabitat[habitat] = 0;
                    numTeamsByHabitat[habitat] ++;
                    uniqueHabitatsOnDate[habitat] = null;
                }
            }
            // Counts, per habitat, the days on which at least one team surveyed it. The count
            // accumulates in the caller's dictionary across the state's dates.
            foreach (String habitat in uniqueHabitatsOnDate.Keys)
            {
                if (!numDaysByHabitat.ContainsKey(habitat))
                    numDaysByHabitat[habitat] = 0;
                numDaysByHabitat[habitat]++;
            }


            int c = 0;

            // The header takes three rows: the full state name merged across all columns, then the
            // column headers, then a second row used only by the trace columns.
            if (isFirstDateForState)
            {
                HSSFRow tRow = (HSSFRow)sheet.CreateRow(row);
                HSSFCell tCell = (HSSFCell)tRow.CreateCell(0);
                tCell.SetCellValue(GetStateNameFromAbbreviation(state));
                tCell.CellStyle = cellStyleStateHeader;
                sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row, 0, columns.Length - 1));
                row = row + 1;

                int t0 = 0;
                int t1 = 0;
                tRow = (HSSFRow)sheet.CreateRow(row);
                foreach (ColumnInfo columnInfo in columns)
                {
                    tCell = (HSSFCell)tRow.CreateCell(c++);
                    // Trace columns all show "Trace Oiling" in the first header row. That cell is
                    // merged from the [trace_start] column to the [trace_end] column, with t0 and
                    // t1 recording those indexes.
                    tCell.SetCellValue(columnInfo.Info.Contains("[trace]") ? "Trace Oiling" : columnInfo.Header);
                    tCell.CellStyle = cellStyleHeader;
                    if (columnInfo.Info.Contains("[trace_start]"))
                        t0 = c - 1;
                    if (columnInfo.Info.Contains("[trace_end]"))
                        t1 = c - 1;
                }

                sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row, row, t0, t1));
                row = row + 1;

                c = 0;
                tRow = (HSSFRow)sheet.CreateRow(row);
                foreach (ColumnInfo columnInfo in columns)
                {
                    tCell = (HSSFCell)tRow.CreateCell(c++);
                    // In the second header row, trace columns get their own headers. Every other
                    // column is merged vertically with the cell above, so its header spans both
                    // rows.
                    if (columnInfo.Info.Contains("[trace]"))
                        tCell.SetCellValue(columnInfo.Header);
                    else sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(row - 1, row, c - 1, c - 1));
                    tCell.CellStyle = cellStyleHeader;
                }
                row = row + 1;
            }

            HSSFRow row0 = (HSSFRow)sheet.CreateRow(row);
            c = 0;

            HSSFCell cell = (HSSFCell)row0.CreateCell(c++);
            cell.SetCellValue(date.ToString("dd-MMM-yyyy"));
            cell.CellStyle = cellStyleText;
            // Each habitat takes three cells: team count, miles, and an average formula. After the
            // formula cell is created, c is one past it, so c-2 is the miles column and c-3 is the
            // team column. For Total that is C and B, giving IF( B5 = 0, 0, C5 / B5) on row 5.
            foreach (String habitat in new [] { "Total", "Beach", "Marsh", "Other" })
            {
                cell = (HSSFCell)row0.CreateCell(c++);
                cell.SetCellValue(numTeamsByHabitat.ContainsKey(habitat) ? numTeamsByHabitat[habitat] : 0);
                cell.CellStyle = cellStyleText;

                cell = (HSSFCell)row0.CreateCell(c++);
                double totalMilesSurveyed = habitatMilesSurveyed.ContainsKey(habitat) ? habitatMilesSurveyed[habitat] : 0;
                cell.SetCellValue(totalMilesSurveyed);
                cell.CellStyle = cellStyleNumber;

                cell = (HSSFCell)row0.CreateCell(c++);
                cell.SetCellFormula(String.Format("IF( {2}{0} = 0, 0, {1}{0} / {2}{0})",
                    (row+1).ToString(), GetColumnLetterFromIndex(c-2), GetColumnLetterFromIndex(c-3)));
                cell.CellStyle = cellStyleNumber;
            }

            // Oiled miles come from GetOilingLengthForSurvey, summed over the day's surveys and
            // converted to miles. They land in column N.
            cell = (HSSFCell)row0.CreateCell(c++);
            cell.SetCellValue(oiledMilesSurveyed);
            cell.CellStyle = cellStyleNumber;

            cell = (HSSFCell)row0.CreateCell(c++);
            cell.SetCellFormula(String.Format("IF( B{0} = 0, 0, {1}{0} / B{0})",
                (row + 1).ToString(), GetColumnLetterFromIndex(c - 2)));
            cell.CellStyle = cellStyleNumber;

            // Category lengths are stored in meters and converted here. A category absent on this
            // date writes 0.
            foreach (String cat in new [] { "Heavy", "Moderate",
                "Light", "Very Light",
                "Heavy TB Oiling", "Moderate TB Oiling",
                "Light TB Oiling", "Negligible TB Oiling" })
            {
                cell = (HSSFCell)row0.CreateCell(c++);
                cell.SetCellValue(categorizationsOnDate.ContainsKey(cat) ? categorizationsOnDate[cat].TotalLength * MetersToMiles : 0);
                cell.CellStyle = cellStyleNumber;
            }

            // The TB total sums the four preceding trace cells. For example, the cell at index 23
            // sums indexes 19 to 22.
            cell = (HSSFCell)row0.CreateCell(c++);
            cell.SetCellFormula(String.Format("sum({1}{0}:{2}{0})",
                (row + 1).ToString(), GetColumnLetterFromIndex(c - 5), GetColumnLetterFromIndex(c - 2)));
            cell.CellStyle = cellStyleNumber;

            // No-oil-observed miles are derived as total miles (C) minus oiled miles (N) on the
            // same row.
            cell = (HSSFCell)row0.CreateCell(c++);
            cell.SetCellFormula(String.Format("C{0} - N{0}",
                (row + 1).ToString() ));
            cell.CellStyle = cellStyleNumber;

            cell = (HSSFCell)row0.CreateCell(c++);
            cell.SetCellFormula(String.Format("IF( B{0} = 0, 0, {1}{0} / B{0})",
                (row + 1).ToString(), GetColumnLetterFromIndex(c - 2)));
            cell.CellStyle = cellStyleNumber;

            // Each segment is counted once, however many times it was surveyed that day.
            cell = (HSSFCell)row0.CreateCell(c++);
            cell.SetCellValue(segmentsSurveyedOnDate.Keys.Count);
            cell.CellStyle = cellStyleText;

            cell = (HSSFCell)row0.CreateCell(c++);
            cell.SetCellFormula(String.Format("IF( B{0} = 0, 0, {1}{0} / B{0})",
                (row + 1).ToString(), GetColumnLetterFromIndex(c - 2)));
            cell.CellStyle = cellStyleNumber;

            // The weather-day flag is 1 when the state had no counted surveys on this date,
            // otherwise 0.
            cell = (HSSFCell)row0.CreateCell(c++);
            cell.SetCellValue(numSurveys == 0 ? 1 : 0);
            cell.CellStyle = cellStyleText;

            row = row + 1;            
        }        

        /// <summary>
        /// Writes every STR in sortedSTRs as a CSV line to the CSV subfolder of outputPath. When
        /// includeHTML is set, it rereads that file and writes an HTML page with the same base name
        /// to the HTML subfolder.
        /// </summary>
        private void WriteSTRReport(String reportTitle, string outputPath, String outputFileName)
        {
            ReportForm.AddOutputText("creating report " + reportTitle);
            StringBuilder b = new StringBuilder();
            // There are 31 column names, and each line below appends its fields in this order.
            b.AppendLine("PreparedBy,DeliverdTo,AmtCollctd,AmtUnits,NumSegs,Length,Location,ShoreType,OiledArea,CleanupRec,StagingRec,EcologyRec,CultureRec,SafetyRec,Treatments,Comments,SegMap,Sketch,SCATForm,OtherDesc,STRNum,LocalName,Status,Stage,GenDate,ActiveDate,HoldDate,ReActvDate,CompDate,DeleteDate,RecModDate");

            foreach (STR str in sortedSTRs)
            {
                String preparedByString;
                // An unknown PreparedBy ID records a warning and writes an empty name instead of
                // failing.
                if(!people.ContainsKey(str.PreparedBy))
                {
                    warnings["WARNING: str ID = " + str.STR_ID + " has a PreparedBy person ID (" + str.PreparedBy + ") that does not exist in the database"] = null;
                    preparedByString = "";
                }
                else
                    preparedByString = people[str.PreparedBy].FirstName + " " + people[str.PreparedBy].LastName;

                b.Append(QuoteIfContainsComma(preparedByString) + ",");
                b.Append(QuoteIfContainsComma(str.DeliveredTo) + ",");
                b.Append(QuoteIfContainsComma(str.Amount_Collected.ToString()) + ",");
                b.Append(QuoteIfContainsComma(str.Amount_Collected_Units) + ",");
                // An STR with no entry in strSegments reports 0 segments.
                int numSegs = 0;
                if (strSegments.ContainsKey(str.STR_ID))
                {
                    numSegs = strSegments[str.STR_ID].Count;
                }
                b.Append(QuoteIfContainsComma(numSegs.ToString()) + ",");
                b.Append(QuoteIfContainsComma(str.Length) + ",");
                b.Append(QuoteIfContainsComma(str.Location) + ",");
                b.Append(QuoteIfContainsComma(str.PrimaryShoreline) + ",");
                b.Append(QuoteIfContainsComma(str.SecondaryShoreline) + ",");
                b.Append(QuoteIfContainsComma(str.CleanupRec) + ",");
                b.Append(QuoteIfContainsComma(str.StagingRec) + ",");
                b.Append(QuoteIfContainsComma(str.EcologicalRec) + ",");
                b.Append(QuoteIfContainsComma(str.CulturalRec) + ",");
                b.Append(QuoteIfContainsComma(str.SafetyRec) + ",");
                // The treatment flags become one field such as "Surface; Manual". It is joined
                // with "; " and not passed through QuoteIfContainsComma.
                List<String> treatmentTypes = new List<String>();
                if(str.STR_TT_Surface)
                    treatmentTypes.Add("Surface");
                if (str.STR_TT_SubSurface)
                    treatmentTypes.Add("Subsurface");
                if (str.STR_TT_Submerged)
                    treatmentTypes.Add("Submerged");
                if (str.STR_TT_Manual)
                    treatmentTypes.Add("Manual");
                if (str.STR_TT_Mechanical)
                    treatmentTypes.Add("Mechanical");
                b.Append(String.Join("; ", treatmentTypes.ToArray()) + ",");
                b.Append(QuoteIfContainsComma(str.Comments) + ",");
                b.Append(QuoteIfContainsComma(str.SegMap.ToString()) + ",");
                b.Append(QuoteIfContainsComma(str.Sketch.ToString()) + ",");
                b.Append(QuoteIfContainsComma(str.SCATForm.ToString()) + ",");
                b.Append(QuoteIfContainsComma(str.OtherDescription) + ",");
                b.Append(QuoteIfContainsComma(str.STR_Number) + ",");
                b.Append(QuoteIfContainsComma(str.STR_LocalName) + ",");
                b.Append(QuoteIfContainsComma(str.STRStatus) + ",");
                b.Append(QuoteIfContainsComma(segmentStageLookups[str.STR_Treatment_Stage_ID].Segment_Treatment_Stage_Description) + ",");
                // Each date is written in dd-MMM-yyyy HH:mm form, whatever its value.
                b.Append(QuoteIfContainsComma(str.STR_GenerateDate.ToString("dd-MMM-yyyy HH:mm")) + ",");
                b.Append(QuoteIfContainsComma(str.STR_ActiveDate.ToString("dd-MMM-yyyy HH:mm")) + ",");
                b.Append(QuoteIfContainsComma(str.STR_HoldDate.ToString("dd-MMM-yyyy HH:mm")) + ",");
                b.Append(QuoteIfContainsComma(str.STR_ReActivatedDate.ToString("dd-MMM-yyyy HH:mm")) + ",");
                b.Append(QuoteIfContainsComma(str.STR_CompletedDate.ToString("dd-MMM-yyyy HH:mm")) + ",");
                b.Append(QuoteIfContainsComma(str.STR_DeletedDate.ToString("dd-MMM-yyyy HH:mm")) + ",");
                b.Append(QuoteIfContainsComma(str.RecordModDate.ToString("dd-MMM-yyyy HH:mm")) + ",");
                b.AppendLine();
            }
            File.WriteAllText(Path.Combine(Path.Combine(outputPath, "CSV"), outputFileName), b.ToString());

            if (!includeHTML)
                return;

            b = new StringBuilder();
            b.Append("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
            b.Append("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
            b.Append("<head><title>" + reportTitle + "</title>");
            b.Append("<body style=\"font-family: arial\">");
            b.Append("<span style=\"font-size: 24pt\">" + reportTitle + "</span>" + DateTime.Now.ToString("dd-MMM-yyyy"));
            b.Append("<div style=\"font-size: 8pt; margin-top: 7px;\"><i>This is a list of all STR records.</i></div>");

            // The HTML is built from the CSV file just written, so the CSV write must come first
            // and both must use the same path.
            String[] data = File.ReadAllLines(Path.Combine(Path.Combine(outputPath, "CSV"), outputFileName));
            // These display labels follow the same column order as the CSV header, so titles[j]
            // labels the j-th split field.
            String[] titles = ("Prepared by,Delivered to,Amount collected,Amount collected units,Num segments,Length,Location,Shoreline type,Oiled area for treatment,Cleanup recommendation,Staging recommendation,Ecological recommendation,Cultural recommendation,Safety recommendation,Treatment type(s),Comments,Has segment map,Has sketch,Has SCAT form,Description of other attachments,STR number,Local name,Status,Stage,Generated date,Active date,On Hold date,Re-Activated date,Completed date,Deleted date,Record mod date").Split(",".ToCharArray());
            for (int i = 1; i < data.Length; i++)     // start at 1 to skip header
            {
                b.AppendLine("<br />");
                b.AppendLine("<hr />");
                String[] columns = CSVSplitter.Split(data[i]);
                for (int j = 0; j < columns.Length; j++)
                {
                    // Semicolons become line breaks, so the treatment list shows one item per
                    // line. The text is HTML-encoded before "\n" is turned into "<br />", so only
                    // the inserted tags survive unescaped.
                    String data2 = HttpUtility.HtmlEncode(columns[j].Replace(";", "\n")).Replace("\n", "<br />");
                    b.AppendLine("<div><b>" + titles[j] + "</b>: " + data2 + "</div>");
                }
            }

            b.Append("</body>");
            b.Append("</html>");
            // The HTML file name is derived by replacing ".csv" in the CSV file name.
            File.WriteAllText(Path.Combine(Path.Combine(outputPath, "HTML"), outputFileName.Replace(".csv", ".html")), b.ToString());
        }

        /// <summary>
        /// Uses the standard category order, ending with "NOO".
        /// </summary>
        String GetSegmentCategorizationsString(Segment segment, Dictionary<String, ZoneCount> categorizations, Dictionary<String, ZoneCount> totals )
        {
            return GetSegmentCategorizationsString(segment, categorizations, totals,
                new String[] {"Heavy", "Moderate", "Light", "Very Light",
                "Heavy TB Oiling", "Moderate TB Oiling", "Light TB Oiling", "Negligible TB Oiling",
                "TB Total", "NOO" } );
        }

        /// <summary>
        /// Builds one CSV line: the segment's op div and name, its Total_length, then the
        /// TotalLength of each header category in order, with 0.00 for absent categories. A null
        /// segment writes "&lt;NAME&gt;,&lt;LENGTH&gt;," in their place. When totals is not null,
        /// each present category's zone count and length are added to it.
        /// </summary>
        String GetSegmentCategorizationsString(Segment segment, Dictionary<String, ZoneCount> categorizations, Dictionary<String, ZoneCount> totals,
            String[] headers)
        {
            StringBuilder b = new StringBuilder();
            if (segment != null)
            {
                b.Append(GetOpDivAndSegNameFromSegment(segment) + ",");
                b.Append(segment.Total_length.ToString("0.00") + ",");
            }
            else
                b.Append("<NAME>,<LENGTH>,");

            foreach (String category in headers)
            {
                double catLen = 0;
                if (categorizations.ContainsKey(category))
                {
                    ZoneCount zoneCount = categorizations[category];

                    catLen = zoneCount.TotalLength;
                    if (totals != null)
                    {
                        if (!totals.ContainsKey(category))
                            totals[category] = new ZoneCount();
                        totals[category].NumZones += zoneCount.NumZones;
                        totals[category].TotalLength += zoneCount.TotalLength;
                    }
                }

                b.Append(catLen.ToString("0.00"));
                // No comma follows "NOO", so a line ends cleanly only when "NOO" is the last
                // header.
                if (category != "NOO")
                    b.Append(",");
            }
            return b.ToString();
        }
    }
}
