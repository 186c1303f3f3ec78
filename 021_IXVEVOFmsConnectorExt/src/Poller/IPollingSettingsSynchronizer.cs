namespace IXVEVO.Fms.Connector.Ext.Poller
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Api.Proxy.Poller;
    using IXVEVO.Fms.Common.Code;
    using IXVEVO.Fms.Common.Code.EventRouter;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;

    /// <summary>
    /// The public members of PollingSettingsSynchronizer, its one implementation.
    /// </summary>
    public interface IPollingSettingsSynchronizer
    {
        Task StartAsync();
        void Stop();
        Task SynchronizePollingSettingsAsync(bool doResetState, string source);
        ConnectorModuleStatus Status { get; }
        void Dispose();
        void OnEvent(FmsEvent fmsEvent);
    }
}
