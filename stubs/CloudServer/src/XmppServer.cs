// Stand-in for the cloud's XMPP server (the Proxy line's side of the cloud stand-in): a plain XMPP server on
// 127.0.0.1 that takes the Proxy's stream, SASL PLAIN login (checked against the registrations of the REST side),
// resource bind, session, presence, roster and pings, and plays the cloud's end of in-band bytestreams: a tester's
// request goes to the logged-in Proxy as one IBB stream (open, data, close) and the Proxy's IBB stream back is the
// reply. Drop closes every session so that the Proxy has to log on again.
namespace CloudServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Xml.Linq;
    using Matrix.Net;

    public sealed class XmppServer
    {
        public const string Domain = "127.0.0.1";
        public const string CloudJid = "cloud@" + Domain + "/fms";
        private const string IbbNs = "http://jabber.org/protocol/ibb";
        private readonly TcpListener listener;
        private readonly Func<string, string, bool> authenticate;
        private readonly List<XmppSession> sessions = new List<XmppSession>();

        public XmppServer(int port, Func<string, string, bool> authenticate)
        {
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.authenticate = authenticate;
        }

        public IList<XmppSession> Sessions
        {
            get
            {
                lock (this.sessions)
                {
                    return this.sessions.ToArray();
                }
            }
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = this.listener.AcceptTcpClient();
                    var session = new XmppSession(client, this.authenticate);
                    lock (this.sessions)
                    {
                        this.sessions.Add(session);
                    }

                    new Thread(() =>
                    {
                        session.Run();
                        lock (this.sessions)
                        {
                            this.sessions.Remove(session);
                        }
                    }) { IsBackground = true, Name = "XmppSession" }.Start();
                }
            }) { IsBackground = true, Name = "XmppServer" }.Start();
        }

        /// <summary>Closes every session's connection; gives how many were open.</summary>
        public int Drop()
        {
            XmppSession[] open;
            lock (this.sessions)
            {
                open = this.sessions.ToArray();
                this.sessions.Clear();
            }

            foreach (var session in open)
            {
                session.Close();
            }

            return open.Length;
        }
    }

    public sealed class XmppSession
    {
        private const string SaslNs = "urn:ietf:params:xml:ns:xmpp-sasl";
        private const string BindNs = "urn:ietf:params:xml:ns:xmpp-bind";
        private const string IbbNs = "http://jabber.org/protocol/ibb";
        private readonly TcpClient client;
        private readonly Stream stream;
        private readonly Func<string, string, bool> authenticate;
        private readonly Dictionary<string, Action<XElement>> waiting = new Dictionary<string, Action<XElement>>();
        private readonly Dictionary<string, MemoryStream> incoming = new Dictionary<string, MemoryStream>();
        private readonly Dictionary<string, byte[]> completed = new Dictionary<string, byte[]>();
        private int nextId;

        public XmppSession(TcpClient client, Func<string, string, bool> authenticate)
        {
            this.client = client;
            this.stream = client.GetStream();
            this.authenticate = authenticate;
        }

        public string Jid { get; private set; }

        public bool Online { get; private set; }

        public int Pings { get; private set; }

        public void Run()
        {
            try
            {
                var reader = new XmppStreamReader(this.stream);
                reader.Next();
                this.OpenStream("<mechanisms xmlns='" + SaslNs + "'><mechanism>PLAIN</mechanism></mechanisms>");
                var auth = reader.Next();
                var parts = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Value)).Split('\0');
                if (auth.Name.LocalName != "auth" || parts.Length != 3 || !this.authenticate(parts[1], parts[2]))
                {
                    this.Write("<failure xmlns='" + SaslNs + "'><not-authorized/></failure>");
                    Console.WriteLine("XMPP login refused for " + (parts.Length > 1 ? parts[1] : "?"));
                    while (reader.Next() != null)
                    {
                    }

                    return;
                }

                this.Write("<success xmlns='" + SaslNs + "'/>");
                reader.Next();
                this.OpenStream("<bind xmlns='" + BindNs + "'/><session xmlns='urn:ietf:params:xml:ns:xmpp-session'/>");
                XElement stanza;
                while ((stanza = reader.Next()) != null)
                {
                    this.Handle(stanza, parts[1]);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("XMPP session ended: " + ex.Message);
            }
            finally
            {
                Console.WriteLine("XMPP session closed: " + this.Jid);
                this.client.Close();
            }
        }

        public void Close()
        {
            this.client.Close();
        }

        /// <summary>
        /// Sends the payload to the Proxy as one IBB stream, framed as the Proxy frames its messages (two reserved
        /// bytes, the 90-byte message id in UTF-16, the data), and waits for the Proxy's IBB stream that answers it.
        /// </summary>
        public byte[] SendIbb(byte[] payload, TimeSpan timeout)
        {
            var messageId = "xmpp-ibb-" + Guid.NewGuid();
            var framed = new byte[2].Concat(Encoding.Unicode.GetBytes(messageId)).Concat(payload).ToArray();
            var sid = Guid.NewGuid().ToString();
            this.Call("<open xmlns='" + IbbNs + "' sid='" + sid + "' block-size='4096'/>", timeout);
            for (int offset = 0, seq = 0; offset < framed.Length; offset += 4096, seq++)
            {
                var block = Convert.ToBase64String(framed, offset, Math.Min(4096, framed.Length - offset));
                this.Call("<data xmlns='" + IbbNs + "' sid='" + sid + "' seq='" + seq + "'>" + block + "</data>", timeout);
            }

            this.Call("<close xmlns='" + IbbNs + "' sid='" + sid + "'/>", timeout);
            var deadline = DateTime.UtcNow + timeout;
            lock (this.completed)
            {
                while (true)
                {
                    var reply = this.completed.Values.FirstOrDefault(r => r.Length >= 92 && Encoding.Unicode.GetString(r, 2, 90) == messageId);
                    if (reply != null)
                    {
                        return reply.Skip(92).ToArray();
                    }

                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(this.completed, left))
                    {
                        throw new TimeoutException("the Proxy did not answer over IBB");
                    }
                }
            }
        }

        private void Handle(XElement stanza, string user)
        {
            var id = (string)stanza.Attribute("id");
            var type = (string)stanza.Attribute("type");
            var payload = stanza.Elements().FirstOrDefault();
            if (stanza.Name.LocalName == "presence")
            {
                this.Online = type != "unavailable";
                return;
            }

            if (stanza.Name.LocalName != "iq")
            {
                return;
            }

            if (type == "result" || type == "error")
            {
                Action<XElement> done;
                lock (this.waiting)
                {
                    if (this.waiting.TryGetValue(id ?? string.Empty, out done))
                    {
                        this.waiting.Remove(id);
                    }
                }

                done?.Invoke(stanza);
                return;
            }

            var answer = string.Empty;
            switch (payload?.Name.LocalName)
            {
                case "bind":
                    this.Jid = user + "@" + XmppServer.Domain + "/" + ((string)payload.Element(XName.Get("resource", BindNs)) ?? "proxy");
                    Console.WriteLine("XMPP session bound: " + this.Jid);
                    answer = "<bind xmlns='" + BindNs + "'><jid>" + this.Jid + "</jid></bind>";
                    break;
                case "ping":
                    this.Pings++;
                    Console.WriteLine("XMPP ping from " + this.Jid);
                    break;
                case "query":
                    answer = "<query xmlns='jabber:iq:roster'/>";
                    break;
                case "open":
                    lock (this.incoming)
                    {
                        this.incoming[(string)payload.Attribute("sid")] = new MemoryStream();
                    }

                    break;
                case "data":
                    lock (this.incoming)
                    {
                        var bytes = Convert.FromBase64String(payload.Value);
                        this.incoming[(string)payload.Attribute("sid")].Write(bytes, 0, bytes.Length);
                    }

                    break;
                case "close":
                    MemoryStream received;
                    lock (this.incoming)
                    {
                        received = this.incoming[(string)payload.Attribute("sid")];
                        this.incoming.Remove((string)payload.Attribute("sid"));
                    }

                    lock (this.completed)
                    {
                        this.completed[(string)payload.Attribute("sid")] = received.ToArray();
                        Monitor.PulseAll(this.completed);
                    }

                    break;
                case "session":
                    break;
                default:
                    this.Write("<iq type='error' id='" + id + "'><error type='cancel'><feature-not-implemented xmlns='urn:ietf:params:xml:ns:xmpp-stanzas'/></error></iq>");
                    return;
            }

            this.Write("<iq type='result' id='" + id + "' from='" + XmppServer.Domain + "'>" + answer + "</iq>");
        }

        private void Call(string payload, TimeSpan timeout)
        {
            var id = "cloud" + Interlocked.Increment(ref this.nextId);
            XElement answer = null;
            using (var answered = new ManualResetEventSlim())
            {
                lock (this.waiting)
                {
                    this.waiting[id] = reply => { answer = reply; answered.Set(); };
                }

                this.Write("<iq type='set' id='" + id + "' from='" + XmppServer.CloudJid + "' to='" + this.Jid + "'>" + payload + "</iq>");
                if (!answered.Wait(timeout))
                {
                    throw new TimeoutException("the Proxy did not answer iq " + id);
                }
            }

            if ((string)answer.Attribute("type") != "result")
            {
                throw new InvalidOperationException("the Proxy refused the IBB stream: " + answer);
            }
        }

        private void OpenStream(string features)
        {
            this.Write("<?xml version='1.0'?><stream:stream xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' from='" + XmppServer.Domain + "' id='" + Guid.NewGuid().ToString("N") + "' version='1.0'><stream:features>" + features + "</stream:features>");
        }

        private void Write(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            lock (this.stream)
            {
                this.stream.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
