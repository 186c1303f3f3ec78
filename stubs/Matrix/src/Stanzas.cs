// Stand-in for the MatriX XMPP library: the stanzas and payloads that 008 sends and reads.
namespace Matrix.Xmpp
{
    public enum IqType
    {
        get,
        set,
        result,
        error
    }

    public enum PresenceType
    {
        available,
        unavailable,
        subscribe,
        subscribed,
        unsubscribe,
        unsubscribed,
        probe,
        error
    }

    public enum StanzaType
    {
        None,
        Iq,
        Message
    }
}

namespace Matrix.Xmpp.Base
{
    public enum ErrorCondition
    {
        BadRequest,
        FeatureNotImplemented,
        ItemNotFound,
        NotAuthorized,
        RecipientUnavailable,
        ServiceUnavailable
    }
}

namespace Matrix.Xmpp.Client
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Xml.Linq;
    using Matrix.Xml;
    using Matrix.Xmpp.Base;

    public abstract class Stanza : XmppXElement
    {
        private static long counter;

        protected Stanza(string localName)
            : base("jabber:client", localName)
        {
        }

        public string Id
        {
            get => this.GetAttributeValue("id");
            set => this.SetAttributeValue("id", value);
        }

        public Jid To
        {
            get => this.GetAttributeValue("to") == null ? null : new Jid(this.GetAttributeValue("to"));
            set => this.SetAttributeValue("to", value?.ToString());
        }

        public Jid From
        {
            get => this.GetAttributeValue("from") == null ? null : new Jid(this.GetAttributeValue("from"));
            set => this.SetAttributeValue("from", value?.ToString());
        }

        public void GenerateId()
        {
            this.Id = "MX_" + Interlocked.Increment(ref counter);
        }
    }

    public class Iq : Stanza
    {
        public Iq()
            : base("iq")
        {
        }

        public Iq(IqType type)
            : this()
        {
            this.Type = type;
        }

        public IqType Type
        {
            get => (IqType)Enum.Parse(typeof(IqType), this.GetAttributeValue("type") ?? "get");
            set => this.SetAttributeValue("type", value.ToString());
        }

        /// <summary>The payload: the first child other than an error.</summary>
        public XmppXElement Query
        {
            get => this.Elements().FirstOrDefault(e => e.Name.LocalName != "error") as XmppXElement;
            set
            {
                this.Elements().Where(e => e.Name.LocalName != "error").Remove();
                this.AddFirst(value);
            }
        }

        public Error Error
        {
            get => this.Element<Error>();
            set
            {
                this.Elements(new Error().Name).Remove();
                this.Add(value);
            }
        }
    }

    public class PingIq : Iq
    {
        public PingIq(Jid to)
            : base(IqType.get)
        {
            this.To = to;
            this.GenerateId();
            this.Query = new Matrix.Xmpp.Ping.Ping();
        }
    }

    public class Error : XmppXElement
    {
        public Error()
            : base("jabber:client", "error")
        {
        }

        public Error(ErrorCondition condition)
            : this()
        {
            this.SetAttributeValue("type", "cancel");
            var name = Regex.Replace(condition.ToString(), "(?<=.)([A-Z])", "-$1").ToLowerInvariant();
            this.Add(new XmppXElement("urn:ietf:params:xml:ns:xmpp-stanzas", name));
        }
    }

    public class Presence : Stanza
    {
        public Presence()
            : base("presence")
        {
        }

        /// <summary>A presence without a type attribute is 'available'.</summary>
        public PresenceType Type
        {
            get => (PresenceType)Enum.Parse(typeof(PresenceType), this.GetAttributeValue("type") ?? "available");
            set => this.SetAttributeValue("type", value == PresenceType.available ? null : value.ToString());
        }
    }

    public class Message : Stanza
    {
        public Message()
            : base("message")
        {
        }
    }
}

namespace Matrix.Xmpp.Ping
{
    using Matrix.Xml;

    public class Ping : XmppXElement
    {
        public Ping()
            : base("urn:xmpp:ping", "ping")
        {
        }
    }
}

namespace Matrix.Xmpp.IBB
{
    using Matrix.Xml;

    public abstract class IbbElement : XmppXElement
    {
        protected IbbElement(string localName)
            : base("http://jabber.org/protocol/ibb", localName)
        {
        }

        public string Sid
        {
            get => this.GetAttributeValue("sid");
            set => this.SetAttributeValue("sid", value);
        }
    }

    public class Open : IbbElement
    {
        public Open()
            : base("open")
        {
        }

        public int BlockSize
        {
            get => int.TryParse(this.GetAttributeValue("block-size"), out var size) ? size : 0;
            set => this.SetAttributeValue("block-size", value);
        }

        /// <summary>How the data is carried; None writes no attribute (iq, the default).</summary>
        public StanzaType Stanza
        {
            get => this.GetAttributeValue("stanza") == "message" ? StanzaType.Message : StanzaType.Iq;
            set => this.SetAttributeValue("stanza", value == StanzaType.None ? null : value.ToString().ToLowerInvariant());
        }
    }

    public class Data : IbbElement
    {
        public Data()
            : base("data")
        {
        }

        public int Sequence
        {
            get => int.TryParse(this.GetAttributeValue("seq"), out var seq) ? seq : 0;
            set => this.SetAttributeValue("seq", value);
        }

        public new string Value
        {
            get => base.Value;
            set => base.Value = value;
        }
    }

    public class Close : IbbElement
    {
        public Close()
            : base("close")
        {
        }
    }
}
