namespace IXVEVO.Fms.Common.Api.Proxy.V2
{
    /// <summary>
    /// A single OID as text, the same as Proxy.VarBindParameter but in the V2 namespace.
    /// </summary>
    public class VarBindParameter
    {
        public string oid { get; set; }
    }
}
