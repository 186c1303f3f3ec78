namespace IXVEVO.Fms.Connector.Ext.Firmware
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;

    /// <summary>
    /// The device's raw print port (9100): each stream is a new TCP connection whose writes time
    /// out after the given span.
    /// </summary>
    public class PrinterStreamFactory : IPrinterStreamFactory
    {
        public const int RawPrintPort = 9100;

        private readonly IPAddress address;
        private readonly TimeSpan timeout;

        public PrinterStreamFactory(IPAddress address, TimeSpan timeout)
        {
            this.address = address ?? throw new ArgumentNullException(nameof(address));
            this.timeout = timeout;
        }

        public async Task<Stream> OpenAsync()
        {
            // The client matches the address family, so IPv6 addresses connect too.
            var client = new TcpClient(address.AddressFamily);
            try
            {
                await client.ConnectAsync(address, RawPrintPort);
                // Set after connecting, so these timeouts don't bound ConnectAsync.
                client.SendTimeout = (int)timeout.TotalMilliseconds;
                client.ReceiveTimeout = (int)timeout.TotalMilliseconds;
                // The stream owns the socket; disposing it closes the connection.
                return new NetworkStream(client.Client, true);
            }
            catch
            {
                client.Close();
                throw;
            }
        }
    }
}
