/*
 * Exposes the product names of the devices the EAP library's device manager singleton supports,
 * uppercased with the invariant culture.
 */
using System.Collections.Generic;
using System.Linq;
using EapDeviceLib.Binding;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    public class EapBindingManager : IEapBindingManager
    {
        /// <summary>
        /// Returns the models that EAP supports
        /// </summary>
        public IEnumerable<string> SupportedModels
        {
            get
            {
                // Select is deferred, so each enumeration reads the singleton's current
                // SupportedDevices list again.
                var result =
                    EapDeviceLib.Binding.DeviceManager.Instance.SupportedDevices.Select(x => x.ProductName.ToUpperInvariant());
                return result;
            }
        }
    }
}
