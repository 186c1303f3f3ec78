using System.Collections.Generic;

namespace IXVEVO.Fms.Connector.Base.SDA.Models
{
    /// <summary>
    /// LEDM Http Response message
    /// </summary>
    public class LedmHttpWorkResponse : WorkResponse
    {
        /// <summary>
        /// Value collection.
        /// </summary>
        public ICollection<LedmSnmpConverted> ValueCollection { get; set; }
    }

    /// <summary>
    /// Converted ledm oid values to convert
    /// </summary>
    public class LedmSnmpConverted
    {
        /// <summary>
        /// SNMP oid that represents value being converted
        /// </summary>
        public string Oid { get; set; }

        /// <summary>
        /// Value to store for the parsed oid
        /// </summary>
        public string OidValue { get; set; }
    }
}
