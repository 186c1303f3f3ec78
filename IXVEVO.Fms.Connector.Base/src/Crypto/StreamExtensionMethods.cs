using System;
using System.IO;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base.Crypto
{
    /// <summary>
    /// Class that extends the stream object to provide additional methods
    /// </summary>
    public static class StreamExtensionMethods
    {
        /// <summary>
        /// This was right out of MSDN for pre-.NET 4.0 use.
        /// http://msdn.microsoft.com/en-us/library/system.io.stream.aspx
        /// As of .NET 4.0, there is Stream.CopyTo() and this method should not be needed.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <param name="maxBufferSize"></param>
        public static void CopyTo(this Stream input, Stream output, long maxBufferSize)
        {
            Guard.ArgumentNotNull(input, "input");
            Guard.ArgumentNotNull(output, "output");

            // The buffer is allocated at full size on every call, whatever the stream's length: 64
            // MiB when called from CertificateChainWebRequestCore. The size must fit in an int
            // array length.
            byte[] buffer = new byte[maxBufferSize];
            int bytesRead;
            // The loop runs until Read returns 0, which marks end of stream.
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }

        /// <summary>
        /// Gets the content bytes of the content as produced by a HttpWebRequest, if you will
        /// Typically one would use this after (and with appropriate checks) on response.GetResponseStream() and the underlying stream in the response.
        /// </summary>
        /// <param name="contentStream">The typical target of this method would be stream derived from HttpWebResponse.GetResponseStream(). You pass that
        /// stream in here to extract its content
        /// </param>
        /// <param name="maxBufferSize">The maximum buffer size that you intedend to handle. Typically, this should be less than Int32.Max</param>
        /// <returns></returns>
        public static byte[] ContentBytes(this Stream contentStream, long maxBufferSize)
        {
            // A null stream yields null rather than an empty array.
            byte[] contentBytes = null;
            if (contentStream != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    contentStream.CopyTo(ms, maxBufferSize);
                    // The caller's stream is closed here and cannot be reused afterwards.
                    contentStream.Close();
                    // See http://msdn.microsoft.com/en-us/library/system.io.memorystream.getbuffer.aspx
                    ms.Seek(0, SeekOrigin.Begin);
                    // ToArray returns exactly the bytes written, unlike GetBuffer, which may
                    // include unused capacity.
                    contentBytes = ms.ToArray();
                }
            }

            return contentBytes;
        }
    }
}
