namespace IXVEVO.Fms.Common.Xmpplib
{
	using System;
	using Matrix;
	using Matrix.Net;
	using Matrix.Net.Proxy;
	using Matrix.Xmpp;
	using Matrix.Xmpp.Base;
	using Matrix.Xmpp.Client;
	using Matrix.Xml;

	/// <summary>
	/// Matrix error state
	/// </summary>
	internal enum MatrixErrorState
	{
		/// <summary>No error.</summary>
		None,

		/// <summary>Connection error.</summary>
		ConnectionError,

		/// <summary>Xml error.</summary>
		XmlError,

		/// <summary>Stream error.</summary>
		StreamError,

		/// <summary>Credentials.</summary>
		CredentialsError,

		/// <summary>Resource specified is already active.</summary>
		ResourceError,

		/// <summary>Session is shutting down.</summary>
		Shutdown
	}

	/// <summary>
	/// Iq abstraction
	/// </summary>
	internal interface IIqFilter
	{
		/// <summary>Sends the Iq.</summary>
		/// <param name="iq">Iq.</param>
		/// <param name="callback">Callback. May be null.</param>
		/// <param name="state">State. May be null.</param>
		void SendIq(Iq iq, EventHandler<IqEventArgs> callback, object state);
	}

	/// <summary>
	/// IMatrixClient interface for the Matrix XMPP client.
	/// </summary>
	internal interface IMatrixClient : IDisposable
	{
		/// <summary>
		/// Occurs when an xml received from the server
		/// </summary>
		event EventHandler<GenericEventArgs<string>> MatrixOnReceiveXml;

		/// <summary>
		/// Occurs when an xml is sent to the server
		/// </summary>
		event EventHandler<GenericEventArgs<string>> MatrixOnSendXml;

		/// <summary>
		/// Occurs when the roster contains a contact item
		/// </summary>
		event EventHandler<GenericEventArgs<string>> MatrixOnRosterItem;

		/// <summary>
		/// Occurs when a debug string is received
		/// </summary>
		event EventHandler<GenericEventArgs<string>> MatrixOnDebug;

		/// <summary>
		/// Occurs when a presence XML is received
		/// </summary>
		event EventHandler<PresenceEventArgs> MatrixOnPresence;

		/// <summary>
		/// Occurs when a message XML is received
		/// </summary>
		event EventHandler<MessageEventArgs> MatrixOnMessage;

		/// <summary>
		/// Occurs when an Iq XML is received
		/// </summary>
		event EventHandler<IqEventArgs> MatrixOnIq;

		/// <summary>
		/// Occurs when an reconnection occurs
		/// </summary>
		event EventHandler<Matrix.EventArgs> MatrixOnReconnect;

		/// <summary>
		/// Gets or sets the onCertificate callback
		/// </summary>
		MatrixOnCertificateDelegate MatrixOnCertificate { get; set; }

		/// <summary>
		/// Gets or sets the hostname
		/// </summary>
		string Hostname { get; set; }

		/// <summary>
		/// Gets or sets the password
		/// </summary>
		string Password { get; set; }

		/// <summary>
		/// Gets or sets the port to be used
		/// </summary>
		int Port { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to register a new account when logging in
		/// </summary>
		bool RegisterNewAccount { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to resolve srvrecords
		/// </summary>
		bool ResolveSrvRecords { get; set; }

		/// <summary>
		/// Gets or sets the resource to be used for login
		/// </summary>
		string Resource { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to startTLS
		/// </summary>
		bool StartTls { get; set; }

		/// <summary>
		/// Gets a value indicating whether to streams are active.
		/// </summary>
		bool StreamActive { get; }

		/// <summary>
		/// Gets or sets the user to login with. It should not include the domain portion
		/// </summary>
		string Username { get; set; }

		/// <summary>
		/// Gets or sets the domain name of this user to login with. should only contain the domain name
		/// </summary>
		string XmppDomain { get; set; }

		/// <summary>
		/// Gets or sets a value indicating how to set Iq abstraction.
		/// </summary>
		IIqFilter IqFilter { get; set; }

		/// <summary>
		/// Gets or sets the proxy's hostname
		/// </summary>
		string ProxyHostname { get; set; }

		/// <summary>
		/// Gets or sets the proxy's password
		/// </summary>
		string ProxyPass { get; set; }

		/// <summary>
		/// Gets or sets the proxy's port
		/// </summary>
		int ProxyPort { get; set; }

		/// <summary>
		/// Gets or sets the proxy's type
		/// </summary>
		ProxyType ProxyType { get; set; }

		/// <summary>
		/// Gets or sets the proxy's user
		/// </summary>
		string ProxyUser { get; set; }

		/// <summary>
		/// Gets or sets the BOSH server URI to be used for contacting the BOSH server. Can be null if ProxyType is set to None.
		/// </summary>
		Uri BoshUri { get; set; }

		/// <summary>
		/// Gets or sets the time in seconds to wait before sending a space character to prevent a connection timeout
		/// </summary>
		int KeepAlive { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the client is shutting down. Used during error for redirection handling.
		/// </summary>
		bool ShuttingDown { get; set; }

		/// <summary>
		/// Gets or sets the last reported error state from Matrix.
		/// </summary>
		MatrixErrorState ErrorState { get; set; }

		/// <summary>
		/// Opens a connection to the XMPP server with the provided Username/password and for specified Resource and a valid Hostname.
		/// </summary>
		/// <returns>True when successfully connected, false otherwise</returns>
		bool Open();

		/// <summary>
		/// Sends the given stanza.
		/// </summary>
		/// <param name="el">The stanza element</param>
		void Send(XmppXElement el);

		/// <summary>
		/// Converts matrix errors states to mapped errors.
		/// </summary>
		void ThrowMappedException();
	}
}
