/*
 * Supplies the responder's batching and retry settings. The batch size of 50 and the one-minute
 * retry wait are fixed. The posting interval and retry count are read from the config file on
 * every property access, with defaults as fallback.
 */
using System;
using System.Globalization;

using IXVEVO.Fms.Common.Diagnostic;

namespace IXVEVO.Fms.Connector.Base
{
    public class WorkResultResponderConfig : IWorkResultResponderConfig
    {
        private readonly IConfigFile configFile;

        public WorkResultResponderConfig(IConfigFile configFile)
        {            
            this.configFile = configFile;
        }
        
        /// <summary>
        /// Fixed batch size: the responder sends at most this many results per request.
        /// </summary>
        public int WorkResultLimit
        {
            get
            {
                return 50;
            }
        }

        /// <summary>
        /// The value is counted in seconds. A missing, non-numeric, zero or negative value gives
        /// 1 second.
        /// </summary>
        public TimeSpan Delay
        {
            get
            {
                int delaySeconds = 1;
                int configDelaySeconds;
                if (int.TryParse(this.configFile.GetConfigItem("PostWorkResultInterval", delaySeconds.ToString(CultureInfo.InvariantCulture), true), out configDelaySeconds)
                    && configDelaySeconds > 0)
                {
                    delaySeconds = configDelaySeconds;
                }

                return TimeSpan.FromSeconds(delaySeconds);
            }
        }

        public int Retries
        {
            get
            {
                int numberOfRetries = 4;
                int configNumberOfRetries;
                // A missing, non-numeric, zero or negative value keeps 4. So "0" cannot turn
                // retries off: it still gives four retries, five attempts in all.
                if (Int32.TryParse(this.configFile.GetConfigItem("PostWorkResultRetries", numberOfRetries.ToString(CultureInfo.InvariantCulture), true), out configNumberOfRetries)
                    && configNumberOfRetries > 0)
                {
                    numberOfRetries = configNumberOfRetries;
                }

                return numberOfRetries;
            }
        }

        public TimeSpan RetryDelay
        {
            get
            {
                return TimeSpan.FromMinutes(1);
            }
        }
    }
}
