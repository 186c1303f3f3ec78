/*
 * Exposes one GET endpoint that fetches the list of connector upgrade versions from a remote
 * service through the injected client and returns the deserialized result unchanged. Callers must
 * pass the API key check, and an HttpResponseException from the client is logged at info level and
 * rethrown, so the caller still receives the original failure response.
 */
namespace IXVEVO.Fms.Connector.Base.Web
{
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using System.Threading.Tasks;
    using System.Web.Http;

    /// <summary>
    /// Shape each upgrade entry is deserialized into; only a Version property is mapped from the
    /// remote payload.
    /// </summary>
    public class UpgradeVersion
    {
        public string Version { get; set; }
    }

    /// <summary>
    /// Upgrade Versions controller
    /// </summary>
    [RoutePrefix("api/upgradeVersions")]
    public class UpgradeVersionsController : BaseInternalController
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(UpgradeVersionsController));

        private readonly IJamServicesClient jamServicesClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpgradeVersionsController"/> class.
        /// </summary>
        /// <param name="jamServicesClient">The jam services client.</param>
        public UpgradeVersionsController(IJamServicesClient jamServicesClient)
        {
            this.jamServicesClient = jamServicesClient;
        }

        /// <summary>
        /// Get upgrade versions
        /// </summary>
        [HttpGet]
        [RequireApiKey]
        [Route("")]
        public async Task<EnumerableResults<UpgradeVersion>> Get()
        {
            try
            {
                return await jamServicesClient.GetAsync<EnumerableResults<UpgradeVersion>>("/ProxyAPI/ConnectorUpgradeVersions");
            }
            catch (HttpResponseException ex)
            {
                Tracer.InfoMsg("Exception while getting connector upgrade versions", ex);
                // A bare throw keeps the original exception and its response message, so the
                // framework returns the remote status rather than a new error.
                throw;
            }
        }
    }
}
