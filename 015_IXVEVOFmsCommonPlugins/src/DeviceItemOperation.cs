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
        Set = 1
    }
}
