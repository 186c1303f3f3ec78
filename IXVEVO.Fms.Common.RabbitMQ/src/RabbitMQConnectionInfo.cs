/*
 * Turns a semicolon-separated key=value connection string into an EasyNetQ ConnectionConfiguration
 * plus an SSL flag. Both constructors lead to ParseConnectionString. It resets all state, builds
 * the key-to-setter table and applies each recognised pair. It then builds one host entry per
 * collected host name, using the parsed port and SSL flag. The parameterless constructor reads the
 * RabbitMQConnection setting, URL-decodes it and passes it through CertEncryption.Decrypt first;
 * if the setting is missing or a step yields an empty string, Configuration stays null.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using EasyNetQ;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Common.RabbitMQ
{
    public class RabbitMQConnectionInfo
    {
        private Dictionary<string, Action<String>> keyList;

        /// <summary>
        /// Holds the host names gathered while parsing; they become HostConfiguration entries only
        /// after all pairs are applied.
        /// </summary>
        private List<String> hostList;

        public bool UseSsl { get; private set; }

        public ConnectionConfiguration Configuration { get; private set; }


        public RabbitMQConnectionInfo(string connectionString)
        {
            ParseConnectionString(connectionString);
        }

        public RabbitMQConnectionInfo()
        {
            var settings = ConfigurationManager.ConnectionStrings["RabbitMQConnection"];
            if (settings != null)
            {
                string str = HttpUtility.UrlDecode(settings.ConnectionString);
                if (!string.IsNullOrEmpty(str))
                {
                    var dec = CertEncryption.Decrypt(str);
                    if (!string.IsNullOrEmpty(dec))
                        ParseConnectionString(dec);
                }
            }
        }

        private void InitKeyList()
        {
            keyList = new Dictionary<string, Action<string>>();
            keyList.Add("host", x => { hostList.Add(x); });
            // Values that fail to parse or are out of range fall back to a default: port "70000"
            // gives 5672, and the other numeric keys fall back to 0.
            keyList.Add("port", x => { Configuration.Port = ParseUnsignedShort(x, 5672); });
            keyList.Add("virtualHost", x => { Configuration.VirtualHost = x; });
            keyList.Add("requestedHeartbeat", x => { Configuration.RequestedHeartbeat = ParseUnsignedShort(x, 0); });
            keyList.Add("username", x => { Configuration.UserName = x; });
            keyList.Add("password", x => { Configuration.Password = x; });
            keyList.Add("prefetchcount", x => { Configuration.PrefetchCount = ParseUnsignedShort(x, 0); });
            keyList.Add("timeout", x => { Configuration.Timeout = ParseUnsignedShort(x, 0); });
            keyList.Add("publisherConfirms", x => { Configuration.PublisherConfirms = ParseBool(x); });
            keyList.Add("persistentMessages", x => { Configuration.PersistentMessages = ParseBool(x); });
            keyList.Add("cancelOnHaFailover", x => { Configuration.CancelOnHaFailover = ParseBool(x); });
            keyList.Add("product", x => { Configuration.Product = x; });
            keyList.Add("platform", x => { Configuration.Platform = x; });
            keyList.Add("ssl", x => { UseSsl = ParseBool(x); });
        }

        private void SetupHosts()
        {
            var result = new List<HostConfiguration>();

            foreach (var host in hostList)
            {
                var cfg = new HostConfiguration();
                cfg.Host = host;
                // Every host gets the same port and SSL flag, and the host name itself is used as
                // the SSL server name.
                cfg.Port = Configuration.Port;
                cfg.Ssl.Enabled = UseSsl;
                cfg.Ssl.ServerName = host;

                result.Add(cfg);
            }

            Configuration.Hosts = result;
        }

        private void ParseConnectionString(string connectionString)
        {
            Configuration = new ConnectionConfiguration();
            hostList = new List<string>();
            UseSsl = false;

            InitKeyList();

            string[] keyValuePairs = connectionString.Split(';');
            // Splitting on the first '=' only keeps values that contain '=' intact, so
            // "password=a=b" yields "a=b". Fragments without '=' are dropped. A key repeated in
            // any casing makes ToDictionary throw an ArgumentException.
            var connParams = keyValuePairs
                .Select(kvp => kvp.Split(new[] { '=' }, 2))
                .Where(parts => parts.Length == 2)
                .ToDictionary(
                    parts => parts[0].Trim(),
                    parts => parts[1].Trim(),
                    StringComparer.OrdinalIgnoreCase);

            foreach (var key in connParams.Keys)
            {
                // Unknown keys are ignored, and the match is case-sensitive because keyList uses
                // the default comparer.
                if (keyList.ContainsKey(key))
                {
                    keyList[key](connParams[key]);
                }
            }

            // Runs after every pair is applied, so the port and ssl values reach all hosts
            // whatever their order in the string.
            SetupHosts();
        }

        private static ushort ParseUnsignedShort(string s, ushort defaultValue)
        {
            ushort x;
            if (!ushort.TryParse(s, out x))
                x = defaultValue;
            return x;
        }

        /// <summary>
        /// bool.TryParse accepts only "true" or "false" in any casing, so anything else, such as
        /// "yes", gives false.
        /// </summary>
        private static bool ParseBool(string s)
        {
            bool x = false;
            bool.TryParse(s, out x);
            return x;
        }
    }
}
