using System;
using System.Net;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    /// <summary>
    /// This interface provides access to information about the client machine's connection to the cloud proxy.
    /// </summary>
    public interface ICloudProxyInfo
    {
        /// <summary>
        /// Event raised when the CloudProxyInfo has changed.
        /// </summary>
        event EventHandler Changed;

        /// <summary>
        /// Returns the web proxy to be used when communicating with the cloud proxy.
        /// </summary>
        IWebProxy WebProxy { get; }
    }
}
