/*
 * Wraps the Matrix XmppClient and turns its event-driven login into a blocking Open call. Open
 * builds a fresh client from the stored settings, opens it and then waits up to WAIT_TIMEOUT_MS on
 * loginEvent. The bind handler and the error handlers set ErrorState first and then signal that
 * event, and Open reads ErrorState to decide whether the login succeeded. Open only tries to
 * connect while ErrorState is None, so after a failure the caller must clear ErrorState before
 * trying again; ThrowMappedException turns the state into an XmppLib exception. Library callbacks
 * are re-raised as this class's events, with XML text and roster JIDs converted to strings.
 */
#region Using Directives

using System;
using System.Net.Security;

using System.Diagnostics.CodeAnalysis;

using Matrix;

using Matrix.License;
using Matrix.Net;
using Matrix.Net.Proxy;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;

using PE = Matrix.Xmpp.Client.PresenceEventArgs;
using System.Threading;

#endregion

namespace IXVEVO.Fms.Common.Xmpplib
{
	internal class MatrixClient : IMatrixClient, IDisposable
	{
		#region Public Constants

		/// <summary>
		/// Open uses this as the upper bound when waiting for the login to finish and, after a
		/// credentials error, when waiting for the close to be reported; 60000 ms is one minute.
		/// </summary>
		public const int WAIT_TIMEOUT_MS = 60000;
		/// <summary>
		/// The constructor copies this into KeepAlive, which is passed to the library as
		/// KeepAliveInterval.
		/// </summary>
		public const int DEFAULT_KEEP_ALIVE = 30;

		#endregion

		//Just so the license does not have to be read from the text
		#region Private Constants

		private const string lic = "YOUR_MATRIX_LICENSE_KEY";

		#endregion

		//Necessary for events conversion
		#region Internal Fields

		internal XmppClient internalClient;

		#endregion

		#region Private Fields

		/// <summary>
		/// Auto-reset, so one Set releases one wait. It is signalled by the bind handler, by the
		/// auth, bind, stream, XML and general error handlers, by a close that happens before
		/// login, and by shutdown.
		/// </summary>
		private AutoResetEvent loginEvent;

		/// <summary>
		/// Open waits on this only after a credentials error. It is signalled by a close that
		/// happens before login and by shutdown.
		/// </summary>
		private AutoResetEvent closeEvent;
		/// <summary>
		/// Set only by Open. InternalOnClose uses it to tell a connection lost after login, which
		/// raises MatrixOnReconnect, from a failure during login, which releases Open's waits.
		/// </summary>
		private bool loggedIn;

		private bool _shuttingDown;

		#endregion

// ReSharper disable InconsistentNaming

#pragma warning disable 1591

		#region Event Declarations

		//We don't want to expose event args from Matrix
		//We need to be able to convert iq from Matrix to our xml format upon need
		public event EventHandler<GenericEventArgs<string>> MatrixOnReceiveXml
			; //xml - matrix's received xml

		public event EventHandler<GenericEventArgs<string>> MatrixOnSendXml;  //xml - matrix's send xml

		/// <summary>
		/// Carries only the bare JID of each roster item, so no Matrix types reach the subscriber.
		/// </summary>
		public event EventHandler<GenericEventArgs<string>> MatrixOnRosterItem; //rosterItem jid - string
		public event EventHandler<PE> MatrixOnPresence;
		//rosterItem - iRosterItem, jid - matrix's jid, ps - matrix's presence status
		public event EventHandler<GenericEventArgs<string>> MatrixOnDebug;
		//debug message - string, is matrix lib debug message
		public event EventHandler<MessageEventArgs> MatrixOnMessage;
		//message - matrix msg
		public event EventHandler<IqEventArgs> MatrixOnIq;    //iq - matrix iq
		/// <summary>
		/// Raised only when the stream closes after a successful login and the client is not
		/// shutting down.
		/// </summary>
		public event EventHandler<Matrix.EventArgs> MatrixOnReconnect;
		/// <summary>
		/// When this is set, its return value decides whether the server certificate is accepted.
		/// When it is null, a certificate is accepted only if it has no SSL policy errors.
		/// </summary>
		public MatrixOnCertificateDelegate MatrixOnCertificate { get; set; }

		#endregion

// ReSharper restore InconsistentNaming

#pragma warning restore 1591


