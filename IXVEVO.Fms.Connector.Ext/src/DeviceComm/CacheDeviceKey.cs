using System;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    /// <summary>
    /// Tuple of MCModel name and either serial number or IID. Adds a flag indicating which of the last two items is used.
    /// </summary>
    internal class CacheDeviceKey : Tuple<string, string, bool>
    {
        /// <summary>
        /// Equality and hashing come from Tuple, so two keys match only when model name, id and
        /// flag all agree.
        /// </summary>
        public CacheDeviceKey(string modelName, string intrinsicId, bool useSerialNumber) :
            base(modelName, intrinsicId, useSerialNumber)
        {
        }
    }
}
