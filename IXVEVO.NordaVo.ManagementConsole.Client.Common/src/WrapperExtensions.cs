/*
 * Turns raw HTTP message bytes into populated request or response wrappers, and reads a wrapper's
 * body back out as bytes or text. Each FromBytes overload wraps the bytes in a StreamReader and
 * parses the first line (a status line for responses, a request line for requests). It then calls
 * the shared ParseHeaders(reader, lines) to collect headers up to the blank line, and a
 * wrapper-specific ParseHeaders to map them onto properties. The body is taken as the last
 * Content-Length bytes of the message. Declared lengths are checked against MAXCONTENTBYTES, and
 * ReadLine enforces MAXLINELEN on every parsed line.
 */
namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    using System;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Text;

    /// <summary>Wrapper extensions for request and response messages.</summary>
    public static class WrapperExtensions
    {
        /// <summary>
        /// Longest line ReadLine accepts, counted in characters without the line terminator; a
        /// 32768-character line passes and the next character throws.
        /// </summary>
        internal const int MAXLINELEN = 32768;

        /// <summary>
        /// Cap on declared body length, 64 * 1024 * 1024 bytes (64 MiB), checked against
        /// Content-Length before any body is copied.
        /// </summary>
        internal const long MAXCONTENTBYTES = 67108864;

        /// <summary>
        /// Exposes the internal body-size cap to callers outside this assembly.
        /// </summary>
        public static long MaxContentBytes
        {
            get
            {
                return MAXCONTENTBYTES;
            }
        }

        /// <summary>
        /// Parses HttpListenerResponse from bytes.
        /// </summary>
        /// <param name="wrapper">The wrapper of response message.</param>
        /// <param name="message">The HTTP raw bytes</param>
        public static void FromBytes(this IHttpListenerResponseWrapper wrapper, byte[] message)
        {
            if (wrapper == null)
            {
                throw new ArgumentNullException("wrapper");
            }

            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            // Captured before parsing so the stream can be closed after the body copy; a null
            // output stream is tolerated both here and in CopyTo's early return only for the input
            // side.
            Stream outputStream = wrapper.OutputStream;
            using (Stream stream = new MemoryStream(message))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    // The StreamReader buffers ahead, so its position says nothing about where the
                    // headers end; the body is located by arithmetic on the raw byte array
                    // instead.
                    ParseRequestLineAndHeaders(wrapper, reader);

                    // The cap is checked only after headers are parsed, because ContentLength64 is
                    // set by the Content-Length case in ParseHeaders.
                    if (wrapper.ContentLength64 > MAXCONTENTBYTES)
                    {
                        throw new InvalidDataException(
                            string.Format(CultureInfo.InvariantCulture, "Content length exceeds maximum of {0} bytes.", MAXCONTENTBYTES));
                    }

                    if (wrapper.ContentLength64 > 0)
                    {
                        Stream bodyStream = reader.BaseStream;
                        // The body is assumed to be the final ContentLength64 bytes, whatever the
                        // header text decoded to: a 120-byte message with Content-Length 20 seeks
                        // to byte 100 and copies 20 bytes. A Content-Length larger than the
                        // message gives a negative position, which MemoryStream.Seek rejects with
                        // an IOException.
                        bodyStream.Seek(message.LongLength - wrapper.ContentLength64, SeekOrigin.Begin);
                        bodyStream.CopyTo(outputStream);
                    }
                }
            }

            // Closing marks the response body as complete; this runs only when parsing and copying
            // finished without throwing.
            if (outputStream != null)
            {
                outputStream.Close();
            }
        }

        /// <summary>
        /// Parses HttpWebRequest from raw bytes.
        /// </summary>
        /// <param name="wrapper">The wrapper of request message.</param>
        /// <param name="message">HTTP raw bytes</param>
        public static void FromBytes(this IHttpWebRequestWrapper wrapper, byte[] message)
        {
            if (wrapper == null)
            {
                throw new ArgumentNullException("wrapper");
            }

            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            // Ownership pattern: once the StreamReader exists it owns the MemoryStream and
            // disposes it, so the local is cleared and the finally block only disposes the stream
            // if the reader's constructor failed.
            Stream stream = null;
            try
            {
                stream = new MemoryStream(message);
                using (StreamReader reader = new StreamReader(stream))
                {
                    stream = null;
                    ParseRequestLineAndHeaders(wrapper, reader);

                    // Checked after ParseHeaders, which is what sets ContentLength from the
                    // Content-Length header.
                    if (wrapper.ContentLength > MAXCONTENTBYTES)
                    {
                        throw new InvalidDataException(
                            string.Format(CultureInfo.InvariantCulture, "Content length exceeds maximum of {0} bytes.", MAXCONTENTBYTES));
                    }

                    if (wrapper.ContentLength > 0)
                    {
                        Stream bodyStream = reader.BaseStream;
                        // Same rule as for responses: the body is the trailing ContentLength bytes
                        // of the raw message, located from the end of the byte array.
                        bodyStream.Seek(message.LongLength - wrapper.ContentLength, SeekOrigin.Begin);
                        // The request stream is disposed in the finally block even when the copy
                        // throws, so the request body is ended on every path through this branch.
                        Stream requestStream = wrapper.GetRequestStream();
                        try
                        {
                            bodyStream.CopyTo(requestStream);
                        }
                        finally
                        {
                            if (requestStream != null)
                            {
                                requestStream.Dispose();
                            }
                        }
                    }
                }
            }
            finally
            {
                // Non-null here only if the StreamReader was never constructed; otherwise the
                // reader's disposal already closed the MemoryStream.
                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }
            }
        }

        /// <summary>
        /// Gets the content bytes.
        /// </summary>
        /// <param name="wrapper">The listener request wrapper.</param>
        /// <returns>The content raw bytes.</returns>
        public static byte[] ContentBytes(this IHttpListenerRequestWrapper wrapper)
        {
            // A null wrapper yields null rather than an exception; a non-null wrapper yields an
            // array, empty when the stream has no data.
            byte[] bytes = null;
            if (wrapper != null)
            {
                // Only the declared length is compared with the cap; the copy itself reads until
                // the stream reports end of data.
                if (wrapper.ContentLength64 > MAXCONTENTBYTES)
                {
                    throw new InvalidDataException(
                        string.Format(CultureInfo.InvariantCulture, "Content length exceeds maximum of {0} bytes.", MAXCONTENTBYTES));
                }

                bytes = ContentBytes(wrapper.InputStream);
            }

            return bytes;
        }

        /// <summary>
        /// Gets the content bytes.
        /// </summary>
        /// <param name="wrapper">The web response wrapper.</param>
        /// <returns>The content raw bytes.</returns>
        public static byte[] ContentBytes(this IHttpWebResponseWrapper wrapper)
        {
            byte[] bytes = null;
            if (wrapper != null)
            {
                // Same declared-length guard as the listener overload, applied before the response
                // stream is opened.
                if (wrapper.ContentLength > MAXCONTENTBYTES)
                {
                    throw new InvalidDataException(
                        string.Format(CultureInfo.InvariantCulture, "Content length exceeds maximum of {0} bytes.", MAXCONTENTBYTES));
                }

                bytes = ContentBytes(wrapper.GetResponseStream());
            }

            return bytes;
        }

        /// <summary>
        /// Gets the content string.
        /// </summary>
        /// <param name="wrapper">The web response wrapper.</param>
        /// <returns>The content as a string.</returns>
        public static string ContentString(this IHttpWebResponseWrapper wrapper)
        {
            string content = null;
            if (wrapper != null)
            {
                if (wrapper.ContentLength > MAXCONTENTBYTES)
                {
                    throw new InvalidDataException(
                        string.Format(CultureInfo.InvariantCulture, "Content length exceeds maximum of {0} bytes.", MAXCONTENTBYTES));
                }

                // The response stream is decoded by a StreamReader with its default encoding
                // detection and is closed when that reader is disposed.
                content = ContentString(wrapper.GetResponseStream());
            }

            return content;
        }

        /// <summary>Reads a string from a stream until the end is reached.</summary>
        /// <param name="reader">The data to read.</param>
        /// <returns>All characters from the input.</returns>
        internal static string ReadToEnd(StreamReader reader)
        {
            // Read returns UTF-16 code units after decoding, not bytes, so each value fits a char
            // and -1 alone marks the end.
            StringBuilder output = new StringBuilder();
            int bytesRead;
            while ((bytesRead = reader.Read()) != -1)
            {
                char c = (char)bytesRead;
                output.Append(c);
            }

            return output.ToString();
        }

        /// <summary>
        /// Copies one stream to another
        /// </summary>
        /// <param name="inputStream">The stream with input data.</param>
        /// <param name="outputStream">The stream to be written.</param>
        internal static void CopyTo(this Stream inputStream, Stream outputStream)
        {
            // A null source is treated as an empty body and copies nothing, while a null
            // destination is a caller error.
            if (inputStream == null)
            {
                return;
            }

            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream");
            }

            // 1 MiB chunks; the loop stops when Read returns 0, and neither stream is flushed or
            // closed here.
            byte[] buffer = new byte[1024 * 1024];
            int read;
            while ((read = inputStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                outputStream.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Parses status-line and headers from HTTP response.
        /// </summary>
        /// <param name="wrapper">The wrapper of response message.</param>
        /// <param name="reader">The stream reader.</param>
        /// <returns>HTTP status-line and headers.</returns>
        private static StringBuilder ParseRequestLineAndHeaders(this IHttpListenerResponseWrapper wrapper, StreamReader reader)
        {
            StringBuilder lines = new StringBuilder();

            string line = ReadLine(reader);
            if (line == null)
            {
                throw new ArgumentException("No HTTP Request-Line");
            }

            lines.AppendLine(line);

            // Splitting into at most three parts keeps spaces inside the reason phrase: "HTTP/1.1
            // 404 Not Found" gives "HTTP/1.1", "404" and "Not Found".
            string[] parts = line.Trim().Split(" ".ToCharArray(), 3);
            if (parts.Length < 2)
            {
                throw new ArgumentException("HTTP Request-Line does not have 2 parts");
            }

            // "HTTP/1.1" becomes Version 1.1; a malformed version or non-numeric status code
            // throws from the Version constructor or int.Parse.
            wrapper.ProtocolVersion = new Version(parts[0].Replace("HTTP/", string.Empty));
            wrapper.StatusCode = int.Parse(parts[1], CultureInfo.InvariantCulture);
            wrapper.StatusDescription = parts.Length > 2 ? parts[2] : string.Empty;

            // The returned raw-lines builder is not used by FromBytes; only the wrapper properties
            // matter to it.
            ParseHeaders(wrapper, ParseHeaders(reader, lines));

            return lines;
        }

        private static void ParseHeaders(this IHttpListenerResponseWrapper wrapper, NameValueCollection headers)
        {
            foreach (string key in headers.AllKeys)
            {
                // Only Content-Length is matched case-insensitively; every other name is passed
                // through unchanged.
                string caseKey = string.Equals(key, "Content-Length", StringComparison.OrdinalIgnoreCase) ? "Content-Length" : key;
                string value = headers[key];
                // Any ArgumentException raised while applying one header drops only that header
                // and parsing continues with the rest.
                try
                {
                    switch (caseKey)
                    {
                        case "Content-Length":
                            long contentLength = 0;
                            // An unparsable value is ignored silently; a repeated header arrives
                            // from NameValueCollection comma-joined, as "10,10", and so is ignored
                            // too.
                            if (long.TryParse(value, out contentLength))
                            {
                                wrapper.ContentLength64 = contentLength;
                            }

                            break;
                        default:
                            wrapper.Headers.Add(key, value);
                            break;
                    }
                }
                catch (ArgumentException)
                {
                    // unsupported header, skip it
                }
            }
        }

        /// <summary>
        /// Parses HTTP request-line and headers.
        /// </summary>
        /// <param name="wrapper">The wrapper of request message.</param>
        /// <param name="reader">The stream reader.</param>
        /// <returns>HTTP request-line and headers.</returns>
        private static StringBuilder ParseRequestLineAndHeaders(this IHttpWebRequestWrapper wrapper, StreamReader reader)
        {
            StringBuilder lines = new StringBuilder();
            string line = ReadLine(reader);
            if (line == null)
            {
                throw new ArgumentException("No HTTP Request-Line");
            }

            lines.AppendLine(line);

            string[] parts = line.Trim().Split(new char[0]);
            if (parts.Length < 2)
            {
                throw new ArgumentException("HTTP Request-Line does not have 2 parts");
            }

            // The target must be an absolute URI; a path-only target such as "/a" makes the Uri
            // constructor throw.
            Uri requestUri = new Uri(parts[1]);
            // The request object must exist before ParseHeaders runs, since several header cases
            // write directly to wrapper.Request.
            wrapper.Request = (HttpWebRequest)HttpWebRequest.Create(requestUri);
            wrapper.Proxy = new WebProxy();
            wrapper.Method = parts[0];
            ParseHeaders(wrapper, ParseHeaders(reader, lines));

            return lines;
        }

        /// <summary>
        /// Parses headers.
        /// </summary>
        /// <param name="wrapper">The wrapper of request message.</param>
        /// <param name="headers">The headers collection.</param>
        private static void ParseHeaders(this IHttpWebRequestWrapper wrapper, NameValueCollection headers)
        {
            // Reset first so that Expect100Continue is true only when an "Expect: 100-continue"
            // header is present.
            wrapper.Expect100Continue = false;
            foreach (string key in headers.AllKeys)
            {
                string caseKey = string.Equals(key, "Content-Length", StringComparison.OrdinalIgnoreCase) ? "Content-Length" : key;
                // The check uses the name as sent, against a case-sensitive set, and throws
                // InvalidOperationException, which the ArgumentException handler below does not
                // catch, so the whole parse fails.
                if (IsHopByHopHeader(key))
                {
                    throw new InvalidOperationException(
                        string.Format(CultureInfo.InvariantCulture, "{0} header is not supported.", key));
                }

                string value = headers[key];
                try
                {
                    switch (caseKey)
                    {
                        case "Accept":
                            wrapper.Accept = value;
                            break;
                        case "Content-Type":
                            wrapper.ContentType = value;
                            break;
                        case "Content-Length":
                            if (value == null)
                            {
                                break;
                            }

                            // Unlike the listener path, a non-numeric or duplicated value
                            // ("10,10") throws FormatException, which is not an ArgumentException
                            // and so propagates.
                            wrapper.ContentLength = long.Parse(value, CultureInfo.InvariantCulture);
                            break;
                        case "Expect":
                            // Any other Expect value aborts the parse; Host and Range below do the
                            // same.
                            if (value == "100-continue")
                            {
                                wrapper.Expect100Continue = true;
                            }
                            else
                            {
                                throw new InvalidOperationException("Expect header value is not supported: " + value);
                            }

                            break;
                        case "Host":
                            throw new InvalidOperationException("Host header is not supported.");
                        case "If-Modified-Since":
                            try
                            {
                                // An unparsable date is skipped through the FormatException
                                // handler instead of failing the request.
                                if (value != null)
                                {
                                    wrapper.Request.IfModifiedSince = DateTime.Parse(value, CultureInfo.InvariantCulture);
                                }
                            }
                            catch (FormatException)
                            {
                                // invalid date, skip it
                            }

                            break;
                        case "Range":
                            throw new InvalidOperationException("Range header is not supported.");
                        case "Referer":
                            wrapper.Request.Referer = value;
                            break;
                        case "User-Agent":
                            wrapper.UserAgent = value;
                            break;
                        case "Proxy-Connection":
                            // Keep-alive is turned off only when the value contains "close" in any
                            // letter case; other values leave it as it was.
                            if (string.IsNullOrEmpty(value) || value.IndexOf("close", StringComparison.OrdinalIgnoreCase) < 0)
                            {
                                break;
                            }

                            wrapper.Request.KeepAlive = false;
                            break;
                        default:
                            // Anything not mapped above goes to the header collection; names that
                            // collection refuses raise ArgumentException and are skipped.
                            wrapper.Headers.Add(key, value);
                            break;
                    }
                }
                catch (ArgumentException)
                {
                    // unsupported header, skip it
                }
            }
        }

        /// <summary>
        /// Determines whether the specified key is in the hop by hop header key collection or not.
        /// </summary>
        /// <param name="key">The http request header key.</param>
        /// <returns>True, if the specified key is in the hop by hop header key collection; otherwise, false.</returns>
        private static bool IsHopByHopHeader(string key)
        {
            // The set is rebuilt on every call and holds eight names; its default comparer makes
            // the lookup ordinal and case-sensitive.
            var hopByHopHeaderKeys = new System.Collections.Generic.HashSet<string>()
            {
                "Connection",
                "Keep-Alive",
                "Proxy-Authenticate",
                "Proxy-Authorization",
                "TE",
                "Trailers",
                "Transfer-Encoding",
                "Upgrade"
            };

            return hopByHopHeaderKeys.Contains(key);
        }

        /// <summary>
        /// Parse headers from text.
        /// </summary>
        /// <param name="reader">The stream reader.</param>
        /// <param name="lines">The lines builder.</param>
        /// <returns>The headers collection.</returns>
        private static NameValueCollection ParseHeaders(StreamReader reader, StringBuilder lines)
        {
            NameValueCollection headers = new NameValueCollection();
            while (true)
            {
                // Headers end at the first empty line; running out of input before that line
                // throws.
                string line = ReadLine(reader);
                if (line == null)
                {
                    throw new ArgumentException("HTTP request headers should be followed by an empty line.");
                }

                // Every raw line, including the terminating blank one, is appended so the builder
                // holds the complete header text.
                lines.AppendLine(line);
                if (string.IsNullOrEmpty(line))
                {
                    break;
                }

                // Splitting at the first colon only keeps colons in values: "Host: a:80" gives
                // name "Host" and value "a:80". A line with no colon throws.
                string[] parts = line.Split(":".ToCharArray(), 2);
                if (parts.Length < 2)
                {
                    throw new ArgumentException(
                        string.Format(CultureInfo.InvariantCulture, "Malformed HTTP header, \"{0}\".", line));
                }

                // NameValueCollection compares keys case-insensitively and joins repeated names
                // with commas, so later wrapper parsing sees one comma-joined value per name.
                headers.Add(parts[0].Trim(), parts[1].Trim());
            }

            return headers;
        }

        /// <summary>Read the next line from the stream.</summary>
        /// <param name="reader">Input reader.</param>
        /// <returns>The next line, or null if the end of input is reached.</returns>
        internal static string ReadLine(StreamReader reader)
        {
            StringBuilder sb = new StringBuilder();
            int bytesRead;
            bool read = false;
            while ((bytesRead = reader.Read()) != -1)
            {
                read = true;
                char c = (char)bytesRead;
                // CR LF, a lone CR, and a lone LF each end a line; the LF after a CR is consumed
                // so it does not produce an extra empty line.
                if (c == '\r')
                {
                    int next = reader.Peek();
                    if (next != -1)
                    {
                        if ((char)next == '\n')
                        {
                            next = reader.Read();
                        }
                    }

                    break;
                }

                if (c == '\n')
                {
                    break;
                }

                // Checked before appending, so exactly MAXLINELEN characters are allowed and one
                // more throws InvalidDataException.
                if (sb.Length >= MAXLINELEN)
                {
                    throw new InvalidDataException(
                        string.Format(CultureInfo.InvariantCulture, "Line exceeds maximum of {0} characters.", MAXLINELEN));
                }

                sb.Append(c);
            }

            // Null is returned only when end of input was hit before any character; a bare
            // terminator returns an empty string, which ParseHeaders treats as the end of headers.
            if (!read)
            {
                return null;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the content bytes.
        /// </summary>
        /// <param name="contentStream">The stream with content data.</param>
        /// <returns>The content bytes.</returns>
        private static byte[] ContentBytes(Stream contentStream)
        {
            byte[] bytes = null;
            if (contentStream != null)
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // The source stream is fully drained and then closed, so it cannot be read
                    // again after this call.
                    contentStream.CopyTo(memoryStream);
                    contentStream.Close();
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    bytes = memoryStream.ToArray();
                }
            }

            return bytes;
        }

        /// <summary>
        /// Gets the content string.
        /// </summary>
        /// <param name="contentStream">The stream with content data.</param>
        /// <returns>The content as a string.</returns>
        private static string ContentString(Stream contentStream)
        {
            string content = null;
            if (contentStream != null)
            {
                // Disposing the reader also closes the content stream it wraps.
                using (StreamReader reader = new StreamReader(contentStream))
                {
                    content = ReadToEnd(reader);
                }
            }

            return content;
        }
    }
}
