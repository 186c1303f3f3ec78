namespace IXVEVO.Fms.Connector.Monitor.Web
{
	using System.Globalization;
	using Certificate;
	using HttpConfiguration;
	using Settings;

    /// <summary>
    /// Defines the base class for certificate controllers.
    /// </summary>
    public abstract class CertificateControllerBase : MonitorControllerBase
    {
        /// <summary>
        /// Defines the port used by connector if the port could not be read from the settings.
        /// </summary>
        private const int DefaultJamcPort = 12351;

        /// <summary>
        /// Initializes the CertificateControllerBase with the passed-in dependencies.
        /// </summary>
        /// <param name="certificateValidator">Validates certificates.</param>
        /// <param name="settings">Reads and writes user settings.</param>
        /// <param name="tlsPortAssociator">Links certificates to TLS enabled server ports.</param>
        protected CertificateControllerBase(ICertificateValidator certificateValidator, ISettings settings, ITlsPortAssociator tlsPortAssociator)
        {
            this.CertificateValidator = certificateValidator;
            this.JamcPort = CertificateControllerBase.GetJamcPort(settings);
            this.TlsPortAssociator = tlsPortAssociator;
        }

        /// <summary>
        /// Gets the certificate validator.
        /// </summary>
        protected ICertificateValidator CertificateValidator { get; }

        /// <summary>
        /// Gets the port connector listens on for secure communications.
        /// </summary>
        protected int JamcPort { get; }
        
        /// <summary>
        /// Gets the TLS port associator.
        /// </summary>
        protected ITlsPortAssociator TlsPortAssociator { get; }

        /// <summary>
        /// Held while a certificate is installed, so that a check made meanwhile answers 409.
        /// </summary>
        protected static readonly object CertificateStateLock = new object();

        /// <summary>
        /// Reads the port the connector service uses for secure communication. Falls back to configured fallback port constant.
        /// </summary>
        /// <param name="settings">Settings instance to use for reading port setting.</param>
        /// <returns>Port value.</returns>
        private static int GetJamcPort(ISettings settings)
        {
            // The port comes from the unprotected "JamcPort" setting. A value that is not numeric
            // makes int.Parse throw, which fails the controller's construction.
            string jamcPort = settings.Read("JamcPort");
            if (!string.IsNullOrEmpty(jamcPort))
            {
                return int.Parse(jamcPort, CultureInfo.InvariantCulture);
            }

            // This fallback is used only when the setting is missing or empty, not when it is
            // malformed.
            return CertificateControllerBase.DefaultJamcPort;
        }
    }
}
