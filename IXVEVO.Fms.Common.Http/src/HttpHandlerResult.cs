using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Text;

namespace IXVEVO.Fms.Common.Http
{
    /// <summary>
    /// Holds a handler's status and body. The body is stored only as bytes; the string view is
    /// converted on every access.
    /// </summary>
    public class HttpHandlerResult
    {
        /// <summary>
        /// Setting <see cref="ResponseBytes"/> will also set string <see cref="ResponseBody"/>.
        /// </summary>        
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public byte[] ResponseBytes { get; set; }

        /// <summary>
        /// Setting <see cref="ResponseBody"/> will also set byte array <see cref="ResponseBytes"/>.
        /// </summary>                
        public string ResponseBody
        {
            get 
            {
                if (ResponseBytes == null)
                {
                    return null;
                }

                // Decoded as UTF-8 each time it is read, so bytes that are not valid UTF-8 come
                // back with replacement characters.
                return Encoding.UTF8.GetString(ResponseBytes);
            }
            set 
            {
                // Null clears the bytes as well, keeping both views consistent.
                if (value == null)
                {
                    ResponseBytes = null;
                    return;
                }

                ResponseBytes = Encoding.UTF8.GetBytes(value);
            }
        }

        public HttpStatusCode StatusCode { get; set; }
    }
}
