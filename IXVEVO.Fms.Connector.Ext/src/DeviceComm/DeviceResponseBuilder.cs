/*
 * Turns a device's MCO response into the API DeviceResponse. Null, cancelled or empty responses
 * short-circuit to failed or cancelled responses. Otherwise the result is resolved through
 * ConvertDeviceResponse, the state, details and identity fields are copied, and each resolved item
 * is mapped to a ConfigItemResponse. When the OCV status is one of four restricted values, count
 * sub-items named in RestrictedOcvSubitems are stripped before mapping. The InternalDeviceRequest
 * overload pairs that response with a separate copy of the resolved identity information.
 */
using EapDeviceLib;
using IXVEVO.Fms.Common.Api.Proxy;
using DeviceItemOperation = IXVEVO.Fms.Common.Plugins.DeviceItemOperation;
using IXVEVO.Fms.Common.Diagnostic;
using McoTranslation.Message;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    internal static class DeviceResponseBuilder
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(nameof(DeviceResponseBuilder), typeof(DeviceResponseBuilder));

        /// <summary>
        /// Special rule that allows certain totals in to be set to null
        /// based on the ocvStatus.
        /// 
        /// This ocv status rule applies to the following:
        ///     fullClone
        ///     swapCheck
        ///     additionalDevices
        ///     copyDetected
        /// </summary>
        private static readonly List<string> RestrictedOcvSubitems = new List<string>
        {
           "TOTALMCMIMPRESSIONSCOUNTS",
           "TOTALSCANNERSUBUNITCOUNTS",
           "TOTALANALOGFAXSUBUNITCOUNTS",
           "TOTALEMAILSUBUNITCOUNTS",
           "TOTALEXTERNALFOLDERSUBUNITCOUNTS",
           "TOTALPRINTMODEIMPRESSIONSCOUNTS",
           "TOTALAUTOSENSEPRINTMODEIMPRESSIONSCOUNTS",
           "TOTALSMALLMCMIMPRESSIONSCOUNTS",
           "TOTALLARGEMCMIMPRESSIONSCOUNTS",
           "MCMIMPRESSIONSCOUNTSBYMEDIASIZE",
           "SHEETCOUNTSBYMEDIASIZE",
           "SCANNERSUBUNITCOUNTSBYMEDIASIZE",
           "SHEETCOUNTSBYMEDIATYPE",
           "SHEETCOUNTSBYMEDIAINPUT",
           "SHEETCOUNTSBYMEDIAOUTPUT",
           "IMPRESSIONSCOUNTSBYPRINTMODE",
           "IMPRESSIONSCOUNTSBYAUTOSENSEPRINTMODE"
        };

        /// <summary>
        /// Wraps the concrete response in EapMcoDeviceResponse and delegates to the interface
        /// overload, which does all the work.
        /// </summary>
        internal static DeviceResponse BuildDeviceResponse(McoDeviceResponse mcoDeviceResponse, DeviceIdentifier identifier, OcvStatus ocvStatus, RequestOperationType operation = RequestOperationType.None)
        {
            return BuildDeviceResponse(new EapMcoDeviceResponse(mcoDeviceResponse), identifier, ocvStatus, operation);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Consolidate with ApiController.")]
        internal static DeviceResponse BuildDeviceResponse(IMcoDeviceResponse mcoDeviceResponse, DeviceIdentifier deviceIdentifier, OcvStatus ocvStatus, RequestOperationType operation = RequestOperationType.None)
        {
            if (mcoDeviceResponse == null)
            {
                Tracer.DebugMsg("The mcoDeviceResponse is null. Creating Failed response InternalError");
                return DeviceResponse.CreateFailedResponse(deviceIdentifier);
            }
            // Cancellation is checked before emptiness, so a cancelled response with no
            // McoResponses is reported as cancelled, not failed.
            if (mcoDeviceResponse.DeviceResultCode == DeviceResultCode.Cancelled)
            {
                Tracer.DebugMsg("The mcoDeviceResponse is cancelled. Creating Cancelled response Cancel.");
                return DeviceResponse.CreateCanceledResponse(deviceIdentifier);
            }

            if (mcoDeviceResponse.McoResponses == null || mcoDeviceResponse.McoResponses.Count == 0)
            {
                Tracer.DebugMsg("The mcoDeviceResponse.McoResponse is null or empty. Creating Failed response InternalError");
                return DeviceResponse.CreateFailedResponse(deviceIdentifier);
            }

            // create items of  results and populate list result in ItemResult.
            var resolvedDeviceState = ConvertDeviceResponse.CreateResolvedDeviceResult(mcoDeviceResponse);

            // Reason, Result and OcvStatus are stored as the enum names in string form.
            var deviceResponse = new DeviceResponse()
            {
                State = new State()
                {
                    Reason = resolvedDeviceState.DeviceResultState.Reason.ToString(),
                    Result = resolvedDeviceState.DeviceResultState.Status.ToString(),
                },
                DeviceIdentifier = deviceIdentifier,
                OcvStatus = ocvStatus.ToString()
            };

            deviceResponse.State.ResultDetails.Add(mcoDeviceResponse.Details);

            // add special processing for ModelName, MacAddress
            // and SerialNumber
            deviceResponse.State.InternalResultDetails.Add("MacAddress", new List<string> { mcoDeviceResponse.ResolvedDeviceInformation?.MacAddress });
            // Each of the three identity values is stored as a one-element list. When
            // ResolvedDeviceInformation is null, each list holds a single null rather than being
            // empty.
            deviceResponse.State.InternalResultDetails.Add("SerialNumber", new List<string> { mcoDeviceResponse.ResolvedDeviceInformation?.SerialNumber });
            deviceResponse.State.InternalResultDetails.Add("ModelName", new List<string> { mcoDeviceResponse.ResolvedDeviceInformation?.ModelName });

            var configItems = BuildConfigItemResponses(deviceIdentifier, ocvStatus, operation, resolvedDeviceState);

            deviceResponse.ConfigItems = configItems;

            return deviceResponse;
        }

        private static IEnumerable<ConfigItemResponse> BuildConfigItemResponses(DeviceIdentifier deviceIdentifier, OcvStatus ocvStatus, RequestOperationType operation, ResolvedDeviceResponse resolvedDeviceState)
        {
            // The restriction flag depends only on ocvStatus, so it is computed once for all
            // items.
            var configItems = new List<ConfigItemResponse>();
            // The statuses in this condition match those named in the list comment.
            var isOcvTotalsRestricted = ocvStatus == OcvStatus.Full_Clone || ocvStatus == OcvStatus.Swap_Check || ocvStatus == OcvStatus.Additional_Devices || ocvStatus == OcvStatus.Copy_Detected;
            foreach (var deviceItem in resolvedDeviceState.DeviceItemResponses)
            {
                // Only items named exactly CountTotals or CountDetails (case-sensitive) with a
                // non-null value are filtered. A value that is not a sequence of
                // ConfigItemResponse passes through unchanged.
                if ((deviceItem.Name == "CountTotals" || deviceItem.Name == "CountDetails")
                    && deviceItem.Value != null
                    && isOcvTotalsRestricted)
                {
                    // the ocvStatus passed in is such that the totals aren't allowed to be returned
                    // we've already queried them, and are just removing the totals data
                    // before we return the results
                    if (deviceItem.Value is IEnumerable<ConfigItemResponse> subItems)
                    {
                        // Sub-item names are upper-cased with the invariant culture before lookup.
                        // For example, a value holding TotalPrintModeImpressionsCounts and
                        // SomeOtherCount keeps only SomeOtherCount.
                        subItems = subItems.Where(item => !RestrictedOcvSubitems.Contains(item.Name.ToUpperInvariant()));
                        // ToList materialises the filter, so Value holds a concrete list instead
                        // of a deferred query over the original sequence.
                        deviceItem.Value = subItems.ToList();
                        // The device id is formatted invariantly, and "unknown" is logged when any
                        // part of the identifier chain is null.
                        Tracer.DebugMsg($"Filtered OCV subitems of {deviceItem.Name} due to OcvStatus: {ocvStatus} for deviceId {deviceIdentifier?.DeviceIdentity?.DeviceId?.ToString(CultureInfo.InvariantCulture) ?? "unknown"}");
                    }
                }

                // The operation is converted by enum name, ignoring case. Enum.Parse throws
                // ArgumentException if the RequestOperationType name, including the default None,
                // has no DeviceItemOperation member of the same name.
                var item = new ConfigItemResponse
                {
                    Name = deviceItem.Name,
                    Value = deviceItem.Value,
                    ValueType = deviceItem.ValueType,
                    State = new State()
                    {
                        Result = deviceItem.Status.ToString(),
                        Reason = deviceItem.Reason.ToString(),
                    },
                    Operation = (DeviceItemOperation)Enum.Parse(typeof(DeviceItemOperation), operation.ToString(), true),
                    Diagnostic = deviceItem.Diagnostic,
                };

                // Each item carries its own details, separate from the response-level details
                // added above.
                item.State.ResultDetails.Add(deviceItem.Details);
                configItems.Add(item);
            }

            return configItems;
        }

        /// <summary>
        /// The identifier and OCV status come from the request. The identity information is built
        /// separately from the same MCO response and can be null.
        /// </summary>
        internal static InternalDeviceResponse BuildDeviceResponse(McoDeviceResponse mcoResponse, InternalDeviceRequest deviceRequest, RequestOperationType operationType)
        {
            var deviceResponse = BuildDeviceResponse(mcoResponse, deviceRequest.DeviceIdentifier, deviceRequest.OcvStatus, operationType);
            var deviceInformation = BuildDeviceInformation(mcoResponse.ResolvedDeviceInformation);

            return new InternalDeviceResponse
            {
                Response = deviceResponse,
                Information = deviceInformation,
            };
        }

        private static InternalDeviceInformation BuildDeviceInformation(ResolvedDeviceInformation resolvedDeviceInformation)
        {
            // Missing identity information gives a null Information rather than an object with
            // null fields.
            if (resolvedDeviceInformation == null)
            {
                return null;
            }
            var deviceInformation = new InternalDeviceInformation
            {
                MacAddress = resolvedDeviceInformation.MacAddress,
                ModelName = resolvedDeviceInformation.ModelName,
                SerialNumber = resolvedDeviceInformation.SerialNumber,
            };

            return deviceInformation;
        }
    }
}
