namespace IXVEVO.Fms.Connector.Base.Web
{
    using System.Net.Http;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Connector.WebUI.Filter;
    using System.Web.Http;

    /// <summary>
    /// Base Controller for private facing <see cref="ApiController"/>s.
    /// </summary>
    [RequireApiKey]
    public partial class BaseInternalController : ApiController
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseInternalController"/> class.
        /// </summary>
        public BaseInternalController()
        {
        }
    }
}
