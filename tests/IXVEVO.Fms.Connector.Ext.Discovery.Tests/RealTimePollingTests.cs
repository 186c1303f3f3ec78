using System;
using System.Linq;
using System.Net.Http;
using IXVEVO.Fms.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXVEVO.Fms.Connector.Ext.Tests
{
    public partial class DiscoveryAndPollingJobTests
    {
        [Fact]
        public void RealTimePollingThatTheDeviceDoesNotSupportIsAnsweredAndPolledAgainBesideDevicePolling()
        {
            ConfigHome.Post(connector.Cloud.BaseAddress + "Tester/DeviceCache", "[{\"DeviceIdentity\":{\"ModelName\":\"Example Printer 400\",\"SerialNumber\":\"EXA1234567\",\"DeviceId\":601},"
                + "\"Addressing\":{\"HostName\":\"127.0.0.1:" + connector.PrinterPort + "\",\"UseHostName\":true},\"Manufacturer\":\"Example\",\"MacAddress\":\"0200C0A80164\",\"IsActiveDevice\":true}]");
            connector.Send(HttpMethod.Post, "api/devices/refresh", null, out _);
            // Both instructions poll device 601 every 20 seconds. Only the PollingRef in
            // CorrelationData tells their results apart in the polled filter below.
            connector.Cloud.SetPollingInstructions("[{\"PollingInstructionType\":\"DevicePolling\",\"IntervalInSeconds\":20,\"CorrelationData\":{\"PollingRef\":\"rte\"},\"PollingData\":{\"DevicePollingWorkId\":19,\"DeviceIds\":[601],\"ConfigItems\":[{\"Name\":\"RealTimeEventSubscription\",\"Operation\":\"Get\"}]}},"
                + "{\"PollingInstructionType\":\"DevicePolling\",\"IntervalInSeconds\":20,\"CorrelationData\":{\"PollingRef\":\"device\"},\"PollingData\":{\"DevicePollingWorkId\":8,\"DeviceIds\":[601],\"ConfigItems\":[{\"Name\":\"DeviceContact\",\"Operation\":\"Get\"}]}}]");
            connector.Cloud.AddWork("{\"WorkType\":\"Polling\",\"CorrelationData\":{\"CorrelationId\":\"rte-poll\"},\"Request\":{\"WorkType\":\"GetPollingInstructions\",\"Settings\":{\"ResetState\":true}}}");
            connector.Send(HttpMethod.Post, "api/workrequestor", null, out _);

            Func<string, JObject[]> polled = reference => connector.Cloud.Results.OfType<JObject>()
                .Where(r => (string)r["WorkType"] == "DevicePolling" && (string)(r["CorrelationData"] as JObject)?["PollingRef"] == reference).ToArray();
            // Two results per reference show that each instruction ran again after its first
            // round. The 180-second limit leaves room for several 20-second intervals.
            Assert.True(connector.WaitFor(() => polled("rte").Length >= 2 && polled("device").Length >= 2, 180), polled("rte").Length + " real-time, " + polled("device").Length + " device polling results");
            Assert.Equal("NotSupported", (string)polled("rte")[0]["Response"]["ConfigItems"][0]["State"]["Result"]);
        }
    }
}
