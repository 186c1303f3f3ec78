/*
 * Turns a device request into an MCO device request. It picks device access with or without
 * explicit credentials, converts the config items, sets request options, optionally attaches
 * identity for device verification, and derives the operation type from the first item. Requests
 * without config items, or for which no device access can be built, give null. The
 * InternalDeviceRequest overload just unwraps its request.
 */
namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Plugins;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using McoCommonLib.MCObjectModel;
    using McoTranslation.Message;
    using System;
    using System.Linq;
    using EapDeviceLib;
    using Ext.Snmp;

    public partial class McoRequestBuilder : IMcoRequestBuilder
    {
        private readonly IEapDeviceUtility eapDeviceUtility;

        public McoRequestBuilder(IEapDeviceUtility eapDeviceUtility)
        {
            Guard.ArgumentNotNull(eapDeviceUtility, nameof(eapDeviceUtility));
            this.eapDeviceUtility = eapDeviceUtility;
        }

        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(McoRequestBuilder));

        private static void SetRetryAndTimeout(McoDeviceRequest mcoDeviceRequest)
        {
            mcoDeviceRequest.Options.SnmpTimeout.TimeoutMillis = Ext.Snmp.Utility.GetNumberOfTimeout();
            mcoDeviceRequest.Options.RetryLimit = Ext.Snmp.Utility.GetNumberOfRetries();
        }

        public DeviceAccess BuildDeviceAccess(DeviceRequest deviceRequest)
        {
            Guard.ArgumentNotNull(deviceRequest, nameof(deviceRequest));
            // Uses the credentials carried by the device identifier when there are any; otherwise
            // the utility builds access from the request alone. DeviceIdentifier itself is not
            // checked and must be set.
            return deviceRequest.DeviceIdentifier.DeviceCredentials == null
                ? eapDeviceUtility.CreateDeviceAccess(deviceRequest)
                : eapDeviceUtility.CreateDeviceAccess(deviceRequest, deviceRequest.DeviceIdentifier.DeviceCredentials);
        }

        public McoDeviceRequest BuildMcoDeviceRequest(DeviceRequest deviceRequest, bool doDeviceVerification)
        {
            Guard.ArgumentNotNull(deviceRequest, nameof(deviceRequest));

            if (deviceRequest.ConfigItems == null || !deviceRequest.ConfigItems.Any())
            {
                Tracer.InfoMsg("BuildMcoDeviceRequest, config items is null or empty, returning null");
                return null;
            }

            DeviceAccess deviceAccess = this.BuildDeviceAccess(deviceRequest);

            // Null access gives null, the same result as an empty item list.
            if (deviceAccess == null)
            {
                return null;
            }

            McoDeviceRequest mcoDeviceRequest = new McoDeviceRequest(
                new DeviceInformation
                {
                    DeviceAddress = deviceAccess.Address,
                    DeviceCredentials = deviceAccess.Credentials,
                    PcConnectedAccess = deviceAccess.PcConnectedAccess
                },
                ConvertToMcos(deviceRequest.ConfigItems.ToList()),
                false)
            {
                // WhiteListSetting, EnablePrePing and NetworkTimeoutSleepDelay keep these values,
                // but RetryLimit = 2 is overwritten by SetRetryAndTimeout further down.
                Options = new RequestOptions
                {
                    WhiteListSetting = ListEnableType.NoWhiteList,
                    EnablePrePing = Ext.Snmp.Utility.GetUsePingToCheckRouteToDevice(),
                    RetryLimit = 2,
                    NetworkTimeoutSleepDelay = 0,
                }
            };

            if (doDeviceVerification)
            {
                // The identity values are copied only when verification is asked for; a missing
                // DeviceIdentity leaves both null.
                mcoDeviceRequest.ModelName = deviceRequest.DeviceIdentifier.DeviceIdentity?.ModelName;
                mcoDeviceRequest.SerialNumber = deviceRequest.DeviceIdentifier.DeviceIdentity?.SerialNumber;
            }

            // Must run after Options is assigned above, since it writes into that object. It sets
            // the SNMP timeout and replaces the retry limit with the configured values.
            SetRetryAndTimeout(mcoDeviceRequest);

            // The first item decides the operation for the whole request: Get when it is a Get or
            // a Query (a read, as the remote EWS checks send), Set for every other operation.
            var configItem = deviceRequest.ConfigItems.FirstOrDefault();
            if (configItem != null)
            {
                mcoDeviceRequest.RequestOperationType = configItem.Operation == DeviceItemOperation.Get || configItem.Operation == DeviceItemOperation.Query
                    ? RequestOperationType.Get
                    : RequestOperationType.Set;
            }

            return mcoDeviceRequest;
        }

        public McoDeviceRequest BuildMcoDeviceRequest(InternalDeviceRequest request, bool performDeviceVerification)
        {
            if (request == null)
            {
                return null;
            }

            // A null wrapper returns null instead of reaching the guard in the other overload.
            return BuildMcoDeviceRequest(request.DeviceRequest, performDeviceVerification);
        }

        /// <summary>
        /// Parses the text case-insensitively as a ConfigItemType: "config_operation" gives
        /// McoType.OperationDomain, while blank, unparsable or any other type gives
        /// McoType.Unknown.
        /// </summary>
        private static McoType ConvertToMcoType(string type)
        {
            McoType locationType = McoType.Unknown;

            // if type is present, update method based on type
            if (!string.IsNullOrWhiteSpace(type) && Enum.TryParse(type, true, out ConfigItemType queryType))
            {
                switch (queryType)
                {
                    case ConfigItemType.CONFIG_OPERATION:
                        locationType = McoType.OperationDomain;
                        break;
                    default:
                        break;
                }
            }

            return locationType;
        }
    }
}
