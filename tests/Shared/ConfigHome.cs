using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;

namespace IXVEVO.Fms.Tests
{
    /// <summary>
    /// What the tests that start the Connector or the Proxy share: a temporary folder for the program's files with its
    /// config file in it, free ports, and calls to the program's local web APIs.
    /// </summary>
    internal static class ConfigHome
    {
        /// <summary>
        /// Makes a new temporary folder, names it in XDG_CONFIG_HOME (Mono's ApplicationData folder), writes the config
        /// file with these name and value pairs under IXVEVO/JAMC/config, with Local.txt where asked, and gives the folder.
        /// </summary>
        public static string Create(bool local, params string[] properties)
        {
            string home = Path.Combine(Path.GetTempPath(), "ixvevo-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            string configDirectory = Path.Combine(home, "IXVEVO", "JAMC", "config");
            Directory.CreateDirectory(configDirectory);
            if (local)
            {
                File.WriteAllText(Path.Combine(configDirectory, "Local.txt"), string.Empty);
            }

            File.WriteAllText(Path.Combine(configDirectory, "IXVEVO.JAMC.Config.xml"), Config(properties));
            return home;
        }

        /// <summary>The config file's text with these name and value pairs.</summary>
        public static string Config(params string[] properties)
        {
            var text = new StringBuilder("<fms:configuration xmlns:fms=\"www.hp.com/schemas/fms/proxy/config/2012/03/13\">");
            for (int i = 0; i < properties.Length; i += 2)
            {
                text.Append("<property name=\"" + properties[i] + "\"><type>String</type><value>" + properties[i + 1] + "</value></property>");
            }

            return text.Append("</fms:configuration>").ToString();
        }

        public static void Delete(string home)
        {
            try
            {
                Directory.Delete(home, true);
            }
            catch (IOException)
            {
            }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The body that answers a GET; empty when nothing answers.</summary>
        public static string Get(string url)
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
            {
                try
                {
                    return client.GetStringAsync(url).Result;
                }
                catch (AggregateException)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>The status that answers a POST of this JSON; 0 when nothing answers.</summary>
        public static HttpStatusCode Post(string url, string json)
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            {
                try
                {
                    return client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).Result.StatusCode;
                }
                catch (AggregateException)
                {
                    return 0;
                }
            }
        }
    }
}
