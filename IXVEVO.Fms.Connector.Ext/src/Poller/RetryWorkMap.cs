/*
 * Decides whether a device response should be retried. A response qualifies only when it is not a
 * success, its state result is Error, and its reason is in RetryReasons, so for now only
 * DeviceBusy. Both overloads apply the same rule, one for DeviceResponse and one for
 * MVDeviceResponse.
 */
using System.Collections.Generic;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Plugins;

namespace IXVEVO.Fms.Connector.Ext.Poller
{
    /// <summary>
    ///     Contains functions and rules on when to retry.
    /// </summary>
    internal static class RetryWorkMap
    {
        /// <summary>
        /// Adding a reason here makes both overloads retry it.
        /// </summary>
        private static readonly List<DeviceResultReason> RetryReasons = new List<DeviceResultReason>
        {
            DeviceResultReason.DeviceBusy
        };

        /// <summary>
        /// Example: an Error result with reason DeviceBusy returns true, and an Error result with
        /// any other reason returns false.
        /// </summary>
        public static bool ShouldRetryWork(DeviceResponse response)
        {
            if (response.IsSuccessResponse())
            {
                return false;
            }

            if (response.State.ResultAsEnum() != DeviceResultStatus.Error)
            {
                return false;
            }

            var reason = response.State.ReasonAsEnum();
            return RetryReasons.Contains(reason);
        }

        public static bool ShouldRetryWork(MVDeviceResponse response)
        {
            if (response.IsSuccessResponse())
            {
                return false;
            }

            if (response.State.ResultAsEnum() != DeviceResultStatus.Error)
            {
                return false;
            }

            var reason = response.State.ReasonAsEnum();
            return RetryReasons.Contains(reason);
        }
    }
}
