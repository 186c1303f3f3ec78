/*
 * Keeps a persistent XML queue of commands received from the server and moves each one through the
 * states of CommandStatus, reporting each change through the notification manager. Commands arrive
 * as StringValuePayload events in AddQueueElement, status changes arrive as
 * UpdateCommandStatusPayload events, and a periodic timer runs the two pick methods. The queue and
 * library documents are static and shared; most methods that change the queue reload it from disk,
 * edit it, renumber Ids with ReArrangeId and save it, all under syncRootForXDocCommandQueue. With
 * a user logged in, one command at a time is offered for user action; without one, queued commands
 * are accepted directly. Accepted commands then run one at a time in Id order, unless the registry
 * reports an installation pending or in progress and the command is not marked forced.
 */
using IXVEVO.NordaVo.ManagementConsole.Client.Common;

using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Timers;
using System.Threading;
using System.Configuration;
using System.Collections.Generic;

using Microsoft.Practices.Prism.Events;

using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;
using IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager;

using Timer = System.Timers.Timer;

namespace IXVEVO.NordaVo.ManagementConsole.Client.CommandInterpreter
{
    using NotificationManager = IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager.NotificationManager;

    /// <summary>
    /// This is the Singleton class for the Command Queue.
    /// </summary>
    public class CommandQueue
    {
        #region MemberData
        /// <summary>
        /// Underlying Command queue object instance.
        /// </summary>
        private static volatile CommandQueue instance;

        /// <summary>
        /// Full path of CommandQueue.xml under the configured library folder, set once in the
        /// constructor. LoadCommandQueueXml and SaveCommandQueueXml read and write only this file.
        /// </summary>
        private string commandQueueXMLPath = string.Empty;

        /// <summary>
        /// In-memory copy of the queue file, shared by every caller. LoadCommandQueueXml replaces
        /// this object with a fresh parse from disk, so any edit that was not saved is lost on the
        /// next load. For that reason every change in this class ends with a save, made either by
        /// ReArrangeId or by the caller.
        /// </summary>
        private static XDocument xmlDocCommandQueue;

        /// <summary>
        /// Command definitions loaded once in the constructor from CommandLibrary.xml. It stays
        /// null when that file does not exist. GetCommandMessage and GetAllAssyncCommands test for
        /// null; the other lookups in this class query it directly.
        /// </summary>
        private static XDocument xmlDocCommandLibrary;

        /// <summary>
        /// Periodic timer whose ticks reload the queue and run the pick logic. Its interval comes
        /// from the CommandQueuePickTimeInSeconds setting.
        /// </summary>
        private Timer commandPickTimer;
        #endregion        

        #region Locking Resources
        /// <summary>
        /// Used for synchronizing the singleton instance. Used in double-check master lock writing.
        /// </summary>
        private static object syncRootForCommandQueueInstance = new object();

        /// <summary>
        /// Used for synchronizing the Command queue instance. Used in double-check master lock writing.
        /// </summary>
        private static object syncRootForXDocCommandQueue = new object();
        #endregion

