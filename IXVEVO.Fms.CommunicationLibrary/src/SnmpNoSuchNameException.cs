/*
 * Serializable SNMP exception subtype for no-such-name errors. Because it derives from
 * SnmpException, a handler catching SnmpException also catches it. Each constructor only forwards
 * to the base.
 */
using System;
using System.Runtime.Serialization;

namespace IXVEVO.Fms.CommunicationLibrary
{
    [Serializable]
    public class SnmpNoSuchNameException : SnmpException
    {

        public SnmpNoSuchNameException()
        {

        }

        public SnmpNoSuchNameException(string message)
            : base(message)
        {

        }

        public SnmpNoSuchNameException(string message, Exception innerException)
            : base(message, innerException)
        {

        }

        protected SnmpNoSuchNameException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }
}
