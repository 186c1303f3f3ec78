using System.Collections.Specialized;
using System.IO;
using System.Text;
using IXVEVO.Fms.Common.Http;
using Xunit;

namespace IXVEVO.Fms.Common.Http.Tests
{
    public class HttpCompressionTests
    {
        private static NameValueCollection Headers(string name, string value)
        {
            return new NameValueCollection { { name, value } };
        }

        /// <summary>
        /// The header name and value are matched whatever their case. An encoding the factory does
        /// not know, such as br, gives null rather than an exception.
        /// </summary>
        [Theory]
        [InlineData("gzip", typeof(HttpGZipCompression))]
        [InlineData("Deflate", typeof(HttpDeflateCompression))]
        [InlineData("bzip2", typeof(HttpBZip2Compression))]
        [InlineData("br", null)]
        public void FactoryChoosesTheCompressionTheContentEncodingNames(string encoding, System.Type expected)
        {
            var compression = HttpCompressionFactory.GetHttpCompression(Headers("content-encoding", encoding));

            Assert.Equal(expected, compression?.GetType());
        }

        [Fact]
        public void JaccAcceptEncodingWinsOverContentEncoding()
        {
            var headers = Headers("Content-Encoding", "gzip");
            headers.Add("X-Jacc-Accept-Encoding", "bzip2");

            Assert.IsType<HttpBZip2Compression>(HttpCompressionFactory.GetHttpCompression(headers));
        }

        [Theory]
        [InlineData("gzip")]
        [InlineData("deflate")]
        [InlineData("bzip2")]
        public void EachCompressionRoundTrips(string encoding)
        {
            var compression = HttpCompressionFactory.GetHttpCompression(Headers("Content-Encoding", encoding));
            // 22 characters repeated 200 times gives 4400 bytes of UTF-8. The repetition lets
            // every algorithm shrink it, which the length check below relies on.
            var text = new StringBuilder().Insert(0, "device status report; ", 200).ToString();

            var compressed = new MemoryStream();
            compression.Compress(new MemoryStream(Encoding.UTF8.GetBytes(text)), compressed);
            var restored = new MemoryStream();
            compression.Uncompress(new MemoryStream(compressed.ToArray()), restored);

            Assert.True(compressed.Length < text.Length);
            Assert.Equal(text, Encoding.UTF8.GetString(restored.ToArray()));
        }
    }
}
