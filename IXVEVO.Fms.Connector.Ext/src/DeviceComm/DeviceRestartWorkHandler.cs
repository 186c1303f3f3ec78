/*
 * Handles a device-restart work request. It resolves the device through the device cache, sends it
 * a single DeviceReset change item through the device manager, and posts the outcome through the
 * base WorkHandler's PostResult. After the request check, every return path fills a
 * DeviceRestartResponse and posts it via PostRestartResult, which chooses the posting form from
 * the PublishType correlation entry. A Pass from the device is reported as PendingPass, and then a
 * reboot monitor is inserted in the device data store. Success raises a RebootDeviceMonitorEvent;
 * failure hands the device to SetupLostDevice and posts an error result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Code.EventRouter;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Plugins;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Ext.Persist;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    public class DeviceRestartWorkHandler : WorkHandler<DeviceRestartRequest, DeviceRestartResponse>
    {
        /// <summary>
        /// All three collaborators are required; Guard rejects a null one at construction, so
        /// HandleAsync can use them without checks.
        /// </summary>
        public DeviceRestartWorkHandler(IWorkResultResponder workResultResponder, IDeviceManager deviceManager, IDeviceCache deviceCache, IDeviceDS deviceDS) : base(workResultResponder)
        {
            Guard.ArgumentNotNull(deviceManager, nameof(deviceManager));
            Guard.ArgumentNotNull(deviceCache, nameof(deviceCache));
            Guard.ArgumentNotNull(deviceDS, nameof(deviceDS));

            this.deviceManager = deviceManager;
            this.deviceCache = deviceCache;
            this.deviceDS = deviceDS;
        }

        /// <summary>
        /// The response starts with an empty State and the request's ids, so every exit can post
        /// it. Results are reported through PostRestartResult, not returned.
        /// </summary>
        protected override async Task HandleAsync(IDictionary<string, string> correlationData,
            DeviceRestartRequest request, CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(request, nameof(request));

            DeviceRestartResponse response =
                new DeviceRestartResponse()
                {
                    DeviceId = request.DeviceId,
                    CustomerId = request.CustomerId,
                    State = new State()
                };

            // The default "WorkType" makes PostRestartResult use the plain PostResult overload.
            // Any other PublishType value, for example "Descriptor", makes it post with the
            // Descriptor constant instead.
            string publishType = "WorkType";
            string publishTypeValue;
            if (correlationData.TryGetValue("PublishType", out publishTypeValue))
            {
                publishType = publishTypeValue;
            }

            DSDevice device;
            try
            {
                var deviceResp = await deviceCache.ResolveDeviceAsync(request.DeviceId, cancelToken);
                device = deviceResp.DSDevice;
                // When the cache lookup reports failure or cancellation, its own state is
                // forwarded unchanged and nothing is sent to the device.
                if (deviceResp.IsFailedOrCanceledDeviceResponse())
                {
                    response.State = deviceResp.InternalDeviceResponse?.Response.State;
                    PostRestartResult(publishType, correlationData, response);
                    return;
                }
                else if (device == null)
                {
                    // A lookup that neither failed nor found a device is reported as Error with
                    // IDNotFoundInFMS.
                    response.State.Result = DeviceResultStatus.Error.ToString();
                    response.State.Reason = DeviceResultReason.IDNotFoundInFMS.ToString();
                    PostRestartResult(publishType, correlationData, response);
                    return;
                }

                // The restart is expressed as one configuration change, DeviceReset set to
                // PowerCycleReset, aimed at the addressing and identity stored on the resolved
                // device record.
                DeviceRequest deviceRequest =
                    new DeviceRequest
                    {
                        ConfigItems = new[]
                        {
                                new ConfigItem
                                {
                                    Name = "DeviceReset",
                                    Value = "PowerCycleReset",
                                    Operation = DeviceItemOperation.Change
                                }
                        },
                        DeviceIdentifier = new DeviceIdentifier
                        {
                            Addressing = device.Addressing,
                            DeviceIdentity = device.DeviceIdentity
                        }
                    };

                Tracer.DebugMsg("HandleAsync before deviceManager.SubmitAsync");

                // The OCV status is passed as Unknown here rather than read from the device
                // record.
                var deviceWorkResult = await deviceManager.SubmitAsync(deviceRequest, OcvStatus.Unknown, device, cancelToken);
                var deviceResult = deviceWorkResult.Response;

                if (deviceResult != null)
                {
                    response.State.Reason = deviceResult.State.Reason;
                    response.State.Result = deviceResult.State.Result;
                }
                else
                {
                    // A null device response means the submit produced nothing. Cancellation of
                    // the token is reported as Cancel with ClientDisconnected; anything else is
                    // reported as Error with DeviceCommunicationError. It is posted immediately.
                    if (cancelToken.IsCancellationRequested)
                    {
                        response.State.Reason = DeviceResultReason.ClientDisconnected.ToString();
                        response.State.Result = DeviceResultStatus.Cancel.ToString();
                    }
                    else
                    {
                        response.State.Reason = DeviceResultReason.DeviceCommunicationError.ToString();
                        response.State.Result = DeviceResultStatus.Error.ToString();
                    }
                    PostRestartResult(publishType, correlationData, response);
                    return;
                }

                Tracer.DebugMsg("HandleAsync after deviceManager.SubmitAsync");
            }
            catch (Exception ex)
            {
                Tracer.ErrorMsg("Error in DeviceRestartWorkHandler " + ex.Message, ex);
                // State may be null here, because the failed-lookup branch copies the cache's
                // state, and that state can be null. A fresh one is created so the error can be
                // recorded.
                if (response.State == null)
                {
                    response.State = new State();
                }

                response.State.Reason = DeviceResultReason.DeviceCommunicationError.ToString();
                response.State.Result = DeviceResultStatus.Error.ToString();
                PostRestartResult(publishType, correlationData, response);
                return;
            }

            // Only a device Pass continues to monitoring. Any other result, for example Error or
            // Cancel from the device, has already been copied into the response and is posted
            // as-is.
            if (response.State.Result != DeviceResultStatus.Pass.ToString())
            {
                PostRestartResult(publishType, correlationData, response);
                return;
            }

            // The device accepted the reset, so the caller is told the outcome is pending rather
            // than final. This result is posted before the monitor is inserted.
            response.State.Result = DeviceResultStatus.PendingPass.ToString();
            response.State.Reason = DeviceResultReason.PendingResetReason.ToString();
            PostRestartResult(publishType, correlationData, response);

            //Insert a device monitor to track device restart.
            correlationData.Add("CustomerId", request.CustomerId.ToString());
            // CustomerId is added to the correlation data that the monitor stores, so the monitor
            // record carries the customer along with the original correlation entries.
            if (InsertDeviceMonitor(device.ToDeviceIdentifier(), correlationData, WorkType.DeviceRestart))
            {
                ConnectorContext.EventRouter.PublishEvent(new RebootDeviceMonitorEvent() { });
            }
            else
            {
                // The pending result was already posted, so this branch posts a second result,
                // Error with CannotUpdateDevice, for the same request.
                Tracer.WarningMsg("Failed to add a device restart monitor for device=" + request.DeviceId);
                deviceDS.SetupLostDevice(device.ToDeviceIdentifier());
                response.State.Result = DeviceResultStatus.Error.ToString();
                response.State.Reason = DeviceResultReason.CannotUpdateDevice.ToString();
                PostRestartResult(publishType, correlationData, response);
                return;
            }
        }

        /// <summary>
        /// Reports DeviceRestart as the work type this handler serves.
        /// </summary>
        public override WorkType WorkType
        {
            get
            {
                return WorkType.DeviceRestart;
            }
        }

        /// <summary>
        /// Posting uses the same correlation data the request arrived with, so the result can be
        /// matched to it. Only the exact string "WorkType" selects the overload without the
        /// descriptor.
        /// </summary>
        private void PostRestartResult(string publishType, IDictionary<string, string> correlationData, DeviceRestartResponse deviceRestartResponse)
        {
            if (publishType == "WorkType")
            {
                Tracer.InfoMsg($"Posting results of the device restart using WorkType. Device={deviceRestartResponse.DeviceId}, Result={deviceRestartResponse.State.Result}, Reason={deviceRestartResponse.State.Reason}");
                PostResult(correlationData, deviceRestartResponse);
            }
            else
            {
                Tracer.InfoMsg($"Posting results of the device restart using Descriptor={Descriptor}, Device={deviceRestartResponse.DeviceId}, Result={deviceRestartResponse.State.Result}, Reason={deviceRestartResponse.State.Reason}");
                PostResult(Descriptor, correlationData, deviceRestartResponse);
            }
        }

        /// <summary>
        /// Calls InsertRebootMonitor up to ten times, with no delay between attempts, until one
        /// returns true. Each call passes a one-minute and a twelve-hour span and the given monitor
        /// type. It returns false only if all ten attempts fail.
        /// </summary>
        private bool InsertDeviceMonitor(DeviceIdentifier device, IDictionary<string, string> correlationData,
            WorkType monitorType)
        {
            bool inserted = false;
            int count = 0;

			Tracer.InfoMsg("Monitoring device restart.");

			while (!inserted && count < 10)
            {
                inserted = deviceDS.InsertRebootMonitor(device, correlationData, TimeSpan.FromMinutes(1),
                    TimeSpan.FromHours(12), monitorType);
                count++;
            }

            Tracer.InfoMsg("Inserted Device Monitor " + (inserted ? "successfully." : "failed."));

            return inserted;
        }

        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("DeviceRestartWorkHandler",
            typeof(DeviceRestartWorkHandler));

        private readonly IDeviceManager deviceManager;
        private readonly IDeviceCache deviceCache;
        private readonly IDeviceDS deviceDS;
        /// <summary>
        /// This is the descriptor used when PublishType is anything other than "WorkType".
        /// </summary>
        private const string Descriptor = "wr.device.op.devicerestart";
    }
}
