/*
 * Exception type for discovery errors, whose constructors each pass their arguments unchanged to
 * System.Exception.
 */
using System;

namespace IXVEVO.IndependentDiscovery
{
    [Serializable()]
    public class EAPDiscoveryException : Exception
    {
        public EAPDiscoveryException() : base() { }
        public EAPDiscoveryException(string message) : base(message) { }
        public EAPDiscoveryException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Rebuilds the exception from serialized data, which the Serializable attribute relies on.
        /// </summary>
        protected EAPDiscoveryException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
