using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Common.Http
{
    /// <summary>
    /// Base for the deflate, gzip and bzip2 codecs; the static helpers decide from headers whether
    /// a body should be compressed or uncompressed at all.
    /// </summary>
    public abstract class HttpCompression
    {
        private static readonly ReadOnlyCollection<string> SupportedCompressionTypes =
            new ReadOnlyCollection<string>(new List<string> { "deflate", "gzip", "bzip2" });

        /// <summary>
        /// The tracer instance.
        /// </summary>
        /// <remarks> 
        /// The tracer instance uses the same qualified name for all types that derive from this class.
        /// This is typically not a best practice, but these classes were split out from the HTTP manager
        /// and retain a qualified name of the HTTP manager so as not to change the trace messages.
        /// </remarks>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2211:NonConstantFieldsShouldNotBeVisible", Justification="Want to share one tracer with all compression classes.")]
        protected static ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(HttpCompression));

        /// <summary>
        /// Compresses a stream with HTTP compression.
        /// </summary>
        /// <param name="uncompressedInStream">The stream to compress.</param>
        /// <param name="compressedOutStream">The compressed stream. Caller is responsible for disposing.</param>
        public abstract void Compress(Stream uncompressedInStream, Stream compressedOutStream);

        /// <summary>
        /// The compression type, e.g. gzip.
        /// </summary>
        public abstract string Encoding { get; }  

        /// <summary>
        /// Uncompresses the stream.
        /// </summary>
        /// <param name="compressedInStream">The compressed content to uncompress.</param>
        /// <param name="uncompressedOutStream">The uncompressed result.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId="Uncompress")]
        public abstract void Uncompress(Stream compressedInStream, Stream uncompressedOutStream);

        /// <summary>
        /// X-Jacc-Accept-Encoding wins over Content-Encoding; the latter is read only when the
        /// former is absent or empty. Returns empty when neither is present.
        /// </summary>
        public static string GetEncoding(NameValueCollection headers)
        {
            // There are other sets of headers that can describe the encoding that we will not process:
            // GET|PUT|LINK-TRANSFER-ENCODING: used on a per-hop bases, like in a proxy
            // POST: the software detects the compression
            var encoding = GetJaccAcceptEncoding(headers);

            if (string.IsNullOrEmpty(encoding))
            {
                encoding = GetContentEncoding(headers);
            }

            return encoding;
        }

        /// <summary>
        /// Used to determine if compression should be attempted based on a set of request and response headers.
        /// </summary>
        /// <param name="responseHeaders">
        /// The response/result headers.
        /// </param>
        /// <param name="requestHeaders">
        /// The request headers.
        /// </param>
        /// <param name="contentLength">Number of bytes in the content. Normally in response headers, however UPnP input does not have a content length header.</param>
        /// <param name="compressionThreshold">The number of bytes that need to be in the response content to warrant compression.</param>
        /// <returns><c>true</c> if compression should be attempted. <c>false</c> if compression should not be attempted.</returns>
        public static bool ShouldAttemptToCompress(NameValueCollection responseHeaders, NameValueCollection requestHeaders, long contentLength, int compressionThreshold)
        {
            Guard.ArgumentNotNull(requestHeaders, "requestHeaders");
            Guard.ArgumentNotNull(responseHeaders, "responseHeaders");

            Tracer.DebugMsg("Response content length: " + contentLength);
            Tracer.DebugMsg("Compression threshold: " + compressionThreshold);

            var compress = false;

            // A response whose Content-Encoding already names a supported type is never compressed
            // again, even if the request asks for it.
            if (!IsAlreadyCompressed(responseHeaders) && CompressionIsRequested(requestHeaders))
            {
                // The threshold is inclusive: with a threshold of 1024, a 1024-byte body is
                // compressed and a 1023-byte body is not. A threshold of zero or less compresses
                // every body, including an empty one.
                compress = ExceedsCompressionThreshold(contentLength, compressionThreshold);
            }

            Tracer.VerboseMsg(compress ? "Attempting compression." : "Not compressing.");

            return compress;
        }

        /// <summary>
        /// Determines if the response headers indicate compression that we can uncompress.
        /// </summary>
        /// <param name="responseHeaders">The response headers.</param>
        /// <returns><c>true</c> if we should attempt to uncompress, <c>false</c> if uncompression is not requested or is unsupported.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId="Uncompress")]
        public static bool ShouldAttemptToUncompress(NameValueCollection responseHeaders)
        {
            Guard.ArgumentNotNull(responseHeaders, "responseHeaders");

            // Both the key check and the value check are needed: a Content-Encoding header naming
            // an unsupported type such as "br" returns false.
            var isEncoded = responseHeaders.AllKeys.Select(k => k.ToUpperInvariant()).Contains("Content-Encoding".ToUpperInvariant()) 
                && IsSupportedCompressionType(GetContentEncoding, responseHeaders);

            Tracer.VerboseMsg(isEncoded ? "Attempting to uncompress." : "Not uncompressing.");

            return isEncoded;
        }

        private static bool CompressionIsRequested(NameValueCollection requestHeaders)
        {
            // The request must both carry the header and name one of deflate, gzip or bzip2; any
            // other value means no compression.
            var compress = ContainsJaccCompressionHeader(requestHeaders)
                && IsSupportedCompressionType(GetJaccAcceptEncoding, requestHeaders);

            Tracer.VerboseMsg(compress ? "Compression was requested." : "Compression was not requested.");

            return compress;
        }

        private static bool ExceedsCompressionThreshold(long contentLength, int compressionThreshold)
        {
            var compress = contentLength >= compressionThreshold;

            Tracer.VerboseMsg(compress ? "Compression threshold exceeded." : "Content less then compression threshold.");

            return compress;
        }

        private static bool ContainsJaccCompressionHeader(NameValueCollection requestHeaders)
        {
            return requestHeaders.AllKeys.Select(k => k.ToUpperInvariant()).Contains("X-Jacc-Accept-Encoding".ToUpperInvariant());
        }

        private static string GetJaccAcceptEncoding(NameValueCollection headers)
        {
            Guard.ArgumentNotNull(headers, "headers");
            return GetHeaderValue(headers, "X-Jacc-Accept-Encoding");
        }

        private static string GetContentEncoding(NameValueCollection headers)
        {
            Guard.ArgumentNotNull(headers, "headers");
            return GetHeaderValue(headers, "Content-Encoding");
        }

        private static string GetHeaderValue(NameValueCollection headers, string headerKey)
        {
            var value = string.Empty;

            if (headers.Count > 0)
            {
                // Keys are matched case-insensitively. SingleOrDefault throws if two keys differ
                // only by case, so a collection holding both "content-encoding" and
                // "Content-Encoding" fails here rather than picking one.
                var key = headers.AllKeys.SingleOrDefault(k => k.ToUpperInvariant().Equals(headerKey.ToUpperInvariant()));
                if (!string.IsNullOrEmpty(key))
                {
                    value = headers[key];
                }
            }

            return value;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId="AlreadyCompressed")]
        private static bool IsAlreadyCompressed(NameValueCollection responseHeaders)
        {
            var alreadyCompressed = IsSupportedCompressionType(GetContentEncoding, responseHeaders);
            Tracer.VerboseMsg(alreadyCompressed ? "Response content is already compressed." : "Response content is not compressed");

            return alreadyCompressed;
        }

        private static bool IsSupportedCompressionType(Func<NameValueCollection, string> headerToCompressionType, NameValueCollection headers)
        {
            // The whole header value is compared, so a list such as "gzip, deflate" or a value
            // with a quality factor does not match any supported type.
            return SupportedCompressionTypes.Select(c => c.ToUpperInvariant()).Contains(headerToCompressionType(headers).ToUpperInvariant());
        }
    }
}
