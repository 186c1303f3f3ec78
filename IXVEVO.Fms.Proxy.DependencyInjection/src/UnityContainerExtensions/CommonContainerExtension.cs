/*
 * Registers IXmppSession to XmppSession under a container-controlled lifetime, so the container
 * builds one shared instance.
 */
using Unity;
using Unity.Extension;
using Unity.Injection;
using Unity.Lifetime;

using IXVEVO.Fms.Common.Xmpplib;

namespace IXVEVO.Fms.Proxy.DependencyInjection.UnityContainerExtensions
{
    public class CommonContainerExtension : UnityContainerExtension
    {
        /// <summary>
        /// Initializes UnityContainerExtension adding required mappings to the container.
        /// </summary>
        protected override void Initialize()
        {
            using (var lifetimeManager = new ContainerControlledLifetimeManager())
            {
                // The empty InjectionConstructor makes Unity use XmppSession's parameterless
                // constructor rather than resolving arguments.
                Container.RegisterType<IXmppSession, XmppSession>(lifetimeManager, new InjectionConstructor());
            }
        }
    }
}
