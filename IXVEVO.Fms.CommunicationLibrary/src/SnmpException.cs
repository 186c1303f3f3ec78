/*
 * Project-level SNMP exception, distinct from NetToolWorks.Snmp.SnmpException, which is why
 * NtwSnmpV3Manager names the library type in full. It can be deserialized through the protected
 * constructor.
 */
using System;
using System.Runtime.Serialization;

namespace IXVEVO.Fms.CommunicationLibrary
{
    [Serializable]
    public class SnmpException : Exception
    {
        public SnmpException()
        {
        }

        public SnmpException(string message) : base(message)
        {
        }

        public SnmpException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected SnmpException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
