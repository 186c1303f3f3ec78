using System;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller
{
    /// <summary>
    /// <see cref="IEndpointBehavior"/> wrapper for the
    /// <see cref="CookieMessageInspector"/>.
    /// </summary>
    public class InterceptorBehaviorExtension : BehaviorExtensionElement, IEndpointBehavior
    {
       

        /// <summary>
        /// Gets the <see cref="Type"/> of <see cref="IEndpointBehavior"/>.
        /// </summary>
        public override Type BehaviorType
        {
            // This returns the class itself, since it is both the configuration element and the
            // endpoint behavior.
            get { return typeof(InterceptorBehaviorExtension); }
        }

        /// <summary>
        /// Not used.
        /// </summary>
        /// <param name="endpoint"><see cref="ServiceEndpoint"/></param>
        /// <param name="bindingParameters">The parameters</param>
        public void AddBindingParameters(ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Assign the client message inspector behavior to the service endpoint.
        /// </summary>
        /// <param name="endpoint"><see cref="ServiceEndpoint" /></param>
        /// <param name="clientRuntime"><see cref="ClientRuntime"/></param>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // Every outgoing call on this endpoint passes through the cookie inspector. Each
            // client runtime gets its own instance, and the inspector holds no state.
            clientRuntime.MessageInspectors.Add(new CookieMessageInspector());
        }

        /// <summary>
        /// Not used.
        /// </summary>
        /// <param name="endpoint"><see cref="ServiceEndpoint"/></param>
        /// <param name="endpointDispatcher"><see cref="EndpointDispatcher"/></param>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint,EndpointDispatcher endpointDispatcher)
        {
        }

        /// <summary>
        /// Not used.
        /// </summary>
        /// <param name="endpoint"><see cref="ServiceEndpoint"/></param>
        public void Validate(ServiceEndpoint endpoint)
        {
        }

        /// <summary>
        /// Create a custom callback inspector.
        /// </summary>
        /// <returns>A new instance of the behavior extension.</returns>
        protected override object CreateBehavior()
        {
            // Configuration gets a new instance on each call. This element has no settings to
            // carry over.
            return new InterceptorBehaviorExtension();
        }
    }
}
