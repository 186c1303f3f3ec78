namespace IXVEVO.Fms.Connector.Ext.Firmware
{
    using System.Globalization;
    using System.IO;
    using System.Text;
    using IXVEVO.Fms.Common.Api.Proxy.Firmware;

    /// <summary>
    /// Wraps a bundle (.bdl) firmware image in a PJL upgrade job: the header comments that
    /// PJLFirmwareParser reads (version, and the image file's date as its date code), then
    /// UPGRADE with the image's size, the image, and the closing UEL.
    /// </summary>
    public static class PJLWrapper
    {
        private const string Uel = "\u001B%-12345X";

        /// <summary>
        /// Writes the wrapped image beside the bundle as .rfu and returns its file name.
        /// </summary>
        public static string CreatePJLWrapper(string bundleFileName, FirmwareImageInfo firmwareImageInfo)
        {
            string wrappedFileName = Path.ChangeExtension(bundleFileName, ".rfu");
            var bundle = new FileInfo(bundleFileName);

            var header = new StringBuilder();
            header.Append(Uel).Append("@PJL\r\n");
            header.Append("@PJL COMMENT VERSION=").Append(firmwareImageInfo?.Version ?? string.Empty).Append("\r\n");
            header.Append("@PJL COMMENT DATECODE=").Append(bundle.LastWriteTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture)).Append("\r\n");
            header.Append("@PJL UPGRADE SIZE=").Append(bundle.Length.ToString(CultureInfo.InvariantCulture)).Append("\r\n");

            using (var output = File.Create(wrappedFileName))
            {
                byte[] head = Encoding.ASCII.GetBytes(header.ToString());
                output.Write(head, 0, head.Length);
                using (var input = bundle.OpenRead())
                {
                    input.CopyTo(output);
                }

                byte[] tail = Encoding.ASCII.GetBytes(Uel);
                output.Write(tail, 0, tail.Length);
            }

            return wrappedFileName;
        }
    }
}
