/*
 * Declares an audit log with the same action, error and info entries as ICloudProxyAuditLogger. It
 * adds two entries that record traffic: an HTTP exchange with its address, action and payload, and
 * an XMPP payload.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    using System;
    using System.Collections.Generic;

    public interface ICommunicationAuditLogger
    {
        void LogAction(string componentName, string action);

        void LogAction(string componentName, string action, IDictionary<string, object> data);

        void LogError(string componentName, string msg);

        void LogError(string componentName, string msg, IDictionary<string, object> data);

        void LogError(string componentName, string msg, Exception ex);

        void LogError(string componentName, string msg, IDictionary<string, object> data, Exception ex);

        void LogInfo(string componentName, string msg);

        void LogHttpCommunication(string componentName, string address, string action, string payload);

        void LogXmppCommunication(string componentName, string payload);
    }
}
