namespace IXVEVO.Fms.Proxy.Common.Crypto
{
    using System.Collections.Generic;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Refines X509Chain for certificate chain validation.
    /// </summary>
    public interface ICertificateChainValidation
    {
        /// <summary>
        /// Checks the chain length of the certificate against its basic constraints.
        /// </summary>
        bool ValidateCertificateChainLength(X509Certificate2 certificate, IEnumerable<X509Certificate2> extraStoreCertificates);

        /// <summary>
        /// Acquires the issuer certificates from the locations the certificate names.
        /// </summary>
        IEnumerable<X509Certificate2> AcquireCertificateChain(X509Certificate2 certificate, System.Net.IWebProxy proxy);

        /// <summary>
        /// Traverses the chain, checking issuers to see if they are parents.
        /// </summary>
        /// <param name="chain">The chain that was built.</param>
        /// <returns>Returns true if the chain is valid, false otherwise.</returns>
        bool ValidateCertificateChain(X509Chain chain, IWebProxy proxy);

        /// <summary>
        /// Validates the certificate, searching the extra store certificates for a better chain.
        /// </summary>
        ExtraStoreChainValidationResult ValidateCertificateUsingExtraStore(
            X509Certificate2 certificateToValidate, 
            X509Chain originalCertificateChain, 
            IEnumerable<X509Certificate2> extraStoreCertificates);

        /// <summary>
        /// Details on http://msdn.microsoft.com/en-us/library/system.security.cryptography.x509certificates.x509chain(v=vs.110).aspx
        /// </summary>
        bool IsPossiblyCorrectableChainError(X509Chain chain);
    }
}
