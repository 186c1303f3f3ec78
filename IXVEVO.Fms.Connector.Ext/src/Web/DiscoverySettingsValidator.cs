namespace IXVEVO.Fms.Connector.Ext.Web
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Web.Http;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Ext.Discovery;

    public static class DiscoverySettingsValidator
    {
        /// <summary>
        /// Only Auto and Specified are accepted; any other value, including an undefined enum
        /// number, gives 400.
        /// </summary>
        public static void ValidateDiscoveryType(DiscoveryType discoveryType)
        {
            if (discoveryType != DiscoveryType.Auto && discoveryType != DiscoveryType.Specified)
            {
                throw new HttpResponseException(System.Net.HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Scheduled requests must recur, so Once and None are rejected for them; one-off requests
        /// accept only Once or None. Both failures throw ArgumentException rather than an HTTP
        /// status.
        /// </summary>
        public static void ValidateDiscoveryRecurrence(DiscoveryRecurrence recurrence, bool isScheduleRequest)
        {
            if (isScheduleRequest)
            {
                if (recurrence == DiscoveryRecurrence.Once || recurrence == DiscoveryRecurrence.None)
                {
                    throw new ArgumentException("invalid recurrenceInterval");
                }
            }
            else if (recurrence != DiscoveryRecurrence.Once && recurrence != DiscoveryRecurrence.None)
            {
                throw new ArgumentException("invalid recurrenceInterval");
            }
        }

        /// <summary>
        /// An empty sequence is an error, not an empty result, because a Specified discovery needs
        /// at least one range.
        /// </summary>
        public static IEnumerable<DiscoveryRange> ValidateIPRanges(IEnumerable<IPAddressRange> addressRanges)
        {
            Guard.ArgumentNotNull(addressRanges, "addressRanges");

            List<DiscoveryRange> discoveryRanges = new List<DiscoveryRange>();
            if (addressRanges.Any())
            {
                foreach (var range in addressRanges)
                {
                    
                    if (range == null)
                    {
                        throw new ArgumentException("Null range specified - Must have a valid range");
                    }

                    if (string.IsNullOrEmpty(range.StartAddress) || string.IsNullOrEmpty(range.EndAddress))
                    {
                        throw new ArgumentException("Invalid address range found");
                    }

                    IPAddress start;
                    // Each address is only checked to parse as an IP; the start is not compared
                    // with the end and the original strings are stored unchanged.
                    if (IPAddress.TryParse(range.StartAddress, out start) && IPAddress.TryParse(range.EndAddress, out start))
                    {
                        DiscoveryRange discoveryRange = new DiscoveryRange() { StartIP = range.StartAddress, EndIP = range.EndAddress };
                        discoveryRanges.Add(discoveryRange);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid address range found");
                    }
                }

                return discoveryRanges;
            }

            // Reached only when the sequence has no elements.
            throw new ArgumentException("No address ranges defined for IP Range Discovery");
        }
    }
}
