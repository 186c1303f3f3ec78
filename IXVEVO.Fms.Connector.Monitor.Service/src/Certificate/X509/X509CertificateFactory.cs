using System;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.Fms.Connector.Monitor.Certificate.X509
{
    internal class X509CertificateFactory : IX509CertificateFactory
    {
        private const string PemHeader = "-----BEGIN CERTIFICATE-----";
        private const string PemFooter = "-----END CERTIFICATE-----";

        /// <summary>
        /// Reads a PEM certificate (RFC 7468); throws ArgumentException when the armour is missing
        /// and FormatException or CryptographicException when the content is not a certificate.
        /// </summary>
        public IX509Certificate CreateFromPem(string pemCertificate)
        {
            var start = pemCertificate?.IndexOf(PemHeader, StringComparison.Ordinal) ?? -1;
            var end = start < 0 ? -1 : pemCertificate.IndexOf(PemFooter, start, StringComparison.Ordinal);
            if (end < 0)
            {
                throw new ArgumentException("The certificate is not PEM encoded.", nameof(pemCertificate));
            }

            var base64 = pemCertificate.Substring(start + PemHeader.Length, end - start - PemHeader.Length);
            return Create(new X509Certificate2(Convert.FromBase64String(base64)));
        }

        public IX509Certificate Create(X509Certificate2 certificate)
        {
            return new X509CertificateWrapper(certificate);
        }
    }
}
