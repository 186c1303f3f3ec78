/*
 * Declares a revocation check offered in two overloads, one taking an X509Certificate and one an
 * X509Certificate2. Each returns a ValidationResult and is handed the web proxy and a
 * SetConnectorStatus delegate.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    using System.Diagnostics.CodeAnalysis;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using IXVEVO.Fms.Proxy.Common.Crypto;

    public interface ICertificateValidator
    {
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Set")]
        ValidationResult HasCertificateBeenRevoked(
            X509Certificate certificateToCheck,
            IWebProxy webProxy,
            SetConnectorStatus SetConnectorStatusDelegate);

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Set")]
        ValidationResult HasCertificateBeenRevoked(X509Certificate2 certificateToCheck, IWebProxy webProxy, SetConnectorStatus SetConnectorStatusDelegate);
    }
}
