/*
 * Settings for the external WebApi host: a settable dependency container, and the UDP and WebApi
 * ports as strings.
 */
using IXVEVO.Fms.Common.DependencyInjection;

namespace IXVEVO.Fms.Connector.Base.Web.External
{
    public interface IWebApiConfig
    {
        IContainer Container { get; set; }

        string UdpPort { get; }

        string WebApiPort { get; }
    }
}
