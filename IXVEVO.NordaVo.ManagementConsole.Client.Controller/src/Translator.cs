/*
 * Turns client-side enum values into the enum types of the service contracts, and is reached as
 * one shared instance. TranslatorInstance builds that instance lazily with a double-checked lock
 * on syncRoot, so callers never construct it themselves. Each converter method takes the input's
 * ToString() name and compares it against the names of known members in an if/else chain,
 * returning the matching contract member or a fixed default. Every converter logs a begin and end
 * entry; on an exception it logs the message under the Error category and rethrows.
 */
using System;
using System.Linq;
using System.ServiceModel;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller
{
    /// <summary>
    /// This class provides translation between service reference contracts and module privatecontracts
    /// </summary>
    public class Translator
    {
        #region<fields>
        //Lock object to implement double lock control
        private static Object syncRoot = new Object();
        /// <summary>
        /// Translator instance object
        /// </summary>
        private static Translator translator = null;
        #endregion

        #region ConstructorAndPublicInstanceFunctions
        /// <summary>
        /// Private so the only way to get an instance is the TranslatorInstance property, which
        /// keeps the single shared object.
        /// </summary>
        private Translator()
        {

        }

        /// <summary>
        /// Method to get instance of Translator. If instance is not already running then new instance should be created otherwise already running instance shold be returned.
        /// </summary>
        /// <returns>translator</returns>
        public static Translator TranslatorInstance
        {
            // Returns the one shared Translator, creating it on the first call; every later call
            // gets the same object without locking.
            get
            {

                // The first null check lets every call after creation skip the lock entirely.
                if (translator == null)
                {
                    // Only one thread at a time may enter the creation block, so two threads
                    // arriving together cannot both build an instance.
                    lock (syncRoot)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance while this one waited; without this second check a waiting
                        // thread would replace it with a new object.
                        if (translator == null)
                        {
                            // These log entries are written only on the one call that actually
                            // creates the instance.
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Creating Translator Instance");
                            translator = new Translator();
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Created Translator Instance");
                        }
                    }
                }

                // Non-null here on every path, since the lock block assigns it whenever it was
                // still null.
                return translator;
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Converts module enum to module contract enum
        /// </summary>
        /// <param name="clientModuleName">modeule enum to be converted</param>
        /// <returns>converted module contract enum value</returns>
        public EnumsClientModuleName ConvertModuleEnumToModuleContractEnum(ClientModuleName clientModuleName)
        {
            // Any exception raised during the conversion or the logging is caught below, logged
            // and rethrown.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Translator::ConveConvertModuleEnumToModuleContractEnum()");
                // Controller is the fallback, so an input whose name matches none of the branches
                // below comes back as Controller.
                EnumsClientModuleName tmpContractEnumClientModuleName = EnumsClientModuleName.Controller;

                // Matching is done by member name, not numeric value, so the two enums only need
                // members with identical names. For example, Scheduler gives "Scheduler", which
                // matches the third branch and returns EnumsClientModuleName.Scheduler.
                string strClientModuleName = clientModuleName.ToString();

                if (ClientModuleName.Downloader.ToString() == strClientModuleName)
                {
                    tmpContractEnumClientModuleName = EnumsClientModuleName.Downloader;
                }
                else if (ClientModuleName.Executer.ToString() == strClientModuleName)
                {
                    tmpContractEnumClientModuleName = EnumsClientModuleName.Executer;
                }
                else if (ClientModuleName.Scheduler.ToString() == strClientModuleName)
                {
                    tmpContractEnumClientModuleName = EnumsClientModuleName.Scheduler;
                }
                else if (ClientModuleName.ConfigManager.ToString() == strClientModuleName)
                {
                    tmpContractEnumClientModuleName = EnumsClientModuleName.ConfigManager;
                }
                else if (ClientModuleName.LicenseManager.ToString() == strClientModuleName)
                {
                    tmpContractEnumClientModuleName = EnumsClientModuleName.LicenseManager;
                }
                else if (ClientModuleName.NotificationManager.ToString() == strClientModuleName)
                {
                    tmpContractEnumClientModuleName = EnumsClientModuleName.NotificationManager;
                }
                else if (ClientModuleName.Common.ToString() == strClientModuleName)
                {
                    tmpContractEnumClientModuleName = EnumsClientModuleName.Common;
                }
                else if (ClientModuleName.ClientService.ToString() == strClientModuleName)
                {
                    tmpContractEnumClientModuleName = EnumsClientModuleName.ClientService;
                }
                else if (ClientModuleName.CommunicationManager.ToString() == strClientModuleName)
                {
                    tmpContractEnumClientModuleName = EnumsClientModuleName.CommunicationManager;
                }
                else if (ClientModuleName.CommunicationManagerContract.ToString() == strClientModuleName)
                {
                    tmpContractEnumClientModuleName = EnumsClientModuleName.CommunicationManagerContract;
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Translator::ConveConvertModuleEnumToModuleContractEnum()");
                // Returns either the matched contract member or the Controller fallback set above.
                return tmpContractEnumClientModuleName;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the bare throw then passes the original
                // exception on with its stack trace intact.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Translator::ConveConvertModuleEnumToModuleContractEnum():Exception occurred while converting module enum to contract enum:" + ex.Message);
                throw;
            }
        }


        /// <summary>
        /// Converts notification error enum to contract enum
        /// </summary>
        /// <param name="notificationErrorType">notification error enum from parent</param>
        /// <returns>converted notification error enum</returns>
        public EnumsNotificationErrorType ConvertNotificationErrorEnumToContractEnum(NotificationErrorType notificationErrorType)
        {
            // Same name-matching pattern as the module conversion, over the notification error
            // members.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Translator::ConvertNotificationErrorEnumToContractEnum()");
                // NoError is returned for any input name the chain does not list.
                EnumsNotificationErrorType tmpContractEnumNotificationErrorType = EnumsNotificationErrorType.NoError;

                string strNotificationErrorType = notificationErrorType.ToString();

                // Branches are tested in order, and the first name that matches decides the
                // result; the names are distinct, so the order does not change the outcome.
                if (NotificationErrorType.BackupFailed.ToString() == strNotificationErrorType)
                {
                    tmpContractEnumNotificationErrorType = EnumsNotificationErrorType.BackupFailed;
                }
                else if (NotificationErrorType.EmptyUrl.ToString() == strNotificationErrorType)
                {
                    tmpContractEnumNotificationErrorType = EnumsNotificationErrorType.EmptyUrl;
                }
                else if (NotificationErrorType.InstallationFailed.ToString() == strNotificationErrorType)
                {
                    tmpContractEnumNotificationErrorType = EnumsNotificationErrorType.InstallationFailed;
                }
                else if (NotificationErrorType.InvalidUrl.ToString() == strNotificationErrorType)
                {
                    tmpContractEnumNotificationErrorType = EnumsNotificationErrorType.InvalidUrl;
                }

                else if (NotificationErrorType.RestoreFailed.ToString() == strNotificationErrorType)
                {
                    tmpContractEnumNotificationErrorType = EnumsNotificationErrorType.RestoreFailed;
                }
                else if (NotificationErrorType.VersionNotFound.ToString() == strNotificationErrorType)
                {
                    tmpContractEnumNotificationErrorType = EnumsNotificationErrorType.VersionNotFound;
                }
                else if (NotificationErrorType.RestoreCompleted.ToString() == strNotificationErrorType)
                {
                    tmpContractEnumNotificationErrorType = EnumsNotificationErrorType.RestoreCompleted;
                }
                else if (NotificationErrorType.ChecksumFailed.ToString() == strNotificationErrorType)
                {
                    tmpContractEnumNotificationErrorType = EnumsNotificationErrorType.ChecksumFailed;
                }
                else if (NotificationErrorType.TransientError.ToString() == strNotificationErrorType)
                {
                    tmpContractEnumNotificationErrorType = EnumsNotificationErrorType.TransientError;
                }
                else if (NotificationErrorType.InstallationTimeout.ToString() == strNotificationErrorType)
                {
                    tmpContractEnumNotificationErrorType = EnumsNotificationErrorType.InstallationTimeout;
                }
                else if (NotificationErrorType.InvalidSignature.ToString() == strNotificationErrorType)
                {
                    tmpContractEnumNotificationErrorType = EnumsNotificationErrorType.InvalidSignature;
                }
                else if (NotificationErrorType.SuspendedError.ToString() == strNotificationErrorType)
                {
                    tmpContractEnumNotificationErrorType = EnumsNotificationErrorType.SuspendedError;
                }
                else if (NotificationErrorType.UpdateLimitCrossed.ToString() == strNotificationErrorType)
                {
                    tmpContractEnumNotificationErrorType = EnumsNotificationErrorType.UpdateLimitCrossed;
                }
                else if (NotificationErrorType.FileNotFound.ToString() == strNotificationErrorType)
                {
                    tmpContractEnumNotificationErrorType = EnumsNotificationErrorType.FileNotFound;
                }
                else if (NotificationErrorType.AccessDenied.ToString() == strNotificationErrorType)
                {
                    tmpContractEnumNotificationErrorType = EnumsNotificationErrorType.AccessDenied;
                }
                else if (NotificationErrorType.FileExtractFailed.ToString() == strNotificationErrorType)
                {
                    tmpContractEnumNotificationErrorType = EnumsNotificationErrorType.FileExtractFailed;
                }
                else if (NotificationErrorType.JAMCRegistrationFailure.ToString() == strNotificationErrorType)
                {
                    // The contract member's spelling differs from the client member's name, so
                    // this branch pairs the two explicitly; a plain lookup by name would not find
                    // a match here.
                    tmpContractEnumNotificationErrorType = EnumsNotificationErrorType.JAMCRegisterationFailure;
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Translator::ConvertNotificationErrorEnumToContractEnum()");
                // Returns the matched contract member, or NoError when nothing matched.
                return tmpContractEnumNotificationErrorType;
            }
            catch (Exception ex)
            {
                // Logs under the Error category and rethrows, so callers still see the failure.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Translator::ConvertNotificationErrorEnumToContractEnum():Exception occurred while converting error enum to contract enum:" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Converts notification info enum to contract enum
        /// </summary>
        /// <param name="notificationInfoType">notification info enum from parent</param>
        /// <returns>converted notification info enum</returns>
        public EnumsNotificationInformationType
            ConvertNotificationInfoEnumToContractEnum(
                NotificationInformationType notificationInfoType)
        {
            // Maps notification information values by name; only four members are recognised.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Translator::ConvertNotificationInfoEnumToContractEnum()");
                // NoInformation is returned for every input name not covered by the four branches
                // below.
                var tmpContractEnumNotificationInfoType = EnumsNotificationInformationType.NoInformation;

                string strNotificationInfoType = notificationInfoType.ToString();

                // UpdateLimitCrossed and VersionNotFound also exist in the error enum, but this
                // method maps only into the information contract enum.
                if (NotificationInformationType.UpdateLimitCrossed.ToString() == strNotificationInfoType)
                {
                    tmpContractEnumNotificationInfoType = EnumsNotificationInformationType.UpdateLimitCrossed;
                }
                else if (
                    NotificationInformationType.UpdatesAvailable.ToString() == strNotificationInfoType)
                {
                    tmpContractEnumNotificationInfoType = EnumsNotificationInformationType.UpdatesAvailable;
                }
                else if (NotificationInformationType.UpdatesNotRequired.ToString() == strNotificationInfoType)
                {
                    tmpContractEnumNotificationInfoType = EnumsNotificationInformationType.UpdatesNotRequired;
                }
                else if (NotificationInformationType.VersionNotFound.ToString() == strNotificationInfoType)
                {
                    tmpContractEnumNotificationInfoType = EnumsNotificationInformationType.VersionNotFound;
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Translator::ConvertNotificationInfoEnumToContractEnum()");
                // Returns one of the four matched members or the NoInformation fallback.
                return tmpContractEnumNotificationInfoType;
            }
            catch (Exception ex)
            {
                // Logs the message under the Error category and rethrows the same exception.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Translator::ConvertNotificationInfoEnumToContractEnum():Exception occurred while converting info enum to contract enum:" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Converts notification event enum to contract enum
        /// </summary>
        /// <param name="notificationEventType">notification event enum from parent</param>
        /// <returns>converted notification event type</returns>
        public EnumsNotificationEventType
            ConvertNotificationEventEnumToContractEnum(
                NotificationEventType notificationEventType)
        {
            // Maps the event severity, where only Error and Warning get their own branches.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Translator::ConvertNotificationEventEnumToContractEnum()");
                // Information is the fallback, so any input not named Error or Warning, including
                // Information itself, yields Information.
                EnumsNotificationEventType tmpContractEnumNotificationEventType =
                    EnumsNotificationEventType.Information;
                string strNotificationEventType = notificationEventType.ToString();

                // For example, Warning gives "Warning", which fails the Error comparison and
                // matches the next one, returning EnumsNotificationEventType.Warning.
                if (NotificationEventType.Error.ToString() == strNotificationEventType)
                {
                    tmpContractEnumNotificationEventType = EnumsNotificationEventType.Error;
                }
                else if (NotificationEventType.Warning.ToString() == strNotificationEventType)
                {
                    tmpContractEnumNotificationEventType = EnumsNotificationEventType.Warning;
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Translator::ConvertNotificationEventEnumToContractEnum()");
                // Returns Error, Warning or the Information fallback.
                return tmpContractEnumNotificationEventType;

            }
            catch (Exception ex)
            {
                // Logs the message under the Error category and rethrows, preserving the original
                // stack trace.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Translator::ConvertNotificationEventEnumToContractEnum():Exception occurred while converting event enum to contract enum:" + ex.Message);
                throw;
            }
        }

        #endregion

    }
}
