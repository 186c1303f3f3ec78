// Stand-in for the discovery core's protocol credentials (IXVEVO.Imaging.Wjp.Communication.Protocol.*)
// and its directory component, with the members 001 uses.
using System;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp
{
    /// <summary>An SNMP v1/v2c read community.</summary>
    [Serializable]
    public class SnmpV1GetCredential : Credential
    {
        public SnmpV1GetCredential(string community)
        {
            Community = community;
        }

        public string Community { get; private set; }
    }

    public enum SnmpV3AuthenticationProtocolType
    {
        MD5,
        SHA
    }

    public enum SnmpV3PrivacyProtocolType
    {
        DES,
        AES
    }

    /// <summary>An SNMPv3 user; this stand-in speaks v1/v2c only and does not try it.</summary>
    [Serializable]
    public class SnmpV3Credential : Credential
    {
        public SnmpV3Credential(string userName, string authPassword, string privPassword, SnmpV3AuthenticationProtocolType authType, SnmpV3PrivacyProtocolType privType, string context)
        {
            UserName = userName;
            AuthPassword = authPassword;
            PrivPassword = privPassword;
            AuthType = authType;
            PrivType = privType;
            Context = context;
        }

        public string UserName { get; private set; }
        public string AuthPassword { get; private set; }
        public string PrivPassword { get; private set; }
        public SnmpV3AuthenticationProtocolType AuthType { get; private set; }
        public SnmpV3PrivacyProtocolType PrivType { get; private set; }
        public string Context { get; private set; }
    }
}

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Windows
{
    [Serializable]
    public class WindowsCredential : Credential
    {
        public WindowsCredential()
        {
        }

        public WindowsCredential(string userName, string password)
        {
            DomainUser = userName;
            Password = password;
        }

        public string Domain { get; set; }
        public string DomainUser { get; set; }
        public string Password { get; set; }
    }
}

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    /// <summary>The directory searcher the core uses for print queues; this stand-in searches no directory.</summary>
    public class ActiveDirectoryComponent
    {
    }

    public class ActiveDirectoryComponentMock : ActiveDirectoryComponent
    {
    }
}

namespace IXVEVO.Imaging.Wjp.Moabdevice.Client
{
    /// <summary>The device identification the core resolves a node to; used as a type only.</summary>
    public class DeviceID
    {
    }
}
