namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;
    using IXVEVO.Fms.Connector.Ext.Persist;
    using IXVEVO.Fms.Connector.Ext.Web;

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
