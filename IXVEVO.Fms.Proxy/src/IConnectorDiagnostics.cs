/*
 * Declares a disposable set of connector diagnostics, each returning a list of
 * ConnectionDiagnosisResult entries, covering the proxy, configuration file, registration, XMPP
 * over a caller-supplied session, Verisign certificate and FMS connection.
 */
using System;
using System.Collections.Generic;

using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Xmpplib;

namespace IXVEVO.Fms.Proxy
{
    public interface IConnectorDiagnostics : IDisposable
    {
        IList<ConnectionDiagnosisResult> CheckProxy();

        IList<ConnectionDiagnosisResult> CheckConfigFile();

        IList<ConnectionDiagnosisResult> CheckRegistration();

        IList<ConnectionDiagnosisResult> CheckXmpp(IXmppSession passedXmppSession);

        IList<ConnectionDiagnosisResult> CheckVerisign();

        IList<ConnectionDiagnosisResult> CheckFmsConnection();
    }
}
