namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// Credentials for discovery: a login plus SNMP v1 community strings and SNMPv3 users.
    /// </summary>
    public class CredentialsType
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public string DomainName { get; set; }

        public string[] SnmpV1Credentials { get; set; }

        public SnmpV3Credentials[] SnmpV3Credentials { get; set; }
    }
}
