namespace IXVEVO.Fms.Common.Xmpplib
{
	using System;

	/// <summary>
	/// An interface which allows the consolidation of requests.
	/// </summary>
	/// <typeparam name="T">The data or object type to consolidate.</typeparam>
	public interface IRequestConsolidator<T> : IDisposable
	{
		/// <summary>
		/// Places a new item onto the request consolidator.
		/// </summary>
		/// <param name="item">The item to place on the request consolidator.</param>
		void Queue(T item);

		/// <summary>
		/// Resets the time-counter for the request consolidator.
		/// </summary>
		void Reset();
	}
}
