using System;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.Fms.Connector.Monitor.Certificate.X509
{
    internal class X509CertificateWrapper : IX509Certificate
    {
        public X509CertificateWrapper(X509Certificate2 certificate)
        {
            Certificate = certificate;
        }

        /// <summary>
        /// The wrapped certificate stays reachable for code needing the platform type.
        /// </summary>
        public X509Certificate2 Certificate { get; }

        public string Thumbprint => Certificate.Thumbprint;

        public bool HasPrivateKey => Certificate.HasPrivateKey;

        public DateTime NotAfter => Certificate.NotAfter;

        public DateTime NotBefore => Certificate.NotBefore;

        /// <summary>
        /// Returns RawData as the certificate gives it; no copy is made here.
        /// </summary>
        public byte[] ToRawData() => Certificate.RawData;
    }
}
