namespace IXVEVO.Fms.Proxy.Common
{
    /// <summary>
    /// Holds the name and help text of the connector's performance counter category.
    /// </summary>
    public static class ConnectorPerformanceCounterName
    {
        /// <summary>
        /// The category name and its help text are identical; renaming the category creates a new
        /// counter category on the machine.
        /// </summary>
        public const string CategoryName = "IXVEVO Jetadmin Cloud Connector Performance Counters";

        public const string CategoryHelp = "IXVEVO Jetadmin Cloud Connector Performance Counters";
    }
}
