/*
 * Console entry point that turns command-line options into actions. It first normalises the
 * arguments and strips a fixed set of punctuation characters from each one through
 * ValidationParam, then dispatches on the first token. -RC, -CS and -SF pass validated arguments
 * to the singleton ClientServiceInterfaceCommunicationManager, which relays them over named pipes,
 * while -EC hands a command to RoutineCommandProcessor. Several tokens must appear in the fixed
 * list checked by IsAvailableinWhiteList, and any count or value mismatch prints Help instead of
 * acting. Main returns 0 after normal handling, including rejected input, and returns 100 from its
 * catch block if HandleException does not itself throw.
 */
using System;

namespace IXVEVO.NordaVo.ManagementConsole.ClientServiceInterface
{
    using ExceptionAndLogging;

    /// <summary>
    /// The main class of this console mode
    /// </summary>
    public class ClientServiceInterface
    {
        /// <summary>
        /// Main entry point
        /// </summary>
        /// <param name="args">string array args[0]= the option (-RC, -CS, -SF or -EC), the following entries are the arguments of that option.</param>
        /// <returns>int, 0 on completion or 100 for exception</returns>
        public static int Main(string[] args)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Begin::ClientServiceInterface:Main");
                // No arguments, or a lone "?", only prints usage, and Main still returns 0.
                if (args.Length == 0 || args[0] == "?")
                    Help();
                else
                {
                    string[] arg;
                    //this will be the tray sending arguments..called from notifier program.
                    if (args.Length == 1)
                    {
                        // A single argument is treated as one space-separated string, so "-SF
                        // setup.log" becomes ["-SF", "setup.log"]; consecutive spaces produce
                        // empty tokens, and these count toward the argument counts checked below.
                        arg = args[0].Trim().Split(' ');
                    }
                    else//called either from agent or commands
                        arg = args;
                    // Filtering happens before dispatch, so every whitelist lookup and length
                    // check below sees the stripped tokens; for example C:\logs;x arrives as
                    // C\logsx.
                    arg = ValidationParam(arg);
                    // Only the option token is upper-cased, so "-rc" matches here, while the other
                    // tokens are matched against the whitelist case-sensitively.
                    switch (arg[0].Trim().ToUpper())
                    {
                        case "-RC"://Registry Change.
                            // Exactly three tokens are expected: the option, the registry name and
                            // the value.
                            if (arg.Length != 3)
                            {
                                Console.WriteLine(@"Invalid arguments for Registry Change. Provide registry name and value");
                                Help();
                            }
                            else if (arg[1].Trim().ToString() != null && arg[2].Trim().ToString() != null)
                            {
                                // Only the registry name is checked against the whitelist and the
                                // value is forwarded as filtered; a name outside the list prints
                                // usage with no error line.
                                if (IsAvailableinWhiteList(arg[1].Trim().ToString()) == true)
                                {
                                    ClientServiceInterfaceCommunicationManager.CommunicationManagerInstance.NotifyRegistryChange(arg);
                                }
                                else
                                {
                                    Help();
                                }
                            }
                            else
                            {
                                Help();
                            }
                            break;
                        case "-CS"://Notify command completion status
                            // Seven tokens are expected: the option, status, command GUID,
                            // message, result file name, invoke type and session id.
                            if (arg.Length == 7)
                            {
                                // Status must be the literal "0" (failure) or "1" (success), and
                                // the communication manager treats only "1" as success.
                                if (arg[1].Trim() == "0" || arg[1].Trim() == "1")
                                {
                                    // The invoke type in arg[5] must be in the whitelist, and the
                                    // GUID and session id are capped at 39 characters; the message
                                    // and result file name get no check here beyond the character
                                    // filtering.
                                    if (IsAvailableinWhiteList(arg[5]) == true && arg[2].Length < 40 && arg[6].Length < 40)
                                    {
                                        ClientServiceInterfaceCommunicationManager.CommunicationManagerInstance.NotifyCommandExecutionStatus(arg);
                                    }
                                    else
                                    {
                                        Console.WriteLine("'" + arg[5].Trim() + "' is not recognized argument");
                                        Help();
                                    }
                                }
                                else
                                {
                                    Console.WriteLine(@"Invalid arguments for Command Status. Provide status (0 for failure, 1 for success) , current command GUID , message if any, result filename, invokeType, clientUniqueId");
                                    Help();
                                }
                            }
                            else
                            {
                                // The received token count is printed first, so a caller can see
                                // how its arguments were split.
                                Console.WriteLine(arg.Length.ToString());
                                Console.WriteLine(@"Invalid arguments for Command Status. Provide status (0 for failure, 1 for success) , current command GUID , message if any, result filename, invokeType, clientUniqueId");
                                Help();
                            }
                            break;
                        case "-SF"://Send installation file
                            if (arg.Length == 2)
                            {
                                // A name that is empty after trimming prints a message but, unlike
                                // the other rejections, does not print the usage text.
                                string fileName = arg[1].Trim().ToString().Trim();
                                if (fileName != string.Empty)
                                {
                                    ClientServiceInterfaceCommunicationManager.CommunicationManagerInstance.NotifyUploadfile(fileName);
                                }
                                else
                                {
                                    Console.WriteLine(@"File is empty");
                                }
                            }
                            else
                            {
                                Console.WriteLine(@"Invalid arguments for uploading file. Please provide the file name in UploadFileStore.");
                                Help();
                            }
                            break;
                        case "-EC"://Execute command asynchronously
                            //this will execute the process.
                            if (arg.Length == 5)
                            {
                                // The tokens are the command name, parameter, invoke type and
                                // session id; when any check fails, the break leaves the switch
                                // before anything runs.
                                string command = string.Empty;
                                string tParam = string.Empty;
                                string tInvokeType = string.Empty;
                                string checkThisSessionIdForSystemTray = string.Empty;
                                //Checking whitelist for command.
                                if (IsAvailableinWhiteList(arg[1]) == true)
                                {
                                    command = arg[1];
                                }
                                else
                                {
                                    Console.WriteLine("'" + arg[1].Trim() + "' is not recognized argument");
                                    Help();
                                    break;
                                }
                                // The parameter skips the whitelist, so only the character
                                // filtering in ValidationParam limits it.
                                tParam = arg[2];//parameter are not validated, since params contain white spaces valid characters are {[LetterNumerDigits]= ":",/,.,&,\,-,_}
                                if (IsAvailableinWhiteList(arg[3]) == true)
                                {
                                    tInvokeType = arg[3];
                                }
                                else
                                {
                                    Console.WriteLine("'" + arg[3].Trim() + "' is not recognized argument");
                                    Help();
                                    break;
                                }
                                // The session id must be under 40 characters, so a 39-character id
                                // passes and a 40-character one is rejected.
                                if (arg[4].Length < 40)
                                {
                                    checkThisSessionIdForSystemTray = arg[4];//Checking Size constraint for System tray SessionId.
                                }
                                else
                                {
                                    Console.WriteLine("'" + arg[4].Trim() + "' is not recognized argument");
                                    Help();
                                    break;
                                }
                                //FinalCheck and call the executor
                                RoutineCommandProcessor routineCommandProcessor = new RoutineCommandProcessor();
                                // This is reached only when all three checks have passed, and all
                                // processing is delegated to RoutineCommandProcessor.
                                routineCommandProcessor.ProcessCommand(command, tParam, tInvokeType, checkThisSessionIdForSystemTray);
                            }
                            else
                            {
                                Console.WriteLine(@"Invalid arguments for Execute Command. Please provide the command name , parameter ""[EMPTY]"" if null, commandInvoke Type., current session id ""[EMPTY]"" if not from system tray.");
                                Help();
                            }
                            break;
                        default:
                            // An unknown option prints the token and the usage text, and Main
                            // still returns 0.
                            Console.WriteLine("'" + arg[0].Trim() + "' is not recognized argument");
                            Help();
                            break;
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "End::ClientServiceInterface:Main");
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // One level of inner exception is printed; deeper ones are not.
                if (ex.InnerException != null)
                {
                    Console.WriteLine("InnerException:" + ex.InnerException.Message);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::ClientServiceInterface:Main : " + ex.Message);
                // The return 100 below is reached only if HandleException returns normally instead
                // of throwing.
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.Throw);
                return 100;
            }
        }

