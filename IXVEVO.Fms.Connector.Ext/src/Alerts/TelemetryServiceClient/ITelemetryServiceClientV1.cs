using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient.Common;
using IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient.V1;

namespace IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient
{
    /// <summary>
    /// Telemetry service client interface: the asynchronous client (TelemetryServiceClientV1.Asynchronous.cs)
    /// that TelemetryEventReceiverLogic calls.
    /// </summary>
    public interface ITelemetryServiceClientV1
    {
        Task<TelemetryResponse<EventCapabilitiesResponseV1>> GetEventCapabilitiesAsync(CancellationToken cancellationToken);

        Task<TelemetryResponse<MultipleEventHistoryResponseV1>> GetEventHistoryByResourceAsync(string eventCategory, CancellationToken cancellationToken, int sequenceStart = -1, int sequenceEnd = -1);

        Task<IReadOnlyDictionary<int, TelemetryResponse<EventHistoryResponseV1>>> GetSpecificEventHistoryByResourceAsync(string eventCategory, HashSet<int> sequenceNumbers, CancellationToken cancellationToken);

        Task<TelemetryResponse<SubscriptionsResponseV1>> GetAllSubscriptionsAsync(CancellationToken cancellationToken);

        Task<IReadOnlyDictionary<string, TelemetryResponse<SubscriptionsResponseV1>>> GetSubscriptionsForResourcesAsync(HashSet<string> categories, CancellationToken cancellationToken);

        Task<IReadOnlyDictionary<string, TelemetryResponse<SubscriptionResponseV1>>> GetSpecificSubscriptionForResourceAsync(HashSet<string> subscriptionIds, CancellationToken cancellationToken);

        Task<IReadOnlyDictionary<string, TelemetryResponse<SubscriptionResponseV1>>> CreateSubscriptionsForResourcesAsync(HashSet<string> categories, SubscriptionRequestV1 content, CancellationToken cancellationToken);

        Task<IReadOnlyDictionary<string, TelemetryResponse<SubscriptionResponseV1>>> DeleteSpecificSubscriptionForResourceAsync(string eventCategory, HashSet<string> subscriptionIds, CancellationToken cancellationToken);
    }
}
