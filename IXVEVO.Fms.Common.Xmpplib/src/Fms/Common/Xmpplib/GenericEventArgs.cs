/*
 * Event arguments that carry one value, set once and only read afterward.
 */
namespace IXVEVO.Fms.Common.Xmpplib
{
	using System;

	public class GenericEventArgs<T> : EventArgs
	{
		T m_value;

		public GenericEventArgs(T value)
		{
			m_value = value;
		}

		public T Value
		{
			get
			{
				return m_value;
			}
		}
	}
}
