using System;
using System.Collections.Generic;
using IXVEVO.Fms.Common.Plugins;
using Newtonsoft.Json;

namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// The outcome of a piece of work: a result and a reason, each the name of a member of the
    /// plug-ins' result enums, with details.
    /// </summary>
    public class State
    {
        public string Result { get; set; }

        public string Reason { get; set; }

        public StateDetailsDictionary ResultDetails { get; set; } = new StateDetailsDictionary();

        /// <summary>
        /// Details the connector keeps for itself (the identity the device answered with).
        /// </summary>
        [JsonIgnore]
        public StateDetailsDictionary InternalResultDetails { get; set; } = new StateDetailsDictionary();

        /// <summary>
        /// The result as a <see cref="DeviceResultStatus"/>: the member of that name, else the
        /// first whose name differs only in case, else Pending.
        /// </summary>
        public DeviceResultStatus ResultAsEnum()
        {
            return Parse<DeviceResultStatus>(Result);
        }

        /// <summary>
        /// The reason as a <see cref="DeviceResultReason"/>, read the same way.
        /// </summary>
        public DeviceResultReason ReasonAsEnum()
        {
            return Parse<DeviceResultReason>(Reason);
        }

        /// <summary>
        /// Whether the work succeeded: a result of Success, Completed or Pass.
        /// </summary>
        public bool IsSuccess()
        {
            var result = ResultAsEnum();
            return result == DeviceResultStatus.Success || result == DeviceResultStatus.Completed || result == DeviceResultStatus.Pass;
        }

        private static T Parse<T>(string value) where T : struct
        {
            T parsed;
            return value != null && (Enum.TryParse(value, false, out parsed) || Enum.TryParse(value, true, out parsed)) ? parsed : default(T);
        }
    }

    public class ErrorDetails
    {
        public string Exception { get; set; }

        public string InnerException { get; set; }

        public string StackTrace { get; set; }

        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
    }
}
