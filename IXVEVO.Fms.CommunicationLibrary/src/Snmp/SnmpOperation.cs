/*
 * Lists the SNMP operations, with NotSupported as the zero default.
 */
namespace IXVEVO.Fms.CommunicationLibrary.Snmp
{
    public enum SnmpOperation
    {
        NotSupported = 0,
        Get = 1,
        GetNext = 2,
        Set = 3,
    }
}
