/*
 * Adds trace logging around certificate helpers: extension methods on X509Certificate2 supply the
 * revocation-list URIs, issuer-download URIs and names, and the results are logged and returned
 * unchanged. The root-CA check relies on the basic constraints extension and falls back to the
 * injected ICertificateStore only when that extension is missing. Log lines identify the
 * certificate with GetCertificateNameAndSerialNumber, which calls GetCertificateName and
 * GetCertificateSerialNumber, so each such call also writes their trace lines.
 * GetCertificateChainLength builds an X509Chain with lenient policy flags and reports how many
 * elements it found.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Proxy.Common.Crypto
{
    public class CertificateExtensionsCore : ICertificateExtensions
    {
        // Instrumentation ----------------------------------

        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(CertificateExtensionsCore));
        /// <summary>
        /// Used only by the fallback in IsRootCertificateAuthorityCertificate.
        /// </summary>
        private readonly ICertificateStore m_CertificateStore;

        public CertificateExtensionsCore(ICertificateStore certificateStore)
        {
            Guard.ArgumentNotNull(certificateStore, "certificateStore");
            
            m_CertificateStore = certificateStore;
        }

        public IEnumerable<Uri> GetCertificateRevocationListUris(X509Certificate2 certificate)
        {
            Guard.ArgumentNotNull(certificate, "certificate");
            // The URI list is returned unchanged, null included; logging is the only added
            // behaviour.
            var uris = certificate.GetCertificateRevocationListUris();
            // Built before the checks because every message uses it; building it writes its own
            // name and serial trace lines.
            var certificateIdentifier = GetCertificateNameAndSerialNumber(certificate);
            if(uris == null)
            {
                tracer.InfoMsg("Did not find any Certificate Revocation Uris for Certificate  - the returned list was null");
            }
            else if(!uris.Any())
            {
                tracer.InfoMsg( string.Format(CultureInfo.InvariantCulture, "Did not find any Certificate Revocation Uris for Certificate {0} - the returned list was empty", certificateIdentifier));
            }
            else
            {
                foreach (var uri in uris)
                {
                    tracer.InfoMsg( string.Format(CultureInfo.InvariantCulture, "Found a Certificate Revocation Uri at {0} for Certificate {1}", uri, certificateIdentifier));
                }
            }
            return uris;
        }

        public IEnumerable<Uri> GetIssuerCertificateHttpAcquisitionUris(X509Certificate2 certificate)
        {
            Guard.ArgumentNotNull(certificate, "certificate");
            // Same pattern as GetCertificateRevocationListUris: the list is logged by case and
            // returned unchanged.
            var uris = certificate.GetIssuerCertificateHttpAcquisitionUris();
            var certificateIdentifier = GetCertificateNameAndSerialNumber(certificate);
            if (uris == null)
            {
                tracer.InfoMsg("No Certificate Issuer Http locations for certificate " + certificateIdentifier + " - the returned list was null");
            }
            else if (!uris.Any())
            {
                tracer.InfoMsg("No Certificate Issuer Http locations for certificate " + certificateIdentifier + " - the returned list was empty");
            }
            else
            {
                tracer.InfoMsg("Certificate Issuer Http Locations for certificate " + certificateIdentifier + ":");
                foreach (var uri in uris)
                {
                    tracer.InfoMsg(uri.ToString());
                }
            }
            return uris;
        }

        public bool IsRootCertificateAuthorityCertificate(X509Certificate2 certificate)
        {
            Guard.ArgumentNotNull(certificate, "certificate");
            // There are three outcomes: constraints that allow a CA give true; constraints that
            // forbid it give false; no constraints extension means the answer is whether the raw
            // certificate bytes are found in the store.
            var certIsCA = certificate.BasicConstraintsExtensionAllowsForCertificateAuthority();
            
            if (!certIsCA)
            {
                if (certificate.HasBasicConstraintsExtension())
                {
                    tracer.InfoMsg("The Certificate is not allowed to be a root CA certificate due to the value of the Basic Constraints Extension");    
                }
                else
                {
                    tracer.InfoMsg("The certificate did not report itself as being a root certificate and has no basic constraints extension disallowing it from being a root CA. Falling back to checking to see if it is installed in the local store");
                    
                    // Check the Local Store
                    certIsCA = m_CertificateStore.CertificateExistsInStore(certificate.GetRawCertData());
                }
            }
            var certificateIdentifier = GetCertificateNameAndSerialNumber(certificate);
            if (certIsCA)
            {
                tracer.InfoMsg("Certificate " + certificateIdentifier + " is a Root CA Certificate");
            }
            else
            {
                tracer.InfoMsg("Certificate " + certificateIdentifier + " is NOT a Root CA Certificate");
            }

            return certIsCA;
        }

        public string GetCertificateName(X509Certificate2 certificate)
        {
            Guard.ArgumentNotNull(certificate, "certificate");
            var result = certificate.GetCertificateName();
            tracer.InfoMsg("Certificate Name is " + result);

            return result;
        }

        public string GetCertificateSerialNumber(X509Certificate2 certificate)
        {
            Guard.ArgumentNotNull(certificate, "certificate");
            string serialNumber = certificate.SerialNumber;
            if (string.IsNullOrEmpty(serialNumber))
            {
                // A null or empty serial is replaced by descriptive text, so callers never get
                // null or an empty string back.
                serialNumber = "Certificate serial number was null or empty";
            }
            tracer.InfoMsg("Certificate serial number was " + serialNumber);            
            return serialNumber;
        }

        public string GetCertificateNameAndSerialNumber(X509Certificate2 certificate)
        {                        
            // For example, name "A" and serial "01" give "Name: A - SerialNumber: 01"; the null
            // guard is inside GetCertificateName.
            var certSummary = string.Format(CultureInfo.InvariantCulture, "Name: {0} - SerialNumber: {1}", GetCertificateName(certificate), GetCertificateSerialNumber(certificate));
            return certSummary;
        }

        public int GetCertificateChainLength(X509Certificate2 certificate, IEnumerable<X509Certificate2> extraStoreCertificates)
        {
            Guard.ArgumentNotNull(certificate, "certificate");
            // Extra certificates let intermediates that are not installed locally still link into
            // the chain.
            var chain = new X509Chain();
            if (extraStoreCertificates != null)
            {
                chain.ChainPolicy.ExtraStore.AddRange(extraStoreCertificates.ToArray());    
            }

            // No revocation lookups are made, and AllFlags ignores validation errors such as
            // expiry or an unknown root, so the result of Build is not used and only the number of
            // elements found matters.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck; // we don't care about that
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
            chain.Build(certificate);
            // A leaf, one intermediate and a root give 3; a chain that stops early counts only the
            // elements it reached.
            var chainLength = chain.ChainElements.Count;
            var certificateIdentifier = GetCertificateNameAndSerialNumber(certificate);
            tracer.InfoMsg("Chain Length for Certificate "+ certificateIdentifier + " was " + chainLength);
            return chainLength;
        }
    }
}
