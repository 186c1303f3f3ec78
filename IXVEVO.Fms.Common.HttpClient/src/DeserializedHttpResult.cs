using System;

namespace IXVEVO.Fms.Common.HttpClient
{
    /// <summary>
    /// An HTTP answer with its body read as T; when the body could not be read, the exception says why.
    /// </summary>
    public class DeserializedHttpResult<T>
    {
        public bool WasSuccessful { get; set; }

        public T Result { get; set; }

        public HttpResult HttpResult { get; set; }

        public Exception DeserializationException { get; set; }
    }
}
