/*
 * Launches a script from the configured command library as a separate process, one launch per
 * script name at a time. ExecuteScript takes a machine-wide named mutex keyed by the file name and
 * resolves the path against the library folder. It rejects paths that IsInsideFolder finds outside
 * that folder, then passes six quoted, escaped arguments built with EscapeArgument. Any failure is
 * logged and reported through CommunicationManager with the command GUID, and the mutex is
 * released in the finally block only if it was acquired.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Configuration;
using System.IO;

using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using System.Diagnostics;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;

namespace IXVEVO.NordaVo.MC.ExecuterService
{
    public sealed class ExecuteExternalCommand
    {
        private static Mutex commandExecuteMutex;

        #region Public Members

        public void ExecuteScript(string fileName, string commandGuid, string parameters, string commandInvokeType, string sessionId)
        {
            Mutex commandMutex = null;
            bool mutexOwned = false;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.InformationalMessage, "Begin::ExecuteExternalCommand:ExecuteScript");
                bool createdNew;
                MutexSecurity mSec = new MutexSecurity();
                // Grants every user Modify and Synchronize on the mutex, so processes running
                // under other accounts can open and wait on the same named mutex.
                MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Allow);
                mSec.AddAccessRule(rule);
                // The mutex name is the script file name, so concurrent calls for the same script
                // queue here while different scripts run in parallel.
                commandMutex = new Mutex(false, fileName, out createdNew, mSec);
                commandMutex.WaitOne();
                // Set only after WaitOne returns, so the finally block never releases a mutex this
                // thread does not hold.
                mutexOwned = true;
                string cmdLibArgs = ConfigurationManager.AppSettings["CommandLibraryPath"].ToUpper();
                // The setting is upper-cased before joining, and the base directory is expected to
                // end with a separator for the concatenation to form a path.
                string cmdLibrary = AppDomain.CurrentDomain.BaseDirectory + cmdLibArgs;
                //Create the command with fileName

                string command = string.Empty;

                command = cmdLibrary + "\\" + fileName;
                // Rejects names such as "..\other.exe" that resolve outside the library, as well
                // as an empty name, before anything is started.
                if (string.IsNullOrEmpty(fileName) || !IsInsideFolder(command, cmdLibrary))
                {
                    throw new ArgumentException("The command file must be located inside the command library folder.");
                }
                // A blank GUID or session becomes "[EMPTY]", so each positional argument the
                // script receives is non-empty.
                commandGuid = string.IsNullOrEmpty(commandGuid.Trim()) ? "[EMPTY]" : commandGuid.Trim();
                sessionId = string.IsNullOrEmpty(sessionId.Trim()) ? "[EMPTY]" : sessionId.Trim();
                //Get the parameters
                parameters = string.IsNullOrEmpty(parameters.Trim()) ? string.Empty : parameters.Trim();

                parameters = string.IsNullOrEmpty(parameters.Trim()) ? "[EMPTY]" : parameters.Trim();
                commandInvokeType = string.IsNullOrEmpty(commandInvokeType) ? CommandInvokeType.COMMAND.ToString() : commandInvokeType.ToUpper().Trim();
                // Argument order is GUID, parameters, invoke type, file name, library folder,
                // session; the launched script reads them by position.
                parameters = string.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\" \"{4}\" \"{5}\"", EscapeArgument(commandGuid), EscapeArgument(parameters), EscapeArgument(commandInvokeType), EscapeArgument(fileName), EscapeArgument(cmdLibrary), EscapeArgument(sessionId));

                //Begin external process
                Process p;
                p = new Process();

                //Log the path to the command line args which external command run
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, "Info::ExecuteExternalCommand:ExecuteScript Command : " + command + " " + parameters);

                p.StartInfo.RedirectStandardOutput = false;
                p.StartInfo.FileName = command;
                p.StartInfo.Arguments = parameters;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.CreateNoWindow = true;
                // With shell execution off, FileName is started directly as an executable and no
                // shell file association is used.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.LoadUserProfile = false;

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.MethodStart, "ExecuteExternalCommand:ExecuteScript: fileName:" + fileName + " " + (string.IsNullOrEmpty(parameters.Trim()) ? string.Empty : parameters.Trim()));

                try
                {
                    p.Start();
                }
                catch (Exception ex)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.ErrorOccurred, "Error::ExecuteExternalCommand:ExecuteScript:Process Start failed" + ex.Message);
                    // Reports the start failure as a failed execution for this GUID; execution
                    // then continues to the cleanup below.
                    CommunicationManager.CommunicationManagerInstance.NotifyCommandExecutionStatus(false, commandGuid, ex.Message, String.Empty);
                }

                // The process is not waited on, so the mutex covers only the launch, and the
                // script's own exit code is never observed here.
                p.Close();
                p.Dispose();
                if (p != null)
                {
                    p = null;
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.InformationalMessage, "End::ExecuteExternalCommand:ExecuteScript");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ErrorOccurred, "Error::ExecuteExternalCommand:ExecuteScript:Exception occurred while Running exe file:" + ex.Message);

                // If the failure happened before the GUID was normalized, the GUID is reported as
                // it was passed in.
                CommunicationManager.CommunicationManagerInstance.NotifyCommandExecutionStatus(false, commandGuid, ex.Message, String.Empty);

            }
            finally
            {
                if (mutexOwned)
                {
                    commandMutex.ReleaseMutex();
                }
            }
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Tells whether the full path lies below the given folder.
        /// </summary>
        internal static bool IsInsideFolder(string path, string folder)
        {
            // The appended separator keeps a sibling such as "C:\App\CMDS2" from matching root
            // "C:\App\CMDS\"; GetFullPath turns "C:\App\CMDS\..\x.bat" into "C:\App\x.bat", which
            // then fails the check.
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Escapes quotes and the backslashes before them so the value stays one quoted argument.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                // Null or empty is returned unchanged, which the caller's quotes turn into an
                // empty argument.
                return value;
            }

            var builder = new StringBuilder();
            int backslashes = 0;
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }

                // Backslashes before a quote are doubled plus one, so a\"b becomes a\\\"b; other
                // backslashes stay as they are.
                builder.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                builder.Append(ch);
            }
            // Trailing backslashes are doubled because the caller wraps the value in quotes, so
            // C:\lib\ becomes C:\lib\\ and the closing quote is not escaped.
            builder.Append('\\', backslashes * 2);
            return builder.ToString();
        }

        #endregion
    }
}
