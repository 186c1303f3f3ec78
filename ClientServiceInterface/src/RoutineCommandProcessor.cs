/*
 * Looks up a command by name in an XML command library under the application's base directory,
 * checks the mapped script file's checksum and, when configured, its signature, then runs it as a
 * hidden child process and waits for it to finish. ProcessCommand is the entry point: it finds the
 * library entry and calls ValidateScriptFile before ExecuteCommand. Any failure is logged and
 * rethrown. ExecuteCommand builds a six-argument quoted command line, escaping the caller's
 * parameters and session id with EscapeArgument. After the process exits, it calls
 * UpdateTrayCommandStatusRegistry, which records a pipe-delimited status in the registry for
 * system tray invocations.
 */
using System;
using System.Linq;
using System.Text;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Xml.Linq;

using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;

namespace IXVEVO.NordaVo.ManagementConsole.ClientServiceInterface
{
    public class RoutineCommandProcessor
    {
        #region publicMethods

        /// <summary>
        /// Entry point. The command name is trimmed and upper-cased, and a null or empty name
        /// becomes an empty string, so matching against the library ignores case and surrounding
        /// spaces.
        /// </summary>
        public void ProcessCommand(string commandName, string parameter, string commandInvokeType, string sessionId)
        {
            bool isVaid = false;
            string commandLibraryPath = string.Empty;
            string basePath = string.Empty;
            string file = string.Empty;
            
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::RoutineCommandProcessor:ProcessCommand");
                isVaid = false;
               
                commandName = string.IsNullOrEmpty(commandName) ? string.Empty : commandName.Trim().ToUpper();
                
                commandLibraryPath = ConfigurationManager.AppSettings["CommandLibraryPath"].ToUpper();
                // BaseDirectory is joined to the setting with no separator added. For example,
                // "C:\App\" and "Scripts" give "C:\App\SCRIPTS", and the library is then read from
                // "C:\App\SCRIPTS\CommandLibrary.xml".
                basePath = AppDomain.CurrentDomain.BaseDirectory + commandLibraryPath;
                // The full script path is built by appending the entry's FileName to this base
                // path further down.
                file = basePath;
                string xmlFilePath = basePath + "\\" + "CommandLibrary.xml";
                XDocument commandLibrary = XDocument.Load(xmlFilePath);
                
                if (commandLibrary != null)
                {
                    string fileName = string.Empty;
                    string checkSum = string.Empty;

                    // Searches every Command element at any depth. If several have the same
                    // normalized Name, the first in document order wins.
                    var commandRecord = (from item in commandLibrary.Descendants("Command")
                                         where item.Attribute("Name").Value.ToUpper().Trim() == commandName
                                         select item).FirstOrDefault();

                    if (commandRecord != null)
                    {
                        // FileName and CheckSum are trimmed before use, and an empty FileName is
                        // rejected below.
                        fileName = commandRecord.Attribute("FileName").Value.Trim();
                        checkSum = commandRecord.Attribute("CheckSum").Value.Trim();

                        if (!string.IsNullOrEmpty(fileName))
                        {
                            file = file + "\\" + fileName;
                            isVaid = false; 
                            // ValidateScriptFile throws on every failure it detects, so a failed
                            // check normally leaves through the catch block rather than the else
                            // branch.
                            isVaid = ValidateScriptFile(file, checkSum);

                            if (isVaid == true)
                            {
                                // Only the bare file name is passed on, because ExecuteCommand
                                // rebuilds the base path from configuration itself.
                                ExecuteCommand(fileName, parameter, commandInvokeType, commandName, sessionId);
                            }
                            else
                            {
                                throw new Exception("Script file validation failed");
                            }
                        }
                        else
                        {
                            throw new Exception("Script file not found");
                        }
                    }
                    else
                    {
                        throw new Exception("Specified command not found in library");
                    }

                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::RoutineCommandProcessor:ProcessCommand");
            }
            catch (Exception ex)
            {
                // The message is written to the console and to the log, then the exception goes to
                // the handler with a rethrow policy before being thrown to the caller.
                System.Console.WriteLine(ex.Message);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::RoutineCommandProcessor:ProcessCommand: " + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.ReThrow);
                throw ex;
            }
        }

