using System;
using System.Collections.Generic;

namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// An inclusive range of IPv4 addresses, as text.
    /// </summary>
    [Serializable]
    public class IPRange
    {
        /// <summary>
        /// Neither address is parsed or compared here; the text is kept exactly as given.
        /// </summary>
        public IPRange(string startIpAddress, string endIpAddress)
        {
            StartIpAddress = startIpAddress;
            EndIpAddress = endIpAddress;
        }

        public string StartIpAddress { get; set; }

        public string EndIpAddress { get; set; }
    }

    [Serializable]
    public class IPRangeCollection : List<IPRange>
    {
    }
}
