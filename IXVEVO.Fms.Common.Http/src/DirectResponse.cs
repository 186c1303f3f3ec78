using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;

namespace IXVEVO.Fms.Common.Http
{
    /// <summary>
    /// Wrapper of the outgoing response.
    /// This class disposes the content stream after the response gets disposed.
    /// </summary>
    public class DirectResponse : IHttpListenerResponseWrapper, IDisposable
    {
        private bool disposed;
        /// <summary>
        /// Initializes a new instance of the <see cref="DirectResponse"/> class.
        /// </summary>
        public DirectResponse()
        {
            Headers = new WebHeaderCollection();
            OutputStream = new MemoryStream();
            ProtocolVersion = new Version("1.1");
            ContentLength64 = 0;

            Headers.Add("Server", "DirectResponse/1.0");
            // The value is converted to UTC first because the "r" format does not convert; it
            // prints the value as given and labels it GMT. That format is fixed whatever culture
            // is passed.
            Headers.Add("Date", DateTime.Now.ToUniversalTime().ToString("r", CultureInfo.CurrentCulture));
            Headers.Add("Connection", "close");
        }

        /// <summary>
        /// The default constructor runs first, so the standard headers and an empty stream exist
        /// before the result is applied.
        /// </summary>
        public DirectResponse(HttpHandlerResult result):this()
        {
            Common.Utility.Guard.ArgumentNotNull(result, "result");

            // Takes the numeric value, e.g. NotFound gives 404.
            StatusCode = System.Convert.ToInt32(result.StatusCode, CultureInfo.InvariantCulture);
            // Gives the enum member name, such as NotFound, not a spaced reason phrase. It is null
            // if the code is not a defined member, and for codes with two names either name may
            // come back.
            StatusDescription = Enum.GetName(typeof(HttpStatusCode), result.StatusCode);
            
            // With no body the length stays 0 and the stream stays empty, but the status is still
            // set.
            if (result.ResponseBytes != null)
            {
                ContentLength64 = result.ResponseBytes.Length;

                OutputStream.Write(result.ResponseBytes, 0, result.ResponseBytes.Length);
                // Rewinds so a reader starts at the first body byte; otherwise it would read
                // nothing.
                OutputStream.Seek(0, SeekOrigin.Begin);
            }
        }

        #region IHttpListenerResponseWrapper Members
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
        /// Gets or sets the output stream.
        /// </summary>
        /// <value>The output stream.</value>
        public Stream OutputStream
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the protocol version.
        /// </summary>
        /// <value>The protocol version.</value>
        public Version ProtocolVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        /// <value>The status code.</value>
        public int StatusCode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the status description.
        /// </summary>
        /// <value>The status description.</value>
        public string StatusDescription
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
            if (!disposed)
            {
                if (disposing)
                {
                    if (OutputStream != null)
                    {
                        // close (and thereby also dispose) the stream
                        OutputStream.Close();
                        // make sure nobody resuses the closed stream
                        OutputStream = null;
                    }

                    disposed = true;
                }
            }
        }
        #endregion
    }
}
