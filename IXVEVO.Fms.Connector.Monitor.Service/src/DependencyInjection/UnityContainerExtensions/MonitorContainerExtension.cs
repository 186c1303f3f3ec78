/*
 * Registers the settings and TLS port associator implementations, both with transient lifetime.
 */
using IXVEVO.Fms.Connector.Monitor.HttpConfiguration;
using IXVEVO.Fms.Connector.Monitor.Settings;
using Unity;
using Unity.Extension;

namespace IXVEVO.Fms.Connector.Monitor.DependencyInjection.UnityContainerExtensions
{
    public class MonitorContainerExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
            // The bare name Settings resolves to the enclosing Monitor.Settings namespace, so the
            // class needs the qualified form.
            Container.RegisterType<ISettings, Settings.Settings>();
            Container.RegisterType<ITlsPortAssociator, TlsPortAssociator>();
        }
    }
}
