// Stand-in for the discovery core's communication exception (IXVEVO.Imaging.Wjp.Communication), the base of 001's
// NetApiException, with the constructors it calls.
using System;

namespace IXVEVO.Imaging.Wjp.Communication
{
    /// <summary>A failure to talk to a device.</summary>
    public class CommunicationException : Exception
    {
        public CommunicationException() { }

        public CommunicationException(string message) : base(message) { }

        public CommunicationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
