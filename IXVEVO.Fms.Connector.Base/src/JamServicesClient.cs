/*
 * Sends JSON GET and POST requests to a service whose base address comes from the JamServicesUri
 * config item, using one lazily created HttpClient. Before each request it sets the base address
 * from config. It also builds a Basic authorization header from the proxy's connector GUID and
 * authorization key, or removes the header when there is no key. Errors, including a missing base
 * address, are traced and swallowed, so callers get a completed task or a default value instead of
 * an exception.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Diagnostic;
using Newtonsoft.Json;

namespace IXVEVO.Fms.Connector.Base
{
    public class JamServicesClient : IJamServicesClient, IDisposable
    {
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof (JamServicesClient));
        private HttpClient client;
        private readonly ICloudProxyInfo proxyInfo;
        private readonly IConfigFile configFile;

        /// <summary>
        /// The client is created on first access. The setter lets another client be supplied, and
        /// Dispose then disposes that one.
        /// </summary>
        public HttpClient Client
        {
            get
            {
                if (client == null)
                {
                    client = new HttpClient();
                }
                return client;
            }
            set { client = value; }
        }

        public JamServicesClient(ICloudProxyInfo proxyInfo, IConfigFile configFile)
        {
            this.proxyInfo = proxyInfo;
            this.configFile = configFile;
        }

        /// <summary>
        /// Completes once the POST returns; the response status is not examined.
        /// </summary>
        public async Task PostJsonAsync<T>(string subpath, T content)
        {
            try
            {
                ConfigureClient();
                SetAuth();

                await Client.PostAsJsonAsync(subpath, content);
            }
            catch (Exception ex)
            {
                tracer.ErrorMsg("PostJsonAsync caught unexpected exception", ex);
            }
        }

        /// <summary>
        /// Returns the deserialized body for a success status. For a non-success status or any
        /// exception it returns default(T), which is null for reference types.
        /// </summary>
        public async Task<T> GetAsync<T>(string subpath)
        {
            try
            {
                ConfigureClient();
                SetAuth();
                HttpResponseMessage response = await Client.GetAsync(subpath);
                if (response.IsSuccessStatusCode)
                {
                    string jsonResponse = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<T>(jsonResponse);
                }
            }
            catch (Exception ex)
            {
                tracer.ErrorMsg("GetAsync caught unexpected exception", ex);
            }
            return default(T);
        }


        private void ConfigureClient()
        {
            string jamServicesUri = configFile.GetConfigItem("JamServicesUri", null);
            if (string.IsNullOrEmpty(jamServicesUri))
            {
                tracer.ErrorMsg("Did not find base address for JamServicesUri={0}", null, jamServicesUri);
                throw new ArgumentException("JamServicesUrl was not found");
            }
            Uri baseAddress = new Uri(jamServicesUri);
            // BaseAddress is assigned only when it differs, because HttpClient refuses changes to
            // this property once it has sent its first request.
            if (Client.BaseAddress != baseAddress)
            {
                Client.BaseAddress = baseAddress;
            }
        }

        private void SetAuth()
        {
            if (proxyInfo.AuthorizationKey != null)
            {
                string scheme = AuthenticationSchemes.Basic.ToString();
                // The token is Base64 of the text GUID:key, where the key bytes are first
                // Base64-encoded on their own. The header is set on the shared client, so it
                // applies to every later request.
                string token = Convert.ToBase64String(Encoding.UTF8.GetBytes(proxyInfo.ConnectorGuid + ":" + Convert.ToBase64String(proxyInfo.AuthorizationKey)));
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(scheme, token);
            }
            else
            {
                Client.DefaultRequestHeaders.Authorization = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the client is released, and setting it to null means a later Client access creates
        /// a new one.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing && client != null)
            {
                client.Dispose();
                client = null;
            }
        }
    }
}
