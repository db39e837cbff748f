/*
 * Turns the cached zones of shoreline segment surveys into per-category zone counts and oiled
 * lengths, and formats them as comma-separated rows or HTML table rows. Survey selectors pick, for
 * each segment, the in-range survey that is most recent, most oiled or longest oiled, and
 * GetCategoriesForSegment tallies only the survey the report type calls for. Tallying follows one
 * of two paths. AddCategoriesForSurvey works per survey: it merges zones that share a letter, caps
 * lengths at the survey length and counts an uncovered remainder as NOO. The piecewise path lays
 * every survey's zones along the segment and resolves overlaps so that the higher category wins.
 * All paths share cachedSegmentSurveys, cachedSurveyZones (AddCategoriesForSurvey may append to
 * it), the warnings dictionary used as a set of messages, addVirtualNOO and
 * minimumVirtualNOOLength.
 */
using System;
using System.Windows.Forms;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using System.Collections.Generic;
using System.Web;
using System.Text;
using SocialExplorer.IO.FastDBF;
using NPOI.HPSF;
namespace Report
{
    public partial class ReportManager
    {
        /// <summary>
        /// Builds one comma-separated row of total lengths, each with two decimals, in a fixed
        /// column order: the four main categories, the four TB categories, TB Total, then NOO. A
        /// category missing from the dictionary prints as 0.00. With both flags false the row has
        /// five values; with both true it has ten.
        /// </summary>
        private string GetCategorizationsString(Dictionary<string, ZoneCount> categorizations, bool includeTBContributingColumns, bool includeTBTotalColumn )
        {
            // When the TB Total column is wanted, it is recomputed from the four TB categories and
            // written back into the caller's dictionary, replacing any TB Total entry already
            // there.
            if( includeTBTotalColumn )
            {
                ZoneCount tbTotal = new ZoneCount();

                // Only these four names feed the recomputed total; any other categorization
                // containing "TB" is ignored here.
                foreach( string category in new string[] { "Heavy TB Oiling", "Moderate TB Oiling", "Light TB Oiling", "Negligible TB Oiling" } )
                {
                    if( categorizations.ContainsKey( category ) )
                    {
                        tbTotal.NumZones += categorizations[ category ].NumZones;
                        tbTotal.TotalLength = tbTotal.TotalLength + categorizations[ category ].TotalLength;
                    }
                }
                categorizations[ "TB Total" ] = tbTotal;
            }

            StringBuilder sb = new StringBuilder();

            foreach( string category in new string[] { "Heavy", "Moderate", "Light", "Very Light", "Heavy TB Oiling", "Moderate TB Oiling", "Light TB Oiling", "Negligible TB Oiling",
                "TB Total", "NOO" } )
            {
                // "TB Total" also contains "TB", so it is tested first; the next branch drops only
                // the four contributing TB columns.
                if( category == "TB Total" && !includeTBTotalColumn )
                {
                    continue;
                }
                else if( category != "TB Total" && category.Contains( "TB" ) && !includeTBContributingColumns )
                {
                    continue;
                }

                double totalLength = 0;

                if( categorizations.ContainsKey( category ) )
                {
                    ZoneCount count = categorizations[ category ];
                    totalLength = count.TotalLength;
                }

                // The fixed "0.00" format turns 12.345 into "12.35" and a missing category into
                // "0.00", so every row has the same number of columns.
                sb.Append( totalLength.ToString( "0.00" ) );
                // NOO is the last column, so leaving its comma off gives a row with no trailing
                // separator.
                if( category != "NOO" )
                {
                    sb.Append( "," );
                }
            }

            return sb.ToString();
        }


        /// <summary>
        /// Adds each category's zone count and length from one dictionary into the other, creating
        /// entries that are missing; the source is not changed. Merging {Heavy: 2 zones, 30 m} into
        /// {Heavy: 1 zone, 10 m} gives Heavy with 3 zones and 40 m.
        /// </summary>
        private void AccumulateCategorizations( Dictionary<string, ZoneCount> from, Dictionary<string, ZoneCount> into )
        {
            foreach( string category in from.Keys )
            {
                if( !into.ContainsKey( category ) )
                {
                    into[ category ] = new ZoneCount();
                }
                into[ category ].NumZones += from[ category ].NumZones;
                into[ category ].TotalLength = into[ category ].TotalLength + from[ category ].TotalLength;
            }
        }

        /// <summary>
        /// Emits one HTML table row per category for an area and adds its counts and lengths to the
        /// running totals the caller passes by reference. The area name appears only on the first
        /// row. A dictionary with no categories produces a single placeholder row, and a blank
        /// spacer row always ends the block.
        /// </summary>
        private string AddZoneCategorizationsToReport( string area, Dictionary<string, ZoneCount> categorizations, ref int totalZones, ref double totalLength )
        {
            StringBuilder sb = new StringBuilder();

            List<string> keys = new List<string>();
            keys.AddRange( categorizations.Keys );

            // sort the categorizations, but put NOO last
            keys.Sort(delegate(string a, string b)
            {
                // Categories other than NOO are ordered by string CompareTo, so [NOO, Light,
                // Heavy] sorts to [Heavy, Light, NOO].
                if( a == "NOO" && b != "NOO" )
                {
                    return 1;
                }
                else if( b == "NOO" && a != "NOO" )
                {
                    return -1;
                }
                else
                {
                    return a.CompareTo( b );
                }
            } );

            // build the report
            bool first = true;
            foreach( string category in keys )
            {
                ZoneCount zoneCount = categorizations[ category ];

                // A total length of exactly zero is printed as "-" rather than as a number.
                sb.AppendFormat( "<tr> <td>{0}</td> <td></td> <td>{1}</td> <td></td> <td>{2}</td> <td></td> <td>{3}</td></tr>",
                    first ? area : "", category, zoneCount.NumZones, zoneCount.TotalLength == 0 ? "-" : zoneCount.TotalLength.ToString() );

                // TB Total is already the sum of the TB categories' zones, so adding it to the
                // running totals would count those zones twice.
                if( category != "TB Total" )
                {
                    totalZones += zoneCount.NumZones;
                    totalLength = totalLength + zoneCount.TotalLength;
                }

                first = false;
            }

            if( keys.Count == 0 )
            {
                sb.Append( "<tr> <td>" + area + "</td> <td></td> <td>-</td> <td></td> <td></td> <td></td> <td></td> </tr>" );
            }

            sb.Append( "<tr> <td>&nbsp;</td> <td></td> <td></td> <td></td> <td></td> <td></td> <td></td> </tr>" );

            return sb.ToString();
        }

