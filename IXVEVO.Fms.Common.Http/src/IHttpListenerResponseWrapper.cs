namespace IXVEVO.Fms.Common.Http
{
    #region

    using System;
    using System.IO;
    using System.Collections.Specialized;

    #endregion

    /// <summary>
    ///     Interface for an HttpListenerResponseWrapper with unused properties removed.
    /// </summary>
    public interface IHttpListenerResponseWrapper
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
        ///     Gets OutputStream.
        /// </summary>
        Stream OutputStream { get; }

        /// <summary>
        ///     Gets or sets ProtocolVersion.
        /// </summary>
        Version ProtocolVersion { get; set; }

        /// <summary>
        ///     Gets or sets StatusCode.
        /// </summary>
        int StatusCode { get; set; }

        /// <summary>
        ///     Gets or sets StatusDescription.
        /// </summary>
        string StatusDescription { get; set; }

        #endregion
    }
}
