/*
 * Implements the bzip2 HTTP content coding over the Ionic.BZip2 streams. It gives HttpCompression
 * a Compress and Uncompress pair plus the "bzip2" Encoding name that HttpCompressionFactory
 * matches.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using IXVEVO.Fms.Common.Utility;
using Ionic.BZip2;

namespace IXVEVO.Fms.Common.Http
{
    public class HttpBZip2Compression : HttpCompression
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

            Tracer.DebugMsg("Compress: Attempting BZIP2 compression");
            // The true argument leaves compressedOutStream open when the bzip2 stream closes, so
            // the caller still owns and disposes it.
            var bzip2Stream = new BZip2OutputStream(compressedOutStream, true);
            // Copies from the input's current position, not from its start.
            uncompressedInStream.CopyTo(bzip2Stream);
            // Closing writes the final compressed block and trailer; without it the output would
            // be truncated.
            bzip2Stream.Close();

            Tracer.DebugMsg("Compress: BZIP2 compression succeeded.");
        }

        public override string Encoding 
        { 
            get { return "bzip2"; }
        }

        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Uncompress")]
        public override void Uncompress(Stream compressedInStream, Stream uncompressedOutStream)
        {
            Guard.ArgumentNotNull(compressedInStream, "compressedInStream");
            Guard.ArgumentNotNull(uncompressedOutStream, "uncompressedOutStream");

            Tracer.DebugMsg("Uncompress: Attempting to uncompress using BZIP2");

            // Rewinds so decoding starts at the first compressed byte even if the stream was just
            // written; compressedInStream must therefore be seekable.
            compressedInStream.Seek(0, SeekOrigin.Begin);
            using (var iis = new BZip2InputStream(compressedInStream, true))
            {
                iis.CopyTo(uncompressedOutStream);
            }

            Tracer.DebugMsg("Uncompress: BZIP2 decompression succeeded.");
        }
    }
}
