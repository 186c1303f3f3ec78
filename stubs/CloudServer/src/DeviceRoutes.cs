// Part of the cloud stand-in: the cloud's device cache, its invalid devices and an ISV's callbacks.
// GET /ProxyAPI/DeviceCache and GET /ProxyAPI/InvalidDevices serve ({"Results": [...]}) the devices a tester
// posted (POST /Tester/DeviceCache, POST /Tester/InvalidDevices, a JSON array of devices). POST /Tester/Callback/<name> stands for an ISV's web service that the Connector calls: it keeps each
// call (path, X-API-KEY, body; GET /Tester/Callbacks lists them) and answers 401 to a key other than the one
// a tester gave with POST /Tester/IsvCredentials {"ApiKey": ..., "Credentials": {...}}; otherwise it answers
// {"Results": [...]} with each device identifier posted, its DeviceCredentials set to those credentials.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public sealed partial class CloudService
    {
        private readonly JArray callbacks = new JArray();
        private JArray deviceCache = new JArray();
        private JArray invalidDevices = new JArray();
        private JObject isvCredentials = new JObject();

        private int? RouteDevices(ReceivedRequest record, string apiKey, out object answer)
        {
            answer = null;
            string route = record.Method + " " + record.Path.TrimEnd('/');
            if (route.Equals("POST /Tester/DeviceCache", StringComparison.OrdinalIgnoreCase))
            {
                lock (callbacks)
                {
                    deviceCache = JArray.Parse(record.Body);
                }

                return 204;
            }

            if (route.Equals("POST /Tester/InvalidDevices", StringComparison.OrdinalIgnoreCase))
            {
                lock (callbacks)
                {
                    invalidDevices = JArray.Parse(record.Body);
                }

                return 204;
            }

            if (route.Equals("POST /Tester/IsvCredentials", StringComparison.OrdinalIgnoreCase))
            {
                lock (callbacks)
                {
                    isvCredentials = JObject.Parse(record.Body);
                }

                return 204;
            }

            if (route.Equals("GET /Tester/Callbacks", StringComparison.OrdinalIgnoreCase))
            {
                lock (callbacks)
                {
                    answer = callbacks.DeepClone();
                }

                return 200;
            }

            if (route.StartsWith("POST /Tester/Callback/", StringComparison.OrdinalIgnoreCase))
            {
                var body = string.IsNullOrEmpty(record.Body) ? null : JToken.Parse(record.Body);
                lock (callbacks)
                {
                    callbacks.Add(new JObject(new JProperty("Path", record.Path), new JProperty("ApiKey", apiKey), new JProperty("Body", body?.DeepClone())));
                    if (apiKey == null || apiKey != (string)isvCredentials["ApiKey"])
                    {
                        return 401;
                    }

                    var identifiers = body as JArray ?? new JArray();
                    foreach (var identifier in identifiers.OfType<JObject>())
                    {
                        identifier["DeviceCredentials"] = isvCredentials["Credentials"]?.DeepClone();
                    }

                    answer = new JObject(new JProperty("Results", identifiers));
                }

                return 200;
            }

            if (route.Equals("GET /ProxyAPI/DeviceCache", StringComparison.OrdinalIgnoreCase) || route.Equals("GET /ProxyAPI/InvalidDevices", StringComparison.OrdinalIgnoreCase))
            {
                lock (registrations)
                {
                    if (record.ConnectorGuid == null || !registrations.ContainsKey(record.ConnectorGuid))
                    {
                        return 401;
                    }
                }

                lock (callbacks)
                {
                    answer = new JObject(new JProperty("Results", (route.EndsWith("DeviceCache", StringComparison.OrdinalIgnoreCase) ? deviceCache : invalidDevices).DeepClone()));
                }

                return 200;
            }

            return null;
        }
    }
}