        /// <summary>
        /// Returns the categorized zone lengths for one segment under the given report type and
        /// fills the descriptive out values. The piecewise type is handed off entirely. The other
        /// types choose which in-range surveys contribute and tally them into one dictionary
        /// through AddCategoriesForSurvey.
        /// </summary>
        private Dictionary<string, ZoneCount> GetCategoriesForSegment( Segment segment, ReportType rType,
            DateTime noEarlierThanDate, DateTime noLaterThanDate, out string primaryCategory, out DateTime surveyDate, out string notes, out string tarBallWeatheringString,
            out string majorityESIType, out string primaryESIType )
        {
            if( rType == ReportType.SegmentsMaxOilingPiecewise )
            {
                return GetCategoriesForSegmentPiecewise( segment, noEarlierThanDate, noLaterThanDate, out primaryCategory, out surveyDate,
                    out notes, out tarBallWeatheringString, out majorityESIType, out primaryESIType );
            }

            // These defaults stay in place when no survey in the range is used.
            primaryCategory = "";
            surveyDate = DateTime.MinValue;
            notes = "";
            tarBallWeatheringString = "";
            majorityESIType = "<none>";
            primaryESIType = "<none>";

            Dictionary<string, ZoneCount> allCategories = new Dictionary<string, ZoneCount>();
            Dictionary<string, int> esiTypeCounts = new Dictionary<string, int>();
            int numSurveysUsed = 0;

            foreach( Survey survey in cachedSegmentSurveys[ segment ] )
            {
                if( !SurveyIsWithinDates( survey, noEarlierThanDate, noLaterThanDate ) )
                {
                    continue;
                }

                // Each of these report types keeps only the single survey its selector returns,
                // and the selector is run again for every candidate. Any other report type lets
                // every in-range survey contribute.
                if( rType == ReportType.SegmentsMostRecent && survey != GetMostRecentSurveyForSegment( segment, noEarlierThanDate, noLaterThanDate, -1, false ) )
                {
                    continue;
                }
                else if( rType == ReportType.SegmentsMaxOiling && survey != GetMaxOilingSurveyForSegment( segment, noEarlierThanDate, noLaterThanDate ) )
                {
                    continue;
                }
                else if( rType == ReportType.SegmentsMaxOilingByLength && survey != GetMaxOilingByLengthSurveyForSegment( segment, noEarlierThanDate, noLaterThanDate, -1 ) )
                {
                    continue;
                }

                numSurveysUsed++;

                // Warnings acts as a set keyed by message text, so a message stored twice appears
                // once.
                if( numSurveysUsed > 1 )
                {
                    warnings[ "WARNING: more than one survey for segment used: " + survey.Survey_ID ] = null;
                }

                // Each call resets and refills the out values, so the primary category, notes,
                // weathering and primary ESI type, like surveyDate, describe the last survey used.
                // The category counts and ESI counts accumulate across all the surveys used.
                AddCategoriesForSurvey( survey, allCategories, esiTypeCounts, out primaryCategory, out primaryESIType, out notes, out tarBallWeatheringString, true );
                surveyDate = survey.Survey_start_Date_Time;
            }

            // The majority ESI type is taken from counts gathered over every survey used, not only
            // the last one.
            majorityESIType = GetMajorityEsiType( esiTypeCounts );
            return allCategories;
        }

