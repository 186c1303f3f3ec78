/*
 * Checks a server certificate for revocation through a web proxy, returns a ValidationResult, and
 * exposes the validator's ConnectorStatus.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;

using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IServerCertificateValidator
    {
        ConnectorStatus Status { get; }

        ValidationResult HasCertificateBeenRevoked(X509Certificate certificateToCheck, IWebProxy webProxy);
    }
}
