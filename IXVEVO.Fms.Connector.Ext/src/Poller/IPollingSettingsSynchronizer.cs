namespace IXVEVO.Fms.Connector.Ext.Poller
{
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Code.EventRouter;
    using IXVEVO.Fms.Connector.Base;

    /// <summary>
    /// The public members of PollingSettingsSynchronizer, its one implementation.
    /// </summary>
    public interface IPollingSettingsSynchronizer
    {
        Task StartAsync();
        void Stop();
        /// <summary>
        /// A reset flag and a source name are given on each call.
        /// </summary>
        Task SynchronizePollingSettingsAsync(bool doResetState, string source);
        ConnectorModuleStatus Status { get; }
        void Dispose();
        /// <summary>
        /// Start is asynchronous, while Stop and event handling are not.
        /// </summary>
        void OnEvent(FmsEvent fmsEvent);
    }
}
