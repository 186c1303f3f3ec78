using System;

using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
namespace IXVEVO.NordaVo.ManagementConsole.Client.CommandInterpreter
{
    /// <summary>
    /// Command Class
    /// Represents command to be executed.
    /// </summary>
    public abstract class Command
    {
        private string commandName;
        private string commandMessage;

        /// <summary>
        /// constructor
        /// </summary>
        protected Command(string command, string message)
        {
            // Any exception while storing the name and message is logged and swallowed, so
            // construction of a derived command never fails here.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.InfoTrace, "Begin::Command:Command");
                commandName = command;
                commandMessage = message;
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.InfoTrace, "End::Command:Command");
            }
            catch (Exception exception)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ErrorTrace, string.Concat("Exception::Command:Command:Exception occurred while intializing in constructor", exception.Message));
                NordaVoExceptionAndLogger.HandleException(exception, NordaVoExceptionPolicy.LogNeverRethrow);
            }
        }

        /// <summary>
        /// CommandName single word/alphanumeric words to define command 
        /// </summary>
        public string CommandName
        {
            // Keys the interpreter's lookup table, so it must be unique across the loaded library.
            get { return this.commandName; }
        }

        /// <summary>
        /// CommandMessage Help text associated with command
        /// </summary>
        public string CommandMessage
        {
            // The interpreter passes this value as the target when forwarding user-action
            // commands, so it doubles as routing data.
            get { return this.commandMessage; }
        }

        /// <summary>
        /// Execute the command
        /// </summary>
        public abstract void Execute(string commandXmlString);
    }
}
