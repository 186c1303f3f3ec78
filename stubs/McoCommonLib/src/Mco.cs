// Stand-in for the device library's MCO object model (McoCommonLib.MCObjectModel): one managed
// configuration object, a named item of a device with its value, its kind and its metadata.
using System.Collections.Generic;

namespace McoCommonLib.MCObjectModel
{
    public enum McoType
    {
        Unknown,
        OperationDomain,
    }

    /// <summary>
    /// One item of a request and of its response: the request's value for a set, the device's value
    /// after the request. Objects compare by reference, so a response's dictionary finds the request's
    /// own objects.
    /// </summary>
    public class Mco
    {
        public string Name { get; set; }

        public object Value { get; set; }

        public McoType Type { get; set; }

        public McoMetadata Metadata { get; set; }
    }

    public class McoMetadata
    {
        public Dictionary<string, object> Capabilities { get; } = new Dictionary<string, object>();
    }
}
