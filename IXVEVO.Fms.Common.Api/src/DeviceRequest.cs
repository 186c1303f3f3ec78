using System.Collections.Generic;

namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// Config items to get or set on one device.
    /// </summary>
    public class DeviceRequest
    {
        public DeviceIdentifier DeviceIdentifier { get; set; }

        public IEnumerable<ConfigItem> ConfigItems { get; set; }

        /// <summary>
        /// Null when the identifier or its identity is missing.
        /// </summary>
        public long? GetDeviceId()
        {
            return DeviceIdentifier?.DeviceIdentity?.DeviceId;
        }

        /// <summary>
        /// A null ConfigItems list counts as empty and nothing happens. A null entry inside the
        /// list throws.
        /// </summary>
        public void ConvertJArraysToListOfObjects()
        {
            foreach (var item in ConfigItems ?? new ConfigItem[0])
            {
                item.ConvertJArrayToListOfObjects();
            }
        }

        public void ConvertObjectsToDictionaries()
        {
            foreach (var item in ConfigItems ?? new ConfigItem[0])
            {
                item.ConvertObjectsToDictionaries();
            }
        }
    }
}
