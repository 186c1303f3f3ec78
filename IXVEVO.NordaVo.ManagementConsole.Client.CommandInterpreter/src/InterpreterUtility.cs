/*
 * Asks the logged-in users of this machine whether to accept a command from the server, then
 * reports the outcome back through the notification manager. A single lazily created instance
 * subscribes to okay/cancel responses and, on creation, recovers from the persisted command queue:
 * it re-publishes the lowest-Id in-process command for user action, and if the lowest-Id completed
 * command is a server restart, it checks the System event log on a background thread.
 * ProcessCommand stores the command guid, opens one empty response slot per local session with a
 * user account, starts a wait timer, and publishes a balloon. Each response fills a slot; when all
 * slots are filled, or the timer elapses, OnCommandExecutionWaitTimerEvent publishes accepted or
 * cancelled and then resets the timer, slots and guid.
 */
using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using Cassia;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using System.Xml.Linq;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;
using IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager;
using IXVEVO.NordaVo.ManagementConsole.Client.CommandInterpreter;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using System.Globalization;
using Microsoft.Practices.Prism.Events;

namespace IXVEVO.NordaVo.ManagementConsole.Client.CommandInterpreter
{
    /// <summary>
    /// Monitoring external command execution.External commands refers like reboot commands, server instalation 
    /// commands like (msi, setup.exe )
    /// </summary>
    public class InterpreterUtility
    {
        /// <summary>
        /// static instance of InterpreterUtility
        /// </summary>
        private static volatile InterpreterUtility instance;

        /// <summary>
        /// define a sync root
        /// </summary>
        private static Object syncRootForInterpreterUtilityInstance = new Object();

        /// <summary>
        /// timer to wait while executing command 
        /// If command is cancelled by user both cliens also , return back.
        /// </summary>
        private System.Timers.Timer commandWaitTimer;

        /// <summary>
        /// Hashtable, to hold whether logged in users have cancelled the notification balloon
        /// </summary>
        private Hashtable loggedInUserResponseForCommand;

        /// <summary>
        /// define a sync root
        /// </summary>
        private static Object hashTableSync = new Object();

        /// <summary>
        /// Holds the script path given to the most recent ExecuteCommand call.
        /// </summary>
        private string shellScriptFile = null;
        /// <summary>
        /// Parameterless signature so CheckRestartServerStatus can be started with BeginInvoke,
        /// which runs it on a thread pool thread.
        /// </summary>
        private delegate void CheckRestartServerStatusDelegate();

        /// <summary>
        /// To hold the unique guid for currently processing command.
        /// </summary>
        private string currentProcessingCommandGuid = string.Empty;

