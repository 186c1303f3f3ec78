namespace IXVEVO.Fms.Common.Utility
{
    using System;

    /// <summary>
    /// The registration key of an RM shim appliance, which the Proxy derives from the appliance's customer PIN and
    /// serial number. The derivation is not in the repository and no key is made up here: asking for one fails.
    /// </summary>
    public static class RegistrationKeyUtility
    {
        public static string GenerateRegistrationKey(string customerPin, string serialNumber)
        {
            throw new NotSupportedException("The RM shim registration key derivation is not part of this repository.");
        }
    }
}
