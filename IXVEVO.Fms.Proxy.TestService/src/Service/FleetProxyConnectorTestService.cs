/*
 * Runs a test Windows service that drives cloud proxy API calls from a background thread. The
 * constructor publishes logging path properties and creates the static tracer, and the statics
 * container and cloudProxy are shared with the nested CloudConnectorCallback, which resolves an
 * HTTP request sender from the container and builds each URL from cloudProxy.FmsLocation. When the
 * callback is told the connector is Authenticated, it starts a thread that once imports a fixed
 * device, posts a discovery job and queries the device list, then repeatedly posts a data
 * collection job for each listed device. OnStop must stop that thread before it disposes the
 * container and clears the statics.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using System.Net;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using log4net;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.DependencyInjection;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Http;
using IXVEVO.Fms.Proxy.Common;
using IXVEVO.Fms.Proxy.ServerComm;
using IXVEVO.Fms.Proxy;
using IXVEVO.Fms.Proxy.Service;

namespace IXVEVO.Fms.Proxy.Service
{
#pragma warning disable 1591
    public class FleetProxyConnectorTestService : ServiceBase
    {
        /// <summary>
        /// Static so the nested callback class can resolve services from it without a reference to
        /// this instance; OnStop disposes it and sets it to null only after the callback thread has
        /// been joined.
        /// </summary>
        private static IXVEVO.Fms.Common.DependencyInjection.IContainer container;
        /// <summary>
        /// Supplies FmsLocation, the base that every ProxyAPI path is appended to; OnStop calls
        /// Stop on it and then clears it.
        /// </summary>
        private static ICloudProxy cloudProxy;
        /// <summary>
        /// Static and reassigned by each constructor call, so the nested class and its static
        /// ParseResponseStream log through the most recently created tracer.
        /// </summary>
        private static IXVEVO.Fms.Common.Diagnostic.ITracer tracer;
        private CloudConnectorCallback callback;
        private DataCollectionResultListener dataCollectionResultListener;
        private IConfigFile config;
        private System.ComponentModel.IContainer components;

        private readonly string FleetProxyConnectorTestServiceThreadName = "FleetProxyConnectorTestService";

        public FleetProxyConnectorTestService(IConfigFile config)
        {
            // These global properties are set before the tracer is created, so logging set up by
            // that call can already read the tracing, audit and cache directories and the
            // separator.
            GlobalContext.Properties["DynamicTracingPath"] = DirectoryFinder.GetDynamicTracingDirectory(null);
            GlobalContext.Properties["DynamicAuditPath"] = DirectoryFinder.GetDynamicAuditDirectory(null);
            GlobalContext.Properties["DynamicCachePath"] = DirectoryFinder.GetDynamicCacheDirectory(null);
            GlobalContext.Properties["DirectorySeparatorChar"] = Path.DirectorySeparatorChar;

            tracer = IXVEVO.Fms.Common.Diagnostic.InstrumentationFactory.CreateTracer(typeof(FleetProxyConnectorTestService));

            InitializeComponent();
            this.config = config;
            tracer.DebugMsg("FleetProxyConnectorTestService Constructor");
        }

        /// <summary>
        /// Stops the callback before disposing the container and nulling the statics, because its
        /// thread resolves services from container and reads cloudProxy. Stop signals that
        /// thread and waits for it to finish.
        /// </summary>
        protected override void OnStop()
        {
            // The listener is disposed and the callback stopped before cloudProxy, the discovery
            // facade and the container, because the callback thread still reads cloudProxy and the
            // container until Stop has joined it.
            if (this.dataCollectionResultListener != null)
            {
                this.dataCollectionResultListener.Dispose();
            }

            if (this.callback != null)
            {
                this.callback.Stop();
            }

            // This call is not guarded by a null check, unlike the two fields above.
            cloudProxy.Stop();

            // The facade is resolved from the container just before the container is disposed; if
            // Resolve yields null, cancelling discovery is skipped.
            var discoveryFacade = (IXVEVO.IndependentDiscovery.IDiscoveryFacade)container.Resolve(typeof(IXVEVO.IndependentDiscovery.IDiscoveryFacade));
            if (discoveryFacade != null)
            {
                discoveryFacade.CancelAllDiscovery();
            }

            ((IDisposable)container).Dispose();
            // Clearing the callback means a later OnStop skips its Stop; cloudProxy and container
            // are cleared without a check, so they must be set again before another OnStop.
            this.callback = null;
            container = null;
            cloudProxy = null;
            tracer.DebugMsg("OnStop()");
        }

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Disposing in Dispose(bool)")]
        protected override void Dispose(bool disposing)
        {
            if (disposing && ((this.components) != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanShutdown = true;
            this.ServiceName = "FleetProxyConnector Test Service";
        }

        /// <summary>
        /// Class to handle start and stop of data collection thread.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
        internal class CloudConnectorCallback : IXVEVO.Fms.Proxy.Common.ICloudConnectorCallback
        {
            /// <summary>
            /// Static, so one lock object is shared by all CloudConnectorCallback instances, while
            /// dataCollectionStarted and dataCollectionThread are kept per instance.
            /// </summary>
            private static readonly Object syncObject = new Object();

            /// <summary>
            /// Each path is appended directly after FmsLocation by the "{0}{1}" format, so a
            /// location that ends in a slash yields a doubled slash before ProxyAPI.
            /// </summary>
            private const string proxyApiDevicesUrl = "/ProxyAPI/Devices";
            private const string proxyApiDeviceListUrl = "/ProxyAPI/DeviceList";
            private const string proxyApiDataCallbackCollectionJobsUrl = "/ProxyAPI/DataCallbackCollectionJobs";
            private const string proxyAPiDiscoveryCallbackJobs = "/ProxyAPI/DiscoveryCallbackJobs";

            /// <summary>
            /// Set once under the lock so only the first StartImportAndDataCollection call on an
            /// instance does any work.
            /// </summary>
            private bool dataCollectionStarted = false;
            /// <summary>
            /// Written only by Stop on the stopping thread and read by the collection thread before
            /// each request, so shutdown waits at most for the request in progress.
            /// </summary>
            private bool stopping = false;
            /// <summary>
            /// Starts unsignaled; Stop sets it so the wait between collection rounds ends early
            /// instead of running the full interval.
            /// </summary>
            private readonly AutoResetEvent timeoutEvent = new AutoResetEvent(false);
            private Thread dataCollectionThread;
            /// <summary>
            /// The default of 30 minutes also applies when the configured value cannot be parsed.
            /// </summary>
            private int dataCollectionInterval = 30; // Minutes

            public CloudConnectorCallback(IConfigFile config)
            {
                // "45" gives 45 minutes; "abc" fails TryParse, which writes 0, so it is reset to
                // 30; an empty string skips TryParse and the field keeps 30; "0" parses, and each
                // wait then ends at once.
                string dataCollectionInterval = config.GetConfigItem("DataCollectionIntervalMinutes", "30");
                if (!string.IsNullOrEmpty(dataCollectionInterval) && !int.TryParse(dataCollectionInterval, out this.dataCollectionInterval))
                {
                    this.dataCollectionInterval = 30;
                }
            }

            /// <summary>
            /// Posts a one-element list holding a fixed device to the Devices path; a 201 Created
            /// body is parsed and discarded, and any other status is ignored.
            /// </summary>
            private void ImportDevice()
            {
                if (this.stopping)
                {
                    return;
                }

                tracer.DebugMsg("SSAD: Starting device import.");

                // Resolved from the static container on every call rather than cached, so each
                // call sees the container as it stands then.
                var serverHttpRequest = ContainerExtensions.Resolve<IXVEVO.Fms.Proxy.ServerComm.IServerHttpRequest>(container);
                var url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", cloudProxy.FmsLocation, proxyApiDevicesUrl);

                // Device
                var device = new CloudProxyImportDevice();
                device.ModelName = "Brother HL-6180DW series";
                device.MacAddress = "001ba9b0407e";
                device.IPAddress = "203.0.113.10";
                device.Entitlements = new List<string>() { "ManagedDeviceEntitlement" };
                var importDevices = new List<CloudProxyImportDevice>();
                importDevices.Add(device);

                var content = JsonUtility.SerializeToJson<List<CloudProxyImportDevice>>(importDevices);
                var httpResponse = serverHttpRequest.SendRequest(url, content, "application/json", "POST");
                // Only Created is parsed; parsing still reads the whole body and logs an error
                // when it is empty or cannot be deserialized.
                if (httpResponse.StatusCode == HttpStatusCode.Created)
                {
                    var devicesResponse = this.GetResponseObjectFromResponseStream<CloudProxyImportDeviceResult>(httpResponse);
                }
            }

            /// <summary>
            /// Posts a discovery job whose single address range starts and ends at the same
            /// address, so exactly one address is covered; the result on Created is read and
            /// discarded.
            /// </summary>
            private void DiscoverDevices()
            {
                if (this.stopping)
                {
                    return;
                }

                tracer.DebugMsg("SSAD: Starting device discovery.");

                var serverHttpRequest = ContainerExtensions.Resolve<IXVEVO.Fms.Proxy.ServerComm.IServerHttpRequest>(container);
                var url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", cloudProxy.FmsLocation, proxyAPiDiscoveryCallbackJobs);

                // Discovery Settings
                var discoverySettings = new ProxyDeviceDiscoverySettings();
                discoverySettings.DiscoveryType = 1;
                discoverySettings.CallbackUri = "jacc://localhost:9876";
                discoverySettings.AddressRanges = new List<IPAddressRange>()
                {
                    new IPAddressRange()
                    {
                        StartAddress = "203.0.113.25",
                        EndAddress = "203.0.113.25"
                    }
                };
                
                var content = JsonUtility.SerializeToJson<ProxyDeviceDiscoverySettings>(discoverySettings);
                var httpResponse = serverHttpRequest.SendRequest(url, content, "application/json", "POST");
                if (httpResponse.StatusCode == HttpStatusCode.Created)
                {
                    this.GetResponseObjectFromResponseStream<CloudProxyImportDeviceResult>(httpResponse);
                }
            }

            /// <summary>
            /// Sends the same filtered POST twice and then an unfiltered GET to the DeviceList
            /// path; POST responses are parsed only on Created and the GET only on OK, and every
            /// parsed result is discarded.
            /// </summary>
            private void PostDeviceList()
            {
                if (this.stopping)
                {
                    return;
                }

                tracer.DebugMsg("SSAD: POST DeviceList.");

                var serverHttpRequest = ContainerExtensions.Resolve<IXVEVO.Fms.Proxy.ServerComm.IServerHttpRequest>(container);
                // Start 0 with Count 2 asks for the first page of at most two entries; Query
                // filters on one IP address, and Sort null leaves the order to the server.
                var pageSortFilterSettings = new PageSortFilterSettingsModel
                {
                    Start = 0,
                    Count = 2,
                    Query = "IPAddress eq \"203.0.113.10\"",
                    Sort = null
                };

                var url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", cloudProxy.FmsLocation, proxyApiDeviceListUrl);
                var content = JsonUtility.SerializeToJson<PageSortFilterSettingsModel>(pageSortFilterSettings);
                var httpResponse = serverHttpRequest.SendRequest(url, content, "application/json", "POST");
                if (httpResponse.StatusCode == HttpStatusCode.Created)
                {
                    var devicesResponse = this.GetResponseObjectFromResponseStream<CloudProxyImportDeviceResultResponse>(httpResponse);
                }

                pageSortFilterSettings = new PageSortFilterSettingsModel
                {
                    Start = 0,
                    Count = 2,
                    Query = "IPAddress eq \"203.0.113.10\"",
                    Sort = null
                };

                url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", cloudProxy.FmsLocation, proxyApiDeviceListUrl);
                content = JsonUtility.SerializeToJson<PageSortFilterSettingsModel>(pageSortFilterSettings);
                httpResponse = serverHttpRequest.SendRequest(url, content, "application/json", "POST");
                if (httpResponse.StatusCode == HttpStatusCode.Created)
                {
                    var devicesResponse = this.GetResponseObjectFromResponseStream<CloudProxyImportDeviceResultResponse>(httpResponse);
                }

                url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", cloudProxy.FmsLocation, proxyApiDeviceListUrl);
                // Uses the overload that also takes an Encoding, with null content since a GET
                // carries no body.
                httpResponse = serverHttpRequest.SendRequest(url, null, "application/json", Encoding.UTF8, "GET");
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var devicesResponse = this.GetResponseObjectFromResponseStream<CloudProxyImportDeviceResultResponse>(httpResponse);
                }
            }

            /// <summary>
            /// Returns null when stopping or when an OK body is empty or fails to deserialize; a
            /// null response or a status other than OK gives an empty PagedResults instead.
            /// </summary>
            private PagedResults<Device> GetDeviceList()
            {
                if (this.stopping)
                {
                    return null;
                }

                tracer.DebugMsg("SSAD: Getting proxy devices.");

                var deviceList = new PagedResults<Device>();

                var serverHttpRequest = ContainerExtensions.Resolve<IXVEVO.Fms.Proxy.ServerComm.IServerHttpRequest>(container);

                var url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", cloudProxy.FmsLocation, proxyApiDeviceListUrl);
                var httpResponse = serverHttpRequest.SendRequest(url, null, "application/json", "GET");
                if (httpResponse != null)
                {
                    tracer.DebugMsg("DeviceList status code: " + httpResponse.StatusCode);
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        deviceList = this.GetResponseObjectFromResponseStream<PagedResults<Device>>(httpResponse);
                    }
                }

                return deviceList;
            }

            private void DoDataCollection()
            {
                tracer.DebugMsg("SSAD: Starting data collection.");

                // Rounds are skipped for a null list, which covers stopping and failed parsing,
                // and for a list whose Results is null.
                var deviceList = this.GetDeviceList();
                if (deviceList != null && deviceList.Results != null && !stopping)
                {
                    tracer.DebugMsg("SSAD: DeviceList count: " + deviceList.ResultCount);

                    foreach (var device in deviceList.Results)
                    {
                        // Checked per device, so Stop's Join waits at most for the current
                        // device's request to finish.
                        if (this.stopping)
                        {
                            return;
                        }

                        // Devices without an Id are skipped, since each job names devices by their
                        // integer Id.
                        if (device.Id.HasValue)
                        {
                            var serverHttpRequest = ContainerExtensions.Resolve<IXVEVO.Fms.Proxy.ServerComm.IServerHttpRequest>(container);
                            var url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", cloudProxy.FmsLocation, proxyApiDataCallbackCollectionJobsUrl);
                            
                            // One job is posted per device, each with a single-element DeviceIds
                            // list; for example, three devices with Ids give three POSTs in a
                            // round.
                            var dataCollectJob = new DataCallbackCollectionJob() { 
                                PolicyName = "Consumables Usage",
                                DeviceIds = new List<int>() { device.Id.Value },
                                CallbackUri = new Uri("jacc://localhost:9876")
                            };

                            var content = JsonUtility.SerializeToJson<DataCallbackCollectionJob>(dataCollectJob);
                            // Checked again after the job is serialized, so no request starts once
                            // Stop has set the flag.
                            if (!this.stopping)
                            {
                                var httpResponse = serverHttpRequest.SendRequest(url, content, "application/json", "POST");
                                if (httpResponse != null)
                                {
                                    tracer.DebugMsg("SSAD: response status code: " + httpResponse.StatusCode);
                                    if (httpResponse.StatusCode == HttpStatusCode.Created)
                                    {
                                        var job = this.GetResponseObjectFromResponseStream<DataCallbackCollectionJob>(httpResponse);
                                        // A null job means an empty or undeserializable body; the
                                        // error is already logged, so the loop moves on to the
                                        // next device.
                                        if (job == null)
                                        {
                                            continue;
                                        }

                                        tracer.DebugMsg("SSAD: Job Posted:");
                                        tracer.DebugMsg("\tId: " + job.Id);
                                        tracer.DebugMsg("\tDeviceIds:");
                                        foreach (var id in job.DeviceIds)
                                        {
                                            tracer.DebugMsg("\t\tDeviceId: " + id);
                                        }

                                        tracer.DebugMsg("\tPolicyName: " + job.PolicyName);
                                        tracer.DebugMsg("\tQuery: " + job.Query);
                                        tracer.DebugMsg("\tCallbackUri: " + job.CallbackUri);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            [SuppressMessage("Microsoft.Portability", "CA1903:UseOnlyApiFromTargetedFramework", MessageId = "System.Threading.WaitHandle.#WaitOne(System.TimeSpan)")]
            private void StartImportAndDataCollection()
            {
                // A second Authenticated notification starts another thread, which returns here at
                // once because the flag is already set.
                lock (syncObject)
                {
                    if (this.dataCollectionStarted)
                    {
                        return;
                    }
                    this.dataCollectionStarted = true;
                    // Records the thread created in OnStatusChanged, so Stop can find it under the
                    // same lock and join it.
                    this.dataCollectionThread = Thread.CurrentThread;
                }

                // These run once per start, in this order, before the first collection round; each
                // returns early if stopping is already set.
                this.ImportDevice();
                this.DiscoverDevices();
                this.PostDeviceList();

                // With the default interval each pass collects and then waits 30 minutes; Stop
                // sets the event, so the wait returns and the loop sees stopping.
                while (!this.stopping)
                {
                    this.DoDataCollection();

                    // Because the event is auto-reset, a Set that comes before this wait stays
                    // signaled until the wait consumes it, so the shutdown signal is not lost.
                    this.timeoutEvent.WaitOne(TimeSpan.FromMinutes(this.dataCollectionInterval));
                }

                tracer.DebugMsg("SSAD:  Shutting down data collection thread.");
            }

            #region ICloudConnectorCallback Members

            /// <summary>
            /// Only the Authenticated status starts work; every such notification creates a new
            /// thread, and the started flag leaves at most one doing collection.
            /// </summary>
            public void OnStatusChanged(ConnectorStatus newStatus, DateTime timestamp)
            {
                if (newStatus == ConnectorStatus.Authenticated)
                {
                    // Start import and data collection.
                    Thread dataCollectionThread = new Thread(this.StartImportAndDataCollection);
                    dataCollectionThread.Start();
                }
            }

            /// <summary>
            /// Sets the flag and signals the event before joining, so the thread leaves both its
            /// wait and its loop; if no thread has been recorded yet, it returns without waiting.
            /// </summary>
            public void Stop()
            {
                tracer.DebugMsg("SSAD:  Shutting down.");
                this.stopping = true;
                this.timeoutEvent.Set();

                Thread thread;
                lock (syncObject)
                {
                    thread = this.dataCollectionThread;
                }

                if (thread != null)
                {
                    // Blocks the caller, which is OnStop, until any HTTP request in progress
                    // completes and the loop exits.
                    thread.Join();
                }
            }

            #endregion

            [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
            private T GetResponseObjectFromResponseStream<T>(IHttpWebResponseWrapper httpResponse) where T : class, new()
            {
                // For this reference-type constraint, default(T) is null, so every failure path
                // returns null to the caller.
                T result = default(T);

                var responseString = ParseResponseStream(httpResponse);
                if (string.IsNullOrEmpty(responseString))
                {
                    tracer.ErrorMsg(string.Format(CultureInfo.InvariantCulture, "{0} response is null or empty", typeof(T)));
                    return result;
                }

                // A non-empty body that does not deserialize gives null, which is logged and
                // returned as null.
                result = JsonUtility.DeserializeFromJson<T>(responseString);

                if (result == null)
                {
                    tracer.ErrorMsg(string.Format(CultureInfo.InvariantCulture, "Deserialization of {0} failed", typeof(T)));
                    return default(T);
                }

                return result;
            }

            /// <summary>
            /// Reads the whole response body into a string; code page 1252 is used unless
            /// ContentEncoding names an encoding that GetEncoding recognizes.
            /// </summary>
            private static string ParseResponseStream(IHttpWebResponseWrapper httpResponse)
            {
                int bufferSize = 4096;
                string buffer = "";
                System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(1252);

                if (!string.IsNullOrEmpty(httpResponse.ContentEncoding))
                {
                    try
                    {
                        encoding = System.Text.Encoding.GetEncoding(httpResponse.ContentEncoding);
                    }
                    catch (ArgumentException)
                    {
                        // An unknown name makes GetEncoding throw ArgumentException; it is logged,
                        // and the code page 1252 decoder is kept.
                        tracer.ErrorMsg("ParseResponseStream() Unrecognized Encoding.");
                    }
                }

                try
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(httpResponse.GetResponseStream(), encoding))
                    {
                        // Read returns 0 only at end of stream, so a 5000-character body might be
                        // read as 4096, then 904, then 0, and the last pass appends an empty
                        // string.
                        Char[] readBuffer = new Char[bufferSize];
                        // Despite the name, this holds a count of decoded characters, not bytes.
                        int bytesCount = 0;

                        do
                        {
                            bytesCount = sr.Read(readBuffer, 0, bufferSize);
                            buffer = buffer + new string(readBuffer, 0, bytesCount);
                        }
                        while (bytesCount > 0);
                    }
                }
                catch (ProtocolViolationException)
                {
                    // Returns whatever was read before the exception, which is an empty string if
                    // no stream could be obtained; callers treat empty as no response.
                    tracer.ErrorMsg("ParseResponseStream() No Response Stream.");
                    return buffer;
                }


                return buffer;
            }
        }
    }
}
