/*
 * Reads every table the reports need from the JET database at dbFilePath into the class's
 * dictionaries and checks each child row against its parent. Rows with a broken reference are
 * dropped or given a default value, and each problem is recorded as a message in the warnings set.
 * It then builds sorted lists and per-segment and per-survey caches from those dictionaries and
 * calls the report writers in a fixed order, all sharing the loaded state. Load order matters:
 * lookups and parent tables (divisions, segments, surveys) are read before the rows checked
 * against them. When dateLimit is set, records dated after dateLimitDate are either skipped or
 * have their later dates pushed to DateTime.MaxValue. Any exception stops the run and is shown on
 * the form; the connection is closed and the sorted warnings are printed and saved to warnings.txt
 * either way.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Windows.Forms;
using System.IO;
using System.Web;
using System.Diagnostics;

using NPOI.POIFS;
using NPOI.HSSF;
using NPOI.HSSF.Model;
using NPOI.HSSF.Record;
using NPOI.HSSF.UserModel;
using NPOI.Util;

using SocialExplorer.IO.FastDBF;


namespace Report
{
    public partial class ReportManager
    {
        /// <summary>
        /// Loads all data, then writes every report. databaseDirectoryPath is used only to look for
        /// an optional teams.txt; the database itself is opened from the dbFilePath field, and
        /// output goes under outputDirPath.
        /// </summary>
        public void WriteReports(string databaseDirectoryPath)
        {
            ReportForm.AddOutputText("reading database data...");

            // The file path is wrapped in double quotes inside the connection string, so a path
            // containing spaces or semicolons is read as one value.
            string connectionString =
                "Provider=Microsoft.JET.OLEDB.4.0;" +
                "data source=\"" + dbFilePath + "\"";

            OleDbConnection connection = new OleDbConnection(connectionString);
            // Everything from opening the connection to the last report call runs inside this try.
            // Any exception stops the remaining loading and writing, is shown on the form and is
            // added to the warnings. The finally block closes the connection, and the summary
            // after it still runs.
            try
            {
                connection.Open();
                OleDbCommand command = new OleDbCommand();
                command.Connection = connection;

                // Divisions are keyed by Op_div_ID. A repeated ID overwrites the earlier row
                // through the indexer instead of throwing, so the last row read wins.
                command.CommandText = "SELECT * FROM tblOpDivisions";
                OleDbDataReader r = command.ExecuteReader();
                while (r.Read())
                {
                    OperationalDivision o = new OperationalDivision();
                    o.Op_div_ID = GetString(r, "Op_div_ID");
                    o.Op_div = GetString(r, "Op_div");
                    o.Op_div_description = GetString(r, "Op_div_description");

                    operationalDivisions[o.Op_div_ID] = o;
                }
                // Each reader is closed before the next query is run on the same connection, and a
                // fresh command object is created for every table.
                r.Close();

                command = new OleDbCommand();
                command.Connection = connection;

                command.CommandText = "SELECT * FROM tblLookup_SegmentStatus";
                r = command.ExecuteReader();
                while (r.Read())
                {
                    SegmentStatusLookup o = new SegmentStatusLookup();
                    // Int32.Parse throws a FormatException if the helper returns text that is not
                    // an integer. That exception aborts the whole run through the outer catch, not
                    // just this row.
                    o.SegmentStatus_ID = Int32.Parse(GetNumberAsString(r, "SegmentStatus_ID"));
                    o.SegmentStatus_Abbrev = GetString(r, "SegmentStatus_Abbrev");
                    o.SegmentStatus_Description = GetString(r, "SegmentStatus_Description");

                    segmentStatusLookups[o.SegmentStatus_ID] = o;
                }
                r.Close();

                command = new OleDbCommand();
                command.Connection = connection;

                command.CommandText = "SELECT * FROM tblAdmin_Segment_Treatment_Stage";
                r = command.ExecuteReader();
                while (r.Read())
                {
                    SegmentStageLookup o = new SegmentStageLookup();
                    o.Segment_Treatment_Stage_ID = Int32.Parse(GetNumberAsString(r, "Segment_Treatment_Stage_ID"));
                    o.Segment_Treatment_Stage_Description = GetString(r, "Segment_Treatment_Stage_Description");

                    segmentStageLookups[o.Segment_Treatment_Stage_ID] = o;
                }
                r.Close();
                // Stage 0 is added when the table lacks it, with an empty description. Segment
                // statuses, surveys and STRs all fall back to stage 0 when their stage id is
                // unknown, so this entry must exist before any of those tables is read.
                if (!segmentStageLookups.ContainsKey(0))    // blank string, which is allowed
                {
                    SegmentStageLookup o = new SegmentStageLookup();
                    o.Segment_Treatment_Stage_ID = 0;
                    o.Segment_Treatment_Stage_Description = "";

                    segmentStageLookups[0] = o;
                }

                command = new OleDbCommand();
                command.Connection = connection;

                // Segments must be loaded after the divisions, because each one is kept only if
                // its Operational_Division matches a loaded Op_div_ID.
                command.CommandText = "SELECT * FROM tblSegment";
                r = command.ExecuteReader();
                while (r.Read())
                {
                    Segment o = new Segment();
                    o.Segment_ID = GetString(r, "Segment_ID");
                    o.Operational_Division = GetString(r, "Operational_Division");
                    o.Segment_Name = GetString(r, "Segment_Name");

                    // Total_length goes through Double.Parse, so a value the helper cannot render
                    // as a number stops the run, just like the integer columns.
                    o.Total_length = Double.Parse(GetNumberAsString(r, "Total_length"));
                    o.Access_Backshore = GetString(r, "Access_Backshore");
                    o.Access_Next = GetString(r, "Access_Next");
                    // Yes/no columns are compared with the exact text "True". Any other text,
                    // including an empty string, gives false.
                    o.Access_Restriction = (GetAsString(r, "Access_Restriction") == "True");
                    o.Staging = GetString(r, "Staging");

                    o.RecordModDate = GetDateTime(r, "RecordModDate");
                    o.QA_Status = GetString(r, "QA_Status");
                    // warnings is used as a set of messages: assigning null under the message text
                    // means a repeated message is stored only once and never throws.
                    if (!operationalDivisions.ContainsKey(o.Operational_Division))
                    {
                        warnings["WARNING: ignoring segment with ID = " + o.Segment_ID +
                            ", name = " + o.Segment_Name + " because its Operational_Division id (" +
                            o.Operational_Division + ") does not correspond to an operational division in the database"] = null;
                    }
                    else
                        segments[o.Segment_ID] = o;
                }
                r.Close();

                command = new OleDbCommand();
                command.Connection = connection;


                // Comments are checked against the segments just loaded. Orphan comments are
                // warned about and skipped before any of their other columns are read.
                command.CommandText = "SELECT * FROM tblSegmentComments";
                r = command.ExecuteReader();
                while (r.Read())
                {
                    SegmentComment o = new SegmentComment();
                    o.Segment_ID = GetString(r, "Segment_ID");
                    if (!segments.ContainsKey(o.Segment_ID))
                    {
                        warnings["there is a segment comment for segment id " + o.Segment_ID + " but there is no such segment"] = null;
                    }
                    else
                    {
                        o.Seg_Comment = GetString(r, "Seg_Comment");

                        o.CommentDate = GetDateTime(r, "CommentDate");
                        // With a date limit, comments dated strictly after dateLimitDate are
                        // skipped without a warning. A comment at exactly the limit is kept.
                        if (dateLimit && o.CommentDate > dateLimitDate) continue;

                        if (!segmentComments.ContainsKey(o.Segment_ID))
                            segmentComments[o.Segment_ID] = new List<SegmentComment>();
                        segmentComments[o.Segment_ID].Add(o);
                    }
                }
                r.Close();
                // Only segments with at least one kept comment get a list. Each list is ordered by
                // SegmentComment's own default comparison.
                foreach (string segID in segmentComments.Keys)
                {
                    List<SegmentComment> l = segmentComments[segID];
                    l.Sort();
                }

                command = new OleDbCommand();
                command.Connection = connection;

                command.CommandText = "SELECT * FROM tblSegmentStatus";
                r = command.ExecuteReader();
                while (r.Read())
                {
                    SegmentStatus o = new SegmentStatus();
                    o.tblSegmentStatus_ID = GetString(r, "tblSegmentStatus_ID");
                    o.Segment_ID = GetString(r, "Segment_ID");
                    // A status whose segment was not loaded is skipped. This includes segments
                    // that were dropped above for an unknown division.
                    if ( !segments.ContainsKey(o.Segment_ID) )
                    {
                        warnings["there is a segment status for segment id " + o.Segment_ID + " but there is no such segment"] = null;
                    }
                    else
                    {
                        o.SegmentStatus_ID = Int32.Parse(GetNumberAsString(r, "SegmentStatus_ID"));
                        if (!segmentStatusLookups.ContainsKey(o.SegmentStatus_ID))
                        {
                            // An unknown status id is replaced with 1 after warning, so the row is
                            // kept rather than dropped.
                            warnings["for segment id " + o.Segment_ID + ", there is no such SegmentStatus_ID "
                                + o.SegmentStatus_ID.ToString() + ", defaulting to 1"] = null;
                            o.SegmentStatus_ID = 1;
                        }

                        o.SegmentStage_ID = Int32.Parse(GetNumberAsString(r, "SegmentStatus_Stage_ID"));
                        // An unknown stage id falls back to 0, which the stage lookup always
                        // contains because of the insert above.
                        if (!segmentStageLookups.ContainsKey(o.SegmentStage_ID))
                        {
                            warnings["for segment id " + o.Segment_ID + ", there is no such SegmentStage_ID "
                                + o.SegmentStage_ID.ToString() + ", defaulting to 0 (blank)"] = null;
                            o.SegmentStage_ID = 0;
                        }

                        o.SegmentStatusType = GetString(r, "SegmentStatusType");

                        o.StatusDate = GetDateTime(r, "StatusDate");
                        // The date filter runs after the id checks, so a status dated after the
                        // limit can still add warnings even though it is then skipped.
                        if (dateLimit && o.StatusDate > dateLimitDate) continue;

                        o.SuppressStatus = (GetAsString(r, "SuppressStatus") == "True");

                        if (!segmentStatuses.ContainsKey(o.Segment_ID))
                            segmentStatuses[o.Segment_ID] = new List<SegmentStatus>();
                        segmentStatuses[o.Segment_ID].Add(o);
                    }
                }
                r.Close();
                foreach (string segID in segmentStatuses.Keys)
                {
                    List<SegmentStatus> l = segmentStatuses[segID];
                    // Each segment's statuses are sorted oldest first, with ties on date broken by
                    // status id. For example, two statuses on the same date with ids 3 and 1 end
                    // up as 1 then 3.
                    l.Sort(delegate(SegmentStatus a, SegmentStatus b)
                    {
                        if (a.StatusDate == b.StatusDate)
                            return a.SegmentStatus_ID.CompareTo( b.SegmentStatus_ID );

                        return a.StatusDate.CompareTo(b.StatusDate);
                    });
                }

                command = new OleDbCommand();
                command.Connection = connection;

                // Segment-to-STR links are indexed both ways, by segment and by STR. Neither side
                // is checked against loaded segments or STRs here, and a pair that appears twice
                // is added twice to both lists.
                command.CommandText = "SELECT * FROM tblSegmentSTR";
                r = command.ExecuteReader();
                while (r.Read())
                {
                    SegmentSTR o = new SegmentSTR();

                    o.Segment_ID = GetString(r, "Segment_ID");
                    o.STR_ID = GetString(r, "STR_ID");

                    if (!segmentSTRs.ContainsKey(o.Segment_ID))
                        segmentSTRs[o.Segment_ID] = new List<SegmentSTR>();
                    segmentSTRs[o.Segment_ID].Add(o);

                    if (!strSegments.ContainsKey(o.STR_ID))
                        strSegments[o.STR_ID] = new List<SegmentSTR>();
                    strSegments[o.STR_ID].Add(o);
                }
                r.Close();

                command = new OleDbCommand();
                command.Connection = connection;

                command.CommandText = "SELECT * FROM tblLookup_Segment_Treatment";
                r = command.ExecuteReader();
                while (r.Read())
                {
                    SIRLookup o = new SIRLookup();
                    // The treatment lookup maps Segment_Treatment_ID to its short label. Surveys
                    // read next are checked against it, so it must be loaded first.
                    o.Key = Int32.Parse(GetNumberAsString(r, "Segment_Treatment_ID"));
                    o.Value = GetString(r, "Segment_Treatment_Short");

                    sirLookups[o.Key] = o;
                }
                r.Close();

                command = new OleDbCommand();
                command.Connection = connection;

                command.CommandText = "SELECT * FROM tblSurvey";
                r = command.ExecuteReader();
                while (r.Read())
                {
                    Survey o = new Survey();
                    o.Survey_ID = GetString(r, "Survey_ID");
                    o.Segment_ID = GetString(r, "Segment_ID");
                    o.Survey_Name = GetString(r, "Survey_Name");

                    o.Survey_Comment = GetString(r, "Survey_Comment");
                    o.Weather = GetString(r, "Weather");
                    o.Tidal_Stage = GetString(r, "Tidal_Stage");
                    o.Survey_Platform = GetString(r, "Survey_Platform");

                    o.Survey_start_Date_Time = GetDateTime(r, "Survey_start_Date_Time");
                    // The date check comes before any survey warnings, so surveys that start after
                    // the limit are dropped silently.
                    if (dateLimit && o.Survey_start_Date_Time > dateLimitDate)
                        continue;

                    o.Survey_dist = Double.Parse(GetNumberAsString(r, "Survey_dist"));
                    // The zero-length warning is suppressed when addVirtualNOO is set. Either way,
                    // the survey itself is kept.
                    if (o.Survey_dist == 0.0 && !addVirtualNOO)
                    {
                        warnings["WARNING: survey with ID = " + o.Survey_ID + " has zero length"] = null;
                    }

                    o.Segment_Treatment_ID = Int32.Parse(GetNumberAsString(r, "Segment_Treatment_ID"));
                    // An unknown treatment id is only warned about, and the id stays as read.
                    // Compare the stage id below, which is reset to 0.
                    if (!sirLookups.ContainsKey(o.Segment_Treatment_ID))
                    {
                        warnings["WARNING: survey with ID = " + o.Survey_ID + " references non-existent SIR lookup value " + o.Segment_Treatment_ID.ToString()] = null;
                    }

                    o.Segment_Treatment_Stage_ID = Int32.Parse(GetNumberAsString(r, "Segment_Treatment_Stage_ID"));
                    if (!segmentStageLookups.ContainsKey(o.Segment_Treatment_Stage_ID))
                    {
                        warnings["WARNING: survey with ID " + o.Survey_ID + " references non-existent SegmentStage_ID "
                            + o.Segment_Treatment_Stage_ID.ToString() + ", defaulting to 0 (blank)"] = null;
                        o.Segment_Treatment_Stage_ID = 0;
                    }

                    o.Segment_Treatment_Required_Other = GetString(r, "Segment_Treatment_Required_Other");

                    int SIROilConditionStatus = Int32.Parse(GetNumberAsString(r, "SIROilConditionStatus"));
                    // The numeric condition code is mapped to a three-letter label: 1, 2 and 3
                    // each get their own abbreviation, and any other value, including 0, becomes
                    // an empty string.
                    switch (SIROilConditionStatus)
                    {
                        case 2:
                            o.SIROilConditionStatus = "NFT"; break;
                        case 3:
                            o.SIROilConditionStatus = "FTR"; break;
                        case 1:
                            o.SIROilConditionStatus = "NOO"; break;
                        default:
                            o.SIROilConditionStatus = "";
                            break;
                    }

                    o.MonitoringOnlySurvey = ( GetAsString(r, "MonitoringOnlySurvey") == "True" );

                    o.SIRDateSubmitted = GetDateTime(r, "SIRDateSubmitted");
                    // A submission date after the limit is not used to drop the survey. It is
                    // pushed to DateTime.MaxValue, so it compares later than any real date.
                    if (dateLimit && o.SIRDateSubmitted > dateLimitDate)
                        o.SIRDateSubmitted = DateTime.MaxValue ;

                    o.Survey_Type = GetString(r, "Survey_Type");

                    o.RecordModDate = GetDateTime(r, "RecordModDate");
                    o.QA_Status = GetString(r, "QA_Status");

                    // Surveys are routed in three ways. Those with no loaded segment are dropped.
                    // Monitoring-only surveys go to monitoringSurveys. All others go to surveys.
                    // Only the last group feeds sortedSurveys and the caches built from it.
                    if (!segments.ContainsKey(o.Segment_ID))
                    {
                        warnings["WARNING: ignoring survey with ID = " + o.Survey_ID +
                            ", name = " + o.Survey_Name + " because its Segment_ID (" +
                            o.Segment_ID + ") does not correspond to a segment in the database"] = null;
                    }
                    else if (o.MonitoringOnlySurvey)
                    {
                        monitoringSurveys[o.Survey_ID] = o;
                    }
                    else
                    {
                        surveys[o.Survey_ID] = o;
                    }
                }
                r.Close();

                command = new OleDbCommand();
                command.Connection = connection;

                command.CommandText = "SELECT * FROM tblZone";
                r = command.ExecuteReader();
                while (r.Read())
                {
                    Zone o = new Zone();
                    o.Zone_ID = GetString(r, "Zone_ID");
                    o.Survey_ID = GetString(r, "Survey_ID");
                    o.Zone_name = GetString(r, "Zone_name");

                    // Every numeric zone column is parsed strictly, so a single bad value in any
                    // zone stops the whole run.
                    o.Zone_Lat = Double.Parse(GetNumberAsString(r, "Zone_Lat"));
                    o.Zone_Lon = Double.Parse(GetNumberAsString(r, "Zone_Lon"));
                    o.Zone_End_Lat = Double.Parse(GetNumberAsString(r, "Zone_End_Lat"));
                    o.Zone_End_Lon = Double.Parse(GetNumberAsString(r, "Zone_End_Lon"));

                    o.Z_tidal_Zone = GetString(r, "Z_tidal_Zone");

                    o.Primary_Zone = (GetAsString(r, "Primary_Zone") == "True");
                    o.Cleanup_Concern = (GetAsString(r, "Cleanup_Concern") == "True");

                    o.Zone_length = Double.Parse(GetNumberAsString(r, "Zone_length"));
                    o.zone_width = Double.Parse(GetNumberAsString(r, "zone_width"));
                    o.HeightOfOilOnPlants = Double.Parse(GetNumberAsString(r, "HeightOfOilOnPlants"));
                    o.PercentOverlap = Double.Parse(GetNumberAsString(r, "PercentOverlap"));
                    o.Zone_Comment = GetString(r, "Zone_Comment");

                    o.Zone_ESI_shor_type = GetString(r, "Zone_ESI_shor_type");

                    o.Debris = (GetAsString(r, "Debris") == "True");
                    o.OiledDebris = (GetAsString(r, "OiledDebris") == "True");

                    o.Surface_Oil_Distribution = Int32.Parse(GetNumberAsString(r, "Surface_Oil_Distribution"));
                    o.SO_Thickness = GetString(r, "SO_Thickness");
                    o.SO_Character = GetString(r, "SO_Character");
                    o.SO_Categorization = GetString(r, "SO_Categorization");

                    o.TB_Count = Int32.Parse(GetNumberAsString(r, "TB_Count"));
                    o.TB_Count_Area = Double.Parse(GetNumberAsString(r, "TB_Count_Area"));
                    o.TB_Count_Area_Units = GetString(r, "TB_Count_Area_Units");
                    o.TB_Size_av = Double.Parse(GetNumberAsString(r, "TB_Size_av"));
                    o.TB_Size_max = Double.Parse(GetNumberAsString(r, "TB_Size_max"));
                    o.TB_weathered = GetString(r, "TB_weathered");

                    o.TB_Count1 = Int32.Parse(GetNumberAsString(r, "TB_Count1"));
                    o.TB_weathered1 = GetString(r, "TB_weathered1");

                    o.TB_Count2 = Int32.Parse(GetNumberAsString(r, "TB_Count2"));
                    o.TB_weathered2 = GetString(r, "TB_weathered2");

                    o.TB_Count3 = Int32.Parse(GetNumberAsString(r, "TB_Count3"));
                    o.TB_weathered3 = GetString(r, "TB_weathered3");

                    // Zones of monitoring-only surveys go into a plain list, with no check on
                    // Zone_ID and with duplicates kept. Other zones must belong to a loaded survey
                    // and are keyed by Zone_ID, so a repeated id overwrites.
                    if (monitoringSurveys.ContainsKey(o.Survey_ID))
                        monitoringZones.Add(o);
                    else if (!surveys.ContainsKey(o.Survey_ID))
                    {
                        warnings["WARNING: ignoring zone with ID = " + o.Zone_ID +
                            " because its Survey_ID (" + o.Survey_ID +
                            ") does not correspond to a survey in the database"] = null;
                    }
                    else
                        zones[o.Zone_ID] = o;
                }
                r.Close();

                command = new OleDbCommand();
                command.Connection = connection;

                command.CommandText = "SELECT * FROM tblTrench";
                r = command.ExecuteReader();
                while (r.Read())
                {
                    Trench o = new Trench();
                    o.Trench_ID = GetString(r, "Trench_ID");
                    o.Survey_ID = GetString(r, "Survey_ID");

                    o.Trench_name = GetString(r, "Trench_name");
                    o.WayPoint = GetString(r, "WayPoint");

                    o.Trench_depth = Double.Parse(GetNumberAsString(r, "Trench_depth"));
                    o.Oiled_Interval_Top = Double.Parse(GetNumberAsString(r, "Oiled_Interval_Top"));
                    o.Oiled_Interval_Bottom = Double.Parse(GetNumberAsString(r, "Oiled_Interval_Bottom"));
                    o.OilDistribution = GetString(r, "OilDistribution");

                    o.SubSurfOil_Char = GetString(r, "SubSurfOil_Char");
                    o.SubSurfOil_Category = GetString(r, "SubSurfOil_Category");
                    o.Tidal_Zone = GetString(r, "Tidal_Zone");

                    // Trenches are checked only against surveys. A trench on a monitoring-only
                    // survey therefore gets the ignore warning and is dropped.
                    if (!surveys.ContainsKey(o.Survey_ID))
                    {
                        warnings["WARNING: ignoring trench with ID = " + o.Trench_ID +
                            " because its Survey_ID (" + o.Survey_ID +
                            ") does not correspond to a survey in the database"] = null;
                    }
                    else
                        trenches[o.Trench_ID] = o;
                }
                r.Close();

                command = new OleDbCommand();
                command.Connection = connection;

                command.CommandText = "SELECT * FROM tblPeople";
                r = command.ExecuteReader();
                while (r.Read())
                {
                    Person o = new Person();
                    o.People_ID = GetString(r, "People_ID");
                    o.Org_ID = GetString(r, "Org_ID");
                    o.LastName = GetString(r, "LastName");
                    o.FirstName = GetString(r, "FirstName");
                    o.Phone = GetString(r, "Phone");
                    o.Email = GetString(r, "Email");

                    // People are keyed by People_ID with no checks. Links to people are checked
                    // later, when team members are cached.
                    people[o.People_ID] = o;
                }
                r.Close();

                command = new OleDbCommand();
                command.Connection = connection;

                command.CommandText = "SELECT * FROM tblLink_survey_people";
                r = command.ExecuteReader();
                while (r.Read())
                {
                    LinkSurveyPeople o = new LinkSurveyPeople();
                    o.Link_ID = GetString(r, "Link_ID");
                    o.Survey_ID = GetString(r, "Survey_ID");
                    o.People_ID = GetString(r, "People_ID");

                    // Link rows are keyed by Link_ID. Neither the survey nor the person is checked
                    // here.
                    linkSurveyPeople[o.Link_ID] = o;
                }
                r.Close();
                command = new OleDbCommand();
                command.Connection = connection;

                // For each segment, a dictionary with null values serves as a set of distinct
                // ESI_ID strings. Segment ids in this table are not checked against the loaded
                // segments.
                command.CommandText = "SELECT * FROM tblLink_seg_ESI";
                r = command.ExecuteReader();
                while (r.Read())
                {
                    string segID = GetString(r, "Segment_ID");

                    if ( !segmentEsiTypes.ContainsKey( segID ) )
                    {
                        segmentEsiTypes[segID] = new Dictionary<string, object>();
                    }
                    string esi = GetString(r, "ESI_ID");
                    if (!segmentEsiTypes[segID].ContainsKey(esi))
                        segmentEsiTypes[segID][esi] = null;
                }
                r.Close();

                command = new OleDbCommand();
                command.Connection = connection;

                command.CommandText = "SELECT * FROM tblSTR";
                r = command.ExecuteReader();
                while (r.Read())
                {
                    STR o = new STR();

                    o.STR_ID = GetString(r, "STR_ID");
                    o.STR_Number = GetString(r, "STR_Number");
                    o.STR_LocalName = GetString(r, "STR_LocalName");
                    o.Segment_ID = GetString(r, "Segment_ID");
                    o.SegmentName = GetString(r, "SegmentName");
                    o.STRStatus = GetString(r, "STRStatus");
                    o.STR_Treatment_Stage_ID = Int32.Parse(GetNumberAsString(r, "STR_Treatment_Stage_ID"));
                    // An unknown STR stage falls back to 0. This check, and its warning, happen
                    // before the generate-date filter below.
                    if (!segmentStageLookups.ContainsKey(o.STR_Treatment_Stage_ID))
                    {
                        warnings["for STR id " + o.STR_ID + ", there is no such STR_Treatment_Stage_ID "
                            + o.STR_Treatment_Stage_ID.ToString() + ", defaulting to 0 (blank)"] = null;
                        o.STR_Treatment_Stage_ID = 0;
                    }


                    o.STR_GenerateDate = GetDateTime(r, "STR_GenerateDate");
                    // STRs generated after the limit are dropped entirely. Their later milestone
                    // dates are instead masked with DateTime.MaxValue, so the STR is kept.
                    if (dateLimit && o.STR_GenerateDate > dateLimitDate)
                        continue;

                    o.STR_ActiveDate = GetDateTime(r, "STR_ActiveDate");
                    if (dateLimit && o.STR_ActiveDate > dateLimitDate)
                        o.STR_ActiveDate = DateTime.MaxValue;

                    o.STR_HoldDate = GetDateTime(r, "STR_HoldDate");
                    if (dateLimit && o.STR_HoldDate > dateLimitDate)
                        o.STR_HoldDate = DateTime.MaxValue;

                    o.STR_ReActivatedDate = GetDateTime(r, "STR_ReActivatedDate");
                    if (dateLimit && o.STR_ReActivatedDate > dateLimitDate)
                        o.STR_ReActivatedDate = DateTime.MaxValue;

                    o.STR_CompletedDate = GetDateTime(r, "STR_CompletedDate");
                    if (dateLimit && o.STR_CompletedDate > dateLimitDate)
                        o.STR_CompletedDate = DateTime.MaxValue;

                    o.STR_DeletedDate = GetDateTime(r, "STR_DeletedDate");
                    if (dateLimit && o.STR_DeletedDate > dateLimitDate)
                        o.STR_DeletedDate = DateTime.MaxValue;

                    o.Segment_ID_End = GetString(r, "Segment_ID_Last");
                    o.SegmentName_End = GetString(r, "SegmentName_Last");
                    o.Survey_ID = GetString(r, "Survey_ID");
                    o.Length = GetString(r, "Length");
                    o.Date_survey = GetDateTime(r, "Date_survey");
                    o.PrimaryShoreline = GetString(r, "PrimaryShoreline");
                    o.SecondaryShoreline = GetString(r, "SecondaryShoreline");
                    o.STR_TT_Surface = (GetAsString(r, "STR_TT_Surface") == "True");
                    o.STR_TT_SubSurface = (GetAsString(r, "STR_TT_SubSurface") == "True");
                    o.STR_TT_Submerged = (GetAsString(r, "STR_TT_Submerged") == "True");
                    o.STR_TT_Manual = (GetAsString(r, "STR_TT_Manual") == "True");
                    o.STR_TT_Mechanical = (GetAsString(r, "STR_TT_Mechanical") == "True");
                    o.CleanupRec = GetString(r, "CleanupRec");
                    o.StagingRec = GetString(r, "StagingRec");
                    o.EcologicalRec = GetString(r, "EcologicalRec");
                    o.CulturalRec = GetString(r, "CulturalRec");
                    o.SafetyRec = GetString(r, "SafetyRec");
                    o.SegMap = (GetAsString(r, "SegMap") == "True");
                    o.Sketch = (GetAsString(r, "Sketch") == "True");
                    o.SCATForm = (GetAsString(r, "SCATForm") == "True");
                    o.OtherDescription = GetString(r, "OtherDescription");
                    o.Location = GetString(r, "Location");
                    o.Comments = GetString(r, "Comments");
                    o.PreparedBy = GetString(r, "PreparedBy");
                    o.DeliveredTo = GetString(r, "DeliveredTo");
                    o.Amount_Collected = Double.Parse(GetNumberAsString(r, "Amount_Collected"));
                    o.Amount_Collected_Units = GetString(r, "Amount_Collected_Units");
                    o.RecordModDate = GetDateTime(r, "RecordModDate");

                    // STRs are keyed by STR_ID, so a repeated id keeps the last row read.
                    strs[o.STR_ID] = o;
                }
                r.Close();


                // get various lists sorted

                foreach (OperationalDivision od in operationalDivisions.Values)
                    sortedOpDivNames.Add(od.Op_div);
                // Division names are ordered by their GetNumericSortString keys. The loop after it
                // compares each name with its neighbour; three equal names produce the same
                // message twice, which the warnings set stores once.
                sortedOpDivNames.Sort(delegate(string a, string b)
                {
                    return GetNumericSortString(a).CompareTo(GetNumericSortString(b));
                });
                for (int i = 0; i < sortedOpDivNames.Count - 1; i++)
                {
                    if (sortedOpDivNames[i] == sortedOpDivNames[i + 1])
                    {
                        warnings["WARNING: there is more than one operational division with the name " + sortedOpDivNames[i]] = null;
                    }
                }

                sortedSegments.AddRange(segments.Values);
                // Segments are sorted by the numeric-sort key of their combined
                // division-and-segment name. The same combined name is then compared between
                // neighbours to find duplicates.
                sortedSegments.Sort(delegate(Segment a, Segment b)
                {
                    string opDivAndSegNameA = GetOpDivAndSegNameFromSegment(a);
                    string opDivAndSegNameB = GetOpDivAndSegNameFromSegment(b);

                    return GetNumericSortString(opDivAndSegNameA).CompareTo(GetNumericSortString(opDivAndSegNameB));
                });
                for (int i = 0; i < sortedSegments.Count - 1; i++)
                {
                    if (GetOpDivAndSegNameFromSegment(sortedSegments[i]) == GetOpDivAndSegNameFromSegment(sortedSegments[i + 1]))
                    {
                        warnings["WARNING: there is more than one segment with the name " + GetOpDivAndSegNameFromSegment(sortedSegments[i])] = null;
                    }
                }

                sortedSurveys.AddRange(surveys.Values);
                // Surveys are sorted by start time only. Every cache built from sortedSurveys
                // below is therefore in chronological order.
                sortedSurveys.Sort(delegate(Survey a, Survey b)
                {
                    return a.Survey_start_Date_Time.CompareTo(b.Survey_start_Date_Time);
                });

                sortedZones.AddRange(zones.Values);
                // Zones are ordered by division, then segment name, then survey start time, then
                // zone name. The lookups cannot miss: a zone is kept only if its survey is in
                // surveys, a survey only if its segment is loaded, and a segment only if its
                // division is loaded.
                sortedZones.Sort(delegate(Zone zoneA, Zone zoneB)
                {
                    Survey a = surveys[zoneA.Survey_ID];
                    Survey b = surveys[zoneB.Survey_ID];
                    Segment segA = segments[a.Segment_ID];
                    Segment segB = segments[b.Segment_ID];
                    OperationalDivision odA = operationalDivisions[segA.Operational_Division];
                    OperationalDivision odB = operationalDivisions[segB.Operational_Division];
                    int result = GetNumericSortString(odA.Op_div).CompareTo(GetNumericSortString(odB.Op_div));
                    if (result != 0) return result;
                    result = GetNumericSortString(segA.Segment_Name).CompareTo(GetNumericSortString(segB.Segment_Name));
                    if (result != 0) return result;
                    result = a.Survey_start_Date_Time.CompareTo(b.Survey_start_Date_Time);
                    if (result != 0) return result;
                    result = zoneA.Zone_name.CompareTo(zoneB.Zone_name);
                    if (result != 0) return result;
                    return 0;
                });

                sortedTrenches.AddRange(trenches.Values);
                // Trenches use the same ordering chain as zones, ending with the trench name, and
                // rely on the same loading rules for their lookups to succeed.
                sortedTrenches.Sort(delegate(Trench trenchA, Trench trenchB)
                {
                    Survey a = surveys[trenchA.Survey_ID];
                    Survey b = surveys[trenchB.Survey_ID];
                    Segment segA = segments[a.Segment_ID];
                    Segment segB = segments[b.Segment_ID];
                    OperationalDivision odA = operationalDivisions[segA.Operational_Division];
                    OperationalDivision odB = operationalDivisions[segB.Operational_Division];
                    int result = GetNumericSortString(odA.Op_div).CompareTo(GetNumericSortString(odB.Op_div));
                    if (result != 0) return result;
                    result = GetNumericSortString(segA.Segment_Name).CompareTo(GetNumericSortString(segB.Segment_Name));
                    if (result != 0) return result;
                    result = a.Survey_start_Date_Time.CompareTo(b.Survey_start_Date_Time);
                    if (result != 0) return result;
                    result = trenchA.Trench_name.CompareTo(trenchB.Trench_name);
                    if (result != 0) return result;
                    return 0;
                });

                sortedPeople.AddRange(people.Values);
                // People are ordered by "LastName FirstName" with the default string comparison.
                sortedPeople.Sort(delegate(Person a, Person b)
                {
                    string nameA = a.LastName + " " + a.FirstName;
                    string nameB = b.LastName + " " + b.FirstName;
                    return nameA.CompareTo(nameB);
                });

                sortedSTRs.AddRange(strs.Values);
                // STRs are ordered by Date_Prepared.
                sortedSTRs.Sort(delegate(STR a, STR b)
                {
                    return a.Date_Prepared.CompareTo(b.Date_Prepared);
                });

                // The first 2 and first 4 characters of each segment's division name become the
                // state and county keys. For example, a division named "ABCD-1" gives "AB" and
                // "ABCD". A division name shorter than 4 characters makes Substring throw, which
                // ends the run through the catch.
                for (int i = 0; i < sortedSegments.Count; i++)
                {
                    Segment o = sortedSegments[i];
                    string opDiv = operationalDivisions[o.Operational_Division].Op_div;
                    states[opDiv.Substring(0, 2)] = null;
                    counties[opDiv.Substring(0, 4)] = null;
                }
                sortedStates.AddRange(states.Keys);
                sortedStates.Sort(delegate(string a, string b)
                {
                    return GetNumericSortString(a).CompareTo(GetNumericSortString(b));
                });

                sortedCounties.AddRange(counties.Keys);
                sortedCounties.Sort(delegate(string a, string b)
                {
                    return GetNumericSortString(a).CompareTo(GetNumericSortString(b));
                });

                // fill in some caches to make reports run faster
                foreach (Segment s in segments.Values)
                {
                    // Every segment gets a list, so unsurveyed segments map to an empty list
                    // rather than a missing key.
                    cachedSegmentSurveys[s] = new List<Survey>();
                }
                // Surveys are filled in from sortedSurveys, so each segment's list is oldest
                // first.
                foreach (Survey s in sortedSurveys)
                {
                    Segment seg = segments[s.Segment_ID];
                    cachedSegmentSurveys[seg].Add(s);
                }
                // For each survey, all link rows are scanned, and the first 8 valid names are kept
                // in the dictionary's enumeration order as "Last, First". The list is then padded
                // with empty strings to exactly 8; for example, 3 linked people give 3 names and 5
                // blanks.
                foreach (Survey s in sortedSurveys)
                {
                    List<string> teamMembers = new List<string>();
                    foreach (LinkSurveyPeople l in linkSurveyPeople.Values)
                    {
                        if (l.Survey_ID == s.Survey_ID)
                        {
                            if ( !people.ContainsKey ( l.People_ID ) )
                            {
                                warnings["WARNING: there is a link from survey " + s.Survey_ID + " to People_ID " + l.People_ID + " but there is no such person"] = null;
                                continue;
                            }
                            teamMembers.Add(people[l.People_ID].LastName + ", " + people[l.People_ID].FirstName);
                        }
                            
                        // The cap is checked after every link, matching or not, so the scan stops
                        // as soon as 8 names are collected.
                        if (teamMembers.Count == 8)
                            break;
                    }
                    while (teamMembers.Count < 8)
                        teamMembers.Add("");
                    cachedSurveyTeamMembers[s] = teamMembers;
                }
                // This is the same 8-slot team list as above, built for monitoring-only surveys
                // and stored in a separate cache.
                foreach (Survey s in monitoringSurveys.Values)
                {
                    List<string> teamMembers = new List<string>();
                    foreach (LinkSurveyPeople l in linkSurveyPeople.Values)
                    {
                        if (l.Survey_ID == s.Survey_ID)
                        {
                            if (!people.ContainsKey(l.People_ID))
                            {
                                warnings["WARNING: there is a link from survey " + s.Survey_ID + " to People_ID " + l.People_ID + " but there is no such person"] = null;
                                continue;
                            }
                            teamMembers.Add(people[l.People_ID].LastName + ", " + people[l.People_ID].FirstName);
                        }

                        if (teamMembers.Count == 8)
                            break;
                    }
                    while (teamMembers.Count < 8)
                        teamMembers.Add("");
                    cachedSurveyTeamMembersMM[s] = teamMembers;
                }

                foreach (Survey s in sortedSurveys)
                {
                    // Every regular survey gets a zone list, even if it has no zones.
                    cachedSurveyZones[s] = new List<Zone>();
                }
                // Zones are added in sortedZones order, so each survey's list follows the zone
                // sort. The survey lookup cannot miss, because only zones of regular surveys were
                // kept.
                foreach (Zone o in sortedZones)
                {
                    Survey s = surveys[o.Survey_ID];
                    cachedSurveyZones[s].Add(o);
                }
                foreach (Survey s in sortedSurveys)
                {
                    // The same pattern applies to trenches: an empty list for every survey, then
                    // filled in the sorted trench order.
                    cachedSurveyTrenches[s] = new List<Trench>();
                }
                foreach (Trench o in sortedTrenches)
                {
                    Survey s = surveys[o.Survey_ID];
                    cachedSurveyTrenches[s].Add(o);
                }

                // write the output

                Directory.CreateDirectory(Path.Combine(outputDirPath, "HTML"));
                // The output subfolders are created up front so the writers can use them.
                // CreateDirectory does nothing if a folder already exists.
                Directory.CreateDirectory(Path.Combine(outputDirPath, "CSV"));
                Directory.CreateDirectory(Path.Combine(outputDirPath, "DBF"));
                Directory.CreateDirectory(Path.Combine(outputDirPath, "other XLS"));

                // includeHTML gates every HTML report in this method.
                if (includeHTML)
                    WriteSegmentCommentReports();

                // The spill name comes from substrings of the lower-cased database path. If both
                // substrings match, the later check wins; if neither matches, the name stays
                // "???". It appears in report titles and file contents.
                string spillName = "???";
                if (dbFilePath.ToLower().Contains("houma")) spillName = "Houma";
                if (dbFilePath.ToLower().Contains("mobile")) spillName = "Mobile";

                // The single-day reports are written into this subfolder of the output directory.
                string dirArg = "Most Recent Day";
                Directory.CreateDirectory(Path.Combine(outputDirPath, dirArg));


                // lastSurveyDateTime is the current time, or the date limit when one is set. It
                // stamps file names and report titles.
                DateTime lastSurveyDateTime = DateTime.Now;
                if (dateLimit)
                    lastSurveyDateTime = dateLimitDate;

                // find the last day surveyed
                DateTime mostRecentDateTime = DateTime.MinValue;
                // This finds the latest survey start whose calendar date is on or before
                // lastSurveyDateTime's date. For example, with a limit at day D 09:00 and surveys
                // at D-1 14:00 and D 16:00, the survey at D 16:00 is chosen, because only dates
                // are compared.
                foreach (Survey s in sortedSurveys)
                {
                    if (s.Survey_start_Date_Time > mostRecentDateTime
                        && s.Survey_start_Date_Time.Date <= lastSurveyDateTime.Date)
                    {
                        mostRecentDateTime = s.Survey_start_Date_Time;
                    }
                }
                if (mostRecentDateTime == DateTime.MinValue)
                    mostRecentDateTime = lastSurveyDateTime; // no survey on or before the last day: report as of that day
                // The last day surveyed is captured before the loop, whose step expression moves
                // mostRecentDateTime back one day per pass.
                DateTime lastDaySurveyed = mostRecentDateTime;

                if (includeHTML)
                    WriteSegmentLengthReport("Segment Length Report", "Surveyed Segments", "All Segments",
                        Path.Combine(Path.Combine(outputDirPath, "HTML"), "Segment_Length_Report.html"));

                if (includeHTML)
                    WriteStateOilingReport(
                        "Shoreline Oiling Summary By State",
                        Path.Combine(Path.Combine(outputDirPath, "HTML"), "Shoreline_Oiling_Summary_By_State.html"));

                // The daily and total miles CSV is written to the CSV folder and carries no date
                // in its file name.
                WriteDailyAndTotalMilesReport(
                    "Daily And Total Miles",
                    Path.Combine(Path.Combine(outputDirPath, "CSV"), "DailyAndTotalSurveyedSegmentMiles.csv"));

                // The county totals file name is stamped with lastSurveyDateTime in yyyy-MM-dd
                // form.
                WriteTotalMilesSurveyedByCountyReport(
                    "Total Miles", spillName,
                    Path.Combine(Path.Combine(outputDirPath, "CSV"),
                        String.Format("TotalMilesSurveyedByCounty_AsOf_{0}.csv", lastSurveyDateTime.ToString("yyyy-MM-dd"))));

                // With the bound of 1, the body runs once with offset 0. baselineOutputDir is
                // therefore outputDirPath, and the step's one-day decrement happens only after
                // that single pass.
                for (int debugDateOffset = 0; debugDateOffset < 1; debugDateOffset++, mostRecentDateTime -= TimeSpan.FromDays(1.0))
                {
                    string baselineOutputDir = outputDirPath;
                    if (debugDateOffset > 0)
                        baselineOutputDir = Path.Combine(outputDirPath, dirArg);

                    // The all-surveys-and-segments CSV is written to the baseline directory.
                    WriteAllSurveysAndSegmentsReport(
                        baselineOutputDir,
                        String.Format("AllSurveysAndSegments_{0}.csv", lastSurveyDateTime.ToString("yyyy-MM-dd")));

                    // This is the most-recent-survey report over the whole period up to
                    // mostRecentDateTime, titled with lastSurveyDateTime. It is called with both
                    // boolean arguments true and written to the baseline directory.
                    WriteShorelineOilingBySegmentReport(
                        String.Format("{0} ICP - Most Recent Surveys as of {1}, plus unsurveyed segments", spillName, lastSurveyDateTime.ToString("dd-MMM-yyyy")),
                        spillName,
                        ReportType.SegmentsMostRecent,
                        DateTime.MinValue,
                        mostRecentDateTime,
                        true,
                        baselineOutputDir,
                        String.Format("SOBySeg_MostRecentSurv_AndUnsurvSegs_{0}.csv", lastSurveyDateTime.ToString("yyyy-MM-dd")),
                        true);


                    // From and to are both mostRecentDateTime, so this report covers only surveys
                    // on that day. It is named by that day and written to the "Most Recent Day"
                    // folder.
                    WriteShorelineOilingBySegmentReport(
                        String.Format("{0} ICP - {1} Surveys Only", spillName, mostRecentDateTime.ToString("dd-MMM-yyyy")),
                        spillName,
                        ReportType.SegmentsMostRecent,
                        mostRecentDateTime,
                        mostRecentDateTime,
                        false,
                        Path.Combine(outputDirPath, dirArg),
                        String.Format("SOBySeg_SurveysOnDay_{0}.csv", mostRecentDateTime.ToString("yyyy-MM-dd")),
                        false);

                    // write the most recent survey file for each day
                    if (writeMostRecentSurveyFileForEachSpillDay)
                    {
                        // Collects one summary line per day for the running-totals workbook
                        // written after the loop.
                        List<OilingSummaryLine> oilingSummaryLinesPerDay = new List<OilingSummaryLine>();

                        // d starts at midnight on a fixed date and steps one day at a time. If
                        // mostRecentDateTime is day D at 15:00, D at midnight is still less than
                        // or equal to it, so day D gets its own file.
                        for (DateTime d = new DateTime(2010, 5, 1); d <= mostRecentDateTime; d += TimeSpan.FromDays(1.0))
                        {
                            string fname = String.Format("SOBySeg_MostRecentSurvey_{0}.csv", d.ToString("yyyy-MM-dd"));
                            OilingSummaryLine osl = WriteShorelineOilingBySegmentReport(
                                String.Format("{0} ICP - Most Recent Surveys as of {1}", spillName, d.ToString("dd-MMM-yyyy")),
                                spillName,
                                ReportType.SegmentsMostRecent,
                                DateTime.MinValue,
                                d,
                                false,
                                baselineOutputDir,
                                fname,
                                false);
                            // The returned summary line is stamped with its day before being
                            // collected, so each row of the running total knows which day it
                            // represents.
                            osl.Date = d;

                            oilingSummaryLinesPerDay.Add(osl);
                        }
                        // All collected daily lines go into one .xls file in the baseline
                        // directory, named with lastSurveyDateTime. Without this option, only the
                        // single most-recent file in the else branch is written.
                        WriteDailyRunningTotalReport(String.Format("{0} ICP - Running Totals as of {1} - Distances in MILES)", spillName, lastSurveyDateTime.ToString("dd-MMM-yyyy")),
                            spillName,
                            oilingSummaryLinesPerDay,
                            Path.Combine(baselineOutputDir, String.Format("RunningTotal_AsOf_{0}.xls", lastSurveyDateTime.ToString("yyyy-MM-dd"))));
                        
                    }
                    else
                        WriteShorelineOilingBySegmentReport(
                            String.Format("{0} ICP - Most Recent Surveys as of {1}", spillName, lastSurveyDateTime.ToString("dd-MMM-yyyy")),
                            spillName,
                            ReportType.SegmentsMostRecent,
                            DateTime.MinValue,
                            mostRecentDateTime,
                            false,
                            baselineOutputDir,
                            String.Format("SOBySeg_MostRecentSurvey_{0}.csv", lastSurveyDateTime.ToString("yyyy-MM-dd")),
                            false);

                    // The maximum-oiling variant covers the same range up to mostRecentDateTime,
                    // with the last argument true.
                    WriteShorelineOilingBySegmentReport(
                        String.Format("{0} ICP - Max Oiling Surveys as of {1}", spillName, lastSurveyDateTime.ToString("dd-MMM-yyyy")),
                        spillName,
                        ReportType.SegmentsMaxOiling,
                        DateTime.MinValue,
                        mostRecentDateTime,
                        false,
                        baselineOutputDir,
                        String.Format("SOBySeg_MaxOilingSurvey_{0}.csv", lastSurveyDateTime.ToString("yyyy-MM-dd")),
                        true);

                    // This variant uses the by-zone-length maximum, with otherwise the same range
                    // and directory as the report above.
                    WriteShorelineOilingBySegmentReport(
                        String.Format("{0} ICP - Max Oiling (By Zone Length) Surveys as of {1}", spillName, lastSurveyDateTime.ToString("dd-MMM-yyyy")),
                        spillName,
                        ReportType.SegmentsMaxOilingByLength,
                        DateTime.MinValue,
                        mostRecentDateTime,
                        false,
                        baselineOutputDir,
                        String.Format("SOBySeg_MOByLengthSurvey_{0}.csv", lastSurveyDateTime.ToString("yyyy-MM-dd")),
                        true);

                    // This summary is written as .xls through the class's spreadsheet writer and
                    // is bounded by mostRecentDateTime.
                    WriteCoastGuardStateCountySummary(
                        spillName,
                        mostRecentDateTime,
                        Path.Combine(baselineOutputDir, String.Format("SurveySummaryForCoastGuard_{0}.xls", lastSurveyDateTime.ToString("yyyy-MM-dd"))));

                    // This summary is another .xls bounded by mostRecentDateTime.
                    WriteBigFiveSummaryReport(
                        spillName,
                        mostRecentDateTime,
                        Path.Combine(baselineOutputDir, String.Format("BigFiveSummary_{0}.xls", lastSurveyDateTime.ToString("yyyy-MM-dd"))));

                    // This zone report uses the same single-day range as the segment report above
                    // and also goes to the "Most Recent Day" folder.
                    WriteShorelineOilingByZoneReport(
                        String.Format("Shoreline Oiling By Zone based on {0} Surveys Only", mostRecentDateTime.ToString("dd-MMM-yyyy")),
                        ReportType.ZonesMostRecent,
                        mostRecentDateTime,
                        mostRecentDateTime,
                        Path.Combine(outputDirPath, dirArg),
                        String.Format("SOByZone_SurveysOnDay_{0}.csv", mostRecentDateTime.ToString("yyyy-MM-dd")));

                    // This zone report is based on the most recent survey of each zone up to
                    // mostRecentDateTime and is written to the baseline directory.
                    WriteShorelineOilingByZoneReport(
                        String.Format("Shoreline Oiling By Zone based on most recent survey as of {0}", lastSurveyDateTime.ToString("dd-MMM-yyyy")),
                        ReportType.ZonesMostRecent,
                        DateTime.MinValue,
                        mostRecentDateTime,
                        baselineOutputDir,
                        String.Format("SOByZone_MostRecentSurvey_{0}.csv", lastSurveyDateTime.ToString("yyyy-MM-dd")));

                    // This zone report uses the maximum-oiling survey over the same range.
                    WriteShorelineOilingByZoneReport(
                        String.Format("Shoreline Oiling By Zone based on max oiling survey as of {0}", lastSurveyDateTime.ToString("dd-MMM-yyyy")),
                        ReportType.ZonesMaxOiling,
                        DateTime.MinValue,
                        mostRecentDateTime,
                        baselineOutputDir,
                        String.Format("SOByZone_MaxOilingSurvey_{0}.csv", lastSurveyDateTime.ToString("yyyy-MM-dd")));
                }



                // The optional teams.txt in databaseDirectoryPath lists one name per line; each
                // line yields one per-member report.
                if (File.Exists(Path.Combine(databaseDirectoryPath, "teams.txt")))
                {
                    string[] teams = File.ReadAllLines(Path.Combine(databaseDirectoryPath, "teams.txt"));
                    foreach (string teamMember in teams)
                    {
                        // convert the name into a person ID
                        string peopleID = "";
                        foreach (Person p in people.Values)
                        {
                            // A line matches the first person, in dictionary order, whose "Last,
                            // First" starts with it, so a line holding just a last name is enough.
                            // An empty line matches the first person enumerated, since every
                            // string starts with the empty string.
                            if ((p.LastName + ", " + p.FirstName).StartsWith(teamMember))
                            {
                                peopleID = p.People_ID;
                                break;
                            }
                        }
                        // A line that matches no one only adds a warning, and the remaining lines
                        // are still processed.
                        if (peopleID == "")
                        {
                            warnings["WARNING: the team member " + teamMember + " was not found in the database; not writing a by-member report for this team member"] = null;
                        }
                        else
                        {
                            // Commas and spaces are removed for the file name; for example, "Last,
                            // F" becomes "LastF".
                            string teamMemberStrippedForFile = teamMember.Replace(",", "").Replace(" ", "");

                            WriteShorelineOilingByTeamMemberReport(
                                String.Format("Shoreline Oiling For Surveys Including Team Member {0} as of {1}", teamMember, lastSurveyDateTime.ToString("dd-MMM-yyyy")),
                                peopleID,
                                Path.Combine(Path.Combine(outputDirPath, "CSV"), String.Format("SOSurvBy_{0}_AsOf_{1}.csv", teamMemberStrippedForFile, lastSurveyDateTime.ToString("yyyy-MM-dd"))));
                        }
                    }
                }

                // The all-zones CSV goes to the output root with the writer's own name handling,
                // stamped with lastSurveyDateTime.
                WriteAllZonesReport(
                    String.Format("All Zones Report as of {0}", lastSurveyDateTime.ToString("dd-MMM-yyyy")),
                    outputDirPath,
                    String.Format("AllZonesAsOf_{0}.csv", lastSurveyDateTime.ToString("yyyy-MM-dd")));

                // The monitoring zones collected above are written as a .dbf file.
                WriteMonitoringAndMaintenanceZonesReport(
                    outputDirPath,
                    String.Format("MMZonesAsOf_{0}.dbf", lastSurveyDateTime.ToString("yyyy-MM-dd")));

                // The trenches workbook is named with lastSurveyDateTime.
                WriteTrenchesReport(outputDirPath,
                    String.Format("Trenches_{0}.xls", lastSurveyDateTime.ToString("yyyy-MM-dd")));

                // This report is written to the CSV folder.
                WriteOilingByCountyESIReport(
                    String.Format("Oiling by County/ESI {0}", lastSurveyDateTime.ToString("dd-MMM-yyyy")),
                    Path.Combine(Path.Combine(outputDirPath, "CSV"), String.Format("OilingByCountyESI_{0}.csv", lastSurveyDateTime.ToString("yyyy-MM-dd"))));

                // The debris report is written to the CSV folder.
                WriteRigDebrisReport(
                    String.Format("Rig Debris Report as of {0}", lastSurveyDateTime.ToString("dd-MMM-yyyy")),
                    Path.Combine(Path.Combine(outputDirPath, "CSV"), String.Format("DebrisAsOf_{0}.csv", lastSurveyDateTime.ToString("yyyy-MM-dd"))));

                // The STR report is written from the STRs loaded and date-filtered above.
                WriteSTRReport(
                    String.Format("STR Report as of {0}", lastSurveyDateTime.ToString("dd-MMM-yyyy")),
                    outputDirPath,
                    String.Format("STRReportAsOf_{0}.csv", lastSurveyDateTime.ToString("yyyy-MM-dd")));

                // The flag is true only while the six segment-status reports below are written,
                // and is cleared right after them.
                writingSegmentStatusReports = true;

                // The last argument pairs with the file name: -1 for the plain current report, and
                // 3, 4 and 5 for the three stage files.
                WriteSegmentStatusReport(
                    outputDirPath,
                    String.Format("SegmentStatusCurrent_{0}.xls", lastSurveyDateTime.ToString("yyyy-MM-dd")), -1);

                WriteSegmentStatusReport(
                    outputDirPath,
                    String.Format("SegmentStatusCurrentStageIII_{0}.xls", lastSurveyDateTime.ToString("yyyy-MM-dd")), 3);

                WriteSegmentStatusReport(
                    outputDirPath,
                    String.Format("SegmentStatusCurrentStage4_{0}.xls", lastSurveyDateTime.ToString("yyyy-MM-dd")), 4);
                WriteSegmentStatusReport(
                    outputDirPath,
                    String.Format("SegmentStatusCurrentStage5_{0}.xls", lastSurveyDateTime.ToString("yyyy-MM-dd")), 5);

                // The boolean separates the full history from the stage-4-only file that follows.
                WriteSegmentStatusFullHistoryReport(
                    outputDirPath,
                    String.Format("SegmentStatusFullHistory_{0}.xls", lastSurveyDateTime.ToString("yyyy-MM-dd")),
                    false);

                WriteSegmentStatusFullHistoryReport(
                    outputDirPath,
                    String.Format("SegmentStatusFullHistoryStage4Only_{0}.xls", lastSurveyDateTime.ToString("yyyy-MM-dd")),
                    true);

                writingSegmentStatusReports = false;

                // The team coverage report uses the last day surveyed, captured before the report
                // loop.
                WriteDailyTeamCoverageReport(
                    lastDaySurveyed,
                    outputDirPath,
                    String.Format("DailyTeamCoverage_{0}.xls", lastSurveyDateTime.ToString("yyyy-MM-dd")));

                // The dashboard is written only when all three snapping data sets are present;
                // otherwise it is skipped without a warning.
                if (snappingReportDataA != null && snappingReportDataB != null && snappingReportDataD != null)
                {
                    WriteDashboardReport(
                        outputDirPath,
                        String.Format("Dashboard_{0}.xls", lastSurveyDateTime.ToString("yyyy-MM-dd")), spillName);
                }
            }
            catch (Exception ex)
            {
                // The message includes the stack trace and, when present, the inner exception's
                // message and stack trace.
                String s = ">>>>> exception error while writing reports: " + ex.Message + ", " + ex.StackTrace;
                if (ex.InnerException != null)
                    s += "\nInner Exception: " + ex.InnerException.Message + ", " + ex.InnerException.StackTrace;

                ReportForm.AddOutputText(s);
                ReportForm.FlagError();
                // The error is also stored as a warning, so it appears in the summary and in
                // warnings.txt.
                warnings[s] = null;
            }
            finally
            {
                // The connection is closed whether loading and writing succeeded or failed.
                connection.Close();
            }

            // The closing summary runs even after an exception, because the catch handles the
            // error rather than rethrowing it.
            ReportForm.AddOutputText();
            ReportForm.AddOutputText("Report files written to directory " + outputDirPath + ".");

            // warnings.txt is written only when there is at least one warning. The messages are
            // sorted alphabetically, so related messages group together regardless of when they
            // were raised.
            if (warnings.Count > 0)
            {
                ReportForm.AddOutputText();
                ReportForm.AddOutputText("The following warnings occured (also written to warnings.txt):");

                List<string> w = new List<string>();
                w.AddRange(warnings.Keys);
                w.Sort();
                foreach (string warning in w)
                {
                    ReportForm.AddOutputText(warning);
                }

                File.WriteAllLines(Path.Combine(outputDirPath, "warnings.txt"), w.ToArray());
            }
        }
    }
}
