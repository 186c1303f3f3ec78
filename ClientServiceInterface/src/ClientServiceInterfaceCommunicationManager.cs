/*
 * Relays the console's notifications over WCF named pipes to the local client service and, for
 * tray-invoked commands, to a pipe for each tray session. Each public method builds a short-lived
 * ChannelFactory and proxy and makes one call. It then releases the proxy through CloseChannel
 * before the factory's using block disposes it. When the server pipe is missing, the upload path
 * and the STANDALONE/SYSTEMTRAY command-status path publish a payload through the in-process
 * NotificationManager instead of failing. The class is a lazily created singleton reached through
 * CommunicationManagerInstance and holds no other state, so the calls do not depend on one
 * another's order.
 */
using System;

namespace IXVEVO.NordaVo.ManagementConsole.ClientServiceInterface
{
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.Xml;
    using System.Xml.Linq;
    using Client.Common;
    using Client.CommunicationManagerContract.ServiceContracts;
    using Client.CommunicationManagerContract;
    using ExceptionAndLogging;

    /// <summary>
    /// The reentrant, single-instance ServiceBehavior settings take effect only when this type is
    /// hosted as a WCF service; the methods below create client channels.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, InstanceContextMode = InstanceContextMode.Single)]//Change concurrency mode to Reentrant
    public class ClientServiceInterfaceCommunicationManager
    {
        /// <summary>
        /// volatile makes the double-checked read in CommunicationManagerInstance see an instance
        /// that another thread has fully constructed.
        /// </summary>
        private static volatile ClientServiceInterfaceCommunicationManager instance;

        /// <summary>
        /// lock object for thread safe communication manager instance creation.
        /// </summary>
        private static object syncRootForCommunicationManagerInstance = new object();

        /// <summary>
        /// The constructor is private, so instances come only from CommunicationManagerInstance.
        /// </summary>
        private ClientServiceInterfaceCommunicationManager()
        {
        }

