namespace IXVEVO.Fms.Proxy.Snmp
{
    using System.Diagnostics;

    /// <summary>
    /// Interface for Performance Metrics - Used for diagnostic purposes
    /// </summary>
    public interface IPerformanceMetrics
    {
        /// <summary>
        /// Gets or sets the attempts used to resolve the snmp get.
        /// </summary>
        int Attempts { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a ping reply was successful.
        /// </summary>
        bool PingReply { get; set; }

        /// <summary>
        /// Gets the ping timer, which tracks the amount of time to ping the device.
        /// </summary>
        Stopwatch PingTimer { get; }

        /// <summary>
        /// Gets the response timer, which tracks the amount of time passed between request and response.
        /// </summary>
        Stopwatch ResponseTimer { get; }
    }
}
