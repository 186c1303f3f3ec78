/*
 * Handles device work requests from the cloud side. It first adjusts the request according to the
 * "OperationType" correlation entry, then runs it through the device work executor, and its
 * finally block posts the response through the base class. When the correlation data contains
 * "InstantOnDNSPreference", it also reads the device announcement settings from the first response
 * and compares them with the JAMC address resolved for the device. Depending on that comparison it
 * may make a second device call to set them, and it posts a server log describing the outcome. The
 * device data source supplies addressing for CloneToPolicy requests, and the cloud proxy data
 * decides whether IP addresses are hidden in the posted result.
 */
using System;
using System.Collections.Generic;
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
using EAP = EapDeviceLib;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    /// <summary>
    /// Extended cloud proxy work handler
    /// </summary>
    public class DeviceWorkHandler : WorkHandler<DeviceRequest, DeviceResponse>
    {
        /// <summary>
        /// One static tracer is shared by every handler instance; all error, info and debug
        /// messages from this class go through it.
        /// </summary>
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer("DeviceWorkHandler", typeof(DeviceWorkHandler));

        private readonly IDeviceWorkExecutor deviceWorkExecutor;
        private readonly IDeviceAnnouncementUtility deviceAnnouncementUtility;
        private readonly ICloudProxyData cloudProxyData;
        private IDeviceDS deviceDS;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceWorkHandler"/> class.
        /// </summary>
        /// <param name="workResultResponder">Work result responder</param>
        /// <param name="deviceWorkExecutor">Device work executor</param>
        /// <param name="cloudProxyData"> Cloud Proxy Data</param>
        /// <param name="deviceAnnouncementUtility">Device Announcement Utility</param>
        /// <param name="deviceDS">Data Source for device operations</param>
        public DeviceWorkHandler(IWorkResultResponder workResultResponder, IDeviceWorkExecutor deviceWorkExecutor, ICloudProxyData cloudProxyData,
            IDeviceAnnouncementUtility deviceAnnouncementUtility, IDeviceDS deviceDS)
            : base(workResultResponder)
        {
            // deviceAnnouncementUtility is stored without a guard. It is only used in the
            // InstantOnDNSPreference branch and in GetJamcIP.
            Guard.ArgumentNotNull(deviceWorkExecutor, nameof(deviceWorkExecutor));
            Guard.ArgumentNotNull(cloudProxyData, nameof(cloudProxyData));
            Guard.ArgumentNotNull(deviceDS, nameof(deviceDS));

            this.deviceWorkExecutor = deviceWorkExecutor;
            this.cloudProxyData = cloudProxyData;
            this.deviceAnnouncementUtility = deviceAnnouncementUtility;
            this.deviceDS = deviceDS;
        }

        /// <summary>
        /// Asynchronously handle the device work request
        /// </summary>
        /// <param name="correlationData">Correlation data</param>
        /// <param name="request">Device request</param>
        /// <param name="cancelToken">Cancel token</param>
        /// <returns>Task</returns>
        protected override async Task HandleAsync(IDictionary<string, string> correlationData, DeviceRequest request, CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(request, nameof(request));

            string operationType;
            // If the key is absent, operationType stays null. Both branches below are then
            // skipped, and the finally block uses the PostResult overload without a descriptor,
            // because string.Equals with null returns false.
            correlationData.TryGetValue("OperationType", out operationType);

            // Assigned before the try so the finally block always has a response object to log and
            // post.
            var response = new DeviceResponse();
            #region DA on Demand mechanism - part-1

            //If operation is cloneToPolicy(dump switch), fetch ip address of device for policy refresh and pass in DeviceRequest(which in turn goes as DeviceIdentifier)
            try
            {
                // The match is case-insensitive. The device is looked up by its cloud device id,
                // and the request's identifier is replaced with the stored one, so the addressing
                // comes from the data source rather than the incoming request.
                if (operationType != null && string.Equals(operationType, "CloneToPolicy", StringComparison.OrdinalIgnoreCase))
                {
                    var device = deviceDS.GetDeviceByCloudId(request.DeviceIdentifier.DeviceIdentity.DeviceId.Value);
                    if (device == null)
                    {
                        // Returning here still runs the finally block, which posts the response
                        // created above unchanged.
                        return;
                    }
                    request.DeviceIdentifier = device.ToDeviceIdentifier();
                }
                else if (operationType !=null && string.Equals(operationType, "DeviceConfig", StringComparison.OrdinalIgnoreCase))
                {
                    // JArray values are converted to lists first and objects to dictionaries
                    // second, before the executor receives the config items.
                    request.ConvertJArraysToListOfObjects();
                    request.ConvertObjectsToDictionaries();
                }
            #endregion

                // If the work item doesn't contain IP or host, set state to failed
                if (request.DeviceIdentifier?.Addressing == null ||
                    (request.DeviceIdentifier.Addressing.HostName == null && request.DeviceIdentifier.Addressing.IPAddress == null))
                {
                    // With no host name and no IP address, the device is never contacted; the
                    // result is Error with reason MissingConfigInfo.
                    response = new DeviceResponse()
                    {
                        State = new State()
                        {
                            Result = EAP.DeviceResultCode.Error.ToString(),
                            Reason = EAP.DeviceResultReason.MissingConfigInfo.ToString()
                        }
                    };
                }
                else
                {
                    response = await this.deviceWorkExecutor.PerformDeviceWork(request, cancelToken);
                }

                #region DA on Demand mechanism - part-2

                // The mere presence of the key enables this block; its value is only read later,
                // as the DNS preference.
                if (correlationData.ContainsKey("InstantOnDNSPreference"))
                {
                    var serverLogMessage = new StringBuilder();
                    Dictionary<string, string> serverLogCustomData = null;
                    var isDANeedsToBeEnabled = false;
                    var isJamcIPNeedsToBeRefreshed = false;
                    // Every entry starts as "Unknown" so the server log carries these four keys
                    // even when the device returns no matching item. Later writes overwrite them
                    // by item name plus "_Result" or "_Reason".
                    serverLogCustomData = new Dictionary<string, string>
                    {
                        { "DeviceAnnouncementEnable_Result", "Unknown" },
                        { "DeviceAnnouncementEnable_Reason", "Unknown" },
                        { "DeviceAnnouncementConfigServer_Result", "Unknown" },
                        { "DeviceAnnouncementConfigServer_Reason", "Unknown" }
                    };

                    // These defaults are what gets logged when CheckDeviceResponse rejects the
                    // first response.
                    string operationResult = "Failed";
                    string subOperationType = "DAGetOperationFailed";

                    if (this.deviceAnnouncementUtility.CheckDeviceResponse(response))
                    {
                        // Only the text "true", in any letter case, counts as a DNS preference;
                        // any other value means false.
                        bool customerDesiredDNSPreference = correlationData["InstantOnDNSPreference"].Equals("true", StringComparison.OrdinalIgnoreCase);
                        var deviceDAEnableValue = response.ConfigItems.FirstOrDefault(x => x.Name == "DeviceAnnouncementEnable")?.Value.ToString();
                        var deviceAnnouncementConfigServerOnDevice = response.ConfigItems.FirstOrDefault(x => x.Name == "DeviceAnnouncementConfigServer")?.Value.ToString();
                        // An empty string marks the JAMC address to be cleared. Otherwise the
                        // address is resolved from the device addressing, and null means
                        // resolution failed.
                        var jamcIPOnFMS = customerDesiredDNSPreference ? string.Empty : this.GetJamcIP(request?.DeviceIdentifier?.Addressing);
                        serverLogMessage.Append("Customer DNS Preference=" + customerDesiredDNSPreference);
                        if (jamcIPOnFMS == null)
                        {
                            operationResult = "JAMCIPResolutionFailed";
                        }
                        else
                        {
                            // Example: a preference of "true" gives an empty string, so the result
                            // becomes "JAMCIPToBeCleared"; a resolved address gives
                            // "JAMCIPResolutionSuccessfull".
                            operationResult = (jamcIPOnFMS.Equals(string.Empty)) ? "JAMCIPToBeCleared" : "JAMCIPResolutionSuccessfull";
                        }
                        if (deviceDAEnableValue != null && deviceDAEnableValue.Equals("Enabled", StringComparison.OrdinalIgnoreCase))
                        {
                            isDANeedsToBeEnabled = true;
                        }
                        // If device are not equal, trigger DA on Device with new JAMC IP address (may be either already stored in DB or retrieved from JAMC LDAP)
                        if (deviceAnnouncementConfigServerOnDevice != null && jamcIPOnFMS != null)
                        {
                            // This flag is set when the server configured on the device already
                            // equals the FMS value. It is not set when they differ, or when either
                            // value is null.
                            if (jamcIPOnFMS.Equals(deviceAnnouncementConfigServerOnDevice))
                            {
                                isJamcIPNeedsToBeRefreshed = true;
                            }
                        }

                        // Example: the device reports "Enabled" and the same server address, so
                        // both flags are true, no second call is made, and all four entries are
                        // logged as Success/AlreadySet.
                        if (isDANeedsToBeEnabled && isJamcIPNeedsToBeRefreshed)
                        {
                            serverLogCustomData["DeviceAnnouncementEnable_Result"] = "Success";
                            serverLogCustomData["DeviceAnnouncementEnable_Reason"] = "AlreadySet";
                            serverLogCustomData["DeviceAnnouncementConfigServer_Result"] = "Success";
                            serverLogCustomData["DeviceAnnouncementConfigServer_Reason"] = "AlreadySet";
                            subOperationType = "DAOperationComplete";
                            operationResult = "Success";
                        }
                        else
                        {
                            // The set items are built from jamcIPOnFMS, which may be null, empty
                            // or a resolved address.
                            var configItems = this.deviceAnnouncementUtility.CreateInstantOnSetConfigItems(jamcIPOnFMS);
                            if (configItems != null && configItems.Any())
                            {
                                // The request is reused with the new items, and the response is
                                // overwritten. The finally block therefore posts the result of
                                // this set call, not the original read.
                                request.ConfigItems = configItems;
                                response = await this.deviceWorkExecutor.PerformDeviceWork(request, cancelToken);
                                // The device's overall result string becomes the logged operation
                                // result.
                                operationResult = response.State.Result;
                                foreach (var configItem in response.ConfigItems)
                                {
                                    serverLogCustomData[configItem.Name + "_Result"] = configItem.State?.Result;
                                    serverLogCustomData[configItem.Name + "_Reason"] = configItem.State?.Reason;
                                }
                                subOperationType = "DAOperationComplete";
                            }
                            else
                            {
                                operationResult = "Failed";
                                foreach (var configItem in response.ConfigItems)
                                {
                                    // When no set items could be built, each item of the first
                                    // response is marked with operation None and logged as Error
                                    // with reason JAMCIPResolutionFailed.
                                    configItem.Operation = DeviceItemOperation.None;
                                    serverLogCustomData[configItem.Name + "_Result"] = DeviceResultStatus.Error.ToString();
                                    serverLogCustomData[configItem.Name + "_Reason"] = "JAMCIPResolutionFailed";
                                }
                                subOperationType = "DAOperationFailed";
                            }
                        }
                    }
                    else
                    {
                        #region Populate Server Log Custom Data
                        // When the first response fails the check, each named item's state is
                        // copied into the log data. Items with a null name are skipped so no key
                        // is built from a null name.
                        foreach (var configItem in response.ConfigItems)
                        {
                            if (configItem.Name != null)
                            {
                                serverLogCustomData[configItem.Name + "_Result"] = configItem.State?.Result;
                                serverLogCustomData[configItem.Name + "_Reason"] = configItem.State?.Reason;
                            }
                        }
                        #endregion
                    }

                    #region Prepare Server Log Details   
                    // The server log message uses the fixed code "IOH1", the DNS preference text,
                    // the chosen sub-operation and result, and the device identifier.
                    var serverLogServerResponse = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse(
                        "IOH1",
                        serverLogMessage.ToString(),
                        subOperationType,
                        operationResult,
                        request.DeviceIdentifier
                        );
                    foreach (KeyValuePair<string, string> keyValuePair in serverLogCustomData)
                    {
                        serverLogServerResponse.AddCustomData(keyValuePair.Key, keyValuePair.Value);
                    }

                    // The log is posted with the same correlation data as the work result.
                    this.PostServerLog(correlationData, serverLogServerResponse);
                    #endregion
                }
                #endregion
            }
            catch(Exception ex)
            {
                // An AggregateException is unwrapped one level, and each non-null inner message is
                // traced separately; any other exception is traced by its own message.
                if(ex is AggregateException)
                {
                    foreach (var inner in (ex as AggregateException).InnerExceptions)
                    {
                        if (inner != null)
                        {
                            tracer.ErrorMsg($"Error in DeviceWorkHandler {inner.Message}");
                        }
                    }
                }
                else
                { 
                    tracer.ErrorMsg($"Error in DeviceWorkHandler {ex.Message}");
                }
                // Any failure in the try block is reported as InternalError with reason
                // MissingConfigInfo, replacing any partial response.
                response = new DeviceResponse()
                {
                    State = new State()
                    {
                        Result = EAP.DeviceResultCode.InternalError.ToString(),
                        Reason = EAP.DeviceResultReason.MissingConfigInfo.ToString()
                    }
                };
            }
            finally
            {
                var deviceId = string.Empty;
                // The device id in the trace stays empty when the request has no device identity.
                if (request.DeviceIdentifier?.DeviceIdentity?.DeviceId != null)
                {
                    deviceId = request.DeviceIdentifier.DeviceIdentity.DeviceId.ToString();
                }
                tracer.InfoMsg($"PostResult for device={deviceId} with DeviceResultCode={response.State.Result} DeviceResultReason={response.State.Reason}");

                // CloneToPolicy results are posted with the "Descriptor" value from the
                // correlation data; all others use the plain overload.
                if (string.Equals(operationType, "CloneToPolicy", StringComparison.OrdinalIgnoreCase))
                {
                    this.PostResult(correlationData["Descriptor"], correlationData,
                        response.CreateIPAddressSuppressedResponse(this.cloudProxyData.IPAddressIsNotExposed));

                }
                else
                {
                    // Whether IP addresses are removed from the posted response depends on
                    // IPAddressIsNotExposed.
                    this.PostResult(correlationData, response.CreateIPAddressSuppressedResponse(this.cloudProxyData.IPAddressIsNotExposed));
                }

                tracer.DebugMsg("Finish Post from DeviceWorkHandler!");
            }
        }

        /// <summary>
        /// Resolves name to JAMC server address
        /// </summary>
        /// <param name="addressing">Device addressing information</param>
        /// <returns>JAMC IP</returns>
        private string GetJamcIP(Addressing addressing)
        {
            // A null result here makes HandleAsync record "JAMCIPResolutionFailed".
            if (addressing == null)
            {
                return null;
            }

            string jamcIP = null;
            if (!string.IsNullOrEmpty(addressing.IPAddress))
            {
                // The IP address takes precedence over the host name. The asynchronous lookup is
                // waited on synchronously through Result. IPAddress.Parse throws on a malformed
                // string, and that exception lands in the catch block of HandleAsync.
                return this.deviceAnnouncementUtility.GetJamcIP(IPAddress.Parse(addressing.IPAddress)).Result;
            }
            else if (!string.IsNullOrEmpty(addressing.HostName) && addressing.HostName.Contains("."))
            {
                // A host name containing a dot is treated as fully qualified and resolved by name.
                jamcIP = this.deviceAnnouncementUtility.GetJamcIPBasedOnDeviceHostname(addressing.HostName);
            }
            else
            {
                // A missing or single-label host name is only traced, and null is returned.
                tracer.InfoMsg("Device doesn't have fully qualified hostname Hostname = {0}", null, addressing.HostName);
            }
            return jamcIP;
        }

        /// <summary>
        /// Handler specific worktype
        /// </summary>
        public override WorkType WorkType => WorkType.Device;
    }
}
