/*
 * Troubleshoots how an XMPP session can reach its server, writing every finding to the debug trace
 * rather than returning it. XmppSessionData.Create snapshots the session's host, one port and, if
 * the web proxy applies to that host and port, the proxy host, port and credentials.
 * CheckConnection parses each configured port, builds that snapshot, tries a direct TCP
 * connection, and when a proxy applies also sends an HTTP CONNECT through it, once without and, if
 * credentials exist, once with a Basic Proxy-Authorization header. Errors from individual checks
 * are traced and swallowed, except XmppLibException, which propagates to the caller.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Common.Xmpplib;

namespace IXVEVO.Fms.Proxy 
{
    /// <summary>
    /// Plain holder filled by Create; the proxy and credential fields are meaningful only when
    /// UseProxy and UseProxyCredentials are true.
    /// </summary>
    public class XmppSessionData
    {
        public string XmppHostName { get; set; }

        public int XmppPort { get; set; }

        public bool UseProxy { get; set; }

        public string ProxyHostName { get; set; }

        public int ProxyPort { get; set; }

        public bool UseProxyCredentials { get; set; }

        public string ProxyUserName { get; set; }

        public string ProxyPassword { get; set; }

        /// <summary>
        /// Starts from a no-proxy snapshot and switches to the proxy only when the web proxy
        /// neither bypasses the host nor returns a null proxy URI.
        /// </summary>
        public static XmppSessionData Create(IXmppSession xmppSession, int port)
        {
            Guard.ArgumentNotNull(xmppSession, "xmppSession");
            XmppSessionData result = new XmppSessionData();
            result.XmppHostName = xmppSession.HostName;
            result.XmppPort = port;
            result.UseProxy = false;
            result.UseProxyCredentials = false;
            IWebProxy proxy = xmppSession.WebProxy;
            if (proxy != null)
            {
                
                // The test URL exists only to ask the proxy about this host and port; the http
                // scheme is used whatever protocol the session actually speaks.
                Uri testUrl = new Uri(string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/", xmppSession.HostName, port));
                if (!proxy.IsBypassed(testUrl))
                {
                    Uri proxyUri = proxy.GetProxy(testUrl);
                    if (proxyUri != null)
                    {
                        result.UseProxy = true;
                        result.ProxyHostName = proxyUri.Host;
                        result.ProxyPort = proxyUri.Port;
                        // Credentials are taken only when the proxy holds a NetworkCredential; any
                        // other ICredentials type leaves UseProxyCredentials false.
                        NetworkCredential credentials = proxy.Credentials as NetworkCredential;
                        if (credentials != null)
                        {
                            result.UseProxyCredentials = true;
                            result.ProxyUserName = credentials.UserName;
                            result.ProxyPassword = credentials.Password;
                        }
                        else
                        {
                            result.UseProxyCredentials = false;
                            result.ProxyUserName = null;
                            result.ProxyPassword = null;
                        }
                    }
                }
            }

            return result;
        }
    }

    public static class XmppUtility
    {
        private static ITracer tracer = InstrumentationFactory.CreateTracer(typeof(XmppUtility));

        /// <summary>
        /// Builds the value for a Proxy-Authorization header from the snapshot's user name and
        /// password; a null data argument throws from the guard.
        /// </summary>
        public static string GetBasicAuthorization(XmppSessionData data)
        {
            System.Net.Http.Headers.AuthenticationHeaderValue result = null;
            NetworkCredential credentials = new NetworkCredential();
            if (credentials != null)
            {
                Guard.ArgumentNotNull(data, "data");
                credentials.UserName = data.ProxyUserName;
                credentials.Password = data.ProxyPassword;
                // Null name or password concatenate as empty text, and ASCII encoding turns
                // non-ASCII characters into question marks; for user "a" and password "b", "a:b"
                // encodes to "YTpi", giving "Basic YTpi".
                string credentialBase = Convert.ToBase64String(Encoding.ASCII.GetBytes(credentials.UserName + ":" + credentials.Password));
                result = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", credentialBase);
            }

            return result.ToString();
        }

        public static void WriteHeader(TextWriter writer, string header)
        {
            if (writer != null)
            {
                // The header is masked only in the trace; the real value is still written to the
                // stream below.
                if (header != null && header.StartsWith("Proxy-Authorization:", StringComparison.OrdinalIgnoreCase))
                {
                    Debug("Proxy-Authorization: ********");
                }
                else
                {
                    Debug(header);
                }
                // Each header ends with CRLF, so writing an empty header emits the blank line that
                // ends the request header block; a null writer makes the call do nothing.
                writer.Write(header + "\r\n");
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We are troubleshooting so we want all the problems.")]
        public static void CheckConnectionWithProxy(XmppSessionData data, bool useCredentialsIfAvailable)
        {
            Guard.ArgumentNotNull(data, "data");
            Debug("\n\n");
            if (useCredentialsIfAvailable)
            {
                Debug("Checking proxy connection with credentials (if available).");
            }
            else
            {
                Debug("Checking proxy connection without credentials.");
            }
            using (TcpClient proxyClient = new TcpClient())
            {
                try
                {
                    string readToEnd = "";
                    proxyClient.Connect(data.ProxyHostName, data.ProxyPort);
                    NetworkStream clientStream = proxyClient.GetStream();
                    StreamWriter writer = new StreamWriter(clientStream);
                    StreamReader reader = new StreamReader(clientStream);
                    Debug(">>>>>>>Proxy request: ");
                    WriteHeader(writer, string.Format(CultureInfo.CurrentCulture, "CONNECT {0}:{1} HTTP/1.1", data.XmppHostName, data.XmppPort));
                    WriteHeader(writer, string.Format(CultureInfo.CurrentCulture, "Host: {0}:{1}", data.XmppHostName, data.XmppPort));
                    WriteHeader(writer, "Connection: close");
                    // The header is added only when credentials exist and the caller asked for
                    // them, which lets CheckConnection compare the proxy's answer with and without
                    // authentication.
                    if (data.UseProxyCredentials)
                    {
                        if (useCredentialsIfAvailable)
                        {
                            WriteHeader(writer, string.Format(CultureInfo.CurrentCulture, "Proxy-Authorization: {0}", GetBasicAuthorization(data)));
                        }
                    }
                    WriteHeader(writer, "");
                    Debug("<<<<<<<\n");
                    // Flush before the shutdown below, or buffered request text could stay in the
                    // writer when the send side is closed.
                    writer.Flush();

                    Debug(">>>>>>>Proxy response: ");
                    // Closing only the send side tells the proxy the request is complete while the
                    // socket can still receive, and ReadToEnd then waits until the proxy closes
                    // its side.
                    proxyClient.Client.Shutdown(SocketShutdown.Send);
                    readToEnd = reader.ReadToEnd();
                    Debug(readToEnd);
                    Debug("<<<<<<<\n");
                    // Success means the reply text contains "200" anywhere; an empty reply counts
                    // as failure.
                    if (!string.IsNullOrEmpty(readToEnd) && readToEnd.Contains("200"))
                    {
                        Debug(string.Format(CultureInfo.CurrentCulture, "Successful connection to {0}:{1} through proxy {2}:{3}", data.XmppHostName, data.XmppPort, data.ProxyHostName, data.ProxyPort));
                    }
                    else
                    {
                        Debug(string.Format(CultureInfo.CurrentCulture, "ERROR: Could not connect to {0}:{1} through proxy {2}:{3}", data.XmppHostName, data.XmppPort, data.ProxyHostName, data.ProxyPort));
                    }
                }
                catch (Exception e)
                {
                    Debug(string.Format(CultureInfo.CurrentCulture, "ERROR: Could not connect to {0}:{1} through proxy {2}:{3}", data.XmppHostName, data.XmppPort, data.ProxyHostName, data.ProxyPort));
                    Debug("Exception: " + e);
                }
            }
            return;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="We are troubleshooting so we want all of the problems.")]
        public static void CheckConnectionWithoutProxy(XmppSessionData data)
        {
            Guard.ArgumentNotNull(data, "data");

            using (TcpClient proxyClient = new TcpClient())
            {
                try
                {
                    proxyClient.Connect(data.XmppHostName, data.XmppPort);
                    Debug(string.Format(CultureInfo.CurrentCulture, "Successfully connected to server: {0}:{1}", data.XmppHostName, data.XmppPort));                    
                } 
                catch (Exception e) 
                {
                    Debug(string.Format(CultureInfo.CurrentCulture, "ERROR: Could not connect to {0}:{1}", 
                        data.XmppHostName, data.XmppPort));
                    Debug("Exception: " + e);
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="We don't want to crash for no reason.")]
        public static void CheckConnection(IXmppSession xmppSession)
        {
            Guard.ArgumentNotNull(xmppSession, "xmppSession");

            Debug("Manually Checking connection.");
            foreach (XmppConfigTcpPort tcpPort in xmppSession.Ports)
            {
                try
                {
                    // A value that does not parse throws and is swallowed below, and a zero or
                    // negative port is skipped, so in both cases the loop moves to the next port.
                    int port = int.Parse(tcpPort.Value, CultureInfo.CurrentCulture);
                    if (port > 0)
                    {
                        XmppSessionData data = XmppSessionData.Create(xmppSession, port);

                        CheckConnectionWithoutProxy(data);
                        if (data.UseProxy)
                        {
                            CheckConnectionWithProxy(data, false);
                            if (data.UseProxyCredentials)
                            {
                                CheckConnectionWithProxy(data, true);
                            }
                        }
                    }
                } 
                catch (XmppLibException)
                {
                    throw;
                }
                catch (Exception)
                {}
            }
        }

        private static void Debug(string data)
        {
            tracer.DebugMsg(data);
        }
	}
}
