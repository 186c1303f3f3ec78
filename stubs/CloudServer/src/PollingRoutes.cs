// Stand-in for the cloud service (see CloudService.cs): its polling routes. A tester posts the polling
// instructions (POST /Tester/PollingInstructions, a JSON array of {PollingInstructionType, PollingData,
// IntervalInSeconds, CorrelationData}); GET /ProxyAPI/Settings/PollingInstructions serves the last ones posted
// as {"Results": [...]} (an empty array before). The device subscriptions a connector posts to /ProxyAPI/v1/subscriptiondetails are
// kept and listed by GET /Tester/SubscriptionDetails, oldest first.
using System;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public sealed partial class CloudService
    {
        private JArray pollingInstructions = new JArray();
        private readonly JArray subscriptionDetails = new JArray();

        /// <summary>
        /// Sets the polling instructions served to every connector (a JSON array).
        /// </summary>
        public void SetPollingInstructions(string json)
        {
            var instructions = JArray.Parse(json);
            lock (subscriptionDetails)
            {
                pollingInstructions = instructions;
            }
        }

        /// <summary>
        /// Answers the polling routes: the tester's (no connector needed) when <paramref name="connectorKnown"/>
        /// is false, the connector's when it is true; null for any other route.
        /// </summary>
        private int? AnswerPolling(string route, string body, bool connectorKnown, out object answer)
        {
            answer = null;
            lock (subscriptionDetails)
            {
                switch (route.ToUpperInvariant())
                {
                    case "POST /TESTER/POLLINGINSTRUCTIONS" when !connectorKnown:
                        SetPollingInstructions(body);
                        return 204;
                    case "GET /TESTER/SUBSCRIPTIONDETAILS" when !connectorKnown:
                        answer = subscriptionDetails.DeepClone();
                        return 200;
                    case "GET /PROXYAPI/SETTINGS/POLLINGINSTRUCTIONS" when connectorKnown:
                        answer = new JObject { ["Results"] = pollingInstructions.DeepClone() };
                        return 200;
                    case "POST /PROXYAPI/V1/SUBSCRIPTIONDETAILS" when connectorKnown:
                        subscriptionDetails.Add(JToken.Parse(body));
                        return 200;
                    default:
                        return null;
                }
            }
        }
    }
}
