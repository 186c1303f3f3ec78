namespace IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener
{
    using System.Net.Sockets;
    using System.Threading.Tasks;

    /// <summary>
    /// The public members of TcpListenerWrapper, its one implementation.
    /// </summary>
    public interface ITcpListener
    {
        Task<TcpClient> AcceptTcpClientAsync();
        void Start();
        void StopListener();
    }
}
