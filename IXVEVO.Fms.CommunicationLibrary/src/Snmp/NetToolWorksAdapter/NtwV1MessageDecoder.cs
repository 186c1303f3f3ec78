/*
 * Decodes SNMP version 1 byte messages with the NetToolWorks SnmpVersion1 class, then copies the
 * community, message id and converted variables into adapter request or response messages.
 */
using IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter;
using NetToolWorks.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter
{
    internal class NtwV1MessageDecoder : NtwV1V2CMessageDecoder
    {
        public override V1V2CRequestMessage CreateRequestMessage(byte[] bytes)
        {
            var decodeSnmpMessage = new SnmpVersion1();
            decodeSnmpMessage.Decode(bytes);
            // Requests carry a fixed NoError status at index 0. Their PDU type is mapped through
            // NtwPduTypeToOperation, which throws KeyNotFoundException for a type missing from
            // that table.
            return new NtwV1RequestMessage
            {
                Community = decodeSnmpMessage.Community,
                Error = new NtwError { Index = 0, Status = SnmpErrorStatus.NoError },
                MessageId = decodeSnmpMessage.MessageID,
                Operation = NtwPduTypeToOperation[decodeSnmpMessage.PDU.Type],
                Variables = NtwPduVariablesToVariables(decodeSnmpMessage.PDU.Variables)
            };
        }

        /// <summary>
        /// Operation is not set on responses; Error holds the agent's error status and index.
        /// </summary>
        public override V1V2CResponseMessage CreateResponseMessage(byte[] bytes)
        {
            var decodeSnmpMessage = new SnmpVersion1();
            decodeSnmpMessage.Decode(bytes);
            // An error status absent from NtwErrorStatusToErrorStatus throws KeyNotFoundException.
            return new NtwV1ResponseMessage
            {
                Community = decodeSnmpMessage.Community,
                Error = new NtwError { Index = decodeSnmpMessage.PDU.ErrorIndex, Status = NtwError.NtwErrorStatusToErrorStatus[decodeSnmpMessage.PDU.ErrorStatus] },
                MessageId = decodeSnmpMessage.MessageID,
                Variables = NtwPduVariablesToVariables(decodeSnmpMessage.PDU.Variables)
            };
        }

    }
}
