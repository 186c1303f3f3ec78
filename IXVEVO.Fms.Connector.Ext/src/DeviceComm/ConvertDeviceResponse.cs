namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Plugins;
    using IXVEVO.Fms.Common.Utility;
    using McoCommonLib.MCObjectModel;
    using DeviceResultCode = EapDeviceLib.DeviceResultCode;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;


    /// <summary>
    /// Helper class used to convert <see cref="IMcoDeviceResponse"/> objects to <see cref="ResolvedDeviceResponse"/> objects.
    /// </summary>
    public static class ConvertDeviceResponse
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("ConvertDeviceResponse", typeof(ConvertDeviceResponse));

        /// <summary>
        /// Sets the <see cref="ResolvedDeviceResponse.DeviceResultState"/> using the <param name="mcoDeviceResponse" />.
        /// If there is a failure with the device, then the device state is set from the device data in <param name="mcoDeviceResponse"/>, 
        /// otherwise, the device state is set from the ConfigItem data in <param name="mcoDeviceResponse"/>.
        /// </summary>
        /// <param name="mcoDeviceResponse">A <see cref="IMcoDeviceResponse"/> that holds the device data.</param>
        /// <returns>A <see cref="ResolvedDeviceResponse" /> that contains the result set created from the input params.</returns>
        public static ResolvedDeviceResponse CreateResolvedDeviceResult(IMcoDeviceResponse mcoDeviceResponse)
        {
            Guard.ArgumentNotNull(mcoDeviceResponse, nameof(mcoDeviceResponse));

            Tracer.DebugMsg($"MCO device response status={mcoDeviceResponse.DeviceResultCode}");
            // Any code other than Success, including the partial-success codes, takes the
            // device-level path. Per-item results from the device are used only when the whole
            // call reports Success.
            return EapDeviceLibDeviceResponseFailed(mcoDeviceResponse.DeviceResultCode)
                ? SetConfigItemsStateFromDeviceState(mcoDeviceResponse)
                : SetDeviceStateFromConfigItemState(mcoDeviceResponse);
        }

        /// <summary>
        /// Gets the <see cref="DeviceId"/> from the <see cref="IMcoDeviceResponse"/>.
        /// </summary>
        /// <param name="mcoDeviceResponse">An <see cref="IMcoDeviceResponse"/>.</param>
        /// <returns>The <see cref="DeviceId"/>.</returns>
        public static DeviceId GetDeviceId(IMcoDeviceResponse mcoDeviceResponse)
        {
            Guard.ArgumentNotNull(mcoDeviceResponse, nameof(mcoDeviceResponse));

            // CorrelationData carries the device id as a decimal string. A null, empty or
            // non-numeric value gives a null DeviceId rather than an exception, so callers must
            // handle null.
            if (string.IsNullOrEmpty(mcoDeviceResponse.CorrelationData))
            {
                Tracer.InfoMsg("Expected a DeviceId in the Cookie");
                return null;
            }

            // A value such as "1234" yields DeviceId 1234. A value of "12a" or one outside the int
            // range fails TryParse and returns null without logging.
            return int.TryParse(mcoDeviceResponse.CorrelationData, out int val) ? new DeviceId(val) : null;
        }

        private static bool EapDeviceLibDeviceResponseFailed(DeviceResultCode resultCode)
        {
            return resultCode != DeviceResultCode.Success;
        }

        /// <summary>
        /// Sets the <see cref="ConfigItemResponse.DeviceResultState"/> from the <see cref="ConfigItemResponse.ConfigItemResultState"/>.
        /// Creates a <see cref="ConfigItemResponse" /> using the mco data from the <paramref name="mcoDeviceResponse"/> and sets
        /// its <see cref="ConfigItemResultState"/> based on the result from conversion.
        /// </summary>
        /// <returns>A <see cref="ConfigItemResponse"/> whose <see cref="ConfigItemResponse.ConfigItemResultState"/> and
        /// <see cref="ConfigItemResponse.DeviceResultState"/> are determined by the <paramref name="mcoDeviceResponse"/>.</returns>
        private static ResolvedDeviceResponse SetConfigItemsStateFromDeviceState(IMcoDeviceResponse mcoDeviceResponse)
        {
            Tracer.DebugMsg("Setting config item state from the device state");
            var resolvedDeviceResponse = new ResolvedDeviceResponse();

            // Set device result state
            DeviceResultCode deviceResultCode = mcoDeviceResponse.DeviceResultCode;
            EapDeviceLib.DeviceResultReason deviceResultReason = mcoDeviceResponse.DeviceResultReason;
            // The reason and status are both derived from the same code and reason pair, so the
            // two always describe one outcome.
            resolvedDeviceResponse.DeviceResultState.Reason = ConvertDeviceResult.ToDeviceResultReason(deviceResultCode, deviceResultReason);
            resolvedDeviceResponse.DeviceResultState.Status = ConvertDeviceResult.ToDeviceResultStatus(deviceResultCode, deviceResultReason);
          
            // The response-level details are attached to the device state, because no per-item
            // results drive this path.
            resolvedDeviceResponse.DeviceResultState.Details.Add(mcoDeviceResponse.Details);

            // A null McoResponses leaves DeviceItemResponses empty, while the device state still
            // reflects the failure code.
            if (mcoDeviceResponse.McoResponses != null)
            {
                // Create configItem response for each of the device responses
                foreach (Mco mco in mcoDeviceResponse.McoResponses.Keys)
                {
                    // Create new config item from mco
                    var deviceItemResponse = new DeviceItemResponse
                    {
                        Name = mco.Name,
                        Reason = ConvertDeviceResult.ToOverallConfigItemResultReason(deviceResultCode, deviceResultReason), 
                        Status = ConvertDeviceResult.ToOverallConfigItemResultStatus(deviceResultCode), 
                        Value = mco.Value, 
                        ValueType = mco.Type.ToString(),
                    };

                    deviceItemResponse.Details.Add(mcoDeviceResponse.McoResponses[mco].ResultDetails);
                    resolvedDeviceResponse.DeviceItemResponses.Add(deviceItemResponse);
                }
            }

            return resolvedDeviceResponse;
        }

        /// <summary>
        /// Sets the <see cref="ConfigItemResponse.DeviceResultState"/> from the <see cref="ConfigItemResponse.ConfigItemResultState"/>.
        /// Creates a <see cref="ConfigItemResponse" /> using the mco data from the <paramref name="deviceResponse"/> and sets
        /// its <see cref="ConfigItemResultState"/> based on the result from conversion.
        /// </summary>
        /// <returns>A <see cref="ConfigItemResponse"/> whose <see cref="ConfigItemResponse.ConfigItemResultState"/> and
        /// <see cref="ConfigItemResponse.DeviceResultState"/> are determined by the <paramref name="deviceResponse"/>.</returns>
        private static ResolvedDeviceResponse SetDeviceStateFromConfigItemState(IMcoDeviceResponse deviceResponse)
        {
            Tracer.DebugMsg("Setting the device state from the config item state.");
            var deviceItemResponses = new Collection<DeviceItemResponse>();

            // A null McoResponses yields an empty collection. That rolls up to the
            // Failed/UnknownResultReason default, because all counts stay zero.
            if (deviceResponse.McoResponses != null)
            {
                // Create configItem response for each of the device responses
                foreach (Mco mco in deviceResponse.McoResponses.Keys)
                {
                    Tracer.VerboseMsg("Converting configitem=" + mco.Name);

                    // Convert eapresultstate to configitem result state
                    ConfigItemResultState configItemResultState = ConvertConfigItemResultState.ToConfigItemResultState(
                        deviceResponse.McoResponses[mco].ResultCode, deviceResponse.McoResponses[mco].ResultReason);

                    // Create new config item from mco
                    var deviceItemResponse = new DeviceItemResponse
                    {
                        Name = mco.Name, Reason = configItemResultState.Reason, Status = configItemResultState.Status,
                        Value = ParseMcoValue(mco), ValueType = mco.Type.ToString(), Diagnostic = configItemResultState.Diagnostic
                    };

                    deviceItemResponse.Details.Add(deviceResponse.McoResponses[mco].ResultDetails);
                    deviceItemResponses.Add(deviceItemResponse);

                    // Trace issue for internal errors from device communcations
                    if (configItemResultState.Reason == ConfigItemResultReason.InternalError)
                    {
                        // GetDeviceId is called again for each internal-error item. It can return
                        // null, and the log then shows an empty device.
                        TraceInternalError(GetDeviceId(deviceResponse), deviceItemResponse);
                    }
                }
            }

            return CreateResolvedDeviceResponse(deviceItemResponses);
        }

        /// <summary>
        /// Creates a <see cref="ResolvedDeviceResponse" /> from a collection of those objects that
        /// are converted from <see cref="ConfigItemResponse"/> objects from the <paramref name="deviceItemResponses" /> collection.
        /// </summary>
        /// <param name="deviceItemResponses">A collection of <see cref="ConfigItemResponse"/> objects.</param>
        /// <returns>A <see cref="ResolvedDeviceResponse" /> that contains all the <paramref name="deviceItemResponses" /> and the rolled up result from the 
        /// configItems.</returns>
        private static ResolvedDeviceResponse CreateResolvedDeviceResponse(Collection<DeviceItemResponse> deviceItemResponses)
        {
            // The rollup is computed before the items are added, from the same collection. Details
            // from every item are then appended to the device state in item order.
            var resolvedDeviceResponse = new ResolvedDeviceResponse { DeviceResultState = GetRolledUpDeviceResultFromConfigItems(deviceItemResponses) };
            foreach (DeviceItemResponse deviceItemResponse in deviceItemResponses)
            {
                resolvedDeviceResponse.DeviceItemResponses.Add(deviceItemResponse);
                resolvedDeviceResponse.DeviceResultState.Details.Add(deviceItemResponse.Details);
            }

            return resolvedDeviceResponse;
        }

        /// <summary>
        /// Determines the overall device result as completed, partially completed, or failed based on the state of 
        /// the device item results collection.
        /// </summary>
        /// <param name="deviceItemResponses">The device responses items that are evaluated to determine the collection's overall result.</param>
        /// <returns>
        /// A <see cref="ConfigItemResultState"/> whose Status and Reason are determined by the <paramref name="deviceItemResponses"/>
        /// collections ConfigItemResultStatus and ConfigItemResultReason.
        /// </returns>
        private static DeviceResultState GetRolledUpDeviceResultFromConfigItems(IEnumerable<DeviceItemResponse> deviceItemResponses)
        {
            int successCount = 0;
            int failCount = 0;
            int notSupportedCount = 0;

            var failReasons = new List<DeviceResultReason>();

            // Default result if empty devices collection, this could occur if config items not found in mco configurator
            var resolvedDeviceResult = new DeviceResultState { Status = DeviceResultStatus.Failed, Reason = DeviceResultReason.UnknownResultReason };
            if (deviceItemResponses == null)
            {
                Tracer.WarningMsg("Rolling up config item results - null deviceItemResponses");
                return resolvedDeviceResult;
            }

            // Count successful operations vs failed operations
            foreach (DeviceItemResponse deviceItemResponse in deviceItemResponses)
            {
                switch (deviceItemResponse.Status)
                {
                    // AssumedSuccess and OtherInProgress fall to the default case. They are logged
                    // and counted nowhere, so they do not affect the rollup.
                    case ConfigItemResultStatus.Success: //OtherInProgress and RetryableSuccess should not get here since they arent return from Eap
                        successCount += 1;
                        break;
                    case ConfigItemResultStatus.Failed:
                        failCount += 1;
                        DeviceResultReason deviceResultReason = GetDeviceReasonFromConfigItemReason(deviceItemResponse.Reason);
                        // Fail reasons are deduplicated, so three items failing with the same
                        // reason still count as a single distinct reason.
                        if (!failReasons.Contains(deviceResultReason))
                        {
                            failReasons.Add(deviceResultReason);
                        }

                        break;
                    case ConfigItemResultStatus.NotSupported:
                    case ConfigItemResultStatus.Disabled: //should not get here since isnt return from eap
                        notSupportedCount += 1;
                        break;
                    default:
                        Tracer.WarningMsg($"Rolling up config item results - Unexpected status={deviceItemResponse.Status} reason={deviceItemResponse.Reason} configItem={deviceItemResponse.Name}");
                        break;
                }
            }

            // Derive Device level result (True - all, False - some, Null - None)
            if (successCount > 0 && failCount == 0)
            {
                resolvedDeviceResult.Status = DeviceResultStatus.Completed;
                resolvedDeviceResult.Reason = DeviceResultReason.AllConfigItemOperationsSucceeded;
            }
            else
            {
                if (failCount > 0 && successCount == 0)
                {
                    resolvedDeviceResult.Status = DeviceResultStatus.Failed;
                    // A single distinct reason is passed through to the device. For example, two
                    // items failing with DeviceBusy give WriteFailure, while DeviceBusy plus
                    // ReadFailure give FailedConfigItemOperation.
                    resolvedDeviceResult.Reason = failReasons.Count == 1
                                                  ? failReasons[0]
                                                  : DeviceResultReason.FailedConfigItemOperation;
                }
                else if (successCount > 0 && failCount > 0)
                {
                    resolvedDeviceResult.Status = DeviceResultStatus.PartiallyCompleted;
                    resolvedDeviceResult.Reason = DeviceResultReason.FailedConfigItemOperation;
                }
                else if (notSupportedCount > 0 && successCount == 0 && failCount == 0)
                {
                    resolvedDeviceResult.Status = DeviceResultStatus.ConfigItemsNotPresent;
                    resolvedDeviceResult.Reason = DeviceResultReason.ConfigItemNotPresent;
                }
                else
                {
                    // Count() enumerates the sequence a second time, so the input must be
                    // re-enumerable.
                    Tracer.WarningMsg($"Rolling up config item results - Unhandled scenario successCount={successCount} failCount={failCount} notSupportedCount={notSupportedCount} totalCount={deviceItemResponses.Count()}");
                }
            }

            return resolvedDeviceResult;
        }

        /// <summary>
        /// Converts an object from a Mco type to a object with a type supported by <see cref="ResolvedDeviceResponse"/>.
        /// </summary>
        /// <param name="mco">A <see cref="Mco"/> that will be converted to a supported configItem value.</param>
        /// <returns>An object with a program accepted type.</returns>
        private static object ParseMcoValue(Mco mco)
        {
            if (mco.Value == null)
            {
                return null;
            }

            if (mco.Value is Collection<List<Mco>>)
            {
                // The result is a deferred LINQ query over the outer collection. Each inner list
                // is materialised to List<ConfigItemResponse> only when the query is enumerated.
                return from lm in (Collection<List<Mco>>)mco.Value
                    select lm.Select(x => new ConfigItemResponse { Name = x.Name, Value = ParseMcoValue(x), ValueType = GetMcoValueType(x) }).ToList();
            }

            // The order of these checks matters only if one object matches several types.
            // Collection<List<Mco>> is tested first, so nested lists are turned into a sequence of
            // lists.
            if (mco.Value is List<Mco>)
            {
                return ((List<Mco>)mco.Value).Select(
                    m => new ConfigItemResponse { Name = m.Name, Value = ParseMcoValue(m), ValueType = GetMcoValueType(m) }).ToList();
            }

            if (mco.Value is Collection<Mco>)
            {
                // No ToList is called here, so the returned value is a lazy sequence that re-runs
                // ParseMcoValue on each enumeration.
                return ((Collection<Mco>)mco.Value).Select(
                    m => new ConfigItemResponse { Name = m.Name, Value = ParseMcoValue(m), ValueType = GetMcoValueType(m) });
            }

            return mco.Value;
        }

        /// <summary>
        /// Nested items take their type from the "ValueType" capability. When the metadata or that
        /// key is missing, the result is the literal "unknown".
        /// </summary>
        private static string GetMcoValueType(Mco m)
        {
            if (m.Metadata?.Capabilities != null)
            {
                return
                m.Metadata.Capabilities.TryGetValue("ValueType", out object valueType) ? valueType.ToString() : "unknown";
            }

            return "unknown";
        }

        private static void TraceInternalError(DeviceId deviceId, DeviceItemResponse deviceItem)
        {
            Tracer.WarningMsg($"InternalError on device={deviceId} configItem={deviceItem.Name} failed with reason={deviceItem.Reason} and status={deviceItem.Status}");
        }

        /// <summary>
        /// Several item reasons collapse into one device reason. FileMissing and BadFile become
        /// InvalidObject, and ResetRequired and GeneralFailure become GeneralFailure. Reasons not
        /// listed, including InternalError and WriteFailure, fall to the default case and are
        /// logged.
        /// </summary>
        private static DeviceResultReason GetDeviceReasonFromConfigItemReason(ConfigItemResultReason ciReason)
        {
            switch (ciReason)
            {
                case ConfigItemResultReason.NotPresent: 
                    return DeviceResultReason.DeviceComponentNotPresent;
                case ConfigItemResultReason.NotSupported: 
                    return DeviceResultReason.FunctionNotSupported;
                case ConfigItemResultReason.InvalidItemState: 
                    return DeviceResultReason.InvalidDevicePath;
                case ConfigItemResultReason.InvalidDevice: 
                    return DeviceResultReason.DeviceCommunicationError;
                case ConfigItemResultReason.MissingPrivilege: 
                    return DeviceResultReason.InsufficientPrivilege;
                case ConfigItemResultReason.InvalidDeviceState: 
                    return DeviceResultReason.InvalidTargetObjectState;
                case ConfigItemResultReason.FileMissing:
                case ConfigItemResultReason.BadFile: 
                    return DeviceResultReason.InvalidObject;
                case ConfigItemResultReason.DeviceBusy: 
                    return DeviceResultReason.WriteFailure;
                case ConfigItemResultReason.InvalidAttributeValue: 
                    return DeviceResultReason.InvalidAttributeValue;
                case ConfigItemResultReason.InvalidDirectory: 
                    return DeviceResultReason.InvalidDirectory;
                case ConfigItemResultReason.InvalidConfigStateValue: 
                    return DeviceResultReason.ConfigurationException;
                case ConfigItemResultReason.FailedAfterRetry: 
                    return DeviceResultReason.FailedAfterRetry;
                case ConfigItemResultReason.ReadFailure: 
                    return DeviceResultReason.ReadFailure;
                case ConfigItemResultReason.TargetNotOnline: 
                    return DeviceResultReason.TargetNotOnline;
                case ConfigItemResultReason.BatteryInUse: 
                    return DeviceResultReason.PowerStateMismatch;
                case ConfigItemResultReason.FailureResponse: 
                    return DeviceResultReason.FailedConfigItemOperation;
                case ConfigItemResultReason.PinWithAuthRequired: 
                    return DeviceResultReason.PinWithAuthRequired;
                case ConfigItemResultReason.PinRequired: 
                    return DeviceResultReason.PinRequired;
                case ConfigItemResultReason.InvalidPartialStateValue: 
                    return DeviceResultReason.InvalidPinFormat;
                case ConfigItemResultReason.UnableToFindPrintDevice: 
                    return DeviceResultReason.UnableToFindPrintDevice;
                case ConfigItemResultReason.JediDiscoveryFailed: 
                    return DeviceResultReason.JediDiscoveryFailed;
                case ConfigItemResultReason.FailedJediServicesConnection: 
                    return DeviceResultReason.FailedJediServicesConnection;
                case ConfigItemResultReason.FailedJediPacketSend: 
                    return DeviceResultReason.FailedJediPacketSend;
                case ConfigItemResultReason.FailedJediLocationsDiscovery: 
                    return DeviceResultReason.FailedJediLocationsDiscovery;
                case ConfigItemResultReason.FailedDeviceSnmpCommunication: 
                    return DeviceResultReason.FailedDeviceSnmpCommunication;
                case ConfigItemResultReason.InvalidSnmpOid: 
                    return DeviceResultReason.InvalidValueFormat;
                case ConfigItemResultReason.FilesystemSettingDisabled: 
                    return DeviceResultReason.FilesystemSettingDisabled;
                case ConfigItemResultReason.FailedNetworkConnection: 
                    return DeviceResultReason.FailedNetworkConnection;
                case ConfigItemResultReason.FailedConnection: 
                    return DeviceResultReason.FailedConnection;
                case ConfigItemResultReason.FeatureNotInstalled: 
                    return DeviceResultReason.FeatureNotInstalled;
                case ConfigItemResultReason.UnknownResultReason: 
                    return DeviceResultReason.UnknownResultReason;
                case ConfigItemResultReason.MarvellProtocolError: 
                    return DeviceResultReason.MarvellProtocolError;
                case ConfigItemResultReason.RecipientError: 
                    return DeviceResultReason.RecipientError;
                case ConfigItemResultReason.RecipientRejected: 
                    return DeviceResultReason.RecipientRejected;
                case ConfigItemResultReason.MailboxUnavailable: 
                    return DeviceResultReason.MailboxUnavailable;
                case ConfigItemResultReason.ProcessingError: 
                    return DeviceResultReason.ProcessingError;
                case ConfigItemResultReason.UserAuthenticationError: 
                    return DeviceResultReason.UserAuthenticationError;
                case ConfigItemResultReason.ProcessingTimeout: 
                    return DeviceResultReason.ProcessingTimeout;
                case ConfigItemResultReason.JobIdentifyTimeout: 
                    return DeviceResultReason.JobIdentifyTimeout;
                case ConfigItemResultReason.JobStatusTimeout: 
                    return DeviceResultReason.JobStatusTimeout;
                case ConfigItemResultReason.FormatError: 
                    return DeviceResultReason.FormatError;
                case ConfigItemResultReason.UnsupportedAttribute: 
                    return DeviceResultReason.UnsupportedAttribute;
                case ConfigItemResultReason.UnsupportedType: 
                    return DeviceResultReason.UnsupportedType;
                case ConfigItemResultReason.ProjectedTimeout: 
                    return DeviceResultReason.ProtocolTimeout;
                case ConfigItemResultReason.ResetRequired: 
                case ConfigItemResultReason.GeneralFailure: 
                    return DeviceResultReason.GeneralFailure;
                default:
                    Tracer.WarningMsg($"GetDeviceReasonFromConfigItemReason - Unexpected or Unmapped config item reason={ciReason}");
                    return DeviceResultReason.UnknownResultReason;
            }
        }
    }
}
