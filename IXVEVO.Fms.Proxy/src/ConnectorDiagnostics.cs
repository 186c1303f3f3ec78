using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Http;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Common.Xmpplib;
using IXVEVO.Fms.Proxy.Common;
using IXVEVO.Fms.Proxy.Common.Logging;
using IXVEVO.Fms.Proxy.ServerComm;

namespace IXVEVO.Fms.Proxy
{
    /// <summary>
    /// ConnectorDiagnostics.
    /// </summary>
    public class ConnectorDiagnostics : IConnectorDiagnostics, IDisposable
    {
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(ConnectorDiagnostics));
        private IServerRestComm serverRestComm;
        private ICloudProxyData proxyData;
        private ICloudProxyInfo proxyInfo;
        private IXmppSession xmppSession;
        private IServerCertificateValidator certificateValidator;
        private IHttpWebRequestFactory webRequestFactory;

        /// <summary>
        /// This holds the last certificate seen while validation was enabled. CheckVerisign reads
        /// it.
        /// </summary>
        private X509Certificate _cert;
        private bool ValidateCertificates
        {
            get
            {
                // When proxyData is absent, certificate validation counts as enabled.
                return proxyData == null || proxyData.ValidateCertificates;
            }
        }

        private bool CheckCertificateRevocations
        {
            get
            {
                // When proxyData is absent, revocation checking counts as enabled.
                return proxyData == null || proxyData.CheckCertificateRevocations;
            }
        }

        private IList<ConnectionDiagnosisResult> certResults;

        /// <summary>
        /// This is sent as the XMPP resource on login.
        /// </summary>
        private string ResourceId = "JACCDiagnostics";

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorDiagnostics"/> class.
        /// </summary>
        /// <param name="serverRest">The server REST.</param>
        /// <param name="proxyData">The proxy data.</param>
        /// <param name="proxyInfo">The proxy info.</param>
        /// <param name="certificateValidator">The certificate validator.</param>
        /// <param name="webRequestFactory">The web request factory.</param>
        public ConnectorDiagnostics(
            IServerRestComm serverRest,
            ICloudProxyData proxyData,
            ICloudProxyInfo proxyInfo,
            IServerCertificateValidator certificateValidator,
            IHttpWebRequestFactory webRequestFactory)
        {
            Guard.ArgumentNotNull(serverRest, "serverRest");
            Guard.ArgumentNotNull(proxyData, "proxyData");
            Guard.ArgumentNotNull(proxyInfo, "proxyInfo");
            Guard.ArgumentNotNull(certificateValidator, "certificateValidator");
            Guard.ArgumentNotNull(webRequestFactory, "webRequestFactory");

            this.serverRestComm = serverRest;
            this.proxyData = proxyData;
            this.proxyInfo = proxyInfo;
            this.certificateValidator = certificateValidator;
            this.webRequestFactory = webRequestFactory;
            this._cert = null;
            this.xmppSession = new XmppSession();
            // Every session this class builds must have the certificate handler added, or its
            // certificates skip this class's checks.
            this.SetCertificateValidation(this.xmppSession);
            this.certResults = new List<ConnectionDiagnosisResult>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorDiagnostics"/> class.
        /// This constructor only exist for testing. XmppSession cannot be passed through
        /// the constructor, because its constructor actually does things like connect or try to connect.
        /// </summary>
        /// <param name="serverRest">The server REST.</param>
        /// <param name="proxyData">The proxy data.</param>
        /// <param name="proxyInfo">The proxy info.</param>
        /// <param name="xmppSession">The XMPP session.</param>
        /// <param name="certificateValidator">The certificate validator.</param>
        /// <param name="webRequestFactory">The web request factory.</param>
        internal ConnectorDiagnostics(
            IServerRestComm serverRest,
            ICloudProxyData proxyData,
            ICloudProxyInfo proxyInfo,
            IXmppSession xmppSession,
            IServerCertificateValidator certificateValidator,
            IHttpWebRequestFactory webRequestFactory)
            : this(serverRest, proxyData, proxyInfo, certificateValidator, webRequestFactory)
        {
            Guard.ArgumentNotNull(xmppSession, "xmppSession");

            // The chained constructor added the certificate handler to the session it built. The
            // session passed here is used as given.
            this.xmppSession = xmppSession;
        }

        /// <summary>
        /// Checks the proxy settings.
        /// </summary>
        /// <returns>The proxy diagnosis results.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Net.WebProxy")]
        public IList<ConnectionDiagnosisResult> CheckProxy()
        {
            tracer.InfoMsg("ConnectorDiagnostics: entering CheckProxy.");

            List<ConnectionDiagnosisResult> resultList = new List<ConnectionDiagnosisResult>();
            try
            {
                // Get a WebProxy and verify it started correctly
                tracer.InfoMsg("Getting HttpWebRequest");

                WebRequest request = WebRequest.Create(new Uri(proxyData.FmsLocation));
                // The limit is 60000 ms, which is 60 seconds, and it covers proxy negotiation and
                // certificate validation as well as the request itself.
                request.Timeout = 60000;
                request.Proxy = proxyInfo.WebProxy;
                request.Headers.Add("Accept-Language", "en-US");

                // Success means only that GetResponse returned. The response is disposed unread.
                using (request.GetResponse())
                {
                    tracer.InfoMsg("ConnectorDiagnostics: CheckProxy - Proxy successfully created.");

                    // Report a success
                    resultList.Add(new ConnectionDiagnosisResult()
                    {
                        Item = ConnectionDiagnosisItem.WebProxyPing,
                        Error = ConnectionDiagnosisResultError.NoError,
                        State = ConnectionDiagnosisResultState.Success
                    });
                }
            }
            catch (Exception ex)
            {
                tracer.InfoMsg("ConnectorDiagnostics: CheckProxy - Web proxy connection failure.");
                tracer.InfoMsg("ConnectorDiagnostics: This timeout includes web proxy and certificate validatation times which may take too long.");
                tracer.InfoMsg("Exception message = " + ex.Message);

                // Report a failure
                resultList.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.WebProxyPing,
                    Error = ConnectionDiagnosisResultError.Timeout,
                    State = ConnectionDiagnosisResultState.Error
                });
            }

