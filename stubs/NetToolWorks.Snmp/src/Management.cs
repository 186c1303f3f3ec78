// Stand-in for the NetToolWorks SNMP library's management side (NetToolWorks.Snmp.Management):
// managers that send SNMP v1/v2c get, get-next and set requests over UDP and wait for the agent's
// response. The host may be given as "host" (port 161) or "host:port".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace NetToolWorks.Snmp.Management
{
    public interface IManager : IDisposable
    {
        SnmpVariableCollection Get(string host, string[] objectIdentifiers, int timeout);

        SnmpVariableCollection Get(string host, string objectIdentifier, int timeout);

        SnmpVariableCollection GetNext(string host, string objectIdentifier, int timeout);

        SnmpVariableCollection Set(string host, SnmpVariable variable, int timeout);
    }

    /// <summary>
    /// Raised for a failed request. SnmpMessage holds the agent's response when the agent answered
    /// with an error, and is null when no response came in time.
    /// </summary>
    public class SnmpManagementException : Exception
    {
        public SnmpManagementException(string message, SnmpMessage snmpMessage) : base(message)
        {
            SnmpMessage = snmpMessage;
        }

        public SnmpMessage SnmpMessage { get; }
    }

    public class DecodeErrorEventArgs : ErrorEventArgs
    {
        public DecodeErrorEventArgs(Exception exception, IPEndPoint localEndPoint) : base(exception)
        {
            LocalEndPoint = localEndPoint;
        }

        public IPEndPoint LocalEndPoint { get; }
    }

    public class ManagerFactory
    {
        /// <summary>Raised when a datagram that came in cannot be decoded; the manager goes on waiting.</summary>
        public event EventHandler<DecodeErrorEventArgs> DecodeError;

        /// <summary>Raised when the socket fails; the manager then throws the socket's exception.</summary>
        public event ErrorEventHandler Error;

        public IManager GetVersion1Manager(string community, IPEndPoint localEndPoint)
        {
            return new CommunityManager(this, () => new SnmpVersion1(), community, localEndPoint);
        }

        public IManager GetVersion2CManager(string community, IPEndPoint localEndPoint)
        {
            return new CommunityManager(this, () => new SnmpVersion2C(), community, localEndPoint);
        }

        public IManager GetVersion3Manager(
            string userName,
            string authenticationPassword,
            SnmpAuthenticationAlgorithm authenticationAlgorithm,
            string privacyPassword,
            SnmpPrivacyAlgorithm privacyAlgorithm,
            SnmpContextInformation contextInformation,
            IPEndPoint localEndPoint)
        {
            return new Version3Manager();
        }

        internal void OnDecodeError(Exception exception, IPEndPoint localEndPoint)
        {
            DecodeError?.Invoke(this, new DecodeErrorEventArgs(exception, localEndPoint));
        }

        internal void OnError(Exception exception)
        {
            Error?.Invoke(this, new ErrorEventArgs(exception));
        }
    }

    internal class CommunityManager : IManager
    {
        private static int lastRequestId = Environment.TickCount & 0x3FFFFFFF;

        private readonly ManagerFactory factory;
        private readonly Func<SnmpMessage> createMessage;
        private readonly string community;
        private readonly IPEndPoint localEndPoint;
        private Socket socket;

        public CommunityManager(ManagerFactory factory, Func<SnmpMessage> createMessage, string community, IPEndPoint localEndPoint)
        {
            this.factory = factory;
            this.createMessage = createMessage;
            this.community = community;
            this.localEndPoint = localEndPoint ?? new IPEndPoint(IPAddress.Any, 0);
        }

        public SnmpVariableCollection Get(string host, string[] objectIdentifiers, int timeout)
        {
            return Send(host, new GetPdu(), objectIdentifiers.Select(oid => new SnmpNullVariable(oid)), timeout);
        }

        public SnmpVariableCollection Get(string host, string objectIdentifier, int timeout)
        {
            return Send(host, new GetPdu(), new[] { new SnmpNullVariable(objectIdentifier) }, timeout);
        }

        public SnmpVariableCollection GetNext(string host, string objectIdentifier, int timeout)
        {
            return Send(host, new GetNextPdu(), new[] { new SnmpNullVariable(objectIdentifier) }, timeout);
        }

        public SnmpVariableCollection Set(string host, SnmpVariable variable, int timeout)
        {
            return Send(host, new SetPdu(), new[] { variable }, timeout);
        }

        public void Dispose()
        {
            socket?.Close();
            socket = null;
        }

        private SnmpVariableCollection Send(string host, CommonPduBase pdu, IEnumerable<SnmpVariable> variables, int timeout)
        {
            var agent = ResolveAgent(host);
            pdu.RequestID = Interlocked.Increment(ref lastRequestId) & 0x7FFFFFFF;
            foreach (var variable in variables)
            {
                pdu.Variables.Add(variable);
            }
            var request = createMessage();
            request.Community = community;
            request.PDU = pdu;

            if (socket == null)
            {
                socket = new Socket(localEndPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                socket.Bind(localEndPoint);
            }
            try
            {
                socket.SendTo(request.Encode(), agent);
                var deadline = DateTime.UtcNow.AddMilliseconds(timeout);
                var buffer = new byte[65535];
                for (var left = timeout; left > 0; left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds)
                {
                    if (!socket.Poll(left * 1000, SelectMode.SelectRead))
                    {
                        break;
                    }
                    EndPoint from = new IPEndPoint(agent.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                    int length;
                    try
                    {
                        length = socket.ReceiveFrom(buffer, ref from);
                    }
                    catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset || e.SocketErrorCode == SocketError.ConnectionRefused)
                    {
                        // An ICMP port-unreachable report: no agent there, so wait out the timeout.
                        continue;
                    }
                    var response = createMessage();
                    try
                    {
                        response.Decode(buffer.Take(length).ToArray());
                    }
                    catch (Exception e) when (e is SnmpException || e is OverflowException || e is FormatException)
                    {
                        factory.OnDecodeError(e, (IPEndPoint)socket.LocalEndPoint);
                        continue;
                    }
                    if (response.PDU.RequestID != pdu.RequestID || response.PDU.Type != PduType.Response)
                    {
                        continue;
                    }
                    if (response.PDU.ErrorStatus != SnmpErrorStatus.NoError)
                    {
                        throw new SnmpManagementException(
                            string.Format("Agent {0} answered with error {1} at index {2}", agent, response.PDU.ErrorStatus, response.PDU.ErrorIndex), response);
                    }
                    return response.PDU.Variables;
                }
            }
            catch (SocketException e)
            {
                factory.OnError(e);
                throw;
            }
            throw new SnmpManagementException("Timeout: no response from " + agent + " within " + timeout + " ms", null);
        }

        private static IPEndPoint ResolveAgent(string host)
        {
            int port = 161;
            if (host.StartsWith("[", StringComparison.Ordinal) && host.Contains("]:"))
            {
                port = int.Parse(host.Substring(host.IndexOf("]:", StringComparison.Ordinal) + 2));
                host = host.Substring(1, host.IndexOf(']') - 1);
            }
            else if (host.Count(c => c == ':') == 1)
            {
                port = int.Parse(host.Substring(host.IndexOf(':') + 1));
                host = host.Substring(0, host.IndexOf(':'));
            }
            IPAddress address;
            if (!IPAddress.TryParse(host.Trim('[', ']'), out address))
            {
                address = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork || a.AddressFamily == AddressFamily.InterNetworkV6);
            }
            return new IPEndPoint(address, port);
        }
    }
}
