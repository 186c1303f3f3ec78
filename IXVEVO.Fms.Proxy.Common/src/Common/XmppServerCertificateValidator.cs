namespace IXVEVO.Fms.Proxy.Common
{
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;

    /// <summary>
    /// Checks the XMPP server's certificate as the Proxy checks its REST server's: any SSL policy error makes it
    /// InvalidCertificate; with revocation checks on, a missing certificate is InvalidCertificate and a revoked one
    /// gives the server certificate validator's status. A good certificate leaves the Proxy logging in.
    /// </summary>
    public class XmppServerCertificateValidator : IXmppServerCertificateValidator
    {
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(XmppServerCertificateValidator));
        private readonly IServerCertificateValidator serverCertificateValidator;
        private readonly ICloudProxyInfo proxyInfo;

        public XmppServerCertificateValidator(IServerCertificateValidator serverCertificateValidator, ICloudProxyInfo proxyInfo)
        {
            Guard.ArgumentNotNull(serverCertificateValidator, "serverCertificateValidator");
            Guard.ArgumentNotNull(proxyInfo, "proxyInfo");
            this.serverCertificateValidator = serverCertificateValidator;
            this.proxyInfo = proxyInfo;
        }

        public ConnectorStatus ValidateXmppServerCertificate(X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors, bool checkCertificateRevocations)
        {
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                tracer.ErrorMsg("TROUBLESHOOTING FAIL - XMPP Certificate - Invalid Certificate: " + sslPolicyErrors);
                return ConnectorStatus.InvalidCertificate;
            }

            if (checkCertificateRevocations)
            {
                if (certificate == null)
                {
                    tracer.ErrorMsg("TROUBLESHOOTING FAIL - XMPP Certificate - Certificate is NULL");
                    return ConnectorStatus.InvalidCertificate;
                }

                if (!this.serverCertificateValidator.HasCertificateBeenRevoked(certificate, this.proxyInfo.WebProxy).Result)
                {
                    tracer.ErrorMsg("TROUBLESHOOTING FAIL - XMPP Certificate - Certificate failed CRL validation");
                    return this.serverCertificateValidator.Status;
                }
            }

            tracer.InfoMsg("TROUBLESHOOTING PASS - XMPP Certificate - Valid Certificate");
            return ConnectorStatus.XmppLoggingIn;
        }
    }
}
