using System;

namespace IXVEVO.Fms.Connector.Monitor.Certificate.X509
{
    public interface IX509Certificate
    {
        string Thumbprint { get; }

        bool HasPrivateKey { get; }

        DateTime NotAfter { get; }

        DateTime NotBefore { get; }

        /// <summary>
        /// Returns the certificate's encoded bytes.
        /// </summary>
        byte[] ToRawData();
    }
}
