using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Connector.Ext.Alerts.TelemetryEventReceiver
{
    /// <summary>
    /// Telemetry event receiver logic interface
    /// </summary>
    public interface ITelemetryEventReceiverLogic
    {
        /// <summary>
        /// Validates required events
        /// </summary>
        /// <param name="notification">event notification.</param>
        /// <param name="shutdown">shutdown token.</param>
        Task ValidateSubscriptionAndQueueForCloud(EventNotification notification, CancellationToken shutdown);

        /// <summary>
        /// Validates token in the subscription header
        /// </summary>
        /// <param name="payloadToken">token from the payload.</param>
        bool ValidateAuthToken(string payloadToken);
    }
}
