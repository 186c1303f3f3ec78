/*
 * Runs one of a fixed set of notification-style commands for the management client. The
 * constructor builds an Encryption instance keyed from the EncodeVal app setting. Execute parses
 * the command XML for its Guid and Parameters, publishes a "processing started" balloon, waits
 * five seconds and then branches on the CommandName passed to the constructor. Each branch edits
 * registry fields, resets license and version state, or publishes payloads through the shared
 * NotificationManager instance so that other listeners do the work. Several branches finish by
 * publishing a ProcessCompleted status tagged with the command Guid.
 */
using System;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;
using IXVEVO.NordaVo.ManagementConsole.Client.ConfigManager;
using IXVEVO.NordaVo.ManagementConsole.Client.LicenseManager;
using IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using IXVEVO.NordaVo.ManagementConsole.Security;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;

namespace IXVEVO.NordaVo.ManagementConsole.Client.CommandInterpreter
{
    public class NotificationCommands : Command
    {
        /// <summary>
        /// Created once in the constructor and used only by the UPDATEAUTHKEY branch, which
        /// protects the new key with it before storing it.
        /// </summary>
        Encryption encryption;
        public NotificationCommands(string commandName, string message) : base(commandName, message) {

            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::NotificationCommands:NotificationCommands");
                // Defaults to empty, so without the EncodeVal setting Encryption is still
                // constructed, just with an empty key string.
                string encodingKeyVal = string.Empty;
                if ((System.Configuration.ConfigurationManager.AppSettings["EncodeVal"] != null))
                {
                    encodingKeyVal = System.Configuration.ConfigurationManager.AppSettings["EncodeVal"].ToString();                    
                    // The setting is not used directly as the key; Encryption receives the hash
                    // returned by Security.Common.Hash.
                    encodingKeyVal = Security.Common.Hash(encodingKeyVal);
                }
                encryption = new Encryption(encodingKeyVal);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::NotificationCommands:NotificationCommands()");
            }
            catch (Exception ex)
            {
                // Construction errors are logged with the exception message appended and then
                // passed to the NotifyRethrow policy, which decides whether the caller sees them.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NotificationCommands:NotificationCommands:Exception occurred while intializing in constructor" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.NotifyRethrow);
            }
            
        }

