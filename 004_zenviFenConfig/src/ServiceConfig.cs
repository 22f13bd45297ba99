/*
 * Holds port and line settings (Port, BoundRate, DataBit, Parity, StopBit, SendDTR) together with
 * a database file path and a Centrala string. The constructor runs Default, so a new instance
 * already carries preset values. Clone gives a separate copy that callers can edit without
 * touching the original.
 */
using System;
using System.ServiceProcess;
using System.Windows.Forms;

namespace zenviFen.Config
{
    public class ServiceConfig:ICloneable
    {
        private int m_Port;
        private int m_BoundRate;
        private int m_DataBit;
        private int m_Parity;
        private int m_StopBit;
        private string m_DatabaseFile = string.Empty;
        private string m_Centrala = string.Empty;
        /// <summary>
        /// Set only here, not in Default, so calling Default on an existing instance keeps its
        /// previous SendDTR value.
        /// </summary>
        private bool m_SendDTR=true;

        public ServiceConfig()
        {
            Default();
        }
        /// <summary>
        /// Resets every field except SendDTR. The properties below do no checks, so values set
        /// later replace these unvalidated.
        /// </summary>
        public void Default()
        {
            m_Port = 1;
            m_BoundRate = 9600;
            m_DataBit = 8;
            m_Parity = 0;
            m_StopBit = 1;
            // Built from Application.StartupPath when Default runs, so a startup folder X gives
            // X\zenviFenDB.mdb.
            m_DatabaseFile = Application.StartupPath + @"\zenviFenDB.mdb";
            m_Centrala = @"Panasonic KXT-308";
        }
        public int Port
        { 
            get { return m_Port; }
            set { m_Port = value; }
        }
        public int BoundRate
        {
            get { return m_BoundRate; }
            set { m_BoundRate = value; }
        }
        public int DataBit
        {
            get { return m_DataBit; }
            set { m_DataBit = value; }
        }
        public int Parity
        {
            get { return m_Parity; }
            set { m_Parity = value; }
        }
        public int StopBit
        {
            get { return m_StopBit; }
            set { m_StopBit = value; }
        }
        public string DatabaseFile
        {
            get { return m_DatabaseFile; }
            set { m_DatabaseFile = value; }
        }
        public string Centrala
        {
            get { return m_Centrala; }
            set { m_Centrala = value; }
        }
        public bool SendDTR
        {
            get { return m_SendDTR;}
            set { m_SendDTR = value; }
        }
        public object Clone()
        {
            // MemberwiseClone copies every field, so the clone shares nothing mutable: all fields
            // are ints, a bool or immutable strings.
            return this.MemberwiseClone();
        }
    }
}
