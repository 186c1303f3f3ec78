using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using IXVEVO.Fms.Common.Api.Proxy;
using V2 = IXVEVO.Fms.Common.Api.Proxy.V2;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Http;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.CommunicationLibrary;
using IXVEVO.Fms.Proxy.Common;

namespace IXVEVO.Fms.Proxy.Snmp
{
	public class CompositeSnmpV2 : CompositeSnmp
	{
		private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof (CompositeSnmpV2));

		/// <summary>
		/// Initializes a new instance of the <see cref="CompositeSnmpV2"/> class.
		/// </summary>
		public CompositeSnmpV2()
		{
			Tracer.DebugMsg("Ctor");
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public HttpHandlerResult GetVariableBindingRequestValues(ICloudProxyAuditLogger auditLog, string content, IHttpListenerRequestWrapper httpRequest, ICompositeSnmp compositeSnmp)
		{
			Guard.ArgumentNotNull(auditLog, "auditLog");
			Guard.ArgumentNotNull(compositeSnmp, "compositeSnmp");

			// Default status for the catch blocks that set only an error body; the non-generic
			// catches overwrite it.
			var result = new HttpHandlerResult { StatusCode = HttpStatusCode.InternalServerError };
			CommErrorResponse commError = null;
			FmsCommSource source = FmsCommSource.Unknown;
			V2.MultiVariableBindingRequest request;

			// A request that fails the URL checks or deserializes to nothing usable is answered
			// before any device traffic, with status 500 and an InvalidData error body.
			if (!TryGetMultilVariableBindingRequest(content, httpRequest, out request))
			{
				auditLog.LogError("CompositeSnmpHandler.Handle", "Invalid request or CanHandle() == false.");
				commError = new CommErrorResponse {Error = FmsCommError.InvalidData, Source = FmsCommSource.Unknown, Details = "Invalid request or CanHandle() == false."};
				return new HttpHandlerResult
				{
					ResponseBody = commError.XmlSerialize(),
					StatusCode = HttpStatusCode.InternalServerError
				};
			}

			try
			{
				int retries;
				int timeout;

				GetTimeoutAndRetries(httpRequest, out retries, out timeout);
				Tracer.InfoMsg("GetResponses from CommLib. Timeout:" + timeout + "retries: " + retries);

				// Plain OID gets run before table gets, but the response lists table rows first;
				// see ConvertSnmpGetResponse.
				var perPartesResponses = GetSnmpGetResponses(httpRequest, compositeSnmp, request, retries, timeout);
				var oidsResponses = GetTableGetResponses(httpRequest, compositeSnmp, request, retries, timeout);

				var result2 = new V2.MultiVariableBindingResponse {
					VariableBindings = ConvertSnmpGetResponse(oidsResponses, perPartesResponses)
				};

				return new HttpHandlerResult {
					StatusCode = HttpStatusCode.OK,
					ResponseBody = result2.XmlSerialize(),
					ResponseBytes = Encoding.UTF8.GetBytes(result2.XmlSerialize()),
				};
			}
			catch (SnmpTooBigErrorException ex)
			{
				Tracer.ErrorMsg("CompositeSnmpV2.GetVariableBindingRequestValues() SnmpTooBigErrorException.", ex);
				string result2 = ConvertSnmpGetTooBigResponse(ex);
				return new HttpHandlerResult()
				{
					StatusCode = HttpStatusCode.OK,
					ResponseBody = result2,
					ResponseBytes = Encoding.UTF8.GetBytes(result2),
				};
			}
			catch (SnmpException ex)
			{
				Tracer.ErrorMsg("CompositeSnmpV2.GetVariableBindingRequestValues() SnmpException.", ex);
				commError = new CommErrorResponse { Error = FmsCommError.ProtocolError, Source = source, Details = ex.Message + "," + ex.StackTrace };
			}
			catch (ArgumentOutOfRangeException ex)
			{
				Tracer.ErrorMsg("CompositeSnmpV2.GetVariableBindingRequestValues() ArgumentOutOfRangeException.", ex);
				result.StatusCode = HttpStatusCode.BadRequest;
			}
			catch (IXVEVO.Fms.CommunicationLibrary.SnmpCredentialException ex)
			{
				Tracer.ErrorMsg("CompositeSnmpV2.GetVariableBindingRequestValues() SnmpCredentialException.", ex);
				result.StatusCode = HttpStatusCode.Forbidden;
			}
			catch (DeviceTimeoutException ex)
			{
				Tracer.ErrorMsg("CompositeSnmpV2.GetVariableBindingRequestValues() DeviceTimeoutException.", ex);
				result.StatusCode = HttpStatusCode.NotFound;
			}
			catch (HostNotFoundException ex)
			{
				Tracer.ErrorMsg("CompositeSnmpV2.GetVariableBindingRequestValues() HostNotFoundException.", ex);
				result.StatusCode = HttpStatusCode.InternalServerError;
				commError = new CommErrorResponse { Error = FmsCommError.UnknownHost, Source = source };
			}
			catch (Exception ex)
			{
				Tracer.ErrorMsg("CompositeSnmpV2.GetVariableBindingRequestValues() Exception", ex);
				commError = new CommErrorResponse { Error = FmsCommError.ProtocolError, Source = source, Details = ex.Message + "," + ex.StackTrace };
			}

			Tracer.InfoMsg("CompositeSnmpV2.GetVariableBindingRequestValues() returning status code: " + result.StatusCode);
			if (commError != null)
			{
				result.ResponseBody = commError.XmlSerialize();
			}
			return result;
		}

		/// <summary>
		/// Gets the SNMP get responses.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="compositeSnmp">The composite SNMP.</param>
		/// <param name="mvbRequest">The MVB request.</param>
		/// <param name="retries">The retries.</param>
		/// <param name="timeout">The timeout.</param>
		/// <returns></returns>
		IEnumerable<SnmpGetResponse> GetSnmpGetResponses(IHttpListenerRequestWrapper httpRequest, ICompositeSnmp compositeSnmp, V2.MultiVariableBindingRequest mvbRequest, int retries, int timeout)
		{
			IEnumerable<SnmpGetResponse> result = new List<SnmpGetResponse>();
			// With no OIDs the device is never contacted and an empty list comes back.
			if (mvbRequest.VarBindParameters != null && mvbRequest.VarBindParameters.Count() > 0)
			{
				IEnumerable<SnmpGetRequest> snmpGetRequests = new List<V2.VarBindParameter>(mvbRequest.VarBindParameters).Select(ConvertToSnmpGetRequest);
				result = compositeSnmp.GetVariableBindingValues(GetDeviceAddress(httpRequest), CreateSnmpCredentials(mvbRequest), snmpGetRequests, timeout, retries);
			}
			return result;
		}

		/// <summary>
		/// Gets the table get responses.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="compositeSnmp">The composite SNMP.</param>
		/// <param name="mvbRequest">The MVB request.</param>
		/// <param name="retries">The retries.</param>
		/// <param name="timeout">The timeout.</param>
		/// <returns></returns>
		IEnumerable<SnmpTableGetResponse> GetTableGetResponses(IHttpListenerRequestWrapper httpRequest, ICompositeSnmp compositeSnmp, V2.MultiVariableBindingRequest mvbRequest, int retries, int timeout)
		{
			IEnumerable<SnmpTableGetResponse> result = new List<SnmpTableGetResponse>();
			// With no table OIDs the device is never contacted and an empty list comes back.
			if (mvbRequest.TableOidParameters != null && mvbRequest.TableOidParameters.Count() > 0)
			{
				IEnumerable<SnmpTableGetRequest> tableGetRequests = new List<V2.TableOidParameter>(mvbRequest.TableOidParameters).Select(ConvertToSnmpTableGetRequest);
				result = compositeSnmp.GetTableValues(GetDeviceAddress(httpRequest), CreateSnmpCredentials(mvbRequest), tableGetRequests, timeout, retries);
			}
			return result;
		}

		/// <summary>
		/// Converts to SNMP get request.
		/// </summary>
		/// <param name="varBind">The variable bind.</param>
		/// <returns></returns>
		SnmpGetRequest ConvertToSnmpGetRequest(V2.VarBindParameter varBind)
		{
			var result = new SnmpGetRequest
							 {
					 ObjectIdentifier = varBind.oid,
					 ObjectIdentifierType = SnmpOidType.Oid,
				 };

			return result;
		}

		/// <summary>
		/// Converts to SNMP table get request.
		/// </summary>
		/// <param name="tableOid">The table oid.</param>
		/// <returns></returns>
		SnmpTableGetRequest ConvertToSnmpTableGetRequest(V2.TableOidParameter tableOid)
		{
			var result = new SnmpTableGetRequest() {
				TableObjectId = tableOid.tableOid
			};
			return result;
		}

		/// <summary>
		/// Creates the SNMP credentials.
		/// </summary>
		/// <param name="mvbRequest">The MVB request.</param>
		/// <returns></returns>
		private static SnmpCredentials CreateSnmpCredentials(V2.MultiVariableBindingRequest mvbRequest)
		{
			var result = new SnmpCredentials { 
				Community = mvbRequest.CommunityName 
			};

			// V3 credentials are attached only when a user name is given; otherwise only the
			// community string is used.
			if (mvbRequest.V3Credentials != null && !string.IsNullOrEmpty(mvbRequest.V3Credentials.User))
			{
				// Any auth value other than SHA1 falls back to MD5, and any privacy value other
				// than AES falls back to DES.
				var snmpV3Credential = new SnmpV3Credential(
					mvbRequest.V3Credentials.User,
					mvbRequest.V3Credentials.AuthEncryption == V2.snmpV3AuthAlgorithm.SHA1 ? SnmpV3AuthenticationAlgorithm.SHA : SnmpV3AuthenticationAlgorithm.MD5,
					mvbRequest.V3Credentials.PrivEncryption == V2.snmpV3PrivAlgorithm.AES ? SnmpV3PrivacyAlgorithm.Aes : SnmpV3PrivacyAlgorithm.Des,
					mvbRequest.V3Credentials.AuthPassword,
					mvbRequest.V3Credentials.PrivPassword,
					mvbRequest.V3Credentials.Context);
				result.V3Credential = snmpV3Credential;
			}

			return result;
		}

		/// <summary>
		/// Fill the out
		/// </summary>
		/// <param name="content">content of the request</param>
		/// <param name="mvbRequest">the out</param>
		/// <returns></returns>
		private static bool TryGetMultilVariableBindingRequest(string content, IHttpListenerRequestWrapper request, out V2.MultiVariableBindingRequest mvbRequest)
		{
			bool result = false;
			mvbRequest = null;

			if (IsValidRequest(request))
			{
				string body = content;
				mvbRequest = body.XmlDeserialize<V2.MultiVariableBindingRequest>();

				// An absent community name takes the default; an empty string is kept as given.
				if (mvbRequest != null && mvbRequest.CommunityName == null)
				{
					mvbRequest.CommunityName = DefaultCommunityName;
				}

				result = mvbRequest != null;
			}

			return result;
		}

		/// <summary>
		/// Creates a V2 VariableBinding from a V1 VariableBinding
		/// </summary>
		/// <param name="bridgeV1"></param>
		/// <returns></returns>
		private static V2.VariableBinding V2VariableBindingToVariableBinding(VariableBinding bridgeV1)
		{
			var bridge = new V2.VariableBinding();
			bridge.oid = bridgeV1.oid;
			bridge.type = bridgeV1.type;
			bridge.value = bridgeV1.value;
			return bridge;
		}

		/// <summary>
		/// Converts the SNMP get response.
		/// </summary>
		/// <param name="snmpGetResponses">SNMP get responses.</param>
		/// <param name="snmpTableGetResponses">The SNMP table get responses.</param>
		/// <returns></returns>
		private static V2.VariableBinding[] ConvertSnmpGetResponse(IEnumerable<SnmpTableGetResponse> snmpTableGetResponses, IEnumerable<SnmpGetResponse> snmpGetResponses)
		{
			List<V2.VariableBinding> variableBindings = new List<V2.VariableBinding>();

			foreach (var tableRow in snmpTableGetResponses)
			{
				// Table responses with a null or empty row list add nothing.
				if (tableRow.SnmpGetResponses != null && tableRow.SnmpGetResponses.Count() > 0)
				{
					foreach (var responseLine in tableRow.SnmpGetResponses)
					{
						var oldVariableBinding = VariableBindingConverter.ConvertToVariableBinding(responseLine);
						var newVariableBinding = V2VariableBindingToVariableBinding(oldVariableBinding);
						variableBindings.Add(newVariableBinding);
					}
				}
			}

			foreach (var response in snmpGetResponses)
			{
				var bridgeV1 = VariableBindingConverter.ConvertToVariableBinding(response);
                var bridgeCurrent = V2VariableBindingToVariableBinding(bridgeV1);
				variableBindings.Add(bridgeCurrent);
			}

			return variableBindings.ToArray();
		}

		/// <summary>
		/// Convert the SNMP too big exception into Http response
		/// </summary>
		/// <param name="ex"></param>
		/// <returns></returns>
		private static string ConvertSnmpGetTooBigResponse(SnmpTooBigErrorException ex)
		{
			var result = new V2.MultiVariableBindingResponse {VariableBindings = new V2.VariableBinding[0]};
			result.RequestError = new V2.RequestErrorType {
				ErrorName = V2.ErrorNameType.SnmpTooBigError,
				ErrorData = Convert.ToString(ex.AttemptedGetOidCount, CultureInfo.InvariantCulture)
			};

			string body = result.XmlSerialize();
			return body;
		}
	}
}
