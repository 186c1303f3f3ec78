/*
 * Wraps a Unity container behind IContainer. Each instance creates its own UnityContainer and
 * forwards registration checks and resolution to it. Behavior is added through modules whose Unity
 * extensions are attached in AddModule. Unity resolution failures surface as ContainerException,
 * and the generic extension methods give typed versions of the three lookups. Subclasses decide
 * which modules AddDefaultModules attaches.
 */
using IXVEVO.Fms.Common.Utility;
using Unity;
using System;
using System.Linq;
using System.Collections.Generic;

namespace IXVEVO.Fms.Common.DependencyInjection
{
    public abstract class BaseContainer : IContainer
    {
        private IUnityContainer container;

        protected BaseContainer()
        {
            container = new UnityContainer();
        }

        public bool IsRegistered(Type type)
        {
            return container.IsRegistered(type);
        }

        public object Resolve(Type type)
        {
            try
            {
                return container.Resolve(type);
            }
            catch (ResolutionFailedException ex)
            {
                // Only Unity's resolution failure is translated here; the original stays reachable
                // as InnerException under the fixed "Resolution failed" message.
                throw new ContainerException(ex);
            }
        }

        public IEnumerable<object> ResolveAll(Type type)
        {
            // Unlike Resolve, a failure here is not wrapped in ContainerException.
            return container.ResolveAll(type);
        }

        public abstract void AddDefaultModules();

        public IContainer AddModule(IContainerModule containerModule)
        {
            Guard.ArgumentNotNull(containerModule, "containerModule");

            container.AddExtension(containerModule.Extension);

            // Returning the same container lets module additions be chained.
            return this;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && container != null)
            { 
                container.Dispose();
                // Clearing the field makes a repeated Dispose call do nothing.
                container = null;
            }
        }
    }

    [Serializable]
    public class ContainerException : Exception
    {
        private const string resolutionFailed = "Resolution failed";

        public ContainerException()
            : this(resolutionFailed)
        {
        }

        public ContainerException(string message)
            : base(message)
        {
        }

        public ContainerException(Exception innerException)
            : this(resolutionFailed, innerException)
        {
        }

        public ContainerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ContainerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    public static class ContainerExtensions
    {
        public static bool IsRegistered<T>(this IContainer container)
        {
            Guard.ArgumentNotNull(container, "container");

            return container.IsRegistered(typeof(T));
        }

        public static T Resolve<T>(this IContainer container)
        {
            Guard.ArgumentNotNull(container, "container");

            return (T)container.Resolve(typeof(T));
        }

        public static IEnumerable<T> ResolveAll<T>(this IContainer container)
        {
            Guard.ArgumentNotNull(container, "container");

            // ToList resolves every instance once, here, instead of again on each enumeration.
            return container.ResolveAll(typeof(T)).Cast<T>().ToList();
        }
    }
}
