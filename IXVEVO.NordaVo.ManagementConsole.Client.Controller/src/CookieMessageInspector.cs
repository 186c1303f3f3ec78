/*
 * Adds a client cookie header to outgoing WCF requests on any endpoint this inspector is attached
 * to. BeforeSendRequest reads three registry values, passes the authorization key through the
 * controller's GetData, trims them, appends a UTC timestamp to the key and joins them as
 * name~value pairs. Replies pass through unchanged, and no correlation state is kept between the
 * two calls.
 */
using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using System;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller
{
    /// <summary>
    /// <see cref="IClientMessageInspector" /> for altering messages as they
    /// are received.
    /// </summary>
    public class CookieMessageInspector : IClientMessageInspector
    {
        /// <summary>
        /// Inspect and alter a message before it is returned to
        /// the client.
        /// </summary>
        /// <param name="reply">Service response to alter.</param>
        /// <param name="correlationState">State that was created in
        /// BeforeSendRequest.</param>
        public void AfterReceiveReply(ref Message reply, Object correlationState)
        {
            // Do Nothing
        }

        /// <summary>
        /// Inspect and alter a message before it is sent to the service.
        /// </summary>
        /// <param name="request">Outgoing request to alter.</param>
        /// <param name="channel">Service channel in use.</param>
        /// <returns>Custom state that can be passed to AfterReceiveReply.</returns>
        public Object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // Any exception in building the header is caught below, so a failure here never stops
            // the request from being sent.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.TraceMessage, "Begin::CookieMessageInspector:BeforeSendRequest(ref System.ServiceModel.Channels.Message request, System.ServiceModel.IClientChannel channel)");

				string applianceSecretcode = RegistryClass.RegClassInstance.GetRegistryFieldValue("AuthorizationKey");
				// GetData is only called for a non-empty registry value; an empty key goes into
				// the cookie as an empty string.
				if (!string.IsNullOrEmpty(applianceSecretcode))
                {
                    applianceSecretcode = (Controller.ControllerInstance.GetData(applianceSecretcode));
                }

                string ConnectorId = RegistryClass.RegClassInstance.GetRegistryFieldValue("RegistrationKey");
                string InstanceId = RegistryClass.RegClassInstance.GetRegistryFieldValue("InstanceID");

                // Each value is trimmed, so a whitespace-only value becomes empty. If a registry
                // read yields null, Trim throws and the catch block takes over.
                applianceSecretcode = string.IsNullOrEmpty(applianceSecretcode.Trim()) ? string.Empty : applianceSecretcode.Trim();
                ConnectorId = string.IsNullOrEmpty(ConnectorId.Trim()) ? string.Empty : ConnectorId.Trim();
                InstanceId = string.IsNullOrEmpty(InstanceId.Trim()) ? string.Empty : InstanceId.Trim();


                string httpCookieValue = string.Empty;
                // Formats the current UTC time with the en-US general pattern (month/day/year,
                // then 12-hour time with AM/PM), so the text does not depend on the machine's
                // culture.
                string httpCookieTimeValue = System.DateTime.UtcNow.ToString(new System.Globalization.CultureInfo("en-US")).ToString();

                // The timestamp travels inside the authorization entry, separated from the key by
                // a pipe.
                applianceSecretcode = applianceSecretcode.Trim() + "|" + httpCookieTimeValue;

                // The first entry always takes the branch without "&" because the value starts
                // empty, and each later entry is prefixed with "&". With key "abc", registration
                // "K1" and instance "7", the result is
                // "AuthorizationKey~abc|<time>&RegistrationKey~K1&InstanceId~7".
                httpCookieValue = httpCookieValue + (string.IsNullOrEmpty(httpCookieValue) ? ("AuthorizationKey" + "~" + applianceSecretcode.Trim()) : ("&" + "AuthorizationKey" + "~" + applianceSecretcode.Trim()));
                httpCookieValue = httpCookieValue + (string.IsNullOrEmpty(httpCookieValue) ? ("RegistrationKey" + "~" + ConnectorId.Trim()) : ("&" + "RegistrationKey" + "~" + ConnectorId.Trim()));
                httpCookieValue = httpCookieValue + (string.IsNullOrEmpty(httpCookieValue) ? ("InstanceId" + "~" + InstanceId.Trim()) : ("&" + "InstanceId" + "~" + InstanceId.Trim()));

                var httpRequestProperty = new HttpRequestMessageProperty();
                // The whole string is sent under the Set-Cookie header name, prefixed with
                // "NordaVoClientCookie=".
                httpRequestProperty.Headers[HttpResponseHeader.SetCookie] = "NordaVoClientCookie=" + httpCookieValue;
                // Assigning this property replaces any HTTP request property already on the
                // message, so headers set earlier through that property are not kept.
                request.Properties[HttpRequestMessageProperty.Name] = httpRequestProperty;
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.TraceMessage, "End::CookieMessageInspector:BeforeSendRequest(ref System.ServiceModel.Channels.Message request, System.ServiceModel.IClientChannel channel)");
                // Returning null means AfterReceiveReply receives no correlation state.
                return null;
            }
            catch (Exception ex)
            {
                // Only the message text is logged. The header is attached only after every earlier
                // step succeeds, so after a failure the request goes out without the cookie.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Exception, "Error::CookieMessageInspector:BeforeSendRequest(ref System.ServiceModel.Channels.Message request, System.ServiceModel.IClientChannel channel) : " + ex.Message);
                return null;
            }
        }
    }
}
