using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using IXVEVO.Fms.Proxy.DependencyInjection;
using IXVEVO.Fms.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXVEVO.Fms.Proxy.Tests
{
    /// <summary>
    /// The Proxy as its service starts it (the 026 container with its default modules, the CloudProxy it resolves),
    /// against the cloud stand-in (REST and XMPP) and the printer stand-in on free ports of 127.0.0.1. The Proxy's own
    /// local API listens on 127.0.0.1:12349, as its code fixes it.
    /// </summary>
    public sealed class ProxyJobsTests : IClassFixture<ProxyJobsTests.ProxyFixture>
    {
        private const string SysName = "1.3.6.1.2.1.1.5.0";
        private readonly ProxyFixture proxy;

        public ProxyJobsTests(ProxyFixture proxy)
        {
            this.proxy = proxy;
        }

        [Fact]
        public void RegistersUploadsItsInformationAndLogsOnToXmppAgainAfterTheCloudDropsTheSession()
        {
            // The information upload is the last step awaited. Once its 204 is in, the
            // registration and the XMPP config fetch must already be in the log.
            Assert.True(this.proxy.WaitFor(() => this.proxy.Cloud.Received.Any(r => r.Method == "PUT" && r.Path == "/ProxyAPI/Proxies/CloudProxyInformation" && r.Status == 204)));
            var paths = this.proxy.Cloud.Received.Select(r => r.Method + " " + r.Path + " " + r.Status).ToList();
            Assert.Contains("POST /ProxyAPI/Proxies 201", paths);
            Assert.Contains("GET /ProxyAPI/Proxies/XmppConfig 200", paths);

            // Exactly one live session must be cut, so the next logon proves the Proxy reconnected
            // on its own.
            Assert.Equal(1, (int)this.proxy.Tester("POST", "Tester/Xmpp/Drop", string.Empty)["Dropped"]);
            Assert.True(this.proxy.WaitForXmppLogOn(), "the Proxy did not log on again");
        }

        [Fact]
        public void AnswersAnIbbRequestFromTheCloudWithItsLocalStatusHandler()
        {
            // The IBB payload is a raw HTTP request to the Proxy's own local API, and the reply is
            // the raw HTTP response text.
            var reply = this.proxy.Tester("POST", "Tester/Xmpp/Ibb", "GET http://127.0.0.1:12349/API/ConnectorStatus HTTP/1.1\r\n\r\n");

            Assert.StartsWith("HTTP/1.1 200 OK", (string)reply["Reply"]);
            Assert.Contains("<Status>Online</Status>", (string)reply["Reply"]);
        }

        [Fact]
        public void ReadsPrinterVariablesThroughItsLocalCompositeSnmpApi()
        {
            var request = "<MultiVariableBindingRequest><CommunityName>public</CommunityName><VarBindParameters>"
                + "<VarBindParameter><oid>" + SysName + "</oid></VarBindParameter></VarBindParameters></MultiVariableBindingRequest>";
            using (var client = new WebClient())
            {
                var response = client.UploadString("http://127.0.0.1:12349/API/CompositeSnmp/" + this.proxy.PrinterAddress, request);

                Assert.Contains("<oid>" + SysName + "</oid>", response);
                // The value is compared as base64 of the UTF-8 bytes, so a plain-text value would
                // not match.
                Assert.Contains("<value>" + Convert.ToBase64String(Encoding.UTF8.GetBytes("printer-400")) + "</value>", response);
            }
        }

        [Fact]
        public void DownloadsThePluginTheManifestNamesAndRunsItInItsAppDomain()
        {
            // The file must be on the cloud before the manifest names it, so the download finds
            // it.
            this.proxy.Cloud.AddFile("Sample.EchoPlugin.dll", CompileEchoPlugin());
            this.proxy.Tester("POST", "Tester/Plugins/Manifest", "[{\"Instruction\":\"Echo\",\"InstructionVersion\":\"1.0\",\"PrimaryPlugin\":\"Sample.EchoPlugin.dll\"}]");
            var resource = "<MefResource><Instruction>Echo</Instruction><InstructionVersion>1.0</InstructionVersion><WorkId>42</WorkId>"
                + "<PluginsSettingId>7</PluginsSettingId><Method>RunWait</Method><PluginsUpdateUri>" + this.proxy.Cloud.BaseAddress + "ProxyAPI/Updates/42</PluginsUpdateUri></MefResource>";
            using (var client = new WebClient())
            {
                var response = client.UploadString("http://127.0.0.1:12349/API/Mef", resource);

                // "Echo_1.0" is the AppDomain friendly name the plug-in reports, which shows it
                // ran in a domain named from instruction and version rather than the test's own.
                Assert.Contains("<PluginsResultContent xsi:type=\"xsd:string\">Echo_1.0: WorkId=42</PluginsResultContent>", response);
            }
        }

        [Fact]
        public void LeavesAConfigFileItCannotReadAsItIsWhenItStarts()
        {
            // A second Proxy in its own AppDomain (so its own ConfigFile.Instance) over a truncated config file.
            var proxyHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // The config home comes from an environment variable that the finally block puts back,
            // so the fixture's Proxy keeps finding its own folder.
            var home = ConfigHome.Create(false, "RegistrationKey", "stored-key");
            var file = Path.Combine(home, "IXVEVO", "JAMC", "config", "IXVEVO.JAMC.Config.xml");
            var truncated = ConfigHome.Config("RegistrationKey", "stored-key");
            // Dropping the last 10 characters cuts the closing markup, so the XML cannot be
            // parsed.
            truncated = truncated.Substring(0, truncated.Length - 10);
            File.WriteAllText(file, truncated);
            // The second domain shares this domain's setup, so it loads the same assemblies from
            // the same folder.
            var domain = AppDomain.CreateDomain("second-proxy", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The lambda captures nothing, so its delegate can cross into the other domain.
                var error = Record.Exception(() => domain.DoCallBack(() => new Container().AddDefaultModules()));

                // Unchanged content means startup did not overwrite or repair the unreadable file.
                Assert.Equal(truncated, File.ReadAllText(file));
                Assert.NotNull(error);
            }
            finally
            {
                AppDomain.Unload(domain);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", proxyHome);
                ConfigHome.Delete(home);
            }
        }

        /// <summary>A plug-in as the cloud serves one: exports IMefPlugin by convention and posts its domain and work id.</summary>
        private static byte[] CompileEchoPlugin()
        {
            // A unique name keeps parallel or repeated runs from clashing on the temp file. The
            // file is deleted once its bytes are read.
            var output = Path.Combine(Path.GetTempPath(), "Sample.EchoPlugin." + Guid.NewGuid().ToString("N") + ".dll");
            var source = "namespace Sample { public class EchoPlugin : IXVEVO.Fms.Common.MefContract.IMefPlugin {"
                + " public void Initialize() { } public void Shutdown() { }"
                + " public string Run(System.Collections.ObjectModel.Collection<IXVEVO.Fms.Common.MefContract.DataValues> p, IXVEVO.Fms.Common.Api.Proxy.IPostPluginsResults r, System.Uri u) {"
                + " var text = System.AppDomain.CurrentDomain.FriendlyName + \": WorkId=\" + System.Linq.Enumerable.First(p, v => v.Key == \"WorkId\").Value;"
                + " r.PutPluginsUpdateInfo(u, new IXVEVO.Fms.Common.Api.Proxy.PluginsUpdateInfo { PercentComplete = 100, PluginsResultContent = text }); return text; } } }";
            // The contract assemblies are referenced from the locations loaded here, so the
            // plug-in binds to the same types the Proxy uses.
            var references = new[] { "System.dll", "System.Core.dll", typeof(IXVEVO.Fms.Common.MefContract.IMefPlugin).Assembly.Location, typeof(IXVEVO.Fms.Common.Api.Proxy.IPostPluginsResults).Assembly.Location, typeof(IXVEVO.Fms.Common.Http.IHttpWebResponseWrapper).Assembly.Location };
            using (var compiler = new Microsoft.CSharp.CSharpCodeProvider())
            {
                var result = compiler.CompileAssemblyFromSource(new System.CodeDom.Compiler.CompilerParameters(references, output), source);
                // Every compiler error is joined into the failure message.
                Assert.False(result.Errors.HasErrors, string.Join("; ", result.Errors.Cast<System.CodeDom.Compiler.CompilerError>()));
            }

            var bytes = File.ReadAllBytes(output);
            File.Delete(output);
            return bytes;
        }

        /// <summary>
        /// Points the Proxy's data folder at a new temporary folder whose config names the cloud stand-in and its
        /// registration key, runs the stand-ins and starts the Proxy; waits until it is logged on to XMPP.
        /// </summary>
        public sealed class ProxyFixture : IDisposable
        {
            private const string RegistrationKey = "proxy-test-key";
            private readonly string home;
            private readonly Process printer;
            private readonly Container container = new Container();
            private readonly ICloudProxy cloudProxy;

            public ProxyFixture()
            {
                var cloudPort = ConfigHome.FreePort();
                this.home = ConfigHome.Create(false, "FmsLocation", "http://127.0.0.1:" + cloudPort + "/", "RegistrationKey", RegistrationKey);

                // Under Mono the code takes plug-ins unsigned when this file stands beside its config.
                File.WriteAllText(Path.Combine(this.home, "IXVEVO", "JAMC", "config", "NoSigs.txt.hpc"), string.Empty);

                this.Cloud = new CloudServer.CloudService(cloudPort, RegistrationKey, null);
                this.Cloud.Start();
                // XMPP runs on a second free port, separate from REST.
                this.Cloud.StartXmpp(ConfigHome.FreePort());

                var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Printer.exe");
                bool mono = Type.GetType("Mono.Runtime") != null;
                // Under Mono the exe is run through "mono" with its path quoted. The port is the
                // only argument.
                this.printer = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : string.Empty) + ConfigHome.FreePort())
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                });
                // This read blocks until the printer writes its first line. The address is the
                // text after the last space, so a line "listening at A" gives "A".
                var ready = this.printer.StandardOutput.ReadLine();
                this.PrinterAddress = ready.Substring(ready.LastIndexOf(' ') + 1);

                // Modules must be added before the resolve, or ICloudProxy has no registration.
                this.container.AddDefaultModules();
                this.cloudProxy = (ICloudProxy)this.container.Resolve(typeof(ICloudProxy));
                this.cloudProxy.Start();
                // The fixture fails at construction if no logon comes within the wait.
                Assert.True(this.WaitForXmppLogOn(), "the Proxy did not log on to XMPP");
            }

            public CloudServer.CloudService Cloud { get; }

            public string PrinterAddress { get; }

            public JToken Tester(string method, string path, string body)
            {
                using (var client = new WebClient())
                {
                    var address = this.Cloud.BaseAddress + path;
                    // GET sends no body; any other method uploads the body.
                    var answer = method == "GET" ? client.DownloadString(address) : client.UploadString(address, method, body);
                    // An empty answer gives null instead of a parse error.
                    return answer.Length == 0 ? null : JToken.Parse(answer);
                }
            }

            public bool WaitForXmppLogOn()
            {
                return this.WaitFor(() => this.Tester("GET", "Tester/Xmpp", null).Any(s => (string)s["Jid"] != null));
            }

            public bool WaitFor(Func<bool> condition)
            {
                // 300 tries with 100 ms sleeps is about 30 s, plus the time each condition check
                // takes.
                for (var wait = 0; wait < 300; wait++)
                {
                    if (condition())
                    {
                        return true;
                    }

                    Thread.Sleep(100);
                }

                return false;
            }

            public void Dispose()
            {
                // The Proxy is stopped while the cloud and printer it talks to still answer. The
                // data folder is deleted last, after nothing uses it.
                this.cloudProxy.Stop();
                this.container.Dispose();
                this.printer.Kill();
                this.printer.Dispose();
                this.Cloud.Dispose();
                Directory.Delete(this.home, true);
            }
        }
    }
}
