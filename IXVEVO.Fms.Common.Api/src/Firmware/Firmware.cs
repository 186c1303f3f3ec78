using IXVEVO.Fms.Common.Plugins;

namespace IXVEVO.Fms.Common.Api.Proxy.Firmware
{
    /// <summary>
    /// Firmware to install on a device.
    /// </summary>
    public class FirmwareUpgradeRequest
    {
        public DeviceIdentifier DeviceIdentifier { get; set; }

        public FirmwareImageInfo FirmwareInfo { get; set; }
    }

    public class FirmwareUpgradeResponse
    {
        public string OriginalFWVersion { get; set; }

        public string FinalFWVersion { get; set; }

        public DeviceResultReason Reason { get; set; }
    }

    /// <summary>
    /// A firmware image: its file name, size, where to download it, its version and the devices it
    /// fits.
    /// </summary>
    public class FirmwareImageInfo
    {
        public string ImageFileName { get; set; }

        public long Size { get; set; }

        public string SourceUrl { get; set; }

        public string Version { get; set; }

        public string Compatibility { get; set; }
    }
}
