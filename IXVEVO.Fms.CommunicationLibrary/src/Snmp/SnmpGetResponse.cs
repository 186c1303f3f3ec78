namespace IXVEVO.Fms.CommunicationLibrary.Snmp
{
    /// <summary>
    /// Pairs the type of a value read from a device with the variable that holds it.
    /// </summary>
    public class SnmpGetResponse
    {
        public SnmpOidType ObjectIdentifierType { get; set; }

        public ISnmpVariable SnmpVariable { get; set; }
    }
}
