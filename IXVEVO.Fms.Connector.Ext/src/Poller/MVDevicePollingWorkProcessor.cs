/*
 * Runs one overdue multi-value SNMP polling job for a single device and reports the outcome.
 * ProcessPollingWorkAsync resolves the device through the device cache, fetches its credentials,
 * builds a request from the work item's composite SNMP items and submits it through the
 * multi-value work handler. The response then either sets up a retry through the polling work
 * manager, or resets the work's state and posts the response to the result responder under a new
 * correlation id. If the device is missing from the cache or the submission fails, processing ends
 * with no retry, no state reset and no post.
 */
using IXVEVO.Fms.CommunicationLibrary.Snmp.Composite;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Ext.DeviceComm;
using IXVEVO.Fms.Connector.Ext.Persist;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Ext.Poller
{
    public class MVDevicePollingWorkProcessor : IPollingWorkProcessor
    {
        private const string CorrelationIdKey = "CorrelationId";

        /// <summary>
        /// CanHandle accepts a work type only when it equals this constant exactly.
        /// </summary>
        private const long MVDevicePollingWorkType = 14L;

        private readonly IDeviceCache deviceCache;

        private readonly IIsvCredManager credentialManager;

        private readonly IWorkResultResponder resultResponder;

        private readonly IDevicePollingWorkManager pollingWorkManager;


        private readonly ICloudProxyData cloudProxyData;

        private readonly MVDeviceWorkHandler mvWorkHandler;

        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("MVDevicePollingWorkProcessor", typeof(MVDevicePollingWorkProcessor));

        /// <summary>
        /// Prevents a default instance of the <see cref="MVDevicePollingWorkProcessor" /> class from being created
        /// </summary>
        protected MVDevicePollingWorkProcessor()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MVDevicePollingWorkProcessor"/> class.
        /// </summary>
        /// <param name="deviceCache">The device cache.</param>
        /// <param name="credentialManager">The credential manager.</param>
        /// <param name="resultResponder">The result responder.</param>
        /// <param name="pollingWorkManager">The polling work manager.</param>
        /// <param name="compositeSnmp">The composite SNMP.</param>
        /// <param name="mvWorkHandler">The multi-value work handler.</param>
        /// <param name="cloudProxyData">The cloud proxy data.</param>
        public MVDevicePollingWorkProcessor(
            IDeviceCache deviceCache,
            IIsvCredManager credentialManager,
            IWorkResultResponder resultResponder,
            IDevicePollingWorkManager pollingWorkManager,
            ICompositeSnmp compositeSnmp,
            MVDeviceWorkHandler mvWorkHandler,
            ICloudProxyData cloudProxyData)
        {
            Guard.ArgumentNotNull(deviceCache, nameof(deviceCache));
            Guard.ArgumentNotNull(credentialManager, nameof(credentialManager));
            Guard.ArgumentNotNull(resultResponder, nameof(resultResponder));
            Guard.ArgumentNotNull(pollingWorkManager, nameof(pollingWorkManager));
            Guard.ArgumentNotNull(compositeSnmp, nameof(compositeSnmp));
            Guard.ArgumentNotNull(cloudProxyData, nameof(cloudProxyData));

            this.deviceCache = deviceCache;
            this.credentialManager = credentialManager;
            this.resultResponder = resultResponder;
            this.pollingWorkManager = pollingWorkManager;
            this.mvWorkHandler = mvWorkHandler;
            this.cloudProxyData = cloudProxyData;
        }

        /// <summary>
        /// Processes the polling work asynchronous.
        /// </summary>
        /// <param name="overdueWork">The overdue work.</param>
        /// <param name="cancelToken">The cancel token.</param>
        /// <returns></returns>
        public virtual async Task ProcessPollingWorkAsync(OverdueDevicePollingWork overdueWork, CancellationToken cancelToken)
        {
            // Null work is rejected with a thrown exception, not a silent return.
            Guard.ArgumentNotNull(overdueWork, nameof(overdueWork));

            Tracer.DebugMsg("Process polling workitem device={0} devicePollingWorkId={1}", null, overdueWork.DeviceId,  overdueWork.DevicePollingWorkId);

            // The cancel token is passed on to the cache lookup and to the submission, but not to
            // the credential lookup.
            DSDeviceResponseResult result = await this.deviceCache.ResolveDeviceAsync(overdueWork.DeviceId, cancelToken);

            DSDevice device = result?.DSDevice;
            // A null lookup result and a result without a device both land here: the work is
            // neither retried nor reset, and nothing is posted.
            if (device == null)
            {
                Tracer.WarningMsg("Device cache does not contain device={0}", null, overdueWork.DeviceId);
                return;
            }

            // Exceptions from the credential lookup are not caught here and propagate to the
            // caller, unlike submission failures.
            var credentials = await this.credentialManager.GetDeviceCredentialsAsync(device.ToDeviceIdentifier());

            MVDeviceResponse response = await this.SubmitAsync(CreateDeviceRequest(overdueWork.CompositeSnmpItems, device, credentials), cancelToken);

            // SubmitAsync turns every handler exception into null, so a failed or cancelled
            // submission ends here with no retry set up and no state reset.
            if (response == null)
            {
                return;
            }

            // A retry is chosen only when the retry threshold has not been reached and
            // RetryWorkMap classifies the response as retryable. Once the threshold is reached,
            // even a retryable failure takes the reset-and-post branch.
            if (await this.ShouldRetryWork(response, overdueWork))
            {
                Tracer.InfoMsg("This polling work must be retried for device={0} devicePollingWorkId={1}", null, overdueWork.DeviceId, overdueWork.DevicePollingWorkId);

                // Nothing is posted in this branch: the response is discarded and only the polling
                // work manager is told to set up the retry.
                await this.pollingWorkManager.SetupRetryPollingWorkAsync(overdueWork.DevicePollingWorkId, overdueWork.DeviceId);
            }
            else
            {
                Tracer.DebugMsg("Reset state for success device={0} devicePollingWorkId={1}", null, overdueWork.DeviceId, overdueWork.DevicePollingWorkId);

                // State is reset before posting, so an exception from posting surfaces after the
                // reset has already happened.
                await this.pollingWorkManager.ResetStateOnSuccessfulPollAsync(overdueWork.DevicePollingWorkId, overdueWork.DeviceId);

                Guid correlationId = Guid.NewGuid();
                Tracer.InfoMsg("Posting results device={0}  devicePollingWorkId={1} correlationId={2} result={3} reason={4}", null, response.GetDeviceId(), overdueWork.DevicePollingWorkId, correlationId, response.State.Result, response.State.Reason);
                // The work item's correlation data is passed by reference, so PostResults writes
                // the new CorrelationId into the work item's own dictionary.
                this.PostResults(new List<MVDeviceResponse> { response }, overdueWork.CorrelationData, correlationId);

            }
        }

        /// <summary>
        /// Submits data asynchronous.
        /// </summary>
        /// <param name="request">The work request.</param>
        /// <param name="cancelToken">The cancel token.</param>
        /// <returns></returns>
        private async Task<MVDeviceResponse> SubmitAsync(MVDeviceRequest request, CancellationToken cancelToken)
        {
            long? id = request.GetDeviceId();
            Tracer.DebugMsg("SubmitAsync device={0}", null, id);
            
            try
            {
                // The call is awaited inside the try, so asynchronous faults are caught too,
                // including an OperationCanceledException raised through the cancel token.
                return await this.mvWorkHandler.SubmitAsync(request, cancelToken);
            }
            catch (Exception e)
            {
                Tracer.WarningMsg("SubmitAsync returned exception", e);
                // Returning null instead of rethrowing lets the caller treat any submission
                // failure as having no response.
                return null;
            }
        }
        

        /// <summary>
        /// Shoulds the retry work asynchronous.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="work">The work.</param>
        /// <returns></returns>
        private async Task<bool> ShouldRetryWork(MVDeviceResponse response, OverdueDevicePollingWork work)
        {
            try
            {
                // The && short-circuits, so RetryWorkMap is consulted only when the threshold
                // query returns false. For example, if the threshold is reached the query returns
                // true, which is negated to false, and the result is false without the response
                // ever being looked at.
                return !await this.pollingWorkManager.PollingRetryThresholdReachedAsync(work.DevicePollingWorkId, work.DeviceId) && RetryWorkMap.ShouldRetryWork(response);
            }
            catch (Exception e)
            {
                Tracer.WarningMsg($"ShouldRetryWork exception", e);
                // A failure while deciding yields false, which sends the caller down the
                // reset-and-post path.
                return false;
            }
        }

        /// <summary>
        /// Creates the request.
        /// </summary>
        /// <param name="mvSnmpItems">The multi-value SNMP items.</param>
        /// <param name="dsDevice">The device.</param>
        /// <param name="credentials">The device credentials.</param>
        /// <returns></returns>
        private static MVDeviceRequest CreateDeviceRequest(IEnumerable<CompositeSnmpItem> mvSnmpItems, DSDevice dsDevice, DeviceCredentials credentials)
        {
            // Credentials are attached to the identifier built from the cached device, and a null
            // credentials value is assigned as it is.
            DeviceIdentifier id = dsDevice.ToDeviceIdentifier();
            id.DeviceCredentials = credentials;

            MVDeviceRequest request = new MVDeviceRequest
            {
                DeviceIdentifier = id,
                MVSnmpItems = mvSnmpItems
            };

            return request;
        }

        /// <summary>
        /// Posts the results.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <param name="correlationData">The correlation data.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        private void PostResults(IEnumerable<MVDeviceResponse> results, Dictionary<string, string> correlationData, Guid correlationId)
        {
            // This is reached only with a null argument; the call in ProcessPollingWorkAsync
            // passes a new list.
            if (results == null)
            {
                Tracer.InfoMsg("Received null results from Submit");
                return;
            }

            foreach (var response in results)
            {
                // A null dictionary is replaced on the first iteration only, and that same
                // dictionary then serves every response.
                if (correlationData == null)
                {
                    correlationData = new Dictionary<string, string>();
                }

                // Overwriting an existing CorrelationId instead of calling Add avoids the
                // exception Dictionary.Add throws on a duplicate key. Correlation data that
                // already carries an id from an earlier post is still posted, with the id
                // replaced.
                if (correlationData.ContainsKey(CorrelationIdKey))
                {
                    correlationData[CorrelationIdKey] = correlationId.ToString();
                }
                else
                {
                    correlationData.Add(CorrelationIdKey, correlationId.ToString());
                }

                // Every response in one call shares the same correlation id. Each is posted as
                // MVDevicePolling work after passing through IP address suppression with the cloud
                // proxy flag.
                this.resultResponder.PostResult(new WorkResult(WorkType.MVDevicePolling, correlationData, response.CreateIPAddressSuppressedResponse(this.cloudProxyData.IPAddressIsNotExposed)));
            }
        }

        public bool CanHandle(long workType)
        {
            return workType == MVDevicePollingWorkType;
        }
    }
}
