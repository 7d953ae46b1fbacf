// Stand-in for Mono.Data.Sqlite (the SQLite provider Unity ships): the members the project calls,
// handing on to Microsoft.Data.Sqlite. Its errors come out as Mono.Data.Sqlite.SqliteException.
using System;
using System.Data;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
    public class SqliteException : Exception
    {
        public SqliteException(string message, Exception inner) : base(message, inner) { }
    }

    public sealed class SqliteConnection : IDisposable
    {
        internal readonly Ms.SqliteConnection m_Connection;

        /// <summary>
        /// Takes "data source=PATH" or "URI=file:PATH", as Mono does. As in Mono, a closed connection
        /// lets go of its file (no pooling), so the file can be deleted and made anew.
        /// </summary>
        public SqliteConnection(string connectionString)
        {
            string path = null;
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                string key = part.Substring(0, eq).Trim().ToLowerInvariant();
                string value = part.Substring(eq + 1).Trim();
                if (key == "data source") path = value;
                else if (key == "uri") path = value.StartsWith("file:") ? value.Substring(5) : value;
            }
            m_Connection = new Ms.SqliteConnection(new Ms.SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
        }

        public void Open() { Run(() => { m_Connection.Open(); return 0; }); }

        public void Close() { m_Connection.Close(); }

        public void Dispose() { m_Connection.Dispose(); }

        internal static T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Ms.SqliteException e)
            {
                throw new SqliteException(e.Message, e);
            }
        }
    }

    public sealed class SqliteCommand : IDisposable
    {
        readonly Ms.SqliteCommand m_Command;

        public SqliteCommand(string commandText, SqliteConnection connection)
        {
            m_Command = new Ms.SqliteCommand(commandText, connection.m_Connection);
        }

        public int ExecuteNonQuery() { return SqliteConnection.Run(m_Command.ExecuteNonQuery); }

        public object ExecuteScalar() { return SqliteConnection.Run(m_Command.ExecuteScalar); }

        public SqliteDataReader ExecuteReader() { return new SqliteDataReader(SqliteConnection.Run(m_Command.ExecuteReader)); }

        public void Dispose() { m_Command.Dispose(); }
    }

    public sealed class SqliteDataReader : IDisposable
    {
        readonly Ms.SqliteDataReader m_Reader;

        internal SqliteDataReader(Ms.SqliteDataReader reader) { m_Reader = reader; }

        public bool Read() { return SqliteConnection.Run(m_Reader.Read); }

        public int GetOrdinal(string name) { return m_Reader.GetOrdinal(name); }

        public bool IsDBNull(int i) { return m_Reader.IsDBNull(i); }

        /// <summary>The declared type of the column, else the storage class of the value.</summary>
        public string GetDataTypeName(int i) { return m_Reader.GetDataTypeName(i); }

        public int GetInt32(int i) { return m_Reader.GetInt32(i); }

        public long GetInt64(int i) { return m_Reader.GetInt64(i); }

        public string GetString(int i) { return m_Reader.GetString(i); }

        public float GetFloat(int i) { return m_Reader.GetFloat(i); }

        public void Close() { m_Reader.Close(); }

        public void Dispose() { m_Reader.Dispose(); }
    }
}
