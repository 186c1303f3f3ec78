/*
 * Contract whose Verify result gates every plugin request in the handler.
 */
namespace IXVEVO.Fms.Proxy.Plugins
{
    public interface IPluginCache
    {
        bool Verify();
    }
}
