namespace IXVEVO.Fms.Common.Api.Proxy.V2
{
    /// <summary>
    /// Uses V2.ErrorNameType; an unset ErrorName reads as SNMP.
    /// </summary>
    public class RequestErrorType
    {
        public ErrorNameType ErrorName { get; set; }

        public string ErrorData { get; set; }
    }
}
