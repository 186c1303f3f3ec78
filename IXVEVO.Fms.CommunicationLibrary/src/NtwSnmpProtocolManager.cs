namespace IXVEVO.Fms.CommunicationLibrary
{
    using System.Net.Sockets;

    /// <summary>
    /// Base of the root generation's NetToolWorks managers: what they share in reading errors.
    /// </summary>
    public abstract class NtwSnmpProtocolManager
    {
        protected static bool ExceptionResolvesToHostNotFound(SocketException exception)
        {
            if (exception == null)
            {
                return false;
            }

            // A name-resolution failure can surface as either NoData or HostNotFound.
            return exception.SocketErrorCode == SocketError.NoData || exception.SocketErrorCode == SocketError.HostNotFound;
        }
    }
}
