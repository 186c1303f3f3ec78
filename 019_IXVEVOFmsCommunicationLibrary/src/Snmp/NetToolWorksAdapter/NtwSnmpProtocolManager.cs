namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter
{
    using System.Net.Sockets;

    /// <summary>
    /// Base class for the library-backed protocol managers, holding the socket error handling they
    /// share.
    /// </summary>
    internal abstract class NtwSnmpProtocolManager
    {
        protected static bool ExceptionResolvesToHostNotFound(SocketException exception)
        {
            if (exception == null)
            {
                return false;
            }
            // A name-resolution failure can surface as either NoData or HostNotFound, so both are
            // treated as a missing host. A null exception counts as not found: false.
            return exception.SocketErrorCode == SocketError.NoData || exception.SocketErrorCode == SocketError.HostNotFound;
        }
    }
}
