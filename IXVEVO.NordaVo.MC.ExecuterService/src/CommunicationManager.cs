using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract;
using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.ServiceContracts;
using System.ServiceModel;
using IXVEVO.NordaVo.MC.ExecuterService;
using System.Diagnostics;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using System.Configuration;
using System;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.DataContract;
using System.ServiceProcess;

namespace IXVEVO.NordaVo.MC.ExecuterService
{
    /// <summary>
    /// ServiceHost(object) needs InstanceContextMode.Single, because one existing object serves
    /// every call. Reentrant lets an operation call out to another endpoint while the instance lock
    /// is released.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Reentrant)]
    public sealed class CommunicationManager : IServerToExecuterMessagesServiceContract
    {
        #region Constructor

        /// <summary>
        /// Private, so instances come only from CommunicationManagerInstance. The host is created
        /// synchronously but opened asynchronously, so the constructor returns before the pipe is
        /// listening. Exceptions are logged and handled rather than thrown, so the singleton is
        /// still published if host creation fails.
        /// </summary>
        private CommunicationManager()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, "Begin::ExecuterService:CommunicationManager()");

                if (null == this.clientHost)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.InformationalMessage, "::ExecuterService:CommunicationManager(): clientHost is null. Creating the object");

                    // Wraps this already-built instance instead of letting WCF construct service
                    // objects.
                    this.clientHost = new ServiceHost(this);

                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.InformationalMessage, "::ExecuterService:CommunicationManager(): clientHost is null. Calling delegate to open the executer pipe");

                    // start a thread to open a named pipe for comm from executer to client
                    OpenPipeDelegate opDel = new OpenPipeDelegate(this.OpenPipe);
                    // BeginInvoke queues OpenPipe on the thread pool with no callback and no
                    // EndInvoke. Errors there surface only through OpenPipe's own logging.
                    opDel.BeginInvoke(null, null);

                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.InformationalMessage, "::ExecuterService:CommunicationManager(): serverHost is null. Created the object");
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, "End::ExecuterService:CommunicationManager()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ErrorOccurred, "Error::ExecuterService:CommunicationManager():" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex);
            }
        }

        #endregion

        #region Static Members

        /// <summary>
        /// volatile makes the write of the finished instance visible to threads that read it
        /// without taking the lock in the getter.
        /// </summary>
        private static volatile CommunicationManager instance;
        /// <summary>
        /// Only the getter below locks on this object.
        /// </summary>
        private static object syncRootForCommunicationManagerInstance = new Object();
        /// <summary>
        /// Double-checked locking: the outer null test avoids the lock once the instance exists.
        /// The inner test stops two threads that both saw null from building two hosts on the same
        /// pipe address.
        /// </summary>
        public static CommunicationManager CommunicationManagerInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRootForCommunicationManagerInstance)
                    {
                        if (instance == null)
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.InformationalMessage, "NotificationManager:NotificationManagerInstance:Creating Notification Manager Instance");
                            instance = new CommunicationManager();
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.InformationalMessage, "NotificationManager:NotificationManagerInstance:Created Notification Manager Instance");
                        }
                    }
                }
                return instance;
            }
        }

        #endregion

        #region IClientToServerMessagesServiceContract

        /// <summary>
        /// Executer Service notifies the server pipe of a command execution status
        /// </summary>
        public void NotifyCommandExecutionStatus(bool isSuccess, string guid, string message, string resultFileName)
        {
            // A new factory and channel are made on every call. The channel is closed in finally,
            // and then using disposes the factory.
            using (var factory = new ChannelFactory<IClientToServerMessagesServiceContract>(LocalPipe.Endpoint<IClientToServerMessagesServiceContract>("net.pipe://localhost/Server")))
            {
                var channel = factory.CreateChannel();
                try
                {
                    channel.NotifyCommandExecutionStatus(isSuccess, guid, message, resultFileName);
                }
                catch (EndpointNotFoundException)
                {
                    // A missing endpoint means nothing is listening on the server pipe. It is
                    // replaced by a general exception whose message names the client service to
                    // check.
                    throw new Exception("Server pipe not found. Please check the availability of client service 'IXVEVO.NordaVo.MC.ClientService'.");
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    // Runs after both success and failure. The cast works because WCF channel
                    // proxies implement ICommunicationObject.
                    CloseChannel((ICommunicationObject)channel);
                }
            }
        }

        #endregion

        #region IClientServiceInterfaceCommunicationManager

        /// <summary>
        /// void IClientServiceInterfaceCommunicationManager.NotifyRegistryChange
        /// </summary>
        public void NotifyRegistryChange(string[] args)
        {
            // Only args[1] and args[2] are sent, as the two arguments of the server call, so
            // element 0 is ignored. RunScript passes { "-RC", "Installation_Status", "Installation
            // package failed to execute|0" }, which sends "Installation_Status" and "Installation
            // package failed to execute|0". An array with fewer than three elements raises
            // IndexOutOfRangeException, which reaches the outer catch.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.InformationalMessage, "Begin::ClientServiceInterfaceCommunicationManager:NotifyRegistryChange");

                using (var factory = new ChannelFactory<IClientToServerMessagesServiceContract>(LocalPipe.Endpoint<IClientToServerMessagesServiceContract>("net.pipe://localhost/Server")))
                {
                    var channel = factory.CreateChannel();
                    try
                    {
                        channel.NotifyRegistryChange(args[1], args[2]);

                    }
                    
                    catch (EndpointNotFoundException)
                    {
                        throw new Exception("Server pipe not found. Please check the availability of client service 'IXVEVO.NordaVo.MC.ClientService'.");
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    finally
                    {
                        CloseChannel((ICommunicationObject)channel);
                    }
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.InformationalMessage, "End::ClientServiceInterfaceCommunicationManager:NotifyRegistryChange");           
            }
            catch (Exception exception)
            {
                // Failures are written to the console, logged, handed to the handler and then
                // thrown on to the caller. The incoming operations further down do not throw their
                // failures on in this way.
                Console.WriteLine(exception.Message);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ErrorOccurred, "Error::ClientServiceInterfaceCommunicationManager:NotifyRegistryChange: " + exception.Message);
                NordaVoExceptionAndLogger.HandleException(exception);
                throw exception;
            }

        }
        /// <summary>
        /// void IClientServiceInterfaceCommunicationManager.NotifyStartingExecution
        /// </summary>
        public void NotifyStartingExecution()
        {

          // RunScript calls this right after the installer process starts. It uses the same
          // per-call channel and error path as NotifyRegistryChange.
          try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, "Begin::ClientServiceInterfaceCommunicationManager:NotifyStartingExecution");

                using (var factory = new ChannelFactory<IClientToServerMessagesServiceContract>(LocalPipe.Endpoint<IClientToServerMessagesServiceContract>("net.pipe://localhost/Server")))
                {
                    var channel = factory.CreateChannel();
                    try
                    {
                        channel.NotifyStartingExecution();

                    }
                    catch (EndpointNotFoundException)
                    {
                        throw new Exception("Server pipe not found. Please check the availability of client service 'IXVEVO.NordaVo.MC.ClientService'.");
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    finally
                    {
                        CloseChannel((ICommunicationObject)channel);
                    }
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, "End::ClientServiceInterfaceCommunicationManager:NotifyStartingExecution");           
            }
          catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ErrorOccurred, "Error::ClientServiceInterfaceCommunicationManager:NotifyStartingExecution: " + exception.Message);
                NordaVoExceptionAndLogger.HandleException(exception);
                throw exception;
            }

        }
        #endregion

        #region Private Members

        /// <summary>
        /// Assigned once in the constructor and opened by OpenPipe on a pool thread.
        /// </summary>
        private ServiceHost clientHost = null;

        
        private delegate void OpenPipeDelegate();
        
        /// <summary>
        /// Failures are logged and handled, not thrown, so a failed open leaves the singleton in
        /// place but not listening. The logged time is end minus start in UTC milliseconds.
        /// </summary>
        private void OpenPipe()
        {
            try
            {
                var startTime = DateTime.UtcNow;
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, "Begin::ExecuterService:OpenPipe():BeginTime- " + startTime.ToString());

                // Endpoints must be added before Open, because a ServiceHost rejects new endpoints
                // once it is opened.
                clientHost.AddServiceEndpoint(LocalPipe.Endpoint<IServerToExecuterMessagesServiceContract>("net.pipe://localhost/ExecuterClient"));
                this.clientHost.Open();

                var endTime = DateTime.UtcNow;
                var timeTaken = endTime.Subtract(startTime);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, "End::ExecuterService:OpenPipe():EndTime- " + endTime.ToString() + " Time Taken : " + timeTaken.TotalMilliseconds.ToString());
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ErrorOccurred, "Error::ExecuterService:OpenPipe():" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex);
            }
        }

        /// <summary>
        /// Closes the channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        private void CloseChannel(ICommunicationObject channel)
        {
            // A faulted channel cannot be closed gracefully, so it is aborted. Otherwise Close
            // lets pending work finish. Errors raised while closing are handled and thrown on to
            // the notifying method.
            try
            {
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
            catch (Exception exception)
            {
                NordaVoExceptionAndLogger.HandleException(exception);
                throw;
            }
            finally
            {
                // Abort on a channel that has already closed has no effect, so this step only
                // tears the channel down when Close threw. Dispose then releases the proxy.
                channel.Abort();
                ((IDisposable)channel).Dispose();
                channel = null;
            }

        }
        #endregion

        /// <summary>
        /// void IServerToExecuterMessagesServiceContract.SendStartExecuterServiceNotification
        /// </summary>
        public void SendStartExecuterServiceNotification(string scriptParameters)
        {
            // Returns at once, because RunScript runs on a pool thread. The server neither waits
            // for the installer nor sees its errors, which are reported through the registry and
            // NotifyRegistryChange instead.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, "Begin::ServerToClientMessagesServiceContract:SendStartExecuterServiceNotification()");

                RunScriptDelegate runDel = new RunScriptDelegate(RunScript);
                runDel.BeginInvoke(scriptParameters, null, null);

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, "End::ServerToClientMessagesServiceContract:SendStartExecuterServiceNotification()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ErrorOccurred, "Error::Executer:ServerToClientMessagesServiceContract(string scriptParameters):" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex);
            }

        }
        /// <summary>
        /// void IServerToExecuterMessagesServiceContract.SendExternalCommandToExecute
        /// </summary>
        public void SendExternalCommandToExecute(ExternalCommandExecuterDataContract externalCommandExecuterDataContract)
        {
            // Unlike the install path, this runs the command synchronously on the calling thread.
            // Its exceptions are logged and handled, so the server is not told of failures.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.InformationalMessage, "Begin::ServerToClientMessagesServiceContract:SendExternalCommandToExecute()");

                var externalCommandExecuter = new ExecuteExternalCommand();
                string fileName = externalCommandExecuterDataContract.FileName;
                string commandGuid = externalCommandExecuterDataContract.CommandGuid;
                string parameters = externalCommandExecuterDataContract.Parameters;
                // The invoke type is passed on as its ToString text.
                string commandInvokeType = externalCommandExecuterDataContract.CommandInvokeType.ToString();

                #region  get client session id
                // ExecuteScript always receives the literal "[EMPTY]" as the session name.
                string sessionName = "[EMPTY]";
                #endregion
                externalCommandExecuter.ExecuteScript(fileName, commandGuid, parameters, commandInvokeType, sessionName);

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.InformationalMessage, "End::ServerToClientMessagesServiceContract:SendExternalCommandToExecute()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ErrorOccurred, "Error::Executer:ServerToClientMessagesServiceContract:SendExternalCommandToExecute :" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex);
            }
        }
        /// <summary>
        /// void IServerToExecuterMessagesServiceContract.StartService
        /// </summary>
        public void StartService(string serviceName)
        {
            // Start throws InvalidOperationException if the service cannot be started, for example
            // when it is already running. WaitForStatus throws
            // System.ServiceProcess.TimeoutException if Running is not reached within 30 000 ms.
            // Every failure is logged, handled and thrown on.
            var service = new ServiceController(serviceName);
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, "Start::ServerToClientMessagesServiceContract::StartService()");
                service.Start();
                var timeout = TimeSpan.FromMilliseconds(30000);
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, "End::ServerToClientMessagesServiceContract::StartService()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, "Error::ServerToClientMessagesServiceContract::StartService()");
                NordaVoExceptionAndLogger.HandleException(ex);
                throw ex;
            }
        }
        /// <summary>
        /// void IServerToExecuterMessagesServiceContract.StopService
        /// </summary>
        public void StopService(string serviceName)
        {
            // Mirrors StartService, waiting up to 30 000 ms for the Stopped status.
            var service = new ServiceController(serviceName);
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, "Start::ServerToClientMessagesServiceContract::StopService()");
                service.Stop();
                var timeout = TimeSpan.FromMilliseconds(30000);
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, "End::ServerToClientMessagesServiceContract::StopService()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, "Error::ServerToClientMessagesServiceContract::StopService()");
                NordaVoExceptionAndLogger.HandleException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Lets SendStartExecuterServiceNotification run RunScript through BeginInvoke.
        /// </summary>
        private delegate void RunScriptDelegate(string scriptParam);
        /// <summary>
        /// scriptParameters is treated as the folder that holds the installer. The executable name
        /// is the InstallExeName app setting in lower case, so folder D:\pkg and name Setup.EXE
        /// give D:\pkg\setup.exe.
        /// </summary>
        private void RunScript(string scriptParameters)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, ("Begin::ServerToClientMessagesServiceContract:RunScript(string scriptParameters) " + scriptParameters));
                string exePath = string.Empty;
                string exeName = string.Empty;
                string exeLocation = string.Empty;

                // If the InstallExeName setting is missing, ToLower throws NullReferenceException,
                // which takes the failure path below. A missing DownloadPath setting does the
                // same.
                exeName = ConfigurationManager.AppSettings["InstallExeName"].ToLower();

                exeLocation = scriptParameters;

                exePath = System.IO.Path.Combine(exeLocation, exeName);
                // The allowed root is the AppDomain base directory joined to the upper-cased
                // DownloadPath setting by string concatenation, not by Path.Combine. The
                // containment test is done by ExecuteExternalCommand.IsInsideFolder.
                if (!ExecuteExternalCommand.IsInsideFolder(exePath, AppDomain.CurrentDomain.BaseDirectory + ConfigurationManager.AppSettings["DownloadPath"].ToUpper()))
                {
                    throw new ArgumentException("The installation package must be located inside the download folder.");
                }
                Process p = new Process();
                p.StartInfo.RedirectStandardOutput = false;
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, ("Begin::ServerToClientMessagesServiceContract:RunScript(string scriptParameters)exePath:" + exePath));
                p.StartInfo.FileName = exePath;

                // The same folder is also passed as the only argument, wrapped in double quotes so
                // a path containing spaces stays one argument. For example, D:\my pkg becomes
                // "D:\my pkg".
                scriptParameters = string.Format("\"{0}\"", scriptParameters);

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, ("Begin::ServerToClientMessagesServiceContract:RunScript(string scriptParameters)parameters:" + scriptParameters));
                p.StartInfo.Arguments = scriptParameters;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.CreateNoWindow = true;
                // UseShellExecute must be false for CreateNoWindow to apply and for the file to
                // run directly. No user profile is loaded and no output is captured.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.LoadUserProfile = false;

                // The server hears of the start only after Start succeeds, and then this pool
                // thread blocks until the process exits. The exit code is not read. If
                // NotifyStartingExecution throws, the catch runs before WaitForExit, so failure is
                // recorded while the process keeps running.
                p.Start();
                NotifyStartingExecution();
                p.WaitForExit();

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, "End::ServerToClientMessagesServiceContract:RunScript(string scriptParameters)");

            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ErrorOccurred, "Error::ServerToClientMessagesServiceContract:RunScript(string scriptParameters):Exception occurred while Running exe file:" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex);
                try
                {
                    // Any failure sets both the backup/restore status and the installation status
                    // to their failure values, then reports the installation status change to the
                    // server. Errors in this step are only logged and handled, so the pool thread
                    // ends without throwing.
                    RegistryClass.RegClassInstance.EditFieldValue("Backup_Restore_Status", Backup_Restore_Status.Backup_Completed_Failure.ToString());
                    RegistryClass.RegClassInstance.EditFieldValue("Installation_Status", Installation_Status.Completed_Failure.ToString());
                    string[] arguments = new string[] { "-RC", "Installation_Status", "Installation package failed to execute|0" };
                    this.NotifyRegistryChange(arguments);
                }
                catch(Exception e)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.ErrorOccurred, "Error::ServerToClientMessagesServiceContract:RunScript(string scriptParameters):Exception occurred while Handling exception" + e.Message);
                    NordaVoExceptionAndLogger.HandleException(e);
                }
            }

        }

    }

}
