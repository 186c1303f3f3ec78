/*
 * Communication-failure exception in the XmppLib hierarchy, thrown by
 * MatrixClient.ThrowMappedException for ConnectionError. Every constructor, including the
 * serialization one, passes straight through to XmppLibException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace IXVEVO.Fms.Common.Xmpplib
{
	[Serializable()]
	[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "XmppLib")]
	public class XmppLibCommunicationException : XmppLibException
	{
		public XmppLibCommunicationException()
			: base()
		{
		}

		public XmppLibCommunicationException(string message)
			: base(message)
		{
		}

		protected XmppLibCommunicationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public XmppLibCommunicationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
