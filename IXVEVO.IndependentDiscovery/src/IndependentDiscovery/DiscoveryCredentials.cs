using System;

namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// Credentials tried during a discovery: the directory account and the SNMP credentials.
    /// </summary>
    [Serializable]
    public class DiscoveryCredentials
    {
        public string userName;
        public string password;
        public string domainName;
        public string[] snmpV1credentials;
        public SnmpV3Credential[] snmpV3credentials;
    }

    [Serializable]
    public class SnmpV3Credential
    {
        public string userName;
        public string authPassword;
        public string privPassword;
        public string contextstring;
        public SnmpV3AuthenticationProtocolType snmpV3AuthenticationProtocolType;
        public SnmpV3PrivacyProtocolType snmpV3PrivacyProtocolType;
    }

    /// <summary>
    /// SNMP_V3_AUTH_HMAC_MD5 is another name for MD5.
    /// </summary>
    public enum SnmpV3AuthenticationProtocolType
    {
        MD5,
        SHA,
        SNMP_V3_AUTH_NONE,
        SNMP_V3_AUTH_HMAC_MD5 = MD5
    }

    /// <summary>
    /// SNMP_V3_PRIV_DES is another name for DES.
    /// </summary>
    public enum SnmpV3PrivacyProtocolType
    {
        DES,
        AES,
        SNMP_V3_PRIV_NONE,
        SNMP_V3_PRIV_DES = DES
    }
}
