using System.Collections.Generic;
using System.Linq;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using TelemetryServiceV1 = IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient.V1;

namespace IXVEVO.Fms.Connector.Ext.Alerts
{
    /// <summary>
    /// Hands the device events that the telemetry receiver took, in the order given, to the cloud: they go out with
    /// the connector's next work results, as one LogEvents result.
    /// </summary>
    public class AlertNotificationPump : IAlertNotificationPump
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(AlertNotificationPump));

        private readonly IWorkResultResponder responder;

        public AlertNotificationPump(IWorkResultResponder responder)
        {
            Guard.ArgumentNotNull(responder, "responder");
            this.responder = responder;
        }

        public void EnqueueEvents(IEnumerable<TelemetryServiceV1.TelemetryEventV1> eventData)
        {
            var events = eventData?.ToList() ?? new List<TelemetryServiceV1.TelemetryEventV1>();
            if (events.Count == 0)
            {
                return;
            }

            Tracer.InfoMsg("Queueing {0} device events for the cloud", null, events.Count);
            this.responder.PostResult(new WorkResult(WorkType.LogEvents, null, events));
        }
    }
}
