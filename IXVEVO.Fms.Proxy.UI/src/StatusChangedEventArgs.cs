namespace IXVEVO.Fms.Proxy.UI
{
    using IXVEVO.Fms.Common.Api.Proxy;
    using System;

    /// <summary>
    /// Wraps communication related client status data.
    /// </summary>
    public class StatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes an instance of <see cref="StatusChangedEventArgs"/> with the
        /// given status and timestamp.
        /// </summary>
        public StatusChangedEventArgs(ConnectorStatus status, DateTime timestamp)
        {
            // The properties keep their public setters, so a handler can change the args seen by
            // handlers that run after it.
            this.Status = status;
            this.Timestamp = timestamp;
        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public ConnectorStatus Status { get; set; }

         /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        public DateTime Timestamp { get; set; }

    }
}
