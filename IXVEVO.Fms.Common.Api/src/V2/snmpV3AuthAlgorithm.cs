namespace IXVEVO.Fms.Common.Api.Proxy.V2
{
    /// <summary>
    /// An unset algorithm reads as Md5, the zero member.
    /// </summary>
    public enum snmpV3AuthAlgorithm
    {
        Md5,
        SHA1
    }
}
