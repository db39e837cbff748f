/*
 * Builds two per-segment reports from the segment, survey, status and STR collections that the
 * partial ReportManager class already holds. WriteSegmentStatusReport chooses one current status
 * for each segment: it starts from the segment's most recent survey, lets segment status records
 * override it, then adds STR and oil-location columns from GetSTRStatus and
 * GetOilLocationsForSegment. It writes each row three ways: to an XLS workbook, a CSV buffer and a
 * DBF file, and AddSegmentStatusStateTotals closes each sheet with length totals.
 * WriteSegmentStatusFullHistoryReport instead gathers every status record, survey, monitoring
 * survey and STR date change of a segment, sorts them newest first and writes one row per change.
 * Both writers start a new sheet each time a segment's two-character op-div prefix differs from
 * the previous one, so a prefix gets a single sheet only when its segments are adjacent in
 * sortedSegments.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using NPOI.POIFS.FileSystem;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using System.Web;
using NPOI.HPSF;
using SocialExplorer.IO.FastDBF;
using System.Windows.Forms;

namespace Report
{
    public partial class ReportManager
    {
        /// <summary>
        /// A stageRestriction of -1 reports across all stages; any other value limits surveys,
        /// status records, STRs and oil locations to that one stage. Output goes to
        /// outputPath/outputFileName as XLS, plus DBF and CSV copies in the DBF and CSV subfolders.
        /// Those copies are named by replacing every "xls" in the file name, so "status.xls"
        /// becomes "status.dbf" and "status.csv".
        /// </summary>
        private void WriteSegmentStatusReport(string outputPath, string outputFileName, int stageRestriction)
        {
            ReportForm.AddOutputText(@"creating report " + outputFileName);

            // The order of these names must match the order in which each data row fills its cells
            // and CSV fields.
            string[] header = new string[]
                               {"Segment"
                                ,"SegLength"
                                ,"Status"
                                ,"Stage"
                                ,"Type"
                                ,"STR"
                                ,"MRSurvDate"
                                ,"PriOilCat"
                                ,"EverOiled"
                                ,"AnySurface"
                                ,"AnySubsurf"
                                ,"AnySubmrgd"
                               };

            var dbf = new DbfFile();
            dbf.Open(Path.Combine(Path.Combine(outputPath, "DBF"), outputFileName.Replace("xls", "dbf")), FileMode.Create);
            // DBF columns are addressed by index 0 to 11 when records are filled, so this order
            // must stay in step with the header array and with the dbfRecord assignments below.
            dbf.Header.AddColumn(new DbfColumn("Segment", DbfColumn.DbfColumnType.Character, 32, 0));
            dbf.Header.AddColumn(new DbfColumn("SegLength", DbfColumn.DbfColumnType.Number, 10, 2));
            dbf.Header.AddColumn(new DbfColumn("Status", DbfColumn.DbfColumnType.Character, 32, 0));
            dbf.Header.AddColumn(new DbfColumn("Stage", DbfColumn.DbfColumnType.Character, 32, 0));
            dbf.Header.AddColumn(new DbfColumn("Type", DbfColumn.DbfColumnType.Character, 32, 0));
            dbf.Header.AddColumn(new DbfColumn("STR", DbfColumn.DbfColumnType.Character, 32, 0));
            dbf.Header.AddColumn(new DbfColumn("MRSurvDate", DbfColumn.DbfColumnType.Date));
            dbf.Header.AddColumn(new DbfColumn("PriOilCat", DbfColumn.DbfColumnType.Character, 32, 0));
            dbf.Header.AddColumn(new DbfColumn("EverOiled", DbfColumn.DbfColumnType.Number, 10, 0));
            dbf.Header.AddColumn(new DbfColumn("AnySurface", DbfColumn.DbfColumnType.Number, 10, 0));
            dbf.Header.AddColumn(new DbfColumn("AnySubsurf", DbfColumn.DbfColumnType.Number, 10, 0));
            dbf.Header.AddColumn(new DbfColumn("AnySubmrgd", DbfColumn.DbfColumnType.Number, 10, 0));

            var csv = new StringBuilder();
            // A comma goes before every name except the first, found by comparing text with
            // header[0], so no later header may repeat the first one's text.
            foreach (var headerValue in header)
            {
                if (headerValue != header[0])
                {
                    csv.Append(",");
                }
                csv.Append(headerValue);
            }
            csv.AppendLine();

            // Styles and the bold font are created once per workbook and shared by every cell,
            // rather than being created per cell.
            HSSFWorkbook wb = new HSSFWorkbook();
            InitializeWorkbook(wb);

            HSSFSheet sheet = null;
            string lastOpDiv = "";

            HSSFDataFormat format = (HSSFDataFormat)wb.CreateDataFormat();
            HSSFFont fontBold = (HSSFFont)wb.CreateFont();
            fontBold.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;

            HSSFCellStyle cellStyleHeader = CreateCellStyle(wb, true, true, null, HSSFColor.LightCornflowerBlue.Index, true);
            HSSFCellStyle cellStyleData = CreateCellStyle(wb, false, true, null, -1, false);
            HSSFCellStyle cellStyleTotalDecimal = CreateCellStyle(wb, false, true, fontBold, HSSFColor.LightCornflowerBlue.Index, false);
            // The built-in "0.00" format shows the formula totals with two decimals.
            cellStyleTotalDecimal.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");

            HSSFRow row;
            HSSFCell cell;

            // rowNumber counts rows on the current sheet only and restarts at 0 for each new
            // sheet.
            int rowNumber = 0;
            foreach (Segment segment in sortedSegments)
            {
                // currentStage stays -1 until a survey or status record supplies a stage. Without
                // a restriction, stages are tried from 10 down to 1, so the highest stage that has
                // a survey wins. With a restriction, only that stage is tried.
                int currentStage = -1;
                string currentStageSTRId = "";
                int fromStage = 10;
                int toStage = 1;
                if (stageRestriction != -1)
                {
                    fromStage = stageRestriction;
                    toStage = stageRestriction;
                }

                Survey survey = null;
                for (int stage = fromStage; stage >= toStage; stage--)
                {
                    survey = GetMostRecentSurveyForSegment(segment, DateTime.MinValue, DateTime.Now, stage, false);
                    if (survey != null)
                    {
                        currentStage = stage;
                        // The stripped survey ID is kept to break ties against status records that
                        // have the same stage and the same date.
                        currentStageSTRId = StripWordsFromId(survey.Survey_ID);
                        break;
                    }
                }
                // As a fallback, a survey from any stage is used (stage argument -1), but
                // currentStage stays -1. The segment then gets a row only if a status record later
                // supplies a stage. A segment with no survey at all is skipped before any sheet is
                // created for it.
                if (survey == null)
                {
                    survey = GetMostRecentSurveyForSegment(segment, DateTime.MinValue, DateTime.Now, -1, false);
                    if (survey == null)
                    {
                        continue;
                    }
                }

                // The op-div text must be at least two characters long; otherwise Substring throws
                // ArgumentOutOfRangeException.
                string opDiv = GetOpDivFromSegment(segment).Substring(0, 2);
                if (opDiv != lastOpDiv)
                {
                    // The totals for the finished sheet go in before rowNumber is reset, because
                    // rowNumber still points at that sheet's next free row.
                    if (sheet != null)
                    {
                        AddSegmentStatusStateTotals(sheet, cellStyleData, cellStyleTotalDecimal, rowNumber);
                    }
                    sheet = (HSSFSheet)wb.CreateSheet("Segment Status " + opDiv);
                    rowNumber = 0;
                    row = (HSSFRow)sheet.CreateRow(rowNumber++);
                    for (int colNumber = 0; colNumber < header.Length; colNumber++)
                    {
                        // Column width is given in 1/256ths of a character, so 256 * 20 makes
                        // every column 20 characters wide.
                        sheet.SetColumnWidth(colNumber, 256 * 20);
                        cell = (HSSFCell)row.CreateCell(colNumber);
                        cell.SetCellValue(header[colNumber]);
                        cell.CellStyle = cellStyleHeader;
                    }
                    lastOpDiv = opDiv;
                }

                // primaryCategory from the selected survey fills the PriOilCat column. The other
                // out values are not used by this report.
                Dictionary<string, ZoneCount> categories = new Dictionary<string, ZoneCount>();
                string primaryCategory;
                string primaryESIType;
                string notes;
                string tarballWeathering;
                AddCategoriesForSurvey(survey, categories, null, out primaryCategory, out primaryESIType, out notes, out tarballWeathering, true);

                // The outcome starts as "other" and comes from sirLookups when the treatment ID is
                // known. Any outcome beginning with "other" (checked case-insensitively) is
                // replaced by the survey's free-text Segment_Treatment_Required_Other.
                string outcome = "other";
                string surveyType = survey.Survey_Type;
                // An empty survey type is shown as "Survey".
                if (surveyType == "")
                {
                    surveyType = "Survey";
                }
                string stageDescription = segmentStageLookups[survey.Segment_Treatment_Stage_ID].Segment_Treatment_Stage_Description;
                DateTime changeDate = survey.Survey_start_Date_Time;

                if (sirLookups.ContainsKey(survey.Segment_Treatment_ID))
                {
                    outcome = sirLookups[survey.Segment_Treatment_ID].Value;
                }
                if (outcome.ToLower().StartsWith("other"))
                {
                    outcome = survey.Segment_Treatment_Required_Other;
                }

                // Each status record that wins the comparison below replaces the displayed values
                // and becomes the new baseline. Outside the OSRP branch, the winner is the highest
                // stage, then the latest calendar date, then the greater ID.
                if (segmentStatuses.ContainsKey(segment.Segment_ID))
                {
                    foreach (SegmentStatus status in segmentStatuses[segment.Segment_ID])
                    {
                        // Suppressed records never compete for the current status.
                        if (status.SuppressStatus)
                        {
                            continue;
                        }
                        // The record's stage number is derived from its stage description text.
                        // This is the same helper that filters STRs and oil locations.
                        int stageFromStatus = GetStageFromDescriptionOrStrAsInteger(segmentStageLookups[status.SegmentStage_ID].Segment_Treatment_Stage_Description, null);
                        if (stageRestriction != -1 && stageFromStatus != stageRestriction)
                        {
                            continue;
                        }
                        bool useThisStatus = false;
                        // The OSRP rules apply only while both the current stage and the record's
                        // stage are below 5. At stage 5 or higher, records are compared by stage
                        // and date alone.
                        bool ignoreActive = true;
                        if (currentStage >= 5 || stageFromStatus >= 5)
                        {
                            ignoreActive = false;
                        }
                        // OSRP is detected by a case-insensitive substring match, both in the
                        // record's status abbreviation and in the current outcome text.
                        bool statusIsOSRP = segmentStatusLookups[status.SegmentStatus_ID].SegmentStatus_Abbrev.ToLower().Contains("osrp");
                        bool currentStatusIsOSRP = outcome.ToLower().Contains("osrp");
                        // If both are OSRP, the record wins when its stage is equal or higher,
                        // with no date check. If only the record is OSRP, it wins even at a lower
                        // stage. If only the current outcome is OSRP, the record never wins. For
                        // example, with an OSRP outcome at stage 3, a non-OSRP record at stage 4
                        // is ignored.
                        if (ignoreActive && (currentStatusIsOSRP || statusIsOSRP))
                        {
                            if (currentStatusIsOSRP && statusIsOSRP)
                            {
                                if (stageFromStatus >= currentStage)
                                {
                                    useThisStatus = true;
                                    currentStage = stageFromStatus;
                                }
                            }
                            else if (statusIsOSRP)
                            {
                                useThisStatus = true;
                                currentStage = stageFromStatus;
                            }
                            else
                            {
                                // Do not assign to current status
                                // It is a current OSRP and non-OSRP status
                            }
                        }
                        else
                        {
                            // A record at a higher stage wins without any date check. A
                            // lower-stage record never wins here.
                            if (stageFromStatus > currentStage)
                            {
                                useThisStatus = true;
                                currentStage = stageFromStatus;
                            }
                            else if (stageFromStatus == currentStage)
                            {
                                // StatusDate equal to DateTime.MaxValue marks a record without a
                                // date. Such a record cannot win a tie at the same stage.
                                if (status.StatusDate != DateTime.MaxValue)
                                {
                                    // Only calendar dates are compared, so a later time on the
                                    // same day is still a tie.
                                    if (status.StatusDate.Date > changeDate.Date)
                                    {
                                        useThisStatus = true;
                                    }
                                    else if (status.StatusDate.Date == changeDate.Date)
                                    {
                                        // On the same stage and day, the record's raw
                                        // tblSegmentStatus_ID is compared with the stored stripped
                                        // ID using string.CompareTo, which is culture-sensitive.
                                        // The greater ID wins.
                                        if (status.tblSegmentStatus_ID.CompareTo(currentStageSTRId) > 0)
                                        {
                                            useThisStatus = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // Do not assign to current status
                                    // It is an invalid status from the spreadsheet 
                                }
                            }
                            else
                            {
                                // Do not assign to current status
                                // It is a lower stage status
                            }
                        }
                        // Updating changeDate and currentStageSTRId here means any later record at
                        // the same stage must beat this record, not the original survey.
                        if (useThisStatus)
                        {
                            outcome = segmentStatusLookups[status.SegmentStatus_ID].SegmentStatus_Abbrev;
                            surveyType = status.SegmentStatusType;
                            stageDescription = segmentStageLookups[status.SegmentStage_ID].Segment_Treatment_Stage_Description;
                            changeDate = status.StatusDate;
                            currentStageSTRId = StripWordsFromId(status.tblSegmentStatus_ID);
                        }
                    }
                }

                // currentStage is still -1 only when the fallback survey was used and no status
                // record was applied.
                if (currentStage == -1)
                {
                    // do not write a line to the report if the segment has no status or surveys
                    continue;
                }

                string strStatusFull;
                string strStatusForMapping;
                // strStatusFull lists every matching STR for the XLS and CSV outputs.
                // strStatusForMapping is the single summary value written to the DBF.
                GetSTRStatus(segment, stageRestriction, out strStatusFull, out strStatusForMapping);

                row = (HSSFRow)sheet.CreateRow(rowNumber++);
                int columnNumber = 0;
                cell = (HSSFCell)row.CreateCell(columnNumber++);
                cell.SetCellValue(GetOpDivAndSegNameFromSegment(segment));
                cell.CellStyle = cellStyleData;
                // Only outcome and stageDescription go through QuoteIfContainsComma. The other
                // text fields are appended to the CSV as they are.
                csv.Append(GetOpDivAndSegNameFromSegment(segment));
                cell = (HSSFCell)row.CreateCell(columnNumber++);
                // Length is stored as a number so the totals formula can sum column B.
                cell.SetCellValue(segment.Total_length);
                cell.CellStyle = cellStyleData;
                csv.Append("," + segment.Total_length.ToString());
                cell = (HSSFCell)row.CreateCell(columnNumber++);
                cell.SetCellValue(outcome);
                cell.CellStyle = cellStyleData;
                csv.Append("," + QuoteIfContainsComma(outcome));
                cell = (HSSFCell)row.CreateCell(columnNumber++);
                cell.SetCellValue(stageDescription);
                cell.CellStyle = cellStyleData;
                csv.Append("," + QuoteIfContainsComma(stageDescription));
                cell = (HSSFCell)row.CreateCell(columnNumber++);
                cell.SetCellValue(surveyType);
                cell.CellStyle = cellStyleData;
                csv.Append("," + surveyType);
                cell = (HSSFCell)row.CreateCell(columnNumber++);
                cell.SetCellValue(strStatusFull);
                cell.CellStyle = cellStyleData;
                csv.Append("," + strStatusFull);
                cell = (HSSFCell)row.CreateCell(columnNumber++);
                // The yyyy-MMM-dd pattern gives a four-digit year, an abbreviated month name from
                // the current culture and a two-digit day.
                cell.SetCellValue(changeDate.ToString("yyyy-MMM-dd"));
                cell.CellStyle = cellStyleData;
                csv.Append("," + changeDate.ToString("yyyy-MMM-dd"));
                cell = (HSSFCell)row.CreateCell(columnNumber++);
                cell.SetCellValue(primaryCategory);
                cell.CellStyle = cellStyleData;
                csv.Append("," + primaryCategory);

                // EverOiled comes from a separately chosen survey under the same stage
                // restriction. categories is recreated so counts from the current-status survey do
                // not carry over.
                Survey maxSurvey = GetMaxOilingByLengthSurveyForSegment(segment, DateTime.MinValue, DateTime.Now, stageRestriction);
                bool everOiled = false;
                if (maxSurvey != null)
                {
                    categories = new Dictionary<string, ZoneCount>();
                    // The primary category out value is discarded, so PriOilCat keeps the
                    // current-status survey's value.
                    AddCategoriesForSurvey(maxSurvey, categories, null, out _, out primaryESIType, out notes, out tarballWeathering, false);

                    foreach (string category in categories.Keys)
                    {
                        // NOO is skipped. Any other category with a positive TotalLength sets
                        // EverOiled, and with no maxSurvey the column is 0.
                        if (category == "NOO")
                        {
                            continue;
                        }
                        if (categories[category].TotalLength > 0)
                        {
                            everOiled = true;
                        }
                    }
                }
                cell = (HSSFCell)row.CreateCell(columnNumber++);
                cell.SetCellValue(everOiled ? 1 : 0);
                cell.CellStyle = cellStyleData;
                csv.Append("," + (everOiled ? 1 : 0).ToString());

                bool anySurface;
                bool anySubsurface;
                bool anySubmerged;
                // These flags are taken across all of the segment's cached surveys, not just the
                // survey chosen for the status.
                GetOilLocationsForSegment(segment, stageRestriction, out anySurface, out anySubsurface, out anySubmerged);
                cell = (HSSFCell)row.CreateCell(columnNumber++);
                cell.SetCellValue(anySurface ? 1 : 0);
                cell.CellStyle = cellStyleData;
                csv.Append("," + (anySurface ? 1 : 0).ToString());
                cell = (HSSFCell)row.CreateCell(columnNumber++);
                cell.SetCellValue(anySubsurface ? 1 : 0);
                cell.CellStyle = cellStyleData;
                csv.Append("," + (anySubsurface ? 1 : 0).ToString());
                cell = (HSSFCell)row.CreateCell(columnNumber++);
                cell.SetCellValue(anySubmerged ? 1 : 0);
                cell.CellStyle = cellStyleData;
                csv.Append("," + (anySubmerged ? 1 : 0).ToString());
                csv.AppendLine();

                // Every DBF value is set as a string by column index, following the order of the
                // AddColumn calls.
                var dbfRecord = new DbfRecord(dbf.Header);
                dbfRecord.AllowDecimalTruncate = true;
                dbfRecord[0] = GetOpDivAndSegNameFromSegment(segment);
                dbfRecord[1] = segment.Total_length.ToString();
                dbfRecord[2] = outcome;
                dbfRecord[3] = stageDescription;
                dbfRecord[4] = surveyType;
                // The DBF STR column gets the single summary value rather than the full list
                // written to XLS and CSV.
                dbfRecord[5] = strStatusForMapping;
                // In a .NET custom format, "/" is the current culture's date separator, so this
                // text follows the culture.
                dbfRecord[6] = changeDate.ToString("MM/dd/yyyy");
                dbfRecord[7] = primaryCategory;
                dbfRecord[8] = everOiled ? "1" : "0";
                dbfRecord[9] = anySurface ? "1" : "0";
                dbfRecord[10] = anySubsurface ? "1" : "0";
                dbfRecord[11] = anySubmerged ? "1" : "0";
                dbf.Write(dbfRecord, true);
            }

            // The last sheet's totals are written after the loop. No sheet exists if no segment
            // had any survey.
            if (sheet != null)
            {
                AddSegmentStatusStateTotals(sheet, cellStyleData, cellStyleTotalDecimal, rowNumber);
            }

            dbf.Close();

            // FileMode.Create overwrites an existing workbook file of the same name.
            using (FileStream file = new FileStream(Path.Combine(outputPath, outputFileName), FileMode.Create))
            {
                wb.Write(file);
            }

            // The CSV is built entirely in memory and written in one call at the end.
            File.WriteAllText(Path.Combine(Path.Combine(outputPath, "CSV"), outputFileName.Replace("xls", "csv")), csv.ToString());
        }

        /// <summary>
        /// Sets three flags by scanning every cached survey of the segment, keeping only surveys at
        /// the restricted stage unless stageRestriction is -1. A zone with tidal zone "st"
        /// (case-insensitive) sets anySubmerged, and any other zone sets anySurface. Any trench
        /// sets anySubsurface. Every survey in cachedSegmentSurveys needs entries in
        /// cachedSurveyZones and cachedSurveyTrenches, or the dictionary lookups fail.
        /// </summary>
        private void GetOilLocationsForSegment(Segment segment, int stageRestriction, out bool anySurface, out bool anySubsurface, out bool anySubmerged)
        {
            anySurface = false;
            anySubsurface = false;
            anySubmerged = false;

            foreach (var survey in cachedSegmentSurveys[segment])
            {
                if (stageRestriction != -1)
                {
                    int currentStage = GetStageFromDescriptionOrStrAsInteger(segmentStageLookups[survey.Segment_Treatment_Stage_ID].Segment_Treatment_Stage_Description, null);
                    if (currentStage != stageRestriction)
                    {
                        continue;
                    }
                }
                if(cachedSurveyZones[survey].Count > 0)
                {
                    foreach (var zone in cachedSurveyZones[survey])
                    {
                        if (zone.Z_tidal_Zone.ToLower() == "st")
                        {
                            anySubmerged = true;
                        }
                        else
                        {
                            anySurface = true;
                        }
                    }
                }
                if (cachedSurveyTrenches[survey].Count > 0)
                {
                    anySubsurface = true;
                }
            }
        }

        /// <summary>
        /// Walks all STRs in strs and keeps those at the allowed stage that list this segment in
        /// strSegments. It gives each kept STR a state name, joins them into strStatusFull and
        /// reduces the per-state counts to one strStatusForMapping value. That value stays
        /// "Unknown" when nothing applicable counts.
        /// </summary>
        private void GetSTRStatus(Segment segment, int strStageRestriction, out string strStatusFull, out string strStatusForMapping)
        {
            strStatusFull = "";
            strStatusForMapping = "Unknown";
            int strGeneratedCount = 0;
            int strActiveCount = 0;
            int strOnHoldCount = 0;
            int strReActivatedCount = 0;
            int strCompletedCount = 0;
            int strDeletedCount = 0;
            // Entries appear in strStatusFull in the enumeration order of strs.Keys.
            foreach (var strId in strs.Keys)
            {
                int strStage = GetStageFromDescriptionOrStrAsInteger(null, strs[strId]);
                // Without a restriction, STRs below stage 3 are skipped. With a restriction, only
                // that exact stage is kept.
                if (strStageRestriction == -1)
                {
                    if (strStage < 3)
                    {
                        // Only report STR status for SCAT (Stage 3) and beyond
                        continue;
                    }
                }
                else
                {
                    if (strStage != strStageRestriction)
                    {
                        continue;
                    }
                }
                // An STR with no strSegments entry cannot contain the segment and is skipped.
                if (!strSegments.ContainsKey(strId))
                {
                    continue;
                }
                bool strContainsSegment = false;
                foreach (var strSegment in strSegments[strId])
                {
                    if (strSegment.Segment_ID == segment.Segment_ID)
                    {
                        strContainsSegment = true;
                        break;
                    }
                }
                if (!strContainsSegment)
                {
                    continue;
                }
                
                // The checks below are separate ifs, not else-if, so one status can match several.
                // For example, "Active - on hold" starts with "active" and contains "hold": it
                // increments both the active and on-hold counts, and the later match sets the
                // label to "On Hold".
                string stateName = "";
                if (strs[strId].STRStatus != "")
                {
                    if (strs[strId].STRStatus.Trim().ToLower().StartsWith("generate"))
                    {
                        strGeneratedCount ++;
                        stateName = "Generated";
                    }
                    if (strs[strId].STRStatus.Trim().ToLower().StartsWith("active"))
                    {
                        // An active STR whose hold date is set, meaning not MaxValue, is counted
                        // as Re-Activated instead of Active.
                        if (strs[strId].STR_HoldDate != DateTime.MaxValue)
                        {
                            strReActivatedCount++;
                            stateName = "Re-Activated";
                        }
                        else
                        {
                            strActiveCount++;
                            stateName = "Active";
                        }
                    }
                    if (strs[strId].STRStatus.Trim().ToLower().Contains("hold"))
                    {
                        strOnHoldCount++;
                        stateName = "On Hold";
                    }
                    if (strs[strId].STRStatus.Trim().ToLower().StartsWith("complete"))
                    {
                        strCompletedCount++;
                        stateName = "Completed";
                    }
                    if (strs[strId].STRStatus.Trim().ToLower().StartsWith("delete"))
                    {
                        strDeletedCount++;
                        stateName = "Deleted";
                    }
                }
                // Only fall back to the delivered-to state if the status is something unexpected
                // (e.g. EMPTY, which means not provided)
                if (stateName == "")
                {
                    // A DeliveredTo code other than g, p, a, c or d leaves stateName empty, so the
                    // STR is neither counted nor listed.
                    string state = strs[strId].DeliveredTo.Trim().ToLower();
                    if (state == "g" || state == "p")
                    {
                        strGeneratedCount++;
                        stateName = "Generated";
                    }
                    if (state == "a")
                    {
                        strActiveCount++;
                        stateName = "Active";
                    }
                    if (state == "c")
                    {
                        strCompletedCount++;
                        stateName = "Completed";
                    }
                    if (state == "d")
                    {
                        strDeletedCount++;
                        stateName = "Deleted";
                    }
                }
                // Entries are joined with "; ", for example "STR #12 (Active); STR #15 (On Hold)".
                if (stateName != "")
                {
                    if (strStatusFull != "")
                    {
                        strStatusFull = strStatusFull + "; ";
                    }
                    strStatusFull += "STR #" + strs[strId].STR_Number + " (" + stateName + ")";
                }
            }

            // The summary takes the first state with a nonzero count, in the order Re-Activated,
            // On Hold, Active, Generated, Completed. Deleted counts never affect it, so a segment
            // whose only STRs are deleted stays "Unknown".
            if (strReActivatedCount > 0)
            {
                strStatusForMapping = "Re-Activated";
            }
            else if (strOnHoldCount > 0)
            {
                strStatusForMapping = "On Hold";
            }
            else if (strActiveCount > 0)
            {
                strStatusForMapping = "Active";
            }
            else if (strGeneratedCount > 0)
            {
                strStatusForMapping = "Generated";
            }
            else if (strCompletedCount > 0)
            {
                strStatusForMapping = "Completed";
            }
        }

        /// <summary>
        /// Appends three total rows, in metres, kilometres and miles, starting at the zero-based
        /// index row, which is the sheet's next free row. The sum covers B1:B{row}. With a header
        /// and five data rows, row is 6: Sum(B1:B6) covers Excel rows 1 to 6, the header text is
        /// ignored by SUM, and the totals land in Excel rows 7 to 9.
        /// </summary>
        private void AddSegmentStatusStateTotals(HSSFSheet sheet, HSSFCellStyle cellStyleData, HSSFCellStyle cellStyleTotalDecimal, int row)
        {
            HSSFRow docRow;
            HSSFCell docCell;

            string[] totalNames = new string[] { "m", "km", "mi" };
            double[] totalConvert = new double[] { 1, MetersToKilometers, MetersToMiles };
            int excelRow = row;
            for (int i = 0; i < totalNames.Length; i++)
            {
                docRow = (HSSFRow)sheet.CreateRow(excelRow++);
                docCell = (HSSFCell)docRow.CreateCell(0);
                docCell.SetCellValue("Total (" + totalNames[i] + ")");
                docCell.CellStyle = cellStyleData;

                // String.Format writes the conversion factor using the current culture's number
                // format.
                string totalFormula = String.Format("Sum(B1:B{0}) * {1}", row, totalConvert[i]);
                docCell = (HSSFCell)docRow.CreateCell(1);
                docCell.SetCellFormula(totalFormula);
                docCell.CellStyle = cellStyleTotalDecimal;
            }
        }

        /// <summary>
        /// Writes one row per dated change for each segment. Rows are grouped by segment and
        /// followed by a blank row, and this report has no DBF output and no totals. When
        /// stage4Only is true, only changes whose stage description starts with "4" are shown, and
        /// segments without such a change are omitted entirely.
        /// </summary>
        private void WriteSegmentStatusFullHistoryReport(string outputPath, string outputFileName, bool stage4Only)
        {
            ReportForm.AddOutputText(@"creating report " + outputFileName);

            HSSFWorkbook wb = new HSSFWorkbook();
            InitializeWorkbook(wb);

            HSSFDataFormat format = (HSSFDataFormat)wb.CreateDataFormat();
            HSSFSheet sheet = null;
            HSSFCellStyle cellStyleHeader = CreateCellStyle(wb, true, true, null, HSSFColor.LightCornflowerBlue.Index, true);
            HSSFCellStyle cellStyleData = CreateCellStyle(wb, false, true, null, -1, false);

            HSSFRow row;
            HSSFCell cell;

            int rowNumber = 0;
            string[] header = new string[]{"Segment"
                                ,"SegLength"
                                ,"Date"
                                ,"Status"
                                ,"Stage"
                                ,"Type"
                                ,"PriOilCat"
                                ,"DupDate"
                                };
            StringBuilder csv = new StringBuilder();
            foreach (var headerValue in header)
            {
                if (headerValue != header[0])
                {
                    csv.Append(",");
                }
                csv.Append(headerValue);
            }
            csv.AppendLine();

            string lastOpDiv = "";

            // A new sheet starts whenever the op-div prefix changes. Unlike the status report, no
            // totals are added when a sheet ends.
            foreach (Segment segment in sortedSegments)
            {
                string opDiv = GetOpDivFromSegment(segment).Substring(0, 2);
                if (opDiv != lastOpDiv)
                {
                    sheet = (HSSFSheet)wb.CreateSheet("Segment History " + opDiv);
                    rowNumber = 0;
                    row = (HSSFRow)sheet.CreateRow(rowNumber++);
                    for (int colNumber = 0; colNumber < header.Length; colNumber++)
                    {
                        sheet.SetColumnWidth(colNumber, 256 * 20);
                        cell = (HSSFCell)row.CreateCell(colNumber);
                        cell.SetCellValue(header[colNumber]);
                        cell.CellStyle = cellStyleHeader;
                    }
                    lastOpDiv = opDiv;
                }
                
                // Changes are gathered from four sources: status records, the segment's cached
                // surveys, monitoring surveys and STR dates. They are then sorted together.
                List<SegmentStatusChange> changes = new List<SegmentStatusChange>();
                if (segmentStatuses.ContainsKey(segment.Segment_ID))
                {
                    foreach (SegmentStatus status in segmentStatuses[segment.Segment_ID])
                    {
                        // Suppressed records are still listed, with " (Status Suppressed)"
                        // appended to their type.
                        string suppressed = "";
                        if (status.SuppressStatus)
                        {
                            suppressed = " (Status Suppressed)";
                        }
                        changes.Add(new SegmentStatusChange(SegmentStatusChangeType.SegmentStatusRecord, status.StatusDate, 
                                                            StripWordsFromId(status.tblSegmentStatus_ID), 
                                                            segmentStatusLookups[status.SegmentStatus_ID].SegmentStatus_Abbrev, 
                                                            status.SegmentStatusType + suppressed, 
                                                           segmentStageLookups[status.SegmentStage_ID].Segment_Treatment_Stage_Description, ""));
                    }
                }
                foreach (Survey survey in cachedSegmentSurveys[segment])
                {
                    var categories = new Dictionary<string, ZoneCount>();
                    string primaryCategory;
                    string primaryESIType;
                    string notes;
                    string tarballWeathering;
                    AddCategoriesForSurvey(survey, categories, null, out primaryCategory, out primaryESIType, out notes, out tarballWeathering, false);
                    // The outcome uses the same "other" fallback as the current-status report.
                    string outcome = "other";
                    if (sirLookups.ContainsKey(survey.Segment_Treatment_ID))
                    {
                        outcome = sirLookups[survey.Segment_Treatment_ID].Value;
                    }
                    if (outcome.ToLower().StartsWith("other"))
                    {
                        outcome = survey.Segment_Treatment_Required_Other;
                    }
                    string surveyType = survey.Survey_Type;
                    if (surveyType == "")
                    {
                        surveyType = "Survey";
                    }
                    // A survey with a SIR result or a SIR submitted date gets " / SIR" added to
                    // its type. A SIR result is also appended to its primary category, for example
                    // "A" becomes "A (SIR result: B)". A submitted date adds a separate "SIR
                    // Submitted" change.
                    if (survey.SIROilConditionStatus != "" || survey.SIRDateSubmitted != DateTime.MaxValue)
                    {
                        surveyType = surveyType + " / SIR";
                        if (survey.SIROilConditionStatus != "")
                        {
                            if (primaryCategory != "")
                            {
                                primaryCategory = primaryCategory + " ";
                            }
                            primaryCategory = primaryCategory + "(SIR result: " + survey.SIROilConditionStatus + ")";
                        }
                        if (survey.SIRDateSubmitted != DateTime.MaxValue)
                        {
                            changes.Add(new SegmentStatusChange(SegmentStatusChangeType.SIRSubmitted, survey.SIRDateSubmitted, StripWordsFromId(survey.Survey_ID), survey.SIROilConditionStatus + " (SIR)", "SIR Submitted", segmentStageLookups[survey.Segment_Treatment_Stage_ID].Segment_Treatment_Stage_Description, ""));
                        }
                    }
                    changes.Add(new SegmentStatusChange(SegmentStatusChangeType.Survey, survey.Survey_start_Date_Time, StripWordsFromId(survey.Survey_ID), outcome, surveyType, segmentStageLookups[survey.Segment_Treatment_Stage_ID].Segment_Treatment_Stage_Description, primaryCategory));
                }
                // Every monitoring survey is scanned for each segment and filtered by Segment_ID.
                // These rows are always typed "Monitoring" and get no SIR handling.
                foreach (var survey in monitoringSurveys.Values)
                {
                    if (survey.Segment_ID != segment.Segment_ID)
                    {
                        continue;
                    }
                    var categories = new Dictionary<string, ZoneCount>();
                    string primaryCategory;
                    string primaryESIType;
                    string notes;
                    string tarballWeathering;
                    AddCategoriesForSurvey(survey, categories, null, out primaryCategory, out primaryESIType, out notes, out tarballWeathering, false);
                    string outcome = "other";
                    if (sirLookups.ContainsKey(survey.Segment_Treatment_ID))
                    {
                        outcome = sirLookups[survey.Segment_Treatment_ID].Value;
                    }
                    if (outcome.ToLower().StartsWith("other"))
                    {
                        outcome = survey.Segment_Treatment_Required_Other;
                    }
                    string surveyType = "Monitoring";
                    changes.Add(new SegmentStatusChange(SegmentStatusChangeType.Survey, survey.Survey_start_Date_Time, StripWordsFromId(survey.Survey_ID), outcome, surveyType, segmentStageLookups[survey.Segment_Treatment_Stage_ID].Segment_Treatment_Stage_Description, primaryCategory));
                }
                foreach (var str in sortedSTRs)
                {
                    if (!STRContainsSegment(str, segment))
                    {
                        continue;
                    }
                    // Both DateTime.MinValue and DateTime.MaxValue mean the date is unset. Only
                    // STR dates set to something else add a change row.
                    if (str.STR_GenerateDate != DateTime.MinValue && str.STR_GenerateDate != DateTime.MaxValue)
                    {
                        changes.Add(new SegmentStatusChange(SegmentStatusChangeType.STRGenerated, str.STR_GenerateDate, StripWordsFromId(str.STR_ID), "Generated", "STR #" + str.STR_Number, segmentStageLookups[str.STR_Treatment_Stage_ID].Segment_Treatment_Stage_Description, ""));
                    }
                    if (str.STR_ActiveDate != DateTime.MinValue && str.STR_ActiveDate != DateTime.MaxValue)
                    {
                        changes.Add(new SegmentStatusChange(SegmentStatusChangeType.STRActive, str.STR_ActiveDate, StripWordsFromId(str.STR_ID), "Active", "STR #" + str.STR_Number, segmentStageLookups[str.STR_Treatment_Stage_ID].Segment_Treatment_Stage_Description, ""));
                    }
                    if (str.STR_HoldDate != DateTime.MinValue && str.STR_HoldDate != DateTime.MaxValue)
                    {
                        changes.Add(new SegmentStatusChange(SegmentStatusChangeType.STROnHold, str.STR_HoldDate, StripWordsFromId(str.STR_ID), "On Hold", "STR #" + str.STR_Number, segmentStageLookups[str.STR_Treatment_Stage_ID].Segment_Treatment_Stage_Description, ""));
                    }
                    if (str.STR_ReActivatedDate != DateTime.MinValue && str.STR_ReActivatedDate != DateTime.MaxValue)
                    {
                        changes.Add(new SegmentStatusChange(SegmentStatusChangeType.STRReActivated, str.STR_ReActivatedDate, StripWordsFromId(str.STR_ID), "Re-Activated", "STR #" + str.STR_Number, segmentStageLookups[str.STR_Treatment_Stage_ID].Segment_Treatment_Stage_Description, ""));
                    }
                    if (str.STR_CompletedDate != DateTime.MinValue && str.STR_CompletedDate != DateTime.MaxValue)
                    {
                        changes.Add(new SegmentStatusChange(SegmentStatusChangeType.STRCompleted, str.STR_CompletedDate, StripWordsFromId(str.STR_ID), "Completed", "STR #" + str.STR_Number, segmentStageLookups[str.STR_Treatment_Stage_ID].Segment_Treatment_Stage_Description, ""));
                    }
                    if (str.STR_DeletedDate != DateTime.MinValue && str.STR_DeletedDate != DateTime.MaxValue)
                    {
                        changes.Add(new SegmentStatusChange(SegmentStatusChangeType.STRDeleted, str.STR_DeletedDate, StripWordsFromId(str.STR_ID), "Deleted", "STR #" + str.STR_Number, segmentStageLookups[str.STR_Treatment_Stage_ID].Segment_Treatment_Stage_Description, ""));
                    }
                }
                // Sorts newest first by calendar date, then by RecordDate descending. When both
                // changes are STR kinds with equal RecordDate, they are ordered by ChangeType
                // descending. List.Sort is not stable, so changes that compare fully equal may
                // come out in either order.
                changes.Sort(delegate(SegmentStatusChange c1, SegmentStatusChange c2)
                {
                    if (c1.ChangeDate.Date == c2.ChangeDate.Date)
                    {
                        if (c1.RecordDate == c2.RecordDate)
                        {
                            // STR kinds are recognised by their enum values lying between
                            // STRGenerated and STRDeleted.
                            if (c1.ChangeType >= SegmentStatusChangeType.STRGenerated && c1.ChangeType <= SegmentStatusChangeType.STRDeleted &&
                                c2.ChangeType >= SegmentStatusChangeType.STRGenerated && c2.ChangeType <= SegmentStatusChangeType.STRDeleted ) 
                            {
                                // When the dates are all the same for an STR status, always order them the same way
                                return c2.ChangeType.CompareTo(c1.ChangeType);
                            }
                        }
                        return c2.RecordDate.CompareTo(c1.RecordDate);
                    }
                    return c2.ChangeDate.CompareTo(c1.ChangeDate);
                });
                // Checking first means a segment with no stage 4 change writes no rows and no
                // blank separator row.
                if (stage4Only)
                {
                    bool hasAtLeastOneStage4Change = false;
                    foreach (SegmentStatusChange change in changes)
                    {
                        if (change.Stage.StartsWith("4"))
                        {
                            hasAtLeastOneStage4Change = true;
                        }
                    }
                    if (!hasAtLeastOneStage4Change)
                    {
                        // no changes associated with Stage 4
                        continue;
                    }
                }
                // Holds the calendar date of the last non-STR row written. Because the rows run
                // newest first, a non-STR change on the same day as the previous non-STR row gets
                // a "dup" marker.
                DateTime prevStageChangeSurveyDate = DateTime.MinValue;
                foreach (SegmentStatusChange change in changes)
                {
                    if (stage4Only && !change.Stage.StartsWith("4"))
                    {
                        // only show changes associated with Stage 4
                        continue;
                    }
                    row = (HSSFRow)sheet.CreateRow(rowNumber++);
                    int columnNumber = 0;
                    cell = (HSSFCell)row.CreateCell(columnNumber++);
                    cell.SetCellValue(GetOpDivAndSegNameFromSegment(segment));
                    cell.CellStyle = cellStyleData;
                    csv.Append(GetOpDivAndSegNameFromSegment(segment));
                    cell = (HSSFCell)row.CreateCell(columnNumber++);
                    cell.SetCellValue(segment.Total_length);
                    cell.CellStyle = cellStyleData;
                    csv.Append("," + segment.Total_length.ToString());
                    cell = (HSSFCell)row.CreateCell(columnNumber++);
                    cell.SetCellValue(change.ChangeDate.ToString("yyyy-MMM-dd"));
                    cell.CellStyle = cellStyleData;
                    csv.Append("," + change.ChangeDate.ToString("yyyy-MMM-dd"));
                    cell = (HSSFCell)row.CreateCell(columnNumber++);
                    cell.SetCellValue(change.Status);
                    cell.CellStyle = cellStyleData;
                    csv.Append("," + QuoteIfContainsComma(change.Status));
                    cell = (HSSFCell)row.CreateCell(columnNumber++);
                    cell.SetCellValue(change.Stage);
                    cell.CellStyle = cellStyleData;
                    csv.Append("," + QuoteIfContainsComma(change.Stage));
                    cell = (HSSFCell)row.CreateCell(columnNumber++);
                    cell.SetCellValue(change.StatusType);
                    cell.CellStyle = cellStyleData;
                    csv.Append("," + change.StatusType);
                    cell = (HSSFCell)row.CreateCell(columnNumber++);
                    cell.SetCellValue(change.PrimaryOilingCategory);
                    cell.CellStyle = cellStyleData;
                    csv.Append("," + change.PrimaryOilingCategory);
                    // STR changes are recognised by their type text starting with "STR". They get
                    // no DupDate marker and do not update the previous date.
                    bool isSTR = change.StatusType.StartsWith("STR");
                    cell = (HSSFCell)row.CreateCell(columnNumber++);
                    string dupdate = "";
                    // The marker is "dup" for stages below 3, "dup III" for stage 3 and "dup" plus
                    // the stage number above 3, such as "dup 4". Rows skipped by the stage 4
                    // filter never update the previous date.
                    if (!isSTR && change.ChangeDate.Date == prevStageChangeSurveyDate.Date)
                    {
                        dupdate = "dup";
                        int stageNum = GetStageFromDescriptionOrStrAsInteger(change.Stage, null);
                        if (stageNum == 3)
                        {
                            dupdate += " III";
                        }
                        if (stageNum > 3)
                        {
                            dupdate = dupdate + " " + stageNum.ToString();
                        }
                    }
                    cell.SetCellValue(dupdate);
                    cell.CellStyle = cellStyleData;
                    csv.Append("," + dupdate);
                    csv.AppendLine();
                    if (!isSTR)
                    {
                        prevStageChangeSurveyDate = change.ChangeDate;
                    }
                }
                // Skipping a row index leaves a blank sheet row between segments, and a matching
                // blank line goes into the CSV.
                if (changes.Count > 0)
                {
                    rowNumber ++;
                    csv.AppendLine();
                }
            }

            // FileMode.Create overwrites any existing workbook file. The CSV is written after the
            // workbook, to the CSV subfolder.
            using (FileStream file = new FileStream(Path.Combine(outputPath, outputFileName), FileMode.Create))
            {
                wb.Write(file);
            }

            File.WriteAllText(Path.Combine(Path.Combine(outputPath, "CSV"), outputFileName.Replace("xls", "csv")), csv.ToString());
        }
    }
}
