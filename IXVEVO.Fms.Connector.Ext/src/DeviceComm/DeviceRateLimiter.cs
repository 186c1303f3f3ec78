/*
 * Rate-limits work per device matcher using the throttle threshold from cloud proxy configuration.
 * Entry and exit are logged around waits and releases.
 */
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Common.Utility.Limiters;
using IXVEVO.Fms.Connector.Base;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    [ExcludeFromCodeCoverage]
    public class DeviceRateLimiter : ItemRateLimiter<DeviceIdentifierMatcher>
    {
        static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("DeviceManager", typeof(DeviceManager));

        ICloudProxyData _config;

        /// <summary>
        /// Read from the config on each access, so it follows the current config value rather than
        /// only the value given to the base constructor.
        /// </summary>
        public override int Threshold
        {
            get
            {
                return _config.ThrottleDeviceRequestThreshold;
            }
        }

        public DeviceRateLimiter(ICloudProxyData config) : base(config.ThrottleDeviceRequestThreshold)
        {
            Guard.ArgumentNotNull(config, "config");
        
            _config = config;
        }

        public async override Task<LimitedItem<DeviceIdentifierMatcher>> WaitItemRateAsync(DeviceIdentifierMatcher item)
        {
            Guard.ArgumentNotNull(item, "item");

            Tracer.InfoMsg($"WaitItemRateAsync entering on {item.Identity}");

            // The LimitedItem returned wraps the matcher as Data and is the type that Release
            // takes.
            var id = await base.WaitItemRateAsync(item);

            Tracer.InfoMsg($"WaitItemRateAsync exiting on {item.Identity}");

            return id;
        }

        public override void Release(LimitedItem<DeviceIdentifierMatcher> item)
        {
            Guard.ArgumentNotNull(item, "item");

            Tracer.InfoMsg($"ReleaseItem entering on {item.Data.Identity}");

            base.Release(item);

            Tracer.InfoMsg($"ReleaseItem exiting on {item.Data.Identity}");
        }
    }
}
