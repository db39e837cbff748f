/*
 * Declares the record classes and enums that ReportManager fills from table rows, and the instance
 * fields that hold them between calls. Records sit in dictionaries with string or int keys, with
 * separate sorted lists for ordered output and per-survey or per-segment caches. The Segment,
 * Survey, Zone and Trench types are linked only by the string ID fields they share, such as
 * Segment_ID and Survey_ID, so joins are done by key lookup. Most collections are created empty
 * here. The three SnappingReportData fields start null and must be assigned before they are read.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;

using SocialExplorer.IO.FastDBF;
using System.Data.OleDb;
using System.Web;

using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using NPOI.HPSF;

namespace Report
{
    public partial class ReportManager
    {
	#region Class Definitions

	/********************************************************************/
	public enum ReportType
	{
	    /// <summary>
	    /// Each member has an explicit integer, so a value cast to or from int keeps its meaning
	    /// even if the members are reordered.
	    /// </summary>
	    SurveyedSegmentsByState = 0,
	    AllSegmentsByState = 1,
	    SegmentsMostRecent = 2,
	    SegmentsMaxOiling = 3,
	    SegmentsMaxOilingPiecewise = 4,
	    SegmentsMaxOilingByLength = 5,
	    ZonesMostRecent = 6,
	    ZonesMaxOiling = 7,
	}

	/********************************************************************/
	public enum XlsHeaderFormat
	{
	    /// <summary>
	    /// No values are given, so these take 0, 1, 2 and so on in declaration order, and inserting
	    /// a member shifts every later value.
	    /// </summary>
	    Standard,
	    SummaryCounty,
	    SummaryCountyDashboardDetail,
	    SummaryHabitat,
	    SummaryHabitatDashboardDetail,
	    SummaryOpDiv,
	    SummaryStateOpDiv,
	    DashboardScatSurveys
	}

	public class OperationalDivision
	{
	    public string Op_div_ID;
	    public string Op_div;
	    public string Op_div_description;
	}

	public class Segment
	{
	    public string Segment_ID;
	    public string Operational_Division;
	    public string Segment_Name;
	    public double Total_length;
	    public string Access_Backshore;
	    public string Access_Next;
	    public Boolean Access_Restriction;
	    public string Staging;
	    public DateTime RecordModDate;
	    public string QA_Status;
	}

	/// <summary>
	/// Sorting a List of these uses CompareTo, which gives ascending CommentDate order.
	/// </summary>
	public class SegmentComment : IComparable<SegmentComment>
	{
	    public string Segment_ID;
	    public string Seg_Comment;
	    public DateTime CommentDate;

	    /// <summary>
	    /// Only CommentDate is compared, so two comments on the same date return 0, and List.Sort
	    /// may leave them in either order. A null other throws NullReferenceException.
	    /// </summary>
	    public int CompareTo(SegmentComment other)
	    {
		return CommentDate.CompareTo(other.CommentDate);
	    }
	}

	/// <summary>
	/// SegmentStatus_ID and SegmentStage_ID are ints, matching the int keys of segmentStatusLookups
	/// and segmentStageLookups.
	/// </summary>
	public class SegmentStatus
	{
	    public string tblSegmentStatus_ID;
	    public string Segment_ID;
	    public int SegmentStatus_ID;
	    public int SegmentStage_ID;
	    public string SegmentStatusType;
	    public DateTime StatusDate;
	    public Boolean SuppressStatus;
	}

	public class SegmentStatusLookup
	{
	    public int SegmentStatus_ID;
	    public string SegmentStatus_Abbrev;
	    public string SegmentStatus_Description;
	}

	public class SegmentStageLookup
	{
	    public int Segment_Treatment_Stage_ID;
	    public string Segment_Treatment_Stage_Description;
	}

	public enum SegmentStatusChangeType
	{
	    SegmentStatusRecord,
	    Survey,
	    SurveyWithSIRFields,
	    SIRSubmitted,
	    STRGenerated,
	    STRActive,
	    STROnHold,
	    STRReActivated,
	    STRCompleted,
	    STRDeleted
	}

	/// <summary>
	/// ChangeDate is a DateTime while RecordDate is kept as a string, so the two can hold different
	/// text forms of a date.
	/// </summary>
	public class SegmentStatusChange
	{
	    public SegmentStatusChangeType ChangeType;
	    public DateTime ChangeDate;
	    public string RecordDate;
	    public string Status;
	    public string StatusType;
	    public string Stage;
	    public string PrimaryOilingCategory;

	    /// <summary>
	    /// Copies the seven arguments into the fields of the same names and does no checking, so
	    /// null strings are stored as given.
	    /// </summary>
	    public SegmentStatusChange(SegmentStatusChangeType changeType, DateTime changeDate, string recordDate, string status, string statusType, string stage, string primaryOilingCategory)
	    {
		this.ChangeType = changeType;
		this.ChangeDate = changeDate;
		this.RecordDate = recordDate;
		this.Status = status;
		this.StatusType = statusType;
		this.Stage = stage;
		this.PrimaryOilingCategory = primaryOilingCategory;
	    }
	}

	public class SegmentSTR
	{
	    public string Segment_ID;
	    public string STR_ID;
	}

	/// <summary>
	/// DateTime fields that are never assigned hold DateTime.MinValue, the default for the struct,
	/// not null.
	/// </summary>
	public class Survey
	{
	    public string Survey_ID;
	    public string Segment_ID;
	    public string Survey_Name;
	    public string Survey_Comment;
	    public string Weather;
	    public string Tidal_Stage;
	    public string Survey_Platform;
	    public DateTime Survey_start_Date_Time;
	    public double Survey_dist;
	    public int Segment_Treatment_ID;
	    public int Segment_Treatment_Stage_ID;
	    public string Segment_Treatment_Required_Other;
	    public string SIROilConditionStatus;
	    public Boolean MonitoringOnlySurvey;
	    public DateTime SIRDateSubmitted;
	    public string Survey_Type;
	    public DateTime RecordModDate;
	    public string QA_Status;
	}

	/// <summary>
	/// A plain int-to-string pair, stored in sirLookups under an int key.
	/// </summary>
	public class SIRLookup
	{
	    public int Key;
	    public string Value;
	}

	/// <summary>
	/// Surface_Oil_Distribution is an int while the other SO_ fields are strings. TB_Count is
	/// followed by three more numbered count and weathered pairs.
	/// </summary>
	public class Zone
	{
	    public string Zone_ID;
	    public string Survey_ID;
	    public string Zone_name;
	    public double Zone_Lat;
	    public double Zone_Lon;
	    public double Zone_End_Lat;
	    public double Zone_End_Lon;
	    public string Z_tidal_Zone;
	    public Boolean Primary_Zone;
	    public Boolean Cleanup_Concern;
	    public double Zone_length;
	    public double zone_width;
	    public double HeightOfOilOnPlants;
	    public double PercentOverlap;
	    public string Zone_Comment;
	    public string Zone_ESI_shor_type;
	    public Boolean Debris;
	    public Boolean OiledDebris;

	    public int Surface_Oil_Distribution;

	    public string SO_Thickness;
	    public string SO_Character;
	    public string SO_Categorization;
	    public int TB_Count;
	    public double TB_Count_Area;
	    public string TB_Count_Area_Units;
	    public double TB_Size_av;
	    public double TB_Size_max;
	    public string TB_weathered;
	    public int TB_Count1;
	    public string TB_weathered1;
	    public int TB_Count2;
	    public string TB_weathered2;
	    public int TB_Count3;
	    public string TB_weathered3;
	}

	/// <summary>
	/// Both totals start at zero, so a new instance can be added to directly. For example, two
	/// zones of 10.5 and 4.5 give NumZones 2 and TotalLength 15.0.
	/// </summary>
	public class ZoneCount
	{
	    public int NumZones = 0;
	    public double TotalLength = 0;
	}

	public class Trench
	{
	    public string Trench_ID;
	    public string Survey_ID;
	    public string Trench_name;
	    public string WayPoint;
	    public double Trench_depth;
	    public double Oiled_Interval_Top;
	    public double Oiled_Interval_Bottom;
	    public string OilDistribution;
	    public string SubSurfOil_Char;
	    public string SubSurfOil_Category;
	    public string Tidal_Zone;
	}

	/// <summary>
	/// Holds a span from Start to End with its categorization. The constructor does not check that
	/// Start is at most End.
	/// </summary>
	public class Piece
	{
	    public double Start;
	    public double End;
	    public string Categorization;

	    public Piece(double start, double end, string categorization)
	    {
		this.Start = start;
		this.End = end;
		this.Categorization = categorization;
	    }
	}

	public class STR
	{
	    public string STR_ID;
	    public string STR_Number;
	    public string STR_LocalName;
	    public string Segment_ID;
	    public string SegmentName;
	    public string STRStatus;
	    public int STR_Treatment_Stage_ID;
	    public DateTime STR_GenerateDate;
	    public DateTime STR_ActiveDate;
	    public DateTime STR_HoldDate;
	    public DateTime STR_ReActivatedDate;
	    public DateTime STR_CompletedDate;
	    public DateTime STR_DeletedDate;
	    public string Segment_ID_End;
	    public string SegmentName_End;
	    public string Survey_ID;
	    public string Length;
	    public DateTime Date_survey;
	    public string PrimaryShoreline;
	    public string SecondaryShoreline;
	    public Boolean STR_TT_Surface;
	    public Boolean STR_TT_SubSurface;
	    public Boolean STR_TT_Submerged;
	    public Boolean STR_TT_Manual;
	    public Boolean STR_TT_Mechanical;
	    public string CleanupRec;
	    public string StagingRec;
	    public string EcologicalRec;
	    public string CulturalRec;
	    public string SafetyRec;
	    public Boolean SegMap;
	    public Boolean Sketch;
	    public Boolean SCATForm;
	    public string OtherDescription;
	    public string Location;
	    public string Comments;
	    public string PreparedBy;
	    public string DeliveredTo;
	    public DateTime Date_Prepared;
	    public DateTime Date_Returned;
	    public double Amount_Collected;
	    public string Amount_Collected_Units;
	    public DateTime RecordModDate;
	}

	/// <summary>
	/// People_ID links to LinkSurveyPeople.People_ID, and that record's Survey_ID links a person to
	/// a Survey.
	/// </summary>
	public class Person
	{
	    public string People_ID;
	    public string Org_ID;
	    public string LastName;
	    public string FirstName;
	    public string Phone;
	    public string Email;
	}

	public class LinkSurveyPeople
	{
	    public string Link_ID;
	    public string People_ID;
	    public string Survey_ID;
	}

	/// <summary>
	/// Has the same three fields as LinkSurveyPeople.
	/// </summary>
	public class LinkSegEsi
	{
	    public string Link_ID;
	    public string People_ID;
	    public string Survey_ID;
	}

	/// <summary>
	/// Both dictionaries map strings to object values and are created empty in the constructor, so
	/// they are non-null unless a caller reassigns these public fields.
	/// </summary>
	public class Team
	{
	    public Dictionary<string, object> people;
	    public Dictionary<string, object> habitats;

	    public Team()
	    {
		people = new Dictionary<string, object>();
		habitats = new Dictionary<string, object>();
	    }
	}

	/// <summary>
	/// The defaults are Header "", Width 20, NumDecimals 0 and Info "". Each overload sets a longer
	/// leading run of those fields and leaves the rest at their defaults, so new
	/// ColumnInfo("Length", 12) gives Width 12, NumDecimals 0 and Info "".
	/// </summary>
	public class ColumnInfo {
	    public string Header = "";
	    public int Width = 20;
	    public int NumDecimals = 0;
	    public string Info = "";

	    public ColumnInfo()
	    {
	    }

	    public ColumnInfo(string header)
	    {
		Header = header;
	    }

	    public ColumnInfo(string header, int width)
	    {
		Header = header;
		Width = width;
	    }

		public ColumnInfo(string header, int width, int numDecimals)
	    {
		Header = header;
		Width = width;
		NumDecimals = numDecimals;
	    }

		public ColumnInfo(string header, int width, int numDecimals, string info)
	    {
		Header = header;
		Width = width;
		NumDecimals = numDecimals;
		Info = info;
	    }
	}

	/// <summary>
	/// Totals is created per instance, so each line owns its own map of string keys to ZoneCount.
	/// </summary>
	public class OilingSummaryLine
	{
	    public DateTime Date;
	    public Dictionary<string, ZoneCount> Totals = new Dictionary<string,ZoneCount>();
	}

	/// <summary>
	/// Eight maps from string keys to lengths, in four pairs, each pair having a UsingMaxOiling and
	/// a UsingMostRecentOiling version. All start empty when an instance is created.
	/// </summary>
	public class SnappingReportData
	{
	    public Dictionary<string, double> SegmentOilingLengthsUsingMaxOiling = new Dictionary<string, double>();
	    public Dictionary<string, double> SegmentOilingLengthsUsingMostRecentOiling = new Dictionary<string, double>();

	    public Dictionary<string, double> SegmentOilingLengthsByCountyUsingMaxOiling = new Dictionary<string, double>();
	    public Dictionary<string, double> SegmentOilingLengthsByCountyUsingMostRecentOiling = new Dictionary<string, double>();

	    public Dictionary<string, double> SegmentOilingLengthsByStateHabitatCategoryUsingMaxOiling = new Dictionary<string, double>();
	    public Dictionary<string, double> SegmentOilingLengthsByStateHabitatCategoryUsingMostRecentOiling = new Dictionary<string, double>();

	    public Dictionary<string, double> SegmentOilingLengthsByCountyCategoryUsingMaxOiling = new Dictionary<string, double>();
	    public Dictionary<string, double> SegmentOilingLengthsByCountyCategoryUsingMostRecentOiling = new Dictionary<string, double>();
	}

	#endregion

	#region Private Variables

	/// <summary>
	/// Both paths start empty and must be set before anything reads or writes files through them.
	/// </summary>
	private string dbFilePath = "";
	private string outputDirPath = "";
	private bool addVirtualNOO = false;
	/// <summary>
	/// Defaults: the virtual NOO option is off, its minimum length is 55.0, and HTML output,
	/// per-day most-recent files and segment status reporting are off.
	/// </summary>
	private double minimumVirtualNOOLength = 55.0;
	private bool includeHTML = false;
	private bool writeMostRecentSurveyFileForEachSpillDay = false;
  	private bool writingSegmentStatusReports = false;
	/// <summary>
	/// dateLimitDate starts at DateTime.MinValue, which is earlier than every other DateTime, so no
	/// date compares as before it.
	/// </summary>
	private bool dateLimit = false;
	private DateTime dateLimitDate = DateTime.MinValue;

	// For snapping report
	private SnappingReportData snappingReportDataA = null;
	/// <summary>
	/// These three start null, unlike the other collections here, and must be created before their
	/// dictionaries are used.
	/// </summary>
	private SnappingReportData snappingReportDataB = null;
	private SnappingReportData snappingReportDataD = null;

	private Dictionary<string, OperationalDivision> operationalDivisions = new Dictionary<string, OperationalDivision>();
	private Dictionary<string, Segment> segments = new Dictionary<string, Segment>();
	private Dictionary<string, List<SegmentComment>> segmentComments = new Dictionary<string, List<SegmentComment>>();
	private Dictionary<string, List<SegmentStatus>> segmentStatuses = new Dictionary<string, List<SegmentStatus>>();
	private Dictionary<int, SegmentStatusLookup> segmentStatusLookups = new Dictionary<int, SegmentStatusLookup>();
	private Dictionary<int, SegmentStageLookup> segmentStageLookups = new Dictionary<int, SegmentStageLookup>();
	private Dictionary<string, List<SegmentSTR>> segmentSTRs = new Dictionary<string, List<SegmentSTR>>();
	/// <summary>
	/// Each SegmentSTR holds both Segment_ID and STR_ID, so this field and segmentSTRs can hold the
	/// same link records grouped under either key.
	/// </summary>
	private Dictionary<string, List<SegmentSTR>> strSegments = new Dictionary<string, List<SegmentSTR>>();

	private Dictionary<string, Survey> surveys = new Dictionary<string, Survey>();
	private Dictionary<string, Survey> monitoringSurveys = new Dictionary<string, Survey>();
	private Dictionary<int, SIRLookup> sirLookups = new Dictionary<int, SIRLookup>();
	/// <summary>
	/// Segment and Survey do not override Equals or GetHashCode, so these caches match by object
	/// reference and hit only for the same instance that was stored.
	/// </summary>
	private Dictionary<Segment, List<Survey>> cachedSegmentSurveys = new Dictionary<Segment, List<Survey>>();   // Cache for performance
	private Dictionary<Survey, List<string>> cachedSurveyTeamMembers = new Dictionary<Survey, List<string>>();   // Cache for performance
	private Dictionary<Survey, List<string>> cachedSurveyTeamMembersMM = new Dictionary<Survey, List<string>>();   // Cache for performance
	private Dictionary<Survey, List<Zone>> cachedSurveyZones = new Dictionary<Survey, List<Zone>>();
	private Dictionary<Survey, List<Trench>> cachedSurveyTrenches = new Dictionary<Survey, List<Trench>>();

	private Dictionary<string, Zone> zones = new Dictionary<string, Zone>();
	/// <summary>
	/// Unlike zones, this is a plain list with no key, so it can hold duplicates and is looked up
	/// only by scanning.
	/// </summary>
	private List<Zone> monitoringZones = new List<Zone>();
	private Dictionary<string, Trench> trenches = new Dictionary<string, Trench>();
	private Dictionary<string, Person> people = new Dictionary<string, Person>();
	private Dictionary<string, LinkSurveyPeople> linkSurveyPeople = new Dictionary<string, LinkSurveyPeople>();
	/// <summary>
	/// An outer string key maps to an inner dictionary with object values.
	/// </summary>
	private Dictionary<string, Dictionary<string, object>> segmentEsiTypes = new Dictionary<string, Dictionary<string, object>>();
	private Dictionary<string, STR> strs = new Dictionary<string, STR>();
	/// <summary>
	/// states and counties map to object values and are kept alongside the sortedStates and
	/// sortedCounties lists.
	/// </summary>
	private Dictionary<string, object> states = new Dictionary<string, object>();
	private Dictionary<string, object> counties = new Dictionary<string, object>();

	/// <summary>
	/// These lists start empty and are separate from the dictionaries above, so adding to a
	/// dictionary does not update its list.
	/// </summary>
	private List<string> sortedOpDivNames = new List<string>();
	private List<Segment> sortedSegments = new List<Segment>();
	private List<Survey> sortedSurveys = new List<Survey>();
	private List<Zone> sortedZones = new List<Zone>();
	private List<Trench> sortedTrenches = new List<Trench>();
	private List<Person> sortedPeople = new List<Person>();
	private List<STR> sortedSTRs = new List<STR>();
	private List<string> sortedStates = new List<string>();
	private List<string> sortedCounties = new List<string>();

	/// <summary>
	/// Categories are listed from "heavy" down to "noo", and all are lower case, so a lookup that
	/// compares exactly must use lower-case text.
	/// </summary>
	private string[] categorizationOrder = new string[]{
	    "heavy", 
	    "moderate", 
	    "light", 
	    "very light", 
	    "heavy tb oiling", 
	    "moderate tb oiling", 
	    "light tb oiling", 
	    "negligible tb oiling", 
	    "noo"};

	/// <summary>
	/// Maps string keys to object values. A Dictionary rejects duplicate keys on Add, while the
	/// indexer overwrites them.
	/// </summary>
	private Dictionary<string, object> warnings = new Dictionary<string, object>();

	#endregion
    }
}
