using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Utility;
using Newtonsoft.Json.Linq;
using Xunit;
using static IXVEVO.Fms.Connector.Base.Tests.ConnectorRegistrationTests;

namespace IXVEVO.Fms.Connector.Base.Tests
{
    /// <summary>
    /// The local web UI's API (WebApp, WebUIUrls) and the external API (WebApi, WebApiPort), as the
    /// connector's modules host them, against the CloudServer stand-in.
    /// </summary>
    [Collection(CloudCollection.Name)]
    public class WebHostTests
    {
        private readonly CloudFixture cloud;

        public WebHostTests(CloudFixture cloud)
        {
            this.cloud = cloud;
        }

        [Fact]
        public void IsvRegistrationGivesTheApiKeyThatUpgradeVersionsRequires()
        {
            using (var run = new ConnectorRun(cloud, null))
            using (var http = new HttpClient { BaseAddress = new Uri(run.Config.GetConfigItem("WebUIUrls", null) + "/") })
            {
                Assert.True(run.WaitFor(ConnectorStatus.NilRegistration), "status " + run.Connector.ConnectorStatus);
                // The web UI can answer after the status changes. Get gives null until then, so
                // WaitUntil retries instead of failing.
                Assert.True(WaitUntil(() => Get(http, "api/state")?["status"]?.ToString() == "NilRegistration"));
                // Before any ISV registration there is no API key, so this route refuses every
                // caller.
                Assert.Equal(HttpStatusCode.Unauthorized, http.GetAsync("api/upgradeVersions").Result.StatusCode);
                // A registration key is required. An ISV key on its own is a bad request.
                Assert.Equal(HttpStatusCode.BadRequest, Post(http, "api/settings/isv", new { isvApiKey = "isv" }).StatusCode);

                var registered = Post(http, "api/settings/isv", new { registrationKey = AcceptedKey, isvApiKey = "isv", notes = "isv notes" });
                string apiKey = (string)JObject.Parse(registered.Content.ReadAsStringAsync().Result)["apiKey"];
                Assert.Equal("Connected", (string)Get(http, "api/state")["status"]);
                Assert.Equal("isv notes", (string)Get(http, "api/settings")["notes"]);
                // Once the connector is Connected, a second ISV registration is refused, even with
                // the accepted key.
                Assert.Equal(HttpStatusCode.BadRequest, Post(http, "api/settings/isv", new { registrationKey = AcceptedKey, isvApiKey = "isv" }).StatusCode);

                cloud.Service.AddUpgradeVersion("2.5.0");
                // The body is compared as an exact string, so both field order and formatting are
                // part of what is checked.
                Assert.Equal("{\"results\":[{\"version\":\"2.5.0\"}]}", GetWithKey(http, "api/upgradeVersions", apiKey).Content.ReadAsStringAsync().Result);
                // Any key other than the one registration returned is refused.
                Assert.Equal(HttpStatusCode.Unauthorized, GetWithKey(http, "api/upgradeVersions", apiKey + "x").StatusCode);
            }
        }

        [Fact]
        public void ThePageWithItsStringsAndASettingsPostThatUpdatesTheCloud()
        {
            using (var run = new ConnectorRun(cloud, AcceptedKey))
            using (var http = new HttpClient { BaseAddress = new Uri(run.Config.GetConfigItem("WebUIUrls", null) + "/") })
            {
                Assert.True(run.WaitFor(ConnectorStatus.Connected));
                var posted = Post(http, "api/settings", new { registrationKey = AcceptedKey, notes = "by the UI", useProxy = false, proxyHost = "proxy.test", proxyPort = 3128 });

                var settings = JObject.Parse(posted.Content.ReadAsStringAsync().Result);
                Assert.Equal(new[] { "by the UI", "proxy.test", "3128" }, new[] { "notes", "proxyHost", "proxyPort" }.Select(k => (string)settings[k]));
                // The settings post reaches the cloud as proxy information tagged settings_post,
                // carrying the new notes.
                Assert.Contains(cloud.Service.Received, r => r.Path == "/ProxyAPI/Proxies/CloudProxyInformation" && r.Body.Contains("settings_post") && r.Body.Contains("by the UI"));
                // isvApiKey belongs only to the isv route. On the plain settings route it is a bad
                // request.
                Assert.Equal(HttpStatusCode.BadRequest, Post(http, "api/settings", new { registrationKey = AcceptedKey, isvApiKey = "isv" }).StatusCode);

                Assert.Contains("api/settings", http.GetStringAsync("").Result);
                Assert.Equal("Registration key", (string)Get(http, "api/strings")["registrationKey"]);
            }
        }

