namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// An unset ErrorName reads as SNMP, the zero member; details go in ErrorData.
    /// </summary>
    public class RequestErrorType
    {
        public ErrorNameType ErrorName { get; set; }

        public string ErrorData { get; set; }
    }
}
