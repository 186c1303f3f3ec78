namespace IXVEVO.Fms.Common.Api.Proxy.V2
{
    /// <summary>
    /// A single table OID, held as text.
    /// </summary>
    public class TableOidParameter
    {
        public string tableOid { get; set; }
    }
}