		private void SetupInternalClient()
		{
			// Any previous client is closed first, so every Open works on a new client built from
			// the current property values. Settings changed after an Open take effect only at the
			// next Open.
			if (internalClient != null)
			{
				internalClient.Close();
				internalClient = null;
			}

			internalClient = new XmppClient();

			if (internalClient != null)
			{
				LicenseManager.SetLicense(lic);

				internalClient.AutoRoster = true;
				internalClient.AutoReplyToPing = true;
				internalClient.AutoInvoke = false;

				// Transport is Socket unless changed. A non-null BoshUri overrides it with BOSH at
				// that URI.
				internalClient.Transport = Transport;

				if (BoshUri != null)
				{
					internalClient.Transport = Transport.Bosh;
					internalClient.Uri = BoshUri;
				}

				internalClient.OnAuthError += InternalOnAuthError;
				internalClient.OnClose += InternalOnClose;
				internalClient.OnError += InternalOnError;
				internalClient.OnReceiveXml += InternalDebugXmlReceived;
				internalClient.OnSendXml += InternalDebugXmlSent;
				internalClient.OnStreamError += InternalOnStreamError;
				internalClient.OnValidateCertificate += InternalOnValidateCertificate;
				internalClient.OnXmlError += InternalOnXmlError;
				internalClient.OnBind += InternalOnBind;
				internalClient.OnBindError += InternalOnBindError;
				internalClient.OnIq += InternalOnIq;
				internalClient.OnMessage += InternalOnMessage;
				internalClient.OnPresence += InternalOnPresence;
				internalClient.OnRosterItem += InternalOnRosterItem;

				internalClient.Hostname = Hostname;
				internalClient.Password = Password;
				internalClient.Port = Port;
				internalClient.ProxyHostname = ProxyHostname;
				internalClient.ProxyPass = ProxyPass;
				internalClient.ProxyPort = ProxyPort;
				internalClient.ProxyType = ProxyType;
				internalClient.ProxyUser = ProxyUser;
				internalClient.RegisterNewAccount = RegisterNewAccount;
				internalClient.ResolveSrvRecords = ResolveSrvRecords;
				internalClient.Resource = Resource;
				internalClient.StartTls = StartTls;
				internalClient.Username = Username;
				internalClient.XmppDomain = XmppDomain;
				internalClient.KeepAliveInterval = KeepAlive;

				// A new filter is bound to each new client, so an IqFilter read before an Open
				// still refers to the previous client.
				IqFilter = new MatrixIqFilter(internalClient);
			}
		}

		/// <summary>
		/// Locked by Open so that two callers cannot build and open clients at the same time.
		/// </summary>
		private object syncObject = new object();

		/// <summary>
		/// No connection is made here; everything waits for Open.
		/// </summary>
		public MatrixClient()
		{
			ShuttingDown = false;
			ErrorState = MatrixErrorState.None;
			loginEvent = new AutoResetEvent(false);
			closeEvent = new AutoResetEvent(false);
			Transport = Transport.Socket;
			KeepAlive = DEFAULT_KEEP_ALIVE;
		}

		#region iMatrixClient Interface

		#region IMatrixClient Members

		public string Hostname { get; set; }

		public string Password { get; set; }

		public int Port { get; set; }

		public string ProxyHostname { get; set; }

		public string ProxyPass { get; set; }

		public int ProxyPort { get; set; }

		public ProxyType ProxyType { get; set; }

		public string ProxyUser { get; set; }

		public bool RegisterNewAccount { get; set; }

		public bool ResolveSrvRecords { get; set; }

		public string Resource { get; set; }

		public bool StartTls { get; set; }

		public string Username { get; set; }

		public string XmppDomain { get; set; }

		public int KeepAlive { get; set; }

		public IIqFilter IqFilter { get; set; }

		#endregion

		#endregion

		#region Internal Members

		private Transport Transport { get; set; }

		/// <summary>
		/// False when no client exists, such as before the first Open or after a failed Open has
		/// dropped the client.
		/// </summary>
		public bool StreamActive
		{
			get
			{
				if (internalClient != null)
				{
					return internalClient.StreamActive;
				}
				else
				{
					return false;
				}
			}
		}

		public bool ShuttingDown
		{
			get { return _shuttingDown; }
			set
			{
				// Setting ErrorState to Shutdown makes later Open calls skip the connection.
				// Releasing both events lets a waiting Open return false at once instead of
				// waiting for the timeout. Setting the property back to false does not clear
				// ErrorState.
				if (value == true)
				{
					ErrorState = MatrixErrorState.Shutdown;
					MatrixClient.SafeSet(loginEvent);
					MatrixClient.SafeSet(closeEvent);
				}
				_shuttingDown = value;
			}
		}

		public Uri BoshUri { get; set; }

		public MatrixErrorState ErrorState { get; set; }

		#endregion

		#region Internal Event Handling

