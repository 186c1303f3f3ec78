namespace IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener
{
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;

    /// <summary>
    /// The public members of PacketReader, its one implementation.
    /// </summary>
    public interface IPacketReader
    {
        DevicePacket ReadPacket(TcpClient client, out SslStream sslStream);
        void WriteResponse(SslStream sslStream, bool success);
        IPAddress GetClientIP(TcpClient client);
    }
}
