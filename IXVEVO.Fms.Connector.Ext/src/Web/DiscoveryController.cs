namespace IXVEVO.Fms.Connector.Ext.Web
{
    using System;
    using System.Web.Http;
    using System.Web.Http.Description;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base.Web;
    using IXVEVO.Fms.Connector.Ext.Discovery;
    using DiscoveryType = IXVEVO.Fms.Connector.Ext.Discovery.DiscoveryType;

    /// <summary>
    /// Controls interactions with Discovery for Windows Client
    /// </summary>
    [RoutePrefix("api/devicediscovery")]
    public class DiscoveryController : BaseInternalController
    {
        /// <summary>
        /// Tracer used for the discovery API controller events
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryController));

        /// <summary>
        /// The logic which will perform the discovery
        /// </summary>
        private readonly IDiscoveryManager discoveryManager;

        /// <summary>
        /// Initializes a new instance of the DiscoveryController class
        /// </summary>
        /// <param name="discoveryManager"> The provided discovery manager instance </param>
        public DiscoveryController(IDiscoveryManager discoveryManager)
        {
            Guard.ArgumentNotNull(discoveryManager, "discoveryManager");

            this.discoveryManager = discoveryManager;
        }
        
        [ApiExplorerSettings(IgnoreApi = true)]
        //// POST api/devicediscovery
        //// Starts a discovery
        [Route("")]
        [AllowAnonymousAccess]
        public DeviceDiscoveryIdentification Post(DeviceDiscoverySettings discoveryRequest)
        {                                   
            // A null body is rejected before any field is read; the type and recurrence checks
            // throw before the discovery manager is touched, so an invalid request starts nothing.
            Guard.ArgumentNotNull(discoveryRequest, "discoveryRequest");
            DiscoverySettingsValidator.ValidateDiscoveryType(discoveryRequest.DiscoveryType);
            // Passing false admits only Once or None; recurring requests belong to the scheduled
            // discovery endpoint.
            DiscoverySettingsValidator.ValidateDiscoveryRecurrence(discoveryRequest.Recurrence, false);
            
            // initialize the discovery request
            DiscoveryRequest discoveryRequestInternal = this.discoveryManager.InitializeLocalDiscoveryRequest();

            // Address ranges are read only for Specified discoveries; an Auto request keeps
            // whatever ranges the initialized request already holds.
            if (discoveryRequest.DiscoveryType == DiscoveryType.Specified)
            {                                
                discoveryRequestInternal.Ranges = DiscoverySettingsValidator.ValidateIPRanges(discoveryRequest.AddressRanges);
            }

            Guid? discoveryId = this.discoveryManager.Start(discoveryRequestInternal);
            // The manager signals a refused start with a null id rather than an exception, so it
            // is mapped to 400 here.
            if (!discoveryId.HasValue)
            {
                throw new HttpResponseException(System.Net.HttpStatusCode.BadRequest);
            }

            Tracer.InfoMsg("Started JAMC initiated discovery, localId={0}", null, discoveryId.ToString());
            
            // Value is safe to read because the null case returned above.
            return new DeviceDiscoveryIdentification() { DiscoveryId = discoveryId.Value };
        }

        [Route("")]
        [ApiExplorerSettings(IgnoreApi = true)]
        //// GET api/devicediscovery        
        [AllowAnonymousAccess]
        public EnumerableResults<DeviceDiscoveryInfo> Get()
        {
            // Every local job is reported with status Running, whatever its real state, and no
            // paging is applied.
            var discoveries = this.discoveryManager.GetLocalJobs();
            var result = new EnumerableResults<DeviceDiscoveryInfo>();
            var results = new System.Collections.Generic.List<DeviceDiscoveryInfo>();
            
            // this controller returns all the local discoveries as running
            foreach (var discovery in discoveries)
            {
                DeviceDiscoveryInfo discoveryResult = new DeviceDiscoveryInfo()
                    {
                        DiscoveryId = discovery.Key,
                        Initiated = discovery.Value.Initiated,
                        DiscoveryType = discovery.Value.DiscoveryType,
                        Status = DiscoveryResponseStatus.Running
                    };

                results.Add(discoveryResult);
            }
                      
            result.Results = results;
            return result;
        }        
        
        [ApiExplorerSettings(IgnoreApi = true)]
        //// PUT api/devicediscovery/5
        //// Cancel a discovery
        [Route("{discoveryId}")]
        [AllowAnonymousAccess]
        public void Put(Guid discoveryId)
        {
            // Any exception from Cancel, not only an unknown id, is reported to the client as 404.
            try
            {
                this.discoveryManager.Cancel(discoveryId);
                Tracer.InfoMsg("Canceling JAMC initiated discovery, localId={0}", null, discoveryId.ToString());
            }
            catch (Exception)
            {
                throw new HttpResponseException(System.Net.HttpStatusCode.NotFound);
            }
        }        
    }
    
    /// <summary>
    /// Model to identify for DIscovery started
    /// </summary>
    public class DeviceDiscoveryIdentification
    {
        public Guid DiscoveryId { get; set; }
    }

    /// <summary>
    /// Model for Device Discover Information for Get Discoveries
    /// </summary>
    public class DeviceDiscoveryInfo
    {   
        public Guid DiscoveryId { get; set; }
        public DateTime Initiated { get; set; }
        public DiscoveryType DiscoveryType { get; set; }
        public DiscoveryResponseStatus Status { get; set; }
    }

    /// <summary>
    /// Not used by the endpoints in this controller.
    /// </summary>
    public class DeviceDiscoveryResult
    {
        public DiscoveryType DiscoveryType { get; set; }
        public DateTime StartTime { get; set; }
        public DiscoveryResponseStatus DiscoveryStatus { get; set; }
        public Guid DiscoveryId { get; set; }
    }    
}
