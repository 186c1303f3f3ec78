using System.Linq;
using System.Text;
using IXVEVO.Fms.Common.Diagnostic;

namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// An explanation of the reason for the status.
    /// This is a helpful detail catalog to help enabling retry or
    /// providing user feedback.
    /// </summary>
    public enum PolicyDeviceReasonValue
    {
        /// <summary>
        /// The status is pending.
        /// </summary>
        Pending = 0,

        /// <summary>
        /// The status is in progress.
        /// </summary>
        InProgress = 1,

        /// <summary>
        /// The user canceled the operation.
        /// </summary>
        UserCanceled = 2,

        /// <summary>
        /// Not entitled to perform the operation.
        /// </summary>
        NotEntitled = 3,

        /// <summary>
        /// The device requires credentials.
        /// </summary>
        CredentialsNeeded = 6,

        /// <summary>
        /// The device identity is considered mismatched.
        /// </summary>
        DeviceIdentityMismatch  = 7,

        /// <summary>
        /// Internal error.
        /// </summary>
        InternalError = 8,

        /// <summary>
        /// Partial support was provided.
        /// </summary>
        PartialSupport = 9,

        /// <summary>
        /// Item was applied.
        /// </summary>
        Applied = 10,

        /// <summary>
        /// The device did not support the item
        /// </summary>
        DeviceNotSupported = 11,

        /// <summary>
        /// The policy was not supported.
        /// </summary>
        PolicyNotSupported = 12,

        /// <summary>
        /// There is a device error.
        /// </summary>
        DeviceCommunicationError = 14,
        /// <summary>
        /// SNMP Handler bad request format
        /// </summary>
        SnmpHandlerBadRequestFormat = 15,

        /// <summary>
        /// Credentials needed v3
        /// </summary>
        SnmpV3CredentialsNeeded = 17,

        /// <summary>
        /// Device error
        /// </summary>
        DeviceError= 18,

        /// <summary>
        /// HTTP credentials needed
        /// </summary>
        HttpCredentialsNeeded = 19,

        /// <summary>
        /// Connector bad request format
        /// </summary>
        ConnectorBadRequestFormat = 20,

        /// <summary>
        /// Connector invalid response format
        /// </summary>
        ConnectorInvalidResponseFormat = 21,

        /// <summary>
        /// Connector internal error
        /// </summary>
        ConnectorInternalError = 22,

        /// <summary>
        /// SNMP Handler timeout
        /// </summary>
        SnmpHandlerTimeout = 23,

        /// <summary>
        /// Connector unavailable
        /// </summary>
        ConnectorUnavailable = 27,

        /// <summary>
        /// Timed out
        /// </summary>
        TimedOut = 30,

        /// <summary>
        /// SNMP v1v2 read credentials needed
        /// </summary>
        SnmpV1V2ReadCredentialsNeeded = 32,

        /// <summary>
        /// SNMP v1v2 write credentials needed
        /// </summary>
        SnmpV1V2WriteCredentialsNeeded = 33,

        /// <summary>
        /// Set verification error
        /// </summary>
        SetVerificationError = 34,

        /// <summary>
        /// SNMP v1/v2 read only mode
        /// </summary>
        SnmpV1V2ReadOnlyMode = 35,

        /// <summary>
        /// Connector name resolution failure
        /// </summary>
        ConnectorNameResolutionFailure = 37,

        /// <summary>
        /// Data save failure
        /// </summary>
        DataSaveFailure = 38,

        /// <summary>
        /// Data forward failure
        /// </summary>
        DataForwardFailure = 39,

        /// <summary>
        /// Connector not enabled
        /// </summary>
        ConnectorNotEnabled= 40,

        /// <summary>
        /// Credentials invalid
        /// </summary>
        CredentialsInvalid = 41,

        /// <summary>
        /// Device deleted
        /// </summary>
        DeviceDeleted = 42,

        /// <summary>
        /// Unsupported network model
        /// </summary>
        UnsupportedNetworkModel = 43,

        /// <summary>
        /// InvalidDeviceData is a backup error reasons incase device does not have its 
        /// expected format as per SNMPMap.xml File
        /// Special
        /// </summary>
        InvalidDeviceData = 44,

        /// <summary>
        /// InvalidDeviceData is a backup error reasons incase device day and time is not in sync as it create 
        /// discrepancies at lifetime key creation and we have to display it in AppH as it is required by SS team
        /// Special
        /// </summary>
        DeviceDateTimeNotInSync = 45,

        /// <summary>
        /// InvalidDeviceData is a backup error reasons incase license sigining fail and it required by  SS team
        /// Special
        /// </summary>
        LicenseSigningFailure = 46,

        /// <summary>
        /// Special case for configrations that requires NotSupportedByFirmware, it will required by SS team.
        /// Test case Analytical data are no longer supported with a given firmware.
        /// Special
        /// </summary>
        NotSupportedByFirmware = 47,

        /// <summary>
        /// Special case for configrations that requires NotSupportedByModel, it will required by SS team.
        /// Test case Device/Model is not entitled for service usage.
        /// Special
        /// </summary>
        NotSupportedByModel = 48,

        /// <summary>
        /// QueueServiceUnavailable
        /// Special
        /// </summary>
        QueueServiceUnavailable = 49,

        /// <summary>
        /// Special case for configrations that requires ConsumableDataNotSupported, it will required by SS team.
        /// Test case Analytical data are no longer supported with a given firmware.
        /// Special
        /// </summary>
        ConsumableDataNotSupported = 50,

        /// <summary>
        /// Special case for configrations that requires UsageDataNotSupported, it will required by SS team.
        /// Test case Analytical data are no longer supported with a given firmware.
        /// Special
        /// </summary>
        UsageDataNotSupported = 51,

        /// <summary>
        /// NonHP cartridge installed 
        /// Special
        /// </summary>
        NonHPCartridgeInstalled = 52,

        /// <summary>
        /// Cartridge in bad state
        /// Special
        /// </summary>
        CartridgeInBadState = 53,

        /// <summary>
        /// Used cartridge installed
        /// Special
        /// </summary>
        UsedCartridgeInstalled = 54,

        /// <summary>
        /// Network communication error
        /// </summary>
        NetworkError = 55,

        /// <summary>
        /// Encoding/decoding error or unexpected/invalid response or request from device or host
        /// </summary>
        ProtocolError = 56,

        /// <summary>
        /// NonHP cartridge usage exceeds limit
        /// Special
        /// </summary>
        NonHPCartridgeUsageExceedsLimit = 57,

        /// <summary>
        /// Submitted to Connector queue
        /// </summary>
        SubmittedToConnectorQueue = 58,

        /// <summary>
        /// License signing is in progress.
        /// </summary>
        LicenseSigningInProgress = 59,

        /// <summary>
        /// SubmittedToUsageService
        /// Special
        /// </summary>
        SubmittedToUsageService = 60,

        /// <summary>
        /// SubmissionToUsageServiceFailed
        /// </summary>
        SubmissionToUsageServiceFailed = 61,

        /// <summary>
        /// License applied 
        /// </summary>
        LicenseApplied = 62,

        /// <summary>
        /// Submit signed license to JAMC
        /// </summary>
        SubmittedSignedPayloadToJAMC = 63,

        /// <summary>
        /// Submitted result to OCV service
        /// </summary>
        SubmittedToOcvService = 64,

        /// <summary>
        /// This indicates the error occurred in submitting the result to OCV service.
        /// </summary>
        SubmissionToOcvServiceFailed = 65,

        /// <summary>
        /// OCV collection completed successfully
        /// Special 
        /// </summary>
        SuccessfulOcvCollection = 66,

        /// <summary>
        /// Result unchanged from existing value
        /// Special
        /// </summary>
        OcvResultUnchanged = 67,

        /// <summary>
        /// License already on device 
        /// Special
        /// </summary>
        LicenseAlreadyPresent = 68,

        /// <summary>
        /// OCV submission not required for current state of Year2 approach
        /// Special
        /// </summary>
        OcvSubmissionNotRequired = 69,

        /// <summary>
        /// "InvalidSerialNumber" Occurs when query Webmin for active/inactive .
        /// </summary>
        InvalidSerialNumber = 70,

        /// <summary>
        /// DiscoveryBlobAbsent
        /// Special
        /// </summary>
        DiscoveryBlobAbsent = 71,

        /// <summary>
        /// Reason to use when failed to read SNMP V3 properties using Host credentials due to lack of read access.
        /// </summary>
        DeviceIdentityUnverifiedCredentialError = 72,

        /// <summary>
        /// This indicates the error occured in submiting the result to QARI service.
        /// </summary>
        SubmissionToQariServiceFailed = 73,

        /// <summary>
        /// New reason code to be used when LSV returns Invalid license 
        /// special
        /// </summary>
        InvalidLicense = 74,

        /// <summary>
        /// New reason code to be used when LSV returns LicenseDateMismatch license 
        /// special
        /// </summary>
        LicenseDateMismatch = 75,

        /// <summary>
        /// New reason code to be used when LSV returns LicenseExpired license 
        /// special
        /// </summary>
        LicenseExpired = 76,

        /// <summary>
        /// New reason code to be used when SetLicense Call Fails
        /// special
        /// </summary>
        LicenseSetFailed = 77,

        /// <summary>
        /// New reason code to be used when SignLicense Call Fails
        /// special
        /// </summary>
        LicenseSignatureSetFailed = 78,

        /// <summary>
        /// New reason code to be used when LSV Process Success
        /// special
        /// </summary>
        Success = 79,

        /// <summary>
        /// DeviceLicenseNotSupportedByFirmware.
        /// </summary>
        DeviceLicenseNotSupportedByFirmware = 80,

        /// <summary>
        /// RemovedLicenseSuccessfully.
        /// </summary>
        RemovedLicenseSuccessfully = 81,

        /// <summary>
        /// Administrative password verification failed
        /// </summary>
        AdminPasswordVerificationFailed = 82,

        /// <summary>
        /// SNMP v1/v2 is disabled on the device and no other versions are enabled
        /// </summary>
        SnmpV1V2Disabled = 83,

        /// <summary>
        /// SNMP Read Verification Failed
        /// </summary>
        SnmpReadVerificationFailed = 84,

        /// <summary>
        /// SNMP Read Write Verification Failed
        /// </summary>
        SnmpReadWriteVerificationFailed = 85,

        /// <summary>
        /// SNMP V3 Verification Failed
        /// </summary>
        SnmpV3VerificationFailed = 86,

        /// <summary>
        /// Special case of ValueNotSupported
        /// </summary>
        ValueNotSupported = 87,

        /// <summary>
        /// Special case of NonHPAuthorizedDealer: Result is "NotSupported"
        /// </summary>
        NonHPAuthorizedDealer = 88,

        /// <summary>
        /// Special case of DownloadFirmwareFailure: Result is "Success" 
        /// </summary>
        DownloadFirmwareFailure = 89,

        /// <summary>
        /// Special case of RebootModeDeviceMonitorFailure: Result is "Success"
        /// </summary>
        RebootModeDeviceMonitorFailure = 90,

        /// <summary>
        /// Special case of SendingFirmwareToDeviceFailed: Result is "Success"
        /// </summary>
        SendingFirmwareToDeviceFailed = 91,

        /// <summary>
        /// Special case of UpgradeFirmwareDeviceMonitorFailure: Result is "Success"
        /// </summary>
        UpgradeFirmwareDeviceMonitorFailure = 92,

        /// <summary>
        /// Special case of DeviceNotFound: Result is "Success"
        /// </summary>
        DeviceNotFound = 93,

        /// <summary>
        /// Special case of FirmwareUpgradeInProgress: Result is Success
        /// </summary>
        FirmwareUpgradeInProgress = 94,

        /// <summary>
        /// Special case of ConnectorUpgradeInProgress: Result is Success
        /// </summary>
        ConnectorUpgradeInProgress = 95,

        /// <summary>
        /// This indicates that the license is missing on the device.
        /// </summary>
        MissingLicense = 96,

        /// <summary>
        /// The activation finished with errors
        /// </summary>
        FinishedWithErrors = 97,

        /// <summary>
        /// Item (option or supply) is not supported by the device
        /// </summary>
        ItemNotSupported = 98,

        /// <summary>
        /// Device SNMPv3 is not FIPS compliant
        /// </summary>
        HostSnmpV3FipsComplianceFailure = 99,

        /// <summary>
        /// This indicates the activation agent has given up trying
        /// </summary>
        OperationDelayed = 100,

        /// <summary>
        /// Activation finished with firmware mismatch
        /// </summary>
        FinishedWithFirmwareMismatch = 101,

        /// <summary>
        /// Device identification failed
        /// </summary>
        DeviceIdentificationFailed = 102
    }
}
