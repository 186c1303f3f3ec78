using System.IO;
using System.Reflection;

using Unity;
using Unity.Extension;
using Unity.Injection;
using Unity.Lifetime;

using IXVEVO.Fms.Proxy.Common;
using IXVEVO.IndependentDiscovery;

namespace IXVEVO.Fms.Proxy.DependencyInjection.UnityContainerExtensions
{
    public class MockDiscoveryContainerExtension : UnityContainerExtension
    {
        /// <summary>
        /// Initializes UnityContainerExtension adding required mappings to the container.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.Reflection.Assembly.LoadFrom")]
        protected override void Initialize()
        {
            // Three attempts in turn: the mock by relative path, then the mock beside this
            // assembly, then the real facade. Any exception moves on to the next attempt.
            try
            {
                // Attempt to load the Assembly from the default app directory.
                Assembly mAssembly = Assembly.LoadFrom("IXVEVO.Fms.Proxy.Discovery.Test.DiscoveryMock.dll");

                // Get the actual type (we can't grab it during the configuration registration).
                System.Type mType = mAssembly.GetType("IXVEVO.Fms.Proxy.Discovery.DiscoveryMock.MockDiscovery");

                // The empty InjectionConstructor makes Unity build MockDiscovery through its
                // parameterless constructor.
                Container.RegisterType(typeof(IDiscoveryFacade), mType,
                                new InjectionConstructor());
            }
            catch (System.Exception)
            {
                try
                {
                    // Assembly.LoadFrom resolves a relative path against the current directory,
                    // which can differ from where this assembly lives.
                    string baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    // Attempt to load the Assembly form the executing directory.
                    Assembly mAssembly = Assembly.LoadFrom(Path.Combine(baseDir, "IXVEVO.Fms.Proxy.Discovery.Test.DiscoveryMock.dll"));

                    // Get the actual type (we can't grab it during the configuration registration).
                    System.Type mType = mAssembly.GetType("IXVEVO.Fms.Proxy.Discovery.DiscoveryMock.MockDiscovery");

                    Container.RegisterType(typeof(IDiscoveryFacade), mType,
                                    new InjectionConstructor());
                }
                catch (System.Exception)
                {
                    // If both mock loads fail, the real facade is used off Mono. Under Mono,
                    // nothing is registered for IDiscoveryFacade.
                    if (!CloudProxyEnvironment.RunningMono)
                    {
                        Container.RegisterType<IDiscoveryFacade, DiscoveryFacade>();
                    }
                }
            }
        }
    }
}
