using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;
using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract;
using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.DataContract;
using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.ServiceContracts;
using ManagementServer;
using Microsoft.Practices.Prism.Events;
using Microsoft.Win32;
using Xunit;
using Bus = IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager.NotificationManager;

namespace IXVEVO.NordaVo.ManagementConsole.ClientService.Tests
{
    /// <summary>
    /// The client service started as mono-service starts it, in its own application domain with its own .config (the
    /// test's App.config pointed at the management server stand-in on a free port, the JAM connector's config folder at
    /// the test's own, the daily schedule a few seconds after the start), and the executer service beside it in a domain
    /// of its own, both on the programs' pipe ports; the command-line interface runs as its own process, and a tray joins
    /// the callback pipe of the software-only install. The queue file holds a command left in process. The client
    /// begins registered: the test writes that state into the registry itself (from the service's domain, which keeps
    /// Mono's registry cache), as an earlier registration would.
    /// </summary>
    public class ClientServiceTests
    {
        private static readonly ManagementService Server;
        private static readonly ServiceDomain Client;
        private static readonly ExecuterDomain Executer;
        private static readonly Tray SystemTray = new Tray();
        private static readonly string InProcessGuid = Guid.NewGuid().ToString();
        private static readonly string Directory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";

        static ClientServiceTests()
        {
            int port = FreePort();
            string directory = Directory;
            SignLibraryProgram(directory);
            string configFile = directory + "ClientService.config";
            File.WriteAllText(configFile, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
                .Replace("http://127.0.0.1:18500/", "http://127.0.0.1:" + port + "/")
                .Replace("http://127.0.0.1:12350/", "http://127.0.0.1:" + FreePort() + "/") // no JAM connector
                .Replace("key=\"JAMConfigFilePath\" value=\"Config\"", "key=\"JAMConfigFilePath\" value=\"" + directory + "JAMC\"")
                .Replace("3:00 AM", DateTime.Now.AddSeconds(30).ToString("h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture)));
            System.IO.Directory.CreateDirectory(directory + "JAMC");
            new XElement("properties", new XElement("property", new XAttribute("name", "FmsLocation"), new XElement("type", "String"), new XElement("value", "old")))
                .Save(directory + "JAMC/IXVEVO.JAMC.Config.xml");
            // A version that is downloaded and ready to install, and one whose download has not started; its package is on no server.
            new XElement("NordaVoVersions", new XAttribute("OverallInstallationStatus", "NotStarted"), new XAttribute("OverallDownloadStatus", "NotStarted"),
                new XElement("NordaVoVersion", new XAttribute("InstallationStatus", "NotStarted"), new XAttribute("DownloadStatus", "Completed"),
                    new XElement("VersionSequenceNo", 1), new XElement("VersionNumber", "1.5.0"), new XElement("VersionName", "Auto Updates"),
                    new XElement("DownloadUrl", string.Empty), new XElement("LocalFilePath", string.Empty),
                    new XElement("FileChecksum", "00"), new XElement("DownloadRetryCount", 0), new XElement("DownloadError", string.Empty),
                    new XElement("InstallationError", string.Empty), new XElement("InstallTimeout", 60)),
                new XElement("NordaVoVersion", new XAttribute("InstallationStatus", "NotStarted"), new XAttribute("DownloadStatus", "NotStarted"),
                    new XElement("VersionSequenceNo", 2), new XElement("VersionNumber", "2.0.0"), new XElement("VersionName", "Auto Updates"),
                    new XElement("DownloadUrl", "http://127.0.0.1:" + FreePort() + "/setup.exe"), new XElement("LocalFilePath", string.Empty),
                    new XElement("FileChecksum", "00"), new XElement("DownloadRetryCount", 0), new XElement("DownloadError", string.Empty),
                    new XElement("InstallationError", string.Empty), new XElement("InstallTimeout", 60)))
                .Save(directory + "CONFIG/NordaVoVersionStatus.xml");
            var serverConfig = new XElement("ServerConfig",
                new XElement("UnRegistered", "N"),
                new XElement("IsAutoUpdateRequired", "Y"),
                new XElement("IsChangeWindowOn", "N"),
                new XElement("IsInternalDuplexEnabled", "Y"),
                new XElement("IsExternalDuplexEnabled", "N"),
                new XElement("MaximumDownloadCount", "3"),
                new XElement("Heartbeat", new XAttribute("Period", 5000)),
                new XElement("StartSchedule", new XAttribute("Date", 1), new XAttribute("Month", 1), new XAttribute("Year", 2026), new XAttribute("Time", "00:00")),
                new XElement("EndSchedule", new XAttribute("Date", 1), new XAttribute("Month", 1), new XAttribute("Year", 2026), new XAttribute("Time", "00:00")),
                new XElement("Day", new XAttribute("Id", 0), new XAttribute("DayName", "Sunday"), new XAttribute("Time", "03:00")));
            serverConfig.Save(directory + "CONFIG/ServerConfig.xml");
            // A command that was in process when the client last stopped.
            string started = DateTime.UtcNow.ToString(new System.Globalization.CultureInfo("en-US"));
            new XElement("NordaVoCommandQueue", new XElement("Commands", new XElement("Command", new XAttribute("Id", 1), new XAttribute("UniqueId", InProcessGuid),
                new XAttribute("Guid", InProcessGuid), new XAttribute("Parameters", string.Empty), new XAttribute("Name", "TASKCHECK"), new XAttribute("Status", 5),
                new XAttribute("CommandQueuedUTCTime", started), new XAttribute("CommandPickedUTCTime", started), new XAttribute("CommandAcceptedUTCTime", started),
                new XAttribute("CommandCancelledUTCTime", string.Empty), new XAttribute("ProcessStartUTCTime", started), new XAttribute("ProcessCompletedUTCTime", string.Empty),
                new XAttribute("ProcessFailedUTCTime", string.Empty), new XAttribute("ProcessTimedOutUTCTime", string.Empty), new XAttribute("Message", "Command in process."),
                new XAttribute("IsCommandForced", string.Empty))))
                .Save(directory + "CONFIG/CommandQueue.xml");
            File.Delete(directory + "NordaVoClient.log");
            File.Delete(directory + "NordaVoExecuter.log");
            Server = new ManagementService(port, directory + "Uploads") { ServerConfig = serverConfig.ToString() };
            Server.Start();

            var domain = AppDomain.CreateDomain("ClientService", null, new AppDomainSetup { ApplicationBase = directory, ConfigurationFile = configFile });
            Client = (ServiceDomain)domain.CreateInstanceAndUnwrap(typeof(ServiceDomain).Assembly.FullName, typeof(ServiceDomain).FullName);
            Client.SetUpRegistration();
            Client.Start();
            SystemTray.Join();

            File.WriteAllText(directory + "Executer.config", File.ReadAllText(configFile).Replace("NordaVoClient.log", "NordaVoExecuter.log"));
            domain = AppDomain.CreateDomain("Executer", null, new AppDomainSetup { ApplicationBase = directory, ConfigurationFile = directory + "Executer.config" });
            Executer = (ExecuterDomain)domain.CreateInstanceAndUnwrap(typeof(ExecuterDomain).Assembly.FullName, typeof(ExecuterDomain).FullName);
            Executer.Start();
            Logged("End::ExecuterService:OpenPipe()", "NordaVoExecuter.log"); // its host opens in the background
            // The daily schedule fires after the tray has joined (which takes up to some 20 s under load) and before a test unregisters the client.
            Logged("Begin::NordaVoClientService:DownloadPendingVersions(): ExecutionRepositoryUpdateStatus", seconds: 60);
        }

        /// <summary>
        /// The library's program, signed as a publisher signs it (Mono's makecert, cert2spc and signcode) under a test root
        /// that the user who runs the client service trusts (Mono's trust store, in a config folder of the test's own), is
        /// SYSTEMDIAGNOSIS's file; the same program unsigned is SENDDIAGNOSTICSLOG's, which times out after 10 s (a refused
        /// command stays in process until then, and the queue waits for it). Each entry holds its file's SHA-512.
        /// </summary>
        private static void SignLibraryProgram(string directory)
        {
            string signing = directory + "SIGNING/";
            if (System.IO.Directory.Exists(signing))
            {
                System.IO.Directory.Delete(signing, true);
            }

            System.IO.Directory.CreateDirectory(signing);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", signing + "config");
            // It reports its result through the command-line interface, with the guid it is given, from the library's parent folder.
            File.WriteAllText(signing + "Diagnosis.cs", "class Diagnosis { static void Main(string[] a) { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(\"mono\", " +
                "\"ClientServiceInterface.exe -CS 1 \" + a[0] + \" done [EMPTY] COMMAND [EMPTY]\") { UseShellExecute = false, WorkingDirectory = a[4] + \"/..\" }).WaitForExit(); } }");
            Run(signing, "mcs", "-out:Diagnosis.exe Diagnosis.cs");
            File.Copy(signing + "Diagnosis.exe", directory + "CONFIG/Unsigned.exe", true);
            Run(signing, "makecert", "-r -n \"CN=NordaVo Test Root\" -sv root.pvk root.cer");
            Run(signing, "makecert", "-iv root.pvk -ic root.cer -n \"CN=NordaVo Test Publisher\" -eku 1.3.6.1.5.5.7.3.3 -sv publisher.pvk publisher.cer");
            Run(signing, "cert2spc", "publisher.cer publisher.spc");
            Run(signing, "signcode", "-spc publisher.spc -v publisher.pvk -a sha1 -$ commercial Diagnosis.exe");
            Run(signing, "certmgr", "-add -c Trust root.cer");
            File.Copy(signing + "Diagnosis.exe", directory + "CONFIG/Diagnosis.exe", true);

            var library = XElement.Load(directory + "CONFIG/CommandLibrary.xml");
            foreach (var entry in new[] { new[] { "SYSTEMDIAGNOSIS", "Diagnosis.exe", "600" }, new[] { "SENDDIAGNOSTICSLOG", "Unsigned.exe", "10" } })
            {
                var command = library.Elements("Command").Single(c => (string)c.Attribute("Name") == entry[0]);
                command.SetAttributeValue("FileName", entry[1]);
                command.SetAttributeValue("CommandProcessingTimeOutInSeconds", entry[2]);
                using (var sha = System.Security.Cryptography.SHA512.Create())
                {
                    command.SetAttributeValue("CheckSum", BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(directory + "CONFIG/" + entry[1]))).Replace("-", string.Empty));
                }
            }

            library.Save(directory + "CONFIG/CommandLibrary.xml");
        }

        /// <summary>
        /// Runs a program as a process of its own and returns what it printed; it must end with 0.
        /// </summary>
        private static string Run(string directory, string file, string arguments)
        {
            var start = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = directory };
            using (var process = Process.Start(start))
            {
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(file + " " + arguments + " ended with " + process.ExitCode + ": " + output);
                }

                return output;
            }
        }