        /// <summary>
        /// Combines every in-range survey of the segment into one linear map of the shoreline. Each
        /// zone becomes a piece at its running offset from the segment start, and where pieces
        /// overlap, AddPiece gives the shared stretch the higher category. NumZones in the result
        /// counts resolved pieces rather than original zones, and notes is always returned empty.
        /// </summary>
        private Dictionary<string, ZoneCount> GetCategoriesForSegmentPiecewise( Segment segment, DateTime noEarlierThanDate, DateTime noLaterThanDate, out string primaryCategory, out DateTime surveyDate,
            out string notes, out string tarBallWeatheringString, out string majorityESIType, out string primaryESIType )
        {
            primaryCategory = "";
            surveyDate = DateTime.MinValue;
            notes = "";

            Dictionary<string, int> esiTypeCounts = new Dictionary<string, int>();
            Dictionary<string, object> tarBallWeatherings = new Dictionary<string, object>();

            List<Piece> pieces = new List<Piece>();

            foreach( Survey survey in cachedSegmentSurveys[ segment ] )
            {
                if( !SurveyIsWithinDates( survey, noEarlierThanDate, noLaterThanDate ) )
                {
                    continue;
                }

                // The reported survey date is that of the last in-range survey in cached list
                // order.
                surveyDate = survey.Survey_start_Date_Time;
                // Offsets restart at zero for each survey, so every survey is laid over the same
                // starting point.
                double lengthIntoSegment = 0;
                string prevZoneName = "";

                foreach( Zone zone in cachedSurveyZones[ survey ] )
                {
                    // ESI types and weatherings are gathered from every zone, including zones
                    // whose pieces are later cut down by overlap resolution.
                    if( GetZoneEsiType( zone ) != "" )
                    {
                        if( !esiTypeCounts.ContainsKey( GetZoneEsiType( zone ) ) )
                        {
                            esiTypeCounts[ GetZoneEsiType( zone ) ] = 0;
                        }
                        esiTypeCounts[ GetZoneEsiType( zone ) ]++;
                    }

                    if( zone.TB_weathered != "" )
                    {
                        tarBallWeatherings[ zone.TB_weathered ] = null;
                    }

                    // Across all surveys, the primary category is the highest-valued
                    // categorization among primary zones, as rated by GetCategoryValue.
                    if( zone.Primary_Zone )
                    {
                        if( primaryCategory == "" || GetCategoryValue( zone.SO_Categorization ) > GetCategoryValue( primaryCategory ) )
                        {
                            primaryCategory = zone.SO_Categorization;
                        }
                    }

                    if( zone.Zone_name == "" )
                    {
                        warnings[  "WARNING: for survey " + survey.Survey_ID + ", zone " + zone.Zone_ID + " has no name" ] = null;
                    }

                    // Only consecutive zones are compared, so a repeated name separated by another
                    // zone raises no warning.
                    if( zone.Zone_name == prevZoneName )
                    {
                        warnings[  "WARNING: for survey " + survey.Survey_ID + ", zone " + zone.Zone_ID + " has the same name ("
                            + zone.Zone_name + ") as the previous zone in the survey" ] = null;
                    }

                    prevZoneName = zone.Zone_name;

                    double length = zone.Zone_length;

                    // A zone of length zero is taken to cover the whole surveyed length.
                    if( length == 0 )
                    {
                        length = GetLengthOfSegmentSurvey( survey, segment );
                    }

                    // A survey with no usable length adds no pieces, but its ESI types,
                    // weatherings and primary category have already been counted above.
                    if( GetLengthOfSegmentSurvey( survey, segment ) == 0 )
                    {
                        warnings[  "WARNING: survey " + survey.Survey_ID + " of segment " + GetOpDivAndSegNameFromSegment( segment )
                            + " has length 0 so shoreline impact calculations will be incorrect" ] = null;
                    }
                    else
                    {
                        AddPiece( pieces, zone.SO_Categorization, length, lengthIntoSegment );
                    }

                    // The offset advances by the recorded zone length, so a zero-length zone that
                    // was widened to the full survey still leaves the next zone at the same
                    // offset.
                    lengthIntoSegment += zone.Zone_length;
                }

                // An uncovered remainder after the last zone becomes a NOO piece when virtual NOO
                // zones are on and the gap reaches the minimum. For example, a 500 m survey whose
                // zones end at 420 m gets a NOO piece from 420 to 500 when the minimum is 80 m or
                // less.
                if( lengthIntoSegment < GetLengthOfSegmentSurvey( survey, segment, true ) )
                {
                    if( addVirtualNOO )
                    {
                        double length = GetLengthOfSegmentSurvey( survey, segment, true ) - lengthIntoSegment;
                        if( length >= minimumVirtualNOOLength )
                        {
                            AddPiece( pieces, "NOO", length, lengthIntoSegment );
                        }
                    }
                    else
                    {
                        warnings[  "WARNING: the zones for survey " + survey.Survey_ID +
                            " of segment " + GetOpDivAndSegNameFromSegment( segment ) + " total "
                            + lengthIntoSegment + " m but the survey length is " +
                            GetLengthOfSegmentSurvey( survey, segment, true ) + " m and we are not adding a virtual NOO zone" ] = null;
                    }
                }
            }

            Dictionary<string, ZoneCount> categories = new Dictionary<string, ZoneCount>();

            foreach( Piece piece in pieces )
            {
                // ResolveOverlap can leave zero-length pieces, for example when two pieces start
                // at the same point; skipping them keeps them out of NumZones.
                if( piece.Start == piece.End )
                {
                    // during piece resolution, empty pieces can truncate real pieces
                    continue;
                }

                if( !categories.ContainsKey( piece.Categorization ) )
                {
                    categories[ piece.Categorization ] = new ZoneCount();
                }

                categories[ piece.Categorization ].NumZones++;
                // With resolved pieces Heavy [0,50], Heavy [50,100] and Light [100,150], the
                // result is Heavy with 2 zones and 100 m, and Light with 1 zone and 50 m.
                categories[ piece.Categorization ].TotalLength = categories[ piece.Categorization ].TotalLength + piece.End - piece.Start;
            }

            // Weathering values were stored as dictionary keys to drop duplicates; sorting and
            // joining with semicolons turns {"b", "a"} into "a;b".
            List<string> keys = new List<string>();
            keys.AddRange( tarBallWeatherings.Keys );
            keys.Sort();
            tarBallWeatheringString = String.Join( ";", keys.ToArray() );

            majorityESIType = GetMajorityEsiType( esiTypeCounts );
            // The piecewise path has no single primary zone to take an ESI type from, so the
            // majority type is reported in both out values.
            primaryESIType = majorityESIType;

            return categories;
        }

        /// <summary>
        /// Inserts a piece spanning [start, start + length] and then keeps replacing the first
        /// overlapping pair with its resolved pieces until no overlap remains. Resolved pieces are
        /// appended at the end, so list order does not follow position along the segment.
        /// </summary>
        private void AddPiece( List<Piece> pieces, string category, double zoneLength, double startLengthIntoSegment )
        {
            pieces.Add( new Piece( startLengthIntoSegment, startLengthIntoSegment + zoneLength, category ) );

            // keep resolving piece overlaps until we don't find any
            while( true )
            {
                Piece pieceA = null;
                Piece pieceB = null;

                if( !FindOverlappingPair( pieces, ref pieceA, ref pieceB ) )
                {
                    return;
                }

                // resolve the overlap
                pieces.Remove( pieceA );
                pieces.Remove( pieceB );

                // The two originals are removed before their replacements are added, so the next
                // search cannot find the same pair again.
                pieces.AddRange( ResolveOverlap( pieceA, pieceB ) );
            }
        }

