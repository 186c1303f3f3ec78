namespace IXVEVO.Fms.Connector.Monitor.Web
{
	/// <summary>
	/// This class defines the connector status.
	/// </summary>
	public class CorrelatedStatusData : CorrelatedData
	{
		/// <summary>
		/// Gets or sets the status of Jamc.
		/// </summary>
		public string Status { get; set; }
	}
}
