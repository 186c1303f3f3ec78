namespace IXVEVO.Fms.Connector.Monitor.Web
{
	/// <summary>
    /// Defines a request model to use for connector restart API calls.
    /// </summary>
    public class ConnectorRestartRequest
    {
        /// <summary>
        /// Initializes a new instance of the ConnectorRestartRequest class.
        /// </summary>
        public ConnectorRestartRequest()
        {
        }

        /// <summary>
        /// Gets or sets the correlation ID of the configuration call that instigated the connector restart.
        /// </summary>
        public string CorrelationId { get; set; }

		/// <summary>
		/// Gets or sets the delay, in milliseconds, to defer the restart.
		/// </summary>
		public int Delay { get; set; }
	}
}
