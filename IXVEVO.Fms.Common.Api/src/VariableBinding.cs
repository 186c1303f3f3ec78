namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// One SNMP variable: its OID, its type and its value as text.
    /// </summary>
    public class VariableBinding
    {
        public string oid { get; set; }

        public type type { get; set; }

        public string value { get; set; }
    }
}
