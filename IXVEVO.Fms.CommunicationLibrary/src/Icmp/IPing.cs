/*
 * Sends one ping and returns its reply; callers dispose the sender.
 */
using System;

namespace IXVEVO.Fms.CommunicationLibrary.Icmp
{
    internal interface IPing : IDisposable
    {
        IPingReply Send(string hostNameOrAddress, int timeout);
    }
}
