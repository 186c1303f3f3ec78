namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// The type of an SNMP variable in a VariableBinding (ObjectIdentifer is the Proxy's spelling of ObjectIdentifier).
    /// </summary>
    public enum type
    {
        Integer,
        OctetString,
        Null,
        ObjectIdentifier,
        IpAddress,
        Counter32,
        Gauge32,
        TimeTicks,
        Opaque,
        Counter64,
        NoSuchObject,
        NoSuchInstance,
        EndOfMibView,
        ObjectIdentifer,
        DisplayString,
        Nsap,
        UnsignedInteger
    }
}
