/*
 * Exposes only the status of a ping reply, as an IPStatus.
 */
using System.Net.NetworkInformation;

namespace IXVEVO.Fms.CommunicationLibrary.Icmp
{
    internal interface IPingReply
    {
        IPStatus Status { get; }
    }
}
