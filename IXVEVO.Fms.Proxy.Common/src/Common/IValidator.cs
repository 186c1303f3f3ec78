/*
 * Declares two checks returning ValidationResult: one of the network, one of a server URL given as
 * a string.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    using System.Diagnostics.CodeAnalysis;

    public interface IValidator
    {
        ValidationResult ValidateNetwork();

        [SuppressMessage("Microsoft.Design", "CA1054")]
        ValidationResult ValidateFmsServer(string fmsUrl);
    }
}
