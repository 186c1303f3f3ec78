// Stand-in for the device library's MCO translation (McoTranslation.Message): the SNMP v1/v2c
// conversation with one device through NetToolWorks.Snmp, with the request's community,
// timeout and retries.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using EapDeviceLib;
using NetToolWorks.Snmp;
using NetToolWorks.Snmp.Management;

namespace McoTranslation.Message
{
    /// <summary>What one SNMP request brought back: a value, the agent's error, or no answer.</summary>
    internal class SnmpOutcome
    {
        public bool TimedOut { get; set; }

        public SnmpErrorStatus? Error { get; set; }

        public SnmpVariable Variable { get; set; }

        /// <summary>The value as text (octets that are not printable as hex); null for no value.</summary>
        public string Text
        {
            get
            {
                switch (Variable)
                {
                    case SnmpOctetStringVariable octets:
                        return octets.ValueByteArray.All(b => b >= 0x20 && b < 0x7F || b == '\r' || b == '\n' || b == '\t')
                            ? Encoding.ASCII.GetString(octets.ValueByteArray)
                            : Hex;
                    case SnmpIntegerVariable integer: return integer.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    case SnmpUnsigned32Variable unsigned: return unsigned.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    case SnmpCounter64Variable counter: return counter.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    case SnmpObjectIdentifierVariable oid: return oid.Value;
                    case SnmpIPAddressVariable ip: return ip.Value;
                    default: return null;
                }
            }
        }

        /// <summary>An octet string's value as hex digits (a MAC address); otherwise as Text.</summary>
        public string Hex => Variable is SnmpOctetStringVariable octets ? string.Concat(octets.ValueByteArray.Select(b => b.ToString("X2"))) : Text;
    }

    internal class SnmpSession
    {
        private static readonly ManagerFactory Factory = new ManagerFactory();

        private readonly string address;
        private readonly DeviceCredentials credentials;
        private readonly RequestOptions options;
        private bool version1;

        public SnmpSession(string address, DeviceCredentials credentials, RequestOptions options)
        {
            this.address = address;
            this.credentials = credentials;
            this.options = options;
        }

        public string Version => version1 ? "1" : "2c";

        /// <summary>
        /// Gets the OID in SNMP v2c, then v1, alternately, until one answers (at least once each,
        /// 1 + RetryLimit times in all); the version that answered is used from then on.
        /// </summary>
        public SnmpOutcome Connect(string oid)
        {
            var outcome = new SnmpOutcome { TimedOut = true };
            int sends = Math.Max(2, options.RetryLimit + 1);
            for (int i = 0; i < sends && outcome.TimedOut; i++)
            {
                Pause(i);
                version1 = i % 2 == 1;
                outcome = Once(manager => manager.Get(address, oid, Timeout), credentials.SnmpGetCommunityName);
            }
            return outcome;
        }

        public SnmpOutcome Get(string oid)
        {
            return Send(manager => manager.Get(address, oid, Timeout), credentials.SnmpGetCommunityName);
        }

        public SnmpOutcome Set(SnmpVariable variable)
        {
            return Send(manager => manager.Set(address, variable, Timeout), credentials.SnmpSetCommunityName ?? credentials.SnmpGetCommunityName);
        }

        private int Timeout => options.SnmpTimeout?.TimeoutMillis ?? 2000;

        private SnmpOutcome Send(Func<IManager, SnmpVariableCollection> request, string community)
        {
            var outcome = new SnmpOutcome { TimedOut = true };
            for (int i = 0; i <= Math.Max(0, options.RetryLimit) && outcome.TimedOut; i++)
            {
                Pause(i);
                outcome = Once(request, community);
            }
            return outcome;
        }

        private void Pause(int attempt)
        {
            if (attempt > 0 && options.NetworkTimeoutSleepDelay > 0)
            {
                Thread.Sleep(options.NetworkTimeoutSleepDelay);
            }
        }

        private SnmpOutcome Once(Func<IManager, SnmpVariableCollection> request, string community)
        {
            var local = new IPEndPoint(IPAddress.Any, 0);
            using (var manager = version1 ? Factory.GetVersion1Manager(community, local) : Factory.GetVersion2CManager(community, local))
            {
                try
                {
                    var variables = request(manager);
                    return new SnmpOutcome { Variable = variables.Count > 0 ? variables[0] : null };
                }
                catch (SnmpManagementException e) when (e.SnmpMessage == null)
                {
                    return new SnmpOutcome { TimedOut = true };
                }
                catch (SnmpManagementException e)
                {
                    return new SnmpOutcome { Error = e.SnmpMessage.PDU.ErrorStatus };
                }
            }
        }
    }
}
