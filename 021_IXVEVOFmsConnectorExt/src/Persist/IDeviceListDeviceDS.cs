using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using LiteDB;

namespace IXVEVO.Fms.Connector.Ext.Persist
{
    /// <summary>
    /// The public members of DeviceListDeviceDS, its one implementation.
    /// </summary>
    public interface IDeviceListDeviceDS
    {
        void UpsertDevices(IReadOnlyCollection<DSDeviceListDevice> devices);
        IReadOnlyCollection<DSDeviceListDevice> RetrieveDevices();
        void RemoveDevices(IReadOnlyCollection<DSDeviceListDevice> devices);
        void DropCollection();
    }
}
