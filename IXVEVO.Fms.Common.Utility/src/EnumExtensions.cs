using System;

namespace IXVEVO.Fms.Common.Utility
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The enum member the text names (case ignored), or null when it names none.
        /// </summary>
        public static T? TryParse<T>(this string value) where T : struct
        {
            return value != null && Enum.TryParse(value, true, out T result) ? result : (T?)null;
        }
    }
}
