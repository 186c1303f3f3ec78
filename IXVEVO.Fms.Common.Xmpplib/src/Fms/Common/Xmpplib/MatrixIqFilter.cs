/*
 * Adapts the Matrix IqFilter to IIqFilter. When the wrapper is built without a filter or from a
 * null client, SendIq does nothing.
 */
#region Using Directives

using System;

using Matrix;

using Matrix.Xml;
using Matrix.Xmpp.Client;

#endregion

namespace IXVEVO.Fms.Common.Xmpplib
{
	internal class MatrixIqFilter : IIqFilter
	{
		#region Internal Fields

		internal IqFilter internalIqFilter;

		#endregion

		#region Construction

		public MatrixIqFilter()
		{
			internalIqFilter = null;
		}

		public MatrixIqFilter(XmppClient client)
		{
			if (client != null)
			{
				internalIqFilter = new IqFilter(client);
			}
		}

		public MatrixIqFilter(IqFilter filter)
		{
			internalIqFilter = filter;
		}

		#endregion

		#region IIqFilter Interface

		/// <summary>
		/// Passes iq, callback and state on unchanged. With no inner filter the callback is never
		/// invoked.
		/// </summary>
		public void SendIq(Iq iq, EventHandler<IqEventArgs> callback, object state)
		{
			if (internalIqFilter != null)
			{
				internalIqFilter.SendIq(iq, callback, state);
			}
		}

		#endregion
	}
}
