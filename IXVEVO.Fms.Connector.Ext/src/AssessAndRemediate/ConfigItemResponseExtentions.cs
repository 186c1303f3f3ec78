using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Plugins;
using IXVEVO.Fms.Common.Utility;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace IXVEVO.Fms.Connector.Ext.AssessAndRemediate
{
    /// <summary>
    /// Extension methods that turn a device's answer for one configuration item into an assessment
    /// action, a result detail entry and a compliance status string.
    /// </summary>
    internal static class ConfigItemResponseExtentions
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DeviceResponseExtentions));
       
        /// <summary>
        /// Evaluate the <see cref="ConfigItemResponse"/> with the value that it should be set to.
        /// Will return true if the configItem is in the set: RemediationNeededSecretsDoNotMatch, RemediationNeededValueNotSet or RemediationNeededValuesDoNotMatch.
        /// Otherwise it will return false.
        /// </summary>
        /// <param name="response">The current result of the device query</param>
        /// <param name="value">The value to check.</param>
        /// <param name="dependantErrors">A list of dependant configItems which had an error.</param>
        /// <returns>true if remediation is needed, false if not.</returns>
        internal static bool ProceedWithRemediatiton(this ConfigItemResponse response, object value, List<string> dependantErrors)
        {
            // Remediation is needed only for the three "RemediationNeeded" actions; every other
            // action, including unknown, yields false.
            var remediationType = response.GetAssessmentAction(value, dependantErrors);
            return remediationType == AssessmentAction.RemediationNeededSecretsDoNotMatch ||
                remediationType == AssessmentAction.RemediationNeededValueNotSet ||
                remediationType == AssessmentAction.RemediationNeededValuesDoNotMatch;
        }

        /// <summary>
        /// Decides what should happen to one configuration item. The checks run in order and the
        /// first match wins: not supported, failed on the device, failed dependants, empty value,
        /// secret item, then a plain value comparison.
        /// </summary>
        internal static AssessmentAction GetAssessmentAction(this ConfigItemResponse response, object value, List<string> dependantErrors)
        {
            // A Result string that does not parse as a status is logged and treated as
            // ApplicationResultFailure, so it is later reported as an assessment failure.
            ConfigItemResultStatus state = response.State.ConfigItemResultStatus();
            // The not-supported check must come before the success check, because these two states
            // are successes that still differ from DeviceExecutionSucceeded.
            if (DeviceResponseExtentions.ConfigResultsNotSupported.Contains(state.ToString()))
            {
                return AssessmentAction.RemediationNotNeedConfigItemNotSupported;
            }
            if (state != IXVEVO.Fms.Common.Plugins.ConfigItemResultStatus.DeviceExecutionSucceeded)
            {
                return AssessmentAction.RemediationUnavailableAssessmentFailure;
            }
            // A null list and an empty list both mean that no dependants failed.
            if (dependantErrors != null && dependantErrors.Count > 0)
            {
                return AssessmentAction.RemediationUnavailableDependentFailures;
            }

            // Null, empty or whitespace-only values count as not set. Objects count too if their
            // JSON text is blank.
            if (UnknownTypeHandler.IsNullOrEmpty(response.Value))
            {
                return AssessmentAction.RemediationNeededValueNotSet;
            }
            // The list holds upper-case names, so the item name is upper-cased first. For secrets
            // the device reports a marker string, never the real value, so the policy value is
            // never compared here.
            if (Strings.SecretConfigs.Contains(response.Name.ToUpperInvariant()))
            {
                // Markers are compared ignoring case, so "not_set" also matches.
                if(UnknownTypeHandler.AreEqual(response.Value.ToString(), Strings.NotSet))
                {
                    return AssessmentAction.RemediationNeededValueNotSet;
                }
                if(UnknownTypeHandler.AreEqual(response.Value.ToString(), Strings.SetNoMatch) ||
                    UnknownTypeHandler.AreEqual(response.Value.ToString(),Strings.SetUnknownMatch))
                {
                    return AssessmentAction.RemediationNeededSecretsDoNotMatch;
                }
                // Any other marker, for example SET or SET_MATCH, is treated as matching.
                return AssessmentAction.RemediationNotNeededValuesMatch;
            }
            // Dates are compared as DateTime values; everything else is compared by exact ordinal
            // text.
            if (UnknownTypeHandler.AreEqual(response.Value, value))
            {
                return AssessmentAction.RemediationNotNeededValuesMatch;
            }
            if (!UnknownTypeHandler.AreEqual(response.Value, value))
            {
                return AssessmentAction.RemediationNeededValuesDoNotMatch;
            }
            return AssessmentAction.UnknownAssessmentAction;
        }

        /// <summary>
        /// Adds one ResultDetails entry keyed by the action name. Expected and actual values are
        /// attached only for a plain mismatch when complexCheck is false. Failed dependant names
        /// are attached only for dependent failures.
        /// </summary>
        internal static void SetAssessmentState(this ConfigItemResponse response, object request, List<string> dependantErrors, bool complexCheck)
        {
            AssessmentAction theAction = response.GetAssessmentAction(request, dependantErrors);
            
            var additionalData = new List<string>();
            if (theAction == AssessmentAction.RemediationNeededValuesDoNotMatch && !complexCheck)
            {
                additionalData.Add(string.Format(CultureInfo.InvariantCulture, "ExpectedValue={0}", UnknownTypeHandler.GetString(request)));
                additionalData.Add(string.Format(CultureInfo.InvariantCulture, "ActualValue={0}", UnknownTypeHandler.GetString(response.Value)));
            }
            else if (theAction == AssessmentAction.UnknownAssessmentAction)
            {
                // Marks the item as failed so later steps do not read it as successful.
                response.State.Result = IXVEVO.Fms.Common.Plugins.ConfigItemResultStatus.ApplicationResultFailure.ToString();
            }
            else if (theAction == AssessmentAction.RemediationUnavailableDependentFailures)
            {
                // dependantErrors is non-null here, because this action is only returned for a
                // non-empty list.
                additionalData.AddRange(dependantErrors);
            }
            response.State.ResultDetails.Add(new KeyValuePair<string, List<string>>(theAction.ToString(), additionalData));
        }

        /// <summary>
        /// For a successful set whose reason is "Snapped", keeps only the last two of three
        /// comma-separated SnapDetails fields. For example "a,b,c" becomes ["b","c"]. Any other
        /// field count is left unchanged.
        /// </summary>
        internal static void SetSnappedRemediationState(this ConfigItemResponse response)
        {
            List<string> details;
            if (response.State.Result == "Success" && response.State.Reason == "Snapped" &&
                response.Operation == DeviceItemOperation.Set && 
                response.State.ResultDetails.TryGetValue("SnapDetails", out details))
            {
                // Only the first detail string is examined.
                var snapDetails = details[0].Split(new char[] { ',' });
                if (snapDetails.Length == 3)
                {
                    // The old entry is removed before the new one is added, so the key appears
                    // only once.
                    response.State.ResultDetails.Remove("SnapDetails");
                    var filteredSnapDetails = new List<string>();
                    filteredSnapDetails.Add(snapDetails[1]);
                    filteredSnapDetails.Add(snapDetails[2]);
                    var kvp = new KeyValuePair<string, List<string>>("SnapDetails", filteredSnapDetails);
                    response.State.ResultDetails.Add(kvp);
                }
            }
        }

        /// <summary>
        /// Maps the response to a ComplianceStatus name. Get operations compare the value with the
        /// request, and Set operations report the outcome of the write.
        /// </summary>
        internal static string AssessComplianceStatus(this ConfigItemResponse response, ConfigItem request, bool isGetOnly, bool isSetOnly)
        {
            var configItemResultStatus = response.State.ConfigItemResultStatus();
            if (response.Operation == DeviceItemOperation.Get)
            {
                // In get-only mode no remediation will follow, so a mismatch or failure becomes
                // RemediationNotPerformed instead of AssessmentFailure.
                if (isGetOnly)
                {
                    // Secret items report a marker instead of the value, so SET_MATCH or SET
                    // counts as compliant.
                    if (configItemResultStatus == IXVEVO.Fms.Common.Plugins.ConfigItemResultStatus.DeviceExecutionSucceeded &&
                        response.Value != null && Strings.SecretConfigs.Contains(response.Name.ToUpperInvariant()) &&
                        (UnknownTypeHandler.AreEqual(response.Value.ToString(), Strings.SetMatch) ||
                         UnknownTypeHandler.AreEqual(response.Value.ToString(), Strings.Set)))
                    {
                        return ComplianceStatus.Compliant.ToString();
                    }
                    if (configItemResultStatus == IXVEVO.Fms.Common.Plugins.ConfigItemResultStatus.DeviceExecutionSucceeded &&
                        UnknownTypeHandler.AreEqual(response.Value, request.Value))
                    {
                        return ComplianceStatus.Compliant.ToString();
                    }
                    return ComplianceStatus.RemediationNotPerformed.ToString();
                }
                // Not assessed and not needed items count as compliant whatever their value is.
                if (configItemResultStatus == IXVEVO.Fms.Common.Plugins.ConfigItemResultStatus.ApplicationResultSucceededWithNotAssessed ||
                    configItemResultStatus == IXVEVO.Fms.Common.Plugins.ConfigItemResultStatus.ApplicationResultSucceededWithNotNeeded)
                {
                    return ComplianceStatus.Compliant.ToString();
                }

                if (Strings.SecretConfigs.Contains(response.Name.ToUpperInvariant()))
                {
                    // A secret item is compliant when the device reports SET_MATCH or SET,
                    // compared ignoring case.
                    if (UnknownTypeHandler.AreEqual(response.Value.ToString(), Strings.SetMatch) ||
                        UnknownTypeHandler.AreEqual(response.Value.ToString(), Strings.Set))
                    {
                        return ComplianceStatus.Compliant.ToString();
                    }
                }
                if (configItemResultStatus == IXVEVO.Fms.Common.Plugins.ConfigItemResultStatus.DeviceExecutionSucceeded &&
                     UnknownTypeHandler.AreEqual(response.Value, request.Value))
                {
                    return ComplianceStatus.Compliant.ToString();
                }

                return ComplianceStatus.AssessmentFailure.ToString();
            }

            if (response.Operation == DeviceItemOperation.Set)
            {
                if (configItemResultStatus == IXVEVO.Fms.Common.Plugins.ConfigItemResultStatus.DeviceExecutionSucceeded)
                {
                    // just because remediation succeeded does not mean the device is compliant.
                    if (isSetOnly)
                    {
                        // A set-only run never re-reads the value, so compliance cannot be
                        // confirmed.
                        return ComplianceStatus.AssessmentNotPerformed.ToString();
                    }
                    return ComplianceStatus.Remediated.ToString();
                }
                return ComplianceStatus.RemediationFailure.ToString();
            }
            // Reached for any operation other than Get or Set.
            var msg = string.Format(CultureInfo.InvariantCulture, "Unhandled Enumeration for {0}", "DeviceItemOperation");
            Tracer.ErrorMsg(msg);
            return ComplianceStatus.InvalidApplicationState.ToString();
        }

        /// <summary>
        /// Parses State.Result into the enum and falls back to ApplicationResultFailure when it
        /// cannot.
        /// </summary>
        private static ConfigItemResultStatus ConfigItemResultStatus(this State state)
        {
            var value = state.Result.TryParse<ConfigItemResultStatus>();
            if (value.HasValue)
            {
                return value.Value;
            }
            var msg = string.Format(CultureInfo.InvariantCulture, "Could not convert {0} to a ConfigItemResultStatus", state.Result);
            Tracer.ErrorMsg(msg);
            return IXVEVO.Fms.Common.Plugins.ConfigItemResultStatus.ApplicationResultFailure;
        }
    }
}
