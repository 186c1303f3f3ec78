namespace IXVEVO.Fms.Common.Api.Proxy.V2
{
    /// <summary>
    /// The value is kept as text whatever its type, so readers convert it using the type field.
    /// </summary>
    public class VariableBinding
    {
        public string oid { get; set; }

        public type type { get; set; }

        public string value { get; set; }
    }
}
