namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    /// <summary>
    /// How a discovery finds its devices: by itself (Auto, Automatic) or from the addresses it is
    /// given (Specified, IpRange). Schedules store the name as text; Unknown is a name that no
    /// longer parses.
    /// </summary>
    public enum DiscoveryType
    {
        Unknown,
        Auto,
        Specified,
        Automatic,
        IpRange
    }
}
