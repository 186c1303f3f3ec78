using IXVEVO.Fms.Connector.Monitor.Web;

namespace IXVEVO.Fms.Connector.Monitor.Upgrade
{
    public interface IUpgradeScheduler
    {
        bool SchedulerUpgrade(ScheduledUpgradeRequest request);

        /// <summary>
        /// Gives the same response type as IScheduledTask.CleanTaskScheduler, without a task name.
        /// </summary>
        CleanTaskSchedulerResponse CleanScheduler();
    }
}
