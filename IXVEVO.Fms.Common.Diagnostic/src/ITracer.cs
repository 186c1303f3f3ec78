using System;

namespace IXVEVO.Fms.Common.Diagnostic
{
    /// <summary>
    /// Interface to trace, one method family per level (fatal, critical, error, warning, info,
    /// debug, verbose).
    /// </summary>
    public interface ITracer
    {
        bool IsFatalEnabled { get; }

        bool IsCriticalEnabled { get; }

        bool IsErrorEnabled { get; }

        bool IsWarningEnabled { get; }

        bool IsInfoEnabled { get; }

        bool IsDebugEnabled { get; }

        bool IsVerboseEnabled { get; }

        /// <summary>Logs the text at fatal level.</summary>
        void FatalMsg(string nonLocalizedText);

        /// <summary>Logs the text and the exception at fatal level.</summary>
        void FatalMsg(string nonLocalizedText, Exception exception);

        /// <summary>Formats the parameters into the message before logging it with the exception.</summary>
        void FatalMsg(string format, Exception exception, params object[] parameters);

        /// <summary>
        /// Formats the arguments into the message, with no exception. The first argument is apart
        /// so that a call passing (text, null) still binds to the exception form.
        /// </summary>
        void FatalMsg(string format, object arg0, params object[] parameters);

        /// <summary>Logs the text at critical level.</summary>
        void CriticalMsg(string nonLocalizedText);

        /// <summary>Logs the text and the exception at critical level.</summary>
        void CriticalMsg(string nonLocalizedText, Exception exception);

        /// <summary>Formats the parameters into the message before logging it with the exception.</summary>
        void CriticalMsg(string format, Exception exception, params object[] parameters);

        /// <summary>
        /// Formats the arguments into the message, with no exception. The first argument is apart
        /// so that a call passing (text, null) still binds to the exception form.
        /// </summary>
        void CriticalMsg(string format, object arg0, params object[] parameters);

        /// <summary>Logs the text at error level.</summary>
        void ErrorMsg(string nonLocalizedText);

        /// <summary>Logs the text and the exception at error level.</summary>
        void ErrorMsg(string nonLocalizedText, Exception exception);

        /// <summary>Formats the parameters into the message before logging it with the exception.</summary>
        void ErrorMsg(string format, Exception exception, params object[] parameters);

        /// <summary>
        /// Formats the arguments into the message, with no exception. The first argument is apart
        /// so that a call passing (text, null) still binds to the exception form.
        /// </summary>
        void ErrorMsg(string format, object arg0, params object[] parameters);

        /// <summary>Logs the text at warning level.</summary>
        void WarningMsg(string nonLocalizedText);

        /// <summary>Logs the text and the exception at warning level.</summary>
        void WarningMsg(string nonLocalizedText, Exception exception);

        /// <summary>Formats the parameters into the message before logging it with the exception.</summary>
        void WarningMsg(string format, Exception exception, params object[] parameters);

        /// <summary>
        /// Formats the arguments into the message, with no exception. The first argument is apart
        /// so that a call passing (text, null) still binds to the exception form.
        /// </summary>
        void WarningMsg(string format, object arg0, params object[] parameters);

        /// <summary>Logs the text at info level.</summary>
        void InfoMsg(string nonLocalizedText);

        /// <summary>Logs the text and the exception at info level.</summary>
        void InfoMsg(string nonLocalizedText, Exception exception);

        /// <summary>Formats the parameters into the message before logging it with the exception.</summary>
        void InfoMsg(string format, Exception exception, params object[] parameters);

        /// <summary>
        /// Formats the arguments into the message, with no exception. The first argument is apart
        /// so that a call passing (text, null) still binds to the exception form.
        /// </summary>
        void InfoMsg(string format, object arg0, params object[] parameters);

        /// <summary>Logs the text at debug level.</summary>
        void DebugMsg(string nonLocalizedText);

        /// <summary>Logs the text and the exception at debug level.</summary>
        void DebugMsg(string nonLocalizedText, Exception exception);

        /// <summary>Formats the parameters into the message before logging it with the exception.</summary>
        void DebugMsg(string format, Exception exception, params object[] parameters);

        /// <summary>
        /// Formats the arguments into the message, with no exception. The first argument is apart
        /// so that a call passing (text, null) still binds to the exception form.
        /// </summary>
        void DebugMsg(string format, object arg0, params object[] parameters);

        /// <summary>Logs the text at verbose level.</summary>
        void VerboseMsg(string nonLocalizedText);

        /// <summary>Logs the text and the exception at verbose level.</summary>
        void VerboseMsg(string nonLocalizedText, Exception exception);

        /// <summary>Formats the parameters into the message before logging it with the exception.</summary>
        void VerboseMsg(string format, Exception exception, params object[] parameters);

        /// <summary>
        /// Formats the arguments into the message, with no exception. The first argument is apart
        /// so that a call passing (text, null) still binds to the exception form.
        /// </summary>
        void VerboseMsg(string format, object arg0, params object[] parameters);
    }
}
