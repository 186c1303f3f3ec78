// Stand-in for the device library's MCO translation (McoTranslation.RequestHandler): the handler
// of one device request, which tells its subscribers when the request has completed.
using System;

namespace McoTranslation.RequestHandler
{
    public class McoDeviceRequestHandler
    {
        /// <summary>Raised once per request, after its response is ready (also when it failed or was cancelled).</summary>
        public event EventHandler<McoDeviceRequestCompletedEventArgs> McoDeviceRequestCompleted;

        internal void OnCompleted(Guid requestId)
        {
            McoDeviceRequestCompleted?.Invoke(this, new McoDeviceRequestCompletedEventArgs(requestId));
        }

        public class McoDeviceRequestCompletedEventArgs : EventArgs
        {
            public McoDeviceRequestCompletedEventArgs(Guid mcoDeviceRequestId)
            {
                McoDeviceRequestId = mcoDeviceRequestId;
            }

            public Guid McoDeviceRequestId { get; }
        }
    }
}
