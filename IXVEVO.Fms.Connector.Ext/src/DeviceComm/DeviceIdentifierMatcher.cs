/*
 * Wraps a DeviceIdentifier so that two identifiers compare equal when any one of host name, IP
 * address, device id or serial number is present on both sides and equal. Equals accepts either
 * another matcher or a bare DeviceIdentifier. Identity gives a readable form for logging.
 */
using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    public class DeviceIdentifierMatcher
    {
        DeviceIdentifier DeviceIdentifier { get; set; }

        public string Identity
        {
            get
            {
                // Fields appear in the fixed order id, serial number, IP address, host name,
                // joined by semicolons.
                return string.Format("id={0};sn={1};ip={2};hn={3}",
                                        DeviceIdentifier.DeviceIdentity.DeviceId.ToString(),
                                        DeviceIdentifier.DeviceIdentity.SerialNumber,
                                        DeviceIdentifier.Addressing.IPAddress,
                                        DeviceIdentifier.Addressing.HostName);
            }
        }
        
        public DeviceIdentifierMatcher(DeviceIdentifier deviceIdentifier)
        {
            this.DeviceIdentifier = deviceIdentifier;
        }

        public override bool Equals(object obj)
        {
            var id = obj as DeviceIdentifierMatcher;
            if (id != null)
            {
                return IsMatch(this.DeviceIdentifier, id.DeviceIdentifier);
            }

            var did = obj as DeviceIdentifier;
            if (did != null)
            {
                return IsMatch(this.DeviceIdentifier, did);
            }

            return false;
        }

        /// <summary>
        /// Checks host name, then IP address, then device id, then serial number, and returns true
        /// on the first equal pair. A field that is blank or null on either side is skipped rather
        /// than counted as a mismatch. So two identifiers with different host names but the same
        /// serial number still match. Two with no shared non-blank field do not match, and neither
        /// does a null identifier. String comparisons are ordinal and case-sensitive.
        /// </summary>
        private static bool IsMatch(DeviceIdentifier id1, DeviceIdentifier id2)
        {
            if (!string.IsNullOrWhiteSpace(id1?.Addressing?.HostName))
            {
                if (!string.IsNullOrWhiteSpace(id2?.Addressing?.HostName))
                {
                    if (id1.Addressing.HostName == id2.Addressing.HostName)
                        return true;
                }
            }
            if (!string.IsNullOrWhiteSpace(id1?.Addressing?.IPAddress))
            {
                if (!string.IsNullOrWhiteSpace(id2?.Addressing?.IPAddress))
                {
                    if (id1.Addressing.IPAddress == id2.Addressing.IPAddress)
                        return true;
                }
            }
            if (id1?.DeviceIdentity?.DeviceId != null)
            {
                if(id2?.DeviceIdentity?.DeviceId != null)
                {
                    if (id1.DeviceIdentity?.DeviceId == id2.DeviceIdentity?.DeviceId)
                        return true;
                }
            }
            if (!string.IsNullOrWhiteSpace(id1?.DeviceIdentity?.SerialNumber))
            {
                if(!string.IsNullOrWhiteSpace(id2?.DeviceIdentity?.SerialNumber))
                {
                    if (id1.DeviceIdentity.SerialNumber == id2.DeviceIdentity.SerialNumber)
                        return true;
                }
            }
            return false;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
