/*
 * Talks over HTTP and JSON to a connector service: it reads the service's state and registration
 * settings, and posts registration, registration updates and proxy settings. The constructor takes
 * the base address from the "connectorUri" app setting or a localhost fallback, sets a five-minute
 * timeout and a camel-case JSON formatter, and installs a process-wide certificate check. Each
 * async method goes through the private GetAsync or PostAsync helpers. Successful reads are cached
 * in fields behind read-only properties, and failures are recorded in ConnectorStatus. Most
 * methods return object: a model, a boxed HttpStatusCode or null, so callers must type-check. The
 * synchronous wrappers block on Task.Result, and Dispose releases the HttpClient.
 */
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using Utility = IXVEVO.NordaVo.ManagementConsole.Client.Common.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller
{
    //  <summary>
    //  ConnectorClient
    //  </summary>
    public class ConnectorClient : IDisposable
    {
        /// <summary>
        /// Sent as IsvApiKey by RegisterAsync only; UpdateRegisterAsync and UpdateProxyDetailsAsync
        /// build their requests without it.
        /// </summary>
        public static readonly string IsvApikey = "IsvApiKey01234567890123456789012";
        private static ConnectorClient connectorClientinstance;

        /// <summary>
        /// Created by the field initializer, so it exists before the constructor body runs and the
        /// certificate callback can refer to it. Dispose sets it to null, after which any request
        /// made through this instance throws.
        /// </summary>
        private HttpClient client = new HttpClient();

        /// <summary>
        /// Stays null until GetRegistrationDetailAsync gets a successful response; it is then
        /// replaced on each later successful call.
        /// </summary>
        private RegistrationRequest registrationRequest;

        //  <summary>
        //  Gets the RegistrationRequestData 
        //  </summary>
        public RegistrationRequest RegistrationRequestData
        {
            get { return registrationRequest; }
        }

        /// <summary>
        /// Stays null until RefreshAsync succeeds; a failed refresh leaves the previous state in
        /// place.
        /// </summary>
        private ConnectorState connectorState;

        //  <summary>
        //  Gets the ConnectorStateData 
        //  </summary>
        public ConnectorState ConnectorStateData
        {
            get { return connectorState; }
        }
        /// <summary>
        /// Assigned once in the constructor and used by PostAsync and PutAsync, so request bodies
        /// use camel-case names, e.g. FirstName is sent as firstName.
        /// </summary>
        private readonly JsonMediaTypeFormatter formatter;

        //  <summary>
        //  Initializes a new instance of the <see cref="ConnectorClient"/> class.
        //  </summary>
        public ConnectorClient()
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy,"Begin::ConnectorClient:ConnectorClient");
            // ServicePointManager is static, so this callback applies to the whole process, and
            // each new ConnectorClient replaces the one before it. The lambda reads this
            // instance's client field each time it runs, not when it is installed.
            System.Net.ServicePointManager.ServerCertificateValidationCallback =
    new System.Net.Security.RemoteCertificateValidationCallback(
        (sender, cert, chain, sslPolicyErrors) =>
        {
            // A certificate with no policy errors is accepted whatever the host.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            var request = sender as HttpWebRequest;
            var connectorHttpClient = client;
            return request != null && connectorHttpClient != null && connectorHttpClient.BaseAddress != null
                && string.Equals(request.RequestUri.Host, connectorHttpClient.BaseAddress.Host, StringComparison.OrdinalIgnoreCase);
        });
            // NOTE Need to enable self signed client cert

            string connectorUri = ConfigurationManager.AppSettings["connectorUri"];

            // A missing or blank setting falls back to the localhost address. The trailing slash
            // matters: relative paths such as "state" resolve under "/api/" rather than replacing
            // its last segment. An invalid configured value makes new Uri throw, and the
            // constructor has no catch for it.
            string baseAddress = (string.IsNullOrWhiteSpace(connectorUri)) ? "http://localhost:12350/api/" : connectorUri;

            // A request that runs past five minutes is cancelled, and the exception lands in the
            // calling method's catch block, which reports "ServiceNotStarted".
            client.Timeout = TimeSpan.FromMinutes(5);
            // Setup the connector client.
            client.BaseAddress = new Uri(baseAddress);
            // The camel-case resolver applies only when sending; responses are read with
            // ReadAsAsync's default formatters.
            formatter = new JsonMediaTypeFormatter
            {
                SerializerSettings =
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                }
            };
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy,"End::ConnectorClient:ConnectorClient");


        }

        //  <summary>
        //  Gets or sets the ConnectorStatus.
        //  </summary>
        //  <value>
        //  The connectorStatusAsync.
        //  </value>
        public string ConnectorStatus { get; set; }
        //  <summary>
        //  Gets or sets the CurrentVersion.
        //  </summary>
        //  <value>
        //  The CurrentVersion.
        //  </value>
        public string CurrentVersion { get; set; }
       
        //  <summary>
        //  Refreshes the ConnectorClient Config ConnectorStateAsync
        //  </summary>
        public async Task<object> RefreshAsync()
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, ("Begin::ConnectorClient:RefreshAsync"));
            // Cleared at the start of every refresh.
            CurrentVersion = string.Empty;
            try
            {
                HttpResponseMessage response = await GetAsync("state");
                if (response.IsSuccessStatusCode)
                {
                    // The deserialized state is cached in the field and also returned, so
                    // ConnectorStateData matches the last successful result.
                    this.connectorState =  await response.Content.ReadAsAsync<ConnectorState>();
                    return this.connectorState;
                    
                }
                else
                {
                    // The enum name becomes the status text, e.g. 404 gives "NotFound". The boxed
                    // status code is returned instead of a ConnectorState.
                    ConnectorStatus = response.StatusCode.ToString();

                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, ("::ConnectorClient:RefreshAsync::Error Status code ="+ response.StatusCode.ToString()));

                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, ("End::ConnectorClient:RefreshAsync"));
                    return response.StatusCode;
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a refused connection, a timeout or a body that cannot be
                // deserialized, is logged and reported as "ServiceNotStarted", and the method
                // returns null.
                ConnectorStatus = "ServiceNotStarted";
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, ("Error::ConnectorClient:RefreshAsync "+ex.Message));

                return null;
            }
        }

        //  <summary>
        //  Gets the ConnectorClient Config RegistrationRequestAsync
        //  </summary>
        public async Task<object> GetRegistrationDetailAsync()
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, ("Begin::ConnectorClient:GetRegistrationDetailAsync"));
            CurrentVersion = string.Empty;
            try
            {
                // Reads registration settings from "settings", the same relative path that
                // UpdateRegisterAsync and UpdateProxyDetailsAsync post to.
                HttpResponseMessage response = await GetAsync("settings");
                if (response.IsSuccessStatusCode)
                {
                    // The empty instance is replaced on the next line. If ReadAsAsync throws, the
                    // field is left holding this empty object rather than the previous value.
                    registrationRequest = new RegistrationRequest();
                    this.registrationRequest = await response.Content.ReadAsAsync<RegistrationRequest>();
                    return this.registrationRequest;
                }
                else
                {
                    // Same status handling as RefreshAsync, but without the debug log of the code.
                    ConnectorStatus = response.StatusCode.ToString();
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, ("End::ConnectorClient:GetRegistrationDetailAsync"));
                    return response.StatusCode;


                }
            }

            catch (Exception ex)
            {
                // The exception is logged and null is returned, so the caller sees null rather
                // than a status code.
                ConnectorStatus = "ServiceNotStarted";

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, ("Error::ConnectorClient:GetRegistrationDetailAsync" + ex.Message));

                return null;
            }
            

        }

        //  <summary>
        //  Registers the ConnectorClient Config Registration Key
        //  </summary>
        public async Task<object> RegisterAsync(string regKey, string jamFirstName, string jamLastName, string jamEmail, string jamPhone, string jamNotes)
        {
            try
            {

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, ("Begin::ConnectorClient:RegisterAsync"));
                // The proxy settings may be null, in which case the request is sent with only the
                // user's details and the key.
                var proxyinfo = Utility.UtilityInstance.ProxySetting();
               // The registration key and contact fields are passed through as given; nothing here
               // checks them for null or empty values.
               var regRequest = new RegistrationRequest
                {
                    RegistrationKey = regKey,
                    IsvApiKey = IsvApikey,
                    FirstName = jamFirstName,
                    LastName = jamLastName,
                    Email = jamEmail,
                    Phone = jamPhone,
                    Notes = jamNotes
                };

                if (proxyinfo != null)
                {
                    // When the default proxy is not used, host and port are copied only if the
                    // address is non-blank and the port converts to a number above 0. A port that
                    // is not numeric makes Convert.ToInt32 throw, which ends in the catch block
                    // below.
                    if (Convert.ToBoolean(proxyinfo.UseDefault) == false)
                    {
                        if (!string.IsNullOrWhiteSpace(proxyinfo.ProxyAddress) && Convert.ToInt32(proxyinfo.ProxyPort) > 0)
                        {
                            regRequest.ProxyHost = proxyinfo.ProxyAddress;
                            regRequest.ProxyPort = Convert.ToInt32(proxyinfo.ProxyPort); ;
                            regRequest.UseProxy = true;
                            UriBuilder proxyURI = new UriBuilder();
                            proxyURI.Host = proxyinfo.ProxyAddress;
                            proxyURI.Port = Convert.ToInt32(proxyinfo.ProxyPort);

                        }
                        // Credentials are copied whenever the flag is set, even if the address or
                        // port check above failed.
                        if (proxyinfo.UseProxyCred)
                        {
                            regRequest.UseProxyCredentials = true;
                            regRequest.ProxyUserName = proxyinfo.UserName;
                            regRequest.ProxyPassword = proxyinfo.Password;
                        }

                        UriBuilder proxyurii = new UriBuilder();
                        proxyurii.Host = proxyinfo.ProxyAddress;
                        proxyurii.Port = Convert.ToInt32(proxyinfo.ProxyPort);
                        proxyurii.UserName = proxyinfo.UserName;
                        proxyurii.Password = proxyinfo.Password;
                    }
                    else
                    {
                        // With the default proxy, only the credentials are forwarded; no host or
                        // port is sent.
                        if (proxyinfo.UseProxyCred)
                        {
                            regRequest.UseProxyCredentials = true;
                            regRequest.ProxyUserName = proxyinfo.UserName;
                            regRequest.ProxyPassword = proxyinfo.Password;

                        }

                    }

                }

                // Initial registration posts to "settings/isv", serialized in camel case by
                // PostAsync.
                HttpResponseMessage response = await PostAsync("settings/isv", regRequest);

                // Both branches return the boxed status code, so callers tell success from failure
                // by its value, e.g. OK versus BadRequest. Null comes back only after an
                // exception.
                if (response.IsSuccessStatusCode)
                {
                    await response.Content.ReadAsAsync<RegistrationResponse>();
                    return response.StatusCode;
                }
                else
                {

                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, ("End::ConnectorClient:RegisterAsync"));
                    return response.StatusCode;

                }
            }
            catch(Exception ex)
            {
                // Unlike the read methods, this one also passes the exception to HandleException
                // under the connector client policy before returning null.
                ConnectorStatus = "ServiceNotStarted";
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, ("Error::ConnectorClient:RegisterAsync"+ex.Message));
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.ConnectorClientPolicy);

                return null;
            }
        }

        //  <summary>
        ///   Update Registers the ConnectorClient Config Registration Key
        //  </summary>
        public async Task<object> UpdateRegisterAsync(string regKey, string jamFirstName, string jamLastName, string jamEmail, string jamPhone, string jamNotes)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, ("Begin::ConnectorClient:UpdateRegisterAsync"));

                var proxyinfo = Utility.UtilityInstance.ProxySetting();
                // Carries no IsvApiKey and is posted to "settings" rather than "settings/isv";
                // otherwise it is built like RegisterAsync.
                var regRequest = new RegistrationRequest
                {
                    RegistrationKey = regKey,
                    FirstName = jamFirstName,
                    LastName = jamLastName,
                    Email = jamEmail,
                    Phone = jamPhone,
                    Notes = jamNotes
                };
                // The proxy fields follow the same rules as in RegisterAsync: host and port only
                // with a non-blank address and a positive port, and credentials whenever the flag
                // is set.
                if (proxyinfo != null)
                {
                    if (Convert.ToBoolean(proxyinfo.UseDefault) == false)
                    {
                        if (!string.IsNullOrWhiteSpace(proxyinfo.ProxyAddress) && Convert.ToInt32(proxyinfo.ProxyPort) > 0)
                        {
                            regRequest.ProxyHost = proxyinfo.ProxyAddress;
                            regRequest.ProxyPort = Convert.ToInt32(proxyinfo.ProxyPort); ;
                            regRequest.UseProxy = true;
                            UriBuilder proxyURI = new UriBuilder();
                            proxyURI.Host = proxyinfo.ProxyAddress;
                            proxyURI.Port = Convert.ToInt32(proxyinfo.ProxyPort);

                        }
                        if (proxyinfo.UseProxyCred)
                        {
                            regRequest.UseProxyCredentials = true;
                            regRequest.ProxyUserName = proxyinfo.UserName;
                            regRequest.ProxyPassword = proxyinfo.Password;
                        }

                        UriBuilder proxyurii = new UriBuilder();
                        proxyurii.Host = proxyinfo.ProxyAddress;
                        proxyurii.Port = Convert.ToInt32(proxyinfo.ProxyPort);
                        proxyurii.UserName = proxyinfo.UserName;
                        proxyurii.Password = proxyinfo.Password;
                    }
                    else
                    {
                        if (proxyinfo.UseProxyCred)
                        {
                            regRequest.UseProxyCredentials = true;
                            regRequest.ProxyUserName = proxyinfo.UserName;
                            regRequest.ProxyPassword = proxyinfo.Password;

                        }

                    }

                }
                // The return values match RegisterAsync: a boxed status code on any response, and
                // null after an exception.
                HttpResponseMessage response = await PostAsync("settings", regRequest);

                if (response.IsSuccessStatusCode)
                {
                    await response.Content.ReadAsAsync<RegistrationResponse>();
                    return response.StatusCode;
                }
                else
                {

                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, ("End::ConnectorClient:UpdateRegisterAsync"));
                    return response.StatusCode;

                }
            }
            catch(Exception ex)
            {
                ConnectorStatus = "ServiceNotStarted";
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, ("Error::ConnectorClient:UpdateRegisterAsync"+ex.Message));
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.ConnectorClientPolicy);
                return null;
            }
        }


        //  <summary>
        ///   Update Proxy Settings for JNC Controller.
        //  </summary>
        public async Task<object> UpdateProxyDetailsAsync()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, ("Begin::ConnectorClient:UpdateProxyDetailsAsync"));

                var proxyinfo = Utility.UtilityInstance.ProxySetting();
                //Console Proxy detais as RegRequest obj.
                var regRequest = new RegistrationRequest
                {
                    RegistrationKey = "regKey" ,
                    
                };
                if (proxyinfo != null)
                  {
                    if (Convert.ToBoolean(proxyinfo.UseDefault) == false)
                    {
                        if (!string.IsNullOrWhiteSpace(proxyinfo.ProxyAddress) && Convert.ToInt32(proxyinfo.ProxyPort) > 0)
                        {
                            regRequest.ProxyHost = proxyinfo.ProxyAddress;
                            regRequest.ProxyPort = Convert.ToInt32(proxyinfo.ProxyPort); ;
                            regRequest.UseProxy = true;
                            UriBuilder proxyURI = new UriBuilder();
                            proxyURI.Host = proxyinfo.ProxyAddress;
                            proxyURI.Port = Convert.ToInt32(proxyinfo.ProxyPort);

                        }
                        if (proxyinfo.UseProxyCred)
                        {
                            regRequest.UseProxyCredentials = true;
                            regRequest.ProxyUserName = proxyinfo.UserName;
                            regRequest.ProxyPassword = proxyinfo.Password;
                        }

                        UriBuilder proxyurii = new UriBuilder();
                        proxyurii.Host = proxyinfo.ProxyAddress;
                        proxyurii.Port = Convert.ToInt32(proxyinfo.ProxyPort);
                        proxyurii.UserName = proxyinfo.UserName;
                        proxyurii.Password = proxyinfo.Password;
                    }
                    else
                    {
                        if (proxyinfo.UseProxyCred)
                        {
                            regRequest.UseProxyCredentials = true;
                            regRequest.ProxyUserName = proxyinfo.UserName;
                            regRequest.ProxyPassword = proxyinfo.Password;

                        }

                    }

                }
                // Posted to the same "settings" endpoint as UpdateRegisterAsync.
                HttpResponseMessage response = await PostAsync("settings", regRequest);

                if (response.IsSuccessStatusCode)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, ("ConnectorClient:UpdateProxyDetailsAsync: Updated proxy details to JAMC successfully."));
                }
                else
                {

                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, ("ConnectorClient:UpdateProxyDetailsAsync: Request failed. Status code :"+response.StatusCode.ToString()));

                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, ("End::ConnectorClient:UpdateProxyDetailsAsync()"));

                // Returns the whole HttpResponseMessage whatever its status, which lets
                // UpdateProxyDetails cast the result directly.
                return response;
            }
            catch(Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, ("Error::ConnectorClient:UpdateProxyDetailsAsync"+ex.Message));
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.ConnectorClientPolicy);

                // Unlike the other async methods, this one rethrows after logging and handling, so
                // its callers receive the exception.
                throw ex;
            }
        }

        //  <summary>
        //  Handle the response from the post method async.
        //  </summary>
        //  <param name="jamRegistrationkey">The regKey.</param>
        public object Response(string jamRegistrationkey, string jamFirstName, string jamLastName, string jamEmail, string jamPhone, string jamNotes)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, ("Begin::ConnectorClient:Response()"));
                // The calling thread blocks on Result. An exception that escapes the task is
                // raised from Result wrapped in an AggregateException, then logged and rethrown.
                Task<object> t = RegisterAsync(jamRegistrationkey, jamFirstName, jamLastName, jamEmail, jamPhone, jamNotes);

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, ("End::ConnectorClient:Response()"));
                // The result is whatever RegisterAsync produced: a boxed HttpStatusCode, or null
                // after an exception.
                return t.Result;
            }
            catch (Exception ex)
            {

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, ("Exception::ConnectorClient:Response() : " + ex.Message));
                throw ex;

            }
        }

        //  <summary>
        //  Handles the update response from the post method async.
        //  </summary>
        //  <param name="jamRegistrationkey">The regKey.</param>
        public object UpdateRegResponse(string jamRegistrationkey, string jamFirstName, string jamLastName, string jamEmail, string jamPhone, string jamNotes)
        {
            try
            {

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, ("Begin::ConnectorClient:Response()"));

                // Same blocking pattern as Response, but wrapping UpdateRegisterAsync, so the
                // result has the same possible types.
                Task<object> t = UpdateRegisterAsync(jamRegistrationkey, jamFirstName, jamLastName, jamEmail, jamPhone, jamNotes);

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, ("End::ConnectorClient:Response()"));
                return t.Result;
            }
            catch (Exception ex)
            {

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, ("Exception::ConnectorClient:UpdateRegResponse() : " + ex.Message));
                throw ex;

            }
        }

        /// <summary>
        /// Blocking wrapper over GetRegistrationDetailAsync; the result is a RegistrationRequest, a
        /// boxed HttpStatusCode or null.
        /// </summary>
        public object GetJAMRegDetail()
        {

            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, ("Begin::ConnectorClient:Response()"));
                Task<object> t = GetRegistrationDetailAsync();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, ("End::ConnectorClient:Response()"));

                return t.Result;
            }
            catch (Exception ex)
            {

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, ("Exception::ConnectorClient:GetJAMRegDetail() : " + ex.Message));

                throw ex;

            }
        }
        /// <summary>
        /// Blocking wrapper over RefreshAsync; the result is a ConnectorState, a boxed
        /// HttpStatusCode or null.
        /// </summary>
        public object GetJAMStateDetail()
        {

            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, ("Begin::ConnectorClient:Response()"));
                Task<object> t = RefreshAsync();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, ("End::ConnectorClient:Response()"));

                return t.Result;
            }
            catch (Exception ex)
            {

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, ("Exception::ConnectorClient:GetJAMRegDetail() : " + ex.Message));
                throw ex;
            }
        }
        /// <summary>
        /// Blocking wrapper over UpdateProxyDetailsAsync. Because that method rethrows, failures
        /// reach the catch here wrapped in an AggregateException.
        /// </summary>
        public HttpResponseMessage UpdateProxyDetails()
        {

            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, ("Begin::ConnectorClient:UpdateProxyDetails()"));
                Task<object> t = UpdateProxyDetailsAsync();
                HttpResponseMessage result = null;
                if (t != null)
                {
                    // The cast relies on UpdateProxyDetailsAsync always returning the
                    // HttpResponseMessage on its success path.
                    result = (HttpResponseMessage)t.Result;
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, ("End::ConnectorClient:UpdateProxyDetails()"));

                return result;
            }
            catch (Exception ex)
            {

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, ("Exception::ConnectorClient:UpdateProxyDetails() : " + ex.Message));
                throw ex;

            }
        }
        /// <summary>
        /// Safe to call more than once because of the null check. Afterwards the certificate
        /// callback still runs but finds no client, and every request path ends in its method's
        /// catch block.
        /// </summary>
        public void Dispose()
        {
            if (client != null)
            {
                client.Dispose();
                client = null;
            }
        }


        /// <summary>
        /// Posts to a path relative to the base address, with the body serialized through the
        /// camel-case formatter.
        /// </summary>
        private Task<HttpResponseMessage> PostAsync<T>(string requestUri, T value)
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy , "::ConnectorClient:PostAsync");
            return this.client.PostAsync(requestUri, value, formatter);
        }

        /// <summary>
        /// The try only catches exceptions thrown while starting the call, such as a null client
        /// after Dispose. Network failures surface later, when the caller awaits the returned task.
        /// </summary>
        private Task<HttpResponseMessage> GetAsync(string requestUri)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, "::ConnectorClient:GetAsync");
                return this.client.GetAsync(requestUri);
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, ("Error::ConnectorClient:GetAsync:"+ex.Message));
                throw ex;
            }
            
        }

        /// <summary>
        /// Same as PostAsync but with the PUT method, using the same camel-case formatter.
        /// </summary>
        private Task<HttpResponseMessage> PutAsync<T>(string requestUri, T value)
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, "::ConnectorClient:PutAsync");
            return this.client.PutAsync(requestUri, value, formatter);
        }

        /// <summary>
        /// Serializes on a thread-pool task into indented JSON, with camel-case names like those
        /// the formatter sends.
        /// </summary>
        private static Task<string> SerializeAsync<T>(T value)
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Deploy, "::ConnectorClient:SerializeAsync");

            return Task.Run(() => JsonConvert.SerializeObject(value, Formatting.Indented,
                new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                }));
        }

    }
}
