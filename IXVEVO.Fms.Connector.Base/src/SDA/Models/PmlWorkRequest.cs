using System.Collections.Generic;

namespace IXVEVO.Fms.Connector.Base.SDA.Models
{
    /// <summary>
    /// PML Workrequest
    /// </summary>
    public class PmlWorkRequest : WorkRequest
    {
        /// <summary>
        /// Operation
        /// </summary>
        public string Operation { get; set; }

        /// <summary>
        /// Type
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// CarrierContentType
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// OIDs to retrieve
        /// </summary>
        public ICollection<string> OidList { get; set; }

        /// <summary>
        /// Request content.
        /// </summary>
        public string Content { get; set; }
    }

    /// <summary>
    /// SNMP Oid
    /// </summary>
    public class PmlSnmpData
    {
        /// <summary>
        /// Oid for which data belongs
        /// </summary>
        public string Oid { get; set; }

        /// <summary>
        /// Value for make/model
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Status code to indicate success/failure
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Content type
        /// </summary>
        public string ContentType { get; set; }
    }
}
