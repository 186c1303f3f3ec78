/*
 * Runs network device discoveries, either automatic (optionally through Active Directory) or over
 * IP ranges, and tracks each running job in a concurrent dictionary keyed by a locally generated
 * GUID. Start validates the request, records the job, adds the stored JetAdvantageManager
 * credentials, converts OIDs, credentials and ranges into the discovery library's types, and hands
 * a DiscoveryObject to the facade. Each response from the facade goes through that object's
 * callback, which drops the job from the dictionary on any final status before the caller's
 * callback runs. The public Start overloads also refresh the device list, post a DeviceListUpdate
 * result and queue cache resolution for every discovered device. A shared cancellation token,
 * cancelled by StopAllDiscoveriesForever and cleared by Dispose, stops that per-device resolution.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Threading;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Ext.Credentials;
using IXVEVO.Fms.Connector.Ext.DeviceComm;
using IXVEVO.IndependentDiscovery;

namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    /// <summary>
    /// Implements IDiscoveryManager and owns a CancellationTokenSource, which it releases on
    /// Dispose.
    /// </summary>
    public class DiscoveryManager : IDiscoveryManager, IDisposable
    {
        private readonly IDiscoveryFacade discovery;
        private readonly IEapBindingManager eapBindingManager;
        private readonly string defaultLdapTree;
        private readonly IDeviceCache deviceCache;
        private readonly ICloudProxyData cloudProxyData;
        private readonly ICredentialStore credentialStore;
        private readonly IWorkResultResponder responder;
        private readonly IDeviceListDeviceManager deviceListDevices;
        /// <summary>
        /// Holds both local jobs (no cloud JobId) and cloud jobs (positive JobId), keyed by the
        /// local GUID. Entries are added in Start and removed on a final status, a start failure or
        /// a cancel.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ConnectorDiscoveryResponse> jobs = new ConcurrentDictionary<Guid, ConnectorDiscoveryResponse>();

        //This is used to track whole activity. Calling Cancel() method on this only stops pending calls,
        //but let the current active discovery finish.
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryManager));

        public DiscoveryManager(IDiscoveryFacade discovery, IEapBindingManager eapBindingManager, IDeviceCache deviceCache, ICloudProxyData cloudProxyData, ICredentialStore credentialStore, IWorkResultResponder responder, IDeviceListDeviceManager deviceListDevices)
        {
            Guard.ArgumentNotNull(discovery, nameof(discovery));
            Guard.ArgumentNotNull(eapBindingManager, nameof(eapBindingManager));
            Guard.ArgumentNotNull(cloudProxyData, nameof(cloudProxyData));
            Guard.ArgumentNotNull(credentialStore, nameof(credentialStore));
            Guard.ArgumentNotNull(responder, nameof(responder));

            this.discovery = discovery;
            this.eapBindingManager = eapBindingManager;
            this.deviceCache = deviceCache;
            this.cloudProxyData = cloudProxyData;
            this.credentialStore = credentialStore;
            this.responder = responder;
            this.deviceListDevices = deviceListDevices;
            Tracer.DebugMsg("OSPlatform is {0}", null, OSPlatform.IsUnix() ? "Unix Based" : "Windows Based");
            if (!OSPlatform.IsUnix())
            {
                try
                {
                    string domain;
                    // The current domain name is read first and then looked up again through a
                    // DirectoryContext; defaultLdapTree is built from the second lookup's name.
                    using (var currentDomain = Domain.GetCurrentDomain())
                    {
                        domain = currentDomain.Name;
                    }
                    if (!string.IsNullOrWhiteSpace(domain))
                    {
                        using (var domainObject = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domain)))
                        {
                            domain = domainObject.Name;
                            if (!string.IsNullOrWhiteSpace(domain))
                            {
                                defaultLdapTree = "LDAP://" + domainObject.Name;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // if we aren't in a domain, there will be an exception:
                    // System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException: The Domain does not exist.
                    // quietly swallow this
                    Tracer.DebugMsg("Caught exception getting active directory default ldap path", ex);
                    defaultLdapTree = string.Empty;
                }
            }
        }

        /// <summary>
        /// Cloud-side entry point with no correlation data: each response updates the device list
        /// and goes through ResolveLocalDiscoveredDevices, which posts it through the responder.
        /// </summary>
        public Guid? Start(DiscoveryRequest request)
        {
            // cloud discovery, push results back to the cloud.
            return Start(null, request, (correlationData, response) =>
            {
                deviceListDevices.UpdateFromDiscoveryResponse(response);
                ResolveLocalDiscoveredDevices(response);
            });
        }
        /// <summary>
        /// Same pipeline as the cloud Start, but the caller's callback runs first, before the
        /// device list update and device resolution.
        /// </summary>
        public Guid? StartScheduled(IDictionary<string, string> correlationData, DiscoveryRequest request, Action<IDictionary<string, string>, DiscoveryResponse> callback)
        {
            // scheduled discovery, do not push results back to the cloud.
            return Start(correlationData, request, (cd, response) =>
            {
                callback(cd, response);
                deviceListDevices.UpdateFromDiscoveryResponse(response);
                ResolveLocalDiscoveredDevices(response);
            });
        }

        /// <summary>
        /// Returns the local GUID when the discovery was handed to the facade, or null after
        /// reporting a failure response through the callback.
        /// </summary>
        public Guid? Start(IDictionary<string, string> correlationData, DiscoveryRequest request, Action<IDictionary<string, string>, DiscoveryResponse> callback)
        {
            Guard.ArgumentNotNull(request, nameof(request));
            Guard.ArgumentNotNull(callback, nameof(callback));
            Tracer.DebugMsg("Starting new discovery");
            var localJobId = Guid.NewGuid();
            long? jobId = null;

            // Only a positive JobId becomes a cloud job id; zero or negative values leave jobId
            // null.
            if (request.JobId > 0)
            {
                jobId = request.JobId;
            }

            // A request with no JobId is a local job and a positive JobId is a cloud job. With
            // JobId 0, jobId stays null while HasValue is true, so the request skips to the
            // invalid-request path.
            if (!request.JobId.HasValue || jobId > 0)
            {
                // make sure we don't leave a failed job sitting around on local jobs list
                var job = new ConnectorDiscoveryResponse
                {
                    DiscoveryId = localJobId,
                    Initiated = DateTime.Now,
                    DiscoveryType = request.Ranges == null ? DiscoveryType.Automatic : DiscoveryType.IpRange,
                    Response = new DiscoveryResponse  { JobId = jobId, Status = DiscoveryResponseStatus.InProgress.ToString() }
                };
                // Resets the device list from the request before the job is tracked and started.
                deviceListDevices.ResetFromDiscoveryRequest(request);
                // The key is a fresh Guid, so this add is not expected to collide.
                jobs.TryAdd(localJobId, job);

                try
                {
                    // we need to hang on to the callback because we don't want
                    // cancelled jobs to be posted back to the connector. we also
                    // need to remove the discovery from the list of known discoveries
                    // when it is cancelled or completes
                    var discoveryObject = new DiscoveryObject(localJobId, jobId, correlationData, (id, callbackCorrelationData, response) =>
                    {
                        // Any status other than InProcess (the one DiscoveryObject reports while
                        // devices come in) ends the job, so it is dropped from the tracked list
                        // before the caller sees the final response.
                        if (response.Status != DiscoveryResponseStatus.InProcess.ToString())
                        {
                            ConnectorDiscoveryResponse removedResponse;
                            jobs.TryRemove(id, out removedResponse);
                        }

                        // call the original callback with info that it was expecting
                        callback(callbackCorrelationData, response);
                    });

                    // A null Ranges means automatic discovery. A non-null but empty list matches
                    // neither branch below and falls through to the invalid-request failure.
                    List<DiscoveryRange> ranges = request.Ranges == null ? null : request.Ranges.ToList();
                    var datSupportedModels = eapBindingManager.SupportedModels;

                    // These settings go onto the one facade instance shared by every Start call,
                    // so each new request overwrites the values of the one before.
                    discovery.NotificationSlice = request.DevicesPerResult;
                    discovery.RefreshConfigurationItems = true;

                    // The request's credentials are replaced by the list with stored
                    // JetAdvantageManager credentials appended, so the transform below sees both.
                    request.Credentials = AddJamCredentials(request.Credentials);
                    if (request.Oids == null)
                    {
                        // Without OIDs in the request, the connector-wide MVDeviceOids default is
                        // used.
                        request.Oids = cloudProxyData.MVDeviceOids;
                    }

                    if (ranges == null)
                    {
                        // The ldapTree argument is always null here, so when Active Directory is
                        // used StartAutoDiscovery falls back to defaultLdapTree. skipAd is the
                        // inverse of UseActiveDirectory.
                        StartAutoDiscovery(jobId, localJobId, discoveryObject, null, !request.UseActiveDirectory,
                            request.RouterHops, datSupportedModels, Transform(request.Oids), Transform(request.Credentials));
                        return localJobId;
                    }

                    if (ranges.Any())
                    {
                        StartIPRangeDiscovery(jobId, localJobId, discoveryObject, ranges, datSupportedModels, Transform(request.Oids), Transform(request.Credentials));
                        return localJobId;
                    }
                }
                catch (Exception ex)
                {
                    // A start failure drops the job from the tracked list, reports failure once
                    // and returns null.
                    Tracer.ErrorMsg("Exception while starting discovery.", ex);
                    ConnectorDiscoveryResponse failedJob;
                    jobs.TryRemove(localJobId, out failedJob);
                    callback(correlationData, CreateFailureResponse(jobId));
                    return null;
                }
            }

            Tracer.ErrorMsg("Invalid discovery request.");
            callback(correlationData, CreateFailureResponse(jobId));
            return null;
        }

        /// <summary>
        /// Returns the input with credentials from the JetAdvantageManager store category appended.
        /// When the input is already an IList, that same list is appended to. A null input with
        /// nothing stored returns null, so Transform yields null credentials instead of an empty
        /// set.
        /// </summary>
        private IEnumerable<DeviceCredentials> AddJamCredentials(IEnumerable<DeviceCredentials> credentials)
        {
            bool noCredsAdded = false;

            if (credentials == null)
            {
                noCredsAdded = true;
                credentials = new List<DeviceCredentials>();
            }

            IList<DeviceCredentials> newCredentials = credentials as IList<DeviceCredentials> ?? credentials.ToList();
            // A null result from the store counts as no stored credentials.
            foreach (DeviceCredentials jamCredential in credentialStore.GetCredentials((int)CredentialCategory.JetAdvantageManager) ?? new List<DeviceCredentials>())
            {
                newCredentials.Add(jamCredential);
            }

            if (noCredsAdded && newCredentials.Count == 0)
            {
                return null;
            }

            return newCredentials;
        }

        // Returns all local jobs by GUID.
        public IDictionary<Guid, ConnectorDiscoveryResponse> GetLocalJobs()
        {
            // Local jobs are those whose response has no JobId, as set when Start receives a
            // request without one.
            return jobs.Where(j => !j.Value.Response.JobId.HasValue).ToDictionary(j => j.Key, j => j.Value);
        }

        // Returns cloud-submitted jobs by JobId.
        public IDictionary<Guid, DiscoveryResponse> GetCloudJobs()
        {
            // The keys are the local GUIDs, not the cloud JobIds; the value is only the
            // DiscoveryResponse, without the connector wrapper.
            return jobs.Where(j => j.Value.Response.JobId > 0).ToDictionary(j => j.Key, j => j.Value.Response);
        }

        /// <summary>
        /// The request has no JobId and no Ranges, so passing it to Start runs a local automatic
        /// discovery with the connector-wide settings and the Local credential category.
        /// </summary>
        public DiscoveryRequest InitializeLocalDiscoveryRequest()
        {
            return new DiscoveryRequest
            {
                DevicesPerResult = cloudProxyData.DiscoveryResultsCount,
                RouterHops = cloudProxyData.DiscoveryRouterHops,
                Oids = cloudProxyData.MVDeviceOids,
                Credentials = credentialStore.GetCredentials((int)CredentialCategory.Local),
                UseActiveDirectory = cloudProxyData.DiscoveryUseAD
            };
        }

        /// <summary>
        /// Active Directory is never used on Unix. Otherwise an empty or null ldapTree is replaced
        /// by the default found in the constructor, which may itself be null or empty.
        /// </summary>
        private void StartAutoDiscovery(long? jobId, Guid localJobId, IDiscoveryObject discoveryObject, string ldapTree, bool skipAd, int numHops,
            IEnumerable<string> datSupportedModels, IDictionary<string, OidType> oids, DiscoveryCredentials creds)
        {
            if (OSPlatform.IsUnix())
            {
                skipAd = true;
                Tracer.DebugMsg("Running on Unix based OS, active directory not supported.");
            }


            if (!skipAd && String.IsNullOrEmpty(ldapTree))
            {
                ldapTree = defaultLdapTree;
            }
            discovery.StartDiscovery(localJobId, ldapTree, skipAd, numHops, creds, discoveryObject, oids, datSupportedModels);

            Tracer.InfoMsg("AutoDiscovery started, jobId={0}, localJobId={1}, ldapTree={2}, skipAd={3}, numHops={4}",
                null, jobId, localJobId, ldapTree, skipAd, numHops);
        }

        /// <summary>
        /// Converts the ranges into an IPRangeCollection, and the log reports how many ranges were
        /// passed to the facade.
        /// </summary>
        private void StartIPRangeDiscovery(long? jobId, Guid localJobId, IDiscoveryObject discoveryObject, IEnumerable<DiscoveryRange> ranges,
            IEnumerable<string> datSupportedModels, IDictionary<string, OidType> oids, DiscoveryCredentials creds)
        {
            var rangeCollection = Transform(ranges);
            discovery.StartDiscovery(localJobId, rangeCollection, creds, discoveryObject, oids, datSupportedModels);

            Tracer.InfoMsg("IPRangeDiscovery started, jobId={0}, localJobId={1}, numberOfRanges={2}", null, jobId, localJobId, rangeCollection.Count);
        }

        /// <summary>
        /// Looks up the first tracked job whose cloud JobId matches and cancels it by its local
        /// GUID.
        /// </summary>
        public void Cancel(long jobId)
        {
            var job = jobs.FirstOrDefault(j => j.Value.Response.JobId == jobId);
            Cancel(job.Key);
        }

        /// <summary>
        /// The facade is asked to cancel only when the GUID was still tracked. Because the entry is
        /// removed first, a second Cancel for the same GUID does nothing.
        /// </summary>
        public void Cancel(Guid localJobId)
        {
            ConnectorDiscoveryResponse job;
            if (jobs.TryRemove(localJobId, out job))
            {
                discovery.CancelDiscovery(localJobId);
            }
        }

        /// <summary>
        /// Cancelling the token stops ResolveLocalDiscoveredDevices at its next device check; the
        /// source is not recreated, so this holds for later responses too.
        /// </summary>
        public void StopAllDiscoveriesForever()
        {
            //Indicate that no more discoveries shall be resolved.
            cancellationTokenSource.Cancel();

            //This call is mandatory since it stops active discovery.
            discovery.Cleanup();
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The token source is disposed once and then set to null. A repeat Dispose finds null and
        /// skips, and the resolve loop treats null as cancelled.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Dispose();
                    cancellationTokenSource = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Marks the response as entitled and sets ForceRestore from the URI mode, then posts it as
        /// a DeviceListUpdate. The posted copy has IP addresses suppressed when
        /// IPAddressIsNotExposed is set. After that it queues a cache resolution for each device
        /// until cancellation is seen.
        /// </summary>
        protected void ResolveLocalDiscoveredDevices(DiscoveryResponse response)
        {
            // A response without a device list is neither posted nor resolved.
            if (response == null || response.Devices == null)
            {
                return;
            }

            response.Entitle = true;
            response.ForceRestore = cloudProxyData.IsDeviceListUriMode;
            responder.PostResult(new WorkResult(WorkType.DeviceListUpdate) { Response = response.CreateIPAddressSuppressedResponse(cloudProxyData.IPAddressIsNotExposed) });

            //Initialize device identifier and populate Radar cache
            foreach (var device in response.Devices)
            {
                // Checked before every device, so a stop or dispose in mid-list ends the loop
                // before the next device, leaving the remaining devices unresolved.
                if (cancellationTokenSource == null || cancellationTokenSource.IsCancellationRequested)
                {
                    Tracer.InfoMsg("Cancelling all discoveries. Stop resolving devices.");
                    return;
                }

                var deviceIdentifier = new DeviceIdentifier
                {
                    DeviceIdentity = new DeviceIdentity
                    {
                        ModelName = device.ModelName,
                        SerialNumber = device.SerialNumber
                    },
                    Addressing = new Addressing
                    {
                        HostName = device.HostName,
                        IPAddress = device.IPAddress
                    }
                };
                // The shared token is passed to each resolution, so StopAllDiscoveriesForever also
                // applies to requests already started from here. The returned value is not
                // awaited.
                deviceCache.ResolveDeviceAsync(deviceIdentifier, true, cancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Used both for invalid requests and for exceptions while starting. It carries the cloud
        /// JobId, or null for a local job.
        /// </summary>
        private static DiscoveryResponse CreateFailureResponse(long? jobId)
        {
            return new DiscoveryResponse { JobId = jobId, Status = DiscoveryResponseStatus.Failure.ToString() };
        }

        /// <summary>
        /// Keeps each entry whose value parses case-insensitively as an OidType and silently drops
        /// the rest. Null input stays null, so the facade gets no OID map.
        /// </summary>
        private static IDictionary<string, OidType> Transform(IEnumerable<KeyValuePair<string, string>> oids)
        {
            if (oids == null)
            {
                return null;
            }

            var transformedOids = new Dictionary<string, OidType>();
            foreach (var kvp in oids)
            {
                OidType type;
                if (Enum.TryParse(kvp.Value, true, out type))
                {
                    transformedOids.Add(kvp.Key, type);
                }
            }

            return transformedOids;
        }

        /// <summary>
        /// Read and read-write SNMP v1/v2 passwords are merged into one array, read passwords
        /// first. For example, credentials {read "a", readWrite "b"} and {read "c"} give ["a", "c",
        /// "b"]. Each credential with an SnmpV3 part adds one v3 entry.
        /// </summary>
        private static DiscoveryCredentials Transform(IEnumerable<DeviceCredentials> creds)
        {
            if (creds == null)
            {
                return null;
            }

            var credList = creds.ToList();
            var v1v2readPass = credList.Where(c => c?.SnmpV1V2Read != null).Select(c => c.SnmpV1V2Read.Password);
            var v1v2ReadWritePass = credList.Where(c => c?.SnmpV1V2ReadWrite != null).Select(c => c.SnmpV1V2ReadWrite.Password);

            return new DiscoveryCredentials
            {
                snmpV1credentials = v1v2readPass.Concat(v1v2ReadWritePass).ToArray(),
                snmpV3credentials = credList.Where(c => c.SnmpV3 != null).Select(c => Transform(c.SnmpV3)).ToArray()
            };
        }

        /// <summary>
        /// Copies the user name and both passwords, and reduces the protocol strings to the
        /// library's protocol enums.
        /// </summary>
        private static SnmpV3Credential Transform(SnmpV3 cred)
        {
            return new SnmpV3Credential
            {
                userName = cred.UserName,
                authPassword = cred.AuthenticationPassword,
                snmpV3AuthenticationProtocolType = GetAuthProtocol(cred.AuthenticationProtocol),
                privPassword = cred.PrivacyPassword,
                snmpV3PrivacyProtocolType = GetPrivacyProtocol(cred.PrivacyProtocol)
            };
        }

        /// <summary>
        /// Only a case-insensitive match of the None name gives no authentication. Any other
        /// string, including null, maps to HMAC-MD5.
        /// </summary>
        private static SnmpV3AuthenticationProtocolType GetAuthProtocol(string protocol)
        {
            return string.Equals(SnmpV3.AuthenticationProtocolType.None.ToString(), protocol, StringComparison.OrdinalIgnoreCase) ? SnmpV3AuthenticationProtocolType.SNMP_V3_AUTH_NONE : SnmpV3AuthenticationProtocolType.SNMP_V3_AUTH_HMAC_MD5;
        }

        /// <summary>
        /// Only a case-insensitive match of the None name gives no privacy. Any other string,
        /// including null, maps to DES.
        /// </summary>
        private static SnmpV3PrivacyProtocolType GetPrivacyProtocol(string protocol)
        {
            return string.Equals(SnmpV3.PrivacyProtocolType.None.ToString(), protocol, StringComparison.OrdinalIgnoreCase) ? SnmpV3PrivacyProtocolType.SNMP_V3_PRIV_NONE : SnmpV3PrivacyProtocolType.SNMP_V3_PRIV_DES;
        }

        /// <summary>
        /// Builds one IPRange from each range's start and end address, in input order. Callers pass
        /// only non-null ranges.
        /// </summary>
        private static IPRangeCollection Transform(IEnumerable<DiscoveryRange> ranges)
        {
            var rangeCollection = new IPRangeCollection();
            rangeCollection.AddRange(ranges.Select(ipRange => new IPRange(ipRange.StartIP, ipRange.EndIP)));

            return rangeCollection;
        }
    }
}