        /// <summary>
        /// Helper function to display the commands
        /// </summary>
        private static void Help()
        {
            try
            {
                // Only the usage text is printed; each caller decides whether an error line comes
                // before it.
                Console.WriteLine();
                Console.WriteLine(@"NordaVo Client Interface utility.");
                Console.WriteLine(@"Copyright (c) IXVEVO VELLABEX R&D. All rights reserved.");
                Console.WriteLine(@"Usage:-");
                Console.WriteLine(@"-------------------------------------Help-------------------------------------");
                Console.WriteLine(@"To notify registry change :            |   -RC <Registry Name> <Registry Value>");
                Console.WriteLine(@"To notify command status change :      |   -CS <Execution status (0 for failure, 1 for success)> <GUID of current command> <Message if any> <Result Filename> <Command Invoke Type (COMMAND or STANDALONE or SYSTEMTRAY> <client Unique Id (Only valid for STSTEMTRAY)>");
                Console.WriteLine(@"To send installatoin log :             |   -SF <file name in UploadFileStore folder>");
                Console.WriteLine(@"To execute command :                   |   -EC <command name> , <parameter ""[EMPTY]"" if null> , <commandInvoke Type (STANDALONE or SYSTEMTRAY)> <SessionId ""[EMPTY]"" if not from system tray.>");
                Console.WriteLine(@"------------------------------------------------------------------------------");
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This is to remove the blackListed charcters
        /// </summary>
        /// <param name="param">string[] param</param>
        /// <returns>string[]</returns>
        private static string[] ValidationParam(string[] param)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Begin::ValidationParam");
                // The passed array is changed in place and the same reference is returned, so the
                // caller's arg array is filtered too.
                for (int i = 0; i < param.Length; i++)
                {
                    // Every '|', ';', '&', ':', ',', ''' and '%' is removed while spaces and other
                    // characters stay, so "a|b;c&d:e,f'g%h" becomes "abcdefgh".
                    param[i] = param[i].Replace("|", string.Empty).Replace(";", string.Empty).Replace("&", string.Empty).Replace(":", string.Empty).Replace(",", string.Empty).Replace("'", string.Empty).Replace("%", string.Empty);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "End::ValidationParam");
                return param;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This is to check if the args is available in the whitelist collection.
        /// </summary>
        /// <param name="bWord">bWord,Checking Word</param>
        /// <returns>return result, true or false</returns>
        private static bool IsAvailableinWhiteList(string bWord)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Begin::IsAvailableinWhiteList");
                bool res = false;
                // The list is rebuilt on every call, and entries that repeat do not change the
                // result.
                System.Collections.Generic.List<string> messageType = new System.Collections.Generic.List<string> { "SYSTEMTRAY", "STANDALONE", "COMMAND", "[EMPTY]", "0", "1", "Backup_Restore_Status", "Completed_Failure", "abcd", "-RC", "-CS", "-SF", "-EC", "Installation_Status", "Backup_Restore_Status", "Reboot", "Reinstall", "No_Installation", "Installation_Pending", "InProgress", "Completed_Success", "Completed_Failure", "No_Backup", "No_Restore", "InProgress", "Backup_Completed_Success", "Backup_Completed_Failure", "Restore_Completed_Success", "Restore_Completed_Failure", "Restore_Needed", "Restore_NotNeeded", "HEARTBEAT", "TASKCHECK", "UNREGISTER", "RESTARTSERVER", "RESTARTSERVICE", "SYSTEMDIAGNOSIS", "UPDATEAUTHKEY", "SENDDIAGNOSTICSLOG", "SETCRL", "STOPSERVICE", "REINSTALL", "SETSIGNATUREVALIDATION", "UPDATEJAMCONFIG" };
                // Contains uses ordinal, case-sensitive equality, so "systemtray" is rejected
                // while "SYSTEMTRAY" passes, and a null word gives false.
                if (messageType.Contains(bWord))
                {
                    res = true;
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "End::IsAvailableinWhiteList:");
                return res;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
