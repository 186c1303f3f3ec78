using System;
using System.Runtime.Serialization;

namespace IXVEVO.Fms.CommunicationLibrary
{
    /// <summary>
    /// The device did not answer within the timeout.
    /// </summary>
    [Serializable]
    public class DeviceTimeoutException : Exception
    {
        public DeviceTimeoutException(string message) : base(message)
        {
        }

        protected DeviceTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
