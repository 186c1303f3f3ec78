/*
 * Declares read-only queries on an X509Certificate2: issuer and revocation-list Uris, a
 * root-authority test, name and serial strings, and chain length.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.Fms.Connector.Base.Crypto
{
    public interface ICertificateExtensions
    {
        IEnumerable<Uri> GetIssuerCertificateHttpAcquisitionUris(X509Certificate2 certificate);

        IEnumerable<Uri> GetCertificateRevocationListUris(X509Certificate2 certificate);

        bool IsRootCertificateAuthorityCertificate(X509Certificate2 certificate);

        string GetCertificateName(X509Certificate2 certificate);

        string GetCertificateSerialNumber(X509Certificate2 certificate);

        string GetCertificateNameAndSerialNumber(X509Certificate2 certificate);

        /// <summary>
        /// Takes the same certificate and extra-store pair as ValidateCertificateChainLength and
        /// returns the length as an int.
        /// </summary>
        int GetCertificateChainLength(X509Certificate2 certificate, IEnumerable<X509Certificate2> extraStoreCertificates);
    }
}
