/*
 * Declares two enumerations of payload names, one broad and one limited to JAM registration and
 * version-state details; neither holds logic, state or a required call order, and each member's
 * number is its zero-based position.
 */
namespace IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad
{
    /// <summary>
    /// Members have no explicit numbers, so their values depend on order; new entries belong at the
    /// end to keep existing values unchanged.
    /// </summary>
    public enum StringValuePayloadEnum
    {
        /// <summary>
        /// Counting starts here at zero, so this member is 0 and each following line adds one.
        /// </summary>
        RegistrationKeyforHearbeat,
        RegistrationKeyforScheduler,
        TaskCheckerConfigurationXML,
        NotifyConfigChangeToScheduler,
        NotifyConfigChangeToHeartbeat,
        NotifyVersionInfoToDownloader,
        NotifyInstallationStatusToExecuter,
        NotifyBackupStatusToExecuter,
        NotifyRebootStatusToExecuter,
        NotifyRebootStatusToBalloon,
        NotifyInstallationStatusToDownloader,
        NotifyProceedInstallationToExecuter,
        NotifyWaitingtimeofInstallationToExecuter,
        NotifyExecuterServiceToStart,
        RegistrationKeyForRegisterClient,
        RegistrationClientIDForRegisterClient,
        RegistrationStatusForClient,
        NotifyInCompleteInstallationStatusToExecuter,
        NotifyToDownloaderFromHeartbeat,
        NotifyJAMConfig,
        NotifyCommandInQueueToUser,
        NotifyCommandElementToProcess,
        NotifyToCommandStatusToServer,
        NotifyToCommandInterpreter,
        NotifyToDuplexToStart,
        NotifyToDuplexToStop,
        NotifyToStartEverydayScheduler,
        NotifyToStopEverydayScheduler,
        NotifyToStartChangewindowtimer,
        NotifyToStopChangewindowtimer,
        NotifyToSendInstallationLog,
        NotifyBackAfterStartingExecution,
        NotifyBackJAMRegistrationDetail,
        NotifyBackJAMVersionStateDetail,
        NotifyToGetJAMRegistrationKey,
        NotifyControllertoStartJamTimer,
        NotifytoStartSerivce,
        NotifytoStopService,
        NotifytoUpdateJAMProxy,
        ExecutionRepositoryUpdateStatus,
        SCAN_SYSTEM_BEFORE_CHANGE_WINDOW,
        StartDownload,
        UpdateUIisLicensenValid,
        ClientCommandSentToInterpreter,
        NOTIFY_COMMAND_EXECUTIONSTATUS_ASYNC,
        DuplexMessageReceived,
        RegisterJAMClient,
        /// <summary>
        /// Last of 48 members, so its value is 47; a member appended below would become 48.
        /// </summary>
        RegDelegateChanged

    }

    /// <summary>
    /// Values depend on declaration order, so new members should be appended.
    /// </summary>
    public enum JAMRegistrationStatusPayloadEnum
    {
        /// <summary>
        /// Values 0 through 3 overlap with the first four members of the other enum, so a bare
        /// integer does not identify its enum unless the type is known.
        /// </summary>
        RegistrationDetailForRegisterClient,
        RegistrationStatusForJAM,
        NotifyJAMRegistrationDetail,
        /// <summary>
        /// Value 3; the similarly named NotifyBackJAMVersionStateDetail in the other enum is a
        /// separate member with value 33.
        /// </summary>
        NotifyJAMVersionStateDetail
    }
}
