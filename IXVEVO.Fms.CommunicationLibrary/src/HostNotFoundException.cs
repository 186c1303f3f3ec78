using System;
using System.Runtime.Serialization;

namespace IXVEVO.Fms.CommunicationLibrary
{
    /// <summary>
    /// The device's host name could not be resolved.
    /// </summary>
    [Serializable]
    public class HostNotFoundException : Exception
    {
        public HostNotFoundException() : base("The host could not be found.")
        {
        }

        protected HostNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
