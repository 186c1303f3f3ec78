namespace IXVEVO.Fms.Connector.Ext.Web
{
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web.Http;
    using System.Web.Http.Description;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base.Web;
    using IXVEVO.Fms.Connector.Base.Web.External;
    using IXVEVO.Fms.Connector.Ext.Alerts.TelemetryEventReceiver;

    /// <summary>
    /// Derives from the external base controller because the caller is the telemetry service;
    /// access is gated by the token in the payload rather than by the anonymous-access attribute.
    /// </summary>
    public class TelemetryEventReceiverController : BaseExternalController
    {
        /// <summary>
        /// Tracer used for the controller events
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(TelemetryEventReceiverController));

        private readonly ITelemetryEventReceiverLogic telemetryEventReceiverLogic;

        private readonly IWebAppShutdown shutdown;

        /// <summary>
        /// Initializes a new instance of the TelemetryEventReceiverController class.
        /// </summary>
        public TelemetryEventReceiverController(ITelemetryEventReceiverLogic telemetryEventReceiverLogic, IWebAppShutdown shutdown)
        {
            Guard.ArgumentNotNull(telemetryEventReceiverLogic, "telemetryEventReceiverLogic");
            Guard.ArgumentNotNull(shutdown, "shutdown");

            this.telemetryEventReceiverLogic = telemetryEventReceiverLogic;
            this.shutdown = shutdown;
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        //// POST api/TelemetryEventReceiver
        //// Receives PRISM Courier alert callbacks for device alerts
        [HttpPost]
        [Route("jamc/api/eventsink")]
        [AllowAnonymousAccess]
        public HttpResponseMessage Post(EventNotification notification)
        {
            if (notification == null)
            {
                Tracer.ErrorMsg("Callback payload was null, throwing error code.");
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }

            // The token is checked before any work is queued, so an unauthenticated callback is
            // answered 401 and nothing is processed.
            if (!this.telemetryEventReceiverLogic.ValidateAuthToken(notification.Token))
            {
                Tracer.ErrorMsg("Callback payload has invalid Auth token.");
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }

            // Once shutdown has begun the notification is dropped but still acknowledged with 204.
            if (!this.shutdown.Token.IsCancellationRequested)
            {
                // Processing runs in the background so the callback returns at once; any failure
                // there is not reported to the caller, and the shutdown token lets the work stop
                // with the application.
                Task.Run(() => this.telemetryEventReceiverLogic.ValidateSubscriptionAndQueueForCloud(notification, this.shutdown.Token));
            }

            return new HttpResponseMessage(HttpStatusCode.NoContent);
        }
    }
}