        #region RegistryFunctions
        /// <summary>
        /// Records command progress as "flag|time|SESSION|COMMAND". The flag is "1" while running
        /// and "0" when finished.
        /// </summary>
        private void UpdateTrayCommandStatusRegistry(bool isInProgress, string commandInvokeType, string sessionId, string commandName)
        {
            // Registry status is only tracked for SYSTEMTRAY commands, and further down only when
            // InstallTypeSWOnly reads "1".
            if (commandInvokeType.ToUpper().Trim() == CommandInvokeType.SYSTEMTRAY.ToString())
            {
                bool isSoftwareOnly = false;
                sessionId = string.IsNullOrEmpty(sessionId) ? string.Empty : sessionId.ToUpper().Trim();
                
                isSoftwareOnly = RegistryClass.RegClassInstance.GetRegistryFieldValue("InstallTypeSWOnly").ToUpper().Trim() == "1" ? true : false;

                
                if (isSoftwareOnly == true)
                {
                    string registryKey = string.Empty; 

                    DateTime dt = DateTime.Now;
                    // The en-US culture fixes the time format, so the stored value looks the same
                    // whatever the machine culture is.
                    string executionStartTime = dt.ToString(new System.Globalization.CultureInfo("en-US")).ToString();
                    commandName = string.IsNullOrEmpty(commandName) ? string.Empty : commandName.ToUpper().Trim();
                    // For example, isInProgress false with session "s1" and command "backup" gives
                    // "0|<time>|S1|BACKUP". The time is taken when this method runs, not when the
                    // script started.
                    registryKey = (isInProgress == true ? "1" : "0") + "|" + executionStartTime + "|" + sessionId + "|" + commandName;

                    if (isInProgress == true)
                    {
                        RegistryClass.RegClassInstance.EditPublicFieldValue("TrayCommandStatus", registryKey);
                    }
                    else
                    {
                        // When marking a command finished, the value is overwritten only if the
                        // registry field is already non-empty, so no new status entry is created.
                        string registryValue = RegistryClass.RegClassInstance.GetRegistryPublicFieldValue("TrayCommandStatus").Trim().ToUpper().ToString();

                        if (!string.IsNullOrEmpty(registryValue))
                        {
                            RegistryClass.RegClassInstance.EditPublicFieldValue("TrayCommandStatus", registryKey);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the validated script. Only the STANDALONE and SYSTEMTRAY invoke types are accepted,
        /// compared by their enum names after trimming and upper-casing. Any other value throws.
        /// </summary>
        private void ExecuteCommand(string fileName, string parameters, string commandInvokeType, string commandName, string sessionId)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::RoutineCommandProcessor:ExecuteCommand");
                commandInvokeType = string.IsNullOrEmpty(commandInvokeType) ? string.Empty : commandInvokeType.Trim().ToUpper();

                if (commandInvokeType == CommandInvokeType.STANDALONE.ToString() || commandInvokeType == CommandInvokeType.SYSTEMTRAY.ToString())
                {   

                    string commandLibraryPath = ConfigurationManager.AppSettings["CommandLibraryPath"].ToUpper();
                    string basePath = AppDomain.CurrentDomain.BaseDirectory + commandLibraryPath;
                    string scriptToBeExecuted = basePath + "\\" + fileName;
                    // The first positional argument is always the literal placeholder "[EMPTY]".
                    string argument1 = string.Format("[EMPTY]");
                    sessionId = string.IsNullOrEmpty(sessionId) ? "[EMPTY]" : sessionId.Trim();
                    // Only SYSTEMTRAY commands carry a real session id; STANDALONE always sends
                    // "[EMPTY]".
                    sessionId = commandInvokeType == CommandInvokeType.SYSTEMTRAY.ToString() ? sessionId : "[EMPTY]";

                    parameters = string.IsNullOrEmpty(parameters) ? string.Empty : parameters.Trim();
                    // Whitespace-only or missing parameters become "[EMPTY]", so every positional
                    // slot the script receives is non-empty.
                    parameters = string.IsNullOrEmpty(parameters.Trim()) ? "[EMPTY]" : parameters.Trim();
                    commandInvokeType = string.IsNullOrEmpty(commandInvokeType) ? CommandInvokeType.NOT_DEFINED.ToString() : commandInvokeType.ToUpper().Trim();

                    // Six quoted arguments are passed in this order: placeholder, parameters,
                    // invoke type, file name, base path, session id. Only parameters and session
                    // id go through EscapeArgument. For example, parameters a"b become a\"b, which
                    // the script parses back as a"b.
                    parameters = string.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\" \"{4}\" \"{5}\"", argument1, EscapeArgument(parameters), commandInvokeType, fileName, basePath, EscapeArgument(sessionId));

                    Process completingProcess = new Process();
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Info::ExecuteExternalCommand:ExecuteScript Command : " + scriptToBeExecuted + " " + parameters);
                    // With UseShellExecute false and CreateNoWindow set, the script runs without a
                    // visible window and without the user profile loaded.
                    completingProcess.StartInfo.RedirectStandardOutput = false;
                    completingProcess.StartInfo.FileName = scriptToBeExecuted;
                    completingProcess.StartInfo.Arguments = parameters;
                    completingProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    completingProcess.StartInfo.CreateNoWindow = true;
                    completingProcess.StartInfo.UseShellExecute = false;
                    completingProcess.StartInfo.LoadUserProfile = false;
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "ExecuteExternalCommand:ExecuteScript: fileName:" + fileName + " " + (string.IsNullOrEmpty(parameters.Trim()) ? string.Empty : parameters.Trim()));

                    try
                    {
                        completingProcess.Start();
                    }
                    catch (Exception exp)
                    {
                        // On a start failure, the error is logged, and tray callers are sent
                        // status 100, the same number as ExitCode.Error.
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::RoutineCommandProcessor:ExecuteCommand:Process Start failed" + exp.Message);

                        if (commandInvokeType == CommandInvokeType.SYSTEMTRAY.ToString())
                        {
                            ClientServiceInterfaceCommunicationManager.CommunicationManagerInstance.SendCommandStatusToTray(100, commandName, CommandInvokeType.SYSTEMTRAY, string.Empty, sessionId);
                        }
                    }

                    // Blocks with no timeout, so the calling thread waits as long as the script
                    // runs. The script's exit code is not read.
                    completingProcess.WaitForExit();

                    //Update registry that job is in progress or not
                    UpdateTrayCommandStatusRegistry(false, commandInvokeType, sessionId, commandName);

                    completingProcess.Close();
                    completingProcess.Dispose();

                    if (completingProcess != null)
                    {
                        completingProcess = null;
                    }
                }
                else
                {
                    throw new Exception("Commandtype is not valid for this context.");
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::RoutineCommandProcessor:ExecuteCommand");
            }
            catch (Exception exp)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::RoutineCommandProcessor:ExecuteCommand:" + exp.Message);
                // A bare throw keeps the original stack trace for ProcessCommand's handler.
                throw;
            }
        }

        /// <summary>
        /// Escapes a value that the caller wraps in double quotes, following Windows command-line
        /// parsing rules. Backslashes stay literal unless they come before a quote or the closing
        /// quote.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            StringBuilder escaped = new StringBuilder();
            // Counts the run of backslashes seen but not yet written, because how many to emit
            // depends on the next character.
            int backslashCount = 0;

            foreach (char character in value)
            {
                if (character == '\\')
                {
                    backslashCount++;
                    continue;
                }

                if (character == '"')
                {
                    // Before a quote, each pending backslash is doubled and one more is added to
                    // escape the quote itself. For example, \" becomes \\\".
                    escaped.Append('\\', backslashCount * 2 + 1);
                }
                else
                {
                    escaped.Append('\\', backslashCount);
                }

                backslashCount = 0;
                escaped.Append(character);
            }

            // Trailing backslashes are doubled so they do not escape the closing quote. For
            // example, C:\dir\ becomes C:\dir\\, which parses back to C:\dir\.
            escaped.Append('\\', backslashCount * 2);
            return escaped.ToString();
        }

