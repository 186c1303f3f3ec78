namespace IXVEVO.Fms.Common.Api.Proxy.V2
{
    /// <summary>
    /// An unset algorithm reads as Des, the zero member.
    /// </summary>
    public enum snmpV3PrivAlgorithm
    {
        Des,
        AES
    }
}
