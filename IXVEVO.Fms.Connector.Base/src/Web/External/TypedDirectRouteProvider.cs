/*
 * Attribute-route provider that registers routes only for controllers assignable to
 * TBaseController. ResolverHelpers pairs it with the type resolver for the same base type.
 */
using System.Collections.Generic;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base.Web.External
{
    /// <summary>
    /// Custom route provider that provides all controllers of a given type
    /// </summary>
    /// <typeparam name="TBaseController">The type of controller</typeparam>
    public class TypedDirectRouteProvider<TBaseController> : DefaultDirectRouteProvider
        where TBaseController : IHttpController
    {
        public override IReadOnlyList<RouteEntry> GetDirectRoutes(HttpControllerDescriptor controllerDescriptor, IReadOnlyList<HttpActionDescriptor> actionDescriptors, IInlineConstraintResolver constraintResolver)
        {
            Guard.ArgumentNotNull(controllerDescriptor, "controllerDescriptor");
            if (typeof(TBaseController).IsAssignableFrom(controllerDescriptor.ControllerType))
            {
                return base.GetDirectRoutes(controllerDescriptor, actionDescriptors, constraintResolver);
            }

            // Any other controller gets an empty route list, so none of its attribute routes exist
            // in this configuration.
            return new RouteEntry[0];
        }
    }
}
