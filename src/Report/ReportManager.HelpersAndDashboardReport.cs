/*
 * Supplies the report manager with small lookup, ordering and formatting helpers, and builds the
 * dashboard workbook. The zone comparison, ESI and habitat mapping, and state and county tables
 * read shared dictionaries of surveys, segments, zones and cached per-survey lists. Those
 * dictionaries must already hold the keys these methods look up. The reader helpers turn database
 * nulls into empty strings, "0" text or DateTime.MaxValue, so callers get no DBNull values.
 * WriteDashboardReport creates one workbook, adds five sheets in a fixed order and writes it to
 * disk. The oiling breakdown sheet turns per-county lengths into rows, per-state subtotal rows and
 * a grand total row built from spreadsheet formulas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using System.IO;
using NPOI.POIFS;
using NPOI.POIFS.FileSystem;
using NPOI.HPSF;
using System.Windows.Forms;
using System.Data.OleDb;
using NPOI;

namespace Report
{
    public partial class ReportManager
    {
        /// <summary>
        /// Orders two zones by oiling. A non-null zone beats a null one; then the higher category
        /// rank wins, then the longer zone, then the zone whose survey started later. Two nulls, or
        /// a null first zone, give false. Example: both ranks are 4, zoneA has length 0 and a
        /// survey-over-segment length of 120, and zoneB has length 80, so 120 &gt; 80 and the
        /// result is true. Fully equal zones from surveys with the same start time give false, so
        /// the comparison is strict.
        /// </summary>
        private bool ZoneHasMoreOil(Zone zoneA, Zone zoneB)
        {
            if (zoneA == null && zoneB == null)
            {
                return false;
            }
            else if (zoneA == null)
            {
                return false;
            }
            else if (zoneB == null)
            {
                return true;
            }
            else
            {
                int valA = GetCategoryValue(zoneA.SO_Categorization);
                int valB = GetCategoryValue(zoneB.SO_Categorization);

                if (valA > valB)
                {
                    return true;
                }
                else if (valB > valA)
                {
                    return false;
                }
                else
                {
                    // A stored length of exactly zero counts as unmeasured, so the length of the
                    // zone's survey over its segment is used instead. This needs both the survey
                    // and the segment to be present in their dictionaries.
                    double lenA = zoneA.Zone_length;
                    if (lenA == 0.0)
                    {
                        Survey surveyA = surveys[zoneA.Survey_ID];
                        Segment segmentA = segments[surveyA.Segment_ID];
                        lenA = GetLengthOfSegmentSurvey(surveyA, segmentA);
                    }
                    double lenB = zoneB.Zone_length;
                    if (lenB == 0.0)
                    {
                        Survey surveyB = surveys[zoneB.Survey_ID];
                        Segment segmentB = segments[surveyB.Segment_ID];
                        lenB = GetLengthOfSegmentSurvey(surveyB, segmentB);
                    }

                    if (lenA > lenB)
                    {
                        return true;
                    }
                    else if (lenB > lenA)
                    {
                        return false;
                    }
                    else
                    {
                        // Last tie-break: the zone from the later-starting survey counts as more
                        // oiled. Equal start times give false.
                        return surveys[zoneA.Survey_ID].Survey_start_Date_Time > surveys[zoneB.Survey_ID].Survey_start_Date_Time;
                    }
                }
            }
        }

        /// <summary>
        /// Scans the STR's list of segment links for a matching Segment_ID. An STR with no entry in
        /// strSegments holds no segments. The scan is linear in the length of the list.
        /// </summary>
        private bool STRContainsSegment(STR str, Segment segment)
        {
            if (!strSegments.ContainsKey(str.STR_ID))
            {
                return false;
            }
            else
            {
                foreach (SegmentSTR strSegment in strSegments[str.STR_ID])
                {
                    if (strSegment.Segment_ID == segment.Segment_ID)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Collapses any text that begins with undetermined or undefined, in any letter case, to
        /// one fixed spelling, so suffixed variants group together. Any other text, including an
        /// empty string, is returned unchanged.
        /// </summary>
        private string SimplifyTBUndeterminedValues(string categorizationOrError)
        {
            if (categorizationOrError.ToLower().StartsWith("undetermined"))
            {
                return "Undetermined";
            }
            else if (categorizationOrError.ToLower().StartsWith("undefined"))
            {
                return "Undefined";
            }
            else
            {
                return categorizationOrError;
            }
        }

        /// <summary>
        /// Turns a display categorization into the short code used as a key suffix, such as
        /// Heavy_TB or Very_Light, which the breakdown sheet later looks up as county plus code.
        /// Blank or whitespace-only text, and text starting with undetermined or undefined in any
        /// case, become Undefined.
        /// </summary>
        private string MapCategorizationToCode(string categorization)
        {
            if (categorization.ToLower().StartsWith("undetermined") || categorization.ToLower().StartsWith("undefined") || categorization.Trim() == "")
            {
                return "Undefined";
            }
            else
            {
                // This switch matches exactly and case-sensitively, so a label written in a
                // different case, such as heavy tb oiling, falls through and is returned as given.
                switch (categorization)
                {
                    case "Very Light":
                        return "Very_Light";

                    case "Heavy TB Oiling":
                        return "Heavy_TB";

                    case "Moderate TB Oiling":
                        return "Mod_TB";

                    case "Light TB Oiling":
                        return "Light_TB";

                    case "Negligible TB Oiling":
                        return "Neg_TB";
                }

                return categorization;
            }
        }

        /// <summary>
        /// Ranks a categorization by its position in categorizationOrder, with the first entry
        /// ranked highest. The counter starts at the array length and drops by one for each
        /// non-matching entry before the match. With four entries, a match at the first gives 4, a
        /// match at the third gives 2, and no match gives 0, the lowest rank.
        /// </summary>
        private int GetCategoryValue(string categorization)
        {
            int value = categorizationOrder.Length;

            // Only the input is lowered, so entries in categorizationOrder can match only if they
            // are themselves lowercase.
            string compareCat = categorization.ToLower();
            foreach (string cat in categorizationOrder)
            {
                if (compareCat == cat)
                {
                    break;
                }
                value--;
            }

            return value;
        }

        /// <summary>
        /// Picks one ESI shoreline type for a zone: its own non-empty value if it has one,
        /// otherwise one of the types recorded for its survey's segment. A segment with no recorded
        /// types gives an empty string.
        /// </summary>
        private string GetZoneEsiType(Zone zone)
        {
            if (zone.Zone_ESI_shor_type != "")
            {
                return zone.Zone_ESI_shor_type;
            }
            else
            {
                Survey survey = surveys[zone.Survey_ID];
                if (!segmentEsiTypes.ContainsKey(survey.Segment_ID))
                {
                    return "";
                }
                else if (segmentEsiTypes[survey.Segment_ID].Keys.Count == 0)
                {
                    return "";
                }
                else
                {
                    // Types are preferred in this list's order, so a segment that has both 6 and
                    // 3A gets 3A. These are the same ten types that GetHabitatNameFromESIType maps
                    // to Beach or Marsh.
                    string[] possibleTypes = {"3A", "3B", "4", "5", "6", "6A", "10A", "10B", "10C", "10D" };
                    foreach (string possibleType in possibleTypes)
                    {
                        if (segmentEsiTypes[survey.Segment_ID].ContainsKey(possibleType))
                        {
                            return possibleType;
                        }
                    }
                    
                    // No preferred type is present, so the first key in the dictionary's
                    // enumeration order is used. The count check above guarantees that at least
                    // one key exists.
                    string[] esiKeys = new string[segmentEsiTypes[survey.Segment_ID].Keys.Count];
                    segmentEsiTypes[survey.Segment_ID].Keys.CopyTo(esiKeys, 0);

                    return esiKeys[0];
                }
            }
        }

        private string GetMajorityEsiType(Dictionary<string, int> esiTypeCounts)
        {
            string maxType = "<none>";
            int maxValue = 0;
            foreach (string type in esiTypeCounts.Keys)
            {
                if (esiTypeCounts[type] > maxValue)
                {
                    maxValue = esiTypeCounts[type];
                }
            }

            if (maxValue > 0)
            {
                foreach (string type in esiTypeCounts.Keys)
                {
                    if (esiTypeCounts[type] == maxValue)
                    {
                        maxType = type;
                        break;
                    }
                }
            }

            return maxType;
        }

        /// <summary>
        /// Reads the precomputed team list for the survey from the cache. No query is made here, so
        /// the cache must be filled beforehand.
        /// </summary>
        private List<string> GetSurveyTeamMembers(Survey survey)
        {
            return cachedSurveyTeamMembers[survey];
        }

        /// <summary>
        /// Same lookup as GetSurveyTeamMembers, but against the separate cachedSurveyTeamMembersMM
        /// cache.
        /// </summary>
        private List<string> GetSurveyTeamMembersMM(Survey survey)
        {
            return cachedSurveyTeamMembersMM[survey];
        }

        /// <summary>
        /// Builds a one- or two-character label from the start of the zone name: the first
        /// character, plus the second when it is a letter other than S or V in either case.
        /// Examples: AB3 gives AB, As2 gives A, B12 gives B, and an empty name gives an empty
        /// string.
        /// </summary>
        private string GetZoneLetter(Zone zone)
        {
            //take from zone name
            if (zone.Zone_name == "")
            {
                return "";
            }
            else
            {
                string letter = zone.Zone_name.Substring(0, 1);
                if (zone.Zone_name.Length > 1)
                {
                    if (char.IsLetter(zone.Zone_name[1]) && char.ToUpper(zone.Zone_name[1]) != 'S' && char.ToUpper(zone.Zone_name[1]) != 'V')
                    {
                        letter += zone.Zone_name[1];
                    }
                }

                return letter;
            }
        }

        /// <summary>
        /// Expands the four state codes used by the county tables to full names. Any other code, TX
        /// included, is returned unchanged.
        /// </summary>
        private string GetStateNameFromAbbreviation(string state)
        {
            switch (state)
            {
                case "AL":
                    return "Alabama";

                case "FL":
                    return "Florida";

                case "LA":
                    return "Louisiana";

                case "MS":
                    return "Mississippi";
            }

            return state;
        }

        /// <summary>
        /// Maps a four-character code, state prefix followed by county, to a display name. Unknown
        /// codes are returned as given. LAJF and FLJF both map to Jefferson, so the state suffix
        /// that the breakdown sheet appends keeps them apart.
        /// </summary>
        private string GetHumanNameOfCounty(string county)
        {
            switch (county)
            {
                case "LAIB":
                    return "Iberia";

                case "LACA":
                    return "Cameron";

                case "LAJF":
                    return "Jefferson";

                case "LALF":
                    return "LaFourche";

                case "LAPL":
                    return "Plaquemines";

                case "LASB":
                    return "St. Bernard";

                case "LASM":
                    return "St. Mary's";

                case "LATB":
                    return "Terrebonne";

                case "LAVM":
                    return "Vermillion";

                case "LAOR":
                    return "Orleans";

                case "LAST":
                    return "St. Tammany";

                case "LASC":
                    return "St. Charles";

                case "LASJ":
                    return "St. John";

                case "LATA":
                    return "Tangipahoa";

                case "ALMO":
                    return "Mobile";

                case "ALBA":
                    return "Baldwin";

                case "MSJK":
                    return "Jackson";

                case "MSHA":
                    return "Hancock";

                case "MSHR":
                    return "Harrison";

                case "FLBA":
                    return "Bay";

                case "FLES":
                    return "Escambia";

                case "FLGU":
                    return "Gulf";

                case "FLOK":
                    return "Okaloosa";

                case "FLWA":
                    return "Walton";

                case "FLFK":
                    return "Franklin";

                case "FLWK":
                    return "Wakulla";

                case "FLJF":
                    return "Jefferson";

                case "FLTA":
                    return "Taylor";
            }

            return county;
        }

        /// <summary>
        /// Converts statename to 00, parishcode to 00, segement name remains the same
        /// LAIB-SEGMENT 06-04
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string GetNumericSortString(string s)
        {
            // Builds a sort key whose leading digits follow the fixed state and county orders
            // rather than the alphabet. Example: LAIB-SEGMENT 06-04 gives 01 for LA, then 11 for
            // LAIB's position, then the rest of the string, producing 0111-SEGMENT 06-04. The
            // input needs at least two characters; with two or three, only the state digits are
            // returned.
            string stateSortString = GetNumericStateString(s.Substring(0, 2));
            string countySortString = "";
            string segSortString = "";
            if (s.Length >= 4)
            {
                countySortString = GetNumericCountyString(s.Substring(0, 4));
                segSortString = s.Substring(4);
            }
            return stateSortString + countySortString + segSortString;
        }

        /// <summary>
        /// Gives a two-digit state rank. Unlisted states get 99, so they sort after every known
        /// state.
        /// </summary>
        private string GetNumericStateString(string state)
        {
            switch (state)
            {
                case "TX":
                    return "00";

                case "LA":
                    return "01";

                case "MS":
                    return "02";

                case "AL":
                    return "03";

                case "FL":
                    return "04";
            }

            return "99";
        }

        private string GetNumericCountyString(string county)
        {
            // A county's position in this list is its sort rank, formatted as two digits, so LASC
            // is 00 and FLTA is 27. An unlisted code gets 99 and sorts last. Reordering the
            // entries changes the order of every key built by GetNumericSortString.
            List<string> countyOrder = new List<string>() { "LASC", "LASJ", "LATA",
                "LAST", "LAOR", "LASB",
                "LAPL", "LAJF", "LALF",
                "LATB", "LASM", "LAIB",
                "LAVM", "LACA",
                "MSHA", "MSHR", "MSJK", 
                "ALMO", "ALBA",
                "FLES", "FLOK", "FLWA",
                "FLBA", "FLGU", "FLFK",
                "FLWK", "FLJF", "FLTA"};
            int index = countyOrder.IndexOf(county);
            if (index < 0)
            {
                index = 99;
            }

            return index.ToString("00");
        }

        private string GetHabitatNameFromESIType(string esiType)
        {
            switch (esiType)
            {
                case "10A":
                case "10B":
                case "10C":
                case "10D":
                    return "Marsh";

                case "3A":
                case "3B":
                case "4":
                case "5":
                case "6":
                case "6A":
                    return "Beach";
            }
            
            return "Other";
        }

        /// <summary>
        /// Finds a segment by rebuilding each segment's division-and-name key and comparing it with
        /// the input, a linear scan over all segments. The first match wins; no match gives null.
        /// </summary>
        private Segment GetSegmentFromOpDivAndSegName(string opDivSegName)
        {
            foreach (Segment segment in segments.Values)
            {
                if (GetOpDivAndSegNameFromSegment(segment) == opDivSegName)
                {
                    return segment;
                }
            }

            return null;
        }

        /// <summary>
        /// Joins the operational division code and the segment name with a hyphen. This is the key
        /// form that GetSegmentFromOpDivAndSegName compares against and that the trench-only length
        /// tables use.
        /// </summary>
        private string GetOpDivAndSegNameFromSegment(Segment segment)
        {
            return GetOpDivFromSegment(segment) + "-" + segment.Segment_Name;
        }

        private string GetOpDivFromSegment(Segment segment)
        {
            return operationalDivisions[segment.Operational_Division].Op_div;
        }        

        /// <summary>
        /// Returns the named text column trimmed, or an empty string for a database null, so
        /// callers need no DBNull checks. The column must hold a string type, because
        /// OleDbDataReader.GetString does not convert other types.
        /// </summary>
        private string GetString(OleDbDataReader reader, string fieldName)
        {
            if (reader.IsDBNull(reader.GetOrdinal(fieldName)))
            {
                return "";
            }
            else
            {
                return reader.GetString(reader.GetOrdinal(fieldName)).Trim();
            }
        }

        /// <summary>
        /// Like GetString, but accepts any column type by formatting the value with ToString.
        /// Numbers and dates therefore come back as text in the current culture's format.
        /// </summary>
        private string GetAsString(OleDbDataReader reader, string fieldName)
        {
            if (reader.IsDBNull(reader.GetOrdinal(fieldName)))
            {
                return "";
            }
            else
            {
                return reader.GetValue(reader.GetOrdinal(fieldName)).ToString().Trim();
            }
        }

        /// <summary>
        /// A null or whitespace-only number column becomes "0", so a missing number reads as zero
        /// rather than blank. Any other text is returned unchanged.
        /// </summary>
        private string GetNumberAsString(OleDbDataReader reader, string fieldName)
        {
            string value = GetAsString(reader, fieldName);
            if (value == "")
            {
                value = "0";
            }

            return value;
        }

        /// <summary>
        /// A null date becomes DateTime.MaxValue. That value works as a not-set marker and sorts
        /// after every real date.
        /// </summary>
        private DateTime GetDateTime(OleDbDataReader reader, string fieldName)
        {
            if (reader.IsDBNull(reader.GetOrdinal(fieldName)))
            {
                return DateTime.MaxValue;
            }
            else
            {
                return reader.GetDateTime(reader.GetOrdinal(fieldName));
            }
        }

        /// <summary>
        /// Prepares a value as one comma-separated field. Line feeds become a semicolon and a
        /// space, carriage returns are dropped, and double quotes become single quotes. The result
        /// is wrapped in double quotes only if it contains a comma, and because no double quote
        /// remains inside, the wrapping needs no escaping. Example: a, CR LF b first becomes a,; b
        /// and is then returned quoted.
        /// </summary>
        private string QuoteIfContainsComma(string s)
        {
            if (s.Contains("\n"))
            {
                s = s.Replace("\n", "; ");
            }
            if (s.Contains("\r"))
            {
                s = s.Replace("\r", "");
            }
            if (s.Contains("\""))
            {
                s = s.Replace("\"", "'");
            }
            if (s.Contains(","))
            {
                return "\"" + s + "\"";
            }
            else
            {
                return s;
            }
        }

        /// <summary>
        /// Sets thin borders on all four sides of the given style. The style object is changed in
        /// place, so every cell that shares it shows the borders.
        /// </summary>
        private void AddCellStyleBorders(HSSFCellStyle style)
        {
            style.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            style.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            style.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            style.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
        }

        /// <summary>
        /// Converts a zero-based column index to spreadsheet letters. The remainder by 26 gives the
        /// last letter; from 26 upward, the quotient minus one gives the first letter. Examples: 0
        /// gives A, 25 gives Z, 26 gives AA, 27 gives AB and 52 gives BA.
        /// </summary>
        private string GetColumnLetterFromIndex(int i)
        {
            string first = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + (i % 26));
            if (i >= 26)
            {
                first = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + ((i / 26) - 1)) + first;
            }

            return first;
        }

        /// <summary>
        /// Builds the dashboard workbook for one sector and writes it to outputFileName inside
        /// outputPath. The sheets appear as tabs in the order they are added here, and
        /// FileMode.Create replaces any existing file of that name.
        /// </summary>
        private void WriteDashboardReport(string outputPath, string outputFileName, string sector)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            InitializeWorkbook(workbook);

            AddDashboardOilingBreakdownSheet(workbook, sector);
            AddDashboardHabitatSheet(workbook, sector);
            AddDashboardScatSurveysSheet(workbook, sector);
            AddDashboardSTRProgressTrackerSheet(workbook, sector);
            AddDashboardNFTProgressTrackerSheet(workbook, sector);

            // Write the output to a file
            using (FileStream file = new FileStream(Path.Combine(outputPath, outputFileName), FileMode.Create))
            {
                // The using block closes the stream after writing, even if Write throws.
                workbook.Write(file);
            }
        }

        /// <summary>
        /// Segment-OpDiv => length
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, double> GetTrenchOnlyOilingLengthsBySegment()
        {
            // Sums, per division-and-segment key, the length in miles of segments whose most
            // recent survey shows oil only in trenches. That means every zone is categorized noo
            // and at least one trench is not noo.
            Dictionary<string, double> counts = new Dictionary<string, double>();

            foreach (Segment segment in segments.Values)
            {
                //Segment-OpDiv from segment    
                string opDivSegName = GetOpDivAndSegNameFromSegment(segment);

                //most recent survey for segment
                Survey survey = GetMostRecentSurveyForSegment(segment, DateTime.MinValue, DateTime.MaxValue, -1, true);
                // A segment without a returned survey is left out of the table entirely rather
                // than entered with zero.
                if (survey == null)
                {
                    continue;
                }

                // if any zones had any oiling, skip zones
                bool anyZoneOiling = false;
                // The category is lowered before comparing, so NOO and noo both count as no oil. A
                // survey with no zones passes this check.
                foreach (Zone zone in cachedSurveyZones[survey])
                {
                    if (zone.SO_Categorization.ToLower() != "noo")
                    {
                        anyZoneOiling = true;
                    }
                }

                if (anyZoneOiling)
                {
                    continue;
                }

                // if no trench had oiling, skip
                bool anyTrenchOiling = false;
                foreach (Trench trench in cachedSurveyTrenches[survey])
                {
                    if (trench.SubSurfOil_Category.ToLower() != "noo")
                    {
                        anyTrenchOiling = true;
                    }
                }

                // A survey with no subsurface oil either contributes nothing, so the segment is
                // skipped.
                if (!anyTrenchOiling)
                {
                    continue;
                }

                //length of survey or segment
                if (!counts.ContainsKey(opDivSegName))
                {
                    counts[opDivSegName] = 0.0;
                }
                // The survey-over-segment length is scaled by MetersToMiles before adding. The +=
                // keeps any earlier total under the same key.
                counts[opDivSegName] += GetLengthOfSegmentSurvey(survey, segment) * MetersToMiles;
            }

            return counts;
        }

        /// <summary>
        /// County => length
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, double> GetTrenchOnlyOilingLengthsByCounty()
        {
            // Uses the same trench-only selection as GetTrenchOnlyOilingLengthsBySegment, but
            // groups totals by the first four characters of the division-and-segment key. All
            // segments that share that prefix add into one entry.
            Dictionary<string, double> counts = new Dictionary<string, double>();

            foreach (Segment segment in segments.Values)
            {
                //Segment-OpDiv from segment    
                string opDivSegName = GetOpDivAndSegNameFromSegment(segment);

                //most recent survey for segment
                Survey survey = GetMostRecentSurveyForSegment(segment, DateTime.MinValue, DateTime.MaxValue, -1, true);
                if (survey == null)
                {
                    continue;
                }

                // if any zones had any oiling, skip zones
                bool anyZoneOiling = false;
                foreach (Zone zone in cachedSurveyZones[survey])
                {
                    if (zone.SO_Categorization.ToLower() != "noo")
                    {
                        anyZoneOiling = true;
                    }
                }

                if (anyZoneOiling)
                {
                    continue;
                }

                // if no trench had oiling, skip
                bool anyTrenchOiling = false;
                foreach (Trench trench in cachedSurveyTrenches[survey])
                {
                    if (trench.SubSurfOil_Category.ToLower() != "noo")
                    {
                        anyTrenchOiling = true;
                    }
                }

                if (!anyTrenchOiling)
                {
                    continue;
                }

                //length of survey or segment
                string county = opDivSegName.Substring(0, 4);
                if (!counts.ContainsKey(county))
                {
                    counts[county] = 0.0;
                }
                counts[county] += GetLengthOfSegmentSurvey(survey, segment) * MetersToMiles;
            }

            return counts;
        }

        private void AddDashboardOilingBreakdownSheet(HSSFWorkbook workbook, string sector)
        {
            HSSFSheet sheet = (HSSFSheet)workbook.CreateSheet("Oiling Breakdown");

            HSSFDataFormat format = (HSSFDataFormat)workbook.CreateDataFormat();

            HSSFFont boldFont = (HSSFFont)workbook.CreateFont();
            boldFont.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;

            HSSFFont altCellFont = (HSSFFont)workbook.CreateFont();
            altCellFont.FontName = "Times New Roman";

            HSSFFont boldAltCellFont = (HSSFFont)workbook.CreateFont();
            boldAltCellFont.FontName = "Times New Roman";
            boldAltCellFont.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;

            // The palette belongs to the workbook, so replacing these five built-in colour slots
            // with custom RGB values changes those colours wherever the workbook uses them. The
            // three Grey slots serve as the per-state shading below.
            HSSFPalette palette = workbook.GetCustomPalette();
            palette.SetColorAtIndex(HSSFColor.LightGreen.Index, 0xD7, 0xE4, 0xBC);
            palette.SetColorAtIndex(HSSFColor.Lavender.Index, 0xCC, 0xC0, 0xDA);
            palette.SetColorAtIndex(HSSFColor.Grey25Percent.Index, 0xFD, 0xE9, 0xD9);
            palette.SetColorAtIndex(HSSFColor.Grey40Percent.Index, 0xFA, 0xC0, 0x90);
            palette.SetColorAtIndex(HSSFColor.Grey50Percent.Index, 0xF7, 0x96, 0x46);

            // Styles are created once here and shared by many cells. An .xls workbook holds a
            // limited number of distinct cell styles, so creating one style per cell could exceed
            // that limit.
            HSSFCellStyle renderedAltTextStyle = CreateCellStyle(workbook, false, true, boldAltCellFont, -1, true);

            HSSFCellStyle textBoldUnderlined = CreateCellStyle(workbook, true, true, boldFont, -1, true);

            HSSFCellStyle textUnderlined = CreateCellStyle(workbook, true, true, null, -1, true);
            HSSFCellStyle textUnderlinedOilColor = CreateCellStyle(workbook, true, true, null, HSSFColor.LightGreen.Index, true);

            HSSFCellStyle boldTextUnderlined = CreateCellStyle(workbook, true, true, boldFont, -1, true);
            HSSFCellStyle boldTextUnderlinedOilColor = CreateCellStyle(workbook, true, true, boldFont, HSSFColor.LightGreen.Index, true);

            HSSFCellStyle distanceUnderlined = CreateCellStyle(workbook, true, true, altCellFont, -1, true);
            // format.GetFormat registers the 0.0 pattern in the workbook, while the percent-named
            // styles use the built-in 0.00 format index.
            distanceUnderlined.DataFormat = format.GetFormat("0.0");
            HSSFCellStyle percentUnderlined = CreateCellStyle(workbook, true, true, altCellFont, -1, true);
            percentUnderlined.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");
            HSSFCellStyle distanceUnderlinedOilColor = CreateCellStyle(workbook, true, true, boldAltCellFont, HSSFColor.LightGreen.Index, true);
            distanceUnderlinedOilColor.DataFormat = format.GetFormat("0.0");
            HSSFCellStyle percentUnderlinedOilColor = CreateCellStyle(workbook, true, true, boldAltCellFont, HSSFColor.LightGreen.Index, true);
            percentUnderlinedOilColor.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");

            HSSFCellStyle renderedAltTextColor25 = CreateCellStyle(workbook, false, true, boldAltCellFont, HSSFColor.Grey25Percent.Index, true);
            HSSFCellStyle renderedAltTextColor40 = CreateCellStyle(workbook, false, true, boldAltCellFont, HSSFColor.Grey40Percent.Index, true);
            HSSFCellStyle renderedAltTextColor50 = CreateCellStyle(workbook, false, true, boldAltCellFont, HSSFColor.Grey50Percent.Index, true);

            HSSFCellStyle boldTextUnderlinedColor25 = CreateCellStyle(workbook, true, true, boldAltCellFont, HSSFColor.Grey25Percent.Index, true);
            HSSFCellStyle boldTextUnderlinedColor40 = CreateCellStyle(workbook, true, true, boldAltCellFont, HSSFColor.Grey40Percent.Index, true);
            HSSFCellStyle boldTextUnderlinedColor50 = CreateCellStyle(workbook, true, true, boldAltCellFont, HSSFColor.Grey50Percent.Index, true);
            HSSFCellStyle distanceUnderlinedColor25 = CreateCellStyle(workbook, true, true, altCellFont, HSSFColor.Grey25Percent.Index, true);
            distanceUnderlinedColor25.DataFormat = format.GetFormat("0.0");
            HSSFCellStyle percentUnderlinedColor25 = CreateCellStyle(workbook, true, true, altCellFont, HSSFColor.Grey25Percent.Index, true);
            percentUnderlinedColor25.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");
            HSSFCellStyle distanceUnderlinedColor40 = CreateCellStyle(workbook, true, true, altCellFont, HSSFColor.Grey40Percent.Index, true);
            distanceUnderlinedColor40.DataFormat = format.GetFormat("0.0");
            HSSFCellStyle percentUnderlinedColor40 = CreateCellStyle(workbook, true, true, altCellFont, HSSFColor.Grey40Percent.Index, true);
            percentUnderlinedColor40.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");
            HSSFCellStyle distanceUnderlinedColor50 = CreateCellStyle(workbook, true, true, altCellFont, HSSFColor.Grey50Percent.Index, true);
            distanceUnderlinedColor50.DataFormat = format.GetFormat("0.0");
            HSSFCellStyle percentUnderlinedColor50 = CreateCellStyle(workbook, true, true, altCellFont, HSSFColor.Grey50Percent.Index, true);
            percentUnderlinedColor50.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");

            // The comma-separated header text names the nine columns; the Trace label carries a
            // line break inside its cell.
            string headerText = "Segment,Total Shoreline Surveyed,Heavy,Moderate,Light,Very Light,Trace\n(< 1%),No Oil Observed,Oiled as of Last Survey";

            int rowIndex = 0;
            int colIndex = 0;

            // title
            HSSFRow row = (HSSFRow)sheet.CreateRow(rowIndex);
            HSSFCell cell = (HSSFCell)row.CreateCell(0);
            cell.SetCellValue("DETAILED BREAKDOWN OF SURFACE OILING CONDITIIONS - As of Last Stage III Survey");
            cell.CellStyle = textBoldUnderlined;
            for (int i = 1; i <= 8; i++)
            {
                cell = (HSSFCell)row.CreateCell(i);
                cell.CellStyle = textBoldUnderlined;
            }
            sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(rowIndex, rowIndex, 0, 8));
            rowIndex++;
            // rowIndex is passed by reference so the header writer can move it past the rows it
            // adds; the units row then starts at the updated index.
            AddXlsHeader(sheet, ref rowIndex, headerText, "", sector, boldTextUnderlinedOilColor, XlsHeaderFormat.SummaryCountyDashboardDetail);

            //squigglys for 2nd column
            row = (HSSFRow)sheet.CreateRow(rowIndex);
            cell = (HSSFCell)row.CreateCell(0);
            cell.CellStyle = textUnderlined;
            for (int i = 1; i <= 8; i++)
            {
                cell = (HSSFCell)row.CreateCell(i);
                cell.SetCellValue("Miles");
                cell.CellStyle = textUnderlinedOilColor;
            }
            // Merges column A of the previous header row with this units row, so the Segment label
            // spans both rows.
            sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(rowIndex - 1, rowIndex, 0, 0));
            rowIndex++;
            sheet.GetRow(rowIndex - 3).GetCell(0).CellStyle = textUnderlined;
            for (int i = 1; i <= 8; i++)
            {
                sheet.SetColumnWidth(i, 2560);
            }

            // Collects the 0-based index of every county row and leaves out subtotal rows, so the
            // grand totals add counties without counting the state subtotals a second time.
            List<int> rowIndices = new List<int>();

            // data rows
            string currentState = "";
            // stateCount counts the states started so far, and rowsInState counts county rows
            // since the last subtotal. The X styles hold the shading for the current state.
            int stateCount = 0;
            int rowsInState = 0;
            HSSFCellStyle renderedAltTextStyleX = renderedAltTextStyle;
            HSSFCellStyle boldTextUnderlinedColorX = textBoldUnderlined;
            HSSFCellStyle percentUnderlinedColorX = percentUnderlined;

            foreach (string county in sortedCounties)
            {
                // Counties missing from the max-oiling length table get no row. Their state only
                // begins once a county with data appears.
                if (!snappingReportDataD.SegmentOilingLengthsByCountyUsingMaxOiling.ContainsKey(county))
                {
                    continue;
                }

                //add totals for state/sector
                if (currentState != county.Substring(0, 2))
                {
                    if (currentState != "")
                    {
                        row = (HSSFRow)sheet.CreateRow(rowIndex);
                        cell = (HSSFCell)row.CreateCell(0);
                        cell.SetCellValue(currentState + " Totals");
                        cell.CellStyle = boldTextUnderlinedColorX;


                        for (int colIndexX = 1; colIndexX <= 8; colIndexX++)
                        {
                            string colLetterX = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + colIndexX);
                            // Excel rows are 1-based, so the previous state's 0-based rows,
                            // rowIndex - rowsInState through rowIndex - 1, become rowIndex -
                            // rowsInState + 1 through rowIndex. Example: three rows ending before
                            // rowIndex 10 give sum(B8:B10). The column letter is A plus the index,
                            // which is enough for columns B to I.
                            string formulaX = string.Format("sum({0}{1}:{2}{3})", colLetterX, (rowIndex - rowsInState + 1).ToString(), colLetterX, rowIndex.ToString());

                            cell = (HSSFCell)row.CreateCell(colIndexX);
                            cell.SetCellFormula(formulaX);
                            cell.CellStyle = percentUnderlinedColorX;
                        }
                        rowIndex++;
                    }
                    stateCount++;
                    rowsInState = 0;

                    currentState = county.Substring(0, 2);
                    // Shading by state applies only when the report spans several states. MS, AL
                    // and FL get the three custom fills; any other state keeps the styles already
                    // in effect.
                    if (sortedStates.Count > 1)
                    {
                        switch (currentState)
                        {
                            case "MS":
                                renderedAltTextStyleX = renderedAltTextColor25;
                                boldTextUnderlinedColorX = boldTextUnderlinedColor25;
                                percentUnderlinedColorX = percentUnderlinedColor25;
                                break;
                            case "AL":
                                renderedAltTextStyleX = renderedAltTextColor40;
                                boldTextUnderlinedColorX = boldTextUnderlinedColor40;
                                percentUnderlinedColorX = percentUnderlinedColor40;
                                break;
                            case "FL":
                                renderedAltTextStyleX = renderedAltTextColor50;
                                boldTextUnderlinedColorX = boldTextUnderlinedColor50;
                                percentUnderlinedColorX = percentUnderlinedColor50;
                                break;
                        }
                    }
                }

                //row
                rowIndices.Add(rowIndex);
                rowsInState++;
                colIndex = 0;
                row = (HSSFRow)sheet.CreateRow(rowIndex);
                cell = (HSSFCell)row.CreateCell(colIndex++);
                // Appending the state keeps counties with the same name, such as the two
                // Jeffersons, distinguishable.
                cell.SetCellValue(GetHumanNameOfCounty(county) + " - " + currentState);
                cell.CellStyle = renderedAltTextStyleX;


                //total oiling
                cell = (HSSFCell)row.CreateCell(colIndex++);
                double dist = 0.0;
                if (snappingReportDataD.SegmentOilingLengthsByCountyUsingMaxOiling.ContainsKey(county))
                {
                    dist = snappingReportDataD.SegmentOilingLengthsByCountyUsingMaxOiling[county];
                }
                
                // A value that rounds to 0.0 is left blank rather than written as zero. The cell
                // still gets its style, so the borders stay unbroken, and blank cells count as
                // zero in the sums.
                string distString = dist.ToString("0.0");
                if (distString != "0.0")
                {
                    cell.SetCellValue(dist);
                }
                cell.CellStyle = distanceUnderlined;

                //oiling categories
                string[] oilingCategories = { "Heavy", "Moderate", "Light", "Very_Light", "Trace", "NOO" };
                foreach (string oilingCategory in oilingCategories)
                {
                    cell = (HSSFCell)row.CreateCell(colIndex++);
                    dist = 0.0;
                    if (snappingReportDataD.SegmentOilingLengthsByCountyCategoryUsingMaxOiling.ContainsKey(county + "-" + oilingCategory))
                    {
                        dist = snappingReportDataD.SegmentOilingLengthsByCountyCategoryUsingMaxOiling[county + "-" + oilingCategory];
                    }

                    //grab trace oiling for Trace from the tar ball categories
                    if (oilingCategory == "Trace")
                    {
                        // All four tar ball levels add into the Trace column. Example: a county
                        // with 0.2 Trace, 0.3 Light_TB and 0.1 Neg_TB shows 0.6.
                        string[] tarBallCategories = { "Heavy_TB", "Mod_TB", "Light_TB", "Neg_TB" };
                        foreach (string tarBallCategory in tarBallCategories)
                        {
                            if (snappingReportDataD.SegmentOilingLengthsByCountyCategoryUsingMaxOiling.ContainsKey(county + "-" + tarBallCategory))
                            {
                                dist += snappingReportDataD.SegmentOilingLengthsByCountyCategoryUsingMaxOiling[county + "-" + tarBallCategory];
                            }
                        }
                    }

                    distString = dist.ToString("0.0");
                    if (distString != "0.0")
                    {
                        cell.SetCellValue(dist);
                    }
                    cell.CellStyle = distanceUnderlined;
                }

                //oiled is the sum of the oiling categories
                cell = (HSSFCell)row.CreateCell(colIndex++);
                // The oiled column sums C to G, Heavy through Trace, and leaves out H, No Oil
                // Observed. Adding 1 turns the 0-based row into Excel's row number, so row index 5
                // gives sum(C6:G6).
                string formula = string.Format("sum(C{0}:G{0})", (rowIndex + 1).ToString());
                cell.SetCellFormula(formula);
                cell.CellStyle = distanceUnderlined;

                rowIndex++;
            }

            //Add totals for last state/sector
            if (stateCount > 1)
            {
                row = (HSSFRow)sheet.CreateRow(rowIndex);
                cell = (HSSFCell)row.CreateCell(0);
                cell.SetCellValue(currentState + " Totals");
                cell.CellStyle = boldTextUnderlinedColorX;

                for (int colIndexX = 1; colIndexX <= 8; colIndexX++)
                {
                    string colLetterX = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + colIndexX);
                    string formulaX = string.Format("sum({0}{1}:{2}{3})", colLetterX, (rowIndex - rowsInState + 1).ToString(), colLetterX, rowIndex.ToString());

                    cell = (HSSFCell)row.CreateCell(colIndexX);
                    cell.SetCellFormula(formulaX);
                    cell.CellStyle = percentUnderlinedColorX;
                }
                rowIndex++;
            }

            // totals
            row = (HSSFRow)sheet.CreateRow(rowIndex);
            cell = (HSSFCell)row.CreateCell(0);
            cell.SetCellValue("Totals");
            cell.CellStyle = boldTextUnderlined;

            // With no county rows, only the Totals label is written. The last data row leaves
            // colIndex at 9, so the formulas cover columns B to I.
            if (rowIndices.Count > 0)
            {
                for (int colIndexX = 1; colIndexX < colIndex; colIndexX++)
                {
                    string colLetter = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + colIndexX);
                    string cells = "";
                    // References are listed one row at a time rather than as a range, so the state
                    // subtotal rows between counties are skipped. At every 30th position in
                    // rowIndices the current inner sum closes and another opens. Example: with 31
                    // county rows, the 31st reference starts a second group, giving sum(sum(first
                    // thirty),sum(last one)).
                    foreach (int rowIndexX in rowIndices)
                    {
                        if (cells != "")
                        {
                            cells += rowIndices.IndexOf(rowIndexX) % 30 == 0 ? "),sum(" : ","; // an .xls function takes at most 30 arguments
                        }
                        cells += colLetter + (rowIndexX + 1).ToString();
                    }

                    // The outer sum adds the results of the inner groups.
                    string formula = string.Format("sum(sum({0}))", cells);

                    cell = (HSSFCell)row.CreateCell(colIndexX);
                    cell.SetCellFormula(formula);
                    cell.CellStyle = distanceUnderlinedOilColor;
                }
            }
        }
    }
}
