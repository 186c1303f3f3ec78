/*
 * Handles an assess-and-remediate work item for one device. It resolves the device from its cloud
 * id, fills in the full device identifier, and runs up to two submissions through IDeviceManager.
 * The first is an assessment of the readable items. When OperationType is "AssessAndRemediate",
 * the second is a remediation of the items AssessAndRemediateEntity selects. The entity holds the
 * request and both results between steps and builds the final ARResponse. Outcomes are posted
 * through PostResult under the correlation data's Descriptor, and exceptions inside the work are
 * caught and posted as failed results instead of being rethrown.
 */
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Ext.DeviceComm;
using IXVEVO.Fms.Connector.Ext.Persist;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy.AssessAndRemediate;

namespace IXVEVO.Fms.Connector.Ext.AssessAndRemediate
{
    public class AssessAndRemediateWorkHandler : WorkHandler<ARDeviceRequest, ARResponse>
    {
        private readonly IDeviceManager deviceManager;
        private readonly IDeviceDS deviceDS;
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(AssessAndRemediateWorkHandler));

        public AssessAndRemediateWorkHandler(
            IWorkResultResponder responder,
            IDeviceManager deviceManager,
            IDeviceDS deviceDS)
            : base(responder)
        {
            Guard.ArgumentNotNull(deviceManager, nameof(deviceManager));
            this.deviceManager = deviceManager;
            Guard.ArgumentNotNull(deviceDS, nameof(deviceDS));
            this.deviceDS = deviceDS;            
        }

        public override WorkType WorkType => WorkType.AssessAndRemediate;

        protected override async Task HandleAsync(
            IDictionary<string, string> correlationData,
            ARDeviceRequest request,
            CancellationToken cancelToken)
        {
            Tracer.InfoMsg("AssessAndRemediateWorkHandler - Enter");

            Guard.ArgumentNotNull(correlationData, nameof(correlationData));
            // These guards run before the try block, so a missing key or empty value propagates to
            // the caller instead of being posted as a failed result.
            Guard.ArgumentNotNullOrEmpty(correlationData["OperationType"], nameof(correlationData));
            Guard.ArgumentNotNullOrEmpty(correlationData["Descriptor"], nameof(correlationData));
            Guard.ArgumentNotNull(request, nameof(request));
            Guard.ArgumentNotNull(cancelToken, nameof(cancelToken));
            Guard.ArgumentNotNull(request.DeviceIdentifier.DeviceIdentity.DeviceId, "deviceId");

            // Any other OperationType value means assessment only.
            bool performRemediation = correlationData["OperationType"] == "AssessAndRemediate";

            try
            {
                Tracer.InfoMsg("Getting device");
                // The stored device is needed both for its identifier and as the target of each
                // SubmitAsync call.
                var device = deviceDS.GetDeviceByCloudId(request.DeviceIdentifier.DeviceIdentity.DeviceId.Value);

                if (device == null)
                {
                    PostErrorResult("deviceDS.GetDeviceByCloudId returned null, device needed", correlationData);
                    return;
                }

				//assign the correct deviceIdentifier 
				var fullDeviceIdentifier = device.ToDeviceIdentifier();
				// The request's identifier is replaced with the stored device's addressing and
				// identity. The entity copies it into the remediation request, so both device
				// calls use it.
				request.DeviceIdentifier.Addressing = fullDeviceIdentifier.Addressing;
				request.DeviceIdentifier.DeviceIdentity = fullDeviceIdentifier.DeviceIdentity;
                //register the value objects to be of proper types
                request.ConvertJArraysToListOfObjects();
                request.ConvertObjectsToDictionaries();
                // One entity per work item; it holds all state for this exchange.
                AssessAndRemediateEntity remediator = new AssessAndRemediateEntity();
                remediator.AssessemtRequest = request;

                var assessmentRequest = remediator.GetAssessmentDeviceRequest();

                // With only set-only items the assessment is skipped and AssessmentResult stays
                // null. The reply's device state then comes from the remediation result.
                if (assessmentRequest?.ConfigItems != null && assessmentRequest.ConfigItems.Count() > 0)
                {
                    Tracer.InfoMsg("Performing assessment");
                    InternalDeviceResponse response = await deviceManager.SubmitAsync(assessmentRequest, device.GetOcvStatus(), device, cancelToken);
                    remediator.AssessmentResult = response?.Response;
                    remediator.AssessmentResult.FixDateTimeConfigs();
                    if (remediator.MissingAssessmentResult)
                    {
                        PostErrorResult("deviceManager.SubmitAsync returned null, assessment result needed", correlationData);
                        return;
                    }
                }

                if (performRemediation)
                {
                    Tracer.InfoMsg("Building remediation");
                    // Remediation is built from the assessment result; with set-only items alone
                    // there is none and only the set-only items are set.
                    DeviceRequest remediationRequest = remediator.BuildRemediationRequest();
                    // When nothing needs setting, RemediationResult stays null and the reply is
                    // built from the assessment alone.
                    if (remediator.HasRemediationRequestConfigItems)
                    {
                        Tracer.InfoMsg("Performing remediation");
                        InternalDeviceResponse response = await deviceManager.SubmitAsync(remediationRequest, device.GetOcvStatus(), device, cancelToken);
                        remediator.RemediationResult = response.Response;
                        remediator.RemediationResult.FixDateTimeConfigs();
                        if (remediator.MissingRemediationResult)
                        {
                            PostErrorResult("deviceManager.SubmitAsync returned null, remediation result needed", correlationData);
                            return;
                        }
                    }
                    else
                    {
                        Tracer.InfoMsg("No config items to remediate");
                    }
                }
                Tracer.InfoMsg("Creating and posting response");
                var result = remediator.BuildAssessAndRemediationResponse();

                PostResult(correlationData["Descriptor"], correlationData,
                    result);
            }
            catch (Exception e)
            {
                // The exception text is appended to the reason posted back.
                PostErrorResult("Unhandled exception occured while performing AssessAndRemediate work." + e, correlationData);
            }
            Tracer.InfoMsg("AssessAndRemediateWorkHandler - Exit");
        }

        /// <summary>
        /// Posts a reply whose device state has Result "Failed" and a Reason prefixed with
        /// "Internal Error: ", and logs the same message.
        /// </summary>
        private void PostErrorResult(string message, IDictionary<string, string> correlationData)
        {
            ARResponse result = new ARResponse();
            result.DevResponse.State.Result = "Failed";
            result.DevResponse.State.Reason = "Internal Error: " + message;

            Tracer.ErrorMsg(message);

            PostResult(correlationData["Descriptor"], correlationData, result);
        }
    }
}
