namespace IXVEVO.Fms.Connector.Ext.Persist
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Ext.Discovery;
    using LiteDB;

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
