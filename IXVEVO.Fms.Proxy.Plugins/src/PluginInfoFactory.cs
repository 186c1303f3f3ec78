namespace IXVEVO.Fms.Proxy.Plugins
{
    /// <summary>
    /// Class to abstract creation of the PluginInfo -> AppDomain creation
    /// </summary>
    public class PluginInfoFactory : IPluginInfoFactory
    {
        public IPluginInfo Create(string command, string version, string pluginAssembly, string path)
        {
            // Constructing the PluginInfo creates its AppDomain and loads the plug-in immediately,
            // so this call can throw a PluginException.
            return new PluginInfo(command, version, pluginAssembly, path);
        }
    }
}
