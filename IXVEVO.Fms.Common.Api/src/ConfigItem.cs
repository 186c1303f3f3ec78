using System.Collections.Generic;
using System.Linq;
using IXVEVO.Fms.Common.Plugins;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// One named item to read or write on a device.
    /// </summary>
    public class ConfigItem
    {
        public string Name { get; set; }

        public object Value { get; set; }

        public string ValueType { get; set; }

        public DeviceItemOperation Operation { get; set; }

        public Dictionary<string, string> Parameters { get; set; }

        public void AddParameters(IDictionary<string, string> parameters)
        {
            if (Parameters == null)
            {
                Parameters = new Dictionary<string, string>();
            }

            foreach (var parameter in parameters)
            {
                Parameters[parameter.Key] = parameter.Value;
            }
        }

        /// <summary>
        /// A value read from JSON as an array becomes a list of its elements.
        /// </summary>
        internal void ConvertJArrayToListOfObjects()
        {
            var array = Value as JArray;
            if (array != null)
            {
                Value = array.Select(token => token is JValue ? ((JValue)token).Value : token).ToList();
            }
        }

        /// <summary>
        /// A value read from JSON as an object, alone or in a list, becomes a dictionary of its properties.
        /// </summary>
        internal void ConvertObjectsToDictionaries()
        {
            var list = Value as List<object>;
            if (list != null)
            {
                Value = list.Select(ToDictionary).ToList();
            }
            else
            {
                Value = ToDictionary(Value);
            }
        }

        private static object ToDictionary(object value)
        {
            var jObject = value as JObject;
            return jObject == null ? value : jObject.ToObject<Dictionary<string, object>>();
        }
    }

    /// <summary>
    /// The device's answer for one config item.
    /// </summary>
    public class ConfigItemResponse
    {
        public string Name { get; set; }

        public object Value { get; set; }

        public string ValueType { get; set; }

        public DeviceItemOperation Operation { get; set; }

        public State State { get; set; }

        public ConfigItemResultDiagnostic Diagnostic { get; set; }
    }

    public enum ConfigItemType
    {
        CONFIG_OPERATION,
        ToggleSwitch
    }
}
