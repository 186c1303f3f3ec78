namespace IXVEVO.Fms.Common.Utility
{
    using System;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Reads names out of certificates.
    /// </summary>
    public static class CertificateHelper
    {
        private const string SubjectAlternativeNameOid = "2.5.29.17";

        /// <summary>The DNS names of the certificate's subject alternative name extension (none when it has none).</summary>
        public static string[] GetCertificateDnsNamesFromSan(X509Certificate certificate)
        {
            Guard.ArgumentNotNull(certificate, "certificate");
            // Copying into X509Certificate2 gives access to the Extensions list.
            var extension = new X509Certificate2(certificate).Extensions.Cast<X509Extension>().FirstOrDefault(e => e.Oid.Value == SubjectAlternativeNameOid);
            if (extension == null)
            {
                return new string[0];
            }

            // Format(false) puts all entries on one line separated by commas, so both ',' and '\n'
            // are split on. An entry reads "DNS Name=x" or "DNS:x", and the text after the first
            // '=' or ':' is kept.
            return extension.Format(false).Split(new[] { ',', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Trim())
                .Where(part => part.StartsWith("DNS", StringComparison.OrdinalIgnoreCase))
                .Select(part => part.Substring(part.IndexOfAny(new[] { '=', ':' }) + 1).Trim())
                .ToArray();
        }
    }
}
