/*
 * Holds what a caller supplies to authenticate SNMP requests: a community string for v1 or v2c, or
 * an SnmpV3Credential for v3. Both properties are settable and unchecked, so either may be null. A
 * serializable exception type is provided for credential failures.
 */
using System;
using IXVEVO.Fms.CommunicationLibrary.Utility;

namespace IXVEVO.Fms.CommunicationLibrary {
    [Serializable]
    public class SnmpCredentialException : Exception {
        
        public SnmpCredentialException() { }

        public SnmpCredentialException(string message) : base(message) { }

        /// <summary>
        /// Lets the serializable exception be rebuilt from SerializationInfo during
        /// deserialization.
        /// </summary>
        protected SnmpCredentialException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }


        public SnmpCredentialException(string message, Exception innerException)
            : base(message, innerException) { }

    }

    public class SnmpCredentials {

        public string Community { get; set; }

        public SnmpV3Credential V3Credential { get; set; }
    }
}
