/*
 * Maps the directory, environment, file and path interfaces to their wrapper classes with Unity's
 * default transient lifetime, so each resolution creates a new wrapper.
 */
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Monitor.File;
using Unity;
using Unity.Extension;

namespace IXVEVO.Fms.Connector.Monitor.DependencyInjection.UnityContainerExtensions
{
    public class FileContainerExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
            Container.RegisterType<IDirectory, DirectoryWrapper>();
            Container.RegisterType<IEnvironment, EnvironmentWrapper>();
            Container.RegisterType<IFile, FileWrapper>();
            Container.RegisterType<IPath, PathWrapper>();

        }
    }
}
