// OWASP Note: We believe that this file does not alter nor expose any sensitive data.

using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml.Linq;
using IXVEVO.Fms.Common.Diagnostic;
using Matrix;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.IBB;
using Error = Matrix.Xmpp.Client.Error;
using ErrorCondition = Matrix.Xmpp.Base.ErrorCondition;
using System.Collections.Generic;
using System.Collections;

namespace IXVEVO.Fms.Common.Xmpplib
{
	partial class IbbTransferManager
	{
		#region IbbTransferManagerCallback

		#region Process IBB Iq's
		/// <summary>
		/// Any exception while handling one iq is swallowed so it does not reach the client's
		/// dispatch. Nothing further is sent for that iq.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		internal void XmppClient_OnIq(object sender, IqEventArgs args)
		{
			Debug("XmppClient_OnIq");

			try
			{
				//Check that we received what we wanted
				if (args != null && args.Iq != null && args.Iq.Type == IqType.set)
				{
					if (args.Iq.Query is Data)
					{
						ProcessIBBData(args.Iq);
					}
					else if (args.Iq.Query is Open)
					{
						ProcessIBBOpen(args.Iq);
					}
					else if (args.Iq.Query is Close)
					{
						ProcessIBBClose(args.Iq);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Processes an IBB Open connection.
		/// </summary>
		internal void ProcessIBBOpen(Iq iq)
		{
			// An Open for a sid that is already known reuses that transfer and only updates its
			// block size. It is acknowledged only when the stored jid matches the sender;
			// otherwise the reply is recipient-unavailable.
			Debug("ProcessIBBOpen");
			if (iq.Type == IqType.set)
			{
				var open = iq.Query as Open;
				if (open != null)
				{
					var sid = open.Sid;
					var isOpen = IsTransferOpen(sid);

					if (isOpen == false)
					{
						var ea = new IbbTransferEventArgs
						{
							Jid = iq.From,
							DataSize = 0,
							DataStream = new MemoryStream(),
							Sid = sid,
						};

						//HACK:  to prevent partially signed locks ("Something may have obtained a lock on your LOCK VARIABLE, in another strand")
						lock (Transfers)
						{
							Transfers.Add(ea);
						}
					}

					var ea2 = GetIbbTransferEventArgs(sid, iq.From);
					if (ea2 != null)
					{
						ea2.BlockSize = open.BlockSize;

						var tIq = new Iq(IqType.result)
						{
							Id = iq.Id,
							To = iq.From
						};

						this.requestConsolidator.Queue(new IqFilterArgs(tIq));
					}
					else
					{
						var err = new Iq(IqType.error)
						{
							To = iq.From,
							Id = iq.Id,
							Error = new Error(ErrorCondition.RecipientUnavailable)
						};

						this.requestConsolidator.Queue(new IqFilterArgs(err));
					}
				}
			}
		}

		/// <summary>
		/// Process an IBB Data request.
		/// </summary>
		internal void ProcessIBBData(Iq iq)
		{
			// Data for an unknown sid, or from a jid other than the one that opened it, is
			// answered with recipient-unavailable.
			Debug("ProcessIBBData");
			if (iq.Type == IqType.set)
			{
				var data = iq.Query as Data;
				if (data != null && ProcessIBBData(data, iq.From))
				{
					var tIq = new Iq(IqType.result)
					{
						To = iq.From,
						Id = iq.Id
					};

					//unwind strands
					requestConsolidator.Queue(new IqFilterArgs(tIq));

				}
				else
				{
					var err = new Iq(IqType.error)
						  {
							  To = iq.From,
							  Id = iq.Id,
							  Error = new Error(ErrorCondition.RecipientUnavailable)
						  };

					this.requestConsolidator.Queue(new IqFilterArgs(err));
				}
			}
		}

		/// <summary>
		/// Processes an IBB Data segment.
		/// </summary>
		/// <param name="data">Data stream to process</param>
		/// <returns>True in the data was processed, false if someone is playing a prank ;)</returns>
		internal bool ProcessIBBData(Data data)
		{

			var sid = data.Sid;
			if (IsTransferOpen(sid))
			{
				var bytes = Convert.FromBase64String(data.Value);
				IbbTransferEventArgs transfer = GetIbbTransferEventArgs(sid);

				var stream = transfer.DataStream;

				//Notice that as long as Data containts and Close id, it all goes 
				//to the right Transfer.  
				stream.Write(bytes, 0, bytes.Length);

				transfer.BytesTransmitted += bytes.Length;

				return true;
			}
			return false;
		}

		/// <summary>
		/// Sequence numbers are not checked; blocks are appended in arrival order. Invalid base64
		/// makes FromBase64String throw FormatException before anything is written.
		/// </summary>
		private bool ProcessIBBData(Data data, Jid from)
		{
			IbbTransferEventArgs transfer = GetIbbTransferEventArgs(data.Sid, from);
			if (transfer != null)
			{
				var bytes = Convert.FromBase64String(data.Value);
				var stream = transfer.DataStream;
				stream.Write(bytes, 0, bytes.Length);
				transfer.BytesTransmitted += bytes.Length;
				return true;
			}
			return false;
		}

		private IbbTransferEventArgs GetIbbTransferEventArgs(string sid, Jid from)
		{
			var transfer = GetIbbTransferEventArgs(sid);
			if (transfer != null && IsSameJid(transfer.Jid, from))
			{
				return transfer;
			}
			return null;
		}

		/// <summary>
		/// Two null jids count as equal. Otherwise the full string forms must match ordinally,
		/// including resource and case.
		/// </summary>
		private static bool IsSameJid(Jid a, Jid b)
		{
			if (a == null || b == null)
			{
				return a == null && b == null;
			}
			return string.Equals(a.ToString(), b.ToString(), StringComparison.Ordinal);
		}

		/// <summary>
		/// Processes an IBB Close connection
		/// </summary>
		/// <param name="iq"></param>
		internal void ProcessIBBClose(Iq iq)
		{
			// Steps run in this order: the result is queued, then ReceivedIbbData is raised, then
			// the waiting subscription is signaled, and the transfer leaves Transfers last. Any
			// later Data or Close for this sid is then rejected.
			Debug("ProcessIBBClose");
			IbbTransferEventArgs ibbTransferEventArgs = null;

			var close = iq.Query as Close;
			if (close != null && close.Sid != null)
			{
				ibbTransferEventArgs = GetIbbTransferEventArgs(close.Sid, iq.From);
			}

			if (ibbTransferEventArgs != null)
			{
				//Sends a response
				var i = new Iq(IqType.result)
						{
							To = iq.From,
							Id = iq.Id
						};
				//unwind strands

				requestConsolidator.Queue(new IqFilterArgs(i));

				// Now signal subsription..
				if (ReceivedIbbData != null)
					ReceivedIbbData(this, ibbTransferEventArgs);

				SignalSubscription(ibbTransferEventArgs);

				//HACK:  to prevent partially signed locks ("Something may have obtained a lock on your LOCK VARIABLE, in another strand")
				lock (Transfers)
				{
					Transfers.Remove(ibbTransferEventArgs);
				}
			}
			else
			{
				var tIq = new Iq(IqType.error)
						  {
							  To = iq.From,
							  Id = iq.Id,
							  Error = new Error(ErrorCondition.RecipientUnavailable)
						  };

				//unwind strands

				requestConsolidator.Queue(new IqFilterArgs(tIq));
			}
		}

		#endregion Process IBB Iq's

		#region Send IBB Iq's

		#region Stream Open

		/// <summary>
		/// Sends an IB Open connection for the specified Ibb Transfer Event
		/// </summary>
		/// <param name="ibbTransferEventArgs">IbbTransferEventArgs containing the Jid, Length and stream of bytes to send.</param>
		internal void SendIBBOpen(IbbTransferEventArgs ibbTransferEventArgs)
		{
			Debug("SendIBBOpen");
			var open = new Open
							   {
								   BlockSize = IbbBlockSize,
								   Sid = ibbTransferEventArgs.Sid,
								   Stanza = StanzaType.None
							   };

			var iq = new Iq
					 	{
							Type = IqType.set,
							To = ibbTransferEventArgs.Jid,
							Query = open
						}; 
			// NOTE: By default, there is an empty GUID.  
			// here we force a NEW GUID for a new Response return
			lock (syncRoot)
			{
				iq.GenerateId();
			}

			//unwind strands
			requestConsolidator.Queue(new IqFilterArgs(iq, IBBOpenResult, ibbTransferEventArgs));
		}

		/// <summary>
		/// Process a Result SET Iq for an IBB Open Connection
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		internal void IBBOpenResult(object sender, IqEventArgs args)
		{
			Debug("IBBOpenResult");
			var ibbTransferEventArgs = args.State as IbbTransferEventArgs;
			if (ibbTransferEventArgs != null)
			{
				if (args.Iq.Type == IqType.result)
				{
					// Starts at -1 so the first SendIBBData increment sends sequence 0.
					ibbTransferEventArgs.Sequence = -1;

					//Reset the Counter to start sending data
					ibbTransferEventArgs.BytesTransmitted = 0;

					//Sets the Event to let caller know that
					//the HandShake is ready and you can send
					//Data..
					ibbTransferEventArgs.OpenFinished.Set();

					//Lets Send that data know...
					SendIBBData(ibbTransferEventArgs);
				}
				else if (args.Iq.Type == IqType.error)
				{
					Debug("IBBOpenResult: Error");

					// Handle an Error, and notify the caller
					if (SendIbbError != null)
						SendIbbError(this, ibbTransferEventArgs);
				}
			}
		}
		#endregion Stream Open

		#region Stream Close

		/// <summary>
		/// Sends an IBB Close Connection
		/// </summary>
		/// <param name="ibbTransferEventArgs"></param>
		internal void SendIBBClose(IbbTransferEventArgs ibbTransferEventArgs)
		{
			Debug("SendIBBClose");
			var iq = new Iq
					 {
						 To = ibbTransferEventArgs.Jid,
						 Type = IqType.set,
						 Query = new Close
								 {
									 Sid = ibbTransferEventArgs.Sid
								 }
					 };
			// NOTE: By default, there is an empty GUID.  
			// here we force a NEW GUID for a new Response return
			lock (syncRoot)
			{
				iq.GenerateId();
			}
			//unwind strands
			requestConsolidator.Queue(new IqFilterArgs(iq, IBBCloseResult, ibbTransferEventArgs));
		}

		/// <summary>
		/// Process A Result Set From an IBB Close Connection
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		internal void IBBCloseResult(object sender, IqEventArgs args)
		{
			Debug("IBBCloseResult");
			var ibbTransferEventArgs = args.State as IbbTransferEventArgs;
			if (ibbTransferEventArgs != null)
			{
				// The send-side MemoryStream is disposed only after the peer acknowledges the
				// Close.
				if (args.Iq.Type == IqType.result)
				{
					//Closed Success!
					CloseStream(ibbTransferEventArgs);
				}
				else if (args.Iq.Type == IqType.error)
				{
					Debug("IBBCloseResult: Error");
					//Error Closing! Send an Error Event.
					if (SendIbbError != null)
						SendIbbError(this, ibbTransferEventArgs);
				}
			}
		}

		#endregion Stream Close

		#region Stream Data

		/// <summary>
		/// Sends a block of data to the specified jabber Id as an Ibb Stream
		/// </summary>
		/// <param name="ibbTransferEventArgs"></param>
		internal void SendIBBData(IbbTransferEventArgs ibbTransferEventArgs)
		{
			Debug("SendIBBData");
			// Sends one block per call; the next block is sent only from IBBDataResult, so at most
			// one Data iq per transfer is outstanding. Read may return fewer bytes than requested,
			// and only the bytes read are encoded.
			var bytes = new byte[IbbBlockSize];
			var read = ibbTransferEventArgs.DataStream.Read(bytes, 0, IbbBlockSize);
			ibbTransferEventArgs.Sequence++;
			ibbTransferEventArgs.BytesTransmitted += read;


			var data = new Data
						{
							Value = Convert.ToBase64String(bytes, 0, read),
							Sequence = ibbTransferEventArgs.Sequence,
							Sid = ibbTransferEventArgs.Sid
						};

			var iq = new Iq
					 {
						 Type = IqType.set,
						 To = ibbTransferEventArgs.Jid,
						 Query = data
					 };
			// NOTE: By default, there is an empty GUID.  
			// here we force a NEW GUID for a new Response return
			lock (syncRoot)
			{
				iq.GenerateId();
			}

			//unwind strands
			requestConsolidator.Queue(new IqFilterArgs(iq, IBBDataResult, ibbTransferEventArgs));
		}

		/// <summary>
		/// Process A Result Set From an IBB Set Data request
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		internal void IBBDataResult(object sender, IqEventArgs args)
		{
			Debug("IBBDataResult");
			var ibbTransferEventArgs = args.State as IbbTransferEventArgs;
			if (ibbTransferEventArgs != null)
			{
				if (args.Iq.Type == IqType.result)
				{
					// With DataSize 10000 and block size 4096, BytesTransmitted reaches 10000
					// after the third result, and then the Close is sent. A zero-length payload
					// first sends one empty block, then closes.
					if (ibbTransferEventArgs.BytesTransmitted < ibbTransferEventArgs.DataSize)
					{
						SendIBBData(ibbTransferEventArgs);
					}
					else
					{
						SendIBBClose(ibbTransferEventArgs);
					}

				}
				else if (args.Iq.Type == IqType.error)
				{
					Debug("IBBDataResult: Error");
					//Error while sending data, notify the caller
					if (SendIbbError != null)
						SendIbbError(this, ibbTransferEventArgs);
				}
			}
		}
		#endregion Stream Data

		#endregion Send IBB Iq's
		#endregion IbbTransferManagerCallback
	}
}
