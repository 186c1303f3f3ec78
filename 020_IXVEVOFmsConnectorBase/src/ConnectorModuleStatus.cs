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
        Stopping
    }
}
