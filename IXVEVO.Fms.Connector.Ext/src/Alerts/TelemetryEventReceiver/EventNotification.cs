using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient.V1;

namespace IXVEVO.Fms.Connector.Ext.Alerts.TelemetryEventReceiver
{
    internal static class ListExtension
    {
        /// <summary>
        /// Keeps the first element for each key, in source order, and drops null elements.
        /// Evaluation is deferred, so the argument checks run only when enumeration starts.
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (keySelector == null)
            {
                throw new ArgumentNullException("keySelector");
            }

            var seenKeys = new HashSet<TKey>();
            foreach (var element in source)
            {
                if (element != null && seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }

    public class EventNotification
    {
        private List<Link> links;

        public string SubscriptionId { get; set; }

        public string Token { get; set; }

        public string Version { get; set; }

        public List<Link> Links
        {
            get { return this.links; }
            // Setting Links recomputes EventType and BaseUrl, so replacing the list keeps them
            // consistent, but changing the list in place does not.
            set
            {
                this.links = value;
                this.ExtractBaseUriAndEventType();
            }
        }

        public List<TelemetryEventV1> Events { get; set; }

        public string EventType { get; private set; }

        public Uri BaseUrl { get; private set; }

        private void ExtractBaseUriAndEventType()
        {
            this.EventType = null;
            this.BaseUrl = null;
            if (links == null || links.Count <= 0) return;
            var firstLink = links[0];
            if (string.IsNullOrEmpty(firstLink.Href)) return;
            var index = firstLink.Href.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
            if (index == -1) return;
            EventType = firstLink.Href.Substring(index + 1);
            // An href that is not an absolute URI makes the Uri constructor throw, so the
            // exception surfaces from the Links setter.
            BaseUrl = new Uri(firstLink.Href.Substring(0, index));
        }
    }
}
