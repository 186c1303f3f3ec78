/*
 * Handles a remote EWS request for one device. It finds the device by its cloud id, checks that
 * the device answers a configuration query, optionally checks whether it supports CSRF protection,
 * and then publishes an event carrying the requested host and the CSRF result. If the device does
 * not answer, a failure message is posted through the responder and no event is published. If CSRF
 * protection is required but not confirmed, a warning is posted, yet the connection still
 * proceeds. Both device checks turn every exception into false, so only the argument checks and
 * the device lookup throw out of HandleAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Plugins;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Ext.DeviceComm;
using IXVEVO.Fms.Connector.Ext.Persist;

namespace IXVEVO.Fms.Connector.Ext.RemoteEws
{
    /// <summary>
    /// Work deliverer and completion sender for REWS.
    /// </summary>
    public class RemoteEwsWorkHandler : WorkHandler<RemoteEwsRequest, object>
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("RemoteEwsWorkHandler", typeof(RemoteEwsWorkHandler));
        private readonly IDeviceDS deviceDS;
        private readonly IDeviceManager deviceManager;
        /// <summary>
        /// The same responder is also passed to the base class; this copy posts the diagnostic
        /// results from HandleAsync.
        /// </summary>
        private readonly IWorkResultResponder responder;
        private readonly ICloudProxyData cloudProxyData;

        public RemoteEwsWorkHandler(IWorkResultResponder responder, IDeviceDS deviceDS, IDeviceManager deviceManager, ICloudProxyData cloudProxyData)
            : base(responder)
        {
            Guard.ArgumentNotNull(responder, "responder");
            Guard.ArgumentNotNull(deviceDS, "deviceDS");
            Guard.ArgumentNotNull(deviceManager, "deviceManager");
            Guard.ArgumentNotNull(cloudProxyData, "cloudProxyData");

            this.deviceDS = deviceDS;
            this.deviceManager = deviceManager;
            this.responder = responder;
            this.cloudProxyData = cloudProxyData;
        }

        // Override base class
        public override WorkType WorkType
        {
            get { return WorkType.RemoteEws; }
        }

        protected override async Task HandleAsync(IDictionary<string, string> correlationData, RemoteEwsRequest request, CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(correlationData, "correlationData");
            Guard.ArgumentNotNull(request, "request");
            Guard.ArgumentNotNull(cancelToken, "cancelToken");
            Guard.ArgumentNotNull(request.RemoteEwsHost, "RemoteEwsHost");

            Tracer.InfoMsg("RemoteEwsWorkHandler - Enter");
            
            // An unknown cloud id throws, so no result message is posted for that case.
            DSDevice device = this.deviceDS.GetDeviceByCloudId(request.DeviceId);
            if (device == null)
            {
                Tracer.ErrorMsg(string.Format("RemoteEwsWorkHandler HandleAsync() GetDeviceByCloudId() returned Null for DeviceId={0}", request.DeviceId));
                throw new ArgumentException(string.Format("GetDeviceByCloudId returned null for DeviceId={0}", request.DeviceId));
            }

            //ping device with get config to make session is valid
            bool connectToDevice = await this.VerifyDeviceCommunication(device, cancelToken); // ambient token for the controller

            if (connectToDevice)
            {
                // Starts as true, so when CSRF protection is not required, no query is sent and
                // the event reports CSRF as supported.
                bool hasCSRF = true;
                if (cloudProxyData.RequireRemoteEWSCSRFProtection)
                {
                    hasCSRF = await VerifyCSRFSupported(device, cancelToken);
                }
                if (!hasCSRF)
                {
                    var message = string.Format("Could not verify CSRF support for deviceId={0} when it is required by the customer.", request.DeviceId);
                    Tracer.WarningMsg(message);

                    // Continue without CSRF protection. Cloud proxy managed to reach device, so continuing with REWS.
                    var resultMessage = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse("REWS999", "HandleAsync()", "Continuing without CSRF support and not allowing anything but GETs/", message, device.ToDeviceIdentifier());
                    // Posted as a DeviceMsgException result with code REWS999, but the flow still
                    // continues to the event below, with hasCSRF false.
                    this.responder.PostResult(new WorkResult(WorkType.DeviceMsgException, correlationData, resultMessage));
                }

                //Update the device server level with the current remoteEws host
                RemoteEwsEvent evt = new RemoteEwsEvent(device.ToDeviceIdentifier(), request.RemoteEwsHost.ToString(), hasCSRF);
                // Published only after device communication was verified.
                ConnectorContext.EventRouter.PublishEvent(evt);
            }
            else
            {
                //Return error
                var message = string.Format("Could not verify device communication prior to establishing REWS connection deviceId={0}", request.DeviceId);
                Tracer.ErrorMsg(message);
                // Code REWS0 marks the failed communication check; HandleAsync then returns
                // normally instead of throwing.
                var resultMsg = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse("REWS0", "HandleAsync()", "Failed", message, device.ToDeviceIdentifier());
                this.responder.PostResult(new WorkResult(WorkType.DeviceMsgException, correlationData, resultMsg));
            }
            Tracer.InfoMsg("RemoteEwsWorkHandler - Exit");
        }

        /// <summary>
        /// Returns true only when the device reports success and an item named IsCSRFSupported has
        /// exactly the value "True". A lowercase "true", a missing item, a non-success result or
        /// any exception, cancellation included, gives false.
        /// </summary>
        protected async Task<bool> VerifyCSRFSupported(DSDevice device, CancellationToken cancelToken)
        {
            try
            {
                // Spider to see if CSRF is supported query "IsCSRFSupported"
                // Spider responds with "IsCSRFSupported" = "True" or "False"
                DeviceRequest deviceRequest = new DeviceRequest
                {
                    ConfigItems = new[] { new ConfigItem { Name = "IsCSRFSupported", Operation = DeviceItemOperation.Query } },
                    DeviceIdentifier = new DeviceIdentifier { Addressing = device.Addressing, DeviceIdentity = device.DeviceIdentity }
                };

                DeviceResponse response = (await this.deviceManager.SubmitAsync(deviceRequest, OcvStatus.Success, device, cancelToken)).Response;
                // Compared against the enum member's name as text, so the device result must read
                // exactly "Success".
                if (response.State.Result == DeviceResultStatus.Success.ToString())
                {
                    foreach (var item in response.ConfigItems)
                    {
                        if (item.Name == "IsCSRFSupported")
                        {
                            return string.Equals(item.Value, bool.TrueString);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.ErrorMsg("VerifyCSRFSupported() Exception occured ", e);
            }
            return false;
        }

        protected async Task<bool> VerifyDeviceCommunication(DSDevice device, CancellationToken cancelToken)
        {
            try
            {
                // Spider to see if device is alive and was previously OCVed query "ControlPanelDisplayText"
                // Spider responds with "ControlPanelDisplayText" 
                DeviceRequest deviceRequest = new DeviceRequest
                {
                    ConfigItems = new[] { new ConfigItem { Name = "ControlPanelDisplayText", Operation = DeviceItemOperation.Query } },
                    DeviceIdentifier = new DeviceIdentifier { Addressing = device.Addressing, DeviceIdentity = device.DeviceIdentity }
                };

                DeviceResponse response = (await this.deviceManager.SubmitAsync(deviceRequest, OcvStatus.Success, device, cancelToken)).Response;
                // Any success result counts; the returned display text itself is never read.
                if (response.State.Result == DeviceResultStatus.Success.ToString())
                {
                    return true;
                }
                // A non-success result is logged with its reason, and the method falls through to
                // return false.
                Tracer.ErrorMsg("VerifyDeviceCommunication() Result " + response.State.Result + " Reason " + response.State.Reason);
            }
            catch (Exception e)
            {
                Tracer.ErrorMsg("VerifyDeviceCommunication() Exception occured ", e);
            }
            return false;
        }
    }
}
