using System.Net;
using System.Web.Http;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base.Web;
using IXVEVO.Fms.Connector.Ext.Credentials;

namespace IXVEVO.Fms.Connector.Ext.Web
{
    /// <summary>
    /// Reads, writes and deletes Local credentials by device id. All three routes allow anonymous
    /// access.
    /// </summary>
    [RoutePrefix("api/credentials")]
    public class CredentialsController : BaseInternalController
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(CredentialsController));

        private readonly ICredentialStore credentialStore;

        public CredentialsController(ICredentialStore credentialStore)
        {
            Guard.ArgumentNotNull(credentialStore, "credentialStore");
            this.credentialStore = credentialStore;
        }

        [Route("{deviceId}")]
        [AllowAnonymousAccess]
        public DeviceCredentials Get(int deviceId)
        {
            Tracer.DebugMsg("Get credentials: device=" + deviceId);
            DeviceCredentials credentials = credentialStore.GetCredentials(deviceId, DSCredentialsType.Local);
            // A missing entry becomes 404 rather than an empty 200 body.
            if (credentials == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            return credentials;
        }

        [Route("{deviceId}")]
        [AllowAnonymousAccess]
        public void Put(int deviceId, DeviceCredentials deviceCredentials)
        {
            // A missing or unparsable body binds to null and is rejected with 400 before anything
            // is stored.
            if (deviceCredentials == null)
            {
                Tracer.DebugMsg("Put credentials: deviceCredentials=null, device=" + deviceId);
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            // Only the device id is traced, never the credential values.
            Tracer.DebugMsg("Put credentials: device=" + deviceId);
            credentialStore.StoreCredentials(deviceId, deviceCredentials, DSCredentialsType.Local);
        }

        [Route("{deviceId}")]
        [AllowAnonymousAccess]
        public void Delete(int deviceId)
        {
            Tracer.DebugMsg("Delete credentials: device=" + deviceId);
            credentialStore.DeleteCredentials(deviceId, DSCredentialsType.Local, null);
        }
    }
}
