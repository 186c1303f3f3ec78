/*
 * Runs one assess-and-remediate exchange for a single device. It derives the read request, turns
 * the device's assessment answer into a set request, and merges both answers into the reply. The
 * handler sets AssessemtRequest first and then calls GetAssessmentDeviceRequest. It stores the
 * device's answer in AssessmentResult, calls BuildRemediationRequest, stores RemediationResult,
 * and finally calls BuildAssessAndRemediationResponse. GetOnlyConfigItems, SetOnlyConfigItems and
 * AssessAndRemediateConfigItemMap on the request decide which items are read, which are written,
 * and which item is written in place of another. Request and response items are matched by Name
 * throughout, and the first match wins.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Api.Proxy.AssessAndRemediate;
using IXVEVO.Fms.Common.Diagnostic;

namespace IXVEVO.Fms.Connector.Ext.AssessAndRemediate
{
    /// <summary>
    /// Represents and entity performing assessment and remediation
    /// </summary>
    class AssessAndRemediateEntity
    {
        /// <summary>
        /// Logs assessment items that have no request item of the same name.
        /// </summary>
        private readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(AssessAndRemediateEntity));
        public ARResponse Response { get; set; }
        public ARDeviceRequest AssessemtRequest { get; set; }
        public DeviceResponse AssessmentResult { get; set; }
        public DeviceRequest RemediationRequest { get; set; }
        public DeviceResponse RemediationResult { get; set; }

        private IEnumerable<string> RemediationList { get; set; }

        /// <summary>
        /// True only when the last BuildRemediationRequest produced at least one item; the handler
        /// skips the second device call otherwise.
        /// </summary>
        public bool HasRemediationRequestConfigItems
        {
            get
            {
                if (RemediationRequest != null && RemediationRequest.ConfigItems != null && RemediationRequest.ConfigItems.Count() > 0)
                { return true; }
                return false;
            }
        }
        public bool MissingAssessmentResult { get { return AssessmentResult == null; } }
        public bool MissingRemediationResult { get { return RemediationResult == null; } }
        /// <summary>
        /// Builds the set request from the assessment results (none when every item is set-only)
        /// and AssessemtRequest.
        /// </summary>
        public DeviceRequest BuildRemediationRequest()
        {
            // newConfigs collects the items to set; dependencyConfigs collects names of dependents
            // of those items, which are added after the main loop.
            var newConfigs = new List<ConfigItem>();
            var dependencyConfigs = new List<string>();
            // A new request is created on each build, so HasRemediationRequestConfigItems reflects
            // only this build. It carries the same device identifier as the assessment.
            RemediationRequest = new DeviceRequest()
            {
                DeviceIdentifier = AssessemtRequest.DeviceIdentifier
            };

            // With no assessment result the loop runs zero times, so only set-only items can reach
            // the request.
            foreach (var responseConfig in AssessmentResult?.ConfigItems ?? Enumerable.Empty<ConfigItemResponse>())
            {
                // A reported item with no request item of the same name is logged and skipped, and
                // its assessment state is never set.
                var requestConfig = AssessemtRequest.ConfigItems.FirstOrDefault(c => c.Name == responseConfig.Name);
                bool isBool = false;

                if (requestConfig == null)
                {
                    var devId = AssessemtRequest.DeviceIdentifier.DeviceIdentity.DeviceId.Value.ToString(
                        CultureInfo.InvariantCulture);

                    var msg = string.Format(CultureInfo.InvariantCulture, "Could not find matching request configuration for device id {0} and config item {1}", devId, responseConfig.Name);
                    Tracer.ErrorMsg(msg);
                    continue;
                }

                // The item type string is compared with the ToggleSwitch enum name, and the
                // outcome is passed as isBool to SetAssessmentState.
                if (requestConfig.ConfigItemType != null)
                { if (requestConfig.ConfigItemType.Equals(ConfigItemType.ToggleSwitch.ToString())) { isBool = true; } }

                // The request item's dependent list is overwritten with the subset the assessment
                // reports as supported. The error check and the later dependency expansion both
                // use this narrowed list.
                requestConfig.DependentConfigItems = AssessmentResult.DependantsSupported(requestConfig.DependentConfigItems);
                var errorDependencies = AssessmentResult.DependantsWithErrors(requestConfig.DependentConfigItems);

                // assessment state always needs to be calculated so it can be reported
                responseConfig.SetAssessmentState(requestConfig.Value, errorDependencies, isBool);

                // ProceedWithRemediatiton decides from the requested value and the failing
                // dependents whether this item needs setting at all.
                if (responseConfig.ProceedWithRemediatiton(requestConfig.Value, errorDependencies))
                {
                    ARConfigItem c = null;

                    // When the item's name is a map key, the item named by the mapped value is set
                    // instead. For example, with map {"A":"B"}, a drifted A adds B's request item.
                    // If no request item is named B, nothing is added.
                    if (AssessemtRequest.AssessAndRemediateConfigItemMap != null && AssessemtRequest.AssessAndRemediateConfigItemMap.ContainsKey(requestConfig.Name))
                    {
                        c = AssessemtRequest.ConfigItems.FirstOrDefault(i => i.Name == AssessemtRequest.AssessAndRemediateConfigItemMap[requestConfig.Name]);
                    }
                    else if (AssessemtRequest.GetOnlyConfigItems == null || !AssessemtRequest.GetOnlyConfigItems.Contains(requestConfig.Name))
                    {
                        // remediation type is flagged or get and set are unspecified, remediation for appropriate config items                            
                        c = requestConfig;
                    }

                    // c will be null if remediation type is set only and this config was not specified for set only remediation or was assigned to another config item
                    if (c != null)
                    {
                        // Dependents are taken from c, the item actually set, which may be the
                        // mapped item rather than the assessed one.
                        newConfigs.Add(c.ToRemediateConfigItem());
                        // add the dependent items to dependentConfigs list if the c has dependency
                        if (c.DependentConfigItems != null &&
                            c.DependentConfigItems.Count() > 0)
                        {
                            dependencyConfigs.AddRange(c.DependentConfigItems);
                        }
                    }
                }
            }

            // Dependents already being set are dropped. The list is materialized before anything
            // is added, so a dependent named by two set items is added once for each mention.
            IEnumerable<string> remediatableDependencies = dependencyConfigs
                .Where(name => !newConfigs.Select(s => s.Name).Contains(name));
            
            foreach (var name in remediatableDependencies.ToList())
            {
                // Dependent names with no request item of that name are silently dropped.
                ARConfigItem c = AssessemtRequest.ConfigItems.FirstOrDefault(i => i.Name == name);
                if (c != null)
                {
                    newConfigs.Add(c.ToRemediateConfigItem());
                }
            }
            
            // remediation type is set only, remediation for appropriate config items
            if (AssessemtRequest.SetOnlyConfigItems != null && AssessemtRequest.SetOnlyConfigItems.Count() > 0)
            {
                // Set-only items are added unless already present or unless they are a map value.
                // A set-only B mapped from A is therefore set only when A drifts.
                foreach (ARConfigItem i in AssessemtRequest.ConfigItems
                    .Where(i => AssessemtRequest.SetOnlyConfigItems.Contains(i.Name) &&
                    !newConfigs.Select(j => j.Name).Contains(i.Name) &&
                    (AssessemtRequest.AssessAndRemediateConfigItemMap == null || !AssessemtRequest.AssessAndRemediateConfigItemMap.ContainsValue(i.Name))))
                {
                    newConfigs.Add(i.ToRemediateConfigItem());
                }
            }

            // Items appear in order: drifted items, then their dependents, then the remaining
            // set-only items.
            RemediationRequest.ConfigItems = newConfigs;
            return RemediationRequest;
        }

        /// <summary>
        /// Merges the assessment and remediation results into one entry per requested config item
        /// that the device reported, in request order.
        /// </summary>
        public ARResponse BuildAssessAndRemediationResponse()
        {
            // Check remediation for successfull snaps
            Response = new ARResponse();
            // Device-level state, identifier and metrics come from the remediation result when one
            // exists, else from the assessment.
            var arDeviceResponse = CreateRemediationResponse();
            if (RemediationResult != null && RemediationResult.ConfigItems != null)
            {
                // Each remediation item is updated by SetSnappedRemediationState before its State
                // is copied into the reply below.
                foreach (var configItem in RemediationResult.ConfigItems)
                {
                    configItem.SetSnappedRemediationState();
                }
            }

            var arConfigItemResponse = new List<ARConfigItemResponse>();

            // One reply entry at most per request item, in request order.
            foreach (var requestConfig in AssessemtRequest.ConfigItems)
            {
                bool getOnly;
                bool setOnly;
                bool remediationErrors;
                bool includeAssessment;
                ConfigItemResponse responseConfig;
                ConfigItemResponse assessConfig = null;
                // An item listed as both get-only and set-only is handled as get-only, because
                // that test comes first.
                getOnly = AssessemtRequest.GetOnlyConfigItems != null &&
                          AssessemtRequest.GetOnlyConfigItems.Contains(requestConfig.Name);
                setOnly = AssessemtRequest.SetOnlyConfigItems != null &&
                          AssessemtRequest.SetOnlyConfigItems.Contains(requestConfig.Name);
                includeAssessment = true;
                remediationErrors = false;

                if (getOnly)
                {
                    responseConfig = AssessmentResult.ConfigItems.FirstOrDefault(c => c.Name == requestConfig.Name);
                    assessConfig = responseConfig;
                }
                else if (setOnly)
                {
                    // Set-only items have no assessment, so AssessmentState and PreviousValue stay
                    // null. An item that was not set produces no entry.
                    includeAssessment = false;
                    responseConfig = (RemediationResult != null && RemediationResult.ConfigItems != null)
                        ? RemediationResult.ConfigItems.FirstOrDefault(c => c.Name == requestConfig.Name)
                        : null;
                    if (responseConfig == null)
                    {
                        continue;
                    }
                }
                else
                {
                    // When remediation ran, the remediation entry is preferred and the assessment
                    // entry is the fallback. The flag records that the remediation entry was used,
                    // so RemediationState and PreviousValue are filled.
                    if (RemediationResult != null)
                    {
                        assessConfig = AssessmentResult.ConfigItems.FirstOrDefault(c => c.Name == requestConfig.Name);
                        responseConfig = RemediationResult.ConfigItems.FirstOrDefault(i => i.Name == requestConfig.Name);

                        if (responseConfig == null)
                        {
                            responseConfig = assessConfig;
                        }
                        else
                        {
                            remediationErrors = true;
                        }
                    }
                    else
                    {
                        responseConfig = AssessmentResult.ConfigItems.FirstOrDefault(c => c.Name == requestConfig.Name);
                        assessConfig = responseConfig;
                    }
                }

                // An item the device left out of its results is left out here as well, as a
                // set-only item that was not set is.
                if (responseConfig == null)
                {
                    continue;
                }

                // For example, if an item assessed at 5 is set to 10, Value is 10 and
                // PreviousValue is 5. AssessmentState then comes from the assessment entry and
                // RemediationState from the remediation entry.
                ARConfigItemResponse arcfgResponseItem = new ARConfigItemResponse()
                {
                    Name = responseConfig.Name,
                    Diagnostic = responseConfig.Diagnostic,
                    State = responseConfig.State,
                    Value = responseConfig.Value,
                    ValueType = responseConfig.ValueType,
                    Operation = responseConfig.Operation,
                    ComplianceDetails = new ComplianceDetails()
                    {
                        AssessmentState = includeAssessment ? assessConfig?.State : null,
                        RemediationState = remediationErrors ? responseConfig.State : null,
                        ComplianceStatus = responseConfig.AssessComplianceStatus(requestConfig, getOnly, setOnly),
                        PreviousValue = (includeAssessment && remediationErrors) ? assessConfig?.Value : null
                    }
                };
                arConfigItemResponse.Add(arcfgResponseItem);
            }

            arDeviceResponse.ConfigItems = arConfigItemResponse;
            Response.DevResponse = arDeviceResponse;

            return Response;
        }

        /// <summary>
        /// Works on a clone, so AssessemtRequest keeps its set-only items for building the set
        /// request later.
        /// </summary>
        public DeviceRequest GetAssessmentDeviceRequest()
        {
            var assessReq = AssessemtRequest.Clone();
            if (AssessemtRequest.SetOnlyConfigItems != null)
            {
                // Only if there are actualy items we need to separate
                if (assessReq.ConfigItems.Count(i => !(AssessemtRequest.SetOnlyConfigItems.Contains(i.Name))) > 0)
                {
                    assessReq.ConfigItems =
                        assessReq.ConfigItems.Where(i => (!AssessemtRequest.SetOnlyConfigItems.Contains(i.Name)));
                }
                else // Set config item selected has no get dependencies so just create an empty list
                {
                    assessReq.ConfigItems = null;
                }
            }
            return assessReq.ToDeviceRequest();
        }

        /// <summary>
        /// Both branches read from whichever result exists, so at least one of the two results must
        /// be non-null.
        /// </summary>
        private ARDeviceResponse CreateRemediationResponse()
        {
            var remediationResult = new ARDeviceResponse()
            {
                State = RemediationResult == null ? AssessmentResult.State : RemediationResult.State,
                DeviceIdentifier = RemediationResult == null ? AssessmentResult.DeviceIdentifier : RemediationResult.DeviceIdentifier,
                PerformanceMetrics = RemediationResult == null ? AssessmentResult.PerformanceMetrics : RemediationResult.PerformanceMetrics
            };

            return remediationResult;
        }
    }
}
