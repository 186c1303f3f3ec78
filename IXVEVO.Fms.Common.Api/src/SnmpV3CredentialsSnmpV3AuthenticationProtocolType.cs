namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// An unset protocol reads as MD5, the zero member.
    /// </summary>
    public enum SnmpV3CredentialsSnmpV3AuthenticationProtocolType
    {
        MD5,
        SHA
    }
}
