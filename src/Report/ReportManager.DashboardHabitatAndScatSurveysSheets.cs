/*
 * Builds two worksheets of an NPOI HSSF (.xls) workbook that report shoreline oiling in miles. One
 * sheet breaks it down by state and habitat; the other breaks it down by county, with survey
 * coverage. Both methods follow the same path: they define fonts, palette colors and cell styles,
 * then write a merged title row, a header through AddXlsHeader and a "Miles" units row. After that
 * come one data row per group, a subtotal row each time the two-letter state changes, and a final
 * "Totals" row of SUM formulas. The figures come from report data already held on the class
 * (snappingReportDataA, snappingReportDataD, sortedStates, sortedCounties), so that data must be
 * filled before either method runs.
 */
using System;
using System.Windows.Forms;
#region Using directives
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Xml.Serialization;
using System.Web;
using NPOI.SS.UserModel;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.HPSF;
using NPOI.POIFS.FileSystem;
using NPOI.Util;
using SocialExplorer.IO.FastDBF;

#endregion

namespace Report
{
	public partial class ReportManager
	{
		private void AddDashboardHabitatSheet(HSSFWorkbook workbook, string sector)
		{
			HSSFSheet xls_sheet = (HSSFSheet)workbook.CreateSheet("Habitat");
			HSSFDataFormat xls_data_format = (HSSFDataFormat)workbook.CreateDataFormat();
			
			HSSFFont xls_bold_font = (HSSFFont)workbook.CreateFont();
			xls_bold_font.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;
			HSSFFont xls_normal_font = (HSSFFont)workbook.CreateFont();
			xls_normal_font.FontName = "Times New Roman";
			HSSFFont xls_bold_font_times_new_roman = (HSSFFont)workbook.CreateFont();
			xls_bold_font_times_new_roman.FontName = "Times New Roman";
			xls_bold_font_times_new_roman.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;

			// set colors in custom palette
			HSSFPalette xls_palette = workbook.GetCustomPalette();
			// The palette belongs to the workbook, not the sheet, so redefining these indexes
			// recolors every cell in the workbook that uses them. The three grey indexes become
			// progressively darker tints that shade MS, AL and FL rows. The Scat sheet sets the
			// same grey indexes to identical values.
			xls_palette.SetColorAtIndex(HSSFColor.LightGreen.Index, (byte)215, (byte)228, (byte)188);
			xls_palette.SetColorAtIndex(HSSFColor.Lavender.Index, (byte)204, (byte)192, (byte)218);
			xls_palette.SetColorAtIndex(HSSFColor.Grey25Percent.Index, (byte)253, (byte)233, (byte)217);
			xls_palette.SetColorAtIndex(HSSFColor.Grey40Percent.Index, (byte)250, (byte)192, (byte)144);
			xls_palette.SetColorAtIndex(HSSFColor.Grey50Percent.Index, (byte)247, (byte)150, (byte)70);

			// create styles
			HSSFCellStyle xls_normal_cell_style = CreateCellStyle(workbook, false, true, xls_bold_font_times_new_roman, -1, true);
			
			// Despite its name, this style gets xls_bold_font, which is bold but has no font name
			// set here.
			HSSFCellStyle xls_bold_times_new_roman_cell_style = CreateCellStyle(workbook, true, true, xls_bold_font, -1, true);
			HSSFCellStyle xls_cell_style_ax = CreateCellStyle(workbook, true, true, null, -1, true);
			HSSFCellStyle xls_cell_style_axf = CreateCellStyle(workbook, true, true, null, HSSFColor.LightGreen.Index, true);
			HSSFCellStyle xls_normal_cell_style_ax = CreateCellStyle(workbook, true, true, xls_bold_font, -1, true);
			HSSFCellStyle xls_normal_cell_style_axf = CreateCellStyle(workbook, true, true, xls_bold_font, HSSFColor.LightGreen.Index, true);
			
			HSSFCellStyle xls_normal_1digit_cell_style = CreateCellStyle(workbook, true, true, xls_normal_font, -1, true);
			// GetFormat registers or looks up a custom "0.0" format in the workbook, while
			// GetBuiltinFormat returns the fixed built-in index for "0.00".
			xls_normal_1digit_cell_style.DataFormat = xls_data_format.GetFormat("0.0");

			HSSFCellStyle xls_normal_2digits_cell_style = CreateCellStyle(workbook, true, true, xls_normal_font, -1, true);
			xls_normal_2digits_cell_style.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");
			
			// Green-filled bold styles; the one-decimal variant formats the numbers of the final
			// "Totals" row.
			HSSFCellStyle xls_normal_1digit_times_new_roman_cell_style = CreateCellStyle(workbook, true, true, xls_bold_font_times_new_roman, HSSFColor.LightGreen.Index, true);
			xls_normal_1digit_times_new_roman_cell_style.DataFormat = xls_data_format.GetFormat("0.0");
			HSSFCellStyle xls_normal_2digits_times_new_roman_cell_style = CreateCellStyle(workbook, true, true, xls_bold_font_times_new_roman, HSSFColor.LightGreen.Index, true);
			xls_normal_2digits_times_new_roman_cell_style.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");
			
			// Tinted label styles for data rows of each state, from lightest to darkest.
			HSSFCellStyle xls_normal_light_t_1digit_cell_style = CreateCellStyle(workbook, false, true, xls_bold_font_times_new_roman, HSSFColor.Grey25Percent.Index, true);
			HSSFCellStyle xls_normal_moderate_t_1digit_cell_style = CreateCellStyle(workbook, false, true, xls_bold_font_times_new_roman, HSSFColor.Grey40Percent.Index, true);
			HSSFCellStyle xls_normal_heavy_t_1digit_cell_style = CreateCellStyle(workbook, false, true, xls_bold_font_times_new_roman, HSSFColor.Grey50Percent.Index, true);
			
			// Tinted label styles for the per-state subtotal rows.
			HSSFCellStyle xls_normal_light_df_t_1digit_cell_style = CreateCellStyle(workbook, true, true, xls_bold_font_times_new_roman, HSSFColor.Grey25Percent.Index, true);
			HSSFCellStyle xls_normal_moderate_df_t_1digit_cell_style = CreateCellStyle(workbook, true, true, xls_bold_font_times_new_roman, HSSFColor.Grey40Percent.Index, true);
			HSSFCellStyle xls_normal_heavy_df_t_1digit_cell_style = CreateCellStyle(workbook, true, true, xls_bold_font_times_new_roman, HSSFColor.Grey50Percent.Index, true);

			// Tinted number styles for subtotal rows; despite "2digit" in the name, this one is
			// set to one decimal.
			HSSFCellStyle xls_normal_light_t_1digit_2digit_cell_style = CreateCellStyle(workbook, true, true, xls_normal_font, HSSFColor.Grey25Percent.Index, true);
			xls_normal_light_t_1digit_2digit_cell_style.DataFormat = xls_data_format.GetFormat("0.0");
			
			HSSFCellStyle xls_normal_light_t_2digits_cell_style = CreateCellStyle(workbook, true, true, xls_normal_font, HSSFColor.Grey25Percent.Index, true);
			xls_normal_light_t_2digits_cell_style.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");
			
			HSSFCellStyle xls_normal_moderate_t_1digit_2digit_cell_style = CreateCellStyle(workbook, true, true, xls_normal_font, HSSFColor.Grey40Percent.Index, true);
			xls_normal_moderate_t_1digit_2digit_cell_style.DataFormat = xls_data_format.GetFormat("0.0");
			HSSFCellStyle xls_normal_moderate_t_2digits_cell_style = CreateCellStyle(workbook, true, true, xls_normal_font, HSSFColor.Grey40Percent.Index, true);
			xls_normal_moderate_t_2digits_cell_style.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");
			
			HSSFCellStyle xls_normal_heavy_t_1digit_2digit_cell_style = CreateCellStyle(workbook, true, true, xls_normal_font, HSSFColor.Grey50Percent.Index, true);
			xls_normal_heavy_t_1digit_2digit_cell_style.DataFormat = xls_data_format.GetFormat("0.0");
			HSSFCellStyle xls_normal_heavy_t_2digits_cell_style = CreateCellStyle(workbook, true, true, xls_normal_font, HSSFColor.Grey50Percent.Index, true);
			xls_normal_heavy_t_2digits_cell_style.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");
			
			// create header
			string xls_headers = "Segment,Total Shoreline Surveyed,Heavy,Moderate,Light,Very Light,Trace\n(< 1%),No Oil Observed,Oiled as of Last Survey";
			
			int xls_row_index = 0;
			int xls_current_cell;
			// xls_index is the next column within a data row. After the loop it holds the column
			// count of the last data row (9), which bounds the grand-total loop; it stays 0 when
			// no data rows were written.
			int xls_index = 0;

			HSSFRow xls_row = (HSSFRow)xls_sheet.CreateRow(xls_row_index);
			HSSFCell xls_cell = (HSSFCell)xls_row.CreateCell(0);
			xls_cell.SetCellValue("DETAILED BREAKDOWN OF SURFACE OILING by HABITAT - As of Last Stage III Survey");
			xls_cell.CellStyle = xls_bold_times_new_roman_cell_style;
			for (int i = 1; i <= 8; i++)
			{
				xls_cell = (HSSFCell)xls_row.CreateCell(i);
				xls_cell.CellStyle = xls_bold_times_new_roman_cell_style;
			}
			xls_sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(xls_row_index, xls_row_index, 0, 8));
			
