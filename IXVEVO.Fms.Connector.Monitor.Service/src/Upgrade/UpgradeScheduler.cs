/*
 * Turns a scheduled upgrade request into a Windows scheduled task stored at a fixed path under
 * IXVEVO\JAMC. It also clears that task's registry entries by its leaf name, with both actions
 * going through the injected IScheduledTask.
 */
using System;
using IXVEVO.Fms.Connector.Monitor.Web;

namespace IXVEVO.Fms.Connector.Monitor.Upgrade
{
    internal class UpgradeScheduler : IUpgradeScheduler
    {
        private readonly IScheduledTask itsScheduledTask;
        private const string taskPath = "\\IXVEVO\\JAMC\\ConnectorUpgrade";
        private const string taskName = "ConnectorUpgrade";

        public UpgradeScheduler(IScheduledTask scheduledTask)
        {
            this.itsScheduledTask = scheduledTask;
        }

        public bool SchedulerUpgrade(ScheduledUpgradeRequest request)
        {
            if(request == null)
                throw new ArgumentNullException("request", "Required argument is null");

            // Delay is in seconds, so a request with Delay 30 schedules the installer 30 seconds
            // after the task is registered.
            return this.itsScheduledTask.Create(taskPath, request.InstallerLocation, request.InstallerArguments, TimeSpan.FromSeconds(request.Delay));
        }

        public CleanTaskSchedulerResponse CleanScheduler()
        {
            // Passes only the leaf name, because CleanTaskScheduler itself prefixes the
            // Tree\IXVEVO\JAMC registry path that matches taskPath.
            return this.itsScheduledTask.CleanTaskScheduler(taskName);
        }
    }
}
