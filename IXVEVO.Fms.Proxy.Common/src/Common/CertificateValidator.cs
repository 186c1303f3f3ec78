namespace IXVEVO.Fms.Proxy.Common
{
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Http;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using System.Diagnostics.CodeAnalysis;
    /// <summary>
    /// Checks revocation by downloading each CRL directly through the given proxy on every call.
    /// This class keeps no cache of its own.
    /// </summary>
    public class CertificateValidator : ICertificateValidator
    {
        private const string _componentName = "IXVEVO.Fms.Proxy.Common.CertificateValidator";
        private static ITracer _tracer = InstrumentationFactory.CreateTracer(typeof(CertificateValidator));
        private ICloudProxyAuditLogger _logger;
        private IHttpWebRequestFactory _requestFactory;
        /// <param name="logger">Uses the ICloudProxyAuditLogger to log operation details.</param>
        /// <param name="requestFactory">Uses the IHttpWebRequestFactory to allow downloading CRLs.</param>
        public CertificateValidator(ICloudProxyAuditLogger logger, IHttpWebRequestFactory requestFactory)
        {
            this._logger = logger;
            this._requestFactory = requestFactory;
        }

        /// <summary>
        /// Checks if a certificate has been revoked
        /// </summary>
        /// <param name="certificateToCheck">The System.Security.Cryptography.X509Certificates.X509Certificate certificate to check the revoked status for</param>
        /// <param name="webProxy">The configured embedded proxy to be used for certificate revocation list downloads</param>
        /// <param name="setConnectorStatusDelegate">The action to be taken if there is error with the connection</param>
        /// <returns>Returns a Validation Result class indicating if the certificate has been revoked or not</returns>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Set")]
        public ValidationResult HasCertificateBeenRevoked(X509Certificate certificateToCheck, IWebProxy webProxy, SetConnectorStatus SetConnectorStatusDelegate)
        {
            X509Certificate2 currCert;

            try
            {
                // The conversion may throw CryptographicException for data that is not a usable
                // certificate. In that case the result is Failed and a false result holding the
                // exception message, and no CRL lookup is made.
                currCert = new X509Certificate2(certificateToCheck);
            }
            catch (System.Security.Cryptography.CryptographicException excp)
            {
                // mark agent status as failed
                if (SetConnectorStatusDelegate != null)
                {
                    SetConnectorStatusDelegate(ConnectorStatus.Failed);
                }

                List<string> responseMessages = new List<string>();
                responseMessages.Add(excp.Message);

                _logger.LogError(_componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - HasCertificateBeenRevoked - {0}", excp.Message));
                _tracer.ErrorMsg("Invalid certificate", excp);
                return new ValidationResult(false, responseMessages);
            }
            // Connector status handling continues in the X509Certificate2 overload, which first
            // reports Checking.
            return HasCertificateBeenRevoked(currCert, webProxy, SetConnectorStatusDelegate);
        }

        /// <summary>
        /// Checks if a certificate has been revoked
        /// </summary>
        /// <param name="certificateToCheck">The X509Certificate2 certificate to check the revoked status for</param>
        /// <param name="webProxy">The configured embedded proxy to be used for certificate revocation list downloads</param>
        /// <param name="setConnectorStatusDelegate">The action to be taken if there is error with the connection.</param>
        /// <returns>Returns a Validation Result class indicating if the certificate has been revoked or not </returns>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Set")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public ValidationResult HasCertificateBeenRevoked(X509Certificate2 certificateToCheck, IWebProxy webProxy, SetConnectorStatus SetConnectorStatusDelegate)
        {
            _tracer.DebugMsg("HasCertificateBeenRevoked() -- start");

            // set agent status to sending validation results
            if (SetConnectorStatusDelegate != null)
            {
                // Checking is reported before any download. On success no later status is set
                // here, so Checking stays the last status this method reports.
                SetConnectorStatusDelegate(ConnectorStatus.Checking);
            }

            // last chance for revocation, check against any provided crls
            List<string> responseMessages = new List<string>();
            // The result starts as not revoked. A certificate with no CRL URIs, or one absent from
            // every CRL, passes.
            bool responseValue = true;
            try
            {
                foreach (Uri currUri in certificateToCheck.GetCertificateRevocationListUris())
                {
                    _logger.LogInfo(_componentName, string.Format(CultureInfo.InvariantCulture, "HasCertificateBeenRevoked - Checking for CRL at {0}", currUri.ToString()));

                    // A failed download or a non-OK status throws out of the loop into the catch
                    // below. One unreachable CRL therefore fails the whole check, even if the
                    // other CRLs were fine.
                    X509CertificateRevocationList crl = GetCrlFromUri(currUri, webProxy, SetConnectorStatusDelegate);

                    // check if the certificate is contained within the CRL
                    bool certificatecontainedInCrl = crl.ContainsCertificate(certificateToCheck);
                    string reasonForRevocation = "Certificate validation failed, certificate contained in CRL";

                    // The delta CRL is fetched only when the base CRL does not list the
                    // certificate. A hit in the base CRL already decides the result.
                    if (certificatecontainedInCrl == false && crl.HasDeltaCertificateRevocationList == true)
                    {
                        _logger.LogInfo(_componentName, string.Format(CultureInfo.InvariantCulture, "HasCertificateBeenRevoked - CRL has a Delta CRL at {0}", crl.DeltaCertificateRevocationListUri.ToString()));

                        X509CertificateRevocationList deltaCrl = GetCrlFromUri(crl.DeltaCertificateRevocationListUri, webProxy, SetConnectorStatusDelegate);
                        
                        // check if the certificate is contained within the Delta CRL
                        certificatecontainedInCrl = deltaCrl.ContainsCertificate(certificateToCheck);
                        reasonForRevocation = "Certificate validation failed, certificate contained in Delta CRL";
                    }

                    // if the certificate is contained within the CRL or Delta CRL, fail the revocation check
                    if (certificatecontainedInCrl == true)
                    {
                        // mark agent status as failed
                        if (SetConnectorStatusDelegate != null)
                        {
                            SetConnectorStatusDelegate(ConnectorStatus.CertificateInvalid);
                        }

                        _logger.LogInfo(_componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - HasCertificateBeenRevoked - {0}", reasonForRevocation));

                        responseMessages.Add(reasonForRevocation);
                        responseValue = false;
                        // The first CRL that lists the certificate ends the loop, and later URIs
                        // are not fetched.
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // mark agent status as failed
                if (SetConnectorStatusDelegate != null)
                {
                    // Errors report Failed rather than CertificateInvalid. This keeps a check that
                    // could not finish distinct from a revoked certificate.
                    SetConnectorStatusDelegate(ConnectorStatus.Failed);
                }

                responseValue = false;

                responseMessages.Add(e.Message);

                _logger.LogError(_componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - HasCertificateBeenRevoked - {0}", e.Message));
                _tracer.ErrorMsg("Exception validating server certificate", e);
            }
            _tracer.DebugMsg("HasCertificateBeenRevoked() complete.");
            return new ValidationResult(responseValue, responseMessages);
        }

        // get CRL from the web and wrap it in an X509CertificateRevocationList object
        private X509CertificateRevocationList GetCrlFromUri(Uri currUri, IWebProxy webProxy, SetConnectorStatus SetConnectorStatusDelegate)
        {
            //  download CRL data
            IHttpWebRequestWrapper request = _requestFactory.CreateRequest(currUri);
            // CRL requests go through the configured proxy. A null proxy is passed on to the
            // request as it is.
            request.Proxy = webProxy;
            IHttpWebResponseWrapper response = request.GetResponse();

            //  did we actually get CRL data back
            if (response.StatusCode != HttpStatusCode.OK)
            {
                string message = String.Format(CultureInfo.InvariantCulture, "Did not get status code OK from Web download, got {0}", response.StatusCode);

                // mark agent status as failed
                if (SetConnectorStatusDelegate != null)
                {
                    // Failed is reported here, and reported again by the caller's catch when this
                    // exception reaches it.
                    SetConnectorStatusDelegate(ConnectorStatus.Failed);
                }

                // The caller catches this, so a non-OK CRL download becomes a false result rather
                // than an escaping exception.
                throw new InvalidOperationException(message);
            }

            return new X509CertificateRevocationList(response.ContentBytes());
        }
    }
}
