/*
 * Extends the log4net rolling file appender so that, at most once a day, it deletes dated log
 * files in the log directory that are older than a configured number of days. The purge runs from
 * AdjustFileBeforeAppend, which the base appender calls before writing. The retention period is
 * read again from IConfigFile on every purge.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using log4net.Appender;

namespace IXVEVO.Fms.Connector.Base
{
    public class JaccRollingFileAppender : RollingFileAppender
    {
        /// <summary>
        /// Starts at DateTime.MinValue, so the first append after construction always triggers a
        /// purge.
        /// </summary>
        private DateTime lastPurge;
        private readonly IConfigFile configFile;
        private int MaxDays = 30;

        public JaccRollingFileAppender(IConfigFile configFile)
        {
            Guard.ArgumentNotNull(configFile, "configFile");
            this.configFile = configFile;
        }

        protected override void AdjustFileBeforeAppend()
        {
            base.AdjustFileBeforeAppend();
            // clean up old files no more than once per day
            if (DateTime.Now > lastPurge.AddDays(1))
            {
                DeleteOldFiles();
                lastPurge = DateTime.Now;
            }
        }

        internal void DeleteOldFiles()
        {
            string filePattern = "";
            string logDirectory = Path.GetDirectoryName(File);
            string FileName = Path.GetFileName(File);
            // A value that is not a number, or that falls outside 0 to 255, falls back to 30 days.
            string sDaysToKeep = configFile.GetConfigItem("LogFileDeletionDayInterval255Max", "30");
       
            try
            {
                MaxDays = Int32.Parse(sDaysToKeep, CultureInfo.InvariantCulture);
                if (MaxDays < 0 || MaxDays > 255)
                {
                    MaxDays = 30;
                }
            }
            catch (FormatException)
            {
                MaxDays = 30; //Default value
            }

            // Takes the leading run of letter-only segments that each end in a dot and appends log
            // to it, so a base file named App.log gives the pattern App.log. With no match, the
            // pattern stays empty and every dated file qualifies.
            Regex regex = new Regex(@"(([A-Z]|[a-z])+\.)+");
            var match = regex.Match(FileName);
            if (match.Success)
            {
                filePattern = match.ToString() + "log";
            }
            
            //Get the file age
            DateTime fileAge = DateTime.Today.AddDays(-MaxDays);
            regex = new Regex(@"\d{4}-\d{2}-\d{2}");

            foreach (string file in Directory.GetFiles(logDirectory))
            {
                //check the file name
                match = regex.Match(file);
                if (match.Success && file.Contains(filePattern))
                {
                    // Deletes a file whose stamped date is before today minus MaxDays. With 30
                    // days, a file stamped 31 days ago gives -1 and is deleted, while one stamped
                    // 30 days ago gives 0 and is kept. The date regex runs on the full path, so
                    // the first date-like text anywhere in it is used.
                    if (DateTime.ParseExact(match.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture).Subtract(fileAge).Days < 0)
                    {
                        System.IO.File.Delete(file);
                    }
                }
            }
        }
    }
}
