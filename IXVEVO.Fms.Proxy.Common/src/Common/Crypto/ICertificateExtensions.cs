namespace IXVEVO.Fms.Proxy.Common.Crypto
{
    using System.Collections.Generic;
    using System.Security.Cryptography.X509Certificates;

    using IXVEVO.Fms.Common.Utility;

    /// <summary>
    /// Certificate inspection behind an interface so that it can be replaced in tests.
    /// </summary>
    public interface ICertificateExtensions
    {
        /// <summary>
        /// Returns the http-based locations of the certificate's issuer certificates.
        /// </summary>
        /// <param name="certificate">The certificate being processed</param>
        /// <returns>An enumeration that contains certificate authority locations (possibly empty); found in the certificate's extensions</returns>
        IEnumerable<System.Uri> GetIssuerCertificateHttpAcquisitionUris(X509Certificate2 certificate);

        /// <summary>
        /// Only http-based CRL locations are returned; the result may be empty.
        /// </summary>
        IEnumerable<System.Uri> GetCertificateRevocationListUris(X509Certificate2 certificate);
 
        /// <summary>
        /// Reports whether the certificate is a root certificate authority certificate.
        /// </summary>
        bool IsRootCertificateAuthorityCertificate(X509Certificate2 certificate);

        string GetCertificateName(X509Certificate2 certificate);

        /// <summary>
        /// Returns the certificate's serial number as text.
        /// </summary>
        string GetCertificateSerialNumber(X509Certificate2 certificate);

        /// <summary>
        /// Combines the certificate name and serial number into one string.
        /// </summary>
        string GetCertificateNameAndSerialNumber(X509Certificate2 certificate);
        
        /// <summary>
        /// Gets the certificate chain length when built out of a validating store.
        /// </summary>
        int GetCertificateChainLength(X509Certificate2 certificate, IEnumerable<X509Certificate2> extraStoreCertificates);
    }
}
