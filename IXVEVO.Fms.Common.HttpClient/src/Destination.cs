using System;

namespace IXVEVO.Fms.Common.HttpClient
{
    /// <summary>
    /// Where a request goes: the service's base address and the resource's address.
    /// </summary>
    public class Destination
    {
        public Destination(Uri baseAddress, Uri resource)
        {
            BaseAddress = baseAddress;
            Resource = resource;
        }

        public Uri BaseAddress { get; }

        public Uri Resource { get; }
    }
}
