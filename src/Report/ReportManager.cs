/*
 * Records one run's options in instance fields, logs the start time to the report form, hands
 * control to WriteReports with the database file's folder, and logs the finish time. Options are
 * stored first so they are in place when WriteReports runs.
 */
using System;
using System.IO;
using System.Data.OleDb;
using System.Windows.Forms;
using SocialExplorer.IO.FastDBF;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.Util;
using NPOI.HPSF;

namespace Report
   {
   public partial class ReportManager
      {
      /// <summary>
      /// Meters per mile factor; it equals MetersToKilometers times KilometersToMiles, 0.001 ×
      /// 0.621371192 = 0.000621371192.
      /// </summary>
      private const double MetersToMiles = 0.000621371192;
      private const double MetersToKilometers = 0.001;
      private const double KilometersToMiles = 0.621371192;

      public void Run( string databaseFilePath, string outputDirectoryPath, bool addVirtNOO, double minVirtNOOLength, bool incHTML, bool writeMRSurveyFileForEachSpillDay, bool limitToDate, DateTime limitToDateDate, SnappingReportData snapReportDataA, SnappingReportData snapReportDataB, SnappingReportData snapReportDataD )
         {
         this.dbFilePath = databaseFilePath;
         this.outputDirPath = outputDirectoryPath;
         this.addVirtualNOO = addVirtNOO;
         this.minimumVirtualNOOLength = minVirtNOOLength;
         this.includeHTML = incHTML;
         this.writeMostRecentSurveyFileForEachSpillDay = writeMRSurveyFileForEachSpillDay;
         // Reset to false at the start of every run, whatever an earlier run left.
         this.writingSegmentStatusReports = false;
         this.dateLimit = limitToDate;
         this.dateLimitDate = limitToDateDate;
         this.snappingReportDataA = snapReportDataA;
         this.snappingReportDataB = snapReportDataB;
         this.snappingReportDataD = snapReportDataD;

         ReportForm.AddOutputText( "starting report.exe run at " + DateTime.Now.ToString() );

         if ( this.addVirtualNOO )
            ReportForm.AddOutputText( "will add virtual NOO zone when the difference is " + minVirtNOOLength.ToString() + " m or more" );

         ReportForm.AddOutputText( "" );

         // Passes the database file's folder, not outputDirPath; "C:\data\db.mdb" gives "C:\data".
         this.WriteReports( System.IO.Path.GetDirectoryName( databaseFilePath ) );

         ReportForm.AddOutputText( "" );

         ReportForm.AddOutputText( "finished report.exe run at " + DateTime.Now.ToString() );
         }

      /// <summary>
      /// Static, so these comparison delegates are shared by every ReportManager instance.
      /// </summary>
      private static System.Comparison<SegmentStatus> SegmentStatusComparison;
      private static System.Comparison<Survey> SurveyComparison;
      private static Comparison<Person> PersonComparison;
      private static Comparison<STR> STRComparison;
      private static Comparison<string> SortKeyComparison;
      private static Comparison<SegmentStatusChange> SegmentStatusChangeComparison;
      private static Comparison<string> NameComparison;
      }
   }
