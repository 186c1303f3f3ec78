using System;
using System.Globalization;

namespace IXVEVO.Fms.Common.Utility
{
    public static class DeviceFirmwareDateCodeParser
    {
        /// <summary>
        /// A device's firmware date code: yyyyMMdd at its start (what printers report), or any
        /// invariant date; null when blank or unreadable.
        /// </summary>
        public static DateTime? Parse(string dateCode)
        {
            if (string.IsNullOrWhiteSpace(dateCode))
            {
                return null;
            }

            string text = dateCode.Trim();
            if (text.Length >= 8 && DateTime.TryParseExact(text.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                return date;
            }

            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : (DateTime?)null;
        }
    }
}
