namespace IXVEVO.Fms.Common.Xmpplib
{
	using System;
	using Matrix;

	/// <summary>
	/// At will transfer interface
	/// </summary>
	internal interface ITransferManager : IDisposable
	{
		/// <summary>Sends the then forget.</summary>
		/// <param name="jabberId">Remote server.</param>
		/// <param name="data">Url request.</param>
		/// <param name="requestId">Request Id.</param>
		void SendAndForget(string jabberId, byte[] data, string requestId);

		/// <summary>Sends the and wait.</summary>
		/// <param name="jabberId">Remote server.</param>
		/// <param name="data">Url request.</param>
		/// <param name="requestId">Request Id.</param>
		void SendAndWait(string jabberId, byte[] data, string requestId);

		/// <summary>Receives from.</summary>
		/// <param name="jabberId">Remote server.</param>
		/// <param name="responseId">The response id.</param>
		/// <returns>The response.</returns>
		byte[] ReceiveFrom(string jabberId, string responseId);

		/// <summary>
		/// Occurs when an IbbData is received
		/// </summary>
		event EventHandler<IbbTransferEventArgs> ReceivedIbbData;

		/// <summary>
		/// Occurs when a debug event for the manager is received
		/// </summary>
		event EventHandler<GenericEventArgs<string>> IbbOnDebug;

		/// <summary>
		/// Gets or sets the matrix client associated with the manager
		/// </summary>
		IMatrixClient MatrixClient { get; set; }

		/// <summary>
		/// Gets or sets the IBB sending block size in bytes.
		/// </summary>
		int IbbBlockSize { get; set; }

		/// <summary>
		/// Gets or sets the IBB timeout in seconds.
		/// </summary>
		int IbbTimeoutSec { get; set; }
	}
}
