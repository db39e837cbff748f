-- SQLite schema for the database stand-in (stubs/OleDb.cs): each table and column that
-- ReportManager.WriteReports reads from a SCATdb MS Access database, named as the code names them.
-- A database for a run is this script plus rows, e.g.: sqlite3 Houma.mdb < stubs/scatdb-schema.sql

CREATE TABLE tblOpDivisions (
    Op_div_ID TEXT,
    Op_div TEXT,
    Op_div_description TEXT
);

CREATE TABLE tblLookup_SegmentStatus (
    SegmentStatus_ID INTEGER,
    SegmentStatus_Abbrev TEXT,
    SegmentStatus_Description TEXT
);

CREATE TABLE tblAdmin_Segment_Treatment_Stage (
    Segment_Treatment_Stage_ID INTEGER,
    Segment_Treatment_Stage_Description TEXT
);

CREATE TABLE tblSegment (
    Segment_ID TEXT,
    Operational_Division TEXT,
    Segment_Name TEXT,
    Total_length DOUBLE,
    Access_Backshore TEXT,
    Access_Next TEXT,
    Access_Restriction BOOLEAN,
    Staging TEXT,
    RecordModDate DATETIME,
    QA_Status TEXT
);

CREATE TABLE tblSegmentComments (
    Segment_ID TEXT,
    Seg_Comment TEXT,
    CommentDate DATETIME
);

CREATE TABLE tblSegmentStatus (
    tblSegmentStatus_ID TEXT,
    Segment_ID TEXT,
    SegmentStatus_ID INTEGER,
    SegmentStatus_Stage_ID INTEGER,
    SegmentStatusType TEXT,
    StatusDate DATETIME,
    SuppressStatus BOOLEAN
);

CREATE TABLE tblSegmentSTR (
    Segment_ID TEXT,
    STR_ID TEXT
);

CREATE TABLE tblLookup_Segment_Treatment (
    Segment_Treatment_ID INTEGER,
    Segment_Treatment_Short TEXT
);

CREATE TABLE tblSurvey (
    Survey_ID TEXT,
    Segment_ID TEXT,
    Survey_Name TEXT,
    Survey_Comment TEXT,
    Weather TEXT,
    Tidal_Stage TEXT,
    Survey_Platform TEXT,
    Survey_start_Date_Time DATETIME,
    Survey_dist DOUBLE,
    Segment_Treatment_ID INTEGER,
    Segment_Treatment_Stage_ID INTEGER,
    Segment_Treatment_Required_Other TEXT,
    SIROilConditionStatus INTEGER,
    MonitoringOnlySurvey BOOLEAN,
    SIRDateSubmitted DATETIME,
    Survey_Type TEXT,
    RecordModDate DATETIME,
    QA_Status TEXT
);

CREATE TABLE tblZone (
    Zone_ID TEXT,
    Survey_ID TEXT,
    Zone_name TEXT,
    Zone_Lat DOUBLE,
    Zone_Lon DOUBLE,
    Zone_End_Lat DOUBLE,
    Zone_End_Lon DOUBLE,
    Z_tidal_Zone TEXT,
    Primary_Zone BOOLEAN,
    Cleanup_Concern BOOLEAN,
    Zone_length DOUBLE,
    zone_width DOUBLE,
    HeightOfOilOnPlants DOUBLE,
    PercentOverlap DOUBLE,
    Zone_Comment TEXT,
    Zone_ESI_shor_type TEXT,
    Debris BOOLEAN,
    OiledDebris BOOLEAN,
    Surface_Oil_Distribution INTEGER,
    SO_Thickness TEXT,
    SO_Character TEXT,
    SO_Categorization TEXT,
    TB_Count INTEGER,
    TB_Count_Area DOUBLE,
    TB_Count_Area_Units TEXT,
    TB_Size_av DOUBLE,
    TB_Size_max DOUBLE,
    TB_weathered TEXT,
    TB_Count1 INTEGER,
    TB_weathered1 TEXT,
    TB_Count2 INTEGER,
    TB_weathered2 TEXT,
    TB_Count3 INTEGER,
    TB_weathered3 TEXT
);

CREATE TABLE tblTrench (
    Trench_ID TEXT,
    Survey_ID TEXT,
    Trench_name TEXT,
    WayPoint TEXT,
    Trench_depth DOUBLE,
    Oiled_Interval_Top DOUBLE,
    Oiled_Interval_Bottom DOUBLE,
    OilDistribution TEXT,
    SubSurfOil_Char TEXT,
    SubSurfOil_Category TEXT,
    Tidal_Zone TEXT
);

CREATE TABLE tblPeople (
    People_ID TEXT,
    Org_ID TEXT,
    LastName TEXT,
    FirstName TEXT,
    Phone TEXT,
    Email TEXT
);

CREATE TABLE tblLink_survey_people (
    Link_ID TEXT,
    Survey_ID TEXT,
    People_ID TEXT
);

CREATE TABLE tblLink_seg_ESI (
    Segment_ID TEXT,
    ESI_ID TEXT
);

CREATE TABLE tblSTR (
    STR_ID TEXT,
    STR_Number TEXT,
    STR_LocalName TEXT,
    Segment_ID TEXT,
    SegmentName TEXT,
    STRStatus TEXT,
    STR_Treatment_Stage_ID INTEGER,
    STR_GenerateDate DATETIME,
    STR_ActiveDate DATETIME,
    STR_HoldDate DATETIME,
    STR_ReActivatedDate DATETIME,
    STR_CompletedDate DATETIME,
    STR_DeletedDate DATETIME,
    Segment_ID_Last TEXT,
    SegmentName_Last TEXT,
    Survey_ID TEXT,
    Length TEXT,
    Date_survey DATETIME,
    PrimaryShoreline TEXT,
    SecondaryShoreline TEXT,
    STR_TT_Surface BOOLEAN,
    STR_TT_SubSurface BOOLEAN,
    STR_TT_Submerged BOOLEAN,
    STR_TT_Manual BOOLEAN,
    STR_TT_Mechanical BOOLEAN,
    CleanupRec TEXT,
    StagingRec TEXT,
    EcologicalRec TEXT,
    CulturalRec TEXT,
    SafetyRec TEXT,
    SegMap BOOLEAN,
    Sketch BOOLEAN,
    SCATForm BOOLEAN,
    OtherDescription TEXT,
    Location TEXT,
    Comments TEXT,
    PreparedBy TEXT,
    DeliveredTo TEXT,
    Amount_Collected DOUBLE,
    Amount_Collected_Units TEXT,
    RecordModDate DATETIME
);
