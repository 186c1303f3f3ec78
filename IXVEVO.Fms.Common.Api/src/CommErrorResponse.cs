namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// The body of an error answer to a relayed request.
    /// </summary>
    public class CommErrorResponse
    {
        public FmsCommError Error { get; set; }

        public FmsCommSource Source { get; set; }

        public string Details { get; set; }
    }
}
