/*
 * Registry of plugins keyed by command and version. GetPlugin returning null means not yet
 * registered.
 */
using System;

namespace IXVEVO.Fms.Proxy.Plugins
{
    public interface IPluginManager : IDisposable
    {
        void AddPlugin(string command, string version, string pluginAssembly, string path);

        IPluginInfo GetPlugin(string command, string version);

        void CleanupAll();
    }
}
