namespace IXVEVO.Fms.Connector.Ext.Firmware
{
    using System.IO;
    using System.Threading.Tasks;

    /// <summary>
    /// Opens the stream that carries print data to a device.
    /// </summary>
    public interface IPrinterStreamFactory
    {
        Task<Stream> OpenAsync();
    }
}
