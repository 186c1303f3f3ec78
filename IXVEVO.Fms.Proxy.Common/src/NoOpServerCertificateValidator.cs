namespace IXVEVO.Fms.Proxy
{
    using System.Collections.Generic;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Proxy.Common;

    /// <summary>
    /// The server certificate check the Proxy registers under Mono, where the CA store and CRL reading it needs are
    /// missing: every certificate passes, so Status is never read on a failure.
    /// </summary>
    public class NoOpServerCertificateValidator : IServerCertificateValidator
    {
        public ConnectorStatus Status
        {
            get { return ConnectorStatus.Online; }
        }

        public ValidationResult HasCertificateBeenRevoked(X509Certificate certificateToCheck, IWebProxy webProxy)
        {
            return new ValidationResult(true, new List<string>());
        }
    }
}
