namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>Defines current states for connector</summary>
    public enum ConnectorModuleStatus
    {
        /// <summary>Connector is not running</summary>
        Stopped,

        /// <summary>Connector is starting</summary>
        Starting,

        /// <summary>Connector is running</summary>
        Running,

        /// <summary>Connector is working (performing any action)</summary>
        Working,

        /// <summary>Connector is stopping</summary>
        Stopping,

        /// <summary>The module has started its work loop</summary>
        Started,

        /// <summary>The module is not running (it never started, or it ended)</summary>
        NotRunning,

        /// <summary>A stop was asked for and the module is winding down</summary>
        StopRequested,

        /// <summary>The module is looking up its work</summary>
        LookupInProgress,

        /// <summary>The module is writing its results</summary>
        Writing,

        /// <summary>The module waits for its next round</summary>
        Sleeping
    }
}
