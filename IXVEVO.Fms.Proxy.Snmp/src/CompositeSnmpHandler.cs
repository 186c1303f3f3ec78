using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Xml;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Http;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.CommunicationLibrary;
using IXVEVO.Fms.Proxy.Common;

namespace IXVEVO.Fms.Proxy.Snmp
{
	/// <summary>
	/// SNMP http handler
	/// </summary>
	public sealed class CompositeSnmpHandler : CloudProxyServiceHttpListener.IHandler
	{
		private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof (CompositeSnmpHandler));
		private readonly  ICloudProxyAuditLogger auditLog;
		private readonly ICompositeSnmp compositeSnmp;

		/// <summary>
		/// CompositeSnmpHandler ctor
		/// </summary>
		/// <param name="log">The log.</param>
		/// <param name="compositeSnmp">The composite SNMP.</param>
		public CompositeSnmpHandler(ICloudProxyAuditLogger log, ICompositeSnmp compositeSnmp)
		{
			Guard.ArgumentNotNull(log, "log");
			auditLog = log;

			Guard.ArgumentNotNull(compositeSnmp, "compositeSnmp");
			this.compositeSnmp = compositeSnmp;

			Tracer.DebugMsg("Ctor");
		}

		/// <summary>
		/// Check whether current handler can handle the request or not
		/// </summary>
		/// <param name="httpRequest">The http request.</param>
		/// <returns></returns>
		public bool CanHandle(IHttpListenerRequestWrapper httpRequest)
		{
			// A null request is refused rather than throwing.
			if (httpRequest != null)
			{
				if (!IsValidRequest(httpRequest))
				{
					return false;
				}

				string path = httpRequest.Url.PathAndQuery.Trim();
				// Only the last path segment may follow /API/CompositeSnmp, and the match ignores
				// case. A query string containing '/' shifts the cut.
				if (path.Remove(path.LastIndexOf('/')).EndsWith("/API/CompositeSnmp", StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Handles a request.
		/// </summary>
		/// <param name="httpRequest">The http request.</param>
		/// <returns> </returns>
		public HttpHandlerResult Handle(IHttpListenerRequestWrapper httpRequest)
		{
			Tracer.InfoMsg("Inside CompositeSnmpHandler Handle()");
			var result = new HttpHandlerResult { StatusCode = HttpStatusCode.InternalServerError };
			string content = httpRequest.ContentString();

			// Null or malformed XML resolves to None and is handled by the V1 path.
			CompositeSnmpVersion version = GetSchemaVersion(content);

			if (version == CompositeSnmpVersion.Version2)
			{
				var snmpV2 = new CompositeSnmpV2();
				result = snmpV2.GetVariableBindingRequestValues(auditLog, content, httpRequest, this.compositeSnmp);
			}
			else
			{
				var snmpV1 = new CompositeSnmpV1();
				result = snmpV1.GetVariableBindingRequestValues(auditLog, content, httpRequest, this.compositeSnmp);
			}

			return result;
		}

		/// <summary>
		/// Checks the validity of the request
		/// </summary>
		/// <param name="request">an HttpListenerRequest</param>
		/// <returns>true if the request is valid for the handler</returns>
		static bool IsValidRequest(IHttpListenerRequestWrapper request)
		{
			if (request == null || request.Url == null || request.Url.PathAndQuery == null || request.InputStream == null)
			{
				return false;
			}

			var path = request.Url.PathAndQuery.Trim();

			// the url has to be a file and not a directory since the handler is identified by its file name  
			if (path.LastIndexOf('/') == path.Length - 1)
			{
				return false;
			}

			return true;
		}

	    /// <summary>
	    /// Identify the SchemaVersion from the request
	    /// </summary>
	    /// <param name="content"></param>
	    private static CompositeSnmpVersion GetSchemaVersion(string content)
		{

			if (content == null)
			{
				return CompositeSnmpVersion.None;
			}

			// try to load xml
			var xml = new XmlDocument();
			// External entity resolution is switched off while the raw body is parsed.
			xml.XmlResolver = null;

			try
			{
				xml.LoadXml(content);
			}
			catch (XmlException e)
			{
				Tracer.ErrorMsg("Error loading xml for extracting the schema Version", e);
				return CompositeSnmpVersion.None;
			}

			// The root element is matched by local name, so any namespace is accepted.
			XmlNode attribute = xml.SelectSingleNode("/*[local-name()=\"MultiVariableBindingRequest\"]/@SchemaVersion");

			// Only the exact string "2.0" picks V2; any other value or a missing attribute means
			// V1.
			if (attribute != null && attribute.Value == "2.0")
			{
				return CompositeSnmpVersion.Version2;
			}

			// by default we assume v1
			return CompositeSnmpVersion.Version1;
		}

		enum CompositeSnmpVersion
		{
			None,
			Version1,
			Version2
		}
	}
}
