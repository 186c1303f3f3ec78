/*
 * Names SNMP value types; only Counter32 has an explicit 0, so reordering members changes the
 * others' numbers.
 */
namespace IXVEVO.Fms.CommunicationLibrary.Snmp
{
    public enum SnmpOidType
    {
        Counter32 = 0,
        Counter64,
        EndOfMibViewException,
        Gauge32,
        IPAddress,
        Integer,
        Nsap,
        NoSuchInstanceException,
        NoSuchObjectException,
        Null,
        ObjectIdentifier,
        OctetString,
        Opaque,
        TimeTicks,
        UnsignedInteger,
    }
}
