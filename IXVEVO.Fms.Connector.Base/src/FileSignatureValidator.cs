/*
 * Decides whether a signed file may be trusted and returns a CertificateValidationStatus instead
 * of throwing for expected failures. ValidateFileDigitalSignature first honours a signed bypass
 * file. It then extracts the signer certificate, requires one of two fixed common names in its
 * subject, and hands the certificate to VerifyCertificateChain. That method builds the chain
 * through the injected chain operations. When the first build fails, it asks the injected chain
 * validation service to fetch missing certificates and revalidate, then checks chain length and,
 * when configured, revocation. The bypass decision and the revocation setting are each computed
 * once per instance and cached in nullable fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base.Crypto;

namespace IXVEVO.Fms.Connector.Base
{
    public class FileSignatureValidator : IFileSignatureValidator
    {
        private const StoreName s_StoreName = StoreName.CertificateAuthority;
        private const StoreLocation s_StoreLocation = StoreLocation.CurrentUser;
        /// <summary>
        /// Ignores only certificates that are expired or not yet valid. This set lacks
        /// AllowUnknownCertificateAuthority, which decides whether the chain length check in
        /// VerifyCertificateChain runs.
        /// </summary>
        private X509VerificationFlags VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(FileSignatureValidator));


        /// <summary>
        /// Null means the bypass file has not been checked yet. Once NoSigsFileExists sets it, the
        /// answer holds for the life of this instance, so adding or removing the file later does
        /// not change it.
        /// </summary>
        private bool? noSigsFile = null;
        /// <summary>
        /// Cached lazily like noSigsFile. CheckCertificateRevocations fills it from the config file
        /// on first use.
        /// </summary>
        private bool? checkCertificateRevocations = null;
        private readonly IConfigFile configFile;
        private readonly IX509ChainOperations m_X509ChainOperations;
        private readonly ICertificateChainValidation m_CertificateChainValidation;
        private readonly System.Net.IWebProxy m_WebProxy;

        public FileSignatureValidator(IConfigFile configFile, ICloudProxyInfo cpInfo, ICertificateChainValidation certificateChainValidation,
                                      IX509ChainOperations chainOperations)
        {
            // Every dependency is required, so a null argument fails here rather than at first
            // use.
            Guard.ArgumentNotNull(configFile, "configFile");
            Guard.ArgumentNotNull(cpInfo, "cpInfo");
            Guard.ArgumentNotNull(certificateChainValidation, "certificateChainValidation");
            Guard.ArgumentNotNull(chainOperations, "chainOperations");

            this.configFile = configFile;

            m_CertificateChainValidation = certificateChainValidation;
            m_X509ChainOperations = chainOperations;

            m_X509ChainOperations.ToString(); // noop 
            // Only the proxy is kept from cpInfo; it is passed on to chain acquisition and to the
            // revocation check.
            m_WebProxy = cpInfo.WebProxy;
        }
        
        /// <summary>
        /// Checks for existance of a NoSigs.txt file in the dynamic config directory
        /// If the file exists and is considered valid it signals that certificate/file 
        /// validation should NOT take place
        /// </summary>
        /// <returns></returns>
        private bool NoSigsFileExists()
        {
            if (!noSigsFile.HasValue)
            {
                // The bypass file is looked up in the dynamic config directory. It only counts if
                // it is itself signed by an accepted signer whose chain verifies.
                var file = DirectoryFinder.GetDynamicConfigDirectory("NoSigs.txt.hpc");
                if (File.Exists(file))
                {
                    try
                    {
                        // On Mono, true is returned before anything is cached, so every call
                        // repeats the file lookup and skips signature checks.
                        if (OSPlatform.IsMono()) return true;
                        // Throws CryptographicException when the file carries no usable signature;
                        // the catch below turns that into "no bypass".
                        var cert = X509Certificate.CreateFromSignedFile(file);
                        var cert2 = new X509Certificate2(cert);

                        // ensure signature file is signed by IXVEVO (a CA)
                        if (CertificateSignedByHP(cert2) && VerifyCertificateChain(cert2) == CertificateValidationStatus.ValidCertificate)
                        {
                            noSigsFile = true;
                        }
                        else
                        {
                            noSigsFile = false;
                        }
                    }
                    catch (System.Security.Cryptography.CryptographicException e)
                    {
                        tracer.ErrorMsg("NoSigs File is not signed", e);
                        noSigsFile = false;
                    }
                }
                else
                {
                    noSigsFile = false;
                }
            }

            // A result from an earlier call is returned without touching the file system again.
            return noSigsFile.Value;
        }

        /// <summary>
        /// Checks the config file for the value of CheckCertificateRevocations.
        /// If the key/value pair doesn't exist defaults to true. 
        /// </summary>
        /// <returns></returns>
        private bool CheckCertificateRevocations()
        {
            if (!checkCertificateRevocations.HasValue)
            {
                // A missing key defaults to "True". The stored value must equal "True" ignoring
                // case, so "TRUE" enables the checks while "yes" or "1" disables them.
                var value = configFile.GetConfigItem("CheckCertificateRevocations", Boolean.TrueString);
                checkCertificateRevocations = value.Equals(Boolean.TrueString, StringComparison.OrdinalIgnoreCase);
            }
            return checkCertificateRevocations.Value;
        }

        /// <summary>
        /// Checks the digital signature embedded in the file in pathAndFile to ensure
        /// the digital signature is valid with regards to a certificate retrieved from 
        /// the underlying system. 
        /// </summary>
        /// <param name="pathAndFile"></param>
        /// <returns></returns>
        public CertificateValidationStatus ValidateFileDigitalSignature(string pathAndFile)
        {
            Guard.ArgumentNotNullOrEmpty(pathAndFile, "pathAndFile");
            
            // do NOT validate file signatures in the presence of a valid NoSigs.txt file
            // this is typically the case when creating firwmare packages - we do not want enforcement of signatures 
            // to take place.
            if (NoSigsFileExists())
            {
                tracer.DebugMsg("Not validating file signature because a NoSigs.txt file was found.");
                return CertificateValidationStatus.ValidCertificate;
            }

            if (!File.Exists(pathAndFile))
            {
                tracer.ErrorMsg("The file " + pathAndFile + " could not be found.");
                return CertificateValidationStatus.NonexistentFileToValidate;
            }

            X509Certificate2 cert;
            try
            {
                // Extracts the signer certificate from the file's embedded signature. An unsigned
                // file yields the CryptographicException status rather than an exception.
                cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(pathAndFile));
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                tracer.ErrorMsg("The file " + pathAndFile + " could not generate a valid X509Certificate class. Exception: " + e.Message);
                return CertificateValidationStatus.CryptographicException;
            }

            // The subject-name check comes before chain building, so chains are only built for
            // certificates carrying an accepted common name.
            if (!CertificateSignedByHP(cert))
                return CertificateValidationStatus.SignerCommonNameMismatch;

            return VerifyCertificateChain(cert);
        }

        /// <summary>
        /// Returns ValidCertificate only when all of these pass: the first chain build succeeds or
        /// is corrected with acquired certificates, the chain length check passes, and revocation,
        /// if enabled, succeeds. Each failure maps to its own status.
        /// </summary>
        private CertificateValidationStatus VerifyCertificateChain(X509Certificate2 fileCertificate) 
        {
            var chain = new X509Chain();
            // Stays null unless certificates were acquired after a failed first pass. The chain
            // length check receives it either way.
            IEnumerable<X509Certificate2> certificatesInChain = null;
            // Revocation is not checked while building. It is handled separately at the end, and
            // only when CheckCertificateRevocations returns true.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.VerificationFlags = VerificationFlags;



            if (!PerformFirstPassChainValidation(chain, fileCertificate))
            {
                tracer.ErrorMsg("A First Pass Chain Validation Error was detected - this is not necessarily a fatal error yet");
                bool wasAbleToCorrectChainValidationError = false;

                // Correction is attempted only for errors the validation service reports as
                // possibly correctable; any other error leaves the flag false.
                if (m_CertificateChainValidation.IsPossiblyCorrectableChainError(chain))
                {
                    tracer.ErrorMsg("Detected a Possibly Correctable Certificate Chain Error. Attempting to acquire the certificate chain in order to re-validate");
                    // A new X509Certificate2 built from the file certificate is handed over with
                    // the proxy, so acquisition can use the network to fetch the missing
                    // certificates.
                    certificatesInChain = m_CertificateChainValidation.AcquireCertificateChain(new X509Certificate2(fileCertificate), m_WebProxy);
                    if (certificatesInChain != null)
                    {
                        if (certificatesInChain.Any())
                        {
                            tracer.ErrorMsg("Retrieved at least one certificate in the acquired certificate chain. Attempting to re-validate");
                        
                            // The fetched certificates serve as an extra store for a second
                            // validation of the same certificate.
                            ExtraStoreChainValidationResult validationResult =  m_CertificateChainValidation.ValidateCertificateUsingExtraStore(fileCertificate, chain, certificatesInChain);
                            if (validationResult != null)
                            {
                                if (validationResult.IsCertificateValid)
                                {
                                    wasAbleToCorrectChainValidationError = validationResult.IsCertificateValid;
                                    // On success, the revalidated chain replaces the original, so
                                    // the later revocation check inspects the chain that passed.
                                    chain = validationResult.ValidationChain;
                                }
                            }
                        }
                        else
                        {
                            tracer.ErrorMsg("Did not receive any certificates when attempting to acquire the certificate chain. Will not attempt to revalidate");

                        }
                    }
                }

                // Reached for every first-pass failure that was not corrected. That covers an
                // uncorrectable error, a null or empty acquisition, a null result, or a result
                // that is not valid.
                if (! wasAbleToCorrectChainValidationError)
                {
                    tracer.ErrorMsg("Did not detect a way to correct the SSL Policy Error. Reporting Chain Validation Error");                    
                    return CertificateValidationStatus.ChainValidationError;
                }

            }

            // The bitwise test asks whether AllowUnknownCertificateAuthority is among the flags.
            // With the field's initial value it is not, so the length check runs.
            if ( (VerificationFlags & X509VerificationFlags.AllowUnknownCertificateAuthority) != X509VerificationFlags.AllowUnknownCertificateAuthority )
            {
               if (! m_CertificateChainValidation.ValidateCertificateChainLength(fileCertificate, certificatesInChain))
               {
                    tracer.ErrorMsg("Chain Length was invalid for certificate - failing validation");
                   return CertificateValidationStatus.InvalidCertificateChainLength;
               }
            }

            // The && short-circuits, so the validation service is not asked about revocation when
            // the setting is off.
            if (CheckCertificateRevocations() && !m_CertificateChainValidation.ValidateCertificateChain(chain, m_WebProxy))
            {
                return CertificateValidationStatus.ChainValidationError;
            }

            return CertificateValidationStatus.ValidCertificate;
        }

        /// <summary>
        /// Returns the result of one Build under the field's flags. On failure it also logs a
        /// diagnostic sweep that reuses the same chain object.
        /// </summary>
        private bool PerformFirstPassChainValidation(X509Chain chain, X509Certificate2 certificate)
        {
            var temp = m_X509ChainOperations.Build(chain, certificate);

            if (!temp)
            {
                tracer.ErrorMsg("First pass certificate chain validation failed with verification flags flags set to " + VerificationFlags);
                tracer.InfoMsg("The failure will be reported. We will now iterate through the possible validation flags to see if we can identify why the failure took place");

                // this is used for internal diagnostic purposes only - it just outputs diagnostic info
                TraceChainValidationWithAllOptions(chain, certificate);
                
                tracer.ErrorMsg("Chain validation Failed");
            }

            return temp;
        }

        /// <summary>
        /// Logs pass or fail for a widening set of verification flags to hint at which flag the
        /// first pass lacked. Its own results are never returned, but it leaves the chain's policy
        /// flags and last build state changed, and the caller goes on to inspect that same chain.
        /// </summary>
        private void TraceChainValidationWithAllOptions(X509Chain chain, X509Certificate2 certificate)
        {
            // Enum.GetValues yields the values in ascending numeric order, starting with NoFlag,
            // so each step adds the next larger flag.
            var verificationFlags = Enum.GetValues(typeof(X509VerificationFlags)).Cast<X509VerificationFlags>();

            var debugInfoInstructions = Environment.NewLine +
            "****************************************************************************************" + Environment.NewLine +
            "* Results for chain validation using other verification flags." + Environment.NewLine +
            "* Each iteration below gets progressively more permissive on its validation rules." + Environment.NewLine +
            "* Look for the first instance of a PASS instead of a fail." + Environment.NewLine +
            "* The newest validation flag added to that iteration was likely the flag that caused the origianl validation to fail (by it's omission) " + Environment.NewLine +
            "* For example. Consider the following log:" + Environment.NewLine +
            "* Chain Validation Failed with Validation Flags set to [NoFlag]" + Environment.NewLine +
            "* Chain Validation Failed with Validation Flags set to [IgnoreNotTimeValid]" + Environment.NewLine +
            "* Chain Validation Failed with Validation Flags set to [IgnoreNotTimeValid, IgnoreCtlNotTimeValid]" + Environment.NewLine +
            "* Chain Validation Failed with Validation Flags set to [IgnoreNotTimeValid, IgnoreCtlNotTimeValid, IgnoreNotTimeNested]" + Environment.NewLine +
            "* Chain Validation Failed with Validation Flags set to [IgnoreNotTimeValid, IgnoreCtlNotTimeValid, IgnoreNotTimeNested, IgnoreInvalidBasicConstraints]" + Environment.NewLine +
            "* Chain Validation Passed with Validation Flags set to [IgnoreNotTimeValid, IgnoreCtlNotTimeValid, IgnoreNotTimeNested, IgnoreInvalidBasicConstraints, AllowUnknownCertificateAuthority]" + Environment.NewLine +
            "* " + Environment.NewLine +
            "* Note that the newly added permissive rule of \"AllowUnknownCertificateAuthority\" allowed the certificate to pass. That means the original failure was likely due (at least in part)" + Environment.NewLine +
            "* by NOT having this rule - and by having an unknown certificate authority associated with the certificate. " + Environment.NewLine + Environment.NewLine +

            "* By comparing the output below with the output of the ruleset originally used (logged above) it's possible to determine what caused the original certificate validation to take place." + Environment.NewLine + Environment.NewLine + 

            "* NOTE: Even though there may be log statement indicating the chain validation passed - this routine does NOT return chain validation status - it is a debugging routine only" + Environment.NewLine +

            "****************************************************************************************" + Environment.NewLine;

            tracer.InfoMsg(debugInfoInstructions);

            X509VerificationFlags flagsToTest = X509VerificationFlags.NoFlag;
            foreach (var verificationFlag in verificationFlags)
            {
                // Flags accumulate: first NoFlag, then NoFlag|IgnoreNotTimeValid, then that plus
                // IgnoreCtlNotTimeValid, and so on. The first step that passes points to the flag
                // whose absence caused the failure.
                flagsToTest = flagsToTest | verificationFlag;
                chain.ChainPolicy.VerificationFlags = flagsToTest;
                
                if (m_X509ChainOperations.Build(chain, certificate))
                {
                    tracer.InfoMsg("Chain Validation Passed with Validation Flags set to " + flagsToTest);
                }
                else
                {
                    tracer.InfoMsg("Chain Validation Failed with Validation Flags set to " + flagsToTest);
                    
                }
            }
        }

        /// <summary>
        /// Decodes the subject name with one relative distinguished name per line, trims each part,
        /// and requires one part to equal one of the two fixed common-name strings exactly. For a
        /// subject such as "CN=Name, O=Org" the parts are "CN=Name" and "O=Org". A part with any
        /// extra text, such as "CN=Name Ltd", does not match.
        /// </summary>
        private static bool CertificateSignedByHP(X509Certificate2 fileCertificate)
        {
            // The raw name is used only in the warning message. An empty one is replaced with
            // placeholder text so the log line still reads sensibly.
            var subjectName = fileCertificate.SubjectName.Name;
            if (string.IsNullOrEmpty(subjectName))
            {
                tracer.ErrorMsg("subject name of certificate was null or empty");
                subjectName = "subject name was null or empty";
            }
            var searchString = "CN=Velvito-Calmelix";
            var serarchString2 = "CN=IXVEVO Inc.";
            var subjectParts = fileCertificate.SubjectName.Decode(X500DistinguishedNameFlags.UseNewLines)
                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Trim()).ToList();
            if (!(subjectParts.Contains(searchString) || subjectParts.Contains(serarchString2)))
            {
                tracer.WarningMsg("Expected common name search string " + searchString + " or " + serarchString2 + " was not found in certificate's subject name " + subjectName);
                return false;
            }
            return true;
        }
    }
}
