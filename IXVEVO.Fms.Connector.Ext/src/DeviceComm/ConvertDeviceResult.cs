/*
 * Maps an EapDeviceLib result code, plus a reason where it matters, onto the plugin's device-level
 * and config-item-level status and reason values. It has four independent, stateless switches: two
 * give the device result and two give the "overall" result applied to each config item. The reason
 * argument is read only for the Unavailable and SuccessWithMinorError codes. A code with no case
 * is logged as an error and mapped to a failure-style default, so callers always get a value. In
 * ConvertDeviceResponse, all four are used together when the device response code is anything
 * other than Success.
 */
namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Plugins;
    using DeviceResultCode = EapDeviceLib.DeviceResultCode;
    using DeviceResultReason = EapDeviceLib.DeviceResultReason;

    /// <summary>
    /// Helper class that converts the EapDeviceResponse DeviceResultCode and DeviceResultReason into SwShRefBase States.
    /// </summary>
    public static class ConvertDeviceResult
    {
        /// <summary>
        /// The tracer is used only by the default branches, to record a code that has no mapping.
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(ConvertDeviceResult));

        /// <summary>
        /// Converts the results returned from EapDeviceLib into an appropriate DeviceResultStatus for PluginBase.
        /// </summary>
        /// <param name="resultCode">The DeviceResultCode from EapDeviceLib.</param>
        /// <param name="resultReason">The DeviceResultReason from EapDeviceLib.</param>
        /// <returns>A SwShRefBase DeviceResultStatus.</returns>
        public static DeviceResultStatus ToDeviceResultStatus(DeviceResultCode resultCode, DeviceResultReason resultReason)
        {
            // The reason changes the outcome only for Unavailable. For example, Unavailable with
            // CommunicationTimeout gives Failed, and Unavailable with any other reason gives
            // ConfigItemsNotPresent.
            switch (resultCode)
            {
                case DeviceResultCode.Success:
                // A device-created success reports Completed, the same as a plain Success.
                case DeviceResultCode.SuccessWithDeviceCreated:
                    return DeviceResultStatus.Completed;
                // A minor error is treated as Failed at the device level.
                case DeviceResultCode.SuccessWithMinorError:
                    return DeviceResultStatus.Failed;
                case DeviceResultCode.Unavailable:
                    return resultReason == DeviceResultReason.CommunicationTimeout
                               ? DeviceResultStatus.Failed
                               : DeviceResultStatus.ConfigItemsNotPresent;
                // BusyRetry is the only code that gives InProgress instead of a terminal status.
                case DeviceResultCode.BusyRetry:
                    return DeviceResultStatus.InProgress;

                case DeviceResultCode.Failure:
                case DeviceResultCode.BadOperation:
                case DeviceResultCode.BadParameter:
                case DeviceResultCode.IncompatibleVersions:
                case DeviceResultCode.AccessDenied:
                case DeviceResultCode.InternalError:
                case DeviceResultCode.ReenterPinPartial:
                case DeviceResultCode.BadDevAddress:
                    return DeviceResultStatus.Failed;
                // Any unlisted code is reported as Failed, so an unknown outcome never shows as
                // Completed.
                default:
                    Tracer.ErrorMsg($"InternalError: Encountered unhandled Eap Device resultCode={resultCode} is not mapped in the ConversionManager.");
                    return DeviceResultStatus.Failed;
            }
        }

        /// <summary>
        /// Converts the results returned from EapDeviceLib into an appropriate DeviceResultReason for PluginBase.
        /// </summary>
        /// <param name="resultCode">The DeviceResultCode from EapDeviceLib.</param>
        /// <param name="resultReason">The DeviceResultReason from EapDeviceLib.</param>
        /// <returns>A SwShRefBase DeviceResultReason.</returns>
        public static Common.Plugins.DeviceResultReason ToDeviceResultReason(DeviceResultCode resultCode, DeviceResultReason resultReason)
        {
            // Callers pass the same code and reason pair here as to ToDeviceResultStatus, so the
            // status and the reason describe the same outcome. ConvertDeviceResponse sets both on
            // one DeviceResultState.
            switch (resultCode)
            {
                case DeviceResultCode.Success:
                    return Common.Plugins.DeviceResultReason.Success;
                // A minor error splits on the reason. SupplyPlacedIncorrectly gives
                // PartialMediaInStandardTray, and every other reason gives
                // PrintColorAvailabilityMismatch, while the status for this code stays Failed.
                case DeviceResultCode.SuccessWithMinorError:
                    return resultReason == DeviceResultReason.SupplyPlacedIncorrectly
                               ? Common.Plugins.DeviceResultReason.PartialMediaInStandardTray
                               : Common.Plugins.DeviceResultReason.PrintColorAvailabilityMismatch;
                case DeviceResultCode.SuccessWithDeviceCreated:
                    return Common.Plugins.DeviceResultReason.Success;
                // This pairs with the status mapping. A timeout gives TargetNotOnline alongside a
                // Failed status, and any other reason gives DeviceCommunicationError alongside
                // ConfigItemsNotPresent.
                case DeviceResultCode.Unavailable:
                    return resultReason == DeviceResultReason.CommunicationTimeout
                               ? Common.Plugins.DeviceResultReason.TargetNotOnline
                               : Common.Plugins.DeviceResultReason.DeviceCommunicationError;
                case DeviceResultCode.Failure:
                    return Common.Plugins.DeviceResultReason.WriteFailure;
                case DeviceResultCode.BadOperation:
                    return Common.Plugins.DeviceResultReason.InvalidDevicePath;
                case DeviceResultCode.BadParameter:
                    return Common.Plugins.DeviceResultReason.ConfigurationException;
                case DeviceResultCode.IncompatibleVersions:
                    return Common.Plugins.DeviceResultReason.FeatureNotInstalled;
                case DeviceResultCode.BusyRetry:
                    return Common.Plugins.DeviceResultReason.DeviceIsBusy;
                case DeviceResultCode.AccessDenied:
                    return Common.Plugins.DeviceResultReason.InsufficientPrivilege;
                case DeviceResultCode.InternalError:
                    return Common.Plugins.DeviceResultReason.GeneralFailure;
                case DeviceResultCode.ReenterPinPartial:
                    return Common.Plugins.DeviceResultReason.InvalidPinFormat;
                case DeviceResultCode.BadDevAddress:
                    return Common.Plugins.DeviceResultReason.InvalidDeviceAddress;
                // An unmapped code falls back to UnknownResultReason after logging, and no
                // exception is raised.
                default:
                    Tracer.ErrorMsg($"InternalError: Encountered unhandled Eap Device resultCode={resultCode} is not mapped in the ConversionManager.");
                    return Common.Plugins.DeviceResultReason.UnknownResultReason;
            }
        }

        /// <summary>
        /// Converts the DeviceResult to an appropriate ConfigItemResultStatus.
        /// </summary>
        /// <param name="resultCode">A <see cref="DeviceResultCode"/>.</param>
        /// <returns>The overall result of a collection of configitems result.</returns>
        public static ConfigItemResultStatus ToOverallConfigItemResultStatus(DeviceResultCode resultCode)
        {
            // Only the code is needed here, because none of these item statuses depends on the
            // reason. ConvertDeviceResponse stamps the returned status onto every config item of a
            // response whose device code was not Success.
            switch (resultCode)
            {
                case DeviceResultCode.SuccessWithMinorError:
                    return ConfigItemResultStatus.Failed;
                case DeviceResultCode.SuccessWithDeviceCreated:
                    // A device-created result gives AssumedSuccess for each item rather than
                    // Success.
                    return ConfigItemResultStatus.AssumedSuccess;
                case DeviceResultCode.Unavailable:
                    // At item level Unavailable is NotSupported whatever the reason. At device
                    // level the same code gives Failed or ConfigItemsNotPresent depending on the
                    // reason.
                    return ConfigItemResultStatus.NotSupported;
                case DeviceResultCode.BusyRetry:
                    // BusyRetry becomes OtherInProgress for items, matching the InProgress status
                    // at device level.
                    return ConfigItemResultStatus.OtherInProgress;

                case DeviceResultCode.Failure:
                case DeviceResultCode.BadOperation:
                case DeviceResultCode.BadParameter:
                case DeviceResultCode.IncompatibleVersions:
                case DeviceResultCode.AccessDenied:
                case DeviceResultCode.InternalError:
                // ConfigurationError has a case here and in the item reason mapping, so it gives
                // Failed with InvalidAttributeValue at item level.
                case DeviceResultCode.ConfigurationError:
                case DeviceResultCode.ReenterPinPartial:
                case DeviceResultCode.BadDevAddress:
                    return ConfigItemResultStatus.Failed;
                default:
                    Tracer.ErrorMsg($"InternalError: Encountered unhandled Eap Device resultCode={resultCode} is not mapped in the ConversionManager.");
                    return ConfigItemResultStatus.Failed;
            }
        }

        /// <summary>
        /// Converts the results returned from EapDeviceLib into an appropriate ConfigItemResultReason for PluginBase.
        /// </summary>
        /// <param name="resultCode">The DeviceResultCode from EapDeviceLib.</param>
        /// <param name="resultReason">The DeviceResultReason from EapDeviceLib.</param>
        /// <returns>A SwShRefBase ConfigItemResultReason.</returns>
        public static ConfigItemResultReason ToOverallConfigItemResultReason(DeviceResultCode resultCode, DeviceResultReason resultReason)
        {
            // This is the reason partner of ToOverallConfigItemResultStatus. Given the same code,
            // the pair sets Reason and Status on each DeviceItemResponse built for a non-Success
            // device response.
            switch (resultCode)
            {
                case DeviceResultCode.SuccessWithMinorError:
                    // A minor error at item level becomes InvalidAttributeValue, whatever reason
                    // the device reported. This differs from the device-level reason, which uses
                    // the reason to choose between two values.
                    return ConfigItemResultReason.InvalidAttributeValue;
                case DeviceResultCode.SuccessWithDeviceCreated:
                    return ConfigItemResultReason.Success;
                case DeviceResultCode.Unavailable:
                    // A timeout gives FailedConnection and any other reason gives NotPresent, as
                    // the device status does. The status is NotSupported in both cases.
                    return resultReason == DeviceResultReason.CommunicationTimeout
                               ? ConfigItemResultReason.FailedConnection
                               : ConfigItemResultReason.NotPresent;
                case DeviceResultCode.Failure:
                    return ConfigItemResultReason.WriteFailure;
                case DeviceResultCode.BadOperation:
                    // A bad operation is reported to items as NotSupported, although their status
                    // for this code is Failed.
                    return ConfigItemResultReason.NotSupported;
                case DeviceResultCode.BadParameter:
                    return ConfigItemResultReason.InvalidConfigStateValue;
                case DeviceResultCode.IncompatibleVersions:
                    return ConfigItemResultReason.FeatureNotInstalled;
                case DeviceResultCode.BusyRetry:
                    return ConfigItemResultReason.DeviceBusy;
                case DeviceResultCode.AccessDenied:
                    return ConfigItemResultReason.MissingPrivilege;
                case DeviceResultCode.InternalError:
                    return ConfigItemResultReason.GeneralFailure;
                case DeviceResultCode.ConfigurationError:
                    return ConfigItemResultReason.InvalidAttributeValue;
                case DeviceResultCode.ReenterPinPartial:
                    return ConfigItemResultReason.InvalidPartialStateValue;
                case DeviceResultCode.BadDevAddress:
                    // A bad device address maps to InvalidItemState at item level and to
                    // InvalidDeviceAddress at device level.
                    return ConfigItemResultReason.InvalidItemState;
                // Unlike the device-level reason mapping, which falls back to UnknownResultReason,
                // an unmapped code here falls back to InternalError.
                default:
                    Tracer.ErrorMsg($"InternalError: Encountered unhandled Eap Device resultCode={resultCode} is not mapped in the ConversionManager.");
                    return ConfigItemResultReason.InternalError;
            }
        }
    }
}
