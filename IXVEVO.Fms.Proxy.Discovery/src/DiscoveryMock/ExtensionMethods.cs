/*
 * Extension methods that copy a deserialized device-list entry onto a new
 * PrinterIdentificationTicket, and test whether an IP address lies inside an IPRange.
 * ContainsAddress parses the range's string endpoints and calls CompareIPAddresses twice, once per
 * bound, so both ends of the range are inclusive.
 */
namespace IXVEVO.Fms.Proxy.Discovery.DiscoveryMock
{
    using System;
    using System.Globalization;
    using System.Net;
    using IXVEVO.IndependentDiscovery;

    /// <summary>
    /// This class is used to provide extensions methods
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Converts PrinterIdentificationConfigurationDeviceListDevice to PrinterIdentificationTicket
        /// </summary>
        /// <param name="device">PrinterIdentificationConfigurationDeviceListDevice object</param>
        /// <returns>new PrinterIdentificationTicket instance</returns>
        public static PrinterIdentificationTicket ToPrinterTicket(this PrinterIdentificationConfigurationDeviceListDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device", "device is null.");
            }

            var retVal = new PrinterIdentificationTicket();

            retVal.BitronicsId = device.BitronicsId;
            retVal.DeviceClass = device.DeviceClass;
            retVal.DeviceManufacturer = device.DeviceManufacturer;
            retVal.DeviceType = device.DeviceType;
            // A null DiscoveryID becomes Guid.Empty. Otherwise the Guid string constructor parses
            // it and throws FormatException if the text is not a valid GUID, so the whole
            // conversion fails.
            if (device.DiscoveryID == null)
            {
                retVal.DiscoveryID = Guid.Empty;
            }
            else
            {
                retVal.DiscoveryID = new Guid(device.DiscoveryID);
            }

            retVal.DownloadImageState = device.DownloadImageState;
            retVal.GdStatusId = device.GdStatusId;
            retVal.HostName = device.Hostname;
            retVal.IpPrintPort = device.IpPrintPort;
            retVal.IPv4Address = device.IPAddress;
            retVal.MacAddress = device.MACAddress;
            retVal.ModelName = device.ModelName;
            retVal.ModelNumber = device.ModelNumber;
            retVal.NicManufacturer = device.NicManufacturer;
            retVal.NicModel = device.NicModel;
            retVal.NicVersion = device.NicVersion;
            retVal.NumberOfPorts = device.NumberOfPorts;
            retVal.Port = device.Port;
            retVal.PrinterFirmwareVersion = device.PrinterFirmwareVersion;
            retVal.ResourceMibId = device.ResourceMibId;
            retVal.SerialNumber = device.SerialNumber;
            retVal.SnmpPort = device.SnmpPort;
            retVal.SnmpState = device.SnmpState;
            retVal.StandardPrinterId = device.StandardPrinterId;
            retVal.StandardPrinterMib = device.StandardPrinterMib;
            retVal.SystemDescription = device.SystemDescription;
            retVal.SytemName = device.SystemName;

            return retVal;
        }

        /// <summary>
        /// Determines if the ipAddress is between the boundaries of the IPRange.
        /// </summary>
        /// <param name="ipRange">The IPRange</param>
        /// <param name="ipAddressToCheck">In IPAddress to check</param>
        /// <returns>true if it does contain the address</returns>
        public static bool ContainsAddress(this IPRange ipRange, IPAddress ipAddressToCheck)
        {
            if (ipRange == null)
            {
                throw new ArgumentNullException("ipRange", "ipRange is null.");
            }

            if (ipAddressToCheck == null)
            {
                throw new ArgumentNullException("ipAddressToCheck", "ipAddressToCheck is null.");
            }

            // The range holds its endpoints as strings. IPAddress.Parse throws FormatException if
            // either one is malformed, before any comparison runs.
            var startIpAddress = IPAddress.Parse(ipRange.StartIpAddress);
            var endIpAddress = IPAddress.Parse(ipRange.EndIpAddress);
            return CompareIPAddresses(startIpAddress, ipAddressToCheck) <= 0 && CompareIPAddresses(endIpAddress, ipAddressToCheck) >= 0;
        }

        /// <summary>
        /// Compares the two IPAddresses and determines if one is greater, less than, or equal to the other.
        /// </summary>
        /// <param name="addressOne">Is this address greater..</param>
        /// <param name="addressTwo">...than this address?</param>
        /// <returns>-1, 0, 1</returns>
        private static int CompareIPAddresses(IPAddress addressOne, IPAddress addressTwo)
        {
            // The result stays 0 when every byte matches, meaning the two addresses are equal.
            int retVal = 0;

            // Both addresses must be the same family. An IPv4 address has 4 bytes and an IPv6
            // address has 16, so without this check the loop could index past the end of twoBytes.
            if (addressOne.AddressFamily != addressTwo.AddressFamily)
            {
                var culture = new CultureInfo("en-US");
                throw new ArgumentOutOfRangeException("addressOne", string.Format(culture, "First address family {0} not compatible with second address family {1}", addressOne.AddressFamily, addressTwo.AddressFamily));
            }

            var oneBytes = addressOne.GetAddressBytes();
            var twoBytes = addressTwo.GetAddressBytes();
            for (int i = 0; i < oneBytes.Length; i++)
            {
                if (oneBytes[i] < twoBytes[i])
                {
                    retVal = -1;
                    break;
                }
                else if (oneBytes[i] > twoBytes[i])
                {
                    retVal = 1;
                    break;
                }
            }

            return retVal;
        }
    }
}
