namespace IXVEVO.Fms.Proxy.Common
{
    using System.Collections.Generic;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// The revocation check the Proxy registers under Mono (see NoOpServerCertificateValidator): every certificate
    /// passes and the status delegate is not called.
    /// </summary>
    public class NoOpCertificateValidator : ICertificateValidator
    {
        public ValidationResult HasCertificateBeenRevoked(X509Certificate certificateToCheck, IWebProxy webProxy, SetConnectorStatus SetConnectorStatusDelegate)
        {
            return new ValidationResult(true, new List<string>());
        }

        public ValidationResult HasCertificateBeenRevoked(X509Certificate2 certificateToCheck, IWebProxy webProxy, SetConnectorStatus SetConnectorStatusDelegate)
        {
            return new ValidationResult(true, new List<string>());
        }
    }
}
