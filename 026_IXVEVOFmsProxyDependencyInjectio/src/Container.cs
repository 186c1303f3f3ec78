using IXVEVO.Fms.Proxy.DependencyInjection.ContainerModules;

namespace IXVEVO.Fms.Proxy.DependencyInjection
{
    public class Container : IXVEVO.Fms.Common.DependencyInjection.BaseContainer
    {
        public override void AddDefaultModules()
        {
            AddModule(new CommonContainerModule());
            AddModule(new ProxyContainerModule());
            AddModule(new CompositeSnmpContainerModule());
        }
    }
}
