/*
 * Base type marking Web API controllers served by the external WebApi host.
 */
using System.Web.Http;

namespace IXVEVO.Fms.Connector.Base.Web.External
{
    public abstract class BaseExternalController : ApiController { }
}
