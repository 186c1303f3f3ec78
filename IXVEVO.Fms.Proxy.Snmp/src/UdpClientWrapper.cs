using System;
using System.Net;
using System.Net.Sockets;

namespace IXVEVO.Fms.Proxy.Snmp
{
    /// <summary>
    /// Wrapper of UDP client.
    /// </summary>
    public class UdpClientWrapper : IUdpClient
    {
        private UdpClient internalClient;
        private bool disposed = false;

        /// <summary>
        /// Initializes a new instance of the UdpClientWrapper class.
        /// </summary>
        public UdpClientWrapper()
        {
            internalClient = new UdpClient();
        }

        /// <summary>
        /// Connect to host.
        /// </summary>
        /// <param name="hostName">the host name or IP</param>
        /// <param name="port">the port number</param>
        public void Connect(string hostName, int port)
        {
            internalClient.Client.Blocking = true;
            // Fixes the default remote host, which the endpoint-less Send below depends on.
            internalClient.Connect(hostName, port);
        }

        /// <summary>
        /// Send data to connected host.
        /// </summary>
        /// <param name="data">data to be sent</param>
        /// <param name="length">data length</param>
        /// <returns>length send</returns>
        public int Send(byte[] data, int length)
        {
            internalClient.Client.Blocking = true;
            return internalClient.Send(data, length);
        }

        /// <summary>
        /// Receive data from host.
        /// </summary>
        /// <param name="remoteEndPoint">the IP end point of host</param>
        /// <returns>byte array got</returns>
        public byte[] Receive(IPEndPoint remoteEndPoint)
        {
            // Blocking mode makes Receive wait until a datagram arrives or ReceiveTimeout
            // (milliseconds; 0 waits forever) elapses, which raises SocketException.
            internalClient.Client.Blocking = true;
            return internalClient.Receive(ref remoteEndPoint);
        }

        /// <summary>
        /// Get or set the timeout.
        /// </summary>
        public int Timeout
        {
            get
            {
                int ret = 0;
                // After Dispose the inner client is null, so the getter reports 0 and the setter
                // below is silently ignored.
                if (null != internalClient && null != internalClient.Client)
                {
                    ret = internalClient.Client.ReceiveTimeout;
                }
                return ret;
            }

            set
            {
                if (null != internalClient && null != internalClient.Client)
                {
                    internalClient.Client.ReceiveTimeout = value;
                }
            }
        }

        /// <summary>
        /// Close the connection.
        /// </summary>
        public void Close()
        {
            internalClient.Close();
        }

        /// <summary>
        /// Gets a value indicating whether connection is closed.
        /// </summary>
        internal bool Disposed
        {
            get
            {
                // Never returns true: yields false while live and throws ObjectDisposedException
                // once disposed, so it works as a guard rather than a flag.
                if (!disposed)
                {
                    return disposed;
                }
                    
                throw new ObjectDisposedException("UdpClient");
            }
        }

        /// <summary>
        /// Dispose the connection.
        /// </summary>
        public void Dispose()
        {
            // If already disposed, nothing to do
            this.Dispose(true);
            // No finalizer is declared here; this covers derived classes that add one.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Overridden dispose method.
        /// </summary>
        /// <param name="disposing">is disposing or not</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing && null != internalClient)
                {
                    internalClient.Close();
                    // Nulling marks the socket as released; Timeout checks for this.
                    internalClient = null;
                }

                disposed = true;
            }
        }
    }
}
