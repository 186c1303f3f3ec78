/*
 * Abstract base for NetToolWorks-backed SNMP protocol managers. Subclasses supply the version,
 * Get, GetNext and disposal, and share one helper that classifies socket failures as an unknown
 * host.
 */
namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter
{
    using System.Collections.Generic;
    using System.Net.Sockets;

    internal abstract class NtwSnmpProtocolManager : ISnmpProtocolManager
    {
        public abstract SnmpVersion VersionType { get; }

        public abstract void Dispose();

        public abstract IEnumerable<ISnmpVariable> SnmpGet(DeviceAddress device, IEnumerable<string> objectIdentifiers, int timeout);

        public abstract ISnmpVariable SnmpGetNext(DeviceAddress device, string objectIdentifier, int timeout);

        /// <summary>
        /// Returns true only for the NoData or HostNotFound socket error codes. A null exception
        /// yields false, so callers can pass any caught socket exception.
        /// </summary>
        protected static bool ExceptionResolvesToHostNotFound(SocketException exception)
        {
            if (exception == null)
            {
                return false;
            }
            return exception.SocketErrorCode == SocketError.NoData || exception.SocketErrorCode == SocketError.HostNotFound;
        }
    }
}
