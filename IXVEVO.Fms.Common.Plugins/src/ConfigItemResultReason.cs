namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// Enumerated values for results at the config item level
    /// </summary>
    public enum ConfigItemResultReason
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
        /// Not supported
        /// </summary>
        NotSupported = 3,

        /// <summary>
        /// Device not supported
        /// </summary>
        DeviceNotSupported = 4,

        /// <summary>
        /// Timed out
        /// </summary>
        TimedOut = 5,

        /// <summary>
        /// Need SNMP V1V2 credentials
        /// </summary>
        SnmpV1V2CredentialsNeeded = 6,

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
        /// Not authorized
        /// </summary>
        NotAuthorized = 10,

        /// <summary>
        /// Not entitled
        /// </summary>
        NotEntitled = 11,

        /// <summary>
        /// Device identity mismatch
        /// </summary>
        DeviceIdentityMismatch = 12,

        /// <summary>
        /// Communication error
        /// </summary>
        CommunicationError = 13,

        /// <summary>
        /// Invalid value
        /// </summary>
        InvalidValue = 14,

        /// <summary>
        /// Internal error
        /// </summary>
        InternalError = 15,

        /// <summary>
        /// User canceled
        /// </summary>
        UserCanceled = 16,

        /// <summary>
        /// Need SNMP V1V2 read credentials
        /// </summary>
        SnmpV1V2ReadCredentialsNeeded = 17,

        /// <summary>
        /// Need SNMP V1V2 write credentials
        /// </summary>
        SnmpV1V2WriteCredentialsNeeded = 18,

        /// <summary>
        /// Error trying to verify settings
        /// </summary>
        SetVerificationError = 19,

        /// <summary>
        /// SNMP V1V2 credentials not available and device
        /// is configured for read only access
        /// </summary>
        SnmpV1V2ReadOnlyMode = 20,

        /// <summary>
        /// This is not being used anymore. Device specific
        /// setting will be specified by DeviceResult.
        /// </summary>
        CollectedDataForwardFailure = 21,

        /// <summary>
        /// This is not being used anymore. Device specific
        /// setting will be specified by DeviceResult.
        /// </summary>
        CollectedDataSaveFailure = 22,

        /// <summary>
        /// This is not being used anymore. Device specific
        /// setting will be specified by DeviceResult.
        /// </summary>
        DeviceError = 23,

        /// <summary>
        /// Members from here to FirmwareUpgradeInProgress carry no summary. Names shared with
        /// DeviceResultReason mostly carry other numbers: ConnectorNotEnabled is 24 here and 29
        /// there, and 24 cast to DeviceResultReason gives SetVerificationError.
        /// </summary>
        ConnectorNotEnabled = 24,

        CredentialsInvalid = 25,

        DeviceDeleted = 26,

        UnsupportedNetworkModel = 27,

        DeviceCommunicationError = 28,

        ConnectorNameResolutionFailure = 29,

        ConnectorUnavailable = 30,

        SnmpHandlerTimeout = 31,

        SnmpHandlerBadRequestFormat = 32,

        ConnectorBadRequestFormat = 33,

        ConnectorInternalError = 34,

        ConnectorInvalidResponseFormat = 35,

        /// <summary>
        /// NotImplemented, Unknown, NotSupportedByFirmware and NotSupportedByModel have no member
        /// of the same name in DeviceResultReason. The same holds for NotSupported, NotAuthorized,
        /// CommunicationError and InvalidValue.
        /// </summary>
        NotImplemented = 36,

        /// <summary>
        /// Unknown is an ordinary member at 37. An unset field of this type holds Pending (0), not
        /// Unknown.
        /// </summary>
        Unknown = 37,

        InvalidDeviceData = 38,

        DeviceDateTimeNotInSync = 39,

        LicenseSigningFailure = 40,

        NotSupportedByFirmware = 41,

        NotSupportedByModel = 42,

        QueueServiceUnavailable = 43,

        ConsumableDataNotSupported = 44,

        UsageDataNotSupported = 45,

        /// <summary>
        /// NonHPCartridgeInstalled to NonHPCartridgeUsageExceedsLimit (46 to 51) keep the same
        /// order in DeviceResultReason, where each is 7 lower (39 to 44).
        /// </summary>
        NonHPCartridgeInstalled = 46,

        CartridgeInBadState = 47,

        UsedCartridgeInstalled = 48,

        NetworkError = 49,

        ProtocolError = 50,

        NonHPCartridgeUsageExceedsLimit = 51,

        DiscoveryBlobAbsent = 52,

        DeviceIdentityUnverifiedCredentialError = 53,

        InvalidSerialNumber = 54,

        ValueNotSupported = 55,

        /// <summary>
        /// From here to Snapped the members match DeviceResultReason in name and order, each 14
        /// lower: AdminPasswordVerificationFailed is 56 here and 70 there.
        /// </summary>
        AdminPasswordVerificationFailed = 56,

        SnmpV1V2Disabled = 57,

        SnmpReadVerificationFailed = 58,

        SnmpReadWriteVerificationFailed = 59,

        SnmpV3VerificationFailed = 60,

        NonHPAuthorizedDealer = 61,

        DownloadFirmwareFailure = 62,

        RebootModeDeviceMonitorFailure = 63,

        SendingFirmwareToDeviceFailed = 64,

        UpgradeFirmwareDeviceMonitorFailure = 65,

        DeviceNotFound = 66,

        FirmwareUpgradeInProgress = 67,

        /// <summary>
        /// Indicates that an operation could not be executed because
        /// the connector is upgrading.
        /// </summary>
        ConnectorUpgradeInProgress = 68,

        /// <summary>
        /// Indicates that the device identified by a device result does not have a license.
        /// </summary>
        MissingLicense = 69,

        /// <summary>
        /// Indicates that the execution of a discovery job finished partially
        /// due to errors and no devices were found.
        /// </summary>
        FinishedWithErrors = 70,
        
        /// <summary>
        /// This indicates that the config item is not supported by FMA core.
        /// </summary>
        ItemNotSupported = 71,

        /// <summary>
        /// Indicates the device does not support HOST-RESOURCES-MIB and
        /// DevMon discovery refused to send the request since it would
        /// result in non-FIPS compliant packet being sent to the device
        /// </summary>
        HostSnmpV3FipsComplianceFailure = 72,

        /// <summary>
        /// Values run 0 to 76 without gaps, so a new member takes 77 and every existing value stays
        /// the same. An integer above 76, such as 87 for OperationDelayed in DeviceResultReason,
        /// casts to this enum without error and gives an undefined value.
        /// </summary>
        OperationDelayed = 73,

        /// <summary>
        /// Indicates that the execution of a discovery job finished partially
        /// due to a firmware mismatch and no devices were set.
        /// </summary>
        FinishedWithFirmwareMismatch = 74,

        /// <summary>
        /// Indicates that the execution of a discovery job finished partially
        /// due to a failure to identify the device and no therefor no devices were found.
        /// </summary>
        DeviceIdentificationFailed = 75,
        /// <summary>
        /// Status for snapshot task running when edgie crash or restart.
        /// </summary>
        Snapped = 76,

        // Members the Connector's device work (021) names, after the ones above.
        BadFile = 77,
        BatteryInUse = 78,
        DeviceBusy = 79,
        EndpointCommunicationError = 80,
        FailedAfterRetry = 81,
        FailedConnection = 82,
        FailedDeviceSnmpCommunication = 83,
        FailedJediLocationsDiscovery = 84,
        FailedJediPacketSend = 85,
        FailedJediServicesConnection = 86,
        FailedNetworkConnection = 87,
        FailureResponse = 88,
        FeatureNotInstalled = 89,
        FileMissing = 90,
        FilesystemSettingDisabled = 91,
        FormatError = 92,
        GeneralFailure = 93,
        InvalidAttributeValue = 94,
        InvalidConfigStateValue = 95,
        InvalidDevice = 96,
        InvalidDeviceState = 97,
        InvalidDirectory = 98,
        InvalidItemState = 99,
        InvalidPartialStateValue = 100,
        InvalidSnmpOid = 101,
        JediDiscoveryFailed = 102,
        JobIdentifyTimeout = 103,
        JobStatusTimeout = 104,
        MailboxUnavailable = 105,
        MarvellProtocolError = 106,
        MissingPrivilege = 107,
        NotPresent = 108,
        PinRequired = 109,
        PinWithAuthRequired = 110,
        ProcessingError = 111,
        ProcessingTimeout = 112,
        ProjectedTimeout = 113,
        ReadFailure = 114,
        RecipientError = 115,
        RecipientRejected = 116,
        ResetRequired = 117,
        Success = 118,
        TargetNotOnline = 119,
        UnableToFindPrintDevice = 120,
        UnknownResultReason = 121,
        UnsupportedAttribute = 122,
        UnsupportedItem = 123,
        UnsupportedType = 124,
        UserAuthenticationError = 125,
        WriteFailure = 126
    }
}
