// Stand-in for the cloud service that the Connector registers with (a plain program, not the real service).
// It answers the routes the Connector calls on 127.0.0.1: registration with the one registration key it was
// started with (issuing the connector's authentication and API keys), the connector settings, the connector
// information updates and the posted work results; every other call authenticates the connector with the key
// it was issued. It keeps each request it gets (method, path, body) so that a run can be read.
// A tester fills its work queue (POST /Tester/Work, a work item or an array of them), which it hands out to
// GET /ProxyAPI/Work, keeps the results posted back (GET /Tester/Results) and serves files put under
// /Tester/Files/<name> (an installer for the connector to download). The connector versions it offers for
// upgrade are the ones a tester posts (POST /Tester/UpgradeVersions, a JSON string).
// It keeps what the connector sends: the settings it pushes back (PUT /ProxyAPI/Settings/UpdateConnectorConfig)
// are the ones it then serves, and GET /Tester/ConnectorConfig lists the settings served to each connector; a
// tester changes a served setting with PUT /Tester/ConnectorConfig (a JSON object of settings, for every connector,
// also those registering later). GET /Tester/CloudProxyInformation lists each connector's last information and
// GET /Tester/LogFiles the log files put to /ProxyAPI/ConnectorLogFile, oldest first.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public sealed partial class CloudService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string registrationKey;
        private readonly string journalFile;
        private readonly List<ReceivedRequest> received = new List<ReceivedRequest>();
        private readonly Dictionary<string, Registration> registrations = new Dictionary<string, Registration>(StringComparer.OrdinalIgnoreCase);
        private readonly Queue<JToken> work = new Queue<JToken>();
        private readonly JArray results = new JArray();
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> upgradeVersions = new List<string>();
        private readonly JObject settingChanges = new JObject();
        private readonly JArray logFiles = new JArray();
        private const string FilesPath = "/Tester/Files/";
        private static readonly HashSet<string> TesterRoutes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "GET /Tester/ConnectorConfig", "PUT /Tester/ConnectorConfig", "GET /Tester/CloudProxyInformation", "GET /Tester/LogFiles"
        };
        private Thread thread;
        private int nextConnectorId = 1000;

        public CloudService(int port, string registrationKey, string journalFile)
        {
            this.registrationKey = registrationKey;
            this.journalFile = journalFile;
            BaseAddress = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseAddress);
            listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public string BaseAddress { get; }

        /// <summary>
        /// The requests received so far, oldest first.
        /// </summary>
        public IList<ReceivedRequest> Received
        {
            get
            {
                lock (received)
                {
                    return received.ToArray();
                }
            }
        }

        /// <summary>
        /// The work results the connector has posted so far, oldest first.
        /// </summary>
        public IList<JToken> Results
        {
            get
            {
                lock (results)
                {
                    return results.ToArray();
                }
            }
        }

        /// <summary>
        /// Queues a work item ({"WorkType", "CorrelationData", "Request"}) or a JSON array of them.
        /// </summary>
        public int AddWork(string json)
        {
            var token = JToken.Parse(json);
            var items = token is JArray ? token.Children().ToList() : new List<JToken> { token };
            lock (work)
            {
                items.ForEach(work.Enqueue);
            }

            return items.Count;
        }

        /// <summary>
        /// Offers a connector version for upgrade (GET /ProxyAPI/ConnectorUpgradeVersions).
        /// </summary>
        public void AddUpgradeVersion(string version)
        {
            lock (upgradeVersions)
            {
                upgradeVersions.Add(version);
            }
        }

        /// <summary>
        /// Changes the settings served to every connector, and to those registering later, by the
        /// properties of a JSON object (e.g. {"EnableDeviceAnnouncement": true}).
        /// </summary>
        public void ChangeSettings(string json)
        {
            var changes = JObject.Parse(json);
            lock (registrations)
            {
                Merge(settingChanges, changes);
                foreach (var registration in registrations.Values)
                {
                    Merge(registration.Settings, changes);
                }
            }
        }

        public void AddFile(string name, byte[] content)
        {
            lock (files)
            {
                files[name] = content;
            }
        }

        public void Start()
        {
            listener.Start();
            StartRemoteEws();
            thread = new Thread(Serve) { IsBackground = true, Name = "CloudServer" };
            thread.Start();
        }

        public void Dispose()
        {
            remoteEwsHost?.Dispose();
            if (listener.IsListening)
            {
                listener.Stop();
            }

            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.Url.AbsolutePath.StartsWith(FilesPath, StringComparison.OrdinalIgnoreCase))
            {
                AnswerFile(context);
                return;
            }

            if (AnswerPluginFile(context))
            {
                return;
            }

            var record = new ReceivedRequest
            {
                Method = request.HttpMethod,
                Path = request.Url.AbsolutePath,
                Body = ReadBody(request)
            };

            int status;
            object answer = null;
            try
            {
                record.ConnectorGuid = Authenticate(request.Headers["Authorization"]);
                status = RouteDevices(record, request.Headers["X-API-KEY"], out answer) ?? Route(record, request.QueryString["limit"], out answer);
            }
            catch (Exception ex)
            {
                status = 400;
                answer = new { Message = ex.Message };
            }

            record.Status = status;
            Keep(record);

            var response = context.Response;
            response.StatusCode = status;
            if (answer != null)
            {
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                response.ContentType = "application/json; charset=utf-8";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }

            response.Close();
        }

        private int Route(ReceivedRequest record, string limit, out object answer)
        {
            answer = null;
            string route = record.Method + " " + record.Path.TrimEnd('/');

            if (route == "GET ")
            {
                return 200;
            }

            if (route.Equals("POST /ProxyAPI/Proxies", StringComparison.OrdinalIgnoreCase))
            {
                return Register(JObject.Parse(record.Body), out answer);
            }

            if (route.Equals("POST /Tester/Work", StringComparison.OrdinalIgnoreCase))
            {
                answer = new { Queued = AddWork(record.Body) };
                return 202;
            }

            if (route.Equals("POST /Tester/UpgradeVersions", StringComparison.OrdinalIgnoreCase))
            {
                AddUpgradeVersion(JToken.Parse(record.Body).ToString());
                return 204;
            }

            if (route.Equals("POST /Tester/RemoteEws", StringComparison.OrdinalIgnoreCase))
            {
                return RelayRemoteEws(record.Body, out answer);
            }

            if (route.Equals("GET /Tester/Results", StringComparison.OrdinalIgnoreCase))
            {
                answer = Results;
                return 200;
            }

            if (TesterRoutes.Contains(route))
            {
                return AnswerTester(route, record.Body, out answer);
            }

            int proxyStatus;
            if (RouteProxyTester(record, out answer, out proxyStatus))
            {
                return proxyStatus;
            }

            int? served = AnswerPolling(route, record.Body, false, out answer);
            if (served.HasValue)
            {
                return served.Value;
            }

            Registration registration;
            lock (registrations)
            {
                if (record.ConnectorGuid == null || !registrations.TryGetValue(record.ConnectorGuid, out registration))
                {
                    return 401;
                }
            }

            if (RouteProxy(record, registration, out answer, out proxyStatus))
            {
                return proxyStatus;
            }

            served = AnswerPolling(route, record.Body, true, out answer);
            if (served.HasValue)
            {
                return served.Value;
            }

            switch (route.ToUpperInvariant())
            {
                case "GET /PROXYAPI/SETTINGS/CONNECTORCONFIG":
                    lock (registrations)
                    {
                        answer = registration.Settings.DeepClone();
                    }

                    return 200;
                case "PUT /PROXYAPI/SETTINGS/UPDATECONNECTORCONFIG":
                    KeepPushedSettings(registration, JObject.Parse(record.Body));
                    return 200;
                case "PUT /PROXYAPI/PROXIES/CLOUDPROXYINFORMATION":
                    var information = JObject.Parse(record.Body);
                    lock (registrations)
                    {
                        registration.Information = information;
                    }

                    return 204;
                case "GET /PROXYAPI/WORK":
                    answer = new { Results = TakeWork(limit == null ? int.MaxValue : int.Parse(limit)) };
                    return 200;
                case "POST /PROXYAPI/WORK":
                    var posted = JArray.Parse(record.Body);
                    lock (results)
                    {
                        foreach (var result in posted)
                        {
                            results.Add(result);
                        }
                    }

                    return 204;
                case "PUT /PROXYAPI/CONNECTORLOGFILE":
                    var logFile = JObject.Parse(record.Body);
                    lock (logFiles)
                    {
                        logFiles.Add(logFile);
                    }

                    return 204;
                case "GET /PROXYAPI/CONNECTORUPGRADEVERSIONS":
                    lock (upgradeVersions)
                    {
                        answer = new { Results = upgradeVersions.Select(v => new { Version = v }).ToArray() };
                    }

                    return 200;
                default:
                    return 404;
            }
        }

        /// <summary>
        /// The tester's routes: GET /Tester/ConnectorConfig, /Tester/CloudProxyInformation (each by connector GUID)
        /// and /Tester/LogFiles; PUT /Tester/ConnectorConfig changes served settings.
        /// </summary>
        private int AnswerTester(string route, string body, out object answer)
        {
            answer = null;
            switch (route.ToUpperInvariant())
            {
                case "PUT /TESTER/CONNECTORCONFIG":
                    ChangeSettings(body);
                    return 204;
                case "GET /TESTER/CONNECTORCONFIG":
                case "GET /TESTER/CLOUDPROXYINFORMATION":
                    bool settings = route.EndsWith("ConnectorConfig", StringComparison.OrdinalIgnoreCase);
                    lock (registrations)
                    {
                        answer = new JObject(registrations.Select(r => new JProperty(r.Key, (settings ? r.Value.Settings : r.Value.Information)?.DeepClone())));
                    }

                    return 200;
                case "GET /TESTER/LOGFILES":
                    lock (logFiles)
                    {
                        answer = logFiles.DeepClone();
                    }

                    return 200;
                default:
                    return 404;
            }
        }

        /// <summary>
        /// The settings a connector pushes back replace the ones it is served, property by property
        /// (what it adds, such as its customer-set values, is not served).
        /// </summary>
        private void KeepPushedSettings(Registration registration, JObject pushed)
        {
            lock (registrations)
            {
                foreach (var property in pushed.Properties())
                {
                    var served = registration.Settings.Property(property.Name, StringComparison.OrdinalIgnoreCase);
                    if (served != null)
                    {
                        served.Value = property.Value.DeepClone();
                    }
                }
            }
        }

        private static void Merge(JObject settings, JObject changes)
        {
            settings.Merge(changes, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
        }

        /// <summary>
        /// Accepts the identification only with the registration key this service was started with,
        /// and issues the connector a new authentication key and API key (a repeated registration
        /// replaces them).
        /// </summary>
        private int Register(JObject identification, out object answer)
        {
            answer = null;
            var key = (string)identification["RegistrationKey"];
            var connectorGuid = (string)identification["CloudProxyID"];
            Guid parsed;
            if (!string.Equals(key, registrationKey, StringComparison.OrdinalIgnoreCase) || !Guid.TryParse(connectorGuid, out parsed))
            {
                return 400;
            }

            var registration = new Registration
            {
                AuthenticationKey = RandomBytes(32),
                ProxyApiKey = Convert.ToBase64String(RandomBytes(24)),
                Settings = DefaultSettings((nextConnectorId++).ToString(), BaseAddress)
            };
            lock (registrations)
            {
                Merge(registration.Settings, settingChanges);
                registrations[connectorGuid] = registration;
            }

            answer = new
            {
                CloudProxyID = connectorGuid,
                AuthenticationKey = registration.AuthenticationKey,
                ProxyApiKey = registration.ProxyApiKey
            };
            return 201;
        }

        /// <summary>
        /// Reads HTTP Basic credentials "connectorGuid:base64(authenticationKey)" and gives the
        /// connector GUID when they match a registration, else null.
        /// </summary>
        private string Authenticate(string header)
        {
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(new[] { ':' }, 2);
            Registration registration;
            lock (registrations)
            {
                if (credentials.Length == 2
                    && registrations.TryGetValue(credentials[0], out registration)
                    && credentials[1] == Convert.ToBase64String(registration.AuthenticationKey))
                {
                    return credentials[0];
                }
            }

            return null;
        }

        private List<JToken> TakeWork(int limit)
        {
            var taken = new List<JToken>();
            lock (work)
            {
                while (taken.Count < limit && work.Count > 0)
                {
                    taken.Add(work.Dequeue());
                }
            }

            return taken;
        }

        /// <summary>
        /// PUT /Tester/Files/&lt;name&gt; keeps the body's bytes; GET gives them back (404 if none).
        /// </summary>
        private void AnswerFile(HttpListenerContext context)
        {
            var request = context.Request;
            var name = request.Url.AbsolutePath.Substring(FilesPath.Length);
            var response = context.Response;
            byte[] content = null;
            if (request.HttpMethod == "PUT")
            {
                using (var body = new MemoryStream())
                {
                    request.InputStream.CopyTo(body);
                    AddFile(name, body.ToArray());
                }

                response.StatusCode = 204;
            }
            else
            {
                lock (files)
                {
                    files.TryGetValue(name, out content);
                }

                response.StatusCode = content == null ? 404 : 200;
            }

            Keep(new ReceivedRequest { Method = request.HttpMethod, Path = request.Url.AbsolutePath, Status = response.StatusCode });
            if (content != null)
            {
                response.ContentType = "application/octet-stream";
                response.ContentLength64 = content.Length;
                response.OutputStream.Write(content, 0, content.Length);
            }

            response.Close();
        }

        private static JObject DefaultSettings(string connectorId, string jamServicesUri)
        {
            return JObject.FromObject(new
            {
                AskForWorkInterval = "1",
                PostWorkResultInterval = "1",
                SnmpTimeout = "4000",
                SnmpRetry = "2",
                ConnectorId = connectorId,
                DiscoveryRouterHops = "4",
                MVDeviceOids = new object[0],
                DiscoveryUseAD = false,
                DiscoveryResultsCount = "100",
                EnableDeviceAnnouncement = false,
                DnsPreferred = false,
                SdaFlag = false,
                EnableTestCert = false,
                ExtendedFmxFlag = false,
                RemoteEWSCSRFProtectionFlag = true,
                JamServicesUri = jamServicesUri
            });
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            if (!request.HasEntityBody)
            {
                return null;
            }

            Stream body = request.InputStream;
            if (string.Equals(request.Headers["Content-Encoding"], "gzip", StringComparison.OrdinalIgnoreCase))
            {
                body = new GZipStream(body, CompressionMode.Decompress);
            }

            using (var reader = new StreamReader(body, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private void Keep(ReceivedRequest record)
        {
            lock (received)
            {
                received.Add(record);
            }

            var line = string.Format("{0:O} {1} {2} -> {3} {4}", DateTime.UtcNow, record.Method, record.Path, record.Status, record.Body);
            Console.WriteLine(line);
            if (journalFile != null)
            {
                lock (received)
                {
                    File.AppendAllText(journalFile, line + Environment.NewLine);
                }
            }
        }

        private static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            return bytes;
        }

        private sealed class Registration
        {
            public byte[] AuthenticationKey;
            public string ProxyApiKey;
            public JObject Settings;
            public JObject Information;
        }
    }

    /// <summary>
    /// One request the service received, with the connector it authenticated as (null if none)
    /// and the status it answered.
    /// </summary>
    public sealed class ReceivedRequest
    {
        public string Method { get; set; }

        public string Path { get; set; }

        public string Body { get; set; }

        public string ConnectorGuid { get; set; }

        public int Status { get; set; }
    }
}