        #region Enums
        /// <summary>
        /// Queue states as stored, in integer form, in each command's Status attribute. InQueue is
        /// 1 and each following member is one higher: CommandPicked 2, CommandAccepted 3,
        /// CommandCancelled 4, InProcess 5, ProcessCompleted 6, ProcessFailed 7 and ProcessTimedOut
        /// 8. Renumbering these members would make entries already saved in the queue file read as
        /// different states.
        /// </summary>
        public enum CommandStatus : int
        {
            InQueue = 1,
            CommandPicked,
            CommandAccepted,
            CommandCancelled,
            InProcess,
            ProcessCompleted,
            ProcessFailed,
            ProcessTimedOut,
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandQueue"/> class.
        /// </summary>
        private CommandQueue()
        {
            // Runs once, from CommandQueueInstance while its lock is held. Any failure is logged
            // and rethrown, so no instance is stored and the next read of CommandQueueInstance
            // tries construction again.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "Begin::CommandQueue:CommandQueue()");
                // The setting is upper-cased and appended straight to the application base
                // directory, so it is read as relative to that directory. For example, a setting
                // of Commands puts the library at the base directory followed by
                // COMMANDS\CommandLibrary.xml.
                string relativePath = ConfigurationManager.AppSettings["CommandLibraryPath"].ToUpper();
                string trunkPath = AppDomain.CurrentDomain.BaseDirectory + relativePath;
                string commandLibraryXMLPath = trunkPath + @"\CommandLibrary.xml";
                // A missing library is not treated as an error here; xmlDocCommandLibrary just
                // stays null.
                if (File.Exists(commandLibraryXMLPath))
                {
                    xmlDocCommandLibrary = XDocument.Load(commandLibraryXMLPath);
                }
                trunkPath += @"\CommandQueue.xml";
                commandQueueXMLPath = trunkPath;
                // Loads the queue before any subscription can deliver a command. If the queue file
                // is absent, an empty one is created first.
                LoadCommandQueueXml();

                // Unsubscribe existing subscription
                NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(this.AddQueueElement);

                // Subscribe to the commands
                NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(this.AddQueueElement, ThreadOption.BackgroundThread, false, payload => payload.StringPayloadEnum == StringValuePayloadEnum.NotifyToCommandInterpreter);

                // Unsubscribe existing subscription
                NotificationManager.NotificationManagerInstance.Unsubscribe<UpdateCommandStatusPayload>(this.UpdateCommandStatusQueue);

                // Subscribe to the command status
                NotificationManager.NotificationManagerInstance.Subscribe<UpdateCommandStatusPayload>(this.UpdateCommandStatusQueue, ThreadOption.BackgroundThread, false, null);

                // The unsubscribe-then-subscribe pairs above keep each handler registered exactly
                // once, and the filter lets AddQueueElement see only NotifyToCommandInterpreter
                // payloads. Reading these two singleton properties makes sure both instances exist
                // before the first timer tick.
                var commandInterpreterInstance = CommandInterpreter.CommandInterpreterInstance;
                var interpreterUtilityInstance = InterpreterUtility.InterpreterUtilityInstance;
                // The timer starts last, so its first tick finds the queue path set and the
                // library already loaded.
                InitCommandPickTimer();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "End::CommandQueue:CommandQueue()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::CommandQueue:CommandQueue():Exception occurred while intializing in constructor" + ex.Message);
                throw;
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets the CommandQueue singleton instance.
        /// </summary>
        public static CommandQueue CommandQueueInstance
        {
            get
            {
                // Double-checked locking. The volatile field lets this unlocked test see a fully
                // built instance. The second test inside the lock stops two threads that both saw
                // null from each building their own instance.
                if (instance == null)
                {
                    bool lockTaken = false;

                    try
                    {
                        // This overload of Monitor.Enter sets lockTaken only when the lock is
                        // really acquired, so the finally block releases only a lock that was
                        // taken.
                        Monitor.Enter(syncRootForCommandQueueInstance, ref lockTaken);

                        if (instance == null)
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Informational, "CommandQueue:CommandQueueInstance:Creating new CommandQueue Instance");
                            instance = new CommandQueue();
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Informational, "CommandQueue:CommandQueueInstance:Created new CommandQueue Instance successfully");
                        }
                    }
                    finally
                    {
                        if (lockTaken) { Monitor.Exit(syncRootForCommandQueueInstance); }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Exposes the shared queue document. LoadCommandQueueXml replaces this object, so a
        /// reference a caller keeps can be an older document than the one later edits go to.
        /// </summary>
        public static XDocument XmlDocCommandQueue
        {
            get
            {
                return xmlDocCommandQueue;
            }
        }

        /// <summary>
        /// Exposes the library document, or null when CommandLibrary.xml was missing at
        /// construction.
        /// </summary>
        public static XDocument XmlDocCommandLibrary
        {
            get
            {
                return xmlDocCommandLibrary;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Adds the command queue element.
        /// </summary>
        /// <param name="commandPayLoad">The command pay load.</param>
        public void AddQueueElement(StringValuePayload commandPayLoad)
        {
            // Handler for NotifyToCommandInterpreter payloads, run on a background thread. The
            // lock is entered only if this thread does not already hold it, and lockTaken records
            // that. Only the frame that entered the monitor leaves it in the finally block, while
            // the nested calls below run under the same hold.
            bool lockTaken = false;

            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "Begin::CommandQueue:AddQueueElement()");
                if (!Monitor.IsEntered(syncRootForXDocCommandQueue))
                {
                    Monitor.Enter(syncRootForXDocCommandQueue);
                    lockTaken = true;
                }

                // The queue is reloaded and renumbered first, so the highest Id read below
                // reflects the saved file with Ids already packed as 1 to n.
                LoadCommandQueueXml();
                ReArrangeId();
                int lastMaxId = 0;
                // The new Id is one above the highest existing Id. With Ids 1, 2 and 3 after
                // renumbering, the new command gets 4; with an empty queue it gets 1. Every Id
                // must parse as an integer, or int.Parse throws and the catch handles it before
                // anything is added.
                var commands = xmlDocCommandQueue.Descendants("Command").Select(item => item).ToList();
                if (commands.Count() > 0)
                {
                    var listOfIds = commands.Select(it => int.Parse(it.Attribute("Id").Value)).ToList();
                    lastMaxId = listOfIds.Max();
                }
                else
                {
                    lastMaxId = 0;
                }
                // The payload text must be an XML document with at least one Command element, and
                // only the first one is used. Name, UniqueId, Guid and Parameters must all be
                // present. IsCommandForced may be absent, and then it becomes an empty string.
                XDocument tempCommandXml = XDocument.Parse(commandPayLoad.StringValue.Trim());
                var currentCommandElement = tempCommandXml.Descendants("Command").Select(item => item).FirstOrDefault();
                string currentCommandName = currentCommandElement.Attribute("Name").Value;
                string uniqueId = currentCommandElement.Attribute("UniqueId").Value;
                string guid = currentCommandElement.Attribute("Guid").Value;
                string paraMeters = currentCommandElement.Attribute("Parameters").Value;
                string isCommandForced = currentCommandElement.Attribute("IsCommandForced") == null ? string.Empty : currentCommandElement.Attribute("IsCommandForced").Value;
                // The new entry goes under the first Commands element of the queue document.
                var commandsNode = xmlDocCommandQueue.Descendants("Commands").Select(item => item).FirstOrDefault();
                // Status 1 is InQueue. The queued time is written with the en-US culture, the same
                // culture used later to parse time attributes. Every other time attribute starts
                // empty and is filled when its state is reached.
                XElement newCommandElement = new XElement("Command",
                    new XAttribute("Id", (lastMaxId + 1).ToString()),
                    new XAttribute("UniqueId", uniqueId),
                    new XAttribute("Guid", guid),
                    new XAttribute("Parameters", paraMeters),
                    new XAttribute("Name", currentCommandName.ToString()),
                    new XAttribute("Status", 1),
                    new XAttribute("CommandQueuedUTCTime", DateTime.UtcNow.ToString(new System.Globalization.CultureInfo("en-US")).ToString()),
                    new XAttribute("CommandPickedUTCTime", string.Empty),
                    new XAttribute("CommandAcceptedUTCTime", string.Empty),
                    new XAttribute("CommandCancelledUTCTime", string.Empty),
                    new XAttribute("ProcessStartUTCTime", string.Empty),
                    new XAttribute("ProcessCompletedUTCTime", string.Empty),
                    new XAttribute("ProcessFailedUTCTime", string.Empty),
                    new XAttribute("ProcessTimedOutUTCTime", string.Empty),
                    new XAttribute("Message", "Waiting in Queue"),
                    new XAttribute("IsCommandForced", isCommandForced));
                commandsNode.Add(newCommandElement);
                // The entry is saved before the server is told it is queued.
                SaveCommandQueueXml();
                XDocument commandXml = null;
                // Builds the document sent to the server from the queue entry with this Guid, then
                // strips CR-LF pairs from its text before publishing it as
                // NotifyToCommandStatusToServer.
                commandXml = InterpreterUtility.InterpreterUtilityInstance.GetXmlWithUniqueElement(xmlDocCommandQueue, guid);

                StringValuePayload stringValuePayLoad = new StringValuePayload();
                stringValuePayLoad.StringPayloadEnum = StringValuePayloadEnum.NotifyToCommandStatusToServer;
                stringValuePayLoad.StringValue = commandXml.ToString().Trim().Replace("\r\n", string.Empty);
                NotificationManager.NotificationManagerInstance.Publish(stringValuePayLoad);

                // Installation_Status is read from the registry for every incoming command.
                // Because && binds tighter than ||, the test is (not pending and not in progress)
                // or forced. For example, a status of InProgress with IsCommandForced set to 1
                // still proceeds, while InProgress with an empty flag is cancelled below.
                string status = RegistryClass.RegClassInstance.GetRegistryFieldValue("Installation_Status").Trim();
                if (status != Common.Installation_Status.Installation_Pending.ToString() && status != Common.Installation_Status.InProgress.ToString()
                    || (!string.IsNullOrWhiteSpace(isCommandForced) && isCommandForced == "1"))
                {
                    // Proceeding does not start this command directly. It only runs the pick
                    // logic, which chooses a command depending on what else is queued and whether
                    // a user is logged in.
                    this.PickQueuedCommandForUserAction();
                }
                else
                {
                    string cancelledMessage = string.Empty;
                    string culprit = string.Empty;

                    string currentCommand = newCommandElement.Attribute("Name").Value.Trim();
                    // culprit completes the rejection text, which ends with "rejected as an
                    // installation is pending." or "... is in progress.".
                    if (status == Common.Installation_Status.Installation_Pending.ToString())
                    {
                        culprit = "pending";
                    }
                    else
                    {
                        culprit = "in progress";
                    }

                    var cmdInCommandLibrary = (from q in xmlDocCommandLibrary.Descendants("Command") where q.Attribute("Name").Value == currentCommand select q).Select(command => command).FirstOrDefault();
                    // A command whose name is not in the library fails, is reported and leaves
                    // the queue, as the interpreter fails it.
                    if (cmdInCommandLibrary == null)
                    {
                        UpdateCommandStatusQueue(guid, CommandStatus.ProcessFailed, "Command not found in library.", string.Empty);
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "End::CommandQueue:AddQueueElement()");
                        return;
                    }
                    // The library's Message attribute supplies the readable name shown to the
                    // user. A library Message of Restart gives the text: Command 'Restart' from
                    // server rejected as an installation is pending.
                    string commandLibraryMessage = cmdInCommandLibrary.Attribute("Message").Value.Trim();

                    cancelledMessage = "Command '" + commandLibraryMessage + "' from server rejected as an installation is " + culprit + ".";
                    // The entry is found again by Guid and marked CommandCancelled (status 4) with
                    // its cancellation time. ReArrangeId saves it when it renumbers; when no Id
                    // moved, it returns false and the explicit save writes the change.
                    var queuedCommand = xmlDocCommandQueue.Descendants("Command").Where(o => o.Attribute("Guid").Value == guid).Select(item => item).FirstOrDefault();
                    queuedCommand.Attribute("Status").Value = ((int)CommandStatus.CommandCancelled).ToString();
                    queuedCommand.Attribute("Message").Value = cancelledMessage;
                    queuedCommand.Attribute("CommandCancelledUTCTime").Value = DateTime.UtcNow.ToString(new System.Globalization.CultureInfo("en-US")).ToString();

                    bool isReArranged = ReArrangeId();

                    if (!isReArranged)
                    {
                        SaveCommandQueueXml();
                    }

                    // The user sees the rejection before the server is told.
                    BalloonNotificationPayload bNotification = new BalloonNotificationPayload();
                    bNotification.NotificationType = BalloonPayloadNotificationType.Information;
                    bNotification.Message = cancelledMessage;
                    bNotification.GeneralpanelVisibleTrueFalse = true;
                    NotificationManager.NotificationManagerInstance.Publish(bNotification);

                    // The five-second wait keeps this background thread, and the queue lock it
                    // holds, blocked before UpdateCommandStatusToServer reports the cancelled
                    // entry and removes it from the queue.
                    System.Threading.Thread.Sleep(5000);
                    this.UpdateCommandStatusToServer(guid, string.Empty);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "End::CommandQueue:AddQueueElement()");
            }
            catch (Exception ex)
            {
                // Failures are logged, shown as an error balloon and passed to the exception
                // policy, but not rethrown here, so a malformed command payload does not propagate
                // back to the event publisher.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::CommandQueue:AddQueueElement():" + ex.Message);
                BalloonNotificationPayload payload = new BalloonNotificationPayload();
                payload.NotificationType = BalloonPayloadNotificationType.Error;
                payload.Message = "Error occurred while receiving command from server.";
                payload.GeneralpanelVisibleTrueFalse = true;
                NotificationManager.NotificationManagerInstance.Publish(payload);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.DefaultPolicy);
            }
            finally
            {
                // The lock is released only if this frame took it. A call made while the caller
                // already held it leaves the release to that caller.
                if (Monitor.IsEntered(syncRootForXDocCommandQueue))
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncRootForXDocCommandQueue);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the queue element.
        /// </summary>
        /// <param name="guid">The unique identifier.</param>
        public void RemoveQueueElement(string guid)
        {
            // Deletes the first queue entry with the given Guid, renumbers the rest and saves. An
            // unknown Guid changes nothing. Errors are logged and rethrown to the caller.
            bool lockTaken = false;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "Begin::CommandQueue:RemoveQueueElement()");
                guid = guid.Trim();
                if (!Monitor.IsEntered(syncRootForXDocCommandQueue))
                {
                    Monitor.Enter(syncRootForXDocCommandQueue);
                    lockTaken = true;
                }

