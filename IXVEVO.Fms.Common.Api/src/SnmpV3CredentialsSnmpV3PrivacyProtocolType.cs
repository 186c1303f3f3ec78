namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// An unset protocol reads as DES, the zero member.
    /// </summary>
    public enum SnmpV3CredentialsSnmpV3PrivacyProtocolType
    {
        DES,
        AES
    }
}
