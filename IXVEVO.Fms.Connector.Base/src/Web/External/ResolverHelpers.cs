using System.Web.Http;
using System.Web.Http.Controllers;

namespace IXVEVO.Fms.Connector.Base.Web.External
{
    /// <summary>
    /// Helper class to return HttpConfiguration that only retains external controllers of a given type
    /// </summary>
    public static class ResolverHelpers
    {
        /// <summary>
        /// Both services filter on T. The type resolver limits which controllers are found, and the
        /// route provider limits which attribute routes are mapped.
        /// </summary>
        internal static HttpConfiguration CreateTypedConfiguration<T>()
           where T : IHttpController
        {
            var httpConfig = new HttpConfiguration();
            {
                // We want to replace the default controller type resolver with one that returns all types of controller
                httpConfig.Services.Replace(typeof(System.Web.Http.Dispatcher.IHttpControllerTypeResolver), new TypedHttpControllerTypeResolver<T>());
                // And that we use a custom routing provider as well which will respect our new functionality.
                httpConfig.MapHttpAttributeRoutes(new TypedDirectRouteProvider<T>());
                return httpConfig;
            }
        }
    }
}
