namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;
    using IXVEVO.Fms.Connector.Ext.Discovery;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security;

    /// <summary>
    /// The public members of DeviceResultManager, its one implementation.
    /// </summary>
    public interface IDeviceResultManager
    {
        IEnumerable<DeviceResult> WriteResultsToFileFromConfigFile();
    }
}
