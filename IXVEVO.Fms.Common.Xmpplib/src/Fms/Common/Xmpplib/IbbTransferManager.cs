// OWASP Note: We believe that this file does not alter nor expose any sensitive data.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using IXVEVO.Fms.Common.Diagnostic;
using Matrix;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.IBB;
using Error = Matrix.Xmpp.Client.Error;
using ErrorCondition = Matrix.Xmpp.Base.ErrorCondition;

namespace IXVEVO.Fms.Common.Xmpplib
{
	/// <summary>
	/// A class to handle a java IBB bytestream data
	/// </summary>
	internal partial class IbbTransferManager : ITransferManager, IDisposable
	{
		#region IbbTransferManagerBase
		#region Class Variables

		private IMatrixClient _internalClient;

		/// <summary>
		/// Sent in every Open and used as the buffer size for each Data read. With 4096, a
		/// 10000-byte payload goes out as three Data iqs of 4096, 4096 and 1808 bytes.
		/// </summary>
		private int ibbBlockSize = 4096;
		/// <summary>
		/// In seconds; multiplied by 1000 for WaitOne, so 60 gives a 60000 ms wait.
		/// </summary>
		private int ibbTimeoutSec = 60;

		/// <summary>
		/// Synchronized list containing all transfers taking place simultaneously.
		/// </summary>
		/// <remarks>
		/// This will be used to associate the Response sent back to each transfer,
		/// and pass it along to the current transfer's events.
		/// </remarks>
		internal List<IbbTransferEventArgs> Transfers = new List<IbbTransferEventArgs>();
		/// <summary>
		/// Keyed by sid and locked on the dictionary itself. Dictionary.Add throws on a duplicate
		/// key, so only one ReceiveFrom can wait on a given response id at a time.
		/// </summary>
		internal Dictionary<string, ResponseSubscription> Subscriptions = new Dictionary<string, ResponseSubscription>();

		/// <summary>
		/// Serializes Iq id generation across threads.
		/// </summary>
		private object syncRoot = new object();

		#endregion Class Variables

		#region Class Properties

		///<summary>
		/// Sets/Gets the IMatrixClient to be used in the transfer.
		///</summary>
		///<remarks>
		/// Make sure that the client is set before calling any functionality.
		///</remarks>
		public IMatrixClient MatrixClient
		{
			get { return _internalClient; }
			set
			{
				_internalClient = value;
				if (_internalClient != null)
				{
					// Attaches the handlers that route incoming IBB messages and iqs on this
					// client into the manager.
					_internalClient.MatrixOnMessage += XmppClient_OnMessage;
					_internalClient.MatrixOnIq += XmppClient_OnIq;
				}
			}
		}

		public int IbbBlockSize
		{
			get { return ibbBlockSize; }
			set { ibbBlockSize = value; }
		}

		public int IbbTimeoutSec
		{
			get { return ibbTimeoutSec; }
			set { ibbTimeoutSec = value; }

		}

		#endregion Class Properties

		/// <summary>
		/// Event that gets raised is an error has occurred with an IBB transfer.
		/// </summary>
		public event EventHandler<IbbTransferEventArgs> SendIbbError;

		/// <summary>
		/// Event that gets raised after we received an IBB data transfer completely.
		/// </summary>
		public event EventHandler<IbbTransferEventArgs> ReceivedIbbData;

		/// <summary>
		/// Event that gets raised whenever we get a debug message to print in our IBBTransferManager.
		/// </summary>
		public event EventHandler<GenericEventArgs<string>> IbbOnDebug;

		#region Class Constructors

		/// <summary>
		/// Default Constructor for class
		/// </summary>
		/// <param name="client"></param>
		/// <exception cref="ArgumentNullException">Thrown if client is null</exception>
		public IbbTransferManager(IMatrixClient client)
		{
			if (client == null)
			{
				throw new ArgumentNullException("client");
			}

			// Hooked before any send, so an error reply always releases a SendAndWait or
			// ReceiveFrom waiting on that transfer.
			SendIbbError += SendIbbErrorEventHandler;

			MatrixClient = client;
          
			requestConsolidator = new RequestConsolidator<IbbTransferManager.IqFilterArgs>(this.MatrixSend);
		}

		/// <summary>
		/// Iqs queued without a callback or state go out as plain sends. The others go through
		/// IqFilter, so the peer's reply reaches the callback with the transfer as state.
		/// </summary>
		private void MatrixSend(IbbTransferManager.IqFilterArgs args)
		{
			if (args.IbbEventArgs == null || args.EventArgs == null)
			{
				this.MatrixClient.Send(args.Iq);
				this.Debug("IQ Sent");
			}
			else
			{
				this.MatrixClient.IqFilter.SendIq(args.Iq, args.IbbEventArgs, args.EventArgs);
				this.Debug("IQFilter Sent");
			}
		}

		private void SendIbbErrorEventHandler(object o, IbbTransferEventArgs args)
		{
			if (o != null && args != null)
			{
				// Emergency!!! Let's OpenFinish.Set() to unclogg LockWaits..
				SignalSubscription(args);
				args.isError = true;
				args.OpenFinished.Set();
			}
		}

		#endregion Class Constructors
		#endregion IbbTransferManagerBase

		#region IbbTransferManager



		#region ITransferManager implementation

