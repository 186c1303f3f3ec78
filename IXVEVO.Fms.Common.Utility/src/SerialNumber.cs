using System.Linq;

namespace IXVEVO.Fms.Common.Utility
{
    public static class SerialNumber
    {
        /// <summary>
        /// A serial number is invalid when it is blank, holds anything but letters and digits, or
        /// repeats one character (a placeholder such as "0000000000").
        /// </summary>
        public static bool IsInvalid(string serialNumber)
        {
            if (string.IsNullOrWhiteSpace(serialNumber))
            {
                return true;
            }

            string trimmed = serialNumber.Trim();
            return !trimmed.All(char.IsLetterOrDigit) || trimmed.All(c => c == trimmed[0]);
        }
    }
}
