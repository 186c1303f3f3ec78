/*
 * Serves credential sync work items. A Get request is answered with a merged map of device
 * credentials keyed by long id, drawn from both the credential store and the device store. Any
 * other request writes the supplied map back into those two stores. HandleAsync picks the
 * direction, and only the Get path posts a result through the base class responder.
 */
namespace IXVEVO.Fms.Connector.Ext.Credentials
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;
    using IXVEVO.Fms.Connector.Ext.Persist;
    
    public class CredentialsSyncWorkHandler : WorkHandler<CredentialsSyncRequest, CredentialsSyncResponse>
    {
        private readonly ICredentialStore credentialsStore;

        private readonly IDeviceDS deviceStore;

        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("CredentialsSyncWorkHandler", typeof(CredentialsSyncWorkHandler));

        public CredentialsSyncWorkHandler(IWorkResultResponder responder, ICredentialStore credentialsStore, IDeviceDS deviceStore)
            : base(responder)
        {
            this.credentialsStore = credentialsStore;
            this.deviceStore = deviceStore;
        }

        public override WorkType WorkType
        {
            get
            {
                return WorkType.CredentialsSync;
            }
        }

        protected override Task HandleAsync(
            IDictionary<string, string> correlationData,
            CredentialsSyncRequest request,
            CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(request, "request");
            // Any SyncType other than Get is treated as a set, and a set posts no response back.
            if (request.SyncRequest == SyncType.Get)
            {
                var response = new CredentialsSyncResponse
                                   {
                                       ConnectorId = request.ConnectorId,
                                       Credentials = GetJamCredentials()
                                   };
                Tracer.DebugMsg("et=CSWH, Type=Get, result=JamCredentialsRetrieved");
                PostResult(correlationData, response);
            }
            else
            {
                SetJamCredentials(request.Credentials);
            }
            // All work above runs synchronously, so an already completed task is returned.
            return Task.FromResult(0);
        }

        private Dictionary<long, DeviceCredentials> GetJamCredentials()
        {
            // Entries from the credential store win: a device-store entry is added only when its
            // key is absent. Example: store {-2: A, 5: B} and devices {5: C, 7: D} give {-2: A, 5:
            // B, 7: D}. A null from either source counts as empty.
            Dictionary<long, DeviceCredentials> combinedJamCredentials = credentialsStore.GetJamCredentials() ?? new Dictionary<long, DeviceCredentials>();
            Dictionary<long, DeviceCredentials> deviceCredentials = deviceStore.RetrieveDevicesWithCloudCredentials() ?? new Dictionary<long, DeviceCredentials>();
            foreach (KeyValuePair<long, DeviceCredentials> deviceCredential in deviceCredentials)
            {
                if (!combinedJamCredentials.ContainsKey(deviceCredential.Key))
                {
                    combinedJamCredentials.Add(deviceCredential.Key, deviceCredential.Value);
                }
            }

            return combinedJamCredentials;
        }

        private void SetJamCredentials(Dictionary<long, DeviceCredentials> credentialsToSet)
        {
            // The map must not be null here, since enumerating it would throw, so a non-Get
            // request needs Credentials set.
            foreach (var jamCredentials in credentialsToSet)
            {
                //Global Credentials case uses Id -2
                if (-2 == jamCredentials.Key)
                {
                    // This key goes to the credential store as the Cloud type instead of being
                    // matched to a device.
                    credentialsStore.StoreCredentials(-2, jamCredentials.Value, DSCredentialsType.Cloud);
                }
                else
                {
                    // Other keys are device cloud ids; an id with no matching device is skipped
                    // without logging.
                    DSDevice dsDevice = deviceStore.GetDeviceByCloudId(jamCredentials.Key);
            
                    if (dsDevice != null)
                    {
                        dsDevice.CloudCredentials = jamCredentials.Value;
                        // Set together with the new credentials so that the single upsert below
                        // persists both.
                        dsDevice.DisableCloudCredentialSync = true;
                        deviceStore.UpsertDevice(dsDevice, false, false);
                    }
                }
            }
            Tracer.DebugMsg("et=CSWH, Type=Set, result=JamCredentialsSet");

        }
    }
}
