namespace IXVEVO.Fms.Connector.Ext.Persist
{
    using System.Collections.Generic;
    using IXVEVO.Fms.Connector.Ext.Discovery;

    /// <summary>
    /// The public members of ScheduledDiscoveryDS, its one implementation.
    /// </summary>
    public interface IScheduledDiscoveryDS
    {
        IEnumerable<ScheduledDiscovery> RetrieveDiscoveries();
        ScheduledDiscovery Create(DeviceDiscoverySettings settings);
        bool UpdateInfo(int id, DiscoveryScheduleInfo info);
        bool Delete(int id);
    }
}
