/*
 * Declares a disposable TCP client that connects to a host name and port and can be closed.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    using System;

    public interface ITcpClient : IDisposable
    {
        void Connect(string hostName, int port);

        void Close();
    }
}
