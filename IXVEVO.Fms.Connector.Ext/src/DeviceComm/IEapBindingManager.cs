namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System.Collections.Generic;

    /// <summary>
    /// The public members of EapBindingManager, its one implementation.
    /// </summary>
    public interface IEapBindingManager
    {
        IEnumerable<string> SupportedModels { get; }
    }
}
