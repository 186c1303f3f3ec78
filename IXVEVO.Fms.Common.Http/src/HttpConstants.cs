namespace IXVEVO.Fms.Common.Http
{
    #region

    using System.Diagnostics.CodeAnalysis;

    #endregion

    /// <summary>
    ///     HTTP header, media type, and authentication constants.
    /// </summary>
    public static class HttpConstants
    {
        #region Constants and Fields

        /// <summary>
        ///     Accept header; see [HTTP 1.1 Semantics and Content, Section
        ///     5.3](http://tools.ietf.org/html/draft-ietf-httpbis-p2-semantics-25#section-5.3).
        /// </summary>
        public const string AcceptHeader = "Accept";

        /// <summary>
        ///     Content-Type header; see [HTTP 1.1 Semantics and Content, Section
        ///     3.1.1.5](http://tools.ietf.org/html/draft-ietf-httpbis-p2-semantics-25#section-3.1.1.5).
        /// </summary>
        public const string ContentTypeHeader = "Content-Type";

        /// <summary>
        ///     Content-Length header; sez [RFC 7230: HTTP/1.1 Messaging](http://tools.ietf.org/html/rfc7230#section-3.3.2).
        /// </summary>
        public const string ContentLengthHeader = "Content-Length";

        /// <summary>
        ///     Expect header; see [HTTP 1.1 Semantics and Content, Section
        ///     5.1.1](http://tools.ietf.org/html/draft-ietf-httpbis-p2-semantics-25#section-5.1.1).
        /// </summary>
        public const string ExpectHeader = "Expect";

        /// <summary>
        ///     Expect header 100-continue value; see [HTTP 1.1 Semantics and Content, Section
        ///     5.1.1](http://tools.ietf.org/html/draft-ietf-httpbis-p2-semantics-25#section-5.1.1).
        /// </summary>
        public const string ExpectHeader100ContinueValue = "100-continue";

        /// <summary>
        ///     Host header; see [HTTP 1.1 Semantics and Content, Section
        ///     5.4](http://tools.ietf.org/html/draft-ietf-httpbis-p2-semantics-25#section-5.4).
        /// </summary>
        public const string HostHeader = "Host";

        /// <summary>
        ///     If-Modified-Since header; see [HTTP 1.1 Semantics and Content, Section
        ///     5.1.4](http://tools.ietf.org/html/draft-ietf-httpbis-p2-semantics-25#section-5.1.4).
        /// </summary>
        public const string IfModifiedSinceHeader = "If-Modified-Since";

        /// <summary>
        ///     Range header; see [HTTP 1.1 Semantics and Content, Section
        ///     5.4](http://tools.ietf.org/html/draft-ietf-httpbis-p2-semantics-25#section-5.4).
        /// </summary>
        public const string RangeHeader = "Range";

        /// <summary>
        ///     Referer header; see [HTTP 1.1 Semantics and Content, Section
        ///     5.5.2](http://tools.ietf.org/html/draft-ietf-httpbis-p2-semantics-25#section-5.5.2).
        /// </summary>
        [SuppressMessage(
            "Microsoft.Naming",
            "CA1704:IdentifiersShouldBeSpelledCorrectly",
            MessageId = "Referer",
            Justification = "This is how it's spelled in the HTTP protocol.")]
        public const string RefererHeader = "Referer";

        /// <summary>
        ///     User-Agent header; see [HTTP 1.1 Semantics and Content, Section
        ///     5.5.3](http://tools.ietf.org/html/draft-ietf-httpbis-p2-semantics-25#section-5.5.3).
        /// </summary>
        public const string UserAgentHeader = "User-Agent";

        /// <summary>
        /// Proxy-Connection header. When its value contains "close", keep-alive is turned off on
        /// the forwarded request.
        /// </summary>
        public const string ProxyConnection = "Proxy-Connection";

        /// <summary>
        ///     the Content-Encoding that is written back into the response to specify how compressed the content was.
        /// </summary>
        public const string ContentEncoding = "Content-Encoding";

        /// <summary>
        ///     The connectionId of the origianl for jacc accept encoding's on that request.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Naming",
            "CA1704:IdentifiersShouldBeSpelledCorrectly",
            MessageId = "Jacc")]
        public const string JaccAcceptEncoding = "X-Jacc-Accept-Encoding";

        /// <summary>
        ///     Content Thresholds before we compress.  So for example:  the reason for this is that the Compression .NET classes will actually 
        /// cause a 52 byte file to grow to become 71 bytes.  For 1k-4k,  we see the size increase of the file, so only at 4kb do we see a 
        /// equal sized file.  Known slow download speed is: 512kbps   (64Kbps) or 64 kb
        /// So that is a about 2 seconds for every 4k.
        /// </summary>
        public const int CompressionThreshold = 4 * 1024;

        #endregion
    }
}