        /// <summary>
        /// Singlton instance for InterpreterUtility
        /// </summary>
        private InterpreterUtility()
        {
            // Any exception here is logged and rethrown, so the assignment in the singleton getter
            // never happens and the next access to InterpreterUtilityInstance tries construction
            // again.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.FlowTrace, "Begin::InterpreterUtility:InterpreterUtility()");

                //unsubscribe the input notification and subscribe again.
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<OkayCancelResponsePayLoad>(WaitingtimeofCommandExecution);
                // Unsubscribing first keeps the handler registered only once. BackgroundThread
                // delivery means responses arrive off the caller's thread, which is why
                // WaitingtimeofCommandExecution guards its work with a Monitor lock.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<OkayCancelResponsePayLoad>(WaitingtimeofCommandExecution,ThreadOption.BackgroundThread);

                #region Check whether restart command is there
                // When no command queue has been loaded, both recovery steps below are skipped.
                if (CommandQueue.XmlDocCommandQueue != null)
                {
                    // Among commands whose Status is InProcess, the ascending sort on the numeric
                    // Id and FirstOrDefault pick the smallest Id: with Ids 7 and 3 in process, Id
                    // 3 is taken. An Id that is not an integer throws FormatException, which the
                    // catch below logs and rethrows.
                    var lastInProcessCommand = (from o in CommandQueue.XmlDocCommandQueue.Descendants("Command") where o.Attribute("Status").Value == ((int)CommandQueue.CommandStatus.InProcess).ToString() select o).OrderBy(element => int.Parse(element.Attribute("Id").Value.Trim())).Select(item => item).FirstOrDefault();

                    if (lastInProcessCommand != null)
                    {
                        // The Guid attribute must exist; a missing one throws here and aborts
                        // construction.
                        var commadGuid = lastInProcessCommand.Attribute("Guid").Value.Trim();
                        //Form a xml with only in process command alone.
                        var xmlDocProcessingCommand = this.GetXmlWithUniqueElement(CommandQueue.XmlDocCommandQueue, commadGuid);
                        //Update the command to Re pickuup
                        UpdateCommandStatusPayload updateCommandPayLoard = new UpdateCommandStatusPayload();
                        updateCommandPayLoard.Guid = commadGuid;
                        updateCommandPayLoard.CommandStatus = UpdateCommandStatusPayload.PayLoadCommandStatus.CommandPicked;
                        updateCommandPayLoard.Message = "Command Re-picked for validation or user action.";
                        // The status update is published before the command is sent again, so the
                        // server sees the CommandPicked state before the interpreter starts on it a
                        // second time.
                        NotificationManager.NotificationManager.NotificationManagerInstance.Publish<UpdateCommandStatusPayload>(updateCommandPayLoard);
                        //Re-publish.
                        StringValuePayload commandDetails = new StringValuePayload();
                        commandDetails.StringPayloadEnum = StringValuePayloadEnum.NotifyCommandInQueueToUser;
                        // XDocument.ToString indents with line breaks; removing "\r\n" sends the
                        // single command as one line of XML.
                        commandDetails.StringValue = xmlDocProcessingCommand.ToString().Trim().Replace("\r\n", string.Empty);
                        NotificationManager.NotificationManager.NotificationManagerInstance.Publish<StringValuePayload>(commandDetails);
                    }

                    // Same query as above but for ProcessCompleted status, so only the completed
                    // command with the smallest Id is inspected for a restart.
                    var lastinProgress = (from o in CommandQueue.XmlDocCommandQueue.Descendants("Command") where o.Attribute("Status").Value == ((int)CommandQueue.CommandStatus.ProcessCompleted).ToString() select o).OrderBy(element => int.Parse(element.Attribute("Id").Value.Trim())).Select(item => item).FirstOrDefault();

                    if (lastinProgress != null)
                    {
                        // Upper-casing makes the name match case-insensitive, so "RestartServer"
                        // and "restartserver" both start the check.
                        if (lastinProgress.Attribute("Name").Value.ToUpper() == "RESTARTSERVER")
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Informational, "Info::InterpreterUtility:InterpreterUtility():Last Inprocess command is RESTARTSERVER. Begining to check the system events for completness.");

                            //Begin asynch call to check the status of restart serverstatus.
                            CheckRestartServerStatusDelegate check = new CheckRestartServerStatusDelegate(CheckRestartServerStatus);
                            // No callback or state is passed, so the constructor returns without
                            // waiting for the event log scan; CheckRestartServerStatus catches and
                            // handles its own exceptions.
                            check.BeginInvoke(null, null);
                        }
                    }
                }
                #endregion

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.FlowTrace, "End::InterpreterUtility:InterpreterUtility()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::InterpreterUtility:InterpreterUtility():Exception occurred while intializing in constructor" + ex.Message);
                // Rethrowing leaves the singleton uncreated.
                throw;
            }
        }

        /// <summary>
        /// Instance of the InterpreterUtility, This is a singleton class
        /// </summary>
        public static InterpreterUtility InterpreterUtilityInstance
        {
            get
            {
                // First check without the lock skips locking once the instance exists; the second
                // check inside the lock stops two threads that both saw null from each building an
                // instance. The volatile field makes the fully built instance visible to other
                // threads.
                if (instance == null)
                {
                    lock (syncRootForInterpreterUtilityInstance)
                    {
                        if (instance == null)
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.FlowTrace, "InterpreterUtility:InterpreterUtilityInstance:Creating new InterpreterUtility Instance");
                            // The constructor runs while the lock is held, so its subscriptions
                            // and recovery publishes finish before any other thread gets the
                            // instance.
                            instance = new InterpreterUtility();
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.FlowTrace, "InterpreterUtility:InterpreterUtilityInstance:Created new InterpreterUtility Instance successfully");
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// To process the command received from the server at client.
        /// </summary>
        /// <param name="commandXmlString"></param>
        /// <param name="message"></param>
        public void ProcessCommand(string commandXmlString, string message)
        {
            //Load the command xml document from string which is received from messge broker.
            XDocument xmlDocRcvdCmd = XDocument.Parse(commandXmlString);

            //Get the unique guid for command (guid is used to pass the response of command to UI after executing)
            XElement lastInProcessCommand = (from item in xmlDocRcvdCmd.Descendants("Command") select item).Select(item => item).FirstOrDefault();

            // Uses the first Command element in the received XML; input with no Command element or
            // no Guid attribute throws here, and since there is no catch the exception goes to the
            // caller. XDocument.Parse likewise throws on malformed XML.
            currentProcessingCommandGuid = lastInProcessCommand.Attribute("Guid").Value.Trim();
                       
            //Hash table to store wheter command is confirmed or cancelled by loggedin users.
            loggedInUserResponseForCommand = new Hashtable();
            //Enumerate the logged in users from the same machine
            ITerminalServicesManager manager = new TerminalServicesManager();
            // Cassia enumerates the terminal sessions of the local machine; the server is opened
            // inside the using block so it is closed and disposed after enumeration.
            using (ITerminalServer server = manager.GetLocalServer())
            {
                server.Open();
                int loggedInSessionCount = 0;
                foreach (ITerminalServicesSession session in server.GetSessions())
                {
                    // Only sessions with an NT user account get a slot; sessions without a
                    // signed-in user are skipped. The keys are a running counter, not session ids:
                    // with a console user and two remote users the keys are "0", "1" and "2", each
                    // starting as an empty string meaning no answer yet.
                    if (session.UserAccount as NTAccount != null)
                    {
                        loggedInUserResponseForCommand.Add(loggedInSessionCount.ToString(), string.Empty);
                        loggedInSessionCount = loggedInSessionCount + 1;
                    }
                }
            }


            // The timer is created on demand; OnCommandExecutionWaitTimerEvent sets it to null
            // after a decision, so the next command gets a fresh one here.
            if (commandWaitTimer == null)
            {
                commandWaitTimer = new System.Timers.Timer();
            }
            // A still-running timer belongs to an earlier command; detaching its handler and
            // replacing it stops that earlier wait from firing a decision under the new command's
            // guid.
            if (commandWaitTimer.Enabled == true)
            {
                commandWaitTimer.Elapsed -= OnCommandExecutionWaitTimerEvent;
                commandWaitTimer.Stop();
                commandWaitTimer.Enabled = false;
                commandWaitTimer.Close();
                commandWaitTimer = new System.Timers.Timer();
            }

            commandWaitTimer.Elapsed += this.OnCommandExecutionWaitTimerEvent;

            //Read the command wait time from client configuration file
            string commandWaitTimeInSeconds = string.Empty;
            // Reads the wait time in seconds from the application configuration.
            if (System.Configuration.ConfigurationManager.AppSettings["CommandWaitTimeInSeconds"].ToString() != null)
                commandWaitTimeInSeconds = System.Configuration.ConfigurationManager.AppSettings["CommandWaitTimeInSeconds"].ToString();

            // An empty setting becomes "0"; otherwise the value is trimmed before parsing.
            commandWaitTimeInSeconds = string.IsNullOrEmpty(commandWaitTimeInSeconds) ? "0" : commandWaitTimeInSeconds.Trim();
            // Parsed with the current culture and converted to milliseconds, e.g. "30" becomes
            // 30000; a non-numeric value throws FormatException to the caller.
            double commandWaitMiliSeconds = TimeSpan.FromSeconds(double.Parse(commandWaitTimeInSeconds)).TotalMilliseconds;

            commandWaitTimer.Interval = commandWaitMiliSeconds;
            commandWaitTimer.Enabled = true;
            commandWaitTimer.Start();
            GC.KeepAlive(commandWaitTimer);

            // Notify UI about command received from MGT Server.
            var balloonPayloadForCommandInterpreter = new BalloonNotificationPayloadForCommandInterpreter();
            // The guid travels with the balloon so that each okay/cancel response can be matched
            // back to this command in WaitingtimeofCommandExecution.
            balloonPayloadForCommandInterpreter.CommandGuid = currentProcessingCommandGuid;
            balloonPayloadForCommandInterpreter.Message = "Command '" + message + "' received from server. Do you need to accept?";
            balloonPayloadForCommandInterpreter.NotificationType = CommandInterpreterBalloonPayloadNotificationType.OkayCancelButtonWithURLWithBodyInputs;
            NotificationManager.NotificationManager.NotificationManagerInstance.Publish<BalloonNotificationPayloadForCommandInterpreter>(balloonPayloadForCommandInterpreter);
        }


        /// <summary>
        /// Get the command xml for unique task selected
        /// </summary>
        ///<param name="xmlCurrentCommandQueue">Current command queue for tasks </param>
        ///<param name="currentElementGuid">guid of the command </param>
        ///<returns>client XML with the presently selected xml element </returns>
        public XDocument GetXmlWithUniqueElement(XDocument xmlCurrentCommandQueue, string currentElementGuid)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.FlowTrace, "Begin::InterpreterUtility:GetXmlWithUniqueElement()");

                // Only the argument is trimmed; the Guid attribute in the queue is compared as
                // stored, and the first matching Command is used.
                currentElementGuid = currentElementGuid.Trim();
                var commandTaskElement = (from o in xmlCurrentCommandQueue.Descendants("Command")
                                          where o.Attribute("Guid").Value == currentElementGuid
                                          select o).Select(item => item).FirstOrDefault();
                // Returns a fresh NordaVoCommandQueue/Commands document, so adding to it never
                // touches the caller's queue.
                var xmldocColneWithUniqueElement = GetBaseXmlQueueStructure();
                // If the guid is not found, the result is the empty NordaVoCommandQueue/Commands
                // skeleton, not null.
                if (commandTaskElement != null)
                {
                    // The Commands node always exists because GetBaseXmlQueueStructure just built
                    // it.
                    XElement nodeForCurrentTask = (from item in xmldocColneWithUniqueElement.Descendants("Commands") select item).Select(item => item).FirstOrDefault();
                    // The found element already has a parent in the source queue, and LINQ to XML
                    // clones content that has a parent when it is added, so the original queue
                    // keeps its element.
                    nodeForCurrentTask.Add(commandTaskElement);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.FlowTrace, "End::InterpreterUtility:GetXmlWithUniqueElement()");

                return xmldocColneWithUniqueElement;
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::InterpreterUtility:GetXmlWithUniqueElement():" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Get the Base xml structure for command xml queue
        /// </summary>
        /// <returns>Sample xml structure for command</returns>
        public XDocument GetBaseXmlQueueStructure()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.FlowTrace, "Begin::InterpreterUtility:GetBaseXmlQueueStructure()");
                // Builds a new document shaped as NordaVoCommandQueue containing one empty
                // Commands element on each call.
                XDocument baseXmlQueueStrcture = new XDocument();
                XElement elements = new XElement("NordaVoCommandQueue");
                XElement elementCommands = new XElement("Commands");
                elements.Add(elementCommands);
                baseXmlQueueStrcture.Add(elements);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.FlowTrace, "End::InterpreterUtility:GetBaseXmlQueueStructure()");

                return baseXmlQueueStrcture;
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::InterpreterUtility:GetBaseXmlQueueStructure():" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Execute the script using the package service
        /// </summary>
        /// <param name="shellScriptFile"></param>
        /// <param name="guid"></param>
        /// <param name="parameters"></param>
        public void ExecuteCommand(string shellScriptFile, string guid, string parameters)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.FlowTrace, "Begin::InterpreterUtility:ExecuteCommand()");

                // The file is not run here; the payload is handed to whichever subscriber handles
                // ExternalCommandExecuterPayLoad, and the guid lets that subscriber's results be
                // tied back to the command.
                this.shellScriptFile = shellScriptFile;
                ExternalCommandExecuterPayLoad executeshellCommand = new ExternalCommandExecuterPayLoad();
                executeshellCommand.FileName = shellScriptFile;
                executeshellCommand.CommandGuid = guid;
                executeshellCommand.Parameters = parameters;
                // Marks the payload as a command invocation for the subscriber.
                executeshellCommand.CommandInvokeType = CommandInvokeType.COMMAND;
                //Execute the command
                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<ExternalCommandExecuterPayLoad>(executeshellCommand);

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.FlowTrace, "End::InterpreterUtility:ExecuteCommand()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::InterpreterUtility:ExecuteCommand():" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// To check whether the command has been processing more than the time specifed in the command library.
        /// </summary>
        /// <param name="processingCommandName"></param>
        /// <param name="processStartDateTime"></param>
        internal bool IsCommandProcessingTimedOut(string processingCommandName, DateTime processStartDateTime)
        {
            bool isTimeElapsed = false;
            // The path is the application base directory, the upper-cased CommandLibraryPath
            // setting and the file name: base "C:\App\" and setting "commands" give
            // "C:\App\COMMANDS\CommandLibrary.xml".
            string nameOfCommands = ConfigurationManager.AppSettings["CommandLibraryPath"].ToUpper();
            string strPathToLoadCommands = AppDomain.CurrentDomain.BaseDirectory + nameOfCommands;
            strPathToLoadCommands += "\\" + "CommandLibrary.xml";

            // XDocument.Load throws if the file is missing or malformed; the exception goes to the
            // caller.
            XDocument xmlCommandLibrary = XDocument.Load(strPathToLoadCommands);
            if (xmlCommandLibrary != null)
            {
                // Command names are matched after trimming and upper-casing both sides; a name not
                // in the library leaves the node null and the next line throws.
                var fetchedCommandNode = (from o in xmlCommandLibrary.Descendants("Command") where o.Attribute("Name").Value.Trim().ToUpper() == processingCommandName.Trim().ToUpper() select o).Select(item => item).FirstOrDefault();
                // The library's limit is a number of seconds, parsed with the current culture.
                var totalSecondElapsedAccordingToXml = double.Parse(fetchedCommandNode.Attribute("CommandProcessingTimeOutInSeconds").Value.Trim());
                //Find the difference of process started and current time.
                TimeSpan elapsedTime = DateTime.Parse(DateTime.UtcNow.ToString(new CultureInfo("en-US")).ToString(), new CultureInfo("en-Us").DateTimeFormat) - DateTime.Parse(processStartDateTime.ToString(new CultureInfo("en-US")).ToString(), new CultureInfo("en-Us").DateTimeFormat);
                // The elapsed time is UtcNow minus the start time, both round-tripped through
                // en-US text, which drops fractions of a second, so the start time is expected in
                // UTC. Example: start 10:00:00, now 10:05:30, limit 300 gives 330 > 300, timed
                // out; exactly 300 seconds is not.
                if (elapsedTime.TotalSeconds > totalSecondElapsedAccordingToXml)
                {
                    isTimeElapsed = true;
                }
            }

            return isTimeElapsed;
        }

        /// <summary>
        /// This static method will give the restart server status and in turn update the command status.
        /// </summary>
        private static void CheckRestartServerStatus()
        {
            // This runs on a thread pool thread with no caller to receive errors, so the catch
            // below logs and hands exceptions to the UI policy instead of rethrowing.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.FlowTrace, "Begin::InterpreterUtility::CheckRestartServerStatus()");
                
                    //Get the detais of inprocess command
                var lastinProgress = (from o in CommandQueue.XmlDocCommandQueue.Descendants("Command") where o.Attribute("Status").Value == ((int)CommandQueue.CommandStatus.ProcessCompleted).ToString() select o).OrderBy(element => int.Parse(element.Attribute("Id").Value.Trim())).Select(item => item).FirstOrDefault();

                // Stays empty when no completed command exists, in which case nothing is
                // published.
                string lastInProcessCommandUniqueId=string.Empty;
                if (lastinProgress != null)
                {
                    // The upper-cased UniqueId is used further down to look the command up again
                    // in the queue.
                    lastInProcessCommandUniqueId = lastinProgress.Attribute("UniqueId").Value.ToUpper();
                    if (lastinProgress.Attribute("Name").Value.ToUpper() == "RESTARTSERVER")
                    {
                        //Find the process started timein client end.
                        string processStartDateTimeval = lastinProgress.Attribute("ProcessStartUTCTime").Value;
                        
                        //Read the system event log in client end.
                        EventLog applicationLog = new EventLog();
                        // Only entries written in the last 24 hours of local time are kept, so a
                        // restart older than a day is not seen.
                        applicationLog.Log = "System";
                        List<EventLogEntry> listItemsinLog = applicationLog.Entries.Cast<EventLogEntry>().Where(o => o.TimeWritten > DateTime.Now.AddDays(-1)).Select(s => s).ToList();
                        //get the event written when the event log service starts after a system start
                        var eventEntry = listItemsinLog.Where(y => y.EventID == 6005).Select(x => x).ToList();
                        // Takes the newest such entry by TimeGenerated, i.e. the most recent start
                        // within the day.
                        var lastEventEntryForShutDownIni= eventEntry.OrderByDescending(u=>u.TimeGenerated).FirstOrDefault();

                        // Starts at DateTime.MinValue; the en-US round trip leaves it unchanged,
                        // and it is only replaced when an entry was found.
                        DateTime dtvalForEventLogEntry = DateTime.MinValue;
                        dtvalForEventLogEntry = Convert.ToDateTime(dtvalForEventLogEntry.ToString(new CultureInfo("en-US")), new CultureInfo("en-US"));
                        if (lastEventEntryForShutDownIni != null)
                        {
                            // The local event time is converted to UTC so it can be compared with
                            // the command's ProcessStartUTCTime; the text round trip drops
                            // fractions of a second.
                            dtvalForEventLogEntry = Convert.ToDateTime(lastEventEntryForShutDownIni.TimeGenerated.ToUniversalTime().ToString(new CultureInfo("en-US")), new CultureInfo("en-US"));
                        }
                        // The stored start time is parsed as en-US text, month before day.
                        DateTime commandProcessDateTime = Convert.ToDateTime(processStartDateTimeval.ToString(new CultureInfo("en-US")), new CultureInfo("en-US"));
                        if (lastEventEntryForShutDownIni != null)
                        {
                            // A negative result means the command started before the latest start
                            // recorded in the log, so the restart is taken as done. Example:
                            // started 10:00:00 UTC, log entry 10:03:12 UTC gives a negative result
                            // and the completion is published; a log entry earlier than the start
                            // publishes nothing.
                            int result = DateTime.Compare(commandProcessDateTime, dtvalForEventLogEntry);
                            if (result < 0)
                            {
                                string validationMessage = string.Empty;
                                //Find out the validation file.
                                string nameOfCommands = ConfigurationManager.AppSettings["CommandLibraryPath"].ToUpper();
                                string strPathToLoadCommands = AppDomain.CurrentDomain.BaseDirectory + nameOfCommands;
                                strPathToLoadCommands += "\\" + "CommandLibrary.xml";

                                XDocument xmlCommandLibrary = XDocument.Load(strPathToLoadCommands);
                                if (xmlCommandLibrary != null)
                                {
                                    var fetchedCommandNode = (from o in xmlCommandLibrary.Descendants("Command") where o.Attribute("Name").Value.Trim().ToUpper() == "RESTARTSERVER" select o).Select(item => item).FirstOrDefault();
                                    // The result file name comes from the library's FileName for
                                    // the restart command: "Reboot.cmd" gives "Reboot_Result.xml".
                                    var validationFileName =Path.GetFileNameWithoutExtension(fetchedCommandNode.Attribute("FileName").Value.Trim());
                                    validationMessage = validationFileName+"_Result.xml";
                                }

                                //Get the guid.
                                string commandGuidVal = lastinProgress.Attribute("Guid").Value.Trim();

                                //Get the last inprogress impleentation.
                                var recentEntryCollection= (from o in CommandQueue.XmlDocCommandQueue.Descendants("Command") where o.Attribute("UniqueId").Value == lastInProcessCommandUniqueId select o).OrderBy(element => int.Parse(element.Attribute("Id").Value.Trim())).Select(item => item).FirstOrDefault();
                                // The queue is read again by UniqueId, and completion is published
                                // only if that entry still has ProcessCompleted status.
                                if (recentEntryCollection != null)
                                {
                                    if (recentEntryCollection.Attribute("Status").Value == ((int)CommandQueue.CommandStatus.ProcessCompleted).ToString())
                                    {
                                        UpdateCommandStatusPayload updateCommandPayLoard = new UpdateCommandStatusPayload();
                                        updateCommandPayLoard.Guid = commandGuidVal;
                                        updateCommandPayLoard.CommandStatus = UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessCompleted;
                                        updateCommandPayLoard.ResultFileName = validationMessage.Trim();
                                        updateCommandPayLoard.Message = "Server restart command completed.";
                                        NotificationManager.NotificationManager.NotificationManagerInstance.Publish<UpdateCommandStatusPayload>(updateCommandPayLoard);
                                    }
                                }
                            }
                        }
                    }
                }
                
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.FlowTrace, "End::InterpreterUtility::CheckRestartServerStatus()");
            }
            catch (Exception ex)
            {
                // Logged and handled rather than rethrown, so a failed check ends quietly on its
                // thread pool thread.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Informational, "Error::InterpreterUtility::CheckRestartServerStatus(): Error : " + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.UICatchPolicy);
            }
        }

        /// <summary>
        /// delegate method for command
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">event args for the event</param>
        private void OnCommandExecutionWaitTimerEvent(Object sender, ElapsedEventArgs e)
        {
            // Only an explicit "FALSE" cancels; slots still empty when the timer fires count as no
            // objection. Example: {"0":"TRUE","1":""} at timeout publishes accepted,
            // {"0":"TRUE","1":"FALSE"} publishes cancelled, and a machine with no user sessions is
            // accepted when the timer elapses.
            bool isOneofLoggedinUserCancelled = false;
            foreach (DictionaryEntry dictonaryEntryItem in loggedInUserResponseForCommand)
            {
                if (dictonaryEntryItem.Value.ToString() != string.Empty)
                {
                    if (dictonaryEntryItem.Value.ToString().Trim().ToUpper() == "FALSE")
                    {
                        isOneofLoggedinUserCancelled = true;
                        break;
                    }
                }
            }

            if (isOneofLoggedinUserCancelled == true)
            {
                UpdateCommandStatusPayload updateCommandPayLoard = new UpdateCommandStatusPayload();
                updateCommandPayLoard.Guid = currentProcessingCommandGuid;
                updateCommandPayLoard.CommandStatus = UpdateCommandStatusPayload.PayLoadCommandStatus.CommandCancelled;
                updateCommandPayLoard.Message = "User cancelled the command.";
                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<UpdateCommandStatusPayload>(updateCommandPayLoard);
            }
            else
            {
                UpdateCommandStatusPayload updateCommandPayLoard = new UpdateCommandStatusPayload();
                updateCommandPayLoard.Guid = currentProcessingCommandGuid;
                updateCommandPayLoard.CommandStatus = UpdateCommandStatusPayload.PayLoadCommandStatus.CommandAccepted;
                updateCommandPayLoard.Message = "User accepted the command.";
                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<UpdateCommandStatusPayload>(updateCommandPayLoard);
            }

            // Detaching, stopping and disposing the timer stops it from firing again for a command
            // already decided; setting the field to null makes ProcessCommand create a new timer
            // next time.
            if (commandWaitTimer.Enabled == true)
            {
                commandWaitTimer.Elapsed -= OnCommandExecutionWaitTimerEvent;
                commandWaitTimer.Stop();
                commandWaitTimer.Enabled = false;
                commandWaitTimer.Close();
                commandWaitTimer.Dispose();
                if (commandWaitTimer != null)
                    commandWaitTimer = null;
            }

            // Dropping the table and clearing the guid makes later responses for this command fail
            // the guid match and hit the null check in WaitingtimeofCommandExecution, so they
            // change nothing.
            if (loggedInUserResponseForCommand != null)
            {
                loggedInUserResponseForCommand.Clear();
                loggedInUserResponseForCommand = null;
            }

            currentProcessingCommandGuid = string.Empty;
        }

        //Wait time while invoking the command by MGT client based upon the client response by logged in users
        //One common , one to every individual logged in users in thin client.
        private void WaitingtimeofCommandExecution(OkayCancelResponsePayLoad okayCancelResponsePayLoad)
        {
            // Records whether this call took the lock, so the finally block releases only a lock
            // it acquired; Monitor.IsEntered is true only when the current thread already holds
            // it.
            bool isLockEntered = false;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.FlowTrace, "Begin::InterpreterUtility::WaitingtimeofCommandExecution()");

                if (!Monitor.IsEntered(hashTableSync))
                {
                    Monitor.Enter(hashTableSync);
                    isLockEntered = true;
                }

                // Responses for any command other than the one being waited on are ignored.
                if (okayCancelResponsePayLoad.StringValue == currentProcessingCommandGuid)
                {
                    string sessionNumber = string.Empty;
                    // Takes the first empty slot in Hashtable enumeration order; answers are
                    // counted, not tied to a particular session. If no slot is empty,
                    // sessionNumber stays empty and the assignment below adds the answer under
                    // that empty key.
                    foreach (DictionaryEntry dictonaryEntryItem in loggedInUserResponseForCommand)
                    {
                        if (dictonaryEntryItem.Value.ToString() == string.Empty)
                        {
                            sessionNumber = dictonaryEntryItem.Key.ToString();
                            break;
                        }
                    }

                    // Stores the "TRUE" or "FALSE" text that OnCommandExecutionWaitTimerEvent
                    // checks.
                    loggedInUserResponseForCommand[sessionNumber] = okayCancelResponsePayLoad.IsOkaySelected ? "TRUE" : "FALSE";
                }

                // A null table means no command is waiting, e.g. a decision was already made; the
                // finally block still releases the lock.
                if (loggedInUserResponseForCommand == null)
                    return;

                // Checks whether every session has answered; one empty slot keeps the wait going
                // until the timer elapses.
                bool areAllUsersProvideResponseForCommand = true;
                foreach (DictionaryEntry dictonaryEntryItem in loggedInUserResponseForCommand)
                {
                    if (dictonaryEntryItem.Value.ToString() == string.Empty)
                    {
                        areAllUsersProvideResponseForCommand = false;
                        break;
                    }
                }

                // With two sessions, the first answer leaves one slot empty and nothing happens;
                // the second fills the table and the decision is made at once, without waiting for
                // the timer. The handler ignores its sender and event arguments, so nulls are
                // passed.
                if (areAllUsersProvideResponseForCommand == true)
                {
                    object timerObject = null;
                    System.Timers.ElapsedEventArgs timerEventArgs = null;
                    OnCommandExecutionWaitTimerEvent(timerObject, timerEventArgs);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.FlowTrace, "End::InterpreterUtility::WaitingtimeofCommandExecution()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::InterpreterUtility:WaitingtimeofCommandExecution():" + ex.Message);
                throw;
            }
            finally
            {
                // The lock is released only if it is held and was taken by this call, so a thread
                // that already held it before the call keeps it.
                if (Monitor.IsEntered(hashTableSync))
                {
                    if (isLockEntered == true)
                        Monitor.Exit(hashTableSync);
                }
            }
        }
    }
}
