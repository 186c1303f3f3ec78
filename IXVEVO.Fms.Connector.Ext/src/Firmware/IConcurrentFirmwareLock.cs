namespace IXVEVO.Fms.Connector.Ext.Firmware
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The public members of ConcurrentLock, its one implementation.
    /// </summary>
    public interface IConcurrentFirmwareLock
    {
        Task AcquireAsync(CancellationToken cancelToken);
        void Release();
    }
}
