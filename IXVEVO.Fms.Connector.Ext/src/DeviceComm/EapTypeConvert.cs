/*
 * Maps SNMPv3 authentication and privacy protocol names, given as strings, to the protocol enums
 * of the device library. Each method first parses the name into an intermediate enum, ignoring
 * case. It then switches on that value to choose the library member, and falls back to Unknown.
 */
namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System;
    using static EapDeviceLib.DeviceCredentials;
    using static IXVEVO.Fms.Common.Api.Proxy.SnmpV3;

    /// <summary>
    /// Methods for converting IXVEVO.Fms.Common.Api.Proxy.DeviceCredentials to EapDeviceLib.DeviceCredentials.
    /// </summary>
    public static class EapTypeConvert
    {
        /// <summary>
        /// Parsing ignores case; blank or unrecognised names give Unknown.
        /// </summary>
        public static SnmpV3AuthenticationProtocolType ConvertToEapAuthenticationProtocolType(string type)
        {
            // Unknown stays the result whenever parsing fails or the parsed value has no case
            // below.
            var result = SnmpV3AuthenticationProtocolType.Unknown;
            AuthenticationProtocolType aptype;
            // Enum.TryParse also accepts numeric strings, so "1" parses to whichever member has
            // value 1 and is then mapped like a named value.
            if (!string.IsNullOrWhiteSpace(type) && Enum.TryParse(type, true, out aptype))
            {
                switch (aptype)
                {
                    case AuthenticationProtocolType.Md5:
                        result = SnmpV3AuthenticationProtocolType.Md5;
                        break;
                    case AuthenticationProtocolType.Sha1:
                        result = SnmpV3AuthenticationProtocolType.Sha1;
                        break;
                    // Parsed members without a case here leave the result as Unknown.
                    default:
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Parsing ignores case; blank or unrecognised names give Unknown.
        /// </summary>
        public static SnmpV3PrivacyProtocolType ConvertToEapPrivacyProtocolType(string type)
        {
            SnmpV3PrivacyProtocolType result = SnmpV3PrivacyProtocolType.Unknown;
            PrivacyProtocolType traceProtocol;
            if (!string.IsNullOrWhiteSpace(type) && Enum.TryParse(type, true, out traceProtocol))
            {
                switch (traceProtocol)
                {
                    case PrivacyProtocolType.Aes128:
                        result = SnmpV3PrivacyProtocolType.Aes128;
                        break;
                    case PrivacyProtocolType.Des:
                        result = SnmpV3PrivacyProtocolType.Des;
                        break;
                    // As with authentication, only Aes128 and Des have a counterpart; anything
                    // else returns Unknown.
                    default:
                        break;
                }
            }

            return result;
        }
    }
}
