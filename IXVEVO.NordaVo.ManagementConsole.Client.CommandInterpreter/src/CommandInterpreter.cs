/*
 * A process-wide singleton loads a command library from an XML file into a name-keyed table when
 * it is built, then handles two kinds of string notifications that carry command XML. Each handler
 * parses the XML, reads Name and Guid from the first Command element and looks the command up by
 * name. RunCommand then calls Execute on the command. SendCommandForUserAction instead passes the
 * XML and the command's CommandMessage to InterpreterUtility. RunCommand reports parse errors,
 * lookup misses and Execute exceptions by publishing an UpdateCommandStatusPayload marked
 * ProcessFailed, while SendCommandForUserAction reports only lookup misses. The table is filled
 * only during construction and is read afterwards from background-thread handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Collections;

using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;
using IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;

namespace IXVEVO.NordaVo.ManagementConsole.Client.CommandInterpreter
{
    /// <summary>
    /// Singleton class ,Deals with processing of all commands.
    /// </summary>
    public class CommandInterpreter
    {
        /// <summary>
        /// Volatile so that the unlocked first null check in CommandInterpreterInstance sees the
        /// instance reference only after it has been fully assigned.
        /// </summary>
        private static volatile CommandInterpreter instance;

        /// <summary>
        /// Used only to serialise creation of the singleton.
        /// </summary>
        private static object syncRootForCommandInterpreterInstance = new object();

        /// <summary>
        /// Maps each command's CommandName to its Command object. A lookup with an unknown key
        /// returns null, which both handlers test for.
        /// </summary>
        private Hashtable commands = new Hashtable();

        /// <summary>
        /// Constructor
        /// </summary>
        private CommandInterpreter()
        {
            // If InitCommands throws, the rest of this block is skipped, so neither handler is
            // subscribed. The catch below then applies the LogNeverRethrow policy.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.InfoTrace, "Begin::CommandInterpreter:CommandInterpreter");
                this.InitCommands();

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.InfoTrace, "Begin::CommandInterpreter:CommandInterpreter(): Subscribe NotifyCommandElementToProcess");

                // Removing any existing subscription for this handler first keeps it from being
                // registered twice.
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(SendCommandForUserAction);
                // Runs on a background thread and only for NotifyCommandInQueueToUser
                // payloads; the false argument means the subscriber is held by a strong reference.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(SendCommandForUserAction, Microsoft.Practices.Prism.Events.ThreadOption.BackgroundThread, false, (i) => (i.StringPayloadEnum == StringValuePayloadEnum.NotifyCommandInQueueToUser));

                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(RunCommand);
                // Same pattern as above, filtered to NotifyCommandElementToProcess payloads so
                // the two handlers never receive each other's notifications.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(RunCommand, Microsoft.Practices.Prism.Events.ThreadOption.BackgroundThread, false, (i) => (i.StringPayloadEnum == StringValuePayloadEnum.NotifyCommandElementToProcess));

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.InfoTrace, "End::CommandInterpreter:CommandInterpreter");
            }
            catch (Exception exception)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ErrorTrace, string.Concat("Exception::CommandInterpreter:CommandInterpreter:Exception occurred while intializing in constructor", exception.Message));
                NordaVoExceptionAndLogger.HandleException(exception, NordaVoExceptionPolicy.LogNeverRethrow);
            }
        }
        /// <summary>
        /// Property to get Singleton instance of Command Interpreter
        /// </summary>
        public static CommandInterpreter CommandInterpreterInstance
        {
            get
            {
                // Double-checked locking: this outer check avoids taking the lock once the
                // instance exists, and the inner check stops two threads that both saw null from
                // each building one.
                if (instance == null)
                {
                    lock (syncRootForCommandInterpreterInstance)
                    {
                        if (instance == null)
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.InfoTrace, "CommandInterpreter:CommandInterpreterInstance:Creating new CommandInterpreter Instance");
                            // Building the instance loads the library from disk and starts both
                            // subscriptions, so the first read of this property is what activates
                            // command handling.
                            instance = new CommandInterpreter();
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.InfoTrace, "CommandInterpreter:CommandInterpreterInstance:Created new CommandInterpreter Instance successfully");
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// To find a command and execute it
        /// </summary>
        /// <param name="commandElement">payload holding the command xml to process</param>
        public void RunCommand(StringValuePayload commandElement)
        {
            // These empty defaults matter when parsing fails or no Command element exists. In the
            // second case the lookup uses the empty key and ends in the not-found branch, unless a
            // library command has an empty name.
            string commandName = string.Empty;
            string commandGuid = string.Empty;
            // Only CRLF pairs are removed; a lone "\n" stays. For example, "  <Command Name='A'
            // Guid='1'/>\r\n" becomes "<Command Name='A' Guid='1'/>", and this cleaned string is
            // what Execute receives.
            string commandXmlString = commandElement.StringValue.Trim().Replace("\r\n", string.Empty);

            try
            {
                XDocument selectedCommand = XDocument.Parse(commandXmlString);

                // Descendants on the document includes the root element, so the Command element
                // may be the root or nested at any depth. Only the first one found is used.
                XElement selectedElement = (from item in selectedCommand.Descendants("Command")
                                            select item).FirstOrDefault();

                if (null != selectedElement)
                {
                    // Name and Guid attributes are required here; if either is missing, a Failed
                    // status is published.
                    commandName = selectedElement.Attribute("Name").Value.Trim();
                    commandGuid = selectedElement.Attribute("Guid").Value.Trim();
                }
            }
            catch (Exception parseException)
            {
                UpdateCommandStatusPayload commandStatusPayload = new UpdateCommandStatusPayload();
                // Every exception in the try block happens before the Guid assignment completes,
                // so the Guid published here is the empty string.
                commandStatusPayload.Guid = commandGuid;
                commandStatusPayload.CommandStatus = UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessFailed;
                commandStatusPayload.Message = parseException.Message;

                NotificationManager.NotificationManager.NotificationManagerInstance.Publish(commandStatusPayload);
                // Returning here keeps a failed parse from going on to the lookup.
                return;
            }
            //attempt to find the command
            Command cmd = (Command)this.commands[commandName];

            // Casting a null Hashtable result to Command is allowed, so an unknown name lands here
            // rather than throwing.
            if (null == cmd)
            {
                UpdateCommandStatusPayload commandStatusPayload = new UpdateCommandStatusPayload();
                commandStatusPayload.Guid = commandGuid;
                commandStatusPayload.CommandStatus = UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessFailed;
                commandStatusPayload.Message = "Command not found in library.";

                NotificationManager.NotificationManager.NotificationManagerInstance.Publish(commandStatusPayload);
            }
            else
            { // execute the command
                try
                {
                    // On success nothing is published from this method. Any exception thrown by
                    // Execute becomes a ProcessFailed status carrying that exception's message and
                    // the command's Guid.
                    cmd.Execute(commandXmlString);
                }
                catch (Exception exc)
                {
                    string exceptionMessage = exc.Message;

                    UpdateCommandStatusPayload commandStatusPayload = new UpdateCommandStatusPayload();
                    commandStatusPayload.Guid = commandGuid;
                    commandStatusPayload.CommandStatus = UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessFailed;
                    commandStatusPayload.Message = exceptionMessage;

                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish(commandStatusPayload);
                }
            }
        }

        /// <summary>
        /// Runs for NotifyCommandInQueueToUser payloads. Unlike RunCommand it has no try/catch, so
        /// malformed XML or a missing Name or Guid attribute throws out of the handler and no
        /// failed status is published.
        /// </summary>
        private void SendCommandForUserAction(StringValuePayload commandElement)
        {
            string commandName = string.Empty;
            string commandGuid = string.Empty;
            string commandXmlString = commandElement.StringValue.Trim().Replace("\r\n", string.Empty);

            XDocument selectedCommand = XDocument.Parse(commandXmlString);

            XElement selectedElement = (from item in selectedCommand.Descendants("Command")
                                        select item).FirstOrDefault();

            if (null != selectedElement)
            {
                commandName = selectedElement.Attribute("Name").Value.Trim();
                commandGuid = selectedElement.Attribute("Guid").Value.Trim();
            }
            //attempt to find the command
            Command cmd = (Command)this.commands[commandName];

            if (null == cmd)
            {
                UpdateCommandStatusPayload commandStatusPayload = new UpdateCommandStatusPayload();
                commandStatusPayload.Guid = commandGuid;
                commandStatusPayload.CommandStatus = UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessFailed;
                commandStatusPayload.Message = "Command not found in library.";

                NotificationManager.NotificationManager.NotificationManagerInstance.Publish(commandStatusPayload);
            }
            else
            { // forward the command for processing
                // The Message attribute loaded from the library is passed to ProcessCommand as the
                // target, not shown to the user as help text.
                string commandTarget = cmd.CommandMessage;
                InterpreterUtility.InterpreterUtilityInstance.ProcessCommand(commandXmlString, commandTarget);
            }
        }


        /// <summary>
        /// To initialize the command reading from xml to cmd map
        /// </summary>
        private void InitCommands()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.InfoTrace, "Begin::CommandInterpreter:InitCommands");
                // List of commands
                string commandLibraryFolderPath = System.Configuration.ConfigurationManager.AppSettings["CommandLibraryPath"].ToUpper();
                // The setting is appended directly to the base directory. For example, a setting
                // of "lib" gives BaseDirectory + "LIB\CommandLibrary.xml".
                string commandPathXml = AppDomain.CurrentDomain.BaseDirectory + commandLibraryFolderPath;
                commandPathXml += @"\CommandLibrary.xml";
                // XDocument.Load throws if the file is missing or malformed, which ends loading
                // through the rethrowing catch.
                XDocument selectedCommands = XDocument.Load(commandPathXml);
                if (selectedCommands != null)
                {
                    List<XElement> commandslist = (from item in selectedCommands.Descendants("Command")
                                                   select item).ToList();
                    // The string cast yields null when Trigger is absent, so that entry matches
                    // neither filter and is skipped. The comparison is case-sensitive, so "shell"
                    // is skipped too.
                    List<XElement> selectedShellCommands = (from it in commandslist where (string)it.Attribute("Trigger") == "SHELL" select it).ToList();

                    foreach (XElement tmp in selectedShellCommands)
                    {
                        // All four attributes are required; a missing one throws and stops loading
                        // any remaining commands. Only FileName is trimmed. Name is stored
                        // untrimmed while the handlers trim the incoming name, so a library name
                        // with surrounding spaces is never matched.
                        this.AddCommandToMemory(new ShellCommand(tmp.Attribute("Name").Value,
                            tmp.Attribute("Message").Value,
                            tmp.Attribute("FileName").Value.Trim(),
                            tmp.Attribute("CheckSum").Value));
                    }
                    // Shell commands are added first, so a notification command that reuses a
                    // shell command's name fails on Add and aborts loading.
                    List<XElement> selectedNotificationCommands = (from it in commandslist where (string)it.Attribute("Trigger") == "NOTIFICATION" select it).ToList();
                    foreach (XElement tmp in selectedNotificationCommands)
                    {
                        // Notification commands take only Name and Message from the library entry.
                        this.AddCommandToMemory(new NotificationCommands(tmp.Attribute("Name").Value,
                            tmp.Attribute("Message").Value
                            ));
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.InfoTrace, "End::CommandInterpreter:InitCommands");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ErrorTrace, "Error::CommandInterpreter:InitCommands" + ex.Message);
                // Rethrowing lets the constructor's catch see the load failure, which skips the
                // subscriptions.
                throw;
            }
        }

        /// <summary>
        /// To add a command to the command map
        /// </summary>
        /// <param name="command">An instance of Command</param>
        private void AddCommandToMemory(Command command)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.InfoTrace, "Begin::CommandInterpreter:AddCommand");
                // Hashtable.Add throws on a duplicate name or a null key; that exception is logged
                // and rethrown up through InitCommands.
                this.commands.Add(command.CommandName, command);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.InfoTrace, "End::CommandInterpreter:AddCommand");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ErrorTrace, "Error::CommandInterpreter:AddCommand" + ex.Message);
                throw;
            }
        }
    }
}
