namespace IXVEVO.Fms.Connector.Monitor.Web
{
    using System;
    using System.Net;
    using System.Web.Http;
    using Certificate;
    using Common.Diagnostic;
    using HttpConfiguration;
    using Settings;

    /// <summary>
    /// Checks the installed Connector certificate and asks for a new one when it is missing or invalid.
    /// </summary>
    [RoutePrefix("api/certificateCheck")]
    public class CertificateCheckController : CertificateControllerBase
    {
        private static readonly ITracer CertificateCheckControllerTracer = InstrumentationFactory.CreateTracer(typeof(CertificateCheckController));

        private const string CertificateCheck = "CheckCertificate";

        private readonly ICertificateRequestor itsCertificateRequestor;

        private readonly ISettings itsSettings;

        public CertificateCheckController(ICertificateRequestor certificateRequestor, ICertificateValidator certificateValidator,
            ISettings settings, ITlsPortAssociator tlsPortAssociator)
            : base(certificateValidator, settings, tlsPortAssociator)
        {
            this.itsCertificateRequestor = certificateRequestor;
            this.itsSettings = settings;
        }

        protected override string Name => "CertificateCheckController";

        protected override ITracer Tracer => CertificateCheckControllerTracer;

        /// <summary>
        /// Answers 200 when the installed certificate is valid and bound to the Jamc port (binding it when it is not),
        /// 201 with a new CSR ({correlationId, csr}) when no valid certificate is installed (expired key pairs of earlier
        /// CSRs are purged first), 400 for a bad request,
        /// 409 while a certificate is being installed and 500 when the check or the CSR fails.
        /// </summary>
        /// <param name="request">The check request with its correlation id.</param>
        /// <returns>The answer for the Connector.</returns>
        [HttpPost]
        [Route("")]
        public IHttpActionResult Post([FromBody] CertificateCheckRequest request)
        {
            ValidationResult requestValidation = this.ValidateRequestData(request);
            if (!requestValidation.IsValid)
            {
                return this.Content(HttpStatusCode.BadRequest, requestValidation.Message);
            }

            if (!System.Threading.Monitor.TryEnter(CertificateControllerBase.CertificateStateLock))
            {
                return this.Content(HttpStatusCode.Conflict, this.BuildMessage(request.CorrelationId, CertificateCheck, "A certificate is being installed."));
            }

            Guid correlationId = Guid.Parse(request.CorrelationId);
            try
            {
                if (this.CertificateValidator.ValidateInstalledCertificate(correlationId) == CertificateState.Valid)
                {
                    string thumbprint = this.CertificateValidator.RetrieveInstalledCertificateThumbprint();
                    if (this.TlsPortAssociator.IsAssociatedWithThumbprint(correlationId, this.JamcPort, thumbprint)
                        || (!this.TlsPortAssociator.IsAssociated(correlationId, this.JamcPort) || this.TlsPortAssociator.RemoveAssociation(correlationId, this.JamcPort))
                            && this.TlsPortAssociator.Associate(correlationId, this.JamcPort, thumbprint))
                    {
                        return this.Ok();
                    }

                    string message = this.BuildMessage(request.CorrelationId, CertificateCheck, "Failed to bind the installed certificate to the connector port.");
                    this.Tracer.ErrorMsg(message);
                    return this.Content(HttpStatusCode.InternalServerError, message);
                }

                // Each CSR keeps a key pair among the protected settings; those of earlier requests expire.
                this.itsSettings.PurgeExpiredSettings();
                string csr = this.itsCertificateRequestor.RequestCertificate(correlationId);
                return this.Content(HttpStatusCode.Created, new { correlationId = request.CorrelationId, csr });
            }
            catch (Exception exception)
            {
                string message = this.BuildMessage(request.CorrelationId, CertificateCheck, "Certificate check failed with exception=" + exception.Message);
                this.Tracer.ErrorMsg(message, exception);
                return this.Content(HttpStatusCode.InternalServerError, message);
            }
            finally
            {
                System.Threading.Monitor.Exit(CertificateControllerBase.CertificateStateLock);
            }
        }
    }
}
