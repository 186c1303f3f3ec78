// Stand-in for the MatriX XMPP library: XMPP elements as XElements with typed subclasses.
namespace Matrix.Xml
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    public class XmppXElement : XElement
    {
        private static readonly Dictionary<XName, Func<XmppXElement>> Types = new Dictionary<XName, Func<XmppXElement>>
        {
            { "{jabber:client}iq", () => new Matrix.Xmpp.Client.Iq() },
            { "{jabber:client}presence", () => new Matrix.Xmpp.Client.Presence() },
            { "{jabber:client}message", () => new Matrix.Xmpp.Client.Message() },
            { "{http://jabber.org/protocol/ibb}open", () => new Matrix.Xmpp.IBB.Open() },
            { "{http://jabber.org/protocol/ibb}data", () => new Matrix.Xmpp.IBB.Data() },
            { "{http://jabber.org/protocol/ibb}close", () => new Matrix.Xmpp.IBB.Close() },
        };

        public XmppXElement(XNamespace ns, string localName)
            : base(ns + localName)
        {
        }

        /// <summary>The typed form of an element read from the wire (plain XmppXElement for unknown names).</summary>
        public static XmppXElement From(XElement element)
        {
            if (element == null || element is XmppXElement)
            {
                return (XmppXElement)element;
            }

            var typed = Types.TryGetValue(element.Name, out var create) ? create() : new XmppXElement(element.Name.Namespace, element.Name.LocalName);
            typed.ReplaceAll(element.Attributes().Where(a => !a.IsNamespaceDeclaration), element.Nodes().Select(n => n is XElement e ? From(e) : n));
            return typed;
        }

        public T Element<T>() where T : XmppXElement, new()
        {
            var name = new T().Name;
            return this.Elements(name).FirstOrDefault() as T;
        }

        protected string GetAttributeValue(string name) => (string)this.Attribute(name);

        protected void SetAttributeValue(string name, object value) => this.SetAttributeValue((XName)name, value);

        public override string ToString() => this.ToString(SaveOptions.DisableFormatting);
    }
}
