/*
 * Encodes a version 1 request into bytes: NtwV1V2CPduFactory builds the PDU from this message's
 * operation, error, id and variables, and SnmpVersion1 adds the community.
 */
using System;
using IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter;
using NetToolWorks.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter
{
    internal class NtwV1RequestMessage : V1RequestMessage
    {
        public override V1V2CResponseMessage Execute()
        {
            throw new System.NotImplementedException();
        }

        public override byte[] ToBytes()
        {
            var message = new SnmpVersion1 {Community = Community, PDU = NtwV1V2CPduFactory.CreateRequestPdu(this)};
            return message.Encode();
        }
    }
}
