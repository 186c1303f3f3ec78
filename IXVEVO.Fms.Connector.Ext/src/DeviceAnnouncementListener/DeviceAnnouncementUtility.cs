/*
 * Builds the config items that switch device announcement on and point it at a config server,
 * works out which address of this host can reach a given device, and checks whether a device
 * response reports success. GetJamcIP chains the steps: GetFqdn names this host,
 * RetrieveIpAddressesAsync resolves that name through the injected resolver, and PingWithSourceIP
 * tries each resolved address against the device until one returns 1.
 * GetJamcIPBasedOnDeviceHostname runs the same search for each address of a device host name.
 * Resolution failures come back as null rather than as exceptions.
 */
namespace IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener
{
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;
    using Common.Diagnostic;
    using Common.Plugins;
    using Common.Api.Proxy;
    using System.Linq;
    using Common.Utility;
    using System;
    using System.Net.NetworkInformation;

    public partial class DeviceAnnouncementUtility : IDeviceAnnouncementUtility
    {
        private readonly IDomainNameResolution domainNameResolution;

        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DeviceAnnouncementUtility));

        /// <summary>
        /// Names of the two config items sent to a device; they become the Name values of the items
        /// built below.
        /// </summary>
        public const string DeviceAnnouncementConfigServer = "DeviceAnnouncementConfigServer";
        public const string DeviceAnnouncementEnable = "DeviceAnnouncementEnable";

        public DeviceAnnouncementUtility(IDomainNameResolution domainNameResolution)
        {

            Guard.ArgumentNotNull(domainNameResolution, nameof(domainNameResolution));
            this.domainNameResolution = domainNameResolution;
        }

        public IList<ConfigItem> CreateInstantOnSetConfigItems(string daConfigServer)
        {
            return BuildSetConfigItems(daConfigServer);
        }

        private static List<ConfigItem> BuildSetConfigItems(string daConfigServer)
        {
            // The enable item always comes first. For a null server the method returns null
            // instead of a one-item list, so callers get either both items or nothing.
            List<ConfigItem> configItemCollection = new List<ConfigItem> { BuildDaEnableConfigItem() };
            if (daConfigServer == null)
            {
                return null;
            }
            configItemCollection.Add(BuildDaConfigServerConfigItem(daConfigServer));

            return configItemCollection;
        }

        /// <summary>
        /// Appends the DNS domain to the host name unless the name already ends with it, compared
        /// case-insensitively. Host "node7" with domain "example.net" gives "node7.example.net",
        /// while "node7.example.net" stays as it is. With no domain the bare host name comes back,
        /// and a socket or network-information error yields an empty string.
        /// </summary>
        private static string GetFqdn()
        {
            string domainName;

            try
            {
                domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                string hostName = Dns.GetHostName();

                if (string.IsNullOrEmpty(domainName))
                {
                    return hostName;
                }

                domainName = "." + domainName;
                if (!hostName.EndsWith(domainName, StringComparison.OrdinalIgnoreCase)) // if hostname does not already include domain name
                {
                    hostName += domainName;   // add the domain name part
                }

                return hostName;
            }
            catch (SocketException)
            {
                domainName = string.Empty;
            }
            catch (NetworkInformationException)
            {
                domainName = string.Empty;
            }

            return domainName;
        }

        private async Task<IPAddress[]> RetrieveIpAddressesAsync(string hostName)
        {
            try
            {
                return await domainNameResolution.RetrieveIPAddressesAsync(hostName);
            }
            catch (SocketException e)
            {
                Tracer.InfoMsg("CheckDnsWorkHandler.RetrieveIpAddressesAsync SocketException for {0} ", e, hostName);
                return null;
            }
        }

        private static ConfigItem BuildDaEnableConfigItem()
        {
            return new ConfigItem
            {
                Name = DeviceAnnouncementEnable,
                Operation = DeviceItemOperation.Set,
                Value = "Enabled"
            };
        }

        private static ConfigItem BuildDaConfigServerConfigItem(string daConfigServer)
        {
            return new ConfigItem
            {
                Name = DeviceAnnouncementConfigServer,
                Operation = DeviceItemOperation.Set,
                Value = daConfigServer
            };
        }

        public async Task<string> GetJamcIP(IPAddress deviceIP)
        {
            Guard.ArgumentNotNull(deviceIP, nameof(deviceIP));
            // Null when name resolution failed or when no local address gets 1 from
            // PingWithSourceIP; otherwise the first matching address, in resolver order, as text.
            return (await RetrieveIpAddressesAsync(GetFqdn()))?.FirstOrDefault(jamcIp => PingWithSourceIP(jamcIp, deviceIP) == 1)?.ToString();
        }

        public string GetJamcIPBasedOnDeviceHostname(string hostName)
        {
            string jamcIpBasedOnDeviceHostName = null;
            foreach (IPAddress deviceIp in Dns.GetHostAddresses(hostName))
            {
                // Blocks on the async lookup. The loop stops at the first device address that
                // yields a local address, so later addresses are not tried.
                jamcIpBasedOnDeviceHostName = GetJamcIP(deviceIp).Result;
                if (jamcIpBasedOnDeviceHostName != null)
                {
                    break;
                }
            }
            return jamcIpBasedOnDeviceHostName;
        }

        public bool CheckDeviceResponse(DeviceResponse response)
        {
            Guard.ArgumentNotNull(response, nameof(response));
            Guard.ArgumentNotNull(response.State, nameof(response.State));
            Guard.ArgumentNotNull(response.State.Result, nameof(response.State.Result));

            // True only when EnumExtensions.TryParse gives DeviceResultStatus.Success; any other
            // result is false. The guards above throw for a missing response, State or Result.
            if (EnumExtensions.TryParse<DeviceResultStatus>(response.State.Result) != DeviceResultStatus.Success)
            {
                return false;
            }
            return true;
        }
    }
}
