namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System.Collections.Generic;

    /// <summary>
    /// The public members of DeviceResultManager, its one implementation.
    /// </summary>
    public interface IDeviceResultManager
    {
        IEnumerable<DeviceResult> WriteResultsToFileFromConfigFile();
    }
}
