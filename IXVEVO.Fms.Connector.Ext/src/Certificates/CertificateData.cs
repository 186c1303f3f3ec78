/*
 * Certificate result posted as JSON to the local monitor service.
 */
namespace IXVEVO.Fms.Connector.Ext.Certificates
{
	public class CertificateData
	{
		public string Certificate { get; set; }

		public string CorrelationId { get; set; }

		public string Status { get; set; }
	}
}
