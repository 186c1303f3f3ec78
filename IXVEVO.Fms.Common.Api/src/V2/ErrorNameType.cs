namespace IXVEVO.Fms.Common.Api.Proxy.V2
{
    /// <summary>
    /// Proxy.ErrorNameType names the second member differently, so a conversion by name fails for
    /// it.
    /// </summary>
    public enum ErrorNameType
    {
        SNMP,
        SnmpTooBigError
    }
}
