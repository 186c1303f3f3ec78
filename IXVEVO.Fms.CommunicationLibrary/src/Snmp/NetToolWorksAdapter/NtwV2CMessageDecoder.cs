/*
 * Decodes SNMP version 2c byte messages with the NetToolWorks SnmpVersion2C class, mirroring the
 * version 1 decoder. The community, message id and converted variables are copied into adapter v2c
 * request or response messages.
 */
using System;
using IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter;
using NetToolWorks.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter
{
    internal class NtwV2CMessageDecoder : NtwV1V2CMessageDecoder
    {
        public override V1V2CRequestMessage CreateRequestMessage(byte[] bytes)
        {
            var decodeSnmpMessage = new SnmpVersion2C();
            decodeSnmpMessage.Decode(bytes);
            // Requests get a fixed NoError status at index 0. A PDU type absent from
            // NtwPduTypeToOperation throws KeyNotFoundException, while GetBulk and the other
            // listed types decode as NotSupported.
            return new NtwV2CRequestMessage
                       {
                           Community = decodeSnmpMessage.Community,
                           Error = new NtwError {Index = 0, Status = SnmpErrorStatus.NoError},
                           MessageId = decodeSnmpMessage.MessageID,
                           Operation = NtwPduTypeToOperation[decodeSnmpMessage.PDU.Type],
                           Variables = NtwPduVariablesToVariables(decodeSnmpMessage.PDU.Variables)
                       };
        }

        /// <summary>
        /// Operation is not set on responses; Error holds the error status and index of the
        /// received PDU.
        /// </summary>
        public override V1V2CResponseMessage CreateResponseMessage(byte[] bytes)
        {
            var decodeSnmpMessage = new SnmpVersion2C();
            decodeSnmpMessage.Decode(bytes);
            // The error status is translated through NtwErrorStatusToErrorStatus, and a status not
            // in that table throws KeyNotFoundException.
            return new NtwV2CResponseMessage
                       {
                           Community = decodeSnmpMessage.Community,
                           Error = new NtwError {Index = decodeSnmpMessage.PDU.ErrorIndex, Status = NtwError.NtwErrorStatusToErrorStatus[decodeSnmpMessage.PDU.ErrorStatus]},
                           MessageId = decodeSnmpMessage.MessageID,
                           Variables = NtwPduVariablesToVariables(decodeSnmpMessage.PDU.Variables)
                       };
        }

    }
}
