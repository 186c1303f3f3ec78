using System;
using IXVEVO.Fms.Connector.Monitor.Certificate.X509;

namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    public interface ICertificateInstaller
    {
        /// <summary>
        /// Install is Try-style; Uninstall needs only the correlation id.
        /// </summary>
        bool TryInstall(IX509Certificate certificate, Guid correlationId);

        bool Uninstall(Guid correlationId);
    }
}
