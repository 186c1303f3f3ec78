namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System.Collections.Generic;
    using System.Linq;
    using EapDeviceLib.Binding;

    /// <summary>
    /// The public members of EapBindingManager, its one implementation.
    /// </summary>
    public interface IEapBindingManager
    {
        IEnumerable<string> SupportedModels { get; }
    }
}
