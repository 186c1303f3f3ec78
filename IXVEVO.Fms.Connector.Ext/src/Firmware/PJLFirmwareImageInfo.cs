namespace IXVEVO.Fms.Connector.Ext.Firmware
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using IXVEVO.Fms.Common.Api.Proxy.Firmware;

    /// <summary>
    /// Image information read from a PJL firmware file's header comments.
    /// </summary>
    public class PJLFirmwareImageInfo : FirmwareImageInfo
    {
        public PJLFirmwareImageInfo(string imageFileName, string version, DateTime dateCode, List<string> languages, string size)
        {
            ImageFileName = imageFileName;
            Version = version;
            DateCode = dateCode;
            // The list is stored as given, not copied, so later changes to it show here.
            Languages = languages;
            // Parsed with the current culture; null or non-integer text leaves Size at 0 instead
            // of throwing.
            long.TryParse(size, NumberStyles.Integer, CultureInfo.CurrentCulture, out long length);
            Size = length;
        }

        public DateTime DateCode { get; }

        public List<string> Languages { get; }
    }
}
