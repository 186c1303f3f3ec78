namespace IXVEVO.Fms.Connector.Ext.Web.SDA.Internal
{
    using System.Linq;
    using System.Net;
    using System.Web.Http;
    using System.Web.Http.Description;
    using Base.Web;
    using Common.Diagnostic;
    using Models;
    using Persist;

    /// <summary>
    /// The Resolution Information Controller
    /// </summary>
    public class ResolutionInformationController : BaseInternalController
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(ResolutionInformationController));
        private readonly IDeviceDS dataStore;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResolutionInformationController" /> class.
        /// </summary>
        /// <param name="dataStore">The data store.</param>
        public ResolutionInformationController(IDeviceDS dataStore)
        {
            this.dataStore = dataStore;
        }

        /// <summary>
        /// Gets the resolution information for the specified device id
        /// </summary>
        /// <param name="sdaDeviceId">The SDA device identifier.</param>
        /// <returns>The ResolutionInformation Model</returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet]
        [Route("usb/{sdaDeviceId}/resolutionInformation")]
        [AllowAnonymousAccess]
        public ResolutionInformation Get(string sdaDeviceId)
        {
            // Device ids must be exactly 16 characters, the same rule the HTTP relay applies.
            if (string.IsNullOrWhiteSpace(sdaDeviceId) || (16 != sdaDeviceId.Length))
            {
                Tracer.InfoMsg($"et=SDA, src=ResolutionInformation, msg=Invalid Sda Id, sdaId={sdaDeviceId}");

                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            DSDevice device = GetDevice(sdaDeviceId);

            // Both an identity and a protocol list are needed to build the result. Without them
            // the device counts as unresolved and yields 404.
            if (null == device?.DeviceIdentity || (device.SdaProtocols == null))
            {
                Tracer.InfoMsg($"et=SDA, src=ResolutionInformation, msg=Device Not Resolved, sdaId={sdaDeviceId}");
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            Tracer.DebugMsg($"et=SDA, src=ResolutionInformation, msg=Device Resolved, sdaId={sdaDeviceId}");
            var resolutionInformation = new ResolutionInformation();
            resolutionInformation.DeviceId = sdaDeviceId;
            resolutionInformation.ManagementContractId = device.BitronicsId;
            resolutionInformation.Model = device.DeviceIdentity.ModelName;
            // Splits on commas only, without trimming. "HTTP,PML" gives ["HTTP", "PML"], while
            // "HTTP, PML" keeps " PML" with its leading space.
            resolutionInformation.Protocols = device.SdaProtocols.Split(new[]
            {
                ','
            });

            return resolutionInformation;
        }

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <param name="sdaDeviceId">The sda device id.</param>
        /// <returns>The Device value.</returns>
        private DSDevice GetDevice(string sdaDeviceId)
        {
            // Only announced devices are searched, and the first match on SdaDeviceId wins.
            return dataStore.RetrieveAnnouncedDevices().FirstOrDefault(dev => sdaDeviceId == dev.SdaDeviceId);
        }
    }
}
