/*
 * Holds the outcome of one operation on a named device item: its status, reason, value with type
 * name, diagnostic and extra details.
 */
using System.Diagnostics.CodeAnalysis;
using IXVEVO.Fms.Common.Plugins;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    [ExcludeFromCodeCoverage]
    public class DeviceItemResponse
    {
        /// <summary>
        /// Getter-only and created with the object, so Details is never null and is filled in
        /// place.
        /// </summary>
        public StateDetailsDictionary Details { get; } = new StateDetailsDictionary();

        public string Name { get; set; }
        public ConfigItemResultReason Reason { get; set; }
        public ConfigItemResultStatus Status { get; set; }
        public object Value { get; set; }
        public string ValueType { get; set; }
        public DeviceItemOperation Operation { get; set; }
        public ConfigItemResultDiagnostic Diagnostic { get; set; }
    }
}
