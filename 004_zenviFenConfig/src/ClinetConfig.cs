/*
 * Holds an organization's contact details and a database file path as string settings. Each
 * property getter turns a null field into an empty string, so callers never read null. The
 * constructor points the database path at a file in the application's startup folder. Clone
 * returns a shallow copy of the settings.
 */
using System;
using System.Windows.Forms;

namespace zenviFen.Config
{
    public class ClinetConfig : ICloneable
    {
        /// <summary>
        /// All fields start as empty strings, but the setters accept null, which is why every
        /// getter checks for it.
        /// </summary>
        string  m_Oraganization = string.Empty;
        string  m_Address       = string.Empty;
        string  m_TelNumber     = string.Empty;
        string  m_FaxNumber     = string.Empty;
        string  m_Web           = string.Empty;
        string  m_eMail         = string.Empty;
        string  m_DataBase      = string.Empty;

        public ClinetConfig()
        {
            // The database path defaults to a file beside the executable, for example
            // "C:\App\zenviFenDB.mdb" when started from "C:\App".
            m_DataBase = Application.StartupPath + "\\zenviFenDB.mdb";
        }

        public string Organization
        { 
            get 
            { 
                // For example, after Organization = null, reading Organization returns "" rather
                // than null.
                return m_Oraganization == null ? string.Empty : m_Oraganization; 
            } 
            set 
            { 
                m_Oraganization = value; 
            } 
        }

        public string Address
        {
            get
            {
                return m_Address == null ? string.Empty : m_Address;
            }
            set
            {
                m_Address = value;
            }
        }

        public string TelNumber
        {
            get
            {
                return m_TelNumber == null ? string.Empty : m_TelNumber;
            }
            set
            {
                m_TelNumber = value;
            }
        }

        public string FaxNumber
        {
            get
            {
                return m_FaxNumber == null ? string.Empty : m_FaxNumber;
            }
            set
            {
                m_FaxNumber = value;
            }
        }

        public string Web
        {
            get
            {
                return m_Web == null ? string.Empty : m_Web;
            }
            set
            {
                m_Web = value;
            }
        }

        public string eMail
        {
            get
            {
                return m_eMail == null ? string.Empty : m_eMail;
            }
            set
            {
                m_eMail = value;
            }
        }
        public string DataBase
        {
            get
            {
                // Setting DataBase to null makes this getter return "" and not the startup-folder
                // default; only a new instance restores that default.
                return m_DataBase == null ? string.Empty : m_DataBase;
            }
            set
            {
                m_DataBase = value;
            }
        }
        /// <summary>
        /// MemberwiseClone copies each string reference, and strings are immutable, so setting a
        /// property on the copy leaves the original unchanged; callers must cast the result back to
        /// ClinetConfig.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
