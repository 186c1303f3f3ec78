using System;

namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    public interface ICertificateValidator
    {
        string RetrieveInstalledCertificateThumbprint();

        /// <summary>
        /// Checks the installed certificate; the method below checks PEM text.
        /// </summary>
        CertificateState ValidateInstalledCertificate(Guid correlationId);

        CertificateState ValidateCertificate(Guid correlationId, string pemCertificate);
    }
}
