/*
 * Synchronizes settings from an address asynchronously and returns a bool result.
 */
using System.Threading.Tasks;

namespace IXVEVO.Fms.Connector.Base.GetSettings
{
    public interface ISettingsSynchronizer
    {
        Task<bool> SyncSettingsAsync(string address);
    }
}
