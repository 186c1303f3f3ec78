using System;
using System.Collections.Generic;

using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Proxy.Common;

namespace IXVEVO.Fms.Proxy
{
    /// <summary>
    /// Public surface of the cloud connector proxy: start and stop, status, settings, callback
    /// subscription and one diagnosis result list per checked area. It derives from IDisposable, so
    /// callers dispose it when done.
    /// </summary>
    public interface ICloudProxy : IDisposable
    {
        void Start();

        Boolean IsRunning { get; }

        /// <summary>
        /// Stop is a reserved word in Visual Basic, which CA1716 flags; the warning is suppressed
        /// rather than the member renamed.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", 
            "CA1716:IdentifiersShouldNotMatchKeywords")]
        void Stop();

        ConnectorStatus Status { get; }

        ContactInfo ContactInfo { get; set; }

        NetworkInformation NetworkInformation { get; }

        String RegistrationKey { get; set; }

        String FmsLocation { get; set; }

        String FmsVersion { get; }

        String ProxyVersion { get; }

        WebProxyInformation WebProxyInformation { get; set; }
		
        /// <summary>
        /// Unsubscribe takes the same callback instance that was passed here.
        /// </summary>
        void Subscribe (ICloudConnectorCallback cloudConnectorCallback);

        void Unsubscribe (ICloudConnectorCallback cloudConnectorCallback);

        Guid ProxyId { get; }

        /// <summary>
        /// Gets the connector config file diagnosis results.
        /// </summary>
        /// <value>
        /// The connector config file diagnosis results.
        /// </value>
        IList<ConnectionDiagnosisResult> ConfigFileDiagnosisResults { get; }

        /// <summary>
        /// Gets the connector proxy diagnosis results.
        /// </summary>
        /// <value>
        /// The connector proxy diagnosis results.
        /// </value>
        IList<ConnectionDiagnosisResult> ProxyDiagnosisResults { get; }

        /// <summary>
        /// Gets the connector FMS connection diagnosis results.
        /// </summary>
        /// <value>
        /// The connector FMS connection diagnosis results.
        /// </value>
        IList<ConnectionDiagnosisResult> FmsConnectionDiagnosisResults { get; }

        /// <summary>
        /// Gets the connector registration diagnosis results.
        /// </summary>
        /// <value>
        /// The connector registration diagnosis results.
        /// </value>
        IList<ConnectionDiagnosisResult> RegistrationDiagnosisResults { get; }

        /// <summary>
        /// Gets the connector XMPP diagnosis results.
        /// </summary>
        /// <value>
        /// The connector XMPP diagnosis results.
        /// </value>
        IList<ConnectionDiagnosisResult> XmppDiagnosisResults { get; }

        /// <summary>
        /// Gets the connector Verisign certificate diagnosis results.
        /// </summary>
        /// <value>
        /// The connector Verisign certificate diagnosis results.
        /// </value>
        IList<ConnectionDiagnosisResult> VerisignDiagnosisResults { get; }
    }
}
