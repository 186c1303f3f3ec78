namespace IXVEVO.Fms.Connector.Base.Web
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Http.Dependencies;
    using IXVEVO.Fms.Common.DependencyInjection;
    using IXVEVO.Fms.Common.Utility;

    /// <summary>
    /// Builds Web API's controllers and services from the connector's shared container. A type
    /// the container can't give is answered with null, so Web API falls back to its own; the
    /// container outlives the web app and is not disposed here.
    /// </summary>
    public class DependencyResolver : IDependencyResolver
    {
        private readonly IContainer container;

        public DependencyResolver(IContainer container)
        {
            Guard.ArgumentNotNull(container, "container");
            this.container = container;
        }

        public object GetService(Type serviceType)
        {
            if ((serviceType.IsInterface || serviceType.IsAbstract) && !container.IsRegistered(serviceType))
            {
                return null;
            }

            try
            {
                return container.Resolve(serviceType);
            }
            catch (ContainerException)
            {
                return null;
            }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return container.IsRegistered(serviceType) ? container.ResolveAll(serviceType) : Enumerable.Empty<object>();
        }

        public IDependencyScope BeginScope()
        {
            return this;
        }

        public void Dispose()
        {
        }
    }
}
