/*
 * Builds HTML and CSV reports from segment, survey and comment collections that the partial class
 * holds (sortedSegments, sortedSurveys, sortedStates, sortedCounties and others) and writes each
 * report to disk with File.WriteAllText, replacing any existing file. HTML pages are built by
 * appending markup strings to a StringBuilder. CSV rows pass every field through
 * QuoteIfContainsComma. Segments are grouped into states or counties by matching a string prefix
 * against the operational division text. Mileage figures are computed in meters and converted with
 * MetersToMiles or divided by 1000 for kilometers, so those shared collections must be loaded
 * before any of these methods run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.IO;

namespace Report
{
	public partial class ReportManager
	{
		/// <summary>
		/// Produces two comment reports in one pass over sortedSegments: one with only segments
		/// that have survey content, and one with every segment. Each segment's block is built once
		/// with a THECOLOR placeholder. The placeholder is then replaced separately for each
		/// report, so the striping follows that report's own row order.
		/// </summary>
		private void WriteSegmentCommentReports()
		{
			StringBuilder sb = new StringBuilder();
			StringBuilder sb_all = new StringBuilder();

			string Today = DateTime.Now.ToString("dd-MMM-yyyy HH:mm");

			string Title = "Segment Comment Report&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;";
			string Title_All = "Segment Comment Report (All)&nbsp;&nbsp;&nbsp;";

			sb.Append("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
			sb.Append("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
			sb.Append("<head><title>" + Title + "</title>");
			sb.Append("<body style=\"font-family: arial\">");
			sb.Append("<span style=\"font-size: 24pt\">" + Title + "</span>" + Today);
			sb.Append("<div style=\"font-size: 8pt; margin-top: 7px;\"><i>This is a list of all comments for surveyed segments. It includes any comments on the segment record as well as the comments from all suveys of the segment.</i></div>");

			sb_all.Append("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
			sb_all.Append("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
			sb_all.Append("<head><title>" + Title_All + "</title>");
			sb_all.Append("<body style=\"font-family: arial\">");
			sb_all.Append("<span style=\"font-size: 24pt\">" + Title_All + "</span>" + Today);
			sb_all.Append("<div style=\"font-size: 8pt; margin-top: 7px;\"><i>This is a list of all comments for all segments, surveyed or not. It includes any comments on the segment record as well as the comments from all suveys of the segment.</i></div>");

			// Counts only the blocks appended to sb, so color1 alternates over the surveyed
			// report's rows. color2 uses iSeg because every segment goes into sb_all. For example,
			// if segments 0 and 2 are the first two surveyed ones, sb shows them AliceBlue then
			// white, even though both have even iSeg.
			int numSurveyedSegmentsWithComments = 0;

			for (int iSeg = 0; iSeg < sortedSegments.Count; iSeg++)
			{
				string color1 = (numSurveyedSegmentsWithComments % 2 == 0) ? "AliceBlue" : "#FFFFFF";
				string color2 = (iSeg % 2 == 0) ? "AliceBlue" : "#FFFFFF";

				Segment s = sortedSegments[iSeg];

				string Content = "<div style=\"margin-top: 10px; padding-top: 3px; padding-bottom: 3px; background-color: THECOLOR\">";

				string OpDivAndSegName = GetOpDivAndSegNameFromSegment(s);
				Content += "<div style=\"font-weight: bold\">" + OpDivAndSegName + "</div>";

				bool SurveyedContentAdded = false;

				// A segment-record comment qualifies the block for the surveyed report only if the
				// segment has at least one cached survey. The flag is reassigned with the same
				// value for each comment.
				if (segmentComments.ContainsKey(s.Segment_ID))
				{
					List<SegmentComment> sc = segmentComments[s.Segment_ID];
					foreach (SegmentComment c in sc)
					{
						Content += "<div>Segment comment (" + c.CommentDate.ToString("dd-MMM-yyyy") + "): " + HttpUtility.HtmlEncode(c.Seg_Comment) + "</div>";
						SurveyedContentAdded = cachedSegmentSurveys[s].Count > 0;
					}
				}

				// Scans every survey and keeps those for this segment. Surveys with an empty
				// comment add nothing and do not by themselves mark the segment as surveyed.
				for (int iSurv = 0; iSurv < sortedSurveys.Count; iSurv++)
				{
					if (sortedSurveys[iSurv].Segment_ID != s.Segment_ID)
						continue;

					if (sortedSurveys[iSurv].Survey_Comment == "")
						continue;

					// The survey distance is shown if nonzero, otherwise the segment total length
					// if nonzero, otherwise no length. For example, Survey_dist 0 and Total_length
					// 250 gives "Segment length: 250 m".
					string SurveyLengthStr = "";

					if (sortedSurveys[iSurv].Survey_dist != 0.0)
						SurveyLengthStr = "&nbsp;&nbsp;&nbsp;&nbsp;Survey length: " + sortedSurveys[iSurv].Survey_dist.ToString() + " m";
					else if (s.Total_length != 0.0)
						SurveyLengthStr = "&nbsp;&nbsp;&nbsp;&nbsp;Segment length: " + s.Total_length + " m";
					
					Content += "<div>Survey: " + sortedSurveys[iSurv].Survey_start_Date_Time.ToString("dd-MMM-yyyy") + SurveyLengthStr + "</div>";
					Content += "<div>Comment: " + HttpUtility.HtmlEncode(sortedSurveys[iSurv].Survey_Comment) + "</div>";

					SurveyedContentAdded = true;
				}

				Content += "</div>";

				// sb_all receives every segment, including those whose block has only the name
				// line.
				if (SurveyedContentAdded)
				{
					sb.Append(Content.Replace("THECOLOR", color1));
					numSurveyedSegmentsWithComments++;
				}

				sb_all.Append(Content.Replace("THECOLOR", color2));
			}

			sb.Append("</body>");
			sb.Append("</html>");

			sb_all.Append("</body>");
			sb_all.Append("</html>");

			// Both pages go into the HTML subfolder of outputDirPath.
			File.WriteAllText(Path.Combine(Path.Combine(outputDirPath, "HTML"), "Segment_Comment_Report.html"), sb.ToString());
			File.WriteAllText(Path.Combine(Path.Combine(outputDirPath, "HTML"), "Segment_Comment_Report_All.html"), sb_all.ToString());
		}

		/// <summary>
		/// Writes one page with two tables, surveyed segments first and then all segments. Each
		/// table has a row per state from CountStateSegments and a Total row summing those rows.
		/// Lengths use default double formatting, with no rounding.
		/// </summary>
		private void WriteSegmentLengthReport(string reportTitle, string surveyedSubtitle, string allSubtitle, string outputFilePath)
		{
			string Today = DateTime.Now.ToString("dd-MMM-yyyy HH:mm");

			StringBuilder sb = new StringBuilder();

			sb.Append("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
			sb.Append("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
			sb.Append("<head><title>" + reportTitle + "</title>");
			sb.Append("<body style=\"font-family: arial\">");
			sb.Append(
				"<span style=\"font-size: 24pt\">" + reportTitle + "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</span>" + Today);

			// For each state, write a section of the report for the number of segments and the total length
			// of segments in the state.
			foreach (ReportType rt in (new ReportType[] { ReportType.SurveyedSegmentsByState, ReportType.AllSegmentsByState }))
			{
				sb.Append("<br />");
				sb.Append("<br />");
				sb.AppendFormat("<div style=\"margin-left: 2px; margin-bottom: 5px;\"><b>{0}</b></div>",
					(rt == ReportType.SurveyedSegmentsByState) ? surveyedSubtitle : allSubtitle);
				sb.Append("<table>");
				sb.Append(
					"<tr> <td><b>State</b></td> <td>&nbsp;&nbsp;&nbsp;&nbsp;</td> <td><b>Number</b></td> <td>&nbsp;&nbsp;&nbsp;&nbsp;</td> <td><b>Total Length of Segments (m)</b></td> </tr>");

				// Reset for each table, so each Total row covers only its own report type.
				int totalNumSegments = 0;
				double totalSegsLength = 0;

				for (int i = 0; i < sortedStates.Count; i++)
				{
					int numSegments;
					double totalLength;

					CountStateSegments(sortedStates[i], rt, out numSegments, out totalLength);
					
					sb.AppendFormat("<tr><td>{0}</td><td></td><td>{1}</td><td></td><td>{2}</td></tr>",
						sortedStates[i], numSegments, totalLength);

					totalNumSegments += numSegments;
					totalSegsLength += totalLength;
				}

				sb.AppendFormat("<tr><td><b>Total</b></td><td></td><td><b>{0}</b></td><td></td><td><b>{1}</b></td></tr>", totalNumSegments, totalSegsLength);
				sb.Append("</table>");
			}

			sb.Append("</body>");
			sb.Append("</html>");

			File.WriteAllText(outputFilePath, sb.ToString());
		}

		/// <summary>
		/// Counts the segments whose operational division Op_div starts with the state string. For
		/// SurveyedSegmentsByState, a segment counts only if GetMostRecentSurveyForSegment over the
		/// full DateTime range finds a survey. The out values start at zero, so a state with no
		/// matching segment reports 0 and 0.
		/// </summary>
		private void CountStateSegments(
			string state, ReportType reportType, out int numSegments, out double totalLength)
		{
			numSegments = 0;
			totalLength = 0;

			for (int i = 0; i < sortedSegments.Count; i++)
			{
				string opdiv = operationalDivisions[sortedSegments[i].Operational_Division].Op_div;

				if (!opdiv.StartsWith(state))
					continue;

				bool countThisSegment = true;

				// If we're computing information only about surveyed segments then only count this segment
				// if it has at least one survey.
				if (reportType == ReportType.SurveyedSegmentsByState)
				{
					Survey survey = GetMostRecentSurveyForSegment(sortedSegments[i], DateTime.MinValue, DateTime.MaxValue, -1, false);
					if (survey == null)
					{
						countThisSegment = false;
					}
				}

				if (countThisSegment)
				{
					numSegments++;
					totalLength += sortedSegments[i].Total_length;
				}
			}
		}

		/// <summary>
		/// Writes seven tables, one per day from now back six days. Each table gives kilometers per
		/// state by oiling category as of that day, plus a Total row.
		/// </summary>
		private void WriteStateOilingReport(
			string reportTitle, string outputFilePath)
		{
			string Today = DateTime.Now.ToString("dd-MMM-yyyy HH:mm");

			StringBuilder sb = new StringBuilder();

			sb.Append("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
			sb.Append("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
			sb.Append("<head><title>" + reportTitle + "</title>");
			sb.Append("<body style=\"font-family: arial\">");
			sb.Append(
				"<span style=\"font-size: 24pt\">" + reportTitle + "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</span>");
			sb.Append("<div style=\"font-size: 12pt\">" + Today + "</div>");

			// Write a section of the report for each of the past 7 days.
			DateTime reportDate = DateTime.Now;
			// reportDate steps back one day after each table and keeps the time of day. A run on
			// day D yields tables for D, D-1, and so on down to D-6.
			for (int iReportDate = 0; iReportDate < 7; iReportDate++, reportDate -= TimeSpan.FromDays(1))
			{
				sb.Append("<br />");
				sb.Append("<br />");
				sb.AppendFormat("<div style=\"margin-left: 2px; margin-bottom: 5px;\"><b>As of {0}</b>&nbsp;&nbsp;&nbsp;<span style=\"font-size: 10pt\"><i>All values in kilometers.</i></span></div>", reportDate.ToString("dd-MMM-yyyy"));
				sb.Append("<table>");
				sb.Append(
					"<tr> <td>State</td> <td>&nbsp;&nbsp;</td> " +
					"     <td>Surveyed</td> <td>&nbsp;&nbsp;</td> " +
					"     <td>Heavy</td> <td>&nbsp;&nbsp;</td> " +
					"     <td>Moderate</td> <td>&nbsp;&nbsp;</td> " +
					"     <td>Light</td> <td>&nbsp;&nbsp;</td> " +
					"     <td>Very Light</td> <td>&nbsp;&nbsp;</td> " +
					"     <td>Heavy TB Oiling</td> <td>&nbsp;&nbsp;</td> " +
					"     <td>Moderate TB Oiling</td> <td>&nbsp;&nbsp;</td> " +
					"     <td>Light TB Oiling</td> <td>&nbsp;&nbsp;</td> " +
					"     <td>Negligible TB Oiling</td> <td>&nbsp;&nbsp;</td> " +
					"     <td>NOO</td> </tr>");

				// d collects the counts of all states for the Total row, while d2 is rebuilt for
				// each state.
				Dictionary<string, ZoneCount> d = new Dictionary<string, ZoneCount>();

				for (int i = 0; i < sortedStates.Count; i++)
				{
					// Dictionary of oiling zone counts for this state.
					Dictionary<string, ZoneCount> d2 = new Dictionary<string, ZoneCount>();

					foreach (Segment s in sortedSegments)
					{
						string segmentOpDiv = GetOpDivAndSegNameFromSegment(s);

						// The state is matched here by prefix of GetOpDivAndSegNameFromSegment,
						// whereas CountStateSegments matches against Op_div.
						if (!segmentOpDiv.StartsWith(sortedStates[i]))
							continue;

						Dictionary<string, ZoneCount> d3 = null;
						string SurveyDate, OilingCondition;
						DateTime DateReported;
						string Comment, SpecificSource, Substrate;

						// Categorizes the segment by its most recent survey up to reportDate. The
						// other out values are not used in this report.
						d3 = GetCategoriesForSegment(
							s, ReportType.SegmentsMostRecent, DateTime.MinValue, reportDate, out SurveyDate, out DateReported,
							out OilingCondition, out Comment, out SpecificSource, out Substrate);

						AccumulateCategorizations(d3, d2);
					}

					// The Surveyed column is the sum of every zone length in this state. It is
					// computed before d2 has a "combined" key, so nothing is counted twice.
					double combined = 0;
					foreach (string zone in d2.Keys)
					{
						combined += d2[zone].TotalLength;
					}
					d2["combined"] = new ZoneCount();
					d2["combined"].TotalLength = combined;

					sb.AppendFormat("<tr> <td>{0}</td> <td></td> ", sortedStates[i]);

					// Fixed column order matching the header row. Zones absent from d2 print 0.00.
					// A zone not in this list still adds to the Surveyed sum. Meters are divided
					// by 1000 and shown with two decimals, so 1234.5 m prints 1.23.
					foreach (string zone in new string[] { "combined", "Heavy", "Moderate", "Light", "Very Light", "Heavy TB Oiling", "Moderate TB Oiling", "Light TB Oiling", "Negligible TB Oiling", "NOO" })
					{

						double totalLength = 0;
						if (d2.ContainsKey(zone))
							totalLength = d2[zone].TotalLength;

						sb.AppendFormat(
							"<td>{0:0.00}</td>",
							totalLength / 1000.0);
						
						// Spacer cell between columns, omitted after the last one.
						if (zone != "NOO")
							sb.Append("<td></td>");
					}

					sb.Append("</tr>");

					// Merges this state's zones, including its "combined" entry, into the grand
					// totals.
					AccumulateCategorizations(d2, d);
				}

				double total = 0;
				foreach (string zone in d.Keys)
				{
					// Skips any "combined" entry carried over from the per-state dictionaries, so
					// the grand Surveyed figure sums only real zones.
					if (zone != "combined")
						total += d[zone].TotalLength;
				}
				d["combined"] = new ZoneCount();
				d["combined"].TotalLength = total;

				sb.Append("<tr> <td>Total</td> <td></td> ");

				foreach (string zone in new string[] { "combined", "Heavy", "Moderate", "Light", "Very Light", "Heavy TB Oiling", "Moderate TB Oiling", "Light TB Oiling", "Negligible TB Oiling", "NOO" })
				{

					double totalLength = 0;
					if (d.ContainsKey(zone))
						totalLength = d[zone].TotalLength;

					sb.AppendFormat(
						"<td>{0:0.00}</td>",
						totalLength / 1000.0);

					if (zone != "NOO")
						sb.Append("<td></td>");
				}

				sb.Append("</tr>");

				sb.Append("</table>");
			}

			sb.Append("</body>");
			sb.Append("</html>");

			File.WriteAllText(outputFilePath, sb.ToString());
		}

		/// <summary>
		/// Writes a CSV with one row per survey day, giving that day's figures and running totals
		/// in miles and segment counts.
		/// </summary>
		private void WriteDailyAndTotalMilesReport(string reportTitle, string outputFilePath)
		{
			ReportForm.AddOutputText("creating report " + reportTitle);

			StringBuilder sb = new StringBuilder();
			sb.Append("Date,miles_today,miles_today_unique,segments_today,segments_today_unique,miles_cumulative,miles_cumulative_unique,segments_cumulative,segments_cumulative_unique\r\n");

			List<DateTime> surveyDates = new List<DateTime>();

			DateTime lastSurveyDateAdded = DateTime.MinValue;
			foreach (Survey s in sortedSurveys)
			{

				// Adds a date only when it differs from the last one added. This relies on
				// sortedSurveys being in start-time order: a day that reappears later in the list
				// would get a second row.
				if (s.Survey_start_Date_Time.Date != lastSurveyDateAdded.Date)
				{
					surveyDates.Add(s.Survey_start_Date_Time);
					lastSurveyDateAdded = s.Survey_start_Date_Time;
				}
			}

			// Used as a set of Segment_IDs; the values are always null.
			Dictionary<string, object> d_cumulativeSegmentsSurveyed = new Dictionary<string, object>();
			double totalSurveyedLength = 0;
			double totalUniqueSurveyedLength = 0;
			int totalNumberSurveysSurveyed = 0;
			int totalNumberSegmentsSurveyed = 0;

			// For each date, all surveys are rescanned for that day. The cumulative counters are
			// never reset, so each row shows totals through that date.
			foreach (DateTime dt in surveyDates)
			{
				Dictionary<string, object> d_dailySegmentsSurveyed = new Dictionary<string, object>();
				
				double dailySurveyedLength = 0;
				double dailyUniqueSurveyedLength = 0;
				int dailyNumberSurveysSurveyed = 0;
				int dailyNumberSegmentsSurveyed = 0;

				foreach (Survey s in sortedSurveys)
				{

					if (s.Survey_start_Date_Time.Date != dt.Date)
						continue;

					// Survey length in meters from GetLengthOfSegmentSurvey, converted to miles.
					double segmentLength = GetLengthOfSegmentSurvey(s, segments[s.Segment_ID]);
					double segmentLengthInMiles = segmentLength * MetersToMiles;

					totalNumberSurveysSurveyed++;

					totalSurveyedLength += segmentLengthInMiles;

					dailyNumberSurveysSurveyed++;
					dailySurveyedLength += segmentLengthInMiles;

					// Unique figures count a segment only on its first survey, using that survey's
					// length. For a segment surveyed on day 1 and day 2 at 2 miles each, the day-2
					// row adds 4 miles to miles_cumulative but only 2 to miles_cumulative_unique.
					if (!d_cumulativeSegmentsSurveyed.ContainsKey(s.Segment_ID))
					{
						totalNumberSegmentsSurveyed++;
						totalUniqueSurveyedLength += segmentLengthInMiles;

						d_cumulativeSegmentsSurveyed[s.Segment_ID] = null;
					}

					if (!d_dailySegmentsSurveyed.ContainsKey(s.Segment_ID))
					{
						dailyNumberSegmentsSurveyed++;
						dailyUniqueSurveyedLength += segmentLengthInMiles;

						d_dailySegmentsSurveyed[s.Segment_ID] = null;
					}
				}

				// The third and fourth values are the number of surveys and the number of distinct
				// segments that day. The last two are the same counts accumulated over all days so
				// far.
				sb.AppendFormat("{0},{1},{2},{3},{4},{5},{6},{7},{8}\r\n",
					dt.ToString("dd-MMM-yyyy"),
					QuoteIfContainsComma(dailySurveyedLength.ToString("0.00")), // these are in miles at this point.
					QuoteIfContainsComma(dailyUniqueSurveyedLength.ToString("0.00")),
					QuoteIfContainsComma(dailyNumberSurveysSurveyed.ToString()),
					QuoteIfContainsComma(dailyNumberSegmentsSurveyed.ToString()),
					QuoteIfContainsComma(totalSurveyedLength.ToString("0.00")), // these are in miles at this point.
					QuoteIfContainsComma(totalUniqueSurveyedLength.ToString("0.00")),
					QuoteIfContainsComma(totalNumberSurveysSurveyed.ToString()),
					QuoteIfContainsComma(totalNumberSegmentsSurveyed.ToString())
					);
			}

			System.IO.File.WriteAllText(outputFilePath, sb.ToString());
		}

		/// <summary>
		/// Writes a CSV with one row per county: miles and counts including repeats, plus unique
		/// figures. The unique set is rebuilt for each county, so a segment is unique within its
		/// county row.
		/// </summary>
		private void WriteTotalMilesSurveyedByCountyReport(string reportTitle, string sector, string outputFilePath)
		{
			ReportForm.AddOutputText("creating report " + reportTitle);

			StringBuilder sb = new StringBuilder();
			// The Houma sector labels the first column Parish instead of County.
			sb.AppendLine(((sector == "Houma") ? "Parish" : "County") + ",Miles Surveyed Inc. Repeats,Miles Surveyed Unique,Num Segments Surveyed Inc. Repeats,Num Segments Surveyed Unique");

			foreach (string county in sortedCounties)
			{
				Dictionary<string, object> d_cumulativeSegmentsSurveyed = new Dictionary<string, object>();
				
				double surveyedLength = 0;
				double uniqueSurveyedLength = 0;
				int numberSurveysSurveyed = 0;
				int numberSegmentsSurveyed = 0;

				foreach (Survey s in sortedSurveys)
				{

					string opdivAndSegName = GetOpDivAndSegNameFromSegment(segments[s.Segment_ID]);

					// County membership is a prefix match on the operational division and segment
					// name text.
					if (!opdivAndSegName.StartsWith(county))
						continue;

					double segmentLength = GetLengthOfSegmentSurvey(s, segments[s.Segment_ID]);
					double segmentLengthInMiles = segmentLength * MetersToMiles;

					surveyedLength += segmentLengthInMiles;

					numberSurveysSurveyed++;

					if (!d_cumulativeSegmentsSurveyed.ContainsKey(s.Segment_ID))
					{
						numberSegmentsSurveyed++;
						uniqueSurveyedLength += segmentLengthInMiles;

						d_cumulativeSegmentsSurveyed[s.Segment_ID] = null;
					}
				}

				sb.AppendFormat("{0},{1},{2},{3},{4}\r\n",
					QuoteIfContainsComma(GetHumanNameOfCounty(county)),
					QuoteIfContainsComma(surveyedLength.ToString("0.00")), // these are in miles at this point.
					QuoteIfContainsComma(uniqueSurveyedLength.ToString("0.00")),
					QuoteIfContainsComma(numberSurveysSurveyed.ToString()),
					QuoteIfContainsComma(numberSegmentsSurveyed.ToString())
					);
			}

			// For Houma, every occurrence of "County" in the whole path is replaced with "Parish",
			// directory names included.
			if (sector == "Houma")
				outputFilePath = outputFilePath.Replace("County", "Parish");

			System.IO.File.WriteAllText(outputFilePath, sb.ToString());
		}
	}
}
