/*
 * Defines an exception type that adds no members, only passing its message and inner exception to
 * CommunicationException's constructors.
 */
using System;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.NetApi
{
    public class NetApiException : CommunicationException
    {
        public NetApiException()
        { }

        public NetApiException(string message) : base(message) { }

        public NetApiException(string message,Exception e) : base(message, e) { }
    }
}
