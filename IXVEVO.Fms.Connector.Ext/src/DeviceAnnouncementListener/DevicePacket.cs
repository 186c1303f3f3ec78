/*
 * Holds one device announcement: a validity flag, the parsed header and five string variables
 * picked from an id-to-value map. SetDeviceVariables fills the strings from the map that
 * PacketReader.ParseBytes builds. Equals and GetHashCode compare packets by those five strings
 * alone.
 */
namespace IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener
{
    using System.Collections.Generic;

    public class DevicePacket
    {
        public bool ValidPacket { get; set; }

        /// <summary>
        /// Variable ids as they appear in the packet's id-length-value records; ids not listed here
        /// are ignored.
        /// </summary>
        private const int PROCUCT_NAME      = 1017;
        private const int MAC_ADDRESS       = 1025;
        private const int IP_ADDRESS        = 1026;
        private const int DEVICE_SERIAL_NUMBER = 1028;
        private const int ADMIN_PASSWORD_HASH = 1110;

        public DevicePacket()
        {
            // Starts invalid; only a passing CRC check in PacketReader.ParseBytes sets it true.
            ValidPacket = false;
        }

        public PacketHeader Header { get; set; }
        public string ProductName { get; set; }
        public string MacAddress { get; set; }
        public string IpAddress { get; set; }
        public string DeviceSerialNumber { get; set; }
        public string AdminPasswordHash { get; set; }

        public void SetDeviceVariables(IDictionary<int, string> deviceVariables)
        {
            // A null map leaves every field unchanged. Ids without a case here are skipped, so a
            // field whose id is absent stays null.
            if (deviceVariables != null)
                foreach (var kvp in deviceVariables)
                {
                    switch (kvp.Key)
                    {
                        case PROCUCT_NAME:
                            ProductName = kvp.Value;
                            break;
                        case MAC_ADDRESS:
                            MacAddress = kvp.Value;
                            break;
                        case IP_ADDRESS:
                            IpAddress = kvp.Value;
                            break;
                        case DEVICE_SERIAL_NUMBER:
                            DeviceSerialNumber = kvp.Value;
                            break;
                        case ADMIN_PASSWORD_HASH:
                            AdminPasswordHash = kvp.Value;
                            break;
                    }
                }
        }

    /// <summary>
    /// Compares the five strings with ordinal equality and ignores Header and ValidPacket. All five
    /// must be non-null on this packet, and obj must be a DevicePacket, or the call or cast throws.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        
        DevicePacket otherPacket = (DevicePacket)obj;

        return (this.ProductName.Equals(otherPacket.ProductName) && this.MacAddress.Equals(otherPacket.MacAddress)
            && this.IpAddress.Equals(otherPacket.IpAddress) && this.DeviceSerialNumber.Equals(otherPacket.DeviceSerialNumber)
            && this.AdminPasswordHash.Equals(otherPacket.AdminPasswordHash));
    }

    /// <summary>
    /// Folds the same five strings as Equals with the multiply-by-23 scheme, so equal packets hash
    /// alike; it too needs all five to be non-null.
    /// </summary>
    public override int GetHashCode()
    {
        return (((((unchecked( 17 * 23 ) + this.ProductName.GetHashCode()) *
            23 + this.MacAddress.GetHashCode()) *
            23 + this.IpAddress.GetHashCode()) *
            23 + this.DeviceSerialNumber.GetHashCode()) *
            23 + this.AdminPasswordHash.GetHashCode());
    }
    }
}
