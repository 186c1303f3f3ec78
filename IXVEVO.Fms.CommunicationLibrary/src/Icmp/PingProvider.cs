using System.Net.NetworkInformation;

namespace IXVEVO.Fms.CommunicationLibrary.Icmp
{
    /// <summary>
    /// Creates pings over System.Net.NetworkInformation.Ping.
    /// </summary>
    internal class PingProvider : IPingProvider
    {
        public IPing CreatePing()
        {
            return new PingWrapper();
        }

        /// <summary>
        /// Each wrapper owns one Ping, which is released only when the caller disposes the wrapper.
        /// </summary>
        private class PingWrapper : IPing
        {
            private readonly Ping ping = new Ping();

            public IPingReply Send(string hostNameOrAddress, int timeout)
            {
                // Only the reply status is kept. The timeout is in milliseconds.
                return new PingReplyWrapper(ping.Send(hostNameOrAddress, timeout).Status);
            }

            public void Dispose()
            {
                ping.Dispose();
            }
        }

        private class PingReplyWrapper : IPingReply
        {
            public PingReplyWrapper(IPStatus status)
            {
                Status = status;
            }

            public IPStatus Status { get; }
        }
    }
}