        /// <summary>
        /// Runs the command-line interface as a process of its own (its own .config) and returns what it printed.
        /// </summary>
        private static string CommandLine(string arguments)
        {
            return Run(Directory, "mono", "ClientServiceInterface.exe " + arguments);
        }

        private static bool Logged(string text, string log = "NordaVoClient.log", int seconds = 30)
        {
            for (var until = DateTime.Now.AddSeconds(seconds); DateTime.Now < until; Thread.Sleep(200))
            {
                using (var reader = new StreamReader(new FileStream(Directory + log, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite)))
                {
                    if (reader.ReadToEnd().Contains(text))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static void WriteScript(string path, string text)
        {
            File.WriteAllText(path, "#!/bin/sh\n" + text + "\n");
            using (var chmod = Process.Start("chmod", "+x \"" + path + "\"")) chmod.WaitForExit();
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool Called(Func<string, bool> match, int seconds)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < until)
            {
                if (Server.Calls.ToArray().Any(match))
                {
                    return true;
                }

                Thread.Sleep(200);
            }

            return false;
        }

        [Fact]
        public void CommandFromTheHeartbeatRunsAndIsReportedCompleted()
        {
            string guid = Guid.NewGuid().ToString();
            Server.Commands.Enqueue("<Command Name=\"TASKCHECK\" UniqueId=\"" + guid + "\" Guid=\"" + guid + "\" Parameters=\"\" />");

            Assert.True(Called(c => c.StartsWith("UpdateCommandStatus") && c.Contains("Guid=\"" + guid + "\"") && c.Contains("Status=\"6\""), 60));
        }

        [Fact]
        public void CommandLeftInProcessIsPickedAgainAndRuns()
        {
            Assert.True(Called(c => c.StartsWith("UpdateCommandStatus") && c.Contains("Guid=\"" + InProcessGuid + "\"") && c.Contains("Status=\"6\""), 90));
        }

        [Fact]
        public void ReadyVersionIsOfferedToTheTrayAndPostponeOffersItAgain()
        {
            Assert.True(SystemTray.Asked("Version 1.5.0 is ready to install.", 90));

            Client.Postpone(0.05);

            Assert.True(SystemTray.Asked("Version 1.5.0 is ready to install.", 60));
        }

        [Fact]
        public void RegistrationIsRefusedAndTheClientStaysUnregistered()
        {
            Client.SetRegistered("N");
            try
            {
                Client.Register("NEW-KEY|3");

                Assert.True(Called(c => c.StartsWith("RegisterClient NEW-KEY|1 customer=3"), 60));
                Assert.True(Client.RegistrationStatusArrives("The registration is refused.", 60000));
                Assert.Equal("N", Client.Registered());
            }
            finally
            {
                Client.SetUpRegistration();
            }
        }

        [Fact]
        public void RegisteredClientRegistersItsJamConnector()
        {
            Server.JamRegistrationKey = "JAM-KEY-1";

            Client.Register("KEY-1|3");

            Assert.True(Called(c => c.StartsWith("JAMRegisterClient JAM-KEY-1 "), 60));
        }

        [Fact]
        public void CommandLineCallsReachTheClientService()
        {
            string store = Directory + "UPLOADFILESTORE";
            System.IO.Directory.CreateDirectory(store);
            File.WriteAllText(store + "/diagnostics.log", "log lines");

            Assert.Contains("Usage:-", CommandLine("-XX diagnostics.log"));
            CommandLine("-RC Installation_Status Completed_Success");
            CommandLine("-SF diagnostics.log");

            Assert.True(Logged("NordaVoClientService:NotifyRegistryChange(): Installation_Status = Completed_Success"));
            Assert.True(Called(c => c.StartsWith("UploadFile diagnostics.log instance=7"), 60));
            Assert.Equal("log lines", File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/Uploads/diagnostics.log"));
            Assert.False(File.Exists(store + "/diagnostics.log"));
        }

        [Fact]
        public void SignedLibraryProgramRunsThroughTheExecuterAndItsStatusReachesTheServer()
        {
            string guid = Guid.NewGuid().ToString();
            Server.Commands.Enqueue("<Command Name=\"SYSTEMDIAGNOSIS\" UniqueId=\"" + guid + "\" Guid=\"" + guid + "\" Parameters=\"\" />");

            Assert.True(Called(c => c.StartsWith("UpdateCommandStatus") && c.Contains("Guid=\"" + guid + "\"") && c.Contains("Status=\"6\""), 90));
        }

        [Fact]
        public void UnsignedLibraryProgramIsRefusedAtTheSignatureCheck()
        {
            string guid = Guid.NewGuid().ToString();
            Server.Commands.Enqueue("<Command Name=\"SENDDIAGNOSTICSLOG\" UniqueId=\"" + guid + "\" Guid=\"" + guid + "\" Parameters=\"\" />");

            Assert.True(Logged("Exception::ShellCommand:ValidateScriptFile:Signature validation failed", seconds: 90));
            Assert.True(Called(c => c.StartsWith("UpdateCommandStatus") && c.Contains("Guid=\"" + guid + "\"") && c.Contains("Status=\"8\""), 90));
            Assert.DoesNotContain(Server.Calls.ToArray(), c => c.StartsWith("UpdateCommandStatus") && c.Contains("Guid=\"" + guid + "\"") && c.Contains("Status=\"6\""));
        }

        [Fact]
        public void InstallNowFromTheTrayRunsTheDownloadedInstaller()
        {
            string downloads = Directory + "DOWNLOADS";
            System.IO.Directory.CreateDirectory(downloads);
            File.Delete(downloads + "/installed.txt");
            WriteScript(downloads + "/setup.exe", "echo \"$1\" > \"$1/installed.tmp\" && mv \"$1/installed.tmp\" \"$1/installed.txt\"");

            Client.ProceedInstallation();

            for (int i = 0; i < 300 && !File.Exists(downloads + "/installed.txt"); i++) Thread.Sleep(100);
            Assert.Equal(downloads, File.ReadAllText(downloads + "/installed.txt").Trim());
        }

        [Fact]
        public void DuplexMessageFromTheServerRunsItsCommand()
        {
            // An unregistering heartbeat of another test stops the duplex connection until the next registered heartbeat,
            // so the message goes again until its command has run.
            string guid = Guid.NewGuid().ToString();
            bool ran = false;
            for (var until = DateTime.Now.AddSeconds(180); !ran && DateTime.Now < until;)
            {
                new WebClient().UploadString(Server.BaseAddress + "Tester/Duplex", "<Command Name=\"HEARTBEAT\" UniqueId=\"" + guid + "\" Guid=\"" + guid + "\" Parameters=\"\" />");
                ran = Called(c => c.StartsWith("UpdateCommandStatus") && c.Contains("Guid=\"" + guid + "\"") && c.Contains("Status=\"6\""), 20);
            }

            Assert.True(ran);
        }

        [Fact]
        public void UnknownCommandFailsAndTheCommandAfterItRuns()
        {
            string unknown = Guid.NewGuid().ToString();
            string next = Guid.NewGuid().ToString();
            Server.Commands.Enqueue("<Command Name=\"NOSUCHCOMMAND\" UniqueId=\"" + unknown + "\" Guid=\"" + unknown + "\" Parameters=\"\" />");
            Server.Commands.Enqueue("<Command Name=\"TASKCHECK\" UniqueId=\"" + next + "\" Guid=\"" + next + "\" Parameters=\"\" />");

            Assert.True(Called(c => c.StartsWith("UpdateCommandStatus") && c.Contains("Guid=\"" + unknown + "\"") && c.Contains("Status=\"7\"") && c.Contains("Command not found in library."), 90));
            Assert.True(Called(c => c.StartsWith("UpdateCommandStatus") && c.Contains("Guid=\"" + next + "\"") && c.Contains("Status=\"6\""), 90));
        }

        [Fact]
        public void UpdateJamConfigWritesAUrlIntoTheConnectorsConfigFile()
        {
            string guid = Guid.NewGuid().ToString();
            Server.Commands.Enqueue("<Command Name=\"UPDATEJAMCONFIG\" UniqueId=\"" + guid + "\" Guid=\"" + guid + "\" Parameters=\"FmsLocation:http://127.0.0.1:9/fms\" />");

            Assert.True(Called(c => c.StartsWith("UpdateCommandStatus") && c.Contains("Guid=\"" + guid + "\"") && c.Contains("Status=\"6\""), 90));
            Assert.Equal("http://127.0.0.1:9/fms", (string)XElement.Load(Directory + "JAMC/IXVEVO.JAMC.Config.xml").Element("property").Element("value"));
        }

        [Fact]
        public void DailyScheduleStartsTheDownloadOfAPendingVersion()
        {
            // The job stops at the download's user name, encrypted under the security library's keys, which stay undecoded.
            var until = DateTime.Now.AddSeconds(90);
            while (!Logged("Exception::BITSWrapper:AddFiles():Exception occurred while creating new job") && DateTime.Now < until)
            {
                Thread.Sleep(500);
            }

            Assert.True(Logged("Begin::NordaVoClientService:DownloadPendingVersions(): ExecutionRepositoryUpdateStatus"));
            Assert.True(Logged("Exception::BITSWrapper:AddFiles():Exception occurred while creating new job"));
        }

        [Fact]
        public void HeartbeatResultZeroUnregistersTheClient()
        {
            Server.HeartbeatResult = 0;
            try
            {
                // Logged once the heartbeat has cleared the registration, which the test then writes again. Mono's
                // registry store can refuse one of those writes ("marked for deletion") while another thread closes
                // the same key; the heartbeat then stops halfway, so the test registers again for the next one.
                var logged = false;
                for (var attempt = 0; attempt < 3 && !logged; attempt++)
                {
                    logged = Logged("Controller:Heartbeat()::Stop the duplex connection, as instance is unregistered.", seconds: 30);
                    if (!logged)
                    {
                        Client.SetUpRegistration();
                    }
                }

                Assert.True(logged);
                Assert.Equal("N", Client.Registered());
            }
            finally
            {
                Server.HeartbeatResult = 1;
                Client.SetUpRegistration();
            }
        }
    }

    /// <summary>
    /// The client service's application domain: starts the service the way its Program does, and calls its Server pipe
    /// and its parts.
    /// </summary>
    public class ServiceDomain : MarshalByRefObject
    {
        private const string RegistryPath = "SOFTWARE\\IXVEVO\\NORDAVOCLIENTSERVICETESTS";
        private readonly BlockingCollection<string> registrationStatuses = new BlockingCollection<string>();

        public void Start()
        {
            Bus.NotificationManagerInstance.Subscribe<StringValuePayload>(p => registrationStatuses.Add(p.StringValue), ThreadOption.PublisherThread, true,
                p => p.StringPayloadEnum == StringValuePayloadEnum.RegistrationStatusForClient);
            typeof(NordaVoClientService).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new NordaVoClientService(), new object[] { new string[0] });
        }

        public void SetUpRegistration()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(RegistryPath))
            {
                foreach (var value in new[]
                {
                    "Registered", "Y", "RegistrationKey", "KEY-1", "InstanceID", "7", "CustomerID", "3", "AuthorizationKey", "",
                    "InstallTypeSWOnly", "1", "InstallTypeSWOnlyMode", "0", "NordaVoVersion", "1.0.0", "TrialPeriod", "30",
                    "TimeRemaining", "2592000", "InstallDate", DateTime.Now.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                    "HeartbeatFailureCount", "0", "Installation_Status", "No_Installation", "Backup_Restore_Status", "No_Backup",
                    "JAMRegistered", "N", "JAMCRegistrationKey", "", "Proxy", "", "BITSCredential", "", "BITSDomain", "",
                }.Select((v, i) => new { v, i }).GroupBy(x => x.i / 2, x => x.v))
                {
                    key.SetValue(value.First(), value.Last());
                }
            }
        }

