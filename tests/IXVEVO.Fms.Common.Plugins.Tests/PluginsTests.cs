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

            // Failed is the most severe status given, so the second entry wins over the Success
            // and NotSupported ones.
            var most = ConfigItemResultState.GetMostSevere(states);

            Assert.Equal(ConfigItemResultStatus.Failed, most.Status);
            Assert.Equal(ConfigItemResultReason.NotAuthorized, most.Reason);
        }

        [Fact]
        public void AmongEqualSeveritiesTheFirstWins()
        {
            // Both are Failed, so the order of this array decides the result.
            var most = ConfigItemResultState.GetMostSevere(new[]
            {
                State(ConfigItemResultStatus.Failed, ConfigItemResultReason.SnmpV1V2ReadOnlyMode),
                State(ConfigItemResultStatus.Failed, ConfigItemResultReason.AdminPasswordVerificationFailed),
            });

            Assert.Equal(ConfigItemResultReason.SnmpV1V2ReadOnlyMode, most.Reason);
        }
    }
}
