// Stand-in for SocialExplorer.IO.FastDBF (DbfFile, DbfHeader, DbfColumn, DbfRecord), which no package
// registry serves. It holds only the members the reports call and writes real dBase III (.dbf) files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SocialExplorer.IO.FastDBF
{
    public class DbfColumn
    {
        public enum DbfColumnType { Character, Number, Date, Boolean }

        public string Name;
        public DbfColumnType ColumnType;
        public int Length;
        public int DecimalCount;

        public DbfColumn(string name, DbfColumnType type) : this(name, type, type == DbfColumnType.Date ? 8 : 1, 0) { }

        public DbfColumn(string name, DbfColumnType type, int length, int decimals)
        {
            Name = name;
            ColumnType = type;
            Length = length;
            DecimalCount = decimals;
        }

        internal char TypeCode
        {
            get
            {
                switch (ColumnType)
                {
                    case DbfColumnType.Number: return 'N';
                    case DbfColumnType.Date: return 'D';
                    case DbfColumnType.Boolean: return 'L';
                    default: return 'C';
                }
            }
        }
    }

    public class DbfHeader
    {
        internal readonly List<DbfColumn> Columns = new List<DbfColumn>();
        internal int RecordCount;

        public void AddColumn(DbfColumn column)
        {
            Columns.Add(column);
        }

        internal int RecordLength
        {
            get
            {
                int length = 1;
                foreach (DbfColumn column in Columns) length += column.Length;
                return length;
            }
        }

        internal void Write(Stream stream, Encoding encoding)
        {
            byte[] bytes = new byte[32 + 32 * Columns.Count + 1];
            DateTime now = DateTime.Now;
            bytes[0] = 0x03;
            bytes[1] = (byte)(now.Year - 1900);
            bytes[2] = (byte)now.Month;
            bytes[3] = (byte)now.Day;
            BitConverter.GetBytes(RecordCount).CopyTo(bytes, 4);
            BitConverter.GetBytes((short)bytes.Length).CopyTo(bytes, 8);
            BitConverter.GetBytes((short)RecordLength).CopyTo(bytes, 10);
            for (int i = 0; i < Columns.Count; i++)
            {
                int offset = 32 + 32 * i;
                byte[] name = encoding.GetBytes(Columns[i].Name);
                Array.Copy(name, 0, bytes, offset, Math.Min(name.Length, 10));
                bytes[offset + 11] = (byte)Columns[i].TypeCode;
                bytes[offset + 16] = (byte)Columns[i].Length;
                bytes[offset + 17] = (byte)Columns[i].DecimalCount;
            }
            bytes[bytes.Length - 1] = 0x0D;
            stream.Seek(0, SeekOrigin.Begin);
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    public class DbfRecord
    {
        private readonly DbfHeader header;
        private readonly string[] values;

        public bool AllowDecimalTruncate;

        public DbfRecord(DbfHeader header)
        {
            this.header = header;
            values = new string[header.Columns.Count];
        }

        public string this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        internal string Format()
        {
            StringBuilder sb = new StringBuilder(" ");
            for (int i = 0; i < values.Length; i++)
            {
                DbfColumn column = header.Columns[i];
                string value = (values[i] ?? "").Trim();
                if (column.TypeCode == 'N')
                {
                    if (value != "")
                    {
                        decimal number = decimal.Parse(value, NumberStyles.Float, CultureInfo.CurrentCulture);
                        if (decimal.Round(number, column.DecimalCount) != number && !AllowDecimalTruncate)
                            throw new InvalidDataException("Value " + value + " has more decimals than column " + column.Name + " holds.");
                        value = decimal.Round(number, column.DecimalCount).ToString("F" + column.DecimalCount, CultureInfo.InvariantCulture);
                        if (value.Length > column.Length)
                            throw new InvalidDataException("Value " + value + " does not fit column " + column.Name + ".");
                    }
                    sb.Append(value.PadLeft(column.Length));
                }
                else if (column.TypeCode == 'D')
                {
                    sb.Append(value == "" ? "".PadLeft(8) : DateTime.ParseExact(value, "MM/dd/yyyy", CultureInfo.InvariantCulture).ToString("yyyyMMdd"));
                }
                else if (column.TypeCode == 'L')
                {
                    sb.Append(value == "" ? "?" : value.Substring(0, 1).ToUpperInvariant());
                }
                else
                {
                    sb.Append(value.Length > column.Length ? value.Substring(0, column.Length) : value.PadRight(column.Length));
                }
            }
            return sb.ToString();
        }
    }

    public class DbfFile
    {
        private static readonly Encoding encoding = Encoding.GetEncoding("ISO-8859-1");
        private Stream stream;
        private bool headerWritten;

        public DbfHeader Header = new DbfHeader();

        public void Open(string path, FileMode mode)
        {
            stream = new FileStream(path, mode, FileAccess.ReadWrite);
        }

        /// <summary>
        /// The clearAfterWrite argument is ignored here, so the record keeps its values after it is
        /// written; in FastDBF, passing true clears the record's fields once the write is done.
        /// </summary>
        public void Write(DbfRecord record, bool clearAfterWrite)
        {
            if (!headerWritten)
            {
                Header.Write(stream, encoding);
                headerWritten = true;
            }
            byte[] bytes = encoding.GetBytes(record.Format());
            stream.Seek(0, SeekOrigin.End);
            stream.Write(bytes, 0, bytes.Length);
            Header.RecordCount++;
        }

        public void Close()
        {
            Header.Write(stream, encoding);
            stream.Seek(0, SeekOrigin.End);
            stream.WriteByte(0x1A);
            stream.Close();
        }
    }
}
