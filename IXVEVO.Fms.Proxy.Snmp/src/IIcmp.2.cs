namespace IXVEVO.Fms.Proxy.Snmp
{
    /// <summary>
    /// Interface for Internet Control Message Protocol - Runs on top of IP
    /// </summary>
    public interface IIcmp
    {
        /// <summary>
        /// Pings the specified host.
        /// </summary>
        /// <param name="host">
        /// The host.
        /// </param>
        /// <param name="timeout">
        /// The timeout.
        /// </param>
        /// <returns>
        /// True if alive, false otherwise
        /// </returns>
        bool Ping(string host, int timeout);
    }
}
