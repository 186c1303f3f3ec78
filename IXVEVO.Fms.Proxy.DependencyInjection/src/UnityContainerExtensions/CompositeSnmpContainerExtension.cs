/*
 * Maps ICompositeSnmp to CompositeSnmp with Unity's default transient lifetime, so each resolve
 * builds a new instance.
 */
using Unity;
using Unity.Extension;
using Unity.Injection;
using Unity.Lifetime;

using IXVEVO.Fms.CommunicationLibrary;

namespace IXVEVO.Fms.Proxy.DependencyInjection.UnityContainerExtensions
{
    public class CompositeSnmpContainerExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
            Container.RegisterType<ICompositeSnmp, CompositeSnmp>();
        }
    }
}
