/*
 * JSON shape, with lower-camel-case names, carrying a signing request and correlation id.
 */
using Newtonsoft.Json;

namespace IXVEVO.Fms.Connector.Ext.Certificates
{
	public class CsrData
	{
		[JsonProperty(PropertyName = "correlationId")]
		public string CorrelationId { get; set; }

		[JsonProperty(PropertyName = "csr")]
		public string Csr { get; set; }
	}
}
