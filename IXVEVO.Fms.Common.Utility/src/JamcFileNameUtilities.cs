using System;
using System.Configuration;

namespace IXVEVO.Fms.Common.Utility
{
    /// <summary>
    /// Reads the parts of the installer file name (HP_JAMC_Setup_&lt;key&gt;_&lt;code&gt;). The location
    /// code names the cloud address the installer was issued for; the known codes are the
    /// program's appSettings "PublicWebUrl.&lt;code&gt;". An unknown code gives null.
    /// </summary>
    public static class JamcFileNameUtilities
    {
        public static Uri GetPublicWebUrlByPublicWebUrlCode(string publicWebUrlCode)
        {
            if (string.IsNullOrWhiteSpace(publicWebUrlCode))
            {
                return null;
            }

            Uri uri;
            string url = ConfigurationManager.AppSettings["PublicWebUrl." + publicWebUrlCode];
            return Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri : null;
        }
    }
}