			xls_row_index++;
			
			// AddXlsHeader advances xls_row_index by reference past the rows it writes, so the
			// units row created next lands directly under the header.
			AddXlsHeader(xls_sheet, ref xls_row_index, xls_headers, "", sector, xls_normal_cell_style_axf, XlsHeaderFormat.SummaryHabitatDashboardDetail);
			
			xls_row = (HSSFRow)xls_sheet.CreateRow(xls_row_index);
			xls_cell = (HSSFCell)xls_row.CreateCell(0);
			xls_cell.CellStyle = xls_cell_style_ax;
			for (int i = 1; i <= 8; i++)
			{
				xls_cell = (HSSFCell)xls_row.CreateCell(i);
				xls_cell.SetCellValue("Miles");
				xls_cell.CellStyle = xls_cell_style_axf;
			}
			// Merges column A of the last header row with the units row, so the first header label
			// spans both rows.
			xls_sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(xls_row_index - 1, xls_row_index, 0, 0));
			xls_row_index++;
			// Reaches three rows above the next free row; with a one-row header this is the title
			// row, whose first cell is restyled.
			xls_sheet.GetRow(xls_row_index - 3).GetCell(0).CellStyle = xls_cell_style_ax;
			
			for (int i = 1; i <= 8; i++)
			{
				xls_sheet.SetColumnWidth(i, 2560);
			}
			
