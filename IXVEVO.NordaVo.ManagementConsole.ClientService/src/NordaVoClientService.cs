using IXVEVO.NordaVo.MC.Client.CommunicationManagerContractForServerCallbackTrayPipes.CommunicationManagerImplementations;
using IXVEVO.NordaVo.ManagementConsole.Client.CommandInterpreter;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;
using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.DataContract;
using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.ServiceContracts;
using IXVEVO.NordaVo.ManagementConsole.Client.Downloader;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using Microsoft.Practices.Prism.Events;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.Xml.Linq;
using Bus = IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager.NotificationManager;

namespace IXVEVO.NordaVo.ManagementConsole.ClientService
{
    /// <summary>
    /// The client service: hosts the Server pipe, starts the tray callback host, the command queue and interpreter, the
    /// licence manager, the controller, the scheduler and the duplex client, and joins the pipe calls and the bus
    /// messages that no part of the client reads to the parts that act on them.
    /// </summary>
    public class NordaVoClientService : ServiceBase
    {
        private ServiceHost serverHost;
        private BITSWrapper downloader;
        private readonly object downloads = new object(); // the two download handlers take it: each version is downloaded once, by one downloader

        public NordaVoClientService()
        {
            ServiceName = "NordaVoClientService";
            // mono-service gives the service's domain its working directory as base, without the closing separator that
            // the parts' paths (base directory + folder) expect, as Windows gives it: close it before any part starts.
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // On Windows the base already ends with the separator, and nothing is changed.
            if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                var setup = typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance);
                ((AppDomainSetup)setup.GetValue(AppDomain.CurrentDomain)).ApplicationBase = baseDirectory + Path.DirectorySeparatorChar;
            }
        }

        protected override void OnStart(string[] args)
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::NordaVoClientService:OnStart()");
            // Handlers are subscribed before any part starts, so messages the parts publish while
            // starting already find them. Passing true keeps a strong reference, so no
            // subscription lapses.
            Bus.NotificationManagerInstance.Subscribe<ExternalCommandExecuterPayLoad>(SendCommandToExecuter, ThreadOption.BackgroundThread, true);
            // BackgroundThread runs each message on a pool thread, so handlers can run at the same
            // time. The filters below don't overlap: each value reaches one handler.
            Bus.NotificationManagerInstance.Subscribe<StringValuePayload>(ToExecuter, ThreadOption.BackgroundThread, true,
                i => i.StringPayloadEnum == StringValuePayloadEnum.NotifytoStartSerivce || i.StringPayloadEnum == StringValuePayloadEnum.NotifytoStopService);
            Bus.NotificationManagerInstance.Subscribe<StringValuePayload>(DownloadVersions, ThreadOption.BackgroundThread, true,
                i => i.StringPayloadEnum == StringValuePayloadEnum.NotifyVersionInfoToDownloader);
            Bus.NotificationManagerInstance.Subscribe<StringValuePayload>(DownloadPendingVersions, ThreadOption.BackgroundThread, true,
                i => i.StringPayloadEnum == StringValuePayloadEnum.ExecutionRepositoryUpdateStatus || i.StringPayloadEnum == StringValuePayloadEnum.SCAN_SYSTEM_BEFORE_CHANGE_WINDOW || i.StringPayloadEnum == StringValuePayloadEnum.StartDownload);
            Bus.NotificationManagerInstance.Subscribe<StringValuePayload>(ToCommandQueue, ThreadOption.BackgroundThread, true,
                i => i.StringPayloadEnum == StringValuePayloadEnum.DuplexMessageReceived);
            Bus.NotificationManagerInstance.Subscribe<StringValuePayload>(StartInstallation, ThreadOption.BackgroundThread, true,
                i => i.StringPayloadEnum == StringValuePayloadEnum.NotifyProceedInstallationToExecuter);
            // Also reached by a postponed offer, which publishes the version again.
            Bus.NotificationManagerInstance.Subscribe<VersionInfo>(AskToInstall, ThreadOption.BackgroundThread, true);
            // If the pipe fails to open, serverHost stays null and OnStop skips it.
            Start(() => serverHost = OpenServerPipe());
            // Each part starts by reading its instance; the object returned is not kept.
            Start(() => CommunicationManagerCallBack.CommunicationManagerCallBackInstance);
            Start(() => Client.LicenseManager.LicenseManager.LicenseManagerInstance);
            Start(() => Client.Controller.Controller.ControllerInstance);
            Start(() => CommandQueue.CommandQueueInstance);
            Start(() => CommandInterpreter.CommandInterpreterInstance);
            Start(() => InterpreterUtility.InterpreterUtilityInstance);
            Start(() => Client.DuplexClient.DuplexClient.DuplexClientInstance);
            Start(() => Client.Scheduler.Scheduler.SchedulerInstance);
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::NordaVoClientService:OnStart()");
        }

        protected override void OnStop()
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::NordaVoClientService:OnStop()");
            if (serverHost != null)
            {
                // Abort ends the host at once, without waiting for calls in progress.
                serverHost.Abort();
            }

            if (downloader != null)
            {
                downloader.Dispose();
            }

            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::NordaVoClientService:OnStop()");
        }

        /// <summary>
        /// Each part starts on its own: one that fails under this platform is logged and the others still start.
        /// </summary>
        private static void Start(Func<object> part)
        {
            try
            {
                // Only an exception thrown during this call is caught.
                part();
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NordaVoClientService:OnStart():" + ex.Message);
            }
        }

        private static ServiceHost OpenServerPipe()
        {
            // Passing an instance to ServiceHost requires InstanceContextMode.Single, which the
            // service type sets; any other mode makes this throw.
            var host = new ServiceHost(new ClientToServerMessagesService());
            host.AddServiceEndpoint(Client.CommunicationManagerContract.LocalPipe.Endpoint<IClientToServerMessagesServiceContract>("net.pipe://localhost/Server"));
            host.Open();
            return host;
        }

        private static IServerToExecuterMessagesServiceContract ExecuterPipe(out ChannelFactory<IServerToExecuterMessagesServiceContract> factory)
        {
            // A new factory is made for each call; the caller closes it once the call has
            // returned.
            factory = new ChannelFactory<IServerToExecuterMessagesServiceContract>(Client.CommunicationManagerContract.LocalPipe.Endpoint<IServerToExecuterMessagesServiceContract>("net.pipe://localhost/ExecuterClient"));
            return factory.CreateChannel();
        }

        /// <summary>
        /// A SHELL command's script goes to the executer service, which runs it and reports back through the Server pipe.
        /// </summary>
        private void SendCommandToExecuter(ExternalCommandExecuterPayLoad payload)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::NordaVoClientService:SendCommandToExecuter()");
                ExecuterPipe(out var factory).SendExternalCommandToExecute(new ExternalCommandExecuterDataContract
                {
                    FileName = payload.FileName,
                    CommandGuid = payload.CommandGuid,
                    Parameters = payload.Parameters,
                    CommandInvokeType = payload.CommandInvokeType,
                });
                factory.Close();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::NordaVoClientService:SendCommandToExecuter()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NordaVoClientService:SendCommandToExecuter(): executer pipe: " + ex.Message);
                // Gives the command a final status, since the executer never received it and won't
                // report back.
                Bus.NotificationManagerInstance.Publish(new UpdateCommandStatusPayload
                {
                    Guid = payload.CommandGuid,
                    CommandStatus = UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessFailed,
                    Message = "The executer service is not reachable: " + ex.Message,
                });
            }
        }

        private void ToExecuter(StringValuePayload payload)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::NordaVoClientService:ToExecuter(): " + payload.StringPayloadEnum + " " + payload.StringValue);
                var executer = ExecuterPipe(out var factory);
                // Any other value starts the service; the filter lets only these two values
                // through.
                if (payload.StringPayloadEnum == StringValuePayloadEnum.NotifytoStopService)
                {
                    executer.StopService(payload.StringValue);
                }
                else
                {
                    executer.StartService(payload.StringValue);
                }

                factory.Close();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::NordaVoClientService:ToExecuter()");
            }
            catch (Exception ex)
            {
                // Nothing is published on failure, so no status changes.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NordaVoClientService:ToExecuter(): " + payload.StringPayloadEnum + " " + payload.StringValue + ": " + ex.Message);
            }
        }

        /// <summary>
        /// The versions the server offers (NordaVoVersion elements, as in the version status file) go to the downloader.
        /// </summary>
        private void DownloadVersions(StringValuePayload payload)
        {
            lock (downloads)
            {
                try
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::NordaVoClientService:DownloadVersions()");
                    // Empty or blank text is ignored before parsing. Malformed XML throws and is
                    // logged, so no version from it is added.
                    if (string.IsNullOrWhiteSpace(payload.StringValue))
                    {
                        return;
                    }

                    var versions = Client.ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail;
                    // DescendantsAndSelf takes a lone NordaVoVersion root as well as any
                    // NordaVoVersion nested inside a wrapper.
                    foreach (XElement element in XElement.Parse(payload.StringValue).DescendantsAndSelf("NordaVoVersion"))
                    {
                        var version = new VersionInfo
                        {
                            VersionNumber = (string)element.Element("VersionNumber"),
                            VersionName = (string)element.Element("VersionName"),
                            VersionSequenceNumber = (int?)element.Element("VersionSequenceNo") ?? 0,
                            Checksum = (string)element.Element("FileChecksum"),
                            InstallTimeout = (string)element.Element("InstallTimeout"),
                            DownloadStatus = VersionExecutionStatus.NotStarted,
                            ExecutionStatus = VersionExecutionStatus.NotStarted,
                            FileDetailList = new System.Collections.Generic.List<FileDetail> { new FileDetail { RemoteName = (string)element.Element("DownloadUrl") } },
                        };
                        // Skips versions already known, including a repeat inside this payload,
                        // since each one is added before the next is read. Two elements without
                        // VersionNumber count as the same.
                        if (versions.VersionInfoList.Any(v => v.VersionNumber == version.VersionNumber))
                        {
                            continue;
                        }

                        versions.VersionInfoList.Add(version);
                        // The status file is written before the download starts, so the version is
                        // listed even if the download fails.
                        versions.CreateVersionStatusXml();
                        // One downloader is made on first use and shared with
                        // DownloadPendingVersions under the same lock.
                        downloader = downloader ?? new BITSWrapper();
                        downloader.DownloadVersion(version);
                    }

                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::NordaVoClientService:DownloadVersions()");
                }
                catch (Exception ex)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NordaVoClientService:DownloadVersions(): " + ex.Message);
                }
            }
        }

        /// <summary>
        /// The everyday and change-window schedules and the controller ask for the pending downloads: the downloader
        /// completes its finished jobs (and publishes a version that is ready to install) and starts each version of
        /// the version status file whose download has not started.
        /// </summary>
        private void DownloadPendingVersions(StringValuePayload payload)
        {
            lock (downloads)
            {
                try
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::NordaVoClientService:DownloadPendingVersions(): " + payload.StringPayloadEnum);
                    var versions = Client.ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail;
                    downloader = downloader ?? new BITSWrapper();
                    // Finished jobs are completed before new ones are started.
                    downloader.CompletePendingJobs();
                    // ToList copies the matches first, so a change to the list during the loop
                    // can't break the enumeration.
                    foreach (VersionInfo version in versions.VersionInfoList.Where(v => v.DownloadStatus == VersionExecutionStatus.NotStarted).ToList())
                    {
                        downloader.DownloadVersion(version);
                    }

                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::NordaVoClientService:DownloadPendingVersions()");
                }
                catch (Exception ex)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NordaVoClientService:DownloadPendingVersions(): " + ex.Message);
                }
            }
        }

        /// <summary>
        /// A duplex message from the server is a command XML for the command queue, as the heartbeat brings.
        /// </summary>
        private void ToCommandQueue(StringValuePayload payload)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::NordaVoClientService:ToCommandQueue(): " + payload.StringValue);
                // The XML is passed on unread under NotifyToCommandInterpreter.
                Bus.NotificationManagerInstance.Publish(new StringValuePayload { StringPayloadEnum = StringValuePayloadEnum.NotifyToCommandInterpreter, StringValue = payload.StringValue });
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::NordaVoClientService:ToCommandQueue()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NordaVoClientService:ToCommandQueue(): " + ex.Message);
            }
        }

        /// <summary>
        /// A downloaded version that is ready to install: the trays ask the user (the balloon's permission panel), who
        /// installs it now or postpones the question.
        /// </summary>
        private void AskToInstall(VersionInfo version)
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "NordaVoClientService:AskToInstall(): " + version.VersionNumber);
            Bus.NotificationManagerInstance.Publish(new BalloonNotificationPayload
            {
                Message = "Version " + version.VersionNumber + " is ready to install.",
                NotificationType = BalloonPayloadNotificationType.Information,
                GeneralpanelVisibleTrueFalse = false,
            });
        }

        /// <summary>
        /// The tray's "install now": the executer runs the installer of the downloaded package, which the downloader
        /// extracts into the download folder.
        /// </summary>
        private void StartInstallation(StringValuePayload payload)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::NordaVoClientService:StartInstallation(): " + payload.StringValue);
                // NotifyproceedInstallation sends bool.ToString, "True" or "False", which this
                // parses back. Null or other text throws and is only logged. False sends nothing.
                if (bool.Parse(payload.StringValue))
                {
                    var executer = ExecuterPipe(out var factory);
                    // The base ends with a separator (see the constructor), and the setting is
                    // upper-cased: a DownloadPath of "Download" gives base + "DOWNLOAD". A missing
                    // setting throws and is logged.
                    executer.SendStartExecuterServiceNotification(AppDomain.CurrentDomain.BaseDirectory + System.Configuration.ConfigurationManager.AppSettings["DownloadPath"].ToUpper());
                    factory.Close();
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::NordaVoClientService:StartInstallation()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NordaVoClientService:StartInstallation(): executer pipe: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// The Server pipe (net.pipe://localhost/Server): the executer, the command-line interface and the tray call it; each
    /// call becomes the bus message that the client's parts act on.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ClientToServerMessagesService : IClientToServerMessagesServiceContract
    {
        /// <summary>
        /// Single with Multiple means one instance serves every caller and calls may overlap. This
        /// class holds no state; it only publishes.
        /// </summary>
        public void NotifyCommandExecutionStatus(bool isSuccess, string guid, string message, string resultFileName)
        {
            Bus.NotificationManagerInstance.Publish(new UpdateCommandStatusPayload
            {
                Guid = guid,
                CommandStatus = isSuccess ? UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessCompleted : UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessFailed,
                Message = message,
                ResultFileName = resultFileName,
            });
        }

        /// <summary>
        /// A registry value was changed by a script or the executer; the value is "message|0" (failure) or "message|1".
        /// </summary>
        public void NotifyRegistryChange(string name, string value)
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "NordaVoClientService:NotifyRegistryChange(): " + name + " = " + value);
            // "Saved|1" and "Saved" give an Information "Saved"; "Failed|0" and "Failed| 0 " give
            // an Error; null gives an empty Information message. Only "0" marks failure.
            string[] parts = (value ?? string.Empty).Split('|');
            Bus.NotificationManagerInstance.Publish(new BalloonNotificationPayload
            {
                Message = parts[0],
                NotificationType = parts.Length > 1 && parts[1].Trim() == "0" ? BalloonPayloadNotificationType.Error : BalloonPayloadNotificationType.Information,
                GeneralpanelVisibleTrueFalse = true,
            });
        }

        public void NotifyStartingExecution()
        {
            // Only logged; nothing is published.
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "NordaVoClientService:NotifyStartingExecution()");
        }

        public void NotifyUploadfile(string fullyQualifiedFile)
        {
            Publish(StringValuePayloadEnum.NotifyToSendInstallationLog, fullyQualifiedFile);
        }

        public void SendRegistrationKeyToServer(JAMRegistrationDetailDataContract detail)
        {
            Bus.NotificationManagerInstance.Publish(new JAMRegistrationStatusPayload
            {
                JAMRegistrationPayloadEnum = JAMRegistrationStatusPayloadEnum.RegistrationDetailForRegisterClient,
                DcRegistrationKey = detail.DCRegistrationkey,
                JamRegistrationkey = detail.JamRegistrationkey,
                JamFirstName = detail.JamFirstName,
                JamLastName = detail.JamLastName,
                JamEmail = detail.JamEmail,
                JamPhone = detail.JamPhone,
                JamNotes = detail.JamNotes,
            });
        }

        public void GetJAMRegistrationDetailfromServer()
        {
            // Sent with a null value, so handlers of these three messages get no text.
            Publish(StringValuePayloadEnum.NotifyBackJAMRegistrationDetail, null);
        }

        public void GetJAMVersionStatefromServer()
        {
            Publish(StringValuePayloadEnum.NotifyBackJAMVersionStateDetail, null);
        }

        public void UpdateJAMProxyDetailsToServer()
        {
            Publish(StringValuePayloadEnum.NotifytoUpdateJAMProxy, null);
        }

        public void NotifyproceedInstallation(bool installNow)
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "NordaVoClientService:NotifyproceedInstallation(): " + installNow);
            // Passed on as "True" or "False" to StartInstallation through the bus.
            Publish(StringValuePayloadEnum.NotifyProceedInstallationToExecuter, installNow.ToString());
        }

        /// <summary>
        /// The tray's Postpone: after the chosen minutes the version that is still ready then is offered again.
        /// </summary>
        public void NotifywaitingtimeofInstallation(double waitingTime)
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "NordaVoClientService:NotifywaitingtimeofInstallation(): " + waitingTime);
            // Returns at once. The wait can't be cancelled, so two postpones bring two offers. A
            // wait of 0.5 means 30 seconds. A negative wait throws to the caller, except exactly
            // -1 ms, which waits forever.
            System.Threading.Tasks.Task.Delay(TimeSpan.FromMinutes(waitingTime)).ContinueWith(delay =>
            {
                // Looked up after the wait, not when postponed. A Failed version is not offered
                // again.
                VersionInfo version = Client.ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail.GetExecutionPendingOrInProgressVersion();
                if (version != null && version.ExecutionStatus != VersionExecutionStatus.Failed)
                {
                    Bus.NotificationManagerInstance.Publish(version);
                }
            });
        }

        public void OkayCancelBalloonNotificationResponse(OkayCancelBalloonNotificationResponseDataContract response)
        {
            // StringValue carries the command's guid, which ties the answer to its command.
            Bus.NotificationManagerInstance.Publish(new OkayCancelResponsePayLoad { IsOkaySelected = response.IsOkaySelected, StringValue = response.StringValue });
        }

        private static void Publish(StringValuePayloadEnum name, string value)
        {
            Bus.NotificationManagerInstance.Publish(new StringValuePayload { StringPayloadEnum = name, StringValue = value });
        }
    }
}
