/*
 * Statistics queries that return per-node disk free figures and per-queue message and consumer
 * counts.
 */
using System.Collections.Generic;

namespace IXVEVO.Fms.Common.Core
{
    public interface IQueueManagement
    {
        /// <summary>
        /// Retrieves queue server statistic.
        /// </summary>
        IEnumerable<QueueServerNode> RetrieveServerStatistics();

        IEnumerable<QueueStatistics> RetrieveQueueStatistics();
    }
}
