using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using Mono.Security;

using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// Helpers that read CRL distribution, issuer-access and basic-constraint data from
    /// certificates.
    /// </summary>
    public static class X509Certificate2ExtensionMethods
    {
        public static Uri[] GetCertificateRevocationListUris(this X509Certificate2 certificate)
        {
            certificate.ArgumentNotNull("certificate");
            List<Uri> crlUris = new List<Uri>();

            //2.5.29.31 is the OID for the CDP Extension
            X509Extension crlExtension = certificate.Extensions.Cast<X509Extension>().Where(ex => ex.Oid.Value == NativeMethods.szOID_CRL_DIST_POINT).FirstOrDefault();
            if (crlExtension != null)
            {
                crlUris.AddRange(crlExtension.GetCertificateRevocationListUris());
            }

            return crlUris.ToArray();
        }

        /// <summary>
        /// Retrieves the URIs to the certificateRevocationList if any are present
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static Uri[] GetCertificateRevocationListUris(this X509Extension @extension)
        {
            @extension.ArgumentNotNull("extension");

            List<Uri> urls = new List<Uri>();

            String extensionValue = @extension.Format(true);
            IEnumerable<string> uriLines = extensionValue.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Where(s => s.Trim().StartsWith("URL=", StringComparison.OrdinalIgnoreCase));
            foreach (String currUrlLine in uriLines)
            {
                // Splits only on the first '=', so a URL that itself contains '=' stays whole.
                String[] components = currUrlLine.Split(new char[] { '=' }, 2);
                // Keeps only http and https URLs. LDAP and file URLs are skipped.
                if (components[1].StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    Uri crlUri = new Uri(components[1]);
                    urls.Add(crlUri);
                }
            }

            return urls.ToArray();
        }

        public static string GetCertificateName(this X509Certificate2 certificate)
        {
            certificate.ArgumentNotNull("certificate");

            // This fallback text is returned when the subject is empty or missing.
            String certName = "null or empty subject name in certificate";

            // Subject name should never be null or empty but we are checking for "bad" CA's.
            X500DistinguishedName subjectName = certificate.SubjectName;
            if (subjectName != null)
            {
                String subjectNameString = subjectName.Name;
                if (!String.IsNullOrEmpty(subjectNameString))
                {
                    certName = subjectNameString;
                }
            }

            return certName;
        }

        public static Boolean HasBasicConstraintsExtension(this X509Certificate2 certificate)
        {
            certificate.ArgumentNotNull("certificate");

            //2.5.29.19 is the OID for the BasicConstraints Extension
            X509Extension basicConstraintsExtension = certificate.Extensions.Cast<X509Extension>().Where(ex => ex.Oid.Value == "2.5.29.19").FirstOrDefault();

            // True only if the framework returned the typed basic-constraints extension for this
            // OID.
            if (basicConstraintsExtension != null && basicConstraintsExtension is X509BasicConstraintsExtension)
            {
                return true;
            }

            return false;
        }

        public static Boolean BasicConstraintsExtensionAllowsForCertificateAuthority(this X509Certificate2 certificate)
        {
            certificate.ArgumentNotNull("certificate");

            //2.5.29.19 is the OID for the BasicConstraints Extension
            X509Extension basicConstraintsExtension = certificate.Extensions.Cast<X509Extension>().Where(ex => ex.Oid.Value == "2.5.29.19").FirstOrDefault();

            if (basicConstraintsExtension != null)
            {
                X509BasicConstraintsExtension bce = basicConstraintsExtension as X509BasicConstraintsExtension;
                return (bce != null && bce.CertificateAuthority);
            }

            return false;
        }

        /// <summary>
        /// Retrieves the HTTP URIs of the issuer certificates from the Authority Information Access extension.
        /// </summary>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public static IEnumerable<Uri> GetIssuerCertificateHttpAcquisitionUris(this X509Certificate2 certificate)
        {
            // https://msdn.microsoft.com/en-us/library/windows/desktop/ms677767(v=vs.85).aspx
            // Certified Authority Issuers similar to CDP except for Issuer's certificates instead of CRL distribution
            // This extension is optional and used for cross certification process. A certificate could have multiple 
            // certificate Issuer URI's https://tools.ietf.org/html/rfc2459#section-4.2.2.1
            certificate.ArgumentNotNull("certificate");

            List<Uri> issuerCertUris = new List<Uri>(0);
            X509Extension aiaExtension = certificate.Extensions.Cast<X509Extension>().Where(ex => ex.Oid.Value == NativeMethods.szOID_AUTHORITY_INFO_ACCESS).FirstOrDefault();
            if (aiaExtension == null)
            {
                return issuerCertUris;
            }

            // Reads the AccessDescription sequences (tag 48, SEQUENCE) from the extension's raw
            // encoding.
            ASN1 ext = new ASN1(aiaExtension.RawData);
            List<ASN1> seqList = new List<ASN1>(0);
            for (int i = 0, end = ext.Count; i < end; ++i)
            {
                ASN1 innerSeq = ext.Element(i, 48);

                if (innerSeq != null)
                {
                    seqList.Add(innerSeq);
                }
            }

            // Following http://www.alvestrand.no/objectid/1.3.6.1.5.5.7.1.html
            byte[] aaOid = new byte[] { 0x06, 0x08, 0x2b, 0x06, 0x01, 0x05, 0x05, 0x07, 0x30, 0x02 };
            foreach (ASN1 seq in seqList)
            {
                ASN1 seqId = seq.Element(0, 6);
                // Keeps only the entries whose encoded method OID matches these bytes exactly.
                if (seqId != null && seqId.Equals(aaOid))
                {
                    // Tag 0x86 is a context-specific URI. Entries that are not absolute http or
                    // https URIs are ignored.
                    ASN1 seqUrl = seq.Element(1, 0x86);

                    Uri uri;
                    if (seqUrl != null && Uri.TryCreate(Encoding.ASCII.GetString(seqUrl.Value), UriKind.Absolute, out uri) && uri.Scheme.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        issuerCertUris.Add(uri);
                    }
                }
            }

            return issuerCertUris;
        }
    }
}
