namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    using System;

    /// <summary>
    /// An entry of a certificate revocation list.
    /// </summary>
    public class X509CertificateRevocationEntry
    {
        /// <summary>
        /// The serial number of certificate.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// The revocation date.
        /// </summary>
        public DateTime RevocationDate { get; set; }

        /// <summary>
        /// The reason code.
        /// </summary>
        public string ReasonCode { get; set; }
    }
}
