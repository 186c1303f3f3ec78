/*
 * Plain data for one revoked certificate, filled from a native CRL entry by
 * X509CertificateRevocationList.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.Fms.Connector.Base
{
    public class X509CertificateRevocationEntry
    {
        public String SerialNumber { get; set; }

        public DateTime RevocationDate { get; set; }

        public String ReasonCode { get; set; }
    }
}
