namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;
    using Newtonsoft.Json;

    /// <summary>
    /// The public members of IsvCredManager, its one implementation.
    /// </summary>
    public interface IIsvCredManager
    {
        Task<DeviceCredentials> GetDeviceCredentialsAsync(DeviceIdentifier identifier);
        void Dispose();
    }
}
