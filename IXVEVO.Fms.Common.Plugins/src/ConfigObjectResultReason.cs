using System.Text;
using IXVEVO.Fms.Common.Utility;
using Diagnostic = IXVEVO.Fms.Common.Diagnostic;

namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// An explanation of the reason for the collectionResult. This is a helpful detail 
    /// catalog of known conditions to help enabling retry or providing user feedback.
    /// </summary>
    public enum ConfigObjectResultReason
    {
        /// <summary>
        /// Retrieving data has not started yet.
        /// </summary>
        Pending = 0,
        /// <summary>
        /// If the collection result is in progress, this is the reason.
        /// </summary>
        InProgress = 1,
        /// <summary>
        /// Currently this is the reason given when the collection result is successful.
        /// This should never be returned from Hook Plugins.
        /// </summary>
        Applied = 2,
        /// <summary>
        /// Agents should return NotSupported if the agent implementation has been designed to
        /// determine that this specific ConfigItemTypes are not supported on the current device.
        /// For example, this may indicate that the agent has a list of specific models that support InkStatus, 
        /// and the current model is not in the list.
        /// </summary>
        NotSupported = 3,
        /// <summary>
        /// Either the device indicated the config item type is not supported 
        /// or the agent implementation assumes that that no device of this type supports the ConfigItem.
        ///  
        /// For example it might indicate that the current firmware version does not support the ConfigItem, 
        /// or that InkStatus is only available on devices that have 3rd consumables.
        /// Another example: we may not have come up with a device model and/or firmware version,
        /// so we assume InkStatus isn't available.
        /// </summary>
        DeviceNotSupported = 4,

        /// <summary>
        /// Indicates that the device was unresponsive/communication was lost during activation.
        /// </summary>
        TimedOut = 5,

        /// <summary>
        /// The device SNMP configuration requires SNMP credentials. No credentials were supplied for either v1 or v2
        /// </summary>
        SnmpV1V2CredentialsNeeded = 6,
        /// <summary>
        /// The device SNMP configuration requires SNMP credentials. No credentials were supplied for v3
        /// </summary>
        SnmpV3CredentialsNeeded = 7,
        /// <summary>
        /// The device is configured with HTTP network service, but credentials were not supplied.
        /// </summary>
        HttpCredentialsNeeded = 8,
        /// <summary>
        /// Credentials were needed, but it's not determined which credentials or the protocol
        /// was configurable to multiple modes.
        /// </summary>
        CredentialsNeeded = 9,
        /// <summary>
        /// The credentials supplied for the attempted configItem type tasks were not accepted by the device. 
        /// This may indicate a need to determine the correct credentials or to user credential recovery solutions.
        /// </summary>
        NotAuthorized = 10,
        /// <summary>
        /// The device was not entitled to gather the configItem type from an external source.
        /// Typically this device is using yet to be linked service entitlement, but it is not limited to this case
        /// </summary>
        NotEntitled = 11,
        /// <summary>
        /// This indicates the device we attempted to get config items from and it's service entitlement data 
        /// belong to different devices. This is mostly for cases where we get a device identifier like model or 
        /// serial number from a firmware and then lookup the model or serial number from the service.
        /// It may also indicate a feedback state which is different than what was requested (i.e we set ColorJam and we got UnknownJam).
        /// </summary>
        DeviceIdentityMismatch = 12,
        /// <summary>
        /// This is a general network communication error like "no route to host".
        /// </summary>
        CommunicationError = 13,
        /// <summary>
        /// Only used when setting configuration items. This indicates that the value provided to the device was illegal.
        /// I'e the device had range limitations.
        /// </summary>
        InvalidValue = 14,
        /// <summary>
        ///  This is a general purpose "backstop" error indicating the code failed in an unexpected or uninterpreted way
        /// </summary>
        InternalError = 15,
        /// <summary>
        /// This indicates the user canceled the activation.
        /// </summary>
        UserCanceled = 16,

        /// <summary>
        /// Special case for configurations that require different credentials for read and write, but read access is not configured.
        /// </summary>
        SnmpV1V2ReadCredentialsNeeded = 17,

        /// <summary>
        /// Special case for configurations that require different credentials for read and write, but write access is not configured.
        /// </summary>
        SnmpV1V2WriteCredentialsNeeded = 18,

        /// <summary>
        /// When setting ConfigItems, some ConfigItems may also need to be retrieved to verify that the
        /// value to be set has been applied to the device, if the GET retrieves the value which mismatches
        /// The SetVerificationError would be set along with SetValueResult
        /// </summary>
        SetVerificationError = 19,

        /// <summary>
        /// Special case when credentials provided over SNMPv1/v2 has only read permission
        /// </summary>
        SnmpV1V2ReadOnlyMode = 20,

        /// <summary>
        /// Complete Failure to forward collected data to DataStore
        /// </summary>
        CollectedDataForwardFailure = 21,

        /// <summary>
        /// Complete Failure to save collected data to disk on host
        /// </summary>
        CollectedDataSaveFailure = 22,

        /// <summary>
        /// Device return an internal error code. Mostly used for conditions like device is busy
        /// </summary>
        DeviceError = 23,

        /// <summary>
        /// Connector that device belongs to is not enabled
        /// </summary>
        ConnectorNotEnabled = 24,

        /// <summary>
        /// Unable to decrypt credentials using our certificate
        /// </summary>
        CredentialsInvalid = 25,

        /// <summary>
        /// Device was deleted impacting existing activation if any
        /// </summary>
        DeviceDeleted = 26,

        /// <summary>
        /// The device's network model is not supported
        /// </summary>
        UnsupportedNetworkModel = 27,

        /// <summary>
        /// The SNMP or Media Destroyer handler returned a non-zero exit code
        /// </summary>
        DeviceCommunicationError = 28,

        /// <summary>
        /// The connector's name is invalid or cannot be resolved in DNS
        /// </summary>
        ConnectorNameResolutionFailure = 29,

        /// <summary>
        /// Could not connect to the connector
        /// </summary>
        ConnectorUnavailable = 30,

        /// <summary>
        /// More than one SNMP handler timed out
        /// </summary>
        SnmpHandlerTimeout = 31,

        /// <summary>
        /// SNMP handler returned error code for bad request format
        /// </summary>
        SnmpHandlerBadRequestFormat = 32,

        /// <summary>
        /// The connector returned HTTP 400/Bad Request
        /// </summary>
        ConnectorBadRequestFormat = 33,

        /// <summary>
        /// The connector returned HTTP 500/Internal Server Error
        /// </summary>
        ConnectorInternalError = 34,

        /// <summary>
        /// The connector returned an HTTP code other than 500 or 400
        /// </summary>
        ConnectorInvalidResponseFormat = 35,

        /// <summary>
        /// The requested operation hasn't been implemented yet. The badge will show the label but the value will be blank
        /// </summary>
        NotImplemented = 36,

        /// <summary>
        /// We don't know why it failed
        /// </summary>
        Unknown = 37,

        /// <summary>
        /// InvalidDeviceData is a backup error reasons incase device does not have its
        /// expected format as per SNMPMap.xml File
        /// </summary>
        InvalidDeviceData = 38,

        /// <summary>
        /// InvalidDeviceData is a backup error reasons incase device day and time is not in sync as it create
        /// discrepancies at lifetime key creation and we have to display it in AppH as it is required by SS team
        /// </summary>
        DeviceDateTimeNotInSync = 39,

        /// <summary>
        /// InvalidDeviceData is a backup error reasons incase license sigining fail and it required by  SS team
        /// </summary>
        LicenseSigningFailure = 40,

        /// <summary>
        /// Special case for configrations that requires NotSupportedByFirmware, it will required by SS team.
        /// Test case Analytical data are no longer supported with a given firmware.
        /// </summary>
        NotSupportedByFirmware = 41,

        /// <summary>
        /// Special case for configrations that requires NotSupportedByModel, it will required by SS team.
        /// Test case Device/Model is not entitled for service usage.
        /// </summary>
        NotSupportedByModel = 42,

        /// <summary>
        /// QueueServiceUnavailable
        /// </summary>
        QueueServiceUnavailable = 43,

        /// <summary>
        /// Special case for configrations that requires ConsumableDataNotSupported, it will required by SS team.
        /// Test case Analytical data are no longer supported with a given firmware.
        /// </summary>
        ConsumableDataNotSupported = 44,

        /// <summary>
        /// Special case for configrations that requires UsageDataNotSupported, it will required by SS team.
        /// Test case Analytical data are no longer supported with a given firmware.
        /// </summary>
        UsageDataNotSupported = 45,

        /// <summary>
        /// NonHPCartridgeInstalled
        /// </summary>
        NonHPCartridgeInstalled = 46,

        /// <summary>
        /// CartridgeInBadState
        /// </summary>
        CartridgeInBadState = 47,

        /// <summary>
        /// UsedCartridgeInstalled
        /// </summary>
        UsedCartridgeInstalled = 48,

        /// <summary>
        /// Network communication error
        /// </summary>
        NetworkError = 49,

        /// <summary>
        /// Encoding/decoding error or unexpected/invalid response or request from device or host
        /// </summary>
        ProtocolError = 50,

        /// <summary>
        /// NonHPCartridgeUsageExceedsLimit
        /// </summary>
        NonHPCartridgeUsageExceedsLimit = 51,

        /// <summary>
        /// DiscoveryBlobAbsent
        /// </summary>
        DiscoveryBlobAbsent = 52,

        /// <summary>
        /// Reason to determine when there is lack of read access of Discovery blob
        /// </summary>
        DeviceIdentityUnverifiedCredentialError = 53,

        /// <summary>
        /// "InvalidSerialNumber" Occurs when query SiteBuilder webservice but serial number not exist or no entitlement available.
        /// </summary>
        InvalidSerialNumber = 54,

        /// <summary>
        /// New reason code to be used when LSV returns Invalid license 
        /// </summary>
        InvalidLicense = 55,

        /// <summary>
        /// New reason code to be used when LSV returns LicenseDateMismatch license 
        /// </summary>
        LicenseDateMismatch = 56,

        /// <summary>
        /// New reason code to be used when LSV returns LicenseExpired license 
        /// </summary>
        LicenseExpired = 57,

        /// <summary>
        /// New reason code to be used when SetLicense Call Fails
        /// </summary>
        LicenseSetFailed = 58,

        /// <summary>
        /// New reason code to be used when SignLicense Call Fails
        /// </summary>
        LicenseSignatureSetFailed = 59,

        /// <summary>
        /// This indicates the error occured in submiting the result to QARI service.
        /// </summary>
        SubmissionToQariServiceFailed = 60,

        /// <summary>
        /// Administrative password verification failed
        /// </summary>
        AdminPasswordVerificationFailed = 61,

        /// <summary>
        /// SNMP v1/v2 is disabled on the device and no other versions are enabled
        /// </summary>
        SnmpV1V2Disabled = 62,

        /// <summary>
        /// SNMP Read Verification Failed
        /// </summary>
        SnmpReadVerificationFailed = 63,

        /// <summary>
        /// SNMP Read Write Verification Failed
        /// </summary>
        SnmpReadWriteVerificationFailed = 64,

        /// <summary>
        /// SNMP V3 Verification Failed
        /// </summary>
        SnmpV3VerificationFailed = 65,

        /// <summary>
        /// This indicates that the license is missing on the device.
        /// </summary>
        MissingLicense = 66,

        /// <summary>
        /// This indicates the activation is finished with errors
        /// </summary>
        FinishedWithErrors = 67,

        /// <summary>
        /// Item (option or supply) is not supported by the device
        /// </summary>
        ItemNotSupported = 68,

        /// <summary>
        /// Device SNMPv3 is not FIPS compliant
        /// </summary>
        HostSnmpV3FipsComplianceFailure = 69,

        /// <summary>
        /// This indicates the agent has giving up polling any further
        /// </summary>
        OperationDelayed,

        /// <summary>
        /// Activation finished with firmware mismatch
        /// </summary>
        FinishedWithFirmwareMismatch,

        /// <summary>
        /// This indicates device was not found or device may have bad discovery info data
        /// </summary>
        DeviceIdentificationFailed,

        /// <summary>
        /// Reason to use for indicating snapped device.
        /// </summary>
        Snapped
    }
}
