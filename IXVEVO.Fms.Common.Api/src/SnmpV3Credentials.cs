namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// Field names differ from the binding-request credentials (PrivatePassword, Contextstring), so
    /// values must be mapped field by field.
    /// </summary>
    public class SnmpV3Credentials
    {
        public string UserName { get; set; }

        public string AuthPassword { get; set; }

        public string PrivatePassword { get; set; }

        public string Contextstring { get; set; }

        public SnmpV3CredentialsSnmpV3AuthenticationProtocolType SnmpV3AuthenticationProtocolType { get; set; }

        public SnmpV3CredentialsSnmpV3PrivacyProtocolType SnmpV3PrivacyProtocolType { get; set; }
    }
}
