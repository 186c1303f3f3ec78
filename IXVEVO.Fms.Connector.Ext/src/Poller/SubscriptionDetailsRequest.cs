/*
 * Holds the list of subscription details for a request.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Connector.Ext.Poller
{
    [ExcludeFromCodeCoverage]
    public class SubscriptionDetailsRequest
    {
        public SubscriptionDetailsRequest()
        {
            // Created here so the list is never null. The property has no setter, but callers can
            // add items to the list.
            SubscriptionDetails = new List<SubscriptionDetails>();
        }

        public IList<SubscriptionDetails> SubscriptionDetails { get; }
    }
}
