/*
 * Validates the network and a given FMS server URL, each returning a ValidationResult.
 */
using System.Net.Http;

using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IValidator
    {
        ValidationResult ValidateNetwork();

        ValidationResult ValidateFmsServer(string fmsUrl);
    }
}