        public override void Execute(string commandXmlString) {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::NotificationCommands:Execute");

                string commandName = string.Empty;
                string commandGuid = string.Empty;
                string commandParameter = string.Empty;

                // XDocument.Parse throws on malformed XML; that exception, like any other here,
                // reaches the outer catch, which logs it and rethrows it.
                XDocument doc = XDocument.Parse(commandXmlString);                
                // Only the first Command element anywhere in the document is read. If there is
                // none, name, Guid and parameter all stay empty, so any status payloads carry an
                // empty Guid.
                XElement commandElement = doc.Descendants(XName.Get("Command")).Select(item => item).FirstOrDefault();
                if (commandElement != null) {
                    // Attribute returns null when the attribute is absent, so a Command element
                    // without Name, Guid or Parameters fails here with a NullReferenceException
                    // instead of falling back to empty.
                    commandName = commandElement.Attribute(XName.Get("Name")).Value.Trim();
                    commandGuid = commandElement.Attribute(XName.Get("Guid")).Value.Trim();
                    commandParameter = commandElement.Attribute(XName.Get("Parameters")).Value.Trim();
                }

                // The start balloon uses the CommandMessage given to the constructor, not data
                // from the XML. It is published before dispatch, so it appears even for names that
                // no case handles.
                BalloonNotificationPayload beginMessage = new BalloonNotificationPayload();
                beginMessage.NotificationType = BalloonPayloadNotificationType.SimpleMessage;
                beginMessage.Message = "Command '" + CommandMessage + "' Processing started.";
                beginMessage.GeneralpanelVisibleTrueFalse = true;
                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<BalloonNotificationPayload>(beginMessage);

                // Blocks the calling thread for five seconds between the start balloon and the
                // command's actual work.
                Thread.Sleep(5000);
                // Dispatch uses the CommandName property set through the constructor; the Name
                // attribute parsed above plays no part. A name with no matching case does nothing
                // beyond the start balloon.
                switch (CommandName) 
                { 
                    case "UPDATEAUTHKEY":
                        string authKey = string.Empty;
                        // An empty parameter leaves authKey empty, so AuthorizationKey is
                        // overwritten with an empty string instead of an encrypted value.
                        if(!string.IsNullOrEmpty(commandParameter.Trim()))
                        {
                            authKey = encryption.Protect(commandParameter);
                        }
                        RegistryClass.RegClassInstance.EditFieldValue("AuthorizationKey", authKey);                        

                        // Completion is reported by Guid so that a listener can match it to the
                        // command that requested it.
                        UpdateCommandStatusPayload updateCommandCompleteMessage = new UpdateCommandStatusPayload();
                        updateCommandCompleteMessage.Guid = commandGuid;
                        updateCommandCompleteMessage.CommandStatus = UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessCompleted;
                        updateCommandCompleteMessage.Message = "Process Completed";
                        NotificationManager.NotificationManager.NotificationManagerInstance.Publish<UpdateCommandStatusPayload>(updateCommandCompleteMessage);
                        break;
                    case "HEARTBEAT":
                        // HEARTBEAT and TASKCHECK do no work here. Each publishes only a
                        // StringValuePayload with an empty value, its own enum value and the
                        // command Guid, and neither publishes a completion status.
                        StringValuePayload heartbeatInitPayLoad = new StringValuePayload();
                        heartbeatInitPayLoad.StringValue = string.Empty;
                        heartbeatInitPayLoad.StringPayloadEnum = StringValuePayloadEnum.RegistrationKeyforHearbeat;
                        heartbeatInitPayLoad.CommandInterpreterGuid = commandGuid;
                        NotificationManager.NotificationManager.NotificationManagerInstance.Publish<StringValuePayload>(heartbeatInitPayLoad);
                        break;
                    case "TASKCHECK":
                        StringValuePayload taskCheckInitPayLoad = new StringValuePayload();
                        taskCheckInitPayLoad.StringValue = string.Empty;
                        taskCheckInitPayLoad.StringPayloadEnum = StringValuePayloadEnum.RegistrationKeyforScheduler;
                        taskCheckInitPayLoad.CommandInterpreterGuid = commandGuid;
                        NotificationManager.NotificationManager.NotificationManagerInstance.Publish<StringValuePayload>(taskCheckInitPayLoad);
                        break;
                    case "UNREGISTER":
                        try
                        {                            
                            // The test is case-insensitive through ToUpper, so "jamUnregister"
                            // also matches. Any other value, including an empty one, takes the
                            // full unregister path below.
                            if (!string.IsNullOrEmpty(commandParameter.Trim()) && commandParameter.Trim().ToUpper() == "JAMUNREGISTER")
                            {
                                // This branch only marks the JAM registration as forcibly removed.
                                // The main registration fields, license state and version info
                                // stay as they are.
                                RegistryClass.RegClassInstance.EditFieldValue("JAMUnRegisteredForceFully", "Y");
                                RegistryClass.RegClassInstance.EditFieldValue("JAMRegistered", "N");

                                // updateCommandCompleteMessage was declared in the UPDATEAUTHKEY
                                // section. All sections of a switch share one scope, so the
                                // variable is assigned here and not declared again.
                                updateCommandCompleteMessage = new UpdateCommandStatusPayload();
                                updateCommandCompleteMessage.Guid = commandGuid;
                                updateCommandCompleteMessage.CommandStatus = UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessCompleted;
                                updateCommandCompleteMessage.Message = "Process Completed";
                                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<UpdateCommandStatusPayload>(updateCommandCompleteMessage);

                            }
                            else
                            {
                                // Full unregistration clears every stored registration and
                                // credential field and resets the heartbeat failure counter to "0"
                                // before the in-memory state is reset.
                                RegistryClass.RegClassInstance.EditFieldValue("Registered", "N");
                                RegistryClass.RegClassInstance.EditFieldValue("RegistrationKey", string.Empty);
                                RegistryClass.RegClassInstance.EditFieldValue("CustomerID", string.Empty);
                                RegistryClass.RegClassInstance.EditFieldValue("InstanceID", string.Empty);
                                RegistryClass.RegClassInstance.EditFieldValue("AuthorizationKey", string.Empty);
                                RegistryClass.RegClassInstance.EditFieldValue("BITSCredential", string.Empty);
                                RegistryClass.RegClassInstance.EditFieldValue("HeartbeatFailureCount", "0");


                                // In-memory license state is reset after the registry writes, so
                                // the listeners notified below see both already cleared.
                                LicenseManager.LicenseManager.LicenseManagerInstance.Reset();
                                LicenseManager.LicenseManager.LicenseManagerInstance.IsRegistered = false;

                                ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail.ClearVersionInfoList(true);

                                // Sent with an empty CommandInterpreterGuid because it is a UI
                                // refresh and not a reply to this command. The completion status
                                // for the command Guid follows it.
                                StringValuePayload updateUIinitMessage = new StringValuePayload();
                                updateUIinitMessage.StringValue = string.Empty;
                                updateUIinitMessage.StringPayloadEnum = StringValuePayloadEnum.UpdateUIisLicensenValid;
                                updateUIinitMessage.CommandInterpreterGuid = string.Empty;
                                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<StringValuePayload>(updateUIinitMessage);

                                updateCommandCompleteMessage = new UpdateCommandStatusPayload();
                                updateCommandCompleteMessage.Guid = commandGuid;
                                updateCommandCompleteMessage.CommandStatus = UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessCompleted;
                                updateCommandCompleteMessage.Message = "Process Completed";
                                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<UpdateCommandStatusPayload>(updateCommandCompleteMessage);
                            }

                        }
                        catch (Exception ex)
                        {
                            // A failure while unregistering is logged and handled by policy. A
                            // ProcessFailed status with the error text is then published for this
                            // Guid.
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Warning, "Exception::Error cooured on Un registering the client with duplex command : " + ex.Message);
                            NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.NotifyRethrow);
                            UpdateCommandStatusPayload errorUpdateCommandCompleteMessage = new UpdateCommandStatusPayload();
                            errorUpdateCommandCompleteMessage.Guid = commandGuid;
                            errorUpdateCommandCompleteMessage.CommandStatus = UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessFailed;
                            errorUpdateCommandCompleteMessage.Message = "Error occurred on Un registering client. Error :" + ex.Message;
                            NotificationManager.NotificationManager.NotificationManagerInstance.Publish<UpdateCommandStatusPayload>(errorUpdateCommandCompleteMessage);
                        }

                        break;
                    case "UPDATEJAMCONFIG":

                        // With an empty parameter nothing is published and no status is reported
                        // for this command.
                        if (!string.IsNullOrEmpty(commandParameter.Trim()))
                        {
                            StringValuePayload jamConfigUpdateMessage = new StringValuePayload();
                            // The trimmed parameter is forwarded unchanged for the NotifyJAMConfig
                            // listener to apply.
                            jamConfigUpdateMessage.StringValue = commandParameter.Trim();
                            jamConfigUpdateMessage.StringPayloadEnum = StringValuePayloadEnum.NotifyJAMConfig;
                            jamConfigUpdateMessage.CommandInterpreterGuid = commandGuid;
                            NotificationManager.NotificationManager.NotificationManagerInstance.Publish<StringValuePayload>(jamConfigUpdateMessage);
                        }


                        break;
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::NotificationCommands:Execute");

            }
            catch (Exception ex)
            {
                // After logging and the NotifyOnly policy, a bare throw rethrows, so the caller
                // still gets the original exception and stack.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NotificationCommands:Execute:" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.NotifyOnly);
                throw;
            }

        }


    }
}
