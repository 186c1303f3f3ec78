using IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp
{
    /// <summary>
    /// Builds and reads SNMP version 1 and 2c messages.
    /// </summary>
    public class SnmpV1V2MessageClient
    {
        public IV1V2CMessageFactory MessageFactory { get; } = new NtwV1V2CMessageFactory();
    }
}
