using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using TelemetryServiceV1 = IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient.V1;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace IXVEVO.Fms.Connector.Ext.Alerts
{
    /// <summary>
    /// Posts events to telemetry service.
    /// </summary>
    public interface IAlertNotificationPump
    {
        /// <summary>
        /// Adds new events to the queue.
        /// </summary>
        /// <param name="eventData">events</param>
        void EnqueueEvents(IEnumerable<TelemetryServiceV1.TelemetryEventV1> eventData);
    }
}
