/*
 * Builds two per-zone shoreline reports, each written twice: as a CSV file in the "CSV" subfolder
 * of the output path and as a dBase table in the "DBF" subfolder. The first report walks
 * sortedSegments and chooses one survey per segment inside a date window, either the max-oiling
 * survey or the most recent one. It emits one row for each zone of that survey. The second report
 * walks sortedSurveys and emits every zone of every survey, flagging whether its survey is the
 * segment's most recent or max-oiling survey over all dates. Both read the class's shared state
 * (cachedSurveyZones keyed by survey, segments, sortedSegments, sortedSurveys) and its helpers for
 * quoting, categorization and segment naming.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using System.IO;
using SocialExplorer.IO.FastDBF;

namespace Report
{
    public partial class ReportManager
    {
        /// <summary>
        /// Writes one row per zone of the one survey selected for each segment, within
        /// noEarlierThanDate and noLaterThanDate. DBF records are written zone by zone as the loop
        /// runs. CSV text is gathered in a StringBuilder and saved only at the end. The DBF name
        /// comes from outputFileName by replacing "csv" with "dbf", so "zones.csv" becomes
        /// "zones.dbf".
        /// </summary>
        void WriteShorelineOilingByZoneReport(string reportTitle, ReportType rType, DateTime noEarlierThanDate, DateTime noLaterThanDate, string outputPath, string outputFileName)
        {
            ReportForm.AddOutputText("creating report " + reportTitle);

            DbfFile dbf = new DbfFile();
            // FileMode.Create makes a fresh table on every run. Columns must all be added before
            // any record is built, since each DbfRecord is created from this header.
            dbf.Open(Path.Combine(Path.Combine(outputPath, "DBF"), outputFileName.Replace("csv", "dbf")), FileMode.Create);
            // The order of these 20 AddColumn calls defines record indexes 0 to 19 used below, so
            // adding or moving a column means renumbering every dbfRecord assignment after it.
            dbf.Header.AddColumn(new DbfColumn("UniqueZnID", DbfColumn.DbfColumnType.Character, 32, 0));
            dbf.Header.AddColumn(new DbfColumn("DivSegName", DbfColumn.DbfColumnType.Character, 16, 0));
            dbf.Header.AddColumn(new DbfColumn("Div", DbfColumn.DbfColumnType.Character, 16, 0));
            dbf.Header.AddColumn(new DbfColumn("SegName", DbfColumn.DbfColumnType.Character, 10, 0));
            dbf.Header.AddColumn(new DbfColumn("SegLength", DbfColumn.DbfColumnType.Number, 10, 2));
            // This Date column is filled with an "MM/dd/yyyy" string at index 5.
            dbf.Header.AddColumn(new DbfColumn("SurvDate", DbfColumn.DbfColumnType.Date));
            dbf.Header.AddColumn(new DbfColumn("SStartTime", DbfColumn.DbfColumnType.Character, 10, 0));
            dbf.Header.AddColumn(new DbfColumn("TeamNum", DbfColumn.DbfColumnType.Character, 10, 0));
            dbf.Header.AddColumn(new DbfColumn("ZoneName", DbfColumn.DbfColumnType.Character, 10, 0));
            // Boolean columns are filled with "t" or "f" strings, not with bool values.
            dbf.Header.AddColumn(new DbfColumn("IsPrimary", DbfColumn.DbfColumnType.Boolean));
            dbf.Header.AddColumn(new DbfColumn("ZoneLength", DbfColumn.DbfColumnType.Number, 10, 2));
            dbf.Header.AddColumn(new DbfColumn("ZoneWidth", DbfColumn.DbfColumnType.Number, 10, 2));
            dbf.Header.AddColumn(new DbfColumn("TidalZone", DbfColumn.DbfColumnType.Character, 10, 0));
            dbf.Header.AddColumn(new DbfColumn("SODistro", DbfColumn.DbfColumnType.Number, 10, 2));
            dbf.Header.AddColumn(new DbfColumn("SOThicknes", DbfColumn.DbfColumnType.Character, 10, 0));
            dbf.Header.AddColumn(new DbfColumn("OilingChar", DbfColumn.DbfColumnType.Character, 12, 0));
            dbf.Header.AddColumn(new DbfColumn("OilingCat", DbfColumn.DbfColumnType.Character, 12, 0));
            dbf.Header.AddColumn(new DbfColumn("OilCatCode", DbfColumn.DbfColumnType.Character, 12, 0));
            dbf.Header.AddColumn(new DbfColumn("TBType", DbfColumn.DbfColumnType.Character, 12, 0));
            dbf.Header.AddColumn(new DbfColumn("ESIType", DbfColumn.DbfColumnType.Character, 10, 0));

            StringBuilder sb = new StringBuilder();
            // The CSV header has 21 names, one more than the DBF: SurvDateB holds a second
            // rendering of the survey date and has no DBF column. Header order must match the
            // field order of each row appended below.
            sb.AppendLine("UniqueZnID,DivSegName,Div,SegName,SegLength,SurvDate,SurvDateB,SStartTime,TeamNum,ZoneName,IsPrimary,ZoneLength,ZoneWidth,TidalZone,SODistro,SOThicknes,OilingChar,OilingCat,OilCatCode,TBType,ESIType");
            // Row order follows sortedSegments, and within a segment it follows the order of
            // cachedSurveyZones for the chosen survey.
            foreach (var segment in sortedSegments)
            {
                // get the survey of interest
                Survey survey = null;

                // ZonesMaxOiling selects the survey with the most oiling in the window. Every
                // other ReportType falls to the most recent survey.
                if (rType == ReportType.ZonesMaxOiling)
                {
                    survey = GetMaxOilingSurveyForSegment(segment, noEarlierThanDate, noLaterThanDate);
                }
                else
                {
                    // Passes -1 and true as the extra arguments; the all-zones report calls the
                    // same helper with false and an unbounded date range.
                    survey = GetMostRecentSurveyForSegment(segment, noEarlierThanDate, noLaterThanDate, -1, true);
                }

                // A segment with no qualifying survey in the window contributes no rows to either
                // file.
                if (survey == null) continue;

                // The counter restarts for each segment, so unnamed zones are lettered
                // independently within each chosen survey.
                int countZonesWithNoName = 0;
                foreach (Zone zone in cachedSurveyZones[survey])
                {
                    string zoneName = zone.Zone_name;
                    // Only an empty name takes this branch; a null name skips it and adds nothing
                    // to the ID when concatenated.
                    if (zoneName == "")
                    {
                        // Counts down from 'z' by code point: the first unnamed zone gets "z" (122
                        // - 0), the second "y" (122 - 1), the third "x". After 26 unnamed zones
                        // the 27th yields "`" (code 96).
                        zoneName = char.ConvertFromUtf32(char.ConvertToUtf32("z", 0) - countZonesWithNoName);
                        countZonesWithNoName++;
                    }

                    // The ID joins the division/segment name, the survey start date as eight
                    // digits (year, month, day) and the zone name, so zones from different survey
                    // days stay distinct. The synthetic letter appears only here; the ZoneName
                    // fields still get the raw Zone_name. The DBF column is 32 characters wide.
                    string uniqueZnID = GetOpDivAndSegNameFromSegment(segment) + survey.Survey_start_Date_Time.ToString("yyyyMMdd") + zoneName;
                    // Fields go through QuoteIfContainsComma one by one and must stay in header
                    // order. The survey start is rendered three ways: full date and time, a date
                    // with the abbreviated month name (SurvDateB), and time alone. ToString uses
                    // the current culture, so month names and decimal separators follow the
                    // machine's settings. Booleans appear here as "True"/"False", while the DBF
                    // gets "t"/"f".
                    sb.AppendLine(
                        QuoteIfContainsComma(uniqueZnID) + "," +
                        QuoteIfContainsComma(GetOpDivAndSegNameFromSegment(segment)) + "," +
                        QuoteIfContainsComma(GetOpDivFromSegment(segment)) + "," +
                        QuoteIfContainsComma(segment.Segment_Name) + "," +
                        QuoteIfContainsComma(segment.Total_length.ToString()) + "," +
                        QuoteIfContainsComma(survey.Survey_start_Date_Time.ToString("yyyy-MM-dd HH:mm")) + "," +
                        QuoteIfContainsComma(survey.Survey_start_Date_Time.ToString("yyyy-MMM-dd")) + "," +
                        QuoteIfContainsComma(survey.Survey_start_Date_Time.ToString("HH:mm")) + "," +
                        QuoteIfContainsComma(survey.Survey_Name) + "," +
                        QuoteIfContainsComma(zone.Zone_name) + "," +
                        QuoteIfContainsComma(zone.Primary_Zone.ToString()) + "," +
                        QuoteIfContainsComma(zone.Zone_length.ToString()) + "," +
                        QuoteIfContainsComma(zone.zone_width.ToString()) + "," +
                        QuoteIfContainsComma(zone.Z_tidal_Zone) + "," +
                        QuoteIfContainsComma(zone.Surface_Oil_Distribution.ToString()) + "," +
                        QuoteIfContainsComma(zone.SO_Thickness) + "," +
                        QuoteIfContainsComma(zone.SO_Character) + "," +
                        QuoteIfContainsComma(SimplifyTBUndeterminedValues(zone.SO_Categorization)) + "," +
                        QuoteIfContainsComma(MapCategorizationToCode(zone.SO_Categorization)) + "," +
                        QuoteIfContainsComma(zone.TB_weathered) + "," +
                        QuoteIfContainsComma(zone.Zone_ESI_shor_type));

                    // DBase
                    DbfRecord dbfRecord = new DbfRecord(dbf.Header);
                    dbfRecord.AllowDecimalTruncate = true;
                    // Indexes mirror the AddColumn order above: 0 is UniqueZnID through 19
                    // ESIType. There is no entry for SurvDateB.
                    dbfRecord[0] = uniqueZnID;
                    dbfRecord[1] = GetOpDivAndSegNameFromSegment(segment);
                    dbfRecord[2] = GetOpDivFromSegment(segment);
                    dbfRecord[3] = segment.Segment_Name;
                    // Numeric columns receive strings made by ToString, formatted with the current
                    // culture.
                    dbfRecord[4] = segment.Total_length.ToString();
                    // Date column value, formatted month/day/year, unlike the ISO-style CSV date.
                    dbfRecord[5] = survey.Survey_start_Date_Time.ToString("MM/dd/yyyy");
                    dbfRecord[6] = survey.Survey_start_Date_Time.ToString("HH:mm");
                    dbfRecord[7] = survey.Survey_Name;
                    dbfRecord[8] = zone.Zone_name;
                    dbfRecord[9] = zone.Primary_Zone ? "t" : "f";
                    dbfRecord[10] = zone.Zone_length.ToString();
                    dbfRecord[11] = zone.zone_width.ToString();
                    dbfRecord[12] = zone.Z_tidal_Zone;
                    dbfRecord[13] = zone.Surface_Oil_Distribution.ToString();
                    dbfRecord[14] = zone.SO_Thickness;
                    dbfRecord[15] = zone.SO_Character;
                    // OilingCat and OilCatCode both derive from the same SO_Categorization value
                    // through two different helpers, as in the CSV row.
                    dbfRecord[16] = SimplifyTBUndeterminedValues(zone.SO_Categorization);
                    dbfRecord[17] = MapCategorizationToCode(zone.SO_Categorization);
                    dbfRecord[18] = zone.TB_weathered;
                    dbfRecord[19] = zone.Zone_ESI_shor_type;
                    // Each zone's record goes to the table immediately, so the DBF grows row by
                    // row.
                    dbf.Write(dbfRecord, true);
                }
            }

            // The DBF is closed after every segment is processed. Only then is the buffered CSV
            // saved in one call, so the CSV file appears only after every row has been built.
            dbf.Close();
            // File.WriteAllText replaces any existing file and throws if the "CSV" folder does not
            // exist.
            File.WriteAllText(Path.Combine(Path.Combine(outputPath, "CSV"), outputFileName), sb.ToString());
        }

        /// <summary>
        /// Takes no date window and no report type: every survey in sortedSurveys is included. Each
        /// zone row carries flags saying whether its survey is the segment's most recent or
        /// max-oiling survey over all dates, plus location, cleanup, tar-ball and team fields. It
        /// writes 53 DBF columns and 54 CSV columns, with SurvDateB again CSV-only.
        /// </summary>
        void WriteAllZonesReport(string reportTitle, string outputPath, string outputFileName)
        {
            ReportForm.AddOutputText("creating report " + reportTitle);

            DbfFile dbf = new DbfFile();
            dbf.Open(Path.Combine(Path.Combine(outputPath, "DBF"), outputFileName.Replace("csv", "dbf")), FileMode.Create);
            // These 53 AddColumn calls define record indexes 0 to 52. The eight team columns at
            // the end map to indexes 45 to 52, filled in the final loop.
            dbf.Header.AddColumn(new DbfColumn("UniqueZnID", DbfColumn.DbfColumnType.Character, 32, 0));
            dbf.Header.AddColumn(new DbfColumn("Segment", DbfColumn.DbfColumnType.Character, 20, 0));
            dbf.Header.AddColumn(new DbfColumn("State", DbfColumn.DbfColumnType.Character, 20, 0));
            dbf.Header.AddColumn(new DbfColumn("County", DbfColumn.DbfColumnType.Character, 20, 0));
            dbf.Header.AddColumn(new DbfColumn("OpDiv", DbfColumn.DbfColumnType.Character, 20, 0));
            dbf.Header.AddColumn(new DbfColumn("SegName", DbfColumn.DbfColumnType.Character, 20, 0));
            dbf.Header.AddColumn(new DbfColumn("SegLength", DbfColumn.DbfColumnType.Number, 10, 2));
            dbf.Header.AddColumn(new DbfColumn("SurvDate", DbfColumn.DbfColumnType.Date));
            dbf.Header.AddColumn(new DbfColumn("SStartTime", DbfColumn.DbfColumnType.Character, 10, 0));
            dbf.Header.AddColumn(new DbfColumn("TeamNum", DbfColumn.DbfColumnType.Character, 10, 0));
            dbf.Header.AddColumn(new DbfColumn("IsMRSurv", DbfColumn.DbfColumnType.Boolean));
            dbf.Header.AddColumn(new DbfColumn("IsMaxSurv", DbfColumn.DbfColumnType.Boolean));
            dbf.Header.AddColumn(new DbfColumn("ZoneName", DbfColumn.DbfColumnType.Character, 10, 0));
            dbf.Header.AddColumn(new DbfColumn("ZoneLat", DbfColumn.DbfColumnType.Number, 12, 6));
            dbf.Header.AddColumn(new DbfColumn("ZoneLon", DbfColumn.DbfColumnType.Number, 12, 6));
            dbf.Header.AddColumn(new DbfColumn("ZoneEndLat", DbfColumn.DbfColumnType.Number, 12, 6));
            dbf.Header.AddColumn(new DbfColumn("ZoneEndLon", DbfColumn.DbfColumnType.Number, 12, 6));
            dbf.Header.AddColumn(new DbfColumn("TidalZone", DbfColumn.DbfColumnType.Character, 10, 0));
            dbf.Header.AddColumn(new DbfColumn("IsPrimary", DbfColumn.DbfColumnType.Boolean));
            dbf.Header.AddColumn(new DbfColumn("CleanConcn", DbfColumn.DbfColumnType.Boolean));
            dbf.Header.AddColumn(new DbfColumn("ZoneLength", DbfColumn.DbfColumnType.Number, 10, 2));
            dbf.Header.AddColumn(new DbfColumn("ZoneWidth", DbfColumn.DbfColumnType.Number, 10, 2));
            dbf.Header.AddColumn(new DbfColumn("HtOnPlants", DbfColumn.DbfColumnType.Number, 10, 2));
            dbf.Header.AddColumn(new DbfColumn("PctOverlap", DbfColumn.DbfColumnType.Character, 12, 0));
            // Width 250 matches the truncation applied to Zone_Comment at index 24.
            dbf.Header.AddColumn(new DbfColumn("ZoneCommnt", DbfColumn.DbfColumnType.Character, 250, 0));
            dbf.Header.AddColumn(new DbfColumn("ESIType", DbfColumn.DbfColumnType.Character, 10, 0));
            dbf.Header.AddColumn(new DbfColumn("Debris", DbfColumn.DbfColumnType.Boolean));
            dbf.Header.AddColumn(new DbfColumn("OiledDebris", DbfColumn.DbfColumnType.Boolean));
            dbf.Header.AddColumn(new DbfColumn("SODistro", DbfColumn.DbfColumnType.Number, 10, 2));
            dbf.Header.AddColumn(new DbfColumn("SOThicknes", DbfColumn.DbfColumnType.Character, 10, 0));
            dbf.Header.AddColumn(new DbfColumn("OilingChar", DbfColumn.DbfColumnType.Character, 12, 0));
            dbf.Header.AddColumn(new DbfColumn("OilingCat", DbfColumn.DbfColumnType.Character, 12, 0));
            dbf.Header.AddColumn(new DbfColumn("OilCatCode", DbfColumn.DbfColumnType.Character, 12, 0));
            dbf.Header.AddColumn(new DbfColumn("TBCount", DbfColumn.DbfColumnType.Number, 10, 2));
            dbf.Header.AddColumn(new DbfColumn("TBArea", DbfColumn.DbfColumnType.Number, 10, 2));
            dbf.Header.AddColumn(new DbfColumn("TBAreaUnit", DbfColumn.DbfColumnType.Character, 12, 0));
            dbf.Header.AddColumn(new DbfColumn("TBAvgSize", DbfColumn.DbfColumnType.Number, 10, 2));
            dbf.Header.AddColumn(new DbfColumn("TBMaxSize", DbfColumn.DbfColumnType.Number, 10, 2));
            dbf.Header.AddColumn(new DbfColumn("TBType", DbfColumn.DbfColumnType.Character, 12, 0));
            dbf.Header.AddColumn(new DbfColumn("TBCount1", DbfColumn.DbfColumnType.Number, 10, 2));
            dbf.Header.AddColumn(new DbfColumn("TBType1", DbfColumn.DbfColumnType.Character, 12, 0));
            dbf.Header.AddColumn(new DbfColumn("TBCount2", DbfColumn.DbfColumnType.Number, 10, 2));
            dbf.Header.AddColumn(new DbfColumn("TBType2", DbfColumn.DbfColumnType.Character, 12, 0));
            dbf.Header.AddColumn(new DbfColumn("TBCount3", DbfColumn.DbfColumnType.Number, 10, 2));
            dbf.Header.AddColumn(new DbfColumn("TBType3", DbfColumn.DbfColumnType.Character, 12, 0));
            dbf.Header.AddColumn(new DbfColumn("Team1", DbfColumn.DbfColumnType.Character, 32, 0));
            dbf.Header.AddColumn(new DbfColumn("Team2", DbfColumn.DbfColumnType.Character, 32, 0));
            dbf.Header.AddColumn(new DbfColumn("Team3", DbfColumn.DbfColumnType.Character, 32, 0));
            dbf.Header.AddColumn(new DbfColumn("Team4", DbfColumn.DbfColumnType.Character, 32, 0));
            dbf.Header.AddColumn(new DbfColumn("Team5", DbfColumn.DbfColumnType.Character, 32, 0));
            dbf.Header.AddColumn(new DbfColumn("Team6", DbfColumn.DbfColumnType.Character, 32, 0));
            dbf.Header.AddColumn(new DbfColumn("Team7", DbfColumn.DbfColumnType.Character, 32, 0));
            dbf.Header.AddColumn(new DbfColumn("Team8", DbfColumn.DbfColumnType.Character, 32, 0));

            StringBuilder sb = new StringBuilder();
            // The header must stay in step with the field order of the Append below and the eight
            // team fields appended after it.
            sb.AppendLine("UniqueZnID,Segment,State,County,OpDiv,SegName,SegLength,SurvDate,SurvDateB,SStartTime,TeamNum,IsMRSurv,IsMaxSurv,ZoneName,ZoneLat,ZoneLon,ZoneEndLat,ZoneEndLon,TidalZone,IsPrimary,CleanConcn,ZoneLength,ZoneWidth,HtOnPlants,PctOverlap,ZoneCommnt,ESIType,Debris,OiledDebris,SODistro,SOThicknes,OilingChar,OilingCat,OilCatCode,TBCount,TBArea,TBAreaUnit,TBAvgSize,TBMaxSize,TBType,TBCount1,TBType1,TBCount2,TBType2,TBCount3,TBType3,Team1,Team2,Team3,Team4,Team5,Team6,Team7,Team8");
            foreach (Survey survey in sortedSurveys)
            {
                // Looks up the survey's segment by its Segment_ID. The segment supplies names and
                // length and is the argument for the most-recent and max-oiling checks.
                Segment segment = segments[survey.Segment_ID];
                // A null result leaves all eight team fields blank. A non-null list is read at
                // indexes 0 to 7, so it needs at least eight entries.
                List<string> teamMembers = GetSurveyTeamMembers(survey);

                // Unnamed-zone lettering restarts for each survey, counting down from "z" as in
                // the oiling report.
                int countZonesWithNoName = 0;
                foreach (Zone zone in cachedSurveyZones[survey])
                {
                    // Both flags use DateTime.MinValue and MaxValue, so "most recent" and "max
                    // oiling" are judged over all of the segment's surveys rather than a window.
                    // They are recomputed for each zone, though they depend only on the survey and
                    // its segment.
                    bool isMostRecentSurvey = survey == GetMostRecentSurveyForSegment(segment, DateTime.MinValue, DateTime.MaxValue, -1, false);
                    bool isMaxOilingSurvey = survey == GetMaxOilingSurveyForSegment(segment, DateTime.MinValue, DateTime.MaxValue);

                    string zoneName = zone.Zone_name;
                    if (zoneName == "")
                    {
                        zoneName = char.ConvertFromUtf32(char.ConvertToUtf32("z", 0) - countZonesWithNoName);
                        countZonesWithNoName++;
                    }

                    // Same ID scheme as the oiling report, so one zone of the same survey gets the
                    // same UniqueZnID in both reports.
                    string uniqueZnID = GetOpDivAndSegNameFromSegment(segment) + survey.Survey_start_Date_Time.ToString("yyyyMMdd") + zoneName;

                    string div_seg_name = GetOpDivAndSegNameFromSegment(segment);
                    // Splits at the first '-' only; everything after it stays in parts[1] and is
                    // unused. The prefix is read as two state characters, two county characters
                    // and the rest as division. For a prefix "ABCDEF" this gives "AB", "CD" and
                    // "EF". A prefix shorter than four characters makes Substring throw.
                    string[] parts = div_seg_name.Split("-".ToCharArray(), 2);
                    string state = parts[0].Substring(0, 2);
                    string county = parts[0].Substring(2, 2);
                    string division = parts[0].Substring(4);

                    // CSV file
                    sb.Append(
                        QuoteIfContainsComma(uniqueZnID) + "," +
                        QuoteIfContainsComma(div_seg_name) + "," +
                        QuoteIfContainsComma(state) + "," +
                        QuoteIfContainsComma(county) + "," +
                        QuoteIfContainsComma(division) + "," +
                        QuoteIfContainsComma(segment.Segment_Name) + "," +
                        QuoteIfContainsComma(segment.Total_length.ToString()) + "," +
                        QuoteIfContainsComma(survey.Survey_start_Date_Time.ToString("yyyy-MM-dd HH:mm")) + "," +
                        QuoteIfContainsComma(survey.Survey_start_Date_Time.ToString("yyyy-MMM-dd")) + "," +
                        QuoteIfContainsComma(survey.Survey_start_Date_Time.ToString("HH:mm")) + "," +
                        QuoteIfContainsComma(survey.Survey_Name) + "," +
                        QuoteIfContainsComma(isMostRecentSurvey.ToString()) + "," +
                        QuoteIfContainsComma(isMaxOilingSurvey.ToString()) + "," +
                        QuoteIfContainsComma(zone.Zone_name) + "," +
                        QuoteIfContainsComma(zone.Zone_Lat.ToString()) + "," +
                        QuoteIfContainsComma(zone.Zone_Lon.ToString()) + "," +
                        QuoteIfContainsComma(zone.Zone_End_Lat.ToString()) + "," +
                        QuoteIfContainsComma(zone.Zone_End_Lon.ToString()) + "," +
                        QuoteIfContainsComma(zone.Z_tidal_Zone) + "," +
                        QuoteIfContainsComma(zone.Primary_Zone.ToString()) + "," +
                        QuoteIfContainsComma(zone.Cleanup_Concern.ToString()) + "," +
                        QuoteIfContainsComma(zone.Zone_length.ToString()) + "," +
                        QuoteIfContainsComma(zone.zone_width.ToString()) + "," +
                        QuoteIfContainsComma(zone.HeightOfOilOnPlants.ToString()) + "," +
                        QuoteIfContainsComma(zone.PercentOverlap.ToString()) + "," +
                        QuoteIfContainsComma(zone.Zone_Comment) + "," +
                        QuoteIfContainsComma(zone.Zone_ESI_shor_type) + "," +
                        QuoteIfContainsComma(zone.Debris.ToString()) + "," +
                        QuoteIfContainsComma(zone.OiledDebris.ToString()) + "," +
                        QuoteIfContainsComma(zone.Surface_Oil_Distribution.ToString()) + "," +
                        QuoteIfContainsComma(zone.SO_Thickness) + "," +
                        QuoteIfContainsComma(zone.SO_Character) + "," +
                        QuoteIfContainsComma(SimplifyTBUndeterminedValues(zone.SO_Categorization)) + "," +
                        QuoteIfContainsComma(MapCategorizationToCode(zone.SO_Categorization)) + "," +
                        QuoteIfContainsComma(zone.TB_Count.ToString()) + "," +
                        QuoteIfContainsComma(zone.TB_Count_Area.ToString()) + "," +
                        QuoteIfContainsComma(zone.TB_Count_Area_Units) + "," +
                        QuoteIfContainsComma(zone.TB_Size_av.ToString()) + "," +
                        QuoteIfContainsComma(zone.TB_Size_max.ToString()) + "," +
                        QuoteIfContainsComma(zone.TB_weathered) + "," +
                        QuoteIfContainsComma(zone.TB_Count1.ToString()) + "," +
                        QuoteIfContainsComma(zone.TB_weathered1) + "," +
                        QuoteIfContainsComma(zone.TB_Count2.ToString()) + "," +
                        QuoteIfContainsComma(zone.TB_weathered2) + "," +
                        QuoteIfContainsComma(zone.TB_Count3.ToString()) + "," +
                        QuoteIfContainsComma(zone.TB_weathered3));

                    // Each team field carries its own leading comma, continuing the row after
                    // TBType3.
                    for (int i = 0; i < 8; i++)
                    {
                        sb.Append("," + QuoteIfContainsComma(teamMembers == null ? "" : teamMembers[i]));
                    }
                    // Ends the CSV row only after all 54 fields.
                    sb.AppendLine();

                    // DBase
                    DbfRecord dbfRecord = new DbfRecord(dbf.Header);
                    dbfRecord.AllowDecimalTruncate = true;
                    dbfRecord[0] = uniqueZnID;
                    dbfRecord[1] = div_seg_name;
                    dbfRecord[2] = state;
                    dbfRecord[3] = county;
                    dbfRecord[4] = division;
                    dbfRecord[5] = segment.Segment_Name;
                    dbfRecord[6] = segment.Total_length.ToString();
                    dbfRecord[7] = survey.Survey_start_Date_Time.ToString("MM/dd/yyyy");
                    dbfRecord[8] = survey.Survey_start_Date_Time.ToString("HH:mm");
                    dbfRecord[9] = survey.Survey_Name;
                    // Flag columns are Boolean, so they get "t" or "f". The CSV holds
                    // "True"/"False" for the same values.
                    dbfRecord[10] = isMostRecentSurvey ? "t" : "f";
                    dbfRecord[11] = isMaxOilingSurvey ? "t" : "f";
                    dbfRecord[12] = zone.Zone_name;
                    dbfRecord[13] = zone.Zone_Lat.ToString();
                    dbfRecord[14] = zone.Zone_Lon.ToString();
                    dbfRecord[15] = zone.Zone_End_Lat.ToString();
                    dbfRecord[16] = zone.Zone_End_Lon.ToString();
                    dbfRecord[17] = zone.Z_tidal_Zone;
                    dbfRecord[18] = zone.Primary_Zone ? "t" : "f";
                    dbfRecord[19] = zone.Cleanup_Concern ? "t" : "f";
                    dbfRecord[20] = zone.Zone_length.ToString();
                    dbfRecord[21] = zone.zone_width.ToString();
                    dbfRecord[22] = zone.HeightOfOilOnPlants.ToString();
                    dbfRecord[23] = zone.PercentOverlap.ToString();
                    // Cuts the comment to the 250-character column width; a 300-character comment
                    // keeps its first 250. The CSV keeps the full text. Zone_Comment must not be
                    // null here, since its Length is read.
                    dbfRecord[24] = zone.Zone_Comment.Substring(0, Math.Min(zone.Zone_Comment.Length, 250));
                    dbfRecord[25] = zone.Zone_ESI_shor_type;
                    dbfRecord[26] = zone.Debris ? "t" : "f";
                    dbfRecord[27] = zone.OiledDebris ? "t" : "f";
                    dbfRecord[28] = zone.Surface_Oil_Distribution.ToString();
                    dbfRecord[29] = zone.SO_Thickness;
                    dbfRecord[30] = zone.SO_Character;
                    // Same pair of categorization helpers as in the CSV row, both applied to
                    // SO_Categorization.
                    dbfRecord[31] = SimplifyTBUndeterminedValues(zone.SO_Categorization);
                    dbfRecord[32] = MapCategorizationToCode(zone.SO_Categorization);
                    dbfRecord[33] = zone.TB_Count.ToString();
                    dbfRecord[34] = zone.TB_Count_Area.ToString();
                    dbfRecord[35] = zone.TB_Count_Area_Units;
                    dbfRecord[36] = zone.TB_Size_av.ToString();
                    dbfRecord[37] = zone.TB_Size_max.ToString();
                    dbfRecord[38] = zone.TB_weathered;
                    dbfRecord[39] = zone.TB_Count1.ToString();
                    dbfRecord[40] = zone.TB_weathered1;
                    dbfRecord[41] = zone.TB_Count2.ToString();
                    dbfRecord[42] = zone.TB_weathered2;
                    dbfRecord[43] = zone.TB_Count3.ToString();
                    dbfRecord[44] = zone.TB_weathered3;
                    // Team member i goes to index 45 + i, so Team1 is index 45 and Team8 is index
                    // 52, matching the last eight AddColumn calls.
                    for (int i = 0; i < 8; i++)
                    {
                        dbfRecord[45 + i] = teamMembers == null ? "" : teamMembers[i];
                    }
                    dbf.Write(dbfRecord, true);
                }
            }

            // As in the oiling report, the DBF is closed before the buffered CSV is saved in one
            // call, replacing any existing file of that name.
            dbf.Close();
            File.WriteAllText(Path.Combine(Path.Combine(outputPath, "CSV"), outputFileName), sb.ToString());
        }
    }
}
