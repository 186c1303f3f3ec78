using System.Collections.Generic;

namespace IXVEVO.Fms.Connector.Base.SDA.Models
{
    /// <summary>
    /// PML response message
    /// </summary>
    public class PmlWorkResponse : WorkResponse
    {
        /// <summary>
        /// List of oids
        /// </summary>
        public ICollection<PmlSnmpData> ValueCollection { get; set; }
    }
}
