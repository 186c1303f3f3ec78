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
        // The device-level result is written as Completed, Failed or Canceled and read as Success, Pass or
        // SUCCESS, InternalError and Cancel: those words name one value each.
        Cancel = Canceled,
        Completed = Success,
        ConfigItemsNotPresent = 11,
        Error = 12,
        InternalError = Failed,
        NotFound = 14,
        PartiallyCompleted = 15,
        Pass = Success,
        PendingPass = 17,
        SUCCESS = Success,
        Timeout = 19,
        Unreachable = 20
    }
}
