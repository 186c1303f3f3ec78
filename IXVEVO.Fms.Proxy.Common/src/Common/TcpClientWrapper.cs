using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;

namespace IXVEVO.Fms.Proxy.Common
{
    /// <summary>
    /// TCP client wrapper for mock implementaion
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class TcpClientWrapper : ITcpClient, IDisposable
    {
        #region Private Property
        
        private TcpClient internalClient;
        
        private bool disposed;
        #endregion
        
        /// <summary>
        /// Initializes a new instance of the <see cref="TcpClientWrapper"/> class
        /// </summary>
        public TcpClientWrapper()
        {
            this.internalClient = new TcpClient();
        }

        /// <summary>
        /// Connection to remote host with specific port
        /// </summary>
        /// <param name="hostName">host information, IP or hostname</param>
        /// <param name="port">port number</param>
        public void Connect(string hostName, int port)
        {
            this.internalClient.Connect(hostName, port);
        }

        /// <summary>
        /// Close TCP client communication
        /// </summary>
        public void Close()
        {
            this.internalClient.Close();
        }

        /// <summary>
        /// Never returns true: while the wrapper is live it returns false, and once disposed,
        /// reading it throws ObjectDisposedException.
        /// </summary>
        internal bool Disposed
        {
            get
            {
                if (!this.disposed)
                {
                    return this.disposed;
                }

                throw new ObjectDisposedException("UdpClient");
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Resources are already released, so finalization is skipped.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Guard makes repeated Dispose calls do nothing after the first.
            if (!this.disposed)
            {
                // The managed client is only touched when called from Dispose(), not from a
                // finalizer path.
                if (disposing && this.internalClient != null)
                {
                    this.internalClient.Close();
                    this.internalClient = null;
                }

                this.disposed = true;
            }
        }
    }
}
