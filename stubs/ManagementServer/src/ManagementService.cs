// Stand-in for the remote NordaVo management server (a plain program, not the real server). It speaks the client's
// WCF contracts (039's service references) over basic HTTP on 127.0.0.1 and commands the client from what a tester
// queues under /Tester/: commands for the next heartbeats, the heartbeat result, the ServerConfig, the offered versions,
// the JAM registration key, a revoked registration. It records every call it gets (UpdateCommandStatus,
// NotifyInfoOrError, JAMRegisterClient, uploads) and keeps uploaded files. RegisterClient is the licence
// registration: it is refused, always. The duplex hub MgtSMCHub is served under /signalr (long polling).
using IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference;
using Microsoft.AspNet.SignalR;
using Microsoft.Owin.Hosting;
using Owin;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ManagementServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ManagementService : NordaVoClientService, NordaVoFileTransferService, IDisposable
    {
        private readonly List<ServiceHost> hosts = new List<ServiceHost>();
        private readonly HttpListener tester = new HttpListener();
        private readonly string uploadFolder;
        private IDisposable duplex;

        public ManagementService(int port, string uploadFolder)
        {
            BaseAddress = "http://127.0.0.1:" + port + "/";
            this.uploadFolder = uploadFolder;
        }

        public string BaseAddress { get; }

        /// <summary>Command XMLs handed out one per heartbeat.</summary>
        public ConcurrentQueue<string> Commands { get; } = new ConcurrentQueue<string>();

        /// <summary>1 keeps the client registered; 0 tells it that it is unregistered.</summary>
        public int HeartbeatResult { get; set; } = 1;

        /// <summary>GetTaskConfig answers "UN-REGISTERED" while set.</summary>
        public bool Unregistered { get; set; }

        public string ServerConfig { get; set; } = string.Empty;

        public string Versions { get; set; } = string.Empty;

        public string JamRegistrationKey { get; set; } = string.Empty;

        /// <summary>Every call, one line each, in order.</summary>
        public BlockingCollection<string> Calls { get; } = new BlockingCollection<string>();

        public void Start()
        {
            Host(typeof(NordaVoClientService), "NordaVoClientService", new BasicHttpBinding { MaxReceivedMessageSize = 10485760, HostNameComparisonMode = HostNameComparisonMode.Exact });
            Host(typeof(NordaVoFileTransferService), "NordaVoFileTransferService", new BasicHttpBinding { TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = 10485760, HostNameComparisonMode = HostNameComparisonMode.Exact });
            MgtSMCHub.Server = this;
            var options = new StartOptions();
            options.Urls.Add(BaseAddress);
            duplex = WebApp.Start(options, app => app.MapSignalR());
            tester.Prefixes.Add(BaseAddress + "Tester/");
            tester.Start();
            new Thread(ServeTester) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            foreach (ServiceHost host in hosts) host.Abort();
            duplex?.Dispose();
            tester.Close();
        }

        private void Host(Type contract, string path, Binding binding)
        {
            var host = new ServiceHost(this);
            host.AddServiceEndpoint(contract, binding, BaseAddress + path);
            host.Open();
            hosts.Add(host);
        }

        internal void Record(string call)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + call);
            Calls.Add(call);
        }

        private static string Cookie()
        {
            var request = OperationContext.Current?.IncomingMessageProperties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
            return request?.Headers["Set-Cookie"] ?? string.Empty;
        }

        public HeartbeatResponse Heartbeat(HeartbeatRequest request)
        {
            string command;
            Commands.TryDequeue(out command);
            Record("Heartbeat " + request.registrationKey + " version=" + request.currentVersionNumber + " jamc=" + request.jamcVersion + " cookie=" + Cookie() + " -> " + HeartbeatResult + " " + command);
            return new HeartbeatResponse(HeartbeatResult, command ?? string.Empty);
        }

        public TaskConfig GetTaskConfig(string registrationKey, ClientHostServer clientHostServerInstance, JAMConfigNodeInfo[] jamconfigInfo)
        {
            Record("GetTaskConfig " + registrationKey + (Unregistered ? " -> UN-REGISTERED" : string.Empty));
            return new TaskConfig
            {
                Error = new Error { ErrorMessage = Unregistered ? "UN-REGISTERED" : string.Empty },
                ServerConfig = ServerConfig,
                NordavoVersions = Versions,
                Credentials = string.Empty,
                ServiceAccountDomain = string.Empty,
                JAMConfigNodes = string.Empty,
            };
        }

        public RegistrationStatus RegisterClient(string registrationKey, int customerId, string currentVersion, int installTypeSWOnlyMode, string userid)
        {
            Record("RegisterClient " + registrationKey + " customer=" + customerId + " -> refused");
            return new RegistrationStatus { Error = new Error { ErrorMessage = "The registration is refused." } };
        }

        public bool JAMRegisterClient(string jamregistrationKey, string jamFirstName, string jamLastName, string jamEmailId, string jamPhone, string jamNote, string connectorId, string connectorGUID)
        {
            Record("JAMRegisterClient " + jamregistrationKey + " " + jamFirstName + " " + jamLastName + " " + jamEmailId + " " + jamPhone + " " + jamNote + " connector=" + connectorId + " " + connectorGUID);
            return true;
        }

        public void NotifyInfoOrError(TaskInfoContract taskInfoContract, string userid)
        {
            Record("NotifyInfoOrError " + taskInfoContract.ModuleName + " " + taskInfoContract.NotificationEventType + " " + taskInfoContract.NotificationErrorType + " " + taskInfoContract.Message);
        }

        public void UpdateCommandStatus(string commandXML, string commandResults, string userid)
        {
            Record("UpdateCommandStatus " + commandXML + " results=" + commandResults);
        }

        public string GetJAMRegistrationKeyforClient(int customerId)
        {
            Record("GetJAMRegistrationKeyforClient " + customerId);
            return JamRegistrationKey;
        }

        public UploadFileResponse UploadFile(RemoteFileInfo request)
        {
            string name = Path.GetFileName(request.FileName.Replace('\\', '/'));
            Directory.CreateDirectory(uploadFolder);
            using (var file = File.Create(Path.Combine(uploadFolder, name)))
            {
                request.FileByteStream.CopyTo(file);
            }
            Record("UploadFile " + name + " instance=" + request.InstanceId + " length=" + request.Length + " -> " + Path.Combine(uploadFolder, name));
            return new UploadFileResponse();
        }

        public Task<HeartbeatResponse> HeartbeatAsync(HeartbeatRequest request) => Task.FromResult(Heartbeat(request));
        public Task<TaskConfig> GetTaskConfigAsync(string registrationKey, ClientHostServer clientHostServerInstance, JAMConfigNodeInfo[] jamconfigInfo) => Task.FromResult(GetTaskConfig(registrationKey, clientHostServerInstance, jamconfigInfo));
        public Task<RegistrationStatus> RegisterClientAsync(string registrationKey, int customerId, string currentVersion, int installTypeSWOnlyMode, string userid) => Task.FromResult(RegisterClient(registrationKey, customerId, currentVersion, installTypeSWOnlyMode, userid));
        public Task<bool> JAMRegisterClientAsync(string jamregistrationKey, string jamFirstName, string jamLastName, string jamEmailId, string jamPhone, string jamNote, string connectorId, string connectorGUID) => Task.FromResult(JAMRegisterClient(jamregistrationKey, jamFirstName, jamLastName, jamEmailId, jamPhone, jamNote, connectorId, connectorGUID));
        public Task NotifyInfoOrErrorAsync(TaskInfoContract taskInfoContract, string userid) { NotifyInfoOrError(taskInfoContract, userid); return Task.FromResult(0); }
        public Task UpdateCommandStatusAsync(string commandXML, string commandResults, string userid) { UpdateCommandStatus(commandXML, commandResults, userid); return Task.FromResult(0); }
        public Task<string> GetJAMRegistrationKeyforClientAsync(int customerId) => Task.FromResult(GetJAMRegistrationKeyforClient(customerId));
        public Task<UploadFileResponse> UploadFileAsync(RemoteFileInfo request) => Task.FromResult(UploadFile(request));

        /// <summary>
        /// The tester's routes: POST Tester/Command (a command XML for the next heartbeat), PUT Tester/ServerConfig,
        /// Tester/Versions, Tester/JamRegistrationKey (the body is the value), PUT Tester/HeartbeatResult (0 or 1),
        /// PUT Tester/Unregistered (true or false), POST Tester/Duplex (a message to the connected duplex clients), GET
        /// Tester/Calls (every call so far).
        /// </summary>
        private void ServeTester()
        {
            while (tester.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = tester.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                string route = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath.TrimEnd('/');
                string answer = "ok";
                switch (route)
                {
                    case "POST /Tester/Command": Commands.Enqueue(body); break;
                    case "PUT /Tester/ServerConfig": ServerConfig = body; break;
                    case "PUT /Tester/Versions": Versions = body; break;
                    case "PUT /Tester/JamRegistrationKey": JamRegistrationKey = body; break;
                    case "PUT /Tester/HeartbeatResult": HeartbeatResult = int.Parse(body.Trim()); break;
                    case "PUT /Tester/Unregistered": Unregistered = bool.Parse(body.Trim()); break;
                    case "POST /Tester/Duplex": GlobalHost.ConnectionManager.GetHubContext<MgtSMCHub>().Clients.All.SendMessage(body); break;
                    case "GET /Tester/Calls": answer = string.Join("\n", Calls.ToArray()); break;
                    default: context.Response.StatusCode = 404; answer = "unknown route " + route; break;
                }
                if (context.Request.HttpMethod != "GET") Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " tester: " + route);
                byte[] bytes = Encoding.UTF8.GetBytes(answer + "\n");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
