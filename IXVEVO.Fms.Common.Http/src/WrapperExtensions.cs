namespace IXVEVO.Fms.Common.Http
{
    #region

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using Diagnostic;
    using Utility;

    #endregion

    /// <summary>
    ///     Extensions for different internal wrapper classes.
    /// </summary>
    public static class WrapperExtensions
    {
        #region Constants and Fields

        /// <summary>
        ///     Maximum line length, so that we don't parse forever.
        /// </summary>
        internal const int MAX_LINE_LEN = 32768;                // 32K

        /// <summary>
        ///     The maximum content size in bytes ('ContentBytes' is the largest payload expected to be sent over FMS).
        /// </summary>
        internal const long MAX_CONTENT_BYTES = 1024 * 1024 *
                                                64;     // 64mb

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the maximum allowed content length in bytes.
        /// </summary>
        public static long MaxContentBytes
        {
            get
            {
                // 1024 * 1024 * 64 = 67,108,864 bytes.
                return MAX_CONTENT_BYTES;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Converts the wrapper to bytes.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <returns>
        ///     The converted byte array
        /// </returns>
        public static byte[] ToBytes(this IHttpListenerRequestWrapper wrapper)
        {
            if (wrapper == null)
            {
                throw new ArgumentNullException("wrapper");
            }
            using (var contentStream = new MemoryStream())
            {
                using (Stream inputStream = wrapper.InputStream)
                {
                    inputStream.CopyTo(contentStream);
                }

                // The stream is rewound so that the copy below starts from the first body byte.
                // The length is valid either way.
                contentStream.Seek(0, SeekOrigin.Begin);
                // Content-Length is overwritten with the real body length, so the header matches
                // the bytes appended. This changes wrapper.Headers as a side effect.
                AddContentLengthHeader(wrapper.Headers, contentStream.Length);
                byte[] retVal;
                using (var messageStream = new MemoryStream())
                {
                    retVal = Encoding.UTF8.GetBytes(EmitRequestLineAndHeaders(wrapper));
                    messageStream.Write(retVal, 0, retVal.Length);
                    contentStream.CopyTo(messageStream);

                    retVal = messageStream.ToArray();
                }

                return retVal;
            }
        }

        /// <summary>
        ///     Emits the request line and headers.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <returns>
        ///     The emitted request line and headers.
        /// </returns>
        static string EmitRequestLineAndHeaders(this IHttpListenerRequestWrapper wrapper)
        {
            var retVal = new StringBuilder();

            retVal.AppendLine(EmitRequestLine(wrapper));
            // Every header line already ends in a newline, so this AppendLine adds the blank line
            // that separates the headers from the body. With no headers it still emits that blank
            // line.
            retVal.AppendLine(EmitHeaderLines(wrapper));

            return retVal.ToString();
        }

        /// <summary>
        ///     Emits the request line.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <returns>
        ///     The emitted request line.
        /// </returns>
        static string EmitRequestLine(this IHttpListenerRequestWrapper wrapper)
        {
            // The method is trimmed first so that a method made only of whitespace is rejected
            // like an empty one.
            string method = wrapper.HttpMethod;
            if (method != null)
            {
                method = method.Trim();
            }

            if (string.IsNullOrEmpty(method))
            {
                throw new ArgumentException("HttpListenerRequest.HttpMethod should not be null or empty.");
            }
            Uri uri = wrapper.Url;
            if (uri == null)
            {
                throw new ArgumentException("HttpListenerRequest.Url should not be null.");
            }
            Version version = wrapper.ProtocolVersion;
            if (version == null)
            {
                throw new ArgumentException("HttpListenerRequest.ProtocolVersion should not be null.");
            }

            // The full URI is written rather than just its path. This matches the parsers, which
            // require an absolute URI.
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} HTTP/{2}", method, uri, version);
        }

        /// <summary>
        ///     Emits the header lines.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <returns>
        ///     The emitted header lines.
        /// </returns>
        static string EmitHeaderLines(this IHttpListenerRequestWrapper wrapper)
        {
            var retVal = new StringBuilder();

            if (wrapper.Headers != null)
            {
                foreach (string key in wrapper.Headers.AllKeys)
                {
                    // Host and Range are never forwarded, and neither are hop-by-hop headers. The
                    // matching is case-sensitive, so "host" would still be emitted.
                    if (key == "Host" || key == "Range" || IsHopByHopHeader(key))
                    {
                        continue;
                    }
                    AppendHeaderLine(retVal, key, wrapper.Headers[key]);
                }
            }

            return retVal.ToString();
        }

        /// <summary>
        ///     Replaces the wrapper with the bytes.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <param name="message">
        ///     The message as a byte array.
        /// </param>
        [SuppressMessage(
            "Microsoft.Usage",
            "CA2202:Do not dispose objects multiple times",
            Justification = "nested using statements")]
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

            Stream outputStream = wrapper.OutputStream;

            using (Stream messageStream = new MemoryStream(message))
            using (var reader = new StreamReader(messageStream))
            {
                ParseRequestLineAndHeaders(wrapper, reader);
                // The check is made before any body bytes are copied, using the declared
                // Content-Length.
                if (wrapper.ContentLength64 > MAX_CONTENT_BYTES)
                {
                    throw new InvalidDataException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Content length exceeds maximum of {0} bytes.",
                            MAX_CONTENT_BYTES));
                }

                if (wrapper.ContentLength64 > 0)
                {
                    Stream stream = reader.BaseStream;

                    // The body is taken as the last ContentLength64 bytes of the message, not from
                    // the reader's position. StreamReader reads ahead into its buffer, so
                    // BaseStream.Position is past the headers. For example, a 120-byte message
                    // with Content-Length 20 seeks to offset 100. A Content-Length larger than the
                    // message gives a negative offset, which makes the seek throw.
                    stream.Seek(message.LongLength - wrapper.ContentLength64, SeekOrigin.Begin);

                    stream.CopyTo(outputStream);

                    // The stream is rewound only if it can seek, so a later reader starts from the
                    // body's first byte.
                    if (outputStream.CanSeek)
                    {
                        outputStream.Seek(0, SeekOrigin.Begin);
                    }
                }
            }
        }

        /// <summary>
        ///     Parses the request line and headers.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <param name="reader">
        ///     The reader.
        /// </param>
        /// <returns>
        ///     The parsed lines.
        /// </returns>
        static StringBuilder ParseRequestLineAndHeaders(
            this IHttpListenerResponseWrapper wrapper,
            StreamReader reader)
        {
            var lines = new StringBuilder();
            string requestLine = ReadLine(reader);
            if (requestLine == null)
            {
                throw new ArgumentException("No HTTP Request-Line");
            }
            lines.AppendLine(requestLine);

            // The split allows at most 3 parts, so a reason phrase with spaces stays whole. For
            // example, "HTTP/1.1 404 Not Found" gives "HTTP/1.1", "404" and "Not Found".
            string[] parts = requestLine.Trim().Split(" ".ToCharArray(), 3);
            if (parts.Length < 2)
            {
                throw new ArgumentException("HTTP Request-Line does not have 2 parts");
            }

            // Stripping the prefix leaves "1.1" for Version to parse. A non-numeric status or
            // version throws here.
            wrapper.ProtocolVersion = new Version(parts[0].Replace("HTTP/", string.Empty));
            wrapper.StatusCode = int.Parse(parts[1], CultureInfo.InvariantCulture);
            wrapper.StatusDescription = parts.Length > 2 ? parts[2] : string.Empty;

            ParseHeaders(wrapper, ParseHeaders(reader, lines));

            return lines;
        }

        /// <summary>
        ///     Parses the headers.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <param name="headers">
        ///     The headers in the HTTP message.
        /// </param>
        static void ParseHeaders(
            this IHttpListenerResponseWrapper wrapper,
            System.Collections.Specialized.NameValueCollection headers)
        {
            foreach (string header in headers.AllKeys)
            {
                string caseKey = string.Equals(header, "Content-Length", StringComparison.OrdinalIgnoreCase) ? "Content-Length" : header;
                string value = headers[header];
                try
                {
                    switch (caseKey)
                    {
                        case "Content-Length":
                            long length = 0;
                            // TryParse leaves ContentLength64 untouched on a bad value, so a
                            // malformed Content-Length results in no body being copied unless the
                            // length was set earlier.
                            if (long.TryParse(value, out length))
                            {
                                wrapper.ContentLength64 = length;
                            }
                            break;
                        default:
                            // An ArgumentException from Add, for a header the collection refuses,
                            // is logged and that header dropped. The remaining headers are still
                            // applied.
                            wrapper.Headers.Add(header, value);
                            break;
                    }
                }
                catch (ArgumentException ex)
                {
                    ITracer tracer = InstrumentationFactory.CreateTracer(typeof (IHttpListenerResponseWrapper));
                    tracer.DebugMsg("Ignoring {0}: {1} in response", ex, header, value);
                }
            }
        }

        /// <summary>
        ///     Replaces the wrapper with the bytes.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <param name="message">
        ///     The message as a byte array.
        /// </param>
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

            Stream messageStream = null;
            try
            {
                messageStream = new MemoryStream(message);
                using (var reader = new StreamReader(messageStream))
                {
                    // From here the reader owns the stream and disposes it. Clearing the local
                    // keeps the finally block from disposing it again. The finally disposes it
                    // only if the StreamReader constructor threw.
                    messageStream = null;
                    ParseRequestLineAndHeaders(wrapper, reader);
                    if (wrapper.ContentLength > MAX_CONTENT_BYTES)
                    {
                        throw new InvalidDataException(
                            string.Format(
                                CultureInfo.InvariantCulture,
                                "Content length exceeds maximum of {0} bytes.",
                                MAX_CONTENT_BYTES));
                    }

                    ITracer tracer = InstrumentationFactory.CreateTracer(typeof (IHttpWebRequestWrapper));
                    tracer.VerboseMsg(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Method:{0}, Uri:{1}, ContentType:{2}, ContentLength:{3}",
                            wrapper.Method,
                            wrapper.RequestUri,
                            wrapper.ContentType,
                            wrapper.ContentLength));

                    // A zero or negative length means no body, so the request stream is never
                    // opened.
                    if (wrapper.ContentLength <= 0)
                    {
                        return;
                    }

                    Stream stream = reader.BaseStream;

                    // The body is located from the end of the message because the reader's
                    // buffering has already advanced BaseStream. For example, a 500-byte message
                    // with Content-Length 100 copies bytes 400..499.
                    stream.Seek(message.LongLength - wrapper.ContentLength, SeekOrigin.Begin);

                    // GetRequestStream is opened only after all headers are set, because the
                    // headers must be fixed before the body is written.
                    using (Stream requestStream = wrapper.GetRequestStream())
                    {
                        stream.CopyTo(requestStream);
                    }
                }
            }
            finally
            {
                if (messageStream != null)
                {
                    messageStream.Dispose();
                    messageStream = null;
                }
            }
        }

        /// <summary>
        ///     Replaces the wrapper with the bytes.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <param name="message">
        ///     The message as a byte array.
        /// </param>
        public static void FromBytes(this IHttpListenerRequestWrapper wrapper, byte[] message)
        {
            if (wrapper == null)
            {
                throw new ArgumentNullException("wrapper");
            }
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            Stream messageStream = null;
            try
            {
                messageStream = new MemoryStream(message);
                using (var reader = new StreamReader(messageStream))
                {
                    // The reader now owns the stream. Clearing the local means the finally block
                    // disposes it only if the StreamReader constructor failed.
                    messageStream = null;
                    ParseRequestLineAndHeaders(wrapper, reader);
                    if (wrapper.ContentLength64 > MAX_CONTENT_BYTES)
                    {
                        throw new InvalidDataException(
                            string.Format(
                                CultureInfo.InvariantCulture,
                                "Content length exceeds maximum of {0} bytes.",
                                MAX_CONTENT_BYTES));
                    }

                    ITracer tracer = InstrumentationFactory.CreateTracer(typeof (IHttpListenerRequestWrapper));
                    tracer.VerboseMsg(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Method:{0}, Uri:{1}, ContentLength:{2}",
                            wrapper.HttpMethod,
                            wrapper.Url,
                            wrapper.ContentLength64));

                    if (wrapper.ContentLength64 > 0)
                    {
                        Stream stream = reader.BaseStream;

                        // The body is the trailing ContentLength64 bytes of the message. For
                        // example, a 300-byte message with Content-Length 50 starts copying at
                        // offset 250.
                        stream.Seek(message.LongLength - wrapper.ContentLength64, SeekOrigin.Begin);

                        stream.CopyTo(wrapper.InputStream);

                        // The stream is rewound so that consumers such as ContentBytes read the
                        // body from the start.
                        if (wrapper.InputStream.CanSeek)
                        {
                            wrapper.InputStream.Seek(0, SeekOrigin.Begin);
                        }
                    }
                }
            }
            finally
            {
                if (messageStream != null)
                {
                    messageStream.Dispose();
                    messageStream = null;
                }
            }
        }

        /// <summary>
        ///     Parses the request line and headers.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <param name="reader">
        ///     The reader.
        /// </param>
        /// <returns>
        ///     The parsed lines.
        /// </returns>
        static StringBuilder ParseRequestLineAndHeaders(this IHttpWebRequestWrapper wrapper, StreamReader reader)
        {
            var lines = new StringBuilder();
            string requestLine = ReadLine(reader);
            if (requestLine == null)
            {
                throw new ArgumentException("No HTTP Request-Line");
            }
            lines.AppendLine(requestLine);

            string[] parts = requestLine.Trim().Split(new char[0]);
            if (parts.Length < 2)
            {
                throw new ArgumentException("HTTP Request-Line does not have 2 parts");
            }

            // The Uri(string) constructor needs an absolute URI here, so the request line must
            // carry the full URL rather than just a path.
            var uri = new Uri(parts[1]);
            wrapper.Create(uri);

            wrapper.Proxy = new System.Net.WebProxy();
            wrapper.Method = parts[0];

            ParseHeaders(wrapper, ParseHeaders(reader, lines));

            return lines;
        }

        /// <summary>
        ///     Parses the request line and headers.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <param name="reader">
        ///     The reader.
        /// </param>
        /// <returns>
        ///     The parsed lines.
        /// </returns>
        static StringBuilder ParseRequestLineAndHeaders(this IHttpListenerRequestWrapper wrapper, StreamReader reader)
        {
            var lines = new StringBuilder();
            string requestLine = ReadLine(reader);
            if (requestLine == null)
            {
                throw new ArgumentException("No HTTP Request-Line");
            }
            lines.AppendLine(requestLine);

            // Splits on whitespace. Only the method and the URI are used, and the URI must be
            // absolute.
            string[] parts = requestLine.Trim().Split(new char[0]);
            if (parts.Length < 2)
            {
                throw new ArgumentException("HTTP Request-Line does not have 2 parts");
            }

            wrapper.HttpMethod = parts[0];
            wrapper.Url = new Uri(parts[1]);

            ParseHeaders(wrapper, ParseHeaders(reader, lines));

            return lines;
        }

        /// <summary>
        ///     Parses the headers.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <param name="headers">
        ///     The headers in the HTTP message.
        /// </param>
        static void ParseHeaders(this IHttpWebRequestWrapper wrapper, System.Collections.Specialized.NameValueCollection headers)
        {
            // This is reset first so that it ends up true only if this message carries "Expect:
            // 100-continue".
            wrapper.Expect100Continue = false;
            foreach (string header in headers.AllKeys)
            {
                // A hop-by-hop header aborts the whole parse with an exception instead of being
                // skipped, unlike the request-to-bytes direction.
                if (IsHopByHopHeader(header))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "{0} header is not supported.", header));
                }
                string caseKey = string.Equals(header, "Content-Length", StringComparison.OrdinalIgnoreCase) ? "Content-Length" : header;
                string value = headers[header];
                try
                {
                    // Several of these headers are set through typed properties.
                    // WebHeaderCollection raises ArgumentException when such restricted headers
                    // are added through Headers.Add. That exception is caught below, logged, and
                    // the header skipped.
                    switch (caseKey)
                    {
                        case "Accept":
                            wrapper.Accept = value;
                            break;
                        case "Content-Type":
                            wrapper.ContentType = value;
                            break;
                        case "Content-Length":
                            if (value != null)
                            {
                                // A non-numeric value throws FormatException. It is not caught by
                                // the ArgumentException handler and so ends the parse.
                                wrapper.ContentLength = long.Parse(value, CultureInfo.InvariantCulture);
                            }
                            break;
                        case "Expect":
                            if (value == "100-continue")
                            {
                                wrapper.Expect100Continue = true;
                            }
                            else
                            {
                                throw new InvalidOperationException("Expect header value is not supported: " + value);
                            }
                            break;
                        // Host and Range are rejected here. ToBytes for listener requests never
                        // emits them, so they only appear in messages built elsewhere.
                        case "Host":
                            throw new InvalidOperationException("Host header is not supported.");
                        case "If-Modified-Since":
                            // An unparsable date is logged and ignored, and IfModifiedSince keeps
                            // its previous value.
                            try
                            {
                                if (value != null)
                                {
                                    wrapper.IfModifiedSince = DateTime.Parse(value, CultureInfo.InvariantCulture);
                                }
                                break;
                            }
                            catch (FormatException ex)
                            {
                                ITracer t = InstrumentationFactory.CreateTracer(typeof (IHttpWebRequestWrapper));
                                t.DebugMsg("Ignoring {0}: {1} in response", ex, header, value);
                                break;
                            }
                        case "Range":
                            throw new InvalidOperationException("Range header is not supported.");
                        case "Referer":
                            wrapper.Referer = value;
                            break;
                        case "User-Agent":
                            wrapper.UserAgent = value;
                            break;
                        case "Proxy-Connection":
                            // Only a value containing "close" (any case) turns keep-alive off. Any
                            // other value leaves KeepAlive unchanged.
                            if (!string.IsNullOrEmpty(value) && value.IndexOf("close", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                wrapper.KeepAlive = false;
                            }
                            break;
                        default:
                            wrapper.Headers.Add(header, value);
                            break;
                    }
                }
                catch (ArgumentException ex)
                {
                    ITracer tracer = InstrumentationFactory.CreateTracer(typeof (IHttpWebRequestWrapper));
                    tracer.DebugMsg("Ignoring {0}: {1} in response", ex, header, value);
                }
            }
        }

        /// <summary>
        ///     Parses the headers.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <param name="headers">
        ///     The headers in the HTTP message.
        /// </param>
        static void ParseHeaders(this IHttpListenerRequestWrapper wrapper, System.Collections.Specialized.NameValueCollection headers)
        {
            foreach (string header in headers.AllKeys)
            {
                string caseKey = string.Equals(header, "Content-Length", StringComparison.OrdinalIgnoreCase) ? "Content-Length" : header;
                string value = headers[header];
                switch (caseKey)
                {
                    case "Content-Length":
                        if (value != null)
                        {
                            // Unlike the response parser, a malformed Content-Length here throws
                            // and is not caught.
                            wrapper.ContentLength64 = long.Parse(value, CultureInfo.InvariantCulture);
                        }
                        break;
                    default:
                        wrapper.Headers.Add(header, value);
                        break;
                }
            }
        }

        /// <summary>
        ///     Converts the wrapper to bytes.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <param name="requestHeaders">
        ///     The request Headers.
        /// </param>
        /// <returns>
        ///     The converted byte array
        /// </returns>
        public static byte[] ToBytes(this IHttpWebResponseWrapper wrapper, System.Net.WebHeaderCollection requestHeaders)
        {
            Guard.ArgumentNotNull(wrapper, "wrapper");

            using (var contentStream = new MemoryStream())
            {
                using (Stream inputStream = wrapper.GetResponseStream())
                {
                    inputStream.CopyTo(contentStream);
                }

                contentStream.Seek(0, SeekOrigin.Begin);

                byte[] bytes;
                // Compression is only tried when HttpCompression decides the body is large enough,
                // with a CompressionThreshold of 4096 bytes, and acceptable to the client.
                // Otherwise the body is sent as is.
                if (HttpCompression.ShouldAttemptToCompress(wrapper.Headers, requestHeaders, contentStream.Length, HttpConstants.CompressionThreshold))
                {
                    // When no encoder is found or compression throws, the method returns false and
                    // the body is re-emitted uncompressed. The catch rewinds contentStream for
                    // that retry.
                    if (!TryGetCompressedBytes(wrapper, requestHeaders, contentStream, out bytes))
                    {
                        bytes = GetUncompressedBytes(wrapper, contentStream);
                    }
                }
                else
                {
                    bytes = GetUncompressedBytes(wrapper, contentStream);
                }

                return bytes;
            }
        }

        /// <summary>
        ///     Converts the wrapper to bytes.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <param name="requestHeaders">
        ///     The request Headers.
        /// </param>
        /// <returns>
        ///     The converted byte array
        /// </returns>
        public static byte[] ToBytes(this IHttpListenerResponseWrapper wrapper, System.Collections.Specialized.NameValueCollection requestHeaders)
        {
            Guard.ArgumentNotNull(wrapper, "wrapper");

            using (var contentStream = new MemoryStream())
            {
                if (wrapper.OutputStream != null)
                {
                    // This rewind lets the body already written to OutputStream be read back. It
                    // requires a seekable OutputStream.
                    wrapper.OutputStream.Seek(0, SeekOrigin.Begin);
                    wrapper.OutputStream.CopyTo(contentStream);
                }

                contentStream.Seek(0, SeekOrigin.Begin);

                byte[] bytes;
                if (HttpCompression.ShouldAttemptToCompress(wrapper.Headers, requestHeaders, contentStream.Length, HttpConstants.CompressionThreshold))
                {
                    if (!TryGetCompressedBytes(wrapper, requestHeaders, contentStream, out bytes))
                    {
                        bytes = GetUncompressedBytes(wrapper, contentStream);
                    }
                }
                else
                {
                    bytes = GetUncompressedBytes(wrapper, contentStream);
                }

                return bytes;
            }
        }

        static byte[] GetUncompressedBytes(IHttpListenerResponseWrapper wrapper, MemoryStream contentStream)
        {
            // To be clear, additional headers caused by HTTP Content Encoding, should have been added before this.
            // It's perfectly normal (though perhaps not "correct" by the RFC) for the Content-Encoding header to differ from the actual stream contents!
            AddContentLengthHeader(wrapper.Headers, contentStream.Length);

            byte[] bytes = GetResponseBytes(wrapper, contentStream);
            return bytes;
        }

        static byte[] GetUncompressedBytes(IHttpWebResponseWrapper wrapper, MemoryStream contentStream)
        {
            // To be clear, additional headers caused by HTTP Content Encoding, should have been added before this.
            // It's perfectly normal (though perhaps not "correct" by the RFC) for the Content-Encoding header to differ from the actual stream contents!
            AddContentLengthHeader(wrapper.Headers, contentStream.Length);

            byte[] bytes = GetResponseBytes(wrapper, contentStream);
            return bytes;
        }

        /// <summary>
        ///     Converts the wrapper to bytes.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <returns>
        ///     The converted byte array
        /// </returns>
        public static byte[] ToBytes(this IHttpWebResponseWrapper wrapper)
        {
            if (wrapper == null)
            {
                throw new ArgumentNullException("wrapper");
            }

            // An empty request header collection is passed, so no request header takes part in the
            // compression decision.
            return wrapper.ToBytes(new System.Net.WebHeaderCollection());
        }

        static byte[] GetResponseBytes(IHttpWebResponseWrapper wrapper, MemoryStream contentStream)
        {
            byte[] bytes;
            using (var messageStream = new MemoryStream())
            {
                bytes = Encoding.UTF8.GetBytes(wrapper.EmitRequestLineAndHeaders());
                messageStream.Write(bytes, 0, bytes.Length);

                contentStream.CopyTo(messageStream);
                bytes = messageStream.ToArray();
            }

            return bytes;
        }

        static byte[] GetResponseBytes(IHttpListenerResponseWrapper wrapper, MemoryStream contentStream)
        {
            byte[] bytes;
            using (var messageStream = new MemoryStream())
            {
                bytes = Encoding.UTF8.GetBytes(wrapper.EmitRequestLineAndHeaders());
                messageStream.Write(bytes, 0, bytes.Length);

                contentStream.CopyTo(messageStream);
                bytes = messageStream.ToArray();
            }

            return bytes;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Do not want any exception to stop execution in this method.")]
        static bool TryGetCompressedBytes(IHttpWebResponseWrapper wrapper, System.Net.WebHeaderCollection requestHeaders, MemoryStream contentStream, out byte[] compressedBytes)
        {
            bool compressionAttempted = false;
            compressedBytes = null;

            try
            {
                HttpCompression encoding = HttpCompressionFactory.GetHttpCompression(requestHeaders);

                // A null encoding means the request headers name no encoding that the factory
                // supports. The method then returns false.
                if (encoding != null)
                {
                    using (var compressedStream = new MemoryStream())
                    {
                        encoding.Compress(contentStream, compressedStream);

                        // The headers are written before GetResponseBytes emits them.
                        // Content-Length is the compressed size, not the original size.
                        AddContentLengthHeader(wrapper.Headers, compressedStream.Length);
                        AddContentEncodingHeader(wrapper.Headers, encoding.Encoding);
                        // The stream sits at its end after compression and must be rewound, or no
                        // body bytes would be copied.
                        compressedStream.Seek(0, SeekOrigin.Begin);

                        compressedBytes = GetResponseBytes(wrapper, compressedStream);
                        compressionAttempted = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The rewind lets the uncompressed fallback copy the whole body even if Compress
                // had already read part of it.
                contentStream.Seek(0, SeekOrigin.Begin);
                ITracer t = InstrumentationFactory.CreateTracer(typeof (IHttpWebRequestWrapper));
                t.DebugMsg("Exception when attempting compression.  Returning 0 bytes compressed.", ex);
            }
            return compressionAttempted;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Do not want any exception to stop execution in this method.")]
        static bool TryGetCompressedBytes(IHttpListenerResponseWrapper wrapper, System.Collections.Specialized.NameValueCollection requestHeaders, MemoryStream contentStream, out byte[] compressedBytes)
        {
            bool compressionAttempted = false;
            compressedBytes = null;

            try
            {
                HttpCompression encoding = HttpCompressionFactory.GetHttpCompression(requestHeaders);

                if (encoding != null)
                {
                    using (var compressedStream = new MemoryStream())
                    {
                        encoding.Compress(contentStream, compressedStream);

                        // Both headers must be set before GetResponseBytes, because that call
                        // serializes wrapper.Headers.
                        AddContentLengthHeader(wrapper.Headers, compressedStream.Length);
                        AddContentEncodingHeader(wrapper.Headers, encoding.Encoding);
                        compressedStream.Seek(0, SeekOrigin.Begin);

                        compressedBytes = GetResponseBytes(wrapper, compressedStream);
                        compressionAttempted = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Rewinds the original body so the uncompressed fallback reads it from the start.
                contentStream.Seek(0, SeekOrigin.Begin);
                ITracer t = InstrumentationFactory.CreateTracer(typeof (IHttpWebRequestWrapper));
                t.DebugMsg("Exception when attempting compression.  Returning 0 bytes compressed.", ex);
            }
            return compressionAttempted;
        }


        /// <summary>
        ///     Emits the request line and headers.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <returns>
        ///     The emitted request line and headers.
        /// </returns>
        static string EmitRequestLineAndHeaders(this IHttpWebResponseWrapper wrapper)
        {
            var retVal = new StringBuilder();

            retVal.AppendLine(wrapper.EmitRequestLine());
            retVal.AppendLine(wrapper.EmitHeaderLines());

            return retVal.ToString();
        }

        /// <summary>
        ///     Emits the request line and headers.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <returns>
        ///     The emitted request line and headers.
        /// </returns>
        static string EmitRequestLineAndHeaders(this IHttpListenerResponseWrapper wrapper)
        {
            var retVal = new StringBuilder();

            retVal.AppendLine(wrapper.EmitRequestLine());
            retVal.AppendLine(wrapper.EmitHeaderLines());

            return retVal.ToString();
        }

        /// <summary>
        ///     Emits the request line.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <returns>
        ///     The emitted request line.
        /// </returns>
        static string EmitRequestLine(this IHttpWebResponseWrapper wrapper)
        {
            if (wrapper.ProtocolVersion == null)
            {
                throw new ArgumentException("HttpWebResponse.ProtocolVersion should not be null.");
            }
            if (wrapper.StatusDescription == null)
            {
                throw new ArgumentException("HttpWebResponse.StatusDescription should not be null.");
            }

            // The {1:d} format writes the status as its number, for example "HTTP/1.1 200 OK".
            return string.Format(
                CultureInfo.InvariantCulture,
                "HTTP/{0} {1:d} {2}",
                wrapper.ProtocolVersion,
                wrapper.StatusCode,
                wrapper.StatusDescription);
        }

        /// <summary>
        ///     Emits the request line.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <returns>
        ///     The emitted request line.
        /// </returns>
        static string EmitRequestLine(this IHttpListenerResponseWrapper wrapper)
        {
            if (wrapper.ProtocolVersion == null)
            {
                throw new ArgumentException("HttpWebResponse.ProtocolVersion should not be null.");
            }
            if (wrapper.StatusDescription == null)
            {
                throw new ArgumentException("HttpWebResponse.StatusDescription should not be null.");
            }

            // The status line has the form "HTTP/<version> <code> <description>". A null
            // description throws, but an empty one is allowed.
            return string.Format(
                CultureInfo.InvariantCulture,
                "HTTP/{0} {1:d} {2}",
                wrapper.ProtocolVersion,
                wrapper.StatusCode,
                wrapper.StatusDescription);
        }

        /// <summary>
        ///     Emits the header lines.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <returns>
        ///     The emitted header lines.
        /// </returns>
        static string EmitHeaderLines(this IHttpWebResponseWrapper wrapper)
        {
            var retVal = new StringBuilder();

            if (wrapper.Headers != null)
            {
                foreach (string key in wrapper.Headers.AllKeys)
                {
                    AppendHeaderLine(retVal, key, wrapper.Headers[key]);
                }
            }

            return retVal.ToString();
        }

        /// <summary>
        ///     Emits the header lines.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <returns>
        ///     The emitted header lines.
        /// </returns>
        static string EmitHeaderLines(this IHttpListenerResponseWrapper wrapper)
        {
            var retVal = new StringBuilder();

            if (wrapper.Headers != null)
            {
                foreach (string key in wrapper.Headers.AllKeys)
                {
                    AppendHeaderLine(retVal, key, wrapper.Headers[key]);
                }
            }

            return retVal.ToString();
        }

        /// <summary>
        ///     Adds the content length header.
        /// </summary>
        /// <param name="headers">
        ///     The headers.
        /// </param>
        /// <param name="contentLength">
        ///     Length of the content.
        /// </param>
        static void AddContentLengthHeader(System.Collections.Specialized.NameValueCollection headers, long contentLength)
        {
            if (headers == null)
            {
                throw new ArgumentNullException("headers");
            }

            // Any existing value is removed first so that Add does not append a second
            // comma-joined length.
            if (headers["Content-Length"] != null)
            {
                headers.Remove("Content-Length");
            }

            headers.Add("Content-Length", contentLength.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        ///     Adds the Content-Encoding   header.
        /// </summary>
        /// <param name="headers">
        ///     The headers.
        /// </param>
        /// <param name="contentEncoding">
        ///     The content encoding.
        /// </param>
        static void AddContentEncodingHeader(System.Collections.Specialized.NameValueCollection headers, string contentEncoding)
        {
            if (headers == null)
            {
                throw new ArgumentNullException("headers");
            }

            // The existing value is removed first so that Add does not create a comma-joined pair
            // of encodings.
            if (headers["Content-Encoding"] != null)
            {
                headers.Remove("Content-Encoding");
            }

            headers.Add("Content-Encoding", contentEncoding);
        }

        /// <summary>
        ///     Checks whether the 'key' is a HTTP 1.1 [hop-by-hop](http://tools.ietf.org/html/rfc2616#section-13.5.1) header.
        /// </summary>
        /// <param name="key">
        ///     The key.
        /// </param>
        /// <returns>
        ///     A value indicating whether the key is a hop-by-hop header.
        /// </returns>
        static bool IsHopByHopHeader(string key)
        {
            // The names are matched exactly as written, including case. The set is rebuilt on
            // every call.
            var hopByHopHeaders = new System.Collections.Generic.HashSet<string> {"Connection", "Keep-Alive", "Proxy-Authenticate", "Proxy-Authorization", "TE", "Trailers", "Transfer-Encoding", "Upgrade"};
            return hopByHopHeaders.Contains(key);
        }

        /// <summary>
        ///     Appends the header line.
        /// </summary>
        /// <param name="sb">
        ///     The strings.
        /// </param>
        /// <param name="key">
        ///     The key.
        /// </param>
        /// <param name="value">
        ///     The value.
        /// </param>
        static void AppendHeaderLine(this StringBuilder sb, string key, string value)
        {
            // Lines end in Environment.NewLine. ReadLine accepts CR, LF or CRLF, so both ends stay
            // compatible.
            sb.AppendFormat("{0}: {1}", key, value);
            sb.AppendLine();
        }

        /// <summary>
        ///     Copies to the input stream to the output stream.
        /// </summary>
        /// <param name="inputStream">
        ///     The input stream; can be null.
        /// </param>
        /// <param name="outputStream">
        ///     The output stream; can't be null if input steam isn't.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="outputStream" /> is <see langword="null" />.
        /// </exception>
        internal static void CopyTo(this Stream inputStream, Stream outputStream)
        {
            // A null input is a no-op, which is why a missing body yields an empty copy instead of
            // an exception.
            if (inputStream == null)
            {
                return;
            }

            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream");
            }

            // Copies in 1 MiB (1,048,576-byte) chunks until Read returns 0.
            var copyBuffer = new byte[1048576];
            int bytesRead;

            while ((bytesRead = inputStream.Read(copyBuffer, 0, copyBuffer.Length)) > 0)
            {
                outputStream.Write(copyBuffer, 0, bytesRead);
            }
        }

        /// <summary>
        ///     Parses the headers.
        /// </summary>
        /// <param name="reader">
        ///     The reader.
        /// </param>
        /// <param name="lines">
        ///     The lines.
        /// </param>
        /// <returns>
        ///     The parsed lines as a <see cref="System.Collections.Specialized.NameValueCollection" />.
        /// </returns>
        static System.Collections.Specialized.NameValueCollection ParseHeaders(StreamReader reader, StringBuilder lines)
        {
            var headers = new System.Collections.Specialized.NameValueCollection();
            for (;;)
            {
                string str = ReadLine(reader);
                if (str == null)
                {
                    // End of stream before the blank line means the headers were not terminated
                    // and the message is rejected.
                    throw new ArgumentException("HTTP request headers should be followed by an empty line.");
                }
                lines.AppendLine(str);
                if (string.IsNullOrEmpty(str))
                {
                    break;
                }
                // The split is on the first colon only, so values containing colons such as URLs
                // or times stay whole.
                string[] headerParts = str.Split(":".ToCharArray(), 2);

                if (headerParts.Length < 2)
                {
                    throw new ArgumentException("Malformed HTTP header, \"{0}\".", str);
                }

                // NameValueCollection.Add on a repeated name keeps both values. The indexer later
                // returns them joined with commas, so duplicate headers are emitted as one line.
                headers.Add(headerParts[0].Trim(), headerParts[1].Trim());
            }
            return headers;
        }

        /// <summary>
        ///     Returns the bytes in the content of the wrapper.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <returns>
        ///     The bytes content.
        /// </returns>
        public static byte[] ContentBytes(this IHttpListenerRequestWrapper wrapper)
        {
            byte[] retVal = null;
            if (wrapper != null)
            {
                // Only the declared length is checked. An unknown length of -1 passes, and the
                // stream is then read in full.
                if (wrapper.ContentLength64 > MAX_CONTENT_BYTES)
                {
                    throw new InvalidDataException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Content length exceeds maximum of {0} bytes.",
                            MAX_CONTENT_BYTES));
                }
                retVal = wrapper.InputStream.ContentBytes();
            }
            return retVal;
        }

        /// <summary>
        ///     Returns the bytes in the content of the wrapper.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <returns>
        ///     The bytes content.
        /// </returns>
        public static byte[] ContentBytes(this IHttpWebResponseWrapper wrapper)
        {
            byte[] retVal = null;
            if (wrapper != null)
            {
                // The check relies on ContentLength. A response without a length passes and is
                // read to its end.
                if (wrapper.ContentLength > MAX_CONTENT_BYTES)
                {
                    throw new InvalidDataException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Content length exceeds maximum of {0} bytes.",
                            MAX_CONTENT_BYTES));
                }
                retVal = wrapper.GetResponseStream().ContentBytes();
            }
            return retVal;
        }

        /// <summary>
        ///     Returns the bytes in the content.
        /// </summary>
        /// <param name="contentStream">
        ///     The content; can be null.
        /// </param>
        /// <returns>
        ///     The bytes content.
        /// </returns>
        static byte[] ContentBytes(this Stream contentStream)
        {
            byte[] retVal = null;
            if (contentStream != null)
            {
                using (var messageStream = new MemoryStream())
                {
                    contentStream.CopyTo(messageStream);
                    // The source stream is closed after reading, so the content can be fetched
                    // only once.
                    contentStream.Close();

                    messageStream.Seek(0, SeekOrigin.Begin);
                    retVal = messageStream.ToArray();
                }
            }
            return retVal;
        }

        /// <summary>
        ///     Returns the content of the wrapper.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <returns>
        ///     The string content.
        /// </returns>
        public static string ContentString(this IHttpListenerRequestWrapper wrapper)
        {
            string retVal = null;
            if (wrapper != null)
            {
                if (wrapper.ContentLength64 > MAX_CONTENT_BYTES)
                {
                    throw new InvalidDataException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Content length exceeds maximum of {0} bytes.",
                            MAX_CONTENT_BYTES));
                }
                retVal = wrapper.InputStream.ContentString();
            }
            return retVal;
        }

        /// <summary>
        ///     Returns the content of the wrapper.
        /// </summary>
        /// <param name="wrapper">
        ///     The wrapper.
        /// </param>
        /// <returns>
        ///     The string content.
        /// </returns>
        public static string ContentString(this IHttpWebResponseWrapper wrapper)
        {
            string retVal = null;
            if (wrapper != null)
            {
                if (wrapper.ContentLength > MAX_CONTENT_BYTES)
                {
                    throw new InvalidDataException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Content length exceeds maximum of {0} bytes.",
                            MAX_CONTENT_BYTES));
                }
                retVal = wrapper.GetResponseStream().ContentString();
            }
            return retVal;
        }

        /// <summary>
        ///     Returns the contents as a string.
        /// </summary>
        /// <param name="contentStream">
        ///     The content stream; can be null.
        /// </param>
        /// <returns>
        ///     The string content.
        /// </returns>
        static string ContentString(this Stream contentStream)
        {
            string retVal = null;
            if (contentStream != null)
            {
                // Disposing the reader also closes contentStream, so this too consumes the
                // content.
                using (var reader = new StreamReader(contentStream))
                {
                    retVal = ReadToEnd(reader);
                }
            }
            return retVal;
        }

        /// <summary>
        ///     Reads all remaining characters from the reader.
        /// </summary>
        /// <param name="reader">
        ///     The reader.
        /// </param>
        /// <returns>
        ///     The <see cref="string" />.
        /// </returns>
        internal static string ReadToEnd(StreamReader reader)
        {
            var lineBuf = new StringBuilder();
            int ch;
            // The content is read one character at a time with no size limit. The only bound is
            // the ContentLength check made by the callers.
            while ((ch = reader.Read()) != -1)
            {
                var chStr = (char)ch;
                lineBuf.Append(chStr);
            }
            return lineBuf.ToString();
        }

        /// <summary>
        ///     Reads to the end of line; a line longer than MAX_LINE_LEN causes an <see cref="InvalidDataException" />.
        /// </summary>
        /// <param name="reader">
        ///     The reader.
        /// </param>
        /// <returns>
        ///     The <see cref="string" />.
        /// </returns>
        internal static string ReadLine(StreamReader reader)
        {
            var lineBuf = new StringBuilder();
            int ch;
            // Returns null only when the stream is already at its end before any character is
            // read. A blank line returns the empty string, which is how header parsing finds the
            // end of the headers.
            bool replyMsgReturned = false;
            while ((ch = reader.Read()) != -1)
            {
                replyMsgReturned = true;
                var chStr = (char)ch;

                // A line may end in CR, LF or CRLF. A lone CR ends the line without consuming the
                // next character, so "a\rb" reads as "a" and then "b".
                if (chStr == '\r')
                {
                    int t = reader.Peek();
                    if (t == -1 || (ushort)t != 10)
                    {
                        break;
                    }
// get rid of nl character
                    t = reader.Read();
                    break;
                }
                  
                if (chStr == '\n')
                {
                    break;
                }
                // The check runs before each append, so a line may hold at most MAX_LINE_LEN
                // characters. The 32769th non-terminator character throws.
                if (lineBuf.Length >= MAX_LINE_LEN)
                {
                    throw new InvalidDataException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Line exceeds maximum of {0} characters.",
                            MAX_LINE_LEN));
                }
                lineBuf.Append(chStr);
            }
            // The flag tells an empty line apart from end of stream. A terminator alone sets it
            // and returns "".
            if (replyMsgReturned)
            {
                return lineBuf.ToString();
            }
            return null;
        }

        #endregion
    }
}
