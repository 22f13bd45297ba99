/*
 * Keeps one shared Configuration whose constructor loads a ServiceConfig and a ClinetConfig from a
 * single registry key, by reflection over each holder's public properties. A read fills a new
 * holder and swaps it in only after it succeeds. A write stores every property as a string and
 * then keeps the given object as current. Both holders share one key, so a property name found in
 * both types maps to the same registry value.
 */
using System;
using System.Reflection;
using Microsoft.Win32;

namespace zenviFen.Config
{
    /// <summary>
    /// The saved settings, one registry value per property under
    /// HKEY_LOCAL_MACHINE\SOFTWARE\ZalmeDor\zenviFen. A missing key or value keeps the holder's
    /// own default.
    /// </summary>
    public class Configuration
    {
        private static Configuration m_CurentConfiguration = null;

        private ServiceConfig m_ServiceConfig = new ServiceConfig();
        private ClinetConfig m_ClientConfig = new ClinetConfig();

        /// <summary>
        /// REG_STRINGS supplies the two path segments below SOFTWARE.
        /// </summary>
        private static string KEY_NAME = "SOFTWARE\\" + REG_STRINGS.REG_STR_ZalmeDor + "\\" + REG_STRINGS.REG_STR_oXCentali;

        private Configuration()
        {
            ReadServiceConfig();
            ReadClientConfig();
        }

        /// <summary>
        /// One shared instance, which reads the saved settings when it is first made.
        /// </summary>
        public static Configuration CurentConfiguration
        {
            // Built on first read, so the registry is read when a caller first asks for the
            // settings.
            get
            {
                if (m_CurentConfiguration == null)
                    m_CurentConfiguration = new Configuration();
                return m_CurentConfiguration;
            }
        }

        public ServiceConfig ServiceConfig
        {
            get { return m_ServiceConfig; }
        }

        public ClinetConfig ClientConfig
        {
            get { return m_ClientConfig; }
        }

        public void ReadServiceConfig()
        {
            ServiceConfig config = new ServiceConfig();
            Read(config);
            m_ServiceConfig = config;
        }

        public void ReadClientConfig()
        {
            ClinetConfig config = new ClinetConfig();
            Read(config);
            m_ClientConfig = config;
        }

        public void WriteServiceConfig(ServiceConfig config)
        {
            Write(config);
            m_ServiceConfig = config;
        }

        public void WriteClientConfig(ClinetConfig config)
        {
            Write(config);
            m_ClientConfig = config;
        }

        /// <summary>
        /// Each property is looked up by its own name, and properties with no value are left at the
        /// holder's default. A found value, stored as text by Write, goes through
        /// Convert.ChangeType, so "True" becomes a bool and "9600" becomes an int. A value that
        /// cannot convert throws and leaves the holder partly filled; ReadServiceConfig and
        /// ReadClientConfig then never swap it in.
        /// </summary>
        private static void Read(object holder)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KEY_NAME))
            {
                if (key == null)
                    return;
                foreach (PropertyInfo property in holder.GetType().GetProperties())
                {
                    object value = key.GetValue(property.Name);
                    if (value != null)
                        property.SetValue(holder, Convert.ChangeType(value, property.PropertyType), null);
                }
            }
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it under HKEY_LOCAL_MACHINE. Every value is
        /// written as text through ToString. A null property makes that call throw after earlier
        /// properties have already been written.
        /// </summary>
        private static void Write(object holder)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KEY_NAME))
            {
                foreach (PropertyInfo property in holder.GetType().GetProperties())
                {
                    key.SetValue(property.Name, property.GetValue(holder, null).ToString());
                }
            }
        }
    }
}
