/*
 * Binds a device id to the SignalR connection id that owns its stream, with a last-operation time
 * set to local time at creation.
 */
using System;

namespace IXVEVO.Fms.Connector.Base.SDA
{
    public class WorkStream
    {
        public WorkStream(string sdaDeviceId, string clientId)
        {
            this.SdaDeviceId = sdaDeviceId;
            this.ClientId = clientId;
            this.LastOperationTime = DateTime.Now;
        }

        /// <summary>
        /// Starts false and can only be set from inside this assembly.
        /// </summary>
        public bool ActiveStream { get; internal set; }

        public string ClientId { get; set; }

        public DateTime LastOperationTime { get; set; }

        public string SdaDeviceId { get; set; }
    }
}
