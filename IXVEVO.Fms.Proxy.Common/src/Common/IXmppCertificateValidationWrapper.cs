/*
 * Declares a certificate check that takes the certificate, chain and SSL policy errors plus the
 * XMPP host name and a revocation switch. It returns a bool and passes a ConnectorStatus out for
 * the certificate.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;

    using IXVEVO.Fms.Common.Api.Proxy;

    public interface IXmppCertificateValidationWrapper
    {
        bool ValidateXmppServerCertificateWrapper(
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors,
            string xmppSessionHostName,
            bool checkCertificateRevocations,
            out ConnectorStatus certificateStatus);
    }
}
