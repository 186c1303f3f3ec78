/*
 * Declares asynchronous connector-upgrade steps that share a ConnectorUpgradeV2Request: starting
 * the upgrade, downloading an installer to disk, and task-scheduler cleanup.
 */
using System.Threading.Tasks;

using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Connector.Base.ConnectorUpgrade
{
    public interface IConnectorUpgradeV2Utility
    {
        Task<bool> StartConnectorUpgradeAsync(ConnectorUpgradeV2Request request);

        Task<string> DownloadInstallerToDiskAsync(string source);

        Task CleanTaskSchedulerAsync(ConnectorUpgradeV2Request request);
    }
}
