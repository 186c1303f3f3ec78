/*
 * Exposes a POST to api/workrequestor that publishes a RequestWorkEvent tagged "testing" through
 * the connector's event router. It allows anonymous access and is hidden from API descriptions.
 */
using System.Web.Http;
using IXVEVO.Fms.Common.Diagnostic;
using System.Web.Http.Description;

namespace IXVEVO.Fms.Connector.Base.Web
{
    [RoutePrefix("api/workrequestor")]
    public class WorkRequestorController : BaseInternalController
    {
        private readonly static ITracer Tracer =
            InstrumentationFactory.CreateTracer(typeof (WorkRequestorController));
        
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("")]
        [HttpPost]
        [AllowAnonymousAccess]
        public void RequestAskForWork()
        {
            Tracer.DebugMsg("RequestAskForWork for testing.");
            ConnectorContext.EventRouter.PublishEvent(new RequestWorkEvent("testing"));
        }
    }
}
