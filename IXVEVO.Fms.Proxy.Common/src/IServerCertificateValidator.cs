/*
 * Declares a server certificate revocation check that returns a ValidationResult and exposes a
 * ConnectorStatus; unlike ICertificateValidator, it takes no status delegate.
 */
namespace IXVEVO.Fms.Proxy
{
    using System.Net;
    using System.Security.Cryptography.X509Certificates;

    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Proxy.Common;

    public interface IServerCertificateValidator
    {
        ConnectorStatus Status { get; }

        ValidationResult HasCertificateBeenRevoked(X509Certificate certificateToCheck, IWebProxy webProxy);

    }
}
