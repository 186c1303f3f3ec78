using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Net;

namespace IXVEVO.Fms.Connector.Ext.AssessAndRemediate
{
    /// <summary>
    /// Compares and formats configuration values whose runtime type is not known in advance.
    /// </summary>
    internal static class UnknownTypeHandler
    {
        public static string GetString(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            var type = obj.GetType();

            // Primitives, strings and IP addresses use ToString. Any other object is turned into
            // JSON text.
            if (type.IsPrimitive || type == typeof(string)
                 || type == typeof(IPAddress))
            {
                return obj.ToString();
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }

        public static bool IsNullOrEmpty(object obj)
        {
            if (obj == null)
            {
                return true;
            }
            if (string.IsNullOrWhiteSpace(GetString(obj)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Dates are compared as DateTime values when both sides parse as dates. Otherwise the
        /// values are compared as exact ordinal text. A null against a non-null value compares null
        /// with the other value's text, so the result is false.
        /// </summary>
        public static bool AreEqual(object obj1, object obj2)
        {
            if (obj1 == null && obj2 == null)
            {
                return true;
            }
            bool datesMatch;
            if (CheckForDateTimes(obj1, obj2, out datesMatch))
            {
                return datesMatch;
            }

            var str1 = GetString(obj1);
            var str2 = GetString(obj2);
            return string.Equals(str1, str2, StringComparison.Ordinal);
        }
        /// <summary>
        /// performan a case insensitive Equal
        /// </summary>
        public static bool AreEqual(string str1, string str2)
        {
            // Throws when str1 is null.
            return str1.Equals(str2, StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Returns true only when both values parse as dates, and sets datesMatch in that case.
        /// </summary>
        private static bool CheckForDateTimes(object obj1, object obj2, out bool datesMatch)
        {
            datesMatch = false;

            if (obj1 == null || obj2 == null)
            {
                return false;
            }
            var dt1 = UnknownTypeHandler.GetDateTime(obj1);
            if (!dt1.HasValue)
            {
                return false;
            }
            var dt2 = UnknownTypeHandler.GetDateTime(obj2);
            if (!dt2.HasValue)
            {
                return false;
            }
            datesMatch = dt1 == dt2;
            return true;
        }

        /// <summary>
        /// Returns null for null input or text that cannot be parsed.
        /// </summary>
        public static DateTime? GetDateTime(object obj)
        {
            DateTime? rval = null;

            if (obj == null)
            {
                return rval;
            }
            
            if(obj.GetType() == typeof(DateTime))
            {
                rval = (DateTime)obj;
            }
            else
            {
                DateTime dt;
                decimal number;
                Version version;
                string text = obj.ToString();
                // A value whose text parses as a date is converted, unless the text is a plain
                // number or version-like text.
                if(!decimal.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number)
                    && !Version.TryParse(text, out version)
                    && DateTime.TryParse(text, out dt))
                {
                    rval = dt;
                }
            }
            return rval;
        }
    }
}
