/*
 * Defines the JSON shapes sent over the SignalR connection and converts them to and from
 * HttpClient messages. ToHttpRequestMessage turns a request into an HttpRequestMessage for the
 * device. ToRemoteEwsSignalRResponse copies the device's status code, body, media type and headers
 * into a response tagged with a correlation id and device id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using Newtonsoft.Json;

namespace IXVEVO.Fms.Connector.Ext.RemoteEws
{
    [Serializable]
    public class RemoteEwsSignalRRequest
    {
        /// <summary>
        /// Copied unchanged into the matching response.
        /// </summary>
        public string CorrelationId { get; set; }
        public string Query { get; set; }
        public Method Method { get; set; }
        public string BaseAddress { get; set; }
        public string Content { get; set; }
        public string ContentType { get; set; }
        /// <summary>
        /// Maps each header name to all its values. It must not be null, because
        /// ToHttpRequestMessage enumerates it without a check.
        /// </summary>
        public Dictionary<string, List<string>> Headers { get; set; }
    }

    [Serializable]
    public class RemoteEwsSignalRResponse
    {
        public string CorrelationId { get; set; }
        public string DeviceId { get; set; }
        /// <summary>
        /// Raw response bytes, which Json.NET writes as a Base64 string.
        /// </summary>
        public byte[] Body { get; set; }
        public string ContentType { get; set; }
        public Dictionary<string, List<string>> Headers { get; set; }
        public int StatusCode { get; set; }
    }

    public static class RemoteEwsSignalRConverter
    {
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(RemoteEwsSignalRConverter));

         /// <summary>
        /// Converts a RemoteEwsSignalRRequest to a HttpRequestMessage
        /// </summary>
        /// <param name="request"></param>
        /// <returns>HttpRequestMessage</returns>

        public static HttpRequestMessage ToHttpRequestMessage(RemoteEwsSignalRRequest request)
        {
            Guard.ArgumentNotNull(request, "request");

            var httpRequestMessage = new HttpRequestMessage
            {
                RequestUri = new Uri(request.BaseAddress + request.Query),
                Method = GetMethod(request)
            };
            // The configuration lets CreateResponse build a response from this message, as
            // ExecuteHttpRequest does for its 401 reply.
            httpRequestMessage.SetConfiguration(new HttpConfiguration());

            // A GET never carries a body, and content is dropped for it. A null ContentType gives
            // StringContent its default media type, text/plain.
            if (httpRequestMessage.Method != HttpMethod.Get && request.Content != null)
            {
                httpRequestMessage.Content = new StringContent(request.Content, System.Text.Encoding.UTF8, request.ContentType);
            }

            foreach (var kv in request.Headers)
            {
                // Request headers reject content headers such as Content-Type with an exception.
                // Such a header is logged and skipped, and the remaining headers are still added.
                try
                {
                    httpRequestMessage.Headers.Add(kv.Key, kv.Value);
                    tracer.DebugMsg("Added header " + kv.Key + ":" + string.Join(", ", kv.Value));
                }
                catch (Exception ex)
                {
                    tracer.ErrorMsg(string.Format("Error adding header {0} {1}", kv.Key ,ex.Message));
                }
            }

            return httpRequestMessage;
        }

        /// <summary>
        /// Converts a HttpResponseMessage to a RemoteEwsSignalRResponse
        /// </summary>
        /// <param name="httpResponse"></param>
        /// <param name="correlationId"></param>
        /// <param name="deviceId"></param>
        /// <returns>RemoteEwsSignalRResponse</returns>
        public static RemoteEwsSignalRResponse ToRemoteEwsSignalRResponse(HttpResponseMessage httpResponse, string correlationId, string deviceId)
        {
            Guard.ArgumentNotNull(httpResponse, "httpResponse");

            byte[] bodyBytes = null;
            string contentType = null;

            // The body is read synchronously. With no content, both Body and ContentType stay
            // null.
            if (httpResponse.Content != null)
            {
                bodyBytes = httpResponse.Content.ReadAsByteArrayAsync().Result;
                if (httpResponse.Content.Headers != null && httpResponse.Content.Headers.ContentType != null)
                {
                    contentType = httpResponse.Content.Headers.ContentType.MediaType;
                }
            }

            var remoteEwsSignalRResponse = new RemoteEwsSignalRResponse
            {
                Body = bodyBytes,
                StatusCode = (int)httpResponse.StatusCode,
                CorrelationId = correlationId,
                DeviceId = deviceId,
                ContentType = contentType,
                Headers = new Dictionary<string, List<string>>()
            };

            // Only message-level headers are copied. From the content headers, only the media type
            // is kept, in ContentType.
            if (httpResponse.Headers != null)
            {
                foreach (var kvp in httpResponse.Headers)
                {
                    remoteEwsSignalRResponse.Headers.Add(kvp.Key, kvp.Value.ToList());
                }
            }

            return remoteEwsSignalRResponse;
        }

        /// <summary>
        /// Gets the HttpMethod out of a given RemoteEwsSignalRRequest
        /// </summary>
        /// <param name="request"></param>
        /// <returns>HttpMethod</returns>
        private static HttpMethod GetMethod(RemoteEwsSignalRRequest request)
        {
            Guard.ArgumentNotNull(request, "request");

            if (request.Method == Method.GET)
            {
                return HttpMethod.Get;
            }

            if (request.Method == Method.POST)
            {
                return HttpMethod.Post;
            }

            if (request.Method == Method.PUT)
            {
                return HttpMethod.Put;
            }

            if (request.Method == Method.DELETE)
            {
                return HttpMethod.Delete;
            }

            return HttpMethod.Get;
        }
    }
}
