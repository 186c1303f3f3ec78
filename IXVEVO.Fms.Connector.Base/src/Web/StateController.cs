namespace IXVEVO.Fms.Connector.Base.Web
{
    using System;
    using System.Linq;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Utility;
    using System.Net.Http.Formatting;
    using IXVEVO.Fms.Common.Diagnostic;
    using System.Web.Http;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// State of the connector as returned to the user interface
    /// </summary>
    public class State
    {
        /// <summary>
        /// Gets or sets the connector status
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the connector version
        /// </summary>
        public string Version { get; set; }
    }

    /// <summary>
    /// user interface status controller.  Returns a string status expected from the user interface
    /// </summary>
    [RoutePrefix("api/state")]
    public class StateController : BaseInternalController
    {
        /// <summary>
        /// connector proxy that wraps the FMS API
        /// </summary>
        private readonly IConnector cloudProxy;

        /// <summary>
        /// initializes a new instance of the <see cref="StateController"/> class
        /// </summary>
        /// <param name="cloudProxy">connector proxy that wraps FMS cloud API.  The value of this parameter
        /// may not be null and is assigned to a field of this object instance</param>
        public StateController(IConnector cloudProxy)
        {
            // The proxy is rejected at construction if null, so Get dereferences it without a
            // check.
            Guard.ArgumentNotNull(cloudProxy, "cloudProxy");
            this.cloudProxy = cloudProxy;
        }

        /// <summary>
        /// our state model
        /// </summary>
        /// <returns>a state object containing the connector status and version to be used by the existing UI</returns> 
        [Route("")]
        [AllowAnonymousAccess]
        public State Get()
        {
            var state = new State();

            // Status is the enum member name produced by ToString. Renaming a member of that enum
            // changes the string the user interface receives.
            state.Status = cloudProxy.ExternalConnectorStatus.ToString();
            // This is the proxy version, not the configuration Version returned by the settings
            // route.
            state.Version = cloudProxy.ProxyVersion;
            return state;
        }
    }
}
