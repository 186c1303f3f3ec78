using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using Newtonsoft.Json;

namespace IXVEVO.Fms.Connector.Base.ConnectorUpgrade
{
    /// <summary>
    /// The concrete implementation of the IConnectorUpgradeV2Utility interface
    /// </summary>
    public class ConnectorUpgradeV2Utility : IConnectorUpgradeV2Utility
    {
        /// <summary>
        /// One tracer is shared by all instances of this class.
        /// </summary>
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(ConnectorUpgradeV2Utility));
        private ICloudProxyData cloudProxyData;
        private IMonitorHttpClient monitorHttpClient;
        private IFmsJsonClient fmsJsonClient;
        private IWorkResultResponder workResultResponder;

        /// <summary>
        /// The main constructor
        /// </summary>
        /// <param name="cloudProxyData"> Connnector configuration data passed in Dependency Injection</param>
        /// <param name="monitorHttpClient">  It is to make monitor http requests.</param>
        /// <param name="fmsJsonClient">  Becuase we need download file from fms server.</param>
        /// <param name="workResultResponder"> To response fms server for connector upgrade request enentually.</param>
        public ConnectorUpgradeV2Utility(ICloudProxyData cloudProxyData, IMonitorHttpClient monitorHttpClient, IFmsJsonClient fmsJsonClient, IWorkResultResponder workResultResponder)
        {
            Guard.ArgumentNotNull(cloudProxyData, nameof(cloudProxyData));
            this.cloudProxyData = cloudProxyData;

            Guard.ArgumentNotNull(monitorHttpClient, nameof(monitorHttpClient));
            Guard.ArgumentNotNull(fmsJsonClient, nameof(fmsJsonClient));
            Guard.ArgumentNotNull(workResultResponder, nameof(workResultResponder));
            this.monitorHttpClient = monitorHttpClient;
            this.fmsJsonClient = fmsJsonClient;
            this.workResultResponder = workResultResponder;
        }

        #region IConnectorUpgradeV2Utility Members

        /// <summary>
        /// Core method that starts the connector upgrade process by calling the Device Foundation Monitor which will take over the upgrade, call it's analog of this class for V2 
        /// upgrade utility.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<bool> StartConnectorUpgradeAsync(ConnectorUpgradeV2Request request)
        {
            tracer.InfoMsg("StartConnectorUpgradeAsync - Enter");
            var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            // The monitor is reached over loopback on the configured MonitorPort. A fresh
            // CancellationToken is never cancelled, so the call waits as long as the client
            // allows.
            var response = await monitorHttpClient.Post(new Uri($"http://127.0.0.1:{cloudProxyData.MonitorPort}/InternalApi/ScheduledTask/ConnectorUpgrade"), content, new CancellationToken());
            bool result = response?.EnsureSuccessStatusCode() != null;  // A null response means the POST failed; EnsureSuccessStatusCode throws on an unsuccessful status.
            tracer.InfoMsg("POST response from monitor for connector upgrade request was successful: " + result); 
            // False is returned only when the client hands back a null response. A non-success
            // status surfaces as an HttpRequestException instead.
            return result;
        }

        /// <summary>
        /// Download setup file to disk. Then the device foundation monitor will take rest things. Return the dest file.
        /// </summary>
        /// <param name="source">fms server</param>
        /// <returns>dest file</returns>
        public async Task<string> DownloadInstallerToDiskAsync(string source)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // The file name in the temp folder is fixed, so every call writes to the same path and
            // replaces the previous installer.
            string dest = Path.Combine(Path.GetTempPath(), "setup.exe");
            tracer.InfoMsg("Attempting download of installer from src={0} to dest={1}", null, source, dest);

            // The attributes are reset first because File.Delete throws on a read-only file.
            if (File.Exists(dest))
            {
                // Delete any existing file
                File.SetAttributes(dest, FileAttributes.Normal);
                File.Delete(dest);
            }

            // The whole installer is held in memory before it is written. If the download throws,
            // the old file has already been deleted and no new one is written.
            var result = await fmsJsonClient.GetBytesFromJamApiAsync(source);
            File.WriteAllBytes(dest, result);
            tracer.InfoMsg("Downloaded installer to dest={0} ", null, dest, TraceData.Elapsed(sw));
            return dest;
        }

        /// <summary>
        /// Clean up Device Foundation Monitor's ScheduledTask folder's subdirectories that named as UpgradeRequest_ee65891557f2445ab2df245cbef4e7b3
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task CleanTaskSchedulerAsync(ConnectorUpgradeV2Request request)
        {
            tracer.InfoMsg("Start CleanTaskSchedulerAsync - Enter");
            // This POST carries no body; the monitor works from the route alone.
            HttpResponseMessage result = await monitorHttpClient.Post(new Uri($"http://127.0.0.1:{cloudProxyData.MonitorPort}/InternalApi/ScheduledTask/CleanTaskScheduler/ConnectorUpgrade"), null, new CancellationToken());

            if (result.IsSuccessStatusCode)
            {
                // Only a response with null Content counts as a successful clean. Any non-null
                // content is read as the monitor's failure text and thrown.
                if (result.Content == null)
                {
                    tracer.InfoMsg("Successfully attempted to clean task scheduler.");

                    var cd = new Dictionary<string, String>();
                    var r = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse("CU10", "Successfully cleaned task scheduler.");
                    var wrr = new WorkResult
                    {
                        WorkType = WorkType.CleanTaskScheduler.ToString(),
                        CorrelationData = cd,
                        Response = r
                    };

                    // The clean is reported before the upgrade is retried, so the server receives
                    // it even if the retry fails.
                    this.workResultResponder.PostResult(wrr);

                    // Ok, retry connector upgrade.
                    try
                    {
                        // Only HttpRequestException is wrapped here. A false return from the retry
                        // passes through without an exception.
                        await StartConnectorUpgradeAsync(request);
                    }
                    catch (HttpRequestException e)
                    {
                        tracer.ErrorMsg("Successfully cleaned task scheduler but failed to schedule upgrade.", e);
                        throw new Exception("Successfully cleaned task scheduler but failed to schedule upgrade.", e);
                    }
                }
                else
                {
                    string content = await result.Content.ReadAsStringAsync();
                    tracer.InfoMsg("Attempted to clean task scheduler and failed. {0}", null, content);
                    throw new Exception("Attempt to clean task scheduler failed. Monitor result: " + content);
                }
            }
            else
            {
                tracer.InfoMsg("There was an error in sending clean task scheduler to the monitor service.");
                // For example, status 404 renders as "NotFound(404)".
                throw new Exception($"There was an error in sending clean task scheduler to the monitor service. Status code: {result.StatusCode}({(int)result.StatusCode}).");
            }
        }

        #endregion
    }
}
