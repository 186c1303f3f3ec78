namespace IXVEVO.Fms.Proxy.Snmp
{
    /// <summary>
    /// Interface to SNMP - Simple Network Management Protocol
    /// </summary>
    public interface ISnmp
    {
        /// <summary>
        /// Gets or sets the timeout in milliseconds.
        /// </summary>
        int Timeout { get; set; }

        /// <summary>
        /// Gets or sets the number of retries on timeout or network connection errors.
        /// </summary>
        int Retries { get; set; }

        /// <summary>
        /// Gets or sets the ping timeout in milliseconds.
        /// </summary>
        int PingTimeout { get; set; }

        /// <summary>
        /// Gets the metrics.
        /// </summary>
        IPerformanceMetrics Metrics { get; }

        /// <summary>
        /// Sends a request to the specified host.
        /// </summary>
        /// <param name="host">
        /// The host.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The response from the SNMP host.
        /// </returns>
        byte[] Request(string host, byte[] data);
    }
}
