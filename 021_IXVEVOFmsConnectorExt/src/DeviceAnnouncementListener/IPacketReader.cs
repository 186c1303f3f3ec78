namespace IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener
{
    using System;
    using System.Net;
    using System.IO;
    using System.IO.Compression;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;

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
