using System.Collections.Generic;
using System.Linq;
using IXVEVO.Fms.Common.Plugins;

namespace IXVEVO.Fms.Common.Api.Proxy.AssessAndRemediate
{
    /// <summary>
    /// A policy to assess on a device, and to remediate where the device differs: the items with
    /// their wanted values, the items only to read or only to write, and the items whose
    /// remediation is done through another item.
    /// </summary>
    public class ARDeviceRequest
    {
        public DeviceIdentifier DeviceIdentifier { get; set; }

        public IEnumerable<ARConfigItem> ConfigItems { get; set; }

        public Dictionary<string, string> AssessAndRemediateConfigItemMap { get; set; }

        public IEnumerable<string> GetOnlyConfigItems { get; set; }

        public IEnumerable<string> SetOnlyConfigItems { get; set; }

        /// <summary>
        /// A copy whose item list can be changed without changing this request's.
        /// </summary>
        public ARDeviceRequest Clone()
        {
            var clone = (ARDeviceRequest)MemberwiseClone();
            clone.ConfigItems = ConfigItems?.ToList();
            return clone;
        }

        /// <summary>
        /// The device request for the items as they are.
        /// </summary>
        public DeviceRequest ToDeviceRequest()
        {
            return new DeviceRequest { DeviceIdentifier = DeviceIdentifier, ConfigItems = ConfigItems?.ToList<ConfigItem>() };
        }

        public void ConvertJArraysToListOfObjects()
        {
            foreach (var item in ConfigItems ?? Enumerable.Empty<ARConfigItem>())
            {
                item.ConvertJArrayToListOfObjects();
            }
        }

        public void ConvertObjectsToDictionaries()
        {
            foreach (var item in ConfigItems ?? Enumerable.Empty<ARConfigItem>())
            {
                item.ConvertObjectsToDictionaries();
            }
        }
    }

    /// <summary>
    /// An item of a policy: its wanted value, its kind (a <see cref="Proxy.ConfigItemType"/> name)
    /// and the items that must be right for it to be.
    /// </summary>
    public class ARConfigItem : ConfigItem
    {
        public string ConfigItemType { get; set; }

        public IEnumerable<string> DependentConfigItems { get; set; }

        /// <summary>
        /// The item that writes the wanted value to the device.
        /// </summary>
        public ConfigItem ToRemediateConfigItem()
        {
            return new ConfigItem
            {
                Name = Name,
                Value = Value,
                ValueType = ValueType,
                Operation = DeviceItemOperation.Set,
                Parameters = Parameters
            };
        }
    }

    /// <summary>
    /// The answer to an assess-and-remediate request.
    /// </summary>
    public class ARResponse
    {
        public ARDeviceResponse DevResponse { get; set; } = new ARDeviceResponse { State = new State() };
    }

    public class ARDeviceResponse : DeviceResponse
    {
    }

    public class ARConfigItemResponse : ConfigItemResponse
    {
        public ComplianceDetails ComplianceDetails { get; set; }
    }

    /// <summary>
    /// How an item stood before and after remediation, and whether it now complies.
    /// </summary>
    public class ComplianceDetails
    {
        public State AssessmentState { get; set; }

        public State RemediationState { get; set; }

        public string ComplianceStatus { get; set; }

        public object PreviousValue { get; set; }
    }
}
