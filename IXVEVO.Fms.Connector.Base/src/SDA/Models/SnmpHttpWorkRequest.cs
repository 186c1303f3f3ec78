namespace IXVEVO.Fms.Connector.Base.SDA.Models
{
    /// <summary>
    /// SNMP http work request
    /// </summary>
    public class SnmpHttpWorkRequest : WorkRequest
    {
        /// <summary>
        /// SNMP request content
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Method
        /// </summary>
        public string Method { get; set; }
    }
}
