namespace IXVEVO.Fms.Connector.Ext.Web.SDA.Internal
{
    using System.Linq;
    using System.Net;
    using System.Web.Http;
    using System.Web.Http.Description;

    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Connector.Base.Web;
    using IXVEVO.Fms.Connector.Ext.DeviceComm;
    using IXVEVO.Fms.Connector.Ext.Persist;

    public class DeviceResolveController : BaseInternalController
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DeviceResolveController));

        private readonly IDeviceCache deviceCache;

        private readonly IDeviceDS deviceStore;

        public DeviceResolveController(IDeviceCache deviceCache, IDeviceDS deviceStore)
        {
            this.deviceCache = deviceCache;
            this.deviceStore = deviceStore;
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpPost]
        [Route("usb/{sdaDeviceId}/deviceResolve")]
        [AllowAnonymousAccess]
        public void Post(string sdaDeviceId)
        {
            // Ids are exactly 16 characters; anything else, or a blank id, gives 400 before the
            // store is queried.
            if (string.IsNullOrWhiteSpace(sdaDeviceId) || sdaDeviceId.Length != 16)
            {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            var devicesDs = this.deviceStore.RetrieveAnnouncedDevices();

            // Matching is exact and case-sensitive; the first announced device with this id wins.
            var foundDevice = devicesDs.FirstOrDefault(device => device.SdaDeviceId == sdaDeviceId);
            if (foundDevice == null)
            {
                Tracer.InfoMsg("et=SDA, src=DeviceResolve, msg=Unable to find sda device with sdaId:" + sdaDeviceId);
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            // A device counts as already resolved when both serial number and host name match a
            // cached device; a matching serial alone is not enough.
            var cachedDevice = this.deviceCache.GetDevices().FirstOrDefault(device => device.DeviceIdentity.SerialNumber == foundDevice.DeviceIdentity.SerialNumber && device.Addressing.HostName == foundDevice.Addressing.HostName);
            if (cachedDevice != null)
            {
                Tracer.DebugMsg("et=SDA, src=DeviceResolve, msg=Sda device has been previously resolved with sdaId:" + sdaDeviceId);
                // A repeat request for an already resolved device returns success without
                // resolving again.
                return;
            }

            Tracer.DebugMsg("et=SDA, src=DeviceResolve, msg=Attempting to resolve device with sdaId:" + sdaDeviceId);

            // Resolve device, skipping fulltest because sda directly talks to device over usb
            this.deviceCache.ResolveDeviceAsync(new DeviceIdentifier() { Addressing = foundDevice.Addressing, DeviceIdentity = foundDevice.DeviceIdentity }, true, System.Threading.CancellationToken.None);
        }
    }
}
