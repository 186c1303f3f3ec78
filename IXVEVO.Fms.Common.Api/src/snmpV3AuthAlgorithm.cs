namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// Same members as V2.snmpV3AuthAlgorithm; an unset value reads as Md5.
    /// </summary>
    public enum snmpV3AuthAlgorithm
    {
        Md5,
        SHA1
    }
}
