namespace IXVEVO.Fms.Connector.Monitor.Web
{
    /// <summary>
    /// Defines the model for a install certificate request.
    /// </summary>
    public class CertificateRequest : CorrelatedStatusData
    {
        /// <summary>
        /// Gets or sets the certificate in PEM format.
        /// </summary>
        public string Certificate { get; set; }
    }
}
