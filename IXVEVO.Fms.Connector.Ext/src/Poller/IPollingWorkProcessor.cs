namespace IXVEVO.Fms.Connector.Ext.Poller
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The public members of DevicePollingWorkProcessor, its one implementation.
    /// </summary>
    public interface IPollingWorkProcessor
    {
        Task ProcessPollingWorkAsync(OverdueDevicePollingWork overdueWork, CancellationToken cancelToken);
        bool CanHandle(long workType);
    }
}
