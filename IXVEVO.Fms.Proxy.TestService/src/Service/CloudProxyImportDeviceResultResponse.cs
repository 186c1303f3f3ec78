/*
 * Data contract holding an ordered serializable list of device import results; the list is created
 * with the object, so Items starts empty rather than null.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace IXVEVO.Fms.Proxy.Service
{
    [DataContract]
    public class CloudProxyImportDeviceResultResponse
    {
        [DataMember(Order = 1)]
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "DTO must expose items.")]
        public List<CloudProxyImportDeviceResult> Items { get => items; }
        /// <summary>
        /// Backing list behind a getter-only property, so callers add to the existing list instead
        /// of replacing it.
        /// </summary>
        List<CloudProxyImportDeviceResult> items = new List<CloudProxyImportDeviceResult>();
    }
}
