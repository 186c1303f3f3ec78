using System;

namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    public interface ICertificateRequestor
    {
        /// <summary>
        /// Returns a new CSR (base64 DER PKCS#10) whose key pair is kept under the correlation id.
        /// </summary>
        string RequestCertificate(Guid correlationId);
    }
}