            tracer.InfoMsg("ConnectorDiagnostics: exiting CheckProxy.");
            return resultList;
        }

        /// <summary>
        /// Checks the contents of the configuration file and reports any errors with the format of the file.
        /// It will also only return configuration keys as if they were valid and will also check to make sure that the
        /// registration key is a valid formatting registration key BUT not check registration.
        /// </summary>
        /// <returns>Any errors with the config file that might caouse JACC to be unavailable.</returns>
        public IList<ConnectionDiagnosisResult> CheckConfigFile()
        {
            IList<ConnectionDiagnosisResult> resultList = new List<ConnectionDiagnosisResult>();

            string filePath = DirectoryFinder.GetDynamicConfigDirectory("IXVEVO.JAMC.Config.xml");
            if (!File.Exists(filePath))
            {
                tracer.InfoMsg("ConnectorDiagnostics: Config file not found.");

                // Report a failure
                resultList.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.ConfigFile,
                    Error = ConnectionDiagnosisResultError.MissingConfigFile,
                    State = ConnectionDiagnosisResultState.Warning
                });

                return resultList;
            }

            XmlDocument document = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while the config file
            // loads.
            document.XmlResolver = null;

            try
            {
                // Only XmlException is handled. I/O and access errors while reading the file
                // propagate to the caller.
                document.Load(filePath);
            }
            catch (XmlException ex)
            {
                tracer.InfoMsg("ConnectorDiagnostics: Config file can not be loaded.", ex);

                // Report a failure
                resultList.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.ConfigFile,
                    Error = ConnectionDiagnosisResultError.UnableToReadConfigFile,
                    State = ConnectionDiagnosisResultState.Error
                });

                return resultList;
            }

            Dictionary<string, string> properties = new Dictionary<string, string>();
            XmlElement rows = document.DocumentElement;

            // Only direct children of the root named "property" are read. Other elements are
            // ignored.
            XmlNodeList propertyList = rows.SelectNodes("property");
            if (propertyList == null)
            {
                // Report a failure
                resultList.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.ConfigFile,
                    Error = ConnectionDiagnosisResultError.UnableToReadConfigFile,
                    State = ConnectionDiagnosisResultState.Error
                });

                return resultList;
            }

            // Every failure below returns at once, so this method returns at most one result. Only
            // the first problem in document order is reported.
            foreach (XmlElement element in propertyList)
            {
                string name = element.GetAttribute("name");
                XmlNodeList type = element.SelectNodes("type");
                XmlNodeList value = element.SelectNodes("value");

                if (type == null)
                {
                    // Report a failure
                    resultList.Add(new ConnectionDiagnosisResult()
                    {
                        Item = ConnectionDiagnosisItem.ConfigFile,
                        Error = ConnectionDiagnosisResultError.UnableToReadConfigFile,
                        State = ConnectionDiagnosisResultState.Error
                    });

                    return resultList;
                }

                if (value == null)
                {
                    // Report a failure
                    resultList.Add(new ConnectionDiagnosisResult()
                    {
                        Item = ConnectionDiagnosisItem.ConfigFile,
                        Error = ConnectionDiagnosisResultError.UnableToReadConfigFile,
                        State = ConnectionDiagnosisResultState.Error
                    });

                    return resultList;
                }

                // Each property must have exactly one type node and exactly one value node. The
                // type's content is never read.
                if (type.Count != 1)
                {
                    tracer.InfoMsg("ConnectorDiagnostics: Config file has an invalid node - " + name);

                    // Report a failure, config file format can not be read and will never work, dev or admin must fix
                    resultList.Add(new ConnectionDiagnosisResult()
                    {
                        Item = ConnectionDiagnosisItem.ConfigFile,
                        Error = ConnectionDiagnosisResultError.UnknownConfigFormatError,
                        State = ConnectionDiagnosisResultState.Warning
                    });

                    return resultList;
                }

                if (value.Count != 1)
                {
                    tracer.InfoMsg("ConnectorDiagnostics: Config file has an invalid node - " + name);

                    // Report a failure, config file format can not be read and will never work, dev or admin must fix
                    resultList.Add(new ConnectionDiagnosisResult()
                    {
                        Item = ConnectionDiagnosisItem.ConfigFile,
                        Error = ConnectionDiagnosisResultError.UnknownConfigFormatError,
                        State = ConnectionDiagnosisResultState.Warning
                    });

                    return resultList;
                }

                // A repeated property name is reported and stops the scan, so the registration key
                // is not checked in that case.
                if (!properties.ContainsKey(name))
                {
                    properties.Add(name, value[0].InnerText);
                }
                else
                {
                    properties[name] = value[0].InnerText;

                    tracer.InfoMsg("ConnectorDiagnostics: Config file has a duplicate entry - " + name);

                    // Report a failure, config file has duplicate key which is not valid, dev or admin must fix
                    resultList.Add(new ConnectionDiagnosisResult()
                    {
                        Item = ConnectionDiagnosisItem.ConfigFile,
                        Error = ConnectionDiagnosisResultError.ConfiguationFileContainsDuplicateProperties,
                        State = ConnectionDiagnosisResultState.Warning
                    });

                    return resultList;
                }
            }

            // The registration key is checked only after every property has parsed without error.
            ConnectionDiagnosisResult fileResult = CheckConfigFileRegKey(properties);
            if (fileResult != null)
            {
                resultList.Add(fileResult);
            }

            if (resultList.Count == 0)
            {
                resultList.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.ConfigFile,
                    Error = ConnectionDiagnosisResultError.NoError,
                    State = ConnectionDiagnosisResultState.Success
                });
            }

            return resultList;
        }

        /// <summary>
        /// Check the config file  registration key for errors.
        /// </summary>
        /// <param name="properties">The configuration properties.</param>
        /// <returns>Any errors with the registration key or null.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "All execptions should generate the same error message")]
        [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength", Justification = "IsNullOrEmpty is not support in .Net 3.5")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Guid", Justification = "Just using variable to validate Guid in .Net 3.5")]
        private ConnectionDiagnosisResult CheckConfigFileRegKey(Dictionary<string, string> properties)
        {
            string regKey;
            properties.TryGetValue("RegistrationKey", out regKey);
            // A missing, empty or whitespace-only key is a Warning. A key that is present but not
            // a GUID is an Error.
            if (regKey == null || regKey == string.Empty || regKey.Trim().Length == 0)
            {
                tracer.InfoMsg("ConnectorDiagnostics: Config file is missing a registration key");

                // Report a failure
                return new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.ConfigFile,
                    Error = ConnectionDiagnosisResultError.ConfigFileMissingRegKey,
                    State = ConnectionDiagnosisResultState.Warning
                };
            }

            try
            {
                // The Guid constructor accepts the standard forms, such as
                // "0f8fad5b-d9cb-469f-a165-70867728950e", the same digits without hyphens, or
                // wrapped in braces. Anything else throws and is reported as an invalid key.
                Guid id = new Guid(regKey);
            }
            catch (Exception ex)
            {
                tracer.InfoMsg("ConnectorDiagnostics: Config file is missing a registration key", ex);

                // Report a failure
                return new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.ConfigFile,
                    Error = ConnectionDiagnosisResultError.ConfigFileHasInvalidRegKey,
                    State = ConnectionDiagnosisResultState.Error
                };
            }

            // Null means the key is well formed. Whether it is actually registered is not checked
            // here.
            return null;
        }

        /// <summary>
        /// Check the registration key secret.
        /// The best way to do this is to get a http authentication token.
        /// </summary>
        /// <returns>Any errors with JACCs registration or null.</returns>
        public IList<ConnectionDiagnosisResult> CheckRegistration()
        {
            IList<ConnectionDiagnosisResult> resultList = new List<ConnectionDiagnosisResult>();

            // This reads only the cached registration flag and makes no network call.
            if (!proxyData.IsRegistered)
            {
                tracer.InfoMsg("ConnectorDiagnostics: JACC is not registered.");
                resultList.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.Registration,
                    Error = ConnectionDiagnosisResultError.NotRegistered,
                    State = ConnectionDiagnosisResultState.Error
                });
            }
            else
            {
                resultList.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.Registration,
                    Error = ConnectionDiagnosisResultError.NoError,
                    State = ConnectionDiagnosisResultState.Success
                });
            }

            return resultList;
        }

        /// <summary>
        /// Checks the XMPP connection by querying the backend server for configuration information then connecting as a client to the XMPP server.
        /// </summary>
        /// <param name="passedXmppSession">Used Primarily for testing</param>
        /// <returns>The exceptions encountered, if any, while connecting as a client to the XMPP server.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public IList<ConnectionDiagnosisResult> CheckXmpp(IXmppSession passedXmppSession)
        {
            IList<ConnectionDiagnosisResult> resultList = new List<ConnectionDiagnosisResult>();

            // Only whether the argument is null matters. The checks below always use
            // this.xmppSession, and a null argument first swaps it for a fresh session that has
            // the certificate handler attached.
            if (passedXmppSession == null)
            {
                this.ResetXmppSession();
            }

            // Get status from cloud before checking JID status so JACC is using up to date info.
            try
            {
                tracer.InfoMsg("ConnectorDiagnostics: Obtaining XmppConfiguration from backend server.");
                XmppConfig xmppConfig = serverRestComm.XmppConfig;
                if (xmppConfig != null)
                {
                    tracer.InfoMsg("ConnectorDiagnostics: SUCCESS:  Obtained XmppConfiguration from backend server.");
                    // The fresh config is stored before the login checks below, so they use
                    // current values.
                    proxyData.XmppConfig = xmppConfig;
                }
                else
                {
                    tracer.InfoMsg("ConnectorDiagnostics: ERROR:  Could not obtain XmppConfiguration from backend server.");

                    // Report the failure
                    resultList.Add(new ConnectionDiagnosisResult()
                    {
                        Item = ConnectionDiagnosisItem.Xmpp,
                        Error = ConnectionDiagnosisResultError.XmppConfigServerError,
                        State = ConnectionDiagnosisResultState.Error
                    });

                    // The early return skips the finally below, so the session is shut down and
                    // disposed here instead.
                    this.xmppSession.Shutdown();
                    this.xmppSession.Dispose();

                    return resultList;
                }
            }
            catch (Exception ex)
            {
                tracer.InfoMsg("ConnectorDiagnostics: ERROR:  Could not obtain XmppConfiguration from backend server.", ex);

                // Report the failure
                resultList.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.Xmpp,
                    Error = ConnectionDiagnosisResultError.XmppConfigServerUnreachable,
                    State = ConnectionDiagnosisResultState.Error
                });

                this.xmppSession.Shutdown();
                this.xmppSession.Dispose();

                return resultList;
            }

            try
            {
                tracer.InfoMsg("XmppSession.StreamActive: " + (xmppSession.StreamActive ? "true" : "false"));
                tracer.InfoMsg("proxyData.IsRegistered: " + (proxyData.IsRegistered ? "true" : "false"));
                tracer.InfoMsg("proxyData.XmppConfig == null: " + (proxyData.XmppConfig == null ? "true" : "false"));

                // Login is tried only when the stream is inactive, the connector is registered and
                // a config is cached. If any of these is false, nothing is added and the method
                // reports Success for the XMPP item.
                if (!xmppSession.StreamActive && proxyData.IsRegistered && proxyData.XmppConfig != null)
                {
                    string hostname = proxyData.XmppConfig.ServerHostname;
                    string username = proxyData.XmppConfig.JabberIDs.XmppUserName;
                    // The password is the Base64 form of the authentication key bytes. For
                    // example, bytes 01 02 03 become "AQID".
                    string password = Convert.ToBase64String(proxyData.CloudProxyConfigurationData.AuthenticationKey);

                    // Initialize the Xmpp Session object
                    xmppSession.HostName = hostname;
                    xmppSession.JabberId = username;
                    xmppSession.Password = password;
                    xmppSession.Ports = proxyData.XmppConfig.TcpPorts;
                    xmppSession.KeepAlive = GetXmppKeepAliveValue(proxyData.XmppConfig);
                    xmppSession.IbbBlockSize = proxyData.XmppIbbBlockSizeBytes.Value;
                    xmppSession.IbbTimeoutSec = proxyData.XmppIbbTimeoutSec.Value;

                    if (proxyInfo.WebProxy != null)
                    {
                        xmppSession.WebProxy = proxyInfo.WebProxy;
                    }

                    // The reconnect handler replaces the session, so a disconnect during the check
                    // leaves this.xmppSession pointing at a new instance.
                    xmppSession.AddReconnectHandler(this.ReconnectHandler);
                    xmppSession.AddDebugHandler(this.TraceXmpp);

                    bool status = false;

                    try
                    {
                        XmppUtility.CheckConnection(xmppSession);
                        status = xmppSession.Login(hostname, proxyData.XmppConfig.TcpPorts, username, password, ResourceId);
                    }
                    catch (XmppLibException ex)
                    {
                        tracer.InfoMsg("Error in xmppSession.Login: " + ex);
                        resultList.Add(new ConnectionDiagnosisResult()
                        {
                            Item = ConnectionDiagnosisItem.Xmpp,
                            Error = ConnectionDiagnosisResultError.ConnectionFailure,
                            State = ConnectionDiagnosisResultState.Error
                        });
                    }

                    if (status)
                    {
                        tracer.InfoMsg("Successful Xmpp Login, connector online");
                    }
                    else
                    {
                        tracer.InfoMsg("Failed Xmpp Login, connector offline");

                        // Report the failure
                        resultList.Add(new ConnectionDiagnosisResult()
                        {
                            Item = ConnectionDiagnosisItem.Xmpp,
                            Error = ConnectionDiagnosisResultError.FailedToLogin,
                            State = ConnectionDiagnosisResultState.Error
                        });

                        // XMPP config is bad since we could not login.
                        // set it to null, causing the get service config call next time to fetch the updated config.
                        proxyData.XmppConfig = null;
                    }
                }
            }
            catch (Exception ex)
            {
                tracer.InfoMsg(ex.StackTrace);

                // Report the failure
                resultList.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.Xmpp,
                    Error = ConnectionDiagnosisResultError.XmppConfigServerError,
                    State = ConnectionDiagnosisResultState.Error
                });
            }
            finally
            {
                xmppSession.Shutdown();
                xmppSession.Dispose();
            }

            if (resultList.Count == 0)
            {
                resultList.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.Xmpp,
                    Error = ConnectionDiagnosisResultError.NoError,
                    State = ConnectionDiagnosisResultState.Success
                });
            }

            // certResults is filled by the certificate callback while Login runs, so certificate
            // entries always follow the XMPP entries. Nothing in this class clears the list, so
            // entries from every earlier call are returned again.
            foreach (ConnectionDiagnosisResult result in this.certResults)
            {
                resultList.Add(result);
            }

            return resultList;
        }

        /// <summary>
        /// Gets the XMPP keep alive value.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <returns>The configured keep alive value or the default value.</returns>
        private static int GetXmppKeepAliveValue(IXVEVO.Fms.Common.Api.Proxy.XmppConfig config)
        {
            // As encapsulated in the config (for better control over changing this in the cloud)
            int i;
            // A positive integer string is used as is, for example "30" gives 30. Values such as
            // "0", "-5", "abc" or null fall back to the default.
            if ((int.TryParse(config.WhiteSpaceInterval, out i)) && (i > 0))
            {
                return i;
            }

            // As default
            return IXVEVO.Fms.Common.Utility.XmppConfigUtility.DefaultWhiteSpaceIntervalSec;
        }

        /// <summary>
        /// Reconnect handler
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void ReconnectHandler()
        {
            tracer.InfoMsg("XmppServer disconnected.");

            IXVEVO.Fms.Proxy.XmppUtility.CheckConnection(xmppSession);

            // Resetting after CheckConnection gives the next attempt a new session with the
            // certificate handler attached.
            ResetXmppSession();
        }

        /// <summary>
        /// Resets the XMPP session.
        /// This will force proxy to re-validate server certificates, begin reconnections and resend proxy status.
        /// </summary>
        /// <remarks>internal for testing</remarks>
        [ExcludeFromCodeCoverage]
        internal void ResetXmppSession()
        {
            tracer.InfoMsg("Resetting validation, backoff and signaling reconnect.");

            // Tell the Session to call shutdown, killing the thread, then Dispose the session and Create a new session.
            this.xmppSession.Shutdown();
            this.xmppSession.Dispose();
            this.xmppSession = new XmppSession();

            // Re-add the certificate validation callbacks
            this.SetCertificateValidation(xmppSession);
        }

        /// <summary>
        /// Traces the XMPP connection data.
        /// </summary>
        /// <param name="data">The debug data.</param>
        /// <remarks>This is useful for debugging XMPP connection issues.</remarks>
        [ExcludeFromCodeCoverage]
        private void TraceXmpp(string data)
        {
            tracer.InfoMsg(data);
        }

        /// <summary>
        /// Sets the certificate validation.
        /// </summary>
        /// <param name="currentXmppSession">The session to set the certificate validation on.</param>
        [ExcludeFromCodeCoverage]
        private void SetCertificateValidation(IXmppSession currentXmppSession)
        {
            currentXmppSession.AddCertificateHandler(new CertificateHandler(ValidateXmppServerCertficate));
        }

        /// <summary>
        /// Validates the XMPP server certificate.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <param name="chain">The chain.</param>
        /// <param name="sslPolicyErrors">The ssl policy errors.</param>
        /// <returns>True if the certificate is valid, otherwise false.</returns>
        internal bool ValidateXmppServerCertficate(X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (ValidateCertificates)
            {
                // The certificate is remembered only when validation is enabled, and CheckVerisign
                // reads it. With validation off, nothing is stored and no certificate result is
                // recorded.
                _cert = certificate;
                return ValidateCertificate(certificate, sslPolicyErrors);
            }
            else
            {
                tracer.InfoMsg("CertificateValidation is disabled.  Not Validating Certificate");
                return true;
            }
        }

        /// <summary>
        /// Validates the certificate.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <param name="sslPolicyErrors">The SSL policy errors.</param>
        /// <returns>True if the certificate is valid, otherwise false.</returns>
        private bool ValidateCertificate(X509Certificate certificate, SslPolicyErrors sslPolicyErrors)
        {
            string cert = certificate != null ? certificate.ToString() : "(null)";
            tracer.InfoMsg("Validating Certificate: " + cert);

            // If the error was a name mismatch, there's a wildcard we can check against
            // clear the bits on this error so we don't return false below.
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
            {
                string[] dnsNames = IXVEVO.Fms.Common.Utility.CertificateHelper.GetCertificateDnsNamesFromSan(certificate);
                foreach (string dnsName in dnsNames)
                {
                    if (dnsName.Equals(xmppSession.HostName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        tracer.InfoMsg("Comparing:" + xmppSession.HostName + " == " + dnsName);
                        sslPolicyErrors &= ~SslPolicyErrors.RemoteCertificateNameMismatch;
                        break;
                    }
                    
                    tracer.InfoMsg("Comparing:" + xmppSession.HostName + " != " + dnsName);
                }
            }

            // Validate the rest of the certificate and chain
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                if (certificate != null)
                {
                    // The file name is fixed and File.WriteAllBytes overwrites it, so only the
                    // most recent rejected certificate is kept.
                    string filepath = Path.Combine(DirectoryFinder.GetDynamicTracingDirectory(null), "invalid-certificate.cer");
                    X509Certificate2 cert2 = new X509Certificate2(certificate);
                    byte[] certBytes = cert2.Export(X509ContentType.Cert);

                    tracer.InfoMsg("Storing invalid certificate at location: " + filepath);
                    File.WriteAllBytes(filepath, certBytes);
                }

                tracer.InfoMsg("Invalid Certificate:" + sslPolicyErrors.ToString());

                certResults.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.Certificate,
                    Error = ConnectionDiagnosisResultError.InvalidCertificate,
                    State = ConnectionDiagnosisResultState.Error
                });


                return false;
            }

            // Check the Certificate Revocation List give our server certificate and if the setting
            // from connector is to check.
            if (CheckCertificateRevocations)
            {
                tracer.InfoMsg("Validating Certificate revocation list");

                // First get our server certificate to check against
                if (certificate != null)
                {
                    // Validate against the revocation list
                    ValidationResult validationResult = this.certificateValidator.HasCertificateBeenRevoked(certificate, proxyInfo.WebProxy);
                    if (!validationResult.Result)
                    {
                        tracer.InfoMsg("Certificate failed CRL validation");

                        certResults.Add(new ConnectionDiagnosisResult()
                        {
                            Item = ConnectionDiagnosisItem.Certificate,
                            Error = ConnectionDiagnosisResultError.CertificateRevoked,
                            State = ConnectionDiagnosisResultState.Error
                        });

                        return false;
                    }
                }
                else
                {
                    tracer.InfoMsg("Invalid Certificate.  Certificate is NULL");
                    certResults.Add(new ConnectionDiagnosisResult()
                    {
                        Item = ConnectionDiagnosisItem.Certificate,
                        Error = ConnectionDiagnosisResultError.InvalidCertificate,
                        State = ConnectionDiagnosisResultState.Error
                    });

                    return false;
                }
            }
            else
            {
                tracer.InfoMsg("Not validating Certificate revocation list");
            }

            tracer.InfoMsg("Valid Certificate");
            // Success is recorded only while the list is empty. Once any certificate error is
            // stored, later successful validations add nothing.
            if (certResults.Count == 0)
            {
                certResults.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.Certificate,
                    Error = ConnectionDiagnosisResultError.NoError,
                    State = ConnectionDiagnosisResultState.Success
                });
            }

            return true;
        }

        /// <summary>
        /// Checks Verisign.
        /// </summary>
        /// <returns>Verisign validation results.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Verisign")]
        public IList<ConnectionDiagnosisResult> CheckVerisign()
        {
            IList<ConnectionDiagnosisResult> resultList = new List<ConnectionDiagnosisResult>();

            // Check that the revocation lists of the last validated server certificate can be downloaded.
            if (ValidateCertificates && this._cert != null)
            {
                X509Certificate2 cert = new X509Certificate2(_cert);

                // Trying to download x509 CRL directly from Symantec instead of the java Certificate Validator
                Uri[] crlLocations = cert.GetCertificateRevocationListUris();

                X509CertificateRevocationList crl;
                // One error is added per unreachable CRL location. For example, with two locations
                // of which one fails, the result is one error and no success entry.
                foreach (Uri crlUri in crlLocations)
                {
                    crl = this.GetCrlFromUri(crlUri, this.proxyInfo.WebProxy);
                    if (crl == null)
                    {
                        resultList.Add(new ConnectionDiagnosisResult()
                        {
                            Item = ConnectionDiagnosisItem.Verisign,
                            Error = ConnectionDiagnosisResultError.SymantecCANotReachable,
                            State = ConnectionDiagnosisResultState.Error
                        });
                    }
                }

                // A certificate with no CRL locations yields an empty list rather than a success.
                if (crlLocations.Length > 0 && resultList.Count == 0)
                {
                    resultList.Add(new ConnectionDiagnosisResult()
                    {
                        Item = ConnectionDiagnosisItem.Verisign,
                        Error = ConnectionDiagnosisResultError.NoError,
                        State = ConnectionDiagnosisResultState.Success
                    });
                }
            }

            return resultList;
        }

        /// <summary>
        /// Gets CRL From the URI.
        /// </summary>
        /// <param name="currUri">The current URI.</param>
        /// <param name="webProxy">The web proxy.</param>
        /// <returns>The CRL if available.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Don't want JACC to crash")]
        private X509CertificateRevocationList GetCrlFromUri(Uri currUri, IWebProxy webProxy)
        {
            IHttpWebRequestWrapper webRequest = webRequestFactory.CreateRequest(currUri);
            webRequest.Proxy = webProxy;

            try
            {
                IHttpWebResponseWrapper webResponse = webRequest.GetResponse();
                if (webResponse.StatusCode != HttpStatusCode.OK)
                {
                    // Anything other than 200, any exception and any unparsable body all collapse
                    // to null. The caller reports each of these as unreachable.
                    return null;
                }

                byte[] certificateBytes = webResponse.ContentBytes();
                return new X509CertificateRevocationList(certificateBytes);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Checks the FMS connection.
        /// (This used to check the secretkey, but we are no longer using the secretkey
        /// because it is not a good test to ensure connectivity to the CC)
        /// </summary>
        /// <returns>Any error to show. Null for no error.</returns>
        public IList<ConnectionDiagnosisResult> CheckFmsConnection()
        {
            IList<ConnectionDiagnosisResult> resultList = new List<ConnectionDiagnosisResult>();

            CloudProxyAuditLogger loggingService = new CloudProxyAuditLogger();
            // This local factory hides the injected webRequestFactory field, so this check always
            // uses a real HttpWebRequestFactory.
            HttpWebRequestFactory webRequestFactory = new HttpWebRequestFactory();

            ConnectorValidator validator = new ConnectorValidator(loggingService, proxyInfo, webRequestFactory);
            ValidationResult result = validator.ValidateFmsServer(proxyData.FmsLocation);

            if (result.Result == false)
            {
                // More than one error message from the validator is taken to mean the web proxy
                // failed, which is reported as Timeout. Exactly one message is reported as a
                // server connection failure.
                if (result.ErrorMessages.Count > 1)
                {
                    tracer.InfoMsg("Could not connect to configured Web Proxy");

                    resultList.Add(new ConnectionDiagnosisResult()
                    {
                        Item = ConnectionDiagnosisItem.FmsConnectionCheck,
                        Error = ConnectionDiagnosisResultError.Timeout,
                        State = ConnectionDiagnosisResultState.Error
                    });
                }
                else
                {
                    tracer.InfoMsg("Failed to communicate with FMS");

                    resultList.Add(new ConnectionDiagnosisResult()
                    {
                        Item = ConnectionDiagnosisItem.FmsConnectionCheck,
                        Error = ConnectionDiagnosisResultError.CanNotConnectFMSServer,
                        State = ConnectionDiagnosisResultState.Error
                    });
                }
            }
            else
            {
                tracer.InfoMsg("Connected to FMS");

                resultList.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.FmsConnectionCheck,
                    Error = ConnectionDiagnosisResultError.NoError,
                    State = ConnectionDiagnosisResultState.Success
                });
            }

            return resultList;
        }

        #region IDisposable Members
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The field is nulled so that a second Dispose does nothing.
            if (disposing && this.xmppSession != null)
            {
                this.xmppSession.Dispose();
                this.xmppSession = null;
            }
        }
        #endregion
    }
}
