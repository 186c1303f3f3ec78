/*
 * Extensions that copy a stream through a buffer of caller-chosen size and read an entire stream
 * into a byte array, closing the source when done.
 */
using System.IO;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Proxy.Common.Crypto
{
    public static class StreamExtensionMethods
    {
        public static void CopyTo(this Stream input, Stream output, long maxBufferSize)
        {
            Guard.ArgumentNotNull(input, "input");
            Guard.ArgumentNotNull(output, "output");

            // Read may return fewer bytes than the buffer holds, and copying stops when it returns
            // 0; for example, 10,000 bytes with a 4096 buffer can go out as 4096, 4096 and 1808.
            var buffer = new byte[maxBufferSize];
            int nRead;
            while ((nRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, nRead);
            }
        }

        public static byte[] ContentBytes(this Stream contentStream, long maxBufferSize)
        {
            byte[] result = null;
            // A null stream gives null, not an empty array.
            if (contentStream != null)
            {
                using (var ms = new MemoryStream())
                {
                    // The long argument rules out Stream's own CopyTo(Stream, int), so this calls
                    // the extension above.
                    contentStream.CopyTo(ms, maxBufferSize);
                    // The source is closed here, so the caller cannot reuse it afterwards.
                    contentStream.Close();

                    // Seek the beginning
                    ms.Seek(0, SeekOrigin.Begin);

                    result = ms.ToArray();
                }
            }
            return result;
        }
    }
}
