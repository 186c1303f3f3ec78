namespace IXVEVO.Fms.Connector.Monitor.Web
{
    using System;
	using System.Net;
	using System.Web.Http;
	using Certificate;
	using Certificate.X509;
	using HttpConfiguration;
	using Common.Diagnostic;
	using Settings;

    /// <summary>
    /// Handles checking and installing Connector certificates.
    /// </summary>
    [RoutePrefix("api/certificate")]
    public class CertificateController : CertificateControllerBase
    {
        /// <summary>
        /// Tracer to use within the controller.
        /// </summary>
        private static readonly ITracer CertificateControllerTracer = InstrumentationFactory.CreateTracer(typeof(CertificateController));

        /// <summary>
        /// Defines the constant for the InstallCertificate string.
        /// </summary>
        private const string CertificateInstallation = "InstallCertificate";

        /// <summary>
        /// Defines the constant for the DeleteCertificate string.
        /// </summary>
        private const string CertificateDeletion = "DeleteCertificate";

        /// <summary>
        /// Defines the object to use to install certificates.
        /// </summary>
        private readonly ICertificateInstaller itsCertificateInstaller;

        /// <summary>
        /// Defines the object to use to createct IX509Certificate objects.
        /// </summary>
        private readonly IX509CertificateFactory itsCertificateFactory;
        
        /// <summary>
        /// Initializes a new instance of the CertificateController class.
        /// </summary>
        /// <param name="certificateFactory">An X509Certificate factory to use to create X509 objects.</param>
        /// <param name="certificateInstaller">An ICertificateInstaller to use to install certificates.</param>
        /// <param name="certificateValidator">An ICertificateValidator to use to validate certificates.</param>
        /// /// <param name="settings">An ISettings object to use to read user/platform settings.</param>
        /// <param name="tlsPortAssociator">An ISslChannel object to use to link certificates and ports.</param>
        public CertificateController(IX509CertificateFactory certificateFactory, ICertificateInstaller certificateInstaller, ICertificateValidator certificateValidator,
            ISettings settings, ITlsPortAssociator tlsPortAssociator)
            : base(certificateValidator, settings, tlsPortAssociator)
        {
            this.itsCertificateFactory = certificateFactory;
            this.itsCertificateInstaller = certificateInstaller;
        }

		#region Overrides
		/// <summary>
		/// Gets the name of the class.
		/// </summary>
		protected override string Name
		{
			get
			{
				return "CertificateController";
			}
		}

		/// <summary>
		/// Gets the tracer.
		/// </summary>
		protected override ITracer Tracer
		{
			get
			{
				return CertificateControllerTracer;
			}
		}
		#endregion

		#region Actions
		/// <summary>
		/// Installs the certificate the cloud signed for the CSR of the request's correlation id and binds it to the Jamc
		/// port. Answers 202 when the request reports the signing failed, 400 for a bad request or certificate, 200 once
		/// installed and bound, 409 while another certificate request runs, 500 when the installation or binding failed.
		/// </summary>
		/// <param name="request">The signed certificate with its correlation id and the signing status.</param>
		/// <returns>The answer for the Connector.</returns>
		[HttpPost]
		[Route("")]
		public IHttpActionResult Post([FromBody] CertificateRequest request)
		{
			ValidationResult requestValidation = this.ValidateRequestData(request);
			if (!requestValidation.IsValid)
			{
				return this.Content(HttpStatusCode.BadRequest, requestValidation.Message);
			}

			Guid correlationId = Guid.Parse(request.CorrelationId);
			if (!"success".Equals(request.Status, StringComparison.OrdinalIgnoreCase))
			{
				this.Tracer.WarningMsg(this.BuildMessage(request.CorrelationId, CertificateController.CertificateInstallation, "The certificate request failed with status=" + request.Status));
				return this.StatusCode(HttpStatusCode.Accepted);
			}

			ValidationResult certificateValidation = this.ValidateCertificate(request.Certificate, correlationId);
			if (!certificateValidation.IsValid)
			{
				return this.Content(HttpStatusCode.BadRequest, certificateValidation.Message);
			}

			if (!System.Threading.Monitor.TryEnter(CertificateControllerBase.CertificateStateLock))
			{
				return this.Content(HttpStatusCode.Conflict, this.BuildMessage(request.CorrelationId, CertificateController.CertificateInstallation, "Another certificate request is in progress."));
			}

			try
			{
				CertificateInstallationResult result = this.InstallSignedCertificate(request.Certificate, correlationId);
				if (result == CertificateInstallationResult.InstallationSucceeded)
				{
					return this.Ok();
				}

				return this.Content(HttpStatusCode.InternalServerError, this.BuildMessage(request.CorrelationId, CertificateController.CertificateInstallation, "Certificate installation result=" + result));
			}
			finally
			{
				System.Threading.Monitor.Exit(CertificateControllerBase.CertificateStateLock);
			}
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Gets a value indicating if a certificate is valid.
		/// </summary>
		/// <param name="certificate">The PEM encoded string representation of a PKCS #7 certificate ("-----BEGIN CERTIFICATE-----* [0-9A-Za-z+/] +[=]{0,3} *-----END CERTIFICATE-----", see IETF RFC 7468).</param>
		/// <param name="correlationId">A value used to track certificate check and install requests and related activities in logs.</param>
		/// <returns>Returns the validity of the certificate and its validation error message.</returns>
		private ValidationResult ValidateCertificate(string certificate, Guid correlationId)
		{
            // Reject requests with missing certificate data.
			if (string.IsNullOrEmpty(certificate))
			{
                // The message is returned to the caller as well as logged, so it must not carry
                // certificate data.
                string message = this.BuildMessage(correlationId.ToString(), CertificateController.CertificateInstallation, "Request missing required certificate value.");
                this.Tracer.ErrorMsg(message);
				return new ValidationResult(false, message);
			}
			
            // Reject requests with invalid certificate data.
			CertificateState certificateState = this.CertificateValidator.ValidateCertificate(correlationId, certificate);
            if (certificateState != CertificateState.Valid)
			{
                string message = this.BuildMessage(correlationId.ToString(), CertificateController.CertificateInstallation, "Request contained an invalid certificate");
                this.Tracer.ErrorMsg(message);
				return new ValidationResult(false, message);
			}

			return new ValidationResult(true, "The passed certificate is valid");
		}

        /// <summary>
        /// Installs a given certificate and associates it to the Jamc service host port.
        /// </summary>
        /// <param name="certificate">Certificate to save.</param>
        /// <param name="correlationId">Identifies the HTTP request/response, to track in logs.</param>
        /// <returns>The result of the certificate installation operation.</returns>
        private CertificateInstallationResult InstallSignedCertificate(string certificate, Guid correlationId)
        {
            CertificateInstallationResult result = CertificateInstallationResult.InstallationFailed;
            // The PEM is parsed before the existing certificate is removed, so parse errors thrown
            // here leave the current installation untouched. They also escape the catch below.
            IX509Certificate newCertificate = this.itsCertificateFactory.CreateFromPem(certificate);

            try
            {
                // Removal is attempted first, and its result is ignored. An install can go ahead
                // even when the old certificate or its binding stayed in place.
                this.RemoveCurrentCertificate(correlationId);

                // Install certificate.
                if (this.itsCertificateInstaller.TryInstall(newCertificate, correlationId))
                {
                    // Associate new certificate with Jamc port.
                    if (!this.AssociatePort(correlationId, this.JamcPort, newCertificate.Thumbprint))
                    {
                        result = CertificateInstallationResult.PortAssociationFailed;
                        string errorMessage = this.BuildMessage(correlationId.ToString(), "InstallSignedCertificate", "Failed to associate the newly installed certificate with the connector port. Rolling back installation");
                        this.Tracer.ErrorMsg(errorMessage);
                        // Rollback only uninstalls the new certificate. The previous certificate
                        // was already removed and is not restored, so the port ends up with no
                        // certificate.
                        this.itsCertificateInstaller.Uninstall(correlationId);
                    }
                    else
                    {
                        result = CertificateInstallationResult.InstallationSucceeded;
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception after removal may leave neither the old nor the new certificate
                // installed.
                result = CertificateInstallationResult.InstallationFailed;
                string errorMessage = this.BuildMessage(correlationId.ToString(), "InstallSignedCertificate", "Connector certificate installation failed with exception=" + exception.Message);

                // At verbose level the stack trace is logged instead of an error-level entry, so
                // the failure then appears only at verbose level.
                if (this.Tracer.IsVerboseEnabled)
                {
                    this.Tracer.VerboseMsg(errorMessage + ", stack=" + exception.StackTrace);
                }
                else
                {
                    this.Tracer.ErrorMsg(errorMessage);
                }
            }

            return result;
        }

        /// <summary>
        /// Removes the currently installed certificate and any association between the certificate and the Jamc service host port.
        /// </summary>
        /// <param name="correlationId">Identifies the HTTP request/response, to track in logs.</param>
        /// <returns>True if the current certificate is removed, otherwise false.</returns>
        private bool RemoveCurrentCertificate(Guid correlationId)
        {
            try
            {
                // Only the NotInstalled state counts as nothing to remove. Any other state,
                // including invalid certificates, triggers removal.
                if (this.CertificateValidator.ValidateInstalledCertificate(correlationId) == CertificateState.NotInstalled)
                {
                    return true;
                }
                else
                {
                    // Failing to remove the binding only logs a warning. Uninstall still goes
                    // ahead, and the binding may be left pointing at a removed thumbprint.
                    if (this.TlsPortAssociator.IsAssociated(correlationId, this.JamcPort)
                        && !this.TlsPortAssociator.RemoveAssociation(correlationId, this.JamcPort))
                    {
                        this.Tracer.WarningMsg(this.BuildMessage(correlationId.ToString(), "RemoveCurrentCertificate", "Failed to remove association between the existing connector server certificate and port"));
                    }

                    bool success = this.itsCertificateInstaller.Uninstall(correlationId);
                    if (success)
                    {
                        this.Tracer.InfoMsg(this.BuildMessage(correlationId.ToString(), "RemoveCurrentCertificate", "Successfully removed the existing connector server certificate."));
                    }
                    else
                    {
                        this.Tracer.WarningMsg(this.BuildMessage(correlationId.ToString(), "RemoveCurrentCertificate", "Failed to remove the existing connector server certificate."));
                    }
                    
                    return success;
                }
            }
            catch (Exception exception)
            {
                string errorMessage = this.BuildMessage(correlationId.ToString(), "RemoveCurrentCertificate", "Certificate removal failed with an exception with message=" + exception.Message);
                if (this.Tracer.IsVerboseEnabled)
                {
                    this.Tracer.VerboseMsg(errorMessage + ", stack=" + exception.StackTrace);
                }
                else
                {
                    this.Tracer.WarningMsg(errorMessage);
                }

                return false;
            }
        }

        /// <summary>
        /// Associates a certificate with a port, replacing any existing association on that port.
        /// </summary>
        /// <param name="correlationId">Identifies the HTTP request/response, to track in logs.</param>
        /// <param name="port">A port number.</param>
        /// <param name="thumbprint">A certificate identifier.</param>
        /// <returns>True if the certificate is linked to the port, otherwise false.</returns>
        private bool AssociatePort(Guid correlationId, int port, string thumbprint)
        {
            // An existing binding cannot be overwritten in place, so it is removed and then
            // created again with the new thumbprint.
            if (!this.TlsPortAssociator.IsAssociated(correlationId, port))
            {
                return this.TlsPortAssociator.Associate(correlationId, port, thumbprint);
            }
            else
            {
                // For removing the existing port association. It is using another certificate.
                if (this.TlsPortAssociator.RemoveAssociation(correlationId, port))
                {
                    return this.TlsPortAssociator.Associate(correlationId, port, thumbprint);
                }

                // If the old binding cannot be removed, it stays in place and the new certificate
                // is not bound.
                this.Tracer.ErrorMsg(this.BuildMessage(correlationId.ToString(), "AssociatePort", "Failed to remove existing port association for certificate with thumbprint=" + thumbprint));
            }

            return false;
        }
        #endregion

		/// <summary>
		/// Defines the possible results of a certificate installation operation.
		/// </summary>
		private enum CertificateInstallationResult
		{
		    /// <summary>
		    /// The certificate installation operation failed for some reason.
		    /// </summary>
		    InstallationFailed,

		    /// <summary>
		    /// The certificate installation operation succeeded.
		    /// </summary>
		    InstallationSucceeded,

		    /// <summary>
		    /// The certificate installation operation succeeded, but associating the certificate with the Jamc port failed.
		    /// This is the only kind of failure drastic enough to merit rolling back an already-installed certificate.
		    /// </summary>
		    PortAssociationFailed
		}
	}
}
