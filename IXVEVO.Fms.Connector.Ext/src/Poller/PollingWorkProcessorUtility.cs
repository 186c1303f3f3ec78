/*
 * Takes one overdue polling work item through a device round trip: GetDeviceAsync resolves the
 * stored device, CreateDeviceRequest builds the request, SubmitAsync sends it to the device
 * manager, and ProcessDeviceResponse decides between retrying and completing. Callers are expected
 * to stop when GetDeviceAsync or SubmitAsync return null. In the missing-device and timeout cases
 * these methods have already scheduled a retry or posted an error. The retry decision combines a
 * stored threshold check from the polling work manager with RetryWorkMap's view of the response,
 * and every outgoing message goes through the shared result poster.
 */
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Ext.DeviceComm;
using IXVEVO.Fms.Connector.Ext.Persist;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Connector.Ext.Poller
{
    public class PollingWorkProcessorUtility : IPollingWorkProcessorUtility
    {
        private readonly IDeviceManager deviceManager;
        private readonly IDevicePollingWorkManager pollingWorkManager;
        private readonly IDevicePollerConfig pollerConfig;
        private readonly DevicePollingWorkResultPoster workResultPoster;
        private readonly IDeviceCache deviceCache;

        /// <summary>
        /// One static tracer is shared by every instance; messages pass format arguments separately
        /// rather than pre-formatted strings.
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("PollingWorkProcessorUtility", typeof(PollingWorkProcessorUtility));

        public PollingWorkProcessorUtility(IDevicePollingWorkManager pollingWorkManager, IDeviceManager deviceManager, IDevicePollerConfig pollerConfig, DevicePollingWorkResultPoster workResultPoster, IDeviceCache deviceCache)
        {
            Guard.ArgumentNotNull(pollingWorkManager, nameof(pollingWorkManager));
            Guard.ArgumentNotNull(deviceManager, nameof(deviceManager));
            Guard.ArgumentNotNull(pollerConfig, nameof(pollerConfig));
            Guard.ArgumentNotNull(workResultPoster, nameof(workResultPoster));
            Guard.ArgumentNotNull(deviceCache, nameof(deviceCache));

            this.deviceManager = deviceManager;
            this.pollingWorkManager = pollingWorkManager;
            this.pollerConfig = pollerConfig;
            this.workResultPoster = workResultPoster;
            this.deviceCache = deviceCache;
        }

        // Submit the specified request to the device manager.
        public async Task<DeviceResponse> SubmitAsync(DeviceRequest request, DSDevice dsDevice,
              Dictionary<string, string> correlationData, CancellationToken cancelToken)
        {
            DeviceResponse response = null;

            // Convert the device ocv status from the database to an enumeration.
            OcvStatus ocvStatus;
            // The TryParse result is ignored, so a stored value that names no member (or is null)
            // leaves ocvStatus at default(OcvStatus), and that default is still passed to the
            // device manager.
            Enum.TryParse<OcvStatus>(dsDevice.OcvStatus, out ocvStatus);

            long? deviceId = request.GetDeviceId();
            if (!deviceId.HasValue)
            {
                Tracer.WarningMsg("The request did not contain a deviceId, returning null from SubmitAsync.");
                // Returning here means nothing is sent to the device manager and no error message
                // is posted for this request.
                return null;
            }
            Tracer.DebugMsg("SubmitAsync device={0}", null, deviceId);

            // This source only cancels the wait timer below; the device call gets the caller's
            // cancelToken, so cancelling or disposing cts never stops the device task.
            using (var cts = new CancellationTokenSource())
            {
                try
                {
                    CancellationToken token = cts.Token;
                    // The delay serves as a timeout timer: whichever of the two tasks finishes
                    // first decides the branch taken below.
                    Task monitorTask = Task.Delay(this.pollerConfig.DeviceManagerTaskWaitTime, token);
                    Task<InternalDeviceResponse> deviceTask = this.deviceManager.SubmitAsync(request, ocvStatus, dsDevice, cancelToken);

                    // WhenAny does not throw when the finished task faulted, so a failed device
                    // call is detected only when its Result is read.
                    await Task.WhenAny(new List<Task>() { deviceTask, monitorTask }.ToArray());
                    // Check whether the device task completed.
                    if (deviceTask.IsCompleted)
                    {
                        // A faulted or cancelled device task also counts as completed, and reading
                        // Result then throws; the catch below logs it and null is returned.
                        response = deviceTask.Result.Response;

                        // A missing response or a response without State is treated the same as no
                        // response, so callers see null rather than a partial object.
                        if (response?.State == null)
                        {
                            Tracer.WarningMsg("Received an invalid response for device={0}", null, deviceId);
                            return null;
                        }

                        Tracer.InfoMsg("Response for device={0} result={1} reason={2}", null, deviceId, response.State.Result, response.State.Reason);

                        // Cancelling stops the pending delay once the device has answered, so the
                        // timer does not keep running until the using block disposes the source.
                        if (!monitorTask.IsCompleted)
                        {
                            cts.Cancel();
                        }
                    }
                    else
                    {
                        // Check to see if the task timer completed indicating a timeout
                        if (monitorTask.IsCompleted)
                        {
                            Tracer.WarningMsg("Device manager did not complete the request within the timeout {0}, device={1}, taskStatus={2}", null,
                                pollerConfig.DeviceManagerTaskWaitTime.ToString(), deviceId.Value, deviceTask.Status.ToString());

                            workResultPoster.PostTimeoutErrorMessage(request, correlationData, this.pollerConfig.DeviceManagerTaskWaitTime);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are logged and swallowed, so the caller always gets a value back,
                    // normally null on this path, and never an exception from this method.
                    Tracer.WarningMsg("SubmitAsync returned exception for device={0}", e, deviceId);
                }
                return response;
            }
        }

        /// <summary>
        /// Test to see if this polling work should be retried.
        /// </summary>
        /// <param name="response">the device response</param>
        public async Task<bool> ShouldRetryWork(DeviceResponse response, OverdueDevicePollingWork work)
        {
            try
            {
                // The stored threshold is checked first and short-circuits: once the threshold is
                // reached, RetryWorkMap is not consulted and the result is false, which makes
                // ProcessDeviceResponse take its non-retry branch.
                return !(await pollingWorkManager.PollingRetryThresholdReachedAsync(work.DevicePollingWorkId, work.DeviceId)) &&
                       RetryWorkMap.ShouldRetryWork(response);
            }
            catch (Exception exception)
            {
                Tracer.WarningMsg("ShouldRetryWork exception", exception);
                // Any failure in either check also yields false, so a store error is handled like
                // a non-retryable response.
                return false;
            }
        }

        public async Task<DSDeviceResponseResult> GetDeviceAsync(OverdueDevicePollingWork overdueWork, CancellationToken cancelToken)
        {
            var deviceResponseResult = await deviceCache.ResolveDeviceAsync(overdueWork.DeviceId, cancelToken);
            // A null DSDevice covers both a device never published and a failed load; the work is
            // queued for the next cycle and a missing-device message is posted before returning.
            if (null == deviceResponseResult.DSDevice)
            {
                /* The device o/did has not been published by device discovery or load
                 * from the device data store failed.
                 */
                Tracer.WarningMsg("Device cache does not contain device={0}", null, overdueWork.DeviceId);

                /* Setup this work item for retry on the next cycle. We may not need
                 * to retry if the device is revived, device inventory may have or is it's
                 * permanently removed in which case retrying the polling work indefinitely
                 * is not stable or efficient.
                 */
                await this.pollingWorkManager.SetupRetryPollingWorkAsync(overdueWork.DevicePollingWorkId, overdueWork.DeviceId);

                // Send a message indicating the device information could not be retrieved
                // from the data store.
                this.workResultPoster.PostMissingDeviceErrorMessage(overdueWork);
                return null;

            }

            // The whole resolve result is returned, not just the device, so callers read DSDevice
            // from it.
            return deviceResponseResult;
        }

        public DeviceRequest CreateDeviceRequest(OverdueDevicePollingWork item, DSDevice dsDevice)
        {
            Guard.ArgumentNotNull(dsDevice, nameof(dsDevice));
            Guard.ArgumentNotNull(item, nameof(item));
            Tracer.DebugMsg("Creating device request for device={0}", null, item.DeviceId);

            var deviceIdentifier = dsDevice.ToDeviceIdentifier();

            // The config items are copied into a new list, so later changes to the request's list
            // do not alter the work item's collection.
            DeviceRequest deviceRequest = new DeviceRequest()
            {
                ConfigItems = new List<ConfigItem>(item.ConfigItems),
                DeviceIdentifier = deviceIdentifier
            };

            if (null == deviceIdentifier.DeviceIdentity || null == deviceIdentifier.DeviceIdentity.DeviceId)
            {
                Tracer.WarningMsg($"Create device request has a null device id");
            }

            // A null identity trips both this check and the warning above; a mismatch is only
            // logged and the request is still returned for the stored device.
            if (null == deviceIdentifier.DeviceIdentity ||
                        item.DeviceId != deviceIdentifier.DeviceIdentity.DeviceId)
            {
                string deviceIdStr = (null != deviceIdentifier.DeviceIdentity) ? deviceIdentifier.DeviceIdentity.DeviceId.ToString() : "null";
                Tracer.ErrorMsg("The devices don't match in the device data store work device={0} ds device={1}", null, item.DeviceId, deviceIdStr);
            }
            return deviceRequest;
        }

        public async Task ProcessDeviceResponse(OverdueDevicePollingWork overdueWork, DeviceResponse response)
        {
            // Determine if this polling work should be retried based upon the device response.
            if (await this.ShouldRetryWork(response, overdueWork))
            {
                // The failed response is posted only while the stored retry count is zero, which
                // keeps repeated retries of the same work from posting it again before the retry
                // is set up below.
                if (await this.pollingWorkManager.PollingRetryCountAsync(overdueWork.DevicePollingWorkId, overdueWork.DeviceId) == 0)
                {
                    // Post the result of the failed device response.
                    this.PostResult(response, overdueWork);
                }

                Tracer.InfoMsg("This polling work must be retried for device={0} devicePollingWorkId={1}", null, overdueWork.DeviceId, overdueWork.DevicePollingWorkId);

                await this.pollingWorkManager.SetupRetryPollingWorkAsync(overdueWork.DevicePollingWorkId, overdueWork.DeviceId);
            }
            else
            {
                Tracer.DebugMsg("Reset state for success device={0} devicePollingWorkId={1}", null, overdueWork.DeviceId, overdueWork.DevicePollingWorkId);

                // Remove state for retry or this is a success device response.
                await this.pollingWorkManager.ResetStateOnSuccessfulPollAsync(overdueWork.DevicePollingWorkId, overdueWork.DeviceId);

                // Post the result of the device response for this polling work.
                this.PostResult(response, overdueWork);
            }
        }

        /// <summary>
        /// Both posting paths in ProcessDeviceResponse go through this wrapper to the shared result
        /// poster.
        /// </summary>
        private void PostResult(DeviceResponse response, OverdueDevicePollingWork overdueWork)
        {
            this.workResultPoster.PostResult(response, overdueWork);
        }

    }
}
