/*
 * Encodes a version 1 response into bytes by wrapping the community and a Response PDU from
 * NtwV1V2CPduFactory in SnmpVersion1.
 */
using IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter;
using NetToolWorks.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter
{
    internal class NtwV1ResponseMessage : V1ResponseMessage
    {
        public override byte[] ToBytes()
        {
            var message = new SnmpVersion1 { Community = Community, PDU = NtwV1V2CPduFactory.CreateResponsePdu(this) };
            return message.Encode();
        }
    }
}
