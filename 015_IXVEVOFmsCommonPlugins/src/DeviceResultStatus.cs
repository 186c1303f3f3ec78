namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// Obsolete. Please Use ConfigItemResultStatus
    /// </summary>
    public enum DeviceResultStatus
    {
        /// <summary>
        /// Pending
        /// </summary>
        Pending = 0,

        /// <summary>
        /// InProgress
        /// </summary>
        InProgress = 1,

        /// <summary>
        /// PendingRetry
        /// </summary>
        PendingRetry = 2,

        /// <summary>
        /// AttemptingCancel
        /// </summary>
        AttemptingCancel = 3,

        /// <summary>
        /// Success
        /// </summary>
        Success = 4,

        /// <summary>
        /// PartialSupport
        /// </summary>
        PartialSupport = 5,

        /// <summary>
        /// Failed
        /// </summary>
        Failed = 6,

        /// <summary>
        /// Canceled
        /// </summary>
        Canceled = 7,

        /// <summary>
        /// NotSupported
        /// </summary>
        NotSupported = 8,

        // Members the Connector's device work (021) names, after the ones above.
        Cancel = 9,
        Completed = 10,
        ConfigItemsNotPresent = 11,
        Error = 12,
        InternalError = 13,
        NotFound = 14,
        PartiallyCompleted = 15,
        Pass = 16,
        PendingPass = 17,
        SUCCESS = 18,
        Timeout = 19,
        Unreachable = 20
    }
}
