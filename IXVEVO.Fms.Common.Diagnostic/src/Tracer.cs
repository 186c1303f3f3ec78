using System;
using System.Globalization;
using log4net;
using log4net.Core;

namespace IXVEVO.Fms.Common.Diagnostic
{
    /// <summary>
    /// An <see cref="ITracer"/> that writes to a log4net logger; the log4net configuration decides
    /// which levels are written and where.
    /// </summary>
    public class Tracer : ITracer
    {
        private readonly ILogger logger;

        public Tracer(string loggerName)
        {
            // Taken from this assembly's log4net repository, so tracers with the same name share
            // level and appenders.
            this.logger = LogManager.GetLogger(typeof(Tracer).Assembly, loggerName).Logger;
        }

        protected ILogger Logger => this.logger;

        public bool IsFatalEnabled => this.logger.IsEnabledFor(Level.Fatal);

        public bool IsCriticalEnabled => this.logger.IsEnabledFor(Level.Critical);

        public bool IsErrorEnabled => this.logger.IsEnabledFor(Level.Error);

        public bool IsWarningEnabled => this.logger.IsEnabledFor(Level.Warn);

        public bool IsInfoEnabled => this.logger.IsEnabledFor(Level.Info);

        public bool IsDebugEnabled => this.logger.IsEnabledFor(Level.Debug);

        public bool IsVerboseEnabled => this.logger.IsEnabledFor(Level.Verbose);

        /// <summary>
        /// Each level has four overloads, and all go through Write. Single-text calls are logged as
        /// is, so braces in them are not parsed.
        /// </summary>
        public void FatalMsg(string nonLocalizedText) => this.Write(Level.Fatal, nonLocalizedText, null, null);

        public void FatalMsg(string nonLocalizedText, Exception exception) => this.Write(Level.Fatal, nonLocalizedText, exception, null);

        public void FatalMsg(string format, Exception exception, params object[] parameters) => this.Write(Level.Fatal, format, exception, parameters);

        /// <summary>
        /// Used only when the second argument's static type is not Exception. An Exception there
        /// binds to an overload above and is logged as the exception, not formatted as {0}.
        /// </summary>
        public void FatalMsg(string format, object arg0, params object[] parameters) => this.Write(Level.Fatal, format, null, Prepend(arg0, parameters));

        public void CriticalMsg(string nonLocalizedText) => this.Write(Level.Critical, nonLocalizedText, null, null);

        public void CriticalMsg(string nonLocalizedText, Exception exception) => this.Write(Level.Critical, nonLocalizedText, exception, null);

        public void CriticalMsg(string format, Exception exception, params object[] parameters) => this.Write(Level.Critical, format, exception, parameters);

        public void CriticalMsg(string format, object arg0, params object[] parameters) => this.Write(Level.Critical, format, null, Prepend(arg0, parameters));

        public void ErrorMsg(string nonLocalizedText) => this.Write(Level.Error, nonLocalizedText, null, null);

        public void ErrorMsg(string nonLocalizedText, Exception exception) => this.Write(Level.Error, nonLocalizedText, exception, null);

        public void ErrorMsg(string format, Exception exception, params object[] parameters) => this.Write(Level.Error, format, exception, parameters);

        public void ErrorMsg(string format, object arg0, params object[] parameters) => this.Write(Level.Error, format, null, Prepend(arg0, parameters));

        public void WarningMsg(string nonLocalizedText) => this.Write(Level.Warn, nonLocalizedText, null, null);

        public void WarningMsg(string nonLocalizedText, Exception exception) => this.Write(Level.Warn, nonLocalizedText, exception, null);

        public void WarningMsg(string format, Exception exception, params object[] parameters) => this.Write(Level.Warn, format, exception, parameters);

        public void WarningMsg(string format, object arg0, params object[] parameters) => this.Write(Level.Warn, format, null, Prepend(arg0, parameters));

        public void InfoMsg(string nonLocalizedText) => this.Write(Level.Info, nonLocalizedText, null, null);

        public void InfoMsg(string nonLocalizedText, Exception exception) => this.Write(Level.Info, nonLocalizedText, exception, null);

        public void InfoMsg(string format, Exception exception, params object[] parameters) => this.Write(Level.Info, format, exception, parameters);

        public void InfoMsg(string format, object arg0, params object[] parameters) => this.Write(Level.Info, format, null, Prepend(arg0, parameters));

        public void DebugMsg(string nonLocalizedText) => this.Write(Level.Debug, nonLocalizedText, null, null);

        public void DebugMsg(string nonLocalizedText, Exception exception) => this.Write(Level.Debug, nonLocalizedText, exception, null);

        public void DebugMsg(string format, Exception exception, params object[] parameters) => this.Write(Level.Debug, format, exception, parameters);

        public void DebugMsg(string format, object arg0, params object[] parameters) => this.Write(Level.Debug, format, null, Prepend(arg0, parameters));

        public void VerboseMsg(string nonLocalizedText) => this.Write(Level.Verbose, nonLocalizedText, null, null);

        public void VerboseMsg(string nonLocalizedText, Exception exception) => this.Write(Level.Verbose, nonLocalizedText, exception, null);

        public void VerboseMsg(string format, Exception exception, params object[] parameters) => this.Write(Level.Verbose, format, exception, parameters);

        public void VerboseMsg(string format, object arg0, params object[] parameters) => this.Write(Level.Verbose, format, null, Prepend(arg0, parameters));

        private void Write(Level level, string format, Exception exception, object[] parameters)
        {
            // Checked first so that disabled levels skip formatting entirely.
            if (!this.logger.IsEnabledFor(level))
            {
                return;
            }

            // With no parameters the format is logged verbatim. With parameters, string.Format
            // throws FormatException on unbalanced braces or on an index past the arguments, and a
            // null format is logged as null.
            var message = parameters == null || parameters.Length == 0 || format == null
                ? format
                : string.Format(CultureInfo.InvariantCulture, format, parameters);
            // typeof(Tracer) is log4net's caller boundary, so location info points at the code
            // that called Tracer, not at this class.
            this.logger.Log(typeof(Tracer), level, message, exception);
        }

        /// <summary>
        /// Puts arg0 before the rest, e.g. ("a", [1, 2]) gives ["a", 1, 2]; null parameters give
        /// just [arg0].
        /// </summary>
        private static object[] Prepend(object arg0, object[] parameters)
        {
            var all = new object[(parameters?.Length ?? 0) + 1];
            all[0] = arg0;
            parameters?.CopyTo(all, 1);
            return all;
        }
    }
}
