namespace IXVEVO.Fms.Connector.Monitor.Web
{
    /// <summary>
    /// Defines the model for a certificate check request.
    /// </summary>
    public class CertificateCheckRequest : CorrelatedStatusData
    {
    }
}
