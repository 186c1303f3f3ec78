/*
 * Implements the HTTP gzip content coding with Ionic.Zlib's GZipStream. It compresses from the
 * input's current position into a caller-owned stream and decompresses a whole seekable stream
 * from its start.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using IXVEVO.Fms.Common.Utility;
using Ionic.Zlib;

namespace IXVEVO.Fms.Common.Http
{
    public class HttpGZipCompression : HttpCompression
    {
        /// <summary>
        /// Compresses a stream with HTTP compression.
        /// </summary>
        /// <param name="uncompressedInStream">The stream to compress.</param>
        /// <param name="compressedOutStream">The compressed stream. Caller is responsible for disposing.</param>
        public override void Compress(Stream uncompressedInStream, Stream compressedOutStream)
        {
            Guard.ArgumentNotNull(uncompressedInStream, "uncompressedInStream");
            Guard.ArgumentNotNull(compressedOutStream, "compressedOutStream");

            Tracer.DebugMsg("Compress: Attempting GZIP compression");
            // The trailing true leaves compressedOutStream open once the gzip stream is closed, so
            // the caller can still read or rewind it.
            var gZipStream = new GZipStream(compressedOutStream, CompressionMode.Compress, true);
            uncompressedInStream.CopyTo(gZipStream);
            // Closing writes the gzip trailer (CRC-32 and length); the output is not a valid gzip
            // member until this runs.
            gZipStream.Close();

            Tracer.DebugMsg("Compress: GZIP compression succeeded.");
        }

        public override string Encoding 
        {
            get { return "gzip"; }
        }

        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Uncompress")]
        public override void Uncompress(Stream compressedInStream, Stream uncompressedOutStream)
        {
            Guard.ArgumentNotNull(compressedInStream, "compressedInStream");
            Guard.ArgumentNotNull(uncompressedOutStream, "uncompressedStream");

            Tracer.DebugMsg("Uncompress: Attempting to uncompress using GZIP");

            compressedInStream.Seek(0, SeekOrigin.Begin);
            // The using block disposes the decoder but, because of the true argument, not
            // compressedInStream, which the caller still owns.
            using (var iis = new GZipStream(compressedInStream, CompressionMode.Decompress, true))
            {
                iis.CopyTo(uncompressedOutStream);
            }

            Tracer.DebugMsg("Uncompress: GZIP decompression succeeded.");
        }
    }
}
