using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Plugins;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.Fms.Connector.Ext.AssessAndRemediate
{
    /// <summary>
    /// Helpers that filter a device response by the status of its dependant configuration items.
    /// </summary>
    internal static class DeviceResponseExtentions
    {
        /// <summary>
        /// Returns null when dependants is null, otherwise the names of dependant items whose
        /// Result is not one of the success states. Names are matched exactly.
        /// </summary>
        internal static List<string> DependantsWithErrors(this DeviceResponse response, IEnumerable<string> dependants)
        {
            if (dependants == null)
            {
                return null;
            }
            return response.ConfigItems
                .Where(c => dependants.Contains(c.Name) && !ConfigResultsSuccess.Contains(c.State.Result))
                .Select(c => c.Name).ToList();
        }

        /// <summary>
        /// Returns the names of dependant items that are not in a not-supported state. A failed
        /// item still counts as supported.
        /// </summary>
        internal static List<string> DependantsSupported(this DeviceResponse response, IEnumerable<string> dependants)
        {
            if (dependants == null)
            {
                return null;
            }
            return response.ConfigItems
                .Where(c => dependants.Contains(c.Name) && !ConfigResultsNotSupported.Contains(c.State.Result))
                .Select(c => c.Name).ToList();
        }

        /// <summary>
        /// A new list is built on each access, so callers cannot change the shared set.
        /// </summary>
        internal static List<string> ConfigResultsSuccess
        {
            get
            {
                return new List<string>
                {
                    ConfigItemResultStatus.DeviceExecutionSucceeded.ToString(),
                    ConfigItemResultStatus.ApplicationResultSucceededWithNotAssessed.ToString(),
                    ConfigItemResultStatus.ApplicationResultSucceededWithNotNeeded.ToString()
                };
            }
        }

        /// <summary>
        /// These states are also part of ConfigResultsSuccess, so a not-supported item is never
        /// treated as an error.
        /// </summary>
        internal static List<string> ConfigResultsNotSupported
        {
            get
            {
                return new List<string>
                {
                    ConfigItemResultStatus.ApplicationResultSucceededWithNotAssessed.ToString(),
                    ConfigItemResultStatus.ApplicationResultSucceededWithNotNeeded.ToString()
                };
            }
        }

        /// <summary>
        /// Replaces each value that can be parsed as a date with a DateTime object, so later
        /// comparisons and serialization work on DateTime values instead of strings.
        /// </summary>
        internal static void FixDateTimeConfigs(this DeviceResponse response)
        {
            if(response.ConfigItems == null || response.ConfigItems.Count() == 0)
            {
                return;
            }
            
            foreach (var item in response.ConfigItems)
            {
                // Parsing uses the current culture, so the same text may parse differently on
                // machines with different cultures.
                var dt = UnknownTypeHandler.GetDateTime(item.Value);
                if (dt.HasValue)
                {
                    item.Value = dt.Value;
                }
            }
        }
    }
}
