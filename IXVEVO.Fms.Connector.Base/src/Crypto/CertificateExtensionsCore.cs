using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base.Crypto
{
    /// <summary>
    /// Wrapper for existing dotnet X509Certificate extension methods
    /// </summary>
    public class CertificateExtensionsCore : ICertificateExtensions
    {
        private readonly ICertificateStore m_CertificateStore;
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(CertificateExtensionsCore));

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="certificateStore"></param>
        public CertificateExtensionsCore(ICertificateStore certificateStore)
        {
            Guard.ArgumentNotNull(certificateStore, "certificateStore");
            m_CertificateStore = certificateStore;
        }

        #region ICertificateExtensions Members

        /// <summary>
        /// Gets the Crl Uris for the given certificate
        /// </summary>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public IEnumerable<Uri> GetCertificateRevocationListUris(X509Certificate2 certificate)
        {
            Guard.ArgumentNotNull(certificate, "certificate");
            // Null and empty results are kept distinct and returned unchanged, so callers must
            // handle a null sequence.
            IEnumerable<Uri> uris = X509Certificate2ExtensionMethods.GetCertificateRevocationListUris(certificate);

            // Building this string calls GetCertificateName and GetCertificateSerialNumber, and
            // each of those emits its own trace line.
            string certNameAndSerialNumber = this.GetCertificateNameAndSerialNumber(certificate);
            if (uris == null)
            {
                tracer.InfoMsg("Did not find any Certificate Revocation Uris for Certificate  - the returned list was null");
            }
            else if (!uris.Any())
            {
                tracer.InfoMsg("Did not find any Certificate Revocation Uris for Certificate " + certNameAndSerialNumber + " - the returned list was empty");
            }
            else
            {
                // The sequence is enumerated by Any, again here, and again by the caller. A
                // deferred sequence is re-evaluated each time.
                foreach (Uri uri in uris)
                {
                    tracer.InfoMsg("Found a Certificate Revocation Uri at " + uri + " for Certificate " + certNameAndSerialNumber);
                }
            }

            return uris;
        }

        /// <summary>
        /// Gets the Issuer Certificate Http Acquisition Uris
        /// </summary>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public IEnumerable<Uri> GetIssuerCertificateHttpAcquisitionUris(X509Certificate2 certificate)
        {
            Guard.ArgumentNotNull(certificate, "certificate");

            // Null and empty results are both returned as they are; only the log message differs.
            IEnumerable<Uri> uris = X509Certificate2ExtensionMethods.GetIssuerCertificateHttpAcquisitionUris(certificate);
            string certNameAndSerialNumber = this.GetCertificateNameAndSerialNumber(certificate);

            if (uris == null)
            {
                tracer.InfoMsg("No Certificate Issuer Http locations for certificate " + certNameAndSerialNumber + " - the returned list was null");
            }
            else if (!uris.Any())
            {
                tracer.InfoMsg("No Certificate Issuer Http locations for certificate " + certNameAndSerialNumber + " - the returned list was empty");
            }
            else
            {
                tracer.InfoMsg("Certificate Issuer Http Locations for certificate " + certNameAndSerialNumber + ":");
                foreach (Uri uri in uris)
                {
                    tracer.InfoMsg(uri.ToString());
                }
            }

            return uris;
        }


        /// <summary>
        /// Returns true if the certificate is considered to be a self signed (root) certificate, false otherwise
        /// </summary>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public bool IsRootCertificateAuthorityCertificate(X509Certificate2 certificate)
        {
            Guard.ArgumentNotNull(certificate, "certificate");

            // Determine if it is a CA Root certificate by examining the BasicConstraints extension.
            bool isRootCaCertificate = X509Certificate2ExtensionMethods.BasicConstraintsExtensionAllowsForCertificateAuthority(certificate);
            // The decision runs in order. A CA-permitting BasicConstraints extension gives true. A
            // present extension that does not permit a CA gives a final false. Only a missing
            // extension leads to the store lookup.
            if (!isRootCaCertificate)
            {
                // An extra check
                if (certificate.HasBasicConstraintsExtension())
                {
                    // The store is not consulted in this branch, so the answer stays false even if
                    // the certificate is installed.
                    tracer.InfoMsg("The Certificate is not allowed to be a root CA certificate due to the value of the Basic Constraints Extension");
                }
				else
				{
                    // Do another final check against the store it use directly
                    tracer.InfoMsg("The certificate did not report itself as being a root certificate and has no basic constraints extension disallowing it from being a root CA. Falling back to checking to see if it is installed in the local store");
                    // The raw certificate bytes are checked against the Root stores. A
                    // cryptographic error there yields false.
                    isRootCaCertificate = m_CertificateStore.CertificateExistsInStore(certificate.GetRawCertData());    
				}
            }

            // This string is built only for the log lines below and does not affect the result.
            string certNameAndSerialNumber = GetCertificateNameAndSerialNumber(certificate);
            if (isRootCaCertificate)
            {
                tracer.InfoMsg("Certificate " + certNameAndSerialNumber + " is a Root CA Certificate");
            }
            else
            {
                tracer.InfoMsg("Certificate " + certNameAndSerialNumber + " is NOT a Root CA Certificate");
            }

            return isRootCaCertificate;
        }

        /// <summary>
        /// Gets the Certificate name
        /// </summary>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public string GetCertificateName(X509Certificate2 certificate)
        {
            Guard.ArgumentNotNull(certificate, "certificate");

            string name = certificate.GetCertificateName();
            tracer.InfoMsg("Certificate Name is " + name);

            return name;
        }

        /// <summary>
        /// Gets a string representation of the certificate serial number, or a suitable replacement if there is not one
        /// </summary>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public string GetCertificateSerialNumber(X509Certificate2 certificate)
        {
            Guard.ArgumentNotNull(certificate, "certificate");

            string serialNumber = certificate.SerialNumber;
            // A placeholder text replaces a missing serial, so this method never returns null or
            // empty. Callers that compare serials may receive this text.
            if (string.IsNullOrEmpty(serialNumber))
            {
                serialNumber = "Certificate serial number was null or empty";
            }

            tracer.InfoMsg("Certificate serial number was " + serialNumber);
            return serialNumber;
        }

        /// <summary>
        /// Gets a string representation of the certificate serial number and  other broad certificate attributes
        /// </summary>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public string GetCertificateNameAndSerialNumber(X509Certificate2 certificate)
        {
            // Invariant culture keeps the format stable. For example, name "Root" and serial "01"
            // give "Name: Root - SerialNumber: 01".
            return string.Format(CultureInfo.InvariantCulture, "Name: {0} - SerialNumber: {1}", this.GetCertificateName(certificate), this.GetCertificateSerialNumber(certificate));
        }

        /// <summary>
        /// Gets the X509 chain lenth for a particular certificate optionally using additional certificates in the store
        /// </summary>
        /// <param name="certificate"></param>
        /// <param name="extraStoreCertificates"></param>
        /// <returns></returns>
        public int GetCertificateChainLength(X509Certificate2 certificate, IEnumerable<X509Certificate2> extraStoreCertificates)
        {
            Guard.ArgumentNotNull(certificate, "certificate");

            // Build our X509 chain
            X509Chain chain = new X509Chain();

            // Check to see if the caller wants to use extra store certificates
            if (extraStoreCertificates != null)
            {
                // ExtraStore adds certificates the chain engine may use besides the system stores.
                // ToArray enumerates the caller's sequence once.
                chain.ChainPolicy.ExtraStore.AddRange(extraStoreCertificates.ToArray());
            }

            // Revocation is not checked, so unreachable CRL endpoints do not change the result.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            // AllFlags ignores every verification error, and the bool returned by Build is not
            // used. The count reflects however far the chain was built.
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
            chain.Build(certificate);

            // How many elements?
            int chainLength = chain.ChainElements.Count;
            string certInfo = GetCertificateNameAndSerialNumber(certificate);
            tracer.InfoMsg("Chain Length for Certificate " + certInfo + " was " + chainLength);

            return chainLength;
        }

        #endregion
    }
}
