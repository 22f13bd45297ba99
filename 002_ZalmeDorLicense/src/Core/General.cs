using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ZalmeDor.Core.General
{
    /// <summary>
    /// The vendor code that HASP logins are given, read from VendorCode.txt beside this assembly.
    /// Without that file the code stays empty.
    /// </summary>
    public class VendorCode
    {
        private static string m_Code = string.Empty;

        public static string Code
        {
            get { return m_Code; }
        }

        public static void ReadVendorCode()
        {
            try
            {
                string file = Path.Combine(Path.GetDirectoryName(typeof(VendorCode).Assembly.Location), "VendorCode.txt");
                m_Code = File.Exists(file) ? File.ReadAllText(file).Trim() : string.Empty;
            }
            catch (Exception)
            {
                m_Code = string.Empty;
            }
        }
    }

    public class API
    {
        [DllImport("user32.dll")]
        public static extern bool BlockInput(bool fBlockIt);
    }

    /// <summary>
    /// Marks code that needs the licence of the HASP feature HASP_ID.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LicenseRequstAtribute : Attribute
    {
        public bool RequestLicense;
        public int HASP_ID;
    }
}