                // The removal is applied to a fresh load of the saved file, so in-memory edits
                // that were not saved are discarded here.
                LoadCommandQueueXml();
                var xCommand = xmlDocCommandQueue.Descendants("Command").Where(o => o.Attribute("Guid").Value == guid).Select(item => item).FirstOrDefault();
                if (xCommand != null)
                {
                    xCommand.Remove();
                    // Removing from the middle leaves a gap. For example, Ids 1, 2 and 3 with 2
                    // removed become 1 and 3, which ReArrangeId renumbers to 1 and 2 and saves.
                    // When no Id moves, it returns false and the explicit save writes the removal.
                    bool isReArranged = ReArrangeId();

                    if (!isReArranged)
                    {
                        SaveCommandQueueXml();
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "Begin::CommandQueue:RemoveQueueElement()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::CommandQueue:RemoveQueueElement():" + ex.Message);
                throw;
            }
            finally
            {
                if (Monitor.IsEntered(syncRootForXDocCommandQueue))
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncRootForXDocCommandQueue);
                    }
                }
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Updates the command status queue.
        /// </summary>
        /// <param name="guid">The unique identifier.</param>
        /// <param name="commandStatus">The command status.</param>
        /// <param name="message">The message.</param>
        /// <param name="resultFileName">Name of the result file.</param>
        private void UpdateCommandStatusQueue(string guid, CommandStatus commandStatus, string message, string resultFileName)
        {
            // Central state transition. It records the new status, message and time on the entry
            // with this Guid and saves, then runs the follow-up for that state: reporting to the
            // server, removing finished entries and picking the next command. It is called both
            // from the payload handler and from inside the pick methods, which already hold the
            // queue lock, so those nested calls run under the same hold.
            bool lockTaken = false;

            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "Begin::CommandQueue:UpdateCommandStatus(). Params >>"
                    + "  guid : " + guid
                    + ", commandStatus : " + commandStatus
                    + ", message : " + message
                    + ", resultFileName: " + resultFileName);
                // guid must not be null. A null or empty message becomes an empty string.
                guid = guid.Trim();
                if (!string.IsNullOrEmpty(message))
                {
                    message = message.Trim();
                }
                else
                {
                    message = string.Empty;
                }

