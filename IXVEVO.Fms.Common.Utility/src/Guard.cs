using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace IXVEVO.Fms.Common.Utility
{
    /// <summary>
    /// Argument checks that throw the matching ArgumentException when an argument is not usable.
    /// </summary>
    public static class Guard
    {
        public static void ArgumentNotNull(object argumentValue, string argumentName)
        {
            if (argumentValue == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        /// <summary>
        /// Null throws ArgumentNullException and "" throws ArgumentException; a string of only
        /// spaces passes this check.
        /// </summary>
        public static void ArgumentNotNullOrEmpty(string argumentValue, string argumentName)
        {
            ArgumentNotNull(argumentValue, argumentName);
            if (argumentValue.Length == 0)
            {
                throw new ArgumentException(Message("{0} must not be empty.", argumentName), argumentName);
            }
        }

        /// <summary>
        /// Unlike ArgumentNotNullOrEmpty, a value such as "  " fails here.
        /// </summary>
        public static void ArgumentNotNullOrWhiteSpace(string argumentValue, string argumentName)
        {
            ArgumentNotNull(argumentValue, argumentName);
            if (string.IsNullOrWhiteSpace(argumentValue))
            {
                throw new ArgumentException(Message("{0} must not be empty or white space.", argumentName), argumentName);
            }
        }

        /// <summary>
        /// Any() starts the enumeration to read one element, so a lazy sequence runs once here and
        /// again when the caller enumerates it.
        /// </summary>
        public static void ArgumentListNotNullOrEmpty<T>(IEnumerable<T> argumentValue, string argumentName)
        {
            ArgumentNotNull(argumentValue, argumentName);
            if (!argumentValue.Any())
            {
                throw new ArgumentException(Message("{0} must not be an empty list.", argumentName), argumentName);
            }
        }

        private static string Message(string format, string argumentName)
        {
            // The invariant culture keeps the message text the same on every machine.
            return string.Format(CultureInfo.InvariantCulture, format, argumentName);
        }
    }
}
