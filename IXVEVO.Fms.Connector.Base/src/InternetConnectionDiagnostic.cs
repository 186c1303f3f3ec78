/*
 * Checks that the FMS location can be reached by sending one plain request through the configured
 * web proxy with a 60-second timeout, and reports the outcome for the InternetConnection item. The
 * check succeeds when GetResponse returns or when the server answers 414 Request-URI Too Long. Any
 * other exception, including a bad or null location, is reported as InternetConnectionFailed with
 * an Info state rather than an Error state.
 */
using System;
using System.Net;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Common.Diagnostic;


namespace IXVEVO.Fms.Connector.Base
{
    public class InternetConnectionDiagnostic : IConnectionDiagnostic
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(InternetConnectionDiagnostic));
        private ICloudProxyData proxyData;
        private ICloudProxyInfo proxyInfo;

        public InternetConnectionDiagnostic(ICloudProxyData proxyData, ICloudProxyInfo proxyInfo)
        {
            Guard.ArgumentNotNull(proxyData, "proxyData");
            Guard.ArgumentNotNull(proxyInfo, "proxyInfo");
            this.proxyData = proxyData;
            this.proxyInfo = proxyInfo;
        }


        // Test if there is an internet connection
        // Note: This diagnostic does not validate SSL Handshake
        public ConnectionDiagnosisResult RunTest()
        {
            // Test #2 - Test Internet Connection to via ConnectionTest
            var result = new ConnectionDiagnosisResult
            {
                Item = ConnectionDiagnosisItem.InternetConnection,
                Error = ConnectionDiagnosisResultError.None,
                State = ConnectionDiagnosisResultState.Success
            };
            
            try
            {
                Tracer.InfoMsg("ConnectorDiagnostics: ConnectionTest - Getting HttpWebRequest");
                // new Uri throws on a null or malformed FmsLocation; the outer catch turns that
                // into a failed result.
                var request = WebRequest.Create(new Uri(proxyData.FmsLocation)); // This returns a HttpWebRequest
                // Timeout is in milliseconds, so 60000 allows 60 seconds for GetResponse.
                request.Timeout = 60000;
                // A null proxy makes the request go direct without any proxy. That case is only
                // logged as a warning, not treated as a failure.
                request.Proxy = proxyInfo.WebProxy;

                if (request.Proxy == null)
                {
                    Tracer.WarningMsg("ConnectorDiagnostics: ConnectionTest - WebProxy Null");
                } else 
                {
                    // Only traces which proxy URI the proxy chooses for the FMS location; the
                    // result does not affect the outcome.
                    var proxyUri = request.Proxy.GetProxy(new Uri(proxyData.FmsLocation));
                    if (proxyUri != null)
                    {
                        Tracer.DebugMsg("ConnectorDiagnostics: ConnectionTest - WebProxy uri={0}", null, proxyUri.OriginalString);
                    }
                    else
                    {
                        Tracer.WarningMsg("ConnectorDiagnostics: ConnectionTest - NO WebProxy URI Found");
                    }
                }

                request.Headers.Add("Accept-Language", "en-US");

                // This request will fail if there is no valid internet conenction but it may also fail if the connection is bad
                // Request-URI Too Long can be returned but we have a successful connection so we simply disose the reponse and return success
                try
                {
                    // The response body is never read. Disposing the response releases the
                    // connection.
                    using (var response = request.GetResponse())
                    {
                        Tracer.InfoMsg("ConnectorDiagnostics: ConnectionTest - Proxy successfully created.");
                    }
                }
                catch (WebException webEx) when ((webEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.RequestUriTooLong)
                {
                    // Closes the error response so that its connection is released.
                    webEx.Response.Close();
                    Tracer.InfoMsg("ConnectorDiagnostics: ConnectionTest - Server responded with Request-URI Too Long.");
                }
            }
            catch (Exception ex)
            {
                Tracer.InfoMsg("ConnectorDiagnostics: ConnectionTest - Web proxy connection failure.");
                Tracer.InfoMsg("ConnectorDiagnostics: This timeout includes web proxy and certificate validatation times which may take too long.");
                Tracer.InfoMsg("ConnectorDiagnostics: ConnectionTest - Exception", ex);
                result.Error = ConnectionDiagnosisResultError.InternetConnectionFailed;
                // Info marks the failure as informational, unlike
                // ConfigurationFileExistsDiagnostic, which reports its failure with an Error
                // state.
                result.State = ConnectionDiagnosisResultState.Info;
            }
            return result;
        }
    }
}
