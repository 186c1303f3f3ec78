namespace IXVEVO.Fms.Connector.Ext.Web
{
    using System.Net;
    using System.Web.Http;
    using System.Web.Http.Description;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base.Web;
    using IXVEVO.Fms.Connector.Ext.Discovery;

    [RoutePrefix("api/scheduleddiscovery")]
    public class ScheduledDiscoveryController : BaseInternalController
    {
        private readonly IDiscoveryScheduleManager discoveryScheduleManager;

        public ScheduledDiscoveryController(IDiscoveryScheduleManager discoveryScheduleManager)
        {
            Guard.ArgumentNotNull(discoveryScheduleManager, "discoveryScheduleManager");
            
            this.discoveryScheduleManager = discoveryScheduleManager;
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        //// POST api/scheduleddiscovery
        //// Creates a discovery schedule
        [Route("")]
        [AllowAnonymousAccess]
        public ScheduledDiscoveryIdentification Post(DeviceDiscoverySettings discoveryRequest)
        {
            Guard.ArgumentNotNull(discoveryRequest, "discoveryRequest");

            DiscoverySettingsValidator.ValidateDiscoveryType(discoveryRequest.DiscoveryType);
            // Passing true requires a recurring interval such as daily; Once or None throw.
            DiscoverySettingsValidator.ValidateDiscoveryRecurrence(discoveryRequest.Recurrence, true);

            if (discoveryRequest.DiscoveryType == DiscoveryType.Specified)
            {
                // The result is discarded; the call serves only to throw on bad ranges, and the
                // original request, ranges included, goes to the schedule manager.
                DiscoverySettingsValidator.ValidateIPRanges(discoveryRequest.AddressRanges);
            }

            var result = this.discoveryScheduleManager.CreateSchedule(discoveryRequest);

            // A null result from the manager means the schedule was not created and becomes 400.
            if (result != null)
            {
                return new ScheduledDiscoveryIdentification() { ScheduleId = result.ScheduleId };
            }

            throw new HttpResponseException(HttpStatusCode.BadRequest);
        }

        [ApiExplorerSettings(IgnoreApi = true)]        
        //// GET api/scheduleddiscovery
        [Route("")]
        [HttpGet]
        [AllowAnonymousAccess]
        public EnumerableResults<ScheduledDiscovery> Get()
        {
            return new EnumerableResults<ScheduledDiscovery>() { Results = this.discoveryScheduleManager.GetSchedules() };
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        //// DELETE api/scheduleddiscovery/5
        //// Deletes a discovery schedule
        [Route("{scheduledDiscoveryId}")]
        [AllowAnonymousAccess]
        public void Delete(int scheduledDiscoveryId)
        {
            // A false return, such as for an unknown id, becomes 404.
            if (!this.discoveryScheduleManager.DeleteSchedule(scheduledDiscoveryId))
            {
                throw new HttpResponseException(System.Net.HttpStatusCode.NotFound);
            }            
        }
    }
    
    /// <summary>
    /// Model to identify a created discovery schedule
    /// </summary>
    public class ScheduledDiscoveryIdentification
    {
        public int ScheduleId { get; set; }
    }
}
