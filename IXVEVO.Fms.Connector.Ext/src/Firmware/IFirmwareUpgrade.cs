namespace IXVEVO.Fms.Connector.Ext.Firmware
{
    using System.Threading.Tasks;

    /// <summary>
    /// Pushes a firmware image to a device.
    /// </summary>
    public interface IFirmwareUpgrade
    {
        /// <summary>
        /// True when the whole image reached the device.
        /// </summary>
        Task<bool> SendFirmwareToDevice(FirmwareJob firmwareJob, IPrinterStreamFactory printerStreamFactory);
    }
}
