/*
 * Declares two work handlers for reading and updating connector settings that add no handling of
 * their own: each passes its responder to the WorkHandler base and overrides only WorkType to name
 * its kind of work.
 */
using System.Security.Cryptography.X509Certificates;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base.ConnectorConfig;

namespace IXVEVO.Fms.Connector.Base.ConnectorConfig
{
    public class RetrieveSettingsWorkHandler : WorkHandler<RetrieveConnectorSettingsRequest, RetrieveConnectorSettingsResponse>
    {
        public RetrieveSettingsWorkHandler(IWorkResultResponder responder) : base(responder)
        {
        }

        public override WorkType WorkType => WorkType.RetrieveConnectorSettings;
    }

    /// <summary>
    /// The update handler answers with the same response type as the retrieve handler.
    /// </summary>
    public class UpdateSettingsWorkHandler : WorkHandler<UpdateConnectorSettingsRequest, RetrieveConnectorSettingsResponse>
    {
        public UpdateSettingsWorkHandler(IWorkResultResponder responder) : base(responder)
        {
        }

        public override WorkType WorkType => WorkType.UpdateConnectorSettings;
    }
}