			// Holds the zero-based index of every data row but no subtotal rows, so the grand
			// total adds data rows only and never counts a subtotal twice.
			List<int> totals_row_indexes = new List<int>();
			string last_value = "";
			int states = 0;
			// states counts the states begun so far; state_rows counts the data rows of the
			// current state and sizes its subtotal range.
			int state_rows = 0;

			// The active label, subtotal-label and subtotal-number styles. They start untinted and
			// are switched per state only when more than one state is reported.
			HSSFCellStyle xls_cell_style_df = xls_normal_cell_style;
			HSSFCellStyle xls_style_af = xls_bold_times_new_roman_cell_style;
			HSSFCellStyle xls_normal_2digits_df_cell_style = xls_normal_1digit_cell_style;
			
			foreach (string state in sortedStates)
			{
				foreach (string habitat in new string[] { "Beach", "Marsh", "Other" })
				{
					// The check sits inside the habitat loop but is true only on the first habitat
					// of each new state; it closes the previous state with a subtotal row before
					// the new state's rows begin.
					if (last_value != state)
					{
						if (last_value != "")
						{
							xls_row = (HSSFRow)xls_sheet.CreateRow(xls_row_index);
							xls_cell = (HSSFCell)xls_row.CreateCell(0);
							xls_cell.SetCellValue(last_value + " Totals");
							xls_cell.CellStyle = xls_style_af;
							for (int i = 1; i <= 8; i++)
							{
								string alphas = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + i);
								// Column letters come from 'A' plus the offset (1 gives B, 8 gives
								// I), which works for single-letter columns only. Example: state
								// rows at indexes 3, 4, 5 (state_rows 3) and the subtotal at index
								// 6 give sum(B4:B6), because Excel rows are one-based.
								string formula = string.Format("sum({0}{1}:{2}{3})", alphas, xls_row_index - state_rows + 1, alphas, xls_row_index);
								xls_cell = (HSSFCell)xls_row.CreateCell(i);
								xls_cell.SetCellFormula(formula);
								xls_cell.CellStyle = xls_normal_2digits_df_cell_style;
							}
							
							xls_row_index++;
						}
						
						states++;
						state_rows = 0;

						last_value = state;
						
						// A state other than MS, AL or FL keeps whichever styles were last set,
						// since the switch has no default branch.
						if (sortedStates.Count > 1)
						{
							switch (last_value)
							{
								case "MS":
									xls_cell_style_df = xls_normal_light_t_1digit_cell_style;
									xls_style_af = xls_normal_light_df_t_1digit_cell_style;
									xls_normal_2digits_df_cell_style = xls_normal_light_t_1digit_2digit_cell_style;
									break;
								case "AL":
									xls_cell_style_df = xls_normal_moderate_t_1digit_cell_style;
									xls_style_af = xls_normal_moderate_df_t_1digit_cell_style;
									xls_normal_2digits_df_cell_style = xls_normal_moderate_t_1digit_2digit_cell_style;
									break;
								case "FL":
									xls_cell_style_df = xls_normal_heavy_t_1digit_cell_style;
									xls_style_af = xls_normal_heavy_df_t_1digit_cell_style;
									xls_normal_2digits_df_cell_style = xls_normal_heavy_t_1digit_2digit_cell_style;
									break;
							}
						}
					}

					totals_row_indexes.Add(xls_row_index);
					state_rows++;
					
					xls_index = 0;

					xls_row = (HSSFRow)xls_sheet.CreateRow(xls_row_index);
					xls_cell = (HSSFCell)xls_row.CreateCell(xls_index++);
					// The label combines habitat and state, e.g. "Marsh - AL".
					xls_cell.SetCellValue(habitat + " - " + last_value);
					xls_cell.CellStyle = xls_cell_style_df;

					xls_cell = (HSSFCell)xls_row.CreateCell(xls_index++);
					// Surveyed miles add all nine categories, including the four trace-bearing
					// subcategories and NOO (no oil observed), so the figure covers both oiled and
					// clean shoreline. A missing key counts as zero.
					double surveyed_miles = 0.0f;
					foreach (string segment_category in new string[] { "Heavy", "Moderate", "Light", "Very_Light", "Heavy_TB", "Mod_TB", "Light_TB", "Neg_TB", "NOO" })
					{
						string key = last_value + "-" + habitat + "-" + segment_category;

						if (snappingReportDataD.SegmentOilingLengthsByStateHabitatCategoryUsingMaxOiling.ContainsKey(key))
						{
							surveyed_miles += snappingReportDataD.SegmentOilingLengthsByStateHabitatCategoryUsingMaxOiling[key];
						}
					}
					// A value that formats as "0.0" leaves the cell blank instead of showing zero.
					// For example, 0.04 stays blank, while 0.05 formats as "0.1" and is written at
					// full precision, with the style controlling only how it is shown.
					if (surveyed_miles.ToString("0.0") != "0.0")
					{
						xls_cell.SetCellValue(surveyed_miles);
					}
					xls_cell.CellStyle = xls_normal_1digit_cell_style;
					
					// These six categories fill columns C to H in header order.
					foreach (string segment_category in new string[] { "Heavy", "Moderate", "Light", "Very_Light", "Trace", "NOO" })
					{
						string key = last_value + "-" + habitat + "-" + segment_category;
						xls_cell = (HSSFCell)xls_row.CreateCell(xls_index++);
						double miles = 0f;
						// A direct "Trace" key is used when present; only when it is absent is
						// Trace built from the four trace subcategories. Other missing categories
						// simply stay 0.
						if (snappingReportDataD.SegmentOilingLengthsByStateHabitatCategoryUsingMaxOiling.ContainsKey(key))
						{
							miles = snappingReportDataD.SegmentOilingLengthsByStateHabitatCategoryUsingMaxOiling[key];
						}
						else if (segment_category == "Trace")
						{
							foreach (string trace_category in new string[] { "Heavy_TB", "Mod_TB", "Light_TB", "Neg_TB" })
							{
								key = last_value + "-" + habitat + "-" + trace_category;
								if (snappingReportDataD.SegmentOilingLengthsByStateHabitatCategoryUsingMaxOiling.ContainsKey(key))
								{
									miles += snappingReportDataD.SegmentOilingLengthsByStateHabitatCategoryUsingMaxOiling[key];
								}
							}
						}
						if (miles.ToString("0.0") != "0.0")
						{
							xls_cell.SetCellValue(miles);
						}
						xls_cell.CellStyle = xls_normal_1digit_cell_style;
					}
					
					// The row index is zero-based, so a row at index 5 gets sum(C6:G6). That adds
					// Heavy through Trace and leaves out No Oil Observed in column H; the result
					// goes to column I.
					string xls_formula = string.Format("sum(C{0}:G{0})", xls_row_index + 1);

					xls_cell = (HSSFCell)xls_row.CreateCell(xls_index++);
					xls_cell.SetCellFormula(xls_formula);
					xls_cell.CellStyle = xls_normal_1digit_cell_style;
					
					xls_row_index++;
				}
			}
			
			// The last state's subtotal is written here because the in-loop subtotal fires only
			// when a following state begins. With a single state no subtotal row is written at
			// all.
			if (states > 1)
			{
				xls_row = (HSSFRow)xls_sheet.CreateRow(xls_row_index);
				xls_cell = (HSSFCell)xls_row.CreateCell(0);
				xls_cell.SetCellValue(last_value + " Totals");
				xls_cell.CellStyle = xls_style_af;
				for (int i = 1; i <= 8; i++)
				{
					string alphas = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + i);
					string formula = string.Format("sum({0}{1}:{2}{3})", alphas, xls_row_index - state_rows + 1, alphas, xls_row_index);
					xls_cell = (HSSFCell)xls_row.CreateCell(i);
					xls_cell.SetCellFormula(formula);
					xls_cell.CellStyle = xls_normal_2digits_df_cell_style;
				}

				xls_row_index++;
			}
			
			xls_row = (HSSFRow)xls_sheet.CreateRow(xls_row_index);
			xls_cell = (HSSFCell)xls_row.CreateCell(0);
			xls_cell.SetCellValue("Totals");
			xls_cell.CellStyle = xls_normal_cell_style_ax;
			if (totals_row_indexes.Count > 0)
			{
				for (xls_current_cell = 1; xls_current_cell < xls_index; xls_current_cell++)
				{
					string alphas = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + xls_current_cell);
					string formula_group = "";
					foreach (int totals_row_index in totals_row_indexes)
					{
						if (formula_group != "")
						{
							formula_group += ",";
						}
						formula_group += alphas + (totals_row_index + 1);
					}
					string formula = string.Format("sum({0})", formula_group);
					xls_cell = (HSSFCell)xls_row.CreateCell(xls_current_cell);
					xls_cell.SetCellFormula(formula);
					xls_cell.CellStyle = xls_normal_1digit_times_new_roman_cell_style;
				}
			}
		}

		/// <summary>
		/// Writes the "Stage III Surveys" sheet with one row per county listed in report A's
		/// by-county maximum oiling, grouped by the county key's two-letter state prefix. Column B
		/// is maximum oiling and C is most recent oiling plus trench-only oiling. D is resurveyed
		/// miles derived here from each segment's latest survey, and E is total surveyed miles from
		/// report D.
		/// </summary>
		private void AddDashboardScatSurveysSheet(HSSFWorkbook workbook, string sector)
        {
            // Miles per county of segments whose most recent survey has Segment_Treatment_Stage_ID
            // of 2 or more. Segments with no survey or a lower stage add nothing.
            Dictionary<string, double> county_segments_surveyed_using_most_recent_survey = new Dictionary<string, double>();
			foreach (string long_segment_name in snappingReportDataA.SegmentOilingLengthsUsingMaxOiling.Keys)
			{
				Segment segment = GetSegmentFromOpDivAndSegName(long_segment_name);
				if (segment == null)
				{
                    // warnings is keyed by message text with null values, so a segment named
                    // repeatedly yields a single entry.
                    warnings["WARNING: snapping report A lists segment " + long_segment_name + ", but there is no such segment in the database"] = null;
					continue;
				}
				
				// The search covers the full DateTime range, so any survey of the segment is a
				// candidate.
				Survey survey = GetMostRecentSurveyForSegment(segment, DateTime.MinValue, DateTime.MaxValue, -1, false);
				if (survey == null)
				{
					continue;
				}
				if (survey.Segment_Treatment_Stage_ID < 2)
				{
					continue;
				}
				
				// The county key is the first four characters of the segment name; it must match
				// the keys in sortedCounties for column D to be found below.
				string county = long_segment_name.Substring(0, 4);
				if (!county_segments_surveyed_using_most_recent_survey.ContainsKey(county))
				{
					county_segments_surveyed_using_most_recent_survey[county] = 0f;
				}
				
				// Segment lengths from report A are converted with MetersToMiles here, while the
				// by-county values read in the row loop are written as read.
				county_segments_surveyed_using_most_recent_survey[county] += snappingReportDataA.SegmentOilingLengthsUsingMaxOiling[long_segment_name] * MetersToMiles;
			}
			
			// Trench-only oiling per county is added to the most-recent-oiling figure in column C.
			Dictionary<string, double> trench_only_oiling_by_county = GetTrenchOnlyOilingLengthsByCounty();

			HSSFSheet xls_sheet = (HSSFSheet)workbook.CreateSheet("Stage III Surveys");
			HSSFDataFormat xls_data_format = (HSSFDataFormat)workbook.CreateDataFormat();
			
			HSSFFont xls_bold_font = (HSSFFont)workbook.CreateFont();
			xls_bold_font.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;
			HSSFFont xls_normal_font = (HSSFFont)workbook.CreateFont();
			xls_normal_font.FontName = "Times New Roman";
			HSSFFont xls_bold_font_times_new_roman = (HSSFFont)workbook.CreateFont();
			xls_bold_font_times_new_roman.FontName = "Times New Roman";
			xls_bold_font_times_new_roman.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;

			// set colors in custom palette
			HSSFPalette xls_palette = workbook.GetCustomPalette();
			xls_palette.SetColorAtIndex(HSSFColor.SeaGreen.Index, (byte)194, (byte)214, (byte)154);
			xls_palette.SetColorAtIndex(HSSFColor.Lavender.Index, (byte)204, (byte)192, (byte)218);
			xls_palette.SetColorAtIndex(HSSFColor.Grey25Percent.Index, (byte)253, (byte)233, (byte)217);
			xls_palette.SetColorAtIndex(HSSFColor.Grey40Percent.Index, (byte)250, (byte)192, (byte)144);
			xls_palette.SetColorAtIndex(HSSFColor.Grey50Percent.Index, (byte)247, (byte)150, (byte)70);

			// create styles
			HSSFCellStyle xls_normal_cell_style = CreateCellStyle(workbook, false, true, xls_bold_font_times_new_roman, -1, true);
			
			HSSFCellStyle xls_bold_times_new_roman_cell_style = CreateCellStyle(workbook, true, true, xls_bold_font, -1, true);
			HSSFCellStyle xls_cell_style_ax = CreateCellStyle(workbook, true, true, null, -1, true);
			HSSFCellStyle xls_cell_style_axf = CreateCellStyle(workbook, true, true, null, HSSFColor.SeaGreen.Index, true);
			HSSFCellStyle xls_normal_cell_style_ax = CreateCellStyle(workbook, true, true, xls_bold_font, -1, true);
			HSSFCellStyle xls_normal_cell_style_axf = CreateCellStyle(workbook, true, true, xls_bold_font, HSSFColor.SeaGreen.Index, true);
			
			HSSFCellStyle xls_normal_1digit_cell_style = CreateCellStyle(workbook, true, true, xls_normal_font, -1, true);
			xls_normal_1digit_cell_style.DataFormat = xls_data_format.GetFormat("0.0");

			HSSFCellStyle xls_normal_2digits_cell_style = CreateCellStyle(workbook, true, true, xls_normal_font, -1, true);
			xls_normal_2digits_cell_style.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");

			HSSFCellStyle df_1digit_green_cell_style = CreateCellStyle(workbook, true, true, xls_bold_font_times_new_roman, HSSFColor.SeaGreen.Index, true);
			df_1digit_green_cell_style.DataFormat = xls_data_format.GetFormat("0.0");
			HSSFCellStyle df_2digit_green_cell_style = CreateCellStyle(workbook, true, true, xls_bold_font_times_new_roman, HSSFColor.SeaGreen.Index, true);
			df_2digit_green_cell_style.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");
			
			HSSFCellStyle df_light_styleag = CreateCellStyle(workbook, false, true, xls_bold_font_times_new_roman, HSSFColor.Grey25Percent.Index, true);
			HSSFCellStyle df_moderate_styleag = CreateCellStyle(workbook, false, true, xls_bold_font_times_new_roman, HSSFColor.Grey40Percent.Index, true);
			HSSFCellStyle df_heavy_styleag = CreateCellStyle(workbook, false, true, xls_bold_font_times_new_roman, HSSFColor.Grey50Percent.Index, true);
			
			HSSFCellStyle df_light_styleah = CreateCellStyle(workbook, true, true, xls_bold_font_times_new_roman, HSSFColor.Grey25Percent.Index, true);
			HSSFCellStyle df_moderate_styleah = CreateCellStyle(workbook, true, true, xls_bold_font_times_new_roman, HSSFColor.Grey40Percent.Index, true);
			HSSFCellStyle df_heavy_styleah = CreateCellStyle(workbook, true, true, xls_bold_font_times_new_roman, HSSFColor.Grey50Percent.Index, true);
			
			HSSFCellStyle df_light_1digit_cell_style = CreateCellStyle(workbook, true, true, xls_normal_font, HSSFColor.Grey25Percent.Index, true);
			df_light_1digit_cell_style.DataFormat = xls_data_format.GetFormat("0.0");
			HSSFCellStyle df_light_2digit_cell_style = CreateCellStyle(workbook, true, true, xls_normal_font, HSSFColor.Grey25Percent.Index, true);
			df_light_2digit_cell_style.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");
			
			HSSFCellStyle df_moderate_1digit_cell_style = CreateCellStyle(workbook, true, true, xls_normal_font, HSSFColor.Grey40Percent.Index, true);
			df_moderate_1digit_cell_style.DataFormat = xls_data_format.GetFormat("0.0");
			HSSFCellStyle df_moderate_2digit_cell_style = CreateCellStyle(workbook, true, true, xls_normal_font, HSSFColor.Grey40Percent.Index, true);
			df_moderate_2digit_cell_style.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");
			
			HSSFCellStyle df_heavy_1digit_cell_style = CreateCellStyle(workbook, true, true, xls_normal_font, HSSFColor.Grey50Percent.Index, true);
			df_heavy_1digit_cell_style.DataFormat = xls_data_format.GetFormat("0.0");
			HSSFCellStyle df_heavy_2digit_cell_style = CreateCellStyle(workbook, true, true, xls_normal_font, HSSFColor.Grey50Percent.Index, true);
			df_heavy_2digit_cell_style.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");
			
			// create header
			string xls_headers = "Segment,Maximum Shoreline Oiling,All Observed Oiling as of Last Survey,Maximum Shoreline Oiling Resurveyed,Total Shoreline Surveyed";
			int xls_row_index = 0;
			int xls_index = 0;
			
			HSSFRow xls_row = (HSSFRow)xls_sheet.CreateRow(xls_row_index);
			HSSFCell xls_cell = (HSSFCell)xls_row.CreateCell(0);
			xls_cell.SetCellValue("SCAT SURVEYS");
			xls_cell.CellStyle = xls_bold_times_new_roman_cell_style;
			for (int i = 1; i <= 4; i++)
			{
				xls_cell = (HSSFCell)xls_row.CreateCell(i);
				xls_cell.CellStyle = xls_bold_times_new_roman_cell_style;
			}
			// The title spans columns A to E, matching the five header columns.
			xls_sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(xls_row_index, xls_row_index, 0, 4));
			
			xls_row_index++;
			
			AddXlsHeader(xls_sheet, ref xls_row_index, xls_headers, "", sector, xls_normal_cell_style_axf, XlsHeaderFormat.DashboardScatSurveys);
			
			xls_row = (HSSFRow)xls_sheet.CreateRow(xls_row_index);
			xls_cell = (HSSFCell)xls_row.CreateCell(0);
			xls_cell.CellStyle = xls_cell_style_ax;
			for (int i = 1; i <= 4; i++)
			{
				xls_cell = (HSSFCell)xls_row.CreateCell(i);
				xls_cell.SetCellValue("Miles");
				xls_cell.CellStyle = xls_cell_style_axf;
			}
			xls_sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(xls_row_index - 1, xls_row_index, 0, 0));
			xls_row_index++;
			// Same back-reach as on the Habitat sheet: three rows above the next free row, the
			// title row when the header takes one row.
			xls_sheet.GetRow(xls_row_index - 3).GetCell(0).CellStyle = xls_cell_style_ax;
			
			List<int> totals_row_indexes = new List<int>();
			string last_value = "";
			int xls_current_cell;
			int states = 0;
			int county_rows = 0;

			HSSFCellStyle xls_cell_style_df = xls_normal_cell_style;
			HSSFCellStyle xls_style_af = xls_bold_times_new_roman_cell_style;
			HSSFCellStyle df_1digit_cell_style = xls_normal_1digit_cell_style;
			
			// The state is the county key's first two characters. Counties of one state must be
			// contiguous in sortedCounties, otherwise that state receives a subtotal row for each
			// separate run.
			foreach (string county in sortedCounties)
			{
				// Counties absent from report A's maximum-oiling totals get no row, even if other
				// sources have data for them.
				if (!snappingReportDataA.SegmentOilingLengthsByCountyUsingMaxOiling.ContainsKey(county))
				{
					continue;
				}
				
				if (last_value != county.Substring(0, 2))
				{
					if (last_value != "")
					{
						xls_row = (HSSFRow)xls_sheet.CreateRow(xls_row_index);
						xls_cell = (HSSFCell)xls_row.CreateCell(0);
						xls_cell.SetCellValue(last_value + " Totals");
						xls_cell.CellStyle = xls_style_af;
						for (xls_current_cell = 1; xls_current_cell <= 4; xls_current_cell++)
						{
							string alphas = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + xls_current_cell);
							string formula = string.Format("sum({0}{1}:{2}{3})", alphas, xls_row_index - county_rows + 1, alphas, xls_row_index);
							xls_cell = (HSSFCell)xls_row.CreateCell(xls_current_cell);
							xls_cell.SetCellFormula(formula);
							xls_cell.CellStyle = df_1digit_cell_style;
						}
						
						xls_row_index++;
					}
					
					states++;
					county_rows = 0;
					last_value = county.Substring(0, 2);
					
					if (sortedStates.Count > 1)
					{
						switch (last_value)
						{
							case "MS":
								xls_cell_style_df = df_light_styleag;
								xls_style_af = df_light_styleah;
								df_1digit_cell_style = df_light_1digit_cell_style;
								break;
							case "AL":
								xls_cell_style_df = df_moderate_styleag;
								xls_style_af = df_moderate_styleah;
								df_1digit_cell_style = df_moderate_1digit_cell_style;
								break;
							case "FL":
								xls_cell_style_df = df_heavy_styleag;
								xls_style_af = df_heavy_styleah;
								df_1digit_cell_style = df_heavy_1digit_cell_style;
								break;
						}
					}
				}

				totals_row_indexes.Add(xls_row_index);
				county_rows++;
				
				xls_index = 0;
				
				xls_row = (HSSFRow)xls_sheet.CreateRow(xls_row_index);
				xls_cell = (HSSFCell)xls_row.CreateCell(xls_index++);
				xls_cell.SetCellValue(GetHumanNameOfCounty(county) + " - " + last_value);
				xls_cell.CellStyle = xls_cell_style_df;
				
				xls_cell = (HSSFCell)xls_row.CreateCell(xls_index++);
				double miles = 0.0f;
				if (snappingReportDataA.SegmentOilingLengthsByCountyUsingMaxOiling.ContainsKey(county))
				{
					miles = snappingReportDataA.SegmentOilingLengthsByCountyUsingMaxOiling[county];
				}
				if (miles.ToString("0.0") != "0.0")
				{
					xls_cell.SetCellValue(miles);
				}
				xls_cell.CellStyle = xls_normal_1digit_cell_style;

				// Column C: report A's most recent oiling plus any trench-only oiling for the
				// county, blank if the sum rounds to 0.0.
				xls_cell = (HSSFCell)xls_row.CreateCell(xls_index++);
				miles = 0.0f;
				if (snappingReportDataA.SegmentOilingLengthsByCountyUsingMostRecentOiling.ContainsKey(county))
				{
					miles = snappingReportDataA.SegmentOilingLengthsByCountyUsingMostRecentOiling[county];
				}
				if (trench_only_oiling_by_county.ContainsKey(county))
				{
					miles += trench_only_oiling_by_county[county];
				}
				if (miles.ToString("0.0") != "0.0")
				{
					xls_cell.SetCellValue(miles);
				}
				xls_cell.CellStyle = xls_normal_1digit_cell_style;
				
				// Column D: resurveyed miles accumulated from segments at treatment stage 2 or
				// higher.
				xls_cell = (HSSFCell)xls_row.CreateCell(xls_index++);
				miles = 0.0f;
				if (county_segments_surveyed_using_most_recent_survey.ContainsKey(county))
				{
					miles = county_segments_surveyed_using_most_recent_survey[county];
				}
				if (miles.ToString("0.0") != "0.0")
				{
					xls_cell.SetCellValue(miles);
				}
				xls_cell.CellStyle = xls_normal_1digit_cell_style;
				
				// Column E comes from report D rather than report A.
				xls_cell = (HSSFCell)xls_row.CreateCell(xls_index++);
				miles = 0.0f;
				if (snappingReportDataD.SegmentOilingLengthsByCountyUsingMaxOiling.ContainsKey(county))
				{
					miles = snappingReportDataD.SegmentOilingLengthsByCountyUsingMaxOiling[county];
				}
				if (miles.ToString("0.0") != "0.0")
				{
					xls_cell.SetCellValue(miles);
				}
				xls_cell.CellStyle = xls_normal_1digit_cell_style;
				xls_row_index++;
			}
			
			// Closes the last state after the loop. A single state gets no subtotal row, as on the
			// Habitat sheet.
			if (states > 1)
			{
				xls_row = (HSSFRow)xls_sheet.CreateRow(xls_row_index);
				xls_cell = (HSSFCell)xls_row.CreateCell(0);
				xls_cell.SetCellValue(last_value + " Totals");
				xls_cell.CellStyle = xls_style_af;
				for (xls_current_cell = 1; xls_current_cell <= 4; xls_current_cell++)
				{
					string alphas = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + xls_current_cell);
					string formula = string.Format("sum({0}{1}:{2}{3})", alphas, xls_row_index - county_rows + 1, alphas, xls_row_index);
					xls_cell = (HSSFCell)xls_row.CreateCell(xls_current_cell);
					xls_cell.SetCellFormula(formula);
					xls_cell.CellStyle = df_1digit_cell_style;
				}
				
				xls_row_index++;
			}
			
			xls_row = (HSSFRow)xls_sheet.CreateRow(xls_row_index);
			xls_cell = (HSSFCell)xls_row.CreateCell(0);
			xls_cell.SetCellValue("Totals");
			xls_cell.CellStyle = xls_normal_cell_style_ax;
			if (totals_row_indexes.Count > 0)
			{
				// xls_index ends at 5 after a data row, so the grand totals fill columns B to E.
				for (xls_current_cell = 1; xls_current_cell < xls_index; xls_current_cell++)
				{
					string alphas = char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + xls_current_cell);
					string formula_group = "";
					foreach (int totals_row_index in totals_row_indexes)
					{
						if (formula_group != "")
						{
							// IndexOf finds each row's position because every data row index is
							// distinct. Every 30th position starts a new inner sum. For 65 data
							// rows this builds sum(sum(30 refs),sum(30 refs),sum(5 refs)).
							formula_group += totals_row_indexes.IndexOf(totals_row_index) % 30 == 0 ? "),sum(" : ","; // an .xls function takes at most 30 arguments
						}
						formula_group += alphas + (totals_row_index + 1);
					}
					string formula = string.Format("sum(sum({0}))", formula_group);
					xls_cell = (HSSFCell)xls_row.CreateCell(xls_current_cell);
					xls_cell.SetCellFormula(formula);
					xls_cell.CellStyle = df_1digit_green_cell_style;
				}
			}
		}
	}
}
