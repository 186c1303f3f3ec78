// Stand-in for the device library EapDeviceLib: how a device is reached (its address and
// credentials). The stand-in reaches every device over SNMP v1/v2c with the credentials'
// community names; the other credentials are kept for the callers and not used.
namespace EapDeviceLib
{
    public class DeviceAccess
    {
        /// <param name="deviceIP">The device's address: a host name or IP address, optionally with ":port".</param>
        /// <param name="deviceCredentials">The credentials the device is asked with.</param>
        /// <param name="useLatestSNMPHal">Which SNMP layer the library uses; the stand-in has one.</param>
        public DeviceAccess(string deviceIP, DeviceCredentials deviceCredentials, bool useLatestSNMPHal)
        {
            Address = deviceIP;
            Credentials = deviceCredentials;
        }

        public string Address { get; }

        public DeviceCredentials Credentials { get; }

        /// <summary>The caller's own value that travels with the access.</summary>
        public object Cookie { get; set; }

        /// <summary>True for a device that is reached through a PC rather than on the network.</summary>
        public bool PcConnectedAccess { get; set; }
    }

    /// <summary>
    /// A device's credentials. The SNMP get community is "public" unless set; a set uses the set
    /// community, or the get community when none is set.
    /// </summary>
    public class DeviceCredentials
    {
        public enum SnmpV3AuthenticationProtocolType
        {
            Unknown,
            Md5,
            Sha1,
        }

        public enum SnmpV3PrivacyProtocolType
        {
            Unknown,
            Aes128,
            Des,
        }

        public string SnmpGetCommunityName { get; set; } = "public";

        public string SnmpSetCommunityName { get; set; }

        public string AdminUserName { get; set; }

        public string AdminPassword { get; set; }

        public string PjlPassword { get; set; }

        public string FileSystemPassword { get; set; }

        public string BootLoaderPassword { get; set; }

        public string SnmpV3Username { get; set; }

        public string SnmpV3AuthenticationPassword { get; set; }

        public string SnmpV3PrivacyPassword { get; set; }

        public string SnmpV3ContextName { get; set; }

        public SnmpV3AuthenticationProtocolType SnmpV3AuthenticationProtocol { get; set; }

        public SnmpV3PrivacyProtocolType SnmpV3PrivacyProtocol { get; set; }
    }
}
