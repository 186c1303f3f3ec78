/*
 * Disk figures for one node, as returned by IQueueManagement.RetrieveServerStatistics.
 */
namespace IXVEVO.Fms.Common.Core
{
    public class QueueServerNode
    {
        public double DiskFree { get; set; }
        public double DiskFreeLimit { get; set; }
    }
}
