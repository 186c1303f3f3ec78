namespace IXVEVO.Fms.Proxy.UI
{
    using System;
    using System.Collections.Generic;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Proxy.Common;

    /// <summary>
    /// The Proxy as the tray program sees it (ConnectorCom, over the WCF channel): its status with its changes, its
    /// configuration and web proxy, and the diagnosis groups.
    /// </summary>
    public interface IConnector
    {
        event EventHandler<StatusChangedEventArgs> StatusChanged;

        ConnectorStatus Status { get; }

        CloudProxyIdentification Configuration { get; set; }

        WebProxyInformation WebProxyInformation { get; set; }

        IList<ConnectionDiagnosisResult> ServiceDiagnosisResults { get; }

        IList<ConnectionDiagnosisResult> ConfigFileDiagnosisResults { get; }

        IList<ConnectionDiagnosisResult> ProxyDiagnosisResults { get; }

        IList<ConnectionDiagnosisResult> FmsConnectionDiagnosisResults { get; }

        IList<ConnectionDiagnosisResult> RegistrationDiagnosisResults { get; }

        IList<ConnectionDiagnosisResult> XmppDiagnosisResults { get; }

        IList<ConnectionDiagnosisResult> VerisignDiagnosisResults { get; }

        void PutProxyDiagnosticsResults(IList<ConnectionDiagnosisResult> results);
    }
}
