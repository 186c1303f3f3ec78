/*
 * Runs three diagnostic tests, for configuration, connection and registration, each returning a
 * list of ConnectionDiagnosisResult entries that match the DiagnosticsTest enum.
 */
using System.Collections.Generic;

using IXVEVO.Fms.Common.Api.Proxy;

using Newtonsoft.Json.Linq;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IConnectorDiagnostics
    {
        IList<ConnectionDiagnosisResult> ConfigurationTest();

        IList<ConnectionDiagnosisResult> ConnectionTest();

        IList<ConnectionDiagnosisResult> RegistrationTest();
    }
}
