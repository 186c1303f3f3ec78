using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using log4net;

namespace EapNetworkLib
{
    [DesignerCategory("")]
    public class EapWebClient : IDisposable, IEapWebClient
    {
        /// <summary>
        /// The eap web client default timeout.
        /// </summary>
        public const int EapWebClientDefaultTimeout = 60;

        #region static fields
        private static readonly ILog Log = EapLog.EapNetworkLibLog;
        private static Dictionary<string, bool> deviceTlsValidationFlags;
        private static readonly object DeviceTlsValidationFlagsLock = new object();
        private readonly int eapCrlUrlTimeout;
        #endregion

        #region fields
        private readonly EapInternalWebClient webClient = new EapInternalWebClient();
        private readonly List<string> clientAddressList = new List<string>();
        private readonly Dictionary<string, string> credStore = new Dictionary<string, string>();
        private bool disposed;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="EapWebClient"/> class.
        /// </summary>
        /// <param name="credentials">
        /// The credentials.
        /// <see cref="NetworkCredential"/>
        /// </param>
        public EapWebClient(NetworkCredential credentials)
        {
            webClient.Encoding = Encoding.UTF8;
            webClient.Timeout = EapWebClientDefaultTimeout;
            this.eapCrlUrlTimeout = GetCrlTimeout();
            webClient.Credentials = credentials;
            webClient.Proxy = new WebProxy();
            webClient.Headers.Add(HttpRequestHeader.Authorization,
                                  "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials.UserName + ":"
                                                                                           + credentials.Password)));
            InitializeTlsValidationDelegate();
        }

        /// <summary>
        /// Gets a value indicating whether enable compression.
        /// </summary>
        public bool EnableCompression
        {
            get { return webClient.EnableCompression; }
            set { webClient.EnableCompression = value; }
        }

        /// <summary>
        /// Gets the headers.
        /// </summary>
        public WebHeaderCollection Headers
        {
            get { return webClient.Headers; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether keep alive.
        /// </summary>
        public bool KeepAlive
        {
            get { return webClient.KeepAlive; }
            set { webClient.KeepAlive = value; }
        }

        /// <summary>
        /// Gets or sets the proxy.
        /// </summary>
        public IWebProxy Proxy
        {
            get { return webClient.Proxy; }
            set { webClient.Proxy = value; }
        }

        /// <summary>
        /// Gets the response headers.
        /// </summary>
        public WebHeaderCollection ResponseHeaders
        {
            get { return webClient.ResponseHeaders; }
        }

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        public int Timeout
        {
            get { return webClient.Timeout; }
            set { webClient.Timeout = value; }
        }

        #region public methods
        /// <summary>
        /// The download data.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="validateTlsCertificate">
        /// The validate tls certificate.
        /// </param>
        /// <returns>
        /// The <see cref="byte[]"/>.
        /// </returns>
        public byte[] DownloadData(string address, bool validateTlsCertificate)
        {
            UpdateTlsValidationFlag(address, validateTlsCertificate);
            return webClient.DownloadData(address);
        }

        /// <summary>
        /// Downloads the requested resource as a String. The resource to download is specified as a String containing the URI.
        /// </summary>
        /// <param name="address">
        /// The URI from which to download data.
        /// </param>
        /// <param name="validateTlsCertificate">
        /// The validate tls certificate.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public String DownloadString(string address, bool validateTlsCertificate)
        {
            UpdateTlsValidationFlag(address, validateTlsCertificate);
            return webClient.DownloadString(address);
        }

        /// <summary>
        /// The upload data.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="validateTlsCertificate">
        /// The validate tls certificate.
        /// </param>
        /// <returns>
        /// The <see cref="byte[]"/>.
        /// </returns>
        public byte[] UploadData(string address, byte[] data, bool validateTlsCertificate)
        {
            UpdateTlsValidationFlag(address, validateTlsCertificate);
            return webClient.UploadData(address, data);
        }

        /// <summary>
        /// The upload data.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="method">
        /// The method.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="validateTlsCertificate">
        /// The validate tls certificate.
        /// </param>
        /// <returns>
        /// The <see cref="byte[]"/>.
        /// </returns>
        public byte[] UploadData(string address, string method, byte[] data, bool validateTlsCertificate)
        {
            UpdateTlsValidationFlag(address, validateTlsCertificate);
            return webClient.UploadData(address, method, data);
        }

        /// <summary>
        /// Uploads the specified string to the specified resource, using the POST method.
        /// </summary>
        /// <param name="address">
        /// The URI of the resource to receive the string. For HTTP resources, this URI must identify a resource that can accept a request sent with the POST method, such as a script or ASP page.
        /// </param>
        /// <param name="data">
        /// The string to be uploaded.
        /// </param>
        /// <param name="validateTlsCertificate">
        /// The validate tls certificate.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string UploadString(string address, string data, bool validateTlsCertificate)
        {
            UpdateTlsValidationFlag(address, validateTlsCertificate);
            return webClient.UploadString(address, data);
        }

        /// <summary>
        /// Uploads the specified string to the specified resource, using the specified method.
        /// </summary>
        /// <param name="address">
        /// The URI of the resource to receive the string. For HTTP and HTTPS resources, this URI must identify a resource that can accept the request, such as a script or ASP page.
        /// </param>
        /// <param name="method">
        /// The method used to send the string to the resource.
        /// </param>
        /// <param name="data">
        /// The string to be uploaded.
        /// </param>
        /// <param name="validateTlsCertificate">
        /// The validate tls certificate.
        /// </param>
        /// <returns>
        /// The <see cref="string"/> of decoded resource sent in the response.
        /// </returns>
        public string UploadString(string address, string method, string data, bool validateTlsCertificate)
        {
            UpdateTlsValidationFlag(address, validateTlsCertificate);
            return webClient.UploadString(address, method, data);
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (!disposing)
            {
                return;
            }

            webClient?.Dispose();
            CleanUp();
            disposed = true;
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        private void InitializeTlsValidationDelegate()
        {
            lock (DeviceTlsValidationFlagsLock)
            {
                if (deviceTlsValidationFlags != null)
                {
                    return;
                }

                deviceTlsValidationFlags = new Dictionary<string, bool>();
                string userName = String.Empty;
                RemoteCertificateValidationCallback applicationCallback = null;
                if (ServicePointManager.ServerCertificateValidationCallback != null)
                {
                    applicationCallback = ServicePointManager.ServerCertificateValidationCallback;
                }
                else
                {
                    ServicePointManager.Expect100Continue = false;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls
                                                           | SecurityProtocolType.Tls11
                                                           | SecurityProtocolType.Tls12;
                }

                ServicePointManager.ServerCertificateValidationCallback = delegate(
                                                                                    object sender,
                                                                                    X509Certificate certificate,
                                                                                    X509Chain chain,
                                                                                    SslPolicyErrors errors)
                                                                               {
                                                                                   bool isValid =
                                                                                       RunDatCertValidation(
                                                                                                            certificate,
                                                                                                            sender,
                                                                                                            errors,
                                                                                                            ref userName);

                                                                                   // user defined certificates can be added via adding code here
                                                                                   if (!isValid)
                                                                                   {
                                                                                       return false;
                                                                                   }

                                                                                   if (applicationCallback != null)
                                                                                   {
                                                                                       isValid = applicationCallback(
                                                                                                                     sender,
                                                                                                                     certificate,
                                                                                                                     chain,
                                                                                                                     errors);
                                                                                   }

                                                                                   return isValid;
                                                                               };
            }
        }

        private bool RunDatCertValidation(X509Certificate certificate, object sender, SslPolicyErrors errors, ref string userName)
        {
            X509Chain x509Chain = new X509Chain
                                     {
                                         ChainPolicy =
                                             {
                                                 RevocationFlag =
                                                     X509RevocationFlag.EntireChain,
                                                 RevocationMode =
                                                     X509RevocationMode.Online,
                                                 UrlRetrievalTimeout =
                                                     new TimeSpan(
                                                         0,
                                                         0,
                                                         this.eapCrlUrlTimeout)
                                             }
                                     };

            x509Chain.Build(new X509Certificate2(certificate));
            bool isChainError = false;
            foreach (var t in x509Chain.ChainStatus)
            {
                if (t.Status == X509ChainStatusFlags.NoError)
                {
                    continue;
                }

                Log.DebugFormat("EapWebClient: Certificate validation chain error: {0}", t.StatusInformation);
                isChainError = true;
            }

            var request = (HttpWebRequest)sender;
            if (request.Address.AbsolutePath == "/set_config_networkCAResult.html" && request.ContentType != null)
            {
                request.Abort();
            }

            if (request.Credentials != null)
            {
                NetworkCredential credentials;
                if (request.Credentials.GetType().Name == "NetworkCredential")
                {
                    credentials = (NetworkCredential)request.Credentials;
                    userName = credentials.UserName;
                    if (!credStore.ContainsKey(request.Address.Host) && credentials.Password != String.Empty)
                    {
                        credStore.Add(request.Address.Host, credentials.Password);
                    }

                    if (credStore.ContainsKey(request.Address.Host)
                        && credentials.Password != credStore[request.Address.Host])
                    {
                        credStore[request.Address.Host] = credentials.Password;
                    }
                }
                else
                {
                    credentials = CredentialCache.DefaultNetworkCredentials;
                    userName = credentials.UserName;
                    if (!credStore.ContainsKey(request.Address.Host) && credentials.Password != String.Empty)
                    {
                        credStore.Add(request.Address.Host, credentials.Password);
                    }

                    if (credStore.ContainsKey(request.Address.Host)
                        && credentials.Password != credStore[request.Address.Host])
                    {
                        credStore[request.Address.Host] = credentials.Password;
                    }
                }
            }

            string password;
            if (request.Credentials == null && credStore.TryGetValue(request.Address.Host, out password))
            {
                request.Credentials = new NetworkCredential(userName, password);
            }

            string address = request.RequestUri.Host;
            bool validateFlag;
            lock (DeviceTlsValidationFlagsLock)
            {
                if (!deviceTlsValidationFlags.TryGetValue(address, out validateFlag))
                {
                    validateFlag = true;
                }
            }
            if (!isChainError && errors == SslPolicyErrors.None)
            {
                Log.DebugFormat("EapWebClient: Certificate validation succeeded for address {0}.", address);
                return true;
            }

            if (validateFlag && isChainError)
            {
                Log.DebugFormat("EapWebClient: Certificate validation failed for address {0}.", address);
                return false; // tls is on and cert validation fails 
            }

            if (validateFlag && errors != SslPolicyErrors.None)
            {
                Log.DebugFormat("EapWebClient: Certificate validation failed for address {0}.  ({1}:{2})", address, sender, errors);
                return false;
            }

            Log.DebugFormat("EapWebClient: Certificate validation is disabled for address {0}.", address);
            return true;
        }

        #region private methods
        private void UpdateTlsValidationFlag(string address, bool validateTlsCertificate)
        {
            var uri = new Uri(address);
            string addressKey = uri.Host;
            lock (DeviceTlsValidationFlagsLock)
            {
                if (deviceTlsValidationFlags.ContainsKey(addressKey))
                {
                    // The flag is shared by the clients of the host: one that validates keeps it on until a client of the host
                    // is disposed, so another client cannot turn validation off under its request.
                    validateTlsCertificate |= deviceTlsValidationFlags[addressKey];
                    deviceTlsValidationFlags.Remove(addressKey);
                }

                deviceTlsValidationFlags.Add(addressKey, validateTlsCertificate);
                clientAddressList.Add(addressKey);
            }
        }

        private int GetCrlTimeout()
        {
            int result = EapWebClientDefaultTimeout;
            string eapTimeout =
                ((AppSettingsSection)
                 ConfigurationManager.OpenExeConfiguration(GetType().Assembly.Location).GetSection("appSettings")).Settings[
                        "eapCRLURLTimeout"]?.Value;
            try
            {
                if (!int.TryParse(eapTimeout, out result))
                {
                    result = EapWebClientDefaultTimeout;
                }
            }
            catch (Exception exception)
            {
                Log.DebugFormat("EapWebClient: CRL timeout exception: {0}.", exception.Message);
            }

            return result;
        }

        private void CleanUp()
        {
            foreach (var validateFlag in clientAddressList)
            {
                lock (DeviceTlsValidationFlagsLock)
                {
                    deviceTlsValidationFlags.Remove(validateFlag);
                }
            }
        }
        #endregion
    }
}
