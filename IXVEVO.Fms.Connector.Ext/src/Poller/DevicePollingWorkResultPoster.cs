/*
 * Turns the outcomes of device polling into WorkResult messages and hands each one to the injected
 * result responder. A device response is posted as device polling work. Timeouts, devices missing
 * from the device cache and credential lookup failures are posted as server log messages, and the
 * missing-device case also sends a second, device-cache message. Each public posting method except
 * PostServerLog adds a freshly generated CorrelationId to the correlation data before posting.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Ext.Poller
{
    /// <summary>
    /// Conduit for posting data
    /// </summary>
    public class DevicePollingWorkResultPoster
    {
        private readonly ICloudProxyData cloudProxyData;
        private readonly IWorkResultResponder resultResponder;
        private const string CorrelationIdKey = "CorrelationId";
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("DevicePollingWorkResultPoster", typeof(DevicePollingWorkResultPoster));

        /// <summary>
        /// Initializes a new instance of the <see cref="DevicePollingWorkResultPoster"/> class.
        /// </summary>
        public DevicePollingWorkResultPoster()
        {
        }

        /// <summary>
        /// Both dependencies are required here, and the guards throw before either field is set.
        /// </summary>
        public DevicePollingWorkResultPoster(ICloudProxyData cloudProxyData, IWorkResultResponder resultResponder)
        {
            Guard.ArgumentNotNull(cloudProxyData, nameof(cloudProxyData));
            Guard.ArgumentNotNull(resultResponder, nameof(resultResponder));

            this.cloudProxyData = cloudProxyData;
            this.resultResponder = resultResponder;
        }

        /// <summary>
        /// Posts the result.
        /// </summary>
        /// <param name="response">The device response.</param>
        /// <param name="overdueWork">The polling work item.</param>
        public virtual void PostResult(DeviceResponse response, OverdueDevicePollingWork overdueWork)
        {
            // A missing response or work item is dropped silently: nothing is logged or posted.
            if (response == null || overdueWork == null)
            {
                return;
            }

            // A response without a device id is only logged, and the result is still posted below.
            if (response.DeviceIdentifier?.DeviceIdentity?.DeviceId == null)
            {
                Tracer.ErrorMsg("Post result - device identifier is null in the response");
            }

            var correlationData = new Dictionary<string, string>();

            if (overdueWork.CorrelationData != null)
            {
                // This is the work item's own dictionary, not a copy, so the CorrelationId added
                // below stays in the work item's correlation data after the call.
                correlationData = overdueWork.CorrelationData;
            }

            Guid correlationId = Guid.NewGuid();
            // Dictionary.Add throws ArgumentException when the key already exists, so the
            // correlation data passed in must not yet hold a CorrelationId entry.
            correlationData.Add(CorrelationIdKey, correlationId.ToString());

            Tracer.InfoMsg("Posting result device={0} devicePollingWorkId={1} correlationId={2} result={3} reason={4}", null, response.GetDeviceId(), overdueWork.DevicePollingWorkId, correlationId, response.State.Result, response.State.Reason);

            // Before posting, the response is passed through CreateIPAddressSuppressedResponse
            // together with the cloud proxy's IPAddressIsNotExposed flag.
            resultResponder.PostResult(new WorkResult(WorkType.DevicePolling, correlationData, response.CreateIPAddressSuppressedResponse(cloudProxyData.IPAddressIsNotExposed)));
        }

        public void PostTimeoutErrorMessage(DeviceRequest request, Dictionary<string, string> requestCorrelationData, TimeSpan timeout)
        {
            // Model and serial fall back to the literal text null when the request or its device
            // identity is missing, so the log message always carries a string for both.
            string model = "null";
            string serial = "null";

            if (request != null && request.DeviceIdentifier != null && request.DeviceIdentifier.DeviceIdentity != null)
            {
                model = request.DeviceIdentifier.DeviceIdentity.ModelName;
                serial = request.DeviceIdentifier.DeviceIdentity.SerialNumber;
            }

            long? deviceId = null;

            // GetDeviceId is read only on a non-null request, and the device id stays null when
            // the request is null or carries no id.
            if (request != null && request.GetDeviceId().HasValue)
            {
                deviceId = request.GetDeviceId();
            }

            var correlationData = new Dictionary<string, string>();

            if (requestCorrelationData != null)
            {
                // As in PostResult, the caller's dictionary is reused rather than copied, so it
                // gains the CorrelationId entry and must not already contain one.
                correlationData = requestCorrelationData;
            }

            var correlationId = Guid.NewGuid();
            correlationData.Add(CorrelationIdKey, correlationId.ToString());

            ServerLogMessageResponse serverLogResponse = new ServerLogMessageResponse()
            {
                ET = "DVPOLL1",
                Status = SolutionStatusE.DeviceManagerTimeout,
                Result = SolutionResultE.Failed,
                DeviceId = deviceId,
                Model = model,
                SerialNumber = serial
            };

            // The timeout is recorded in TimeSpan's default text form, so for example a 30 second
            // timeout becomes 00:00:30.
            serverLogResponse.CustomData.Add("task_timeout", timeout.ToString());

            WorkResult workResult = new WorkResult()
            {
                CorrelationData = correlationData,
                Response = serverLogResponse,
                WorkType = WorkType.ServerLogMessage.ToString()
            };

            this.resultResponder.PostResult(workResult);
        }

        /// <summary>
        /// Posts the missing device error message.
        /// </summary>
        /// <param name="overdueWork">The overdue work.</param>
        public virtual void PostMissingDeviceErrorMessage(OverdueDevicePollingWork overdueWork)
        {
            if (overdueWork == null)
            {
                return;
            }

            var correlationData = new Dictionary<string, string>();

            if (overdueWork.CorrelationData != null)
            {
                correlationData = overdueWork.CorrelationData;
            }

            // One correlation id is generated for both messages posted below, so the server log
            // entry and the device cache message can be matched to each other.
            correlationData.Add(CorrelationIdKey, Guid.NewGuid().ToString());

            // The server log message goes out before the device cache message, and both receive
            // the same dictionary instance.
            this.PostServerLogMessageResponse(overdueWork, correlationData);
            this.PostDeviceCacheMissingDeviceResponse(overdueWork, correlationData);
        }

        private void PostDeviceCacheMissingDeviceResponse(OverdueDevicePollingWork overdueWork, Dictionary<string, string> correlationData)
        {
            // Reports the device id whose cache entry is missing under its own work type, separate
            // from the server log entry.
            WorkResult workResult = new WorkResult
            {
                CorrelationData = correlationData,
                Response = new DeviceCacheMissingDeviceResponse
                {
                    DeviceId = overdueWork.DeviceId
                },
                WorkType = WorkType.DeviceCacheMissingDevice.ToString()
            };

            this.resultResponder.PostResult(workResult);
        }

        private void PostServerLogMessageResponse(OverdueDevicePollingWork overdueWork, Dictionary<string, string> correlationData)
        {
            ServerLogMessageResponse serverLogResponse = new ServerLogMessageResponse
            {
                ET = "DVPOLL2",
                Status = SolutionStatusE.DeviceCacheMissingDevice,
                Result = SolutionResultE.Failed,
                DeviceId = overdueWork.DeviceId,
            };

            // The CacheIsNotUpdated flag in custom data marks this log entry as a cache miss.
            serverLogResponse.CustomData.Add("CacheIsNotUpdated", "true");

            WorkResult workResult = new WorkResult
            {
                CorrelationData = correlationData,
                Response = serverLogResponse,
                WorkType = WorkType.ServerLogMessage.ToString()
            };

            this.resultResponder.PostResult(workResult);
        }

        public virtual void PostMissingCredentialsErrorMessage(OverdueDevicePollingWork overdueWork, Exception exception)
        {
            if (overdueWork == null)
            {
                return;
            }

            var correlationData = new Dictionary<string, string>();

            if (overdueWork.CorrelationData != null)
            {
                correlationData = overdueWork.CorrelationData;
            }

            correlationData.Add(CorrelationIdKey, Guid.NewGuid().ToString());

            // Uses the same ET code as the missing-device log, but has a different status and
            // carries the caught exception instead of the cache flag.
            ServerLogMessageResponse serverLogResponse = new ServerLogMessageResponse
            {
                ET = "DVPOLL2",
                Status = SolutionStatusE.GetDeviceCredentialsException,
                Result = SolutionResultE.Failed,
                DeviceId = overdueWork.DeviceId,
                Exception = exception
            };

            WorkResult workResult = new WorkResult
            {
                CorrelationData = correlationData,
                Response = serverLogResponse,
                WorkType = WorkType.ServerLogMessage.ToString()
            };

            this.resultResponder.PostResult(workResult);
        }

        /// <summary>
        /// Posts the server log error message.
        /// </summary>
        /// <param name="correlationData">Information about correlation.</param>
        /// <param name="message">The message.</param>
        public virtual void PostServerLog(
            IDictionary<string, string> correlationData,
            ServerLogMessageResponse message)
        {
            // Unlike the other methods, this adds no correlation id and checks nothing for null:
            // the caller's dictionary and message are posted as given.
            this.resultResponder.PostResult(new WorkResult(WorkType.ServerLogMessage, correlationData, message));
        }
    }
}
