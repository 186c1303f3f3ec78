namespace IXVEVO.Fms.Connector.Ext.Firmware
{
    using System;
    using System.Net;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Api.Proxy.Firmware;

    /// <summary>
    /// One firmware image for one device, with an optional report of the bytes sent so far.
    /// </summary>
    public class FirmwareJob
    {
        public FirmwareJob(FirmwareImageInfo imageInfo, DeviceIdentifier deviceIdentifier, IProgress<long> progress, IPAddress address)
        {
            ImageInfo = imageInfo;
            DeviceIdentifier = deviceIdentifier;
            Progress = progress;
            Address = address;
        }

        public FirmwareImageInfo ImageInfo { get; }

        public DeviceIdentifier DeviceIdentifier { get; }

        public IProgress<long> Progress { get; }

        public IPAddress Address { get; }
    }
}
