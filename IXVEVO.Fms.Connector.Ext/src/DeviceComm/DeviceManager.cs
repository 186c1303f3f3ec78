/*
 * Sends a device request through a chain of credential sources until one works. SubmitAsync checks
 * the arguments and cancellation, optionally holds a per-device slot from the item limiter, and
 * calls EapSubmitAsync. EapSubmitAsync builds an ordered list of credential types and writes each
 * set into the request's DeviceIdentifier.DeviceCredentials in turn before passing it to the EAP
 * device manager. The loop ends on success, on cancellation, on a response without state, or on a
 * reason showing the device itself cannot be reached. Success with certain credential types and a
 * known device records those credentials as LastGood.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Common.Utility.Limiters;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Ext.Credentials;
using IXVEVO.Fms.Connector.Ext.Persist;
using IXVEVO.Fms.Common.Plugins;


namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    /// <summary>
    /// Adds credential fallback, throttling and LastGood bookkeeping on top of the EAP device
    /// manager, which does the actual device communication.
    /// </summary>
    public class DeviceManager : IDeviceManager
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("DeviceManager", typeof(DeviceManager));
        private readonly IEapDeviceManager eapDeviceManager;
        private readonly ICredentialStore credentialsStore;
        private readonly IIsvCredManager isvCredManager;
        private readonly ICloudProxyData cloudProxyData;
        /// <summary>
        /// Rate limiter used only around ISV callback credential lookups, and only when throttling
        /// is on.
        /// </summary>
        private IItemRateLimiter<DeviceIdentifierMatcher> deviceRateLimiter;
        /// <summary>
        /// Item limiter held for the whole submission of one device when throttling is on, so
        /// requests matching the same identifier wait their turn.
        /// </summary>
        private IItemLimiter<DeviceIdentifierMatcher> deviceLimiter;

        /// <summary>
        /// If any config item has one of these names, the request verifies credentials, and ISV
        /// callback credentials are left out of the search.
        /// </summary>
        private static readonly List<string> VerifyList =
            new List<string>() { "VerifyAdmin", "VerifySnmpV1V2Read", "VerifySnmpV1V2ReadWrite", "VerifySnmpV3" };

        public DeviceManager(IEapDeviceManager eapDeviceManager, ICredentialStore credentialsStore, IIsvCredManager isvCredManager, ICloudProxyData cloudProxyData, IItemRateLimiter<DeviceIdentifierMatcher> deviceRateLimiter, IItemLimiter<DeviceIdentifierMatcher> deviceLimiter)
        {
            Guard.ArgumentNotNull(eapDeviceManager, "eapDeviceManager");
            Guard.ArgumentNotNull(credentialsStore, "credentialsStore");
            Guard.ArgumentNotNull(isvCredManager, "isvCredManager");
            Guard.ArgumentNotNull(cloudProxyData, "cloudProxyData");
            Guard.ArgumentNotNull(deviceRateLimiter, "deviceRateLimiter");
            Guard.ArgumentNotNull(deviceLimiter, "deviceLimiter");
            this.eapDeviceManager = eapDeviceManager;
            this.credentialsStore = credentialsStore;
            this.isvCredManager = isvCredManager;
            this.cloudProxyData = cloudProxyData;
            this.deviceRateLimiter = deviceRateLimiter;
            this.deviceLimiter = deviceLimiter; 
        }


        /// <summary>
        /// Convenience overload that always asks the EAP layer to perform device verification.
        /// </summary>
        public Task<InternalDeviceResponse> SubmitAsync(DeviceRequest request, OcvStatus ocvStatus, DSDevice dsDevice,
            CancellationToken cancelToken)
        {

            return SubmitAsync(request, ocvStatus, dsDevice, true, cancelToken);
        }

        public async Task<InternalDeviceResponse> SubmitAsync(DeviceRequest request, OcvStatus ocvStatus,
            DSDevice dsDevice, bool performDeviceVerification, CancellationToken cancelToken)
        {
            // Addressing is required because EapSubmitAsync reads its IPAddress or HostName for
            // log messages.
            Guard.ArgumentNotNull(request, "request");
            Guard.ArgumentNotNull(request.DeviceIdentifier, "request.DeviceIdentifier");
            Guard.ArgumentNotNull(request.DeviceIdentifier.Addressing, "request.DeviceIdentifier.Addressing");
            Guard.ArgumentNotNull(request.ConfigItems, "request.ConfigItems");

            // A token that is already cancelled gives a canceled response for the identifier
            // without waiting on the limiter or contacting the device.
            if (cancelToken.IsCancellationRequested)
            {
                Tracer.InfoMsg("SubmitAsync - returning null due to canceling the task.");
                return new InternalDeviceResponse()
                {
                    Response = DeviceResponse.CreateCanceledResponse(request.DeviceIdentifier)
                };
            }

            // The random trace id only ties together the start and completion debug messages of
            // one call.
            Guid traceId = Guid.NewGuid();
            Tracer.DebugMsg($"SubmitAsync starting...trace id={traceId}");
            InternalDeviceResponse deviceResponse = null;
            if (cloudProxyData.ThrottleDeviceRequests)
            {
                DeviceIdentifierMatcher matcher = new DeviceIdentifierMatcher(request.DeviceIdentifier);
                // The slot is released in finally, so a failed or throwing submission does not
                // leave later requests for the device waiting forever.
                await deviceLimiter.WaitItemAsync(matcher);
                try
                {
                    deviceResponse =
                        await
                            EapSubmitAsync(request, dsDevice, ocvStatus, cancelToken, performDeviceVerification);
                }
                finally
                {
                    deviceLimiter.Release(matcher);
                }
            }
            else
            {
                deviceResponse =
                    await
                        EapSubmitAsync(request, dsDevice, ocvStatus, cancelToken, performDeviceVerification);
            }

            Tracer.DebugMsg($"SubmitAsync complete...trace id={traceId}");
            return deviceResponse;
        }

        
        

        private async Task<InternalDeviceResponse> EapSubmitAsync(DeviceRequest request, DSDevice dsDevice,
            OcvStatus ocvStatus, CancellationToken cancelToken, bool performDeviceVerification)
        {
            DeviceResponse response = null;
            
            // Used only in log messages; the IP address wins when present, otherwise the host name
            // is used.
            string deviceHostOrIp = string.IsNullOrEmpty(request.DeviceIdentifier.Addressing.IPAddress) ? request.DeviceIdentifier.Addressing.HostName : request.DeviceIdentifier.Addressing.IPAddress; 
            
            // Example: config items without any VerifyList name give true, so IsvCallback is
            // tried; one item named VerifyAdmin gives false.
            bool skipVerification = !request.ConfigItems.Any(c => VerifyList.Contains(c.Name));
            // Order is the search order. With no dsDevice and no verify item: Device, IsvCallback,
            // Global, GlobalCloud. With a dsDevice and a verify item: Device, LastGood, Local,
            // Global, Cloud, GlobalCloud.
            List<DSCredentialsType> credTypes = new List<DSCredentialsType>();
            credTypes.Add(DSCredentialsType.Device);
            if (dsDevice != null)
            {
                credTypes.Add(DSCredentialsType.LastGood);
            }

            if (skipVerification)
            {
                credTypes.Add(DSCredentialsType.IsvCallback);
            }

            if (dsDevice != null)
            {
                credTypes.Add(DSCredentialsType.Local);
            }

            credTypes.Add(DSCredentialsType.Global);
            if (dsDevice != null)
            {
               credTypes.Add(DSCredentialsType.Cloud);
            }

            credTypes.Add(DSCredentialsType.GlobalCloud);

            InternalDeviceResponse deviceResponse = null;
            // Empty credentials are sent at most once per call, so several sources that return
            // nothing do not repeat the same device attempt.
            bool triedNullCreds = false;
            foreach (DSCredentialsType dsCredentialsType in credTypes)
            {
                DSCredentialsType currentCredType = dsCredentialsType;
                DeviceCredentials creds = null;
                switch (dsCredentialsType)
                {
                    case DSCredentialsType.Device:
                        creds = request.DeviceIdentifier.DeviceCredentials;
                        break;
                    case DSCredentialsType.LastGood:
                        // dsDevice is not null here, since LastGood, Local and Cloud are only
                        // added to the list when a dsDevice was given.
                        creds = dsDevice.LastGoodCredentials;
                        break;
                    case DSCredentialsType.IsvCallback:
                        if (cloudProxyData.ThrottleDeviceRequests)
                        {
                            // The rate-limited slot covers only the ISV lookup, not the device
                            // request that follows.
                            LimitedItem<DeviceIdentifierMatcher> waiting = await deviceRateLimiter.WaitItemRateAsync(new DeviceIdentifierMatcher(request.DeviceIdentifier));
                            try
                            {
                                creds = await isvCredManager.GetDeviceCredentialsAsync(request.DeviceIdentifier);
                            }
                            finally
                            {
                                deviceRateLimiter.Release(waiting);
                            }
                        }
                        else
                        {
                            creds = await isvCredManager.GetDeviceCredentialsAsync(request.DeviceIdentifier);
                        }
                        break;
                    case DSCredentialsType.Local:
                        creds = dsDevice.LocalCredentials;
                        break;
                    case DSCredentialsType.Global:
                        // Global and GlobalCloud come from the credential store under fixed ids
                        // rather than from the device record.
                        creds = credentialsStore.GetCredentials(-1, DSCredentialsType.Local);
                        break;
                    case DSCredentialsType.Cloud:
                        creds = dsDevice.CloudCredentials;
                        break;
                    case DSCredentialsType.GlobalCloud:
                        creds = credentialsStore.GetCredentials(-2, DSCredentialsType.Cloud);
                        break;
                }
                // Null credentials and credentials with all four parts null count alike. The first
                // such set is still sent, which lets the device be tried with defaults; any later
                // empty set is skipped.
                if (creds == null || (creds.Admin == null && creds.SnmpV1V2Read == null && creds.SnmpV1V2ReadWrite == null && creds.SnmpV3 == null))
                {
                    if (triedNullCreds)
                    {
                        Tracer.DebugMsg("EapSubmitAsync() already tried null (default) credentials. Skipping credentials for device={0}, CredentialsType={1}", null, deviceHostOrIp, currentCredType.ToString());
                        continue;
                    }

                    Tracer.DebugMsg("EapSubmitAsync() detected null (default) credentials to try for device={0}, CredentialsType={1}", null, deviceHostOrIp, currentCredType.ToString());
                    triedNullCreds = true;
                }

                // The caller's request object is changed in place, so after the call it carries
                // the last credentials tried.
                request.DeviceIdentifier.DeviceCredentials = creds;
                InternalDeviceRequest internalDeviceRequest = new InternalDeviceRequest() { DeviceRequest = request, OcvStatus = ocvStatus };
                deviceResponse =
                        await eapDeviceManager.SubmitAsync(internalDeviceRequest, performDeviceVerification, cancelToken);
                response = deviceResponse?.Response;
                // A missing response or state ends the search at once and returns whatever came
                // back, skipping the summary logging below.
                if (response?.State == null)
                {
                    Tracer.ErrorMsg("EapSubmitAsync() response or State was null for device={0}.", null, deviceHostOrIp);
                    return deviceResponse;
                }

                // Cancellation stops further attempts; the canceled response is logged and
                // returned after the loop.
                if (response.IsCanceled())
                {
                    Tracer.InfoMsg("EapSubmitAsync exiting due to Cancel");
                    break;
                }

                // Unless fast search is disabled, these reasons describe the device or the OIDs
                // rather than the credentials, so the remaining credentials are not tried.
                if (!cloudProxyData.DisableFastCredentialSearch)
                {
                    if (response.State.ReasonAsEnum() == DeviceResultReason.DVC_TIMEOUT ||
                        response.State.ReasonAsEnum() == DeviceResultReason.DVC_UNREACHABLE ||
                        response.State.ReasonAsEnum() == DeviceResultReason.DVC_NAME_RESOLUTION_FAILED ||
                        response.State.ReasonAsEnum() == DeviceResultReason.SNMP_INVALID_OID ||
                        response.State.ReasonAsEnum() == DeviceResultReason.SNMP_NO_SUCH_OID)
                    {
                        Tracer.InfoMsg($"EapSubmitAsync not retrying. device={deviceHostOrIp}, reason={response.State.Reason} suggests device communication will fail on retry.", null);
                        break;
                    }  
                }

                // Only SUCCESS ends the loop with a result; every other status moves on to the
                // next credential type.
                if (response.State.ResultAsEnum() == DeviceResultStatus.SUCCESS)
                {
                    if (dsDevice != null)
                    {
                        // Device, LastGood, IsvCallback and Local credentials are not stored as
                        // LastGood; only these types, which are not tied to this device's own
                        // record, are.
                        if (dsCredentialsType == DSCredentialsType.Cloud || dsCredentialsType == DSCredentialsType.Global ||
                            dsCredentialsType == 0 ||
                            dsCredentialsType == DSCredentialsType.GlobalCloud)
                        {
                            Tracer.DebugMsg("EapSubmitAsync() Storing LastGood Creds for device={0}, CredentialsType={1}", null, deviceHostOrIp, dsCredentialsType.ToString());
                            credentialsStore.StoreCredentials(dsDevice.Id, creds, DSCredentialsType.LastGood);
                        }
                    }
                    Tracer.DebugMsg("EapSubmitAsync() credentials succeeded device={0}, CredentialsType={1}, response state={2}", null, deviceHostOrIp, dsCredentialsType.ToString(), response.State.Reason);
                    return deviceResponse;
                }
                Tracer.DebugMsg("EapSubmitAsync() credentials failed device={0}, CredentialsType={1}, response state={2}", null, deviceHostOrIp, dsCredentialsType.ToString(), response.State.Reason);
                creds = null;
            }

            // After the loop, response holds the result of the last attempt made, whether the loop
            // ran out of types or broke early.
            if (response?.State != null)
            {
                string result = response.State.Result ?? "Empty result";
                // These reasons are logged as warnings because they point to credential, identity
                // or OID problems; other reasons are logged as information.
                if (response.State.ReasonAsEnum() == DeviceResultReason.DVC_AUTH_FAILURE ||
                    response.State.ReasonAsEnum() == DeviceResultReason.VERIFY_DEVICE_NAME_FAILED ||
                    response.State.ReasonAsEnum() == DeviceResultReason.VERIFY_SERIAL_NUMBER_FAILED ||
                    response.State.ReasonAsEnum() == DeviceResultReason.SNMP_INVALID_OID_FORMAT ||
                    response.State.ReasonAsEnum() == DeviceResultReason.SNMP_EMPTY_OID ||
                    response.State.ReasonAsEnum() == DeviceResultReason.OID_NOT_SUPPORTED ||
                    response.State.ReasonAsEnum() == DeviceResultReason.DVC_CONNECTION_REFUSED)
                {
                    Tracer.WarningMsg("EapSubmitAsync() credentials error detected for device={0}, response state={1}, result={2}", null, deviceHostOrIp, response.State.Reason, result);
                }
                else
                {
                    Tracer.InfoMsg("EapSubmitAsync() device={0}, response state={1}, result={2}", null, deviceHostOrIp, response.State.Reason, result);
                }
            }
            else
            {
                Tracer.WarningMsg("EapSubmitAsync, response is null or response.state is null"); 
            }
            return deviceResponse;
        }
    }
}
