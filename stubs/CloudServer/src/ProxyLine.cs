// Stand-in for the cloud service, the Proxy line's side (034 -> 024 CloudProxy, 033 ServerRestComm): the XMPP
// settings, contacts, device model names, unregistration, diagnosis results, plug-in manifest and files, and the
// progress the Proxy puts to the URIs a request named; and the tester's routes: POST /Tester/Xmpp/Ibb sends the
// body (a raw HTTP request) to the logged-in Proxy over XMPP and answers its reply, POST /Tester/Xmpp/Drop closes the
// XMPP sessions, GET /Tester/Xmpp lists them, POST /Tester/Plugins/Manifest sets the plug-in manifest (a JSON array),
// GET /Tester/Proxy/Updates lists what the Proxy put to the update URIs.
namespace CloudServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;
    using Newtonsoft.Json.Linq;

    public sealed partial class CloudService
    {
        private readonly List<JObject> proxyUpdates = new List<JObject>();
        private JArray pluginManifest = new JArray();
        private XmppServer xmpp;
        private int xmppPort;

        /// <summary>Starts the XMPP listener on 127.0.0.1:port; the XMPP settings name it.</summary>
        public void StartXmpp(int port)
        {
            this.xmppPort = port;
            this.xmpp = new XmppServer(port, this.AuthenticateXmpp);
            this.xmpp.Start();
        }

        private bool AuthenticateXmpp(string user, string password)
        {
            lock (registrations)
            {
                Registration registration;
                return registrations.TryGetValue(user, out registration) && Convert.ToBase64String(registration.AuthenticationKey) == password;
            }
        }

        private bool RouteProxyTester(ReceivedRequest record, out object answer, out int status)
        {
            answer = null;
            status = 200;
            switch ((record.Method + " " + record.Path.TrimEnd('/')).ToUpperInvariant())
            {
                case "POST /TESTER/XMPP/IBB":
                    var session = this.xmpp?.Sessions.FirstOrDefault(s => s.Jid != null);
                    if (session == null)
                    {
                        status = 409;
                        answer = new { Message = "no Proxy is logged on to XMPP" };
                        return true;
                    }

                    var request = record.Body.Replace("\r\n", "\n").Replace("\n", "\r\n");
                    var reply = session.SendIbb(Encoding.UTF8.GetBytes(request), TimeSpan.FromSeconds(60));
                    answer = new { Jid = session.Jid, Reply = Encoding.UTF8.GetString(reply) };
                    return true;
                case "POST /TESTER/XMPP/DROP":
                    answer = new { Dropped = this.xmpp == null ? 0 : this.xmpp.Drop() };
                    return true;
                case "GET /TESTER/XMPP":
                    answer = (this.xmpp == null ? new XmppSession[0] : this.xmpp.Sessions).Select(s => new { s.Jid, s.Online, s.Pings }).ToArray();
                    return true;
                case "POST /TESTER/PLUGINS/MANIFEST":
                    this.pluginManifest = JArray.Parse(record.Body);
                    status = 204;
                    return true;
                case "GET /TESTER/PROXY/UPDATES":
                    lock (this.proxyUpdates)
                    {
                        answer = this.proxyUpdates.ToArray();
                    }

                    return true;
                default:
                    return false;
            }
        }

        private bool RouteProxy(ReceivedRequest record, Registration registration, out object answer, out int status)
        {
            answer = null;
            status = 200;
            var route = (record.Method + " " + record.Path.TrimEnd('/')).ToUpperInvariant();
            switch (route)
            {
                case "GET /PROXYAPI/PROXIES/XMPPCONFIG":
                    answer = new
                    {
                        ServerHostname = "127.0.0.1",
                        JabberIDs = new { XmppUserName = record.ConnectorGuid + "@" + XmppServer.Domain },
                        TcpPorts = new[] { new { Value = this.xmppPort.ToString() } },
                        WhiteSpaceInterval = "30",
                        InitialXmppBackOffLimit = "1",
                        MaxXmppBackOffLimit = "2"
                    };
                    return true;
                case "GET /PROXYAPI/PROXIES/CONTACTINFO":
                    answer = new { Contact = new object[0] };
                    return true;
                case "GET /PROXYAPI/DEVICEMODELNAMES":
                    answer = new string[0];
                    return true;
                case "DELETE /PROXYAPI/PROXIES":
                    lock (registrations)
                    {
                        registrations.Remove(record.ConnectorGuid);
                    }

                    status = 204;
                    return true;
                case "GET /PROXYAPI/PLUGINS/MANIFEST":
                    answer = this.pluginManifest;
                    return true;
            }

            if ((route.StartsWith("PUT /PROXYAPI/PROXIES/", StringComparison.Ordinal) && route.EndsWith("/DIAGNOSTICRESULTS", StringComparison.Ordinal)
                || route.StartsWith("PUT /PROXYAPI/UPDATES/", StringComparison.Ordinal)))
            {
                lock (this.proxyUpdates)
                {
                    this.proxyUpdates.Add(new JObject { ["Path"] = record.Path, ["Body"] = JToken.Parse(record.Body) });
                }

                status = 204;
                return true;
            }

            return false;
        }

        /// <summary>Serves GET /ProxyAPI/Plugins/Files/name from the files put under /Tester/Files/.</summary>
        private bool AnswerPluginFile(HttpListenerContext context)
        {
            const string PluginFilesPath = "/ProxyAPI/Plugins/Files/";
            var path = context.Request.Url.AbsolutePath;
            if (!path.StartsWith(PluginFilesPath, StringComparison.OrdinalIgnoreCase) || Authenticate(context.Request.Headers["Authorization"]) == null)
            {
                return false;
            }

            byte[] content;
            lock (files)
            {
                files.TryGetValue(Uri.UnescapeDataString(path.Substring(PluginFilesPath.Length)), out content);
            }

            context.Response.StatusCode = content == null ? 404 : 200;
            if (content != null)
            {
                context.Response.OutputStream.Write(content, 0, content.Length);
            }

            Keep(new ReceivedRequest { Method = context.Request.HttpMethod, Path = path, Status = context.Response.StatusCode });
            context.Response.Close();
            return true;
        }
    }
}
