using System.Collections.Generic;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp
{
    /// <summary>
    /// An SNMP version 1 or 2c message: community, message id, operation, error and variables.
    /// </summary>
    public abstract class V1V2CMessage
    {
        public string Community { get; set; }

        public ISnmpError Error { get; set; }

        public int MessageId { get; set; }

        public SnmpOperation Operation { get; set; }

        public IEnumerable<ISnmpVariable> Variables { get; set; }

        /// <summary>
        /// Encodes the message for the wire.
        /// </summary>
        public abstract byte[] ToBytes();
    }
}
