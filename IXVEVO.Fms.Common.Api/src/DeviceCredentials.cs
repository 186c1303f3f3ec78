namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// The credential sets a device may need; a set that is not given is null.
    /// </summary>
    public class DeviceCredentials
    {
        public DeviceCredentials()
        {
        }

        /// <summary>
        /// Copies the sets of another credential object (the sets themselves are shared).
        /// </summary>
        public DeviceCredentials(DeviceCredentials credentials)
        {
            if (credentials != null)
            {
                Admin = credentials.Admin;
                SnmpV1V2Read = credentials.SnmpV1V2Read;
                SnmpV1V2ReadWrite = credentials.SnmpV1V2ReadWrite;
                SnmpV3 = credentials.SnmpV3;
                PjlPassword = credentials.PjlPassword;
                FileSystemPassword = credentials.FileSystemPassword;
                BootloaderPassword = credentials.BootloaderPassword;
            }
        }

        public AdminCredentials Admin { get; set; }

        public SnmpV1V2Read SnmpV1V2Read { get; set; }

        public SnmpV1V2ReadWrite SnmpV1V2ReadWrite { get; set; }

        public SnmpV3 SnmpV3 { get; set; }

        public DevicePassword PjlPassword { get; set; }

        public DevicePassword FileSystemPassword { get; set; }

        public DevicePassword BootloaderPassword { get; set; }
    }

    public class AdminCredentials
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }

    public class SnmpV1V2Read
    {
        public string Password { get; set; }
    }

    public class SnmpV1V2ReadWrite
    {
        public string Password { get; set; }
    }

    public class DevicePassword
    {
        public string Password { get; set; }
    }

    /// <summary>
    /// SNMPv3 user credentials; the protocols are the names of the nested enums' members.
    /// </summary>
    public class SnmpV3
    {
        public string UserName { get; set; }

        public string AuthenticationPassword { get; set; }

        public string AuthenticationProtocol { get; set; }

        public string PrivacyPassword { get; set; }

        public string PrivacyProtocol { get; set; }

        public string Context { get; set; }

        public enum AuthenticationProtocolType
        {
            None,
            Md5,
            Sha1
        }

        public enum PrivacyProtocolType
        {
            None,
            Des,
            Aes128
        }
    }
}
