/*
 * Relays a certificate result work item to a monitor service on the local machine. The certificate
 * and correlation id are posted as JSON to the monitor's certificate endpoint, on the port from
 * ICloudProxyData, with status "success" or "failure". A BadRequest or InternalServerError reply
 * has its body logged and forwarded as a server log message work result. Other replies are only
 * logged. Exceptions during the post are logged and swallowed, so nothing else is posted back.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using Newtonsoft.Json;

namespace IXVEVO.Fms.Connector.Ext.Certificates
{
	public class CsrResultWorkHandler : WorkHandler<CsrResponse, object>
	{
		private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("CsrResultWorkHandler", typeof(CsrResultWorkHandler));
		private readonly ICloudProxyData cloudProxyData;
		private readonly IMonitorHttpClient monitorHttpClient;
		/// <summary>
		/// Kept so the handler can post a LogMessageRequest work result directly, a type other than
		/// its own.
		/// </summary>
		private readonly IWorkResultResponder responder;

		public CsrResultWorkHandler(IWorkResultResponder responder, ICloudProxyData cloudProxyData, IMonitorHttpClient monitorHttpClient)
			: base(responder)
		{
			this.cloudProxyData = cloudProxyData;
			this.monitorHttpClient = monitorHttpClient;
			this.responder = responder;
		}

		public override WorkType WorkType => WorkType.CertificateResult;

		protected override async Task HandleAsync(IDictionary<string, string> correlationData, CsrResponse request, CancellationToken cancelToken)
		{
			Guard.ArgumentNotNull(request, nameof(request));

			string status = "success";
			// Any result other than Success only changes the status; the certificate data is still
			// sent.
			if (request.Result != CertificateResult.Success)
			{
				Tracer.ErrorMsg("CsrResultWorkHandler.HandleAsync: Invalid CSR Result from JAM");
				status = "failure";
			}

			CertificateData data = new CertificateData
			{
				Certificate = request.CertificateData,
				CorrelationId = request.CorrelationId,
				Status = status
			};

			Tracer.DebugMsg("CsrResultWorkHandler.HandleAsync: Posting Certificate Result to Monitor");

			try
			{
				HttpResponseMessage response = await monitorHttpClient.Post(new Uri($"http://127.0.0.1:{cloudProxyData.MonitorPort}/api/certificate"), CreateStringContent(data), cancelToken);

				switch (response.StatusCode)
				{
					case HttpStatusCode.Accepted:
						Tracer.InfoMsg("CsrResultWorkHandler.HandleAsync: Monitor acknowledged JAM CSR failure.");
						break;
					case HttpStatusCode.BadRequest:
					case HttpStatusCode.InternalServerError:
						string responseContent = await response.Content.ReadAsStringAsync();
						// The monitor's response body becomes the detail of the forwarded log
						// message.
						ServerLogMessageResponse serverLogMessageResponse = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse("CSRJ02", "Certificate Installation", "InstallationFailed", responseContent);
						Tracer.ErrorMsg($"CsrResultWorkHandler.HandleAsync: {responseContent}");
						responder.PostResult(new WorkResult(WorkType.LogMessageRequest, correlationData, serverLogMessageResponse));
						break;
					default:
						Tracer.InfoMsg("CsrResultWorkHandler.HandleAsync: Monitor Installed Certificate");
						break;
				}
			}
			catch (Exception ex)
			{
				Tracer.ErrorMsg("CsrResultWorkHandler.HandleAsync: Exception Posting Certificate Result to Monitor", ex);
			}
		}

		/// <summary>
		/// Serialized with Newtonsoft defaults, so CertificateData property names are sent as
		/// declared.
		/// </summary>
		private static StringContent CreateStringContent(CertificateData data)
		{
			return new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
		}
	}
}
