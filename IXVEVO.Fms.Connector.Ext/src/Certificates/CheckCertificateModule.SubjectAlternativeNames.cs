using System.Net;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace IXVEVO.Fms.Connector.Ext.Certificates
{
    public partial class CheckCertificateModule
    {
        /// <summary>
        /// The octet string that follows the Subject Alternative Name identifier holds the CSR's
        /// GeneralNames: each IP address among them goes into the CSR's SAN list, as text, for the
        /// match with this machine's addresses. Octet strings of other extensions are skipped.
        /// </summary>
        private void GetSubjectAlternativeNames(DerOctetString octetString)
        {
            if (!subjectIdFound)
            {
                return;
            }

            subjectIdFound = false;
            var names = GeneralNames.GetInstance(Asn1Object.FromByteArray(octetString.GetOctets()));
            foreach (GeneralName name in names.GetNames())
            {
                if (name.TagNo == GeneralName.IPAddress)
                {
                    byte[] address = Asn1OctetString.GetInstance(name.Name).GetOctets();
                    csrAlternativeNames.Add(new IPAddress(address).ToString());
                }
            }
        }
    }
}