        /// <summary>
        /// Checks, in order, that the file exists, that the library checksum is non-empty and
        /// equals the computed one, and optionally the signature. It returns true or throws.
        /// </summary>
        private bool ValidateScriptFile(string fileName, string checkSum)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::RoutineCommandProcessor:ValidateScriptFile");
                bool isValid = false;
          
                // The shared Utility instance supplies both the checksum computation and the
                // signature check.
                Utility utility = Utility.UtilityInstance;

                if (File.Exists(fileName))
                {
                    if (!string.IsNullOrEmpty(checkSum))
                    {
                        // Compare checksum with library value.
                        string actualChecksum = utility.GetChecksum(fileName);
                        // String equality here is ordinal and case-sensitive, so the library value
                        // must use the same casing that GetChecksum produces.
                        if (checkSum == actualChecksum)
                        {

                            #region See if signature verification is enabled in app.config.
                            // Re-reads appSettings from the configuration file, so a change to the
                            // signature flag applies without restarting the process.
                            ConfigurationManager.RefreshSection("appSettings");
                            string verifyCertificate = ConfigurationManager.AppSettings["CheckForSingatureValidation"];

                            // Only the value "true", ignoring case and surrounding spaces, enables
                            // signature checking. A missing or different value disables it.
                            if (verifyCertificate != null && string.IsNullOrWhiteSpace(verifyCertificate) == false && verifyCertificate.Trim().ToLower() == "true")
                            {
                                isValid = utility.ValidateSignature(fileName);

                                if (isValid == false)
                                {
                                    isValid = false;
                                    throw new Exception("Signature validation failed");
                                }
                            }
                            else
                            {
                                isValid = true;
                                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "ExecuteExternalCommand:ValidateScriptFile: ValidateSignature is turned off");
                            }
                            #endregion End of signature verification.
                        }
                        else
                        {
                            isValid = false;
                            throw new Exception("Checksum validation failed!");
                        }
                    }
                    else
                    {
                        isValid = false;
                        throw new Exception("Checksum is null or empty in library!");
                    }
                }
                else
                {
                    isValid = false;
                    throw new Exception("Script file " + fileName + " missing!");
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::RoutineCommandProcessor:ValidateScriptFile");
                return isValid;
            }
            catch (Exception exp)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::RoutineCommandProcessor:ValidateScriptFile:" + exp.Message);
                // Every validation failure is logged here and then passed back to ProcessCommand.
                throw exp;
            }
        }
        #endregion RegistryFunctions
        #endregion publicMethods
    }
}
