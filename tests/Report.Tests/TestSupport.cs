using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Report;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Report.Tests
{
    /// <summary>Databases made from stubs/scatdb-schema.sql plus data/rows.sql, the form's private parts, and readers for the report files.</summary>
    static class TestSupport
    {
        static readonly string dataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        public static string NewDirectory()
        {
            // A fresh directory per call, so no test sees another's files.
            string dir = Path.Combine(Path.GetTempPath(), "report-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Makes Houma_test.mdb (an SQLite file, as the database stand-in reads) in a new directory, with the snapping report files and teams.txt beside it.</summary>
        public static string MakeDatabase(string extraSql = "")
        {
            string dir = NewDirectory();
            string path = Path.Combine(dir, "Houma_test.mdb");
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path + ";Version=3"))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                // Run as one batch, with extraSql last so it can change or copy the base rows.
                command.CommandText = File.ReadAllText(Path.Combine(dataDir, "scatdb-schema.sql")) + File.ReadAllText(Path.Combine(dataDir, "rows.sql")) + extraSql;
                command.ExecuteNonQuery();
            }
            // The same content under all three letters, since a set missing one is refused.
            foreach (string suffix in new[] { "A", "B", "D" })
                File.Copy(Path.Combine(dataDir, "snapping_report.txt"), Path.Combine(dir, "snapping_report_test_" + suffix + ".txt"));
            File.WriteAllLines(Path.Combine(dir, "teams.txt"), new[] { "Smith", "Nobody" });
            return path;
        }

        public static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>Every form of a test run keeps its timer, which hands its error flag on to the newest form: a test that flags an error clears it when done.</summary>
        public static void ClearError(ReportForm form)
        {
            form.GetType().GetField("errorEncountered", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, false);
        }

        public static object Call(object o, string method, params object[] args)
        {
            // Invoke wraps anything the method throws in a TargetInvocationException.
            return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            // Single throws unless exactly one control in the tree has the name.
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>The output text the form shows once its timer has ticked.</summary>
        public static string OutputText(ReportForm form)
        {
            // Called directly so the text is in the box without waiting for the timer.
            Call(form, "CheckForPendingOutputText");
            return Find<TextBox>(form, "OutputId").Text;
        }

        /// <summary>Runs the reports as the window's worker does, with the snapping report read by the form.</summary>
        public static string RunReports(string dbPath, bool addVirtualNOO = false, double minimumVirtualNOOLength = 55, bool html = true,
            bool mostRecentSurveyEachDay = false, bool limitToDate = false, DateTime limitDate = default(DateTime))
        {
            ReportForm form = new ReportForm();
            // Only the A name is passed; the reader loads the whole set from it.
            Call(form, "ReadSnappingReportData", Path.Combine(Path.GetDirectoryName(dbPath), "snapping_report_test_A.txt"));
            string outputDir = NewDirectory();
            new ReportManager().Run(dbPath, outputDir, addVirtualNOO, minimumVirtualNOOLength, html, mostRecentSurveyEachDay, limitToDate, limitDate,
                Get<ReportManager.SnappingReportData>(form, "snappingReportDataA"),
                Get<ReportManager.SnappingReportData>(form, "snappingReportDataB"),
                Get<ReportManager.SnappingReportData>(form, "snappingReportDataD"));
            // Any exception line in the output fails the calling test.
            Assert.DoesNotContain(">>>>> exception", OutputText(form));
            return outputDir;
        }

        public static string Single(string dir, string pattern)
        {
            return Directory.GetFiles(dir, pattern).Single();
        }

        public static string Line(string csvPath, string start)
        {
            return File.ReadAllLines(csvPath).Single(l => l.StartsWith(start));
        }

        public static HSSFWorkbook Workbook(string path)
        {
            using (FileStream file = File.OpenRead(path))
                return new HSSFWorkbook(file);
        }

        /// <summary>Every cell of a sheet as text (numbers as they are stored).</summary>
        public static List<string> Cells(ISheet sheet)
        {
            List<string> cells = new List<string>();
            // LastRowNum is the last index itself, and GetRow gives null for rows never written.
            for (int r = 0; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row == null) continue;
                foreach (ICell cell in row.Cells)
                    cells.Add(cell.CellType == CellType.Numeric ? cell.NumericCellValue.ToString("0.0000") : cell.ToString());
            }
            return cells;
        }

        /// <summary>Reads a dBase III file: its field names and each record's values, trimmed.</summary>
        public static List<Dictionary<string, string>> Dbf(string path)
        {
            byte[] b = File.ReadAllBytes(path);
            // 0x03 marks a dBase III file without a memo.
            Assert.Equal(0x03, b[0]);
            int count = BitConverter.ToInt32(b, 4), headerLength = BitConverter.ToInt16(b, 8), recordLength = BitConverter.ToInt16(b, 10);
            List<Tuple<string, int>> fields = new List<Tuple<string, int>>();
            // Field descriptors are 32 bytes each from offset 32 up to the 0x0D terminator. The
            // name is the first 11 NUL-padded bytes and the length is byte 16.
            for (int i = 32; b[i] != 0x0D; i += 32)
                fields.Add(Tuple.Create(Encoding.ASCII.GetString(b, i, 11).TrimEnd('\0'), (int)b[i + 16]));
            // The size is header, records and one end-of-file byte, e.g. 97 + 2 * 50 + 1 = 198.
            Assert.Equal(headerLength + count * recordLength + 1, b.Length);
            List<Dictionary<string, string>> records = new List<Dictionary<string, string>>();
            for (int r = 0; r < count; r++)
            {
                // The + 1 skips the deletion flag that starts each record.
                int offset = headerLength + r * recordLength + 1;
                Dictionary<string, string> record = new Dictionary<string, string>();
                foreach (Tuple<string, int> field in fields)
                {
                    // Latin-1 maps each byte to one character, so field widths count bytes.
                    record[field.Item1] = Encoding.GetEncoding("ISO-8859-1").GetString(b, offset, field.Item2).Trim();
                    offset += field.Item2;
                }
                records.Add(record);
            }
            return records;
        }

        /// <summary>Does what a person does with a message box that pops up during the action: reads its title and closes it.</summary>
        public static string CloseMessageBoxDuring(Action action)
        {
            string title = null;
            // A Windows Forms timer ticks on the UI thread, so it fires while the message box's
            // modal loop pumps messages.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Copied first, since closing a form changes OpenForms during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (!(f is ReportForm))
                    {
                        title = f.Text;
                        f.Close();
                    }
            };
            timer.Start();
            action();
            timer.Stop();
            // Null when no box appeared; the last title seen when several did.
            return title;
        }
    }
}
