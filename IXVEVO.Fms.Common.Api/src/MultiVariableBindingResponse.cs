namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// The returned bindings and any request error, held as separate fields.
    /// </summary>
    public class MultiVariableBindingResponse
    {
        public VariableBinding[] VariableBindings { get; set; }

        public RequestErrorType RequestError { get; set; }
    }
}