		/// <summary>
		/// InternalOnClose keeps this value instead of overwriting it with ConnectionError, so Open
		/// and ThrowMappedException report wrong credentials.
		/// </summary>
		private void InternalOnAuthError(object sender, Matrix.Xmpp.Sasl.SaslEventArgs args)
		{
			Debug("InternalOnAuthError");
			ErrorState = MatrixErrorState.CredentialsError;
			MatrixClient.SafeSet(loginEvent);
		}

		/// <summary>
		/// Wrong-password trace: the auth error sets CredentialsError and signals loginEvent. Open
		/// sees the error, resets closeEvent, closes the client and waits. The resulting close
		/// arrives here with loggedIn false, keeps CredentialsError and sets closeEvent, which lets
		/// Open return false.
		/// </summary>
		private void InternalOnClose(object sender, Matrix.EventArgs args)
		{
			Debug("InternalOnClose");
			if (ShuttingDown == false)
			{
				if (loggedIn == true)
				{
					ErrorState = MatrixErrorState.ConnectionError;
					if (MatrixOnReconnect != null)
					{
						MatrixOnReconnect(sender, args);
					}
				}
				else
				{
					if (ErrorState != MatrixErrorState.CredentialsError)
					{
						ErrorState = MatrixErrorState.ConnectionError;
					}
					MatrixClient.SafeSet(loginEvent);
					MatrixClient.SafeSet(closeEvent);
				}
			}
			Debug("InternalOnClose: LoggedIn=" + loggedIn + ", ShuttingDown=" + ShuttingDown + ", ErrorState=" + ErrorState);
		}

		private void InternalOnError(object sender, ExceptionEventArgs args)
		{
			Debug("InternalOnError");
			ErrorState = MatrixErrorState.ConnectionError;
			MatrixClient.SafeSet(loginEvent);
		}

		private void InternalDebugXmlReceived(object sender, TextEventArgs args)
		{
			if (args != null && MatrixOnReceiveXml != null)
			{
				MatrixOnReceiveXml(sender, new GenericEventArgs<string>(args.Text));
			}
		}

		private void InternalDebugXmlSent(object sender, TextEventArgs args)
		{
			if (args != null && MatrixOnSendXml != null)
			{
				MatrixOnSendXml(sender, new GenericEventArgs<string>(args.Text));
			}
		}


		private void InternalOnStreamError(object sender, StreamErrorEventArgs args)
		{
			Debug("InternalOnStreamError");
			ErrorState = MatrixErrorState.ConnectionError;
			MatrixClient.SafeSet(loginEvent);
		}

		/// <summary>
		/// With null args nothing is set, and the library keeps its own default decision.
		/// </summary>
		private void InternalOnValidateCertificate(object sender, CertificateEventArgs args)
		{
			Debug("InternalOnValidateCertificate");
			if (args == null)
			{
			}
			else if (MatrixOnCertificate != null)
			{
				args.AcceptCertificate = MatrixOnCertificate(args);
			}
			else
			{
				args.AcceptCertificate = args.SslPolicyErrors == SslPolicyErrors.None;
			}
		}

		private void InternalOnXmlError(object sender, ExceptionEventArgs args)
		{
			Debug("InternalOnXmlError");
			ErrorState = MatrixErrorState.XmlError;
			MatrixClient.SafeSet(loginEvent);
		}

		/// <summary>
		/// Successful resource binding is the point that Open treats as logged in, so the error
		/// state is cleared before Open is released.
		/// </summary>
		private void InternalOnBind(object sender, JidEventArgs args)
		{
			Debug("InternalOnBind");
			ErrorState = MatrixErrorState.None;
			MatrixClient.SafeSet(loginEvent);
		}

		/// <summary>
		/// ThrowMappedException maps this to "Resource is in use".
		/// </summary>
		private void InternalOnBindError(object sender, IqEventArgs args)
		{
			Debug("InternalOnBindError");
			ErrorState = MatrixErrorState.ResourceError;
			MatrixClient.SafeSet(loginEvent);
		}

		private void InternalOnMessage(object sender, MessageEventArgs args)
		{
			Debug("InternalOnMessage");
			if (args != null && MatrixOnMessage != null)
			{
				MatrixOnMessage(sender, args);
			}
		}

		private void InternalOnIq(object sender, IqEventArgs args)
		{
			Debug("InternalOnIq");
			if (args != null && MatrixOnIq != null)
			{
				MatrixOnIq(sender, args);
			}
		}

		private void InternalOnPresence(object sender, PresenceEventArgs args)
		{
			Debug("InternalOnPresence");
			if (args != null && args.Presence != null && MatrixOnPresence != null)
			{
				MatrixOnPresence(sender, args);
			}
		}