                if (!Monitor.IsEntered(syncRootForXDocCommandQueue))
                {
                    Monitor.Enter(syncRootForXDocCommandQueue);
                    lockTaken = true;
                }
                // The value [EMPTY] skips the queue entirely and only forwards a status report to
                // the server, carrying an empty command document and any matching result file.
                if (guid != "[EMPTY]")
                {
                    LoadCommandQueueXml();
                    // Only the first entry with this Guid is updated. An unknown Guid, or a status
                    // with no case below such as InQueue, only logs.
                    var x = xmlDocCommandQueue.Descendants("Command").Where(o => o.Attribute("Guid").Value == guid).Select(item => item).FirstOrDefault();
                    if (x != null)
                    {
                        switch (commandStatus)
                        {
                            // CommandPicked only records the state and saves. The caller publishes
                            // the command for user action.
                            case CommandStatus.CommandPicked:

                                x.Attribute("Status").Value = ((int)commandStatus).ToString();
                                x.Attribute("Message").Value = message;
                                x.Attribute("CommandPickedUTCTime").Value = DateTime.UtcNow.ToString(new System.Globalization.CultureInfo("en-US")).ToString();
                                bool isReArrangedCommandPicked = ReArrangeId();
                                
                                if (!isReArrangedCommandPicked)
                                {
                                    SaveCommandQueueXml();
                                }

                                break;
                            // InProcess records the start time and reports the new state to the
                            // server with an empty result. The entry is not removed; it stays in
                            // the queue until a final state.
                            case CommandStatus.InProcess:
                                x.Attribute("Status").Value = ((int)commandStatus).ToString();
                                x.Attribute("Message").Value = message;
                                x.Attribute("ProcessStartUTCTime").Value = DateTime.UtcNow.ToString(new System.Globalization.CultureInfo("en-US")).ToString();
                                // The start time written here is what PickCommandForProcessing
                                // later parses back with the same culture to check for a timeout.
                                bool isReArrangedCommandInProcess = ReArrangeId();
                                
                                if (!isReArrangedCommandInProcess)
                                {
                                    SaveCommandQueueXml();
                                }
                                XDocument commandXml = null;
                                commandXml = InterpreterUtility.InterpreterUtilityInstance.GetXmlWithUniqueElement(xmlDocCommandQueue, guid);
                                StringValuePayload stringValuePayLoad = new StringValuePayload();
                                stringValuePayLoad.StringPayloadEnum = StringValuePayloadEnum.NotifyToCommandStatusToServer;
                                stringValuePayLoad.CommandResultXmlString = string.Empty;
                                stringValuePayLoad.StringValue = commandXml.ToString().Trim().Replace("\r\n", string.Empty);
                                NotificationManager.NotificationManagerInstance.Publish(stringValuePayLoad);
                                break;
                            // Completed, failed, cancelled and timed-out entries follow one
                            // pattern. The entry is saved, a balloon shows the library's readable
                            // name, the thread waits five seconds, and the entry and any result
                            // file are reported to the server, which also removes the entry from
                            // the queue. The pick logic runs after that.
                            case CommandStatus.ProcessCompleted:
                                x.Attribute("Status").Value = ((int)commandStatus).ToString();
                                x.Attribute("Message").Value = message;
                                x.Attribute("ProcessCompletedUTCTime").Value = DateTime.UtcNow.ToString(new System.Globalization.CultureInfo("en-US")).ToString();
                                bool isReArrangedProcessCompleted = ReArrangeId();

                                if (!isReArrangedProcessCompleted)
                                {
                                    SaveCommandQueueXml();
                                }
                                // The readable name is looked up while the entry still exists and
                                // still holds its Name attribute.
                                string commandMessage = this.GetCommandMessage(x.Attribute("Name").Value);
                                BalloonNotificationPayload bNotification = new BalloonNotificationPayload();
                                bNotification.NotificationType = BalloonPayloadNotificationType.Information;
                                bNotification.Message = "Command '" + commandMessage + "' Process Completed.";
                                bNotification.GeneralpanelVisibleTrueFalse = true;
                                NotificationManager.NotificationManagerInstance.Publish(bNotification);
                                // The sleep holds the queue lock for five seconds, so other
                                // handlers and timer ticks wait until the report has been sent.
                                System.Threading.Thread.Sleep(5000);
                                if (commandStatus == CommandStatus.ProcessCompleted)
                                {
                                    // resultFileName names a file in the CommandResults folder
                                    // whose contents go to the server together with the status.
                                    this.UpdateCommandStatusToServer(guid, resultFileName);
                                }
                                // Once the finished entry is removed, the next queued command can
                                // be offered to the user, and the next accepted one can start.
                                this.PickQueuedCommandForUserAction();
                                this.PickCommandForProcessing();
                                break;
                            // A failure shows an error balloon that includes the failure message
                            // passed in.
                            case CommandStatus.ProcessFailed:
                                x.Attribute("Status").Value = ((int)commandStatus).ToString();
                                x.Attribute("Message").Value = message;
                                x.Attribute("ProcessFailedUTCTime").Value = DateTime.UtcNow.ToString(new System.Globalization.CultureInfo("en-US")).ToString();
                                bool isReArrangedProcessFailed = ReArrangeId();
                                
                                if (!isReArrangedProcessFailed)
                                {
                                    SaveCommandQueueXml();
                                }
                                commandMessage = this.GetCommandMessage(x.Attribute("Name").Value);
                                BalloonNotificationPayload bNotification1 = new BalloonNotificationPayload();
                                bNotification1.NotificationType = BalloonPayloadNotificationType.Error;
                                bNotification1.Message = "Command '" + commandMessage + "' Process Failed. Error: " + message;
                                bNotification1.GeneralpanelVisibleTrueFalse = true;
                                NotificationManager.NotificationManagerInstance.Publish(bNotification1);
                                System.Threading.Thread.Sleep(5000);
                                if (commandStatus == CommandStatus.ProcessFailed)
                                {
                                    this.UpdateCommandStatusToServer(guid, resultFileName);
                                }
                                this.PickQueuedCommandForUserAction();
                                this.PickCommandForProcessing();
                                break;
                            // An accepted entry waits for processing. PickCommandForProcessing
                            // starts the lowest-Id accepted entry if nothing is InProcess, so this
                            // call can start this same command at once.
                            case CommandStatus.CommandAccepted:
                                x.Attribute("Status").Value = ((int)commandStatus).ToString();
                                x.Attribute("Message").Value = message;
                                x.Attribute("CommandAcceptedUTCTime").Value = DateTime.UtcNow.ToString(new System.Globalization.CultureInfo("en-US")).ToString();
                                bool isReArrangedCommandAccepted = ReArrangeId();
                                
                                if (!isReArrangedCommandAccepted)
                                {
                                    SaveCommandQueueXml();
                                }
                                this.PickCommandForProcessing();
                                break;
                            // A cancelled entry is reported and removed in the same way as a
                            // completed one.
                            case CommandStatus.CommandCancelled:
                                x.Attribute("Status").Value = ((int)commandStatus).ToString();
                                x.Attribute("Message").Value = message;
                                x.Attribute("CommandCancelledUTCTime").Value = DateTime.UtcNow.ToString(new System.Globalization.CultureInfo("en-US")).ToString();
                                bool isReArrangedCommandCancelled = ReArrangeId();

                                if (!isReArrangedCommandCancelled)
                                {
                                    SaveCommandQueueXml();
                                }
                                commandMessage = this.GetCommandMessage(x.Attribute("Name").Value);
                                BalloonNotificationPayload bNotification2 = new BalloonNotificationPayload();
                                bNotification2.NotificationType = BalloonPayloadNotificationType.Information;
                                bNotification2.Message = "Command '" + commandMessage + "' Cancelled by one or more user(s).";
                                bNotification2.GeneralpanelVisibleTrueFalse = true;
                                NotificationManager.NotificationManagerInstance.Publish(bNotification2);
                                System.Threading.Thread.Sleep(5000);
                                this.UpdateCommandStatusToServer(guid, resultFileName);
                                this.PickQueuedCommandForUserAction();
                                this.PickCommandForProcessing();
                                break;
                            // A timed-out entry is reported and removed like the other final
                            // states. After that, only the user-action pick runs in this case.
                            case CommandStatus.ProcessTimedOut:
                                x.Attribute("Status").Value = ((int)commandStatus).ToString();
                                x.Attribute("Message").Value = message;
                                x.Attribute("ProcessTimedOutUTCTime").Value = DateTime.UtcNow.ToString(new System.Globalization.CultureInfo("en-US")).ToString();
                                bool isReArrangedProcessTimedOut = ReArrangeId();
                                
                                if (!isReArrangedProcessTimedOut)
                                {
                                    SaveCommandQueueXml();
                                }
                                commandMessage = this.GetCommandMessage(x.Attribute("Name").Value);
                                BalloonNotificationPayload bNotification3 = new BalloonNotificationPayload();
                                bNotification3.NotificationType = BalloonPayloadNotificationType.Error;
                                bNotification3.Message = "Command '" + commandMessage + "' Process timed out.";
                                bNotification3.GeneralpanelVisibleTrueFalse = true;
                                NotificationManager.NotificationManagerInstance.Publish(bNotification3);
                                System.Threading.Thread.Sleep(5000);
                                this.UpdateCommandStatusToServer(guid, resultFileName);
                                this.PickQueuedCommandForUserAction();
                                break;
                        }
                    }
                }
                else
                {
                    // [EMPTY] reports go straight to the server without touching the queue.
                    this.UpdateCommandStatusToServer(guid, resultFileName);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "End::CommandQueue:UpdateCommandStatus()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::CommandQueue:UpdateCommandStatus():" + ex.Message);
                // Errors are logged and rethrown, so the pick methods that call this one see them
                // too.
                throw;
            }
            finally
            {
                if (Monitor.IsEntered(syncRootForXDocCommandQueue))
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncRootForXDocCommandQueue);
                    }
                }
            }
        }
        #region Command status notification
        /// <summary>
        /// Update the command status in command Queue 
        /// </summary>
        /// <param name="updateCommandStatusPayload"></param>
        private void UpdateCommandStatusQueue(UpdateCommandStatusPayload updateCommandStatusPayload)
        {
            // Event handler for UpdateCommandStatusPayload. It maps the payload's status enum onto
            // CommandStatus member by member and passes the result to the four-argument overload.
            // A payload status with no mapping leaves the default value 0, which has no case in
            // the overload, so that call only logs. Guid and Message must not be null; a null or
            // empty ResultFileName becomes empty.
            string currentGUID = updateCommandStatusPayload.Guid.Trim();
            CommandStatus pickedCommandStatus = default(CommandStatus);
            switch (updateCommandStatusPayload.CommandStatus)
            {
                case UpdateCommandStatusPayload.PayLoadCommandStatus.InQueue:
                    pickedCommandStatus = CommandStatus.InQueue;
                    break;
                case UpdateCommandStatusPayload.PayLoadCommandStatus.CommandPicked:
                    pickedCommandStatus = CommandStatus.CommandPicked;
                    break;
                case UpdateCommandStatusPayload.PayLoadCommandStatus.InProcess:                    
                    pickedCommandStatus = CommandStatus.InProcess;
                    break;
                case UpdateCommandStatusPayload.PayLoadCommandStatus.CommandAccepted:
                    pickedCommandStatus = CommandStatus.CommandAccepted;
                    break;
                case UpdateCommandStatusPayload.PayLoadCommandStatus.CommandCancelled:
                    pickedCommandStatus = CommandStatus.CommandCancelled;
                    break;
                case UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessCompleted:
                    pickedCommandStatus = CommandStatus.ProcessCompleted;
                    break;
                case UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessFailed:
                    pickedCommandStatus = CommandStatus.ProcessFailed;
                    break;
                case UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessTimedOut:
                    pickedCommandStatus = CommandStatus.ProcessTimedOut;
                    break;
            }

            string currentMessage = updateCommandStatusPayload.Message.Trim();
            string currentResultFilename = string.Empty;
            if (!string.IsNullOrEmpty(updateCommandStatusPayload.ResultFileName))
            {
                currentResultFilename = updateCommandStatusPayload.ResultFileName.Trim();
            }
            UpdateCommandStatusQueue(currentGUID, pickedCommandStatus, currentMessage, currentResultFilename);
        }
        #endregion

        /// <summary>
        /// Gets the command message.
        /// </summary>
        /// <param name="commandName">Name of the command.</param>
        /// <returns></returns>
        private string GetCommandMessage(string commandName)
        {
            // This returns the library's Message text for the command, or an empty string when no
            // library was loaded. A name missing from a loaded library gives the name itself.
            string commandMessage = string.Empty;
            if (xmlDocCommandLibrary != null)
            {
                // Only the passed name is trimmed, so the library's Name attributes must match it
                // exactly.
                var cmd = xmlDocCommandLibrary.Descendants("Command").Where(x => x.Attribute("Name").Value == commandName.Trim()).Select(item => item).FirstOrDefault();
                commandMessage = cmd == null ? commandName : cmd.Attribute("Message").Value;
            }

            return commandMessage;
        }

        /// <summary>
        /// Returns the library commands whose isAsync attribute is exactly 1, or null when no
        /// library was loaded. Every library Command element must carry isAsync.
        /// </summary>
        private List<XElement> GetAllAssyncCommands()
        {
            /* Get All Commands whose isAsync tag values are 1 and store them in List. */
            List<XElement> allasyncCommands = null;

            if (xmlDocCommandLibrary != null)
            {
                allasyncCommands = xmlDocCommandLibrary.Descendants("Command").Where(x => x.Attribute("isAsync").Value == "1").Select(item => item).ToList();
            }
            return allasyncCommands;
        }
        /// <summary>
        /// Updates the command status to server.
        /// </summary>
        /// <param name="guid">The unique identifier.</param>
        /// <param name="resultFileName">Name of the result file.</param>
        private void UpdateCommandStatusToServer(string guid, string resultFileName)
        {
            // Sends the final report for a command, then deletes the command from the queue.
            // Exceptions are logged and not rethrown, so the caller goes on to pick the next
            // command either way. If the failure comes before RemoveQueueElement, the entry stays
            // in the queue.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "Begin::CommandQueue:UpdateCommandStatusToServer()");
                string resultValuesFromClient = string.Empty;
                string relativePath = string.Empty;
                string trunkPath = string.Empty;
                string resultPath = string.Empty;
                // A null or blank result name means no result file is attached.
                resultFileName = string.IsNullOrEmpty(resultFileName) ? string.Empty : resultFileName.Trim();
                if (!string.IsNullOrEmpty(resultFileName.Trim()))
                {

                    relativePath = ConfigurationManager.AppSettings["CommandLibraryPath"].ToUpper();
                    trunkPath = AppDomain.CurrentDomain.BaseDirectory + relativePath;
                    // Result files are read from a CommandResults folder beside the queue file. A
                    // result file that does not exist is skipped without a log entry.
                    resultPath = trunkPath + @"\CommandResults\" + resultFileName;
                    if (File.Exists(resultPath))
                    {
                        XDocument resultFileXmlDocument = XDocument.Load(resultPath);
                        var node = resultFileXmlDocument.Descendants("Results").Select(item => item).FirstOrDefault();
                        string currentCommandIdFromFileName = node.Attribute("CommandId").Value;
                        // The file is attached only if the CommandId attribute on its first
                        // Results element equals the reported Guid after trimming; any other file
                        // is ignored. A file with no Results element or no CommandId throws, and
                        // the catch logs it.
                        if (currentCommandIdFromFileName.Trim() == guid.Trim())
                        {
                            resultValuesFromClient = resultFileXmlDocument.ToString().Trim().Replace("\r\n", string.Empty);
                        }
                    }
                }
                XDocument commandXml = null;
                // For [EMPTY], no queue entry is looked up, and the payload's StringValue is sent
                // as an empty string.
                if (guid != "[EMPTY]")
                {
                    commandXml = InterpreterUtility.InterpreterUtilityInstance.GetXmlWithUniqueElement(xmlDocCommandQueue, guid);
                }
                StringValuePayload stringValuePayLoad = new StringValuePayload();
                stringValuePayLoad.StringPayloadEnum = StringValuePayloadEnum.NotifyToCommandStatusToServer;
                if (commandXml != null)
                {
                    stringValuePayLoad.StringValue = commandXml.ToString().Trim().Replace("\r\n", string.Empty);
                }
                else
                {
                    stringValuePayLoad.StringValue = string.Empty;
                }
                if (!string.IsNullOrEmpty(resultValuesFromClient))
                {
                    stringValuePayLoad.CommandResultXmlString = resultValuesFromClient;
                }
                // The entry and any result travel together in one NotifyToCommandStatusToServer
                // payload.
                NotificationManager.NotificationManagerInstance.Publish(stringValuePayLoad);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "Information::CommandQueue:UpdateCommandStatusToServer(): Suceeded posting command status to server");
                // Removal comes after publishing, so the document sent to the server is built
                // while the entry still exists.
                this.RemoveQueueElement(guid);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "End::CommandQueue:UpdateCommandStatusToServer()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Informational, "Error::CommandQueue:UpdateCommandStatusToServer(): Error on updating command status to server" + ex.Message);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::CommandQueue:UpdateCommandStatusToServer():" + ex.Message);
            }
        }

        #region Command Queue File operations
        /// <summary>
        /// This will load the xml storing queue elements.
        /// </summary>
        private void LoadCommandQueueXml()
        {
            // Replaces the shared queue document with the file's contents. Every caller except the
            // constructor already holds the queue lock; this method does not take it itself.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "Begin::CommandQueue:LoadCommandQueueXml()");
                if (File.Exists(commandQueueXMLPath))
                {
                    xmlDocCommandQueue = XDocument.Load(commandQueueXMLPath);
                }
                else
                {
                    // When the file is absent, the base structure supplied by InterpreterUtility
                    // is saved as the new queue file.
                    xmlDocCommandQueue = InterpreterUtility.InterpreterUtilityInstance.GetBaseXmlQueueStructure();
                    SaveCommandQueueXml();
                    // Reloading after that first save makes the in-memory copy match exactly what
                    // was written.
                    xmlDocCommandQueue = XDocument.Load(commandQueueXMLPath);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "End::CommandQueue:LoadCommandQueueXml()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::CommandQueue:LoadCommandQueueXml():" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Writes the whole shared document over the queue file. The lock is entered only when the
        /// caller does not already hold it, which covers the first save made from the constructor
        /// path.
        /// </summary>
        private void SaveCommandQueueXml()
        {
            bool lockTaken = false;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "Begin::CommandQueue:SaveCommandQueueXml()");
                if (!Monitor.IsEntered(syncRootForXDocCommandQueue))
                {
                    Monitor.Enter(syncRootForXDocCommandQueue);
                    lockTaken = true;
                }
                xmlDocCommandQueue.Save(commandQueueXMLPath);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "End::CommandQueue:SaveCommandQueueXml()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::CommandQueue:SaveCommandQueueXml():" + ex.Message);
                throw;
            }
            finally
            {
                if (Monitor.IsEntered(syncRootForXDocCommandQueue))
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncRootForXDocCommandQueue);
                    }
                }
            }
        }

        /// <summary>
        /// Reset Id column and return true if save is carried out else return false.
        /// </summary>
        private bool ReArrangeId()
        {
            // Renumbers all entries 1 to n in their current Id order, so Ids stay dense after
            // removals. For example, Ids 2, 5 and 7 become 1, 2 and 3, the file is saved and the
            // method returns true. Ids 1, 2 and 3 are left alone and it returns false, as an empty
            // queue does; the caller must then save its other edits itself.
            bool hasIdReArranged = false;
            bool hasFileSaved = false;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "Begin::CommandQueue:ReArrangeId()");
                int expectedId = 0;
                // Ids must parse as integers, and surrounding spaces are allowed. OrderBy is
                // stable, so two entries that both carry Id 3 keep their document order and
                // receive consecutive numbers.
                var queuedCommandsList = xmlDocCommandQueue.Descendants("Command").OrderBy(e => int.Parse(e.Attribute("Id").Value.Trim())).Select(item => item).ToList();
                expectedId = 0;
                if (queuedCommandsList.Count() > 0)
                {
                    foreach (var temp in queuedCommandsList)
                    {
                        expectedId++;
                        // The comparison is on the raw text, so an Id of " 2" in the second
                        // position is rewritten as "2" and still counts as a change.
                        if (temp.Attribute("Id").Value != expectedId.ToString())
                        {
                            temp.Attribute("Id").Value = expectedId.ToString();
                            hasIdReArranged = true;
                        }
                    }
                    if (hasIdReArranged)
                    {
                        SaveCommandQueueXml();
                        hasFileSaved = true;
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "End::CommandQueue:ReArrangeId()");
                return hasFileSaved;
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::CommandQueue:ReArrangeId():" + ex.Message);
                throw;
            }
        }
        #endregion

        #region Timer 
        /// <summary>
        /// Initializes the command pick timer.
        /// </summary>
        private void InitCommandPickTimer()
        {
            // Creates the timer once and starts it. If the timer is already enabled, its handler
            // is detached and it is stopped first, so the handler ends up attached once. Any
            // failure, including a setting that cannot be parsed, is rethrown and fails
            // construction.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "Begin::CommandQueue:InitCommandPickTimer");
                if (commandPickTimer == null)
                {
                    commandPickTimer = new Timer();
                }
                if (commandPickTimer.Enabled)
                {
                    commandPickTimer.Elapsed -= this.OnCommandPickTimerEvent;
                    commandPickTimer.Stop();
                    commandPickTimer.Enabled = false;
                    commandPickTimer.Close();
                }
                // setup timer for periodically search staged commands 
                commandPickTimer.Elapsed += new ElapsedEventHandler(this.OnCommandPickTimerEvent);
                string commandQueuePickTimeInSecondString = string.Empty;
                if (ConfigurationManager.AppSettings["CommandQueuePickTimeInSeconds"].ToString() != null)
                {
                    commandQueuePickTimeInSecondString = ConfigurationManager.AppSettings["CommandQueuePickTimeInSeconds"].ToString();
                }

                // An empty setting becomes "0". Any other value is trimmed and parsed with the
                // current culture.
                commandQueuePickTimeInSecondString = string.IsNullOrEmpty(commandQueuePickTimeInSecondString) ? "0" : commandQueuePickTimeInSecondString.Trim();
                // The setting is in seconds and is converted to milliseconds; for example, 30
                // gives an interval of 30000. System.Timers.Timer throws on an interval of zero or
                // less, so an empty setting ends in the catch.
                double timerIntervalInSeconds = TimeSpan.FromSeconds(double.Parse(commandQueuePickTimeInSecondString)).TotalMilliseconds;
                commandPickTimer.Interval = timerIntervalInSeconds;
                commandPickTimer.Enabled = true;
                commandPickTimer.Start();

                GC.KeepAlive(commandPickTimer);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "End::CommandQueue:InitCommandPickTimer");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::CommandQueue:InitCommandPickTimer():" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Called when [command pick timer event].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void OnCommandPickTimerEvent(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread at every tick, so it can overlap with payload handlers;
            // the queue lock serializes them. Each tick reloads the file, packs the Ids, offers
            // the next command for user action, then starts or times out processing. This order
            // lets a command accepted in the first step start in the second.
            bool lockTaken = false;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "Begin::CommandQueue:OnCommandPickTimerEvent()");

                if (!Monitor.IsEntered(syncRootForXDocCommandQueue))
                {
                    Monitor.Enter(syncRootForXDocCommandQueue);
                    lockTaken = true;
                }

                LoadCommandQueueXml();
                ReArrangeId();
                this.PickQueuedCommandForUserAction();
                this.PickCommandForProcessing();

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "End::CommandQueue:OnCommandPickTimerEvent()");
            }
            catch (Exception ex)
            {
                // Errors are shown as a balloon and passed to the exception policy, but not
                // rethrown; the timer keeps firing at its interval.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::CommandQueue:OnCommandPickTimerEvent():" + ex.Message);
                BalloonNotificationPayload payload = new BalloonNotificationPayload();
                payload.NotificationType = BalloonPayloadNotificationType.Error;
                payload.Message = "Error occurred on Command Interpreter!";
                payload.GeneralpanelVisibleTrueFalse = true;
                NotificationManager.NotificationManagerInstance.Publish(payload);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.DefaultPolicy);
            }
            finally
            {
                if (Monitor.IsEntered(syncRootForXDocCommandQueue))
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncRootForXDocCommandQueue);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the command queue whenever nessasary.
        /// </summary>
        private void ClearAllQueue(string message)
        {
            // Cancels every InQueue entry, then removes everything not InProcess from the queue.
            // It works on the in-memory document as it stands, without reloading from disk. For
            // example, with entries 1 InProcess, 2 InQueue and 3 CommandAccepted, entry 2 is
            // marked cancelled and reported, then entries 2 and 3 are deleted and only 1 remains.
            // With no InQueue entries, nothing is changed or sent.
            bool lockTaken = false;
            try
            {
                if (!Monitor.IsEntered(syncRootForXDocCommandQueue))
                {
                    Monitor.Enter(syncRootForXDocCommandQueue);
                    lockTaken = true;
                }

                var queuedCommandsList = xmlDocCommandQueue.Descendants("Command").Where(o => o.Attribute("Status").Value == ((int)CommandStatus.InQueue).ToString()).OrderBy(element => int.Parse(element.Attribute("Id").Value.Trim())).Select(item => item).ToList();
                if (queuedCommandsList.Count() > 0)
                {
                    BalloonNotificationPayload bNotification = new BalloonNotificationPayload();
                    bNotification.NotificationType = BalloonPayloadNotificationType.Information;
                    bNotification.Message = message;
                    bNotification.GeneralpanelVisibleTrueFalse = true;
                    NotificationManager.NotificationManagerInstance.Publish(bNotification);
                    // The server report is built as a separate document from the base structure
                    // and holds only the newly cancelled entries.
                    var tempXDoc = InterpreterUtility.InterpreterUtilityInstance.GetBaseXmlQueueStructure();
                    var queueTempXElement = tempXDoc.Descendants("Commands").Select(item => item).FirstOrDefault();
                    foreach (var tempQueuedCommand in queuedCommandsList)
                    {
                        string guid = tempQueuedCommand.Attribute("Guid").Value.Trim();
                        tempQueuedCommand.Attribute("Status").Value = ((int)CommandStatus.CommandCancelled).ToString();
                        tempQueuedCommand.Attribute("Message").Value = message;
                        tempQueuedCommand.Attribute("CommandCancelledUTCTime").Value = DateTime.UtcNow.ToString(new System.Globalization.CultureInfo("en-US")).ToString();
                        // Adding an element that already has a parent makes LINQ to XML add a
                        // copy. The entry therefore stays in the queue document with its cancelled
                        // status, while the copy goes into the report.
                        queueTempXElement.Add(tempQueuedCommand);
                    }
                    bool isReArranged = ReArrangeId();

                    if (!isReArranged)
                    {
                        SaveCommandQueueXml();
                    }

                    // send cancelled command status back to server...
                    StringValuePayload stringValuePayLoad = new StringValuePayload();
                    stringValuePayLoad.StringPayloadEnum = StringValuePayloadEnum.NotifyToCommandStatusToServer;
                    stringValuePayLoad.CommandResultXmlString = string.Empty;
                    // All cancelled entries go to the server together in one payload, not one
                    // payload per command.
                    stringValuePayLoad.StringValue = tempXDoc.ToString().Trim().Replace("\r\n", string.Empty);
                    NotificationManager.NotificationManagerInstance.Publish(stringValuePayLoad);

                    //remove all those cancelled commands..
                    var cancelCommandList = xmlDocCommandQueue.Descendants("Command").Where(o => o.Attribute("Status").Value != ((int)CommandStatus.InProcess).ToString()).OrderBy(element => int.Parse(element.Attribute("Id").Value.Trim())).Select(item => item).ToList();
                    // Remove on the list detaches each element from the queue document, and the
                    // save below writes the reduced queue.
                    cancelCommandList.Remove();
                    this.SaveCommandQueueXml();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (Monitor.IsEntered(syncRootForXDocCommandQueue))
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncRootForXDocCommandQueue);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the command accepted if no one is logged in.
        /// </summary>
        private void PickQueuedCommandForUserAction()
        {
            // Decides what happens to InQueue entries. An unregistered server clears the queue.
            // Otherwise, if nothing is picked, accepted or in process and a user is logged in,
            // only the lowest-Id queued entry moves on: it fails if unknown, is accepted if
            // internal, or else is picked and published for user action. With no user logged in,
            // each queued entry that passes the installation gate is accepted at once.
            bool lockTaken = false;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "Begin::CommandQueue:PickQueuedCommandForUserAction()");
                // Registered is trimmed and compared case-insensitively. Y or y keeps normal
                // processing; any other value, including an empty one, clears the queue.
                if (RegistryClass.RegClassInstance.GetRegistryFieldValue("Registered").Trim().ToUpper() != "Y")
                {
                    this.ClearAllQueue("The server found to be un registered. Cancelling all commands in command queue");
                }
                else
                {
                    // The installation status is read once and used for every entry handled in
                    // this call.
                    string status = RegistryClass.RegClassInstance.GetRegistryFieldValue("Installation_Status").Trim();
                    if (!Monitor.IsEntered(syncRootForXDocCommandQueue))
                    {
                        Monitor.Enter(syncRootForXDocCommandQueue);
                        lockTaken = true;
                    }
                    LoadCommandQueueXml();
                    GetAllAssyncCommands();
                    bool isUserLoggedIn = false;
                    isUserLoggedIn = Common.Utility.UtilityInstance.IsUserLoggedIn();
                    // Statuses 2, 3 and 5 count as pending work. While any such entry exists, no
                    // new command is picked for a logged-in user, so at most one command is
                    // waiting for user action at a time.
                    int allUserActionPendingCount = xmlDocCommandQueue.Descendants("Command").Where(o => o.Attribute("Status").Value == ((int)CommandStatus.CommandPicked).ToString() || o.Attribute("Status").Value == ((int)CommandStatus.InProcess).ToString() || o.Attribute("Status").Value == ((int)CommandStatus.CommandAccepted).ToString()).Select(item => item).ToList().Count();
                    if (allUserActionPendingCount == 0)
                    {
                        int queuedCount = xmlDocCommandQueue.Descendants("Command").Where(o => o.Attribute("Status").Value == ((int)CommandStatus.InQueue).ToString()).Select(item => item).ToList().Count();
                        if (queuedCount > 0)
                        {
                            if (isUserLoggedIn)
                            {
                                // get the queued element with the lowest id...
                                var firstUnProcessedCommand = xmlDocCommandQueue.Descendants("Command").Where(o => o.Attribute("Status").Value == ((int)CommandStatus.InQueue).ToString()).OrderBy(element => int.Parse(element.Attribute("Id").Value.Trim())).Select(item => item).FirstOrDefault();
                                // The lowest Id is the oldest waiting entry: new entries get the
                                // highest Id plus one, and renumbering keeps their order.
                                string currentGUID = firstUnProcessedCommand.Attribute("Guid").Value.Trim();
                                string currentCommandName = firstUnProcessedCommand.Attribute("Name").Value.Trim();
                                string isCommandForced = firstUnProcessedCommand.Attribute("IsCommandForced") == null ? string.Empty : firstUnProcessedCommand.Attribute("IsCommandForced").Value;

                                // This is the same gate as in AddQueueElement. An entry held back
                                // here stays InQueue and is tried again on the next call.
                                if (status != Common.Installation_Status.Installation_Pending.ToString() && status != Common.Installation_Status.InProgress.ToString()
                                    || (!string.IsNullOrWhiteSpace(isCommandForced) && isCommandForced == "1"))
                                {
                                    var command = (from q in xmlDocCommandLibrary.Descendants("Command") where q.Attribute("Name").Value == currentCommandName select q).Select(commandCurrent => commandCurrent).FirstOrDefault();
                                    // A command whose name is not in the library fails and leaves
                                    // the queue, so the commands after it still run. An internal
                                    // command skips user action and goes straight to Accepted; the
                                    // library must define IsInternalCommand.
                                    if (command == null)
                                    {
                                        UpdateCommandStatusQueue(currentGUID, CommandStatus.ProcessFailed, "Command not found in library.", string.Empty);
                                    }
                                    else if (command.Attribute("IsInternalCommand").Value.Trim() == "1")
                                    {
                                        // Process the internal commands right away
                                        string onlyEventMessage = command.Attribute("Message").Value.Trim();
                                        BalloonNotificationPayload bNotification = new BalloonNotificationPayload();
                                        bNotification.NotificationType = BalloonPayloadNotificationType.Information;
                                        bNotification.Message = "Command '" + onlyEventMessage + "' accepted from server.";
                                        bNotification.GeneralpanelVisibleTrueFalse = true;
                                        NotificationManager.NotificationManagerInstance.Publish(bNotification);
                                        // The five-second wait happens while the queue lock is
                                        // held. Accepting afterwards runs
                                        // PickCommandForProcessing, which can start this command
                                        // at once.
                                        System.Threading.Thread.Sleep(5000);

                                        UpdateCommandStatusQueue(currentGUID, CommandStatus.CommandAccepted, "Internal command accepted by NordaVo server.", string.Empty);
                                    }
                                    else
                                    {
                                        // pick it up for validation or user action
                                        XDocument commandXml = InterpreterUtility.InterpreterUtilityInstance.GetXmlWithUniqueElement(xmlDocCommandQueue, currentGUID);
                                        // Marking the entry CommandPicked (status 2) keeps later
                                        // entries from being picked until its status changes
                                        // again.
                                        UpdateCommandStatusQueue(currentGUID, CommandStatus.CommandPicked, "Command picked for validation or user action.", string.Empty);
                                        StringValuePayload stringValuePayLoad = new StringValuePayload();
                                        stringValuePayLoad.StringPayloadEnum = StringValuePayloadEnum.NotifyCommandInQueueToUser;
                                        stringValuePayLoad.StringValue = commandXml.ToString().Trim().Replace("\r\n", string.Empty);
                                        NotificationManager.NotificationManagerInstance.Publish(stringValuePayLoad);
                                    }
                                }
                                else
                                {
                                    // For a logged-in user, a held-back command is only logged,
                                    // and it remains InQueue.
                                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Informational, "Information::CommandQueue:PickQueuedCommandForUserAction():Installation pending or in progress, command queue not picked for user action.");
                                }
                            }
                            else
                            {
                                var queuedCommandsList = xmlDocCommandQueue.Descendants("Command").Where(o => o.Attribute("Status").Value == ((int)CommandStatus.InQueue).ToString()).OrderBy(element => int.Parse(element.Attribute("Id").Value.Trim())).Select(item => item).ToList();
                                string currentGUID = string.Empty;
                                // Without a user, queued entries are accepted in Id order. Each
                                // accept immediately runs PickCommandForProcessing, so the first
                                // entry can start before later ones are accepted. Entries blocked
                                // by the gate stay InQueue.
                                foreach (var queueCommand in queuedCommandsList)
                                {
                                    currentGUID = queueCommand.Attribute("Guid").Value.Trim();
                                    string isCommandForced = queueCommand.Attribute("IsCommandForced") == null ? string.Empty : queueCommand.Attribute("IsCommandForced").Value;
                                    if (status != Common.Installation_Status.Installation_Pending.ToString() && status != Common.Installation_Status.InProgress.ToString()
                                        || (!string.IsNullOrWhiteSpace(isCommandForced) && isCommandForced == "1"))
                                    {
                                        UpdateCommandStatusQueue(currentGUID, CommandStatus.CommandAccepted, "No User Logged in. Accepted the command", string.Empty);
                                    }
                                }
                            }
                        }
                    }
                    else if(!isUserLoggedIn)
                    {
                        // accept all queued commands...
                        var queuedCommandsList = xmlDocCommandQueue.Descendants("Command").Where(o => o.Attribute("Status").Value == ((int)CommandStatus.InQueue).ToString()).OrderBy(element => int.Parse(element.Attribute("Id").Value.Trim())).Select(item => item).ToList();
                        // This branch runs when other work is pending and no user is logged in.
                        // Queued entries are still accepted and then wait in Id order behind any
                        // running command. When work is pending and a user is logged in, nothing
                        // happens.
                        string currentGUID = string.Empty;
                        foreach (var queueCommand in queuedCommandsList)
                        {
                            currentGUID = queueCommand.Attribute("Guid").Value.Trim();
                            string isCommandForced = queueCommand.Attribute("IsCommandForced") == null ? string.Empty : queueCommand.Attribute("IsCommandForced").Value;
                            if (status != Common.Installation_Status.Installation_Pending.ToString() && status != Common.Installation_Status.InProgress.ToString()
                                || (!string.IsNullOrWhiteSpace(isCommandForced) && isCommandForced == "1"))
                            {
                                UpdateCommandStatusQueue(currentGUID, CommandStatus.CommandAccepted, "No User Logged in. Accepted the command", string.Empty);
                            }
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "End::CommandQueue:PickQueuedCommandForUserAction()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::CommandQueue:PickQueuedCommandForUserAction():" + ex.Message);
                throw;
            }
            finally
            {
                if (Monitor.IsEntered(syncRootForXDocCommandQueue))
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncRootForXDocCommandQueue);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the command in process.
        /// </summary>
        private void PickCommandForProcessing()
        {
            // Runs one command at a time. If none is InProcess, the lowest-Id accepted entry that
            // passes the installation gate becomes InProcess and is handed to the processor.
            // Otherwise each running entry is checked for a timeout. Only the lowest accepted
            // entry is considered, so one held back by the gate also holds back the accepted
            // entries after it.
            bool lockTaken = false;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "Begin::CommandQueue:PickCommandForProcessing()");

                if (!Monitor.IsEntered(syncRootForXDocCommandQueue))
                {
                    Monitor.Enter(syncRootForXDocCommandQueue);
                    lockTaken = true;
                }
                LoadCommandQueueXml();
                
                // Status 5 is InProcess. A count of zero means nothing is running and one accepted
                // entry may start.
                int processingCommandCount = xmlDocCommandQueue.Descendants("Command").Where(o => o.Attribute("Status").Value == ((int)CommandStatus.InProcess).ToString()).Select(item => item).ToList().Count();
                if (processingCommandCount == 0)
                {
                    var processingNotStartedCommand = xmlDocCommandQueue.Descendants("Command").Where(o => o.Attribute("Status").Value == ((int)CommandStatus.CommandAccepted).ToString()).OrderBy(element => int.Parse(element.Attribute("Id").Value.Trim())).Select(item => item).FirstOrDefault();
                    if (processingNotStartedCommand != null)
                    {
                        string status = RegistryClass.RegClassInstance.GetRegistryFieldValue("Installation_Status").Trim();
                        string isCommandForced = processingNotStartedCommand.Attribute("IsCommandForced") == null ? string.Empty : processingNotStartedCommand.Attribute("IsCommandForced").Value;
                        if (status != Common.Installation_Status.Installation_Pending.ToString() && status != Common.Installation_Status.InProgress.ToString()
                            || (!string.IsNullOrWhiteSpace(isCommandForced) && isCommandForced == "1"))
                        {
                            // Setting InProcess first records the start time and reports it to the
                            // server before the command is handed over for processing.
                            string currentGUID = processingNotStartedCommand.Attribute("Guid").Value.Trim();

                            // Update the status of the current GUID
                            UpdateCommandStatusQueue(currentGUID, CommandStatus.InProcess, "In Process", string.Empty);

                            // Pick it up for processing through the notification manager...
                            XDocument commandXml = InterpreterUtility.InterpreterUtilityInstance.GetXmlWithUniqueElement(xmlDocCommandQueue, currentGUID);
                            StringValuePayload stringValuePayLoad = new StringValuePayload();
                            // NotifyCommandElementToProcess is the payload type that hands the
                            // command to the processor, as opposed to NotifyCommandInQueueToUser for
                            // user action and NotifyToCommandStatusToServer for the server.
                            stringValuePayLoad.StringPayloadEnum = StringValuePayloadEnum.NotifyCommandElementToProcess;
                            stringValuePayLoad.StringValue = commandXml.ToString().Trim().Replace("\r\n", string.Empty);
                            // The command goes out as NotifyCommandElementToProcess while the
                            // queue lock is still held.
                            NotificationManager.NotificationManagerInstance.Publish(stringValuePayLoad);
                        }
                    }
                }
                else if (processingCommandCount > 0)
                {
                    //processing command is more than 1, check if there is any timedout commands.
                    var processingCommandsList = xmlDocCommandQueue.Descendants("Command").Where(o => o.Attribute("Status").Value == ((int)CommandStatus.InProcess).ToString()).OrderBy(element => int.Parse(element.Attribute("Id").Value.Trim())).Select(item => item).ToList();
                    if (processingCommandsList.Count() > 0)
                    {
                        foreach (var tempProcessingCommand in processingCommandsList)
                        {
                            // The InProcess case of UpdateCommandStatusQueue always writes this
                            // start time with the en-US culture, and it is parsed back here with
                            // the same culture.
                            string currentProcessingStartTime = tempProcessingCommand.Attribute("ProcessStartUTCTime").Value.Trim();
                            string currentCommandName = tempProcessingCommand.Attribute("Name").Value.Trim();
                            string currentGUID = tempProcessingCommand.Attribute("Guid").Value.Trim();
                            DateTime processingStartTime = DateTime.Parse(currentProcessingStartTime, new System.Globalization.CultureInfo("en-Us").DateTimeFormat);
                            // InterpreterUtility decides whether the command has timed out, based
                            // on its name and start time.
                            bool isTimedOut = InterpreterUtility.InterpreterUtilityInstance.IsCommandProcessingTimedOut(currentCommandName, processingStartTime);
                            if (isTimedOut)
                            {
                                // A timed-out entry is marked ProcessTimedOut, reported to the
                                // server and removed from the queue through
                                // UpdateCommandStatusQueue.
                                UpdateCommandStatusQueue(currentGUID, CommandStatus.ProcessTimedOut, "Process timed out", string.Empty);
                            }
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.LogAlways, "End::CommandQueue:PickCommandForProcessing()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::CommandQueue:PickCommandForProcessing():" + ex.Message);
                throw;
            }
            finally
            {
                if (Monitor.IsEntered(syncRootForXDocCommandQueue))
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncRootForXDocCommandQueue);
                    }
                }
            }
        }
        #endregion
        #endregion

    }
}
