namespace IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener
{
    using System.Collections.Generic;
    using System.Net;
    using System.Threading.Tasks;
    using Common.Api.Proxy;

    /// <summary>
    /// The public members of DeviceAnnouncementUtility, its one implementation.
    /// </summary>
    public interface IDeviceAnnouncementUtility
    {
        IList<ConfigItem> CreateInstantOnSetConfigItems(string daConfigServer);
        /// <summary>
        /// Asynchronous and takes an address; the hostname variant below is synchronous.
        /// </summary>
        Task<string> GetJamcIP(IPAddress deviceIP);
        string GetJamcIPBasedOnDeviceHostname(string hostName);
        bool CheckDeviceResponse(DeviceResponse response);
    }
}
