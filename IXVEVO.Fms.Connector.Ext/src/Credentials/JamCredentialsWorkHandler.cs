/*
 * Handles device-credential work posted by the Cloud, reading the target device id from the
 * correlation data. Global requests go to the credential store under reserved id -2 with the Cloud
 * type. Per-device add, update and remove requests are checked against the device data store and
 * then handed to the device cache. A response echoing the request is posted back for every
 * request, whether or not the action succeeded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Ext.DeviceComm;
using IXVEVO.Fms.Connector.Ext.Persist;
using WorkType = IXVEVO.Fms.Common.Api.Proxy.WorkType;

#pragma warning disable 1591


namespace IXVEVO.Fms.Connector.Ext.Credentials
{
    /// <summary>
    /// Posted by the Cloud for each change to Device Credentials.
    /// </summary>
    public class JamCredentialsWorkHandler : WorkHandler<DeviceCredentialsRequest, object>
    {
        private static readonly ITracer Tracer =
            InstrumentationFactory.CreateTracer("JamCredentialsWorkHandler",
                typeof(JamCredentialsWorkHandler));
        private readonly ICredentialStore credentialsStore;

        private readonly IDeviceCache deviceCache;

        private readonly IDeviceDS deviceDS;
        
        public JamCredentialsWorkHandler(IWorkResultResponder responder, ICredentialStore credentialsStore, IDeviceCache deviceCache, IDeviceDS deviceDS) : base(responder)
        {
            this.credentialsStore = credentialsStore;
            this.deviceCache = deviceCache;
            this.deviceDS = deviceDS;
        }

        public override WorkType WorkType
        {
            get { return WorkType.DeviceCredentials; }
        }

        protected override Task HandleAsync(
            IDictionary<string, string> correlationData,
            DeviceCredentialsRequest request,
            CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(request, "request");
            Guard.ArgumentNotNull(correlationData, "correlationData");

            // Throws KeyNotFoundException when the "DeviceId" entry is missing and FormatException
            // when it is not an integer, even for global requests that never use the id.
            var deviceId =
                int.Parse(
                    correlationData["DeviceId"],
                    CultureInfo.InvariantCulture);

            // Used only for the trace line below.
            var deviceString = request.GlobalCredential
                ? "Global"
                : deviceId.ToString(CultureInfo.InvariantCulture);
            Tracer.DebugMsg($"et=JCWH, Action={request.Action} DeviceId={deviceString}");

            // ActionSuccessful starts false and only the switch branches set it, so any other
            // action value is reported as failed.
            var response = new DeviceCredentialsResponse
            {
                Action = request.Action,
                ActionSuccessful = false,
                CredType = request.CredType,
                IsGlobal = request.GlobalCredential,
                IsCredentialSync = request.IsCredentialSync
            };

            switch (request.Action)
            {
                case DeviceCredentialsAction.AddCredentials:
                case DeviceCredentialsAction.UpdateCredentials:
                    if (request.GlobalCredential)
                    {
                        // StoreCredentials encrypts the set for -2, or deletes the Cloud record
                        // when all four groups are null.
                        response.ActionSuccessful = credentialsStore.StoreCredentials(-2, request.Credentials, DSCredentialsType.Cloud);
                        Tracer.DebugMsg($"et=JCWH, DeviceId=Global, result=JamGlobalCredentialUpdated");
                    }
                    else
                    {
                        response.ActionSuccessful = UpdateJamDeviceCredentials(
                            request, deviceId);
                        Tracer.DebugMsg("et=JCWH, DeviceId={0}, result=JamGlobalCredentialUpdated", null, deviceId);
                    }
                    break;
                case DeviceCredentialsAction.RemoveCredentials:
                    if (request.GlobalCredential)
                    {
                        response.ActionSuccessful = credentialsStore.DeleteCredentials(
                            -2,
                            DSCredentialsType.Cloud,
                            request);
                        Tracer.DebugMsg($"et=JCWH, DeviceId=Global, result=JamGlobalCredentialDeleted");
                    }
                    else
                    {
                        // Per-device removal takes the same path as add and update; the request
                        // itself is handed to the device cache.
                        response.ActionSuccessful = UpdateJamDeviceCredentials(
                            request,
                            deviceId);
                        Tracer.DebugMsg("et=JCWH, DeviceId={0}, result=JamGlobalCredentialDeleted", null, deviceId);
                    }
                    break;
            }

            // The response is posted in every case, including failures, and a completed task is
            // returned because all the work above runs synchronously.
            base.PostResult(correlationData, response);
            return Task.FromResult(0);
        }

        /// <summary>
        /// Looks the device up by its cloud id and returns false if none is found or if its
        /// DeviceIdentity.DeviceId differs from the requested id; otherwise the result comes from
        /// the device cache update.
        /// </summary>
        private bool UpdateJamDeviceCredentials(
            DeviceCredentialsRequest request,
            int deviceId)
        {
            var message = string.Empty;
            var device = deviceDS.GetDeviceByCloudId(deviceId);
            if (device == null)
            {
                message = string.Format($"et=JCWH, DeviceId={deviceId}, result=NoDeviceFound");
                Tracer.WarningMsg(message);
                return false;
            }
            else
                if (device.DeviceIdentity.DeviceId != deviceId)
                {
                    message = string.Format($"et=JCWH, DeviceId={deviceId}, result=DeviceMismatch");
                    Tracer.WarningMsg(message);
                    return false;
                }

            return deviceCache.UpdateDevice(request, device);
        }
    }
}
