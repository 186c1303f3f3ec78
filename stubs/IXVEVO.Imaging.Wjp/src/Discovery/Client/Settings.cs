// Stand-in for the discovery core's settings classes (IXVEVO.Imaging.Wjp.Discovery.Client), with the
// constructors and members 001 uses.
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    /// <summary>One discovery method and its parameters.</summary>
    public abstract class DiscoverySettings
    {
    }

    public class DiscoverySettingsCollection : List<DiscoverySettings>
    {
    }

    public class IpRange
    {
        public string StartAddress { get; set; }
        public string EndAddress { get; set; }
    }

    /// <summary>Asks every address of the ranges.</summary>
    public class DiscoverySettingsIpRange : DiscoverySettings
    {
        public List<IpRange> IpRanges { get; } = new List<IpRange>();
    }

    /// <summary>The methods below reach beyond this machine; the stand-in asks the loopback address for each.</summary>
    public class DiscoverySettingsBroadcast : DiscoverySettings
    {
    }

    public class DiscoverySettingsSlpMulticast : DiscoverySettings
    {
        public DiscoverySettingsSlpMulticast(Type resolveTo, int hops)
        {
        }
    }

    public class DiscoverySettingsWsDiscovery : DiscoverySettings
    {
        public DiscoverySettingsWsDiscovery(Type resolveTo, int hops, bool probe, bool resolve)
        {
        }
    }

    public class DiscoverySettingsActiveDirectory : DiscoverySettings
    {
        public DiscoverySettingsActiveDirectory(ADSearchContainerCollection containers, Type resolveTo)
        {
        }
    }

    public enum ADClassType
    {
        PrintQueue
    }

    public class ADSearchFilter
    {
        public ADSearchFilter(string ldapPath)
        {
        }
    }

    public class ADSearchContainer
    {
        public ADSearchContainer(ADSearchFilter filter, ADClassType classType, SearchScope scope)
        {
        }
    }

    public class ADSearchContainerCollection : List<ADSearchContainer>
    {
    }
}
