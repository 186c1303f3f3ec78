/*
 * Minimal logger that appends one line per call to a log file in the data root chosen by
 * DirectoryFinder, using the same name as LogFilename. Each Tracer fixes its file path when it is
 * built. A missing folder or another I/O error is ignored, so logging never interrupts the caller.
 */
using System;
using System.IO;
using IXVEVO.Sda.Common;

namespace SdaMinClient
{
    enum Level
    {
        None,
        Error,
        Debug,
        Info
    }
    class Tracer
    {
        public string LogFile { get; set; }

        public string LogName { get; set; }

        public Tracer(string logname)
        {
            LogName = logname;
            LogFile = Path.Combine(DirectoryFinder.AppDataDirectory, "HPSmartDeviceAgent.log");
        }

        private void TraceMessage(Level level, string message, Exception exception)
        {
            // Produces, for example, "Error: <local time> - SdaSoftwareLoader: message
            // exception-text", ending in a newline.
            string logEntry = $"{level}: {DateTime.Now} - {LogName}: {message} {(exception != null ? exception.Message : null)}\n";
            try
            {
                File.AppendAllText(LogFile, logEntry);
            }
            catch (DirectoryNotFoundException) { }
            catch (IOException) { }
        }

        public void Debug(string message)
        {
            TraceMessage(Level.Debug, message, null);
        }

        public void Info(string message, Exception exception = null)
        {
            TraceMessage(Level.Info, message, exception);
        }

        public void Error(string message, Exception exception = null)
        {
            TraceMessage(Level.Error, message, exception);
        }

        /// <summary>
        /// Writes at Info level, since Level has no separate trace value.
        /// </summary>
        public void Trace(string message)
        {
            TraceMessage(Level.Info, message, null);
        }
    }
}
