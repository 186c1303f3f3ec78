using System.Collections.Generic;

namespace IXVEVO.Fms.Common.Utility
{
    /// <summary>
    /// Builds the log message a connector posts to the cloud as a LogEvents work result.
    /// </summary>
    public static class ServerLogMessageResponseBuilder
    {
        public static ServerLogMessageResponse CreateServerLogMessageResponse(string title, string description)
        {
            return new ServerLogMessageResponse { Title = title, Description = description };
        }
    }

    public class ServerLogMessageResponse
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public Dictionary<string, string> CustomData { get; } = new Dictionary<string, string>();

        public void AddCustomData(string key, string value)
        {
            CustomData[key] = value;
        }
    }
}
