using System.IO;
using log4net.Appender;
using log4net.Repository.Hierarchy;

namespace IXVEVO.Fms.Common.Diagnostic
{
    /// <summary>
    /// A tracer that also tells the directory of the log file its messages go to.
    /// </summary>
    public class FileTracer : Tracer
    {
        public FileTracer(string loggerName) : base(loggerName)
        {
        }

        /// <summary>
        /// Gets the directory of the first file appender that this logger or its ancestors write to;
        /// null when the messages go to no file.
        /// </summary>
        public string FileDirectoryPath
        {
            get
            {
                for (var current = this.Logger as Logger; current != null; current = current.Additivity ? current.Parent : null)
                {
                    foreach (var appender in current.Appenders)
                    {
                        if (appender is FileAppender fileAppender && !string.IsNullOrEmpty(fileAppender.File))
                        {
                            return Path.GetDirectoryName(fileAppender.File);
                        }
                    }
                }

                return null;
            }
        }
    }
}
