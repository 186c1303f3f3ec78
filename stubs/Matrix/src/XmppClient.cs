// Stand-in for the MatriX XMPP library: the client connection. Open connects over TCP to Hostname:Port, opens the
// stream for XmppDomain, logs in with SASL PLAIN, binds Resource, sends presence and then reads stanzas on its own
// thread: iq, presence and message events, replies to pings, the roster, and a whitespace keep-alive. STARTTLS and
// BOSH are not offered by this stand-in: a server that requires TLS, or a BOSH transport, ends in OnError.
namespace Matrix.Xmpp.Client
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Xml.Linq;
    using Matrix.Net;
    using Matrix.Net.Proxy;
    using Matrix.Xml;
    using Matrix.Xmpp.Roster;
    using Matrix.Xmpp.Sasl;

    public class IqEventArgs : EventArgs
    {
        public IqEventArgs(Iq iq)
        {
            this.Iq = iq;
        }

        public Iq Iq { get; }

        public object State { get; set; }
    }

    public class PresenceEventArgs : EventArgs
    {
        public PresenceEventArgs(Presence presence)
        {
            this.Presence = presence;
        }

        public Presence Presence { get; }
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(Message message)
        {
            this.Message = message;
        }

        public Message Message { get; }
    }

    public class JidEventArgs : EventArgs
    {
        public JidEventArgs(Jid jid)
        {
            this.Jid = jid;
        }

        public Jid Jid { get; }
    }

    public class StreamErrorEventArgs : EventArgs
    {
        public StreamErrorEventArgs(XElement error)
        {
            this.Error = error;
        }

        public XElement Error { get; }
    }

    /// <summary>Sends iqs and hands each result or error with the same id to the callback given for it.</summary>
    public class IqFilter
    {
        private readonly XmppClient client;

        public IqFilter(XmppClient client)
        {
            this.client = client;
        }

        public void SendIq(Iq iq, EventHandler<IqEventArgs> callback, object state)
        {
            if (iq.Id == null)
            {
                iq.GenerateId();
            }

            this.client.AddIqCallback(iq.Id, callback, state);
            this.client.Send(iq);
        }
    }

    public class XmppClient
    {
        private const string SaslNs = "urn:ietf:params:xml:ns:xmpp-sasl";
        private readonly Dictionary<string, Tuple<EventHandler<IqEventArgs>, object>> iqCallbacks = new Dictionary<string, Tuple<EventHandler<IqEventArgs>, object>>();
        private readonly object writeLock = new object();
        private TcpClient tcp;
        private Stream stream;
        private Timer keepAlive;
        private volatile bool closing;

        public event EventHandler<SaslEventArgs> OnAuthError;

        public event EventHandler<Matrix.EventArgs> OnClose;

        public event EventHandler<ExceptionEventArgs> OnError;

        public event EventHandler<TextEventArgs> OnReceiveXml;

        public event EventHandler<TextEventArgs> OnSendXml;

        public event EventHandler<StreamErrorEventArgs> OnStreamError;

        /// <summary>
        /// Never raised in this stub, which has no TLS. In MatriX it is raised during the TLS
        /// handshake so the handler can accept or reject the server certificate.
        /// </summary>
        public event EventHandler<CertificateEventArgs> OnValidateCertificate;

        public event EventHandler<ExceptionEventArgs> OnXmlError;

        public event EventHandler<JidEventArgs> OnBind;

        public event EventHandler<IqEventArgs> OnBindError;

        public event EventHandler<IqEventArgs> OnIq;

        public event EventHandler<MessageEventArgs> OnMessage;

        public event EventHandler<PresenceEventArgs> OnPresence;

        public event EventHandler<RosterEventArgs> OnRosterItem;

        public bool AutoRoster { get; set; }

        public bool AutoReplyToPing { get; set; }

        public bool AutoInvoke { get; set; }

        public Transport Transport { get; set; }

        public Uri Uri { get; set; }

        public string Hostname { get; set; }

        public string Password { get; set; }

        public int Port { get; set; } = 5222;

        public string ProxyHostname { get; set; }

        public string ProxyPass { get; set; }

        public int ProxyPort { get; set; }

        public ProxyType ProxyType { get; set; }

        public string ProxyUser { get; set; }

        /// <summary>
        /// This stub never reads RegisterNewAccount and always logs in to an existing account. In
        /// MatriX, setting it registers the account in-band before logging in.
        /// </summary>
        public bool RegisterNewAccount { get; set; }

        /// <summary>
        /// This stub never reads ResolveSrvRecords, Uri or the proxy settings and always dials
        /// Hostname and Port directly. In MatriX, ResolveSrvRecords finds the host through DNS SRV
        /// records, and the proxy settings send the connection through that proxy.
        /// </summary>
        public bool ResolveSrvRecords { get; set; }

        public string Resource { get; set; }

        public bool StartTls { get; set; }

        public string Username { get; set; }

        public string XmppDomain { get; set; }

        public int KeepAliveInterval { get; set; }

        /// <summary>True from the resource bind until the stream closes.</summary>
        public bool StreamActive { get; private set; }

        /// <summary>Starts connecting and logging in on a thread of its own; the events tell how it went.</summary>
        public void Open()
        {
            this.closing = false;
            new Thread(this.Run) { IsBackground = true, Name = "XmppClient" }.Start();
        }

        public void Close()
        {
            if (this.closing)
            {
                return;
            }

            this.closing = true;
            try
            {
                this.Write("</stream:stream>");
            }
            catch (Exception)
            {
            }

            this.tcp?.Close();
        }

        public void Send(XmppXElement element)
        {
            this.Write(element.ToString());
        }

        internal void AddIqCallback(string id, EventHandler<IqEventArgs> callback, object state)
        {
            lock (this.iqCallbacks)
            {
                this.iqCallbacks[id] = Tuple.Create(callback, state);
            }
        }

        private void Run()
        {
            var opened = false;
            try
            {
                if (this.Transport == Transport.Bosh)
                {
                    throw new NotSupportedException("BOSH is not supported by this stand-in");
                }

                this.tcp = new TcpClient(this.Hostname, this.Port);
                this.stream = this.tcp.GetStream();
                opened = true;
                var reader = new XmppStreamReader(this.stream);
                this.OpenStream(reader);
                var features = this.Read(reader);
                if (features.Element(XName.Get("starttls", "urn:ietf:params:xml:ns:xmpp-tls"))?.Element(XName.Get("required", "urn:ietf:params:xml:ns:xmpp-tls")) != null)
                {
                    throw new NotSupportedException("the server requires STARTTLS, which this stand-in does not offer");
                }

                var credentials = Encoding.UTF8.GetBytes("\0" + this.Username + "\0" + this.Password);
                this.Write("<auth xmlns='" + SaslNs + "' mechanism='PLAIN'>" + Convert.ToBase64String(credentials) + "</auth>");
                var answer = this.Read(reader);
                if (answer.Name.LocalName != "success")
                {
                    this.OnAuthError?.Invoke(this, new SaslEventArgs(answer));
                    this.ReadStanzas(reader);
                    return;
                }

                this.OpenStream(reader);
                this.Read(reader);
                var bind = new Iq(IqType.set);
                bind.GenerateId();
                bind.Add(new XElement(XName.Get("bind", "urn:ietf:params:xml:ns:xmpp-bind"), new XElement(XName.Get("resource", "urn:ietf:params:xml:ns:xmpp-bind"), this.Resource)));
                this.Send(bind);
                var bound = (Iq)XmppXElement.From(this.Read(reader));
                if (bound.Type != IqType.result)
                {
                    this.OnBindError?.Invoke(this, new IqEventArgs(bound));
                    this.ReadStanzas(reader);
                    return;
                }

                this.Write("<presence/>");
                if (this.AutoRoster)
                {
                    var roster = new Iq(IqType.get);
                    roster.GenerateId();
                    roster.Add(new XElement(XName.Get("query", "jabber:iq:roster")));
                    this.Send(roster);
                }

                if (this.KeepAliveInterval > 0)
                {
                    var period = TimeSpan.FromSeconds(this.KeepAliveInterval);
                    this.keepAlive = new Timer(_ => this.TryWrite(" "), null, period, period);
                }

                this.StreamActive = true;
                var jid = bound.Descendants(XName.Get("jid", "urn:ietf:params:xml:ns:xmpp-bind"));
                this.OnBind?.Invoke(this, new JidEventArgs(new Jid(jid.FirstOrDefault()?.Value)));
                this.ReadStanzas(reader);
            }
            catch (System.Xml.XmlException ex)
            {
                this.OnXmlError?.Invoke(this, new ExceptionEventArgs(ex));
            }
            catch (Exception ex) when (!this.closing)
            {
                this.OnError?.Invoke(this, new ExceptionEventArgs(ex));
            }
            catch (Exception)
            {
            }
            finally
            {
                this.StreamActive = false;
                this.keepAlive?.Dispose();
                this.tcp?.Close();
                if (opened)
                {
                    this.OnClose?.Invoke(this, new Matrix.EventArgs());
                }
            }
        }

        private void ReadStanzas(XmppStreamReader reader)
        {
            XElement element;
            while ((element = this.Read(reader, false)) != null)
            {
                var stanza = XmppXElement.From(element);
                if (stanza is Iq iq)
                {
                    this.Dispatch(iq);
                }
                else if (stanza is Presence presence)
                {
                    this.OnPresence?.Invoke(this, new PresenceEventArgs(presence));
                }
                else if (stanza is Message message)
                {
                    this.OnMessage?.Invoke(this, new MessageEventArgs(message));
                }
                else if (stanza.Name.LocalName == "error")
                {
                    this.OnStreamError?.Invoke(this, new StreamErrorEventArgs(stanza));
                    break;
                }
            }
        }

        private void Dispatch(Iq iq)
        {
            if (iq.Type == IqType.get && this.AutoReplyToPing && iq.Query is Matrix.Xmpp.Ping.Ping)
            {
                this.Send(new Iq(IqType.result) { Id = iq.Id, To = iq.From });
                return;
            }

            if (iq.Type == IqType.result && iq.Query?.Name == XName.Get("query", "jabber:iq:roster"))
            {
                foreach (var item in iq.Query.Elements(XName.Get("item", "jabber:iq:roster")))
                {
                    this.OnRosterItem?.Invoke(this, new RosterEventArgs(new RosterItem { Jid = new Jid((string)item.Attribute("jid")) }));
                }
            }

            Tuple<EventHandler<IqEventArgs>, object> callback = null;
            if ((iq.Type == IqType.result || iq.Type == IqType.error) && iq.Id != null)
            {
                lock (this.iqCallbacks)
                {
                    if (this.iqCallbacks.TryGetValue(iq.Id, out callback))
                    {
                        this.iqCallbacks.Remove(iq.Id);
                    }
                }
            }

            this.OnIq?.Invoke(this, new IqEventArgs(iq));
            callback?.Item1?.Invoke(this, new IqEventArgs(iq) { State = callback.Item2 });
        }

        private void OpenStream(XmppStreamReader reader)
        {
            this.Write("<?xml version='1.0'?><stream:stream to='" + this.XmppDomain + "' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>");
            var header = this.Read(reader);
            if (header.Name.LocalName != "stream")
            {
                throw new System.Xml.XmlException("no stream header: " + header);
            }
        }

        private XElement Read(XmppStreamReader reader, bool required = true)
        {
            var element = reader.Next();
            if (element == null)
            {
                if (required)
                {
                    throw new IOException("the server closed the stream");
                }

                return null;
            }

            this.OnReceiveXml?.Invoke(this, new TextEventArgs(element.ToString(SaveOptions.DisableFormatting)));
            return element;
        }

        private void TryWrite(string text)
        {
            try
            {
                this.Write(text);
            }
            catch (Exception)
            {
            }
        }

        private void Write(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            lock (this.writeLock)
            {
                this.stream.Write(bytes, 0, bytes.Length);
            }

            if (text.Trim().Length > 0)
            {
                this.OnSendXml?.Invoke(this, new TextEventArgs(text));
            }
        }
    }
}

namespace Matrix.Xmpp.Sasl
{
    using System.Xml.Linq;

    public class SaslEventArgs : EventArgs
    {
        public SaslEventArgs(XElement failure)
        {
            this.Failure = failure;
        }

        public XElement Failure { get; }
    }
}

namespace Matrix.Xmpp.Roster
{
    public class RosterItem
    {
        public Jid Jid { get; set; }
    }

    public class RosterEventArgs : EventArgs
    {
        public RosterEventArgs(RosterItem item)
        {
            this.RosterItem = item;
        }

        public RosterItem RosterItem { get; }
    }
}
