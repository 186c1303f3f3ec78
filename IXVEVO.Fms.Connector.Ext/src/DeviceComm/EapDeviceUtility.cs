using System.Net;
using System.Net.Sockets;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener;
using EAP = EapDeviceLib;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    /// <summary>
    /// Manages the EAP device
    /// </summary>
    public class EapDeviceUtility : IEapDeviceUtility
    {
        /// <summary>
        /// Stateless apart from the tracer; all members build values from their arguments.
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(EapDeviceUtility));

        /// <summary>
        /// Creates device access using null credential operation
        /// </summary>
        /// <param name="request">Device request with device identity</param>
        /// <returns>Device access instance</returns>
        public EAP.DeviceAccess CreateDeviceAccess(DeviceRequest request)
        {
            Guard.ArgumentNotNull(request, nameof(request));

            // Default community name used when the caller gives no credentials; SNMP set and admin
            // values stay unset.
            var defaultCredentials = new EAP.DeviceCredentials
            {
                SnmpGetCommunityName = "public"
            };

            return CreateDeviceAccess(request, defaultCredentials);
        }

        /// <summary>
        /// Creates device access
        /// </summary>
        /// <param name="request">Device request</param>
        /// <param name="credentials">Credentials for device access</param>
        /// <returns>Device access instance</returns>
        public EAP.DeviceAccess CreateDeviceAccess(DeviceRequest request, DeviceCredentials credentials)
        {
            // The guard reports the name "requestData" instead of the parameter name, which only
            // affects the exception text.
            Guard.ArgumentNotNull(request, "requestData");
            Guard.ArgumentNotNull(credentials, nameof(credentials));

            // A null result from CreateCredentials cannot happen here because credentials was
            // checked above.
            var eapCredentials = this.CreateCredentials(credentials);
            return CreateDeviceAccess(request, eapCredentials);
        }

        /// <summary>
        /// Creates device access for specified device
        /// </summary>
        /// <param name="request">Device request</param>
        /// <param name="eapCredentials">Credentials for access</param>
        /// <returns>Device access insance</returns>
        private static EAP.DeviceAccess CreateDeviceAccess(DeviceRequest request, EAP.DeviceCredentials eapCredentials)
        {
            var eapDeviceAccess = new EAP.DeviceAccess(
                deviceIP: GetDeviceNetworkAddress(request.DeviceIdentifier.Addressing),
                deviceCredentials: eapCredentials,
                useLatestSNMPHal: false);

            if (request.DeviceIdentifier.DeviceIdentity != null)
            {
                // DeviceId is attached as the cookie only when the identity exists; otherwise the
                // cookie is left unset.
                eapDeviceAccess.Cookie = request.DeviceIdentifier.DeviceIdentity.DeviceId;
            }

            return eapDeviceAccess;
        }

        /// <summary>
        /// Create Credentials instance for EAP
        /// </summary>
        /// <param name="commonCredentials">common credntials</param>
        /// <returns>Eap credentials instance</returns>
        public EAP.DeviceCredentials CreateCredentials(DeviceCredentials commonCredentials)
        {
            if (commonCredentials == null)
            {
                return null;
            }

            var eapCredentials = new EAP.DeviceCredentials();
            // Each value is copied only when non-empty, so blank inputs leave the EAP defaults in
            // place instead of overwriting them with empty strings.
            if (!string.IsNullOrEmpty(commonCredentials.SnmpV1V2Read?.Password))
            {
                eapCredentials.SnmpGetCommunityName = commonCredentials.SnmpV1V2Read.Password;
            }
            if (!string.IsNullOrEmpty(commonCredentials.SnmpV1V2ReadWrite?.Password))
            {
                eapCredentials.SnmpSetCommunityName = commonCredentials.SnmpV1V2ReadWrite.Password;
            }
            if (!string.IsNullOrEmpty(commonCredentials.Admin?.UserName))
            {
                eapCredentials.AdminUserName = commonCredentials.Admin.UserName;
            }

            if (!string.IsNullOrEmpty(commonCredentials?.PjlPassword?.Password))
            {
                eapCredentials.PjlPassword = commonCredentials.PjlPassword.Password;
            }
            if (!string.IsNullOrEmpty(commonCredentials?.FileSystemPassword?.Password))
            {
                eapCredentials.FileSystemPassword = commonCredentials.FileSystemPassword.Password;
            }
            if (!string.IsNullOrEmpty(commonCredentials?.BootloaderPassword?.Password))
            {
                eapCredentials.BootLoaderPassword = commonCredentials.BootloaderPassword.Password;
            }

            if (!string.IsNullOrEmpty(commonCredentials.Admin?.Password))
            {
                eapCredentials.AdminPassword = commonCredentials.Admin.Password;
            }

            if (!string.IsNullOrEmpty(commonCredentials.SnmpV3?.UserName))
            {
                eapCredentials.SnmpV3Username = commonCredentials.SnmpV3.UserName;
            }
            if (!string.IsNullOrEmpty(commonCredentials.SnmpV3?.PrivacyPassword))
            {
                eapCredentials.SnmpV3PrivacyPassword = commonCredentials.SnmpV3.PrivacyPassword;
            }
            if (!string.IsNullOrEmpty(commonCredentials.SnmpV3?.AuthenticationPassword))
            {
                eapCredentials.SnmpV3AuthenticationPassword = commonCredentials.SnmpV3.AuthenticationPassword;
            }
            // Context is copied whenever it is non-null, so an empty context name is passed
            // through, unlike the other fields.
            if (commonCredentials.SnmpV3?.Context != null)
            {
                eapCredentials.SnmpV3ContextName = commonCredentials.SnmpV3.Context;
            }
            if (!string.IsNullOrEmpty(commonCredentials.FileSystemPassword?.Password))
            {
                eapCredentials.FileSystemPassword = commonCredentials.FileSystemPassword.Password;
            }

            // Protocols are converted whenever an SNMPv3 block exists, even if its user name and
            // passwords are empty.
            if (commonCredentials.SnmpV3 != null)
            {
                eapCredentials.SnmpV3AuthenticationProtocol = EapTypeConvert.ConvertToEapAuthenticationProtocolType(commonCredentials.SnmpV3.AuthenticationProtocol);
                eapCredentials.SnmpV3PrivacyProtocol = EapTypeConvert.ConvertToEapPrivacyProtocolType(commonCredentials.SnmpV3.PrivacyProtocol);
            }
            return eapCredentials;
        }

        /// <summary>
        /// Gets the network address for a device from its addressing information.
        /// </summary>
        /// <param name="addressing">
        /// Addressing information for the device.
        /// </param>
        /// <returns>
        /// Network address (either IP address or hostname, whichever is preferred) that can be used to communicate with the device.
        /// </returns>
        public static string GetDeviceNetworkAddress(Addressing addressing)
        {
            Guard.ArgumentNotNull(addressing, nameof(addressing));
            // A missing UseHostName counts as preferring hostnames. Order: verified hostname,
            // hostname, then IPv4 address.
            if (!addressing.UseHostName.HasValue || addressing.UseHostName.Value)
            {
                if (IsValidHostName(addressing.VerifiedHostName))
                {
                    return addressing.VerifiedHostName;
                }
                else if (IsValidHostName(addressing.HostName))
                {
                    return addressing.HostName;
                }
                else if (IsValidIPv4Address(addressing.IPAddress))
                {
                    return addressing.IPAddress;
                }
            }
            else
            {
                // When hostnames are not preferred, an IPv4 address wins and the hostnames are
                // only fallbacks.
                if (IsValidIPv4Address(addressing.IPAddress))
                {
                    return addressing.IPAddress;
                }
                else if (IsValidHostName(addressing.VerifiedHostName))
                {
                    return addressing.VerifiedHostName;
                }
                else if (IsValidHostName(addressing.HostName))
                {
                    return addressing.HostName;
                }
            }
            Tracer.WarningMsg("Throwing exception since no IP address or hostname is available for the specified device.");

            throw new EapDeviceException("No IP address or hostname available for specified device.");
        }

        /// <summary>
        /// Checks whether the specified hostname is valid and seems to be a proper hostname rather than an IP address.
        /// </summary>
        /// <param name="hostName">
        /// Hostname to check.
        /// </param>
        /// <returns>
        /// True if hostname appears to be a valid hostname, or false otherwise.
        /// </returns>
        private static bool IsValidHostName(string hostName)
        {
            IPAddress ipAddress;
            return !string.IsNullOrWhiteSpace(hostName) && !IPAddress.TryParse(hostName, out ipAddress);
        }

        /// <summary>
        /// Checks whether the specified IP address appears to be a valid IPv4 address.
        /// </summary>
        /// <param name="address">
        /// IP address to check.
        /// </param>
        /// <returns>
        /// True if the specified address appears to be a valid IPv4 address, or false otherwise.
        /// </returns>
        private static bool IsValidIPv4Address(string address)
        {
            IPAddress ipAddress;

            // Only IPv4 passes; an IPv6 string such as "fe80::1" parses but has family
            // InterNetworkV6 and is rejected.
            return
                !string.IsNullOrWhiteSpace(address) &&
                IPAddress.TryParse(address, out ipAddress) &&
                ipAddress.AddressFamily == AddressFamily.InterNetwork;
        }
    }
}
