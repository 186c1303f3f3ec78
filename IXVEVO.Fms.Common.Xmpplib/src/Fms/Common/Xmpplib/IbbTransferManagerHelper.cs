// OWASP Note: We believe that this file does not alter nor expose any sensitive data.

using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using IXVEVO.Fms.Common.Utility;
using Matrix;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.IBB;
using Error = Matrix.Xmpp.Client.Error;
using ErrorCondition = Matrix.Xmpp.Base.ErrorCondition;

namespace IXVEVO.Fms.Common.Xmpplib
{
	partial class IbbTransferManager
	{

		#region IbbTransferManagerHelper

		#region Event Handlers

		/// <summary>
		/// Data carried in a message stanza gets the same sid and jid check as an iq, but no reply
		/// is sent, so a rejected block is dropped silently.
		/// </summary>
		internal void XmppClient_OnMessage(object sender, MessageEventArgs args)
		{
			Debug("XmppClient_OnMessage");
			if (args != null && args.Message != null)
			{
				var data = args.Message.Element<Data>();
				if (data != null)
				{
					ProcessIBBData(data, args.Message.From);
				}
			}
		}

		#endregion Event Handlers

		#region Subscription Methods

		/// <summary>
		/// Hands the finished transfer to a waiting ReceiveFrom. If no subscription exists for the
		/// sid, nothing happens and the signal is not kept.
		/// </summary>
		internal void SignalSubscription(IbbTransferEventArgs args)
		{
			if (args != null && string.IsNullOrEmpty(args.Sid)==false)
			{
				lock (Subscriptions)
				{
					if (Subscriptions.ContainsKey(args.Sid))
					{
						ResponseSubscription rSubscription = Subscriptions[args.Sid];
						if (rSubscription != null)
						{
							rSubscription.ResponseEventArgs = args;
							if (rSubscription.ResponseEvent != null)
								rSubscription.ResponseEvent.Set();
						}
					}
				}
			}
		}

		/// <summary>
		/// The event is set to release any waiter before the entry goes away. A sid that is not
		/// present is a no-op.
		/// </summary>
		internal void RemoveSubscription(string sid)
		{
			Debug("RemoveSubscription");
			lock (Subscriptions)
			{
				if (Subscriptions.ContainsKey(sid))
				{
					ResponseSubscription rSubscription = Subscriptions[sid];
					if (rSubscription != null)
					{
						if (rSubscription.ResponseEvent != null)
							rSubscription.ResponseEvent.Set();
						if (rSubscription.ResponseEventArgs != null && rSubscription.ResponseEventArgs.DataStream != null)
							CloseStream(rSubscription.ResponseEventArgs);
						rSubscription = null;
						Subscriptions.Remove(sid);
					}
				}
			}
		}

		/// <summary>
		/// Adds a returnId/Response Subscription to the list of existing items being listened too
		/// </summary>
		/// <remarks>
		/// The ResponseEvent of the subscription is signaled once we get the response.
		/// </remarks>
		/// <param name="sid">The sid (unique Identifier) to search for</param>
		/// <returns>A Response Subscription or null if the sid is null or empty</returns>
		internal ResponseSubscription AddSubscription(string sid)
		{
			Debug("AddSubscription");
			ResponseSubscription rSubscription = null;
			if (!string.IsNullOrEmpty(sid))
			{
				rSubscription = new ResponseSubscription();
				if (rSubscription != null)
				{
					// AutoResetEvent, so one successful wait consumes the signal.
					AutoResetEvent are = new AutoResetEvent(false);
					if (are != null)
					{
						rSubscription.ResponseEvent = are;
						lock (Subscriptions)
						{
							// Throws ArgumentException if the sid is already subscribed.
							Subscriptions.Add(sid, rSubscription);
						}
					}
				}
			}
			return rSubscription;
		}

		#endregion Subscription Methods

		internal IbbTransferEventArgs GetIbbTransferEventArgs(string sid)
		{
			Debug("GetIbbTransferEventArgs");
			lock (Transfers)
			{
				// Matches by sid only, so the sender must be checked separately where that
				// matters.
				return Transfers.FirstOrDefault(t => t.Sid == sid);
			}
		}

		internal bool IsTransferOpen(string sid)
		{
			Debug("IsTransferOpen");
			lock (Transfers)
			{
				return Transfers.Any(t => t.Sid == sid);
			}
		}

		/// <summary>
		/// Closes the Stream associated with the transfer and sets it's DataStream object to null..
		/// </summary>
		/// <param name="args"></param>
		internal void CloseStream(IbbTransferEventArgs args)
		{
			Debug("CloseStream");
			if (args != null && args.DataStream != null)
			{
				args.DataStream.Close();
				args.DataStream.Dispose();
				args.DataStream = null;
			}
		}

		/// <summary>
		/// A no-op when nothing listens to IbbOnDebug; messages get an "IBB: " prefix.
		/// </summary>
		internal void Debug(string str)
		{
			if (IbbOnDebug != null && str != null)
			{
				IbbOnDebug(this, new GenericEventArgs<string>("IBB: " + str));
			}
		}

		#endregion IbbTransferManagerHelper
	}
}
