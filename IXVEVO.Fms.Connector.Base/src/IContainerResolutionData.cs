/*
 * Carries the resolved results: both proxy data objects, the module list, and a task that yields
 * the list of running tasks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IContainerResolutionData
    {
        ICloudProxyData CPData { get; set; }

        ICloudProxyInfo CPInfo { get; set; }

        IEnumerable<IConnectorModule> Modules { get; set; }

        Task<List<Task>> RunningTask { get; set; }
    }
}
