namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// Same members as V2.snmpV3PrivAlgorithm; an unset value reads as Des.
    /// </summary>
    public enum snmpV3PrivAlgorithm
    {
        Des,
        AES
    }
}
