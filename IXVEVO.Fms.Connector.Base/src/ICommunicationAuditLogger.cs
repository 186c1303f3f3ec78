/*
 * Records actions, errors, info and HTTP exchanges per component name; the overloads add an
 * optional data dictionary and an exception to actions and errors.
 */
using System;
using System.Collections.Generic;

using IXVEVO.Fms.Common.Diagnostic;

namespace IXVEVO.Fms.Connector.Base
{
    public interface ICommunicationAuditLogger
    {
        void LogAction(string componentName, string action);

        void LogAction(string componentName, string action, IDictionary<string, object> data);

        void LogError(string componentName, string msg);

        void LogError(string componentName, string msg, IDictionary<string, object> data);

        void LogError(string componentName, string msg, Exception ex);

        void LogError(string componentName, string msg, IDictionary<string, object> data, Exception ex);

        void LogInfo(string componentName, string msg);

        /// <summary>
        /// Receives the payload as a string, so callers serialize bodies before passing them in.
        /// </summary>
        void LogHttpCommunication(string componentName, string address, string action, string payload);
    }
}
