namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    using System.Collections.Generic;

    /// <summary>
    /// The public members of DiscoveryScheduleManager, its one implementation.
    /// </summary>
    public interface IDiscoveryScheduleManager
    {
        IEnumerable<ScheduledDiscovery> GetSchedules();
        bool DeleteSchedule(int scheduleId);
        ScheduledDiscovery CreateSchedule(DeviceDiscoverySettings deviceDiscoverySettings);
        void StartScheduledDiscoveryAndUpdate(ScheduledDiscovery scheduledDiscovery);
    }
}
