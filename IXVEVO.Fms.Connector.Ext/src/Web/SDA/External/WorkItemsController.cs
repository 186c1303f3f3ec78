namespace IXVEVO.Fms.Connector.Ext.Web.SDA.External
{
    using System.Net;
    using System.Net.Http;
    using System.Web.Http;
    using System.Web.Http.Description;

    using IXVEVO.Fms.Connector.Base.SDA;
    using IXVEVO.Fms.Connector.Base.Web;
    using IXVEVO.Fms.Connector.Base.Web.External;

    /// <summary>
    /// Lets a USB device poll whether work is pending for its SDA device id.
    /// </summary>
    public class WorkItemsController : BaseExternalController
    {
        private readonly IWorkStreamManager workStreamManager;

        public WorkItemsController(IWorkStreamManager workStreamManager)
        {
            this.workStreamManager = workStreamManager;
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet]
        [Route("usb/{sdaDeviceId}/workItems")]
        [AllowAnonymousAccess]
        public HttpResponseMessage Get(string sdaDeviceId)
        {
            // Ids must be exactly 16 characters; anything else gets 400.
            if (string.IsNullOrWhiteSpace(sdaDeviceId) || sdaDeviceId.Length != 16)
            {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            // The flag is consumed on read. The first poll after work is flagged gets 200 and
            // clears it, and later polls get 204 until it is flagged again.
            if (!this.workStreamManager.WorkAvailable.Contains(sdaDeviceId))
            {
                return new HttpResponseMessage(HttpStatusCode.NoContent);
            }

            this.workStreamManager.WorkAvailable.Remove(sdaDeviceId);
            return new HttpResponseMessage(HttpStatusCode.OK);
        }
    }
}
