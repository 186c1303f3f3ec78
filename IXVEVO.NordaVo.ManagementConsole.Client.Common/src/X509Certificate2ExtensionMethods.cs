namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Certificate's extension methods.
    /// </summary>
    public static class X509Certificate2ExtensionMethods
    {
        /// <summary>
        /// Gets the uris of the certificate revocation list from certificate.
        /// </summary>
        /// <param name="certificate">The certificate to be used.</param>
        /// <returns>The uris of the certificate revocation list.</returns>
        public static Uri[] GetCertificateRevocationListUris(this X509Certificate2 certificate)
        {
            var uriList = new List<Uri>();

            var cdpExtension = certificate.Extensions.Cast<X509Extension>().FirstOrDefault(ex => ex.Oid.Value == "2.5.29.31");
            if (cdpExtension != null)
            {
                uriList.AddRange(cdpExtension.GetCertificateRevocationListUris());
            }

            return uriList.ToArray();
        }

        /// <summary>
        /// Gets the uris of the certificate revocation list from extension.
        /// </summary>
        /// <param name="extension">The extension to be used.</param>
        /// <returns>The uris of the certificate revocation list.</returns>
        public static Uri[] GetCertificateRevocationListUris(this X509Extension extension)
        {
            var strings = new List<Uri>();

            // The parse depends on the multi-line text that Format(true) produces, which comes
            // from the platform and is split on Environment.NewLine.
            string[] lines = extension.Format(true).Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines.Where(s => s.Trim().StartsWith("URL=", StringComparison.OrdinalIgnoreCase)))
            {
                // The line is split on every '=', so a URL that contains '=' would be cut off at
                // that point.
                var strArray = line.Split(new char[] { '=' });
                // Only http and https addresses are kept, so LDAP and file distribution points are
                // skipped.
                if (strArray[1].StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    var uri = new Uri(strArray[1]);
                    strings.Add(uri);
                }
            }

            return strings.ToArray();
        }
    }
}
