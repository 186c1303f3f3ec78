namespace IXVEVO.Fms.Common.Http
{
    #region

    using System;
    using System.IO;
    using System.Collections.Specialized;
    
    #endregion

    /// <summary>
    ///     Interface for a HttpListenerRequest with unused properties removed.
    /// </summary>
    public interface IHttpListenerRequestWrapper
    {
        #region Public Properties

        /// <summary>
        ///     Gets or sets ContentLength64.
        /// </summary>
        long ContentLength64 { get; set; }

        /// <summary>
        ///     Gets Headers.
        /// </summary>
        NameValueCollection Headers { get; }

        /// <summary>
        ///     Gets or sets HttpMethod.
        /// </summary>
        string HttpMethod { get; set; }

        /// <summary>
        ///     Gets InputStream.
        /// </summary>
        Stream InputStream { get; }

        /// <summary>
        ///     Gets ProtocolVersion.
        /// </summary>
        Version ProtocolVersion { get; }

        /// <summary>
        ///     Gets or sets Url.
        /// </summary>
        Uri Url { get; set; }

        #endregion
    }
}
