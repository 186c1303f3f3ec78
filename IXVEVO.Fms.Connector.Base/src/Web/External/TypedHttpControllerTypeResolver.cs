using System;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Http.Routing;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base.Web.External
{
    /// <summary>
    /// Type of controller resolver that will resolve all controllers of a given type.
    /// </summary>
    /// <typeparam name="TBaseController">Base Controller type for resolved controllers.</typeparam>
    public class TypedHttpControllerTypeResolver<TBaseController> : DefaultHttpControllerTypeResolver where TBaseController : IHttpController
    {
        /// <summary>
        /// Constructor. Because a predicate is required for our predicate, we
        /// default one here and then pass the base the required predicate.
        /// </summary>
        public TypedHttpControllerTypeResolver()
            : base(IsExternalController)
        {
        }

        /// <summary>
        /// Function to determine if Type is a supported Controller type.
        /// </summary>
        /// <param name="controllerType">Type to determine</param>
        /// <returns>True if controllerType is TBaseController</returns>
        internal static bool IsExternalController(Type controllerType)
        {
            if (controllerType == null)
            {
                throw new ArgumentNullException("controllerType");
            }

            // IsClass excludes interfaces. IsVisible excludes non-public types and types nested in
            // them. IsAbstract excludes bases such as BaseExternalController itself.
            return controllerType.IsClass &&
                   controllerType.IsVisible &&
                   !controllerType.IsAbstract &&
                   typeof(TBaseController).IsAssignableFrom(controllerType);
        }
    }
}
