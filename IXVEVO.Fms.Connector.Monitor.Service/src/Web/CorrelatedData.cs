namespace IXVEVO.Fms.Connector.Monitor.Web
{
    /// <summary>
    /// This class defines the connector correlation data.
    /// </summary>
    public class CorrelatedData
    {
        /// <summary>
        /// Gets or sets the correlationId.
        /// </summary>
        public string CorrelationId { get; set; }
    }
}
