/*
 * Reports whether a host answers a ping within a timeout.
 */
namespace IXVEVO.Fms.CommunicationLibrary.Icmp {
    public interface IIcmp {
        bool Ping(string host, int timeout);
    }
}
