// Stand-in for the MatriX XMPP library: the base types that 008 (IXVEVO.Fms.Common.Xmpplib) uses.
namespace Matrix
{
    using System;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>An XMPP address: user@server/resource.</summary>
    public class Jid
    {
        public Jid(string jid)
        {
            var text = jid ?? string.Empty;
            var slash = text.IndexOf('/');
            if (slash >= 0)
            {
                this.Resource = text.Substring(slash + 1);
                text = text.Substring(0, slash);
            }

            var at = text.IndexOf('@');
            this.User = at >= 0 ? text.Substring(0, at) : null;
            this.Server = at >= 0 ? text.Substring(at + 1) : text;
        }

        public string User { get; }

        public string Server { get; }

        public string Resource { get; }

        public string Bare => this.User == null ? this.Server : this.User + "@" + this.Server;

        public override string ToString() => this.Resource == null ? this.Bare : this.Bare + "/" + this.Resource;

        public static implicit operator string(Jid jid) => jid?.ToString();
    }

    public class EventArgs : System.EventArgs
    {
    }

    public class TextEventArgs : EventArgs
    {
        public TextEventArgs(string text)
        {
            this.Text = text;
        }

        public string Text { get; }
    }

    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        public Exception Exception { get; }
    }

    public class CertificateEventArgs : EventArgs
    {
        public X509Certificate Certificate { get; set; }

        public X509Chain Chain { get; set; }

        public SslPolicyErrors SslPolicyErrors { get; set; }

        public bool AcceptCertificate { get; set; }
    }

    public enum Transport
    {
        Socket,
        Bosh
    }
}

namespace Matrix.License
{
    /// <summary>The library's licence key holder: it keeps the key it is given.</summary>
    public static class LicenseManager
    {
        public static string License { get; private set; }

        public static void SetLicense(string license)
        {
            License = license;
        }
    }
}

namespace Matrix.Net.Proxy
{
    public enum ProxyType
    {
        None,
        HttpConnect
    }
}
