using System.Collections.Specialized;
using IXVEVO.Fms.Common.Utility;
using Diagnostic = IXVEVO.Fms.Common.Diagnostic;

namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// This is the result of the collection process for a given ConfigItem or Device.
    /// The user interface should use this collectionResult to determine state appearance.
    /// The user may be provided with additional detail captured in the <seealso cref="ConfigObjectResultReason">Reason</seealso>,
    /// or the catch-all details in NameValueCollection's.
    /// </summary>
    public enum ConfigObjectResultStatus
    {
        /// <summary>
        /// Retrieving data has not started yet.
        /// </summary>
        Pending = 0,
        /// <summary>
        /// The device has resubmitted this type in an attempt to succeed in the prior attempt.
        /// This can be due to either to user forced retry, or prior results prevent completion with attempt to retry. 
        /// 
        /// For example the device may have encountered a DeviceIdentityMismatch reason, but the
        /// service returns this result will cause a retry.
        /// </summary>
        PendingRetry = 1,
        /// <summary>
        /// The device is currently attempting this item.
        /// </summary>
        InProgress = 2,
        /// <summary>
        /// The device succeeded.
        /// </summary>
        Success = 3,
        /// <summary>
        /// Either the device indicated the config item type is not supported 
        /// or the agent implementation assumes that that no device of this type supports the ConfigItem.
        ///  
        /// For example it might indicate that the current firmware version does not support the ConfigItem, 
        /// or that InkStatus is only available on devices that have 3rd consumables.
        /// Another example: we may not have come up with a device model and/or firmware version,
        /// so we assume InkStatus isn't available.
        /// </summary>
        NotSupported = 4,
        /// <summary>
        /// The device or service entity failed while attempting to complete this configItem type.
        /// </summary>
        Failed = 5,

        /// <summary>
        /// When a user cancels activation, it first stops accepting results, then triggers activation pending cancel 
        /// to stop the activation. Anything that hasn't resulted Success when activation cancel is triggered would
        /// be Canceled.
        /// </summary>
        AttemptingCancel = 6,

        /// <summary>
        /// The device or service has been canceled by the user.
        /// </summary>
        Canceled = 7,

        /// <summary>
        /// The device or service result is unknown.  Please be sure to set the Reason enum as well.
        /// </summary>
        Unknown = 8,
    }
}
