using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;

using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;

using IXVEVO.Imaging.Wjp.Communication.Protocol;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.DigitalSendingService;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Management;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Proprietary.IOSettings.URL;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Proprietary.IOSettings.URL.Output;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Transfer;
using IXVEVO.Imaging.Wjp.Communication.Throttle;
using IXVEVO.Imaging.Wjp.Communicator.Config.IPGManager;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;


namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services
{
	/// <summary>
	/// Class to perfrom network level operations on an MFP.
	/// 
	/// Currently discovery and transfer. 
	/// </summary>
	public class NetMfp
	: AbstractProtocolComponent, IDiscovery, ITransfer
	{
		/// <summary>
		/// Throttle object.
		/// </summary>
		private volatile IThrottle throttle;

		/// <summary>
		/// IP Time to live.
		/// </summary>
		public static int Ttl
		{
			// Each setting getter below follows the same rule: when the item cannot be read, the
			// default is written back so later reads find a stored value.
			get
			{
				try
				{
					return WSConfigShared.GetTtl();
				}
				catch (ConfigurationException) // This is horible but the eap configuration code does not have a remove all the entries
				{
					// A missing entry is stored as 4 and returned.
					WSConfigShared.SetTtl(4);
					return 4;
				}
			}
			set
			{
				// The range 1 to 255 is what fits the one-byte IP time-to-live field.
				if (value < 1 || value > 255)
				{
					throw new ArgumentException("Must be a value between 1 and 255");
				}
				WSConfigShared.SetTtl(value);
			}
		}

		/// <summary>
		/// The buffer size of the datagram passed to the probe.
		/// </summary>
		public static int BufferSize
		{
			get
			{
				try
				{
					return WSConfigShared.GetWSDiscoverySocketBufferSize();
				}
				catch (ConfigurationException) // This is horible but the eap configuration code does not have a remove all the entries
				{
					WSConfigShared.SetWSDiscoverySocketBufferSize(64000);
					return 64000;
				}
			}
			set
			{
				// Values under 4096 are refused. This sets the size of the receive buffer for each
				// datagram.
				if (value < 4096)
				{
					throw new ArgumentException("Must be a value greater than 4096");
				}
				WSConfigShared.SetWSDiscoverySocketBufferSize(value);
			}
		}

		/// <summary>
		/// The number of probe transmissions to make.
		/// </summary>
		public static int NumberProbeTransmissions
		{
			get
			{
				try
				{
					return WSConfigShared.GetNumberProbeTransmissions();
				}
				catch (ConfigurationException) // This is horible but the eap configuration code does not have a remove all the entries
				{
					WSConfigShared.SetNumberProbeTransmissions(3);
					return 3;
				}
			}
			set
			{
				// At least one transmission is required, or no probe would ever be sent.
				if (value < 1)
				{
					throw new ArgumentException("Must be a value greater than zero");
				}
				WSConfigShared.SetNumberProbeTransmissions(value);
			}
		}

		/// <summary>
		/// How long to wait between probe retransmissions.
		/// </summary>
		public static int RetransmissionDelay
		{
			get
			{
				try
				{
					return WSConfigShared.GetProbeRetransmissionDelay();
				}
				catch (ConfigurationException) // This is horible but the eap configuration code does not have a remove all the entries
				{
					WSConfigShared.SetProbeRetransmissionDelay(50);
					return 50;
				}
			}
			set
			{
				// Zero is accepted here, despite the message text.
				if (value < 0)
				{
					throw new ArgumentException("Must be a value greater than zero");
				}
				WSConfigShared.SetProbeRetransmissionDelay(value);
			}
		}

		/// <summary>
		/// How long to wait on the socket to receive either a timeout or a datagram from the network.
		/// </summary>
		public static int ReceiveTimeout
		{
			get
			{
				try
				{
					return WSConfigShared.GetProbeReceiveTimeout();
				}
				catch (ConfigurationException) // This is horible but the eap configuration code does not have a remove all the entries
				{
					WSConfigShared.SetProbeReceiveTimeout(5000);
					return 5000;
				}
			}
			set
			{
				// Zero is accepted. A socket receive timeout of 0 means ReceiveFrom waits with no
				// limit.
				if (value < 0)
				{
					throw new ArgumentException("Must be a value greater than zero");
				}
				WSConfigShared.SetProbeReceiveTimeout(value);
			}
		}
		#region LEDM - WS Integration specific members

		/// <summary>
		/// Creates an instance of NetMfp providing WS-Probe and WS-Resource Transfer function.
		/// </summary>
		/// <param name="throttle">a throttle object instance to control multithreading.</param>
		public NetMfp(IThrottle throttle)
		{
			this.throttle = throttle;
		}

		/// <summary>
		/// Sends one probe with the configured TTL and returns only the first match, or null when
		/// nothing matched.
		/// </summary>
		internal XmlDocument Probe(IPAddress ipAddress, int port, string messageId)
		{
			Collection<XmlDocument> docs = SendProbe(ipAddress, port, messageId, Ttl);
			if ( docs == null || docs.Count <= 0 )
				return null;
			return docs[0];
		}

		/// <summary>
		/// Returns every match collected for this probe, or null rather than an empty collection
		/// when nothing matched.
		/// </summary>
		internal Collection<XmlDocument> MultiProbe(IPAddress ipAddress, int port, string messageId)
		{
			Collection<XmlDocument> docs = SendProbe(ipAddress, port, messageId, Ttl);
			if ( docs == null || docs.Count <= 0)
				return null;
			return docs;
		}

		internal Collection<XmlDocument> MultiProbe(IPAddress ipAddress, int port)
		{
			return MultiProbe(ipAddress, port, null);

		}

		/// <summary>
		/// Initiates a WS-Probe at the specified <paramref name="ipAddress"/>.
		/// 
		/// A non-null value will be returned when a probe match is returned from 
		/// the attempted probe.
		/// </summary>
		/// <param name="ipAddress">network address of device to probe.</param>
		/// <returns>An XmlDocument containing a WS-Probe Match document if the probe 
		/// at the specified <paramref name="ipAddress"/> is successful, <see langword="null" /> otherwise.</returns>
		public XmlDocument Probe(IPAddress ipAddress)
		{
			// 3702 is the standard WS-Discovery port.
			return Probe(ipAddress,3702,null);
		}

		/// <summary>
		/// Initiates a WS-Probe at the multicast address
		/// at the specified <paramref name="port"/> with the specified <paramref name="ttl"/>.
		/// 
		/// A non-null value will be returned when a probe match is returned from 
		/// the attempted probe.
		/// </summary>
		/// <param name="port">The destination port to send the probe to.</param>
		/// <param name="ttl">The ip time to live to set for the probe.</param>
		/// <returns>An XmlDocument containing a WS-Probe Match document if the probe 
		/// at the multicast address on <paramref name="port"/>
		/// with time to live set to <paramref name="ttl"/> is successful, <see langword="null" /> otherwise.</returns>
		public Collection<XmlDocument> Probe(int port, int ttl)
		{
			// Sends to the multicast group, so replies from several devices may be collected. Null
			// means there were no matches.
			Collection<XmlDocument> docs = SendProbe(WSHelper.MulticastAddress, port, ttl);
			if (docs == null || docs.Count <= 0 )
				return null;
			return docs;
		}

		/// <summary>
		/// This function is used to Adapt between WS-Probe and LEDM based on originalProbeMatch param.
		///   - To Probe with Adapt request pass only the IP Adress.
		///   - To get the adapted probematch, if already probe match is available, pass the probematch
		///     along with the IP Address to the function.
		/// </summary>
		/// <param name="ipAddress"></param>
		/// <param name="originalProbeMatch"></param>
		/// <param name="adaptIfLEDM"></param>
		/// <param name="allowWSNetworkDevices"></param>
		/// <param name="allowWSProxyDevices"></param>
		/// <param name="skipDSSCallforAdaptedProbeMatch">If already got the adapted probematch don't make DSS calls again to adapt probematch</param>
		/// <returns></returns>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly",
			MessageId = "Multi"), SuppressMessage("Microsoft.Design",
			"CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode"),
		SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly",
			MessageId = "LEDM"), SuppressMessage("Microsoft.Design",
			"CA1031:DoNotCatchGeneralExceptionTypes")]
		public Collection<WSProbeResult> MultiProbeAndAdapt(IPAddress ipAddress, XmlDocument originalProbeMatch, bool adaptIfLEDM, bool allowWSNetworkDevices, bool allowWSProxyDevices, bool skipDSSCallforAdaptedProbeMatch)
		{
			// Results accumulate across ports, so a later port sees the earlier port's results
			// again in the evaluation loop.
			Collection<WSProbeResult> probeResults = new Collection<WSProbeResult>();
			// Ports are tried in order: the standard discovery port first, then the proxy port.
			// The proxy port is skipped if it equals the one already listed.
			List<int> ports = new List<int>();
			if (allowWSNetworkDevices)
				ports.Add(3702);
			if(allowWSProxyDevices)
			{
				int p = WSHelper.LedmProxyDiscoveryPort;
				if ( ! ports.Contains(p) )
					ports.Add(p);
			}
			foreach(int dstPort in ports)
			{
				DateTime probeStart;
				DateTime probeEnd;
				// With no supplied match, a fresh probe is sent. Otherwise the supplied match is
				// evaluated once per port without any network traffic.
				if (originalProbeMatch == null)
				{
					probeStart = System.DateTime.Now;
					Collection<XmlDocument> probeMatches = this.MultiProbe(ipAddress, dstPort);
					probeEnd = System.DateTime.Now;
					TimeSpan probeTime = TimeSpan.FromTicks(probeEnd.Ticks - probeStart.Ticks);
					if (probeMatches != null)
					{

						foreach (XmlDocument probeMatch in probeMatches)
						{
							WSProbeResult probeResult = new WSProbeResult();
							probeResult.ProbeTime = probeTime;
							// MaxValue marks that no adaptation was timed.
							probeResult.AdaptTime = TimeSpan.MaxValue;
							probeResult.OriginalProbeMatch = probeMatch;
							probeResults.Add(probeResult);
						}

					}
				}
				else
				{
					WSProbeResult probeResult = new WSProbeResult();
					// MaxValue marks that no probe was sent for this result.
					probeResult.ProbeTime = TimeSpan.MaxValue;
					probeResult.AdaptTime = TimeSpan.MaxValue;
					probeResult.OriginalProbeMatch = originalProbeMatch;
					probeResults.Add(probeResult);
				}
				bool gotProbeMatch = false;
				// Results filtered out by the proxy or network flags stay in the collection with
				// IsValid left unset.
				foreach (WSProbeResult probeResult in probeResults)
				{
					if (probeResult.OriginalProbeMatch != null)
					{
						XmlElement docElem = probeResult.OriginalProbeMatch.DocumentElement;
						if (docElem != null)
						{
							if (WSHelper.IsProxiedDevice(docElem))
							{
								probeResult.IsProxied = true;
								if (!allowWSProxyDevices)
									continue;
							}
							else
							{
								probeResult.IsProxied = false;
								if (!allowWSNetworkDevices)
									continue;
							}

							// An LEDM device
							if (WSHelper.IsHPLedmDevice(docElem))
							{
								r.Debug("MultiProbeAndAdapt() - LEDM device present at ip " + ipAddress.ToString());
								probeResult.IsLEDMDevice = true;
								if (adaptIfLEDM)
								{
									try
                                    {
                                        probeStart = System.DateTime.Now;

                                        // When the skip flag is set, AdaptedProbeMatch keeps
                                        // whatever it already held, yet the result is still marked
                                        // valid.
                                        if(!skipDSSCallforAdaptedProbeMatch)
										    probeResult.AdaptedProbeMatch = this.GetAdaptedProbeMatch(
											    probeResult.OriginalProbeMatch);

										WSProbeResult tmp = (WSProbeResult)probeResult;
                                        probeEnd = System.DateTime.Now;
										tmp.AdaptTime = TimeSpan.FromTicks(probeEnd.Ticks - probeStart.Ticks);
										probeResult.IsValid = true;
										gotProbeMatch = true;
									}
									catch (Exception exception)
									{
										// A failed adaptation leaves the result invalid and lets
										// the port loop continue, so the next port may still be
										// probed.
										r.Warning("MultiProbeAndAdapt() - Caught exception trying to get adapted probe match", exception);
										probeResult.IsValid = false;
										probeResult.AdaptedProbeMatch = null;
									}
								}
							}
							// A device that supports the schemas proposed for mfps and scanners
							else if (WSHelper.GetDeviceModelFromProbeMatch(probeResult.OriginalProbeMatch.DocumentElement) != null &&
								WSHelper.GetNicModelFromProbeMatch(probeResult.OriginalProbeMatch.DocumentElement) != null)
							{
								r.Debug("MultiProbeAndAdapt() - non-LEDM IPG WS-Discovery compliant device present at - " + ipAddress.ToString());
								probeResult.IsValid = true;
								gotProbeMatch = true;
							}
							else
							{
								r.Debug("MultiProbeAndAdapt() - Device Model OR/AND NIC Model are NULL - Legacy device present at " + ipAddress.ToString());
							}
						}

					}
				}
				// Stops at the first port that produced a valid match, so the proxy port is probed
				// only when the standard port gave nothing usable.
				if (gotProbeMatch)
					break;
			}
			return probeResults;
		}

		/// <summary>
		/// Gets an adapted probe match with using the provided credentials.
		/// </summary>
		/// <param name="ledmProbeMatch">XmlDocument LEDM probe match.</param>
		/// <param name="cred">Credentials.</param>
		/// <returns></returns>
		public XmlDocument GetAdaptedProbeMatch(XmlDocument ledmProbeMatch, WebCredential cred)
		{
			if (ledmProbeMatch == null)
				throw new ArgumentNullException("ledmProbeMatch");
			Uri u = WSHelper.LedmAdaptorUri;
			// With no adaptor address configured, null is returned without contacting any service.
			if (u == null)
				return null;
			EndpointAddress ea = new EndpointAddress(u.ToString());
			GetAdaptedProbeMatchResponse resp = null;
			// The channel factory is disposed before the reply is parsed. The HTTPS scheme selects
			// a transport-secured binding.
			using (ChannelFactory<IDigitalSendingService> cf = new ChannelFactory<IDigitalSendingService>(GetDiscoveryBinding(u), ea))
			{
				WSInternalHelper.SetTransportCredentials(cf, cred);
				cf.Open();
				resp = cf.CreateChannel().GetAdaptedProbeMatch(new GetAdaptedProbeMatchRequest(ledmProbeMatch.OuterXml));
			}
			if (resp == null || resp.WSProbeMatch == null)
				return null;
			else
			{
				XmlDocument doc = null;
				// A malformed reply returns an empty XmlDocument with no DocumentElement, not
				// null.
				try
				{
					doc = new XmlDocument();
					doc.LoadXml(resp.WSProbeMatch);

				}
				catch (XmlException)
				{
				}

				return doc;
			}
		}

		/// <summary>
		/// Gets an adapted probe match without using credentials.
		/// </summary>
		/// <param name="ledmProbeMatch"></param>
		/// <returns></returns>
		public XmlDocument GetAdaptedProbeMatch(XmlDocument ledmProbeMatch)
		{
			// The cast picks the credential overload with an anonymous credential.
			return this.GetAdaptedProbeMatch(ledmProbeMatch,(WebCredential) null);
		}



		internal static Binding GetDiscoveryBinding(Uri uri)
		{
			// The scheme comparison ignores case. Any scheme other than https gets a binding
			// without security.
			if (StringComparer.OrdinalIgnoreCase.Compare(uri.Scheme, "https") == 0)
			{
				return GetDiscoveryBinding();
			}
			else
			{
				return GetDiscoveryBindingNoSecurity();
			}
		}

		private static Binding GetDiscoveryBinding()
		{
			return WSInternalHelper.GetBsiHttpBindingSecurityModeTransport(typeof(IDiscovery).FullName);
		}

		private static Binding GetDiscoveryBindingNoSecurity()
		{
			return WSInternalHelper.GetBsiHttpBindingSecurityModeNone(typeof(IDiscovery).FullName);
		}

		private Collection<XmlDocument> SendProbe(IPAddress ipAddress, int port, int ttl)
		{
			return this.SendProbe(ipAddress, port, null, ttl);
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"), SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		private Collection<XmlDocument> SendProbe(IPAddress ipAddress, int port, string messageId, int ttl)
		{
			// Initialize the resulting collection
			Collection<XmlDocument> probeResult = new Collection<XmlDocument>();
			DateTime probeStart = System.DateTime.Now;
			try
			{
				// The throttle is keyed by IP address and waits up to 60 seconds. On timeout the
				// method returns before the try/finally, so a token that was never acquired is
				// never released.
				this.throttle.WaitOne(ipAddress.ToString(), TimeSpan.FromSeconds(60));
			}
			catch (TimeoutException)
			{
				// We didn't get a token to use the network within the minute,
				// return the empty collection.
				r.Error("SendProbe() - Throttle timed out on IP Address: " + ipAddress.ToString());
				return probeResult;
			}
			try
			{
				// Build a probe document given the message id
				if (messageId == null)
					messageId = "uuid:" + Guid.NewGuid().ToString();
				string probeDoc = WSInternalHelper.GetProbeDocumentString(messageId);
				if (probeDoc == null)
					return probeResult;

				// Port 0 lets the system choose an ephemeral local port.
				EndPoint localEp = new IPEndPoint(WSHelper.LocalIPAddress, 0);
				byte[] sendData = new ASCIIEncoding().GetBytes(probeDoc);

				Socket socket = null;
				try
				{
					socket = new Socket(AddressFamily.InterNetwork,
						SocketType.Dgram, ProtocolType.Udp);

					// The receive timeout makes ReceiveFrom throw a SocketException, which ends
					// listening for the current transmission.
					socket.SetSocketOption(SocketOptionLevel.Socket,
						SocketOptionName.ReceiveTimeout,
						NetMfp.ReceiveTimeout);

					socket.SetSocketOption(SocketOptionLevel.IP,
						SocketOptionName.MulticastTimeToLive,
						ttl);

					socket.Bind(localEp);

					IPAddress curIp = ipAddress;

					IPEndPoint remoteEp = new IPEndPoint(curIp, port);
					bool firstUnicastMatch = false;

					// Send and attempt to receive probe matches NumberProbeTransmissions
					for (int loop = 0; loop < NetMfp.NumberProbeTransmissions; loop++)
					{
						socket.SendTo(sendData, remoteEp);
						while (true)
						{
							try
							{
								// A fresh buffer of the configured size is allocated for each
								// datagram.
								byte[] data = new byte[NetMfp.BufferSize];
								EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
								int received = socket.ReceiveFrom(data, ref sender);
								string dret = Encoding.UTF8.GetString(data, 0, received);
								// Ignore null responses
								if (dret == null)
									continue;
								XmlDocument doc = new XmlDocument();
								try
								{
									// Attempt to load the XML document
									doc.LoadXml(dret);
								}
								catch (XmlException)
								{
								}
								// If the xml document load failed, keep listening
								if (doc == null)
									continue;
								// If this is not a probe match document post-back,
								// then keep listening.
								if (WSHelper.IsProbeMatch(doc.DocumentElement) == false)
									continue;
								// If this is not a supported device probe match document post-back,
								// then keep listening.
								if (WSHelper.IsHPDevice(doc.DocumentElement) == false)
									continue;
								// Ensure this probe match corresponds to the message id.
								if (WSHelper.MatchesMessageId(messageId, doc.DocumentElement) == false)
									continue;
								// If this probe match is a duplicate of one already received,
								// then keep listening.
								if (WSHelper.IsDuplicateProbeMatch(probeResult, doc.DocumentElement))
									continue;
								// Add the probe result
								probeResult.Add(doc);
								// A unicast probe to the discovery port is done at the first match;
								// otherwise loop for the rest of the probe
								if (curIp.ToString().Equals(WSHelper.MulticastAddress.ToString()) == false &&
									port == 3702)
								{
									// A unicast probe to port 3702 expects a single device and
									// stops at its first match. Multicast probes, or probes to
									// other ports, keep collecting through every transmission.
									firstUnicastMatch = true;
									r.Debug("Got a probe match for Unicast Address" + curIp.ToString() + " Dst Port:" + port.ToString());
									break;
								}
							}
							catch (SocketException ex)
							{
								// This is the normal exit after the receive timeout, as well as
								// the exit on other socket errors.
								r.Debug("SendProbe() - Socket Exception caught,SocketErrorCode : " + ex.SocketErrorCode);
								break;
							}
						}
                        if (firstUnicastMatch)
							break;
					}
				}
				finally
				{
					if (socket != null)
					{
						socket.Close();
						socket = null;
					}
				}
				DateTime probeEnd = System.DateTime.Now;
				TimeSpan probeTime = TimeSpan.FromTicks(probeEnd.Ticks - probeStart.Ticks);
				r.Info("SendProbe() - Total time in SendProbe is: " + probeTime.ToString());
				return probeResult;
			}
			finally
			{
				// The token is released here on every path once it was acquired, including the
				// early return for a null probe document.
				this.throttle.Release(ipAddress.ToString());
			}
		}

		/// <summary>
		/// Gets an XmlElement representation of the resource document at the
		/// endpoint address described by <paramref name="xpathProbeMatch"/> given credentials
		/// <paramref name="creds"/>.
		/// </summary>
		/// <param name="xpathProbeMatch">The probe match from the device.</param>
		/// <param name="creds">The credentials to use.  This may be a list of zero items or null; if so, anonymous communication will occur.</param>
		/// <param name="isLEDMAdapted">Specifies if the probe match has been adapted to LEDM format.</param>
		/// <returns>The element as an <code>XmlElement</code>.  If any of the <paramref name="creds"/> worked, the <see cref="IXVEVO.Imaging.Wjp.Sdk.Core.Framework.Credential"/> that worked is updated to <see cref="IXVEVO.Imaging.Wjp.Sdk.Core.Framework.CredentialState.Worked"/>; a credential rejected by message security is updated to <see cref="IXVEVO.Imaging.Wjp.Sdk.Core.Framework.CredentialState.Failed"/>.</returns>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public XmlElement Get(IXPathNavigable xpathProbeMatch, CredentialList creds, bool isLEDMAdapted)
		{
			// Null input yields null instead of an exception.
			if (xpathProbeMatch == null)
				return null;

			XmlElement transferJournal = null;

			EndpointAddress epa = WSHelper.GetIpv4TransferEndpointAddressFromProbeMatch(
				xpathProbeMatch, isLEDMAdapted);
			if (epa != null)
			{
				bool worked = false;

				// Credentials are tried in list order. Entries that are not WebCredential are
				// skipped.
				if (creds != null && creds.Count > 0)
				{
					foreach (Credential cred_ in creds)
					{
						WebCredential cred = cred_ as WebCredential;
						if (cred == null)
							continue;
						try
						{
							transferJournal = this.Get(epa, (ResourceURI) null,
								(SelectorSet) null, cred);
							// A null body counts as not working, and the next credential is tried.
							if (transferJournal != null)
							{
								worked = true;
								cred.State = CredentialState.Worked;
								break;
							}
						}
						catch (MessageSecurityException)
						{
							// Only a message security rejection marks a credential Failed. Other
							// errors leave its state unchanged.
							cred.State = CredentialState.Failed;
							transferJournal = null;
							continue;
						}
						catch (Exception)
						{
							transferJournal = null;
							continue;
						}
					}
				}
				// Anonymous access is the fallback both with no credentials and after every
				// credential fails. Errors are swallowed, so the caller sees null.
				if (!worked)
				{
					try
					{
						transferJournal = this.Get(epa,null,null,null);
					}
					catch (EndpointNotFoundException enfe)
					{
						transferJournal = null;
						r.Debug("Get() - EndpointNotFoundException caught", enfe);
					}
					catch (Exception e)
					{
						transferJournal = null;
						r.Debug("Get() - Exception caught", e);
					}
				}
			}
			return transferJournal;
		}

		/// <summary>
		/// Gets an XML document from the <paramref name="endpointAddress"/> 
		/// representing a resource.
		/// </summary>
		/// <param name="endpointAddress">The endpoint address.</param>
		/// <param name="resourceUri">The resource Uri.</param>
		/// <param name="ss">The selectors for locating.</param>
		/// <param name="cred">The credential.</param>
		/// <returns>
		/// The body of the transfer response.
		/// 
		/// An exception will occur if the operation fails as defined by 
		/// the underlying SOAP protocol.  Any network connectivity issues
		/// casued by shutting down the system can cause a number of transient 
		/// network exceptions to occur.  Your code must be ready to handle them.
		/// </returns>
		public XmlElement Get(EndpointAddress endpointAddress, ResourceURI resourceUri,
			SelectorSet ss, WebCredential cred)
		{
			if (endpointAddress == null)
				throw new ArgumentNullException("endpointAddress");
			// The URI from the endpoint picks the secured or unsecured transfer binding.
			return Get(endpointAddress.Uri, endpointAddress, resourceUri,
					ss, cred);
		}

		private static Binding GetTransferBinding(Uri uri)
		{
			if (StringComparer.OrdinalIgnoreCase.Compare(uri.Scheme, "https") == 0)
			{
				return GetTransferBinding();
			}
			else
			{
				return GetTransferBindingNoSecurity();
			}
		}

		private static Binding GetTransferBinding()
		{
			return WSInternalHelper.GetBsiHttpBindingSecurityModeTransport(typeof(ITransfer).FullName);
		}

		private static Binding GetTransferBindingNoSecurity()
		{
			return WSInternalHelper.GetBsiHttpBindingSecurityModeNone(typeof(ITransfer).FullName);
		}

		private static XmlElement Get(Uri uri, EndpointAddress endpointAddress, ResourceURI resourceUri,
			SelectorSet ss, WebCredential cred)
		{
			XmlElement xmlResult = null;

			using (ChannelFactory<Resource> channelResourceFactory =
				new ChannelFactory<Resource>(
				GetTransferBinding(uri), endpointAddress))
			{
				xmlResult = Get(channelResourceFactory, resourceUri, ss, cred);
			}
			return xmlResult;
		}
		private static XmlElement Get(ChannelFactory<Resource> channel,
			ResourceURI resourceUri, SelectorSet ss, WebCredential cred)
		{
			WSInternalHelper.SetTransportCredentials(channel, cred);
			channel.Open();
			Resource proxy = channel.CreateChannel();

			GetRequest getRequest = new GetRequest();
			getRequest.ResourceURI = resourceUri;
			getRequest.SelectorSet = ss;

			GetResponse getResponse;
			try
			{
				// On a SecurityNegotiationException the request is retried once. A second failure
				// propagates to the caller.
				getResponse = proxy.Get(getRequest);
			}
			catch (SecurityNegotiationException)
			{
				// Try it again because web service has a bug
				getResponse = proxy.Get(getRequest);
			}
			finally
			{
				// A faulted channel is aborted, because Close on a faulted channel throws.
				IClientChannel clientChannel = (IClientChannel)proxy;
				if (clientChannel.State != CommunicationState.Faulted)
				{
					clientChannel.Close();
				}
				else
				{
					clientChannel.Abort();
				}
			}

			// The body is taken from the response after the client channel is closed, and only
			// then is the factory closed.
			XmlElement el = getResponse.Body;
			channel.Close();
			return el;
		}
	}
		#endregion LEDM - WS Integration specific members
}
