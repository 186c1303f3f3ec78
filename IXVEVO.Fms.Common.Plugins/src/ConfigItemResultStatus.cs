namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// Enumerated values for results at the config item level
    /// </summary>
    public enum ConfigItemResultStatus
    {
        /// <summary>
        /// Pending 
        /// </summary>
        Pending = 0,

        /// <summary>
        /// PendingRetry
        /// </summary>
        PendingRetry = 1,

        /// <summary>
        /// InProgress
        /// </summary>
        InProgress = 2,

        /// <summary>
        /// Success
        /// </summary>
        Success = 3,

        /// <summary>
        /// NotSupported
        /// </summary>
        NotSupported = 4,

        /// <summary>
        /// Failed
        /// </summary>
        Failed = 5,

        /// <summary>
        /// AttemptingCancel
        /// </summary>
        AttemptingCancel = 6,

        /// <summary>
        /// Canceled
        /// </summary>
        Canceled = 7,

        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 8,

        /// <summary>
        ///  This indicates that the item couldn't be found and therefore was not processed.
        /// </summary>
        ItemNotFound = 9,

        // Members the Connector's device work (021) names, after the ones above.
        ApplicationResultFailure = 10,
        ApplicationResultSucceededWithNotAssessed = 11,
        ApplicationResultSucceededWithNotNeeded = 12,
        AssumedSuccess = 13,
        // An item is written Success and read, by assess and remediate, as DeviceExecutionSucceeded.
        DeviceExecutionSucceeded = Success,
        Disabled = 15,
        Error = 16,
        OtherInProgress = 17
    }
}
