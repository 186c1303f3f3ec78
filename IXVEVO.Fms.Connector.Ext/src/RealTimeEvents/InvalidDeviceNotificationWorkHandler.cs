namespace IXVEVO.Fms.Connector.Ext.RealTimeEvents
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;

    /// <inheritdoc />
    /// <summary>
    /// The invalid device notification work handler.
    /// </summary>
    public class InvalidDeviceNotificationWorkHandler : WorkHandler<InvalidDeviceListRequest, object>
    {
        private readonly IEventNotification eventNotification;

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidDeviceNotificationWorkHandler"/> class.
        /// </summary>
        /// <param name="responder">
        /// The responder.
        /// </param>
        /// <param name="eventNotification">
        /// The event Notification.
        /// </param>
        public InvalidDeviceNotificationWorkHandler(IWorkResultResponder responder, IEventNotification eventNotification) 
            : base(responder)
        {
            this.eventNotification = eventNotification;
        }
        
        public override WorkType WorkType => WorkType.InvalidDeviceNotification;

        /// <inheritdoc />
        /// <summary>
        /// Sends a notification to the cloud about devices that we failed to connect to
        /// </summary>
        /// <param name="correlationData">
        /// The correlaion data.
        /// </param>
        /// <param name="request">
        /// The request.
        /// </param>
        /// <param name="cancelToken">
        /// The cancellation token.
        /// </param>
        /// <returns>
        /// A Task that returns void
        /// </returns>
        protected override Task HandleAsync(
            IDictionary<string, string> correlationData,
            InvalidDeviceListRequest request,
            CancellationToken cancelToken)
        {
            // Both the request and its list are required. An empty list is still sent on.
            Guard.ArgumentNotNull(request, nameof(request));
            Guard.ArgumentNotNull(request.InvalidDeviceList, "request.InvalidDeviceList");

            // The event type string tells the cloud these are devices rejected for an invalid
            // serial number.
            var deviceEventInfo = new DeviceEventInfo
            {
                InvalidDevices = request.InvalidDeviceList,
                EventType = "InvalidSerialNumber"
            };

            // The notification is sent synchronously, and the completed task carries no result.
            this.eventNotification.SendDeviceChangeNotification(deviceEventInfo);

            // FromResult(0) gives a finished Task without starting a thread.
            return Task.FromResult(0);
        }
    }
}
