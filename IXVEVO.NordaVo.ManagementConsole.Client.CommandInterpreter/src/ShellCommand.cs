/*
 * Runs a script from the command library after checking it against an expected checksum and a
 * signature. The constructor stores the trimmed script file name and the checksum. Execute parses
 * the command XML for Guid and Parameters, publishes a start balloon and waits five seconds. It
 * then builds the script path under the application base folder and calls ValidateScriptFile
 * before passing the file name, Guid and parameter to InterpreterUtility. Any failure in Execute,
 * including a failed check, is logged and passed to the NotifyOnly policy without being rethrown.
 */
using System;
using System.IO;
using System.Linq;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;
using IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;

namespace IXVEVO.NordaVo.ManagementConsole.Client.CommandInterpreter
{

    public class ShellCommand : Command
    {
        string shellScriptFile;
        string checkSum;
        public ShellCommand(string commandName, string message,string scriptFile,string checkSum) : base(commandName,message)
        {

            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::ShellCommand:ShellCommand");
                // A null scriptFile fails here with a NullReferenceException, which goes to the
                // NotifyRethrow policy.
                shellScriptFile = scriptFile.Trim();
                // Stored untrimmed; ValidateScriptFile compares it exactly against the checksum
                // computed from the file.
                this.checkSum = checkSum;
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::ShellCommand:ShellCommand()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::ShellCommand:ShellCommand:Exception occurred while intializing in constructor" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.NotifyRethrow);
            }
            
        }
        public string ShellScriptFile { get { return shellScriptFile; } }
        public string CheckSum { get { return checkSum; } }


        public override void Execute(string commandXmlString) {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::ShellCommand:Execute");
                string commandName = string.Empty;
                string commandGuid = string.Empty;
                string commandParameter = string.Empty;

                System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Parse(commandXmlString);
                // Only the first Command element is read, and a missing Name, Guid or Parameters
                // attribute throws when Value is read.
                System.Xml.Linq.XElement commandElement = doc.Descendants(System.Xml.Linq.XName.Get("Command")).Select(item => item).FirstOrDefault();
                if (commandElement != null)
                {
                    commandName = commandElement.Attribute(System.Xml.Linq.XName.Get("Name")).Value.Trim();
                    commandGuid = commandElement.Attribute(System.Xml.Linq.XName.Get("Guid")).Value.Trim();
                    commandParameter = commandElement.Attribute(System.Xml.Linq.XName.Get("Parameters")).Value.Trim();
                }

                BalloonNotificationPayload beginMessage = new BalloonNotificationPayload();
                beginMessage.NotificationType = BalloonPayloadNotificationType.SimpleMessage;
                beginMessage.Message = "Command '" + CommandMessage + "' Processing started.";
                beginMessage.GeneralpanelVisibleTrueFalse = true;
                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<BalloonNotificationPayload>(beginMessage);

                System.Threading.Thread.Sleep(5000);

                // A missing CommandLibraryPath setting makes ToUpper throw on null. The folder
                // name is upper-cased before use.
                string libraryPath = System.Configuration.ConfigurationManager.AppSettings["CommandLibraryPath"].ToUpper();
                string baseFolder = AppDomain.CurrentDomain.BaseDirectory + libraryPath;
                // Example: base directory C:\App\, setting lib and script run.cmd give
                // C:\App\LIB\run.cmd.
                string scriptFile = baseFolder + "\\" + shellScriptFile;
                bool validateScript = false;
                validateScript = ValidateScriptFile(scriptFile);
                if (validateScript)
                {
                    // The full path is used only for validation; ExecuteCommand receives just the
                    // file name, the Guid and the parameter.
                    InterpreterUtility.InterpreterUtilityInstance.ExecuteCommand(shellScriptFile, commandGuid, commandParameter);
                }
                else
                {
                    throw new Exception("Command Validation failed.!");
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::ShellCommand:Execute");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::ShellCommand:Execute:" + ex.Message);
                // Nothing is rethrown here, so a failure ends at this point after logging and the
                // policy call, and the caller sees a normal return.
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.NotifyOnly);

            }

        }
        /// <summary>
        /// Returns true only when the file exists, a checksum was supplied, that checksum equals
        /// the one computed from the file and the signature check passes. Every other outcome
        /// throws with a message naming the step that failed.
        /// </summary>
        bool ValidateScriptFile(string fileName)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::ShellCommand:ValidateScriptFile");
                bool validationStatus = false;
                Utility utility = Utility.UtilityInstance;

                if (File.Exists(fileName))
                {
                    if (!string.IsNullOrEmpty(CheckSum))
                    {
                        string checkSumFromFile = utility.GetChecksum(fileName);
                        // Plain string equality, so the comparison is case-sensitive; a checksum
                        // that differs only in letter case fails.
                        if (CheckSum == checkSumFromFile)
                        {
                            validationStatus = utility.ValidateSignature(fileName);
                            if (!validationStatus)
                            {
                                validationStatus = false;
                                throw new Exception("Signature validation failed");
                            }
                        }
                        else
                        {
                            validationStatus = false;
                            throw new Exception("Checksum validation failed!");
                        }
                    }
                    else
                    {
                        validationStatus = false;
                        throw new Exception("Checksum is null or empty in library!");
                    }
                }
                else
                {
                    validationStatus = false;
                    throw new Exception("Script file " + fileName + " missing!");
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::ShellCommand:ValidateScriptFile");
                return validationStatus;
            }
            catch (Exception ex)
            {
                // Logs the failure and rethrows it, so Execute's catch reports the specific
                // message.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::ShellCommand:ValidateScriptFile:" + ex.Message);
                throw;
            }

        }



    }
}
