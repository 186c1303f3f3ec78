/*
 * Implements the HTTP deflate content coding with Ionic.Zlib's ZlibStream, which reads and writes
 * the zlib wrapper (header plus Adler-32 checksum) rather than raw deflate data.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using IXVEVO.Fms.Common.Utility;
using Ionic.Zlib;

namespace IXVEVO.Fms.Common.Http
{
    public class HttpDeflateCompression : HttpCompression
    {
        /// <summary>
        /// Compresses a stream with HTTP compression.
        /// </summary>
        /// <param name="uncompressedInStream">The stream to compress.</param>
        /// <param name="compressedOutStream">The compressed stream. Caller is responsible for disposing.</param>
        public override void Compress(Stream uncompressedInStream, Stream compressedOutStream)
        {
            Guard.ArgumentNotNull(uncompressedInStream, "uncompressedStream");
            Guard.ArgumentNotNull(compressedOutStream, "compressedOutStream");

            Tracer.DebugMsg("Compress: Attempting DEFLATE compression");
            // Passing true keeps compressedOutStream open after the zlib stream closes, leaving
            // its disposal to the caller.
            var zlibStream = new ZlibStream(compressedOutStream, CompressionMode.Compress, true);
            uncompressedInStream.CopyTo(zlibStream);
            // Close flushes the remaining deflate data and appends the checksum; without it the
            // output is incomplete.
            zlibStream.Close();

            Tracer.DebugMsg("Compress: DEFLATE compression succeeded.");
        }

        public override string Encoding
        {
            // Must stay equal to the "deflate" string that HttpCompressionFactory compares against
            // case-insensitively.
            get { return "deflate"; }
        }

        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Uncompress")]
        public override void Uncompress(Stream compressedInStream, Stream uncompressedOutStream)
        {
            Guard.ArgumentNotNull(compressedInStream, "compressedStream");
            Guard.ArgumentNotNull(uncompressedOutStream, "uncompressedStream");

            Tracer.DebugMsg("Uncompress: Attempting to uncompress using DEFLATE");

            // Decoding always starts from position zero, so a non-seekable input throws here;
            // unlike Compress, any earlier read position is ignored.
            compressedInStream.Seek(0, SeekOrigin.Begin);
            using (var iis = new ZlibStream(compressedInStream, CompressionMode.Decompress, true))
            {
                iis.CopyTo(uncompressedOutStream);
            }

            Tracer.DebugMsg("Uncompress: DEFLATE decompression succeeded.");
        }
    }
}
