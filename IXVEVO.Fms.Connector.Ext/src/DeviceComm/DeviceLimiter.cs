/*
 * Wraps the item limiter for device matchers and adds entry and exit log lines around waiting for
 * and releasing a device; the base class does the limiting.
 */
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Common.Utility.Limiters;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System.Diagnostics.CodeAnalysis;
    [ExcludeFromCodeCoverage]
    public class DeviceLimiter : ItemLimiter<DeviceIdentifierMatcher>
    {
        /// <summary>
        /// Logs under the DeviceManager category, so these lines appear alongside that class's
        /// output.
        /// </summary>
        static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("DeviceManager", typeof(DeviceManager));

        public DeviceLimiter()
        {
        }

        public async override Task WaitItemAsync(DeviceIdentifierMatcher item)
        {
            // Checked before logging because the messages read item.Identity.
            Guard.ArgumentNotNull(item, "item");

            Tracer.InfoMsg($"WaitItemAsync entering on {item.Identity}");

            await base.WaitItemAsync(item);

            Tracer.InfoMsg($"WaitItemAsync exiting on {item.Identity}");
        }

        public override void Release(DeviceIdentifierMatcher item)
        {
            Guard.ArgumentNotNull(item, "item");

            Tracer.InfoMsg($"ReleaseItem entering on {item.Identity}");

            base.Release(item);

            Tracer.InfoMsg($"ReleaseItem exiting on {item.Identity}");
        }
    }
}
