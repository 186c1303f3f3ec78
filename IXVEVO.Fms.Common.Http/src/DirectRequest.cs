using System;
using System.Collections.Specialized;
using System.IO;

namespace IXVEVO.Fms.Common.Http
{
    /// <summary>
    /// Wrapper of an incoming direct HTTP request.
    /// This class disposes the content stream after the request gets disposed.
    /// </summary>
    public class DirectRequest : IHttpListenerRequestWrapper, IDisposable
    {
        private bool disposed;
        /// <summary>
        /// Initializes a new instance of the <see cref="DirectRequest"/> class.
        /// </summary>
        /// <param name="xmppMessage">The raw message the request is read from.</param>
        public DirectRequest(byte[] xmppMessage)
        {
            // A null message is rejected here, before any state is set up.
            Common.Utility.Guard.ArgumentNotNull(xmppMessage, "xmppMessage");

            Headers = new NameValueCollection();
            // Empty rather than null until the message sets a method.
            HttpMethod = "";
            InputStream = new MemoryStream();
            ProtocolVersion = new Version("1.1");
            // Runs after the defaults above, so anything the message does not supply keeps an
            // empty method, empty headers and stream, and version 1.1.
            this.FromBytes(xmppMessage);
        }

        #region IHttpListenerRequestWrapper Members
        /// <summary>
        /// Gets or sets the content length64.
        /// </summary>
        /// <value>The content length64.</value>
        public long ContentLength64
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the headers.
        /// </summary>
        /// <value>The headers.</value>
        public NameValueCollection Headers
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the HTTP method.
        /// </summary>
        /// <value>The HTTP method.</value>
        public string HttpMethod
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the input stream.
        /// </summary>
        /// <value>The input stream.</value>
        public Stream InputStream
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the protocol version.
        /// </summary>
        /// <value>The protocol version.</value>
        public Version ProtocolVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public Uri Url
        {
            get;
            set;
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing once the stream has been closed and cleared.
            if (!disposed)
            {
                if (disposing)
                {
                    if (InputStream != null)
                    {
                        // close (and thereby also dispose) the stream
                        InputStream.Close();
                        // make sure nobody resuses the closed stream
                        InputStream = null;
                    }

                    // Set only when disposing is true, so a call with false leaves the stream open
                    // and a later Dispose still closes it.
                    disposed = true;
                }
            }
        }
        #endregion
    }
}
