using System.IO;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Common.Diagnostic;


namespace IXVEVO.Fms.Connector.Base
{
    public class ConfigurationFileExistsDiagnostic : IConfigurationDiagnostic
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(ConfigurationFileExistsDiagnostic));


        // Test if there is a config file
        // if the connector has a configuratin file then the installer has completed
        public ConnectionDiagnosisResult RunTest()
        {
            // Test #1 - Does the config file exist, has the installer completed
            var result = new ConnectionDiagnosisResult
            {
                Item = ConnectionDiagnosisItem.Configuration,
                Error = ConnectionDiagnosisResultError.None,
                State = ConnectionDiagnosisResultState.Success
            };
            if (!File.Exists(DirectoryFinder.GetDynamicConfigDirectory(ConfigFile.PrimaryFileName)))
            {
                Tracer.InfoMsg("ConnectorDiagnostics: ConfigurationTest - Config file not found.");
                result.Error = ConnectionDiagnosisResultError.NotConfigured;
                // A missing file is reported as Error, the only Error state among these
                // diagnostics. The connection checks report their failures as Info.
                result.State = ConnectionDiagnosisResultState.Error;
            }
            return result;
        }
    }
}