		///<summary>
		/// Sends data IBB to the destination without waiting for the handshake.
		///</summary>
		/// <param name="user">Jabber Id to send to, with resource.</param>
		/// <param name="data">Data to send.</param>
		/// <param name="requestId">Request Id for the real data.</param>
		public void SendAndForget(string user, byte[] data, string requestId)
		{
			// An empty user or null data does nothing. Only the Open is queued here; Data and
			// Close follow from the result callbacks.
			Debug("SendAndForget");
			if (!string.IsNullOrEmpty(user) && data != null)
			{
				IbbTransferEventArgs ea = new IbbTransferEventArgs
												{
													Jid = new Jid(user),
													DataSize = data.Length,
													DataStream = new MemoryStream(data),
													Sid = requestId
												};
				// Stays unsignaled until the peer answers the Open, either with a result or an
				// error.
				ea.OpenFinished.Reset();
				SendIBBOpen(ea);
			}
		}

		///<summary>
		/// Sends data IBB to the destination, and waits for IbbTransferEventArgs.OpenFinished to be signaled
		///</summary>
		///<param name="user">Jabber Id to send to, with resource.</param>
		///<param name="data">Data to send.</param>
		/// <param name="requestId">Request Id for the real data.</param>
		///<exception cref="XmppLibCommunicationException">
		/// Throws XmppLibCommunicationException on Send Timeout
		///</exception>
		///<exception cref="XmppLibServiceUnavailableException">
		/// Throws XmppLibServiceUnavailableException if the destination returned an error.
		///</exception>
		[SuppressMessage("Microsoft.Portability", "CA1903:UseOnlyApiFromTargetedFramework",
			MessageId = "System.Threading.WaitHandle.#WaitOne(System.Int32)")]
		public void SendAndWait(string user, byte[] data, string requestId)
		{
			Debug("SendAndWait");
			if (!string.IsNullOrEmpty(user) && data != null)
			{
				IbbTransferEventArgs ea = new IbbTransferEventArgs
												{
													Jid = new Jid(user),
													DataSize = data.Length,
													DataStream = new MemoryStream(data),
													Sid = requestId
												};
				ea.OpenFinished.Reset();
				SendIBBOpen(ea);
				// OpenFinished signals when the Open is accepted, not when all data is delivered.
				// The data blocks and the Close continue through callbacks after this returns.
				if (!ea.OpenFinished.WaitOne(IbbTimeoutSec * 1000))
				{
					throw new XmppLibCommunicationException("Send Timeout");
				}
				else if (ea.isError == true)
				{
					throw new XmppLibServiceUnavailableException("Destination Offline");
				}
			}
		}

		///<summary>
		/// Waits for incoming data and returns the result
		///</summary>
		///<returns>
		/// Returns a Stream with the Response
		///</returns>
		/// <param name="jabberId">Jabber ID to receive data from.</param>
		/// <param name="responseId">Request ID associated with the return data.</param>
		///<exception cref="XmppLibTimeoutException">
		/// Throws XmppLibTimeoutException on Receive Timeout
		///</exception>
		///<exception cref="XmppLibInternalException">
		/// Throws an XmppLibInternalException if the EventArgs or the Data Stream of the returned arguments are null
		///</exception>
		///<exception cref="XmppLibCommunicationException">
		/// Throws a XmppLibCommunicationException if error is returned.
		///</exception>
		[SuppressMessage("Microsoft.Portability", "CA1903:UseOnlyApiFromTargetedFramework",
				MessageId = "System.Threading.WaitHandle.#WaitOne(System.Int32)")]
		public byte[] ReceiveFrom(string jabberId, string responseId)
		{
			// The subscription must exist before the peer's Close arrives. A Close with no
			// subscription is not remembered, and the wait then times out. A null or empty
			// responseId returns null without waiting.
			Debug("ReceiveFrom");
			byte[] stream = null;
			ResponseSubscription rs = AddSubscription(responseId);
			if (rs != null)
			{
				try
				{
					if (!rs.ResponseEvent.WaitOne(IbbTimeoutSec * 1000))
					{
						throw new XmppLibTimeoutException("Receive Timeout");
					}
					if (rs.ResponseEventArgs == null || rs.ResponseEventArgs.DataStream == null)
					{
						throw new XmppLibInternalException(
							"Client Response Internal Error");
					}
					if (rs.ResponseEventArgs.isError)
					{
						throw new XmppLibCommunicationException("Client Response Error");
					}
					// Copied out before RemoveSubscription in the finally block closes the
					// DataStream.
					stream = rs.ResponseEventArgs.DataStream.ToArray();
				}
				finally
				{
					// Removed on every path, including timeout and error, so the id can be
					// subscribed again.
					RemoveSubscription(responseId);
				}
			}
			return stream;
		}
		#endregion ITransferManager implementation

		#endregion IbbTransferManager

		#region Requestconsolidator

		private IRequestConsolidator<IqFilterArgs> requestConsolidator = null;

		/// <summary>
		/// One queued outgoing iq. A null handler or state means a plain send with no reply
		/// routing.
		/// </summary>
		public class IqFilterArgs
		{
			public Iq Iq { get; set; }
			public EventHandler<IqEventArgs> IbbEventArgs { get; set; }
			public Object EventArgs { get; set; }

			public IqFilterArgs(Iq iq, EventHandler<IqEventArgs> ibbEventArgs, Object eventArgs)
			{
				this.Iq = iq;
				this.IbbEventArgs = ibbEventArgs;
				this.EventArgs = eventArgs;
			}

			public IqFilterArgs(Iq iq)
			{
				this.Iq = iq;
				this.IbbEventArgs = null;
				this.EventArgs = null;
			}
		}

		#endregion

		#region IDisposable member

		// Flag: Has Dispose already been called?
		private bool disposed = false;

		// Public implementation of Dispose pattern callable by consumers.
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		// Protected implementation of Dispose pattern.
		protected virtual void Dispose(bool disposing)
		{
			// Only the consolidator is disposed here; the client is not.
			if (!disposed)
			{
				if (disposing)
				{
					this.requestConsolidator.Dispose();
				}
			}
			disposed = true;
		}

		#endregion
	}
}
