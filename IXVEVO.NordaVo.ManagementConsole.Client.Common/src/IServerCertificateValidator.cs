using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    /// <summary>
    /// Defines a helper class for checking standard X509 certificates.
    /// </summary>
    public interface IServerCertificateValidator
    {
        /// <summary>
        /// Determines whether the certificate has been revoked.
        /// </summary>
        /// <param name="certificateToCheck">The certificate assoicated with the cloud proxy.</param>
        /// <param name="webProxy">The web proxy.</param>
        /// <returns>Returns 'true' if certificate has been revoked and 'false' otherwise.</returns>
         bool HasCertificateBeenRevoked(X509Certificate certificateToCheck, IWebProxy webProxy);
    }
}
