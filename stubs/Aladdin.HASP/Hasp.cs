// Stand-in for the HASP HL key runtime: the key is a device that isn't here. Only the members
// that HASPHLService calls. No key is ever attached: Login and Update answer HaspNotFound, nothing
// answers StatusOk, and session and file calls on a Hasp that is not logged in answer NotLoggedIn.
namespace Aladdin.HASP
{
    public enum HaspStatus
    {
        StatusOk = 0,
        NotLoggedIn = 1,
        HaspNotFound = 7,
        SystemError = 500
    }

    public enum FeatureOptions
    {
        Default = 0,
        NotRemote = 1
    }

    public enum HaspFiles
    {
        Main = 0
    }

    /// <summary>
    /// A feature to log in to; with no key attached, its number and options change no answer.
    /// </summary>
    public class HaspFeature
    {
        public static HaspFeature ProgNumDefault
        {
            get { return new HaspFeature(); }
        }

        public static HaspFeature FromProgNum(int progNum)
        {
            return new HaspFeature();
        }

        public void SetOptions(FeatureOptions add, FeatureOptions remove)
        {
        }
    }

    public class Hasp
    {
        public const string UpdateInfo = "<haspformat format=\"updateinfo\"/>";

        public Hasp(HaspFeature feature)
        {
        }

        public HaspStatus Login(string vendorCode)
        {
            return HaspStatus.HaspNotFound;
        }

        public bool IsLoggedIn()
        {
            return false;
        }

        public HaspStatus Logout()
        {
            return HaspStatus.NotLoggedIn;
        }

        public HaspStatus GetSessionInfo(string format, ref string info)
        {
            return HaspStatus.NotLoggedIn;
        }

        public HaspFile GetFile(HaspFiles fileId)
        {
            return new HaspFile();
        }

        public static HaspStatus Update(string updateData, ref string acknowledgeData)
        {
            return HaspStatus.HaspNotFound;
        }
    }

    /// <summary>
    /// A file of a key that is not logged in: every call answers NotLoggedIn.
    /// </summary>
    public class HaspFile
    {
        public int FilePos;

        public HaspStatus FileSize(ref int size)
        {
            return HaspStatus.NotLoggedIn;
        }

        public HaspStatus Read(ref byte value)
        {
            return HaspStatus.NotLoggedIn;
        }

        public HaspStatus Write(byte value)
        {
            return HaspStatus.NotLoggedIn;
        }
    }
}
