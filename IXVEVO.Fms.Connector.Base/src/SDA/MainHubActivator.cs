/*
 * Creates SignalR hubs through the dependency container, so hubs such as MainHub receive their
 * constructor arguments; WebApi registers it as the IHubActivator.
 */
using System;
using Microsoft.AspNet.SignalR.Hubs;
using IXVEVO.Fms.Common.DependencyInjection;

namespace IXVEVO.Fms.Connector.Base.SDA
{
    public class MainHubActivator : IHubActivator
    {
        private readonly IContainer container;

        public MainHubActivator(IContainer container)
        {
            this.container = container;
        }

        public IHub Create(HubDescriptor descriptor)
        {
            if (descriptor == null)
            {
                throw new ArgumentNullException(nameof(descriptor));
            }

            Type hubType = descriptor.HubType;
            if (hubType == null)
            {
                return null;
            }

            var container_resolved = this.container.Resolve(hubType);
            // Falls back to Activator.CreateInstance when the container returns null, which needs
            // a public parameterless constructor. A result that isn't an IHub becomes null.
            return (container_resolved ?? Activator.CreateInstance(hubType)) as IHub;
        }
    }
}
