/*
 * Handles one kind of Work, named by WorkType, asynchronously with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IWorkHandler
    {
        WorkType WorkType { get; }

        Task HandleAsync(Work work, CancellationToken cancelToken);
    }
}
