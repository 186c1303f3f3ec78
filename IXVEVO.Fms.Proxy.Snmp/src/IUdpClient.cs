namespace IXVEVO.Fms.Proxy.Snmp
{
    using System;
    using System.Net;

    /// <summary>
    /// Interface for User Datagram Protocol (UDP)
    /// </summary>
    public interface IUdpClient : IDisposable
    {
        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        int Timeout { get; set; }

        /// <summary>
        /// Connects the specified host name.
        /// </summary>
        /// <param name="hostName">
        /// The host name.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        void Connect(string hostName, int port);

        /// <summary>
        /// Sends the specified data.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="length">
        /// The length.
        /// </param>
        /// <returns>
        /// The bytes sent.
        /// </returns>
        int Send(byte[] data, int length);

        /// <summary>
        /// Receives the specified remote end point.
        /// </summary>
        /// <param name="remoteEndPoint">
        /// The remote end point.
        /// </param>
        /// <returns>
        /// The data received.
        /// </returns>
        byte[] Receive(IPEndPoint remoteEndPoint);

        /// <summary>
        /// Closes this instance.
        /// </summary>
        void Close();
    }
}
