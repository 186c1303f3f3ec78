using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Http;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// Class to provide validation capabilities for X509Certificate2 instances.
    /// </summary>
    public class CertificateValidator : ICertificateValidator
    {
        /// <summary>
        /// One tracer is shared by all instances.
        /// </summary>
        private static ITracer _tracer = InstrumentationFactory.CreateTracer(typeof(CertificateValidator));
        private ICloudProxyAuditLogger _logger;
        private IHttpWebRequestFactory _requestFactory;

        private const string _componentName = "IXVEVO.Fms.Proxy.Common.CertificateValidator";

        /// <summary>
        /// Public Constructor
        /// </summary>
        public CertificateValidator(ICloudProxyAuditLogger logger, IHttpWebRequestFactory requestFactory)
        {
            _logger = logger;
            _requestFactory = requestFactory;
        }

        /// <summary>
        /// Checks to see if the supplied certificate has been revoked.
        /// </summary>
        /// <param name="certificateToCheck">Certificate to check status on</param>
        /// <param name="webProxy">Optional web-proxy for any network overrides</param>
        /// <returns>Result indicating if the certificate can be trusted.</returns>
        public ValidationResult HasCertificateBeenRevoked(X509Certificate certificateToCheck, IWebProxy webProxy, SetConnectorStatus SetConnectorStatusDelegate)
        {
            X509Certificate2 certificate;
            try
            {
                // A certificate that cannot be converted fails validation with status
                // NotInitialized, and no CRL is fetched.
                certificate = new X509Certificate2(certificateToCheck);
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                var setStatusDelegate = SetConnectorStatusDelegate;
                if (setStatusDelegate != null)
                {
                    setStatusDelegate(ConnectorStatus.NotInitialized);
                }

                var errors = new List<string>();
                errors.Add(e.Message);

                _logger.LogError(_componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - HasCertificateBeenRevoked - {0}", e.Message));
                _tracer.ErrorMsg("Invalid certificate", e);

                return new ValidationResult(false, errors);
            }

            // The X509Certificate2 overload sets the final status.
            return this.HasCertificateBeenRevoked(certificate, webProxy, SetConnectorStatusDelegate);
        }

        /// <summary>
        /// Checks to see if the supplied certificate has been revoked.
        /// </summary>
        /// <param name="certificateToCheck">Certificate to check status on</param>
        /// <param name="webProxy">Optional web-proxy for any network overrides</param>
        /// <returns>Result indicating if the certificate can be trusted.</returns>
        public ValidationResult HasCertificateBeenRevoked(X509Certificate2 certificateToCheck, IWebProxy webProxy, SetConnectorStatus SetConnectorStatusDelegate)
        {
            _tracer.DebugMsg("HasCertificateBeenRevoked() -- start");
            var errors = new List<string>();
            // Starts true; only a revocation or an exception clears it.
            bool result = true;

            try
            {
                // Check each CRL URI listed in the certificate in turn.
                foreach (var uri in certificateToCheck.GetCertificateRevocationListUris())
                {
                    _logger.LogInfo(_componentName, string.Format(CultureInfo.InvariantCulture, "HasCertificateBeenRevoked - Checking for CRL at {0}", uri.ToString()));

                    // Each call downloads the list again through webProxy.
                    var currCrl = GetCrlFromUri(uri, webProxy, SetConnectorStatusDelegate);
                    bool revoked = currCrl.ContainsCertificate(certificateToCheck);

                    // There are some CRLs that will contain a pointer to a delta CRL. Here we'll need to check for
                    // that and if we find this type we'll get the the delta CRL and do the same verification.
                    // Otherwise we'll fall into the for-loop and check for the next URI in the list, if any.
                    string sMsg = "Certificate validation failed, certificate contained in CRL";
                    // The delta list is fetched only when the base list does not name the
                    // certificate, and a hit there swaps the message so it names the delta list.
                    if (!revoked && currCrl.HasDeltaCertificateRevocationList)
                    {
                        _logger.LogInfo(_componentName, string.Format(CultureInfo.InvariantCulture, "HasCertificateBeenRevoked - CRL has a Delta CRL at {0}", currCrl.DeltaCertificateRevocationListUri.ToString()));

                        revoked = GetCrlFromUri(currCrl.DeltaCertificateRevocationListUri, webProxy, SetConnectorStatusDelegate).ContainsCertificate(certificateToCheck);
                        sMsg = "Certificate validation failed, certificate contained in Delta CRL";
                    }

                    if (revoked)
                    {
                        var setStatusDelegate = SetConnectorStatusDelegate;
                        if (setStatusDelegate != null)
                        {
                            setStatusDelegate(ConnectorStatus.CertificateRevoked);
                        }

                        // A revocation is logged at info level; the message is also returned in
                        // the result's errors.
                        _logger.LogInfo(_componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - HasCertificateBeenRevoked - {0}", sMsg));
                        errors.Add(sMsg);
                        result = false;
                        // Stop at the first list that names the certificate; later URIs are not
                        // downloaded.
                        break;
                    }
                }

                // Ready is set only when no list named the certificate, so a CertificateRevoked
                // status is never overwritten.
                var setStatusDelegate2 = SetConnectorStatusDelegate;
                if (setStatusDelegate2 != null && result)
                {
                    setStatusDelegate2(ConnectorStatus.Ready);
                }
            }
            catch (Exception oEx)
            {
                var setStatusDelegate = SetConnectorStatusDelegate;
                if (setStatusDelegate != null)
                {
                    setStatusDelegate(ConnectorStatus.NotInitialized);
                }

                result = false;
                errors.Add(oEx.Message);

                _logger.LogError(_componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - HasCertificateBeenRevoked - {0}", oEx.Message));
                _tracer.ErrorMsg("Exception validating server certificate", oEx);
            }

            _tracer.DebugMsg("HasCertificateBeenRevoked() complete.");

            return new ValidationResult(result, errors);
        }

        private X509CertificateRevocationList GetCrlFromUri(Uri currUri, IWebProxy webProxy, SetConnectorStatus SetConnectorStatusDelegate)
        {
            var currRequest = this._requestFactory.CreateRequest(currUri);
            currRequest.Proxy = webProxy;
            var currResponse = currRequest.GetResponse();
            // Any status other than OK throws, so the caller's catch turns it into a failed
            // validation.
            if (currResponse.StatusCode != HttpStatusCode.OK)
            {
                string sMsg = string.Format(CultureInfo.InvariantCulture, "Did not get status code OK from Web download, got {0}", currResponse.StatusCode);
                var setStatusDelegate = SetConnectorStatusDelegate;
                if (setStatusDelegate != null)
                {
                    setStatusDelegate(ConnectorStatus.NotInitialized);
                }

                throw new InvalidOperationException(sMsg);
            }

            return new X509CertificateRevocationList(currResponse.ContentBytes());
        }
    }
}
