/*
 * Declares an XMPP server certificate check that takes the certificate, chain and SSL policy
 * errors plus a revocation switch, and returns a ConnectorStatus rather than a bool.
 */
using System.Security.Cryptography.X509Certificates;
using IXVEVO.Fms.Common.Api.Proxy;
using System.Net.Security;
namespace IXVEVO.Fms.Proxy.Common
{
    public interface IXmppServerCertificateValidator
    {
        ConnectorStatus ValidateXmppServerCertificate(X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors, bool checkCertificateRevocations);
    }
}
