using System;

namespace IXVEVO.Fms.CommunicationLibrary.Utility
{
    /// <summary>
    /// Interface to trace.
    /// </summary>
    public interface ITracer
    {
        #region - Logging Properties -
        /// <summary>
        /// Gets a value indicating whether the fatal logging is enabled.
        /// </summary>
        bool IsFatalEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether the critical logging is enabled.
        /// </summary>
        bool IsCriticalEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether the error logging is enabled.
        /// </summary>
        bool IsErrorEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether the warning logging is enabled.
        /// </summary>
        bool IsWarningEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether the info logging is enabled.
        /// </summary>
        bool IsInfoEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether the debug logging is enabled.
        /// </summary>
        bool IsDebugEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether the verbose logging is enabled.
        /// </summary>
        bool IsVerboseEnabled { get; }
        #endregion

        #region - Logging Methods -
        /// <summary>
        /// Message reporting critical error.
        /// Logs a message if the fatal log level is enabled.
        /// </summary>
        /// <param name="nonLocalizedText">The non-localized text to log.</param>
        void FatalMsg(string nonLocalizedText);

        /// <summary>
        /// Message reporting critical error.
        /// Logs a message and exception if the fatal log level is enabled.
        /// </summary>
        /// <param name="nonLocalizedText">The non-localized message to log.</param>
        /// <param name="exception">The exception information to log</param>
        void FatalMsg(string nonLocalizedText, Exception exception);

        /// <summary>
        /// Formats the parameters into the message before logging it with the exception.
        /// </summary>
        void FatalMsg(string format, Exception exception, params object[] parameters);

        /// <summary>
        /// Message reporting serious error that prevents routine.
        /// Logs a message if the critical log level is enabled.
        /// </summary>
        /// <param name="nonLocalizedText">The non-localized text to log.</param>
        void CriticalMsg(string nonLocalizedText);

        /// <summary>
        /// Message reporting serious error that prevents routine.
        /// Logs a message and exception if the critical log level is enabled.
        /// </summary>
        /// <param name="nonLocalizedText">The non-localized message to log.</param>
        /// <param name="exception">The exception information to log</param>
        void CriticalMsg(string nonLocalizedText, Exception exception);
       
        /// <summary>
        /// Formats the parameters into the message before logging it with the exception.
        /// </summary>
        void CriticalMsg(string format, Exception exception, params object[] parameters);

        /// <summary>
        /// Message reporting failure to complete a transaction.
        /// Logs a message if the error log level is enabled.
        /// </summary>
        /// <param name="nonLocalizedText">The non-localized text to log.</param>
        void ErrorMsg(string nonLocalizedText);

        /// <summary>
        /// Message reporting failure to complete a transaction.
        /// Logs a message and exception if the error log level is enabled.
        /// </summary>
        /// <param name="nonLocalizedText">The non-localized message to log.</param>
        /// <param name="exception">The exception information to log</param>
        void ErrorMsg(string nonLocalizedText, Exception exception);

        /// <summary>
        /// Formats the parameters into the message before logging it with the exception.
        /// </summary>
        void ErrorMsg(string format, Exception exception, params object[] parameters);

        /// <summary>
        /// Message reporting possible failure to complete transaction.
        /// Logs a message if the warning log level is enabled.
        /// </summary>
        /// <param name="nonLocalizedText">The non-localized text to log.</param>
        void WarningMsg(string nonLocalizedText);

        /// <summary>
        /// Message reporting possible failure to complete transaction.
        /// Logs a message and exception if the warning log level is enabled.
        /// </summary>
        /// <param name="nonLocalizedText">The non-localized message to log.</param>
        /// <param name="exception">The exception information to log</param>
        void WarningMsg(string nonLocalizedText, Exception exception);

        /// <summary>
        /// Formats the parameters into the message before logging it with the exception.
        /// </summary>
        void WarningMsg(string format, Exception exception, params object[] parameters);
       

        /// <summary>
        /// Message reporting informational event such as routine start/stop.
        /// Logs a message if the info log level is enabled.
        /// </summary>
        /// <param name="nonLocalizedText">The non-localized text to log.</param>
        void InfoMsg(string nonLocalizedText);

        /// <summary>
        /// Message reporting informational event such as routine start/stop.
        /// Logs a message and exception if the info log level is enabled.
        /// </summary>
        /// <param name="nonLocalizedText">The non-localized message to log.</param>
        /// <param name="exception">The exception information to log</param>
        void InfoMsg(string nonLocalizedText, Exception exception);
      
        /// <summary>
        /// Formats the parameters into the message before logging it with the exception.
        /// </summary>
        void InfoMsg(string format, Exception exception, params object[] parameters);

        /// <summary>
        /// Message reporting debug events to localize tracked errors.
        /// Logs a message if the debug log level is enabled.
        /// </summary>
        /// <param name="nonLocalizedText">The non-localized text to log.</param>
        void DebugMsg(string nonLocalizedText);

        /// <summary>
        /// Message reporting debug events to localize tracked errors.
        /// Logs a message and exception if the debug log level is enabled.
        /// </summary>
        /// <param name="nonLocalizedText">The non-localized message to log.</param>
        /// <param name="exception">The exception information to log</param>
        void DebugMsg(string nonLocalizedText, Exception exception);

        /// <summary>
        /// Formats the parameters into the message before logging it with the exception.
        /// </summary>
        void DebugMsg(string format, Exception exception, params object[] parameters);

        /// <summary>
        /// Logs a message if the verbose log level is enabled.
        /// </summary>
        void VerboseMsg(string nonLocalizedText);

        /// <summary>
        /// Logs a message and exception if the verbose log level is enabled.
        /// </summary>
        void VerboseMsg(string nonLocalizedText, Exception exception);

        /// <summary>
        /// Formats the parameters into the message before logging it with the exception, if verbose
        /// logging is enabled.
        /// </summary>
        void VerboseMsg(string format, Exception exception, params object[] parameters);
        #endregion
    }
}
