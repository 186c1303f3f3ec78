using Unity;
using Unity.Extension;
using Unity.Injection;
using Unity.Lifetime;

namespace IXVEVO.Fms.Proxy.DependencyInjection.ContainerModules
{
    /// <summary>All registrations related to the common module.
    /// </summary>
    public class CommonContainerModule : IXVEVO.Fms.Common.DependencyInjection.IContainerModule
    {
        /// <summary>
        /// One extension instance per module object. The IXmppSession registration lives in
        /// CommonContainerExtension; this module only hands that extension out.
        /// </summary>
        private UnityContainerExtension extension = new UnityContainerExtensions.CommonContainerExtension();

        /// <summary>Gets the Unity extension used for registering the CommonContainer.</summary>       
        public UnityContainerExtension Extension { get { return extension; } }
    }
}
