/*
 * Adapts an ICertificateValidator to IServerCertificateValidator and records the connector status
 * that the inner validator reports. HasCertificateBeenRevoked passes a SetConnectorStatus delegate
 * bound to SetConnectorStatusForOverallJacc. Each time the inner validator invokes it, Status is
 * updated, so Status holds the last value reported, or its default before any check.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Proxy.Common;

namespace IXVEVO.Fms.Proxy
{
    public class ServerCertificateValidator : IServerCertificateValidator
    {
        private ICertificateValidator _certificateValidator;
        
        public ConnectorStatus Status { get; private set; }

        public ServerCertificateValidator(ICertificateValidator validator)
        {
            this._certificateValidator = validator;
        }

        public ServerCertificateValidator(ICloudProxyAuditLogger log, IHttpWebRequestFactory webFactory)
        {
            // Builds the default CertificateValidator from the audit logger and request factory,
            // instead of taking one from the caller.
            this._certificateValidator = new CertificateValidator(log, webFactory);
        }

        public void SetConnectorStatusForOverallJacc(ConnectorStatus status)
        {
            this.Status = status;
        }
        
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public ValidationResult HasCertificateBeenRevoked(X509Certificate certificateToCheck, IWebProxy webProxy)
        {
            return this._certificateValidator.HasCertificateBeenRevoked(certificateToCheck, webProxy, new SetConnectorStatus(this.SetConnectorStatusForOverallJacc));
        }
    }
}
