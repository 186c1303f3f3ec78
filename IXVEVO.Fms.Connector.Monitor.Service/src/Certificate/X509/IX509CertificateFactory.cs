using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.Fms.Connector.Monitor.Certificate.X509
{
    public interface IX509CertificateFactory
    {
        /// <summary>
        /// Two sources: PEM text or an existing platform certificate.
        /// </summary>
        IX509Certificate CreateFromPem(string pemCertificate);

        IX509Certificate Create(X509Certificate2 certificate);
    }
}
