/*
 * Serves the connector status resource for the local HTTP listener. A GET to a path ending in
 * /API/ConnectorStatus answers Online; a PUT whose XML body deserializes to the Uninstalled status
 * clears the stored authorization key and echoes Uninstalled back. Every other request that
 * reaches Handle, including a PUT with any other body, gets a 500 with a serialized
 * CommErrorResponse.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Text;

using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Http;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Proxy.Common;


namespace IXVEVO.Fms.Proxy
{
    public sealed class StatusHandler : CloudProxyServiceHttpListener.IHandler
    {
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(StatusHandler));
        
        /// <summary>
        /// Shared cloud proxy info; the PUT path writes its AuthorizationKey, so the change is seen
        /// by everything else holding this object.
        /// </summary>
        private ICloudProxyInfo proxyInfo;

        public StatusHandler(ICloudProxyInfo proxyInfo)
        {
            tracer.VerboseMsg("Ctor");
            Guard.ArgumentNotNull(proxyInfo, "proxyInfo");
            this.proxyInfo = proxyInfo;
        }

        /// <summary>
        /// Checks the method and path again itself, so a request routed here by mistake still gets
        /// the error response instead of being processed.
        /// </summary>
        public HttpHandlerResult Handle(IHttpListenerRequestWrapper httpRequest)
        {
            if (httpRequest != null && CanHandle(httpRequest))
            {
               if (httpRequest.HttpMethod == "GET")
               {
                   tracer.InfoMsg("StatusHandler: returning status Online.");
                   var status = new ConnectorStatusResource() { Status = ConnectorStatus.Online };
                   
                   return new HttpHandlerResult()
                   {
                       StatusCode = HttpStatusCode.OK,
                       ResponseBody = status.XmlSerialize()
                   };
               } 
               
               if (httpRequest.HttpMethod == "PUT" && ValidatePutRequest(httpRequest))
               {
                   // If someone has put a valid status, the jacc agent is expecting
                   // this connector to restart.
                   // We do this by kicking out the authorization key.
                   tracer.InfoMsg("StatusHandler: Processing PUT by deleting the auth key.");
                   // Clearing the key is the only side effect of this handler, and it happens only
                   // after the body has been checked.
                   this.proxyInfo.AuthorizationKey = null;
                   
                   // And then echo back the resouce.
                   var status = new ConnectorStatusResource() { Status = ConnectorStatus.Uninstalled };
                   return new HttpHandlerResult()
                   {
                       StatusCode = HttpStatusCode.OK,
                       ResponseBody = status.XmlSerialize()
                   };
               }
            }
            
            // Reached for a null request, a path that does not match, an HTTP method other than
            // GET or PUT, and a PUT whose body fails validation.
            string message = "StatusHandler.Handle was called for a request it cannot handle.";
            tracer.ErrorMsg(message);
            var errResp = new CommErrorResponse()
            {
                Error = FmsCommError.InvalidRequest,
                Source = FmsCommSource.ConnectorProxy,
                Details = message
            };
            return new HttpHandlerResult()
            {
                StatusCode = HttpStatusCode.InternalServerError,
                ResponseBody = errResp.XmlSerialize()
            };
        }

        public bool CanHandle(IHttpListenerRequestWrapper httpRequest)
        {
            if ((httpRequest == null) ||
                (httpRequest.Url == null) ||
                (String.IsNullOrEmpty(httpRequest.Url.PathAndQuery)))
            {
                return false;
            }

            // The match covers the query string too and ignores case: "/x/api/connectorstatus"
            // matches, while "/API/ConnectorStatus?a=1" does not.
            return httpRequest.Url.PathAndQuery.EndsWith("/API/ConnectorStatus", StringComparison.OrdinalIgnoreCase);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Easier than trying to handle every case")]
        private static bool ValidatePutRequest(IHttpListenerRequestWrapper request)
        {
            try
            {
                string requestBody = Encoding.UTF8.GetString(request.ContentBytes());
                ConnectorStatusResource status = requestBody.XmlDeserialize<ConnectorStatusResource>();
                if (status != null)
                {
                    return status.Status == ConnectorStatus.Uninstalled;
                }
            }
            catch (Exception)
            {}
            
            tracer.WarningMsg("StatusHandler: Unable to validate PUT request.");
            return false;
        }
    }
}
