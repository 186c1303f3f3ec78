namespace IXVEVO.Fms.Proxy.Common
{
    /// <summary>
    /// Values less than <see cref="CertificateValidationStatus.ValidCertificate"/> are failures;
    /// <see cref="CertificateValidationStatus.ValidCertificate"/> means the certificate was validated.
    /// </summary>
    public enum CertificateValidationStatus
    {
        /// <summary>
        /// The certificate to validate was null.
        /// </summary>
        NullCertificateToValidate,
        /// <summary>
        /// The certificate file to validate does not exist.
        /// </summary>
        NonexistentFileToValidate,
        /// <summary>
        /// The subject name of the certificate did not match the expected common name.
        /// </summary>
        SignerCommonNameMismatch,
        /// <summary>
        /// The certificate chain was null.
        /// </summary>
        NullCertificateChain,
        /// <summary>
        /// A http request was made in order to construct a certificate chain, but the request could not be converted to <see cref="System.Net.HttpWebRequest"/>
        /// </summary>
        InvalidHttpWebRequestTypecast,
        /// <summary>
        /// the certificate had issues other than <see cref="System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.PartialChain"/>
        /// </summary>
        SslPolicyError,
        /// <summary>
        /// See: <see cref="System.Security.Cryptography.X509Certificates.X509ChainStatusFlags"/> and <see cref="System.Security.Cryptography.X509Certificates.X509ChainStatus"/>
        /// </summary>
        ChainValidationError,
        /// <summary>
        /// Some kind of cryptography exception was thrown that prevented proper validation.
        /// </summary>
        CryptographicException,
        /// <summary>
        /// the certificate chaining options indicates that it is disabled.
        /// </summary>
        CertificateCheckingDisabled,
        /// <summary>
        /// These values have no descriptions, but they still fall below ValidCertificate, so each
        /// counts as a failure.
        /// </summary>
        InvalidCertificateChainLength,
        CertificateNotInStore,
        CertificateRevocationError,
        /// <summary>
        /// ValidCertificate must stay the last member, because success is tested as not being less
        /// than this value.
        /// </summary>
        ValidCertificate,
    }
}
