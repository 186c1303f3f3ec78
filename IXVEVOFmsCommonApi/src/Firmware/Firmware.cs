using System;
using System.Collections.Generic;
using System.Globalization;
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

    /// <summary>
    /// A firmware image as its PJL header describes it.
    /// </summary>
    public class PJLFirmwareImageInfo : FirmwareImageInfo
    {
        public PJLFirmwareImageInfo(string imageFileName, string version, DateTime dateCode, List<string> languages, string size)
        {
            ImageFileName = imageFileName;
            Version = version;
            DateCode = dateCode;
            Languages = languages;
            Size = long.Parse(size, NumberStyles.Integer, CultureInfo.CurrentCulture);
        }

        public DateTime DateCode { get; set; }

        public List<string> Languages { get; set; }
    }
}
