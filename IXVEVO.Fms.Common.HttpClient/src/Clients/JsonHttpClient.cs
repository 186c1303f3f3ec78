using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IXVEVO.Fms.Common.HttpClient.Clients
{
    /// <summary>
    /// IHttpClient over System.Net.Http: sends the request to the destination's resource (taken relative to its base
    /// address), with a JSON body for a post, and reads a JSON answer as T. A failed status or unreadable answer gives
    /// WasSuccessful false with the status and text kept in HttpResult.
    /// </summary>
    public class JsonHttpClient : IHttpClient
    {
        /// <summary>
        /// One instance is shared by all calls so connections are reused rather than opened per
        /// request.
        /// </summary>
        private static readonly System.Net.Http.HttpClient Client = new System.Net.Http.HttpClient();

        public Task<DeserializedHttpResult<T>> GetAsync<T>(Destination destination, CancellationToken cancelToken)
        {
            return SendAsync<T>(HttpMethod.Get, destination, null, cancelToken);
        }

        public Task<DeserializedHttpResult<T>> PostAsync<T>(Destination destination, object content, CancellationToken cancelToken)
        {
            return SendAsync<T>(HttpMethod.Post, destination, content, cancelToken);
        }

        public Task<DeserializedHttpResult<T>> DeleteAsync<T>(Destination destination, CancellationToken cancelToken)
        {
            return SendAsync<T>(HttpMethod.Delete, destination, null, cancelToken);
        }

        private static async Task<DeserializedHttpResult<T>> SendAsync<T>(HttpMethod method, Destination destination, object content, CancellationToken cancelToken)
        {
            var uri = destination.BaseAddress == null ? destination.Resource : new Uri(destination.BaseAddress, destination.Resource);
            using (var request = new HttpRequestMessage(method, uri))
            {
                if (content != null)
                {
                    // Only a non-null content gets a body, serialized with Json.NET's default
                    // settings.
                    request.Content = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
                }

                // Cancellation and transport errors are not caught here; they reach the caller as
                // exceptions instead of as a result.
                using (var response = await Client.SendAsync(request, cancelToken).ConfigureAwait(false))
                {
                    // The body is read before the status is checked, so a failed call still keeps
                    // its text.
                    var result = new DeserializedHttpResult<T>
                    {
                        HttpResult = new HttpResult { StatusCode = response.StatusCode, ResponseString = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false) },
                    };
                    if (response.IsSuccessStatusCode)
                    {
                        try
                        {
                            // A missing body is read as an empty string, because deserializing
                            // null would throw ArgumentNullException, which the catch below does
                            // not take.
                            result.Result = JsonConvert.DeserializeObject<T>(result.HttpResult.ResponseString ?? string.Empty);
                            result.WasSuccessful = true;
                        }
                        catch (JsonException ex)
                        {
                            // WasSuccessful stays false; a non-success status leaves both Result
                            // and DeserializationException unset.
                            result.DeserializationException = ex;
                        }
                    }

                    return result;
                }
            }
        }
    }
}
