using System;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    /// <summary>
    /// Defines the client module name.
    /// </summary>
    public enum ClientModuleName
    {
        /// <summary>
        /// Numbered from zero in this order; inserting a member shifts the value of every later
        /// member.
        /// </summary>
        Common = 0,
        CommunicationManager,
        CommunicationManagerContract,
        ConfigManager,
        Controller,
        Downloader,
        Executer,
        Interpreter,
        LicenseManager,
        NotificationManager,
        RegistrationManager,
        Scheduler,
        VersionManager,
        ClientService
    };

    /// <summary>
    /// Defines the event log types.
    /// </summary>
    public enum NotificationEventType
    {
        /// <summary>
        /// Represents an error notification event.
        /// </summary>
        Error = 0,

        /// <summary>
        /// Represents an information notification event.
        /// </summary>
        Information,

        /// <summary>
        /// Represents a warning notification event.
        /// </summary>
        Warning
    }

    /// <summary>
    /// Enumeration of information types.
    /// </summary>
    public enum NotificationInformationType
    {
        /// <summary>
        /// Represents no information type.
        /// </summary>
        NoInformation = 0,

        /// <summary>
        /// Represents updates not required type.
        /// </summary>
        UpdatesNotRequired,

        /// <summary>
        /// Represents updates available type.
        /// </summary>
        UpdatesAvailable,

        /// <summary>
        /// Represents updates limit crossed
        /// </summary>
        UpdateLimitCrossed,

        /// <summary>
        /// Represents version not found type.
        /// </summary>
        VersionNotFound,

        /// <summary>
        /// Reinstall Version
        /// </summary>
        ReInstall
    }
    /// <summary>
    /// Enumeration representing error notification types.
    /// </summary>
    public enum NotificationErrorType
    {
        /// <summary>
        /// Represents no error
        /// </summary>
        NoError = 0,

        /// <summary>
        /// Represents an empty URL
        /// </summary>
        EmptyUrl = 1,

        /// <summary>
        /// Represents an invalid URL
        /// </summary>
        InvalidUrl = 2,

        /// <summary>
        /// Represents a Backup failure error
        /// </summary>
        BackupFailed = 3,

        /// <summary>
        /// Represents an installation failure error
        /// </summary>
        InstallationFailed = 4,

        /// <summary>
        /// Represents a restore failure error
        /// </summary>
        RestoreFailed = 5,

        /// <summary>
        /// Represents an version not found error
        /// </summary>
        VersionNotFound = 6,

        /// <summary>
        /// Represents an restore completed event
        /// </summary>
        RestoreCompleted = 7,

        /// <summary>
        /// Represents a checksum validation error
        /// </summary>
        ChecksumFailed = 8,

        /// <summary>
        /// Represents a transient error
        /// </summary>
        TransientError = 9,

        /// <summary>
        /// Represents an installation timeout
        /// </summary>
        InstallationTimeout = 10,

        /// <summary>
        /// Represents an invalid signature exception
        /// </summary>
        InvalidSignature = 11,

        /// <summary>
        /// Represents the error message where client is suspended
        /// </summary>
        SuspendedError = 12,
        /// <summary>
        /// Represents an updates limit crossed event
        /// </summary>
        UpdateLimitCrossed = 13,

        /// <summary>
        /// Numbers are set explicitly so stored or transmitted codes stay stable; new members need
        /// the next unused number.
        /// </summary>
        FileNotFound = 14,

        AccessDenied = 15,

        /// <summary>
        /// Represents JAMC Registration failure error
        /// </summary>
        JAMCRegistrationFailure = 16,
        FileExtractFailed = 17,

        // The version errors stored in the version status file.
        GenericError = 18,
        VersionDowloadError = 19,
        VersionDownloadCancelByUser = 20,
        VersionNotRegisteredWithAutoUpdate = 21,
        VersionDownloadNetworkError = 22,
        VersionInstallTimeoutError = 23,
        RollBackSupportEnabled = 24,
        VersionInstallError = 25,
        VersionInstallSuccess = 26,
        VersionDownloadHashMismatchError = 27,
        VersionDownloadMaxRetryReachedError = 28,
        VersionInstallCancelByUser = 29,
        VersionInstallNetworkError = 30,
        RollBackStarted = 31
    }

    /// <summary>
    /// Enumeration representing the installation status of a version
    /// </summary>
    public enum Installation_Status
    {
        /// <summary>
        /// Represents that no installation has occurred.
        /// </summary>
        No_Installation = 0,

        /// <summary>
        /// Represents that installation is pending.
        /// </summary>
        Installation_Pending,

        /// <summary>
        /// Represents that installation is currently in progress.
        /// </summary>
        InProgress,

        /// <summary>
        /// Represents that the installation completed successfully.
        /// </summary>
        Completed_Success,

        /// <summary>
        /// Represents that the installation has ended with an error.
        /// </summary>
        Completed_Failure
    }

    /// <summary>
    /// Enumeration representing the backup and restore status of a version.
    /// </summary>
    public enum Backup_Restore_Status
    {
        /// <summary>
        /// Represents that no backup has occurred.
        /// </summary>
        No_Backup = 0,

        /// <summary>
        /// Represents that no restore has occurred.
        /// </summary>
        No_Restore,

        /// <summary>
        /// Represents that backup or restore is in progress.
        /// </summary>
        InProgress,

        /// <summary>
        /// Represents that backup is completed successfully.
        /// </summary>
        Backup_Completed_Success,

        /// <summary>
        /// Represents that backup is completed with error.
        /// </summary>
        Backup_Completed_Failure,

        /// <summary>
        /// Represents that restore is completed successfully.
        /// </summary>
        Restore_Completed_Success,

        /// <summary>
        /// Represents that restore is completed with error.
        /// </summary>
        Restore_Completed_Failure,

        /// <summary>
        /// Represents that restore of a couple version is needed due to the failed installation of one of the version.
        /// </summary>
        Restore_Needed,

        /// <summary>
        /// Appended last so the earlier members keep their numeric values.
        /// </summary>
        Restore_NotNeeded
    }

    /// <summary>
    /// Enumeration representing the execution status of a job.
    /// </summary>
    public enum VersionExecutionStatus
    {
        /// <summary>
        /// Represents that the job status is pending.
        /// </summary>
        Pending = 0,

        /// <summary>
        /// Represents that the job is currently being executed.
        /// </summary>
        InProgress,

        /// <summary>
        /// Represents that job execution is completed.
        /// </summary>
        Completed,

        /// <summary>
        /// Represents that the job has stopped with an error.
        /// </summary>
        Error,

        // The names the version status file and the downloader use.
        NotStarted,
        Failed,
        Starting
    }

    /// <summary>
    /// Defines the mode of how the command interpreter is started when an NordaVo client should be registered through the commandline.
    /// </summary>
    public enum CommandInvokeType
    {
        /// <summary>
        /// Represents that the command interpreter is started through a command and shows the CommandUI
        /// on the command prompt.
        /// </summary>
        COMMAND,

        /// <summary>
        /// Represents that the command interpreter is started through the system tray.
        /// </summary>
        SYSTEMTRAY,

        /// <summary>
        /// Represents that the command interpreter is started as standalone application.
        /// </summary>
        STANDALONE,

        /// <summary>
        /// Represents a command whose invoke type was not given.
        /// </summary>
        NOT_DEFINED
    }
}
