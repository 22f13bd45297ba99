/*
 * An exception whose message says the user has no license to run the named program, or "this
 * program!" by default.
 */
using System;

namespace ZalmeDor.License
{
    public class LicenseException: Exception
    {
        static string STR_LICENSE_EXPIRED = "Sorry, but you don't have license to run {0}\nFor licensing information visit:\n http://www.vendor.example";

        public LicenseException()
            : base(string.Format(STR_LICENSE_EXPIRED, "this program!"))
        {

        }

        public LicenseException(string msg)
            : base(string.Format(STR_LICENSE_EXPIRED, msg))
        {

        }
    }
}
