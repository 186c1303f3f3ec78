using System;
using System.Collections.Specialized;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Common.Http
{
    public static class HttpCompressionFactory
    {
        /// <summary>
        /// Gets the HTTP compression.
        /// </summary>
        /// <param name="headers">The HTTP headers.</param>
        /// <returns>
        /// An instance of <see cref="HttpCompression"/> based on the <paramref name="headers"/>.
        /// Returns <c>null</c> if no supported compression type is found.
        /// </returns>
        public static HttpCompression GetHttpCompression(NameValueCollection headers)
        {
            Guard.ArgumentNotNull(headers, "headers");
            // The header lookup returns empty, never null, when neither header is present, so
            // ToUpperInvariant is safe here and an empty encoding falls through every branch to a
            // null result.
            var encoding = HttpCompression.GetEncoding(headers).ToUpperInvariant();

            HttpCompression httpCompression = null;
            
            if (encoding == "deflate".ToUpperInvariant())
            {
                httpCompression = new HttpDeflateCompression();
            }
            else if (encoding == "gzip".ToUpperInvariant())
            {
                httpCompression = new HttpGZipCompression();
            }
            else if (encoding == "bzip2".ToUpperInvariant())
            {
                httpCompression = new HttpBZip2Compression();
            }

            // Null means no supported type was named; callers must check before calling Compress
            // or Uncompress.
            return httpCompression;
        }
    }
}
