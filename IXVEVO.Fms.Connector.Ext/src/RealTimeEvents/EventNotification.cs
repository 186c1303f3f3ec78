namespace IXVEVO.Fms.Connector.Ext.RealTimeEvents
{
    using System;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;
    using Newtonsoft.Json;

    /// <summary>
    /// POSTs each device event as JSON to the device-change callback that the ISV registered
    /// (api/deviceNotificationCallback), with the ISV API key in X-API-KEY, the way the
    /// credential callback is called. Without a key or a callback nothing is sent. The post runs
    /// in the background, so a slow or failing callback never holds up the work handler.
    /// </summary>
    public class EventNotification : IEventNotification, IDisposable
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(EventNotification));

        private readonly ICloudProxyInfo cloudProxyInfo;
        private readonly ICloudProxyData cloudProxyData;
        private readonly HttpClient client = new HttpClient();

        public EventNotification(ICloudProxyInfo cloudProxyInfo, ICloudProxyData cloudProxyData)
        {
            Guard.ArgumentNotNull(cloudProxyInfo, nameof(cloudProxyInfo));
            Guard.ArgumentNotNull(cloudProxyData, nameof(cloudProxyData));
            this.cloudProxyInfo = cloudProxyInfo;
            this.cloudProxyData = cloudProxyData;
        }

        public void SendDeviceChangeNotification(DeviceEventInfo deviceEventInfo)
        {
            Guard.ArgumentNotNull(deviceEventInfo, nameof(deviceEventInfo));

            Uri callback = cloudProxyInfo.DeviceChangeCallbackUri;
            string apiKey = cloudProxyData.IsvApiKey;
            if (callback == null || string.IsNullOrWhiteSpace(apiKey))
            {
                Tracer.InfoMsg("No device change callback is registered; {0} event not sent", null, deviceEventInfo.EventType);
                return;
            }

            Task.Run(() => PostAsync(callback, apiKey, deviceEventInfo));
        }

        private async Task PostAsync(Uri callback, string apiKey, DeviceEventInfo deviceEventInfo)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, callback);
                request.Headers.Add("X-API-KEY", apiKey);
                request.Content = new StringContent(JsonConvert.SerializeObject(deviceEventInfo), Encoding.UTF8, "application/json");
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    response.EnsureSuccessStatusCode();
                }

                Tracer.InfoMsg("Sent {0} event to the device change callback", null, deviceEventInfo.EventType);
            }
            catch (Exception ex)
            {
                Tracer.ErrorMsg("Sending the {0} event to the device change callback failed", ex, deviceEventInfo.EventType);
            }
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
