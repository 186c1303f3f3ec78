using System;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Monitor.Upgrade
{
    /// <summary>
    /// Each call returns a new service that the caller owns and must dispose; ScheduledTask does
    /// this with a using block.
    /// </summary>
    public class MonitorTaskServiceFactory : IMonitorTaskServiceFactory
    {
        public IMonitorTaskService Create()
        {
            // Off Windows the Task Scheduler library fails in its type initializer, and the finalizer of the
            // instance it started then ends the process; the failure is raised here, where ScheduledTask logs it.
            if (OSPlatform.IsUnix())
            {
                throw new PlatformNotSupportedException("The Windows Task Scheduler is not available on this system.");
            }

            return new MonitorTaskService();
        }
    }
}
