/*
 * Builds six reports from the survey, segment, zone, trench and crew collections that this
 * ReportManager already holds in memory: a dBASE table of monitoring zones, a trench workbook with
 * a matching dBASE table, and four comma-separated text files. Each method logs its start through
 * ReportForm.AddOutputText, then writes its own output on its own, so the methods can run in any
 * order. They share read-only lookups such as segments, surveys, cachedSurveyZones and the sorted
 * lists, which must be filled before any of them is called. Most rows are keyed by text from
 * GetOpDivAndSegNameFromSegment or GetOpDivFromSegment plus a formatted survey date.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using NPOI.POIFS.FileSystem;
using NPOI.HSSF.UserModel;
using SocialExplorer.IO.FastDBF;
using System.ComponentModel;

namespace Report
{
    public partial class ReportManager
    {
        #region Methods

        /// <summary>
        /// Writes one dBASE record per monitoring zone into the DBF subfolder of outputPath. The
        /// column order defined below is the index order used by the record assignments further
        /// down, so a column added or moved here must be matched there.
        /// </summary>
        private void WriteMonitoringAndMaintenanceZonesReport(string outputPath, string outputFileName)
        {
            ReportForm.AddOutputText("creating report " + outputFileName);

            DbfFile dbfFile = new DbfFile();
            DbfRecord dbfRecord;

            // FileMode.Create replaces any earlier file of the same name in the DBF subfolder.
            dbfFile.Open(Path.Combine(
                Path.Combine(outputPath, "DBF"),
                outputFileName
            ), FileMode.Create);

            // Character widths cap the stored text, which is why the zone comment is cut to 250
            // characters to fit ZoneCommnt.
            dbfFile.Header.AddColumn(new DbfColumn("UniqueZnID", DbfColumn.DbfColumnType.Character, 32, 0));
            dbfFile.Header.AddColumn(new DbfColumn("Segment", DbfColumn.DbfColumnType.Character, 20, 0));
            dbfFile.Header.AddColumn(new DbfColumn("State", DbfColumn.DbfColumnType.Character, 20, 0));
            dbfFile.Header.AddColumn(new DbfColumn("County", DbfColumn.DbfColumnType.Character, 20, 0));
            dbfFile.Header.AddColumn(new DbfColumn("OpDiv", DbfColumn.DbfColumnType.Character, 20, 0));
            dbfFile.Header.AddColumn(new DbfColumn("SegName", DbfColumn.DbfColumnType.Character, 20, 0));
            dbfFile.Header.AddColumn(new DbfColumn("SegLength", DbfColumn.DbfColumnType.Number, 10, 2));
            dbfFile.Header.AddColumn(new DbfColumn("SurvDate", DbfColumn.DbfColumnType.Date));
            dbfFile.Header.AddColumn(new DbfColumn("SStartTime", DbfColumn.DbfColumnType.Character, 10, 0));
            dbfFile.Header.AddColumn(new DbfColumn("TeamNum", DbfColumn.DbfColumnType.Character, 10, 0));
            dbfFile.Header.AddColumn(new DbfColumn("ZoneName", DbfColumn.DbfColumnType.Character, 10, 0));
            // Coordinates get six decimal places in a 12-wide numeric field, while lengths and
            // counts use two decimals in width 10.
            dbfFile.Header.AddColumn(new DbfColumn("ZoneLat", DbfColumn.DbfColumnType.Number, 12, 6));
            dbfFile.Header.AddColumn(new DbfColumn("ZoneLon", DbfColumn.DbfColumnType.Number, 12, 6));
            dbfFile.Header.AddColumn(new DbfColumn("ZoneEndLat", DbfColumn.DbfColumnType.Number, 12, 6));
            dbfFile.Header.AddColumn(new DbfColumn("ZoneEndLon", DbfColumn.DbfColumnType.Number, 12, 6));
            dbfFile.Header.AddColumn(new DbfColumn("TidalZone", DbfColumn.DbfColumnType.Character, 10, 0));
            dbfFile.Header.AddColumn(new DbfColumn("IsPrimary", DbfColumn.DbfColumnType.Boolean));
            dbfFile.Header.AddColumn(new DbfColumn("CleanConcn", DbfColumn.DbfColumnType.Boolean));
            dbfFile.Header.AddColumn(new DbfColumn("ZoneLength", DbfColumn.DbfColumnType.Number, 10, 2));
            dbfFile.Header.AddColumn(new DbfColumn("ZoneWidth", DbfColumn.DbfColumnType.Number, 10, 2));
            dbfFile.Header.AddColumn(new DbfColumn("HtOnPlants", DbfColumn.DbfColumnType.Number, 10, 2));
            dbfFile.Header.AddColumn(new DbfColumn("PctOverlap", DbfColumn.DbfColumnType.Character, 12, 0));
            dbfFile.Header.AddColumn(new DbfColumn("ZoneCommnt", DbfColumn.DbfColumnType.Character, 250, 0));
            dbfFile.Header.AddColumn(new DbfColumn("ESIType", DbfColumn.DbfColumnType.Character, 10, 0));
            dbfFile.Header.AddColumn(new DbfColumn("Debris", DbfColumn.DbfColumnType.Boolean));
            dbfFile.Header.AddColumn(new DbfColumn("OiledDebris", DbfColumn.DbfColumnType.Boolean));
            dbfFile.Header.AddColumn(new DbfColumn("SODistro", DbfColumn.DbfColumnType.Number, 10, 2));
            dbfFile.Header.AddColumn(new DbfColumn("SOThicknes", DbfColumn.DbfColumnType.Character, 10, 0));
            dbfFile.Header.AddColumn(new DbfColumn("OilingChar", DbfColumn.DbfColumnType.Character, 12, 0));
            dbfFile.Header.AddColumn(new DbfColumn("OilingCat", DbfColumn.DbfColumnType.Character, 12, 0));
            dbfFile.Header.AddColumn(new DbfColumn("OilCatCode", DbfColumn.DbfColumnType.Character, 12, 0));
            dbfFile.Header.AddColumn(new DbfColumn("TBCount", DbfColumn.DbfColumnType.Number, 10, 2));
            dbfFile.Header.AddColumn(new DbfColumn("TBArea", DbfColumn.DbfColumnType.Number, 10, 2));
            dbfFile.Header.AddColumn(new DbfColumn("TBAreaUnit", DbfColumn.DbfColumnType.Character, 12, 0));
            dbfFile.Header.AddColumn(new DbfColumn("TBAvgSize", DbfColumn.DbfColumnType.Number, 10, 2));
            dbfFile.Header.AddColumn(new DbfColumn("TBMaxSize", DbfColumn.DbfColumnType.Number, 10, 2));
            dbfFile.Header.AddColumn(new DbfColumn("TBType", DbfColumn.DbfColumnType.Character, 12, 0));
            dbfFile.Header.AddColumn(new DbfColumn("TBCount1", DbfColumn.DbfColumnType.Number, 10, 2));
            dbfFile.Header.AddColumn(new DbfColumn("TBType1", DbfColumn.DbfColumnType.Character, 12, 0));
            dbfFile.Header.AddColumn(new DbfColumn("TBCount2", DbfColumn.DbfColumnType.Number, 10, 2));
            dbfFile.Header.AddColumn(new DbfColumn("TBType2", DbfColumn.DbfColumnType.Character, 12, 0));
            dbfFile.Header.AddColumn(new DbfColumn("TBCount3", DbfColumn.DbfColumnType.Number, 10, 2));
            dbfFile.Header.AddColumn(new DbfColumn("TBType3", DbfColumn.DbfColumnType.Character, 12, 0));
            dbfFile.Header.AddColumn(new DbfColumn("Team1", DbfColumn.DbfColumnType.Character, 32, 0));
            dbfFile.Header.AddColumn(new DbfColumn("Team2", DbfColumn.DbfColumnType.Character, 32, 0));
            dbfFile.Header.AddColumn(new DbfColumn("Team3", DbfColumn.DbfColumnType.Character, 32, 0));
            dbfFile.Header.AddColumn(new DbfColumn("Team4", DbfColumn.DbfColumnType.Character, 32, 0));
            dbfFile.Header.AddColumn(new DbfColumn("Team5", DbfColumn.DbfColumnType.Character, 32, 0));
            dbfFile.Header.AddColumn(new DbfColumn("Team6", DbfColumn.DbfColumnType.Character, 32, 0));
            dbfFile.Header.AddColumn(new DbfColumn("Team7", DbfColumn.DbfColumnType.Character, 32, 0));
            dbfFile.Header.AddColumn(new DbfColumn("Team8", DbfColumn.DbfColumnType.Character, 32, 0));

            Segment segment;
            List<string> teamMembers;
            int countZonesWithNoName;
            string zoneName;
            string uniqueZoneID;
            string segNameOpDiv;
            string[] splits;
            string opDiv;
            string stateName;
            string county;
            int i;

            // Zones are matched to surveys by scanning the whole monitoringZones list once per
            // survey, so the cost grows with surveys times zones.
            foreach (Survey survey in monitoringSurveys.Values)
            {
                segment = segments[survey.Segment_ID];

                // Crew names are fetched once per survey and copied into every zone record of that
                // survey.
                teamMembers = GetSurveyTeamMembersMM(survey);

                // The counter is reset for each survey, so generated names for unnamed zones
                // restart at "z" within every survey.
                countZonesWithNoName = 0;
                foreach (Zone zone in monitoringZones)
                {
                    if (zone.Survey_ID != survey.Survey_ID)
                        continue;

                    zoneName = zone.Zone_name;
                    if (zoneName == "")
                    {
                        // Unnamed zones get a letter counting down from "z". The first unnamed
                        // zone in a survey becomes "z", the second "y", the third "x".
                        zoneName = char.ConvertFromUtf32(char.ConvertToUtf32("z", 0) - countZonesWithNoName);
                        countZonesWithNoName++;
                    }

                    // The ID joins the segment text, the survey date and the zone name. For
                    // example, a segment text of "SEG-1", a start date of 15 June 2010 and an
                    // unnamed first zone give "SEG-120100615z".
                    uniqueZoneID = GetOpDivAndSegNameFromSegment(segments[survey.Segment_ID]) + survey.Survey_start_Date_Time.ToString("yyyyMMdd") + zoneName;

                    segNameOpDiv = GetOpDivAndSegNameFromSegment(segment);
                    // Only the part before the first hyphen is split further. The limit of 2 keeps
                    // any later hyphens in the second element.
                    splits = segNameOpDiv.Split("-".ToCharArray(), 2);

                    // The part before the hyphen must have at least four characters, or Substring
                    // throws. For a prefix of "ABCD12", the state is "AB", the county is "CD" and
                    // the division is "12".
                    stateName = splits[0].Substring(0, 2);
                    county = splits[0].Substring(2, 2);
                    opDiv = splits[0].Substring(4);

                    dbfRecord = new DbfRecord(dbfFile.Header);
                    // This lets numeric strings with more decimal places than the column defines
                    // be stored by cutting them short instead of being rejected.
                    dbfRecord.AllowDecimalTruncate = true;
                    dbfRecord[0] = uniqueZoneID;
                    dbfRecord[1] = segNameOpDiv;
                    dbfRecord[2] = stateName;
                    dbfRecord[3] = county;
                    dbfRecord[4] = opDiv;
                    dbfRecord[5] = segment.Segment_Name;
                    dbfRecord[6] = segment.Total_length.ToString();
                    // The date column is given month/day/year text, while the start time goes to a
                    // separate character column as 24-hour hours and minutes.
                    dbfRecord[7] = survey.Survey_start_Date_Time.ToString("MM/dd/yyyy");
                    dbfRecord[8] = survey.Survey_start_Date_Time.ToString("HH:mm");
                    dbfRecord[9] = survey.Survey_Name;
                    // The ZoneName column takes the raw zone name, so for unnamed zones it stays
                    // empty and the generated letter appears only inside UniqueZnID.
                    dbfRecord[10] = zone.Zone_name;
                    dbfRecord[11] = zone.Zone_Lat.ToString();
                    dbfRecord[12] = zone.Zone_Lon.ToString();
                    dbfRecord[13] = zone.Zone_End_Lat.ToString();
                    dbfRecord[14] = zone.Zone_End_Lon.ToString();
                    dbfRecord[15] = zone.Z_tidal_Zone;
                    // Logical columns are filled with the strings "t" and "f".
                    dbfRecord[16] = zone.Primary_Zone ? "t" : "f";
                    dbfRecord[17] = zone.Cleanup_Concern ? "t" : "f";
                    dbfRecord[18] = zone.Zone_length.ToString();
                    dbfRecord[19] = zone.zone_width.ToString();
                    dbfRecord[20] = zone.HeightOfOilOnPlants.ToString();
                    dbfRecord[21] = zone.PercentOverlap.ToString();
                    // Math.Min keeps Substring in range for comments shorter than the
                    // 250-character column.
                    dbfRecord[22] = zone.Zone_Comment.Substring(0, Math.Min(zone.Zone_Comment.Length, 250));
                    dbfRecord[23] = zone.Zone_ESI_shor_type;
                    dbfRecord[24] = zone.Debris ? "t" : "f";
                    dbfRecord[25] = zone.OiledDebris ? "t" : "f";
                    dbfRecord[26] = zone.Surface_Oil_Distribution.ToString();
                    dbfRecord[27] = zone.SO_Thickness;
                    dbfRecord[28] = zone.SO_Character;
                    // The same categorization feeds two columns: OilingCat gets the text after
                    // SimplifyTBUndeterminedValues, and OilCatCode gets the value from
                    // MapCategorizationToCode.
                    dbfRecord[29] = SimplifyTBUndeterminedValues(zone.SO_Categorization);
                    dbfRecord[30] = MapCategorizationToCode(zone.SO_Categorization);
                    dbfRecord[31] = zone.TB_Count.ToString();
                    dbfRecord[32] = zone.TB_Count_Area.ToString();
                    dbfRecord[33] = zone.TB_Count_Area_Units;
                    dbfRecord[34] = zone.TB_Size_av.ToString();
                    dbfRecord[35] = zone.TB_Size_max.ToString();
                    dbfRecord[36] = zone.TB_weathered;
                    dbfRecord[37] = zone.TB_Count1.ToString();
                    dbfRecord[38] = zone.TB_weathered1;
                    dbfRecord[39] = zone.TB_Count2.ToString();
                    dbfRecord[40] = zone.TB_weathered2;
                    dbfRecord[41] = zone.TB_Count3.ToString();
                    dbfRecord[42] = zone.TB_weathered3;

                    // The eight crew columns start at index 43, right after the tarball fields,
                    // and take teamMembers[0] through [7]. When there is no list, all eight are
                    // left blank.
                    for (i = 0; i < 8; i++)
                    {
                        dbfRecord[43 + i] = teamMembers == null ? "" : teamMembers[i];
                    }

                    dbfFile.Write(dbfRecord, true);
                }
            }

            dbfFile.Close();
        }

        /// <summary>
        /// Writes the sub-surface trench data twice, once as an .xls workbook in outputPath and
        /// once as a dBASE table in its DBF subfolder. Trenches are grouped by state in the
        /// workbook, and each workbook row is mirrored by one dBASE record.
        /// </summary>
        private void WriteTrenchesReport(string outputPath, string outputFileName)
        {
            ReportForm.AddOutputText("creating report " + outputFileName);

            // The header array fixes the sheet's column count. The merged state title, the column
            // widths and the header row all loop over its length, and the data cells below are
            // written in this order.
            string[] headerValues = new string[] { "UniqueId", "Division", "Segment Number", "Survey Date", "Trench Name", "Way Point #", "Tidal Zone", "Pit/Trench Depth (cm)", "Oiling Interval Top (cm)", "Oiling Interval Bottom (cm)", "Distribution", "Oil Character", "Oiling Category Code" };
            DbfFile dbfFile = new DbfFile();
            // Replace changes every "xls" in the name, so "Trenches.xls" is written as
            // "Trenches.dbf".
            dbfFile.Open(
                Path.Combine(
                Path.Combine(outputPath, "DBF"),
                outputFileName.Replace("xls", "dbf")), FileMode.Create);

            dbfFile.Header.AddColumn(new DbfColumn("UniqueId", DbfColumn.DbfColumnType.Character, 32, 0));
            dbfFile.Header.AddColumn(new DbfColumn("Division", DbfColumn.DbfColumnType.Character, 20, 0));
            dbfFile.Header.AddColumn(new DbfColumn("SegNum", DbfColumn.DbfColumnType.Character, 20, 0));
            dbfFile.Header.AddColumn(new DbfColumn("SurvDate", DbfColumn.DbfColumnType.Date));
            dbfFile.Header.AddColumn(new DbfColumn("TrenchName", DbfColumn.DbfColumnType.Character, 20, 0));
            dbfFile.Header.AddColumn(new DbfColumn("WayPoint", DbfColumn.DbfColumnType.Character, 20, 0));
            dbfFile.Header.AddColumn(new DbfColumn("TidalZone", DbfColumn.DbfColumnType.Character, 32, 0));
            dbfFile.Header.AddColumn(new DbfColumn("DepthCm", DbfColumn.DbfColumnType.Number, 10, 2));
            dbfFile.Header.AddColumn(new DbfColumn("TopCm", DbfColumn.DbfColumnType.Number, 10, 2));
            dbfFile.Header.AddColumn(new DbfColumn("BottomCm", DbfColumn.DbfColumnType.Number, 10, 2));
            dbfFile.Header.AddColumn(new DbfColumn("Distributn", DbfColumn.DbfColumnType.Character, 32, 0));
            dbfFile.Header.AddColumn(new DbfColumn("OilChar", DbfColumn.DbfColumnType.Character, 32, 0));
            dbfFile.Header.AddColumn(new DbfColumn("OilCatCode", DbfColumn.DbfColumnType.Character, 32, 0));

            HSSFWorkbook workbook = new HSSFWorkbook();
            InitializeWorkbook(workbook);
            HSSFDataFormat customFormater = (HSSFDataFormat)workbook.CreateDataFormat();

            HSSFSheet trenchesSheet = (HSSFSheet)workbook.CreateSheet("Sub-Surface Oil (Trenches)");

            //  create fonts
            HSSFFont headerFont = (HSSFFont)workbook.CreateFont();
            // One bold font is shared by the state title style and the table header style.
            headerFont.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;

            //  create cell styles
            HSSFCellStyle stateStyle = CreateCellStyle(
                workbook,
                false,
                false,
                headerFont,
                -1,
                false);

            HSSFCellStyle tableHeaderStyle = CreateCellStyle(
                workbook,
                false,
                true,
                headerFont,
                NPOI.HSSF.Util.HSSFColor.LightCornflowerBlue.Index,
                false);

            HSSFCellStyle defaultCellStyle = CreateCellStyle(
                workbook,
                false,
                true,
                null,
                -1,
                false);

            HSSFCellStyle decimalCellStyle = CreateCellStyle(
                workbook,
                false,
                true,
                null,
                -1,
                false);
            // Depth and interval values are written as numbers, and this format shows them with
            // two decimals while keeping the full value in the cell.
            decimalCellStyle.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");

            int rowIndex = 0, indx;
            HSSFRow row;
            HSSFCell cell;

            //  set column widths
            for (indx = 0; indx < headerValues.Length; indx++)
            {
                // NPOI widths are in 1/256 of a character, so 6912 gives 27 character widths for
                // each of the 13 columns.
                trenchesSheet.SetColumnWidth(indx, 6912);
            }

            Survey survey;
            Segment segment;
            string segmentID;
            int cellRef;
            string uniqueId;
            DbfRecord dbfRec;

            //  for each state
            foreach (string s in sortedStates)
            {
                row = (HSSFRow)trenchesSheet.CreateRow(rowIndex);
                cell = (HSSFCell)row.CreateCell(0);
                cell.SetCellValue(GetStateNameFromAbbreviation(s));
                cell.CellStyle = stateStyle;
                trenchesSheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(rowIndex, rowIndex, 0, headerValues.Length - 1));
                rowIndex++;

                row = (HSSFRow)trenchesSheet.CreateRow(rowIndex++);
                for (indx = 0; indx < headerValues.Length; indx++)
                {
                    cell = (HSSFCell)row.CreateCell(indx);
                    cell.SetCellValue(headerValues[indx]);
                    cell.CellStyle = tableHeaderStyle;
                }

                // Every trench is checked against every state. A trench appears under a state only
                // when its segment text begins with that state abbreviation, so trenches whose
                // prefix matches no entry in sortedStates are written to neither output.
                foreach (Trench trench in sortedTrenches)
                {
                    // Both lookups throw if the trench's survey or that survey's segment is not in
                    // the dictionaries.
                    survey = surveys[trench.Survey_ID];
                    segment = segments[survey.Segment_ID];
                    segmentID = GetOpDivAndSegNameFromSegment(segment);
                    if (!segmentID.StartsWith(s))
                        continue;

                    row = (HSSFRow)trenchesSheet.CreateRow(rowIndex++);
                    cellRef = 0;

                    // The ID is the survey date, then the survey name, then the waypoint, with no
                    // separators. For example, "20100615" + "T3" + "12" gives "20100615T312".
                    uniqueId = survey.Survey_start_Date_Time.ToString("yyyyMMdd") + survey.Survey_Name + trench.WayPoint;
                    cell = (HSSFCell)row.CreateCell(cellRef++);
                    cell.SetCellValue(uniqueId);
                    cell.CellStyle = defaultCellStyle;

                    cell = (HSSFCell)row.CreateCell(cellRef++);
                    cell.SetCellValue(GetOpDivFromSegment(segment));
                    cell.CellStyle = defaultCellStyle;

                    cell = (HSSFCell)row.CreateCell(cellRef++);
                    cell.SetCellValue(segment.Segment_Name);
                    cell.CellStyle = defaultCellStyle;

                    cell = (HSSFCell)row.CreateCell(cellRef++);
                    // The sheet shows the date as day-month-year text, while the DBF record below
                    // gets month/day/year text for its date column.
                    cell.SetCellValue(survey.Survey_start_Date_Time.ToString("dd-MMM-yyyy"));
                    cell.CellStyle = defaultCellStyle;

                    cell = (HSSFCell)row.CreateCell(cellRef++);
                    cell.SetCellValue(trench.Trench_name);
                    cell.CellStyle = defaultCellStyle;

                    cell = (HSSFCell)row.CreateCell(cellRef++);
                    cell.SetCellValue(trench.WayPoint);
                    cell.CellStyle = defaultCellStyle;

                    cell = (HSSFCell)row.CreateCell(cellRef++);
                    cell.SetCellValue(trench.Tidal_Zone);
                    cell.CellStyle = defaultCellStyle;

                    cell = (HSSFCell)row.CreateCell(cellRef++);
                    cell.SetCellValue(trench.Trench_depth);
                    cell.CellStyle = decimalCellStyle;

                    cell = (HSSFCell)row.CreateCell(cellRef++);
                    cell.SetCellValue(trench.Oiled_Interval_Top);
                    cell.CellStyle = decimalCellStyle;

                    cell = (HSSFCell)row.CreateCell(cellRef++);
                    cell.SetCellValue(trench.Oiled_Interval_Bottom);
                    cell.CellStyle = decimalCellStyle;

                    cell = (HSSFCell)row.CreateCell(cellRef++);
                    cell.SetCellValue(trench.OilDistribution);
                    cell.CellStyle = defaultCellStyle;

                    cell = (HSSFCell)row.CreateCell(cellRef++);
                    cell.SetCellValue(trench.SubSurfOil_Char);
                    cell.CellStyle = defaultCellStyle;

                    cell = (HSSFCell)row.CreateCell(cellRef++);
                    cell.SetCellValue(MapCategorizationToCode(trench.SubSurfOil_Category));
                    cell.CellStyle = defaultCellStyle;

                    // The DBF record is built inside the state loop, so it is written in the same
                    // grouping and order as the sheet rows.
                    dbfRec = new DbfRecord(dbfFile.Header);
                    dbfRec.AllowDecimalTruncate = true;
                    dbfRec[0] = uniqueId;
                    dbfRec[1] = GetOpDivFromSegment(segment);
                    dbfRec[2] = segment.Segment_Name;
                    dbfRec[3] = survey.Survey_start_Date_Time.ToString("MM/dd/yyyy");
                    dbfRec[4] = trench.Trench_name;
                    dbfRec[5] = trench.WayPoint;
                    dbfRec[6] = trench.Tidal_Zone;
                    dbfRec[7] = trench.Trench_depth.ToString();
                    dbfRec[8] = trench.Oiled_Interval_Top.ToString();
                    dbfRec[9] = trench.Oiled_Interval_Bottom.ToString();
                    dbfRec[10] = trench.OilDistribution;
                    dbfRec[11] = trench.SubSurfOil_Char;
                    dbfRec[12] = MapCategorizationToCode(trench.SubSurfOil_Category);

                    dbfFile.Write(dbfRec, true);
                }

                rowIndex++;
            }

            // The DBF is closed before the workbook is saved. The workbook lives only in memory
            // until Write is called.
            dbfFile.Close();

            // Write the output to a file
            using (FileStream file = new FileStream(Path.Combine(outputPath, outputFileName), FileMode.Create))
            {
                workbook.Write(file);
            }
        }

        /// <summary>
        /// Writes a comma-separated table of total zone length per county and shoreline type, split
        /// across four oiling categories, to outputFilePath.
        /// </summary>
        private void WriteOilingByCountyESIReport(string reportTitle, string outputFilePath)
        {
            ReportForm.AddOutputText("creating report " + reportTitle);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("CountyPrsh,ESIType,Heavy,Moderate,Light,Very_Light");

            List<Zone> localZones;
            string opDiv;
            Dictionary<string, object> esiTypes;
            string t;
            List<string> sortedEsiTypeList;
            Dictionary<string, double> lengthsByCategory;
            double val;

            //  for each county
            foreach (string county in sortedCounties)
            {
                //  find all the zones in that county
                localZones = new List<Zone>();

                // A zone belongs to a county when its division text begins with the county string.
                // sortedZones is scanned once for each county.
                foreach (Zone zone in sortedZones)
                {
                    opDiv = GetOpDivFromSegment(segments[surveys[zone.Survey_ID].Segment_ID]);
                    if (opDiv.StartsWith(county))
                    {
                        localZones.Add(zone);
                    }
                }

                // The dictionary is used only for its keys, as a set that removes duplicate
                // shoreline types.
                esiTypes = new Dictionary<string, object>();

                //  figure out the esi types for the zones in that county
                foreach (Zone zone in localZones)
                {
                    t = GetZoneEsiType(zone);
                    if (t == "")
                        t = "<none>";
                    esiTypes[t] = null;
                }

                sortedEsiTypeList = new List<string>();
                sortedEsiTypeList.AddRange(esiTypes.Keys);
                // Any type starting with "<" goes after the others. The remaining types are
                // ordered by the number left after removing the letters A to E, and then by
                // ordinal text when the numbers match. For example, "3B" comes before "10A", and
                // "3A" comes before "3B". Any other non-digit character makes int.Parse throw.
                sortedEsiTypeList.Sort(
                    new Comparison<string>((string a, string b) =>
                    {
                        if (a.StartsWith("<") && b.StartsWith("<"))
                            return 0;
                        if (a.StartsWith("<"))
                            return 1;
                        if (b.StartsWith("<"))
                            return -1;
                        string aa = a.Replace("A", "").Replace("B", "").Replace("C", "").Replace("D", "").Replace("E", "");
                        string bb = b.Replace("A", "").Replace("B", "").Replace("C", "").Replace("D", "").Replace("E", "");
                        int compNum = int.Parse(aa).CompareTo(int.Parse(bb));
                        if (compNum != 0)
                            return compNum;

                        return a.CompareTo(b);
                    })
                );

                //  for each esi type
                foreach (string esiType in sortedEsiTypeList)
                {
                    //  for each oiling category
                    lengthsByCategory = new Dictionary<string, double>();
                    // Lengths are summed by the zone's SO_Categorization text. Only the four names
                    // listed below are written, so sums under any other category do not appear in
                    // the file.
                    foreach (Zone zone in localZones)
                    {
                        t = GetZoneEsiType(zone);
                        if (t == "")
                            t = "<none>";
                        if (t == esiType)
                        {
                            if (!lengthsByCategory.ContainsKey(zone.SO_Categorization))
                                lengthsByCategory[zone.SO_Categorization] = 0;
                            lengthsByCategory[zone.SO_Categorization] += zone.Zone_length;
                        }
                    }

                    sb.Append(QuoteIfContainsComma(county) + "," + QuoteIfContainsComma(esiType));
                    // A category with no zones prints 0. The lookup key is "Very Light" with a
                    // space, while the header column is named Very_Light.
                    foreach (string c in new string[] { "Heavy", "Moderate", "Light", "Very Light" })
                    {
                        val = lengthsByCategory.ContainsKey(c) ? lengthsByCategory[c] : 0;
                        sb.Append("," + QuoteIfContainsComma(val.ToString()));
                    }
                    sb.AppendLine();
                }
            }

            File.WriteAllText(outputFilePath, sb.ToString());
        }

        /// <summary>
        /// Writes a CSV of survey and zone comments that contain any of the substrings "rig", "deb"
        /// or "ris", ignoring case. Each survey is followed by its matching zone comments.
        /// </summary>
        private void WriteRigDebrisReport(string reportTitle, string outputFilePath)
        {
            ReportForm.AddOutputText("creating report " + reportTitle);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("DivSegName,SurvDate,CommentTyp,Comment");

            Segment segment;

            //  for each survey
            foreach (Survey survey in sortedSurveys)
            {
                segment = segments[survey.Segment_ID];

                //  if it has one of the keywords
                if (survey.Survey_Comment.ToLower().Contains("rig") ||
                    survey.Survey_Comment.ToLower().Contains("deb") ||
                    survey.Survey_Comment.ToLower().Contains("ris"))
                {
                    sb.AppendLine(
                        QuoteIfContainsComma(GetOpDivAndSegNameFromSegment(segment)) 
                        + ","
                        + QuoteIfContainsComma(survey.Survey_start_Date_Time.ToString("dd-MMM-yyyy"))
                        + ",Survey,"
                        + QuoteIfContainsComma(survey.Survey_Comment));
                }

                //  for each zone
                foreach (Zone zone in cachedSurveyZones[survey])
                {
                    if (zone.Zone_Comment.ToLower().Contains("rig")
                        || zone.Zone_Comment.ToLower().Contains("deb")
                        || zone.Zone_Comment.ToLower().Contains("ris"))
                    {
                        sb.AppendLine(
                            QuoteIfContainsComma(GetOpDivAndSegNameFromSegment(segment)) 
                            + "," 
                            + QuoteIfContainsComma(survey.Survey_start_Date_Time.ToString("dd-MMM-yyyy"))
                            + ",Zone,"
                            + QuoteIfContainsComma(zone.Zone_Comment));
                    }
                }
            }

            File.WriteAllText(outputFilePath, sb.ToString());
        }

        /// <summary>
        /// Writes one CSV row per survey of each segment into the CSV subfolder of outputPath, in
        /// sortedSegments order.
        /// </summary>
        private void WriteAllSurveysAndSegmentsReport(string outputPath, string outputFileName)
        {
            ReportForm.AddOutputText("creating report All Surveys And Segments");

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("DivSegName,SegLength,SurvName,SurvDate,SurvType,SurvDist,Treatment");

            foreach (Segment segment in sortedSegments)
            {
                // The segment name and length are formatted once and used as the first two fields
                // of every row for that segment.
                string segmentColumns = QuoteIfContainsComma(GetOpDivAndSegNameFromSegment(segment)) + "," + segment.Total_length.ToString("0.00");

                // A segment with no surveys still gets one row. It holds "Not Surveyed" plus four
                // empty fields, which fills the seven header columns.
                if (cachedSegmentSurveys[segment].Count == 0)
                    sb.AppendLine(segmentColumns + ",Not Surveyed,,,,");

                foreach (Survey survey in cachedSegmentSurveys[segment])
                {
                    sb.AppendLine(
                        segmentColumns + ","
                        + QuoteIfContainsComma(survey.Survey_Name) + ","
                        + QuoteIfContainsComma(survey.Survey_start_Date_Time.ToString("dd-MMM-yyyy HH:mm")) + ","
                        + QuoteIfContainsComma(survey.Survey_Type) + ","
                        + QuoteIfContainsComma(survey.Survey_dist.ToString("0.00")) + ","
                        + QuoteIfContainsComma(sirLookups.ContainsKey(survey.Segment_Treatment_ID) ? sirLookups[survey.Segment_Treatment_ID].Value : ""));
                }
            }

            File.WriteAllText(Path.Combine(Path.Combine(outputPath, "CSV"), outputFileName), sb.ToString());
        }

        /// <summary>
        /// Writes one CSV row of oiling summaries for each survey that the given person took part
        /// in, following the order of sortedSurveys.
        /// </summary>
        private void WriteShorelineOilingByTeamMemberReport(string reportTitle, string peopleID, string outputFilePath)
        {
            ReportForm.AddOutputText("creating report " + reportTitle);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("DivSegName,SurvDate,TeamNum,Heavy,Moderate,Light,Very Light,Heavy TB,Moderate TB,Light TB,Negligible TB,TB Total,NOO");

            // The dictionary is used only as a set of survey IDs linked to peopleID, so a person
            // linked twice to the same survey still gives one row.
            Dictionary<string, object> memberSurveyIDs = new Dictionary<string, object>();
            foreach (LinkSurveyPeople l in linkSurveyPeople.Values)
            {
                if (l.People_ID == peopleID)
                    memberSurveyIDs[l.Survey_ID] = null;
            }

            foreach (Survey survey in sortedSurveys)
            {
                if (!memberSurveyIDs.ContainsKey(survey.Survey_ID))
                    continue;

                // A new dictionary for each survey keeps category totals from carrying over
                // between rows. AddCategoriesForSurvey fills it, and GetCategorizationsString
                // turns it into the fields after the team number.
                Dictionary<string, ZoneCount> categories = new Dictionary<string, ZoneCount>();
                string primaryCategory, primaryESIType, notes, tarballWeathering;
                AddCategoriesForSurvey(survey, categories, null, out primaryCategory, out primaryESIType, out notes, out tarballWeathering, true);

                sb.AppendLine(
                    QuoteIfContainsComma(GetOpDivAndSegNameFromSegment(segments[survey.Segment_ID])) + ","
                    + QuoteIfContainsComma(survey.Survey_start_Date_Time.ToString("dd-MMM-yyyy")) + ","
                    + QuoteIfContainsComma(survey.Survey_Name) + ","
                    + GetCategorizationsString(categories, true, true));
            }

            File.WriteAllText(outputFilePath, sb.ToString());
        }
        #endregion    //  Methods
    }
}
