namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// Enumerated values that identify if item is for Get or Set
    /// </summary>
    public enum DeviceItemOperation
    {
        /// <summary>
        /// This indicates that the operation for the item is a Get
        /// </summary>
        Get = 0,

        /// <summary>
        /// This indicates that the operation for the item is a Set
        /// </summary>
        Set = 1,

        // Members the Connector's device work (021) names, after the ones above.
        Change = 2,
        GetValue = 3,
        None = 4,
        Query = 5,
        Replace = 6
    }
}
