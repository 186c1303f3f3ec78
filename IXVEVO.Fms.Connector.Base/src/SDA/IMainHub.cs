/*
 * Describes a SignalR hub. The Clients, Context and Groups properties mirror the Hub base members,
 * and the OnConnected, OnDisconnected and OnReconnected hooks return Tasks. Four result methods
 * receive HTTP, LedmHttp, PML and SNMP HTTP work responses.
 */
using System.Threading.Tasks;

using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Connector.Base.SDA.Models;

using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Fms.Connector.Base.SDA
{
    public interface IMainHub
    {
        IHubCallerConnectionContext<dynamic> Clients { get; set; }

        HubCallerContext Context { get; set; }

        IGroupManager Groups { get; set; }

        void HttpMessageResult(HttpWorkResponse workResponse);

        void LedmHttpMessageResult(LedmHttpWorkResponse workResponse);

        Task OnConnected();

        /// <summary>
        /// In SignalR, stopCalled is true when the client stopped the connection and false when it
        /// timed out.
        /// </summary>
        Task OnDisconnected(bool stopCalled);

        Task OnReconnected();

        void PmlMessageResult(PmlWorkResponse workResponse);

        void SnmpHttpResult(SnmpHttpWorkResponse workResponse);
    }
}
