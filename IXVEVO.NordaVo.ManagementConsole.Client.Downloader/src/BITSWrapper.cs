/*
 * Downloads application versions through Windows BITS by way of the SharpBits.Base wrapper.
 * DownloadVersion first checks whether the files on disk already match the version checksum. If
 * they do not, it creates a job named after the version, sets credentials, proxy and handlers,
 * adds the files and resumes the job. When BITS reports a transfer or an error, the handlers call
 * CompletePendingJobs or cancel the failed job; completed files are checked by checksum and
 * optional signature, then run with extract arguments, and every outcome is saved to the version
 * status XML and published as a notification. Failed downloads are retried up to RETRYCOUNT times,
 * all enumeration and status updates share one static lock across instances, and the job field
 * carries the job from CreateJob through AddFiles, the optional security flag and StartJob.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpBits.Base;
using ExceptionAndLoggingInterface = IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using ClientCommon = IXVEVO.NordaVo.ManagementConsole.Client.Common;
using ConfigManager = IXVEVO.NordaVo.ManagementConsole.Client.ConfigManager;
using DownloaderInterface = IXVEVO.NordaVo.ManagementConsole.Client.Downloader;
using Security = IXVEVO.NordaVo.ManagementConsole.Security;
using NotificationManager = IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager;
using System.Security.Cryptography;
using System.IO;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Downloader
{
    /// <summary>
    /// Wraps the BITS jobs used to download versions
    /// </summary>
    public class BITSWrapper : IDisposable
    {
        # region "private constants"
        /// <summary>
        /// This job name is used to tag while creating job.
        /// </summary>
        private const string JOBNAME = "NordaVoJob";

        /// <summary>
        /// Delimiter between the job name and the version number.
        /// </summary>
        private const string JOBNAMEDELIMITER = "_";

        /// <summary>
        ///  Max retry count the download can attempt to try
        /// </summary>
        private const int RETRYCOUNT = 3;
        /// <summary>
        /// Encoded value that CreateJob passes to Security.Common.Decrypt; the decrypted result
        /// becomes the user name of the BITS server credential, prefixed with the registry domain
        /// when one is stored.
        /// </summary>
        private const string USERNAME = "vxG3WFZzjdNPHJq5FSIj9g==";
        private const string DOMAIN = "fIjO754PjkizTtc08lJwsQ==";
        #endregion

        #region"Private Enum"
        /// <summary>
        /// Result of CheckFilesIntegrity. Valid means the checked file matched the checksum, passed
        /// the optional signature check and extracted with exit code 0. InValid means no file could
        /// be checked at all, for example a null list, a missing local file or an empty version
        /// checksum. The other three values name the step that failed, and CompletePendingJobs maps
        /// each one to its own NotificationErrorType and message.
        /// </summary>
        private enum FileIntegrity
        {
            Valid,
            InValid,
            ChecksumError,
            SignatureFailed,
            FileExtractFailed
        }
        #endregion
        #region -- Member variables --
        /// <summary>
        /// To lock the file while writing
        /// </summary>
        private static object syncRootLockInstance = new object();

        #endregion
        # region "Private member varaibles"
        /// <summary>
        /// Job instance
        /// </summary>
        private BitsJob nordaVoJob;

        /// <summary>
        /// disposed or not
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Built in the constructor from the hashed EncodeVal setting; GetData uses it to unprotect
        /// the password and domain that CreateJob reads from the registry.
        /// </summary>
        private ManagementConsole.Security.Encryption encryption;
        /// <summary>
        /// Specify the destination folder for downloading
        /// </summary>
        private string destinationPath = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Create the bits manager
        /// </summary>
        private BitsManager bitsManager = new BitsManager();
        /// <summary>
        /// Constructor
        /// </summary>
        public BITSWrapper()
        {
            // A missing DownloadPath key makes ToUpper throw NullReferenceException, so
            // construction fails without it. The uppercased value is appended to the base
            // directory with no separator, e.g. a base directory ending in a backslash plus
            // "downloads" gives ...\DOWNLOADS, and every local file name and the extraction target
            // are built from this path.
            string configPath = ConfigurationManager.AppSettings["DownloadPath"].ToUpper();
            if (!string.IsNullOrEmpty(configPath))
            {
                destinationPath += configPath;
                //check and create direcrtory
                if (!Directory.Exists(destinationPath))
                {
                    // Created up front so that BITS has an existing folder for the local files
                    // that AddFiles names; an empty DownloadPath skips this and the base directory
                    // itself is used.
                    Directory.CreateDirectory(destinationPath);
                }
            }
            // EncodeVal is optional. When present it is hashed with Security.Common.Hash before it
            // keys the Encryption instance, so GetData unprotects registry values with a key
            // derived from the setting rather than the raw setting text.
            string encodeVal = string.Empty;
            if (ConfigurationManager.AppSettings["EncodeVal"] != null)
            {
                encodeVal = ConfigurationManager.AppSettings["EncodeVal"].ToString();
                encodeVal = Security.Common.Hash(encodeVal);
            }
            encryption = new IXVEVO.NordaVo.ManagementConsole.Security.Encryption(encodeVal);

        }

        /// <summary>
        /// Finalizer path: Dispose(false) only marks the instance disposed and leaves the
        /// BitsManager and the job alone, because other managed objects may already have been
        /// finalized at that point.
        /// </summary>
        ~BITSWrapper()
        {
            Dispose(false);
        }

        #endregion

        # region -- Public member functions --
        /// <summary>
        ///  This function is used to create and run a bits job for download.
        /// </summary>
        /// <param name="versionInfo">version to be downloaded</param>
        public void DownloadVersion(ClientCommon.VersionInfo versionInfo)
        {
            try
            {
                // Order matters here: the integrity check runs before any job is created, and a
                // Valid result means no job is made at all. A Valid result has also already run
                // the extraction, because CheckFilesIntegrity extracts the file as part of its
                // check.
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:DownloadVersion()");
                //FIRST PASS : CHECK IF FILE IS ALREADY DOWNLOADED and NOT MODIFIED 
                FileIntegrity fileIntegrityStatus = CheckFilesIntegrity(versionInfo);
                // Any result other than Valid leads to a fresh download, including InValid when
                // nothing is on disk yet and ChecksumError when a file left by an earlier attempt
                // differs from the expected checksum.
                if (fileIntegrityStatus != FileIntegrity.Valid)
                {
                    // CreateJob must run first because AddFiles, AddSecurityCheck and StartJob all
                    // act on the job field it sets. If CreateJob throws, it cancels the job it
                    // made and the exception reaches the catch below.
                    this.CreateJob(versionInfo);
                    AddFiles(versionInfo.FileDetailList);
                    // option to secutre the download
                    bool checkCRL = false;
                    // CheckCRLforBITS is optional; when it is absent or empty the security flag
                    // step is skipped and only a warning is logged.
                    string checkForCRLflag = ConfigurationManager.AppSettings["CheckCRLforBITS"];
                    if (!string.IsNullOrEmpty(checkForCRLflag))
                    {
                        // Convert.ToBoolean accepts only "true" or "false", in any case, after
                        // trimming; other text such as "yes" throws FormatException, which the
                        // catch below logs and rethrows to the caller.
                        checkCRL = Convert.ToBoolean(checkForCRLflag.Trim());
                    }
                    if (checkCRL)
                        AddSecurityCheck();
                    else
                        ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Warning, "BITSWrapper:DownloadVersion::CRLforBITS flag is off, so the job does not check for CRL.");
                    // Resume is what actually queues the transfer. The status becomes InProgress
                    // only after it returns, and completion is handled later by the transferred
                    // and error handlers that CreateJob attached.
                    this.StartJob();
                    //update the status to version info common class
                    versionInfo.DownloadStatus = ClientCommon.VersionExecutionStatus.InProgress;
                    //notify in notification area
                    ClientCommon.NotificationInfo notificationInfo = new ClientCommon.NotificationInfo
                            {
                                ModuleName = ClientCommon.ClientModuleName.Downloader,
                                NotificationEventType = ClientCommon.NotificationEventType.Information,
                                ErrorInfo = ClientCommon.NotificationErrorType.NoError,
                                Message = "Download started successfully. Job-name :" + nordaVoJob.DisplayName,
                                VersionNumber = versionInfo.VersionNumber
                            };
                    // The start notification carries the job display name, e.g. JOBNAME + "_" +
                    // "4.0" for version 4.0, so the message can be matched with later completion
                    // messages.
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish(notificationInfo);
                }
                else
                {
                    // Files already verified on disk mark the version Completed without creating
                    // any BITS job.
                    versionInfo.DownloadStatus = ClientCommon.VersionExecutionStatus.Completed;
                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Warning, "BITSWrapper:DownloadVersion::Download not needed as the file is already downloaded and not modified.");
                }
                // Both branches persist the new DownloadStatus, InProgress or Completed, to the
                // version status XML through the configuration manager.
                ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail.UpdateVersionStatusXml(versionInfo.VersionNumber, true);
                // Notify executer only if file is already downloaded
                if (fileIntegrityStatus == FileIntegrity.Valid)
                {
                    // A newly started job reaches the executer later through CompletePendingJobs,
                    // so only the already-downloaded case notifies here.
                    NotifyInstallationStatusToExecuter();
                }
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:DownloadVersion()");
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:DownloadVersion():Exception occurred while downloading the version by creating new job");
                // Rethrows after logging, so callers such as CheckForDownloadRetryAndUpdateXML and
                // CompletePendingJobs see the failure.
                throw;
            }
        }
        /// <summary>
        /// Functions checks if a job already exists for the given version.
        /// </summary>
        /// <param name="versName">Version name</param>
        /// <returns>true : if job exists.</returns>
        public bool IsJobExists(string versName)
        {
            try
            {
                // Exact-name match among the current user's BITS jobs; e.g. versName "2.1" matches
                // only a job named JOBNAME + "_2.1", not one ending in "_2.10".
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:IsJobExists()");
                // The lock is static and shared by every instance, so this enumeration does not
                // interleave with CompletePendingJobs, the error handler or the retry scan.
                Monitor.Enter(syncRootLockInstance);
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "BITSWrapper:IsJobExists()::Entered Lock");
                // EnumJobs refreshes bitsManager.Jobs, which the loop then reads.
                bitsManager.EnumJobs(JobOwner.CurrentUser);
                foreach (BitsJob job in bitsManager.Jobs.Values)
                {
                    if (job != null && job.DisplayName == JOBNAME + JOBNAMEDELIMITER + versName)
                    {
                        // Returning inside the try still runs the finally, so the lock is released
                        // on this path as well.
                        return true;
                    }
                }
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:IsJobExists()");
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:IsJobExists():Exception occurred while checking for job exists");
                throw;
            }
            finally
            {
                Monitor.Exit(syncRootLockInstance);
            }
            // Reached only when no job with the exact name was found.
            return false;
        }
        /// <summary>
        /// Functions checks if the job alredy exists and if exists and if the state is transient error or suspended error, it will cancel the job and update that to server.
        /// </summary>
        /// <param name="versInfo">version info</param>
        /// <returns>true : if the job was in transient error.</returns>
        public bool CheckAndUpdateJobState(ClientCommon.VersionInfo versInfo)
        {
            try
            {
                // Uses the same exact-name match as IsJobExists. A matching job in TransientError
                // or Suspended is cancelled and reported as failed, and a job in any other state
                // is left untouched.
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:CheckAndUpdateJobState()");
                Monitor.Enter(syncRootLockInstance);
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "BITSWrapper:CheckAndUpdateJobState()::Entered Lock");
                bitsManager.EnumJobs(JobOwner.CurrentUser);
                foreach (BitsJob job in bitsManager.Jobs.Values)
                {
                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "BITSWrapper:CheckAndUpdateJobState() :Inside foreach");
                    if (job != null && job.DisplayName == JOBNAME + JOBNAMEDELIMITER + versInfo.VersionNumber)
                    {
                        ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "BITSWrapper:CheckAndUpdateJobState() :" + job.DisplayName);
                        // TransientError case: the error text is read from the job before Cancel,
                        // the version is marked Failed with TransientError and persisted, a
                        // notification is published, and true is returned at once.
                        if (job.State == JobState.TransientError)
                        {
                            ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "BITSWrapper:CheckAndUpdateJobState():Transient error, inform to server");

                            string errorMsg = "Unable to download; Transient error." + NotifyError(job.Error);
                            job.Cancel();
                            versInfo.DownloadStatus = ClientCommon.VersionExecutionStatus.Failed;
                            versInfo.DownloadErrorInfo = ClientCommon.NotificationErrorType.TransientError;
                            ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail.UpdateVersionStatusXml(versInfo.VersionNumber, true);
                            ClientCommon.NotificationInfo errNotificationInfo = new ClientCommon.NotificationInfo
                                    {
                                        ModuleName = ClientCommon.ClientModuleName.Downloader,
                                        NotificationEventType = ClientCommon.NotificationEventType.Error,
                                        ErrorInfo = ClientCommon.NotificationErrorType.TransientError,
                                        NotificationInfoType = ClientCommon.NotificationInformationType.NoInformation,
                                        Message = errorMsg,
                                        VersionNumber = versInfo.VersionNumber
                                    };
                            NotificationManager.NotificationManager.NotificationManagerInstance.Publish(errNotificationInfo);
                            ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Warning, "BITSWrapper::Error : " + errorMsg + ".VersionNumber : " + versInfo.VersionNumber);
                            return true;
                        }
                        else
                            if (job.State == JobState.Suspended)
                            {
                                // Suspended case repeats the TransientError steps with
                                // SuspendedError but does not return, so the loop continues and
                                // the method returns false afterwards; callers get true only for
                                // TransientError.
                                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "BITSWrapper:CheckAndUpdateJobState():Transient error, inform to server");
                                string errorMsg = "Unable to download; Suspended error" + NotifyError(job.Error);
                                job.Cancel();
                                versInfo.DownloadStatus = ClientCommon.VersionExecutionStatus.Failed;
                                versInfo.DownloadErrorInfo = ClientCommon.NotificationErrorType.SuspendedError;
                                ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail.UpdateVersionStatusXml(versInfo.VersionNumber, true);
                                ClientCommon.NotificationInfo errNotificationInfo = new ClientCommon.NotificationInfo
                                        {
                                            ModuleName = ClientCommon.ClientModuleName.Downloader,
                                            NotificationEventType = ClientCommon.NotificationEventType.Error,
                                            ErrorInfo = ClientCommon.NotificationErrorType.SuspendedError,
                                            NotificationInfoType = ClientCommon.NotificationInformationType.NoInformation,
                                            Message = errorMsg,
                                            VersionNumber = versInfo.VersionNumber
                                        };
                                NotificationManager.NotificationManager.NotificationManagerInstance.Publish(errNotificationInfo);
                                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Warning, "BITSWrapper::Error : " + errorMsg + ".VersionNumber : " + versInfo.VersionNumber);
                            }
                    }

                }
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:CheckAndUpdateJobState()");
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:CheckAndUpdateJobState():Exception occurred while checking for job exists");
                throw;
            }
            finally
            {
                Monitor.Exit(syncRootLockInstance);
            }
            return false;
        }

        /// <summary>
        /// This function is triggered if the dowload has finished.
        /// </summary>
        /// <returns>bool</returns>
        public bool CompletePendingJobs()
        {
            // Value returned to the caller: true when NotifyInstallationStatusToExecuter finds no
            // version whose execution is pending or in progress.
            bool isClientUpdatedWithFinalStatus = false;
            // Declared outside the try so the outer catch can put the version of the last
            // transferred job into its notification; it stays empty if the failure came before any
            // transferred job was reached.
            string versionNumber = string.Empty;
            // Set only when job.Complete fails. That path already publishes its own error, so the
            // outer catch checks this flag to avoid sending a second notification.
            bool downloadFailed = false;
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:CompletePendingJobs()");
                // Holds the static lock for the whole pass. Calls made inside it, such as
                // UpdateErrorInfoInVersionXmlStatus and CheckForPendingRetryDownloads, enter the
                // same lock again; Monitor is re-entrant on the same thread, so those calls do not
                // block.
                Monitor.Enter(syncRootLockInstance);
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "BITSWrapper:CompletePendingJobs()::Entered Lock");
                BitsJobs jobs = bitsManager.EnumJobs(JobOwner.CurrentUser);
                // Loops over an array copy of the enumerated jobs rather than the live collection,
                // because the loop cancels jobs and can start retry downloads that create new jobs
                // through the same manager.
                BitsJob[] jobList = jobs.Values.ToArray<BitsJob>();
                foreach (BitsJob job in jobList)
                {
                    // Contains matches every job whose name includes JOBNAME, so jobs for all
                    // versions are handled in one pass, not only the job that raised the event.
                    if (job != null && job.DisplayName.Contains(JOBNAME))
                    {
                        string jobName = job.DisplayName;
                        string jobIdStr = job.JobId.ToString();

                        // Transferred means BITS has received the data but has not yet committed
                        // it; Complete must succeed before the files exist under their local names
                        // and can be checked.
                        if (job.State == JobState.Transferred)
                        {
                            // The version number is the text after the first underscore of the job
                            // name, and it is looked up in the configuration manager; a null
                            // result is handled below and only logged.
                            versionNumber = GetVersionNumber(jobName);
                            ClientCommon.VersionInfo versionInfo = ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail.GetVersionInfoByNumber(versionNumber);
                            try
                            {
                                job.Complete();
                            }
                            catch (Exception e)
                            {
                                // On a Complete failure the job is cancelled, the version is
                                // marked failed and the exception is rethrown. That ends the whole
                                // pass, so remaining jobs, the retry scan and the executer
                                // notification wait for the next call.
                                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:CompletePendingJobs(): Download error:" + e.Message + ", so cancelling the job name: " + jobName);
                                downloadFailed = true;
                                job.Cancel();

                                if (versionInfo != null)
                                {
                                    versionInfo.DownloadStatus = ClientCommon.VersionExecutionStatus.Failed;

                                    //Make sure this corresponds to the download error flag
                                    string errorMsg = string.Empty;
                                    // Classifies the failure by message text: a message containing
                                    // both "Access" and "denied", matched case-sensitively, maps
                                    // to AccessDenied, and any other message maps to FileNotFound.
                                    if (e.Message.Contains("Access")
                                        && e.Message.Contains("denied"))
                                    {
                                        errorMsg = "Download could not complete, as access is denied.";
                                        versionInfo.DownloadErrorInfo = ClientCommon.NotificationErrorType.AccessDenied;
                                    }
                                    else
                                    {
                                        errorMsg = "Download could not complete, as file is not found.";
                                        versionInfo.DownloadErrorInfo = ClientCommon.NotificationErrorType.FileNotFound;
                                    }
                                    ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail.UpdateVersionStatusXml(versionInfo.VersionNumber, true);

                                    ClientCommon.NotificationInfo errNotificationInfo = new ClientCommon.NotificationInfo
                                    {
                                        ModuleName = ClientCommon.ClientModuleName.Downloader,
                                        NotificationEventType = ClientCommon.NotificationEventType.Error,
                                        ErrorInfo = versionInfo.DownloadErrorInfo,
                                        NotificationInfoType = ClientCommon.NotificationInformationType.NoInformation,
                                        Message = errorMsg,
                                        VersionNumber = versionInfo.VersionNumber
                                    };
                                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish(errNotificationInfo);
                                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Warning, "BITSWrapper:: Download Error: " + errorMsg + ". VersionNumber:" + versionInfo.VersionNumber);

                                }
                                else
                                {
                                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "BITSWrapper:CompletePendingJobs():Null object : versionInfo");
                                }
                                // Leaves the handler; the outer catch logs the exception, sees
                                // downloadFailed set and rethrows without publishing again.
                                throw e;
                            }

                            // Integrity check on the committed files. Besides the checksum and the
                            // optional signature it runs the extraction, so a Valid result means
                            // the package has already been extracted.
                            if (versionInfo != null)
                            {
                                //Verifying the checksum
                                FileIntegrity fileIntegrity = CheckFilesIntegrity(versionInfo);
                                // Each failing FileIntegrity value maps to its own error type and
                                // message. InValid, for example when the local file is missing
                                // after Complete, falls to the last branch and is reported as
                                // ChecksumFailed.
                                if (fileIntegrity != FileIntegrity.Valid)
                                {
                                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "BITSWrapper:CompletePendingJobs():Checksum of the downloaded file not same, update to server");
                                    versionInfo.DownloadStatus = ClientCommon.VersionExecutionStatus.Failed;
                                    string errorMsg = string.Empty;
                                    if (fileIntegrity == FileIntegrity.ChecksumError)
                                    {
                                        errorMsg = "Download completed but checksum didn't match.";
                                        versionInfo.DownloadErrorInfo = ClientCommon.NotificationErrorType.ChecksumFailed;
                                    }
                                    else
                                        if (fileIntegrity == FileIntegrity.SignatureFailed)
                                        {
                                            errorMsg = "Download completed but signature is invalid.";
                                            versionInfo.DownloadErrorInfo = ClientCommon.NotificationErrorType.InvalidSignature;
                                        }
                                        else
                                            if (fileIntegrity == FileIntegrity.FileExtractFailed)
                                            {
                                                errorMsg = "Download completed but unable to extract the file.";
                                                versionInfo.DownloadErrorInfo = ClientCommon.NotificationErrorType.FileExtractFailed;
                                            }
                                            else
                                            {
                                                errorMsg = "Download completed but unable to validate checksum or signature or extract.";
                                                versionInfo.DownloadErrorInfo = ClientCommon.NotificationErrorType.ChecksumFailed;
                                            }
                                    ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail.UpdateVersionStatusXml(versionInfo.VersionNumber, true);
                                    ClientCommon.NotificationInfo errNotificationInfo = new ClientCommon.NotificationInfo
                                    {
                                        ModuleName = ClientCommon.ClientModuleName.Downloader,
                                        NotificationEventType = ClientCommon.NotificationEventType.Error,
                                        ErrorInfo = versionInfo.DownloadErrorInfo,
                                        NotificationInfoType = ClientCommon.NotificationInformationType.NoInformation,
                                        Message = errorMsg,
                                        VersionNumber = versionInfo.VersionNumber
                                    };
                                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish(errNotificationInfo);
                                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Warning, "BITSWrapper:: Download Error: " + errorMsg + ". VersionNumber:" + versionInfo.VersionNumber);
                                }
                                else
                                {
                                    // On success the job name and id are recorded on the version,
                                    // so the status update after this block saves them together
                                    // with Completed.
                                    versionInfo.DownloadStatus = ClientCommon.VersionExecutionStatus.Completed;
                                    versionInfo.JobName = jobName;
                                    versionInfo.JobId = jobIdStr;
                                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Warning, "BITSWrapper:: Download completed successfully. Job-name :" + jobName);
                                    //notify in notification area
                                    ClientCommon.NotificationInfo notificationInfo = new ClientCommon.NotificationInfo
                                    {
                                        ModuleName = ClientCommon.ClientModuleName.Downloader,
                                        NotificationEventType = ClientCommon.NotificationEventType.Information,
                                        ErrorInfo = ClientCommon.NotificationErrorType.NoError,
                                        Message = "Download completed successfully. Job-name :" + jobName,
                                        VersionNumber = versionInfo.VersionNumber
                                    };
                                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish(notificationInfo);
                                }
                            }
                            else
                            {
                                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "BITSWrapper:CompletePendingJobs():Null object : versionInfo while fetching from GetVersionInfoByNumber()");
                            }
                            // Persists by the version number parsed from the job name; this runs
                            // for every transferred job, including when versionInfo was null.
                            ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail.UpdateVersionStatusXml(versionNumber, true);
                        }
                        else
                            if (job.State == JobState.Connecting || job.State == JobState.Queued || job.State == JobState.Transferring)
                            {
                                //Adding handle
                                AddHandlers(job);
                            }
                            else
                                if (job.State == JobState.Error || job.State == JobState.TransientError)
                                {
                                    // Error or TransientError found during the pass: the message
                                    // is built before the job is cancelled, and
                                    // UpdateErrorInfoInVersionXmlStatus marks the version failed
                                    // and may start a retry download at once. Jobs still
                                    // Connecting, Queued or Transferring instead get handlers
                                    // attached to their enumerated job object, so their later
                                    // events reach this instance.
                                    string errorMsg = NotifyError(job.Error);
                                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Warning, "BITSWrapper:: Download Error. Cancelling the job - name: " + jobName + "Message :" + errorMsg);
                                    job.Cancel();
                                    UpdateErrorInfoInVersionXmlStatus(jobName, errorMsg, ClientCommon.NotificationErrorType.VersionDowloadError);
                                }

                    }
                }

                // Check whether there is any retry transfers pending
                try
                {
                    // Failures in the retry scan are logged and swallowed so the executer
                    // notification below still runs.
                    CheckForPendingRetryDownloads();
                }
                catch (Exception ex)
                {
                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:CompletePendingJobs():Exception occurred while completing the transferred job." + ex.Message);

                }

                //Notify the executor
                isClientUpdatedWithFinalStatus = NotifyInstallationStatusToExecuter();

                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:CompletePendingJobs()");
            }
            catch (Exception e)
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:CompletePendingJobs():Exception occurred while completing the transferred job." + e.Message + "," + e.ToString());
                // Skips the generic notification when the Complete failure path already published
                // one. The job name in the message comes from the job field, the job this instance
                // last created, or is empty if it created none.
                if (!downloadFailed)
                {
                    //Publish Error Notification
                    ClientCommon.NotificationInfo notificationInfo = new ClientCommon.NotificationInfo
                    {
                        ModuleName = ClientCommon.ClientModuleName.Downloader,
                        NotificationEventType = ClientCommon.NotificationEventType.Information,
                        ErrorInfo = ClientCommon.NotificationErrorType.TransientError,
                        Message = "Download Error. Exception occurred while completing job. " + e.Message + " Job-name :" + (nordaVoJob != null ? nordaVoJob.DisplayName : string.Empty),
                        VersionNumber = versionNumber
                    };
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish(notificationInfo);
                }
                throw e;
            }
            finally
            {
                // Releases the lock on every path, including the rethrow above.
                Monitor.Exit(syncRootLockInstance);
            }
            return isClientUpdatedWithFinalStatus;
        }

        #endregion
        #region - - Public Dispose method -
        /// <summary>
        /// dispose
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Standard dispose pattern: release the managed objects, then suppress the
                // finalizer because nothing is left for it. Any exception is logged and swallowed
                // here, while Dispose(bool) rethrows.
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:Dispose():Exception occurred while disposing");
            }
        }
        /// <summary>
        /// dispose
        /// </summary>
        /// <param name="disposing">true or false</param>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:Dispose(bool)");
                // The disposed flag turns repeated calls into no-ops.
                if (!disposed)
                {
                    // Only an explicit Dispose call releases the BitsManager and the current job;
                    // the finalizer passes false and skips this block.
                    if (disposing)
                    {
                        if (bitsManager != null)
                        {
                            bitsManager.Dispose();
                        }
                        if (nordaVoJob != null)
                        {
                            nordaVoJob.Dispose();
                        }
                    }
                    disposed = true;
                }
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:Dispose(bool)");
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:Dispose(bool):Exception occurred while disposing");
                throw;
            }
        }
        #endregion
        # region "Private Member functions"

        //Checking signing
        private bool ValidateSignature(string filePath)
        {
            // Stays false; true is returned only from inside the success test below, so every
            // other path reports the signature as invalid.
            bool isValid = false;
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:ValidateSignature(string)");
                if (!string.IsNullOrEmpty(filePath))
                {
                    // signtool.exe is looked for under the base directory plus the uppercased
                    // UtilityPath setting; a missing key makes ToUpper throw, and the exception is
                    // logged and rethrown to CheckFilesIntegrity.
                    String configPath = ConfigurationManager.AppSettings["UtilityPath"].ToUpper();
                    if (!string.IsNullOrEmpty(configPath))
                    {
                        string temp = AppDomain.CurrentDomain.BaseDirectory + configPath + @"//signtool.exe";
                        // Since there is space in 'Program Files' it is not passing the file name properly.
                        filePath = string.Format("\"{0}\"", filePath);
                        // Runs signtool with verify /pa on the path, which was quoted just above
                        // so a path containing spaces stays a single argument.
                        string arguments = "verify /pa " + filePath;
                        System.Diagnostics.Process process = new System.Diagnostics.Process();
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.RedirectStandardOutput = true;
                        process.StartInfo.FileName = temp;
                        process.StartInfo.Arguments = arguments;
                        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        process.StartInfo.CreateNoWindow = true;
                        process.Start();
                        StreamReader sout = process.StandardOutput;
                        // Standard output is read to the end before WaitForExit; waiting first
                        // could block if the redirected output filled its buffer.
                        string output = sout.ReadToEnd();

                        process.WaitForExit();
                        int exitCode = process.ExitCode;
                        process.Close();
                        ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "BITSWrapper:ValidateSignature(string):output :" + output);
                        // All three must hold: exit code 0, non-empty output, and output
                        // containing "success" in any case.
                        if (exitCode == 0 && !string.IsNullOrEmpty(output) && output.ToLower().Contains("success"))
                        {
                            return true;
                        }

                    }
                }
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:ValidateSignature(string)");
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Exception::BITSWrapper:ValidateSignature(string)");
                throw;
            }
            return isValid;
        }


        private void AddProxySettings(string proxyInfo)
        {
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:AddProxySettings()");
                // Applies the proxy through the bitsadmin tool in addition to the ProxySettings
                // that CreateJob sets through SharpBits. The job id is wrapped in braces, so a
                // GUID g becomes "{g}", and the command reads /SetProxySettings {g} OVERRIDE
                // followed by the quoted proxy list and NULL in the bypass list position.
                string temp = "bitsadmin";
                string jobId = string.Format("{{{0}}}", nordaVoJob.JobId);
                string arguments = " /SetProxySettings " + jobId + " OVERRIDE " + QuoteArgument(proxyInfo) + " NULL";
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = false;
                process.StartInfo.FileName = temp;
                process.StartInfo.Arguments = arguments;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                // Waits for bitsadmin to exit; its exit code and output are not read.
                process.WaitForExit();
                process.Close();
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:AddProxySettings()");
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Exception::BITSWrapper:AddProxySettings()");
                throw;
            }
        }

        private void AddProxyCredentials(string userName, string password)
        {
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:AddProxyCredentials()");
                // Same bitsadmin pattern as AddProxySettings: /SetCredentials {jobId} PROXY BASIC
                // followed by the user name and password, each passed through QuoteArgument so
                // that spaces or quotes stay inside one argument.
                string temp = "bitsadmin";
                string jobId = string.Format("{{{0}}}", nordaVoJob.JobId);
                string arguments = " /SetCredentials " + jobId + " PROXY BASIC " + QuoteArgument(userName) + " " + QuoteArgument(password);
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = false;
                process.StartInfo.FileName = temp;
                process.StartInfo.Arguments = arguments;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                process.WaitForExit();
                process.Close();
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:AddProxyCredentials()");
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Exception::BITSWrapper:AddProxySettings()");
                throw;
            }
        }

        /// <summary>
        /// Quotes a value so that it is passed as a single command line argument.
        /// </summary>
        /// <param name="value">argument value</param>
        /// <returns>quoted argument</returns>
        private static string QuoteArgument(string value)
        {
            // Null or empty becomes a pair of quotes, so bitsadmin still sees an argument in that
            // position.
            if (string.IsNullOrEmpty(value))
            {
                return "\"\"";
            }
            // Follows the Windows command-line parsing rule: backslashes directly before a quote
            // are doubled and the quote itself is escaped. E.g. a"b becomes a\"b, and a\"b (a
            // backslash then a quote) becomes a\\\"b.
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled because the closing quote added next would
            // otherwise be escaped by them; e.g. C:\dir\ ends up as "C:\dir\\" after wrapping.
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        private void AddSecurityCheck()
        {
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:AddSecurityCheck()");
                // Sets the job's security flags to 1 through bitsadmin /SetSecurityFlags {jobId}.
                // DownloadVersion calls this only when CheckCRLforBITS is true, after the files
                // are added and before the job is resumed.
                string temp = "bitsadmin";
                string jobId = string.Format("{{{0}}}", nordaVoJob.JobId);
                string arguments = " /SetSecurityFlags " + jobId + " 1";
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = false;
                process.StartInfo.FileName = temp;
                process.StartInfo.Arguments = arguments;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                process.WaitForExit();
                process.Close();
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:AddSecurityCheck()");
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Exception::BITSWrapper:AddSecurityCheck()");
                throw;
            }
        }

        private bool ExtractDownloadedFile(string filePath)
        {
            // Returns true only when the downloaded file ran and exited with code 0; any exception
            // is logged and turned into false instead of propagating to the integrity check.
            bool isExtracted = false;
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:ExtractDownloadedFile(string)");
                if (string.IsNullOrEmpty(filePath) == false)
                {
                    // The downloaded file itself is the program that is started. It receives -y,
                    // then -o immediately followed by the quoted destination folder, e.g.
                    // -o"<destinationPath>", so the output lands in the download folder.
                    filePath = string.Format("\"{0}\"", filePath);
                    string destination = string.Format("\"{0}\"", destinationPath);
                    string arguments = "-y -o" + destination;
                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = false;
                    process.StartInfo.FileName = filePath;
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.StartInfo.CreateNoWindow = true;
                    process.Start();
                    // Blocks until the started process exits, with no timeout.
                    process.WaitForExit();
                    isExtracted = process.ExitCode == 0;
                    process.Close();
                }
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:ExtractDownloadedFile(string)");
            }
            catch (Exception e)
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Exception::BITSWrapper:ExtractDownloadedFile(string) :" + e.Message);
            }
            return isExtracted;
        }

        private void CheckForPendingRetryDownloads()
        {
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:CheckForPendingRetryDownloads()");
                // Enters the static lock again; when called from CompletePendingJobs this is the
                // same thread, so it does not block.
                Monitor.Enter(syncRootLockInstance);
                foreach (ClientCommon.VersionInfo v in ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail.VersionInfoList)
                {
                    if (v != null)
                    {
                        // The scan stops at the first entry whose download has not failed and
                        // whose execution has not completed. E.g. for [A executed, B failed with
                        // VersionDowloadError and retry count 1, C in progress], A is skipped, B
                        // is offered a retry and the loop ends at C.
                        if (!(v.DownloadStatus == ClientCommon.VersionExecutionStatus.Failed
                            || v.ExecutionStatus == ClientCommon.VersionExecutionStatus.Completed))
                            break;
                        if (v.DownloadStatus == ClientCommon.VersionExecutionStatus.Failed
                                && v.DownloadErrorInfo == ClientCommon.NotificationErrorType.VersionDowloadError
                                && v.DownloadRetryCount < RETRYCOUNT)
                        {
                            // Passes no error text and leaves updateStatusInXml false, so if the
                            // retry is refused, because the count is reached or execution is not
                            // Starting, nothing is persisted or published from here.
                            CheckForDownloadRetryAndUpdateXML(v, string.Empty);
                        }
                    }
                    else
                    {
                        ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "BITSWrapper:CheckForPendingRetryDownloads():Null object : VersionInfo");
                    }
                }
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:CheckForPendingRetryDownloads()");
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:CheckForPendingRetryDownloads():Exception occurred while checking for pending retry downloads");
                throw;
            }
            finally
            {
                Monitor.Exit(syncRootLockInstance);
            }
        }

        private void UpdateErrorInfoInVersionXmlStatus(string jobName, string errorMessage, ClientCommon.NotificationErrorType errorType)
        {
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:UpdateErrorInfoInVersionXmlStatus()");
                // The version number is parsed before the lock is taken; the lookup, the status
                // change and any retry happen under the lock.
                string versionNumber = GetVersionNumber(jobName);
                Monitor.Enter(syncRootLockInstance);
                ClientCommon.VersionInfo versionInfo = ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail.GetVersionInfoByNumber(versionNumber);
                if (versionInfo != null)
                {
                    versionInfo.DownloadStatus = ClientCommon.VersionExecutionStatus.Failed;
                    versionInfo.DownloadErrorInfo = errorType;
                    // Passing true makes the exhausted-retry branch persist the failure and
                    // publish the error; otherwise a retry download starts immediately.
                    CheckForDownloadRetryAndUpdateXML(versionInfo, errorMessage, true);
                }
                else
                {
                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "BITSWrapper:UpdateErrorInfoInVersionXmlStatus():Null object : VersionInfo");
                }
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:UpdateErrorInfoInVersionXmlStatus()");
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:UpdateErrorInfoInVersionXmlStatus():Exception occurred while updating the download status");
                throw;
            }
            finally
            {
                Monitor.Exit(syncRootLockInstance);
            }
        }

        private void CheckForDownloadRetryAndUpdateXML(ClientCommon.VersionInfo versionInfo, string errorMessage, bool updateStatusInXml = false)
        {
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:CheckForDownloadRetryAndUpdateXML()");
                // Retries only while the count is below RETRYCOUNT and the execution status is
                // Starting. Counting from 0, the increments go 0 to 1, 1 to 2 and 2 to 3, so at
                // most three retries follow the first attempt; at 3 the else branch runs.
                if (versionInfo.DownloadRetryCount < RETRYCOUNT
                    && versionInfo.ExecutionStatus == ClientCommon.VersionExecutionStatus.Starting)
                {
                    versionInfo.DownloadRetryCount++;
                    // The incremented count is persisted before the new download starts, so an
                    // attempt that fails inside DownloadVersion is still counted.
                    ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail.UpdateVersionStatusXml(versionInfo.VersionNumber, true);
                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Warning, "BITSWrapper:CheckForDownloadRetryAndUpdateXML():Attempting download again with retry count: " + versionInfo.DownloadRetryCount);
                    // DownloadVersion checks the files on disk again and, if needed, creates a new
                    // job that replaces the job field.
                    this.DownloadVersion(versionInfo);
                }
                else
                {
                    // Only callers passing true, the BITS error paths, persist the final failure
                    // and notify; the retry scan passes false and only logs.
                    if (updateStatusInXml)
                    {
                        ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail.UpdateVersionStatusXml(versionInfo.VersionNumber, true);
                        //Notify Error to server 
                        ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Warning
                            , "BITSWrapper:CheckForDownloadRetryAndUpdateXML(): Maximum retry attempt is done, notify to server about download error for version: " + versionInfo.VersionNumber + ",Error:" + errorMessage);
                        ClientCommon.NotificationInfo errNotificationInfo = new ClientCommon.NotificationInfo
                        {
                            ModuleName = ClientCommon.ClientModuleName.Downloader,
                            NotificationEventType = ClientCommon.NotificationEventType.Error,
                            ErrorInfo = ClientCommon.NotificationErrorType.VersionDowloadError,
                            NotificationInfoType = ClientCommon.NotificationInformationType.NoInformation,
                            Message = errorMessage,
                            VersionNumber = versionInfo.VersionNumber
                        };
                        NotificationManager.NotificationManager.NotificationManagerInstance.Publish(errNotificationInfo);
                    }
                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "BITSWrapper:CheckForDownloadRetryAndUpdateXML():Reached maximum retry for download of this version : " + versionInfo.VersionNumber);
                }

                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:CheckForDownloadRetryAndUpdateXML()");
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:CheckForDownloadRetryAndUpdateXML():Exception occurred while checking for retry for the download");
                throw;
            }
        }

        /// <summary>
        /// This method is used to add handlers
        /// </summary>
        /// <param name="job">job</param>
        private void AddHandlers(BitsJob job)
        {
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:AddHandlers()");
                // The notification flags include JobModified, but only the transferred and error
                // events get handlers here. Each call adds handlers to the given job object, so
                // both a new job from CreateJob and a job found again by CompletePendingJobs route
                // their events back to this instance.
                job.NotificationFlags = NotificationFlags.JobTransferred | NotificationFlags.JobErrorOccured | NotificationFlags.JobModified;
                job.OnJobTransferred += new EventHandler<JobNotificationEventArgs>(Job_OnJobTransferredEvent);
                job.OnJobError += new EventHandler<JobErrorNotificationEventArgs>(Job_OnJobErroredEvent);

                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:AddHandlers()");
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:AddHandlers():Exception occurred while adding handlers to the job");
                throw;
            }
        }
        /// <summary>
        /// This method is used to create new bits job
        /// </summary>
        /// <param name="versionInfo">version info</param>
        private void CreateJob(ClientCommon.VersionInfo versionInfo)
        {
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:CreateJob()");
                // The display name JOBNAME + "_" + version number is how every other method finds
                // the job and recovers the version, e.g. version 5.2 gives JOBNAME_5.2.
                nordaVoJob = bitsManager.CreateJob(JOBNAME + JOBNAMEDELIMITER + versionInfo.VersionNumber, JobType.Download);
                if (nordaVoJob != null)
                {
                    // Starts as NTLM against the server; the scheme is switched to Basic below
                    // when no domain is stored.
                    BitsCredentials bitsCredentials = new BitsCredentials { AuthenticationScheme = AuthenticationScheme.Ntlm, AuthenticationTarget = AuthenticationTarget.Server };

                    string username = string.Empty;
                    string password = string.Empty;
                    string domain = string.Empty;
                    try
                    {
                        // Password and domain come from the registry values BITSCredential and
                        // BITSDomain and are unprotected by GetData; a read failure is logged and
                        // rethrown to the outer catch, which cancels the job just created.
                        password = ClientCommon.RegistryClass.RegClassInstance.GetRegistryFieldValue("BITSCredential");
                        domain = ClientCommon.RegistryClass.RegClassInstance.GetRegistryFieldValue("BITSDomain");
                    }
                    catch (Exception ex)
                    {
                        ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:CreateJob(): Unable to get value from registry" + ex.Message);
                        throw ex;
                    }
                    if (!string.IsNullOrEmpty(USERNAME))
                    {
                        username = Security.Common.Decrypt(USERNAME);
                    }
                    if (!string.IsNullOrEmpty(password))
                    {
                        password = GetData(password);
                    }
                    if (!string.IsNullOrEmpty(domain))
                    {
                        domain = GetData(domain);
                        bitsCredentials.UserName = domain + "\\" + username;
                    }
                    else
                    {
                        bitsCredentials.UserName = username;
                        bitsCredentials.AuthenticationScheme = AuthenticationScheme.Basic;
                    }
                    bitsCredentials.Password = password;
                    bitsCredentials.AuthenticationTarget = AuthenticationTarget.Server;
                    nordaVoJob.AddCredentials(bitsCredentials);

                    // Proxy setup: when the default is not used, the list is the address and port
                    // joined by a colon, e.g. port 8080 gives "<address>:8080", the bypass list is
                    // cleared, usage is Override, and the same list is also applied through
                    // bitsadmin; otherwise usage is Preconfig.
                    ClientCommon.ProxyInfo proxData = IXVEVO.NordaVo.ManagementConsole.Client.Common.Utility.UtilityInstance.ProxySetting();
                    if (proxData != null)
                    {
                        if (!proxData.UseDefault)
                        {
                            nordaVoJob.ProxySettings.ProxyList = proxData.ProxyAddress + ":" + proxData.ProxyPort;
                            nordaVoJob.ProxySettings.ProxyBypassList = string.Empty;
                            nordaVoJob.ProxySettings.ProxyUsage = ProxyUsage.Override;
                            AddProxySettings(nordaVoJob.ProxySettings.ProxyList);
                        }
                        else
                        {
                            nordaVoJob.ProxySettings.ProxyUsage = ProxyUsage.Preconfig;
                        }
                        if (proxData.UseProxyCred)
                        {
                            // With proxy credentials enabled, one proxy credential is added for
                            // each AuthenticationScheme value, all with the same user name and
                            // password, so whichever scheme the proxy asks for has a match.
                            foreach (AuthenticationScheme authenticationScheme in Enum.GetValues(typeof(AuthenticationScheme)))
                            {
                                nordaVoJob.AddCredentials(SetProxyCredentialScheme(authenticationScheme, proxData.UserName, proxData.Password));
                            }
                        }
                    }

                    // Handlers are attached last, after credentials and proxy settings; files are
                    // added afterwards by AddFiles, and nothing transfers until StartJob.
                    AddHandlers(nordaVoJob);
                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Warning, "BITSWrapper:CreateJob():Download Job Created, Job Name : " + this.nordaVoJob.DisplayName + ",Job Id :" + nordaVoJob.JobId);
                }
                else
                {
                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "BITSWrapper:CreateJob():Null object : this.nordaVoJob");
                    // A null job counts as a failure, so DownloadVersion never continues to
                    // AddFiles without a job.
                    throw new Exception("Exception occurred CreateJob returns null bits job");
                }
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:CreateJob()");
            }
            catch (Exception ex)
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:AddFiles():Exception occurred while creating new job." + ex.Message);
                // Any failure cancels the partly configured job so it does not stay in the BITS
                // queue under the version's name, where IsJobExists and CompletePendingJobs would
                // otherwise find it.
                if (nordaVoJob != null)
                {
                    nordaVoJob.Cancel();
                }
                throw ex;
            }
        }
        /// <summary>
        /// This method is used to create bits credentials for proxy
        /// </summary>
        /// <param name="type">AuthenicationScheme</param>
        /// <param name="username">username</param>
        /// <param name="password">password</param>
        /// <returns>BitsCredentials object</returns>
        private BitsCredentials SetProxyCredentialScheme(AuthenticationScheme type, string username, string password)
        {
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:SetProxyCredentialScheme()");
                // Builds one proxy-targeted credential for the given scheme; CreateJob calls it
                // once per AuthenticationScheme value.
                BitsCredentials bitsCredential = new BitsCredentials();
                bitsCredential.AuthenticationScheme = type;
                bitsCredential.AuthenticationTarget = AuthenticationTarget.Proxy;
                bitsCredential.UserName = username;
                bitsCredential.Password = password;
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:SetProxyCredentialScheme()");
                return bitsCredential;
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Exception::BITSWrapper:SetProxyCredentialScheme()");
                throw;
            }
        }
        /// <summary>
        /// Adds file details to the bits job.
        /// </summary>
        /// <param name="fileDetailsList">list of files with their remote names</param>
        private void AddFiles(List<ClientCommon.FileDetail> fileDetailsList)
        {
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:AddFiles()");
                // A null list adds nothing and raises no error.
                if (fileDetailsList != null)
                {
                    foreach (ClientCommon.FileDetail fileDetail in fileDetailsList)
                    {
                        if (fileDetail != null)
                        {
                            // RemoteName must be an absolute URI, or the Uri constructor throws
                            // UriFormatException and the whole download setup fails. The local
                            // name is the last segment of the URI path, without any query, placed
                            // in destinationPath; e.g. a remote path ending in /pkg/setup.exe
                            // gives destinationPath\setup.exe.
                            Uri remoteName = new Uri(fileDetail.RemoteName);
                            string fileName = Path.GetFileName(remoteName.LocalPath);
                            // A remote path ending in a slash gives an empty name; that entry is
                            // logged and skipped while the remaining entries are still added.
                            if (!string.IsNullOrEmpty(fileName))
                            {
                                string localName = destinationPath + @"\" + fileName;
                                this.nordaVoJob.AddFile(fileDetail.RemoteName, localName);
                            }
                            else
                            {
                                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "BITSWrapper:AddFiles():Null or empty string : fileName, while parsing from remote url");
                            }
                        }
                        else
                        {
                            ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "BITSWrapper:AddFiles():Null object : fileDetail in VersionInfo");
                        }
                    }
                }
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:AddFiles()");
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:AddFiles():Exception occurred while adding files to the job");
                throw;
            }
        }

        /// <summary>
        /// Decides from the first usable file only: null entries and entries without a file name
        /// are skipped, but the first entry with a file name either returns a result or stops the
        /// loop. A missing local file or an empty version checksum stops with InValid, a mismatch
        /// gives ChecksumError, and a match goes on to the optional signature check and the
        /// extraction.
        /// </summary>
        private FileIntegrity CheckFilesIntegrity(ClientCommon.VersionInfo versionInfo)
        {
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:CheckFilesIntegrity()");
                if (versionInfo != null && versionInfo.FileDetailList != null)
                {
                    foreach (ClientCommon.FileDetail fileDetail in versionInfo.FileDetailList)
                    {
                        if (fileDetail != null)
                        {
                            Uri remoteName = new Uri(fileDetail.RemoteName);
                            string fileName = Path.GetFileName(remoteName.LocalPath);
                            if (!string.IsNullOrEmpty(fileName))
                            {
                                // Same local path rule as AddFiles, so the check reads exactly the
                                // file BITS wrote.
                                string localName = destinationPath + @"\" + fileName;
                                if (File.Exists(localName))
                                {
                                    if (!string.IsNullOrEmpty(versionInfo.Checksum))
                                    {
                                        // The checksum is a single value for the whole version,
                                        // compared as a string with what
                                        // Security.Common.GetChecksum returns for this file.
                                        if (versionInfo.Checksum == Security.Common.GetChecksum(localName))
                                        {
                                            //REMOVING .EXE -- removing garbage values in local name if the version exe name also contains .exe 
                                            //In all other cases we don't need this step as remote name will be just filename.exe
                                            int index = localName.IndexOf(".exe");
                                            // IndexOf is case-sensitive, so a name ending in .EXE
                                            // is not trimmed and LocalName keeps its previous
                                            // value; e.g. ...\app.exe gives LocalName ...\app.
                                            if (index != -1)
                                            {
                                                fileDetail.LocalName = localName.Remove(index);
                                            }
                                            // The appSettings section is reloaded before reading,
                                            // so a change to CheckForSingatureValidation in the
                                            // config file takes effect without restarting the
                                            // process.
                                            ConfigurationManager.RefreshSection("appSettings");
                                            string checkForSingatureValidation = ConfigurationManager.AppSettings["CheckForSingatureValidation"];
                                            if (checkForSingatureValidation != null
                                                && !string.IsNullOrWhiteSpace(checkForSingatureValidation)
                                                )
                                            {
                                                // Only the text "true", trimmed and in any case,
                                                // turns on signature checking; any other value, or
                                                // no value at all, goes straight to extraction.
                                                if (checkForSingatureValidation.Trim().ToLower() == "true")
                                                {
                                                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Warning, "BITSWrapper:CheckFilesIntegrity():ValidateSignature flag is turned on.");
                                                    // A valid signature still needs a successful
                                                    // extraction to give Valid; an invalid signature
                                                    // returns SignatureFailed without extracting.
                                                    if (ValidateSignature(localName))
                                                    {
                                                        //Extract file
                                                        if (ExtractDownloadedFile(localName))
                                                            return FileIntegrity.Valid;
                                                        else
                                                        {
                                                            ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Warning, "BITSWrapper:CheckFilesIntegrity(string)::File extract failed");
                                                            return FileIntegrity.FileExtractFailed;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Warning, "BITSWrapper:CheckFilesIntegrity::Error::Signature is invalid.");
                                                        return FileIntegrity.SignatureFailed;

                                                    }
                                                }
                                                else
                                                {
                                                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Warning, "BITSWrapper:CheckFilesIntegrity():ValidateSignature flag is turned off.");
                                                    //Extract file
                                                    if (ExtractDownloadedFile(localName))
                                                        return FileIntegrity.Valid;
                                                    else
                                                    {
                                                        ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Warning, "BITSWrapper:CheckFilesIntegrity(string)::File extract failed");
                                                        return FileIntegrity.FileExtractFailed;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Warning, "BITSWrapper:CheckFilesIntegrity():ValidateSignature flag is turned off.");
                                                //Extract file
                                                if (ExtractDownloadedFile(localName))
                                                    return FileIntegrity.Valid;
                                                else
                                                {
                                                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Warning, "BITSWrapper:CheckFilesIntegrity(string)::File extract failed");
                                                    return FileIntegrity.FileExtractFailed;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Warning, "BITSWrapper:CheckFilesIntegrity(string)::Checksum failed.");
                                            return FileIntegrity.ChecksumError;
                                        }
                                    }
                                    else
                                    {
                                        // Empty version checksum: the loop stops and InValid is
                                        // returned, which sends DownloadVersion to a fresh
                                        // download and makes CompletePendingJobs report
                                        // ChecksumFailed.
                                        break;
                                    }
                                }
                                else
                                {
                                    // Local file missing: the same outcome as an empty checksum.
                                    break;
                                }
                            }
                            else
                            {
                                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "BITSWrapper:CheckFilesIntegrity():Null or empty string : fileName, while parsing from remote url");
                            }
                        }
                        else
                        {
                            ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "BITSWrapper:CheckFilesIntegrity():Null object : fileDetail in VersionInfo");
                        }
                    }
                }
                else
                {
                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "BITSWrapper:CheckFilesIntegrity():Null object : fileDetaillist is null");
                }
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:CheckFilesIntegrity()");
                // Reached when nothing was verified, including an empty list or a list whose
                // entries all lacked a usable file name.
                return FileIntegrity.InValid;
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:CheckFilesIntegrity():Exception occurred while checking integrity of the files");
                throw;
            }
        }

        /// <summary>
        /// Hashes the file with SHA-1 and returns the hash as uppercase hex without separators,
        /// e.g. bytes 0A and 1B become "0A1B"; the using block closes the file even when hashing
        /// fails.
        /// </summary>
        private string GetChecksum(string file)
        {
            try
            {
                using (FileStream fs = File.OpenRead(file))
                {
                    SHA1Managed sha = new SHA1Managed();
                    byte[] checkSum = sha.ComputeHash(fs);
                    return BitConverter.ToString(checkSum).Replace("-", String.Empty);
                }
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:GetChecksum():Exception occurred while doing checksum of the file");
                throw;
            }
        }
        /// <summary>
        /// Checks whether any of the file details has a remote url
        /// </summary>
        /// <param name="fileDetailsList">list of file details</param>
        private bool IsRemoteUrlValid(List<ClientCommon.FileDetail> fileDetailsList)
        {
            try
            {
                bool isValid = false;

                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:IsRemoteUrlValid()");

                isValid = false;
                // True when at least one non-null entry has a non-empty RemoteName; the loop does
                // not stop early, and a null list returns false after logging.
                if (fileDetailsList != null)
                {
                    foreach (ClientCommon.FileDetail fileDetail in fileDetailsList)
                    {
                        if (fileDetail != null && !string.IsNullOrEmpty(fileDetail.RemoteName))
                        {
                            isValid = true;
                        }
                    }
                }
                else
                {
                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "BITSWrapper:IsRemoteUrlValid():Null object : fileDetailsList is null");
                }
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:IsRemoteUrlValid()");
                return isValid;
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:IsRemoteUrlValid():Exception occurred while adding files to the job");
                throw;
            }
        }
        /// <summary>
        /// This method will start the bits job
        /// </summary>
        private void StartJob()
        {
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:StartJob()");
                // A newly created BITS job stays suspended until Resume, so this is the call that
                // queues the transfer.
                nordaVoJob.Resume();
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:StartJob()");
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:StartJob():Exception occurred while starting the job");
                throw;
            }
        }

        /// <summary>
        /// Send the status of installation
        /// </summary>
        /// <returns>true : if no installation is pending or in progress</returns>
        private bool NotifyInstallationStatusToExecuter()
        {
            try
            {
               bool noPendingVersion = false;
               ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:NotifyInstallationStatusToExecuter()");
               // Asks the configuration manager for a version whose execution is pending or in
               // progress. If one is found and its execution has not failed, the VersionInfo
               // itself is published for the executer and false is returned; if one is found but
               // failed, nothing is published and false is returned; if none is found, true is
               // returned and CompletePendingJobs passes it on.
               ClientCommon.VersionInfo versionInfo = ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail.GetExecutionPendingOrInProgressVersion();
               if (versionInfo != null)
               {
                   if (versionInfo.ExecutionStatus != ClientCommon.VersionExecutionStatus.Failed)
                   {
                       //notify that a version is ready for execution
                       NotificationManager.NotificationManager.NotificationManagerInstance.Publish(versionInfo);
                   }
               }
               else
               {
                   ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "BITSWrapper:NotifyInstallationStatusToExecuter():No installation pending or in-progress");
                   noPendingVersion = true;
               }
               ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:NotifyInstallationStatusToExecuter()");
               return noPendingVersion;
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:NotifyInstallationStatusToExecuter():Exception occurred while notifying installation status to Executer");
                throw;
            }
        }

        /// <summary>
        /// This method is used for receive job tranfer event
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arguments</param>
        private void Job_OnJobTransferredEvent(object sender, JobNotificationEventArgs e)
        {
            try
            {
                // Does not look at which job raised the event; CompletePendingJobs processes every
                // job carrying the JOBNAME prefix. Exceptions go to HandleException under the
                // DownloadManager policy instead of reaching the BITS callback.
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:Job_OnJobTransferredEvent()");

                //Call the Completing pending job function
                CompletePendingJobs();

                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:Job_OnJobTransferredEvent()");
            }
            catch (Exception ex)
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.HandleException(ex, ManagementConsole.ExceptionAndLogging.NordaVoExceptionPolicy.DownloadManager);
            }
        }

        /// <summary>
        /// This method is used for receive job modified event
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arguments</param>
        private void Job_OnJobModifiedEvent(object sender, JobNotificationEventArgs e)
        {
        }

        /// <summary>
        /// This method is used for receive job error event
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arguments</param>
        private void Job_OnJobErroredEvent(object sender, JobErrorNotificationEventArgs e)
        {
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:job_OnJobErroredEvent()");

                if (e != null)
                {
                    // The message is built from the event's error before the lock is taken; the
                    // lock then covers the enumeration, the cancel and the status update.
                    string errMessage = NotifyError(e.Error);
                    Monitor.Enter(syncRootLockInstance);
                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "BITSWrapper:job_OnJobErroredEvent()::Entered Lock");
                    bitsManager.EnumJobs(JobOwner.CurrentUser);
                    foreach (BitsJob job in bitsManager.Jobs.Values)
                    {
                        // Cancels only the first prefixed job found in Error or TransientError and
                        // then stops; other failed jobs are left for CompletePendingJobs, which
                        // handles the same states. The event's message is attached to that job's
                        // failure record.
                        if (job != null && job.DisplayName.Contains(JOBNAME))
                        {
                            if (job.State == JobState.Error || job.State == JobState.TransientError)
                            {
                                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "BITSWrapper:job_OnJobErroredEvent(): Download error , so cancelling the job name: " + job.DisplayName);
                                string jobname = job.DisplayName;
                                job.Cancel();
                                // The name is saved before Cancel and is used to recover the
                                // version number for the status update and a possible retry.
                                UpdateErrorInfoInVersionXmlStatus(jobname, errMessage, ClientCommon.NotificationErrorType.VersionDowloadError);
                                break;
                            }
                        }
                    }
                }
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:job_OnJobErroredEvent()");
            }
            catch (Exception ex)
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.HandleException(ex, ManagementConsole.ExceptionAndLogging.NordaVoExceptionPolicy.DownloadManager);
            }
            finally
            {
                Monitor.Exit(syncRootLockInstance);
            }
        }

        /// <summary>
        /// Notifies the error.
        /// </summary>
        /// <param name="error">Error</param>
        private string NotifyError(BitsError error)
        {
            string errorMessage = string.Empty;
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:NotifyError()");
                if (error != null)
                {
                    // Builds "ContextDescription:<c>; Description:<d>; Error Code:<n>" from the
                    // BITS error. A null error, or an exception while building the text, gives an
                    // empty string, so callers always get a string they can concatenate.
                    errorMessage = string.Format("ContextDescription:" + error.ContextDescription + "; Description:" + error.Description
                        + "; Error Code:" + error.ErrorCode);
                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "BITSWrapper:NotifyError(): Error Message :" + errorMessage);
                }
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:NotifyError()");
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:NotifyError():Exception occurred while notifing the error");
            }
            return errorMessage;
        }

        /// <summary>
        /// This method is used for parse the jobname and get the version number of it
        /// </summary>
        /// <param name="jobName">full job name</param>
        /// <returns>version number</returns>
        private string GetVersionNumber(string jobName)
        {
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::BITSWrapper:GetVersionNumber()");
                if (!string.IsNullOrEmpty(jobName))
                {
                    // Takes everything after the first underscore, e.g. JOBNAME_3.2_b gives
                    // "3.2_b"; this works because JOBNAME holds no underscore. A name without an
                    // underscore, or an empty name, gives an empty string after logging.
                    int jobNameDelimiterIndex = jobName.IndexOf(JOBNAMEDELIMITER);
                    if (jobNameDelimiterIndex > -1 && jobNameDelimiterIndex < jobName.Length)
                    {
                        return jobName.Substring(jobNameDelimiterIndex + 1);
                    }
                    else
                    {
                        ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "BITSWrapper:GetVersionNumber():Index out of range :jobname");
                    }
                }
                else
                {
                    ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "BITSWrapper:GetVersionNumber():jobname string is emptry or null");
                }
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::BITSWrapper:GetVersionNumber()");
            }
            catch
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Exception, "Exception::BITSWrapper:GetVersionNumber():Exception occurred while getting the version number");
                throw;
            }
            return string.Empty;
        }

        private string GetData(string input)
        {
            string result = string.Empty;
            try
            {
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "Begin::Controller:GetData()");
                // Unprotects a registry value with the key built in the constructor; if encryption
                // is null the result is empty, and any failure is rethrown to CreateJob, which
                // cancels the job.
                if (encryption != null)
                {
                    result = encryption.Unprotect(input);
                }
                ExceptionAndLoggingInterface.NordaVoExceptionAndLogger.Log(ExceptionAndLoggingInterface.NordavoLogCategory.Enter, "End::Controller:GetData()");
            }
            catch (Exception ee)
            {
                throw ee;
            }
            return result;
        }
        #endregion
    }
}
