namespace IXVEVO.Fms.Proxy.Discovery
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security;
    using System.Xml;
    using System.Xml.Serialization;
    using Fms.Common.Api.Proxy;
    using Fms.Common.Diagnostic;
    using Fms.Common.Http;
    using Fms.Common.Utility;
    using IXVEVO.Fms.Proxy.Common;
    using IXVEVO.Fms.Proxy.CloudProxyServiceHttpListener;
    using Fms.Proxy.ServerComm;
    using IndependentDiscovery;
    using Discovery = IXVEVO.Fms.Common.Api.Proxy.Discovery;

	/// <summary>
	/// This Class is the handler for discovery request .Responsible for creation of discovery facade object and 
	/// initiate the discovery process.
	/// </summary>
	public sealed class DiscoveryHandler : IDiscovery, IHandler
    {
        /// <summary>
        /// The tracer.
        /// </summary>
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryHandler));

        /// <summary>
        /// The static default ldap tree that is cached.
        /// We have it as a static because discovery is done in order, so it won't
        /// be accessed simultaneously.
        /// </summary>
        private static string defaultLdapTree = string.Empty;

        /// <summary>
        /// The device model list that is querried from server 
        /// </summary>
        private static IList<string> datSupportedDeviceModelCollection = null;

        /// <summary>
        /// The independent discovery facade.
        /// </summary>
        private IDiscoveryFacade discoveryFacade;

        /// <summary>
        /// The log.
        /// </summary>
        private ICloudProxyAuditLogger log;

        /// <summary>
        /// The rest resource helper.
        /// </summary>
        private IServerRestComm serverRestComm;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiscoveryHandler"/> class.
        /// </summary>
        /// <param name="discoveryFacade">
        /// The independent discovery facade.
        /// </param>
        /// <param name="log">
        /// The log.
        /// </param>
        /// <param name="serverRestComm">
        /// The rest comm.
        /// </param>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Comm")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Cloud connector must start")]
        public DiscoveryHandler(IDiscoveryFacade discoveryFacade, ICloudProxyAuditLogger log, IServerRestComm serverRestComm)
        {
            // All three dependencies are required, so a null fails construction here rather than
            // at the first request.
            if (discoveryFacade == null)
            {
                throw new ArgumentNullException("discoveryFacade");
            }

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            if (serverRestComm == null)
            {
                throw new ArgumentNullException("serverRestComm");
            }

            this.discoveryFacade = discoveryFacade;
            this.log = log;
            this.serverRestComm = serverRestComm;

            // The directory lookup runs only off Mono; on Mono the cached default tree stays
            // whatever it was, and auto discovery forces skipAd there anyway.
            if (!CloudProxyEnvironment.RunningMono)
            {
                // The static cache is reset first so a failed lookup leaves an empty default tree
                // instead of one from an earlier instance.
                defaultLdapTree = string.Empty;
                // Any failure to reach the domain is traced and swallowed so the handler can still
                // be built; auto discovery then gets an empty default tree.
                try
                {
                    // Handled situation where LDAP is not working
                    string d = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain().Name;
                    System.DirectoryServices.ActiveDirectory.DirectoryContext context = 
                        new System.DirectoryServices.ActiveDirectory.DirectoryContext(
                        System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, d);
                    if (context != null)
                    {
                        var currDomain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(context);
                        defaultLdapTree = "LDAP://" + currDomain.Name;
                    }
                }
                catch (Exception ex)
                {
                    tracer.DebugMsg("Caught exception getting active directory default ldap path", ex);
                }
            }

            tracer.DebugMsg("Ctor");
        }

        /// <summary>
        /// This method process discovery from command driven method in independent discovery project
        /// This starts off the async discovery process and Immediately returns an HttpHandlerResult
        /// </summary>
        ///  <param name="discovery">
        /// The discovery.
        /// </param>
        /// <returns>
        /// The <see cref="HttpHandlerResult"/>.
        /// </returns>
        private HttpHandlerResult StartDiscoveries(Discovery discovery)
        {
            // A null discovery and a null Items list both surface as ArgumentNullException naming
            // "discovery".
            if (discovery == null || discovery.Items == null)
            {
                throw new ArgumentNullException("discovery", "Items cannot be null");
            }

            if (discovery.Items.Count() == 0)
            {
                throw new ArgumentException("Items cannot be empty", "discovery");
            }

            // Get the supported Device Models from Server.
            datSupportedDeviceModelCollection = this.serverRestComm.DeviceModelNames;

            // Each item gets its own DiscoveryObject, but all share the work item id and so the
            // same discovery Guid. Items that are neither AutoDiscovery nor IPRangeDiscovery are
            // skipped silently.
            foreach (object discoverItem in discovery.Items)
            {
                AutoDiscovery autoDiscovery = discoverItem as AutoDiscovery;
                if (autoDiscovery != null)
                {
                    this.StartAutoDiscovery(autoDiscovery, new DiscoveryObject(discovery.WorkItemId, 
                        new Uri(discovery.DiscoveryUpdatesUri), ToGuid(discovery.WorkItemId), this.log, this.serverRestComm, this.discoveryFacade),
                        discovery.DevicesPerResult, discovery.WorkItemId);
                    continue;
                }

                IPRangeDiscovery ipRangeDiscovery = discoverItem as IPRangeDiscovery;
                if (ipRangeDiscovery != null)
                {
                    this.StartIpRangeDiscovery(ipRangeDiscovery, new DiscoveryObject(discovery.WorkItemId,
                        new Uri(discovery.DiscoveryUpdatesUri), ToGuid(discovery.WorkItemId), this.log, this.serverRestComm, this.discoveryFacade),
                        discovery.DevicesPerResult, discovery.WorkItemId);
                    continue;
                }
            }

            // NoContent is returned once the scans are started, not when they finish.
            return new HttpHandlerResult { StatusCode = HttpStatusCode.NoContent };
        }

        /// <summary>
        ///  Method to cancelDiscovery
        /// </summary>
        /// <param name="workId">discovery ID</param>
        /// <returns> HttpHandler result</returns>
        private HttpHandlerResult CancelDiscovery(int workId)
        {
            // Do the cancel discovery
            Guid discoveryId = ToGuid(workId);
            // ToGuid returns Guid.Empty only for a work id of 0, which ProcessRequest already
            // rejects.
            if (discoveryId == System.Guid.Empty)
            {
                throw new CloudProxyDiscoveryException("Unable to retrieve guid for work id");
            }

            discoveryFacade.CancelDiscovery(discoveryId);
            return new HttpHandlerResult { StatusCode = HttpStatusCode.NoContent };
        }
              

        /// <summary>
        /// This overloaded method performs AutoDiscovery
        /// It will get called if she Independent Discovery is done through a command
        /// </summary>
        /// <param name="autoDiscovery">AutoDiscovery Object</param>
        /// <param name="discoveryObject">DiscoveryObject</param>
        /// <param name="devicesPerResult">notification slice size</param>
        /// <param name="workItemId">Id identifies this particular disvoery in cloud proxy</param>
        private void StartAutoDiscovery(AutoDiscovery autoDiscovery,IDiscoveryObject discoveryObject,int devicesPerResult, int workItemId)
        {
            // For now taking worl item id as discovery ID
            Guid discoveryId = ToGuid(workItemId);
            if (discoveryId == System.Guid.Empty)
            {
                throw new CloudProxyDiscoveryException("discovery id cannot be zero");
            }
         
            // A null or empty tree is replaced by the default tree below only when the directory
            // is not skipped.
            string ldapTree = autoDiscovery.LdapTree;
            DiscoveryCredentials credentials = ExtractCredentialsForDiscovery(autoDiscovery.Credentials);
            IDictionary<string, IndependentDiscovery.OidType> oidDictionary = ExtractOidCollectionForDiscovery(autoDiscovery.OidCollection);
            bool skipAd = autoDiscovery.SkipAd;

            // No AD on Mono or Linux, force skipAd
            if (CloudProxyEnvironment.RunningMono)
            {
                skipAd = true;
            }

            // If skipAd == false and no ldapTree is specified, use the default ldapTree.
            if (!skipAd && string.IsNullOrEmpty(ldapTree))
            {
                // The default tree can itself be empty if the domain lookup failed when the
                // handler was built.
                ldapTree = defaultLdapTree;
            }

            int hops = autoDiscovery.Hops;

            // Execute ScanNetwork
            discoveryFacade.NotificationSlice = devicesPerResult;
            discoveryFacade.RefreshConfigurationItems = true;
            // The device model list must already be loaded by StartDiscoveries; it is static, so
            // each new request replaces it.
            discoveryFacade.StartDiscovery(discoveryId, ldapTree, skipAd, hops, credentials, discoveryObject, oidDictionary, datSupportedDeviceModelCollection);

            if (skipAd)
            {
                this.log.LogAction(GetType().ToString() + ".StartAutodiscovery", "AutoDiscovery Started, discoveryId=" + workItemId);
            }
            else
            {
                this.log.LogAction(GetType().ToString() + ".StartAutodiscovery", "AutoDiscovery Started, discoveryId=" + workItemId + ", ldapTree=" + ldapTree);
            }
        }

        /// <summary>
        /// This overloaded method performs IpRangeDiscovery
        /// It will get called if she Independent Discovery is done through a command
        /// </summary>
        /// <param name="ipRangeDiscovery">IP Range Object </param>
        /// <param name="discoveryObject">Discovery Object</param>
        /// <param name="devicesPerResult">notification slice size</param>
        /// <param name="workItemId">Id identifies this particular disvoery in cloud proxy</param>
        private void StartIpRangeDiscovery(IPRangeDiscovery ipRangeDiscovery, IDiscoveryObject discoveryObject, int devicesPerResult, int workItemId)
        {
            // For now taking worl item id as discovery ID
            Guid discoveryId = ToGuid(workItemId);
            if (discoveryId == System.Guid.Empty)
            {
                throw new CloudProxyDiscoveryException("discovery id cannot be zero");
            }
            
            // Ranges is walked without a null check, so a request with no ranges fails here before
            // the facade is called.
            IPRangeCollection iPRangeCollection = ConvertToIPRangeCollection(ipRangeDiscovery.Ranges);
            DiscoveryCredentials credentials = ExtractCredentialsForDiscovery(ipRangeDiscovery.Credentials);
            IDictionary<string, IndependentDiscovery.OidType> oidDictionary = ExtractOidCollectionForDiscovery(ipRangeDiscovery.OidCollection);

            // Execute ScanNetwork
            discoveryFacade.NotificationSlice = devicesPerResult;
            discoveryFacade.RefreshConfigurationItems = true;
            discoveryFacade.StartDiscovery(discoveryId, iPRangeCollection, credentials, discoveryObject, oidDictionary, datSupportedDeviceModelCollection);

            this.log.LogAction(GetType().ToString() + ".StartIPRangediscovery", "IPRangeDiscovery Started, discoveryId=" + workItemId + ", numberRanges=" + iPRangeCollection.Count);
        }

        /// <summary>
        /// Convert OID object to Dictionary object.
        /// </summary>
        /// <param name="oidCollection">The OID collection.</param>
        /// <returns>
        /// Dictionary collection object
        /// </returns>
        /// <remarks>
        /// Independent Discovery requires a dictionary for OID instead of D Type list.
        /// </remarks>
        private static IDictionary<string, IndependentDiscovery.OidType> ExtractOidCollectionForDiscovery(DeviceOid[] oidCollection)
        {
            // Null input yields null, not an empty dictionary.
            if (oidCollection == null)
            {
                return null;
            }

            Dictionary<string, IndependentDiscovery.OidType> oidTypes = 
                new Dictionary<string, IndependentDiscovery.OidType>();

            foreach (DeviceOid deviceOid in oidCollection)
            {
                // Unknown OID types are treated as Identification. A repeated OID string makes
                // Dictionary.Add throw ArgumentException and fails the whole request.
                switch (deviceOid.OidType)
                {
                    case DeviceOidOidType.Identification:
                        oidTypes.Add(deviceOid.Oid, IndependentDiscovery.OidType.Identification);
                        break;
                    case DeviceOidOidType.Status:
                        oidTypes.Add(deviceOid.Oid, IndependentDiscovery.OidType.Status);
                        break;
                    case DeviceOidOidType.Supporting:
                        oidTypes.Add(deviceOid.Oid, IndependentDiscovery.OidType.Supporting);
                        break;
                    case DeviceOidOidType.Custom:
                        oidTypes.Add(deviceOid.Oid, IndependentDiscovery.OidType.Custom);
                        break;
                    default:
                        oidTypes.Add(deviceOid.Oid, IndependentDiscovery.OidType.Identification);
                        break;
                }
            }

            return oidTypes;
        }

        /// <summary>
        /// Method to convert the InBox service comp/credentials type to independent discovery one.
        /// </summary>
        /// <param name="credentialsType">
        /// The credentials Type.
        /// </param>
        /// <returns>
        /// The <see cref="IndependentDiscovery.DiscoveryCredentials"/>.
        /// </returns>
        private static DiscoveryCredentials ExtractCredentialsForDiscovery(CredentialsType credentialsType)
        {
            // Missing credentials pass through as null.
            if (credentialsType == null)
            {
                return null;
            }

            return new DiscoveryCredentials
            {
                userName = credentialsType.UserName,
                password = credentialsType.Password,
                domainName = credentialsType.DomainName,
                snmpV1credentials = credentialsType.SnmpV1Credentials,
                snmpV3credentials = ConvertToDiscoveryV3(credentialsType.SnmpV3Credentials),
            };
        }

        /// <summary>
        /// Method to convert the InBox service comp/credentials type to independent discovery one.
        /// </summary>
        /// <param name="v3List">
        /// List of snmpv3 credentials.
        /// </param>
        /// <returns>
        /// Independent discovery supported v3 credentials.
        /// </returns>
        private static SnmpV3Credential[] ConvertToDiscoveryV3(SnmpV3Credentials[] v3List)
        {
            if (v3List == null)
            {
                return null;
            }

            // The output array keeps the input order and length.
            int count = v3List.Length;
            SnmpV3Credential[] retCollection = new SnmpV3Credential[count];
            int i = 0;
            foreach (SnmpV3Credentials snmp3 in v3List)
            {
                SnmpV3Credential eachCredential = new SnmpV3Credential();
                eachCredential.userName = snmp3.UserName;
                eachCredential.privPassword = snmp3.PrivatePassword;
                eachCredential.authPassword = snmp3.AuthPassword;
                eachCredential.contextstring = snmp3.Contextstring;
                eachCredential.snmpV3AuthenticationProtocolType = ConvertToDiscoveryType(snmp3.SnmpV3AuthenticationProtocolType);
                eachCredential.snmpV3PrivacyProtocolType = ConvertToDiscoveryType(snmp3.SnmpV3PrivacyProtocolType);
                retCollection[i++] = eachCredential;
            }

            return retCollection;
        }

        /// <summary>
        /// conversion for authentication protocol type
        /// </summary>
        /// <param name="protocolType">V3 auth protocol type</param>
        /// <returns> equivalent independent discorvery type</returns>
        private static SnmpV3AuthenticationProtocolType ConvertToDiscoveryType(SnmpV3CredentialsSnmpV3AuthenticationProtocolType protocolType)
        {
            // Any auth protocol other than MD5 or SHA falls back to MD5.
            switch (protocolType)
            {
                case SnmpV3CredentialsSnmpV3AuthenticationProtocolType.MD5:
                    return SnmpV3AuthenticationProtocolType.MD5;
                case SnmpV3CredentialsSnmpV3AuthenticationProtocolType.SHA:
                    return SnmpV3AuthenticationProtocolType.SHA;
                default:
                    return SnmpV3AuthenticationProtocolType.MD5;
            }
        }

        /// <summary>
        /// conversion for privacy protocol type
        /// </summary>
        /// <param name="protocolType">V3 privacy protocol type</param>
        /// <returns>equivalent independent discovery type</returns>
        private static SnmpV3PrivacyProtocolType ConvertToDiscoveryType(SnmpV3CredentialsSnmpV3PrivacyProtocolType protocolType)
        {
            // Any privacy protocol other than AES or DES falls back to AES.
            switch (protocolType)
            {
                case SnmpV3CredentialsSnmpV3PrivacyProtocolType.AES:
                    return SnmpV3PrivacyProtocolType.AES;

                case SnmpV3CredentialsSnmpV3PrivacyProtocolType.DES:
                    return SnmpV3PrivacyProtocolType.DES;

                default:
                    return SnmpV3PrivacyProtocolType.AES;
            }
        }

        /// <summary>
        /// Converting from 1.2's IP Range layer to 1.
        /// </summary>
        /// <param name="iPRangeDiscoveryRange">The start and endpoints.</param>
        /// <returns>
        /// List of covered IPAddresses based on the range.
        /// </returns>
        private static IPRangeCollection ConvertToIPRangeCollection(IPRangeDiscoveryRange[] iPRangeDiscoveryRange)
        {
            IPRangeCollection retVal = new IPRangeCollection();
            // Each range is passed on as given. No start-before-end or address format check is
            // made here.
            foreach (IPRangeDiscoveryRange eachRange in iPRangeDiscoveryRange)
            {
                retVal.Add(new IndependentDiscovery.IPRange(eachRange.StartIP, eachRange.EndIp));
            }

            return retVal;
        }

        /// <summary>
        /// Convert an Int to Guid by copying the bytes
        /// </summary>
        /// <param name="i">int input</param>
        /// <returns>Guid with bytes copied from the int</returns>
        private static System.Guid ToGuid(int i)
        {
            // The four bytes of the int fill the first four bytes of the Guid in BitConverter
            // order and the rest are zero. On a little-endian host, 1 becomes
            // 00000001-0000-0000-0000-000000000000. The mapping is one-to-one, so start and cancel
            // for the same work id hit the same discovery.
            byte[] buffer = new byte[16];
            BitConverter.GetBytes(i).CopyTo(buffer, 0);
            return new Guid(buffer);
        }

        /// <summary>
        /// Parses and Valiates the incoming XML request body and returns an object
        /// dump of type Discovery. XML Retrieved from server normally
        /// </summary>
        /// 
        /// <exception cref="CloudProxyDiscoveryException">The Proxy REST API exception</exception>
        /// <param name="inputStream">
        /// The input Stream.
        /// </param>
        /// <returns>
        /// The Deserialized Objects.
        /// </returns>
        private static Discovery ValidateRequest(Stream inputStream)
        {
            Discovery discovery;

            // Performance
            Stopwatch performance = Stopwatch.StartNew();

            // This check only guards the trace line; a null stream still fails in the StreamReader
            // constructor.
            if (inputStream != null)
            {
                tracer.InfoMsg("Perf--> In Proxy , Discovery handler ,ValidateRequest enter ..");
            }

            XmlSerializer xmlDataSerializer = new XmlSerializer(typeof(Discovery));
            using (StreamReader discoveryReader = new StreamReader(inputStream))
            {
                discovery = null;

                try
                {
                    // DTDs are prohibited and no resolver is set, so the request body cannot pull
                    // in external entities or expand DTD entities.
                    XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader xmlReader = XmlReader.Create(discoveryReader, readerSettings))
                    {
                        discovery = (Discovery)xmlDataSerializer.Deserialize(xmlReader);
                    }
                }
                catch (InvalidOperationException opex)
                {
                    tracer.ErrorMsg("Error occurred during Deserialize()", opex);

                    throw new CloudProxyDiscoveryException("Error occurred during Deserialize()", opex);
                }
                
                tracer.DebugMsg("Http Request Validated");

                performance.Stop();

                tracer.InfoMsg("Perf--> In Proxy , Discovery handler ,ValidateRequest Exit ..");
                
                // Performance
                TimeSpan procTime = performance.Elapsed;
                tracer.InfoMsg("Perf--> Time elapsed in ValidateRequest " + procTime.Hours.ToString(CultureInfo.CurrentCulture) + "::" + procTime.Minutes.ToString(CultureInfo.CurrentCulture) + "::" + procTime.Seconds.ToString(CultureInfo.CurrentCulture) + "," + procTime.Milliseconds.ToString(CultureInfo.CurrentCulture));
                
                return discovery;
            }
        }

        /// <summary>
        /// This Method fetches the type of Discovery required and calls appropriate methods.
        /// </summary>
        /// <param name="inputStream">The Input Stream.</param>
        /// <returns>Instance of HttpHandlerResult.</returns>
        /// <exception cref="CloudProxyDiscoveryException">The Proxy REST API exception.</exception>
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "discoveryFacade")]
        public HttpHandlerResult ProcessRequest(Stream inputStream)
        {
            // Guard rejects a null stream first, so the null check below only decides whether to
            // trace.
            Guard.ArgumentNotNull(inputStream, "inputStream");
            
            // Performance
            Stopwatch performance = Stopwatch.StartNew();
            if (inputStream != null)
            {
                tracer.InfoMsg("Perf--> In Proxy , Discovery handler ,ProcessRequest enter ..");
            }

            Discovery discovery = ValidateRequest(inputStream);
            if (discovery == null)
            {
                throw new CloudProxyDiscoveryException("Discovery object is null.");
            }

            // Zero and negative ids are rejected. Zero would map to Guid.Empty, and both start
            // paths refuse that.
            if (discovery.WorkItemId <= 0)
            {
                tracer.ErrorMsg("WorkItemId should be a positive integer");
                throw new CloudProxyDiscoveryException("Work Item Id should be a positive integer");
            }

            // Branch off on operation type
            if (discovery.OperationType == DiscoveryOperationType.Start)
            {
                tracer.InfoMsg("Start discovery request received");
                return this.StartDiscoveries(discovery);
            }
            else if (discovery.OperationType == DiscoveryOperationType.Cancel)
            {
                tracer.InfoMsg("Cancel discovery request received");
                return this.CancelDiscovery(discovery.WorkItemId);
            }
            
            performance.Stop();
            tracer.InfoMsg("Perf--> In Proxy , Discovery handler ,ProcessRequest Exit ..");
            
            // Performance
            TimeSpan procTime = performance.Elapsed;
            tracer.InfoMsg("Perf--> Time elapsed in ProcessRequest " + procTime.Hours.ToString(CultureInfo.CurrentCulture) + "::" + procTime.Minutes.ToString(CultureInfo.CurrentCulture) + "::" + procTime.Seconds.ToString(CultureInfo.CurrentCulture) + "," + procTime.Milliseconds.ToString(CultureInfo.CurrentCulture));

            throw new CloudProxyDiscoveryException("Unrecognized discovery operation type: " + discovery.OperationType);
        }
        
        /// <summary>
        /// This method handles the incoming request and process is asynchronously. Immediately after calling process request it
        /// returns an accept http handler status
        /// </summary>
        /// <param name="request"> handler request object</param>
        /// <returns>handler result object</returns>
        /// <exception cref="System.Exception">Unhandled except while handling request.</exception>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Need to return error responses when possible")]
        HttpHandlerResult IHandler.Handle(IHttpListenerRequestWrapper request)
        {
            CommErrorResponse errorResponse = null;
            // A request with no body or a path this handler does not serve gets the same 500 error
            // response as a failed request.
            if (request == null || request.InputStream == null || !this.CanHandle(request))
            {
                string msg = "Invalid request or CanHandle() == false.";
                this.log.LogError("DiscoveryHandler.Handle", msg);
                errorResponse = new CommErrorResponse
                {
                    Error = FmsCommError.CommandHandlerFailure,
                    Source = FmsCommSource.CloudProxy,
                    Details = msg
                };
            }
            else
            {
                try
                {
                    tracer.DebugMsg("Handle() Calling ProcessRequest()");
                    return this.ProcessRequest(request.InputStream);
                }
                catch (Exception exception)
                {
                    this.log.LogError("DiscoveryHandler.Handle", "Unexpected exception.", exception);
                    errorResponse = new CommErrorResponse
                    {
                        Error = FmsCommError.Unknown,
                        Source = FmsCommSource.CloudProxy,
                        Details = exception.Message + "," + exception.StackTrace
                    };
                }
            }

            // Reached only when errorResponse was set by one of the branches above, so it is never
            // null here.
            return new HttpHandlerResult
            {
                StatusCode = HttpStatusCode.InternalServerError,
                ResponseBody = errorResponse.XmlSerialize(),
            };
        }

        /// <summary>
        /// Function to Return if it can handle a request.
        /// </summary>
        /// <param name="httpRequest">Http Request object</param>
        /// <returns>bool value is the discovery request is valid or handled.</returns>
        public bool CanHandle(IHttpListenerRequestWrapper httpRequest)
        {
            if (httpRequest == null || httpRequest.Url == null || httpRequest.Url.PathAndQuery == null)
            {
                tracer.DebugMsg("CanHandle() Invalid Request Url");
                return false;
            }

            // The match is a case-insensitive suffix of path plus query, so any query string after
            // the path makes it fail.
            if (httpRequest.Url.PathAndQuery.EndsWith("/API/DeviceDiscovery", StringComparison.OrdinalIgnoreCase))
            {
                tracer.DebugMsg("CanHandle() The Discovery Request is Valid!");
                return true;
            }

            tracer.DebugMsg("CanHandle() Unable to Handle Request");
            return false;
        }
    }
}
