namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    /// <summary>
    /// How often a scheduled discovery runs again. Schedules store the name as text; Unknown is a
    /// name that no longer parses.
    /// </summary>
    public enum DiscoveryRecurrence
    {
        Unknown,
        None,
        Once,
        FiveMinutes,
        EveryTwelveHours,
        Daily,
        EveryThreeDays,
        Weekly,
        Monthly
    }
}