        public void SetRegistered(string value)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(RegistryPath))
            {
                key.SetValue("Registered", value);
            }
        }

        public string Registered()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(RegistryPath))
            {
                return (string)key.GetValue("Registered");
            }
        }

        public void Register(string key)
        {
            // As the tray sends it.
            new ChannelFactory<IClientToServerMessagesServiceContract>(LocalPipe.Endpoint<IClientToServerMessagesServiceContract>("net.pipe://localhost/Server"))
                .CreateChannel().SendRegistrationKeyToServer(new JAMRegistrationDetailDataContract { DCRegistrationkey = key });
        }

        /// <summary>
        /// The tray's "install now".
        /// </summary>
        public void ProceedInstallation()
        {
            new ChannelFactory<IClientToServerMessagesServiceContract>(LocalPipe.Endpoint<IClientToServerMessagesServiceContract>("net.pipe://localhost/Server"))
                .CreateChannel().NotifyproceedInstallation(true);
        }

        /// <summary>
        /// The tray's Postpone, with the minutes chosen in the balloon.
        /// </summary>
        public void Postpone(double minutes)
        {
            new ChannelFactory<IClientToServerMessagesServiceContract>(LocalPipe.Endpoint<IClientToServerMessagesServiceContract>("net.pipe://localhost/Server"))
                .CreateChannel().NotifywaitingtimeofInstallation(minutes);
        }

        public bool RegistrationStatusArrives(string expected, int milliseconds)
        {
            return Arrives(registrationStatuses, expected, milliseconds);
        }

        /// <summary>
        /// Takes what arrives until the expected value comes or the time is up.
        /// </summary>
        public static bool Arrives(BlockingCollection<string> arrived, string expected, int milliseconds)
        {
            var until = DateTime.Now.AddMilliseconds(milliseconds);
            while (arrived.TryTake(out var value, Math.Max(0, (int)(until - DateTime.Now).TotalMilliseconds)))
            {
                if (value == expected)
                {
                    return true;
                }
            }

            return false;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>
    /// A tray as the software-only install runs it: joins the client service's callback pipe with its user and session,
    /// and keeps the install questions (balloons with the permission panel) that come back.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class Tray : MC.Client.CommunicationManagerContractForServerCallbackTrayPipes.ServiceContracts.IServerToClientMessagesServiceContractCallBack
    {
        private readonly BlockingCollection<string> questions = new BlockingCollection<string>();

        public void Join()
        {
            string id = new System.Security.Principal.NTAccount(Environment.UserDomainName, Environment.UserName).Value + Process.GetCurrentProcess().SessionId;
            for (var until = DateTime.Now.AddSeconds(30); ; Thread.Sleep(200))
            {
                try
                {
                    new DuplexChannelFactory<MC.Client.CommunicationManagerContractForServerCallbackTrayPipes.ServiceContracts.IClientPipes>(new InstanceContext(this),
                        LocalPipe.Endpoint<MC.Client.CommunicationManagerContractForServerCallbackTrayPipes.ServiceContracts.IClientPipes>("net.pipe://localhost/ServerCallBackPipe"))
                        .CreateChannel().ClientCallbackHeartBeat(id);
                    return;
                }
                catch (Exception) when (DateTime.Now < until) // its callback pipe opens in the background
                {
                }
            }
        }

        public bool Asked(string question, int seconds)
        {
            return ServiceDomain.Arrives(questions, question, seconds * 1000);
        }

        public void SendNotificationMessage(BalloonNotificationDataContract notificationDataContract)
        {
            if (!notificationDataContract.GeneralpanelVisibleTrueFalse)
            {
                questions.Add(notificationDataContract.Message);
            }
        }

        public void RegistrationStatusMessage(string messagetext)
        {
        }

        public void SendNotificationMessageFromCommandInterpreter(BalloonNotificationDataContractForCommandInterpreter notificationDataContract)
        {
        }

        public void JAMRegistrationStatusMessage(string messagetext)
        {
        }

        public void JAMRegistrationDetailMessage(JAMRegistrationDetailDataContract jamRegistrationDetailDataContract)
        {
        }

        public void JAMVersionStateMessage(JAMRegistrationDetailDataContract jamRegistrationDetailDataContract)
        {
        }
    }

    /// <summary>
    /// The executer service's application domain: starts the service the way its Program does.
    /// </summary>
    public class ExecuterDomain : MarshalByRefObject
    {
        public void Start()
        {
            typeof(MC.ExecuterService.Service1).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new MC.ExecuterService.Service1(), new object[] { new string[0] });
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
