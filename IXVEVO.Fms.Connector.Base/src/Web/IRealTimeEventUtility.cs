/*
 * Builds one Work item from a set of real-time events for a device id.
 */
using System.Collections.Generic;

using IXVEVO.Fms.Common.Api.Proxy;

using Newtonsoft.Json.Linq;

namespace IXVEVO.Fms.Connector.Base.Web
{
    public interface IRealTimeEventUtility
    {
        Work BuildWork(IEnumerable<Event> realTimeEvents, long deviceId);
    }
}