        /// <summary>
        /// Scans all ordered pairs and reports the first overlapping pair it finds, with pieceA
        /// being the piece the outer loop reached first. The ref arguments are assigned only when a
        /// pair is found.
        /// </summary>
        private bool FindOverlappingPair( List<Piece> pieces, ref Piece pieceA, ref Piece pieceB )
        {
            foreach( Piece a in pieces )
            {
                foreach( Piece b in pieces )
                {
                    // Reference equality skips only the piece itself, so two distinct pieces with
                    // identical bounds still count as overlapping.
                    if( a == b )
                    {
                        continue;
                    }

                    if( PiecesOverlap( a, b ) )
                    {
                        pieceA = a;
                        pieceB = b;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Touching pieces such as [0,50] and [50,100] do not overlap, so adjacent zones are never
        /// split. A zero-length piece strictly inside another one does count as overlapping.
        /// </summary>
        private bool PiecesOverlap( Piece pieceA, Piece pieceB  )
        {
            // if A ends or starts before B starts
            if( pieceA.End <= pieceB.Start )
            {
                return false;
            }

            // if B ends or starts before A starts
            if( pieceB.End <= pieceA.Start )
            {
                return false;
            }

            // otherwise, A and B overlap
            return true;
        }

        /// <summary>
        /// Sweeps the four endpoints of two overlapping pieces in ascending order and emits
        /// consecutive pieces that cover their union, each shared stretch taking the higher
        /// GetCategoryValue. Trace with A = Heavy [0,100] and B = Light [50,150], assuming Heavy
        /// rates higher: start 0 turns A on; start 50 emits Heavy [0,50] and turns B on; end 100
        /// emits Heavy [50,100]; end 150 emits Light [100,150].
        /// </summary>
        private List<Piece> ResolveOverlap( Piece pieceA, Piece pieceB )
        {
            List<Piece> resolved = new List<Piece>();

            // track the segments that have been resolved by index
            bool aStartCrossed = false;
            bool aEndCrossed = false;
            bool bStartCrossed = false;
            bool bEndCrossed = false;

            // track the most recent crossing in case we have to split a resolved piece
            double lastCrossing = 0;

            bool aOn = false;
            bool bOn = false;

            // Each pass crosses one endpoint, so at most four passes are made before both ends
            // have been crossed.
            while( !aEndCrossed || !bEndCrossed )
            {
                // find the lowest index that hasn't been resolved
                double lowest = double.MaxValue;

                // These checks only find the smallest value. At a tie, the branch order below
                // decides which endpoint is crossed: A's start, then B's start, then A's end, then
                // B's end. With A = [0,100] and B = [0,50], crossing B's start emits an empty
                // piece [0,0] for A.
                if( !aStartCrossed && pieceA.Start < lowest )
                {
                    lowest = pieceA.Start;
                }
                if( !aEndCrossed && pieceA.End < lowest )
                {
                    lowest = pieceA.End;
                }
                if( !bStartCrossed && pieceB.Start < lowest )
                {
                    lowest = pieceB.Start;
                }
                if( !bEndCrossed && pieceB.End < lowest )
                {
                    lowest = pieceB.End;
                }

                // This is reached only when no uncrossed endpoint lies below double.MaxValue. The
                // loop then stops and the partly resolved list is returned with a warning.
                if( lowest == double.MaxValue )
                {
                    warnings[  "WARNING: lowest == double.MaxValue in ResolveOverlap() -- piecewise impact results will be incorrect" ] = null;
                    break;
                }

                // if this is a crossing of a start index, create a resolved segment from the last crossing
                if( !aStartCrossed && lowest == pieceA.Start )
                {
                    // B was already on, so the stretch from B's start up to A's start belongs to B
                    // alone. Only one start has been crossed at this point, so B's start equals
                    // lastCrossing.
                    if( bOn )
                    {
                        resolved.Add( new Piece( pieceB.Start, pieceA.Start, pieceB.Categorization ) );
                    }

                    aOn = true;
                    aStartCrossed = true;
                    lastCrossing = pieceA.Start;
                }
                else if( !bStartCrossed && lowest == pieceB.Start )
                {
                    // This mirrors the branch above: A alone covers from its start up to B's
                    // start.
                    if( aOn )
                    {
                        resolved.Add( new Piece( pieceA.Start, pieceB.Start, pieceA.Categorization ) );
                    }

                    bOn = true;
                    bStartCrossed = true;
                    lastCrossing = pieceB.Start;
                }
                else
                {
                    // otherwise, it must be a crossing of an end index -- create a resolved segment using the higher category
                    if( !aEndCrossed && lowest == pieceA.End )
                    {
                        // At an end crossing, the stretch since the previous crossing is emitted
                        // with A's category, unless B is still on and rates higher.
                        string category = pieceA.Categorization;
                        // compare the categories -- if B's categorization is higher, use that as the resolved segment's categorization
                        if( bOn && ( GetCategoryValue( pieceB.Categorization ) > GetCategoryValue( category ) ) )
                        {
                            category = pieceB.Categorization;
                        }
                        resolved.Add( new Piece( lastCrossing, pieceA.End, category ) );
                        aOn = false;
                        aEndCrossed = true;
                        // The next emitted stretch starts at this end, so consecutive resolved
                        // pieces share their boundaries.
                        lastCrossing = pieceA.End;
                    }
                    else if( !bEndCrossed && lowest == pieceB.End )
                    {
                        // This mirrors the branch above for B's end, where A's category wins only
                        // if A is still on and rates higher.
                        string category = pieceB.Categorization;
                        if( aOn && ( GetCategoryValue( pieceA.Categorization ) > GetCategoryValue( category ) ) )
                        {
                            category = pieceA.Categorization;
                        }
                        resolved.Add( new Piece( lastCrossing, pieceB.End, category ) );
                        bOn = false;
                        bEndCrossed = true;
                        lastCrossing = pieceB.End;
                    }
                }
            }

            return resolved;
        }

        /// <summary>
        /// Returns categorizations for zones from surveys corresponding to shorelines in the segment that have the specified operational division name,
        /// or belong to the specified state
        /// </summary>
        private Dictionary<string, ZoneCount> GetCategoriesForStateAndOrOperationalDivision( string state, string opDivName, DateTime noEarlierThanDate, DateTime noLaterThanDate )
        {
            // A segment matches when its operational division name starts with the state (if a
            // state is given) or equals opDivName (if one is given). With both empty nothing
            // matches and the result is empty.
            Dictionary<string, ZoneCount> allCategories = new Dictionary<string, ZoneCount>();

            List<Segment> segments = new List<Segment>();
            foreach( Segment segment in this.segments.Values )
            {
                OperationalDivision opdiv = this.operationalDivisions[ segment.Operational_Division ];
                if( ( state != "" && opdiv.Op_div.StartsWith( state ) ) || ( opDivName != "" && opDivName == opdiv.Op_div ) )
                {
                    segments.Add( segment );
                }
            }

            foreach( Segment segment in segments )
            {
                foreach( Survey survey in cachedSegmentSurveys[ segment ] )
                {
                    if( !SurveyIsWithinDates( survey, noEarlierThanDate, noLaterThanDate ) )
                    {
                        continue;
                    }

                    // Only the most recent in-range survey of each matched segment contributes.
                    // Zone-less PIST surveys are not skipped here, but AddCategoriesForSurvey
                    // below may still switch to a same-day PIST survey that has zones.
                    if( survey != GetMostRecentSurveyForSegment( segment, noEarlierThanDate, noLaterThanDate, -1, false ) )
                    {
                        continue;
                    }
                    
                    string primaryCategory, notes, tarballWeatheringString, primaryESIType;
                    // No ESI counts are collected, and the per-survey out values are discarded.
                    AddCategoriesForSurvey( survey, allCategories, null, out primaryCategory, out primaryESIType, out notes, out tarballWeatheringString, true );
                }
            }

            return allCategories;
        }

        /// <summary>
        /// Adds one survey's zones to the categories dictionary. Zones are taken in
        /// categorizationOrder, zones that share a letter are counted as one, and lengths are
        /// trimmed so no zone pushes the sum past the survey length. An uncovered remainder that is
        /// large enough is counted as NOO, and every TB category also feeds TB Total. It may append
        /// a virtual XX zone to cachedSurveyZones, a change every later caller sees.
        /// </summary>
        private void AddCategoriesForSurvey( Survey survey, Dictionary<string, ZoneCount> categories, Dictionary<string, int> esiTypeCounts,
            out string primaryCategory, out string primaryESIType, out string notes, out string tarballWeatheringString, bool allowPISTBacktrack )
        {
            // The out values are reset on every call, so a survey that returns early reports empty
            // values.
            primaryCategory = "";
            notes = "";
            tarballWeatheringString = "";
            primaryESIType = "<none>";

            Segment segment = segments[ survey.Segment_ID ];

            // A survey with no zone list at all adds nothing.
            if( !cachedSurveyZones.ContainsKey( survey ) )
            {
                return;
            }

            List<Zone> zones = cachedSurveyZones[ survey ];
            // 03/20/2013: instead of just skipping segments with no zones, go back and
            // find a previous PIST survey with zones that falls on the same day:
            // (see query in MIDWEST-165)
            if( zones.Count == 0 )
            {
                // A zone-less PIST survey can be replaced by another PIST survey of the same
                // segment that starts on the same calendar day and has zones. The loop does not
                // stop at the first match, so the last such survey in list order is used. The
                // "pist" prefix test ignores case.
                if( allowPISTBacktrack && survey.Survey_Type.ToLower().StartsWith( "pist" ) )
                {
                    // try to find a backtracked survey
                    DateTime onDate = survey.Survey_start_Date_Time.Date;
                    foreach( Survey s in cachedSegmentSurveys[ segment ] )
                    {
                        if( s.Survey_start_Date_Time.Date == onDate && s.Survey_Type.ToLower().StartsWith( "pist" ) )
                        {
                            if( cachedSurveyZones.ContainsKey( s ) && cachedSurveyZones[ s ].Count > 0 )
                            {
                                survey = s;
                                zones = cachedSurveyZones[ survey ];
                            }
                        }
                    }

                    if( zones.Count == 0 )
                    {
                        // if no backtracked survey was found, just give up
                        return;
                    }
                }
                else
                {
                    return;
                }
            }

            // find out the denominator for percentage calculations: either the segment length or the survey length, whichever is shorter
            // (relevant for spl segments with spl surveys and also diversion segments with PIST surveys)
            double segmentLength = GetLengthOfSegmentSurvey( survey, segment, false );
            // With a 1000 m segment and an 800 m survey, segmentLength is 1000 and surveyLength is
            // 800. A survey distance of zero leaves surveyLength at 1000.
            double surveyLength = GetLengthOfSegmentSurvey( survey, segment, true );

            double zoneTotalLength = 0;

            Dictionary<string, object> tarBallWeatherings = new Dictionary<string, object>();

            // we process the zones in the order given in categorizationOrder
            foreach( string soCategorization in categorizationOrder )
            {
                // The outer loop sets the processing order, which matters because earlier zones
                // claim survey length first and later ones may be truncated or dropped. Entries
                // are compared against lower-cased categorizations, so a zone whose categorization
                // is not listed is never counted and cannot set the primary category.
                foreach( Zone zone in zones )
                {
                    if( zone.SO_Categorization.ToLower() != soCategorization )
                    {
                        continue;
                    }

                    double length = zone.Zone_length;
                    // A zone of length zero stands for the whole surveyed length.
                    if( zone.Zone_length == 0 )
                    {
                        length = surveyLength;
                    }

                    // PercentOverlap removes the overlapping share: a 200 m zone with 25 percent
                    // overlap counts as 150 m.
                    length = length * ( 1 - zone.PercentOverlap / 100.0 );

                    // we process overlapping zones so that the longest one has priority, but if there are multiple overlapping zones that
                    // are the same length, the one with the higher level of shoreline oil counts

                    // if this zone has the same name as another zone that has higher priority, don't count it

                    string name = GetZoneLetter( zone );
                    bool skip = false;

                    // Zones that share a letter are counted once. The survivor takes the longest
                    // effective length in the group and the others are skipped. The survivor has
                    // the highest category value, and among equal values the greatest Zone_ID by
                    // string comparison. For example, Heavy 100 m and Light 150 m with the same
                    // letter count once, as Heavy 150 m, if Heavy rates higher.
                    foreach( Zone other in zones )
                    {
                        if( other == zone )
                        {
                            continue;
                        }

                        if( GetZoneLetter( other ) == name )
                        {
                            // zone has the same name as "other"
                            double otherLength = other.Zone_length;
                            if( otherLength == 0 )
                            {
                                otherLength = surveyLength;
                            }
                            otherLength = otherLength * ( 1 - other.PercentOverlap / 100.0 );

                            if( otherLength > length )
                            {
                                length = otherLength;
                            }

                            if( GetCategoryValue( other.SO_Categorization ) > GetCategoryValue( zone.SO_Categorization ) )
                            {
                                // other has priority over zone, so skip zone
                                skip = true;
                            }
                            else if( GetCategoryValue( other.SO_Categorization ) == GetCategoryValue( zone.SO_Categorization ) )
                            {
                                // other has the same level of shoreline oil, so determine priority based on the order in which they were entered
                                if( other.Zone_ID.CompareTo( zone.Zone_ID ) > 0 )
                                {
                                    skip = true;
                                }
                            }
                        }
                    }

                    // Only zones that are still counted are checked against the cap. In a 500 m
                    // survey with 420 m already counted, a 150 m zone is cut to 80 m; once 500 m
                    // is counted, the next zone becomes 0 m and is dropped.
                    if( !skip && zoneTotalLength + length > surveyLength )
                    {
                        warnings[  "WARNING: dropping or truncating zone (" + zone.Zone_ID + ") with length " + length +
                            " because it causes the total surveyed zone length to exceed the survey length " + surveyLength ] = null;
                        length = surveyLength - zoneTotalLength;
                        if( length == 0 )
                        {
                            skip = true;
                        }
                    }

                    // The primary category is set even when the zone is skipped, and the last
                    // primary zone reached in categorizationOrder wins.
                    if( zone.Primary_Zone )
                    {
                        primaryCategory = zone.SO_Categorization;
                        if( GetZoneEsiType( zone ) != "" )
                        {
                            primaryESIType = GetZoneEsiType( zone );
                        }
                    }

                    if( skip )
                    {
                        continue;
                    }

                    if( zone.TB_weathered != "" )
                    {
                        tarBallWeatherings[ zone.TB_weathered ] = null;
                    }

                    if( !categories.ContainsKey( zone.SO_Categorization ) )
                    {
                        categories[ zone.SO_Categorization ] = new ZoneCount();
                    }

                    categories[ zone.SO_Categorization ].NumZones++;
                    categories[ zone.SO_Categorization ].TotalLength = categories [ zone.SO_Categorization ].TotalLength + length;

                    // Any categorization containing "TB" also feeds TB Total, which is why report
                    // totals and oiling lengths leave TB Total out.
                    if( zone.SO_Categorization.Contains( "TB" ) )
                    {
                        if( !categories.ContainsKey( "TB Total" ) )
                        {
                            categories[ "TB Total" ] = new ZoneCount();
                        }

                        categories[ "TB Total" ].NumZones++;
                        categories[ "TB Total" ].TotalLength = categories[ "TB Total" ].TotalLength + length;
                    }

                    // ESI counting is optional; callers that pass null skip it.
                    if( ( esiTypeCounts != null ) && ( GetZoneEsiType( zone ) != "" ) )
                    {
                        if( !esiTypeCounts.ContainsKey( GetZoneEsiType( zone ) ) )
                        {
                            esiTypeCounts[ GetZoneEsiType( zone ) ] = 0;
                        }
                        esiTypeCounts[ GetZoneEsiType( zone ) ]++;
                    }

                    zoneTotalLength += length;
                }
            }

            List<string> keys = new List<string>();
            keys.AddRange( tarBallWeatherings.Keys );
            keys.Sort();
            tarballWeatheringString = String.Join( ";", keys.ToArray() );

            // A remainder is counted as one NOO zone only when virtual NOO zones are on and the
            // remainder reaches the minimum. For example, 500 m surveyed with 420 m counted gives
            // an 80 m NOO zone if the minimum is at most 80 m. Otherwise only a warning is
            // recorded.
            if( zoneTotalLength < surveyLength )
            {
                // if the zone lengths add up to less than the survey length, add a new zone of length (survey length - zone total length) of type NOO
                double length = surveyLength - zoneTotalLength;
                if( addVirtualNOO && ( length >= minimumVirtualNOOLength ) )
                {
                    // 07/20/2012: don't add a virtual NOO for a survey that already has an XX zone
                    bool found = false;
                    // Any zone whose name starts with XX blocks the addition. A zone added by an
                    // earlier call for the same survey stays in the cache under that name, so it
                    // also blocks later additions.
                    foreach( Zone zone in zones )
                    {
                        if( zone.Zone_name.StartsWith( "XX" ) )
                        {
                            found = true;
                        }
                    }

                    if( found )
                    {
                        warnings[  "WARNING: attempted to add more than one virtual XX zone for survey " + survey.Survey_ID +
                            " of segment " + GetOpDivAndSegNameFromSegment( segment ) ] = null;
                    }
                    else
                    {
                        if ( !categories.ContainsKey( "NOO" ) )
                        {
                           categories[ "NOO" ] = new ZoneCount();
                        }

                        categories[ "NOO" ].NumZones++;
                        categories[ "NOO" ].TotalLength = categories[ "NOO" ].TotalLength + length;

                        // add a virtual XX NOO zone to the survey's zone list so later processing will include it
                        Zone zone = new Zone();
                        zone.Survey_ID = survey.Survey_ID;
                        zone.Zone_ID = "XX";
                        zone.Zone_name = "XX";
                        zone.SO_Categorization = "NOO";
                        zone.Zone_length = length;
                        // set the rest of the fields to empty strings
                        zone.SO_Character = "";
                        zone.SO_Thickness = "";
                        zone.TB_Count_Area_Units = "";
                        zone.TB_weathered = "";
                        zone.TB_weathered1 = "";
                        zone.TB_weathered2 = "";
                        zone.TB_weathered3 = "";
                        zone.Z_tidal_Zone = "";
                        zone.Zone_Comment = "";
                        zone.Zone_ESI_shor_type = "";

                        // The zone is appended after all loops over the zones have finished, so no
                        // enumeration is disturbed. The list is the shared cache entry, and
                        // belongs to the substituted survey when one was found.
                        cachedSurveyZones[ survey ].Add( zone );
                    }
                }
                else
                {
                    warnings[  "WARNING: the zones for survey " + survey.Survey_ID +
                        " of segment " + GetOpDivAndSegNameFromSegment( segment ) + " total "
                        + zoneTotalLength + " m but the survey length is " +
                        surveyLength + " m and we are not adding a virtual NOO zone" ] = null;
                }
            }

            // A length of zero turns off the matching comparison, since it would flag every
            // survey.
            if( surveyLength > 0 && zoneTotalLength > surveyLength )
            {
                warnings[  "ERROR: got high zone total length for survey " + survey.Survey_ID + " of segment " +
                   GetOpDivAndSegNameFromSegment( segment ) + ": zone total length = " + zoneTotalLength.ToString( "0.00" ) + " vs. survey length " +
                   surveyLength.ToString( "0.00" ) ] = null;
            }

            if( segmentLength > 0 && zoneTotalLength > segmentLength )
            {
                warnings[  "ERROR: got high zone total length for survey " + survey.Survey_ID + " of segment " +
                  GetOpDivAndSegNameFromSegment( segment ) + ": zone total length = " + zoneTotalLength.ToString( "0.00" ) + " vs. segment length " +
                  segmentLength.ToString( "0.00" ) ] = null;
            }
        }

        /// <summary>
        /// Returns the total length of non-NOO zones for the specified survey
        /// </summary>
        private double GetOilingLengthForSurvey( Survey survey )
        {
            // Runs the full tally with PIST backtracking off, so a zone-less PIST survey gives
            // zero. Like any tally, it can add a virtual XX zone to the cache.
            Dictionary<string, ZoneCount> categories = new Dictionary<string, ZoneCount>();

            string primaryCategory, notes, primaryESIType, tarballWeathering;
            AddCategoriesForSurvey( survey, categories, null, out primaryCategory, out primaryESIType, out notes, out tarballWeathering, false );

            double length = 0;
            foreach( string category in categories.Keys )
            {
                // TB Total repeats the TB categories' lengths, so adding it would double them.
                if( category == "NOO" || category == "TB Total" )
                {
                    continue;
                }

                length += categories[ category ].TotalLength;
            }     

            return length;
        }

        /// <summary>
        /// Picks the in-range survey with the latest start time, where a stageRestriction of -1
        /// means any stage. Returns null when no survey qualifies.
        /// </summary>
        private Survey GetMostRecentSurveyForSegment( Segment segment, DateTime noEarlierThanDate, DateTime noLaterThanDate, int stageRestriction, bool allowPISTBacktrack )
        {
            Survey mostRecentSurvey = null;

            foreach( Survey survey in cachedSegmentSurveys[ segment ] )
            {
                if( !SurveyIsWithinDates( survey, noEarlierThanDate, noLaterThanDate ) )
                {
                    continue;
                }

                // Zone-less surveys stay eligible only when segment status reports are being
                // written or virtual NOO zones can fill them.
                if( !( writingSegmentStatusReports || addVirtualNOO ) )
                {
                    if( cachedSurveyZones[ survey ].Count == 0 )
                    {
                        continue;
                    }
                }

                if( stageRestriction != -1 )
                {
                    // The stage is read from the survey's treatment stage description and compared
                    // as an integer.
                    int surveyStage = GetStageFromDescriptionOrStrAsInteger( segmentStageLookups[ survey.Segment_Treatment_Stage_ID ].
                        Segment_Treatment_Stage_Description, null );

                    if( surveyStage != stageRestriction )
                    {
                        continue;
                    }
                }

                // for diversions, we need a PIST survey with zones, so skip PIST surveys with no zones
                if ( allowPISTBacktrack && survey.Survey_Type.ToLower().StartsWith( "pist" ) && GetNumZonesInSurvey( survey ) == 0 )
                {
                    continue;
                }

                if( mostRecentSurvey == null )
                {
                    mostRecentSurvey = survey;
                }
                else
                {
                    // A strictly later start time replaces the current choice, so the first of
                    // several equal times is kept unless the tie rule below prefers another.
                    if( survey.Survey_start_Date_Time > mostRecentSurvey.Survey_start_Date_Time )
                    {
                        mostRecentSurvey = survey;
                    }
                    else if ( survey.Survey_start_Date_Time == mostRecentSurvey.Survey_start_Date_Time )
                    {
                        // 05/31/2012: segments with surveys that have exactly the same date/time of survey
                        // prefer the survey with more zones
                        warnings[  "WARNING: segment " + GetOpDivAndSegNameFromSegment( segment ) +
                            " has more than one survey at exactly " + survey.Survey_start_Date_Time ] = null;

                        // On an exact start-time tie, the survey with more cached zones wins; with
                        // equal counts the survey met first stays.
                        if( GetNumZonesInSurvey( survey ) > GetNumZonesInSurvey( mostRecentSurvey ) )
                        {
                            mostRecentSurvey = survey;
                        }
                    }
                }
            }
            
            return mostRecentSurvey;
        }

        /// <summary>
        /// Returns the survey within the date range that has the most severe shoreline oiling condition.
        /// </summary>
        private Survey GetMaxOilingSurveyForSegment( Segment segment, DateTime noEarlierThanDate, DateTime noLaterThanDate )
        {
            Survey maxOilingSurvey = null;
            Zone maxOilingZone = null;

            foreach( Survey survey in cachedSegmentSurveys[ segment ] )
            {
                if( !SurveyIsWithinDates( survey, noEarlierThanDate, noLaterThanDate ) )
                {
                    continue;
                }

                // Each in-range survey is represented by its most oiled zone. The first in-range
                // survey seeds the choice, and a later one replaces it only when ZoneHasMoreOil
                // reports its zone as having more oil, so ties keep the earlier survey. Returns
                // null when no survey is in range.
                Zone zone = GetMaxOilingZoneForSurvey( survey );
                if( maxOilingSurvey == null )
                {
                    maxOilingSurvey = survey;
                    maxOilingZone = zone;
                    continue;
                }

                if( ZoneHasMoreOil( zone, maxOilingZone ) )
                {
                    maxOilingSurvey = survey;
                    maxOilingZone = zone;
                }
            }

            return maxOilingSurvey;
        }

        /// <summary>
        /// Returns the survey within the date range that has the longest oiled length.
        /// </summary>
        private Survey GetMaxOilingByLengthSurveyForSegment( Segment segment, DateTime noEarlierThanDate, DateTime noLaterThanDate, int stageRestriction )
        {
            Survey maxOilingSurvey = null;
            double maxOilingLength = 0;

            foreach( Survey survey in cachedSegmentSurveys[ segment ] )
            {
                if( !SurveyIsWithinDates( survey, noEarlierThanDate, noLaterThanDate ) )
                {
                    continue;
                }

                if( stageRestriction != -1 )
                {
                    int surveyStage = GetStageFromDescriptionOrStrAsInteger( segmentStageLookups[ survey.Segment_Treatment_Stage_ID ].
                        Segment_Treatment_Stage_Description, null );

                    if( surveyStage != stageRestriction )
                    {
                        continue;
                    }
                }
                // Each candidate runs a full AddCategoriesForSurvey, with its warnings and a
                // possible virtual XX zone. The first in-range survey is taken even at zero
                // length, and later ones replace it only when strictly longer.
                double oilingLength = GetOilingLengthForSurvey( survey );
                if( oilingLength > maxOilingLength || maxOilingSurvey == null )
                {
                    maxOilingSurvey = survey;
                    maxOilingLength = oilingLength;
                }
            }

            return maxOilingSurvey;
        }

        private double GetLengthOfSegmentSurvey( Survey survey, Segment segment )
        {
            // The two-argument form always caps the length by the survey distance.
            return GetLengthOfSegmentSurvey( survey, segment, true );
        }

        /// <summary>
        /// Returns the segment length, or with useSurveyLength the shorter of segment length and
        /// survey distance, ignoring zeros. Segment 1000 m with survey 800 m gives 800; segment 0
        /// with survey 800 gives 800; segment 1000 with survey 0 gives 1000; without
        /// useSurveyLength the result is 1000 in every case.
        /// </summary>
        private double GetLengthOfSegmentSurvey( Survey survey, Segment segment, bool useSurveyLength )
        {
            // An over-long survey only raises a warning; the length is still computed as below.
            if( ( segment.Total_length != 0 ) && ( survey.Survey_dist != 0 ) && ( survey.Survey_dist > segment.Total_length ) )
            {
                warnings[  "WARNING: survey (" + survey.Survey_ID + ", length = " + survey.Survey_dist +
                " m) of segment (" + segment.Segment_ID + ", length = " + segment.Total_length + " m) is longer than the segment" ] = null;
            }

            double length = segment.Total_length;

            if( useSurveyLength )
            {
                if( length == 0 )
                {
                    length = survey.Survey_dist;
                }

                if( survey.Survey_dist > 0 && survey.Survey_dist < length )
                {
                    length = survey.Survey_dist;
                }
            }
            return length;
        }

        /// <summary>
        /// Only calendar dates are compared, inclusive at both ends, so a survey at 23:00 on the
        /// end date is still in range. MinValue and MaxValue mean no bound.
        /// </summary>
        private bool SurveyIsWithinDates( Survey survey, DateTime noEarlierThanDate, DateTime noLaterThanDate )
        {
            if( noEarlierThanDate != DateTime.MinValue )
            {
                if( survey.Survey_start_Date_Time.Date < noEarlierThanDate.Date )
                {
                    return false;
                }
            }

            if( noLaterThanDate != DateTime.MaxValue )
            {
                if( survey.Survey_start_Date_Time.Date > noLaterThanDate.Date )
                {
                    return false;
                }
            }

            return true;
        }

        private int GetNumZonesInSurvey( Survey survey )
        {
            // The count includes any virtual XX zone that AddCategoriesForSurvey appended to the
            // cache.
            return cachedSurveyZones[ survey ].Count;
        }

        /// <summary>
        /// Returns the zone for the specified survey with the most severe shoreline oil category.
        /// </summary>
        private Zone GetMaxOilingZoneForSurvey( Survey survey  )
        {
            // The search starts from null, so the first zone is compared against null inside
            // ZoneHasMoreOil; a survey with an empty zone list returns null.
            Zone maxOilingZone = null;

            foreach( Zone zone in cachedSurveyZones[ survey ] )
            {
                if( ZoneHasMoreOil( zone, maxOilingZone ) )
                {
                    maxOilingZone = zone;
                }
            }

            return maxOilingZone;
        }
    }
}
