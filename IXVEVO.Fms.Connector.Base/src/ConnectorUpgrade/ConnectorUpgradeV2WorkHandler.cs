/*
 * Handles a request to upgrade the connector to a newer installer. HandleAsync reads the installed
 * version from the config file and runs ValidateRequestData, whose last check claims the shared
 * upgrading flag through IConnectorStateQuery. Only on the InProgress result does it download the
 * installer, check its digital signature, fill the {temp} placeholder in its arguments, persist
 * the upgrade identifiers to the config file and start the upgrade. Every outcome, exceptions
 * included, becomes an OperationResult string; the finally block releases the flag and clears the
 * persisted items unless the upgrade started, then posts the response.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base.ConnectorUpgrade;
using System;
using System.IO;
using System.Linq;

namespace IXVEVO.Fms.Connector.Base.ConnectorUpgrade
{
    // *RequestHandler ****************************************************
    public class ConnectorUpgradeV2WorkHandler : WorkHandler<ConnectorUpgradeV2Request, ConnectorUpgradeV2Response>
    {
        private readonly IConnectorUpgradeV2Utility connectorUpgradeUtility;
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(ConnectorUpgradeV2WorkHandler));
        private readonly IFileSignatureValidator fileSignatureValidator;
        private readonly IConfigFile configFile;
        private readonly IConnectorStateQuery connectorStateQuery;
        private readonly IFmsJsonClient fmsJsonClient;
        private readonly ICloudProxyData proxyData;

        /// <summary>
        /// Every dependency is checked for null here, so the rest of the class uses them without
        /// further checks.
        /// </summary>
        public ConnectorUpgradeV2WorkHandler(IWorkResultResponder responder, IConnectorUpgradeV2Utility connectorUpgradeUtility, IFileSignatureValidator fileSignatureValidator, IConfigFile configFile, IConnectorStateQuery connectorStateQuery, ICloudProxyData proxyData, IFmsJsonClient fmsJsonClient)
            : base(responder)
        {
            Guard.ArgumentNotNull(responder, "responder");
            Guard.ArgumentNotNull(connectorUpgradeUtility, "connectorUpgradeUtility");
            Guard.ArgumentNotNull(fileSignatureValidator, "fileSignatureValidator");
            Guard.ArgumentNotNull(configFile, "configFile");
            Guard.ArgumentNotNull(connectorStateQuery, "connectorStateQuery");
            Guard.ArgumentNotNull(fmsJsonClient, "fmsJsonClient");
            Guard.ArgumentNotNull(proxyData, "proxyData");

            this.connectorUpgradeUtility = connectorUpgradeUtility;
            this.fileSignatureValidator = fileSignatureValidator;
            this.configFile = configFile;
            this.connectorStateQuery = connectorStateQuery;
            this.fmsJsonClient = fmsJsonClient;
            this.proxyData = proxyData;
        }

        public override WorkType WorkType
        {
            get { return WorkType.ConnectorUpgradeV2; }
        }
        // ---------------------------------------------------------
        protected override async Task HandleAsync(IDictionary<string, string> correlationData, ConnectorUpgradeV2Request request, CancellationToken cancelToken)
        {
            ConnectorUpgradeV2WorkHandler.tracer.InfoMsg("ConnectorUpgradeV2WorkHandler - Enter");
            ConnectorUpgradeV2Response response = null;

            string originalVersion = string.Empty;
            // Set only after validation succeeds; it decides whether the finally block may release
            // the upgrading flag, so a refused request never clears state held by another upgrade
            // in progress.
            bool upgradeClaimed = false;
            try
            {
                // Empty correlation data gives MissingCorrelationData at once; because response is
                // then non-null, validation and download are skipped and the finally block posts
                // that result.
                if (correlationData == null || correlationData.Count == 0)
                {
                    ConnectorUpgradeV2WorkHandler.tracer.ErrorMsg("CorrelationData missing");
                    response = new ConnectorUpgradeV2Response
                    {
                        OperationResult = "MissingCorrelationData",
                    };
                }

                // Read before validation so the same value can be checked against the target,
                // persisted as UpgradeOriginalVersion and reported as FinalVersion when no upgrade
                // starts.
                originalVersion = this.configFile.GetConfigItem("InstallerVersion", string.Empty);
                correlationData.Add("OriginalVersion", originalVersion);
                tracer.InfoMsg("ConnectorUpgradeV2WorkHandler: originalJAMVersion:{0}", originalVersion);
                if (response == null)
                {
                    response = await ValidateRequestData(request, correlationData, originalVersion);

                    // InProgress means validation passed and the upgrading flag is now set; every
                    // other result leaves the flag untouched.
                    if (response.OperationResult == "InProgress")
                    {
                        upgradeClaimed = true;
                        tracer.InfoMsg("ConnectorUpgradeV2WorkHandler: Downloading connector bits from installerLocation={0}", request.InstallerLocation);
                        // A null or empty path is treated as a failed download and reported as
                        // ConnectorDownloadFailure.
                        var installerFile = await this.connectorUpgradeUtility.DownloadInstallerToDiskAsync(request.InstallerLocation);
                        if (!string.IsNullOrEmpty(installerFile))
                        {
                            var status = this.fileSignatureValidator.ValidateFileDigitalSignature(installerFile);
                            // Only ValidCertificate lets the upgrade go on; any other
                            // CertificateValidationStatus deletes the file and reports
                            // InvalidCertificate with the status name.
                            if (status == CertificateValidationStatus.ValidCertificate)
                            {
                                tracer.InfoMsg("ConnectorUpgradeV2WorkHandler: valid digital signature for file:{0}", installerFile);
                                
                                var tempFolder = Path.GetDirectoryName(installerFile);
                                
                                // From here the request carries the local installer path instead
                                // of the download location, so StartConnectorUpgradeAsync, and
                                // CleanTaskSchedulerAsync if a conflict follows, receive the
                                // downloaded file.
                                request.InstallerLocation = installerFile;
                                var originalArgs = request.InstallerArguments;
                                // Every {temp} in the arguments becomes the download's folder,
                                // e.g. file C:\Temp\abc\setup.exe with arguments /log
                                // {temp}\install.log gives /log C:\Temp\abc\install.log.
                                string installerArgs = request.InstallerArguments.Replace("{temp}", tempFolder);
                                tracer.InfoMsg("ConnectorUpgradeV2WorkHandler: originalArgs:{0}, finalArgs:{1}", originalArgs, installerArgs);
                                request.InstallerArguments = installerArgs;
                                // The CorrelationId, ConnectorOperationId and TargetVersion keys
                                // read here were all shown present by ValidateRequestData, so
                                // these lookups cannot miss.
                                request.CorrelationId = correlationData[CorrelationIdKey];
                                tracer.InfoMsg("ConnectorUpgradeV2WorkHandler: request.CorrelationId:{0}", request.CorrelationId);

                                // The upgrade identifiers are written before the upgrade starts;
                                // the finally block sets them back to null on any result except
                                // ConnectorUpgradeStarted, and UpgradeDescriptor is written only
                                // when the correlation data holds a Descriptor.
                                configFile.SetConfigItem("UpgradeCorrelationId", correlationData[CorrelationIdKey]);
                                configFile.SetConfigItem("UpgradeConnectorOperationId", correlationData[ConnectorOperationIdKey]);
                                configFile.SetConfigItem("UpgradeTargetVersion", correlationData["TargetVersion"]);
                                configFile.SetConfigItem("UpgradeOriginalVersion", originalVersion);
                                if (correlationData.ContainsKey("Descriptor"))
                                {
                                    configFile.SetConfigItem("UpgradeDescriptor", correlationData["Descriptor"]);
                                }


                                tracer.InfoMsg("ConnectorUpgradeV2WorkHandler: starting connector upgrade");
                                await this.connectorUpgradeUtility.StartConnectorUpgradeAsync(request);
                                response.OperationResult = "ConnectorUpgradeStarted";
                            }
                            else
                            {
                                File.Delete(installerFile); // Encountered certificate issues, no need to keep connector bits
                                tracer.ErrorMsg("ConnectorUpgradeV2WorkHandler: Connector has an invalid certificate status:{0}", status);
                                response.OperationResult = "InvalidCertificate";
                                // Details name the rejected status and the path of the file just
                                // deleted.
                                response.Details = new ErrorDetails();
                                response.Details.Parameters.Add("CertificateStatus", status.ToString());
                                response.Details.Parameters.Add("TempInstallerLocationPath", installerFile);
                            }
                        }
                        else
                        {
                            // Details keep both the requested location and the null or empty path
                            // the download returned.
                            tracer.ErrorMsg("ConnectorUpgradeV2WorkHandler: Connector bits were not downloaded");
                            response.OperationResult = "ConnectorDownloadFailure";
                            response.Details = new ErrorDetails();
                            response.Details.Parameters.Add("RequestInstallerLocation", request.InstallerLocation);
                            response.Details.Parameters.Add("TempInstallerLocationPath", installerFile);
                        }
                    }
                }
            }
            catch (HttpRequestException e)
            {
                // A conflict is recognised only by the status text inside the exception message;
                // any other HTTP failure goes to the else branch and reports
                // ConnectorUpgradeNotStarted.
                if (e.Message.Contains("409 (Conflict)"))
                {
                    tracer.InfoMsg("ConnectorUpgradeV2WorkHandler: Failed to schedule upgrade in scheduler due to corruption in task scheduler. Attempting to clean up task scheduler.");
                    try
                    {
                        // When cleanup succeeds, the upgrade was scheduled again by the cleanup,
                        // so it counts as started and the finally block keeps the state.
                        await connectorUpgradeUtility.CleanTaskSchedulerAsync(request);
                        response.OperationResult = "ConnectorUpgradeStarted";
                    }
                    catch(Exception et)
                    {
                        // The inner exception is logged when present, else the exception itself,
                        // and the response is replaced as a whole so no earlier partial result
                        // survives.
                        tracer.ErrorMsg("ConnectorUpgradeV2WorkHandler: Exception encountered while attempting to upgrade connector.", et.InnerException ?? et);
                        response = new ConnectorUpgradeV2Response
                        {
                            OperationResult = "ConnectorUpgradeNotStarted",
                            Details = new ErrorDetails
                            {
                                Exception = et.ToString(),
                                InnerException = et.InnerException == null ? null : et.InnerException.ToString(),
                                StackTrace = et.StackTrace
                            }
                        };
                    }
                }
                else
                {
                    tracer.ErrorMsg("ConnectorUpgradeV2WorkHandler: Exception encountered while attempting to upgrade connector.", e.InnerException ?? e);
                    response = new ConnectorUpgradeV2Response
                    {
                        OperationResult = "ConnectorUpgradeNotStarted",
                        Details = new ErrorDetails
                        {
                            Exception = e.ToString(),
                            InnerException = e.InnerException == null ? null : e.InnerException.ToString(),
                            StackTrace = e.StackTrace
                        }
                    };
                }
            }
            catch (Exception e)
            {
                tracer.ErrorMsg("ConnectorUpgradeV2WorkHandler: Exception encountered while attempting to upgrade connector.", e.InnerException ?? e);
                response = new ConnectorUpgradeV2Response
                {
                    OperationResult = "ConnectorUpgradeNotStarted",
                    Details = new ErrorDetails
                    {
                        Exception = e.ToString(),
                        InnerException = e.InnerException == null ? null : e.InnerException.ToString(),
                        StackTrace = e.StackTrace
                    }
                };
            }
            finally
            {
                // The null-conditional read lets a null response be logged and then count as not
                // started in the check below.
                tracer.InfoMsg("ConnectorUpgradeV2WorkHandler: posting response, operationResult:{0}", response?.OperationResult);
                
                // Any result except a started upgrade, when this request claimed the busy flag,
                // resets the flag and wipes the persisted upgrade items, so a later request is not
                // refused as already upgrading.
                if (response?.OperationResult != "ConnectorUpgradeStarted")
                {
                    // With no upgrade started, the final version reported is the version read at
                    // the start.
                    correlationData.Add("FinalVersion", originalVersion);
                    if (upgradeClaimed)
                    {
                        connectorStateQuery.IsUpgradingConnector = false;
                        configFile.SetConfigItem("UpgradeConnectorOperationId", null);
                        configFile.SetConfigItem("UpgradeCorrelationId", null);
                        configFile.SetConfigItem("UpgradeOriginalVersion", null);
                        configFile.SetConfigItem("UpgradeTargetVersion", null);
                        configFile.SetConfigItem("UpgradeDescriptor", null);
                    }
                }

                // A Descriptor in the correlation data selects the PostResult overload that takes
                // it; otherwise the plain overload is used.
                if (correlationData.ContainsKey("Descriptor"))
                {
                    // POST back a result
                    PostResult(correlationData["Descriptor"], correlationData, response);
                }
                else
                {
                    PostResult(correlationData, response);
                }
                ConnectorUpgradeV2WorkHandler.tracer.InfoMsg("ConnectorUpgradeV2WorkHandler: Exit");
            }
        }
        // ---------------------------------------------------------
        private const string CorrelationIdKey = "CorrelationId";
        /// <summary>
        /// Keys ValidateRequestData requires in the correlation data; HandleAsync indexes them
        /// directly once validation passes.
        /// </summary>
        private const string ConnectorOperationIdKey = "ConnectorOperationId";
        private const string TargetVersionKey = "TargetVersion";

        /// <summary>
        /// Runs the checks in order and returns the first failure's OperationResult, so a request
        /// missing both CorrelationId and TargetVersion reports MissingCorrelationId. The upgrading
        /// flag is tried last, only after every other check passed. Every branch overwrites the
        /// initial Failed result.
        /// </summary>
        private async Task<ConnectorUpgradeV2Response> ValidateRequestData(ConnectorUpgradeV2Request request, IDictionary<string, string> correlationData, string originalVersion )
        {
            // Validate Request Data
            tracer.InfoMsg("ValidateRequestData for ConnectorUpgradeV2: entered");
            ConnectorUpgradeV2Response response = new ConnectorUpgradeV2Response
            {
                OperationResult = "Failed",
                Details = null
            };

            // Validate connector upgrade request
            if (request == null)
            {
                tracer.ErrorMsg("Request missing");
                response.OperationResult = "MissingRequest";
            }
            else if (!correlationData.ContainsKey(CorrelationIdKey))
            {
                tracer.ErrorMsg("CorrelationData missing CorrelationId");
                response.OperationResult = "MissingCorrelationId";
            }
            else if (!correlationData.ContainsKey(ConnectorOperationIdKey))
            {
                tracer.ErrorMsg("CorrelationData missing ConnectorOperationId");
                response.OperationResult = "MissingConnectorOperationId";
            }
            else if (!correlationData.ContainsKey(TargetVersionKey))
            {
                tracer.ErrorMsg("CorrelationData missing TargetVersion");
                response.OperationResult = "MissingTargetVersion";
            }
            else if (string.IsNullOrEmpty(request.InstallerArguments))
            {
                tracer.ErrorMsg("Installer arguments are null or empty");
                response.OperationResult = "InstallerArgumentsNotProvided";
            }
            else if (string.IsNullOrEmpty(request.InstallerLocation))
            {
                tracer.ErrorMsg("Installer location is null or empty");
                response.OperationResult = "InstallerLocationNotProvided";
            }
            else if (string.IsNullOrEmpty(originalVersion) || GetBuildFromVersion(originalVersion) == 0)
            {
                tracer.ErrorMsg("Invalid or missing originalVersion");
                response.OperationResult = "InvalidOrMissingOriginalVersion";
            }
            else if (!correlationData.TryGetValue("TargetVersion", out var targetVersion)
                || GetBuildFromVersion(targetVersion) == 0)
            {
                tracer.ErrorMsg("Invalid or missing targetVersion");
                response.OperationResult = "InvalidOrMissingTargetVersion";
            }
            else if ((await this.IsDowngradeOrSameVersion(originalVersion, targetVersion)))
            {
                tracer.ErrorMsg("Downgrade or sidegrade not supported, currentVersion={0}, targetVersion={1}", originalVersion, targetVersion);
                response.OperationResult = "DowngradeOrSidegradeNotSupported";
            }
            else if (!this.connectorStateQuery.TrySetIsUpgradingConnector())
            {
                if (this.connectorStateQuery.IsUpgradingConnector)
                {
                    tracer.ErrorMsg("Connector already upgrading");
                    response.OperationResult = "ConnectorAlreadyUpgrading";
                }
                else if (this.connectorStateQuery.IsRestartingConnector)
                {
                    tracer.ErrorMsg("Connector restarting");
                    response.OperationResult = "ConnectorRestarting";
                }
                else
                {
                    tracer.InfoMsg("Firmware upgrade in progress");
                    response.OperationResult = "ConnectorBusyUpgradingFirmware";
                }
            }
            else
            {
                response.OperationResult = "InProgress";
                tracer.InfoMsg("ValidateRequestData for ConnectorUpgradeV2: valid request");
            }

            return response;
        }
        /// <summary>
        /// Check if upgrade is downgrade or sidegrade. Report sidegrade via PUT /Proxies/CloudProxyInformation.
        /// </summary>
        /// <returns>true if downgrade or sidegrade</returns>
        private async Task<bool> IsDowngradeOrSameVersion(string originalVersion, string targetVersion)
        {
            // Only the third version part is compared: 1.0.120 to 1.0.118 is a downgrade, 1.0.120
            // to 1.0.120 a sidegrade, and 1.0.120 to 1.0.121 neither.
            var originalBuild = GetBuildFromVersion(originalVersion);
            var targetBuild = GetBuildFromVersion(targetVersion);
            if(originalBuild > targetBuild)
            {
                return true;
            }
            if(originalBuild == targetBuild)
            {
                // The sidegrade is reported by setting UpdateReason on the identification data's
                // CloudProxyInformation and sending it with PUT; the method returns true whatever
                // status that PUT yields.
                var info = this.proxyData.CloudProxyIdentificationData.CloudProxyInformation;
                info.UpdateReason = "SidegradeUpdate";
                await this.UpdateServerCloudProxyInfo(info);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the third dot-separated part as an integer, e.g. 3.1.457 gives 457; two or four
        /// parts, a non-numeric third part, or a null version (caught as the NullReferenceException
        /// from Split) all give 0.
        /// </summary>
        private static int GetBuildFromVersion(string version)
        {
            int result = 0;
            try
            {
                var versionElements = version.Split(new[] { '.' }).ToList();
                if (versionElements.Count == 3)
                {
                    if (!int.TryParse(versionElements[2], out result))
                    {
                        tracer.ErrorMsg("GetBuildFromVersion could not parse version={0}", version);
                    }
                }
            }
            catch (NullReferenceException)
            {
                tracer.ErrorMsg("GetBuildFromVersion exceptioned for version={0}", version);
            }
            return result;
        }
        /// <summary>
        /// Only 204 NoContent counts as success; any other status is logged and returned, and a
        /// null response is returned as InternalServerError.
        /// </summary>
        private async Task<HttpStatusCode> UpdateServerCloudProxyInfo(CloudProxyInformation information)
        {
            var resp = await this.fmsJsonClient.PutAsync("/ProxyAPI/Proxies/CloudProxyInformation", information);
            if (resp != null && resp.StatusCode == HttpStatusCode.NoContent)
            {
                return resp.StatusCode;
            }
            tracer.ErrorMsg("CloudProxyInformationUpdate failed: " + resp?.StatusCode);
            return resp?.StatusCode ?? HttpStatusCode.InternalServerError;
        }
    }
}