		/// <summary>
		/// Forwards the event only when the whole chain down to the bare JID is non-null.
		/// </summary>
		private void InternalOnRosterItem(object sender, Matrix.Xmpp.Roster.RosterEventArgs args)
		{
			Debug("InternalOnRosterItem");
			if (args != null && args.RosterItem != null && args.RosterItem.Jid != null && args.RosterItem.Jid.Bare != null && MatrixOnRosterItem != null)
			{
				MatrixOnRosterItem(sender, new GenericEventArgs<string>(args.RosterItem.Jid.Bare));
			}
		}

		#endregion

		#region IMatrixClient Member

		/// <summary>
		/// Returns false during shutdown. It also returns false without trying while ErrorState is
		/// not None or a stream is already active. Otherwise it blocks for up to WAIT_TIMEOUT_MS,
		/// plus the same again after a credentials error.
		/// </summary>
		[SuppressMessage("Microsoft.Portability", "CA1903:UseOnlyApiFromTargetedFramework", MessageId = "System.Threading.WaitHandle.#WaitOne(System.Int32)")]
		public bool Open()
		{
			if (ShuttingDown == true)
			{
				return false;
			}
			bool result = false;

			if (ErrorState == MatrixErrorState.None && StreamActive == false)
			{
				lock (syncObject)
				{
					SetupInternalClient();

					Debug("Logging in: Opening connection: host=" + internalClient.Hostname + ", port=" + internalClient.Port + ", using proxyHost=" + internalClient.ProxyHostname + ", proxyPort=" + internalClient.ProxyPort);
					loggedIn = false;

					// Clears any signal left over from an earlier attempt, so the wait reflects
					// only this login.
					loginEvent.Reset();
					internalClient.Open();

					// True means a handler signalled the event; ErrorState tells which handler it
					// was. False means no handler responded within the timeout.
					bool notTimedOut = loginEvent.WaitOne(WAIT_TIMEOUT_MS);

					if (notTimedOut == true && ErrorState == MatrixErrorState.None)
					{
						loggedIn = true;
						result = true;
						Debug("Logging in:  SUCCESSFUL");
					}
					else
					{
						loggedIn = false;
						result = false;
						// After a credentials error the client is kept and Open waits until
						// InternalOnClose has run. After any other failure the client is dropped
						// at once, so StreamActive reports false.
						if (ErrorState == MatrixErrorState.CredentialsError)
						{
							closeEvent.Reset();
							internalClient.Close();
							closeEvent.WaitOne(WAIT_TIMEOUT_MS);
						}
						else
						{
							internalClient.Close();
							internalClient = null;
						}
						Debug("Logging in:  ERROR: " + ErrorState);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// The element is silently dropped during shutdown or when no client exists.
		/// </summary>
		public void Send(XmppXElement el)
		{
			if (ShuttingDown == false && internalClient != null)
			{
				internalClient.Send(el);
			}
		}

		/// <summary>
		/// Always throws. None, Shutdown and any other state not listed fall through to the default
		/// "Unknown Error".
		/// </summary>
		public void ThrowMappedException()
		{
			switch (ErrorState)
			{
				case MatrixErrorState.ConnectionError:
					throw new XmppLibCommunicationException("Connection Error");

				case MatrixErrorState.CredentialsError:
					throw new XmppLibLoginException("Invalid Username or Password");

				case MatrixErrorState.ResourceError:
					throw new XmppLibLoginException("Resource is in use");

				case MatrixErrorState.StreamError:
					throw new XmppLibInternalException("Stream Error");

				case MatrixErrorState.XmlError:
					throw new XmppLibInternalException("Xml Error");

				default:
					throw new XmppLibException("Unknown Error");
			}
		}

		#endregion

		#region private methods

		private void Debug(string s)
		{
			if (MatrixOnDebug != null)
			{
				MatrixOnDebug(this, new GenericEventArgs<string>(s));
			}
		}

		/// <summary>
		/// The null check covers events that Dispose has already closed and cleared, so a late
		/// handler call does nothing.
		/// </summary>
		private static void SafeSet(AutoResetEvent resetEvent)
		{
			if (resetEvent != null)
			{
				resetEvent.Set();
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Closes the client before the wait handles, so callbacks raised by that close still find
		/// the events.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing == true)
			{
				if (internalClient != null)
				{
					internalClient.Close();
					internalClient = null;
				}

				if (loginEvent != null)
				{
					loginEvent.Close();
					loginEvent = null;
				}

				if (closeEvent != null)
				{
					closeEvent.Close();
					closeEvent = null;
				}
			}
		}

		#endregion

	}
}
