namespace IXVEVO.Fms.CommunicationLibrary {

    /// <summary>
    /// Used to setup the default configuration to be used 
    /// </summary>
    public interface ISnmpConfiguration {

        /// <summary>
        /// Timeout and retry defaults used when a caller does not supply them.
        /// </summary>
        int DefaultTimeoutMilliseconds { get; }

        int DefaultNumberRetries { get; }

        int DefaultPingTimeoutMilliseconds { get; }
    }
}
