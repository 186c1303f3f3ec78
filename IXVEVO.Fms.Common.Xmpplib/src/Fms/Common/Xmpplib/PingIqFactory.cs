/*
 * Builds an XMPP ping iq addressed to the given host name, parsed as a Jid.
 */
using System;

using System.Diagnostics.CodeAnalysis;

using Matrix;

namespace IXVEVO.Fms.Common.Xmpplib
{
	[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Iq")]
	[CLSCompliant(false)]
	public class PingIqFactory : IPingIqFactory
	{
		public Matrix.Xmpp.Client.PingIq Create(string hostName)
		{
			return new Matrix.Xmpp.Client.PingIq(new Jid(hostName));
		}
	}
}
