namespace IXVEVO.Fms.Connector.Ext.Web.SDA.Internal
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web.Http;
    using System.Web.Http.Description;
    using Microsoft.AspNet.SignalR.Hubs;
    using Base.SDA;
    using Base.SDA.Models;
    using Base.Web;
    using Common.Diagnostic;
    using Persist;

    /// <summary>
    /// Relays HTTP requests for a USB-attached device to its connected client over the SignalR hub,
    /// then waits for the client's reply. The reply is matched to the request by WorkItemId.
    /// </summary>
    public class HttpController : BaseInternalController
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(HttpController));
        private readonly IDeviceDS deviceStore;
        private readonly IMainHub mainHub;
        private readonly IWorkStreamManager workStreamManager;

        public HttpController(IMainHub mainHub, IWorkStreamManager workStreamManager,
            IDeviceDS deviceStore)
        {
            this.mainHub = mainHub;
            this.workStreamManager = workStreamManager;
            this.deviceStore = deviceStore;
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        [AllowAnonymousAccess]
        [HttpDelete]
        [Route("usb/{sdaDeviceId}/http")]
        public async Task<HttpResponseMessage> Delete(string sdaDeviceId)
        {
            return await PerformDeleteGetWork(sdaDeviceId, true);
        }

        [HttpGet]
        [Route("usb/{sdaDeviceId}/http")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [AllowAnonymousAccess]
        public async Task<HttpResponseMessage> Get(string sdaDeviceId)
        {
            return await PerformDeleteGetWork(sdaDeviceId, false);
        }

        [AllowAnonymousAccess]
        [HttpPost]
        [Route("usb/{sdaDeviceId}/http")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<HttpResponseMessage> Post(string sdaDeviceId)
        {
            return await PerformPostPutWork(sdaDeviceId, true);
        }

        [AllowAnonymousAccess]
        [HttpPut]
        [Route("usb/{sdaDeviceId}/http")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<HttpResponseMessage> Put(string sdaDeviceId)
        {
            return await PerformPostPutWork(sdaDeviceId, false);
        }

        /// <summary>
        /// The payload is base64 text: a 4-byte length from BitConverter (machine byte order),
        /// followed by raw deflate data. Null or empty input yields an empty string.
        /// </summary>
        private static string DecompressContent(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return string.Empty;
            }

            var compressedBytes = Convert.FromBase64String(content);
            if (compressedBytes.Length < 4)
            {
                throw new InvalidDataException("Compressed content is too short.");
            }

            var destinationLength = BitConverter.ToInt32(compressedBytes, 0);
            if (destinationLength < 0)
            {
                throw new InvalidDataException("Compressed content declares an invalid length.");
            }

            // At most the declared length is read, so any extra inflated data is dropped. If the
            // stream ends early, the shorter text is returned without an error.
            using (var zipStream = new MemoryStream(compressedBytes, 4, compressedBytes.Length - 4))
            using (var output = new MemoryStream())
            {
                using (var decompressionStream = new DeflateStream(zipStream, CompressionMode.Decompress))
                {
                    var chunk = new byte[4096];
                    var remaining = destinationLength;
                    int read;
                    // The loop never asks for more than what remains. For example, a declared
                    // 10000 is read as 4096, 4096 and then 1808.
                    while ((remaining > 0) &&
                           ((read = decompressionStream.Read(chunk, 0, Math.Min(chunk.Length, remaining))) > 0))
                    {
                        output.Write(chunk, 0, read);
                        remaining -= read;
                    }
                }

                // GetBuffer avoids a copy, but the buffer can be larger than the data, so Length
                // bounds the decode.
                return System.Text.Encoding.UTF8.GetString(output.GetBuffer(), 0, (int)output.Length);
            }
        }

        /// <summary>
        /// Only the media type and charset are forwarded, for example "application/xml;
        /// charset=utf-8" under the key "ContentType". With no media type, the result is empty.
        /// </summary>
        private static Dictionary<string, string> GetContentHeaders(HttpContentHeaders headers)
        {
            if (null == headers?.ContentType?.MediaType)
            {
                return new Dictionary<string, string>();
            }

            var charset = string.Empty;

            if (headers.ContentType?.CharSet != null)
            {
                charset = "; charset=" + headers.ContentType.CharSet;
            }

            return new Dictionary<string, string>
            {
                { "ContentType", headers.ContentType.MediaType + charset }
            };
        }

        /// <summary>
        /// Only Authorization is forwarded, and only when both the scheme and the parameter are
        /// present, for example "Bearer abc".
        /// </summary>
        private static Dictionary<string, string> GetRequestHeaders(HttpRequestHeaders headers)
        {
            if ((null != headers) && (null != headers.Authorization?.Scheme) &&
                (null != headers.Authorization?.Parameter))
            {
                return new Dictionary<string, string>
                {
                    { "Authorization", headers.Authorization.Scheme + " " + headers.Authorization.Parameter }
                };
            }

            return new Dictionary<string, string>();
        }

        private async Task<WorkStream> GetStreamInfo(string sdaDeviceId)
        {
            var workStream = workStreamManager.GetWorkStream(sdaDeviceId);
            if (null != workStream)
            {
                return workStream;
            }

            // Registers the device as having pending work, then polls up to five times. The total
            // wait is at most 5 × StreamDelay before returning null.
            workStreamManager.WorkAvailable.Add(sdaDeviceId);
            var waitCount = 0;
            while ((null == workStream) && (waitCount < 5))
            {
                await Task.Delay(workStreamManager.StreamDelay);
                ++waitCount;
                workStream = workStreamManager.GetWorkStream(sdaDeviceId);
            }

            return workStream;
        }

        private async Task<HttpResponseMessage> PerformDeleteGetWork(string sdaDeviceId, bool delete)
        {
            var type = delete ? "DELETE" : "GET";
            string queryValue;
            var response = VerifySdaInformation(sdaDeviceId, out queryValue);
            if (null != response)
            {
                return response;
            }

            var stream = await GetStreamInfo(sdaDeviceId);
            if (null == stream)
            {
                Tracer.WarningMsg($"et=SDA, SdaDeviceId={sdaDeviceId}, Result=InvalidGetStream");

                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }

            // The stream is marked busy before work is sent. Each path after this point that
            // reaches the client resets it to false.
            workStreamManager.UpdateStreamState(sdaDeviceId, true);

            Tracer.DebugMsg($"et=SDA, SdaDeviceId={sdaDeviceId}, Action=CreateGetRequest");
            var getMessage = new HttpWorkRequest
            {
                Method = type,
                Path = queryValue,
                WorkItemId = Guid.NewGuid().ToString().Replace("-", string.Empty)
            };

            var workItem = workStreamManager.CreateTaskWork(getMessage.WorkItemId);
            if (null == workItem)
            {
                Tracer.WarningMsg($"et=SDA, SdaDeviceId={sdaDeviceId}, Result=TaskNull");

                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }

            Tracer.DebugMsg($"et=SDA, SdaDeviceId={sdaDeviceId}, Action=Send{type}Request");

            // The work item must exist before the call is sent, or a fast reply would have nothing
            // to complete.
            mainHub.Clients.Client(stream.ClientId).http(getMessage);

            HttpWorkResponse workResponse;

            // The wait is capped at 30 seconds. On timeout the caller gets 404, and the late reply
            // is not awaited.
            if (await Task.WhenAny(
                    workItem.Task,
                    Task.Delay(30 * 1000, CancellationToken.None)) ==
                workItem.Task)
            {
                // The task has already finished, so this does not block. A faulted task rethrows
                // here.
                workResponse = workItem.Task.GetAwaiter().GetResult() as HttpWorkResponse;
            }
            else
            {
                Tracer.WarningMsg($"et=SDA, SdaDeviceId={sdaDeviceId}, Result=ClientGetTimeout");

                workStreamManager.UpdateStreamState(sdaDeviceId, false);

                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }

            workStreamManager.UpdateStreamState(sdaDeviceId, false);

            if (null == workResponse)
            {
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }

            var httpResponseMessage = new HttpResponseMessage(workResponse.StatusCode);
            // GET and DELETE replies are always labelled as UTF-8 text/xml, whatever the device
            // sent.
            httpResponseMessage.Content = new StringContent(
                DecompressContent(workResponse.Content),
                System.Text.Encoding.UTF8,
                "text/xml");

            Tracer.DebugMsg($"et=SDA, SdaDeviceId={sdaDeviceId}, Action=Handle{type}Response");

            return httpResponseMessage;
        }

        private async Task<HttpResponseMessage> PerformPostPutWork(string sdaDeviceId, bool post)
        {
            var typeMessage = post ? "Post" : "Put";
            string queryValue;
            var response = VerifySdaInformation(sdaDeviceId, out queryValue);
            if (null != response)
            {
                return response;
            }

            var stream = await GetStreamInfo(sdaDeviceId);
            if (null == stream)
            {
                Tracer.WarningMsg($"et=SDA, SdaDeviceId={sdaDeviceId}, Result=InvalidPostStream");

                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }

            if (null == Request?.Content)
            {
                Tracer.WarningMsg($"et=SDA, SdaDeviceId={sdaDeviceId}, Result=InvalidContent");

                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }

            var content = string.Empty;
            // The body is read synchronously. An empty body is sent as an empty string.
            var requestContent = Request.Content.ReadAsByteArrayAsync().Result;
            var requestHeaders = GetRequestHeaders(Request.Headers);
            var contentHeaders = GetContentHeaders(Request.Content.Headers);
            if (0 != requestContent.Length)
            {
                content = Convert.ToBase64String(requestContent);
            }

            workStreamManager.UpdateStreamState(sdaDeviceId, true);

            Tracer.DebugMsg($"et=SDA, SdaDeviceId={sdaDeviceId}, Action=Create{typeMessage}Request");
            var postMessage = new HttpPostWorkRequest
            {
                Content = content,
                ContentHeaders = contentHeaders,
                Path = queryValue,
                RequestHeaders = requestHeaders,
                WorkItemId = Guid.NewGuid().ToString().Replace("-", string.Empty)
            };

            var workItem = workStreamManager.CreateTaskWork(postMessage.WorkItemId);
            if (null == workItem)
            {
                Tracer.WarningMsg($"et=SDA, SdaDeviceId={sdaDeviceId}, Result=UnableToCreateTaskWork");

                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }

            Tracer.DebugMsg($"et=SDA, SdaDeviceId={sdaDeviceId}, Action=Send{typeMessage}Request");
            // POST and PUT share the same payload and differ only in the hub method invoked.
            if (post)
            {
                mainHub.Clients.Client(stream.ClientId).httppost(postMessage);
            }
            else
            {
                mainHub.Clients.Client(stream.ClientId).httpput(postMessage);
            }

            HttpWorkResponse workResponse;

            if (await Task.WhenAny(
                    workItem.Task,
                    Task.Delay(30 * 1000, CancellationToken.None)) ==
                workItem.Task)
            {
                workResponse = workItem.Task.GetAwaiter().GetResult() as HttpWorkResponse;
            }
            else
            {
                Tracer.WarningMsg($"et=SDA, SdaDeviceId={sdaDeviceId}, Result=Client{typeMessage}Timeout");

                workStreamManager.UpdateStreamState(sdaDeviceId, false);

                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }

            workStreamManager.UpdateStreamState(sdaDeviceId, false);

            if (null == workResponse)
            {
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }

            var httpResponseMessage = new HttpResponseMessage(workResponse.StatusCode);

            var bytes = System.Text.Encoding.UTF8.GetBytes(DecompressContent(workResponse.Content));
            // The reply goes through a UTF-8 round trip and has no Content-Type set.
            httpResponseMessage.Content = new ByteArrayContent(bytes);

            Tracer.DebugMsg($"et=SDA, SdaDeviceId={sdaDeviceId}, Action=Handle{typeMessage}Response");

            return httpResponseMessage;
        }

        /// <summary>
        /// Returns null when the request may proceed, otherwise the error response to send. On
        /// success, queryValue holds the path, always starting with "/".
        /// </summary>
        private HttpResponseMessage VerifySdaInformation(string sdaDeviceId, out string queryValue)
        {
            queryValue = string.Empty;
            // Device ids must be exactly 16 characters.
            if (string.IsNullOrWhiteSpace(sdaDeviceId) || (16 != sdaDeviceId.Length))
            {
                Tracer.WarningMsg("et=SDA, Result=InvalidSdaDeviceId");

                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }

            var queryPair = Request.GetQueryNameValuePairs()
                .FirstOrDefault(pair => "resourcePath" == pair.Key);

            // With no match, FirstOrDefault returns a default pair whose Key is null.
            if ((null == queryPair.Key) || !queryPair.Key.Contains("resourcePath"))
            {
                Tracer.WarningMsg("et=SDA, Result=InvalidResourcePath");

                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }

            if (string.IsNullOrWhiteSpace(queryPair.Value))
            {
                Tracer.WarningMsg("et=SDA, Result=InvalidQueryString");

                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }

            // A missing leading slash is added, so "status" becomes "/status".
            if (!queryPair.Value.StartsWith("/", StringComparison.OrdinalIgnoreCase))
            {
                queryValue = $"/{queryPair.Value}";
            }
            else
            {
                queryValue = queryPair.Value;
            }

            var storedDevice = deviceStore.RetrieveAnnouncedDevices().FirstOrDefault(dev => sdaDeviceId == dev.SdaDeviceId);
            // This is a substring test, so any protocol list containing "PML" is refused here with
            // 404.
            if ((null == storedDevice) || storedDevice.SdaProtocols.Contains("PML"))
            {
                Tracer.WarningMsg("et=SDA, Result=InvalidIdOrProtocol");

                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }

            return null;
        }
    }
}
