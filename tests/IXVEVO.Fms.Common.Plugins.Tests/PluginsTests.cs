using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using IXVEVO.Fms.Common.Plugins;
using Xunit;

namespace IXVEVO.Fms.Common.Plugins.Tests
{
    public class PluginsTests
    {
        private static ConfigItemResultState State(ConfigItemResultStatus status, ConfigItemResultReason reason)
        {
            return new ConfigItemResultState { Status = status, Reason = reason };
        }

        [Fact]
        public void MostSevereStateWinsAndUnmappedPairsAreIgnored()
        {
            var states = new[]
            {
                State(ConfigItemResultStatus.Success, ConfigItemResultReason.Applied),
                State(ConfigItemResultStatus.Failed, ConfigItemResultReason.NotAuthorized),
                State(ConfigItemResultStatus.Success, ConfigItemResultReason.UserCanceled),
                State(ConfigItemResultStatus.NotSupported, ConfigItemResultReason.NotSupportedByModel),
            };

            var most = ConfigItemResultState.GetMostSevere(states);

            Assert.Equal(ConfigItemResultStatus.Failed, most.Status);
            Assert.Equal(ConfigItemResultReason.NotAuthorized, most.Reason);
        }

        [Fact]
        public void AmongEqualSeveritiesTheFirstWins()
        {
            var most = ConfigItemResultState.GetMostSevere(new[]
            {
                State(ConfigItemResultStatus.Failed, ConfigItemResultReason.SnmpV1V2ReadOnlyMode),
                State(ConfigItemResultStatus.Failed, ConfigItemResultReason.AdminPasswordVerificationFailed),
            });

            Assert.Equal(ConfigItemResultReason.SnmpV1V2ReadOnlyMode, most.Reason);
        }

        [Fact]
        public void StateDetailsSurviveAnXmlRoundTripOfSerializableDictionary()
        {
            var details = new StateDetailsDictionary();
            details.Add("oid", "1.3.6.1.2.1.1.1.0");
            details.Add("oid", "1.3.6.1.2.1.1.5.0");
            details.Add("error", "timeout");
            var dictionary = new SerializableDictionary<string, List<string>>();
            foreach (var entry in details)
            {
                dictionary.Add(entry.Key, entry.Value);
            }

            var serializer = new XmlSerializer(typeof(SerializableDictionary<string, List<string>>));
            var writer = new StringWriter();
            serializer.Serialize(writer, dictionary);
            var copy = (SerializableDictionary<string, List<string>>)serializer.Deserialize(new StringReader(writer.ToString()));

            var restored = new StateDetailsDictionary();
            foreach (var entry in copy)
            {
                restored.Add(entry.Key, entry.Value);
            }

            Assert.Equal(new[] { "1.3.6.1.2.1.1.1.0", "1.3.6.1.2.1.1.5.0" }, restored["oid"]);
            Assert.Equal(new[] { "timeout" }, restored["error"]);
            Assert.Equal(2, restored.Count);
        }
    }
}
