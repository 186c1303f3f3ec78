namespace IXVEVO.Fms.Connector.Ext.Poller
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Plugins;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;
    using IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener;
    using IXVEVO.Fms.Connector.Ext.Persist;

    /// <summary>
    /// The public members of DevicePollingWorkProcessor, its one implementation.
    /// </summary>
    public interface IPollingWorkProcessor
    {
        Task ProcessPollingWorkAsync(OverdueDevicePollingWork overdueWork, CancellationToken cancelToken);
        bool CanHandle(long workType);
    }
}
