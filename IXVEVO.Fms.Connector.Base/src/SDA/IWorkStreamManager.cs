/*
 * Tracks work streams by SDA id and connection id, with an active state and an oldest-inactive
 * lookup. It pairs work item ids with TaskCompletionSource objects that deliver WorkResponse
 * results, and it exposes counts, a maximum and a stream delay.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using IXVEVO.Fms.Connector.Base.SDA.Models;

namespace IXVEVO.Fms.Connector.Base.SDA
{
    public interface IWorkStreamManager
    {
        int StreamDelay { get; }

        /// <summary>
        /// A HashSet, so duplicate ids collapse into one entry.
        /// </summary>
        HashSet<string> WorkAvailable { get; }

        int WorkStreamCount { get; }

        int WorkStreamMaxCount { get; }

        TaskCompletionSource<WorkResponse> CreateTaskWork(string workItemId);

        WorkStream CreateWorkStream(string sdaId, string connectionId);

        WorkStream GetOldestInactiveStream(bool forceOldest);

        TaskCompletionSource<WorkResponse> GetTaskWork(string workItemId);

        WorkStream GetWorkStream(string sdaId);

        void RemoveWorkStream(string sdaId);

        void UpdateStreamState(string sdaId, bool active);
    }
}
