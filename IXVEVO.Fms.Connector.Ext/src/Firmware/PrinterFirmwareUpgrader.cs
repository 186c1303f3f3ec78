namespace IXVEVO.Fms.Connector.Ext.Firmware
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;

    /// <summary>
    /// Sends the downloaded image file (already PJL-wrapped where it needs to be) to the device
    /// as it is, over the printer stream.
    /// </summary>
    public class PrinterFirmwareUpgrader : IFirmwareUpgrade
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(PrinterFirmwareUpgrader));

        public async Task<bool> SendFirmwareToDevice(FirmwareJob firmwareJob, IPrinterStreamFactory printerStreamFactory)
        {
            Guard.ArgumentNotNull(firmwareJob, nameof(firmwareJob));
            Guard.ArgumentNotNull(printerStreamFactory, nameof(printerStreamFactory));

            // A null ImageInfo leaves this null; File.OpenRead then throws inside the try, giving
            // false.
            string imageFile = firmwareJob.ImageInfo?.ImageFileName;
            try
            {
                // The file is opened before connecting, so a missing file never opens a
                // connection.
                using (var image = File.OpenRead(imageFile))
                using (var output = await printerStreamFactory.OpenAsync())
                {
                    // Chunks of 65,536 bytes.
                    var buffer = new byte[64 * 1024];
                    long sent = 0;
                    int read;
                    while ((read = await image.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await output.WriteAsync(buffer, 0, read);
                        sent += read;
                        // Reports the running total, e.g. 65536 then 131072, not the size of each
                        // chunk.
                        firmwareJob.Progress?.Report(sent);
                    }

                    // Flushed inside the try so a failing flush gives false.
                    await output.FlushAsync();
                    Tracer.InfoMsg("Sent {0} bytes of {1} to {2}", null, sent, imageFile, firmwareJob.Address);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, a failed connect included, gives false rather than an exception.
                Tracer.ErrorMsg("Sending {0} to {1} failed", ex, imageFile, firmwareJob.Address);
                return false;
            }
        }
    }
}
