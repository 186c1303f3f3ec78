namespace IXVEVO.Fms.Common.Xmpplib
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using Matrix.Xmpp.Client;

	/// <summary>
	/// Ping Iq factory for creating PingIq objects.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Iq")]
	[CLSCompliant(false)]
	public interface IPingIqFactory
	{
		/// <summary>
		/// Creates a PingIQ object.
		/// </summary>
		/// <param name="hostName">The Hostname for the ping IQ</param>
		/// <returns>A PingIQ object</returns>
		PingIq Create(string hostName);
	}
}
