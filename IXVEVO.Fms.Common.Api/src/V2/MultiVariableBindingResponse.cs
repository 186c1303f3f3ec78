namespace IXVEVO.Fms.Common.Api.Proxy.V2
{
    /// <summary>
    /// Same shape as the Proxy version, but built on the V2 binding and error types.
    /// </summary>
    public class MultiVariableBindingResponse
    {
        public VariableBinding[] VariableBindings { get; set; }

        public RequestErrorType RequestError { get; set; }
    }
}
