/*
 * JSON payload carrying only a correlation id, named correlationId.
 */
using Newtonsoft.Json;

namespace IXVEVO.Fms.Connector.Ext.Certificates
{
	public class MonitorData
	{
		[JsonProperty(PropertyName = "correlationId")]
		public string CorrelationId { get; set; }
	}
}
