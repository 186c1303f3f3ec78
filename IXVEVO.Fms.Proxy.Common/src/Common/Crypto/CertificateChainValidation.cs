namespace IXVEVO.Fms.Proxy.Common.Crypto
{
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Provides information on how good the validation result was
    /// </summary>
    public class ExtraStoreChainValidationResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether the certificate being validatedis considered valid
        /// </summary>
        public bool IsCertificateValid { get; set; }

        /// <summary>
        /// Gets or sets the state of the chain
        /// </summary>
        public X509Chain ValidationChain { get; set; }
    }


    /// <summary>
    /// This class contains functionalities that are used by the CertificateRevocationCheckCore class. With the functionalities
    /// abstracted here, it makes testing together different components much easier as we can stub out individual and complex functionalities
    /// that test times are kept very low.
    /// </summary>
    public class CertificateChainValidationCore : ICertificateChainValidation
    {
        private const long s_MaxCrlContentBytes = 1024 * 1024 * 64; // 64 M

        // the minumum length of a valid certificate chain
        // not including the terminal certificate itself
        // the terminal certificate is the certificate
        // that is to be verified. If it is the root
        // authority's certificate, then the chain length
        // is still allowed to be 0
        private const int s_MinCertificateChainLength = 2;

        private readonly ICrlCacheManagement m_CrlCache;
        private readonly ICertificateChainWebRequest m_CertificateChainWebRequest;
        private readonly ICertificateExtensions m_CertificateExtensions;
        private readonly IX509ChainOperations m_ChainOperations;
        private readonly ICertificateValidator m_certificateValidator;

        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(CertificateChainValidationCore));

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateChainValidationCore" /> class.
        /// </summary>
        /// <param name="crlCacheManagement">The crl cache management class to use</param>
        /// <param name="certificateWebRequest">The web request class that wraps retrieving certificates from urls</param>
        /// <param name="certificateExtensions">The certificate extensions utility class</param>
        /// <param name="chainOperations">A utility class that wraps chain operation functions for use in testing </param>
        /// <param name="certificateValidator">An instance of a certificate validator that allows for inspecting certificates for revocation</param>
        public CertificateChainValidationCore(
            ICrlCacheManagement crlCacheManagement,
            ICertificateChainWebRequest certificateWebRequest,
            ICertificateExtensions certificateExtensions,
            IX509ChainOperations chainOperations,
            ICertificateValidator certificateValidator) 
        {
            Guard.ArgumentNotNull(crlCacheManagement, "crlCacheManagement");
            Guard.ArgumentNotNull(certificateWebRequest, "certificateWebRequest");
            Guard.ArgumentNotNull(certificateExtensions, "certificateExtensions");
            Guard.ArgumentNotNull(chainOperations, "chainOperations");
            Guard.ArgumentNotNull(certificateValidator, "certificateValidator");

            this.m_CrlCache = crlCacheManagement;
            this.m_CertificateChainWebRequest = certificateWebRequest;
            this.m_CertificateExtensions = certificateExtensions;
            this.m_ChainOperations = chainOperations;
            this.m_certificateValidator = certificateValidator;
        }

        /// <summary>
        /// Does a simple check on the certificate chain length
        /// </summary>
        /// <param name="certificate">The certificate to validate chain length on</param>
        /// <param name="extraStoreCertificates">The extra store certificates that are considered to also be valid (such as fiddler CA certificate)</param>
        /// <returns>True, if the certificate chain length appears valid</returns>
        public bool ValidateCertificateChainLength(X509Certificate2 certificate, IEnumerable<X509Certificate2> extraStoreCertificates)
        {
            Guard.ArgumentNotNull(certificate, "certificate");

            int chainLength = this.m_CertificateExtensions.GetCertificateChainLength(certificate, extraStoreCertificates);

            // trace for children certificates
            var certName = this.m_CertificateExtensions.GetCertificateNameAndSerialNumber(certificate);
            tracer.InfoMsg("Chain Length for Certificate " + certName + " was " + chainLength);

            // check for root certificate. The only valid chain length the root
            // has is 0. Any other length is invalid
            if (this.m_CertificateExtensions.IsRootCertificateAuthorityCertificate(certificate))
            {
                // A root is accepted whatever length was computed above. For a root, that length
                // is only traced.
                tracer.InfoMsg("Certificate [{0}] was a Root Certificate Authority Certificate. By definition, the chain length is OK");
                return true;
            }

            // By the constant's comment, a chain of leaf, intermediate and root has length 2 and
            // passes. A leaf issued directly by a root has length 1 and fails.
            if (chainLength >= s_MinCertificateChainLength)
            {
                tracer.InfoMsg("Certificate Chain Length is allowable");
                return true;
            }
            else
            {
                tracer.ErrorMsg("Certificate Chain Length is not valid");
                return false;
            }
        }

        /// <summary>
        /// Attempts to aquire the missing certificates from a certificate chain
        /// </summary>
        /// <param name="certificate">The terminal certificate from which to acquire the rest of the chain</param>
        /// <param name="proxy">The web proxy to use while attempting to communicate outside of the current network</param>
        /// <returns>A list of the certificates that make up the chain, excluding the terminal certificate</returns>
        public IEnumerable<X509Certificate2> AcquireCertificateChain(X509Certificate2 certificate, IWebProxy proxy)
        {
            Guard.ArgumentNotNull(certificate, "certificate");
            
            IEnumerable<X509Certificate2> certificateChain = new List<X509Certificate2>();
            certificateChain = this.InternalAcquireCertificateChain(certificate, proxy);
            return certificateChain;
        }

        /// <summary>
        /// Validates the certificate chain. This is an extra check that is added after validation of the source certificate chain has been performed
        /// </summary>
        /// <param name="chain">The chain that is to be validated</param>
        /// <param name="proxy">The proxy to use when communicating with the outside world</param>
        /// <returns>True, if the chain appears valid</returns>
        public bool ValidateCertificateChain(X509Chain chain, IWebProxy proxy)
        {
            Guard.ArgumentNotNull(chain, "chain");

            // Every element is checked even after a failure, so the trace lists each failing
            // certificate with its messages.
            bool isChainValid = true;
            foreach (var chainElement in chain.ChainElements)
            {
                if (chainElement.Certificate != null)
                {
                    // No status delegate is passed, so these per-element checks never change the
                    // connector status.
                    ValidationResult result = this.m_certificateValidator.HasCertificateBeenRevoked(chainElement.Certificate, proxy, null);
                    if (!result.Result)
                    {
                        isChainValid = false;

                        var certName = this.m_CertificateExtensions.GetCertificateNameAndSerialNumber(chainElement.Certificate);
                        if (certName == null)
                        {
                            certName = "null certificate name";
                        }

                        foreach (string info in result.ErrorMessages)
                        {
                            if (info != null)
                            {
                                tracer.ErrorMsg("Chain Validation Error in " + certName + " certificate. Validation result error was " + info);
                            }
                        }
                    }
                }
                else
                {
                    //// this should never happen, but good to check for if it does, 
                    //// we didn't check for revocation
                    isChainValid = false;
                    tracer.ErrorMsg("Null Chain Element certificate detected");
                }
            }

            return isChainValid;
        }

        /// <summary>
        /// Validates the certificate using the extra store
        /// </summary>
        /// <param name="certificateToValidate">The certificate that has been chain validated</param>
        /// <param name="originalCertificateChain">The original certificate chain that was used to create the chain</param>
        /// <param name="extraStoreCertificates">The certificates that are considered to also be valid (such as the fiddler root certificate)</param>
        /// <returns>The validation result from the operation</returns>
        public ExtraStoreChainValidationResult ValidateCertificateUsingExtraStore(X509Certificate2 certificateToValidate, X509Chain originalCertificateChain, IEnumerable<X509Certificate2> extraStoreCertificates)
        {
            Guard.ArgumentNotNull(certificateToValidate, "certificateToValidate");
            Guard.ArgumentNotNull(originalCertificateChain, "originalCertificateChain");
            
            // A fresh chain is built, and the original chain passed in is only read for its flags.
            var newChain = new X509Chain();
            // Revocation is left out of this rebuild. ValidateCertificateChain checks revocation
            // per element through the configured proxy.
            newChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            // Flags come from the original chain, so the rebuild allows exactly what the first
            // build allowed.
            newChain.ChainPolicy.VerificationFlags = this.m_ChainOperations.GetVerificationFlags(originalCertificateChain);

            // With a null or empty extra store, the rebuild uses only the system stores.
            if (extraStoreCertificates != null && extraStoreCertificates.Any())
            {
                // The sequence is materialized, so the count that is traced and the certificates
                // that are added are the same set.
                var extraCertificateList = new List<X509Certificate2>(extraStoreCertificates);
                tracer.ErrorMsg("Adding the following " + extraCertificateList.Count + " certificates to the certificate Chain's extra store for validation purposes");
                foreach (var certificate in extraCertificateList)
                {
                    tracer.DebugMsg("***************************************");
                    TraceOutCertificateData(certificate);
                    tracer.ErrorMsg("adding this certificate the the extra store of the original certificate chain");
                    newChain.ChainPolicy.ExtraStore.Add(certificate);
                    tracer.DebugMsg("***************************************");
                }
            }

            tracer.ErrorMsg("attempting to re-validate the certificate using the newly acquired chain");
            bool didValidate = this.m_ChainOperations.Build(newChain, new X509Certificate2(certificateToValidate));
            // The chain is returned even when the build fails, so the caller can read its status.
            var response = new ExtraStoreChainValidationResult() { IsCertificateValid = didValidate, ValidationChain = newChain };
            if (!didValidate)
            {
                tracer.ErrorMsg("The validation of the certificate using the extra store certificates failed");
                this.TraceOutChainStatus(newChain);
            }

            return response;
        }

        /// <summary>
        /// Tests the chain to look for situations that the error might be fixable in
        /// </summary>
        /// <param name="chain">The chain that is to be tested</param>
        /// <returns>True, if it appears likely the third-party store can be used to remedy the problem</returns>
        public bool IsPossiblyCorrectableChainError(X509Chain chain)
        {
            bool foundPartialChainStatusFlag = false;
            var chainList = this.m_ChainOperations.GetChainStatus(chain);
            // A null status array counts as not correctable.
            if (chainList != null)
            {
                tracer.ErrorMsg("chain status in IsPossiblyCorrectableChainError");
                for (int i = 0; i < chainList.Length; i++)
                {
                    var element = chainList[i];
                    tracer.ErrorMsg("Chain Element " + i + " Status was " + element.Status.ToString());
                    // Any PartialChain entry makes the result true, even when other entries report
                    // other errors. A missing issuer is what downloaded or extra-store
                    // certificates could supply.
                    if (element.Status == X509ChainStatusFlags.PartialChain)
                    {
                        tracer.ErrorMsg("detected that the chain status contained a status flag of PartialChain. This is a possibly correctable condition");
                        foundPartialChainStatusFlag = true;
                    }
                }
            }

            return foundPartialChainStatusFlag;
        }

        /// <summary>
        /// Walks issuer URLs upward, adding each certificate before its own issuers. For leaf,
        /// intermediate and root, the result is intermediate then root. Recursion ends when a
        /// certificate has no issuer URLs, none of them yields a parseable certificate, or the
        /// parsed certificate was already seen earlier in the walk.
        /// </summary>
        private IEnumerable<X509Certificate2> InternalAcquireCertificateChain(X509Certificate2 certificate, IWebProxy proxy)
        {
            Guard.ArgumentNotNull(certificate, "certificate");
            return this.InternalAcquireCertificateChain(certificate, proxy, new HashSet<string>(StringComparer.OrdinalIgnoreCase) { certificate.Thumbprint });
        }

        private IEnumerable<X509Certificate2> InternalAcquireCertificateChain(X509Certificate2 certificate, IWebProxy proxy, HashSet<string> visitedThumbprints)
        {
            Guard.ArgumentNotNull(certificate, "certificate");
            var certificateChain = new List<X509Certificate2>();

            var certName = this.m_CertificateExtensions.GetCertificateNameAndSerialNumber(certificate);

            // next go aquire the next certificate in the chain
            var issuerUrls = this.m_CertificateExtensions.GetIssuerCertificateHttpAcquisitionUris(certificate);
            // A null list and an empty list both end here with an empty result. They differ only
            // in the trace.
            if (issuerUrls == null)
            {
                tracer.InfoMsg("Could not obtain certificate issuer URL for certificate " + certName + ". The URL list was null");
            }
            else if (!issuerUrls.Any())
            {
                tracer.InfoMsg("Could not obtain certificate issuer URL for certificate " + certName + ". The URL list was empty");
            }
            else
            {
                foreach (var url in issuerUrls)
                {
                    tracer.InfoMsg("Attempting to obtain issuer certificate from " + url);

                    // get the certificate from the http source
                    byte[] responseAry = null;
                    try
                    {
                        // Null comes back for non-HTTP targets or a missing stream, and
                        // WebException for failed requests. Either way the next URL is tried.
                        responseAry = this.m_CertificateChainWebRequest.GetUriTargetContent(url, proxy);
                    }
                    catch (WebException ex)
                    {
                        tracer.ErrorMsg("Unable to acquire certificate due to web exception being thrown.", ex);
                        responseAry = null;
                    }

                    if (responseAry != null)
                    {
                        tracer.InfoMsg("Data was retrieved from " + url + ". Attempting to convert byte stream into a certificate.");
                        X509Certificate2 acquiredCertificate = null;
                        try
                        {
                            // Bytes that do not parse throw CryptographicException, and the next
                            // URL is tried. Other exception types propagate to the caller.
                            acquiredCertificate = new X509Certificate2(responseAry);
                            if (!visitedThumbprints.Add(acquiredCertificate.Thumbprint))
                            {
                                tracer.InfoMsg("Certificate retrieved from " + url + " was already in the chain. Stopping the chain walk");
                                break;
                            }

                            certificateChain.Add(acquiredCertificate);
                            var acquiredCertificates = new List<X509Certificate2>(this.InternalAcquireCertificateChain(acquiredCertificate, proxy, visitedThumbprints));
                            certificateChain.AddRange(acquiredCertificates);
                            // Stops at the first URL whose content parses. That certificate's
                            // issuers were already collected by the recursive call.
                            break; // don't need to go through any more urls in this list
                        }
                        catch (System.Security.Cryptography.CryptographicException ex)
                        {
                            tracer.InfoMsg("Data Retrieved from " + url + " did not result in a valid X509Certificate2 object", ex);
                        }
                    }
                    else
                    {
                        tracer.ErrorMsg("Return content from " + url + " resulted in a null byte array");
                    }
                }
            }

            return certificateChain;
        }

        // get CRL from the web and wrap it in an X509CertificateRevocationList object
        private X509CertificateRevocationList GetCrlFromUri(Uri crlUri, IWebProxy proxy)
        {
            Guard.ArgumentNotNull(crlUri, "crlUri");

            //  download CRL data
            // check the cache first to see if we have a CRL already
            byte[] crlBytes = this.m_CrlCache.GetCrlFromCache(crlUri.ToString());
            if (crlBytes == null)
            {
                tracer.DebugMsg("did not find a cached crl for the uri " + crlUri.ToString() + ". Going and getting one");

                try
                {
                    crlBytes = this.m_CertificateChainWebRequest.GetUriTargetContent(crlUri, proxy);
                    tracer.InfoMsg("Adding the certificate revocation List from " + crlUri.ToString() + " to our certificate revocation list cache");
                    this.m_CrlCache.AddCrlToCache(crlUri.ToString(), crlBytes);
                }
                catch (WebException webEx)
                {
                    tracer.InfoMsg("Received an error attempting to download crl", webEx);
                    // The exception is rewrapped as InvalidOperationException, the same type
                    // CertificateValidator throws for a bad CRL download.
                    throw new InvalidOperationException(webEx.Message, webEx);
                }
            }
            else
            {
                tracer.DebugMsg("using cached Crl");
            }

            return new X509CertificateRevocationList(crlBytes);
        }

        private void TraceOutCertificateData(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                tracer.ErrorMsg("The certificate passed in to TraceOutCertificateData was null");
                return;
            }

            string serialNumber = this.m_CertificateExtensions.GetCertificateNameAndSerialNumber(certificate);
            tracer.InfoMsg("Certificate Serial Number that was validated: " + serialNumber);
        }

        private void TraceOutChainStatus(X509Chain chain)
        {
            if (chain == null)
            {
                tracer.ErrorMsg("chain object passed into TraceOutChainStatus was null");
                return;
            }

            var chainStatusArray = this.m_ChainOperations.GetChainStatus(chain);
            if (chainStatusArray != null)
            {
                tracer.ErrorMsg("Begin Chain Status and StatusInformation Logging");
                foreach (var chainStatus in chainStatusArray)
                {
                    tracer.ErrorMsg("Begin logging item in chain status");
                    string statusName = "null or empty";
                    if (!String.IsNullOrEmpty(chainStatus.Status.ToString()))
                    {
                        statusName = chainStatus.Status.ToString();
                    }

                    tracer.ErrorMsg("Status: " + statusName);

                    string statusInformation = "null or empty";
                    // StatusInformation can be empty, and the placeholder keeps each trace line
                    // complete.
                    if (!string.IsNullOrEmpty(chainStatus.StatusInformation))
                    {
                        statusInformation = chainStatus.StatusInformation;
                    }

                    tracer.ErrorMsg("Status Information: " + statusInformation);
                    tracer.ErrorMsg("End logging item in chain status");
                }

                tracer.ErrorMsg("End Chain Status and StatusInformation Logging");
            }
            else
            {
                tracer.ErrorMsg("Could not get the chain Status");
            }
        }
    }
}
