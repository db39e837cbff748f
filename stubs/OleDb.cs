// Stand-in for the MS Access database engine (the Jet OLE DB provider behind System.Data.OleDb), which does
// not exist under Mono. It holds only the members that the reports call and opens the connection string's
// data source as an SQLite database (made from stubs/scatdb-schema.sql) through Mono.Data.Sqlite.
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        private readonly string dataSource;
        internal SqliteConnection Connection;

        public OleDbConnection(string connectionString)
        {
            dataSource = Regex.Match(connectionString, "data source=\"?([^\";]*)\"?", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        public void Open()
        {
            if (!File.Exists(dataSource))
                throw new FileNotFoundException("Could not find file '" + dataSource + "'.", dataSource);
            Connection = new SqliteConnection("Data Source=" + dataSource + ";Version=3;Read Only=True");
            Connection.Open();
        }

        public void Close()
        {
            if (Connection != null)
                Connection.Close();
        }
    }

    public class OleDbCommand
    {
        public OleDbConnection Connection;
        public string CommandText;

        public OleDbDataReader ExecuteReader()
        {
            SqliteCommand command = Connection.Connection.CreateCommand();
            command.CommandText = CommandText;
            return new OleDbDataReader(command.ExecuteReader());
        }
    }

    public class OleDbDataReader
    {
        private readonly SqliteDataReader reader;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public bool Read() { return reader.Read(); }
        public void Close() { reader.Close(); }
        public int GetOrdinal(string name) { return reader.GetOrdinal(name); }
        public bool IsDBNull(int i) { return reader.IsDBNull(i); }
        public string GetString(int i) { return reader.GetString(i); }
        public object GetValue(int i) { return reader.GetValue(i); }
        public DateTime GetDateTime(int i) { return reader.GetDateTime(i); }
    }
}
