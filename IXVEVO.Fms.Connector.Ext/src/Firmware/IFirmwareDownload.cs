namespace IXVEVO.Fms.Connector.Ext.Firmware
{
    using IXVEVO.Fms.Common.Api.Proxy.Firmware;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The public members of FirmwareDownload, its one implementation.
    /// </summary>
    public interface IFirmwareDownload
    {
        TaskCompletionSource<FirmwareImageInfo> DownloadFirmwareImageAsync(FirmwareImageInfo firmwareImageInfo, CancellationToken cancelToken);
    }
}
