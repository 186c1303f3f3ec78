namespace IXVEVO.Fms.Common.Xmpplib
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Net;
	using System.Net.Security;
	using System.Security.Cryptography.X509Certificates;
	using System.Threading;
	using IXVEVO.Fms.Common.Api.Proxy;
	using IXVEVO.Fms.Common.Diagnostic;
	using IXVEVO.Fms.Common.Utility;
	using Matrix;
	using Matrix.Xmpp;
	using Matrix.Xmpp.Base;
	using Matrix.Xmpp.Client;
	using Matrix.Xmpp.Ping;

	/// <summary>
	/// An XMPP library session. Provides basic set of XMPP features.
	/// </summary>
	public class XmppSession : IXmppSession
	{
		/// <summary>
		/// Frequency tracer for monitoring XMPP requests.
		/// </summary>
		private static readonly ITracer perfTracer = InstrumentationFactory.CreateTracer("Perf.JACC", typeof(XmppSession));

		/// <summary>
		/// Tracer for logging diagnostic events.
		/// </summary>
		private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(XmppSession));

		/// <summary>
		/// Number of request currently queued.
		/// </summary>
		private static long queued = 0;

		/// <summary>
		/// Number of request currently processing.
		/// </summary>
		private static long running = 0;

		/// <summary>
		/// The "is disposed" state.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// The contact list.
		/// </summary>
		private List<string> roster;

		/// <summary>
		/// Tentative BOSH URI.
		/// </summary>
		private string boshUri;

		/// <summary>
		/// Triggered when a raw XML package is received.
		/// </summary>
		public event EventHandler<GenericEventArgs<string>> OnReceiveXml;

		/// <summary>
		/// Triggered when a raw XML package is sent.
		/// </summary>
		public event EventHandler<GenericEventArgs<string>> OnSendXml;

		/// <summary>
		/// Gets or sets the host name.
		/// </summary>
		public string HostName
		{
			get
			{
				return this.matrixClient == null ? null : this.matrixClient.Hostname;
			}

			set
			{
				if (this.matrixClient != null && value != null)
				{
					this.matrixClient.Hostname = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the user jabber id. 
		/// </summary>
		public string JabberId
		{
			get
			{
				return this.matrixClient == null ? null : string.Format(CultureInfo.InvariantCulture, "{0}@{1}", this.matrixClient.Username, this.matrixClient.XmppDomain);
			}

			set
			{
				// A value without exactly one "@" in an inner position is ignored, so Username and
				// XmppDomain keep their old values.
				if (this.matrixClient != null && value != null)
				{
					// Protect for special guest id type with "@".
					if (!value.StartsWith("@", StringComparison.Ordinal) &&
						value.Split('@').Length == 2 &&
						!value.EndsWith("@", StringComparison.Ordinal))
					{
						var userParts = value.Split('@');
						this.matrixClient.Username = userParts[0];
						this.matrixClient.XmppDomain = userParts[1];
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the user password.
		/// </summary>
		public string Password
		{
			get
			{
				return this.matrixClient == null ? null : this.matrixClient.Password;
			}

			set
			{
				if (this.matrixClient != null && value != null)
				{
					this.matrixClient.Password = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the login resource.
		/// </summary>
		public string Resource
		{
			get
			{
				return this.matrixClient == null ? null : this.matrixClient.Resource;
			}

			set
			{
				if (this.matrixClient != null && value != null)
				{
					this.matrixClient.Resource = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the keep alive time in seconds.
		/// </summary>
		public int KeepAlive
		{
			get
			{
				return this.matrixClient == null ? -1 : this.matrixClient.KeepAlive;
			}

			set
			{
				// KeepAlive accepts only values from 1 to 199 seconds; anything else leaves the
				// current value.
				if (this.matrixClient != null && value > 0 && value < 200)
				{
					this.matrixClient.KeepAlive = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the IBB sending block size in bytes.
		/// </summary>
		public int IbbBlockSize
		{
			get
			{
				return this.ibbTransferManager == null ? -1 : this.ibbTransferManager.IbbBlockSize;
			}

			set
			{
				if (this.ibbTransferManager != null && value > 200 && value < 102400)
				{
					this.ibbTransferManager.IbbBlockSize = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the IBB timeout in seconds.
		/// </summary>
		public int IbbTimeoutSec
		{
			get
			{
				return this.ibbTransferManager == null ? -1 : this.ibbTransferManager.IbbTimeoutSec;
			}

			set
			{
				if (this.ibbTransferManager != null && value > 1 && value < 300)
				{
					this.ibbTransferManager.IbbTimeoutSec = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the port list.
		/// </summary>
		public XmppConfigTcpPort[] Ports { get; set; }

		/// <summary>
		/// Gets a value indicating whether stream is active or not.
		/// </summary>
		public bool StreamActive
		{
			get
			{
				return this.matrixClient != null && this.matrixClient.StreamActive;
			}
		}

		/// <summary>
		/// Gets or sets the HTTP proxy information.
		/// </summary>
		public IWebProxy WebProxy { get; set; }

		/// <summary>
		/// Internal Matrix client primary for testing.
		/// </summary>
		internal IMatrixClient matrixClient;

		/// <summary>
		/// The transfer manager.
		/// </summary>
		internal ITransferManager ibbTransferManager;

		/// <summary>
		/// The ping manager handler.
		/// </summary>
		internal IXmppPingManager pingManager;

		/// <summary>
		/// The ibbRequestHandler delegate for message stanzas.
		/// </summary>
		private IbbRequestHandler ibbHandler;

		/// <summary>
		/// The presence handler.
		/// </summary>
		private PresenceHandler presenceHandler;

		/// <summary>
		/// The debug handler.
		/// </summary>
		private DebugHandler debugHandler;

		/// <summary>
		/// The certificate handler.
		/// </summary>
		private CertificateHandler certificateHandler;

		/// <summary>
		/// The reconnect handler
		/// </summary>
		private ReconnectHandler reconnectHandler;

		/// <summary>
		/// The ping-timeout handler
		/// </summary>
		private PingTimeoutHandler pingTimeoutHandler;

		/// <summary>
		/// Initializes a new instance of the <see cref="XmppSession"/> class.
		/// </summary>
		public XmppSession()
		{
			this.matrixClient = new MatrixClient();
			this.WebProxy = WebRequest.GetSystemWebProxy();
			this.ibbTransferManager = new IbbTransferManager(this.matrixClient);
			this.pingManager = new XmppPingManager(this.matrixClient, new PingIqFactory());
			this.SetupMatrix();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XmppSession"/> class.
		/// </summary>
		/// <param name="client">Matrix client for testing.</param>
		/// <param name="transferManager">Transfer manager for testing.</param>
		/// <param name="proxy">IE HTTP proxy about to be used.</param>
		/// <param name="pingMgr">XmppPing Manager for testing.</param>
		internal XmppSession(IMatrixClient client, ITransferManager transferManager, IWebProxy proxy, IXmppPingManager pingMgr)
		{
			this.matrixClient = client;
			this.WebProxy = proxy;
			this.ibbTransferManager = transferManager;
			this.pingManager = pingMgr;
			this.SetupMatrix();
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="XmppSession"/> has been disposed.
		/// </summary>
		internal bool Disposed
		{
			get
			{
				// Throws once the session is disposed, so reading it returns false only while the
				// session is live.
				if (this.disposed)
				{
					throw new ObjectDisposedException("XmppSession");
				}

				return this.disposed;
			}
		}

		/// <summary>
		/// Sets up the Matrix client and its event handlers.
		/// </summary>
		private void SetupMatrix()
		{
			this.roster = new List<string>();

			if (this.matrixClient != null && this.ibbTransferManager != null)
			{
				this.matrixClient.ResolveSrvRecords = false;

				this.matrixClient.MatrixOnRosterItem += this.OnRosterItem;
				this.matrixClient.MatrixOnReconnect += this.OnReconnect;
				this.matrixClient.MatrixOnReceiveXml += this.DebugXmlReceived;
				this.matrixClient.MatrixOnSendXml += this.DebugXmlSent;
				this.matrixClient.MatrixOnDebug += this.Debug;
				this.matrixClient.MatrixOnPresence += this.OnPresence;
				this.ibbTransferManager.IbbOnDebug += this.Debug;
				this.ibbTransferManager.ReceivedIbbData += this.ReceivedIbbData;
				this.pingManager.PingTimedOut += this.OnPingTimeout;
			}
		}

		/// <summary>
		/// Logs in to the XMPP domains.
		/// </summary>
		/// <param name="hostName">The host domain.</param>
		/// <param name="ports">The port list.</param>
		/// <param name="userJabberId">The user jabber ID.</param>
		/// <param name="password">The password</param>
		/// <param name="resource">The resource.</param>
		/// <returns>True if login succeeded.</returns>
		[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Login")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly")]
		public bool Login(string hostName, XmppConfigTcpPort[] ports, string userJabberId, string password, string resource)
		{
			var result = false;

			Guard.ArgumentNotNullOrWhiteSpace(hostName, "hostName");
			Guard.ArgumentNotNullOrWhiteSpace(userJabberId, "userJabberId");
			Guard.ArgumentNotNullOrWhiteSpace(password, "password");
			Guard.ArgumentNotNullOrWhiteSpace(resource, "resource");
			Guard.ArgumentNotNull(ports, "ports");
			tracer.VerboseMsg("Login() - passed args check for null");

			if (ports.Length < 1)
			{
				tracer.ErrorMsg("Login() - number of ports to try is invalid, list of ports is " + ports.Length);
				throw new ArgumentException("ports");
			}

			// Protect for nonstandard guest id type with "@".
			if (userJabberId.StartsWith("@", StringComparison.Ordinal) || userJabberId.Split('@').Length != 2 || userJabberId.EndsWith("@", StringComparison.Ordinal))
			{
				tracer.ErrorMsg("Login() - Invalid userJabberId");
				throw new ArgumentException("userJabberId");
			}

			if (this.matrixClient == null)
			{
				tracer.ErrorMsg("Login() - matrixClient is null");
				return false;
			}

			// already logged in. No need to login again.
			if (this.StreamActive)
			{
				tracer.DebugMsg("Login() - Stream already active. Abandon logging in again.");
				return false;
			}

			// if we were given {0}, find and remove the remainder for logging in, but save it in case we can connect with it
			if (hostName.Contains("{0}"))
			{
				var sloc = hostName.IndexOf("{0}", StringComparison.Ordinal);
				var tmp = hostName.Substring(sloc);
				hostName = hostName.Remove(sloc);
				const int LenBc = 3;
				// Skip the three characters of "{0}" so the stored BOSH URI starts right after the
				// placeholder.
				sloc = LenBc;		// This is the length of the specifier {0}, which we need to skip.
				this.boshUri = tmp.Substring(sloc);
			}

			// Credentials and host go onto the client before SingleLogin, which reads them through
			// Open.
			this.JabberId = userJabberId;
			this.Password = password;
			this.HostName = hostName;

			this.Resource = resource;
			this.Ports = ports;

			try
			{
				// Login exceptions, meaning credential or resource errors, reach the caller. Any
				// other failure is reported only as a false result.
				result = this.SingleLogin();
			}
			catch (XmppLibLoginException lex)
			{
				tracer.ErrorMsg("Login() - XmppLibLoginException. " + lex.Message);
				throw;
			}
			catch (Exception exc)
			{
				tracer.ErrorMsg("Login() - Exception. " + exc.Message);
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Logs in to the XMPP domains.
		/// </summary>
		/// <param name="hostName">The host domain.</param>
		/// <param name="ports">The port list.</param>
		/// <param name="userJabberId">The user jabber ID.</param>
		/// <param name="password">The password</param>
		/// <param name="resource">The resource.</param>
		/// <returns>True if login succeeded.</returns>
		[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Login")]
		public bool Login(string hostName, XmppConfigTcpPort[] ports, string userJabberId, byte[] password, string resource)
		{
			// Bytes are decoded as ASCII, so any byte above 0x7F becomes '?' in the password.
			var passwordAsString = System.Text.Encoding.ASCII.GetString(password);
			return this.Login(hostName, ports, userJabberId, passwordAsString, resource);
		}

		/// <summary>
		/// Gets the active contact list.
		/// </summary>
		/// <returns>The roster.</returns>
		public IList<string> GetRoster()
		{
			return this.roster;
		}

		/// <summary>
		/// Sends byte stream to a jabber recipient.
		/// </summary>
		/// <param name="jabberId">The recipient jabber id.</param>
		/// <param name="data">The byte array to send.</param>
		/// <returns>Data received as a reply.</returns>
		public byte[] Send(string jabberId, byte[] data)
		{
			return this.Send(jabberId, data, IbbRequest.NewId);
		}

		/// <summary>
		/// Sends byte stream to a JACC servicehost.
		/// </summary>
		/// <param name="jabberId">The recipient jabber id.</param>
		/// <param name="data">The byte array to send.</param>
		/// <param name="id">The message id.</param>
		/// <returns>Data received as a reply.</returns>
		internal byte[] Send(string jabberId, byte[] data, string id)
		{
			byte[] result = null;

			Guard.ArgumentNotNullOrEmpty(jabberId, "jabberId");
			Guard.ArgumentNotNull(data, "data");
			Guard.ArgumentNotNullOrEmpty(id, "id");

			if (this.matrixClient == null || this.ibbTransferManager == null)
			{
				throw new XmppLibInternalException("Client is null");
			}

			if (!this.StreamActive)
			{
				// When the stream is down, the client's recorded error state decides which
				// exception is raised.
				this.matrixClient.ThrowMappedException();
			}

			try
			{
				// The transport request id is a new one and separate from the message id. The
				// reply is matched on the message id id, not on requestId.
				string requestId = IbbRequest.NewId;

				// Encode Request object into string.
				byte[] ibbRequestString = XmppSerialization.GetEncodedBuffer(id, data);

				// Complete bulk of the work asynchronously:
				if (ibbRequestString != null)
				{
					byte[] encodedResponse = this.SendAndWait(jabberId, ibbRequestString, requestId, id);

					// Decode the response into a Response object...
					if (encodedResponse != null)
					{
						string responseId = XmppSerialization.GetMessageId(encodedResponse);

						// A reply carrying a different message id is treated as an error rather
						// than returned to the caller.
						if (responseId == id)
						{
							byte[] responseData = XmppSerialization.GetDataBuffer(encodedResponse);
							result = responseData;
						}
						else
						{
							throw new XmppLibInternalException("ERROR:  Wrong Response Id");
						}
					}
				}
			}
			catch (XmppLibException)
			{
				throw;
			}
			catch (Exception)
			{
				throw new XmppLibInternalException("Error handling response.");
			}

			return result;
		}

		/// <summary>
		/// Close the stream and release the allocated resource.
		/// </summary>
		public void Shutdown()
		{
			if (this.matrixClient != null)
			{
				// ShuttingDown is set before Dispose so the client can tell a deliberate close
				// from a connection error.
				this.matrixClient.ShuttingDown = true;
				this.matrixClient.Dispose();
				// After this, property getters return null or -1, and Send throws
				// XmppLibInternalException.
				this.matrixClient = null;
			}
		}

		/// <summary>
		/// Registers Presence stanza handlers.
		/// </summary>
		/// <param name="handler">The Delegate to invoke.</param>
		public void AddPresenceHandler(PresenceHandler handler)
		{
			if (handler != null)
			{
				this.presenceHandler = handler;
				return;
			}

			throw new ArgumentNullException("handler");
		}

		/// <summary>
		/// Registers In-Band Bytestreams request handlers.
		/// </summary>
		/// <param name="handler">The delegate to invoke.</param>
		public void AddIbbHandler(IbbRequestHandler handler)
		{
			if (handler != null)
			{
				this.ibbHandler = handler;
				return;
			}

			throw new ArgumentNullException("handler");
		}

		/// <summary>
		/// Registers the debug event handler.
		/// </summary>
		/// <param name="handler">The delegate to invoke.</param>
		public void AddDebugHandler(DebugHandler handler)
		{
			if (handler != null)
			{
				this.debugHandler = handler;
				return;
			}

			throw new ArgumentNullException("handler");
		}

		/// <summary>
		/// Registers the certificate event handler.
		/// </summary>
		/// <param name="handler">The delegate to invoke.</param>
		public void AddCertificateHandler(CertificateHandler handler)
		{
			if (handler != null)
			{
				this.certificateHandler = handler;
				if (this.matrixClient != null)
				{
					// The certificate callback is wired only when a handler is given. A null
					// handler is ignored here, unlike the other Add methods, which throw.
					this.matrixClient.MatrixOnCertificate = this.OnCertificate;
				}
			}
		}

		/// <summary>
		/// Registers the reconnect event handler.
		/// </summary>
		/// <param name="handler">The delegate to invoke.</param>
		public void AddReconnectHandler(ReconnectHandler handler)
		{
			if (handler != null)
			{
				this.reconnectHandler = handler;
				return;
			}

			throw new ArgumentNullException("handler");
		}

		/// <summary>
		/// Registers the ping timeout event handler.
		/// </summary>
		/// <param name="handler">The delegate to invoke.</param>
		public void AddPingTimeoutHandler(PingTimeoutHandler handler)
		{
			if (handler != null)
			{
				this.pingTimeoutHandler = handler;
				return;
			}

			throw new ArgumentNullException("handler");
		}

		/// <summary>
		/// Tries to login using a single port.
		/// </summary>
		/// <returns>True if successful.</returns>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private bool SingleLogin()
		{
			bool success = false;
			int port;
			string blurl;
			
			foreach (var p in this.Ports)
			{
				// Configure if port number is valid
				if (Int32.TryParse(p.Value, out port) && port >= 0 && port <= 65535)
				{
					tracer.InfoMsg("SingleLogin() - configuring for valid port " + p.Value);
					this.matrixClient.Port = port;
					switch (port)
					{
						// Port 5280 uses the BOSH URI as given. Without a BOSH URI there is
						// nothing to bind to, so the port is skipped before Open is ever tried.
						case 5280:
							if (this.boshUri == null)
							{
								continue;
							}

							this.matrixClient.BoshUri = new Uri(this.boshUri);
							break;

						// Port 5281 turns the HTTP BOSH URI into its HTTPS form. Without a BOSH
						// URI the client's previous BoshUri value is left in place.
						case 5281:
							if (this.boshUri != null)
							{
								//// Change the URL per ejabberd's BOSH standards.
								//// 1) Change http to https.
								//// 2) Drop :80, if present.
								//// 3) If no other port specified after the Host, add :443

								blurl = this.boshUri;
								
								//// n.b. This is not blurl<-[0,"http"]==boshuri[0,"http"] because that's how we found out it was http.
								if (blurl.Contains(":80/http-bind"))
								{
									blurl = blurl.Replace(":80/http-bind", string.Empty);
								}

								blurl = blurl.Replace("http", "https");
								if (blurl.Contains("https-bind"))
								{
									blurl = blurl.Replace("https-bind", "http-bind");
								}
								else if (!blurl.Contains("http-bind"))
								{
									blurl += ":443/http-bind";
								}

								this.matrixClient.BoshUri = new Uri(blurl);
							}

							break;

						// Non-BOSH ports must clear BoshUri so that a URI set on an earlier pass
						// through the loop does not carry over.
						default:
							this.matrixClient.BoshUri = null;
							break;
					}

					// Runs after BoshUri is set, because the proxy lookup for 5280 and 5281 reads
					// matrixClient.BoshUri.
					XmppUtility.ConfigureForPort(this.matrixClient, this.WebProxy);
				}
				else
				{
					// The logged value is whatever TryParse left in port, which is 0 on a parse
					// failure, not the configured text.
					tracer.InfoMsg("SingleLogin() - port " + port + " is not valid. Continue and try another.");
					continue;
				}

				this.Debug("SingleLogin() - Trying port: " + this.matrixClient.Port);
				// Reset before each attempt so the check below only sees errors from this port.
				this.matrixClient.ErrorState = MatrixErrorState.None;
				success = this.matrixClient.Open();
				if (success)
				{
					tracer.InfoMsg(string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING PASS - Successfully connected to XMPP Server {0} on Port {1}", this.matrixClient.Hostname, this.matrixClient.Port));
					break;
				}
				else
				{
					// Bad credentials or a resource conflict fail the same way on every port, so
					// the loop stops and throws instead of trying the remaining ports.
					if (this.matrixClient.ErrorState == MatrixErrorState.CredentialsError ||
						this.matrixClient.ErrorState == MatrixErrorState.ResourceError)
					{
						tracer.ErrorMsg(string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - Could not connect to XMPP Server {0}.", this.matrixClient.Hostname));
						throw new XmppLibLoginException(this.matrixClient.ErrorState.ToString());
					}
				}
			}

			if (!success)
			{
				tracer.ErrorMsg(string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - Could not connect to XMPP Server {0} on any of the ports", this.matrixClient.Hostname));
			}

			return success;
		}

		/// <summary>
		/// Sends then waits for the response.
		/// </summary>
		/// <param name="jabberId">The recipient jabber id.</param>
		/// <param name="ibbRequestString">An ibb request string formatted as the following:
		/// <![CDATA[
		/// {
		///   "request_id":"1905a8f1503c44b2b994d100c904404e",
		///   "command":"openssh.image.query",
		///   "body":{
		///            "slot":"slot0",
		///            "type":"i",
		///            "referrer":"localhost"
		///          }
		/// }
		/// ]]>
		/// </param>
		/// <param name="requestId">The request ID.  This is a unique GUID + GUID.</param>
		/// <param name="responseId">The response Id.</param>
		/// <returns>Data received as a reply.</returns>
		private byte[] SendAndWait(string jabberId, byte[] ibbRequestString, string requestId, string responseId)
		{
			byte[] result = null;

			if (this.ibbTransferManager != null)
			{
				// Deliver request and wait for response on the back-channel.
				this.ibbTransferManager.SendAndWait(jabberId, ibbRequestString, requestId);

				// Decode the response into a Response object...
				result = this.ibbTransferManager.ReceiveFrom(jabberId, responseId);
			}

			return result;
		}

		private void OnPresence(object sender, PresenceEventArgs args)
		{
			if (this.presenceHandler != null && args != null)
			{
				var from = args.Presence.From.Bare;
				// Presence types other than available and unavailable are reported as Offline.
				var state = PresenceState.Offline;

				if (args.Presence.Type == PresenceType.unavailable)
				{
					state = PresenceState.Offline;
				}
				else if (args.Presence.Type == PresenceType.available)
				{
					state = PresenceState.Online;
				}

				this.presenceHandler.Invoke(from, state);
			}
		}

		private void OnRosterItem(object sender, GenericEventArgs<string> args)
		{
			// Duplicates are skipped, so each contact appears once in the roster.
			if (args != null && args.Value != null && !this.roster.Contains(args.Value))
			{
				this.roster.Add(args.Value);
			}
		}

		private void OnReconnect(object sender, Matrix.EventArgs args)
		{
			this.Debug("OnReconnect");

			if (this.reconnectHandler != null)
			{
				this.reconnectHandler();
			}
		}

		private bool OnCertificate(Matrix.CertificateEventArgs args)
		{
			bool result = false;

			this.Debug("OnCertificate");
			if (args != null && this.certificateHandler != null)
			{
				result = this.certificateHandler(args.Certificate, args.Chain, args.SslPolicyErrors);
			}

			return result;
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public void HandleRequest(object arg)
		{
			Interlocked.Decrement(ref queued);
			Interlocked.Increment(ref running);

			try
			{
				byte[] response;

				IbbRequest transferObject = arg as IbbRequest;
				if (transferObject != null)
				{
					var timeInQueue = transferObject.Stopwatch.Elapsed.TotalSeconds;

					// Handle the request by the client...
					response = this.ibbHandler(transferObject.Data);

					// Encode the Response back into a string
					byte[] encodedResponse = XmppSerialization.GetEncodedBuffer(transferObject.ResponseId, response);

					// Send the response. (SendAndForget())
					if (encodedResponse != null)
					{
						this.ibbTransferManager.SendAndForget(transferObject.Jid, encodedResponse, transferObject.ResponseId);
					}

					var totalTime = transferObject.Stopwatch.Elapsed.TotalSeconds;
					var timeToProcess = totalTime - timeInQueue;

					// req_per_min is the number of running requests times 60, divided by this
					// request's processing seconds. Example: 3 running and 0.5 s gives 360.
					perfTracer.InfoMsg(
						"et=F, status=XMPPrequest, elapsed={0:F3}, queued={1}, running={2}, time_in_queue={3:F3}, time_to_process={4:F3}, req_per_min={5:F0}",
						null,
						totalTime,
						queued,
						running,
						timeInQueue,
						timeToProcess,
						(timeToProcess > 0) ? (running * 60) / timeToProcess : 0);
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				Interlocked.Decrement(ref running);
			}
		}

		private void ReceivedIbbData(object sender, IbbTransferEventArgs args)
		{
			this.Debug("ReceivedIbbData");

			if (args != null && args.DataStream != null && this.ibbHandler != null)
			{
				byte[] encodedRequest = args.DataStream.ToArray();

				if (encodedRequest != null)
				{
					try
					{
						// Decode the raw request string into an Request.
						string messageId = XmppSerialization.GetMessageId(encodedRequest);
						byte[] data = XmppSerialization.GetDataBuffer(encodedRequest);

						// Requests that carry no data buffer are dropped without a reply.
						if (data == null)
						{
							return;
						}

						// Wrap the request data for processing.
						IbbRequest ibbRequest = new IbbRequest(messageId, data, args.Jid);

						if (ibbRequest != null)
						{
							Interlocked.Increment(ref queued);

							// Handling is moved off the receive thread so a slow handler does not
							// hold up incoming stanzas.
							ThreadPool.QueueUserWorkItem(this.HandleRequest, ibbRequest);
						}
					}
					catch (XmppLibException)
					{
						throw;
					}
					catch (Exception)
					{
						throw new XmppLibInternalException("Error handling response.");
					}
				}
			}
		}

		private void OnPingTimeout(object sender, System.EventArgs args)
		{
			this.Debug("OnPingTimeout");

			if (this.pingTimeoutHandler != null)
			{
				this.pingTimeoutHandler();
			}
		}

		public void PingServer(TimeSpan timeout)
		{
			if (this.pingManager != null)
			{
				this.pingManager.PingServer(timeout);
			}
		}

		/// <summary>
		/// Handles the generic receiving of xml.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="args">The arguments.</param>
		private void DebugXmlReceived(object sender, GenericEventArgs<string> args)
		{
			if (args != null && args.Value != null)
			{
				if (this.debugHandler != null)
				{
					this.debugHandler("<<<<<<< XML RECEIVED:\n" + args.Value + "\n<<<<<<<");
				}

				if (this.OnReceiveXml != null)
				{
					this.OnReceiveXml(this, args);
				}
			}
		}

		/// <summary>
		/// Handles the generic sending of xml.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="args">The arguments.</param>
		private void DebugXmlSent(object sender, GenericEventArgs<string> args)
		{
			if (args != null && args.Value != null)
			{
				if (this.debugHandler != null)
				{
					this.debugHandler(">>>>>>> XML SENT:\n" + args.Value + "\n>>>>>>>");
				}

				if (this.OnSendXml != null)
				{
					this.OnSendXml(this, args);
				}
			}
		}

		/// <summary>
		/// Sends a debug string to the debug handler.
		/// </summary>
		/// <param name="str">The string to send.</param>
		private void Debug(string str)
		{
			if (this.debugHandler != null && str != null)
			{
				this.debugHandler("DEBUG:  " + str);
			}
		}

		/// <summary>
		/// Sends a debug string to the debug handler.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The string to send.</param>
		private void Debug(object sender, GenericEventArgs<string> args)
		{
			if (args != null)
			{
				this.Debug(args.Value);
			}
		}

		/// <summary>
		/// Clears the managed and native resources.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the resources held by the session.
		/// </summary>
		/// <param name="disposing">Clears managed and unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					if (this.ibbTransferManager != null)
					{
						this.ibbTransferManager.Dispose();
						this.ibbTransferManager = null;
					}

					if (this.pingManager != null)
					{
						this.pingManager.Dispose();
						this.pingManager = null;
					}

					if (this.matrixClient != null)
					{
						this.matrixClient.ShuttingDown = true;
						this.matrixClient.Dispose();
						this.matrixClient = null;
					}

					this.ibbHandler = null;
					this.presenceHandler = null;
					this.debugHandler = null;
					this.certificateHandler = null;
					this.reconnectHandler = null;
					this.pingTimeoutHandler = null;
				}
			}

			////// note that disposing has been done.
			this.disposed = true;
		}
	}
}
