namespace IXVEVO.Fms.Common.Xmpplib
{
	using System;

	/// <summary>
	/// Manages pinging a remote XMPP server.
	/// </summary>
	internal interface IXmppPingManager : IDisposable
	{
		/// <summary>
		/// Occurs when ping completed.
		/// </summary>
		event EventHandler<EventArgs> PingCompleted;

		/// <summary>
		/// Occurs when ping times out.
		/// </summary>
		event EventHandler<EventArgs> PingTimedOut;

		/// <summary>
		/// Executes a ping on the remote server.
		/// </summary>
		/// <param name="timeout">The timeout of the ping.</param>
		void PingServer(TimeSpan timeout);
	}
}
