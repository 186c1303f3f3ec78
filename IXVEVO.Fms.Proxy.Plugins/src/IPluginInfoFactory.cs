/*
 * Builds an IPluginInfo from command, version, assembly and folder.
 */
namespace IXVEVO.Fms.Proxy.Plugins
{
    public interface IPluginInfoFactory
    {
        IPluginInfo Create(string command, string version, string pluginAssembly, string path);
    }
}
