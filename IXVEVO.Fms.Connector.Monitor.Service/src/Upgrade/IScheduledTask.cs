using System;

namespace IXVEVO.Fms.Connector.Monitor.Upgrade
{
    public interface IScheduledTask
    {
        /// <summary>
        /// Takes the same arguments, in the same order, as IMonitorTaskService.Register.
        /// </summary>
        bool Create(string taskName, string filePath, string commandLineArgument, TimeSpan delay);

        CleanTaskSchedulerResponse CleanTaskScheduler(string taskName);
    }
}
