namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// A single OID, held as text.
    /// </summary>
    public class VarBindParameter
    {
        public string oid { get; set; }
    }
}
