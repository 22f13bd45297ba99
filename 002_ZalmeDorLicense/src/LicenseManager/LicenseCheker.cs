using System;

namespace ZalmeDor.LicenseManager
{
    public class LicenseCheker
    {
        /// <summary>
        /// Whether the HASP key is present, asked of an initialised HASPHLService; any error
        /// answers no.
        /// </summary>
        public static bool isLicenseEx()
        {
            try
            {
                using (ZalmeDor.License.HASPHLService.HASPHLService service = new ZalmeDor.License.HASPHLService.HASPHLService())
                {
                    service.InitializeService();
                    return service.isKeyPresent();
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
