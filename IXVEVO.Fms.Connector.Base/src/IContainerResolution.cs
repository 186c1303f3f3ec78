/*
 * Resolves connector modules from command-line arguments and a dependency container into an
 * IContainerResolutionData; the resolver is disposable.
 */
using IXVEVO.Fms.Common.DependencyInjection;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IContainerResolution : System.IDisposable
    {
        IContainerResolutionData ResolveContainerModules(string[] args, IContainer container);
    }
}
