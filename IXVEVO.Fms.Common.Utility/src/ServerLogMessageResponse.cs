using System;
using System.Collections.Generic;

namespace IXVEVO.Fms.Common.Utility
{
    /// <summary>
    /// The log message a connector posts to the cloud as a server log work result: an event code
    /// (ET), a title, the outcome, the device it concerns and any custom data.
    /// </summary>
    public class ServerLogMessageResponse
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public Dictionary<string, string> CustomData { get; } = new Dictionary<string, string>();

        public void AddCustomData(string key, string value)
        {
            CustomData[key] = value;
        }

        public string ET { get; set; }

        public string Result { get; set; }

        public string Status { get; set; }

        public string DevStatus { get; set; }

        public string DevReason { get; set; }

        public TimeSpan? Elapsed { get; set; }

        public long? DeviceId { get; set; }

        public string Model { get; set; }

        public string SerialNumber { get; set; }

        public string ConfigItem { get; set; }

        public Exception Exception { get; set; }
    }
}
