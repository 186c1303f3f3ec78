/*
 * A serializable exception that adds no members to Exception, so its only use is to be caught
 * separately; each constructor passes its arguments straight to the base.
 */
using System;
using System.Runtime.Serialization;
using IXVEVO.Fms.Proxy;

namespace IXVEVO.Fms.Proxy
{
    [Serializable]
    public class CloudProxyDiscoveryException : Exception
    {
        public CloudProxyDiscoveryException()
        {
        }

        public CloudProxyDiscoveryException(string message)
            : base(message)
        {
        }

        public CloudProxyDiscoveryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets the runtime rebuild the exception from serialized data, such as the message and
        /// inner exception stored by the base class.
        /// </summary>
        protected CloudProxyDiscoveryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
