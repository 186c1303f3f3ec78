namespace IXVEVO.Fms.Connector.Ext.Firmware
{
    using IXVEVO.Fms.Common.Api.Proxy.Firmware;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Net;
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
