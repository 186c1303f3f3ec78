/*
 * Describes the connector as a startable module with status, diagnostics and registration, plus
 * configuration updates, ISV customer registration, customer preferences, upgrade queueing and
 * startup or shutdown notifications.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using IXVEVO.Fms.Common.Api.Proxy;

using Newtonsoft.Json.Linq;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IConnector : IConnectorModule
    {
        bool IsRunning { get; }

        ConnectorStatus ConnectorStatus { get; }

        /// <summary>
        /// Settable, unlike ConnectorStatus, so outside code can record a status that is separate
        /// from the connector's own.
        /// </summary>
        ConnectorStatus ExternalConnectorStatus { get; set; }

        NetworkInformation NetworkInformation { get; }

        IConnectorDiagnostics ConnectorDiagnostics { get; }

        CloudProxyIdentification Configuration { get; }

        // Register Methods
        void UpdateConfigurationWithoutServerUpdate(string regKey, CloudProxyInformation info);

        Task UpdateConfigurationWithServerUpdateAsync(string regKey, CloudProxyInformation info);

        Task<string> RegisterIsvCustomerAsync(string registrationKey, string isvApiKey, string version);

        string RegistrationKey { get; set; }

        string FmsLocation { get; set; }

        string FmsVersion { get; }

        string ProxyVersion { get; }

        WebProxyInformation WebProxyInformation { get; set; }

        Guid ConnectorGuid { get; }

        /// <summary>
        /// These lists have the same result type that IConnectorDiagnostics returns, with one list
        /// per test.
        /// </summary>
        IList<ConnectionDiagnosisResult> ConfigurationResults { get; }

        IList<ConnectionDiagnosisResult> ConnectionResults { get; }

        IList<ConnectionDiagnosisResult> RegistrationResults { get; }

        Task UpdateCustomerPreferencesAsync(Dictionary<string, JToken> customerPreferences);

        Task QueueUpgradeConnector(Base.Web.QueueUpgradeConnectorData data);

        void StartupNotification();

        void ShutdownNotification();
    }
}
