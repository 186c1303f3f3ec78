namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// V2.ErrorNameType names the second member differently, so a conversion by name fails for it.
    /// </summary>
    public enum ErrorNameType
    {
        SNMP,
        SNMP_PDU_ERR_TOO_BIG
    }
}
