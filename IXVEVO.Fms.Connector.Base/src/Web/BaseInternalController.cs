using System.Net.Http;
using System.Web.Http;

namespace IXVEVO.Fms.Connector.Base.Web
{
    /// <summary>
    /// The shared base class for the connector's internal API controllers.
    /// </summary>
    public abstract partial class BaseInternalController : ApiController
    {
        // The constructor is in BaseInternalController.Constructor.cs.
    }
}
