/*
 * Unity extension that maps the four upgrade interfaces to their concrete classes. Resolving
 * IUpgradeScheduler then builds UpgradeScheduler, which gets a ScheduledTask with
 * MonitorTaskServiceFactory and TaskSchedulerCleaner injected.
 */
using IXVEVO.Fms.Connector.Monitor.Upgrade;
using Unity;
using Unity.Extension;

namespace IXVEVO.Fms.Connector.Monitor.DependencyInjection.UnityContainerExtensions
{
    public class UpgradeContainerExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
            this.Container.RegisterType<IMonitorTaskServiceFactory, MonitorTaskServiceFactory>()
                .RegisterType<IUpgradeScheduler, UpgradeScheduler>()
                .RegisterType<IScheduledTask, ScheduledTask>()
                .RegisterType<ITaskSchedulerCleaner, TaskSchedulerCleaner>();
        }
    }
}
