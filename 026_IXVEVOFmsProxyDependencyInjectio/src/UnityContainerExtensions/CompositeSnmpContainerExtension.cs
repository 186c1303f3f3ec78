using Microsoft.Practices.Unity;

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
