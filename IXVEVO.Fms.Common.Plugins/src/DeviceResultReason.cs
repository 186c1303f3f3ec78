namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// Obsolete. Please Use ConfigItemResultReason
    /// </summary>
    public enum DeviceResultReason
    {
        /// <summary>
        /// Pending
        /// </summary>
        Pending = 0,

        /// <summary>
        /// In progress
        /// </summary>
        InProgress = 1,

        /// <summary>
        /// Applied
        /// </summary>
        Applied = 2,

        /// <summary>
        /// Partial support
        /// </summary>
        PartialSupport = 3,

        /// <summary>
        /// Policy not supported
        /// </summary>
        PolicyNotSupported = 4,

        /// <summary>
        /// Device not supported
        /// </summary>
        DeviceNotSupported = 5,

        /// <summary>
        /// Timed out
        /// </summary>
        TimedOut = 6,

        /// <summary>
        /// Need SNMP V3 credentials
        /// </summary>
        SnmpV3CredentialsNeeded = 7,

        /// <summary>
        /// Need Http credentials
        /// </summary>
        HttpCredentialsNeeded = 8,

        /// <summary>
        /// Need credentials
        /// </summary>
        CredentialsNeeded = 9,
        
        /// <summary>
        /// Not entitled
        /// </summary>
        NotEntitled = 10,

        /// <summary>
        /// Device identity mismatch
        /// </summary>
        DeviceIdentityMismatch = 11,

        /// <summary>
        /// Device communication error
        /// </summary>
        DeviceCommunicationError = 12,

        /// <summary>
        /// SNMP timed out
        /// </summary>
        SnmpHandlerTimeout = 13,

        /// <summary>
        /// Connector unavailable
        /// </summary>
        ConnectorUnavailable = 14,

        /// <summary>
        /// Device error
        /// </summary>
        DeviceError = 15,

        /// <summary>
        /// Snmp handler request bad format
        /// </summary>
        SnmpHandlerBadRequestFormat = 16,

        /// <summary>
        /// Connector request bad format
        /// </summary>
        ConnectorBadRequestFormat = 17,

        /// <summary>
        /// Connector internal error
        /// </summary>
        ConnectorInternalError = 18,

        /// <summary>
        /// Connector returned invalid response
        /// </summary>
        ConnectorInvalidResponseFormat = 19,

        /// <summary>
        /// Internal error
        /// </summary>
        InternalError = 20,

        /// <summary>
        /// User canceled
        /// </summary>
        UserCanceled = 21,

        /// <summary>
        /// SNMP v1v2 read community required
        /// </summary>
        SnmpV1V2ReadCredentialsNeeded = 22,

        /// <summary>
        /// SNMP v1v2 write community required
        /// </summary>
        SnmpV1V2WriteCredentialsNeeded = 23,

        /// <summary>
        /// Set Verification error
        /// </summary>
        SetVerificationError = 24,

        /// <summary>
        /// Credentials not available and device is in read only mode
        /// </summary>
        SnmpV1V2ReadOnlyMode = 25,

        /// <summary>
        /// Connector name resolution failure
        /// </summary>
        ConnectorNameResolutionFailure = 26,

        /// <summary>
        /// Saving of collected data failed
        /// </summary>
        CollectedDataSaveFailure = 27,

        /// <summary>
        /// Forwarding of collected data failed
        /// </summary>
        CollectedDataForwardFailure = 28,

        /// <summary>
        /// This indicates that the connector is disabled
        /// </summary>
        ConnectorNotEnabled = 29,

        /// <summary>
        /// This indicates that the credentials in the component info are invalid.  This could be a result of
        /// missing mandatory components in the credentials
        /// </summary>
        CredentialsInvalid = 30,

        /// <summary>
        /// This indicates that the device to which the operation was being applied 
        /// has been deleted
        /// </summary>
        DeviceDeleted = 31,

        /// <summary>
        /// This indicates that the printer is an unsupported network model for the operation.
        /// This error is used for shared printers. It separates consumables and usage processing support.
        /// </summary>
        UnsupportedNetworkModel = 32,

        /// <summary>
        /// This indicates that a specifrc item used in a policy or a FMA operation is not supported.
        /// This error is used for extended policies that are not implemented.
        /// </summary>
        InvalidDeviceData = 33,

        /// <summary>
        /// This indicates that the device does not have time synchronized with the
        /// license server.   This is only used when a device has an initial license. 
        /// If the device has an extended license and the time is out of sync, a standard device reboot error is expected.
        /// </summary>
        DeviceDateTimeNotInSync = 34,

        /// <summary>
        /// This indicates that the collected license could not be signed.  
        /// This is mostly a transient failure.
        /// </summary>
        LicenseSigningFailure = 35,

        /// <summary>
        /// This indicates that the queue service in the FMA server is offline and cannot accept data
        /// </summary>
        QueueServiceUnavailable = 36,

        /// <summary>
        /// The device does not support measured page coverage
        /// </summary>
        ConsumableDataNotSupported = 37,

        /// <summary>
        /// Called used/at percent not supported
        /// </summary>
        UsageDataNotSupported = 38,

        /// <summary>
        /// Non-IXVEVO cartridge installed.  This is used as the install status
        /// </summary>
        NonHPCartridgeInstalled = 39,

        /// <summary>
        /// Cartridge in bad state.  This is used as the install status
        /// </summary>
        CartridgeInBadState = 40,

        /// <summary>
        /// Used cartridge installed.  This is used as the install status
        /// </summary>
        UsedCartridgeInstalled = 41,

        /// <summary>
        /// This result indicates that there has been some problem such that the devices
        /// otherwise supports billing codes and non IXVEVO supply estimated pages, but is
        /// currently in a state where this item has failed to be fetched.
        /// </summary>
        NetworkError = 42,

        /// <summary>
        /// This result indicates that there has been some problem such that the devices
        /// masquerade as HPs and don't support the new billing codes but the old supply measured
        /// OIDs.  This is applicable mostly to Samsung CLP310 devices
        /// </summary>
        ProtocolError = 43,

        /// <summary>
        /// This result indicates that the estimated pages for non-IXVEVO supplies have crossed 
        /// the tolerance limits.
        /// </summary>
        NonHPCartridgeUsageExceedsLimit = 44,

        /// <summary>
        /// The operation to submit to the connector request queue succeeded
        /// </summary>
        SubmittedToConnectorQueue = 45,

        /// <summary>
        /// LicenseSigningInProgress through LicenseAlreadyPresent (46 to 55) have no member of the
        /// same name in ConfigItemResultReason, so a conversion by name has no target for them.
        /// Converting by integer lands on unrelated members: 46 there is NonHPCartridgeInstalled.
        /// </summary>
        LicenseSigningInProgress = 46,

        SubmittedToUsageService = 47,

        SubmissionToUsageServiceFailed = 48,

        SubmittedSignedPayloadToJAMC = 49,

        /// <summary>
        /// Members named for licenses are spread over 35, 46, 50, 55, 62 to 66, 68, 69 and 83, so
        /// no single range check selects them all.
        /// </summary>
        LicenseApplied = 50,

        /// <summary>
        /// Members naming Ocv sit at 51 to 54 and at 57, split by LicenseAlreadyPresent and
        /// InvalidSerialNumber. None of them exists in ConfigItemResultReason.
        /// </summary>
        SubmittedToOcvService = 51,

        SubmissionToOcvServiceFailed = 52,

        SuccessfulOcvCollection = 53,

        OcvResultUnchanged = 54,

        LicenseAlreadyPresent = 55,

        /// <summary>
        /// Device data acquired from device contains invalid serial number and is rejected by IXVEVO.
        /// </summary>
        InvalidSerialNumber = 56,

        /// <summary>
        /// OcvSubmissionNotRequired (57) follows InvalidSerialNumber (56), which is 54 in
        /// ConfigItemResultReason. In this range the two enums keep no fixed offset.
        /// </summary>
        OcvSubmissionNotRequired = 57,

        /// <summary>
        /// This indicates that the discovery blob data is not present with the device
        /// possibly because the device did not have a discovery blob to start off
        /// or due to a connector internal error  while sending the response from device
        /// suppression.
        /// </summary>
        DiscoveryBlobAbsent = 58,

        /// <summary>
        /// This indicates that a device identity could not be established because of either unsupported discovery blob data
        /// or other smnp elements like serial number and model name are not available and credentials elements
        /// are either not set, invalid or device rejected operation based on the element filter provided.
        /// </summary>
        DeviceIdentityUnverifiedCredentialError = 59,

        /// <summary>
        /// The device does not support the given item.
        /// </summary>
        ValueNotSupported = 60,

        /// <summary>
        /// SubmissionToQariServiceFailed has no counterpart in ConfigItemResultReason. There 61 is
        /// NonHPAuthorizedDealer, which is 75 here.
        /// </summary>
        SubmissionToQariServiceFailed = 61,

        /// <summary>
        /// Returned when license blob cannot be parsed
        /// </summary>
        InvalidLicense = 62,

        /// <summary>
        /// Returned when license dates are out of sync (this is the current state)
        /// </summary>
        LicenseDateMismatch = 63,

        /// <summary>
        /// Returned when license is past its expiry date
        /// </summary>
        LicenseExpired = 64,

        /// <summary>
        /// This indicates that a device set license failure is mostly a transient failure.
        /// </summary>
        LicenseSetFailed = 65,

        /// <summary>
        /// This indicates that there is generic failure to get signature for the the device serial number  
        /// at the time of set license.
        /// </summary>
        LicenseSignatureSetFailed = 66,

        /// <summary>
        /// Returned when device License set has been success
        /// </summary>
        Success = 67,

        /// <summary>
        /// Returned when Device/driver does not support the License firmware
        /// </summary>
        DeviceLicenseNotSupportedByFirmware = 68,

        /// <summary>
        /// Returned when the license was removed successfully
        /// </summary>
        RemovedLicenseSuccessfully = 69,

        /// <summary>
        /// Admin Password verification failed?unable to auto- configure recovery settings
        /// </summary>
        AdminPasswordVerificationFailed = 70,

        /// <summary>
        /// If the SNMP v1v2 service is disabled at the agent ( device)
        /// </summary>
        SnmpV1V2Disabled = 71,

        /// <summary>
        /// If the SNMP v1v2 device communication using given READ community string
        /// is not successfull. This is when  the credentials has not be set to the device.
        /// </summary>
        SnmpReadVerificationFailed = 72,

        /// <summary>
        /// If the SNMP v1v2 device communication using given WRITE community string
        /// is not successfull , This is when  the credentials has not be set to the device
        /// </summary>
        SnmpReadWriteVerificationFailed = 73,

        /// <summary>
        /// If the SNMP v3 device communication using given credentials
        /// is not successfull , This is when  the credentials has not be set to the device
        /// </summary>
        SnmpV3VerificationFailed = 74,

        /// <summary>
        /// If device verify not authorized characters check fails ,
        /// This is when  the credentials has not be set to the device
        /// </summary>
        NonHPAuthorizedDealer = 75,

        /// <summary>
        /// Device connector to Download firmware file (from FMA_RUDP_Firmware) has failed
        /// </summary>
        DownloadFirmwareFailure = 76,

        /// <summary>
        /// Device monitor inability to work with device rebooted into T-boot mode
        /// </summary>
        RebootModeDeviceMonitorFailure = 77,

        /// <summary>
        /// Device connector Sending Firmware to device failed
        /// </summary>
        SendingFirmwareToDeviceFailed = 78,

        /// <summary>
        /// After successfuly sending firmware, device monitor failed to track device
        /// rebooting and updating with new firmware
        /// </summary>
        UpgradeFirmwareDeviceMonitorFailure = 79,

        /// <summary>
        /// Used for rudp based services ( device connectors )
        /// to communicate to device monitor that requsted device(mostly sendmessage)
        /// to device monitor is no longer valid.The device monitor might have
        /// deleted the requested device.
        /// </summary>
        DeviceNotFound = 80,

        /// <summary>
        /// From AdminPasswordVerificationFailed (70) to Snapped (90) the members match
        /// ConfigItemResultReason in name and order, each 14 higher: FirmwareUpgradeInProgress is
        /// 81 here and 67 there.
        /// </summary>
        FirmwareUpgradeInProgress = 81,

        /// <summary>
        /// This indicates that an operation could not be executed because
        /// the connector is upgrading.
        /// </summary>
        ConnectorUpgradeInProgress = 82,


        /// <summary>
        /// This indicates that the device identified by a device result does not have a license.
        /// </summary>
        MissingLicense = 83,

        /// <summary>
        /// FinishedWithErrors is 84 here and 70 in ConfigItemResultReason. Casting
        /// ConfigItemResultReason.FinishedWithErrors to this enum gives
        /// AdminPasswordVerificationFailed, so an integer cast between the two enums changes the
        /// meaning.
        /// </summary>
        FinishedWithErrors = 84,

        /// <summary>
        /// This indicates that the config item is not supported by FMA core.
        /// </summary>
        ItemNotSupported = 85,

        /// <summary>
        /// This indicates the device does not support HOST-RESOURCES-MIB and
        /// FMA refused to send the request since it would result in non-FIPS compliant
        /// packet being sent to the device.
        /// </summary>
        HostSnmpV3FipsComplianceFailure = 86,

        /// <summary>
        /// Values run 0 to 90 without gaps, so a new member takes 91 and every existing value stays
        /// the same. OperationDelayed is 73 in ConfigItemResultReason, where 87 is past the last
        /// member and Enum.IsDefined returns false for it.
        /// </summary>
        OperationDelayed = 87,

        /// <summary>
        /// Indicates the device is being canceled due to a firmware mismatch.
        /// </summary>
        FinishedWithFirmwareMismatch = 88,

        /// <summary>
        /// Indicates that the device identification filed. Device is being cancel due to failure to identify the device and no therefor no devices were found.
        /// </summary>
        DeviceIdentificationFailed = 89,

        /// <summary>
        /// Status for snapshot task running when edgie crash or restart.
        /// </summary>
        Snapped = 90,

        // Members the Connector's device work (021) names, after the ones above.
        AllConfigItemOperationsSucceeded = 91,
        AppError = 92,
        CannotUpdateDevice = 93,
        ClientDisconnected = 94,
        CommunicationTimeout = 95,
        ConfigItemNotPresent = 96,
        ConfigurationException = 97,
        DVC_AUTH_FAILURE = 98,
        DVC_CONNECTION_REFUSED = 99,
        DVC_NAME_RESOLUTION_FAILED = 100,
        DVC_TIMEOUT = 101,
        DVC_UNREACHABLE = 102,
        DeviceBusy = 103,
        DeviceComponentNotPresent = 104,
        DeviceIsBusy = 105,
        EapError = 106,
        ErrorSerialNumberNotFound = 107,
        FIRMWARE_LOST_DEVICE = 108,
        Failed = 109,
        FailedAfterRetry = 110,
        FailedConfigItemOperation = 111,
        FailedConnection = 112,
        FailedDeviceSnmpCommunication = 113,
        FailedJediLocationsDiscovery = 114,
        FailedJediPacketSend = 115,
        FailedJediServicesConnection = 116,
        FailedNetworkConnection = 117,
        FailedToAddDeviceMonitor = 118,
        FeatureNotInstalled = 119,
        FilesystemSettingDisabled = 120,
        FirmwareDownloadError = 121,
        FirmwareUpgradeUnableToStart = 122,
        FormatError = 123,
        FunctionNotSupported = 124,
        GeneralFailure = 125,
        IDNotFoundInFMS = 126,
        InsufficientPrivilege = 127,
        InvalidAttributeValue = 128,
        InvalidDeviceAddress = 129,
        InvalidDevicePath = 130,
        InvalidDirectory = 131,
        InvalidObject = 132,
        InvalidPinFormat = 133,
        InvalidTargetObjectState = 134,
        InvalidValueFormat = 135,
        JediDiscoveryFailed = 136,
        JobIdentifyTimeout = 137,
        JobStatusTimeout = 138,
        LOST_DEVICE = 139,
        MailboxUnavailable = 140,
        MarvellProtocolError = 141,
        MissingConfigInfo = 142,
        MonitorError = 143,
        NOTREACHABLENETWORKERROR = 144,
        NotSet = 145,
        OID_NOT_SUPPORTED = 146,
        PartialMediaInStandardTray = 147,
        PendingResetReason = 148,
        PinRequired = 149,
        PinWithAuthRequired = 150,
        PowerStateMismatch = 151,
        PrintColorAvailabilityMismatch = 152,
        ProcessingError = 153,
        ProcessingTimeout = 154,
        ProtocolTimeout = 155,
        ReadFailure = 156,
        RecipientError = 157,
        RecipientRejected = 158,
        SNMP_EMPTY_OID = 159,
        SNMP_INVALID_OID = 160,
        SNMP_INVALID_OID_FORMAT = 161,
        SNMP_NO_SUCH_OID = 162,
        SUCCESS = 163,
        SettingsApplied = 164,
        SupplyPlacedIncorrectly = 165,
        TIMEOUTNOKILL = 166,
        TargetNotOnline = 167,
        TaskCanceled = 168,
        UnableToFindPrintDevice = 169,
        UnexpectedError = 170,
        Unknown = 171,
        UnknownResultReason = 172,
        UnsupportedAttribute = 173,
        UnsupportedType = 174,
        UserAuthenticationError = 175,
        VERIFY_DEVICE_NAME_FAILED = 176,
        VERIFY_SERIAL_NUMBER_FAILED = 177,
        WriteFailure = 178
    }
}
