/*
 * Asks a registered callback service for a device's credentials and falls back to the credentials
 * the device identifier already carries. GetDeviceCredentialsAsync returns that fallback when no
 * API key or callback URI is configured, when the call fails, or when the reply lists no devices.
 * Failures are also reported as a server log result through the injected responder. The owned
 * HttpClient lives until Dispose.
 */
namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;
    using Newtonsoft.Json;

    public class IsvCredManager : IIsvCredManager, IDisposable
    {
        private readonly ICloudProxyInfo cloudProxyInfo;
        private readonly ICloudProxyData cloudProxyData;
        private readonly IWorkResultResponder resultResponder;
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(nameof(IsvCredManager), typeof(IsvCredManager));

        /// <summary>
        /// Created in the constructor and disposed in Dispose(bool); every credential request goes
        /// through it.
        /// </summary>
        private HttpClient client;
        public IsvCredManager(ICloudProxyInfo cloudProxyInfo, ICloudProxyData cloudProxyData, IWorkResultResponder resultResponder)
            : this(cloudProxyInfo, cloudProxyData, resultResponder, null)
        {
        }

        /// <summary>
        /// Lets a DelegatingHandler be placed in the HTTP pipeline; with null a default HttpClient
        /// is created. Only resultResponder is checked for null.
        /// </summary>
        protected IsvCredManager(ICloudProxyInfo cloudProxyInfo, ICloudProxyData cloudProxyData, IWorkResultResponder resultResponder, DelegatingHandler delegatingHandler)
        {
            Guard.ArgumentNotNull(resultResponder, nameof(resultResponder));
            this.resultResponder = resultResponder;

            this.cloudProxyInfo = cloudProxyInfo;
            this.cloudProxyData = cloudProxyData;

            if (delegatingHandler == null)
            {
                this.client = new HttpClient();
            }
            else
            {
                this.client = new HttpClient(delegatingHandler);
            }
        }

        public async Task<DeviceCredentials> GetDeviceCredentialsAsync(DeviceIdentifier identifier)
        {
            Guard.ArgumentNotNull(identifier, nameof(identifier));

            if (string.IsNullOrWhiteSpace(cloudProxyData.IsvApiKey))
            {
                Tracer.WarningMsg($"{nameof(GetDeviceCredentialsAsync)}() {nameof(cloudProxyData)}.{nameof(cloudProxyData.IsvApiKey)} Null or whitespace");
                return identifier.DeviceCredentials;
            }

            if (cloudProxyInfo.CredentialCallbackUri == null)
            {
                Tracer.WarningMsg($"{nameof(GetDeviceCredentialsAsync)}() No credential callback URI is registered");
                return identifier.DeviceCredentials;
            }

            try
            {
                Tracer.InfoMsg($"{nameof(GetDeviceCredentialsAsync)}() POST ISV Credential Callback");
                var requestMessage = new HttpRequestMessage(HttpMethod.Post, cloudProxyInfo.CredentialCallbackUri);
                requestMessage.Headers.Add("X-API-KEY", cloudProxyData.IsvApiKey);
                // The body is a JSON array holding just this one identifier, sent with the API key
                // in the X-API-KEY header.
                requestMessage.Content = new StringContent(JsonConvert.SerializeObject(new[] { identifier }), Encoding.UTF8, "application/json");

                HttpResponseMessage responseMessage = await client.SendAsync(requestMessage);
                // A non-success status throws here and lands in the catch block below, so it is
                // logged and reported like any other failure.
                responseMessage.EnsureSuccessStatusCode();
                Tracer.InfoMsg($"{nameof(GetDeviceCredentialsAsync)}() Successful POST");

                var response = await responseMessage.Content.ReadAsAsync<EnumerableResults<DeviceIdentifier>>();

                // Only the first returned identifier is used; an empty result list falls through
                // to the fallback at the end.
                var deviceIdentifier = response.Results.FirstOrDefault();
                if (deviceIdentifier != null)
                {
                    return deviceIdentifier.DeviceCredentials;
                }
            }
            catch (Exception ex)
            {
                Tracer.ErrorMsg("Error in GetDeviceCredentialsAsync " + ex.Message);
                // The log entry carries the exception message as its status and ET code ISVCM1.
                // The method then still returns the identifier's own credentials.
                ServerLogMessageResponse daLogResponse = new ServerLogMessageResponse
                {
                    ET = "ISVCM1",
                    Title = "GetDeviceCredentialsAsync Exception",
                    Result = "Failed",
                    Status = ex.Message
                };

                resultResponder.PostResult(new WorkResult(WorkType.ServerLogRequestMessage, new Dictionary<string, string>(), daLogResponse));
            }

            return identifier.DeviceCredentials;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the HttpClient once and clears the field, so repeated Dispose calls do nothing
        /// more.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.client != null)
                {
                    this.client.Dispose();
                    this.client = null;
                }
            }
        }
    }
}
