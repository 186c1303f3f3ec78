/*
 * Name, message count and consumer count for one queue, as returned by RetrieveQueueStatistics.
 */
namespace IXVEVO.Fms.Common.Core
{
    public class QueueStatistics
    {
        public string Name { get; set; }
        public int MessageCount { get; set; }
        public int ConsumerCount { get; set; }
    }
}
