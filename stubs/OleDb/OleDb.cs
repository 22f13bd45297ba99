// Stand-in for the OLE DB provider (Mono's System.Data.OleDb is not implemented, and there is no
// Jet engine here). Only the members that the program calls, handing on to Mono.Data.Sqlite: the
// connection string's Data Source is the SQLite file, Jet's "DELETE * FROM" runs as "DELETE FROM",
// and '?' parameters bind by position, their names ignored.
using System.Collections;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal SqliteConnection m_Connection;

        public OleDbConnection(string connectionString)
        {
            // Only Data Source is taken from the string. Provider and any other keywords are
            // dropped, whereas the real OleDbConnection hands the string to the named provider.
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            // Native SQLite does not see MONO_IOMAP, so the path's backslashes are turned here.
            string file = ((string)builder["Data Source"]).Replace('\\', '/');
            m_Connection = new SqliteConnection("Data Source=" + file);
        }

        public ConnectionState State
        {
            get { return m_Connection.State; }
        }

        public void Open()
        {
            m_Connection.Open();
        }

        public void Close()
        {
            m_Connection.Close();
        }

        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction(m_Connection.BeginTransaction());
        }
    }

    public class OleDbTransaction
    {
        internal SqliteTransaction m_Transaction;

        internal OleDbTransaction(SqliteTransaction transaction)
        {
            m_Transaction = transaction;
        }

        public void Commit()
        {
            m_Transaction.Commit();
        }

        public void Rollback()
        {
            m_Transaction.Rollback();
        }
    }

    public class OleDbParameterCollection
    {
        internal ArrayList m_Values = new ArrayList();

        public void AddWithValue(string parameterName, object value)
        {
            m_Values.Add(value);
        }

        public void Clear()
        {
            m_Values.Clear();
        }
    }

    public class OleDbCommand
    {
        public string CommandText;
        public OleDbConnection Connection;
        public OleDbTransaction Transaction;
        public OleDbParameterCollection Parameters = new OleDbParameterCollection();

        public OleDbCommand()
        {
        }

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        internal SqliteCommand ToSqlite()
        {
            string text = Regex.Replace(CommandText, @"^\s*DELETE\s+\*\s+", "DELETE ", RegexOptions.IgnoreCase);
            SqliteCommand command = new SqliteCommand(text, Connection.m_Connection);
            // With no Transaction set, the command runs on the connection as it is. The real
            // OleDbCommand instead throws when its connection has a pending local transaction that
            // the command does not carry.
            if (Transaction != null)
                command.Transaction = Transaction.m_Transaction;
            foreach (object value in Parameters.m_Values)
            {
                SqliteParameter parameter = new SqliteParameter();
                parameter.Value = value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = ToSqlite())
            {
                return command.ExecuteNonQuery();
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(ToSqlite().ExecuteReader());
        }
    }

    public class OleDbDataReader
    {
        private SqliteDataReader m_Reader;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            m_Reader = reader;
        }

        public bool HasRows
        {
            get { return m_Reader.HasRows; }
        }

        public bool Read()
        {
            return m_Reader.Read();
        }

        public bool IsDBNull(int i)
        {
            return m_Reader.IsDBNull(i);
        }

        public string GetString(int i)
        {
            return m_Reader.GetString(i);
        }

        public double GetDouble(int i)
        {
            return m_Reader.GetDouble(i);
        }

        public bool GetBoolean(int i)
        {
            return m_Reader.GetBoolean(i);
        }

        public void Close()
        {
            m_Reader.Close();
        }
    }

    public class OleDbDataAdapter
    {
        public OleDbCommand SelectCommand;

        public int Fill(DataSet dataSet)
        {
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(SelectCommand.ToSqlite()))
            {
                return adapter.Fill(dataSet);
            }
        }
    }
}
