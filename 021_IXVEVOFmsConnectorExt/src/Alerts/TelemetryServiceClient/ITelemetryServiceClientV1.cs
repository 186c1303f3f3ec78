using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http.Headers;
using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient
{
    /// <summary>
    /// Telemetry service client interface.
    /// </summary>
    public interface ITelemetryServiceClientV1 : IDisposable
    {
        /// <summary>
        /// Remote host URL of a resource from which to retrieve the asset event histories
        /// </summary>
        /// <param name="certThumbprint">Device machine certificate thumbprint.</param>
        /// <param name="eventCategory">Category of events.</param>
        /// <param name="sequenceStart">Sequence of events to get starting number.</param>
        /// <param name="sequenceEnd">Sequence of events to get ending number.</param>
        /// <returns>Returned event history.</returns>
        List<Event> GetEventHistory(string certThumbprint, string eventCategory, int sequenceStart, int sequenceEnd);

        /// <summary>
        /// Get the URL for the Alert Asset in device
        /// </summary>
        Uri GetAlertAssetURL(string certThumbprint);

        /// <summary>
        /// Get a event history data based on a sequence number
        /// </summary>
        Event GetEventHistoryAtSequenceNumber(string certThumbprint, Uri historyEventUrl, string sequenceNumber);

        /// <summary>
        /// Create a subscription for asset events on the device.
        /// </summary>
        /// <param name="eventCategory">String category of the event to be subscribed.</param>
        /// <param name="subscription">Event dispatcher where subscriptions should be saved for events in this category.</param>
        /// <param name="certThumbprint">Device machine certificate thumbprint.</param>
        /// <returns>Returned data from operation</returns>
        AssetEventSubscription CreateAssetEventSubscription(string eventCategory, AssetEventSubscription subscription, string certThumbprint);

        /// <summary>
        /// Delete the subscription for an event category on the device.
        /// </summary>
        /// <param name="certThumbprint">Device machine certificate thumbprint.</param>
        /// <param name="eventCategory">String category of the event to be subscribed.</param>
        /// <returns><see cref="HttpStatusCode"/>The status code for the operation</returns>
        HttpStatusCode DeleteSubscription( string eventCategory, string certThumbprint);

        /// <summary>
        /// Get and log all subscriptions on the device.
        /// </summary>
        /// <returns>The subscriptions on the device.</returns>
        List<AssetEventSubscription> GetAllSubscription();

    }
}
