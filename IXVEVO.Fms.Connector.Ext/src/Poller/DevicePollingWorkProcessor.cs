/*
 * Runs one overdue polling work item against its device and reports timing and outcome as server
 * log results. It first looks up the device; when that lookup fails or is canceled, the failure
 * response is processed and a short DPP2 timing log is posted. Otherwise it builds and submits a
 * request from the work item. When the correlation data carries an InstantOnDNSPreference entry,
 * it compares the device's announcement settings with the resolved endpoint, may submit a second
 * request to set them, and posts an IOHP1 log with per-item results. The final response is then
 * processed, and a DPP1 log records cumulative elapsed times at each stage.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Plugins;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener;
using IXVEVO.Fms.Connector.Ext.Persist;

namespace IXVEVO.Fms.Connector.Ext.Poller
{
    public class DevicePollingWorkProcessor : IPollingWorkProcessor
    {
        private static readonly ITracer Tracer =
            InstrumentationFactory.CreateTracer("DevicePollingWorkProcessor", typeof(DevicePollingWorkProcessor));

        private readonly DevicePollingWorkResultPoster workResultPoster;
        private readonly IDeviceAnnouncementUtility deviceAnnouncementUtility;

        private readonly IPollingWorkProcessorUtility pollingWorkProcessorUtility;
        private readonly IWorkResultResponder resultResponder;

        /// <summary>
        /// Leaves every dependency field null; the base ProcessPollingWorkAsync dereferences them,
        /// so it cannot run on an instance built this way.
        /// </summary>
        protected DevicePollingWorkProcessor()
        {
        }

        public DevicePollingWorkProcessor(DevicePollingWorkResultPoster workResultPoster,
            IDeviceAnnouncementUtility deviceAnnouncementUtility, IPollingWorkProcessorUtility pollingWorkProcessorUtility,
            IWorkResultResponder resultResponder)
        {
            Guard.ArgumentNotNull(workResultPoster, "workResultPoster");
            Guard.ArgumentNotNull(deviceAnnouncementUtility, "deviceAnnouncementUtility");
            Guard.ArgumentNotNull(pollingWorkProcessorUtility, "pollingWorkProcessorUtility");
            Guard.ArgumentNotNull(resultResponder, "resultResponder");

            this.workResultPoster = workResultPoster;
            this.deviceAnnouncementUtility = deviceAnnouncementUtility;
            this.pollingWorkProcessorUtility = pollingWorkProcessorUtility;
            this.resultResponder = resultResponder;
        }

        public virtual async Task ProcessPollingWorkAsync(OverdueDevicePollingWork overdueWork,
            CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(overdueWork, "overdueWork");

            Tracer.InfoMsg("Process polling workitem device={0} devicePollingWorkId={1}", overdueWork.DeviceId,
                overdueWork.DevicePollingWorkId);

            var start = Stopwatch.StartNew();

            // A missing result or device ends processing quietly, and no timing log is posted.
            var result = await pollingWorkProcessorUtility.GetDeviceAsync(overdueWork, cancelToken);

            // Time taken by the device lookup alone; both the DPP1 and DPP2 logs report it as
            // elapsed_1.
            var elpased1 = start.Elapsed;
            if (result == null || result.DSDevice == null)
                return;

            if (result.IsFailedOrCanceledDeviceResponse())
            {
                // The failure response from the lookup goes through the same response processing
                // as a response from a real submit.
                await pollingWorkProcessorUtility.ProcessDeviceResponse(overdueWork, result.InternalDeviceResponse.Response);
                var elpased5 = start.Elapsed;
                // The DPP2 log carries only two checkpoints: the lookup time and the time after
                // the failure response was processed.
                var serverLogMessage = new ServerLogMessageResponse
                {
                    ET = "DPP2",
                    DeviceId = overdueWork.DeviceId
                };
                serverLogMessage.AddCustomData("elapsed_1", elpased1.ToString());
                serverLogMessage.AddCustomData("elapsed_5", elpased5.ToString());
                resultResponder.PostResult(new WorkResult(WorkType.DeviceServerLog,
                    new ServerLogMessageMetadataBuilder().WithDestination(DestinationTargetType.Device,
                        serverLogMessage.DeviceId).Build(), serverLogMessage));
                return;
            }

            var dsDevice = result.DSDevice;

            var addresing = dsDevice.Addressing;

            // This first request uses the work item's config items; the instant-on branch may
            // later reuse this same object with different items.
            var deviceRequest = pollingWorkProcessorUtility.CreateDeviceRequest(overdueWork, dsDevice);

            var deviceResponse =
                await pollingWorkProcessorUtility.SubmitAsync(deviceRequest, dsDevice, overdueWork.CorrelationData,
                    cancelToken);

            var elapsed2 = start.Elapsed;

            var isInstantOn = false;
            var isCustomerDnsEnabled = false;
            var additionalMessage = new StringBuilder();
            // Seeded with "Unknown" so the IOHP1 log always has these four keys, even when no
            // branch below overwrites them.
            var customData = new System.Collections.Generic.Dictionary<string, string>()
            {
                { "DeviceAnnouncementEnable_Result", "Unknown" },
                { "DeviceAnnouncementEnable_Reason", "Unknown" },
                { "DeviceAnnouncementConfigServer_Result", "Unknown" },
                { "DeviceAnnouncementConfigServer_Reason", "Unknown" },
            };

            // These defaults stay in place when the device response fails CheckDeviceResponse.
            string dsOperation = "Failed";
            string dsOperationResultReason = "DAGetOperationFailed";
            // The instant-on check and the IOHP1 log happen only when this key is present; its
            // value counts as true only for a case-insensitive "true".
            if (overdueWork.CorrelationData.ContainsKey("InstantOnDNSPreference"))
            {
                if (deviceAnnouncementUtility.CheckDeviceResponse(deviceResponse))
                {
                    var customerDnsPreference =
                        overdueWork.CorrelationData["InstantOnDNSPreference"].Equals("true",
                            StringComparison.OrdinalIgnoreCase);

                    // Each value is null when the device did not return an item with that name.
                    var deviceAnnouncementEnable = deviceResponse.ConfigItems.FirstOrDefault(x => x.Name == "DeviceAnnouncementEnable")?.Value.ToString();
                    var deviceAnnouncementConfigServer = deviceResponse.ConfigItems.FirstOrDefault(x => x.Name == "DeviceAnnouncementConfigServer")?.Value.ToString();

                    // The endpoint is three-state: empty when the customer prefers its own DNS,
                    // null when resolution failed, and otherwise the resolved address. dsOperation
                    // below is chosen from these three cases.
                    var jamcIpEndPoint = customerDnsPreference ? string.Empty : GetJamcIP(addresing);

                    additionalMessage.Append("Customer DNS Preference=" + customerDnsPreference.ToString());

                    dsOperation = jamcIpEndPoint != null
                        ? (jamcIpEndPoint != string.Empty
                            ? "JAMCIPResolutionSuccessfull"
                            : "JAMCIPToBeCleared")
                        : "JAMCIPResolutionFailed";

                    // Instant-on counts as on only when the device reports "Enabled", in any
                    // letter case.
                    if (deviceAnnouncementEnable != null && deviceAnnouncementEnable.Equals("Enabled", StringComparison.OrdinalIgnoreCase))
                    {
                        isInstantOn = true;
                    }

                    // Uses an exact, case-sensitive match; when the customer DNS preference is
                    // true, the target is empty, so this holds only if the device's config server
                    // is also empty.
                    if (deviceAnnouncementConfigServer != null && jamcIpEndPoint != null && jamcIpEndPoint.Equals(deviceAnnouncementConfigServer))
                    {
                        isCustomerDnsEnabled = true;
                    }

                    // When both settings already match, no write request is sent and the log
                    // reports AlreadySet.
                    if(isInstantOn && isCustomerDnsEnabled)
                    {
                        customData["DeviceAnnouncementEnable_Result"] = "Success";
                        customData["DeviceAnnouncementEnable_Reason"] = "AlreadySet";
                        customData["DeviceAnnouncementConfigServer_Result"] = "Success";
                        customData["DeviceAnnouncementConfigServer_Reason"] = "AlreadySet";
                        dsOperationResultReason = "DAOperationComplete";
                        dsOperation = "Success";
                    }
                    else 
                    {
                        // Otherwise the set items are built from the target endpoint and submitted
                        // through the same request object, which replaces deviceResponse for the
                        // processing step further down.
                        var instantOnConfigItems = deviceAnnouncementUtility.CreateInstantOnSetConfigItems(jamcIpEndPoint);
                        if (instantOnConfigItems != null && instantOnConfigItems.Any())
                        {
                            deviceRequest.ConfigItems = instantOnConfigItems;
                            deviceResponse =
                                await pollingWorkProcessorUtility.SubmitAsync(deviceRequest, dsDevice,
                                    overdueWork.CorrelationData,
                                    cancelToken);
                            // A missing response or state is reported as "Failed".
                            dsOperation = deviceResponse?.State?.Result ?? "Failed";
                            if (deviceResponse?.ConfigItems != null)
                            foreach (var item in deviceResponse.ConfigItems)
                            {
                                // Per-item entries overwrite the seeded defaults, e.g.
                                // DeviceAnnouncementEnable_Result takes the device's result for
                                // that item.
                                customData[item.Name + "_Result"] = item.State?.Result;
                                customData[item.Name + "_Reason"] = item.State?.Reason;
                            }
                            dsOperationResultReason = "DAOperationComplete";
                        }
                        else
                        {
                            // With no set items to send, the items of the first response are
                            // switched to GetValue and logged as failed; that changed response is
                            // what gets processed afterwards.
                            dsOperation = "Failed";
                            foreach (var item in deviceResponse?.ConfigItems)
                            {
                                item.Operation = DeviceItemOperation.GetValue;
                                customData[item.Name + "_Result"] = DeviceResultStatus.Failed.ToString();
                                customData[item.Name + "_Reason"] = "JAMCIPResolutionFailed";
                            }
                            dsOperationResultReason = "DAOperationFailed";
                        }
                    }
                }
                else
                {
                    // The device check failed, so the log copies whatever item states the response
                    // holds, skipping items that have no name.
                    if (deviceResponse?.ConfigItems != null)
                    foreach (var item in deviceResponse.ConfigItems)
                    {
                        if (item.Name != null)
                        {
                            customData[item.Name + "_Result"] = item.State?.Result;
                            customData[item.Name + "_Reason"] = item.State?.Reason;
                        }
                    }
                }

                // The IOHP1 log carries the summary operation, its reason and every customData
                // entry, and is posted together with the work's correlation data.
                var serverlogResponse = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse(
                    "IOHP1",
                    additionalMessage.ToString(),
                    dsOperationResultReason,
                    dsOperation,
                    deviceRequest.DeviceIdentifier);
                foreach(var kvp in customData)
                {
                    serverlogResponse.AddCustomData(kvp.Key, kvp.Value);
                }
                workResultPoster.PostServerLog(overdueWork.CorrelationData, serverlogResponse);
            }

            //Response for enable and disable action.
            var elapsed3 = start.Elapsed;

            // A null response skips processing, but the DPP1 timing log is still posted.
            if (deviceResponse != null)
                await pollingWorkProcessorUtility.ProcessDeviceResponse(overdueWork, deviceResponse);

            var elpased4 = start.Elapsed;
            // All four checkpoints count from the same stopwatch, so each is cumulative and not
            // the length of one stage.
            var processerLog = new ServerLogMessageResponse
            {
                ET = "DPP1",
                DeviceId = overdueWork.DeviceId
            };
            processerLog.AddCustomData("elapsed_1", elpased1.ToString());
            processerLog.AddCustomData("elapsed_2", elapsed2.ToString());
            processerLog.AddCustomData("elapsed_3", elapsed3.ToString());
            processerLog.AddCustomData("elapsed_4", elpased4.ToString());
            resultResponder.PostResult(new WorkResult(WorkType.DeviceServerLog,
                new ServerLogMessageMetadataBuilder().WithDestination(DestinationTargetType.Device,
                    processerLog.DeviceId).Build(), processerLog));
            start.Stop();
        }

        /// <summary>
        /// Prefers the device's IP address, falls back to its hostname only when the hostname has a
        /// dot, and otherwise returns null, which the caller reports as JAMCIPResolutionFailed.
        /// </summary>
        private string GetJamcIP(Addressing addressing)
        {
            string jamcIP = null;
            if (!string.IsNullOrEmpty(addressing.IPAddress))
            {
                // IPAddress.Parse throws on a string that is not a valid address, and .Result
                // blocks this thread until the lookup finishes.
                return deviceAnnouncementUtility.GetJamcIP(IPAddress.Parse(addressing.IPAddress)).Result;
            }
            else if (!string.IsNullOrEmpty(addressing.HostName) && addressing.HostName.Contains("."))
            {
                jamcIP = deviceAnnouncementUtility.GetJamcIPBasedOnDeviceHostname(addressing.HostName);
            }
            else
            {
                Tracer.InfoMsg("Device doesn't have fully qualified hostname Hostname = {0}", addressing.HostName);
            }
            return jamcIP;
        }

        /// <summary>
        /// Accepts every work type except Inventory and ServiceObject.
        /// </summary>
        public bool CanHandle(long workType)
        {
            return workType != (long)WorkType.Inventory && workType != (long)WorkType.ServiceObject;
        }
    }
}
