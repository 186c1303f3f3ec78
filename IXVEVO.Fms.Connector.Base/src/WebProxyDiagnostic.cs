using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Common.Diagnostic;


namespace IXVEVO.Fms.Connector.Base
{
    public class WebProxyDiagnostic : IConnectionDiagnostic
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(WebProxyDiagnostic));
        private readonly ICloudProxyData proxyData;
        private readonly ICloudProxyInfo proxyInfo;
        private readonly ICloudProxyAuditLogger cloudProxyAuditLogger;


        public WebProxyDiagnostic(ICloudProxyData proxyData, ICloudProxyInfo proxyInfo, ICloudProxyAuditLogger auditLogger)
        {
            Guard.ArgumentNotNull(proxyData, "proxyData");
            Guard.ArgumentNotNull(proxyInfo, "proxyInfo");
            Guard.ArgumentNotNull(auditLogger, "auditLogger");

            this.proxyData = proxyData;
            this.proxyInfo = proxyInfo;
            this.cloudProxyAuditLogger = auditLogger;
        }
        
        /// <summary>
        /// The item is InternetConnection, the same as the plain internet test. The two are told
        /// apart by the Error value, WebProxyConnect or WebProxyFailure.
        /// </summary>
        public ConnectionDiagnosisResult RunTest()
        {
            // Web proxy to FMS test
            // Test #3 - Test that connection through the web proxy with SSL Handshake
            // The client can send internet traffic through the server web proxy
            var result = new ConnectionDiagnosisResult
            {
                Item = ConnectionDiagnosisItem.InternetConnection,
                Error = ConnectionDiagnosisResultError.None,
                State = ConnectionDiagnosisResultState.Success
            };

            HttpWebRequestFactory httpWebRequestFactory = new HttpWebRequestFactory();
            var validator = new ConnectorValidator(cloudProxyAuditLogger, proxyInfo, httpWebRequestFactory);
            ValidationResult validationResult = validator.ValidateFmsServer(proxyData.FmsLocation);
            
            // The failure kind is taken from the count of error messages. More than one means the
            // proxy request itself failed, and exactly one means only the later step failed.
            if (!validationResult.Result)
            {
                // All error messages incudes a TestWebRequest(WebProxy) error message.
                if (validationResult.ErrorMessages.Count > 1)
                {
                    // Web proxy test failed, the user used a wrong proxy
                    Tracer.InfoMsg("ConnectorDiagnostics: ConnectionTest - Could not connect to configured Web Proxy");
                    result.Error = ConnectionDiagnosisResultError.WebProxyConnect;
                    result.State = ConnectionDiagnosisResultState.Info;
                }
                else
                {
                    // We can connect to the web proxy but an error that didn't result
                    // from the web proxy connect failed - return this error.
                    // This is a really unlikely ERROR.
                    Tracer.InfoMsg("ConnectorDiagnostics: ConnectionTest - Failed to communicate with JAM");
                    result.Error = ConnectionDiagnosisResultError.WebProxyFailure;
                    result.State = ConnectionDiagnosisResultState.Info;
                }
            }
            return result;
        }
    }
}
