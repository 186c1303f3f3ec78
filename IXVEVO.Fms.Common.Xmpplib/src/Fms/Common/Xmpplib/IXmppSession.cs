namespace IXVEVO.Fms.Common.Xmpplib
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Net;
    using IXVEVO.Fms.Common.Api.Proxy;

    /// <summary>
	/// Xmpp session interface
	/// </summary>
    public interface IXmppSession : IDisposable
    {
        /// <summary>Registers the ibb request handler.</summary>
		/// <param name="handler">The delegate request handler to add.</param>
		/// <exception cref="System.ArgumentNullException">If the handler is null.</exception>
		void AddIbbHandler(IbbRequestHandler handler);

		/// <summary>
		/// Registers the presence event handler.
		/// </summary>
		/// <param name="handler">The delegate to invoke.</param>
		/// <exception cref="System.ArgumentNullException">If the handler is null.</exception>
		void AddPresenceHandler(PresenceHandler handler);

		/// <summary>
		/// Registers the debug event handler.
		/// </summary>
		/// <param name="handler">The delegate to invoke.</param>
		/// <exception cref="System.ArgumentNullException">If the handler is null.</exception>
		void AddDebugHandler(DebugHandler handler);

		/// <summary>
		/// Registers the certificate event handler.
		/// </summary>
		/// <param name="handler">The delegate to invoke.</param>
		void AddCertificateHandler(CertificateHandler handler);

		/// <summary>
		/// Registers the reconnect event handler.
		/// </summary>
		/// <param name="handler">The delegate to invoke.</param>
		/// <exception cref="System.ArgumentNullException">If the handler is null.</exception>
		void AddReconnectHandler(ReconnectHandler handler);

		/// <summary>
		/// Registers the ping-timeout event handler.
		/// </summary>
		/// <param name="handler">The delegate to invoke.</param>
		/// <exception cref="System.ArgumentNullException">If the handler is null.</exception>
		void AddPingTimeoutHandler(PingTimeoutHandler handler);

		/// <summary>
		/// Gets or sets the hostname.
		/// </summary>
		string HostName { get; set; }

		/// <summary>
		/// Gets or sets the jabber id. 
		/// </summary>
		string JabberId { get; set; }

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		string Password { get; set; }

		/// <summary>
		/// Gets or sets the resource.
		/// </summary>
		string Resource { get; set; }

		/// <summary>
		/// Gets or sets the port list.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
		XmppConfigTcpPort[] Ports { get; set; }

		/// <summary>
		/// Gets or sets the keep alive.
		/// </summary>
		int KeepAlive { get; set; }

		/// <summary>
		/// Gets a value indicating whether stream is active and rested.
		/// </summary>
		bool StreamActive { get; }

		/// <summary>
		/// Gets or sets a value indicating the block size for sending IBB requests.
		/// </summary>
		int IbbBlockSize { get; set; }

		/// <summary>
		/// Gets or sets a value indicating the timeout in seconds of IBB requests
		/// </summary>
		int IbbTimeoutSec { get; set; }

		/// <summary>
		/// Gets or sets the proxy.
		/// </summary>
		IWebProxy WebProxy { get; set; }

		/// <summary>
		/// Logs in to the XMPP domains.
		/// </summary>
		/// <param name="hostName">The host domain.</param>
		/// <param name="ports">The port list.</param>
		/// <param name="userJabberId">The user jabber ID.</param>
		/// <param name="password">The password</param>
		/// <param name="resource">The resource.</param>
		/// <returns>True if login succeeded</returns>
		[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Login")]
		bool Login(string hostName, XmppConfigTcpPort[] ports, string userJabberId, string password, string resource);

		/// <summary>
		/// Logs in to the XMPP domains.
		/// </summary>
		/// <param name="hostName">The host domain.</param>
		/// <param name="ports">The port list.</param>
		/// <param name="userJabberId">The user jabber ID.</param>
		/// <param name="password">The password</param>
		/// <param name="resource">The resource.</param>
		/// <returns>True if login succeeded</returns>
		[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Login")]
		bool Login(string hostName, XmppConfigTcpPort[] ports, string userJabberId, byte[] password, string resource);

		/// <summary>
		/// Gets the active contact list.
		/// </summary>
		/// <returns>The roster.</returns>
		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		IList<string> GetRoster();

		/// <summary>Sends a requests to a remote servicehost.</summary>
		/// <param name="jabberId">The recipient's jabber id.</param>
		/// <param name="data">The byte array to send.</param>
		/// <returns>Data received as a response.</returns>
		byte[] Send(string jabberId, byte[] data);

		/// <summary>
		/// Terminates the stream, if active, and releases any resource held.
		/// </summary>
		void Shutdown();

		/// <summary>
		/// Triggers the server to send us a PING to keep the connection alive
		/// If the server does not respond once the timeout has expired
		/// Callers should arrange for IXmppSession::Shutdown() to be called, if so.
		/// </summary>
		/// <param name="timeout">TimeSpan of desired time to wait on connection timeout</param>
		void PingServer(TimeSpan timeout);

		/// <summary>
		/// Triggered when a raw XML package is received.
		/// </summary>
		event EventHandler<GenericEventArgs<string>> OnReceiveXml;

		/// <summary>
		/// Triggered when a raw XML package is sent.
		/// </summary>
		event EventHandler<GenericEventArgs<string>> OnSendXml;
	}
}
