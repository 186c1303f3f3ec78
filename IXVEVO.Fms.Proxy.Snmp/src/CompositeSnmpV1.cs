namespace IXVEVO.Fms.Proxy.Snmp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Http;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.CommunicationLibrary;
    using IXVEVO.Fms.Proxy.Common;

    /// <summary>
    /// Composite SNMP class.
    /// </summary>
    public class CompositeSnmpV1 : CompositeSnmp
    {
        /// <summary>
        /// The instrumentaiton tracer.
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(CompositeSnmpV1));

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeSnmpV1"/> class.
        /// </summary>
        public CompositeSnmpV1()
        {
            Tracer.DebugMsg("Ctor");
        }

        /// <summary>
        /// Gets the response message for v1 getrequest.
        /// </summary>
        /// <param name="auditLog">The audit log.</param>
        /// <param name="content">The input content.</param>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <param name="compositeSnmp">The CL compositeSnmp class.</param>
        /// <returns>
        /// response object
        /// </returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public HttpHandlerResult GetVariableBindingRequestValues(ICloudProxyAuditLogger auditLog, string content, IHttpListenerRequestWrapper httpRequest, ICompositeSnmp compositeSnmp)
        {
            Guard.ArgumentNotNull(auditLog, "auditLog");
            Guard.ArgumentNotNull(compositeSnmp, "compositeSnmp");
            HttpHandlerResult httpHandlerResult = new HttpHandlerResult();

            // Starts as 500 so that any catch below that leaves the status alone still reports a
            // server error.
            httpHandlerResult.StatusCode = HttpStatusCode.InternalServerError;

            CommErrorResponse commErrorResponse = null;
            FmsCommSource fmsCommSource = FmsCommSource.SNMP;

            MultiVariableBindingRequest multilVariableBindingRequest;
            // A false result covers an invalid request; XML that fails to parse throws out of this
            // call instead, before the try block below.
            if (!TryGetMultilVariableBindingRequest(content, httpRequest, out multilVariableBindingRequest))
            {
                auditLog.LogError("CompositeSnmpV1.GetVariableBindingRequestValues", "Invalid request or CanHandle() == false.");
                commErrorResponse = new CommErrorResponse
                    {
                        Error = FmsCommError.InvalidRequest, 
                        Source = FmsCommSource.SNMP, 
                        Details = "Invalid request or CanHandle() == false."
                    };
                
                // This early return sets ResponseBody but not ResponseBytes, unlike the success
                // paths.
                HttpHandlerResult httpHandlerResult2 = new HttpHandlerResult();
                httpHandlerResult2.ResponseBody = commErrorResponse.XmlSerialize();
                httpHandlerResult2.StatusCode = HttpStatusCode.InternalServerError;
                return httpHandlerResult2;
            }

            try
            {
                // Select is lazy, so the OIDs are converted only when the communication library
                // enumerates varBinds.
                var varBinds = new List<VarBindParameter>(multilVariableBindingRequest.VarBindParameters).Select(ConvertToSnmpGetRequest);
                int timeout, retries;
                GetTimeoutAndRetries(httpRequest, out retries, out timeout);
                Tracer.InfoMsg("GetResponses from CommLib. Timeout:" + timeout + "retries: " +  retries);
                // Device address and credentials are built inside the try so that errors they
                // raise go to the catches below.
                var snmpGetResponses = compositeSnmp.GetVariableBindingValues(GetDeviceAddress(httpRequest), CreateSnmpCredentials(multilVariableBindingRequest), varBinds, timeout, retries);
                var responseString = ConvertSnmpGetResponse(snmpGetResponses);

                HttpHandlerResult httpHandlerResult3 = new HttpHandlerResult();
                httpHandlerResult3.StatusCode = HttpStatusCode.OK;
                httpHandlerResult3.ResponseBody = responseString;
                httpHandlerResult3.ResponseBytes = Encoding.UTF8.GetBytes(responseString);

                return httpHandlerResult3;
            }
            catch (SnmpTooBigErrorException ex)
            {
                // A too-big reply is not a failure here: it is returned with 200 and a
                // RequestError in the body.
                Tracer.ErrorMsg("CompositeSnmpV1.GetVariableBindingRequestValues() SnmpTooBigErrorException.", ex);
                var tooBigresponseString = ConvertSnmpGetTooBigResponse(ex);

                HttpHandlerResult httpHandlerResult3 = new HttpHandlerResult();
                httpHandlerResult3.StatusCode = HttpStatusCode.OK;
                httpHandlerResult3.ResponseBody = tooBigresponseString;
                httpHandlerResult3.ResponseBytes = Encoding.UTF8.GetBytes(tooBigresponseString);

                return httpHandlerResult3;
            }
            catch (SnmpException ex)
            {
                Tracer.ErrorMsg("CompositeSnmpV1.GetVariableBindingRequestValues() SnmpException.", ex);
                // Communication errors keep the 500 status set at the start and put the message
                // and stack trace in the body.
                commErrorResponse = new CommErrorResponse
                    {
                        Error = FmsCommError.Communication, 
                        Source = fmsCommSource, 
                        Details = ex.Message + "," + ex.StackTrace
                    };
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Tracer.ErrorMsg("CompositeSnmpV1.GetVariableBindingRequestValues() ArgumentOutOfRangeException.", ex);
                // These three catches change only the status code; commErrorResponse stays null,
                // so the body is left empty.
                httpHandlerResult.StatusCode = HttpStatusCode.BadRequest;
            }
            catch (SnmpCredentialException ex)
            {
                Tracer.ErrorMsg("CompositeSnmpV1.GetVariableBindingRequestValues() SnmpCredentialException.", ex);
                // Credential failures map to 403.
                httpHandlerResult.StatusCode = HttpStatusCode.Forbidden;
            }
            catch (DeviceTimeoutException ex)
            {
                Tracer.ErrorMsg("CompositeSnmpV1.GetVariableBindingRequestValues() DeviceTimeoutException.", ex);
                // A device timeout maps to 404, not to a timeout status.
                httpHandlerResult.StatusCode = HttpStatusCode.NotFound;
            }
            catch (HostNotFoundException ex)
            {
                Tracer.ErrorMsg("CompositeSnmpV1.GetVariableBindingRequestValues() HostNotFoundException.", ex);
                httpHandlerResult.StatusCode = HttpStatusCode.InternalServerError;
                // Host-not-found carries no Details, only the error kind and source.
                commErrorResponse = new CommErrorResponse
                    {
                        Error = FmsCommError.HostNotFound, 
                        Source = fmsCommSource
                    };
            }
            catch (Exception ex)
            {
                // Any other exception is reported like a communication error with 500.
                Tracer.ErrorMsg("CompositeSnmpV1.GetVariableBindingRequestValues() Exception", ex);
                commErrorResponse = new CommErrorResponse
                    {
                        Error = FmsCommError.Communication, 
                        Source = fmsCommSource, 
                        Details = ex.Message + "," + ex.StackTrace
                    };
            }

            Tracer.InfoMsg("CompositeSnmpV1.GetVariableBindingRequestValues() returning status code: " + httpHandlerResult.StatusCode);

            // Only paths that built an error object get a body; ResponseBytes is never set here.
            if (commErrorResponse != null)
            {
                httpHandlerResult.ResponseBody = commErrorResponse.XmlSerialize();
            }

            return httpHandlerResult;
        }

        /// <summary>
        /// Converts to CL <see cref="SnmpGetRequest"/>.
        /// </summary>
        /// <param name="varBind">The variable bind.</param>
        /// <returns>
        /// <see cref="SnmpGetRequest"/>
        /// </returns>
        private SnmpGetRequest ConvertToSnmpGetRequest(VarBindParameter varBind)
        {
            SnmpGetRequest snmpGetRequest = new SnmpGetRequest();
            
            snmpGetRequest.ObjectIdentifier = varBind.oid;
            // Every OID is sent with the ObjectIdentifier type, whatever the request held.
            snmpGetRequest.ObjectIdentifierType = SnmpOidType.ObjectIdentifier;

            return snmpGetRequest;
        }

        /// <summary>
        /// Creates the CommLib's SNMP credentils.
        /// </summary>
        /// <param name="mvbRequest">The multi var-bind request.</param>
        /// <returns>SNMP Credentials.</returns>
        private static SnmpCredentials CreateSnmpCredentials(MultiVariableBindingRequest mvbRequest)
        {
            SnmpCredentials snmpCredentials;
            SnmpV3Credential v3Cred;

            // The community is always set, even when v3 credentials are added below.
            snmpCredentials = new SnmpCredentials { Community = mvbRequest.CommunityName };

            // v3 credentials are used only when a user name is present; otherwise the request
            // stays community based.
            if (mvbRequest.V3Credentials != null && !string.IsNullOrEmpty(mvbRequest.V3Credentials.User))
            {
                v3Cred = new SnmpV3Credential(
                    mvbRequest.V3Credentials.User,
                    mvbRequest.V3Credentials.AuthEncryption == snmpV3AuthAlgorithm.Md5 ? SnmpV3AuthenticationAlgorithm.Md5 : SnmpV3AuthenticationAlgorithm.Sha1,
                    mvbRequest.V3Credentials.PrivEncryption == snmpV3PrivAlgorithm.Des ? SnmpV3PrivacyAlgorithm.Des : SnmpV3PrivacyAlgorithm.Aes128,
                    mvbRequest.V3Credentials.AuthPassword,
                    mvbRequest.V3Credentials.PrivPassword,
                    mvbRequest.V3Credentials.Context);

                snmpCredentials.V3Credential = v3Cred;
            }

            return snmpCredentials;
        }

        /// <summary>
        /// Try to get multi varbind oids.
        /// </summary>
        /// <param name="content">The request content.</param>
        /// <param name="request">The HttpListenerRequest.</param>
        /// <param name="mvbRequest">The multi varbind request.</param>
        /// <returns>True if the request is deserialized. False otherwise.</returns>
        private static bool TryGetMultilVariableBindingRequest(string content, IHttpListenerRequestWrapper request, out MultiVariableBindingRequest mvbRequest)
        {
            bool result = false;
            mvbRequest = null;

            // validate input request stream.
            if (CompositeSnmp.IsValidRequest(request))
            {
                var inputStream = content;

                // Convert the input stream into Multi Variable Binding Request.
                mvbRequest = inputStream.XmlDeserialize<MultiVariableBindingRequest>();

                // Only a missing community name is replaced with "public"; an empty string is kept
                // as given.
                if (mvbRequest.CommunityName == null)
                {
                    mvbRequest.CommunityName = DefaultCommunityName;
                }

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Converts the <see cref="SnmpGetResponse"/> list to <see cref="MultiVariableBindingResponse"/> object serialized xml.
        /// </summary>
        /// <param name="snmpGetResponses">The SNMP get responses.</param>
        /// <returns>Serialized xml for list of <see cref="MultiVariableBindingResponse"/>.</returns>
        private static string ConvertSnmpGetResponse(IEnumerable<SnmpGetResponse> snmpGetResponses)
        {
            // The empty array keeps VariableBindings non-null, even when the loop adds nothing.
            MultiVariableBindingResponse multiVariableBindingResponse = new MultiVariableBindingResponse { VariableBindings = new VariableBinding[0] };
            
            List<VariableBinding> variableBindingList = new List<VariableBinding>();
            foreach (SnmpGetResponse snmpGetResponse in snmpGetResponses)
            {
                // Output order follows the order the responses are enumerated in.
                variableBindingList.Add(VariableBindingConverter.ConvertToVariableBinding(snmpGetResponse));
            }

            multiVariableBindingResponse.VariableBindings = variableBindingList.ToArray();

            return multiVariableBindingResponse.XmlSerialize();
        }

        /// <summary>
        /// Converts the SNMP too big exception <see cref="SnmpTooBigErrorException"/> serialized xml.
        /// </summary>
        /// <param name="ex">The snmp too big error exception <see cref="SnmpTooBigErrorException"/>.</param>
        /// <returns>Serialized <see cref="MultiVariableBindingResponse"/> containing error information.</returns>
        private static string ConvertSnmpGetTooBigResponse(SnmpTooBigErrorException ex)
        {
            // Bindings stay empty, so a too-big reply carries only the error.
            MultiVariableBindingResponse multiVariableBindingResponse = new MultiVariableBindingResponse { VariableBindings = new VariableBinding[0] };

            multiVariableBindingResponse.RequestError = new RequestErrorType();
            multiVariableBindingResponse.RequestError.ErrorName = ErrorNameType.SNMP_PDU_ERR_TOO_BIG;
            // ErrorData holds the number of OIDs that were attempted, written with invariant
            // culture so it never uses locale digit grouping; for 12 OIDs it is "12".
            multiVariableBindingResponse.RequestError.ErrorData = Convert.ToString(ex.AttemptedGetOidCount, System.Globalization.CultureInfo.InvariantCulture);

            return multiVariableBindingResponse.XmlSerialize();
        }
    }
}
