namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    /// <summary>
    /// Header names used when building and reading web requests and responses.
    /// </summary>
    public static class HttpConstants
    {
        public const string AcceptHeader = "Accept";
        public const string ContentTypeHeader = "Content-Type";
        public const string ContentLengthHeader = "Content-Length";
        public const string ExpectHeader = "Expect";
        public const string ExpectHeader100ContinueValue = "100-continue";
        public const string HostHeader = "Host";
        public const string IfModifiedSinceHeader = "If-Modified-Since";
        public const string RangeHeader = "Range";
        public const string RefererHeader = "Referer";
        public const string UserAgentHeader = "User-Agent";
        public const string ProxyConnection = "Proxy-Connection";
        public const string ContentEncoding = "Content-Encoding";
        /// <summary>
        /// A custom header name, separate from the standard Accept-Encoding.
        /// </summary>
        public const string JaccAcceptEncoding = "X-Jacc-Accept-Encoding";

        /// <summary>
        /// We don't bother compressing small objects because the amount of
        /// data you save isn't going to out weight the time to compress and
        /// decompress, plus the cost of receiving your response and writing
        /// it to disk.
        /// </summary>
        public const int CompressionThreshold = 4096; // in bytes
    }
}