        [Fact]
        public void WithLocalTxtTheExternalApiIsPlainHttpAndHostsNoInternalRoute()
        {
            File.WriteAllText(DirectoryFinder.GetDynamicConfigDirectory("Local.txt"), string.Empty);
            try
            {
                using (var run = new ConnectorRun(cloud, null))
                using (var http = new HttpClient())
                {
                    Assert.True(run.WaitFor(ConnectorStatus.NilRegistration), "status " + run.Connector.ConnectorStatus);
                    string external = "http://127.0.0.1:" + run.Config.GetConfigItem("WebApiPort", null) + "/api/state";
                    // status starts at 0, so it still holds a value when TryGet fails before any
                    // response.
                    HttpStatusCode status = 0;
                    Assert.True(WaitUntil(() => TryGet(http, external, out status)));
                    // The external port answers, but with NotFound: api/state is hosted only on
                    // the web UI URL.
                    Assert.Equal(HttpStatusCode.NotFound, status);
                    Assert.True(TryGet(http, run.Config.GetConfigItem("WebUIUrls", null) + "/api/state", out status));
                    Assert.Equal(HttpStatusCode.OK, status);
                }
            }
            finally
            {
                File.Delete(DirectoryFinder.GetDynamicConfigDirectory("Local.txt"));
            }
        }

        [Fact]
        public void WorkRequestorRouteAsksForWorkAtOnce()
        {
            // An hour between asks, from the start: the requestor's own timer asks at most once (at the end of its
            // startup delay), so each ask after a route's call comes from that call.
            cloud.Service.ChangeSettings("{'AskForWorkInterval':'3600'}");
            // The local config file is also set to 3600, so neither the cloud's value nor the
            // local one can shorten the interval.
            ConfigFile.Instance.SetConfigItem("AskForWorkInterval", "3600");
            Func<int> asks = () => cloud.Service.Received.Count(r => r.Path == "/ProxyAPI/Work" && r.Method == "GET");
            try
            {
                using (var run = new ConnectorRun(cloud, AcceptedKey))
                using (var http = new HttpClient { BaseAddress = new Uri(run.Config.GetConfigItem("WebUIUrls", null) + "/") })
                {
                    Assert.True(run.WaitFor(ConnectorStatus.Connected));
                    Assert.True(WaitUntil(() => Get(http, "api/state") != null));
                    for (int call = 0; call < 2; call++)
                    {
                        // The count is taken before the post. Only asks that follow this call can
                        // then pass the wait below.
                        int earlier = asks();
                        Assert.Equal(HttpStatusCode.NoContent, http.PostAsync("api/workrequestor", null).Result.StatusCode);
                        Assert.True(WaitUntil(() => asks() > earlier), "call " + call);
                    }
                }
            }
            finally
            {
                // The cloud goes back to asking every second so that later tests are not held up.
                // The local ConfigFile value is left as set.
                cloud.Service.ChangeSettings("{'AskForWorkInterval':'1'}");
            }
        }

        private static JObject Get(HttpClient http, string path)
        {
            // Any failure or non-OK status gives null, which callers test with ?. or against null.
            return TryGet(http, new Uri(http.BaseAddress, path).ToString(), out var status, out string body) && status == HttpStatusCode.OK ? JObject.Parse(body) : null;
        }

        private static bool TryGet(HttpClient http, string url, out HttpStatusCode status)
        {
            return TryGet(http, url, out status, out string ignored);
        }

        private static bool TryGet(HttpClient http, string url, out HttpStatusCode status, out string body)
        {
            status = 0;
            body = null;
            try
            {
                var response = http.GetAsync(url).Result;
                status = response.StatusCode;
                body = response.Content.ReadAsStringAsync().Result;
                return true;
            }
            catch (AggregateException)
            {
                return false; // not listening yet
            }
        }

        private static HttpResponseMessage GetWithKey(HttpClient http, string path, string apiKey)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            request.Headers.Add("ApiKey", apiKey);
            return http.SendAsync(request).Result;
        }

        private static HttpResponseMessage Post(HttpClient http, string path, object body)
        {
            return http.PostAsync(path, new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json")).Result;
        }
    }
}
