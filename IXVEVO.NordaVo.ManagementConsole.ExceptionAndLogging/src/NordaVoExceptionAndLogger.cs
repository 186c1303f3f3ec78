namespace IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging
{
    using System;
    using System.Runtime.ExceptionServices;
    using log4net;
    using log4net.Config;

    /// <summary>
    /// Logging and exception handling for every NordaVo client part, written through log4net.
    /// The host program's .config file holds the log4net section that says where entries go.
    /// </summary>
    public static class NordaVoExceptionAndLogger
    {
        private static readonly ILog Logger;

        static NordaVoExceptionAndLogger()
        {
            if (!LogManager.GetRepository().Configured)
            {
                XmlConfigurator.Configure();
            }

            Logger = LogManager.GetLogger("NordaVo");
        }

        /// <summary>
        /// Writes a message at the log4net level that belongs to the category.
        /// </summary>
        public static void Log(NordavoLogCategory category, string message)
        {
            switch (category)
            {
                case NordavoLogCategory.Error:
                case NordavoLogCategory.ERROR:
                case NordavoLogCategory.ErrorOccurred:
                case NordavoLogCategory.ErrorTrace:
                case NordavoLogCategory.Exception:
                case NordavoLogCategory.EXCEPTION:
                    Logger.Error(message);
                    break;
                case NordavoLogCategory.Warning:
                case NordavoLogCategory.QualityOfService:
                    Logger.Warn(message);
                    break;
                case NordavoLogCategory.Info:
                case NordavoLogCategory.INFO:
                case NordavoLogCategory.Information:
                case NordavoLogCategory.Informational:
                case NordavoLogCategory.InformationalMessage:
                case NordavoLogCategory.LogAlways:
                case NordavoLogCategory.Deploy:
                    Logger.Info(message);
                    break;
                default:
                    Logger.Debug(message);
                    break;
            }
        }

        /// <summary>
        /// Logs the exception under the general policy.
        /// </summary>
        public static void HandleException(Exception exception)
        {
            HandleException(exception, NordaVoExceptionPolicy.GeneralPolicy);
        }

        /// <summary>
        /// Logs the exception; the rethrowing policies then throw it on with its stack trace. Throw, the
        /// command-line interface's policy, only logs: its callers throw or return the exit code 100 themselves.
        /// </summary>
        public static void HandleException(Exception exception, NordaVoExceptionPolicy policy)
        {
            Logger.Error("Exception handled with policy " + policy + ": " + exception.Message, exception);
            switch (policy)
            {
                case NordaVoExceptionPolicy.ReThrow:
                case NordaVoExceptionPolicy.NotifyRethrow:
                case NordaVoExceptionPolicy.LOG_AND_RETHROW:
                    ExceptionDispatchInfo.Capture(exception).Throw();
                    break;
            }
        }
    }
}
