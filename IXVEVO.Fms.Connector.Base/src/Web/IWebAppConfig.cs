/*
 * Settings for the web app host: a dependency container, base URLs, the connector GUID as a
 * string, and a hashed API key.
 */
using System.Collections.Generic;

using IXVEVO.Fms.Common.DependencyInjection;

namespace IXVEVO.Fms.Connector.Base.Web
{
    public interface IWebAppConfig
    {
        IContainer Container { get; set; }

        IEnumerable<string> BaseUrls { get; }

        string ConnectorGuid { get; }

        string HashedApiKey { get; }
    }
}