        /// <summary>
        /// Get this singleton instance
        /// </summary>
        public static ClientServiceInterfaceCommunicationManager CommunicationManagerInstance
        {
            get
            {
                // The first check skips the lock once the instance exists; the second, under the
                // lock, stops two threads that both saw null from each creating an instance.
                if (instance == null)
                {
                    lock (syncRootForCommunicationManagerInstance)
                    {
                        if (instance == null)
                        {
                            instance = new ClientServiceInterfaceCommunicationManager();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Registry change notification to service.
        /// </summary>
        /// <param name="args">args[1]= registry name, args[2]= registry value</param>
        public void NotifyRegistryChange(string[] args)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Begin::ClientServiceInterfaceCommunicationManager:NotifyRegistryChange");
                // The factory and proxy live only for this call, and the using block disposes the
                // factory after the finally below has closed the proxy.
                using (var pipeFactory = new ChannelFactory<IClientToServerMessagesServiceContract>(LocalPipe.Endpoint<IClientToServerMessagesServiceContract>("net.pipe://localhost/Server")))
                {
                    var pipeProxy = pipeFactory.CreateChannel();
                    try
                    {
                        // args[1] and args[2] are the registry name and value, which Main has
                        // already filtered and whitelisted.
                        pipeProxy.NotifyRegistryChange(args[1], args[2]);
                    }
                    catch (EndpointNotFoundException)
                    {
                        // A missing server pipe is turned into a plain Exception with a readable
                        // message, which the outer catch prints and logs.
                        throw new Exception("Server pipe not found. Please check the availability of client service 'IXVEVO.NordaVo.MC.ClientService'.");
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    finally
                    {
                        CloseChannel((ICommunicationObject)pipeProxy);
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "End::ClientServiceInterfaceCommunicationManager:NotifyRegistryChange");
            }
            catch (Exception ex)
            {
                // A failure is printed, logged and passed to HandleException, and then, if that
                // call returns, rethrown to the caller.
                Console.WriteLine(ex.Message);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::ClientServiceInterfaceCommunicationManager:NotifyRegistryChange: " + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.Throw);
                throw ex;
            }
        }

        /// <summary>
        /// Notify success or failure of command.
        /// For standalone and system tray invocations the content of the result file, if present, is sent along
        /// and the system tray is informed of the command status.
        /// </summary>
        /// <param name="args">args[1]= status, args[2]= command GUID, args[3]= message, args[4]= result filename, args[5]= invoke type, args[6]= session id</param>
        public void NotifyCommandExecutionStatus(string[] args)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Begin::ClientServiceInterfaceCommunicationManager:NotifyCommandExecutionStatus");
                // Only "1" counts as success, and Main has already limited the status to "0" or
                // "1".
                bool isSuccess = args[1].Trim() == ("1") ? true : false;
                string guid = args[2].Trim();
                string message = args[3].Trim();
                string resultFileName = args[4].Trim();
                string invokeType = args[5].Trim();
                string sessionId = args[6].Trim();
                //Command Result Handling
                if (invokeType.ToUpper() == CommandInvokeType.COMMAND.ToString())
                {
                    // COMMAND results are forwarded to the client service as given, and the result
                    // file is neither read nor checked here.
                    using (var pipeFactory = new ChannelFactory<IClientToServerMessagesServiceContract>(LocalPipe.Endpoint<IClientToServerMessagesServiceContract>("net.pipe://localhost/Server")))
                    {
                        var pipeProxy = pipeFactory.CreateChannel();
                        try
                        {
                            pipeProxy.NotifyCommandExecutionStatus(isSuccess, guid, message, resultFileName);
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
                            CloseChannel((ICommunicationObject)pipeProxy);
                        }
                    }
                }
                else if (invokeType.ToUpper() == CommandInvokeType.SYSTEMTRAY.ToString() || invokeType.ToUpper() == CommandInvokeType.STANDALONE.ToString())
                {
                    string jsonCommandResults = string.Empty;
                    // The configured folder is upper-cased and appended directly to the base
                    // directory, so base C:\App\ and setting "cmds" give
                    // C:\App\CMDS\CommandResults\ for result files; if the setting is missing,
                    // ToUpper throws and the outer catch handles it.
                    string cmdLibs = ConfigurationManager.AppSettings["CommandLibraryPath"].ToUpper();
                    string strBaseCorePath = AppDomain.CurrentDomain.BaseDirectory + cmdLibs;
                    string strResultFilePath = string.Empty;
                    string commandId = string.Empty;
                    string commandName = string.Empty;
                    //Populate result file
                    strResultFilePath = strBaseCorePath + (@"\CommandResults\") + resultFileName;
                    // A blank name or a missing file leaves commandName and the result text empty,
                    // but the status is still sent below.
                    if (!string.IsNullOrEmpty(resultFileName.Trim()) && File.Exists(strResultFilePath))
                    {
                        XDocument doc;
                        // DTDs are ignored and no resolver is set, so the reader fetches no
                        // external entities; nodes that hold only whitespace are dropped.
                        using (XmlReader reader = XmlReader.Create(strResultFilePath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null, IgnoreWhitespace = true }))
                        {
                            doc = XDocument.Load(reader);
                        }
                        // The first Results element at any depth is taken; if there is none, or
                        // either attribute is absent, the dereference below throws into the outer
                        // catch.
                        XElement resultsElement = doc.Descendants("Results").Select(item => item).FirstOrDefault();
                        commandId = resultsElement.Attribute("CommandId").Value;
                        commandName = resultsElement.Attribute("CommandName").Value;
                        // The XML is attached only when the file's CommandId equals the GUID
                        // passed in; a file from a different command still supplies its command
                        // name but no XML.
                        if (commandId.Trim() == guid.Trim())
                        {
                            // This holds the whole document's XML text with CRLF pairs removed, so
                            // it travels as one line.
                            jsonCommandResults = doc.ToString().Trim().Replace("\r\n", string.Empty);
                        }
                    }
                    //Process the result file
                    if (RegistryClass.RegClassInstance.GetRegistryFieldValue("Registered").Trim().ToUpper() == ("Y"))
                    {
                        using (var pipeFactory = new ChannelFactory<IClientToServerMessagesServiceContract>(LocalPipe.Endpoint<IClientToServerMessagesServiceContract>("net.pipe://localhost/Server")))
                        {
                            var pipeProxy = pipeFactory.CreateChannel();
                            try
                            {
                                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Info::ClientServiceInterfaceCommunicationManager:NotifyCommandExecutionStatus : Sending status to server through client service. Params >>> isSuccess :" + isSuccess + ", guid :" + guid + ", message :" + message + ", resultFileName :" + resultFileName);
                                // The pipe call carries only the status fields, not the result
                                // text read above.
                                pipeProxy.NotifyCommandExecutionStatus(isSuccess, guid, message, resultFileName);
                            }
                            catch (EndpointNotFoundException)
                            {
                                // With the client service unreachable, the status is published
                                // in-process instead; only the payload kind and, when present, the
                                // result XML are set, and StringValue is left empty.
                                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Info::ClientServiceInterfaceCommunicationManager:NotifyCommandExecutionStatus : Client service not found. Sending status to server from interface. Params >>> isSuccess :" + isSuccess + ", guid :" + guid + ", message :" + message + ", resultFileName :" + resultFileName);
                                var notificationManagerInstance = Client.NotificationManager.NotificationManager.NotificationManagerInstance;
                                var controllerInstance = Client.Controller.Controller.ControllerInstance;
                                Client.Common.NotificationPayLoad.StringValuePayload notificationPayload = new Client.Common.NotificationPayLoad.StringValuePayload();
                                notificationPayload.StringPayloadEnum = Client.Common.NotificationPayLoad.StringValuePayloadEnum.NOTIFY_COMMAND_EXECUTIONSTATUS_ASYNC;
                                notificationPayload.StringValue = string.Empty;
                                if (!string.IsNullOrEmpty(jsonCommandResults))
                                {
                                    notificationPayload.CommandResultXmlString = jsonCommandResults;
                                }
                                Client.NotificationManager.NotificationManager.NotificationManagerInstance.Publish(notificationPayload);
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                            finally
                            {
                                CloseChannel((ICommunicationObject)pipeProxy);
                            }
                        }
                    }
                    //Invoking from system tray will return comandstatus and command execution results to the system tray.
                    if (invokeType.ToUpper() == CommandInvokeType.SYSTEMTRAY.ToString())
                    {
                        // Tray notifications always report error code 0, whatever isSuccess holds,
                        // and use the command name read from the result file, which is empty when
                        // no file was read.
                        SendCommandStatusToTray(0, commandName, CommandInvokeType.SYSTEMTRAY, jsonCommandResults, sessionId);
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "End::ClientServiceInterfaceCommunicationManager:NotifyCommandExecutionStatus");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::ClientServiceInterfaceCommunicationManager:NotifyCommandExecutionStatus: " + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.Throw);
                throw ex;
            }
        }

        /// <summary>
        /// This api is for upload installation file to server
        /// </summary>
        /// <param name="fullyQualifiedFile">file to upload</param>
        public void NotifyUploadfile(string fullyQualifiedFile)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Begin::ClientServiceInterfaceCommunicationManager:NotifySendLogfile");
                // This uses the same pipe setup as the other notifications, and Main has only
                // trimmed and filtered the file name.
                using (var pipeFactory = new ChannelFactory<IClientToServerMessagesServiceContract>(LocalPipe.Endpoint<IClientToServerMessagesServiceContract>("net.pipe://localhost/Server")))
                {
                    var pipeProxy = pipeFactory.CreateChannel();
                    try
                    {
                        pipeProxy.NotifyUploadfile(fullyQualifiedFile);
                    }
                    catch (EndpointNotFoundException)
                    {
                        // When the client service pipe is absent, the upload request is published
                        // in-process as NotifyToSendInstallationLog with the file name, and no
                        // error reaches the caller.
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Info::ClientServiceInterfaceCommunicationManager:NotifySendLogfile : Client service not found. uploading file to server from interface.");
                        var notificationManagerInstance = Client.NotificationManager.NotificationManager.NotificationManagerInstance;
                        var controllerInstance = Client.Controller.Controller.ControllerInstance;
                        Client.Common.NotificationPayLoad.StringValuePayload notificationPayload = new Client.Common.NotificationPayLoad.StringValuePayload();
                        notificationPayload.StringPayloadEnum = Client.Common.NotificationPayLoad.StringValuePayloadEnum.NotifyToSendInstallationLog;
                        notificationPayload.StringValue = fullyQualifiedFile;
                        Client.NotificationManager.NotificationManager.NotificationManagerInstance.Publish(notificationPayload);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    finally
                    {
                        CloseChannel((ICommunicationObject)pipeProxy);
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Begin::ClientServiceInterfaceCommunicationManager:NotifySendLogfile");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::ClientServiceInterfaceCommunicationManager:NotifySendLogfile: " + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.Throw);
                throw ex;
            }
        }

        /// <summary>
        /// Send command status and result to system tray.
        /// </summary>
        public void SendCommandStatusToTray(int errorCode, string commandName, CommandInvokeType commandInvokeType, string commandResultXML, string sessionId)
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Begin::ClientServiceInterfaceCommunicationManager:SendCommandStatusToTray");
            //Don't send any status to system tray for software only installation.
            bool isSwOnlyInstall = false;
            // Only the exact value "1" after trimming marks a software-only install, and in that
            // case nothing is sent to the tray; this method has no outer try, so a failure here
            // reaches the caller.
            isSwOnlyInstall = RegistryClass.RegClassInstance.GetRegistryFieldValue("InstallTypeSWOnly").ToUpper().Trim() == "1" ? true : false;
            if (!isSwOnlyInstall)
            {
                // An empty or all-whitespace session id skips the call without logging.
                if (!string.IsNullOrEmpty(sessionId.Trim()))
                {
                    using (var pipeFactory = new ChannelFactory<IServerToClientMessagesServiceContract>(LocalPipe.Endpoint<IServerToClientMessagesServiceContract>("net.pipe://localhost/Client" + sessionId)))
                    {
                        var pipeProxy = pipeFactory.CreateChannel();
                        try
                        {
                            pipeProxy.NotifyCommandExecutionStatusToTray(errorCode, commandName, CommandInvokeType.SYSTEMTRAY, commandResultXML);
                        }
                        catch (EndpointNotFoundException ex)
                        {
                            // A tray that is not listening is only logged, which leaves the status
                            // already sent to the server unaffected.
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::ClientServiceInterfaceCommunicationManager:SendCommandStatusToTray:ClientId : " + sessionId + ":" + ex.Message);
                        }
                        catch (Exception ex)
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::ClientServiceInterfaceCommunicationManager:SendCommandStatusToTray:ClientId : " + sessionId + ":" + ex.Message);
                            // Any other failure goes to HandleException with the Throw policy, and
                            // whether that call rethrows decides if the caller sees it.
                            NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.Throw);
                        }
                        finally
                        {
                            CloseChannel((ICommunicationObject)pipeProxy);
                        }
                    }
                }
            }
            else
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Info::ClientServiceInterfaceCommunicationManager:SendCommandStatusToTray: Software Only Install. Skip from sending message to system tray.");
            }
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "End::ClientServiceInterfaceCommunicationManager:SendCommandStatusToTray");
        }

        /// <summary>
        /// To close communication channel.
        /// </summary>
        /// <param name="channel">channel to close</param>
        private void CloseChannel(ICommunicationObject channel)
        {
            try
            {
                // Close is attempted only on an opened channel; any other state goes straight to
                // the finally block.
                if (channel.State == CommunicationState.Opened)
                {
                    if (channel.State == CommunicationState.Faulted)
                        channel.Abort();
                    else
                        channel.Close();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The channel is always aborted and disposed here, even after a successful Close,
                // where Abort has no further effect.
                channel.Abort();
                ((IDisposable)channel).Dispose();
                // This clears only the local parameter, and the caller's variable still refers to
                // the disposed proxy.
                channel = null;
            }
        }
    }
}
