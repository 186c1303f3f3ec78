using IXVEVO.Fms.Proxy.DependencyInjection.ContainerModules;

namespace IXVEVO.Fms.Proxy.DependencyInjection
{
    /// <summary>
    /// Add the modules in the order their registrations are needed. MockDiscoveryContainerModule
    /// also registers IDiscoveryFacade and can stand where DiscoveryContainerModule is.
    /// </summary>
    public class Container : IXVEVO.Fms.Common.DependencyInjection.BaseContainer
    {
        public override void AddDefaultModules()
        {
            // ProxyContainerModule resolves every IHandler while it registers them, so what the handlers and the
            // CloudProxy take (the counters, the discovery facade off Mono, the composite SNMP) is registered first.
            AddModule(new CommonContainerModule());
            AddModule(new PerformanceCountersContainerModule());
            AddModule(new DiscoveryContainerModule());
            AddModule(new CompositeSnmpContainerModule());
            AddModule(new ProxyContainerModule());
        }
    }
}
