// Stand-in for the Smart Device Agent, the device-side program of a USB printer: it announces the device to the
// Connector's external API (POST usb/deviceAnnouncement), connects to the Connector's MainHub with the device id it was
// given (SignalR client), and answers the HTTP requests the hub relays (http, httppost, httpput) from a directory of
// files, as the device's web server would: GET and POST read the file under the request path, PUT writes it, DELETE
// deletes it. Each answer goes back through HttpMessageResult, its content deflated behind its length as the
// Connector reads it.
namespace SdaAgent
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using Microsoft.AspNet.SignalR.Client;
    using Newtonsoft.Json.Linq;

    public sealed class Agent : IDisposable
    {
        private readonly string webApiUrl;
        private readonly string directory;
        private readonly TextWriter log;
        private readonly TaskCompletionSource<bool> closed = new TaskCompletionSource<bool>();
        private HubConnection connection;
        private IHubProxy hub;

        public Agent(string webApiUrl, string directory, TextWriter log)
        {
            this.webApiUrl = webApiUrl.TrimEnd('/');
            this.directory = Path.GetFullPath(directory);
            this.log = log;
        }

        /// <summary>Completes when the connection closes, or when the Connector calls the agent's disconnect.</summary>
        public Task Closed => this.closed.Task;

        public string ConnectionId => this.connection?.ConnectionId;

        /// <summary>Announces the device; returns the device id the Connector gave, or null when it refused the connection.</summary>
        public async Task<string> AnnounceAsync(string manufacturer, string model, string serialNumber)
        {
            var announcement = new JObject
            {
                ["manufacturer"] = manufacturer,
                ["model"] = model,
                ["serialNumber"] = serialNumber,
                ["supportedProtocols"] = new JArray("HTTP"),
                ["hostName"] = Dns.GetHostName(),
            };
            using (var http = new HttpClient())
            {
                var response = await http.PostAsync(this.webApiUrl + "/usb/deviceAnnouncement", new StringContent(announcement.ToString(), Encoding.UTF8, "application/json"));
                string body = await response.Content.ReadAsStringAsync();
                this.log.WriteLine($"announcement: {(int)response.StatusCode} {body}");
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                var acknowledgement = JObject.Parse(body);
                return (bool)acknowledgement["connect"] ? (string)acknowledgement["deviceId"] : null;
            }
        }

        public async Task ConnectAsync(string deviceId)
        {
            this.connection = new HubConnection(this.webApiUrl, new Dictionary<string, string> { { "deviceId", deviceId } });
            this.hub = this.connection.CreateHubProxy("MainHub");
            this.hub.On<JObject>("http", request => this.Answer(request, (string)request["Method"]));
            this.hub.On<JObject>("httppost", request => this.Answer(request, "POST"));
            this.hub.On<JObject>("httpput", request => this.Answer(request, "PUT"));
            this.hub.On("disconnect", () =>
            {
                this.log.WriteLine("the Connector asked the agent to disconnect");
                this.closed.TrySetResult(true);
            });
            this.connection.Closed += () => this.closed.TrySetResult(true);
            await this.connection.Start();
            this.log.WriteLine($"connected to MainHub as device {deviceId}, connection {this.connection.ConnectionId} ({this.connection.Transport.Name})");
        }

        public void Dispose()
        {
            this.connection?.Dispose();
        }

        private async void Answer(JObject request, string method)
        {
            string path = ((string)request["Path"] ?? "/").Split('?')[0];
            int status;
            byte[] content = new byte[0];
            string file = Path.GetFullPath(Path.Combine(this.directory, path.TrimStart('/')));
            if (!file.StartsWith(this.directory + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                status = 403;
            }
            else if (method == "PUT")
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, Convert.FromBase64String((string)request["Content"] ?? string.Empty));
                status = 200;
            }
            else if (!File.Exists(file))
            {
                status = 404;
            }
            else if (method == "DELETE")
            {
                File.Delete(file);
                status = 200;
            }
            else
            {
                content = File.ReadAllBytes(file);
                status = 200;
            }

            this.log.WriteLine($"{method} {request["Path"]}: {status}, {content.Length} bytes");
            try
            {
                await this.hub.Invoke("HttpMessageResult", new { WorkItemId = (string)request["WorkItemId"], StatusCode = status, Content = Compress(content) });
            }
            catch (Exception ex)
            {
                this.log.WriteLine("HttpMessageResult failed: " + ex.GetBaseException().Message);
            }
        }

        /// <summary>The content as the Connector decompresses it: base64 of its length (4 bytes) and its raw deflate.</summary>
        private static string Compress(byte[] content)
        {
            using (var output = new MemoryStream())
            {
                output.Write(BitConverter.GetBytes(content.Length), 0, 4);
                using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
                {
                    deflate.Write(content, 0, content.Length);
                }

                return Convert.ToBase64String(output.ToArray());
            }
        }
    }
}
