namespace IXVEVO.Fms.Connector.Base {
    using Common.Api.Proxy;
    using Common.Code.EventRouter;

    /// <summary>
    /// Event to send when the status of the Connector changes.
    /// </summary>
    public class ConnectorStatusChangedEvent :
        FmsEvent {

        /// <summary>
        /// The current status of the Connector.
        /// </summary>
        public ConnectorStatus Status { get; private set; }

        /// <summary>
        /// Constructor, requiring the application to provide an
        /// envelope for communicating the current status of the Connector.
        /// </summary>
        /// <param name="status"></param>
        public ConnectorStatusChangedEvent(ConnectorStatus status) {
            // The status is also copied into the event's "Status" entry as text, so anything
            // reading the event by key sees the enum name, not a number.
            Status = status;

            this["Status"] = Status.ToString();
        }
    }

    /// <summary>
    /// Event to send when the restart process has timed out.
    /// </summary>
    public class ConnectorRestartOrUpgradeTimeoutEvent :
        FmsEvent {
    }
}
