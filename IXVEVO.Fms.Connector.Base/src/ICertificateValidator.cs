/*
 * Declares revocation checks for both certificate types, each given a web proxy and a
 * SetConnectorStatus delegate, and the statuses a certificate or file signature check can end in.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.Fms.Connector.Base
{
    public interface ICertificateValidator
    {
        ValidationResult HasCertificateBeenRevoked(X509Certificate certificateToCheck, IWebProxy webProxy,
                SetConnectorStatus SetConnectorStatusDelegate);

        ValidationResult HasCertificateBeenRevoked(X509Certificate2 certificateToCheck, IWebProxy webProxy,
                SetConnectorStatus SetConnectorStatusDelegate);
    }

    public enum CertificateValidationStatus
    {
        NullCertificateToValidate,
        NonexistentFileToValidate,
        SignerCommonNameMismatch,
        NullCertificateChain,
        InvalidHttpWebRequestTypecast,
        SslPolicyError,
        ChainValidationError,
        CryptographicException,
        CertificateCheckingDisabled,
        InvalidCertificateChainLength,
        CertificateNotInStore,
        CertificateRevocationError,
        /// <summary>
        /// ConnectorUpgradeV2WorkHandler goes on with a downloaded installer only on this value.
        /// </summary>
        ValidCertificate
    }
}
