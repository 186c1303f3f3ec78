/*
 * Extension methods that read X.509 certificate extensions: the CRL distribution point URIs, the
 * subject name, the basic constraints, and the issuer certificate URIs from authority information
 * access. The methods that look up an extension do so by OID string with FirstOrDefault, so only
 * the first extension with that OID is read. A missing extension gives an empty result or false
 * rather than an error. CRL URIs come from parsing the extension's formatted text, while issuer
 * URIs come from walking its raw ASN.1 with Mono.Security. Both return only URIs that begin with
 * http.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using IXVEVO.Fms.Common.Utility;
    using Mono.Security;

    public static class X509Certificate2ExtensionMethods
    {
        /// <summary>
        /// A CRL distribution point URI is either an http-based URI or a directory.  Only the http-based URIs
        /// are included in the returned values.
        /// </summary>
        /// <param name="certificate">The certificate object</param>
        /// <returns>An array, possibly empty, of the http-based CRL distribution point URIs.</returns>
        public static Uri[] GetCertificateRevocationListUris(this X509Certificate2 certificate)
        {
            Guard.ArgumentNotNull(certificate, "certificate");
            List<Uri> uriList = new List<Uri>();
            X509Extension extension = certificate.Extensions.Cast<X509Extension>()
                .FirstOrDefault(ex => ex.Oid.Value == "2.5.29.31");
            if (extension != null)
            {
                // The X509Extension overload below does the text parsing.
                uriList.AddRange(GetCertificateRevocationListUris(extension));
            }
            // When the extension is absent the result is an empty array, not null.
            return uriList.ToArray();
        }

        [SuppressMessage("Microsoft.Design", "CA1011", Justification = "Should only extend X509Extension class")]
        public static Uri[] GetCertificateRevocationListUris(this X509Extension extension)
        {
            Guard.ArgumentNotNull(extension, "extension");
            List<Uri> uriList = new List<Uri>();
            // Splitting on Environment.NewLine with RemoveEmptyEntries drops blank lines, and the
            // kept lines are not trimmed, so leading spaces stay in front of URL.
            string[] lines = extension.Format(true).Split(new string[] { Environment.NewLine },
                StringSplitOptions.RemoveEmptyEntries).Where(s => s.Trim().StartsWith("URL=", StringComparison.OrdinalIgnoreCase)).ToArray();
            foreach (string line in lines)
            {
                // Splitting only on the first '=' keeps a URI that itself contains '=' whole.
                string[] split = line.Split(new char[] { '=' }, 2);
                if (split[1].StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    // new Uri throws UriFormatException when the text after URL= is not a valid
                    // URI, and nothing here catches it.
                    var uri = new Uri(split[1]);
                    uriList.Add(uri);
                }
            }
            return uriList.ToArray();
        }

        /// <summary>
        /// Returns the subject distinguished name, or a fixed placeholder text when the subject or
        /// its Name is null or empty, so the result is never null.
        /// </summary>
        public static string GetCertificateName(this X509Certificate2 certificate)
        {
            Guard.ArgumentNotNull(certificate, "certificate");
            string subject = "null or empty subject name in certificate";
            var distinguishedName = certificate.SubjectName;
            if (distinguishedName != null)
            {
                var name = distinguishedName.Name;
                if (!string.IsNullOrEmpty(name))
                {
                    subject = name;
                }
            }
            return subject;
        }

        public static bool HasBasicConstraintsExtension(this X509Certificate2 certificate)
        {
            Guard.ArgumentNotNull(certificate, "certificate");
            X509Extension extension = certificate.Extensions.Cast<X509Extension>()
                .FirstOrDefault(ex => ex.Oid.Value == "2.5.29.19");
            // A false result means either that there is no basic constraints extension or that the
            // one found is not an X509BasicConstraintsExtension.
            return extension != null && extension is X509BasicConstraintsExtension;
        }

        /// <summary>
        /// True only when basic constraints exist and its CA flag is set, so a certificate without
        /// the extension counts as not a CA. The &amp;&amp; chain short-circuits, so the cast runs
        /// only after the is test succeeds.
        /// </summary>
        public static bool BasicConstraintsExtensionAllowsForCertificateAuthority(this X509Certificate2 certificate)
        {
            Guard.ArgumentNotNull(certificate, "certificate");
            X509Extension extension = certificate.Extensions.Cast<X509Extension>()
                .FirstOrDefault(ex => ex.Oid.Value == "2.5.29.19");
            return extension != null &&
                extension is X509BasicConstraintsExtension &&
                ((X509BasicConstraintsExtension)extension).CertificateAuthority;
        }

        /// <summary>
       /// Searches the certificate for the authority information access extension, its http-based URIs if any, and returns those.
       /// </summary>
       /// <returns>An enumeration of URI that this certificate says its chain is accessible through.</returns>
       public static IEnumerable<Uri> GetIssuerCertificateHttpAcquisitionUris(this X509Certificate2 certificate)
       {
            // Reads the authority information access extension, OID 1.3.6.1.5.5.7.1.1. It returns
            // the caIssuers URIs whose scheme starts with http, in the order they appear, and
            // never returns null.
            Guard.ArgumentNotNull(certificate, "certificate");

            List<Uri> uriList = new List<Uri>(0);
           X509Extension extension = certificate.Extensions.Cast<X509Extension>()
                 .FirstOrDefault(ex => ex.Oid.Value == "1.3.6.1.5.5.7.1.1");
           // Without the extension an empty list is returned.
           if (extension == null)
           {
               return uriList;
           }

           // RawData is the DER encoding of an outer SEQUENCE of AccessDescription SEQUENCEs, each
           // holding an access method OID followed by a GeneralName location.
           ASN1 asn1 = new ASN1(extension.RawData);

           // get each sequence within the asn1 data
           List<ASN1> sequences = new List<ASN1>(0);
           // Count is the number of direct children of the outer SEQUENCE. Element(i, 0x30) asks
           // for child i with the SEQUENCE tag, and any child for which it gives null is skipped.
           int total = asn1.Count;
           for (int i = 0; i < total; ++i)
           {
               var elem = asn1.Element(i, 0x30);
               if (elem != null)
               {
                   sequences.Add(elem);
               }
           }

           foreach (var sequence in sequences)
           {
               // The first child of an AccessDescription is its access method OID, tag 0x06.
               var element = sequence.Element(0, 0x06);
               // 1.3.6.1.5.5.7.48.2 (caIssuers access method)
               byte[] oidValue = { 0x06, 0x08, 0x2b, 0x06, 0x01, 0x05, 0x05, 0x07, 0x30, 0x02 };
               // Equals compares against the whole encoding, tag and length bytes included, so
               // only caIssuers descriptions match and other access methods, such as OCSP, are
               // passed over.
               if (element != null && element.Equals(oidValue))
               {
                   // 0x86 is the context-specific tag [6] for uniformResourceIdentifier in a
                   // GeneralName, so any other kind of location leaves uriElement null and is
                   // skipped.
                   var uriElement = sequence.Element(1, 0x86);  // UniformResourceIdentifier
                   if (uriElement != null)
                   {
                       // The URI is an IA5String, so decoding its value bytes as ASCII gives the
                       // text.
                       var uriString = new ASCIIEncoding().GetString(uriElement.Value);
                       Uri uri;
                       // TryCreate with UriKind.Absolute rejects relative or malformed strings
                       // without throwing.
                       var gotUri = Uri.TryCreate(uriString, UriKind.Absolute, out uri);
                       if (gotUri && uri.Scheme.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                       {
                           uriList.Add(uri);
                       }
                   }
               }
           }
           return uriList;
       }
    }
}
