using System;

namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// Names a device for a request: how to reach it, who it is and the credentials to use.
    /// </summary>
    public class DeviceIdentifier
    {
        public Addressing Addressing { get; set; }

        public DeviceIdentity DeviceIdentity { get; set; }

        public DeviceCredentials DeviceCredentials { get; set; }

        /// <summary>
        /// A device behind a Smart Device Agent is addressed as usb.{host}.{port}.{sdaDeviceId}.
        /// </summary>
        public bool IsUsbConnectedDevice()
        {
            return Addressing?.HostName != null && Addressing.HostName.StartsWith("usb.", StringComparison.OrdinalIgnoreCase);
        }

        internal DeviceIdentifier WithoutIPAddress()
        {
            var identifier = (DeviceIdentifier)MemberwiseClone();
            if (Addressing != null)
            {
                identifier.Addressing = new Addressing { HostName = Addressing.HostName, VerifiedHostName = Addressing.VerifiedHostName, UseHostName = Addressing.UseHostName };
            }

            return identifier;
        }
    }

    public class Addressing
    {
        public string IPAddress { get; set; }

        public string HostName { get; set; }

        public string VerifiedHostName { get; set; }

        public bool? UseHostName { get; set; }
    }

    public class DeviceIdentity
    {
        public long? DeviceId { get; set; }

        public string ModelName { get; set; }

        public string SerialNumber { get; set; }
    }
}
