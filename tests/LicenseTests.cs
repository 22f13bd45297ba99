/*
 * Checks the licence service with no hardware key attached. Every query that needs the key answers
 * false or an empty string, while calls that request no licence pass.
 */
using ZalmeDor.Core.General;
using ZalmeDor.LicenseManager;
using Xunit;
using HASPHLService = ZalmeDor.License.HASPHLService.HASPHLService;

namespace zenviFen.Tests
{
    /// <summary>
    /// No HASP key is attached, so every check is refused.
    /// </summary>
    public class LicenseTests
    {
        [Fact]
        public void WithoutKey_EveryCheckIsRefused()
        {
            using (HASPHLService service = new HASPHLService())
            {
                service.InitializeService();
                LicenseRequstAtribute request = new LicenseRequstAtribute();
                request.RequestLicense = true;
                request.HASP_ID = 5;

                Assert.False(service.isLicense(request));
                Assert.False(service.CheckHASP_ID(5));
                Assert.False(service.isKeyPresent());
                // Both export overloads give an empty string rather than throwing.
                Assert.Equal(string.Empty, service.Hasap_C2V());
                Assert.Equal(string.Empty, service.Hasap_C2V(new byte[] { 1, 2 }));
            }
            Assert.False(LicenseCheker.isLicenseEx());
        }

        [Fact]
        public void V2C_IsRefused_AndItsArgumentTakesTheStatus()
        {
            string v2c = "<hasp>update</hasp>";
            Assert.False(new HASPHLService().Hasap_V2C(ref v2c));
            // The ref argument is overwritten with the status name.
            Assert.Equal("HaspNotFound", v2c);
        }

        [Fact]
        public void IsLicense_PassesNullOrUnrequestedAttribute()
        {
            HASPHLService service = new HASPHLService();
            service.InitializeService();
            // Only an attribute that asks for a licence is checked, so null or a default attribute
            // is accepted.
            Assert.True(service.isLicense(null));
            Assert.True(service.isLicense(new LicenseRequstAtribute()));
        }
    }
}
