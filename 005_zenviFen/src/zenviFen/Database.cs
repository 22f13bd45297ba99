/*
 * Wraps one OLE DB connection to the file named in the service settings. Open must come before
 * InsertRow, which adds one row of call fields to tblCentralaLog. Close drops the connection, so
 * isOpen then reads false.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace zenviFen
{
    /// <summary>
    /// The call log database named by ServiceConfig.DatabaseFile.
    /// </summary>
    public class Database
    {
        private OleDbConnection m_Connection = null;

        public void Open()
        {
            // The path is read from the shared configuration at each Open, so a changed
            // DatabaseFile takes effect on the next Open.
            m_Connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + zenviFen.Config.Configuration.CurentConfiguration.ServiceConfig.DatabaseFile);
            m_Connection.Open();
        }

        public bool isOpen
        {
            get { return m_Connection != null && m_Connection.State == ConnectionState.Open; }
        }

        /// <summary>
        /// Calling Close before Open, or twice, throws, because m_Connection is then null.
        /// </summary>
        public void Close()
        {
            m_Connection.Close();
            m_Connection = null;
        }

        /// <summary>
        /// Stores one call in tblCentralaLog.
        /// </summary>
        public void InsertRow(DateTime date, string ext1, string time, string ext, string co, string dialNumber, string duration, string code)
        {
            // The values bind by position to the ? markers, so the order of the AddWithValue calls
            // must match the column list. The DATE column is bracketed so that its name is not
            // read as a keyword.
            OleDbCommand cmd = new OleDbCommand("INSERT INTO tblCentralaLog ([DATE],Ext1,Time,Ext,CO,DialNumber,Duration,Code) VALUES (?,?,?,?,?,?,?,?)", m_Connection);
            cmd.Parameters.AddWithValue("@DATE", date);
            cmd.Parameters.AddWithValue("@Ext1", ext1);
            cmd.Parameters.AddWithValue("@Time", time);
            cmd.Parameters.AddWithValue("@Ext", ext);
            cmd.Parameters.AddWithValue("@CO", co);
            cmd.Parameters.AddWithValue("@DialNumber", dialNumber);
            cmd.Parameters.AddWithValue("@Duration", duration);
            cmd.Parameters.AddWithValue("@Code", code);
            cmd.ExecuteNonQuery();
        }
    }
}
