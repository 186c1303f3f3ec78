namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System.Collections.Generic;
    using System.Linq;
    using IXVEVO.Fms.Common.Api.Proxy;
    using McoCommonLib.MCObjectModel;

    public partial class McoRequestBuilder
    {
        /// <summary>
        /// One MCO per config item: its name, its value as text (a get carries none) and the MCO type
        /// that the item's value type names.
        /// </summary>
        private static List<Mco> ConvertToMcos(List<ConfigItem> configItems)
        {
            return configItems.Select(item => new Mco
            {
                Name = item.Name,
                Value = item.Value,
                Type = ConvertToMcoType(item.ValueType)
            }).ToList();
        }
    }
}
